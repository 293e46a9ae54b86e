using System.Drawing;
using System.Drawing.Drawing2D;

namespace RG.WPF.Math.Controls.Properties
{
    /// <summary>
    /// 控件用到的图片
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// 缩略图选中标记：16x16 的绿底白勾
        /// </summary>
        internal static Bitmap icon_thumbnail_checked
        {
            get
            {
                Bitmap bitmap = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(bitmap))
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(0x56, 0xA4, 0x3D)))
                using (Pen pen = new Pen(Color.White, 2))
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.FillEllipse(brush, 0, 0, 15, 15);
                    g.DrawLines(pen, new[] { new Point(4, 8), new Point(7, 11), new Point(12, 5) });
                }
                return bitmap;
            }
        }
    }
}
