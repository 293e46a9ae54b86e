using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Attributes
{
    /// <summary>
    /// 填充属性, 默认不填充
    /// </summary>
    public class FillBrushes
    {
        /// <summary>
        /// 填充颜色, Transparent 为不填充
        /// </summary>
        public Color Fill { get; set; } = Colors.Transparent;

        public FillBrushes Clone()
        {
            return (FillBrushes)MemberwiseClone();
        }

        public bool IsDefault()
        {
            return Fill == Colors.Transparent;
        }

        /// <summary>
        /// 获取画刷, 不填充时为 null
        /// </summary>
        public Brush GetBrush(string basePath = null)
        {
            return IsDefault() ? null : new SolidColorBrush(Fill);
        }

        public static FillBrushes OverrideFillBrushes(FillBrushes baseFill, FillBrushes overrideFill)
        {
            if (overrideFill == null || overrideFill.IsDefault())
            {
                return baseFill?.Clone();
            }
            return overrideFill.Clone();
        }
    }
}
