using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Com.Zenvelin.SQLite.Bll;
using Com.Zenvelin.SQLite.Model;
using JiebaNet.Segmenter;
using log4net;
using RG.WPF.Chinese.BLL;
using RG.WPF.Chinese.Model;

namespace RG.WPF.Chinese.Controls
{
    /// <summary>
    /// 汉字卡片的一个格子：拼音、田字格里的字和笔顺。键盘输入、删除、移动光标都以 MultiInput 交给卡片处理
    /// </summary>
    [TemplatePart(Name = "InputTextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "DelectBtn", Type = typeof(Button))]
    [TemplatePart(Name = "PinyinText", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "CharacterText", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "StrokeCanvas", Type = typeof(Canvas))]
    public class CharacterStrokes : Control
    {
        private readonly ILog log = LogManager.GetLogger(typeof(CharacterStrokes));

        private CharacterInfo characterInfo;
        private BLLChineseCharacter bllChineseCharacter;
        private FrameworkElement pinyinText;
        private FrameworkElement characterText;
        private Canvas strokeCanvas;
        private DispatcherTimer strokeTimer;

        public static readonly DependencyProperty CharacterProperty =
            DependencyProperty.Register("Character", typeof(string), typeof(CharacterStrokes),
                new PropertyMetadata(string.Empty, OnCharacterChanged));

        public static readonly DependencyProperty PinyinProperty =
            DependencyProperty.Register("Pinyin", typeof(string), typeof(CharacterStrokes),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(CharacterMode), typeof(CharacterStrokes),
                new PropertyMetadata(CharacterMode.Default, OnModeChanged));

        public static readonly DependencyProperty SelectedVisibilityProperty =
            DependencyProperty.Register("SelectedVisibility", typeof(Visibility), typeof(CharacterStrokes),
                new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty CursorLeftProperty =
            DependencyProperty.Register("CursorLeft", typeof(bool), typeof(CharacterStrokes),
                new PropertyMetadata(false));

        public static readonly RoutedEvent CharacterChangedEvent =
            EventManager.RegisterRoutedEvent("CharacterChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CharacterStrokes));

        public static readonly RoutedEvent MultiInputEvent =
            EventManager.RegisterRoutedEvent("MultiInput", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CharacterStrokes));

        static CharacterStrokes()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CharacterStrokes), new FrameworkPropertyMetadata(typeof(CharacterStrokes)));
        }

        public event RoutedEventHandler CharacterChanged
        {
            add { AddHandler(CharacterChangedEvent, value); }
            remove { RemoveHandler(CharacterChangedEvent, value); }
        }

        public event RoutedEventHandler MultiInput
        {
            add { AddHandler(MultiInputEvent, value); }
            remove { RemoveHandler(MultiInputEvent, value); }
        }

        public string Character
        {
            get { return (string)GetValue(CharacterProperty); }
            set { SetValue(CharacterProperty, value); }
        }

        /// <summary>
        /// 选中的读音（带调拼音）
        /// </summary>
        public string Pinyin
        {
            get { return (string)GetValue(PinyinProperty); }
            set { SetValue(PinyinProperty, value); }
        }

        public CharacterMode Mode
        {
            get { return (CharacterMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        /// <summary>
        /// 整字选中框
        /// </summary>
        public Visibility SelectedVisibility
        {
            get { return (Visibility)GetValue(SelectedVisibilityProperty); }
            set { SetValue(SelectedVisibilityProperty, value); }
        }

        /// <summary>
        /// 输入光标在字的左边（否则在右边）
        /// </summary>
        public bool CursorLeft
        {
            get { return (bool)GetValue(CursorLeftProperty); }
            set { SetValue(CursorLeftProperty, value); }
        }

        /// <summary>
        /// 光标位置：0 在字前，1 在字后
        /// </summary>
        public int SelectedIndex
        {
            get { return CursorLeft ? 0 : 1; }
            set { CursorLeft = value == 0; }
        }

        public string DbAddress { get; set; }

        /// <summary>
        /// 字库；字在加入卡片之前已设置时，拿到字库后再查一次
        /// </summary>
        public BLLChineseCharacter BllChineseCharacter
        {
            get { return bllChineseCharacter; }
            set
            {
                bllChineseCharacter = value;
                if (!string.IsNullOrEmpty(Character) && characterInfo?.Pinyins == null)
                {
                    LoadCharacterInfo();
                }
            }
        }

        public BLLChinesePhrases BllChinesePhrases { get; set; }

        public TextBox InputTextBox { get; private set; }

        public Button DelectBtn { get; private set; }

        /// <summary>
        /// 保存用的字信息，SelectedPinyin 为当前读音；空格子为 null
        /// </summary>
        public CharacterInfo CharacterInfo
        {
            get
            {
                if (characterInfo != null)
                {
                    characterInfo.SelectedPinyin = Pinyin;
                }
                return characterInfo;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                Character = value.Character;
                characterInfo = value;
                if (!string.IsNullOrEmpty(value.SelectedPinyin))
                {
                    Pinyin = value.SelectedPinyin;
                }
                UpdatePinyin();
                UpdateStrokes();
            }
        }

        public int PinyinCount => characterInfo?.Pinyins?.Count ?? 0;

        public bool IsTestFocused => InputTextBox != null && InputTextBox.IsKeyboardFocusWithin;

        private static void OnCharacterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var current = (CharacterStrokes)d;
            if (string.IsNullOrEmpty(current.Character))
            {
                current.CharacterNullOrEmpty();
            }
            else
            {
                current.LoadCharacterInfo();
            }
            current.RaiseEvent(new RoutedEventArgs(CharacterChangedEvent, current));
        }

        private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CharacterStrokes)d).UpdateMode();
        }

