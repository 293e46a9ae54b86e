using System.Windows.Media;

namespace RG.WPF.SolidGeometry.Utils
{
    /// <summary>
    /// 几何体操作手柄与线条的颜色：X红、Y绿、Z蓝
    /// </summary>
    public static class GeometryBursh
    {
        public static readonly Brush GeometryX = Create(0xFF, 0xF0, 0x3C, 0x3C);
        public static readonly Brush GeometryY = Create(0xFF, 0x2E, 0xB8, 0x5C);
        public static readonly Brush GeometryZ = Create(0xFF, 0x2F, 0x7C, 0xF6);
        public static readonly Brush CircleX = Create(0xCC, 0xF0, 0x3C, 0x3C);
        public static readonly Brush CircleY = Create(0xCC, 0x2E, 0xB8, 0x5C);
        public static readonly Brush CircleZ = Create(0xCC, 0x2F, 0x7C, 0xF6);
        public static readonly Brush LineDefault = Brushes.Black;

        private static Brush Create(byte a, byte r, byte g, byte b)
        {
            var brush = new SolidColorBrush(Color.FromArgb(a, r, g, b));
            brush.Freeze();
            return brush;
        }
    }
}
