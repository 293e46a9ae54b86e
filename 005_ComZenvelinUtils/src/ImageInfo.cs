using System.Windows.Media.Imaging;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 图片信息实体：文件、限制大小、解码大小与旋转角度
    /// </summary>
    public class ImageInfo
    {
        public ImageInfo(string filename, int maxWidth = -1, int maxHeight = -1)
        {
            Filename = filename;
            MaxWidth = maxWidth;
            MaxHeight = maxHeight;
        }

        public string Filename { get; set; }

        /// <summary>
        /// 最大宽度，小于0不限制
        /// </summary>
        public int MaxWidth { get; set; }

        /// <summary>
        /// 最大高度，小于0不限制
        /// </summary>
        public int MaxHeight { get; set; }

        /// <summary>
        /// 解码宽度，小于0按原图
        /// </summary>
        public int Width { get; set; } = -1;

        /// <summary>
        /// 解码高度，小于0按原图
        /// </summary>
        public int Height { get; set; } = -1;

        /// <summary>
        /// 顺时针旋转角度
        /// </summary>
        public double Angle { get; set; }

        /// <summary>
        /// 小于限制时也按限制放大
        /// </summary>
        public bool Expand { get; set; }

        public BitmapCacheOption BitmapCache { get; set; } = BitmapCacheOption.OnLoad;
    }

    /// <summary>
    /// 图片的一项exif属性
    /// </summary>
    public class ImagePro
    {
        public int Id { get; set; }

        public int TagType { get; set; }

        public object TagValue { get; set; }
    }
}
