using Newtonsoft.Json;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Attributes
{
    /// <summary>
    /// 字体属性; 颜色以 #AARRGGBB 文本存入文件
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FontAttr
    {
        private const double DefaultFontSize = 25;
        private const string DefaultFontFamily = "Microsoft YaHei";

        [JsonProperty("fontFamily")]
        public string Font_family { get; set; } = DefaultFontFamily;

        [JsonProperty("fontSize")]
        public double Font_size { get; set; } = DefaultFontSize;

        [JsonProperty("fontStyle")]
        public FontStyle Font_style { get; set; } = FontStyles.Normal;

        [JsonProperty("fontWeight")]
        public FontWeight Font_weight { get; set; } = FontWeights.Normal;

        public FontStretch Font_stretch { get; set; } = FontStretches.Normal;

        [JsonProperty("underLine")]
        public bool UnderLine { get; set; }

        [JsonProperty("textAlign")]
        public TextAlignment Text_align { get; set; } = TextAlignment.Left;

        [JsonProperty("vertical")]
        public VerticalAlignment Vertical { get; set; } = VerticalAlignment.Top;

        /// <summary>
        /// 文字颜色
        /// </summary>
        public Brush Color { get; set; } = new SolidColorBrush(Colors.Black);

        /// <summary>
        /// 文本框背景
        /// </summary>
        public Brush Fill { get; set; } = Brushes.Transparent;

        [JsonProperty("color")]
        private string ColorText
        {
            get => (Color as SolidColorBrush)?.Color.ToString();
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    Color = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(value));
                }
            }
        }

        /// <summary>
        /// 默认字体属性, 每次返回新对象
        /// </summary>
        public static FontAttr DefaultFontAttr => new FontAttr();

        public FontAttr Clone()
        {
            return (FontAttr)MemberwiseClone();
        }

        public bool IsDefault()
        {
            return Font_family == DefaultFontFamily && Font_size == DefaultFontSize && Font_style == FontStyles.Normal
                && Font_weight == FontWeights.Normal && Font_stretch == FontStretches.Normal && !UnderLine
                && Text_align == TextAlignment.Left && Vertical == VerticalAlignment.Top
                && (Color as SolidColorBrush)?.Color == Colors.Black && Fill == Brushes.Transparent;
        }

        /// <summary>
        /// 未设置的一方取另一方, 否则取 overrideAttr
        /// </summary>
        public static FontAttr OverrideFontAttr(FontAttr baseAttr, FontAttr overrideAttr)
        {
            if (overrideAttr == null || overrideAttr.IsDefault())
            {
                return baseAttr?.Clone();
            }
            return overrideAttr.Clone();
        }
    }
}
