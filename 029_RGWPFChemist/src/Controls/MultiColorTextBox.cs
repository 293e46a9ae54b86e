/*
 * Editable text box over a list of coloured characters. It keeps a caret index, a selection start
 * and length, and a select-all flag. Edits change the character list directly, then call
 * UpdateText and RaiseTextChanged. Pointer x positions become caret or selection positions by
 * summing character widths, and the same widths give the caret x and the selection rectangle.
 * Setting CaretIndex always clears the selection, so code that moves the caret and also selects
 * must set the caret first. IsInput switches between editing and idle drawing.
 */
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Models;
using RG.WPF.Chemist.Utils;
using RG.WPF.Toolkit.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace RG.WPF.Chemist.Controls
{
    public class MultiColorTextBox : MultiColorTextBlock, ITextBox
    {
        private static Pen _pen;
        /// <summary>
        /// One pen, created on first use and shared by all boxes, outlines the empty placeholder.
        /// </summary>
        private static Pen Pen => _pen ?? (_pen = new Pen()
        {
            Brush = ResUtil.BrandMainBrush,
            Thickness = 1.0,
        });

        #region 分数相关
        /// <summary>
        /// True when this box's font size equals SubFontSize of the line that owns it. False when
        /// there is no owner or line.
        /// </summary>
        public bool IsSuperior => Owner != null && Owner.Line != null && Owner.Line.SubFontSize == this.FontSize;

        #endregion

        #region 光标相关

        public double CaretX
        {
            get
            {

                // Reading CaretX has side effects. An empty box resets the caret to 0, and an
                // out-of-range caret is moved to the end, which also clears the selection through
                // the CaretIndex setter.
                if (IsEmptyText)
                {
                    CaretIndex = 0;
                    return FontUtil.CharGap / 2;
                }
                if (CaretIndex < 0 || CaretIndex > Text.Length)
                {
                    this.CaretIndex = Text.Length;
                }
                // x is the width of the characters before the caret plus one CharGap per
                // character. With caret 2, widths 8 and 6 and a gap of 2, x = 8 + 6 + 4 = 18. A
                // caret at 0 sits at half a gap.
                var x = FontUtil.CharGap / 2;
                if (this.CaretIndex > 0)
                {
                    x = 0;
                    for (var i = 0; i < CaretIndex; i++)
                    {
                        x += ColorChars[i].GetWidth(this.FontSize);
                    }

                    x += this.CaretIndex * FontUtil.CharGap;
                }

                return x;
            }
        }
        private int _caretIndex = 0;
        public int CaretIndex
        {
            get => this._caretIndex;
            // Negative values become 0 and there is no upper clamp here. Every assignment, even of
            // the same value, resets the selection to length 0 at start 0.
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                if (_caretIndex != value)
                {
                    _caretIndex = value;
                }
                this.SelectionLength = 0;//默认取消选取
                this.SelectionStart = 0;//默认取消选取
            }
        }

        #endregion

        #region 选取相关
        /// <summary>
        /// 是否已选择范围
        /// </summary>
        public bool HasSelected => IsSelectedAll || SelectionLength > 0;
        private int _selectionStart = 0;
        /// <summary>
        /// 选取文本起始位置
        /// </summary>
        public int SelectionStart
        {
            get => _selectionStart;
            // Clamped below at 0 only.
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                _selectionStart = value;
            }
        }
        private int _selectionLength = 0;
        /// <summary>
        /// 选取文本长度
        /// </summary>
        public int SelectionLength
        {
            get => _selectionLength;
            // Clamped to the text length when there is text. Any non-zero length leaves input
            // mode.
            set
            {
                if (!IsEmptyText && value > Text.Length)
                {
                    value = Text.Length;
                }
                _selectionLength = value;
                if (value != 0)
                {
                    this.IsInput = false;
                }
            }
        }

        private bool _isSelectedAll = false;
        /// <summary>
        /// 是否选中所有文本
        /// </summary>
        public bool IsSelectedAll
        {
            get => _isSelectedAll;
            // Selecting all leaves input mode; clearing the flag does not re-enter it.
            set
            {
                _isSelectedAll = value;
                if (value)
                {
                    this.IsInput = false;
                }
            }
        }

        public Rect SelectionRegion
        {
            get
            {
                // With nothing selected, an error is logged and an empty Rect at the origin is
                // returned.
                if (!IsSelectedAll && SelectionLength <= 0)
                {
                    Com.Zenvelin.Utils.LogUtil.Log.Error("SelectionRegion.Get " + this.Text + " SelectionLength = 0");
                    return default(Rect);
                }

                var pf = default(Point);//记录起始点坐标
                var selectionWidth = 0.0;//记录选择区域宽度
                var selectionHeight = 0.0;//记录选择区域高度

                if (this.IsEmptyText)
                {
                    // An empty box or a full selection covers the whole rendered width.
                    selectionWidth = _renderWidth.Value;
                }
                else if (IsSelectedAll)
                {
                    selectionWidth = _renderWidth.Value;
                }
                else
                {
                    // A partial selection begins after the width of the characters before it and
                    // spans the width of the selected characters. Its top is always 0 and its
                    // height is one line at this font size.
                    if (SelectionStart > 0)//选中非第一个下标的字符
                    {
                        var w = FontUtil.GetColorCharsWidth(ColorChars.GetRange(0, SelectionStart), FontSize);
                        pf.X += w;
                    }
                    selectionWidth = FontUtil.GetColorCharsWidth(ColorChars.GetRange(SelectionStart, SelectionLength), FontSize);
                }
                selectionHeight = FontUtil.GetFontHeight(FontSize);

                return new Rect(pf, new Size(selectionWidth, selectionHeight));
            }
        }
        #endregion
        /// <summary>
        /// 通过动态更新产生编辑中渲染的
        /// </summary>
        private bool _isInput = false;
        public bool IsInput
        {
            get { return this._isInput; }
            // Each change re-measures and redraws, because OnRender shows the placeholder only
            // outside input mode.
            set
            {
                this._isInput = value;
                this.InvalidateMeasure();
                this.InvalidateVisual();
            }
        }

        public MultiColorTextBox(IBox box) : base(box)
        {
        }
        public MultiColorTextBox(IBox box, IEnumerable<ColorChar> colorChars) : base(box, colorChars)
        {
        }

        public override void ChangeColor(Brush oldBrush, Brush newBrush, bool isSelected = false)
        {
            // A null old brush means recolouring directly: every character when isSelected is
            // true, otherwise only the range starting at SelectionStart for SelectionLength
            // characters. The brush is stored as its string form and each character is marked as
            // changed.
            if (oldBrush == null)
            {
                if (isSelected)
                {
                    ColorChars.ForEach(c => {
                        c.Foreground = newBrush.ToString();
                        c.IsChangedColor = true;
                    });
                }
                else
                {
                    for (int i = 0; i < this.SelectionLength; i++)
                    {
                        var c = ColorChars[i + this.SelectionStart];
                        c.Foreground = newBrush.ToString();
                        c.IsChangedColor = true;
                    }
                }

                this.InvalidateVisual();
            }
            else
            {
                base.ChangeColor(oldBrush, newBrush, isSelected);
            }
        }
        protected override void OnRender(DrawingContext dcx)
        {

            // An empty box draws nothing while being edited. Otherwise it shows a transparent
            // rectangle outlined with the shared pen, sized from the text size of an empty string
            // at this font size.
            if (this.IsEmpty)
            {
                if (!IsInput)
                {
                    var ft = FontUtil.GetTextSize("", this.FontSize);
                    dcx.DrawRectangle(Brushes.Transparent, Pen, new Rect(ft));
                }
            }
            else
            {
                base.OnRender(dcx);
            }

        }

        #region 输入相关
        /// <summary>
        /// 根据输入，调整Color集合属性，参考 OfficeTextBox Inputing()
        /// </summary>
        /// <param name="input"></param>
        public void Input(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return;
            }

            if (CaretIndex < 0)
            {
                return;
            }
            // Typing replaces a selection. Select-all clears every character; a partial selection
            // is removed and the caret moves to where it started.
            if (IsSelectedAll)
            {
                ColorChars.Clear();
                this.CaretIndex = 0;
                IsSelectedAll = false;//清除已选择
            }
            else if (SelectionLength > 0)
            {
                ColorChars.RemoveRange(SelectionStart, SelectionLength);
                this.CaretIndex = SelectionStart;
                SelectionLength = 0;//清除已选择
            }

            //文本颜色赋值
            var foreground = ResUtil.TextMainBrushColor;
            if (this.CaretIndex != 0)
            {
                foreground = ColorChars[this.CaretIndex - 1].Foreground;
            }

            var chars = input;
            for (int i = 0; i < chars.Length; i++)
            {
                var c = chars[i];
                // Each character is inserted at the caret, which then advances, so the input keeps
                // its order.
                this.ColorChars.Insert(this.CaretIndex, new ColorChar(c, null, false) { Foreground = foreground });
                this.CaretIndex++;
            }

            this.UpdateText();
            this.RaiseTextChanged();
        }

        /// <summary>
        /// 当删除或撤销输入时，调用Color集合属性，参考 OfficeTextBox Remove()
        /// </summary>
        /// <param name="isDelete"></param>
        public bool Remove(bool isDelete)
        {
            // A selection is removed whatever isDelete says. Otherwise one character goes, forward
            // when isDelete is true and backward when it is false. False is returned, with nothing
            // changed, when the caret is at that edge.
            if (IsSelectedAll)
            {
                ColorChars.Clear();
                this.CaretIndex = 0;
            }
            else if (SelectionLength > 0)
            {
                ColorChars.RemoveRange(SelectionStart, SelectionLength);
                this.CaretIndex = SelectionStart;
            }
            else if (!this.RemoveChar(isDelete))
            {
                //移除失败
                return false;
            }

            // A successful removal enters input mode and clears both kinds of selection before
            // notifying.
            IsInput = true;
            IsSelectedAll = false;//清除已选择
            SelectionLength = 0;//清除已选择
            UpdateText();
            RaiseTextChanged();
            return true;
        }
        /// <summary>
        /// 移动输入光标插入点，参考：OfficeTextBox PointToTextIndex();
        /// </summary>
        /// <param name="x"></param>
        public bool Input(double x)
        {
            // Maps a pointer x to a caret position.
            if (IsEmptyText)
            {
                this.CaretIndex = 0;
                this.IsInput = true;
                return true;
            }

            var pw = 0d;//从左往右首次大于
            for (int i = 0; i < ColorChars.Count; i++)
            {
                //每个字体宽度 + 间距大小
                var w = ColorChars[i].GetWidth(FontSize) + FontUtil.CharGap;
                var cw = pw + w;
                if (x >= pw && x <= cw)
                {
                    var cx = x - pw;
                    //考虑字体中心点，和 cx 偏移量
                    this.CaretIndex = cx < w / 2 ? i : i + 1;
                    SelectionLength = 0;//清除选取
                    this.SelectionStart = 0;//清除选取
                    this.IsInput = true;
                    return true;
                }
                pw = cw;
            }

            // An x left of 0 or past the last slot leaves the caret unchanged and returns false.
            return false;
        }

        /// <summary>
        /// 框选左边文本，参考：OfficeTextBox SelectLeft();
        /// </summary>
        public void SelectLeft()
        {
            // With no selection, the character left of the caret is selected, or everything when
            // the box is empty.
            if (this.SelectionLength == 0)
            {
                if (this.IsEmptyText)
                {
                    this.SelectionStart = 0;
                    this.IsSelectedAll = true;
                }
                else if (CaretIndex != 0)
                {
                    SelectionLength++;
                    this.SelectionStart = CaretIndex - 1;
                }
            }
            else
            {
                // The selection is treated as touching the caret. If it starts at the caret, it
                // shrinks from its right end. Otherwise it grows by one to the left with its right
                // edge kept at the caret: caret 5, start 3, length 2 becomes start 2, length 3.
                if (SelectionStart == CaretIndex)
                {
                    SelectionLength--;
                }
                else if (SelectionStart > 0)
                {
                    SelectionLength++;
                    this.SelectionStart = CaretIndex - SelectionLength;
                }
            }
        }

        /// <summary>
        /// 框选右边文本，参考：OfficeTextBox SelectRight();
        /// </summary>
        public void SelectRight()
        {
            // With no selection, the character right of the caret is selected, or everything when
            // the box is empty.
            if (SelectionLength == 0)
            {
                if (this.IsEmptyText)
                {
                    this.SelectionStart = 0;
                    this.IsSelectedAll = true;
                }
                else if (CaretIndex != this.Text.Length)
                {
                    SelectionLength++;
                    this.SelectionStart = CaretIndex;
                }
            }
            else
            {
                // A selection left of the caret shrinks from its left end, keeping its right edge
                // at the caret. One starting at or after the caret grows to the right until the
                // text ends.
                if (SelectionStart < CaretIndex)
                {
                    SelectionLength--;
                    this.SelectionStart = CaretIndex - SelectionLength;
                }
                else if (SelectionStart + SelectionLength < this.Text.Length)
                {
                    SelectionLength++;
                }
            }
        }

        /// <summary>
        /// 鼠标选择文本，参考：OfficeTextBox SelectMouse();
        /// </summary>
        /// <param name="x"></param>
        public void SelectMouse(double x)
        {
            if (IsEmpty)
            {
                this.IsSelectedAll = true;
                return;
            }

            // length is the width of the characters before the caret, without CharGap. A press
            // within 1 unit of it clears the selection instead of starting one.
            var length = 0.0;
            if (CaretIndex > 0)
            {
                length = FontUtil.GetColorCharsWidth(ColorChars.GetRange(0, CaretIndex), FontSize);
            }

            //是否点击在光标位置，非移动，而取消选择范围
            if (Math.Abs(length - x) < 1)
            {
                this.SelectionLength = 0;
                return;
            }

            // The selection is anchored at the caret and grows one character at a time towards x.
            this.SelectionStart = CaretIndex;
            this.SelectionLength = 0;

            if (length > x)//是往左边开始拉选择 
            {
                // Going left, each character passed over completely is added. The character
                // containing x is added only if x is at or left of its midpoint. Example with
                // caret 2 and widths 8 and 6 (length 14): x=9 falls in the second character, whose
                // midpoint is 11, giving start 1, length 1. x=12 selects nothing.
                for (var i = CaretIndex; i > 0; i--)
                {
                    var cw = ColorChars[i - 1].GetWidth(FontSize);
                    var pCurWidth = length - cw;
                    if (x >= pCurWidth)
                    {
                        if (x <= length - cw / 2)
                        {
                            this.SelectionLength++;
                            this.SelectionStart--;
                        }
                        break;
                    }

                    this.SelectionLength++;
                    this.SelectionStart--;
                    length -= cw;
                }

            }
            else//往右边开始拉选择
            {
                // Going right, each width comes from the formatted text of that character. The
                // character containing x is added when x is at or past its midpoint.
                for (var i = CaretIndex; i < this.Text.Length; i++)
                {
                    var ft = FontUtil.GetFormattedText(ColorChars[i].Char, FontSize, null);
                    if (x <= length + ft.Width)
                    {
                        if (x >= length + ft.Width / 2)
                        {
                            this.SelectionLength++;
                        }
                        break;
                    }
                    this.SelectionLength++;
                    length += ft.Width;

                }
            }
        }

        /// <summary>
        /// 框选所有文本
        /// </summary>
        public void SelectAll()
        {
            // An empty box has no text to span, so it can only be flagged as fully selected.
            this.SelectionStart = 0;
            if (IsEmptyText)
            {
                this.IsSelectedAll = true;
            }
            else
            {
                this.SelectionLength = Text.Length;
            }
        }
        /// <summary>
        /// 往左移动光标插入点
        /// </summary>
        public bool CaretLeft()
        {
            // Leaving select-all puts the caret at the start, and leaving a partial selection puts
            // it at the selection's start. Otherwise the caret moves one left. False means it
            // could not move.
            if (this.IsSelectedAll)
            {
                this.CaretIndex = 0;
                this.IsSelectedAll = false;
                return true;
            }
            if (IsEmptyText)
            {
                return false;
            }

            if (SelectionLength != 0)
            {
                CaretIndex = this.SelectionStart;
                SelectionLength = 0;
                SelectionStart = 0;
            }
            else
            {
                if (CaretIndex == 0)
                {
                    return false;
                }
                CaretIndex--;
            }
            return true;
        }

        /// <summary>
        /// 往右移动插入点
        /// </summary>
        public bool CaretRight()
        {
            if (IsSelectedAll)
            {
                // Leaving select-all puts the caret at the end, and leaving a partial selection
                // puts it at the selection's end.
                this.CaretIndex = IsEmptyText ? 0 : Text.Length;
                IsSelectedAll = false;
                return true;
            }
            if (IsEmptyText)
            {
                return false;
            }

            if (SelectionLength != 0)
            {
                CaretIndex = SelectionLength + SelectionStart;
                SelectionLength = 0;
                SelectionStart = 0;
            }
            else
            {
                if (CaretIndex == Text.Length)
                {
                    return false;
                }
                CaretIndex++;
            }

            return true;
        }

        /// <summary>
        /// 尝试截取分数，并整理剩余分数前后文本框
        /// </summary>
        /// <param name="colorChars"></param>
        /// <returns></returns>
        public bool TryCut(out IEnumerable<ColorChar> colorChars)
        {
            colorChars = null;

            // Splits only when the caret is strictly inside the text. For caret 2 in "abcd", the
            // characters c and d are returned and "ab" stays. The returned list holds the removed
            // ColorChar objects themselves, and CaretIndex ends equal to the new length.
            if (IsEmptyText || CaretIndex == 0 || CaretIndex == this.Text.Length)
            {
                return false;
            }

            var chars = new List<ColorChar>();
            for (var i = this.CaretIndex; i < ColorChars.Count; i++)
            {
                chars.Add(ColorChars[i]);
            }
            ColorChars.RemoveRange(this.CaretIndex, ColorChars.Count - this.CaretIndex);
            this.UpdateText();
            this.RaiseTextChanged();
            colorChars = chars;
            return true;
        }
        #endregion

        /// <summary>
        /// 获取当前文本指定点，转换为Line线对的坐标
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public Point PointToLine(Point point)
        {
            // Starts from this box's own offset, then adds the Left and Top of each enclosing line
            // until it reaches one at level 0. From a SubLine it steps to the line that owns it.
            point.X += Left;
            point.Y += Top;

            var parent = Owner.Line;
            while (parent.Level != 0)
            {
                point.X += parent.Left;
                point.Y += parent.Top;
                if (parent is SubLine subLine)
                {
                    parent = subLine.Owner.Line;
                }
            }

            return point;
        }

        #region 光标相关

        /// <summary>
        /// 设置插入点，isLast为 true 设置尾部，isSpan为 true 用于分数上
        /// </summary>
        /// <param name="isLast"></param>
        /// <param name="isSpan"></param>
        public void SetCaretIndex(bool isLast = true, bool isSpan = false)
        {
            if (IsEmptyText)
            {
                CaretIndex = 0;
            }
            else
            {
                if (isLast)
                {
                    // isSpan keeps the caret one character in from the chosen end. With 5
                    // characters, the last position becomes 4 instead of 5 and the first becomes 1
                    // instead of 0.
                    CaretIndex = isSpan ? ColorChars.Count - 1 : ColorChars.Count;
                }
                else
                {
                    CaretIndex = isSpan ? 1 : 0;
                }
            }
        }

        #endregion
        public override void ClearText()
        {
            base.ClearText();
            // Resetting the caret also clears the selection through the setter.
            CaretIndex = 0;
        }

        #region private core methods
        /// <summary>
        /// 往左或往右删除一个字符，参考：OfficeTextBox RemoveChar();
        /// </summary>
        /// <param name="isDelete"></param>
        /// <returns></returns>
        private bool RemoveChar(bool isDelete)
        {
            // Delete removes the character right of the caret and keeps the caret in place.
            // Backspace removes the character left of it and moves the caret back.
            if (isDelete)
            {
                if (CaretIndex < 0 || CaretIndex >= ColorChars.Count)
                {
                    return false;
                }

                ColorChars.RemoveAt(CaretIndex);
            }
            else
            {
                var index = CaretIndex - 1;
                if (index < 0)
                {
                    return false;
                }
                ColorChars.RemoveAt(index);
                CaretIndex = index;
            }
            return true;
        }
        #endregion
    }
}
