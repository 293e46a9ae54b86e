/*
 * A TextBox for English letter input. It draws its own caret line, back button and handwriting tip
 * panel, and places them from the character rectangle at the caret. Typed, pasted and
 * caller-supplied text is filtered to English letters and punctuation, and after edits
 * Width/MinWidth are recomputed from the measured text. Keys and edits the host must react to are
 * reported as the bubbling MultiInput routed event with a LetterTextBoxEvent code. Template parts
 * are fetched lazily by caching getters. Init wires the input handlers after the template is
 * applied, so most members expect OnApplyTemplate to have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Interop;
using RG.WPF.Toolkit.Controls.Helper;
using System.Windows.Ink;
using System.Windows.Automation.Peers;
using System.Text.RegularExpressions;

namespace RG.WPF.Toolkit.Controls
{
    public class LetterTextBox : TextBox
    {
        /// <summary>
        /// Bubbles up from this box. Handlers receive MultiInputMessages, whose EventMode tells
        /// which key or edit occurred.
        /// </summary>
        public static readonly RoutedEvent MultiInputEvent = EventManager.RegisterRoutedEvent("MultiInput", RoutingStrategy.Bubble, typeof(EventHandler<MultiInputMessages>), typeof(LetterTextBox));
        /// <summary>
        /// Set to CaretIndex on every selection change, so the caret position is available as a
        /// dependency property.
        /// </summary>
        public static readonly DependencyProperty LetterTextBoxCaretIndexProperty = DependencyProperty.Register("LetterTextBoxCaretIndex", typeof(int), typeof(LetterTextBox), new PropertyMetadata(0));
        public int LetterTextBoxCaretIndex
        {
            get { return (int)GetValue(LetterTextBoxCaretIndexProperty); }
            set { SetValue(LetterTextBoxCaretIndexProperty, value); }
        }
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(LetterTextBox), new UIPropertyMetadata(1d, new PropertyChangedCallback(OnScaleChanged)));
        public double ScaleX
        {
            get { return (double)GetValue(ScaleXProperty); }
            set { SetValue(ScaleXProperty, value); }
        }
        private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// TopLine and BottomLine are the template's ruled lines. OnPreviewMouseLeftButtonDown uses
        /// them to tell whether a press falls outside the band between them.
        /// </summary>
        Line TopLine;
        Line BottomLine;
        bool isDown;
        Point pressPoint = new Point();
        /// <summary>
        /// Floor width that RefreshViewSize falls back to when LastLetterMode is HandWriting or
        /// KeyInput; this class never assigns it.
        /// </summary>
        public double LastMinWidth = 0;
        /// <summary>
        /// Text length recorded by the last RefreshTextLength. The input handlers insert text only
        /// while Text.Length still equals it.
        /// </summary>
        int LastTextLength = 0;
        /// <summary>
        /// This class acts only on Default, HandWriting, Show and KeyInput, in OnLetterModeChanged.
        /// Any other value leaves HandwriteTipWidth unchanged.
        /// </summary>
        public enum LetterMode
        {
            Default = 0,
            HandWriting = 1,
            Show = 2,
            KeyInput = 3,
            // The states the letter card (LetterControl) and its hosts switch between.
            Normal,
            Text,
            TextEdit,
            OverType,
            Letter,
            Preview,
            Stop,
            View,
        }
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(LetterMode), typeof(LetterTextBox), new PropertyMetadata(LetterMode.Default, new PropertyChangedCallback(OnLetterModeChanged)));
        public LetterMode Mode
        {
            get { return (LetterMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }
        /// <summary>
        /// 最后一个输入模式
        /// </summary>
        public LetterMode LastLetterMode = LetterMode.Default;
        /// <summary>
        /// HandWriting reserves 180 units for the tip panel and Default, Show and KeyInput reserve
        /// none. Setting HandwriteTipWidth resizes the box when the value changes.
        /// </summary>
        private static void OnLetterModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LetterTextBox letterTextBox = d as LetterTextBox;
            if (letterTextBox == null) return;
            switch ((LetterMode)e.NewValue)
            {
                case LetterMode.Default:
                case LetterMode.Show:
                    letterTextBox.HandwriteTipWidth = 0;
                    break;
                case LetterMode.HandWriting:
                    letterTextBox.HandwriteTipWidth = 180;
                    break;
                case LetterMode.KeyInput:
                    letterTextBox.HandwriteTipWidth = 0;
                    break;
            }
        }
        double handwriteTipWidth = 0;
        public bool IsNetError = false;
        /// <summary>
        /// The setter calls RefreshViewSize only on a real change, so the tip width is added to the
        /// computed width. Example: text width 100, tip 180 and padding 8+8 give 100+80+180+16+2 =
        /// 378.
        /// </summary>
        public double HandwriteTipWidth
        {
            get { return handwriteTipWidth; }
            set {
                if (handwriteTipWidth != value)
                {
                    handwriteTipWidth = value;
                    RefreshViewSize();
                }
            }
        }
        ScrollViewer contentHost;
        /// <summary>
        /// Until the template is applied this returns null and tries again on the next read. The
        /// first successful lookup swallows wheel scrolling, sets the padding used by the width
        /// formulas and forwards size changes. Because the part is cached, these are attached once.
        /// </summary>
        public ScrollViewer PART_ContentHost
        {
            get
            {
                if (contentHost == null)
                {
                    contentHost = GetTemplateChild("PART_ContentHost") as ScrollViewer;
                    if (contentHost == null) return null;
                    contentHost.MouseWheel += PART_ContentHost_MouseWheel;
                    contentHost.Padding = new Thickness(8, -25, 8, 0);
                    contentHost.SizeChanged += PART_ContentHost_SizeChanged;                    
                }
                return contentHost;
            }
        }

        Line caret;
        /// <summary>
        /// Can remain null when the template has no "Caret". SetCaretVisibility and UpdateCaret
        /// check for that.
        /// </summary>
        public Line Caret
        {
            get
            {
                if (caret == null)
                {
                    caret = GetTemplateChild("Caret") as Line;
                }
                return caret;
            }
        }
        StackPanel handwriteTip;
        public StackPanel PART_HandwriteTip
        {
            get
            {
                if (handwriteTip == null)
                {
                    handwriteTip = GetTemplateChild("PART_HandwriteTip") as StackPanel;
                }
                return handwriteTip;
            }
        }
        Button btnBack;
        /// <summary>
        /// The Click handler is attached once, on the first read. UpdateCaret is the first reader
        /// in this class.
        /// </summary>
        public Button BtnBack
        {
            get
            {
                if (btnBack == null)
                {
                    btnBack = GetTemplateChild("btnBack") as Button;
                    btnBack.Click += BtnBack_Click; ;
                }
                return btnBack;
            }
        }

        UIElement FlowDocumentView;

        public event RoutedEventHandler MultiInput
        {
            add { AddHandler(MultiInputEvent, value); }
            remove { RemoveHandler(MultiInputEvent, value); }
        }

        FrameworkElementAutomationPeer frameworkElementAutomationPeer;
        TextBoxAutomationPeer textBoxAutomationPeer;
        /// <summary>
        /// The four-line template with its caret, back button and handwriting tip comes from
        /// Themes/Generic.xaml.
        /// </summary>
        static LetterTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LetterTextBox), new FrameworkPropertyMetadata(typeof(LetterTextBox)));
        }
        public LetterTextBox()
        {
            frameworkElementAutomationPeer = new FrameworkElementAutomationPeer(this);
            textBoxAutomationPeer = new TextBoxAutomationPeer(this);
        }

        public delegate void InitedHandler();
        /// <summary>
        /// Raised at the end of each Init, after the input and paste handlers are attached.
        /// Subscribers must attach before the template is applied.
        /// </summary>
        public event InitedHandler InitedEvent;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Init();
        }

        void Init()
        {
            TopLine = GetTemplateChild("TopLine") as Line;
            BottomLine = GetTemplateChild("BottomLine") as Line;

            this.PreviewKeyDown += LetterTextBox_PreviewKeyDown;
            this.PreviewTextInput += LetterTextBox_PreviewTextInput;
            this.GotFocus += LetterTextBox_GotFocus;
            this.LostFocus += LetterTextBox_LostFocus;
            this.TextChanged += LetterTextBox_TextChanged;
            this.SelectionChanged += LetterTextBox_SelectionChanged;
            // Reading PART_ContentHost here is what attaches its wheel and size handlers.
            FlowDocumentView = (UIElement)PART_ContentHost.Content;
            DataObject.AddPastingHandler(this, TextBoxPlus_PastingEvent);
            InitedEvent?.Invoke();
            this.LayoutUpdated += LetterTextBox_LayoutUpdated;
        }

        private void LetterTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        /// <summary>
        /// Imitates pressing Back. The synthetic key-down goes to the input manager so the TextBox
        /// applies it. The same args then go straight into the PreviewKeyDown handler, which sends
        /// the MultiInput notifications and starts the resize loop. Sender and args are ignored, so
        /// ClickBack can pass nulls.
        /// </summary>
        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            KeyEventArgs keyEventArgs = new KeyEventArgs(Keyboard.PrimaryDevice,
                                            Keyboard.PrimaryDevice.ActiveSource, 0, Key.Back)
            {
                RoutedEvent = KeyDownEvent
            };
            InputManager.Current.ProcessInput(keyEventArgs);
            LetterTextBox_PreviewKeyDown(this, keyEventArgs);
        }

        private void LetterTextBox_LayoutUpdated(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Keeps the exposed caret index, the drawn caret, the back button and the tip panel in
        /// step with the real selection.
        /// </summary>
        private void LetterTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            LetterTextBoxCaretIndex = this.CaretIndex;
            UpdateCaret();
        }
        /// <summary>
        /// In handwriting mode the drawn caret stays visible without focus. Any selection is
        /// collapsed on leaving.
        /// </summary>
        private void LetterTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Mode != LetterMode.HandWriting)
            {
                Caret.Visibility = Visibility.Hidden;
            }
            this.SelectionLength = 0;
        }
        private void LetterTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            Caret.Visibility = Visibility.Visible;
            UpdateCaret();
        }
        public void SetCaretVisibility(bool isVisible)
        {
            if (Caret == null) return;
            if (isVisible)
            {
                Caret.Visibility = Visibility.Visible;
            }
            else
            {
                Caret.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Only does something once the template part exists. It places the controls from the
        /// rectangle at the caret's character index.
        /// </summary>
        void UpdateCaret()
        {
            if (Caret == null) return;
            Rect datRect = GetRectFromCharacterIndex(this.CaretIndex);
            Point datPoint = datRect.Location;
            // Very large X values, such as the infinite X of Rect.Empty, are skipped so the lines
            // are not moved off to infinity.
            if (datPoint.X < 10000)
            {
                // The caret line sits 40 units left of the character edge and the back button 75
                // units left. Example: edge X 140 puts the caret at 100 and gives the button a
                // left margin of 65.
                Caret.X1 = datPoint.X - 40;
                Caret.X2 = datPoint.X - 40;
                Caret.Y1 = 0;
                Caret.Y2 = 180;
                BtnBack.Margin = new Thickness(datPoint.X - 75, 32, 0, 0);
                // The tip panel follows the end of the whole text, not the caret: full text width
                // plus 32.
                PART_HandwriteTip.Margin = new Thickness(MeasureTextWidth().Width + 32, 0, 0, 0);
            }
        }
        public Point GetCaretLocation()
        {
            return GetRectFromCharacterIndex(this.CaretIndex).Location;
        }
        /// <summary>
        /// Moves the caret to the character boundary nearest a point, for example from a pen or
        /// mouse position. Empty text always gives index 0.
        /// </summary>
        public void SetCaretIndexByLocation(Point point)
        {
            if (string.IsNullOrEmpty(Text))
            {
                CaretIndex = 0;
                return;
            }
            // Snapping gives the character nearest the point even when the point lies outside the
            // text.
            int index = GetCharacterIndexFromPoint(point, true);
            Rect rectIndex = GetRectFromCharacterIndex(index);
            double position = point.X - rectIndex.X;
            FormattedText text = new FormattedText(Text[index].ToString(), System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(FontFamily, FontStyle, FontWeight, FontStretches.Normal), FontSize, Brushes.Black);
            // The caret goes after the character when the point is past half its width. Example: a
            // 12-wide character at X 50 and a point at X 58 give an offset of 8 > 6, so the index
            // moves one right.
            if (position > 0)
            {
                if (position > (text.WidthIncludingTrailingWhitespace / 2))
                    index++;
            }
            else if (position < 0)
            {
                if (Math.Abs(position) > (text.WidthIncludingTrailingWhitespace / 2))
                    index--;
            }
            // Stepping left from the first character gives -1, which is clamped to 0.
            CaretIndex = index == -1 ? 0 : index;
        }
        /// <summary>
        /// 单击回退字
        /// </summary>
        public void ClickBack()
        {
            BtnBack_Click(null, null);
        }
        /// <summary>
        /// 切换输入法
        /// </summary>
        private void SwitchToLanguageMode(string cultureType)
        {
            // Changes the keyboard layout only when an installed input language has exactly this
            // culture name; otherwise nothing happens.
            if (System.Windows.Forms.InputLanguage.InstalledInputLanguages.Cast<System.Windows.Forms.InputLanguage>().Any(i => i.Culture.Name == cultureType))
            {
                System.Windows.Forms.InputLanguage.CurrentInputLanguage = System.Windows.Forms.InputLanguage.FromCulture(System.Globalization.CultureInfo.GetCultureInfo(cultureType));
            }
        }

        #region TextBox复制粘贴
        /// <summary>
        /// Paste is filtered after the fact: a render-priority timer checks once, after the paste
        /// is applied, whether the text differs from before pasting, then edits the result.
        /// </summary>
        private void TextBoxPlus_PastingEvent(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                string content = e.DataObject.GetData("System.String", true).ToString();
                if (string.IsNullOrEmpty(content)) return;
                // While a previous paste check is still pending, a new paste is applied by the
                // TextBox but not checked.
                if (PastingTime != null && PastingTime.IsEnabled) return;
                PastingTime = new DispatcherTimer(DispatcherPriority.Render);
                PastingTime.Interval = TimeSpan.FromSeconds(0.01);
                // Length, caret and text are captured before the paste takes effect, so the tick
                // can tell whether the paste changed anything.
                int lenght = LastTextLength;
                int start = SelectionStart;
                string before = Text;
                PastingTime.Tick += (obj, args) =>
                {
                    PastingTime.Stop();
                    if (lenght != Text.Length || before != Text)
                    {
                        // The pattern matches runs of the same English letters and punctuation
                        // that typed input allows.
                        Regex r = new Regex("[A-Za-z,.?!'\"`/;:…&% -]+");
                        if (string.IsNullOrEmpty(Text)) return;
                        Match match = r.Match(content);
                        // Content is rewritten if it has any allowed character or any CJK
                        // ideograph. Content with neither, such as "123", is left in the text
                        // unchanged.
                        if (r.IsMatch(content) || Regex.IsMatch(content, @"[\u4e00-\u9fbb]"))
                        {
                            // Each occurrence of the pasted string is replaced by its first
                            // allowed run. Example: "你好abc" becomes "abc", and "你好" alone is
                            // removed because the match is empty.
                            Text = Text.Replace(content, match.Value);
                            SelectionStart = start;
                        }
                        RefreshViewSize();
                    }
                };
                PastingTime.Start();

            }
        }
        #endregion
        
        public delegate void TextBoxSizeChangedHandler(SizeChangedEventArgs e);
        public event TextBoxSizeChangedHandler TextBoxSizeChangedEvent;
        /// <summary>
        /// Passes the content host's size changes to subscribers of TextBoxSizeChangedEvent.
        /// </summary>
        private void PART_ContentHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (TextBoxSizeChangedEvent != null)
            {
                TextBoxSizeChangedEvent(e);
            }
        }

        /// <summary>
        /// Presses between the top and bottom ruled lines are left to the TextBox. Presses outside
        /// the band record the point and selection start and make the box unfocusable, except in
        /// handwriting mode.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            double topLineOffsetY = Mouse.GetPosition(TopLine).Y;
            double bottomLineOffsetY = Mouse.GetPosition(BottomLine).Y;
            // A negative Y relative to TopLine means above it. A positive Y relative to BottomLine
            // means below it.
            if (topLineOffsetY < 0 || bottomLineOffsetY > 0)
            {
                if (Mode.Equals(LetterMode.HandWriting)) return;
                pressPoint = Mouse.GetPosition(this);
                LastSelectionStart = SelectionStart;
                isDown = true;
                // Only OnMouseLeave makes the box focusable again and restores the recorded
                // selection start.
                Focusable = false;
            }
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (isDown)
            {
                isDown = false;
                Focusable = true;
                Focus();
                SelectionStart = LastSelectionStart;
            }
        }
        /// <summary>
        /// Measures the whole Text in the control's font. Trailing spaces are counted, so typing a
        /// space widens the box.
        /// </summary>
        public Size MeasureTextWidth()
        {
            FormattedText text = new FormattedText(this.Text, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, FontStretches.Normal), this.FontSize, Brushes.Black);
            return new Size(text.WidthIncludingTrailingWhitespace, text.Height);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
        }
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
        }

        /// <summary>
        /// Marking the wheel event handled keeps the content from scrolling.
        /// </summary>
        private void PART_ContentHost_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// All typed text is handled here; input with any character other than allowed English ones
        /// is removed from the text, otherwise it replaces the selection.
        /// </summary>
        private void LetterTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the input handled means the TextBox never inserts text itself; this handler
            // makes every insertion.
            e.Handled = true;
            if (string.IsNullOrEmpty(e.Text)) return;
            Regex r = new Regex("^[A-Za-z,.?!'\"`/;:…&% -]+\\z");
            if (string.IsNullOrEmpty(e.Text) || !r.IsMatch(e.Text))//源字符串不能有除英文" "(空格) "-"以及其他英文标点以外的字符
            {
                // For rejected input the caret moves to where that input first appears in the
                // text, or stays at the selection start. Every occurrence of it is then removed.
                // Example: text "ab中" with input "中" becomes "ab" with the caret at 2.
                int index = Text.IndexOf(e.Text);
                if (index == -1)
                    index = SelectionStart;
                if (!string.IsNullOrEmpty(Text))
                {
                    Text = Text.Replace(e.Text, "");
                    MultiInputMessages ms = new MultiInputMessages(MultiInputEvent, this)
                    {
                        EventMode = LetterTextBoxEvent.TextChanged
                    };
                    this.RaiseEvent(ms);
                }
                else
                {
                    index = 0;
                }
                SelectionStart = index < 0 ? 0 : index;
            }
            else if (Text.Length == LastTextLength)
            {
                int start = SelectionStart;
                int selectionLen = SelectionLength;
                string text = Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.Text);
                Text = text;
                SelectionStart = start + e.Text.Length;
                MultiInputMessages ms = new MultiInputMessages(MultiInputEvent, this)
                {
                    EventMode = LetterTextBoxEvent.TextChanged
                };
                this.RaiseEvent(ms);
            }
            RefreshViewSize();
        }
        /// <summary>
        /// Same filtering and insertion as the keyboard input handler, for a string passed in by a
        /// caller. No event args are involved.
        /// </summary>
        public void HandWriting_TextInput(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            Regex r = new Regex("^[A-Za-z,.?!'\"`/;:…&% -]+\\z");
            if (string.IsNullOrEmpty(text) || !r.IsMatch(text))//源字符串不能有除英文" "(空格) "-"以及其他英文标点以外的字符
            {
                int index = Text.IndexOf(text);
                if (index == -1)
                    index = SelectionStart;
                if (!string.IsNullOrEmpty(Text))
                {
                    Text = Text.Replace(text, "");
                    MultiInputMessages ms = new MultiInputMessages(MultiInputEvent, this)
                    {
                        EventMode = LetterTextBoxEvent.TextChanged
                    };
                    this.RaiseEvent(ms);
                }
                else
                {
                    index = 0;
                }
                SelectionStart = index < 0 ? 0 : index;
            }
            else if (Text.Length == LastTextLength)
            {
                int start = SelectionStart;
                int selectionLen = SelectionLength;
                string str = Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, text);
                Text = str;
                SelectionStart = start + text.Length;
                MultiInputMessages ms = new MultiInputMessages(MultiInputEvent, this)
                {
                    EventMode = LetterTextBoxEvent.TextChanged
                };
                this.RaiseEvent(ms);
            }
            RefreshViewSize();
        }

        /// <summary>
        /// The same formula as RefreshViewSize but without the extra 2 units. It needs the template
        /// applied, because it reads PART_ContentHost.Padding.
        /// </summary>
        public double RealityWidth()
        {
            return this.MeasureTextWidth().Width + 80 + HandwriteTipWidth + PART_ContentHost.Padding.Left + PART_ContentHost.Padding.Right;
        }
        /// <summary>
        /// 刷新长度
        /// </summary>
        public void RefreshTextLength()
        {
            LastTextLength = string.IsNullOrEmpty(Text) ? 0 : Text.Length;
        }
        /// <summary>
        /// 刷新宽度
        /// </summary>
        public void RefreshViewSize()
        {
            RefreshTextLength();
            // Empty text pins the box at 296 wide. The length is refreshed before any early
            // return, so the input handlers' length check stays current.
            if (string.IsNullOrEmpty(Text))
            {
                MinWidth = 296;
                Width = 296;
            }
            else
            {
                if (PART_ContentHost == null) return;
                // Measured text width plus 80, the tip width, the horizontal padding and 2.
                // Example: text width 150 with no tip gives 150+80+0+16+2 = 248.
                double realityWidth = MeasureTextWidth().Width + 80 + HandwriteTipWidth + PART_ContentHost.Padding.Left + PART_ContentHost.Padding.Right + 2;
                Width = realityWidth;
                // When MinWidth is above the new width, the minimum is kept instead of simply
                // following the text.
                if (MinWidth > Width)
                {
                    // After handwriting or key input, the floor is LastMinWidth. A width of 248
                    // against a LastMinWidth of 300 sets both MinWidth and Width to 300.
                    if (LastLetterMode == LetterMode.HandWriting || LastLetterMode == LetterMode.KeyInput)
                    {
                        if (realityWidth > LastMinWidth)
                        {
                            MinWidth = realityWidth;
                        }
                        else
                        {
                            MinWidth = LastMinWidth;
                            Width = LastMinWidth;
                        }
                    }
                    else
                    {
                        // In other modes MinWidth never drops below 296. A width of 248 keeps
                        // MinWidth at 296, so layout still gives at least 296.
                        if (Width < 296)
                        {
                            MinWidth = 296;
                        }
                        else
                        {
                            MinWidth = realityWidth;
                        }
                    }
                }
                else
                {
                    MinWidth = realityWidth;
                    Width = realityWidth;
                }
            }
        }

        /// <summary>
        /// Releasing Space, Delete or Back sets stop, which ends the repeating resize after its
        /// next tick.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.Delete || e.Key == Key.Back)
            {
                stop = true;
            }
           
        }

        /// <summary>
        /// Every key starts out handled. Each branch below either consumes the key or clears
        /// Handled so the TextBox still acts on it.
        /// </summary>
        private void LetterTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            // Enter, Left at the start and Right at the end only send notifications. They fall
            // through, so the TextBox still gets the key.
            if (e.Key == Key.Enter)
            {
                MultiInputMessages ms = new MultiInputMessages(MultiInputEvent, this)
                {
                    EventMode = LetterTextBoxEvent.EnterKeyDown
                };
                this.RaiseEvent(ms);
            }
            else if (e.Key == Key.Left && SelectionStart == 0)
            {
                MultiInputMessages ms = new MultiInputMessages(MultiInputEvent, this)
                {
                    EventMode = LetterTextBoxEvent.LeftKeyDown
                };
                this.RaiseEvent(ms);
            }
            else if (e.Key == Key.Right && SelectionStart == Text.Length)
            {
                MultiInputMessages ms = new MultiInputMessages(MultiInputEvent, this)
                {
                    EventMode = LetterTextBoxEvent.RightKeyDown
                };
                this.RaiseEvent(ms);
            }
            // Back at the very start with nothing selected is consumed and reported as
            // BackKeyDown, so the TextBox never sees it.
            if (e.Key == Key.Back)
            {
                if (SelectionStart == 0 && SelectedText.Length == 0)
                {
                    //防止输入法处于输入状态并存在多根空格占位符下回退图标不出现的情况
                    MultiInputMessages ms2 = new MultiInputMessages(MultiInputEvent, this)
                    {
                        EventMode = LetterTextBoxEvent.BackKeyDown
                    };
                    this.RaiseEvent(ms2);
                    return;
                }
            }

            #region 上下按键事件TextBox默认没反应,则给textbox设置了eventRaise,由客户端响应
            if (e.Key == Key.Up)
            {
                MultiInputMessages ms = new MultiInputMessages(MultiInputEvent, this)
                {
                    EventMode = LetterTextBoxEvent.UpKeyDown
                };
                this.RaiseEvent(ms);
                return;
            }
            if (e.Key == Key.Down)
            {
                MultiInputMessages ms = new MultiInputMessages(MultiInputEvent, this)
                {
                    EventMode = LetterTextBoxEvent.DownKeyDown
                };
                this.RaiseEvent(ms);
                return;
            }  
            #endregion
            // Space, Delete and Back start the resize loop and report TextChanged. Clearing
            // Handled lets the TextBox carry out the edit.
            if (e.Key == Key.Space || e.Key == Key.Delete || e.Key == Key.Back)
            {
                CirculationRefreshViewSize();
                MultiInputMessages ms = new MultiInputMessages(MultiInputEvent, this)
                {
                    EventMode = LetterTextBoxEvent.TextChanged
                };
                this.RaiseEvent(ms);
                SetCaretVisibility(true);
                e.Handled = false;
                return;
            }
            // Ctrl+Z and Ctrl+Y stay handled, so undo and redo never reach the TextBox.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if ((e.Key == Key.Z) || (e.Key == Key.Y))
                {
                    e.Handled = true;
                    return;
                }
            }
            e.Handled = false;
        }

        private void LetterTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                CirculationRefreshViewSize();
            }
        }

        /// <summary>
        /// The pending paste check; while it is enabled, further pastes are not checked.
        /// </summary>
        DispatcherTimer PastingTime;
        /// <summary>
        /// Selection start saved when a press lands outside the ruled band; OnMouseLeave puts it
        /// back.
        /// </summary>
        int LastSelectionStart;
        /// <summary>
        /// Re-measures the box every 20 ms at render priority until stop is set by key-up, so
        /// auto-repeated edits from a held key keep resizing it. Only one loop runs at a time. The
        /// tick that sees stop still does one last refresh.
        /// </summary>
        public void CirculationRefreshViewSize()
        {
            if (timer != null && timer.IsEnabled) return;
            stop = false;
            RefreshViewSize();
            timer = new DispatcherTimer(DispatcherPriority.Render);
            timer.Interval = TimeSpan.FromSeconds(0.02);
            timer.Tick += (obj, args) =>
            {
                if (stop)
                    timer.Stop();
                RefreshViewSize();
            };
            timer.Start();
        }
        /// <summary>
        /// Word picked by the last double click. A triple click compares it with the whole text.
        /// </summary>
        string doubleSelectText = string.Empty;
        int clickCount = 1;
        DispatcherTimer timer;
        bool stop;
        /// <summary>
        /// Characters that end a word when a double click expands the selection.
        /// </summary>
        Regex seperatorReg = new Regex(@"[~!@#\$%\^&\*\(\)\+=\|\\\}\]\{\[: ;'.\-`<,>\?\/""]+", RegexOptions.IgnorePatternWhitespace);
        Size clickAllowSize = new Size(20, 20);
        int lastClickTime = 0;
        Point lastClickPoint = new Point(0, 0);
        int doubleCheckTime;
        /// <summary>
        /// 双击
        /// </summary>
        public void HandwrittingMouseDoubleClick()
        {
            char[] txt = this.Text.ToCharArray();
            string leftSelectStr = string.Empty;
            int rawSelectStartIndex = 0;

            // Walks left from the caret. At a separator the start index moves one past it. If the
            // text start is reached first, the start is 0.
            for (int i = this.SelectionStart - 1; i > -1; i--)
            {
                rawSelectStartIndex = i;
                if (seperatorReg.IsMatch(txt[i].ToString()))
                {
                    rawSelectStartIndex = rawSelectStartIndex + 1;
                    break;

                }
                leftSelectStr = txt[i].ToString() + leftSelectStr;
            }
            string rightSelectStr = string.Empty;
            // Walks right from the caret until the next separator or the end of the text.
            for (int i = this.SelectionStart; i < this.Text.Length; i++)
            {
                if (seperatorReg.IsMatch(txt[i].ToString()))
                    break;
                rightSelectStr += txt[i].ToString();
            }
            doubleSelectText = leftSelectStr + rightSelectStr;
            if (doubleSelectText.Length == 0) return;
            // Example: in "hi there" with the caret at 5, the left part is "th" and the right part
            // is "ere", so Select(3, 5) picks "there". A caret between two separators selects
            // nothing.
            this.Select(rawSelectStartIndex, doubleSelectText.Length);
            this.SetCaretVisibility(false);
        }
        /// <summary>
        /// 三合击
        /// </summary>
        public void HandwrittingMouseTripleClick()
        {
            // Selects everything, unless the text is empty or the last double click already
            // selected all of it.
            if (string.IsNullOrEmpty(Text) || doubleSelectText == Text) return;
            this.SelectAll();
            this.SetCaretVisibility(false);
        }

        /// <summary>
        /// 输入field内容改变消息
        /// </summary>
        public class MultiInputMessages : RoutedEventArgs
        {
            public MultiInputMessages(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
            /// <summary>
            /// Which key or edit the MultiInput event reports.
            /// </summary>
            public LetterTextBoxEvent EventMode { get; set; }
        }

        /// <summary>
        /// The numeric values are fixed explicitly, so hosts can rely on them.
        /// </summary>
        public enum LetterTextBoxEvent
        {
            EnterKeyDown = 0,
            LeftKeyDown = 1,
            RightKeyDown = 2,
            BackKeyDown = 3,
            UpKeyDown = 4,
            DownKeyDown = 5,
            TextChanged = 6,
        }
    }
}
