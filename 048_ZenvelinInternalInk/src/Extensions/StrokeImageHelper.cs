using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Com.Zenvelin.Internal.Extensions
{
    /// <summary>
    /// 笔刷图片
    /// </summary>
    public static class StrokeImageHelper
    {
        /// <summary>
        /// 按颜色给笔刷图片着色：每个像素取 color 的颜色，透明度为图片的透明度乘以 color 的透明度
        /// </summary>
        public static BitmapSource GetBitmapImage(Uri uri, Color color)
        {
            var image = new FormatConvertedBitmap(new BitmapImage(uri), PixelFormats.Bgra32, null, 0);
            int stride = image.PixelWidth * 4;
            var pixels = new byte[stride * image.PixelHeight];
            image.CopyPixels(pixels, stride, 0);
            for (int i = 0; i < pixels.Length; i += 4)
            {
                pixels[i] = color.B;
                pixels[i + 1] = color.G;
                pixels[i + 2] = color.R;
                pixels[i + 3] = (byte)(pixels[i + 3] * color.A / 255);
            }
            return BitmapSource.Create(image.PixelWidth, image.PixelHeight, image.DpiX, image.DpiY, PixelFormats.Bgra32, null, pixels, stride);
        }
    }
}