        /// <summary>
        /// 从字库取字的读音与笔画；取到的是字库缓存的对象，复制一份，读音随本格保存
        /// </summary>
        private void LoadCharacterInfo()
        {
            var find = BllChineseCharacter?.FindInfoByCharacter(Character);
            characterInfo = find == null ? new CharacterInfo() { Character = Character } : new CharacterInfo()
            {
                Character = find.Character,
                LocalId = find.LocalId,
                Radical = find.Radical,
                Pinyins = find.Pinyins,
                Strokes = find.Strokes,
                Medians = find.Medians
            };
            UpdatePinyin();
            UpdateStrokes();
        }

        /// <summary>
        /// 没有分词给出的拼音时用字的第一个读音
        /// </summary>
        public void UpdatePinyin()
        {
            if (characterInfo == null)
            {
                return;
            }
            var pinyins = characterInfo.Pinyins;
            if (string.IsNullOrEmpty(Pinyin) && pinyins != null && pinyins.Count > 0)
            {
                Pinyin = pinyins[0].Pinyin;
            }
            characterInfo.SelectedPinyin = Pinyin;
        }

        /// <summary>
        /// 当前读音的朗读音素
        /// </summary>
        public string GetPhoneme()
        {
            var pinyins = characterInfo?.Pinyins;
            if (pinyins == null || pinyins.Count == 0)
            {
                return "";
            }
            return (pinyins.FirstOrDefault(it => it.Pinyin == Pinyin) ?? pinyins[0]).Phoneme;
        }

