/*
 * Whiteboard class tool that hosts a FlatThrowControl physics simulation inside a viewbox and
 * keeps its size, position, undo history and cloud copy in step with the canvas. One constructor
 * builds the control and runs Init at once; the other stores the data string or saved info and
 * builds the control only when the card's Loaded event fires. Init puts the control in the viewbox
 * and binds the viewbox size two-way to ViewboxWidth and ViewboxHeight. The control's first Loaded
 * event then sizes the viewbox, refreshes the selection and syncs to the cloud before the card is
 * made visible. MoveTo, Compare and Bound work from Location plus the viewbox size.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Features;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Com.Zenvelin.WhiteBoard.Utils;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// FlatThrowFunctionCard.xaml 的交互逻辑
    /// </summary>
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public partial class FlatThrowCard : ClassToolBase, ICloneFeature
    {
        static FlatThrowCard()
        {
            // The default viewbox size for this tool is 413 by 418, unless Init applies a saved
            // rectangle.
            ClassToolBase.ViewboxWidthProperty.OverrideMetadata(typeof(FlatThrowCard), new PropertyMetadata(413.0));
            ClassToolBase.ViewboxHeightProperty.OverrideMetadata(typeof(FlatThrowCard), new PropertyMetadata(418.0));
        }
        //BUG4182 用于标记是否延时初始化
        private bool _isInit = true;
        //BUG4182 延时初始化的数据
        private string _data = "";
        /// <summary>
        /// Guards the one-time sizing in FlatThrow_Loaded.
        /// </summary>
        private bool _isInitOk;
        private bool _isPPT;
        private bool isClone;
        public FlatThrowCard()
        {
            // Every constructor chains here, so each card reports the flat-throw shape type.
            SecondType = ShapeType.physicsFlatThrow;
        }
        /// <summary>
        /// Immediate path: the control is created and wired at once, and the card stays hidden
        /// until the control's Loaded handler has run.
        /// </summary>
        public FlatThrowCard(WhiteBoardCanvas owner, PageParameter parameter, Point point, Rect showRect = default) : this()
        {
            InitializeComponent();
            Owner = owner;
            _flatThrowControl = new RG.WPF.Physics.Controls.FlatThrowControl();
            _showRect = showRect;
            PagePara = parameter;
            Dirty = true;
            if (parameter != null)
            {
                // The canvas point is mapped through the page's inverse matrix into page
                // coordinates.
                Location = parameter.MatrixInvert.Transform(point);
            }

            Visibility = Visibility.Hidden;
            Init();
        }

        /// <summary>
        /// Deferred path: nothing is built until the card loads. isClone is passed to the control
        /// and cleared after the first sizing.
        /// </summary>
        public FlatThrowCard(WhiteBoardCanvas owner, PageParameter parameter, Point point, string data, Rect showRect = default,bool isJson = false,bool isClone = false,bool isPPT = false,
            RG.WPF.Physics.Controls.Model.SavePhysicsFlatThrowInfo saveInfo = null) : this()

        {
            InitializeComponent();
            Owner = owner;
            _showRect = showRect;
            PagePara = parameter;
            Dirty = true;
            _isPPT = isPPT;//是否从PPT加入的板书
            _data = data;//更一般的传递数据方置方法
            _saveInfo = saveInfo;
            this.isClone = isClone;
            if (parameter != null)
            {
                Location = parameter.MatrixInvert.Transform(point);
            }

            // A non-default showRect overrides the transformed point as the location.
            if (showRect != default(Rect))
            {
                Location = showRect.Location;
            }

            Visibility = Visibility.Hidden;
            Loaded += FlatThrowCard_Loaded;           
        }

        /// <summary>
        /// Runs once. Saved info, when present, takes priority over the data string, and Init then
        /// wires the new control.
        /// </summary>
        private void FlatThrowCard_Loaded(object sender, RoutedEventArgs e)
        {
            //9-17 加载完成再初始化//9-19加载完成再初始化
            if (_isInit)
            {
                if (_saveInfo != null)
                {
                    _flatThrowControl = new RG.WPF.Physics.Controls.FlatThrowControl(_saveInfo,isClone);
                }
                else
                {
                    _flatThrowControl = new RG.WPF.Physics.Controls.FlatThrowControl(_data, 16,isClone);
                }
                
                Init();
                _isInit = false;
            }           
        }

        private void FlatThrow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Later Loaded events from the control skip the sizing.
                if (!_isInitOk)
                {
                    //Bug3204 保存调整之后，播放，先画图了，后变大
                    _isInitOk = true;

                    // Without a showRect, the rect is the control's own measured size placed at
                    // Location.
                    var rect = new Rect(Location, new Size(_flatThrowControl.ActualWidth, _flatThrowControl.ActualHeight));
                    if (_showRect != default(Rect))
                    {
                        rect = _showRect;
                        Location = _showRect.Location;
                    }

                    // A cloud-synced card uses the saved rectangle as is. Otherwise the rect is
                    // mapped back through the inverse page transform before the viewbox is sized.
                    rect = IsCloudAsync ? _showRect : PagePara.Transform.Inverse.TransformBounds(rect);
                    viewbox.Height = rect.Height - viewbox.Margin.Top - viewbox.Margin.Bottom;
                    viewbox.Width = rect.Width - viewbox.Margin.Left - viewbox.Margin.Left;
                    //算了，直接InvalidateVisual
                    this.InvalidateVisual();
                    Owner?.RefleshSeletion();
                    Owner?.SetPropretyChanged(Owner, "physicsFlatThrow");
                    // Only locally created cards push their state. Afterwards the cloud and clone
                    // flags are reset, so the card acts as local from then on.
                    if (!IsCloudAsync)
                    {
                        CloudAsync(_flatThrowControl, true, false);
                    }

                    IsCloudAsync = false;
                    isClone = false;
                }
            }
            finally
            {
                // Runs even if sizing throws, so a card hidden by its constructor always becomes
                // visible.
                this.Visibility = Visibility.Visible;
            }
        }

        //bug1332
        private void FlatThrow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // While the card itself has no size, the viewbox takes the control's size divided by
            // the render transform's horizontal scale M11.
            if (ActualHeight == 0 || ActualWidth == 0)
            {
                viewbox.Width = _flatThrowControl.ActualWidth / RenderTransform.Value.M11;
                viewbox.Height = _flatThrowControl.ActualHeight / RenderTransform.Value.M11;
            }

            //5085板书有选中框显示（播放界面）
            //主要是界面排版没有及时显示的问题
            var _changedbalancekH = ActualHeight / _flatThrowControl.ActualHeight;
            // The card-to-control height ratio scales the new control width into the viewbox
            // width. For example, 418 over 209 gives 2, so a 200-wide control makes the viewbox
            // 400 wide. A zero or illegal ratio, as before layout, is skipped.
            if (UtilTools.CheckDoubleValueIsLegal(_changedbalancekH) && _changedbalancekH != 0)
            {
                    viewbox.Width = e.NewSize.Width * _changedbalancekH;
            }

            // CloneEnd fires on every size change of the control. The selection frame is redrawn
            // only when the card is loaded and selected.
            CloneEnd?.Invoke(this, new EventArgs());
            if (IsLoaded && IsSelected)
            {
                Owner.RefleshSeletion();
            }

        }

        /// <summary>
        /// Undo and Redo go straight to the control's own history.
        /// </summary>
        public void Undo()
        {
            _flatThrowControl.Undo();
        }

        public void Redo()
        {
            _flatThrowControl.Redo();
        }

        private void Init()
        {
            // Registers the control as this tool's content and shows it inside the viewbox with a
            // 2-unit border.
            ClassToolControl = _flatThrowControl;
           
            _flatThrowControl.BorderThickness = new Thickness(2);
            viewbox.Child = _flatThrowControl;
            
            // A saved rectangle sets the tool size before the bindings attach.
            if (_showRect != default(Rect))
            {
                ViewboxWidth = _showRect.Width;
                ViewboxHeight = _showRect.Height;
            }
            // The two-way bindings keep the viewbox size equal to ViewboxWidth and ViewboxHeight,
            // so setting either side resizes the other.
            viewbox.SetBinding(WidthProperty, new Binding("ViewboxWidth") { Source = this, Mode = BindingMode.TwoWay });
            viewbox.SetBinding(HeightProperty, new Binding("ViewboxHeight") { Source = this, Mode = BindingMode.TwoWay });


            // The size, load and undo events all come from the control, so they can only be
            // attached after the control exists.
            _flatThrowControl.SizeChanged += FlatThrow_SizeChanged;
            _flatThrowControl.Loaded += FlatThrow_Loaded;
            //撤销恢复
            _flatThrowControl.UnDoItemAppendEvent += OnUndoItemAppend;

        }

        

        private void OnUndoItemAppend(object sender, RoutedEventArgs e)
        {
            // Each undo entry the control appends is reported to the canvas as an update. The last
            // argument is false when the entry came from the control's own undo or redo.
            Owner?.UpdateAtom(this, ActionType.update, null, true, !_flatThrowControl.IsUndoRedo);
        }





        /// <summary>
        /// The tool's state is whatever the control serializes, or null when no control exists yet.
        /// </summary>
        protected override object GetInfo()
        {
            return _flatThrowControl?.CreateInfo();
        }

        protected override void Info_ChangeAfter(object value)
        {
            // Incoming info reaches ApplyInfo as a string; any other type arrives there as null.
            _flatThrowControl?.ApplyInfo(value as string);
        }

        /// <summary>
        /// The real size maps onto the viewbox size properties.
        /// </summary>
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

        private RG.WPF.Physics.Controls.FlatThrowControl _flatThrowControl;
        private Rect _showRect;
        RG.WPF.Physics.Controls.Model.SavePhysicsFlatThrowInfo _saveInfo;
        /// <summary>
        /// 尺寸变化后触发
        /// </summary>
        public EventHandler<EventArgs> CloneEnd;



        /// <summary>
        /// 判断是否相同
        /// </summary>
        /// <param name="classTool"></param>
        /// <returns></returns>
        protected override bool Compare(ClassToolBase classTool)
        {
            // Cards match when their locations are less than 1 unit apart and both sizes differ by
            // under 0.1. An offset of (0.6, 0.6) has length about 0.85 and passes, while (0.8,
            // 0.8) is about 1.13 and fails. Any other tool type never matches.
            if ((classTool.Location - Location).Length >= 1)
                return false;
            //判断宽度和高度是否小于0.1认证通过是否
            if (classTool is FlatThrowCard fl)
            {
                
                return Math.Abs(fl.ViewboxWidth - ViewboxWidth) < 0.1 && Math.Abs(fl.ViewboxHeight - ViewboxHeight) < 0.1;
            }

            return false;
        }


        public override void UpdateData(object info, bool isLocal = true, bool isRedoUndo = false)
        {
            // Syncs to the cloud only when the incoming info is non-null and differs from the
            // stored _info; isLocal and isRedoUndo are not read.
            if (info != null && (!info.Equals(_info))) //bug3813
                CloudAsync(_flatThrowControl, true, false);
        }

        /// <summary>
        /// The bound is Location plus the viewbox size; rotation is not included.
        /// </summary>
        public override Rect Bound => new Rect(Location.X, Location.Y, ViewboxWidth, ViewboxHeight);


        public override Thickness MarginBound => new Thickness(-2);

        public override IBaseAtom Clone()
        {
            // The parameterless constructor skips InitializeComponent and Init. The copy gets the
            // same ClassToolControl and Shape references and a cloned AtomAttr.
            return new FlatThrowCard()
            {
                AtomAttr = AtomAttr.Clone(),
                ViewboxWidth = this.ViewboxWidth,
                ViewboxHeight = ViewboxHeight,
                Rotate = this.Rotate,
                Location = this.Location,
                PagePara = this.PagePara,
                EditType = this.EditType,
                Info = _info,
                ClassToolControl = this.ClassToolControl,
                Shape = Shape
            };

        }

        public override void MoveTo(Rect newRect, int index = 0)
        {
            // Nothing happens before the card loads or for an empty rect.
            if (!IsLoaded || newRect == Rect.Empty)
                return;
            //01-04 11：00 对于过小的图片进行处理
            if (newRect.Width < 10 || newRect.Height < 10)
            {
                // A rect narrower or shorter than 10 is ignored for a single selection. In a
                // multi-selection it is kept and becomes a move at the current size.
                if (!IsMultiSelected)
                    return;
            }
            if (newRect.Width < 10 || newRect.Height < 10)
            {
                newRect.Width = Bound.Width;
                newRect.Height = Bound.Height;
            }
            // vector and scaleCenter use the old Location, read before it is replaced. scale
            // compares the new width to the current width, so 826 over 413 gives 2.
            var vector = newRect.Location - Location;
            var scaleCenter = Location;
            var scale = newRect.Size.Width / Bound.Width;

            Location = newRect.Location;

            // A size change below 0.1 counts as none. The edit then becomes type 5 with scale 1, a
            // plain move, before Translate is called.
            var isWidthChanged = Math.Abs(newRect.Size.Width - Bound.Size.Width) > 0.1;
            var isHeightChanged = Math.Abs(newRect.Size.Height - Bound.Size.Height) > 0.1;
            //防止大小设置0
            if ((isWidthChanged || isHeightChanged) && newRect.Height != 0 && newRect.Width != 0)
            {
                viewbox.Height = newRect.Height - viewbox.Margin.Top - viewbox.Margin.Bottom;
                viewbox.Width = newRect.Width - viewbox.Margin.Left - viewbox.Margin.Left;
            }
            else
            {
                index = 5;
                scale = 1;
            }

            Translate(vector, scale, scaleCenter, Location, index);
        }

        public override MenuType MenuType
        {
            get
            {
                return ClassToolBase.CloneMenuType;
            }
        }

        /// <summary>
        /// This tool always reports DotOperaType.ole.
        /// </summary>
        public DotOperaType? DotType
        {
            get
            {
                return DotOperaType.ole;
            }
        }
        public IAtom Clone(IAtom srcAtom, Point location)
        {
            // The new card's rect is the rendered size times the page scale. Passing isClone true,
            // an empty data string and the stored Info as save info sends the copy through the
            // deferred Loaded path.
            var rect = new Rect(location.X, location.Y, ActualWidth * PagePara.Scal.Width, ActualHeight * PagePara.Scal.Height);
            return new FlatThrowCard(Owner, PagePara, location, "", rect, false, true,false,Info as RG.WPF.Physics.Controls.Model.SavePhysicsFlatThrowInfo);
        }
    }
}
