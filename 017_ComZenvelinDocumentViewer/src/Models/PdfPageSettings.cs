/*
 * Bundles the layout options for showing document pages: pages per row, view type, spacing, zoom,
 * rotation, margin and document type. The constructor sets them once, and they can be changed
 * afterwards through the public setters.
 */
using System.Windows;

namespace Com.Zenvelin.DocumentViewer.Models
{
    public class PdfPageSettings
    {
        public int RowPageCount { get; set; }

        //页面之间的水平偏移
        public double HorizontalOffsetBetweenPages { get; set; }

        //每行之间的垂直偏移
        public double VerticalOffsetBetweenRows { get; set; }

        public ViewType ViewType { get; set; }

        // PDF默认页面缩放
        public double ZoomFactor { get; set; }

        // PDF默认页面旋转
        public PdfRotation Rotation { get; set; }

        // 页面边界
        public Thickness PageMargin { get; set; }

        public DocumentType DocumentType { get; set; }

        /// <param name="rowPageCount">每行多少页</param>
        /// <param name="viewType">单页、横版两页或竖版多页</param>
        /// <param name="pageMargin">页面边界</param>
        /// <param name="rotation">页面旋转角度，与页面左上角为顶点为基准，顺时针旋转</param>
        /// <param name="horizontalOffsetBetweenPages">页面之间的水平偏移</param>
        /// <param name="zoomFactor">pdf 缩放等级，1为原始大小，放大为大于1，缩小为小于1</param>
        public PdfPageSettings(int rowPageCount, ViewType viewType, double horizontalOffsetBetweenPages, Thickness pageMargin = default(Thickness),
            PdfRotation rotation = PdfRotation.Rotate0, double zoomFactor = 1.0, DocumentType documentType = DocumentType.Pdf)
        {
            RowPageCount = 1;
            ZoomFactor = zoomFactor;
            ViewType = viewType;
            // When viewType is the enum's default value, the horizontal spacing is forced to 0.
            // For example, an offset of 20 with the default view type stores 0, while any other
            // view type stores 20.
            HorizontalOffsetBetweenPages = viewType == default(ViewType) ? 0 : horizontalOffsetBetweenPages;
            Rotation = rotation;
            PageMargin = pageMargin;
            DocumentType = documentType;
        }
    }
}
