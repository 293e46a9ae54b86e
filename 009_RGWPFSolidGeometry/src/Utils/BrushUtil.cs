using System.Windows.Media;

namespace RG.WPF.SolidGeometry.Utils
{
    public static class BrushUtil
    {
        /// <summary>
        /// 面的默认填充（不填充）
        /// </summary>
        public static Brush DefaultBrush => Brushes.Transparent;

        /// <summary>
        /// 是否透明：null、不透明度为0或颜色Alpha为0
        /// </summary>
        public static bool IsTransparent(this Brush brush)
        {
            if (brush == null || brush.Opacity == 0)
                return true;
            return brush is SolidColorBrush solid && solid.Color.A == 0;
        }

        public static bool IsNotTransparent(this Brush brush)
        {
            return !IsTransparent(brush);
        }

        /// <summary>
        /// 按比例降低不透明度的新画刷；纯色画刷改颜色的Alpha（如不透明黑色乘0.5得#80000000）
        /// </summary>
        public static Brush GetBrushInOpacity(this Brush brush, float opacity)
        {
            if (brush == null)
                return null;
            if (brush is SolidColorBrush solid)
            {
                Color color = solid.Color;
                color.A = (byte)System.Math.Round(color.A * opacity);
                var result = new SolidColorBrush(color) { Opacity = solid.Opacity };
                result.Freeze();
                return result;
            }
            Brush clone = brush.Clone();
            clone.Opacity *= opacity;
            return clone;
        }
    }
}
