using System.Windows;

namespace Com.Zenvelin.DocumentViewer.Models
{
    /// <summary>
    /// 描述一行类的页高度，宽度和前高度
    /// </summary>
    internal class RowPageBounds
    {
        public Size Size { get; set; }

        //页之间的垂直偏移
        public double VerticalOffset { get; private set; }

        //页之间的水平偏移
        public double HorizontalOffset { get; private set; }

        /// <summary>
        /// 定义每一个 Pdf Image Item的大小和偏移量
        /// </summary>
        /// <param name="size"></param>
        /// <param name="verticalOffset"></param>
        /// <param name="horizontalOffset"></param>
        public RowPageBounds(Size size, double verticalOffset, double horizontalOffset)
        {
            // Size can still be replaced after construction, but the offsets are fixed here.
            Size = size;
            VerticalOffset = verticalOffset;
            HorizontalOffset = horizontalOffset;
        }

        /// <summary>
        /// 包括水平和垂直偏移量的大小
        /// </summary>
        public Size SizeIncludingOffset
        {
            // Each offset is added once to its dimension; for example, Size 600×800 with offsets
            // 10 and 20 gives 610×820.
            get { return new Size(Size.Width + HorizontalOffset, Size.Height + VerticalOffset); }
        }   
    }
}
