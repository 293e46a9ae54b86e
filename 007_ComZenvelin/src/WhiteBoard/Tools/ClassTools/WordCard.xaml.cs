/*
 * Hosts a WordControl dictionary tool on the whiteboard as a card that can be selected, moved and
 * resized. The constructor sets the default size, the start position and the event hooks. On
 * Loaded, after a 100 ms delay, the control is added to the grid on the UI thread and Mode is
 * bound two-way to it; the control's own Loaded event then fixes the card's rect once. Tab and
 * Mode changes are pushed with CloudAsync and pull the card into the selection, while UpdateData
 * applies incoming info through SetInfo. Size reports from the control resize the card, and MoveTo
 * resizes the control before calling Translate.
 */
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.WhiteBoard.Utils;
using log4net;
using Newtonsoft.Json;
using RG.WPF.English.Controls;
using RG.WPF.English.Model;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// WordCard.xaml 的交互逻辑
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class WordCard : ClassToolBase, IAtom
    {
        readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Defaults to Chinese; OnModeChanged runs on every change, including changes that arrive
        /// from the control through the two-way binding.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register(
                "Mode",
                typeof(ECDictControl.ECDictMode),
                typeof(WordCard),
                new PropertyMetadata(ECDictControl.ECDictMode.Chinese,
                new PropertyChangedCallback(OnModeChanged)
                ));

        /// <summary>
        /// Pushes the new mode with CloudAsync unless the control is not attached yet or UpdateData
        /// is replaying a redo/undo mode change. The card then takes the selection only when a
        /// different atom is selected; with nothing selected, the selection is left alone.
        /// </summary>
        private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WordCard card = d as WordCard;
            if (card != null && card._classTool != null && !card._isRedoUndo)
            {
                card.CloudAsync(card._classTool, true, false, true);
                if (card.Owner.SelectAtom != null && card.Owner.SelectAtom != card)
                {
                    card.Owner.SelectAtom = card;
                    card.Owner.RefleshSeletion();
                }
            }
        }

        /// <summary>
        /// MoveTo clears this while it resizes the control, so the size reports that follow do not
        /// refresh the selection each time; SizeChangeEnd and selection changes set it again.
        /// </summary>
        bool _isNeedRefleshSeletion = true;

        #region 属性
        private int _sizeChangedCount = 0;
        /// <summary>
        /// Set by the first ClassTool_Loaded so the rect setup runs only once.
        /// </summary>
        private bool _isInitOk = false;
        private bool _isPPT = false; //是否是ppt图片
        /// <summary>
        /// True only while UpdateData's SetInfo applies a redo/undo that changes Mode, so
        /// OnModeChanged does not push that change back out.
        /// </summary>
        private bool _isRedoUndo = false;
        /// <summary>
        /// 用来存储目标参数位置
        /// </summary>
        private Rect _showRect = default(Rect);
        /// <summary>
        /// Random spot from the owner for the card's size; the constructor maps it through
        /// MatrixInvert to get Location. Without an owner it stays (0,0).
        /// </summary>
        private Point _showPosition;
        private WordControl _classTool;
        /// <summary>
        /// Tick selects this card and stops the timer, so each Start gives one selection refresh
        /// after 3 ms.
        /// </summary>
        DispatcherTimer _timer;
        /// <summary>
        /// 获取 英语词典工具内容区域2代表查词；3代表词组；4代表例句
        /// </summary>
        public ECDictControl.ECDictMode Mode
        {
            get { return (ECDictControl.ECDictMode)GetValue(ModeProperty); }
            set
            {
                SetValue(ModeProperty, value);
            }
        }
        #endregion
        #region 构造函数
        /// <summary>
        /// Also used by Clone, which fills in the remaining state through initialisers.
        /// </summary>
        public WordCard()
        {
            SecondType = ShapeType.wordcard;
        }

        /// <summary>
        // 进入课堂模式，添加新组件
        /// </summary>
        public WordCard(WordControl control, WhiteBoardCanvas owner, PageParameter parameter, Rect rect = default(Rect), bool isPPT = false) : this()
        {
            InitializeComponent();
            this._isPPT = isPPT;
            this._showRect = rect;
            // Default card size, used until the control reports its own size.
            Width = 760;
            Height = 429;
            this.Owner = owner;
            if (this.Owner != null)
            {
                this._showPosition = this.Owner.GetRandomLocation(Width, Height);
            }
            this._classTool = control;
            PagePara = parameter;
            this._classTool.TabChangedEvent += ClassTool_TabChangedEvent;
            ClassToolControl = this._classTool;
            if (parameter != null)
            {
                // Without a parameter, Location keeps its default value.
                this.Location = this.PagePara.MatrixInvert.Transform(_showPosition);
            }
            Loaded += WordCard_Loaded;
            PreviewMouseDown += WordCard_PreviewMouseDown;
            this._timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(3)
            };
            this._timer.Tick += Timer_Tick;
        }

        /// <summary>
        /// Runs once. With a _showRect the card takes that rect, and Location comes from its
        /// corner. When IsCloudAsync is true the rect is already used as given; otherwise it is
        /// converted through the page's inverse transforms. Without a _showRect, the current
        /// Location and size are converted the same way.
        /// </summary>
        private void ClassTool_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isInitOk)
            {
                _isInitOk = true;
                Rect rect = new Rect(Location, new Size(Width, Height));
                if (this._showRect != default(Rect))
                {
                    rect = this._showRect;
                    Location = IsCloudAsync ? this._showRect.Location : PagePara.MatrixInvert.Transform(rect.Location);
                }
                rect = IsCloudAsync ? this._showRect : PagePara.Transform.Inverse.TransformBounds(rect);
                Width = rect.Width;
                Height = rect.Height;

                if (this._showRect == default(Rect))
                {
                    Vector vector = new Vector((rect.Width - Width) / 2, (rect.Height - Height) / 2);
                    Location = Location + vector;
                }
                this._classTool.MoveTo(new Rect(Location, new Size(double.NaN, double.NaN)));
                InvalidateVisual();
                Owner.RefleshSeletion();
                // Cleared after the first layout so later placement goes through the inverse
                // transforms.
                IsCloudAsync = false;
            }
        }

        /// <summary>
        /// Acts only before init and while the grid is empty, so a repeated Loaded does not add the
        /// control twice. Task.Delay continues off the UI thread, so Dispatcher.Invoke brings the
        /// work back to it.
        /// </summary>
        private void WordCard_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this._isInitOk && grid.Children.Count == 0)
            {
                Task.Delay(100).ContinueWith(p =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        // Removing the handler before adding it keeps a single ClassTool_Loaded
                        // subscription.
                        this._classTool.Loaded -= ClassTool_Loaded;
                        this._classTool.Loaded += ClassTool_Loaded;
                        this._classTool.ECDictSizeChangedEvent += ClassTool_ECDictSizeChangedEvent;
                        this.grid.Children.Add(this._classTool);
                        SetBinding(ModeProperty, new Binding("Mode")
                        {
                            Source = this._classTool,
                            Mode = BindingMode.TwoWay,
                        });
                        _classTool?.InvalidateVisual();
                        this.InvalidateVisual();
                    });
                });

            }
        }

        /// <summary>
        /// Takes the control's reported size only when it differs from the card and both values
        /// pass CheckDoubleValueIsLegal. The selection is refreshed only when the card is loaded
        /// and _isNeedRefleshSeletion is set.
        /// </summary>
        private void ClassTool_ECDictSizeChangedEvent(Size e)
        {
            _sizeChangedCount++;
            double height = e.Height;
            double width = e.Width;
            if (this.Height != height || this.Width != width)
            {
                if (UtilTools.CheckDoubleValueIsLegal(e.Width) && UtilTools.CheckDoubleValueIsLegal(e.Height))
                {
                    this.Height = height;
                    this.Width = width;
                    if (this.IsLoaded && _isNeedRefleshSeletion)
                        Owner.RefleshSeletion();
                }
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            this.Owner.SelectAtom = this;
            this.Owner.RefleshSeletion();
            this._timer.Stop();
        }

        private void WordCard_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// For a card made for a PPT, the first tab change only clears _isPPT, and later changes
        /// are pushed. The push passes !isLocal; for a non-local change the card replaces another
        /// selected atom as the single selection.
        /// </summary>
        private void ClassTool_TabChangedEvent(bool isLocal)
        {
            if (!this._isPPT)
            {
                CloudAsync(this._classTool, true, false, !isLocal);
                if (this.Owner == null)
                {
                    return;
                }
                if (Owner.SelectAtom != null && Owner.SelectAtom != this && !isLocal)
                {
                    Owner.CleanSelect();
                    Owner.SelectAtom = this;
                    Owner.RefleshSeletion();
                }
            }
            else
            {
                this._isPPT = false;
            }
        }
        #endregion
        #region 方法
        protected override string GetId()
        {
            // Relies on _classTool being set.
            return _classTool.Id;
        }
        protected override object GetInfo()
        {
            return this._classTool?.GetInfo();
        }

        /// <summary>
        /// The card's real size is simply its Width and Height.
        /// </summary>
        protected override void SetRealWidth(double value)
        {
            Width = value;
        }
        protected override double GetRealWidth()
        {
            return Width;
        }
        protected override double GetRealHeight()
        {
            return Height;
        }
        protected override void SetRealHeight(double value)
        {
            Height = value;
        }

        /// <summary>
        /// 过滤相同请求
        /// </summary>
        /// <param name="classTool"></param>
        /// <returns></returns>
        protected override bool Compare(ClassToolBase classTool)
        {
            // Two requests count as the same only when their locations are less than 1 apart, the
            // other card is a WordCard, and both infos are SaveECDictInfo with equal Mode and
            // TabSelectedIndex. Both sizes must also differ by less than 1. For example, (10,10)
            // and (10.5,10.5) are about 0.71 apart and pass the location test.
            if ((classTool.Location - Location).Length < 1)
            {
                var tool = classTool as WordCard;
                if (tool != null)
                {
                    var info1 = tool.Info as SaveECDictInfo;
                    var info2 = Info as SaveECDictInfo;
                    if (info1 == null || info2 == null)
                    {
                        return false;
                    }

                    if (info1.Mode == info2.Mode && info1.TabSelectedIndex == info2.TabSelectedIndex)
                    {
                        if (Math.Abs(tool.Width - Width) < 1 && Math.Abs(tool.Height - Height) < 1)
                        {
                            return true;
                        }

                    }
                    return false;
                }

            }
            return false;
        }

        public override void UpdateData(object info, bool isLocal = true, bool isRedoUndo = false)
        {
            // Skips null info and info equal to the current _info; anything else is read as a
            // SaveECDictInfo and applied only when its Id matches this card.
            if (info != null && !info.Equals(this._info))
            {
                var card = info as SaveECDictInfo;
                if (card.Id == this.Id)
                {
                    // _isRedoUndo is raised only when a redo/undo replay changes Mode, so a Mode
                    // change made during SetInfo skips the push in OnModeChanged; it is reset
                    // right afterwards.
                    if (card.Mode != this.Mode)
                    {
                        this._isRedoUndo = isRedoUndo;
                    }
                    else this._isRedoUndo = false;
                    this._classTool.SetInfo(info as SaveECDictInfo, isLocal);
                    this._isRedoUndo = false;
                    // A local update is pushed once the info has been applied.
                    if (isLocal)
                    {
                        CloudAsync(this._classTool, true, false, false);
                    }
                }
            }
        }

        /// <summary>
        /// At the end of a resize the selection is refreshed, selection refresh is turned back on,
        /// and the control's zoom is updated.
        /// </summary>
        public override void SizeChangeEnd()
        {
            Owner.RefleshSeletion();
            _isNeedRefleshSeletion = true;
            this._classTool?.UpdateZoomScale();
        }
        protected override void OnIsSelectedChanged(bool isSelected)
        {
            base.OnIsSelectedChanged(isSelected);
            // Both flags are reset only once the control is attached.
            if (_classTool != null)
            {
                _isNeedRefleshSeletion = true;
                _isRedoUndo = false;
            }
        }
        public override void Update()
        {
            base.Update();
            if (this._classTool != null)
            {
                // After the base update, the control's ScaleMatrix follows the page matrix.
                this._classTool.ScaleMatrix = PagePara.Matrix;
            }
        }

        /// <summary>
        /// An unrotated rect at Location with the card's own size; MarginBound grows it by 3 on
        /// every side.
        /// </summary>
        public override Rect Bound => new Rect(Location.X, Location.Y, Width, Height);
        public override Thickness MarginBound => new Thickness(-3);

        /// <summary>
        /// The copy shares the same ClassToolControl, and Info is a fresh GetInfo snapshot from
        /// this card's control.
        /// </summary>
        public override IBaseAtom Clone()
        {

            return new WordCard()
            {
                Id = Id,
                Width = Width,
                Height = Height,
                Mode = Mode,
                AtomAttr = AtomAttr.Clone(),
                Rotate = Rotate,
                Location = Location,
                PagePara = PagePara,
                EditType = EditType,
                Info = this._classTool?.GetInfo(),
                Shape = Shape,
                ClassToolControl = ClassToolControl,
            };
        }

        public override int HitShape(Point point)
        {

            // Counts as a hit only while the mouse or stylus is over the card or its control;
            // otherwise -1.
            if (!this._classTool.IsMouseOver && !this._classTool.IsStylusOver && !this.IsMouseOver && !this.IsStylusOver)
            {
                return -1;
            }

            return 10;
        }

        public override void MoveTo(Rect newRect, int index = 0)
        {
            // Does nothing before the card is loaded or for Rect.Empty; an infinite target
            // location keeps the current one.
            if (!IsLoaded || newRect == Rect.Empty)
                return;
            Dirty = true;
            Point loc = newRect.Location;
            if (double.IsInfinity(newRect.Location.X) || double.IsInfinity(newRect.Location.Y))
                loc = Location;
            // dvec and befClassLoc are taken before Location changes, because Translate needs the
            // move offset and the old position.
            Vector dvec = (loc - Location);
            Point befClassLoc = Location;
            var scal = newRect.Size.Width / Bound.Width;
            Location = loc;
            // The card and control are resized only when width or height moves by more than 0.1
            // and neither new side is zero. For example, 760×429 to 760.05×429 does not resize:
            // scal becomes 1 and index 5, so Translate only moves the card.
            if ((Math.Abs(newRect.Size.Width - Bound.Size.Width) > 0.1 || Math.Abs(newRect.Size.Height - Bound.Size.Height) > 0.1) && newRect.Height != 0 && newRect.Width != 0)
            {
                this.Height = newRect.Height;
                this.Width = newRect.Width;

                var rect = new Rect(0, 0, newRect.Width, newRect.Height);
                _isNeedRefleshSeletion = false;
                scal = this._classTool.GetScal(rect);
                this._classTool.MoveTo(rect, index);
            }
            else
            {
                scal = 1.0;
                index = 5;
            }
            Translate(dvec, scal, befClassLoc, Location, index);
        }
        #endregion
    }
}
