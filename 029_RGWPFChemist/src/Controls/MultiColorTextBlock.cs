/*
 * Draws a run of individually coloured characters directly in OnRender, laying them out left to
 * right with a fixed gap, and reports its size from the same character widths. The character list
 * is the source of truth: Text is rebuilt from it by UpdateText, and sizes are cached by
 * MeasureOverride. MeasureOverride is also called directly whenever the font size or the content
 * changes, so the cached values are current before layout runs. Position is read and written
 * through Canvas attached properties.
 */
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Models;
using RG.WPF.Chemist.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace RG.WPF.Chemist.Controls
{
    public class MultiColorTextBlock : FrameworkElement, ITextBlock
    {
        public event EventHandler OnTextChanged;
        protected void RaiseTextChanged()
        {
            // Protected, so derived types raise the event through this method.
            this.OnTextChanged?.Invoke(this, new EventArgs());
        }

        protected double? _renderWidth = null;
        /// <summary>
        /// Falls back to computing from the characters when no measure has cached a value yet.
        /// </summary>
        public double RenderWidth => this._renderWidth ?? FontUtil.GetColorCharsWidth(this.ColorChars, this.FontSize);

        protected double? _renderHeight = null;
        public double RenderHeight => this._renderHeight ?? FontUtil.GetFontHeight(this.FontSize);

        private double _fontSize = 14;
        public double FontSize
        {
            get { return this._fontSize; }
            set
            {
                if (this._fontSize != value)
                {
                    this._fontSize = value;
                    // Called directly to refresh the cached sizes at once; the invalidations then
                    // let layout and drawing follow.
                    this.MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    this.InvalidateMeasure();
                    this.InvalidateVisual();
                }
            }
        }
        public FrameworkElement Element => this;
        /// <summary>
        /// Text changes only through UpdateText, so it can lag behind the character list, while
        /// IsEmpty checks the list itself. With the first constructor Text stays null, which also
        /// counts as empty.
        /// </summary>
        public bool IsEmptyText => string.IsNullOrEmpty(this.Text);
        public bool IsEmpty => this.ColorChars.Count == 0;
        public IBox Owner { get; set; }
        public List<ColorChar> ColorChars { get; set; }
        public double Top
        {
            get { return Canvas.GetTop(this); }
            set { Canvas.SetTop(this, value); }
        }

        public double Left
        {
            get { return Canvas.GetLeft(this); }
            set { Canvas.SetLeft(this, value); }
        }

        public string Text { get; set; }

        public MultiColorTextBlock(IBox box)
        {
            this.ColorChars = new List<ColorChar>();
            this.Owner = box;
        }
        public MultiColorTextBlock(IBox host, IEnumerable<ColorChar> colorChars) : this(host)
        {
            foreach (var c in colorChars)
            {
                // Adds clones rather than the passed characters.
                this.ColorChars.Add(c.Clone());
            }
            this.UpdateText();
        }

        protected override void OnRender(DrawingContext dcx)
        {
            base.OnRender(dcx);
            // Drawing starts half a gap in and advances by each character's width plus one full
            // gap.
            Point offset = new Point(FontUtil.CharGap / 2, 0);
            foreach (ColorChar i in ColorChars)
            {
                i.OnRender(dcx, offset, this.FontSize);
                offset.X += i.GetWidth(this.FontSize);
                offset.X += FontUtil.CharGap;
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            _renderHeight = FontUtil.GetFontHeight(this.FontSize);
            _renderWidth = FontUtil.GetColorCharsWidth(this.ColorChars, this.FontSize);
            return new Size(_renderWidth.Value, _renderHeight.Value);
        }

        public override string ToString()
        {
            return this.Text;
        }

        protected void UpdateText()
        {
            StringBuilder sb = new StringBuilder();
            this.ColorChars.ForEach(c => sb.Append(c.Char));
            this.Text = sb.ToString();
            this.MeasureOverride(new Size(double.PositiveInfinity, double.PositiveInfinity));// 更新尺寸
        }

        // 更新颜色
        public virtual void ChangeColor(Brush oldBrush, Brush newBrush, bool isSelected = false)
        {
            bool hasChange = false;
            foreach (var c in this.ColorChars)
            {
                // Colours are compared as brush strings; characters flagged as individually
                // recoloured keep their own colour.
                if (c.Foreground == oldBrush.ToString() && c.IsChangedColor == false)
                {
                    hasChange = true;
                    c.Foreground = newBrush.ToString();
                }
            }
            // Redraws only when at least one character changed.
            if (hasChange)
            {
                this.InvalidateVisual();
            }
        }

        // 清空文字
        public virtual void ClearText()
        {
            this.ColorChars.Clear();
            // Resets Text to an empty string and recaches the sizes of the now empty list.
            this.UpdateText();
            this.InvalidateMeasure();
            this.InvalidateVisual();
        }
    }
}
