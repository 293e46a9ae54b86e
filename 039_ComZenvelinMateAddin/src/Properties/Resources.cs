using System.Drawing;
using System.Drawing.Drawing2D;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.MateAddin.Properties
{
    /// <summary>
    /// 程序用到的图片
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// 加载中：32x32 的蓝色圆弧
        /// </summary>
        internal static Bitmap ico_jiazaizhong
        {
            get
            {
                Bitmap bitmap = new Bitmap(32, 32);
                using (Graphics g = Graphics.FromImage(bitmap))
                using (Pen back = new Pen(Color.FromArgb(0xDD, 0xDD, 0xDD), 4))
                using (Pen pen = new Pen(Color.FromArgb(0x1F, 0x63, 0xD0), 4))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.DrawEllipse(back, 3, 3, 26, 26);
                    g.DrawArc(pen, 3, 3, 26, 26, -90, 90);
                }
                return bitmap;
            }
        }

        /// <summary>
        /// 手机端下载二维码(服务地址)
        /// </summary>
        internal static Bitmap phonecode
        {
            get { return ImageUtil.BitmapImageToBitmap(ImageUtil.Str2QRCdeoImg(Constants.BaseUrl)); }
        }
    }
}