        /// <summary>
        /// 字被清空：拼音、字信息、笔画一并清掉
        /// </summary>
        public void CharacterNullOrEmpty()
        {
            characterInfo = null;
            Pinyin = string.Empty;
            UpdateStrokes();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            InputTextBox = GetTemplateChild("InputTextBox") as TextBox;
            DelectBtn = GetTemplateChild("DelectBtn") as Button;
            pinyinText = GetTemplateChild("PinyinText") as FrameworkElement;
            characterText = GetTemplateChild("CharacterText") as FrameworkElement;
            strokeCanvas = GetTemplateChild("StrokeCanvas") as Canvas;

            if (InputTextBox != null)
            {
                InputTextBox.PreviewTextInput += InputTextBox_PreviewTextInput;
                InputTextBox.PreviewKeyDown += InputTextBox_PreviewKeyDown;
                InputTextBox.GotKeyboardFocus += InputTextBox_GotKeyboardFocus;
                InputTextBox.LostKeyboardFocus += InputTextBox_LostKeyboardFocus;
            }
            if (DelectBtn != null)
            {
                DelectBtn.Click += (s, e) => RaiseMultiInput(CharacterEventMode.Deleting);
            }
            if (pinyinText != null)
            {
                pinyinText.MouseLeftButtonUp += PinyinText_MouseLeftButtonUp;
            }
            UpdateStrokes();
            UpdateMode();
        }

        /// <summary>
        /// TextInput 时显示输入光标并取得焦点，Stroke 时以笔画代替字
        /// </summary>
        public void UpdateMode()
        {
            if (InputTextBox != null)
            {
                InputTextBox.Visibility = Mode == CharacterMode.TextInput ? Visibility.Visible : Visibility.Collapsed;
                if (Mode == CharacterMode.TextInput)
                {
                    Dispatcher.BeginInvoke(new Action(() => Keyboard.Focus(InputTextBox)), DispatcherPriority.Input);
                }
            }
            var stroke = Mode == CharacterMode.Stroke && characterInfo?.Medians != null;
            if (strokeCanvas != null)
            {
                strokeCanvas.Visibility = stroke ? Visibility.Visible : Visibility.Collapsed;
            }
            if (characterText != null)
            {
                characterText.Visibility = stroke ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public void FocusText()
        {
            Mode = CharacterMode.TextInput;
            if (InputTextBox != null)
            {
                InputTextBox.Visibility = Visibility.Visible;
                Keyboard.Focus(InputTextBox);
            }
        }

        /// <summary>
        /// 灰色画出每一笔的中心线，播放时依次描黑
        /// </summary>
        private void UpdateStrokes()
        {
            if (strokeCanvas == null)
            {
                return;
            }
            HoldAnimation();
            strokeCanvas.Children.Clear();
            var medians = characterInfo?.Medians;
            if (medians != null)
            {
                foreach (var median in medians)
                {
                    strokeCanvas.Children.Add(CreateStroke(median, Brushes.LightGray));
                }
            }
        }

        private Polyline CreateStroke(double[,] median, Brush brush)
        {
            var line = new Polyline() { Stroke = brush, StrokeThickness = 64, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, StrokeLineJoin = PenLineJoin.Round };
            for (int i = 0; i < median.GetLength(0); i++)
            {
                line.Points.Add(new Point(median[i, 0], median[i, 1]));
            }
            return line;
        }

        /// <summary>
        /// 按笔顺逐笔描出
        /// </summary>
        public void PlayAnimation()
        {
            var medians = characterInfo?.Medians;
            if (strokeCanvas == null || medians == null)
            {
                return;
            }
            UpdateStrokes();
            int index = 0;
            strokeTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(0.6) };
            strokeTimer.Tick += delegate
            {
                if (index >= medians.Count)
                {
                    HoldAnimation();
                    return;
                }
                strokeCanvas.Children.Add(CreateStroke(medians[index++], Brushes.Black));
            };
            strokeTimer.Start();
        }

        /// <summary>
        /// 停止笔顺播放，停在当前一笔
        /// </summary>
        public void HoldAnimation()
        {
            strokeTimer?.Stop();
            strokeTimer = null;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (Mode == CharacterMode.Stroke)
            {
                PlayAnimation();
                RaiseMultiInput(CharacterEventMode.PlayAnimation);
            }
            else if (Mode == CharacterMode.TextInput)
            {
                CursorLeft = e.GetPosition(this).X < ActualWidth / 2;
            }
            else
            {
                RaiseMultiInput(CharacterEventMode.Selected);
            }
        }

        private void PinyinText_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (PinyinCount > 0)
            {
                RaiseMultiInput(CharacterEventMode.Speech);
                e.Handled = true;
            }
        }

