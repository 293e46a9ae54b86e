using System.Windows;
using System.Windows.Media;

namespace RG.WPF.Toolkit.Utils
{
    /// <summary>
    /// 主题画刷：取应用资源，没有时用默认色。文字颜色同时以颜色字符串给出(#AARRGGBB)，便于比较和保存
    /// </summary>
    public static class ResUtil
    {
        public static Brush TextMainBrush { get; } = GetBrush("Brushes.Text.Normal", Color.FromRgb(0x33, 0x33, 0x33));

        public static Brush BrandMainBrush { get; } = GetBrush("Brushes.Brand.Main", Color.FromRgb(0x2E, 0x7C, 0xF6));

        /// <summary>
        /// The brand colour at one fifth opacity, used behind selections.
        /// </summary>
        public static Brush BrandMainBackBrush { get; } = Freeze(new SolidColorBrush(((SolidColorBrush)BrandMainBrush).Color) { Opacity = 0.2 });

        public static string TextMainBrushColor { get; } = ((SolidColorBrush)TextMainBrush).Color.ToString();

        public static string TextBlackBrushColor { get; } = Colors.Black.ToString();

        public static string TextWhiteBrushColor { get; } = Colors.White.ToString();

        private static Brush GetBrush(string key, Color fallback)
        {
            var color = (Application.Current?.TryFindResource(key) as SolidColorBrush)?.Color ?? fallback;
            return Freeze(new SolidColorBrush(color));
        }

        private static Brush Freeze(Brush brush)
        {
            brush.Freeze();
            return brush;
        }
    }
}
