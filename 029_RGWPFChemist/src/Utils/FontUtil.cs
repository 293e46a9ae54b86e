/*
 * Text metrics and brush conversion built on one default font family. Sizes come from
 * FormattedText laid out in that family at normal style, weight and stretch, and null or empty
 * text is measured as "A". Heights are cached per font size in a static dictionary. The ColorChar
 * width adds a fixed CharGap per char on top of each char's own width.
 */
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.Chemist.Utils
{
    public static class FontUtil
    {
        public static readonly double HugFontSize = 28;
        public static readonly double BigFontSize = 18;
        public static readonly double MediumFontSize = 16;
        public static readonly double SmallFontSize = 12;

        /// <summary>
        /// Added once per ColorChar, or once for the empty placeholder, in GetColorCharsWidth.
        /// </summary>
        public static readonly double CharGap = 1.5;

        public static readonly FontFamily DefaultFontFamily;
        /// <summary>
        /// Filled lazily by GetFontHeight, keyed by the exact double font size; entries are never
        /// removed.
        /// </summary>
        private static Dictionary<double, double> FontHeightDict = new Dictionary<double, double>();

        /// <summary>
        /// The family list puts the resource font first and the default TextBlock family after the
        /// comma as the fallback. The family is read from a pack URI into a resource folder.
        /// </summary>
        static FontUtil()
        {
            var block = new TextBlock();
            DefaultFontFamily = new FontFamily(new Uri("Pack://application:,,,/RG.WPF.Toolkit;component/Resources/"), "#Source Han Serif CN," + block.FontFamily.Source);
        }

        #region 转换相关

        public static Brush ToBrush(this string value)
        {
            // Null, empty or unparseable strings give null rather than throwing; e.g. "Red" or
            // "#FF0000" gives a solid red brush.
            if (string.IsNullOrEmpty(value)) return null;
            try
            {
                return ToBrush((Color)ColorConverter.ConvertFromString(value));
            }
            catch
            {
                return null;
            }
        }

        public static Brush ToBrush(this Color color)
        {
            return new SolidColorBrush(color);
        }

        public static bool IsEqual(this Brush brush, Color color)
        {
            // A default Color never matches, and neither does any brush that isn't a
            // SolidColorBrush.
            if (brush == null || color == new Color()) return false;

            var br = brush as SolidColorBrush;
            if (br != null && br.Color == color) return true;

            return false;
        }
        #endregion

        #region 获取字体尺寸

        /// <summary>
        /// 获取用某个字号打印出来的字符的高度
        /// </summary>
        public static double GetFontHeight(double fontSize)
        {
            // The first call for a size measures "A" and stores the height; later calls with the
            // same size return the stored value.
            if (FontHeightDict.TryGetValue(fontSize, out double h)) return h;

            h = GetFormattedText(fontSize).Height;
            FontHeightDict.Add(fontSize, h);
            return h;
        }

        /// <summary>
        /// 获取用指定字号打印出字符串后的长度
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static double GetFontWidth(string text, double fontSize)
        {
            // Null or empty text is measured as "A", so it still has the width of one character.
            return GetFormattedText(text, fontSize).Width;
        }

        /// <summary>
        /// 获取用指定字号打印出字符串后的长宽
        /// </summary>
        public static System.Windows.Size GetTextSize(string text, double fontSize)
        {
            var formattedText = GetFormattedText(text, fontSize);
            return new System.Windows.Size(formattedText.Width, formattedText.Height);
        }
        #endregion

        #region 格式化出特定字符

        public static FormattedText GetFormattedText(double fontSize)
        {
            return GetFormattedText("A", fontSize);
        }

        public static FormattedText GetFormattedText(string text, double fontsize, Brush brush = null)
        {
            // Invariant culture, left-to-right, and black when no brush is given.
            return new FormattedText(
                string.IsNullOrEmpty(text) ? "A" : text,
                CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface(DefaultFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                fontsize,
                brush ?? Brushes.Black
            );
        }

        public static FormattedText GetFormattedText(char ch, double fontsize, Brush brush = null)
        {
            return GetFormattedText(ch.ToString(), fontsize, brush);
        }

        public static FormattedText GetFormattedText(this ITextBlock textBlock)
        {
            return GetFormattedText(textBlock.Text, textBlock.FontSize);
        }

        #endregion

        #region Elements 相关

        /// <summary>
        /// Sums each char's width and adds CharGap per char. E.g. three chars of widths 8, 6 and 8
        /// give 22 + 3 x 1.5 = 26.5.
        /// </summary>
        public static double GetColorCharsWidth(this IEnumerable<ColorChar> colorChars, double fontSize)
        {
            double width = 0;
            var count = colorChars.Count();
            if (colorChars.Count() == 0)
            {
                // An empty sequence is measured as one placeholder, the width of "A", and it still
                // counts once for the gap.
                count++;
                width = FontUtil.GetFontWidth("", fontSize);
            }
            else
            {
                foreach (var ch in colorChars)
                {
                    width += ch.GetWidth(fontSize);
                }
            }
            width += count * CharGap;
            return width;
        }
        #endregion
    }
}
