using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media.Imaging;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin
{
    /// <summary>
    /// WPF 与 GDI+ 之间的矩形、位图转换
    /// </summary>
    public static class HelperMethods
    {
        /// <summary>
        /// 取整到像素的矩形
        /// </summary>
        public static Rectangle ToRectangle(this Rect rect)
        {
            return new Rectangle((int)Math.Round(rect.X), (int)Math.Round(rect.Y), (int)Math.Round(rect.Width), (int)Math.Round(rect.Height));
        }

        public static BitmapSource ToBitmapSource(this Bitmap bitmap)
        {
            return ImageUtil.CreateBitmapSourceFromBitmap(bitmap);
        }
    }
}
