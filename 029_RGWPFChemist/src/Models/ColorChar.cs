/*
 * Holds one character of formula text with its own colour string and draws it. Most characters are
 * drawn as font text; a few special characters are drawn instead as a vector Symbol made of lines.
 * The constructor decides once which characters get a Symbol, and OnRender and GetWidth both
 * branch on that choice, so the width measured for layout matches what is drawn.
 */
using System;
using System.Windows;
using System.Windows.Media;
using RG.WPF.Chemist.Utils;
using RG.WPF.Toolkit.Utils;

namespace RG.WPF.Chemist.Models
{
    /// <summary>
    /// 可变色的字符
    /// </summary>
    public class ColorChar
    {
        /// <summary>
        /// 特殊字符
        /// </summary>
        private Symbol _symbol;

        /// <summary>
        /// 字符
        /// </summary>
        public char Char { get; set; }

        /// <summary>
        /// 前景色
        /// </summary>
        public string Foreground { get; set; }

        /// <summary>
        /// 是否是自定义色
        /// </summary>
        public bool IsChangedColor { get; set; }

        /// <summary>
        /// Both triangle characters map to Heat, and any other character leaves _symbol null so it
        /// is drawn as text. A null foreground falls back to the main text colour, so Foreground is
        /// never null after construction.
        /// </summary>
        public ColorChar(char ch, string foreground = null, bool isChangedColor = false)
        {
            Char = ch;
            if (ch == ('Δ'))
            {
                _symbol = new Symbol(SymbolType.Heat);
            }
            else if (ch == '△')
            {
                _symbol = new Symbol(SymbolType.Heat);
            }
            else if (ch == ' ')
            {
                _symbol = new Symbol(SymbolType.Space);
            }
            else if (ch == '↑')
            {
                _symbol = new Symbol(SymbolType.UpArrow);
            }
            else if (ch == '↓')
            {
                _symbol = new Symbol(SymbolType.DownArrow);
            }
            Foreground = foreground ?? ResUtil.TextMainBrushColor;
            IsChangedColor = isChangedColor;
        }

        /// <summary>
        /// Goes through the constructor from Char, so the clone gets its own new Symbol, derived
        /// again from the character.
        /// </summary>
        public ColorChar Clone()
        {
            return new ColorChar(Char, Foreground, IsChangedColor);
        }

        public virtual void OnRender(DrawingContext dcx, Point point, double fontSize)
        {
            if (dcx == null)
                return;
            if (_symbol != null)
                _symbol.OnRender(dcx, point, fontSize, Foreground.ToBrush());
            else
                dcx.DrawText(FontUtil.GetFormattedText(Char.ToString(), fontSize, Foreground.ToBrush()), point);
        }

        public virtual double GetWidth(double fontsize)
        {
            if (_symbol != null)
                return _symbol.GetWidth(fontsize);
            return FontUtil.GetFontWidth(Char.ToString(), fontsize);
        }
    }
}
