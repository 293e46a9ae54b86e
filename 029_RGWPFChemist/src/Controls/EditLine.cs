/*
 * Implements an editable formula line made of boxes: plain text boxes, subscript and superscript
 * boxes, boxes with text above and below, and arrow boxes that carry a top and a bottom subline.
 * Mouse, keyboard and text input become caret moves, selections, insertions and deletions across
 * those boxes. The caret either sits inside a text box (FocusedTextBox), or is a "big caret"
 * beside a non-text box, which is marked by FocusedTextBox being the sentinel _tempTextBox
 * together with _focusedBox, _isFocusedBoxLeft and _tempCaretX. Selection state is kept in
 * SelectedBoxes, _selectedLine and four region edges that start as NaN. After edits, UpdateCaret
 * recomputes the caret, events report content, selection, caret X and whether symbols may be
 * added, and content edits send the line's text to ChemistWindow.Instance.InputMatch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Remoting;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Com.Zenvelin.Utils;
using MColor = System.Windows.Media.Color;
using MColorConverter = System.Windows.Media.ColorConverter;
using RG.WPF.Chemist.Models;
using RG.WPF.Chemist.Enums;
using RG.WPF.Chemist.Utils;
using RG.WPF.Chemist.Interfaces;

namespace RG.WPF.Chemist.Controls
{
    public class EditLine : BaseBoxLine, IEditLine
    {
        /// <summary>
        /// 编辑区域的padding
        /// </summary>
        public static readonly double EditRegionPadding = 10;

        /// <summary>
        /// 光标cursor所在的当前TextBox
        /// </summary>
        private ITextBox _focusedTextBox;
        /// <summary>
        /// Caret end points in this control's coordinates, set only by UpdateCaret. CaretTop.X is
        /// the value that CaretXChanged reports.
        /// </summary>
        public Point CaretTop { get; private set; }
        public Point CaretBottom { get; private set; }
        /// <summary>
        /// 光标cursor所在的暂存的坐标x值
        /// </summary>
        private double _tempCaretX;
        /// <summary>
        /// True when the big caret sits left of _focusedBox and false when it sits right of it. It
        /// decides the insert index in Input and Add, and which neighbour Delete or Backspace
        /// removes.
        /// </summary>
        private bool _isFocusedBoxLeft;
        /// <summary>
        /// Set by a press with ClickCount above one and consumed by OnMouseUp, which then selects
        /// all. Dragging in between resets it.
        /// </summary>
        private bool _isDoubleClick;
        public ITextBox FocusedTextBox
        {
            get => _focusedTextBox;
            // Moving focus to a different box turns the old box's IsInput off. The current box
            // always gets IsInput true, even when it is assigned again. A real text box has the
            // hidden TextInput focused onto it, the sentinel focuses TextInput plainly, and null
            // focuses nothing. Every assignment re-evaluates CanAddSymbolChanged.
            private set
            {
                if (_focusedTextBox != value)
                {
                    if (_focusedTextBox != null)
                        _focusedTextBox.IsInput = false;
                    _focusedTextBox = value;
                }
                if (_focusedTextBox != null)
                    _focusedTextBox.IsInput = true;
                if (value != _tempTextBox)
                {
                    if (value != null)
                        _input.Focus(value);
                }
                else
                {
                    if (IsBigCaret())
                        _input.Focus();
                }
                RaiseCanAddSymbolChanged();
            }
        }


        /// <summary>
        /// Hidden text input child that holds keyboard focus during editing. Its PreviewTextInput
        /// event feeds InputText.
        /// </summary>
        private TextInput _input;
        /// <summary>
        /// Child layer whose CaretMode switches between input, selected and default; it is bound to
        /// this control in Init.
        /// </summary>
        private CaretLayer _caretLayer;
        /// <summary>
        /// Text box that Active restores focus to; it is set by CaretEnd, Reset and Deactive. It
        /// can be the sentinel when the line ends with a non-text box.
        /// </summary>
        private ITextBox _lastTextBox;
        /// <summary>
        /// Line that holds the current selection, either the root line or a subline, and null when
        /// nothing is selected. Remove, InputText and UpdateCandidateBar index into its Boxes.
        /// </summary>
        private IBoxLine _selectedLine;
        /// <summary>
        /// Word handed to ChemistFactory.Owner before each box is constructed in this class.
        /// </summary>
        private IBoxWord _boxWord;
        /// <summary>
        /// True only when all four region edges are numbers. ClearSelectedRegion sets them to NaN,
        /// so a single NaN edge means there is no selection.
        /// </summary>
        public bool HasSelectedBox => !(double.IsNaN(SelectedRegionTop) || double.IsNaN(SelectedRegionBottom) ||
                                        double.IsNaN(SelectedRegionLeft) || double.IsNaN(SelectedRegionRight));
        /// <summary>
        /// Empty means either no boxes at all, or exactly one NormalBox with zero characters, which
        /// is the state that Init and Reset leave.
        /// </summary>
        public bool IsEmpty => Boxes.Count == 0 || (Boxes.Count == 1 && Boxes[0] is NormalBox b && b.TextBlock.ColorChars.Count == 0);

        /// <summary>
        /// The root line starts with its baseline lowered by the padding and an I-beam cursor. Its
        /// background is almost fully transparent, so presses on empty areas still hit the control.
        /// Init then builds the child elements and the first empty box.
        /// </summary>
        public EditLine(IBoxWord word) : base(0)
        {
            _boxWord = word;
            Padding = EditRegionPadding;
            BaseLineTop = Padding;
            Cursor = Cursors.IBeam;
            Background = new SolidColorBrush((MColor)MColorConverter.ConvertFromString("#01000000"));
            Init();
        }

        #region Event
        /// <summary>
        /// The second press of a double click only sets the flag and returns, so OnMouseUp can turn
        /// it into select-all. A single press clears the selection, records the drag start and
        /// captures the mouse, so moves outside the control still arrive. It then places the caret
        /// through HitLine.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                _isDoubleClick = true;
                e.Handled = true;
                return;
            }
            ClearSelectStatus();
            _downPoint = e.GetPosition(this);
            Mouse.Capture(this);
            e.Handled = true;
            HitLine(this, e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // A NaN press point means no press has been recorded in this control yet.
            if (double.IsNaN(_downPoint.X))
                return;
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            if (FocusedTextBox == null)
                return;

            #region Select
            // The selection rectangle runs from the press point to the current point. No movement
            // returns early, so a plain click does not start a selection.
            var movePoint = e.GetPosition(this);
            if (_downPoint.X == movePoint.X && _downPoint.Y == movePoint.Y)
                return;
            _isDoubleClick = false;
            var region = new Rect(_downPoint, movePoint);
            // The selection is rebuilt from scratch on every move: the region is cleared, then
            // MouseSelectLine recomputes the boxes and the region for the whole rectangle.
            FocusedTextBox.IsInput = false;
            var geometry = new RectangleGeometry { Rect = region };
            ClearSelectedRegion();
            MouseSelectLine(this, geometry, _downPoint, movePoint);
            RaiseCanAddSymbolChanged();
            UpdateCandidateBar();
            RaiseHasSelect();
            // Caret mode follows the result. Any region shows selection and turns input state off,
            // while an empty result returns to input mode.
            if (HasSelectedBox)
            {
                _caretLayer.CaretMode = CaretMode.Selected;
                FocusedTextBox.IsInput = false;
            }
            else
            {
                FocusedTextBox.IsInput = true;
                _caretLayer.CaretMode = CaretMode.Input;
            }
            _caretLayer.InvalidateVisual();
            #endregion

            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            // Capture is released only when this control holds it.
            if (Equals(Mouse.Captured, this))
                Mouse.Capture(null);
            // The flag left by the second press selects everything once the button is up.
            if (_isDoubleClick)
            {
                _isDoubleClick = false;
                SelectAll();
            }
        }

        /// <summary>
        /// Keys are dispatched only for an exact modifier state: none, Control alone or Shift
        /// alone. Other combinations, and any key while no text box has focus, are left unhandled.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (FocusedTextBox == null)
                return;
            var isHandle = false;
            switch (e.KeyboardDevice.Modifiers)
            {
                case ModifierKeys.None:
                    isHandle = KeyboardNature(e.Key);
                    break;
                case ModifierKeys.Control:
                    isHandle = KeyboardControl(e.Key);
                    break;
                case ModifierKeys.Shift:
                    isHandle = KeyboardShift(e.Key);
                    break;

            }
            e.Handled = isHandle;
        }

        /// <summary>
        /// Text typed into the hidden input is routed into the line through InputText.
        /// </summary>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Console.WriteLine("OnPreviewTextInput");
            InputText(e.Text);
        }

        /// <summary>
        /// Focus is pulled back to the hidden input only when it moved to another element in the
        /// same window and the caret is in input mode. Null focus, or focus moving to another
        /// window, is left alone.
        /// </summary>
        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Console.WriteLine("OnLostKeyboardFocus " + e.NewFocus);
            if (e.NewFocus == null)
                return;
            var another = Window.GetWindow(e.NewFocus as DependencyObject);
            var me = Window.GetWindow(this);
            if (another != me)
                return;
            if (_caretLayer.CaretMode == CaretMode.Input)
                Keyboard.Focus(_input);
        }

        /// <summary>
        /// Active does nothing before IsLoaded is true, so focus on _lastTextBox is first restored
        /// here.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Active();
        }
        #endregion

        #region Init
        /// <summary>
        /// Caret layer and hidden input are added as children before the first box is inserted.
        /// CaretEnd then sets _lastTextBox to that empty box, so OnLoaded can focus it. Both
        /// helpers are marked parasite through ElementUtil.
        /// </summary>
        private void Init()
        {
            _caretLayer = new CaretLayer(this);
            _caretLayer.SetBinding(this);
            ElementUtil.SetIsParasite(_caretLayer, true);
            Children.Add(_caretLayer);
            _input = new TextInput(this);
            ElementUtil.SetIsParasite(_input, true);
            _input.PreviewTextInput += OnPreviewTextInput;
            _input.LostKeyboardFocus += OnLostKeyboardFocus;
            Children.Add(_input);
            ChemistFactory.Owner = _boxWord;
            Insert(-1, new NormalBox(this));
            CaretEnd();
            Loaded += OnLoaded;
        }
        #endregion

        #region 点击
        /// <summary>
        /// Press position in this control's coordinates; it stays NaN until the first press.
        /// </summary>
        private Point _downPoint = new Point(double.NaN, double.NaN);

        /// <summary>
        /// Picks a caret beside a clicked box by which half was hit, and prefers a neighbouring
        /// NormalBox's text over a big caret. Example with Left 100, Right 140 and x 130: 30 &gt;
        /// 10 means the right half, so the caret goes to the start of the next NormalBox. Failing
        /// that, it goes to the end of this box if it is a NormalBox, else a big caret is placed
        /// right of the box.
        /// </summary>
        private void HitBox(IBox box, double x)
        {
            var left = box.Left;
            var right = box.Right;
            var isHit = true;
            var isLeft = false;
            if (x - left > right - x)
            {
                // 点击在box的右侧
                if (box.NextBox is NormalBox next)
                {
                    SetFocusedTextBox(next.TextBlock as ITextBox, false, false);
                    UpdateCaret();
                    isHit = false;
                }
                else if (box is NormalBox current)
                {
                    SetFocusedTextBox(current.TextBlock as ITextBox, true, false);
                    UpdateCaret();
                    isHit = false;
                }
                else
                    isLeft = false;
            }
            else
            {
                // 点击在box的左侧
                if (box.PrevBox is NormalBox prev)
                {
                    SetFocusedTextBox(prev.TextBlock as ITextBox, true, false);
                    UpdateCaret();
                    isHit = false;
                }
                else if (box is NormalBox current)
                {
                    SetFocusedTextBox(current.TextBlock as ITextBox, false, false);
                    UpdateCaret();
                    isHit = false;
                }
                else
                    isLeft = true;
            }

            // The big caret is placed, and the hidden input focused plainly, only when no text box
            // took the caret.
            if (isHit)
            {
                SetBigCaret(box, isLeft);
                UpdateCaret();
                _input.Focus();
            }
        }

        /// <summary>
        /// Hit-tests one line and recurses into the sublines of arrow boxes. With no box under the
        /// point, a point left of 0 maps to the first box and a point beyond the last box maps to
        /// the last box; anything else is no hit. Returns true when a caret was placed.
        /// </summary>
        private bool HitLine(IBoxLine line, MouseButtonEventArgs e)
        {
            if (line == null || e == null)
                return false;

            var point = e.GetPosition(line as FrameworkElement);
            var hitBoxes = line.Boxes.Where(b => b.Contains(point)).ToList();
            if (hitBoxes.Count == 0)
            {
                if (point.X < 0)
                    hitBoxes.Add(line.Boxes[0]);
                else if (point.X > Boxes.Last().Right)
                    hitBoxes.Add(line.Boxes.Last());
            }
            foreach (var box in hitBoxes)
            {
                // For boxes with top and bottom lines, the click goes into whichever subline
                // contains the point. A hit elsewhere on the box places a caret at its side.
                if (box is HasLineBox hasLine)
                {
                    if (VectorUtil.Contain(hasLine.TopLine, point))
                    {
                        HitLine(hasLine.TopLine, e);
                        return true;
                    }

                    if (VectorUtil.Contain(hasLine.BtmLine, point))
                    {
                        HitLine(hasLine.BtmLine, e);
                        return true;
                    }
                    HitBox(box, point.X);
                    return true;
                }

                // Other boxes may report an inner text box. If that box's Input at the local X
                // returns false, the click is reported as not handled.
                var hit = box.HitBox(e);
                if (hit != null)
                {
                    if (!hit.Input(e.GetPosition(hit as FrameworkElement).X))
                        return false;
                    FocusedTextBox = hit;
                    UpdateCaret();
                    return true;
                }
                // Only the first hit box is used, since every branch returns.
                HitBox(box, point.X);
                return true;
            }
            return false;
        }
        #endregion

        #region Input
        /// <summary>
        /// Replaces any selection with the typed text. A selection inside one text box, or inside
        /// one TopBox's top or bottom text, goes straight to Input. Otherwise the selected boxes
        /// are removed and a caret is set just after the box before the first removed one, or at
        /// the line start, before Input runs.
        /// </summary>
        private void InputText(string text)
        {
            if (HasSelectedBox)
            {
                var isBox = false;
                // 处理选中公式的输入
                if (SelectedBoxes.Count == 1)
                {
                    // 选中单个Box时，判断是否是大框选中，且不是上下文字
                    if (SelectedBoxes[0] is BaseNormalBox)
                    {
                        Input(text);
                        isBox = true;
                    }
                    else if (SelectedBoxes[0] is TopBox topBox)
                    {
                        // 判断上下文字是否有选中

                        if (topBox.IsSelectedTop != null)
                        {
                            Input(text);
                            isBox = true;
                        }
                    }
                }

                if (!isBox)
                {
                    #region Box删除准备
                    var firstBox = SelectedBoxes[0];
                    var currLine = _selectedLine;
                    var firstIndex = currLine.Boxes.IndexOf(firstBox);
                    foreach (var box in SelectedBoxes)
                    {
                        currLine.Remove(box);
                    }
                    #endregion

                    #region 获取光标焦点
                    // With a NormalBox before the removed range, the text is appended to its end.
                    // With another box there, a big caret right of that box is used. At index 0, a
                    // big caret with a null _focusedBox makes Input insert at position 0 of
                    // _focusedLine.
                    if (firstIndex > 0)
                    {
                        var nearPrev = currLine.Boxes[firstIndex - 1];
                        if (nearPrev is NormalBox prev)
                        {
                            // 设置光标位置
                            SetFocusedTextBox(prev.TextBlock as ITextBox, true, false);
                            Input(text);
                        }
                        else
                        {
                            _focusedBox = nearPrev;
                            _focusedLine = _focusedBox.Line;
                            _isFocusedBoxLeft = false;
                            FocusedTextBox = _tempTextBox;
                            Input(text);
                        }
                    }
                    else
                    {
                        _focusedBox = null;
                        _focusedLine = _selectedLine;
                        FocusedTextBox = _tempTextBox;
                        Input(text);
                    }
                    #endregion
                }
                ClearSelectStatus();
            }
            else
            {
                Input(text);
            }

            // Whitespace-only text skips matching and the content event; the Space key path raises
            // the content event itself.
            if (string.IsNullOrEmpty(text.Trim()))
                return;

            MatchChemist();
            RaiseContentChangedEvent();
        }

        /// <summary>
        /// Sends the plain-text form of the whole root line to the window's matcher after content
        /// edits.
        /// </summary>
        private void MatchChemist()
        {
            ChemistWindow.Instance.InputMatch(ToRLine().ToText());
        }
        #endregion

        #region 事件处理
        /// <summary>
        /// Decides whether symbol boxes may be added now and raises CanAddSymbolChanged. With a
        /// selection it is false in lines of Level 2 or deeper, for a single sub or superscript
        /// box, or for a TopBox with its top text selected. Without a selection it is false when
        /// nothing has focus, when the text box is superior, or when the caret's line is Level 2 or
        /// deeper.
        /// </summary>
        private void RaiseCanAddSymbolChanged()
        {
            var can = true;
            if (HasSelectedBox)
            {
                // A region with no boxes behind it is stale, so selection status is cleared and
                // the result stays true.
                if (SelectedBoxes.Count == 0)
                    ClearSelectStatus();
                else if (_selectedLine.Level >= 2)
                    can = false;
                else if (SelectedBoxes.Count == 1)
                {
                    if (SelectedBoxes[0] is SubBox || SelectedBoxes[0] is SuperBox)
                        can = false;
                    else if (SelectedBoxes[0] is TopBox topBox && topBox.IsSelectedTop == true)
                        can = false;
                }
            }
            else if (FocusedTextBox == null || FocusedTextBox.IsSuperior)
                can = false;
            else if (IsBigCaret())
            {
                // A big caret with a null _focusedBox uses _focusedLine, which InputText sets when
                // inserting at the start of a line.
                var line = _focusedBox != null ? _focusedBox.Line : _focusedLine;
                if (line.Level >= 2)
                    can = false;
            }
            else if (FocusedTextBox.Owner.Line.Level >= 2)
                can = false;
            CanAddSymbolChanged?.Invoke(this, can);
        }
        public event EventHandler<bool> CanAddSymbolChanged;

        /// <summary>
        /// Reports IsEmpty, so listeners learn whether the line still holds content.
        /// </summary>
        private void RaiseContentChangedEvent()
        {
            ContentChanged?.Invoke(this, IsEmpty);
        }
        public event EventHandler<bool> ContentChanged;

        private void RaiseCaretXChanged()
        {
            CaretXChanged?.Invoke(this, CaretTop.X);
        }
        public event EventHandler<double> CaretXChanged;

        private void RaiseHasSelect()
        {
            HasSelectChanged?.Invoke(this, HasSelectedBox);
        }
        public event EventHandler<bool> HasSelectChanged;


        #endregion

        #region 添加
        /// <summary>
        /// Puts the caret after the last box: at the end of its text if it is a NormalBox,
        /// otherwise as a big caret on its right. The target is remembered in _lastTextBox.
        /// </summary>
        public void CaretEnd()
        {
            var last = Boxes.Last();
            if (last is NormalBox normal)
            {
                _lastTextBox = normal.TextBlock as ITextBox;
                _lastTextBox.SetCaretIndex(true, false);
            }
            else
            {
                SetBigCaret(last, false);
                _lastTextBox = _tempTextBox;
            }
            UpdateCaret();
        }

        /// <summary>
        /// Inserts a new structural box at the caret, in the caret's line, falling back to
        /// _lastTextBox when nothing has focus. The index starts at the host, meaning the big-caret
        /// box or the focused text's owner, and then shifts. An empty root line replaces its lone
        /// box, a big caret inserts on its side, and a caret in mid-text splits the text.
        /// </summary>
        public void Add(BoxType type)
        {
            if (_lastTextBox == null && FocusedTextBox == null)
                return;
            if (FocusedTextBox == null)
                FocusedTextBox = _lastTextBox;
            IBox box;
            var host = IsBigCaret() ? _focusedBox : FocusedTextBox.Owner;
            var line = host.Line;
            if (line == null)
            {
                LogUtil.Log.Error("Add(BoxType type) Host.Line is Null!!!");
                return;
            }
            ChemistFactory.Owner = _boxWord;
            switch (type)
            {
                case BoxType.Super:
                    box = new SuperBox(line);
                    break;
                case BoxType.Sub:
                    box = new SubBox(line);
                    break;
                case BoxType.Top:
                    box = new TopBox(line);
                    break;
                case BoxType.Equal:
                case BoxType.DoubleEqual:
                case BoxType.LeftArrow:
                case BoxType.RightArrow:
                    // Arrow kinds map by offset from Equal: Equal becomes ArrowType 1, and a
                    // BoxType that lies n values after Equal becomes n + 1.
                    box = new HasLineBox(line, (ArrowType)(type - BoxType.Equal + 1));
                    break;
                case BoxType.Normal:
                    box = new NormalBox(line);
                    break;
                default:
                    LogUtil.Log.Debug("Add(BoxType)- can support BoxType: " + type);
                    return;
            }

            var index = line.Boxes.IndexOf(host);
            // On an empty root line its only empty box is dropped, so the new box stands alone at
            // index 0.
            if (IsEmpty)
            {
                Remove(Boxes[0]);
                index = 0;
            }
            else if (IsBigCaret())
            {
                index = _isFocusedBoxLeft ? index : index + 1;
            }
            else if (host is NormalBox && FocusedTextBox.CaretIndex > 0 && FocusedTextBox.CaretIndex < FocusedTextBox.Text.Length)
            {
                if (FocusedTextBox.TryCut(out var chars))
                {
                    UpdateBox(host);
                    index++;
                    var split = new NormalBox(line, chars);
                    split.TextBlock.FontSize = line.BaseFontSize;
                    line.Insert(index, split);
                }
            }
            else if (box is SuperBox || box is SubBox)
            {
                index++;
            }
            else if (FocusedTextBox.IsEmptyText || FocusedTextBox.CaretIndex > 0)
            {
                index++;
            }
            // The new box then takes the caret at its start, because isLast is false. Arrow boxes
            // also trigger matching.
            line.Insert(index, box);
            InputBox(box, false);
            RaiseContentChangedEvent();
            if (box is HasLineBox)
                MatchChemist();
        }

        /// <summary>
        /// Types the single character for the symbol at the caret through Input, then matches and
        /// reports content. None and values outside the switch do nothing.
        /// </summary>
        public void Add(SymbolType symbol)
        {
            if (FocusedTextBox == null)
                return;
            var text = "";
            switch (symbol)
            {
                case SymbolType.None:
                    return;
                case SymbolType.Heat:
                    text = "△";
                    break;
                case SymbolType.UpArrow:
                    text = "↑";
                    break;
                case SymbolType.DownArrow:
                    text = "↓";
                    break;
            }
            if (text == "")
                return;
            Input(text);
            MatchChemist();
            RaiseContentChangedEvent();
        }

        /// <summary>
        /// Returns the line to one empty NormalBox holding the caret. The hidden input is reset
        /// even when the line is already empty, which then returns early. Each box is removed from
        /// this host before the list is cleared.
        /// </summary>
        public void Reset()
        {
            _input.Reset();
            if (IsEmpty)
                return;
            ClearSelectStatus();
            Boxes.ForEach(b => b.RemoveInHost(this));
            Boxes.Clear();
            ChemistFactory.Owner = _boxWord;
            var normal = new NormalBox(this);
            Insert(-1, normal);
            _lastTextBox = normal.TextBlock as ITextBox;
            SetFocusedTextBox(_lastTextBox, true, false);
            UpdateCaret();
        }

        /// <summary>
        /// Recolours every selected box; the last argument is true when more than one box is
        /// selected.
        /// </summary>
        public void ChangeColor(Brush brush)
        {
            foreach (var box in SelectedBoxes)
            {
                box.ChangeColor(null, brush, false, SelectedBoxes.Count != 1);
            }
        }
        #endregion

        #region 输入框焦点控制
        /// <summary>
        /// Box the big caret stands next to. When it is null under a big caret, the caret is at the
        /// start of _focusedLine.
        /// </summary>
        private IBox _focusedBox;
        /// <summary>
        /// Line used by the big caret when _focusedBox is null.
        /// </summary>
        private IBoxLine _focusedLine;

        /// <summary>
        /// Places the big caret beside a box, recording the box, the side and _selectedLine. X is
        /// half a character gap outside the edge: Right 140 with a CharGap of 4 gives 142 on the
        /// right side. Focus switches to the sentinel last, so the setter sees the new state.
        /// </summary>
        private void SetBigCaret(IBox box, bool isLeft)
        {
            if (box == null)
                return;
            _focusedBox = box;
            _selectedLine = _focusedBox.Line;
            _isFocusedBoxLeft = isLeft;
            _tempCaretX = isLeft ? _focusedBox.Left - FontUtil.CharGap / 2 : FontUtil.CharGap / 2 + _focusedBox.Right;
            FocusedTextBox = _tempTextBox;
        }

        /// <summary>
        /// Sentinel text box that is never inserted into a line. FocusedTextBox being equal to it
        /// is exactly what IsBigCaret tests.
        /// </summary>
        private ITextBox _tempTextBox = new MultiColorTextBox(null);

        /// <summary>
        /// Positions the caret inside textBox first, with isLast choosing end or start and isSpan
        /// passed through, and then makes it the focused box. Null is ignored.
        /// </summary>
        private void SetFocusedTextBox(ITextBox textBox, bool isLast, bool isSpan)
        {
            if (textBox == null)
                return;
            if (FocusedTextBox != null)
                FocusedTextBox.IsInput = false;
            textBox.SetCaretIndex(isLast, isSpan);
            FocusedTextBox = textBox;
        }

        /// <summary>
        /// 当前输入框焦点是否是大框
        /// </summary>
        /// <returns></returns>
        private bool IsBigCaret()
        {
            return FocusedTextBox == _tempTextBox;
        }
        #endregion
        #region 焦点切换Line
        /// <summary>
        /// Enters a line at its end or start. A NormalBox at that end takes a text caret; any other
        /// box gets a big caret on its outer side.
        /// </summary>
        private void SwitchLine(IBoxLine line, bool isLast)
        {
            if (line == null)
                return;
            var next = isLast ? line.Boxes.Last() : line.Boxes.First();
            if (next is NormalBox boxNormalBox)
            {
                var box = boxNormalBox.TextBlock as ITextBox;
                SetFocusedTextBox(box, isLast, false);
            }
            else
            {
                SetBigCaret(next, !isLast);
            }
        }

        /// <summary>
        /// Leaves a subline of an arrow box. Caret order across such a box is: before it, top line,
        /// bottom line, after it. So going back from the top line or forward from the bottom line
        /// leaves the box, and the other two moves cross between the sublines. Sublines with other
        /// owners do nothing.
        /// </summary>
        private void SwitchSubline(ISubLine line, bool isPrev)
        {
            if (line == null)
                return;

            if (line.Owner is HasLineBox hasLine)
            {
                if (line == hasLine.TopLine)
                {
                    if (isPrev)
                    {
                        SwitchBox(hasLine, true);
                    }
                    else
                    {
                        SwitchLine(hasLine.BtmLine, false);
                    }
                }
                else
                {
                    if (isPrev)
                    {
                        SwitchLine(hasLine.TopLine, true);
                    }
                    else
                    {
                        SwitchBox(hasLine, false);
                    }
                }
            }
        }


        /// <summary>
        /// Moves the caret into switchBox, the neighbour of curBox in the given direction. Text
        /// boxes take the caret at their near end. A TopBox is entered through BtmBlock when moving
        /// left and TopBlock when moving right, and arrow boxes through their near subline. Leaving
        /// a non-text box without a big caret first puts the big caret beside curBox, so crossing
        /// takes a second key press.
        /// </summary>
        private void SwitchBox(IBox switchBox, IBox curBox, bool isPrev)
        {
            if (curBox == null || switchBox == null)
                return;

            if (switchBox is NormalBox normal)
            {
                if (normal.TextBlock is ITextBox textBox)
                {
                    if (curBox is NormalBox)
                        SetFocusedTextBox(textBox, isPrev, true);
                    else if (curBox is TopBox)
                        SetFocusedTextBox(textBox, isPrev, !isPrev);
                    else if (curBox is BaseNormalBox)
                        SetFocusedTextBox(textBox, isPrev, false);
                }
            }
            else if (switchBox is TopBox top)
            {
                if (curBox is NormalBox)
                {
                    if (isPrev)
                        SetFocusedTextBox(top.BtmBlock as ITextBox, true, true);
                    else
                        SetFocusedTextBox(top.TopBlock as ITextBox, false, false);
                }
                else
                {
                    if (IsBigCaret())
                    {
                        if (isPrev)
                            SetFocusedTextBox(top.BtmBlock as ITextBox, true, false);
                        else
                            SetFocusedTextBox(top.TopBlock as ITextBox, false, false);
                    }
                    else
                    {
                        SetBigCaret(curBox, isPrev);
                    }
                }
            }
            else if (switchBox is BaseNormalBox baseNormal)
            {
                if (curBox is NormalBox)
                {
                    SetFocusedTextBox(baseNormal.TextBlock as ITextBox, isPrev, false);
                }
                else
                {
                    if (IsBigCaret())
                    {
                        SetFocusedTextBox(baseNormal.TextBlock as ITextBox, isPrev, false);
                    }
                    else
                    {
                        SetBigCaret(curBox, isPrev);
                    }
                }
            }
            else if (switchBox is HasLineBox hasLine)
            {
                if (curBox is NormalBox || IsBigCaret())
                {
                    if (isPrev)
                    {
                        SwitchLine(hasLine.BtmLine, true);
                    }
                    else
                    {
                        SwitchLine(hasLine.TopLine, false);
                    }
                }
                else
                {
                    TrySetBigCaret(hasLine, isPrev, false);
                }
            }
        }

        /// <summary>
        /// Moves one step left or right from curBox, normally the focused text's owner; under a big
        /// caret a null curBox is replaced by _focusedBox. Text boxes move to a neighbour through
        /// TrySwitchBox. For other boxes, the big caret's side or the focused inner block decides
        /// whether to step into the box or out past it. For a TopBox going right, the order is: big
        /// caret left, TopBlock, BtmBlock, then the next text or a big caret right.
        /// </summary>
        private void SwitchBox(IBox curBox, bool isSwitchToPrev)
        {
            var isBigCaret = IsBigCaret();
            if (curBox == null)
            {
                if (isBigCaret)
                    curBox = _focusedBox;
                if (curBox == null)
                    return;
            }
            var line = curBox.Line;
            if (line == null)
                return;

            if (curBox is NormalBox)
            {
                TrySwitchBox(curBox, line, isSwitchToPrev);
            }
            else if (curBox is HasLineBox hasLine)
            {
                if (isBigCaret)
                {
                    if (_isFocusedBoxLeft)
                    {
                        if (isSwitchToPrev)
                        {
                            TrySwitchBox(curBox, line, true);
                        }
                        else
                        {
                            SwitchLine(hasLine.TopLine, false);
                        }
                    }
                    else
                    {
                        if (isSwitchToPrev)
                        {
                            SwitchLine(hasLine.BtmLine, true);
                        }
                        else
                        {
                            TrySwitchBox(curBox, line, false);
                        }
                    }
                }
                else
                {
                    TrySetBigCaret(curBox, isSwitchToPrev, false);
                }
            }
            else if (curBox is TopBox topBox)
            {
                if (FocusedTextBox == topBox.TopBlock)
                {
                    if (isSwitchToPrev)
                    {
                        TrySetBigCaret(topBox, true, true);
                    }
                    else
                    {
                        SetFocusedTextBox(topBox.BtmBlock as ITextBox, false, false);
                    }
                }
                else if (FocusedTextBox == topBox.BtmBlock)
                {
                    if (isSwitchToPrev)
                    {
                        SetFocusedTextBox(topBox.TopBlock as ITextBox, true, false);
                    }
                    else
                    {
                        TrySetBigCaret(topBox, false, true);
                    }
                }
                else
                {
                    if (_isFocusedBoxLeft)
                    {
                        if (isSwitchToPrev)
                        {
                            TrySwitchBox(topBox, line, true);
                        }
                        else
                        {
                            SetFocusedTextBox(topBox.TopBlock as ITextBox, false, false);
                        }
                    }
                    else
                    {
                        if (isSwitchToPrev)
                        {
                            SetFocusedTextBox(topBox.BtmBlock as ITextBox, true, false);
                        }
                        else
                        {
                            TrySwitchBox(topBox, line, false);
                        }
                    }
                }
            }
            else if (curBox is BaseNormalBox normalBox)
            {
                // 输入框在左右大框上
                if (isBigCaret)
                {
                    if (_isFocusedBoxLeft)
                    {
                        if (isSwitchToPrev)
                        {
                            TrySwitchBox(curBox, line, true);
                        }
                        else
                        {
                            SetFocusedTextBox(normalBox.TextBlock as ITextBox, false, false);
                        }
                    }
                    else
                    {
                        if (isSwitchToPrev)
                        {
                            SetFocusedTextBox(normalBox.TextBlock as ITextBox, true, false);
                        }
                        else
                        {
                            TrySwitchBox(curBox, line, false);
                        }
                    }
                }
                else
                {
                    // An inner text that can move no further goes to the neighbouring NormalBox,
                    // or to a big caret outside this box.
                    TrySetBigCaret(curBox, isSwitchToPrev, false);
                }
            }
        }

        /// <summary>
        /// Prefers a text caret in the neighbouring NormalBox on the given side, placed at its end
        /// when moving left. Without such a neighbour, a big caret goes on that side of box.
        /// </summary>
        private void TrySetBigCaret(IBox box, bool isPrev, bool isSpan = false)
        {
            if (box == null)
                return;
            var switchBox = isPrev ? box.PrevBox : box.NextBox;
            if (switchBox is NormalBox normalNext)
            {
                SetFocusedTextBox(normalNext.TextBlock as ITextBox, isPrev, isSpan);
            }
            else
            {
                SetBigCaret(box, isPrev);
            }
        }

        /// <summary>
        /// At the first or last box of a line, the move leaves through SwitchSubline. A line that
        /// is not an ISubLine gives null there, and nothing moves. Otherwise the neighbour is
        /// entered.
        /// </summary>
        private void TrySwitchBox(IBox box, IBoxLine line, bool isPrev)
        {
            if (box == null || line == null)
                return;
            if (isPrev)
            {
                if (box == line.Boxes.First())
                {
                    SwitchSubline(line as ISubLine, true);
                }
                else
                {
                    SwitchBox(box.PrevBox, box, true);
                }
            }
            else
            {
                if (box == line.Boxes.Last())
                {
                    SwitchSubline(line as ISubLine, false);
                }
                else
                {
                    SwitchBox(box.NextBox, box, false);
                }
            }
        }

        /// <summary>
        /// Passes the focused box's Owner; under a big caret, SwitchBox uses _focusedBox when that
        /// owner is null.
        /// </summary>
        private void PrevBox()
        {
            SwitchBox(FocusedTextBox.Owner, true);
        }

        private void NextBox()
        {
            SwitchBox(FocusedTextBox.Owner, false);
        }
        #endregion

        #region 选中文字
        /// <summary>
        /// Boxes covered by the current selection, all taken from _selectedLine.
        /// </summary>
        public List<IBox> SelectedBoxes { get; private set; } = new List<IBox>();

        /// <summary>
        /// Union bounds of the selection in this control's coordinates, where NaN means unset.
        /// </summary>
        public double SelectedRegionTop { get; private set; } = double.NaN;
        public double SelectedRegionLeft { get; private set; } = double.NaN;
        public double SelectedRegionBottom { get; private set; } = double.NaN;
        public double SelectedRegionRight { get; private set; } = double.NaN;
        /// <summary>
        /// Collects the boxes of line whose column strip overlaps the drag rectangle. A nested line
        /// is skipped unless the drag overlaps its bounds. When exactly one box is hit, the
        /// selection narrows into a subline or inner text that the drag lies within. When several
        /// are hit, the region is the union of their rectangles.
        /// </summary>
        private void MouseSelectLine(IBoxLine line, Geometry geometry, Point downPoint, Point movePoint)
        {
            SelectedBoxes.Clear();
            if (line == null)
                return;
            if (geometry == null)
                return;
            #region 父元素容器判断
            if (this != line)
            {
                var p_point = line.TranslatePoint(new Point(0, 0), this);
                var size = new Size(line.LineWidth, line.LineHeight);
                var parentRegion = new Rect(p_point, size);
                var parent = new RectangleGeometry(parentRegion);
                if (!Contain(geometry, parent))
                    return;
            }
            #endregion
            foreach (var box in line.Boxes)
            {
                // The strip spans the box's horizontal extent and the full line height, so
                // touching any height within the box's columns selects it.
                var point1 = new Point(box.Left, 0);
                var point2 = new Point(box.Right, line.LineHeight);
                var p1 = line.TranslatePoint(point1, this);
                var p2 = line.TranslatePoint(point2, this);

                var region = new Rect(p1, p2);
                var current = new RectangleGeometry(region);
                if (Contain(geometry, current))
                {
                    SelectedBoxes.Add(box);
                }
            }
            if (SelectedBoxes.Count == 1)
            {
                #region 递归搜索下层所选区域
                if (SelectedBoxes[0] is HasLineBox hasLine)
                {
                    // Recursion begins by clearing SelectedBoxes, so only the inner selection
                    // remains.
                    if (FullContainsWithRegion(hasLine.TopLine as FrameworkElement, geometry))
                    {
                        MouseSelectLine(hasLine.TopLine, geometry, _downPoint, movePoint);
                    }
                    else if (FullContainsWithRegion(hasLine.BtmLine as FrameworkElement, geometry))
                    {
                        MouseSelectLine(hasLine.BtmLine, geometry, _downPoint, movePoint);
                    }
                    else
                    {
                        UpdateSelectedRegion(hasLine);
                        _selectedLine = line;
                    }
                }
                #endregion
                else if (SelectedBoxes[0] is TopBox topBox)
                {
                    _selectedLine = line;
                    // IsSelectedTop marks which part of the TopBox is selected: true for the top
                    // text, false for the bottom text, null for the whole box.
                    if (FullContainsWithRegion(topBox.TopBlock as FrameworkElement, geometry))
                    {
                        if (topBox.TopBlock is ITextBox textBox)
                        {
                            topBox.IsSelectedTop = true;
                            MouseSelectTextBlock(textBox, TranslatePoint(movePoint, textBox.Element).X);
                        }
                        else
                        {
                            topBox.IsSelectedTop = null;
                            ClearSelectedRegion();
                        }
                    }
                    else if (FullContainsWithRegion(topBox.BtmBlock as FrameworkElement, geometry))
                    {
                        if (topBox.BtmBlock is ITextBox textBox)
                        {
                            topBox.IsSelectedTop = false;
                            MouseSelectTextBlock(textBox, TranslatePoint(movePoint, textBox.Element).X);
                        }
                        else
                        {
                            ClearSelectedRegion();
                            topBox.IsSelectedTop = null;
                        }
                    }
                    else
                    {
                        topBox.IsSelectedTop = null;
                        UpdateSelectedRegion(topBox);
                    }
                }
                else if (SelectedBoxes[0] is BaseNormalBox normalBox)
                {
                    _selectedLine = line;
                    if (normalBox.TextBlock is ITextBox textBox)
                    {
                        if (textBox.IsEmptyText)
                        {
                            // In an empty text box, horizontal movement within 2 units clears the
                            // region and returns, so nothing is selected.
                            if (VectorUtil.IsEqual(_downPoint.X, movePoint.X, 2))
                            {
                                ClearSelectedRegion();
                                return;
                            }
                            MouseSelectTextBlock(textBox, TranslatePoint(movePoint, textBox.Element).X);
                        }
                        else
                        {
                            MouseSelectTextBlock(textBox, TranslatePoint(movePoint, textBox.Element).X);
                        }

                    }
                }
            }
            else if (SelectedBoxes.Count > 1)
            {
                foreach (var box in SelectedBoxes)
                {
                    UpdateSelectedRegion(box);
                }
                _selectedLine = line;
            }
        }

        /// <summary>
        /// Converts the box's rect from its line into this control's coordinates and merges it into
        /// the region.
        /// </summary>
        private void UpdateSelectedRegion(IBox box)
        {
            var line = box.Line;
            var region = box.Rect;
            var topLeft = region.TopLeft;
            var bottomRight = region.BottomRight;
            topLeft = line.TranslatePoint(topLeft, this);
            bottomRight = line.TranslatePoint(bottomRight, this);
            UpdateSelectedRegion(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);
        }

        /// <summary>
        /// Example: with the region unset, a box spanning 10 to 30 sets Left 10 and Right 30. A
        /// second box spanning 40 to 60 then gives Left 10 and Right 60.
        /// </summary>
        private void UpdateSelectedRegion(double left, double top, double right, double bottom)
        {
            SelectedRegionLeft = double.IsNaN(SelectedRegionLeft) ? left : Math.Min(SelectedRegionLeft, left);
            SelectedRegionRight = double.IsNaN(SelectedRegionRight) ? right : Math.Max(SelectedRegionRight, right);
            SelectedRegionTop = double.IsNaN(SelectedRegionTop) ? top : Math.Min(SelectedRegionTop, top);
            SelectedRegionBottom = double.IsNaN(SelectedRegionBottom) ? bottom : Math.Max(SelectedRegionBottom, bottom);
        }

        private void ClearSelectedRegion()
        {
            SelectedRegionLeft = double.NaN;
            SelectedRegionRight = double.NaN;
            SelectedRegionTop = double.NaN;
            SelectedRegionBottom = double.NaN;
        }

        /// <summary>
        /// Lets the text box extend its own selection to x, then merges the bounds of the selected
        /// text.
        /// </summary>
        private void MouseSelectTextBlock(ITextBlock textBlock, double x)
        {
            if (textBlock is ITextBox textBox)
            {
                textBox.SelectMouse(x);
                UpdateSelectedRegion(textBox);
            }
        }

        /// <summary>
        /// Merges only when something inside the text box is selected. An empty text selection
        /// leaves the region NaN, so HasSelectedBox stays false.
        /// </summary>
        private void UpdateSelectedRegion(ITextBox textBox)
        {
            if (textBox == null)
                return;
            if (textBox.IsSelectedAll || textBox.SelectionLength != 0)
            {
                var region = textBox.SelectionRegion;
                var topLeft = region.TopLeft;
                var bottomRight = region.BottomRight;
                topLeft = textBox.PointToLine(topLeft);
                bottomRight = textBox.PointToLine(bottomRight);
                UpdateSelectedRegion(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);
            }
        }

        /// <summary>
        /// 判断元素element区域是否在geometry区域里面
        /// </summary>
        /// <param name="element">基础元素</param>
        /// <param name="geometry">被判断区域</param>
        /// <returns>布尔值</returns>
        private bool FullContainsWithRegion(FrameworkElement element, Geometry geometry)
        {
            // Returns true when either rectangle fully contains the other; partial overlap gives
            // false.
            if (element == null)
                return false;
            if (geometry == null)
                return false;
            var parentPoint = element.TranslatePoint(new Point(0, 0), this);
            var size = element.RenderSize;
            var parentRegion = new Rect(parentPoint, size);
            var parent = new RectangleGeometry(parentRegion);
            return IntersectionDetail.FullyInside == parent.FillContainsWithDetail(geometry) ||
                    IntersectionDetail.FullyContains == parent.FillContainsWithDetail(geometry);
        }

        /// <summary>
        /// True for any overlap or containment; only disjoint or uncalculated results give false.
        /// </summary>
        private bool Contain(Geometry baseGeometry, Geometry hitGeometry)
        {
            if (baseGeometry == null || hitGeometry == null)
                return false;
            var detail = baseGeometry.FillContainsWithDetail(hitGeometry);
            return detail == IntersectionDetail.Intersects || detail == IntersectionDetail.FullyContains ||
                   detail == IntersectionDetail.FullyInside;
        }
        #endregion
        #region 选中文字状态清除
        /// <summary>
        /// Resets text selection only in the focused box, clears IsSelectedTop flags and the
        /// region, and drops _selectedLine. SelectedBoxes keeps its items; HasSelectedBox becomes
        /// false through the NaN region.
        /// </summary>
        private void ClearSelectStatus()
        {
            if (FocusedTextBox != null)
            {
                FocusedTextBox.SelectionLength = 0;
                FocusedTextBox.IsSelectedAll = false;
            }

            foreach (var box in SelectedBoxes)
            {
                if (box is HasLineBox hasLine)
                    hasLine.IsSelectedTop = null;
                else if (box is TopBox top)
                    top.IsSelectedTop = null;
            }
            ClearSelectedRegion();
            _selectedLine = null;
            RaiseHasSelect();
        }
        #endregion

        #region 全选
        /// <summary>
        /// With a single text box, its text is selected too. If the root line is already fully
        /// selected, nothing more happens. Otherwise every root box is selected, and the region
        /// becomes the control's bounds inset by the padding.
        /// </summary>
        private void SelectAll()
        {
            if (Boxes.Count == 1)
            {
                if (Boxes[0] is BaseNormalBox normalBox)
                {
                    if (normalBox.TextBlock is ITextBox textBox)
                    {
                        textBox.SelectAll();
                    }
                }
            }

            if (_selectedLine == this && SelectedBoxes.Count == Boxes.Count)
                return;
            SelectedBoxes.Clear();
            SelectedBoxes.AddRange(Boxes);
            SelectedRegionLeft = Padding;
            SelectedRegionTop = Padding;
            SelectedRegionRight = ActualWidth - Padding;
            SelectedRegionBottom = ActualHeight - Padding;
            _selectedLine = this;
            _caretLayer.CaretMode = CaretMode.Selected;
            if (FocusedTextBox != null)
                FocusedTextBox.IsInput = false;
            RaiseCanAddSymbolChanged();
            UpdateCandidateBar();
            RaiseHasSelect();
        }

        #endregion


        #region 具体输入
        /// <summary>
        /// Core insertion into FocusedTextBox. Under a big caret, an empty NormalBox is first
        /// created at the caret: at the box's index on the left side, after it on the right, or at
        /// index 0 of _focusedLine. A "+" typed into non-empty text gets its own box after the
        /// host. Typing into a box holding only "+" opens a new box after it, or before it when the
        /// caret is at 0.
        /// </summary>
        private void Input(string input)
        {
            if (FocusedTextBox == null)
            {
                // With nothing focused, keyboard focus is dropped and the text is discarded.
                Keyboard.ClearFocus();
                return;
            }
            Console.WriteLine("Input: " + input);

            if (IsBigCaret())
            {
                var line = (IBoxLine)null;
                var index = 0;
                if (_focusedBox == null)
                {
                    line = _focusedLine;
                }
                else
                {
                    line = _focusedBox.Line;
                    index = line.Boxes.IndexOf(_focusedBox);
                    if (!_isFocusedBoxLeft)
                        index++;
                }
                ChemistFactory.Owner = _boxWord;
                var nBox = new NormalBox(line);
                line.Insert(index, nBox);
                SetFocusedTextBox(nBox.TextBlock as ITextBox, true, false);
            }
            if (FocusedTextBox.Owner is NormalBox normalBox && !FocusedTextBox.IsEmptyText)
            {
                var line = normalBox.Line;
                var index = line.Boxes.IndexOf(normalBox) + 1;
                if (input == "+")
                {
                    ChemistFactory.Owner = _boxWord;
                    // With the caret before the end, the chars from TryCut become a box at index,
                    // and the empty "+" box is then inserted at that same index. The order is the
                    // host, the "+" box, then the cut part.
                    if (FocusedTextBox.CaretIndex != FocusedTextBox.Text.Length)
                    {
                        if (FocusedTextBox.TryCut(out var chars))
                        {
                            UpdateBox(normalBox);

                            var split = new NormalBox(line, chars);
                            split.TextBlock.FontSize = line.BaseFontSize;
                            line.Insert(index, split);
                        }
                    }
                    var normal = new NormalBox(line);
                    line.Insert(index, normal);
                    SetFocusedTextBox(normal.TextBlock as ITextBox, true, false);
                }
                else
                {
                    if (FocusedTextBox.Text == "+")
                    {
                        // Example: a "+" box at index 3 gives index 4, so typing after it opens a
                        // box at 4. With the caret at 0, index is 3 and the new box goes before
                        // it.
                        if (FocusedTextBox.CaretIndex == 0)
                            index--;
                        var normal = new NormalBox(line);
                        line.Insert(index, normal);
                        SetFocusedTextBox(normal.TextBlock as ITextBox, true, false);
                    }
                }
            }
            // After any box switching above, the text goes into whichever box is focused now, and
            // the hidden input follows that box.
            FocusedTextBox.Input(input);
            FocusedTextBox.IsInput = true;
            UpdateCaret();
            _input.Focus(FocusedTextBox);
        }
        #endregion

        #region 焦点控制
        /// <summary>
        /// Drops the text caret and zeroes its selection. With isClearFocus true it also drops
        /// keyboard focus, resets caret mode and remeasures. False is passed just before EditFocus,
        /// which switches boxes without losing keyboard focus.
        /// </summary>
        public void ClearFocus(bool isClearFocus = true)
        {
            if (FocusedTextBox != null)
            {
                // IsInput is left true only when the line is empty.
                FocusedTextBox.IsInput = IsEmpty;
                FocusedTextBox.SelectionStart = 0;
                FocusedTextBox.SelectionLength = 0;
                FocusedTextBox = null;
            }
            if (isClearFocus)
            {
                Keyboard.ClearFocus();
                _caretLayer.CaretMode = CaretMode.Default;
                InvalidateMeasure();
            }
        }

        /// <summary>
        /// Makes textBox the caret target with selection start and length zeroed, clears any
        /// selection, focuses the hidden input on it and recomputes the caret. Exceptions are
        /// logged and not rethrown.
        /// </summary>
        public void EditFocus(ITextBox textBox)
        {
            if (textBox == null)
                return;
            try
            {
                FocusedTextBox = textBox;
                FocusedTextBox.IsInput = true;
                FocusedTextBox.SelectionStart = 0;
                FocusedTextBox.SelectionLength = 0;
                ClearSelectStatus();
                _input.Focus(FocusedTextBox);
                UpdateCaret();
            }
            catch (Exception e)
            {
                LogUtil.Log.Error("input != null : " + (_input != null));
                LogUtil.Log.Error(e);
            }
        }
        #endregion

        #region 光标操作
        /// <summary>
        /// Restores focus to the remembered text box, only once the control is loaded.
        /// </summary>
        public void Active()
        {
            if (IsLoaded && _lastTextBox != null)
            {
                Console.WriteLine("Active");
                EditFocus(_lastTextBox);
                Console.WriteLine("{0}", Keyboard.FocusedElement);
            }
        }

        /// <summary>
        /// Remembers the current box in _lastTextBox for Active, then clears the field directly.
        /// Keyboard focus is released only if the hidden input holds it. After the selection is
        /// cleared, CanAddSymbolChanged reports false, since nothing is focused.
        /// </summary>
        public void Deactive()
        {
            _lastTextBox = _focusedTextBox;
            if (FocusedTextBox != null)
            {
                FocusedTextBox.IsInput = IsEmpty;
                FocusedTextBox.SelectionStart = 0;
                FocusedTextBox.SelectionLength = 0;
                _focusedTextBox = null;
            }
            if (Equals(Keyboard.FocusedElement, _input))
            {
                Keyboard.ClearFocus();
            }
            _caretLayer.CaretMode = CaretMode.Default;
            ClearSelectStatus();
            RaiseCanAddSymbolChanged();
        }

        /// <summary>
        /// Builds a vertical caret running from 2 units below the top to 2 units above the bottom.
        /// A big caret uses _tempCaretX, text in a NormalBox uses CaretX plus the box's Left, and
        /// other text uses its own height mapped through PointToLine. The root line adds padding to
        /// Y, so a height of 40 gives Y 12 to 48 before PointToZeroLine. Input caret mode is always
        /// set and CaretXChanged raised.
        /// </summary>
        private void UpdateCaret()
        {
            if (IsBigCaret())
            {
                var line = _focusedBox.Line;
                var p1 = new Point(_tempCaretX, 2);
                var p2 = new Point(_tempCaretX, line.LineHeight - 2);

                if (line == this)
                {
                    p1.Y += EditRegionPadding;
                    p2.Y += EditRegionPadding;
                }
                p1 = line.PointToZeroLine(p1);
                p2 = line.PointToZeroLine(p2);
                CaretTop = p1;
                CaretBottom = p2;
            }
            else if (FocusedTextBox != null)
            {
                if (FocusedTextBox.Owner is NormalBox)
                {
                    var line = FocusedTextBox.Owner.Line;
                    var p1 = new Point(FocusedTextBox.CaretX + FocusedTextBox.Left, 2);
                    var p2 = new Point(FocusedTextBox.CaretX + FocusedTextBox.Left, line.LineHeight - 2);

                    if (line == this)
                    {
                        p1.Y += EditRegionPadding;
                        p2.Y += EditRegionPadding;
                    }
                    p1 = line.PointToZeroLine(p1);
                    p2 = line.PointToZeroLine(p2);
                    CaretTop = p1;
                    CaretBottom = p2;
                }
                else
                {
                    var p1 = new Point(FocusedTextBox.CaretX, 2);
                    var p2 = new Point(FocusedTextBox.CaretX, FocusedTextBox.RenderHeight - 2);

                    p1 = FocusedTextBox.PointToLine(p1);
                    p2 = FocusedTextBox.PointToLine(p2);
                    CaretTop = p1;
                    CaretBottom = p2;
                }
            }
            _caretLayer.CaretMode = CaretMode.Input;
            RaiseCaretXChanged();
        }

        /// <summary>
        /// Positions the hidden input. It follows the focused text box when there is no selection
        /// or the selection lies inside one text. Otherwise it goes to the first selected box's
        /// left and the lowest bottom minus one font height of the selected line, converted to
        /// control coordinates.
        /// </summary>
        private void UpdateCandidateBar()
        {
            if (HasSelectedBox)
            {
                if (SelectedBoxes.Count == 0)
                    ClearSelectStatus();
                if (SelectedBoxes.Count == 1)
                {
                    if (SelectedBoxes[0] is BaseNormalBox)
                    {
                        _input.Focus(FocusedTextBox);
                        return;
                    }
                    if (SelectedBoxes[0] is TopBox topBox)
                    {
                        if (topBox.IsSelectedTop != null)
                        {
                            _input.Focus(FocusedTextBox);
                            return;
                        }
                    }
                }

                var left = SelectedBoxes[0].Left;
                var top = SelectedBoxes.Min(b => b.Top);
                var right = SelectedBoxes.Last().Right;
                var bottom = SelectedBoxes.Max(b => b.Bottom);
                var lineHeight = FontUtil.GetFontHeight(_selectedLine.BaseFontSize);
                bottom -= lineHeight;

                var position = _selectedLine.TranslatePoint(new Point(left, bottom), this);

                _input.Focus(position, _selectedLine.BaseFontSize);
            }
            else
            {
                _input.Focus(FocusedTextBox);
            }

        }
        #endregion

        #region 键盘操作
        /// <summary>
        /// Shift with an arrow extends the selection only within the focused text box, and a big
        /// caret ignores it. A non-empty text selection registers its owner box once and merges the
        /// bounds; a selection shrunk to nothing clears all selection.
        /// </summary>
        private void KeyboardSelect(bool isLeft)
        {
            if (IsBigCaret())
                return;
            if (isLeft)
                FocusedTextBox.SelectLeft();
            else
                FocusedTextBox.SelectRight();

            if (FocusedTextBox.IsSelectedAll || FocusedTextBox.SelectionLength > 0)
            {
                if (!SelectedBoxes.Contains(FocusedTextBox.Owner))
                {
                    FocusedTextBox.IsInput = false;
                    SelectedBoxes.Add(FocusedTextBox.Owner);
                    _selectedLine = FocusedTextBox.Owner.Line;
                }
                UpdateSelectedRegion(FocusedTextBox);
            }
            else
            {
                SelectedBoxes.Clear();
                ClearSelectedRegion();
                FocusedTextBox.IsInput = true;
            }

            RaiseHasSelect();
            _caretLayer.CaretMode = SelectedBoxes.Count == 0 ? CaretMode.Input : CaretMode.Selected;
            _caretLayer.InvalidateVisual();
        }

        /// <summary>
        /// With a multi-box or structural selection, the caret goes just outside its first or last
        /// box, at index 0 or at the text end. A selection in one text box collapses to a caret
        /// within it. Without a selection, left and right move within text and cross boxes at its
        /// edges, while up and down always cross boxes.
        /// </summary>
        private void KeyboardDirection(Direction direction)
        {
            if (HasSelectedBox)
            {
                if (SelectedBoxes.Count == 1 && SelectedBoxes[0] is BaseNormalBox)
                {
                    if (direction == Direction.Left || direction == Direction.Up)
                        FocusedTextBox.CaretLeft();
                    else
                        FocusedTextBox.CaretRight();
                    FocusedTextBox.IsInput = true;
                }
                else
                {
                    ITextBox box;
                    if (direction == Direction.Left || direction == Direction.Up)
                    {
                        box = SelectedBoxes[0].SelectLeft();
                        if (box != null)
                            box.CaretIndex = 0;
                    }
                    else
                    {
                        box = SelectedBoxes.Last().SelectRight();
                        if (box != null)
                            box.CaretIndex = box.IsEmptyText ? 0 : box.Text.Length;
                    }

                    if (box != null)
                    {
                        ClearFocus(false);
                        EditFocus(box);
                    }
                }

                ClearSelectStatus();
            }
            else
            {
                switch (direction)
                {
                    case Direction.Left:
                        // The sentinel has no text to move through, so a big caret always crosses
                        // to the next box.
                        if (FocusedTextBox != _tempTextBox && FocusedTextBox.CaretLeft())
                            FocusedTextBox.IsInput = true;
                        else
                            PrevBox();
                        break;
                    case Direction.Up:
                        PrevBox();
                        break;
                    case Direction.Right:
                        if (FocusedTextBox != _tempTextBox && FocusedTextBox.CaretRight())
                            FocusedTextBox.IsInput = true;
                        else
                            NextBox();
                        break;
                    case Direction.Bottom:
                        NextBox();
                        break;
                }
            }
            UpdateCaret();
            RaiseCanAddSymbolChanged();
        }

        /// <summary>
        /// Only Shift+Left and Shift+Right are handled; other Shift keys pass through.
        /// </summary>
        private bool KeyboardShift(Key key)
        {
            var isHandle = false;
            switch (key)
            {
                case Key.Left:
                    KeyboardSelect(true);
                    isHandle = true;
                    break;
                case Key.Right:
                    KeyboardSelect(false);
                    isHandle = true;
                    break;
            }

            return isHandle;
        }

        private void ClearSelectTextBox(ITextBlock textBlock)
        {
            if (textBlock is ITextBox textBox)
            {
                textBox.SelectionLength = 0;
                textBox.SelectionStart = 0;
            }
        }

        /// <summary>
        /// Ctrl+A first clears text selections inside the selected boxes, then SelectAll rebuilds
        /// the selection. Other Control keys are left unhandled.
        /// </summary>
        private bool KeyboardControl(Key key)
        {
            var isHandle = false;
            if (key == Key.A)
            {
                if (HasSelectedBox)
                {
                    foreach (var box in SelectedBoxes)
                    {
                        if (box is BaseNormalBox normalBox)
                        {
                            ClearSelectTextBox(normalBox.TextBlock);
                        }
                        else if (box is TopBox topBox)
                        {
                            ClearSelectTextBox(topBox.TopBlock);
                            ClearSelectTextBox(topBox.BtmBlock);
                        }
                    }
                }
                SelectAll();
                _caretLayer.InvalidateVisual();
                isHandle = true;
            }
            return isHandle;
        }

        private bool KeyboardNature(Key key)
        {
            var isHandle = false;
            switch (key)
            {
                case Key.Delete:
                    Delete();
                    _caretLayer.CaretMode = CaretMode.Input;
                    isHandle = true;
                    break;
                case Key.Back:
                    Backspace();
                    _caretLayer.CaretMode = CaretMode.Input;
                    isHandle = true;
                    break;
                case Key.Escape:
                    ClearFocus();
                    isHandle = true;
                    break;
                case Key.Space:
                    InputText(" ");
                    RaiseContentChangedEvent();
                    isHandle = true;
                    break;
                case Key.Left:// 左移
                case Key.Up:// 上移
                case Key.Right:// 右移
                case Key.Down:// 下移
                    // In WPF the Key values Left, Up, Right and Down are consecutive, so
                    // subtracting Key.Left gives 0 to 3 in that order. Each is cast to the
                    // Direction value with that number.
                    KeyboardDirection((Direction)(key - Key.Left));
                    isHandle = true;
                    break;
                // Tab moves the caret like the Right arrow key.
                case Key.Tab:// 右移
                    KeyboardDirection(Direction.Right);
                    isHandle = true;
                    break;
            }
            return isHandle;
        }
        #endregion

        #region 删除
        #region 输入框删除
        /// <summary>
        /// Performs one Delete or Backspace step at the caret. Under a big caret, Delete removes
        /// the box on the right (the focused box when the caret is left of it, else its next box),
        /// and Backspace removes the box on the left. In text, the text box removes a character
        /// when it can, and the hidden input's text and caret are synced. Otherwise the edge case
        /// goes to the box-level RemoveBox.
        /// </summary>
        private void RemoveBox(bool isDelete)
        {
            if (FocusedTextBox == null)
                return;
            if (IsBigCaret())
            {
                if (isDelete)
                {
                    if (_isFocusedBoxLeft)
                        RemoveBox(_focusedBox, true);
                    else
                        RemoveBox(_focusedBox.NextBox, true);
                }
                else
                {
                    if (_isFocusedBoxLeft)
                        RemoveBox(_focusedBox.PrevBox, false);
                    else
                        RemoveBox(_focusedBox, false);
                }
            }
            else if (FocusedTextBox.Remove(isDelete))
            {
                _input.Text = FocusedTextBox.Text;
                _input.CaretIndex = FocusedTextBox.CaretIndex;
            }
            else
            {
                RemoveBox(FocusedTextBox.Owner, isDelete);
            }

            ClearSelectStatus();

            _caretLayer.CaretMode = CaretMode.Input;

            RaiseContentChangedEvent();
        }

        /// <summary>
        /// Does nothing on an empty root line. A NormalBox goes to RemoveNormalBox, while any other
        /// box is removed outright and the caret placed where it was.
        /// </summary>
        private void RemoveBox(IBox box, bool isDelete)
        {
            if (box == null)
                return;
            var line = box.Line;
            if (line == null)
                return;
            if (IsEmpty)
                return;
            var index = line.Boxes.IndexOf(box);
            if (box is NormalBox normal)
            {
                RemoveNormalBox(normal, isDelete);
                line.RaiseOnLineSizeChanged();
            }
            else
            {
                #region 删除Box
                line.Remove(box);
                line.RaiseOnLineSizeChanged();
                #endregion
                RemoveBox(line, index, isDelete);
            }
        }

        /// <summary>
        /// Handles deletion at a text box's edge. IsMove is true for Delete at the last box or
        /// Backspace at the first. A subline then removes its owner, a lone root box clears its
        /// text, and otherwise this box is removed. Else a neighbour with text takes the caret at
        /// its near end and loses one character, with this box removed first if empty; any other
        /// neighbour is removed.
        /// </summary>
        private void RemoveNormalBox(NormalBox normalBox, bool isDelete)
        {
            if (normalBox == null)
                return;
            var line = normalBox.Line;
            if (line == null)
                return;
            var move = new Predicate<int>((i) => i == line.Boxes.Count - 1);
            var back = new Predicate<int>((i) => i == 0);
            var IsMove = isDelete ? move : back;
            var index = line.Boxes.IndexOf(normalBox);
            if (IsMove(index))
            {
                if (line is SubLine subline)
                {
                    RemoveBox(subline.Owner, true);
                }
                else
                {
                    if (line.Boxes.Count == 1)
                    {
                        FocusedTextBox.ClearText();
                    }
                    else
                    {
                        line.Remove(normalBox);
                        if (line.Boxes.Count > 0)
                        {
                            // After the removal, the box now at that end of the line gets the
                            // caret on its outer side, or in a NormalBox beyond it if there is
                            // one.
                            var next = isDelete ? line.Boxes[index - 1] : line.Boxes[index];
                            TrySetBigCaret(next, !isDelete);
                        }
                    }
                }
            }
            else
            {
                index = index + (isDelete ? 1 : -1);
                var next = line.Boxes[index];
                if (next is BaseNormalBox nextNormal)
                {
                    if (!nextNormal.TextBlock.IsEmptyText)
                    {
                        if (normalBox.TextBlock.IsEmptyText)
                        {
                            line.Remove(normalBox);
                        }
                        InputBox(nextNormal, !isDelete);
                        FocusedTextBox.Remove(isDelete);
                        return;
                    }
                }

                line.Remove(next);
            }
        }

        /// <summary>
        /// Places the caret after removal at index. An empty subline also removes its owner, which
        /// may cascade upward, and an empty root line gets a fresh NormalBox. Delete puts the caret
        /// at the start of the box now at index, or at the end of the last box when index is past
        /// the end. Backspace puts it at the end of the box before index, or at the start of the
        /// first.
        /// </summary>
        private void RemoveBox(IBoxLine line, int index, bool isDelete)
        {
            if (line == null)
                return;
            if (line.Boxes.Count == 0)
            {
                if (line is SubLine sub)
                {
                    RemoveBox(sub.Owner, isDelete);
                }
                else
                {
                    ChemistFactory.Owner = _boxWord;
                    line.Insert(-1, new NormalBox(this));
                    InputBox(line.Boxes[0]);
                }
            }
            else
            {
                if (isDelete)
                {
                    if (index == line.Boxes.Count)
                    {
                        InputBox(line.Boxes[index - 1]);
                    }
                    else
                    {
                        InputBox(line.Boxes[index], false);
                    }
                }
                else
                {
                    if (index == 0)
                    {
                        InputBox(line.Boxes[index], false);
                    }
                    else
                    {
                        InputBox(line.Boxes[index - 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the box for its text entry point, at its end or start according to isLast. A text
        /// box gets focus without dropping keyboard focus; null clears focus fully.
        /// </summary>
        private void InputBox(IBox box, bool isLast = true)
        {
            if (box == null)
                return;
            var textBox = box.Input(isLast);
            if (textBox != null)
            {
                ClearFocus(false);
                EditFocus(textBox);
            }
            else
            {
                ClearFocus();
            }
        }
        #endregion

        #region 删除
        /// <summary>
        /// Dispatches Delete and Backspace. A selection inside one text, meaning a single normal
        /// box or a TopBox with inner text selected, removes characters in the focused box. Any
        /// other selection removes all selected boxes from _selectedLine. Without a selection, one
        /// step is taken at the caret.
        /// </summary>
        private void Remove(bool isDelete)
        {
            if (HasSelectedBox)
            {
                if (SelectedBoxes.Count == 0)
                    return;
                if (SelectedBoxes.Count == 1)
                {
                    if (SelectedBoxes[0] is TopBox top)
                    {
                        if (top.IsSelectedTop != null)
                        {
                            RemoveBox(isDelete);
                            UpdateCaret();
                            return;
                        }
                    }
                    else if (SelectedBoxes[0] is BaseNormalBox)
                    {

                        RemoveBox(isDelete);
                        UpdateCaret();
                        return;
                    }
                }
                #region 删除多个Box
                // Index of the first selected box, taken before removal; the caret is placed there
                // afterwards.
                var index = _selectedLine.Boxes.IndexOf(SelectedBoxes[0]);
                foreach (var box in SelectedBoxes)
                {
                    _selectedLine.Remove(box);
                }
                _selectedLine.RaiseOnLineSizeChanged();
                #endregion
                RemoveBox(_selectedLine, index, isDelete);

                ClearSelectStatus();
                RaiseContentChangedEvent();
            }
            else
            {
                RemoveBox(isDelete);
            }

            UpdateCaret();
        }



        /// <summary>
        /// After the removal, the line's new text is sent for matching.
        /// </summary>
        private void Delete()
        {
            Remove(true);
            MatchChemist();
        }

        public void Backspace()
        {
            Remove(false);
            MatchChemist();
        }
        #endregion
        #endregion
    }
}