        /// <summary>
        /// 输入的字不留在输入框里：空格子自己取第一个字，其余按光标在左/右插入到本格两侧
        /// </summary>
        private void InputTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = true;
            var input = e.Text;
            if (string.IsNullOrEmpty(input) || char.IsControl(input[0]))
            {
                return;
            }
            var exacts = GetPinyin(input);
            if (string.IsNullOrEmpty(Character) && !string.IsNullOrWhiteSpace(input.Substring(0, 1)))
            {
                Pinyin = exacts[0].Pinyin;
                Character = input.Substring(0, 1);
                input = input.Substring(1);
                exacts.RemoveAt(0);
                RaiseMultiInput(CharacterEventMode.TextChanged);
                if (input.Length == 0)
                {
                    return;
                }
            }
            var args = new MultiInputMessages(MultiInputEvent, this)
            {
                EventMode = CursorLeft ? CharacterEventMode.InsertLeft : CharacterEventMode.InsertRigth,
                InputString = input,
                exacts = exacts
            };
            RaiseEvent(args);
        }

        /// <summary>
        /// 分词后查词组表得到逐字拼音，与 input 逐字对应
        /// </summary>
        private List<PinyinExact> GetPinyin(string input)
        {
            var exacts = new List<PinyinExact>();
            try
            {
                var cuts = new JiebaSegmenter().Cut(input).ToList();
                exacts = BLLChinesePhrases.ExtractPinyinExact(cuts, BllChinesePhrases?.FindAll("Phrase", cuts.ToArray()));
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            while (exacts.Count < input.Length)
            {
                exacts.Add(new PinyinExact() { Character = input[exacts.Count].ToString(), Pinyin = "" });
            }
            return exacts;
        }

        private void InputTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var owner = ItemsControl.ItemsControlFromItemContainer(this);
            switch (e.Key)
            {
                case Key.Left:
                    if (!CursorLeft && !string.IsNullOrEmpty(Character))
                        CursorLeft = true;
                    else
                        RaiseMultiInput(CharacterEventMode.MoveLeft);
                    break;
                case Key.Right:
                    if (CursorLeft && !string.IsNullOrEmpty(Character))
                        CursorLeft = false;
                    else
                        RaiseMultiInput(CharacterEventMode.MoveRight);
                    break;
                case Key.Back:
                    if (CursorLeft)
                    {
                        // 删光标左边的一格
                        if (owner != null && owner.Items.IndexOf(this) > 0)
                            RaiseMultiInput(CharacterEventMode.DeletingBack, -1);
                    }
                    else if (owner != null && owner.Items.Count == 1)
                    {
                        Character = "";
                        RaiseMultiInput(CharacterEventMode.TextChanged);
                    }
                    else
                    {
                        RaiseMultiInput(CharacterEventMode.Backspace);
                    }
                    break;
                case Key.Delete:
                    // 光标在左删本格，在右删下一格
                    RaiseMultiInput(CharacterEventMode.DeletingBack, CursorLeft ? 0 : 1);
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        private void InputTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            RaiseMultiInput(CharacterEventMode.GotFocus);
        }

        /// <summary>
        /// 离开输入时回到卡片的模式，卡片据此判断是否整体失去焦点
        /// </summary>
        private void InputTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var owner = ItemsControl.ItemsControlFromItemContainer(this) as CharactersControl;
            if (Mode == CharacterMode.TextInput && owner != null && owner.Mode != CharacterMode.TextInput)
            {
                Mode = owner.Mode;
            }
            SelectedVisibility = Visibility.Collapsed;
            RaiseMultiInput(CharacterEventMode.LostFocus);
        }

        private void RaiseMultiInput(CharacterEventMode mode, int offset = 0)
        {
            RaiseEvent(new MultiInputMessages(MultiInputEvent, this) { EventMode = mode, Offset = offset });
        }
    }
}
