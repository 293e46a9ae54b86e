/*
 * Wraps a handwriting and character card control in a viewbox so it can sit on the whiteboard as a
 * class tool. The full constructor builds the control and hides the card until the control's first
 * Loaded event places it on the page and shows it. Text edits, first load and local data updates
 * are sent through CloudAsync. Selection, edit-mode changes, insert clicks and the bound
 * network-error flag all switch Owner.IsHanziEditing and the control's CharacterMode. MoveTo and
 * the Real width and height overrides resize the card through the viewbox and the ViewboxWidth and
 * ViewboxHeight properties.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Utils;
using Newtonsoft.Json;
using RG.WPF.Chinese.Controls;
using RG.WPF.Chinese.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    [JsonObject(MemberSerialization.OptIn)]
    public partial class HanziCard : ClassToolBase
    {
        /// <summary>
        /// 汉字手写框错误属性
        /// </summary>
        public static readonly DependencyProperty IsHandwritingErrorProperty = DependencyProperty.Register("IsHandwritingError",
                                                                                                                    typeof(bool),
                                                                                                                    typeof(HanziCard),
                                                                                                                    new PropertyMetadata(false, OnHandwritingErrorChanged));
        /// <summary>
        /// Set on the first Loaded event so that positioning and the first sync run once, even if
        /// Loaded fires again later.
        /// </summary>
        private bool _isInitOk;
        private Rect _showRect;
        private Point _showPosition;
        private Thickness _marginBound;
        private CharacterMode _initMode;

        /// <summary>
        /// 是否手写错误
        /// </summary>
        private static void OnHandwritingErrorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is HanziCard classTool)
            {
                // Runs on any change of the flag, to true or to false, but only clears editing in
                // screen, PPT, altimeter or document mode.
                if (GlobalConfig.IsScreen.Value || classTool.Owner.IsPPT || classTool.Owner.IsAltimeter || classTool.Owner.IsDocument)
                {
                    classTool.Owner.IsHanziEditing = false;
                }
            }
        }

        /// <summary>
        /// 是否手写错误
        /// </summary>
        public bool IsHandwritingError
        {
            get { return (bool)GetValue(IsHandwritingErrorProperty); }
            set { SetValue(IsHandwritingErrorProperty, value); }
        }

        /// <summary>
        /// 汉字
        /// </summary>
        public string Hanzi { get; set; }

        /// <summary>
        /// 手写
        /// </summary>
        public CharactersControl CharacterControl { get; set; }

        static HanziCard()
        {
            // The default 418 height matches the CharacterControl.Height that Init sets, so an
            // unscaled card shows the control at its natural height.
            ViewboxWidthProperty.OverrideMetadata(typeof(HanziCard), new PropertyMetadata(413.0));
            ViewboxHeightProperty.OverrideMetadata(typeof(HanziCard), new PropertyMetadata(418.0));
        }

        public bool FirstSelected { get; set; } = true;

        public HanziCard(string hanzi, WhiteBoardCanvas owner)
        {
            SecondType = ShapeType.hanzi;
            Owner = owner;
            Hanzi = hanzi;
        }
        /// <summary>
        /// The chained constructor runs first and sets Owner and Hanzi; InitializeComponent must
        /// come before Init, because Init assigns viewbox.Child and looks up the "gnp" resource.
        /// </summary>
        public HanziCard(string hanzi, WhiteBoardCanvas owner, 
            PageParameter parameter, Point point,
            CharacterMode mode = CharacterMode.Editable, 
            bool isJson = false, Rect showRect = default(Rect)) : this(hanzi, owner)
        {
            InitializeComponent();
            _showRect = showRect;
            PagePara = parameter;
            _showPosition = point;
            Dirty = true;
            _initMode = mode;
            Init(hanzi, mode, isJson);
            // The card stays hidden until CharacterControl_Loaded has moved it into place, and
            // that handler's finally block makes it visible.
            Visibility = Visibility.Hidden;
        }

        private void CharacterControl_InsertClick(object sender, RoutedEventArgs e)
        {
            if (Owner == null)
            {
                return;
            }
            // Editing starts only when no drawing tool is active; in screen, PPT, document and
            // altimeter mode an insert click neither selects the card nor starts editing.
            if (Owner.ToolType == ToolType.None)
            {
                if (!GlobalConfig.IsScreen.Value && !Owner.IsPPT && !Owner.IsDocument
                    && !Owner.IsAltimeter)
                {
                    IsSelected = true;
                    Owner.SelectAtom = this;
                    Owner.IsHanziEditing = true;
                }
            }
        }

        private void CharacterControl_TextLostFocus(object sender, RoutedEventArgs e)
        {
            if (Owner.IsHanziEditing)
            {
                Owner.IsHanziEditing = false;
            }
        }

        private void CharacterControl_TextChanged(object sender, RoutedEventArgs e)
        {
            // Every text change is synced right away, and this is the only call here that passes
            // true as the last argument.
            CloudAsync(CharacterControl, true, false, true);
        }

        private void CharacterControl_SpeechClick(object sender, RoutedEventArgs e)
        {
            // Clicking speech on a card that is not the current selection clears the canvas
            // selection.
            if (Owner.SelectAtom != this)
            {
                Owner.CleanSelect();
            }
        }

        private void CharacterControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!_isInitOk)
                {
                    _isInitOk = true;
                    var bounds = new Rect(Location, new Size(ActualWidth, ActualHeight));
                    if (_showRect != default(Rect))
                    {   //若传入了显示的位置，使用此传入的位置
                        bounds = _showRect;
                        // When IsCloudAsync is set, the given rect is taken to be in page
                        // coordinates already; otherwise its location is mapped back through the
                        // inverted page matrix.
                        Location = IsCloudAsync ? _showRect.Location : PagePara.MatrixInvert.Transform(_showRect.Location);
                        if (IsCloudAsync)
                        {
                            //设置为不正在输入状态
                            Owner.IsHanziEditing = false;
                        }
                    }
                    else
                    {   //获取鼠标点击的位置，将汉字展示位置设置为鼠标点击时的位置
                        Location = PagePara.MatrixInvert.Transform(_showPosition);
                    }
                    // With IsCloudAsync the given rect is used unchanged; otherwise the bounds are
                    // inverse-transformed, so a page scaled by 2 halves their width and height.
                    bounds = IsCloudAsync ? _showRect : PagePara.Transform.Inverse.TransformBounds(bounds); //逆变换Bounds
                    //设置汉字的宽度和长度为逆变换后的宽度
                    viewbox.Width = bounds.Width;
                    viewbox.Height = bounds.Height;
                    if (CharacterControl.Items.Count != 1)
                    {
                        if (_showRect == default(Rect))
                        {
                            var v = new Vector((bounds.Width - viewbox.Width) / 2.0, (bounds.Height - viewbox.Height) / 2.0);
                            Location += v;
                        }
                    }
                    this.InvalidateVisual();
                    Owner?.RefleshSeletion(true);
                    Owner?.SetPropretyChanged(Owner, nameof(Owner.IsHanziEditing));
                    // After the first sync IsCloudAsync is cleared, so later calls treat the card
                    // as a local one.
                    CloudAsync(CharacterControl, true, false, false);
                    IsCloudAsync = false;
                }
            }
            finally
            {
                // Runs even if positioning throws, so the card never stays hidden.
                this.InvalidateVisual();
                Visibility = Visibility.Visible;
            }
        }

        private void CharacterControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Worked example: card height 209 and control height 418 give scaleY 0.5, so a control
            // width of 400 makes the viewbox 200 wide and keeps the aspect ratio.
            var scaleY = ActualHeight / CharacterControl.ActualHeight;
            // A control height of 0 before layout gives infinity or NaN; the width is only updated
            // when the check accepts scaleY and it is nonzero.
            if (UtilTools.CheckDoubleValueIsLegal(scaleY) && scaleY != 0)
            {
                viewbox.Width = e.NewSize.Width * scaleY;
            }
            if (IsLoaded && IsSelected)
            {
                Owner.RefleshSeletion(true);
            }
        }

        private void Init(string hanzi, CharacterMode mode = CharacterMode.Editable, bool isJson = false)
        {
            CharacterControl = new CharactersControl(hanzi, mode, isJson);
            CharacterControl.Height = 418;
            ClassToolControl = CharacterControl;
            CharacterControl.DbAddress = Constants.HanziDbFile;
            CharacterControl.BorderThickness = new Thickness(2);
            CharacterControl.BorderBrush = Brushes.Black;
            // The control accepts at most 7 characters.
            CharacterControl.MaxLength = 7;
            viewbox.Child = CharacterControl;
            // Both size bindings are TwoWay, so a size set on the viewbox flows back into
            // ViewboxWidth and ViewboxHeight, and the reverse, which Bound and the Real width and
            // height overrides rely on.
            viewbox.SetBinding(Viewbox.WidthProperty, new System.Windows.Data.Binding("ViewboxWidth")
            { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay });
            viewbox.SetBinding(Viewbox.HeightProperty, new System.Windows.Data.Binding("ViewboxHeight")
            { Source = this, Mode = System.Windows.Data.BindingMode.TwoWay });
            CharacterControl.Mode = mode;
            CharacterControl.SizeChanged += CharacterControl_SizeChanged;
            CharacterControl.Loaded += CharacterControl_Loaded;
            CharacterControl.SpeechClick += CharacterControl_SpeechClick;
            CharacterControl.TextChanged += CharacterControl_TextChanged;
            CharacterControl.TextLostFocus += CharacterControl_TextLostFocus;
            CharacterControl.InsertClick += CharacterControl_InsertClick;

            System.Windows.Data.Binding bindingRestoreEditedData = new System.Windows.Data.Binding("NetError")
            {
                Source = FindResource("gnp"),
                Mode = System.Windows.Data.BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
            };
            // The TwoWay binding with the PropertyChanged trigger keeps IsHandwritingError in step
            // with NetError on the "gnp" resource, so every change runs OnHandwritingErrorChanged.
            SetBinding(IsHandwritingErrorProperty, bindingRestoreEditedData);
        }
        protected override string GetId()
        {
            return CharacterControl.Id;
        }
        /// <summary>
        /// 获取任务Json数据
        /// </summary>
        protected override object GetInfo()
        {
            return CharacterControl?.GetInfo();
        }

        protected override double GetRealWidth()
        {
            return ViewboxWidth;
        }

        protected override void SetRealWidth(double value)
        {
            ViewboxWidth = value;
        }

        protected override double GetRealHeight()
        {
            return ViewboxHeight;
        }

        protected override void SetRealHeight(double value)
        {
            ViewboxHeight = value;
        }

        protected override bool Compare(ClassToolBase classTool)
        {
            // Two cards count as equal when their locations are less than 1 unit apart, for
            // example (10,10) and (10.5,10.5), about 0.71 apart, and their viewbox sizes differ by
            // less than 0.1.
            if ((classTool.Location - Location).Length >= 1)
            {
                return false;
            }
            if (classTool is HanziCard card)
            {
                return Math.Abs(card.ViewboxWidth - ViewboxWidth) < 0.1 && Math.Abs(card.ViewboxHeight - ViewboxHeight) < 0.1;
            }
            return false;
        }

        public override void UpdateData(object info, bool isLocal = true, bool isRedoUndo = false)
        {
            // Null info, or info equal to what is already stored, is ignored.
            if (info != null && !info.Equals(_info))
            {
                CharacterControl.SetInfo(info as SaveCharacterInfo);
                // Only local updates are synced, so data that arrives from elsewhere is applied
                // but not sent back out.
                if (isLocal)
                {
                    CloudAsync(CharacterControl, true, false, false);
                }
            }
        }

        protected override void OnIsSelectedChanged(bool isSelected)
        {
            base.OnIsSelectedChanged(isSelected);
            if (!isSelected)
            {
                if (Owner.IsHanziEditing)
                {
                    //当附件点击输入框会使焦点移动到附件 导致无法写入最新输入的数据 需要还原当时焦点位置 强制刷新数据
                    if (Keyboard.FocusedElement is System.Windows.Controls.TextBox textbox)
                    {
                        textbox.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next));
                    }
                }
                // Deselection always ends editing and returns the control to Normal mode, after
                // any focused text box has been made to commit.
                Owner.IsHanziEditing = false;
                CharacterControl.Mode = CharacterMode.Normal;
            }
        }

        public override Rect Bound
        {
            get
            {
                // The bounds come from Location and the viewbox size properties, not from
                // ActualWidth or ActualHeight.
                return new Rect(Location.X, Location.Y, ViewboxWidth, ViewboxHeight);
            }
        }

        public override Thickness MarginBound
        {
            get
            {
                // The margins scale with the viewbox-to-control height ratio times the page zoom;
                // for example, viewbox height 418 and M11 1.5 give 1.5, so the left margin is 84
                // and the right is 57.
                var scaleY = viewbox.Height / CharacterControl.Height * PagePara.Matrix.M11;
                var left = 56 * scaleY;
                var right = 38 * scaleY;
                _marginBound = new Thickness(left, 0, right, 0);
                return _marginBound;
            }
        }

        public override IBaseAtom Clone()
        {
            // The two-argument constructor skips InitializeComponent and Init, so the clone gets
            // its state from the listed properties rather than from a new control.
            return new HanziCard(CharacterControl.Text, _owner)
            {
                AtomAttr = AtomAttr.Clone(),
                ViewboxWidth = ViewboxWidth,
                ViewboxHeight = ViewboxHeight,
                Rotate = Rotate,
                Location = Location,
                PagePara = PagePara,
                EditType = EditType,
                Info = CharacterControl?.GetInfo(),
                ClassToolControl = ClassToolControl,
                Shape = Shape
            };
        }

        public override void MoveTo(Rect newRect, int index = 0)
        {
            if (!IsLoaded || newRect == Rect.Empty)
            {
                return;
            }

            // A rect under 10 units on either side is ignored for a single selection; in a
            // multi-selection the move goes on with the current size.
            if (newRect.Width < 10 || newRect.Height < 10)
            {
                //多选参与的话 无需特殊处理 单选存在此问题
                if (!IsMultiSelected)
                {
                    return;
                }
            }

            if (newRect.Width < 10 || newRect.Height < 10)
            {
                newRect.Width = Bound.Width;
                newRect.Height = Bound.Height;
            }
            // Any index other than 5 ends editing.
            if (index != 5)
            {
                Owner.IsHanziEditing = false;
            }
            var translated = newRect.Location - Location;
            var oldLocation = Location;
            // The scale is taken before the viewbox is resized, so it compares against the old
            // width; for example, an old width of 200 and a new one of 300 give 1.5.
            double scale = newRect.Size.Width / Bound.Width;
            Location = newRect.Location;
            var isWidthChanged = Math.Abs(newRect.Size.Width - Bound.Size.Width) > 0.1;
            var isHeightChanged = Math.Abs(newRect.Size.Height - Bound.Size.Height) > 0.1;
            if ((isWidthChanged || isHeightChanged) && newRect.Height != 0d && newRect.Width != 0d)
            {
                viewbox.Height = newRect.Height;
                viewbox.Width = newRect.Width;
            }
            else
            {
                // When the size is unchanged, Translate is called with index 5 and scale 1, so
                // only a move is applied.
                index = 5;
                scale = 1;
            }
            Translate(translated, scale, oldLocation, Location, index, 0d);
        }

        /// <summary>
        /// Adds class-tool editing to the base menu.
        /// </summary>
        public override MenuType MenuType => BasicMenuType | MenuType.CanClassToolEdit;

        protected override void ClassToolEditMode_ChangeBefore(ClassToolEditMode field, ClassToolEditMode value)
        {
            switch (value)
            {
                case ClassToolEditMode.Default:
                case ClassToolEditMode.Penwriting:
                case ClassToolEditMode.KeyboardInput:
                    CharacterControl.Mode = CharacterMode.Normal;
                    break;
                case ClassToolEditMode.Handwriting:
                    // In screen, PPT, document and altimeter mode, handwriting falls back to
                    // Writing when there is a network error and is Editable otherwise; everywhere
                    // else it is always Writing.
                    if (GlobalConfig.IsScreen == true)
                    {
                        CharacterControl.Mode = GlobalNotifyProperty.NetError ? CharacterMode.Writing : CharacterMode.Editable;
                    }
                    else if (Owner != null && (Owner.IsPPT || Owner.IsDocument || Owner.IsAltimeter))
                    {
                        CharacterControl.Mode = GlobalNotifyProperty.NetError ? CharacterMode.Writing : CharacterMode.Editable;
                    }
                    else
                    {
                        CharacterControl.Mode = CharacterMode.Writing;
                    }
                    break;
            }
        }
    }
}
