/*
 * An editable formula canvas that hosts one edit line, copies that line's events into bindable
 * flags and keeps the caret scrolled into view. RefreshWord loads a word: it keeps the original as
 * a baseline, takes a clone as the working copy and rebuilds the edit line from it. InsertFormula
 * writes the edit line back into the working copy and reports whether it now differs from the
 * baseline. Reset clears both. Init, AddThing, RefreshWord and Reset set ChemistFactory.Owner to
 * this control first, so boxes and lines built during those calls take their editable form. Caret
 * scrolling only works once the host assigns Scroller.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RG.WPF.Chemist.Controls.BridgeControl;
using RG.WPF.Chemist.Converters;
using RG.WPF.Chemist.Enums;
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Models;
using RG.WPF.Chemist.Utils;
using ResUtil = RG.WPF.Toolkit.Utils.ResUtil;

namespace RG.WPF.Chemist.Controls
{
    /// <summary>
    ///     结构式
    /// </summary>
    public class BoxWord : Canvas, IBoxWord, INotifyPropertyChanged
    {
        #region Dependency Properties

        #region CanAddSymbol

        /// <summary>
        /// These are plain CLR properties, not dependency properties. Each setter hands its backing
        /// field to ElementUtil.Update. CanAddSymbol starts as true and the other flags start as
        /// false.
        /// </summary>
        private bool _canAddSymbol = true;

        public bool CanAddSymbol
        {
            get => _canAddSymbol;
            set => ElementUtil.Update(this, ref _canAddSymbol, value);
        }

        #endregion

        #region CanInsert

        /// <summary>
        /// True only while the edit line holds content. Active, RefreshWord and OnContentChanged
        /// set it, and Deactive and Reset clear it.
        /// </summary>
        private bool _canInsert;

        public bool CanInsert
        {
            get => _canInsert;
            set => ElementUtil.Update(this, ref _canInsert, value);
        }

        #endregion

        #region HasSelect

        private bool _hasSelect;

        public bool HasSelect
        {
            get { return _hasSelect; }
            set => ElementUtil.Update(this, ref _hasSelect, value);
        }

        #endregion

        #region HasContent

        /// <summary>
        /// OnContentChanged sets this together with CanInsert. Reset clears it.
        /// </summary>
        private bool _hasContent;

        public bool HasContent
        {
            get { return _hasContent; }
            set => ElementUtil.Update(this, ref _hasContent, value);
        }

        #endregion

        #endregion

        #region Properties

        private RWord _word;
        public string Id { get; set; }
        private IEditLine _line;
        /// <summary>
        /// The exact instance passed to RefreshWord, left untouched so InsertFormula can compare
        /// against it. It is null before any load and after Reset.
        /// </summary>
        private RWord _oriWord;
        /// <summary>
        /// Saves CanAddSymbol across a Deactive/Active pair, so reactivation restores the earlier
        /// value rather than the false that Deactive writes. OnCanAddSymbolChanged also updates it,
        /// so a change reported while inactive survives reactivation.
        /// </summary>
        private bool _lastCanAddSymbol;

        public RWord Word
        {
            get => _word;
            // Replacing the word disposes the previous instance, so that instance must not be used
            // elsewhere afterwards. Assigning the same instance does nothing. Assigning null
            // disposes the current word.
            set
            {
                if (_word != value)
                {
                    _word?.Dispose();
                    _word = value;
                }
            }
        }

        public IBoxLine Line => _line;
        public ScrollViewer Scroller { get; set; }

        /// <summary>
        /// No setter and no assignment, so it stays at the default 0 by 0 size.
        /// </summary>
        Size IBoxDocument.Size { get; }

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (s, e) => { };

        #endregion

        #region Constructors

        public BoxWord()
        {
            Init();
        }
        #endregion

        #region Methods

        /// <summary>
        ///     注销
        /// </summary>
        public void Deactive()
        {
            CanInsert = false;
            // The value is saved before it is cleared; reversing these two lines would make Active
            // restore false.
            _lastCanAddSymbol = CanAddSymbol;
            CanAddSymbol = false;
            _line.Deactive();
        }

        /// <summary>
        ///     激活
        /// </summary>
        public void Active()
        {
            // Insertion is allowed only when a line exists and is not empty.
            CanInsert = _line != null && !_line.IsEmpty;
            CanAddSymbol = _lastCanAddSymbol;
            _line?.Active();
        }

        /// <summary>
        ///     添加物体
        /// </summary>
        /// <param name="obj"></param>
        public void AddThing(object obj)
        {
            // The owner is set even when obj is null. The string form of obj is tried against
            // three enums in turn, and each enum that parses triggers its own action. A BoxType or
            // SymbolType name goes to the edit line. A BridgeType name adds a BridgeUI, built with
            // the fixed values 94 and 302, at the line's current left and top.
            ChemistFactory.Owner = this;
            if (obj == null) return;
            if (Enum.TryParse(obj.ToString(), out BoxType rboxType))
                _line.Add(rboxType);
            if (Enum.TryParse(obj.ToString(), out BridgeType rbridgeType))
                Children.Add(new BridgeUI(94, 302, new Point(_line.Left,_line.Top)));
            if (Enum.TryParse(obj.ToString(), out SymbolType rsymbolType))
                _line.Add(rsymbolType);
        }

        /// <summary>
        ///     初始化结构式
        /// </summary>
        /// <param name="word"></param>
        public void RefreshWord(RWord word)
        {
            if (word == null) return;
            ChemistFactory.Owner = this;
            // The caller's word is kept as the baseline, and only the clone is edited. The Word
            // setter disposes the previous working copy.
            _oriWord = word;
            Word = word.Clone();
            // The original's line is converted with the edit ruler, and only the first resulting
            // line is loaded into the edit line.
            var lines = RWordUtil.Convert(word.Line, ConvertRuler.EditRuler);
            if (lines.Any())
            {
                _line.ClearFocus(true);
                lines.First().ToLine(Line);
                _line.CaretEnd();
                // Resets the left inset to the same 20 that Init uses.
                Line.Left = 20;
            }
            // Both flags become true even when the conversion yields no lines.
            CanInsert = true;
            HasContent = true;
        }

        /// <summary>
        ///     插入公式
        /// </summary>
        public bool InsertFormula()
        {
            // A brand-new formula gets a working word and a GUID id on first insert. An existing
            // id is kept.
            if (Word == null) Word = new RWord();
            if (string.IsNullOrEmpty(Word.Id)) Word.Id = Guid.NewGuid().ToString();
            // The old line is disposed before the snapshot of the edit line replaces it.
            Word.Line?.Dispose();
            Word.Line = Line.ToRLine();
            
            // Returns true for a new formula (no baseline) or when the content changed. For
            // example, RefreshWord(w) followed by no edits makes IsEqual true with a non-null
            // baseline, so the result is false.
            return !RWordUtil.IsEqual(Word, _oriWord) || _oriWord == null;
        }

        /// <summary>
        ///     重置公式
        /// </summary>
        public void Reset()
        {
            ChemistFactory.Owner = this;

            _line.Reset();
            _oriWord = null;
            Word = null;
            CanInsert = false;
            HasContent = false;
        }

        /// <summary>
        ///     改变字符颜色
        /// </summary>
        /// <param name="brush"></param>
        public void ChangeColor(Brush brush)
        {
            // Recolors only when the line has a selected box. Otherwise the call does nothing.
            if (_line.HasSelectedBox) _line.ChangeColor(brush);
        }

        public void Backspace()
        {
            _line.Backspace();
        }

        void IBoxDocument.ChangeColor(Brush oldBrush, Brush newBrush, bool needReset)
        {
            
        }

        #endregion

        #region Private Methods

        private void Init()
        {
            // Owner must be this before EditLine is constructed, so that boxes it creates are
            // editable. The event handlers and the canvas child are attached only when the line is
            // a FrameworkElement.
            ChemistFactory.Owner = this;
            _line = new EditLine(this);

            if (_line is FrameworkElement line)
            {
                line.SizeChanged += OnChildSizeChanged;
                _line.CanAddSymbolChanged += OnCanAddSymbolChanged;
                _line.ContentChanged += OnContentChanged;
                _line.CaretXChanged += OnCaretXChanged;
                _line.HasSelectChanged += OnHasSelectChanged;

                _line.Left = 20; // 左侧空出一个字符左右的距离
                Children.Add(line);
            }

            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Center;
        }

        private void OnHasSelectChanged(object sender, bool e)
        {
            HasSelect = e;
        }

        /// <summary>
        /// Keeps the caret visible horizontally. The caret x is padded by 30 and skipped if
        /// unchanged. left and right are read before UpdateLayout, and UpdateLayout refreshes
        /// ExtentWidth. Nothing scrolls when the content fits. A caret exactly at the extent
        /// scrolls to the end. A caret inside (left + 30, right) stays put. Otherwise left shifts
        /// by the caret's movement. For example, with left 100, right 500, and the caret moving
        /// from 120 to 110, left becomes 90 and the caret fits, so the view scrolls to 90. If the
        /// caret still falls outside, the view jumps so the caret sits at the right edge.
        /// </summary>
        private void OnCaretXChanged(object sender, double caretX)
        {
            if (Scroller == null) return;
            caretX += 30; // 设置光标最左边的缓冲区为光标宽度
            if (caretX == _lastCaretX) return;
            var lastCaretX = _lastCaretX;
            _lastCaretX = caretX;
            var left = Scroller.HorizontalOffset;
            var right = Scroller.ViewportWidth + left;
            Scroller.UpdateLayout();
            if (Scroller.ExtentWidth <= Scroller.ViewportWidth) return;
            if (caretX == Scroller.ExtentWidth)
            {
                Console.WriteLine("光标在末尾");
                Scroller.ScrollToHorizontalOffset(Scroller.ExtentWidth);
            }
            else
            {
                Console.WriteLine(
                    $"ExtentWidth:{Scroller.ExtentWidth} lastCaretX:{lastCaretX} caretX:{caretX} left:{left} right:{right}");
                if (caretX > left + 30 && caretX < right)
                {
                    Console.WriteLine("光标显示在可视区域");
                }
                else
                {
                    Console.Write("光标没有显示在可视区域");
                    var offset = caretX - lastCaretX;
                    left += offset;
                    if (caretX >= left && caretX <= right)
                    {
                        Scroller.ScrollToHorizontalOffset(left);
                        Console.WriteLine("缓慢滑动");
                    }
                    else
                    {
                        Scroller.ScrollToHorizontalOffset(caretX - Scroller.ViewportWidth);
                        Console.WriteLine("急速滑动");
                    }
                }
            }
        }

        /// <summary>
        /// NaN compares unequal to everything, so the first caret event is never skipped.
        /// </summary>
        private double _lastCaretX = double.NaN;

        public event EventHandler EmptyDocument;

        private void OnContentChanged(object sender, bool isEmpty)
        {
            // EmptyDocument fires every time the line reports empty, not only on a transition.
            HasContent = CanInsert = !isEmpty;
            if (isEmpty)
                EmptyDocument?.Invoke(this, EventArgs.Empty);
        }

        private void OnCanAddSymbolChanged(object sender, bool canAddSymbol)
        {
            // Both fields are updated so that a later Deactive/Active pair restores the latest
            // value.
            CanAddSymbol = canAddSymbol;
            _lastCanAddSymbol = canAddSymbol;
        }

        private void OnChildSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A Canvas does not size itself to its children by default. Invalidating the measure
            // reruns MeasureOverride, which asks ElementUtil.GetRenderSize for a size.
            InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return ElementUtil.GetRenderSize(this, constraint);
        }

        #endregion
    }
}
