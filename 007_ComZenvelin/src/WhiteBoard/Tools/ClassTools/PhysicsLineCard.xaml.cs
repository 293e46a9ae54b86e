/*
 * Hosts a physics-line drawing control as a resizable card on the whiteboard, inside a viewbox.
 * The owner constructor stores the location, target rectangle and saved content and keeps the card
 * hidden. On the card's first load, Init builds the hosted control, binds the viewbox size two-way
 * to ViewboxWidth/ViewboxHeight and subscribes to the control's events. When the control loads,
 * the viewbox is sized, the owner is refreshed, state is pushed to cloud sync and the card is
 * shown. Later moves and resizes arrive through MoveTo, and the control's undo entries are
 * forwarded to the owner.
 */
using System ;
using System.Windows ;
using System.Windows.Controls ;
using System.Windows.Data;
using System.Windows.Media;
using Com.Zenvelin.WhiteBoard.Utils;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using System.Windows.Automation.Peers;
using Newtonsoft.Json;
using Com.Zenvelin.WhiteBoard.Features;
using RG.WPF.Physics.Controls;
using RG.WPF.Physics.Controls.Model;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// 物理画板
    /// </summary>
	[JsonObject (MemberSerialization . OptIn)]
    public partial class PhysicsLineCard : ClassToolBase, ICloneFeature
	{
        #region 声明私有变量

        /// <summary>
        /// Construction arguments are held here until classTool_Loaded passes them to Init.
        /// </summary>
        bool _isJson;

        /// <summary>
        /// Makes PhysicsLine_Loaded do its setup only once, even if the control's Loaded event
        /// fires again.
        /// </summary>
        bool _isInitOk ;
        /// <summary>
        /// The target area for the card; default(Rect) means none was given, and every check
        /// compares against that value.
        /// </summary>
        private Rect _showRect;

        /// <summary>
        /// 是否初始化xaml
        /// </summary>
        private bool _isInit = true ;
        /// <summary>
        /// Saved content used by Init: a non-null _saveInfo takes priority over the _data string.
        /// </summary>
        private string _data;
        private SavePhysicsLineInfo _saveInfo;

        #endregion

        #region 声明

        /// <summary>
        /// Null until Init runs, so Undo, Redo and the event handlers assume Init has already
        /// happened; GetInfo and Info_ChangeAfter use ?. to allow for null.
        /// </summary>
        PhysicsLineToolControl _physicsLineControl ;

        #endregion

        /// <summary>
        /// Raised every time the hosted control changes size.
        /// </summary>
        public EventHandler<EventArgs> CloneEnd;
        /// <summary>
        /// 静态构造函数
        /// </summary>
        static PhysicsLineCard ()
        {
            //设置初始宽度
            ViewboxWidthProperty.OverrideMetadata(typeof(PhysicsLineCard), new PropertyMetadata(800d));
            //设置初始高度
            ViewboxHeightProperty.OverrideMetadata(typeof(PhysicsLineCard), new PropertyMetadata(640d));
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public PhysicsLineCard ( )
		{
            // Clone() uses only this constructor, so in the copy _physicsLineControl stays null
            // and Init never runs.
            SecondType = Com.Zenvelin.MateFiles.Shapes.ShapeType.physicsline;

        }

        public PhysicsLineCard(WhiteBoardCanvas owner, MateFiles.Pages.PageParameter parameter, Point point, string data = "",SavePhysicsLineInfo saveInfo=null,bool isJson=false,Rect showRect=default(Rect)) : this()
        {
            InitializeComponent () ;
            Owner = owner;
            _showRect = showRect;
            PagePara = parameter;
            Dirty = true ;
			if ( null != parameter )
			{
                // Maps the given point through the page's inverse matrix to get the card's
                // location in page coordinates.
                Location = parameter . MatrixInvert . Transform(point);
            }
            // A given show rectangle overrides the mapped location and also sets the viewbox size
            // directly.
            if (showRect != default(Rect))
            {
                Location = showRect.Location;
                viewbox.Width = showRect.Width;
                viewbox.Height = showRect.Height;
            }
            // The card stays hidden until the finally block in PhysicsLine_Loaded makes it
            // visible.
            Visibility = Visibility.Hidden ;
            _isJson = isJson;
            _data = data;
            _saveInfo = saveInfo;
        }

        public void Undo()
        {
            _physicsLineControl.undo();
        }
        public void Redo()
        {
            _physicsLineControl.redo();
        }
        #region 方法

        void PhysicsLine_Loaded ( Object sender , RoutedEventArgs e )
		{
			try
			{
				if ( _isInitOk )
					return ;

				_isInitOk = true ;
                // By default the card covers the control's laid-out size at the current location.
                var rect = new Rect(Location, new Size(_physicsLineControl.ActualWidth, _physicsLineControl.ActualHeight));
                if (_showRect != default(Rect))
                {
                    rect = _showRect;
                    Location = _showRect.Location;
                }

                // Cloud-created cards take _showRect unchanged; others map the rectangle back
                // through the inverse page transform.
                rect = IsCloudAsync ? _showRect : PagePara.Transform.Inverse.TransformBounds(rect);
                
                viewbox.Height = rect.Height-viewbox.Margin.Top-viewbox.Margin.Bottom;
                viewbox.Width = rect.Width - viewbox.Margin.Left - viewbox.Margin.Left;
                InvalidateVisual();

                Owner?.RefleshSeletion(true);
                Owner?.SetPropretyChanged(Owner, "physicsline");
                if (!IsCloudAsync)
                {
                    // Local cards publish their initial state; IsCloudAsync is then cleared so
                    // later changes sync normally.
                    CloudAsync(_physicsLineControl, true, false, false);
                }
                IsCloudAsync = false;
			}
			finally
			{
				// Runs even if setup throws, so the card never stays hidden.
				Visibility = Visibility . Visible ;
			}
		}


        void classTool_Loaded( Object sender , RoutedEventArgs e )
        {
            // Init runs only on the first load; clearing _isInit keeps a reload from building a
            // second control.
            if (_isInit == true)
            {
                Init(_data, _saveInfo, _isJson);
                _isInit = false;                
            }
        }


        void PhysicsLine_SizeChanged ( Object sender , SizeChangedEventArgs e )
        {
            // Before the card is laid out, the viewbox takes the control's size divided by the
            // render transform's horizontal scale (M11).
            if(ActualHeight==0||ActualWidth==0)
            {
                viewbox.Width = _physicsLineControl.ActualWidth / RenderTransform.Value.M11;
                viewbox.Height = _physicsLineControl.ActualHeight / RenderTransform.Value.M11;
            }

            // Keeps the card's aspect ratio: a card 320 high over a control 640 high gives factor
            // 0.5, so a new width of 800 sets the viewbox width to 400.
            double factor = ActualHeight / _physicsLineControl.ActualHeight;
            if (factor.CheckDoubleValueIsLegal() && factor != 0)
            {
                viewbox.Width = e.NewSize.Width *factor;
            }
            CloneEnd?.Invoke(this, new EventArgs());

            if (IsLoaded && IsSelected)
            {
                Owner.RefleshSeletion(true);
            }
        }

        void OnUndoItemAppend ( Object sender , RoutedEventArgs e )
		{
			// Every undo item the control appends becomes an update on the owner; the last
			// argument is false while the control is replaying an undo or redo.
			Owner . UpdateAtom ( this , ActionType . update , null , true , ! _physicsLineControl . IsUndoRedo ) ;
		}

        void Init ( string data="",SavePhysicsLineInfo saveInfo=null,bool isJson=false)
        {
            if (null != saveInfo)
            {
                // The constant 16 is passed through to the control unchanged.
                _physicsLineControl = new PhysicsLineToolControl(saveInfo);
            }
            else
            {
                _physicsLineControl = new PhysicsLineToolControl (data, 16);
            }
            ClassToolControl = _physicsLineControl;

            _physicsLineControl.BorderThickness = new Thickness(2);
            viewbox.Child=_physicsLineControl;

            // These values are set before the bindings are made, so the two-way bindings start
            // from the show rectangle's size.
            if (_showRect != default(Rect))
            {
                this.ViewboxWidth = _showRect.Width;
                this.ViewboxHeight = _showRect.Height;
            }

            viewbox.SetBinding(FrameworkElement.WidthProperty, new Binding(nameof(ViewboxWidth)) { Source = this, Mode = BindingMode.TwoWay });
            viewbox.SetBinding(FrameworkElement.HeightProperty, new Binding(nameof(ViewboxHeight)) { Source = this, Mode = BindingMode.TwoWay});

            _physicsLineControl.SizeChanged += new SizeChangedEventHandler(PhysicsLine_SizeChanged);
            _physicsLineControl.Loaded += new RoutedEventHandler(PhysicsLine_Loaded);
            _physicsLineControl.UnDoItemAppendEvent += OnUndoItemAppend;
        }

        protected override object GetInfo()
        {
            // Returns the control's serialized state, or null before Init.
            return _physicsLineControl?.createInfo();
        }

        protected override void Info_ChangeAfter(object value)
        {
           // Non-string values reach ApplyInfo as null.
           _physicsLineControl?.ApplyInfo(value as string);
        }
        
        protected override double GetRealWidth()
        {
            // The card's real size is the ViewboxWidth/ViewboxHeight pair that Init bound to the
            // viewbox.
            return this.ViewboxWidth;
        }

        protected override void SetRealWidth(double value)
        {
            this.ViewboxWidth=value;
        }

        protected override double GetRealHeight()
        {
            return this.ViewboxHeight;
        }

        protected override void SetRealHeight(double value)
        {
            this.ViewboxHeight=value;
        }
        protected override bool Compare(ClassToolBase classTool)
        {
            // Two cards match only if their locations are less than 1 apart and both sizes differ
            // by less than 0.1; for example, a width of 400.05 against 400 still matches.
            if ((classTool.Location - Location).Length < 1.0)
            {
                var card = classTool as PhysicsLineCard;
                return card != null && (Math.Abs(card.ViewboxWidth - ViewboxWidth) < 0.1 && Math.Abs(card.ViewboxHeight - ViewboxHeight) < 0.1);
            }
            return false;
        }

        public override void UpdateData(object info, bool isLocal = true, bool isRedoUndo = false)
        {
            // Does not apply info to the control; it only triggers a sync when a local change
            // differs from _info.
            if (null != info && !info.Equals(_info))
            {
                if (isLocal)
                {
                    CloudAsync(_physicsLineControl, true, false, false);
                }
            }
        }

        #endregion

        #region 重载基类属性

        public override Rect Bound
        {
            get
            {
                // Built from the viewbox size, not from ActualWidth/ActualHeight.
                return new Rect(Location.X, Location.Y, ViewboxWidth, ViewboxHeight);
            }
        }

        public override Thickness MarginBound => new Thickness(-2);

        #endregion

        #region 拷贝和细节调整接口实现
        public override Com.Zenvelin.Plugin.IBaseAtom Clone()
        {
            // The copy takes the same ClassToolControl reference and Info, not new instances.
            return new PhysicsLineCard()
            {
                AtomAttr = this.AtomAttr.Clone(),
                ViewboxWidth = ViewboxWidth,
                ViewboxHeight = ViewboxHeight,
                Rotate = Rotate,
                Location = Location,
                PagePara = PagePara,
                EditType = EditType,
                ClassToolControl = ClassToolControl,
                Shape = Shape,
                Info=Info
            };
        }

        public override void MoveTo(Rect newRect, int index = 0)
        {
            // Moves are ignored until the card is loaded and for an empty rectangle.
            if (!this.IsLoaded||newRect==Rect.Empty)
                return;
            if (newRect.Width < 10||newRect.Height<10)
            {
                if (!IsMultiSelected)   //不是多选的时候，最小值限定为10
                    return;
            }

            // In a multi-selection an undersized rectangle, for example 5x200, keeps the current
            // Bound size, so the card only moves.
            if (newRect.Width < 10 || newRect.Height <10)
            {
                newRect.Width = Bound.Width;
                newRect.Height = Bound.Height;
            }

            var moveVector = newRect.Location - Location;
            var oldPoint = Location;
            // Computed before the viewbox is resized, because the bindings feed the new size back
            // into Bound; a Bound width of 400 and a new width of 800 give 2.
            var scaleFactor = newRect.Size.Width / Bound.Width;
            Location = newRect.Location;
            bool isDiffWidth = Math.Abs(newRect.Size.Width - Bound.Size.Width) > 0.1;
            bool isDiffHeight = Math.Abs(newRect.Size.Height - Bound.Size.Height) > 0.1;
            // A width or height change of more than 0.1 resizes the viewbox; otherwise index 5 and
            // a scale of 1 are passed, so Translate receives a plain move.
            if ((isDiffWidth || isDiffHeight) && newRect.Height != 0 && newRect.Width != 0)
            {
                viewbox.Height = newRect.Height - viewbox.Margin.Top - viewbox.Margin.Bottom;
                viewbox.Width = newRect.Width - viewbox.Margin.Left - viewbox.Margin.Left;
            }
            else
            {
                index = 5;
                scaleFactor = 1;
            }

            Translate(moveVector, scaleFactor, oldPoint, Location, index, 0);
        }

        public override Enums.MenuType MenuType => CloneMenuType;
        #endregion
        public DotOperaType? DotType => DotOperaType.ModifyLine;


        public MateFiles.Pages.IAtom Clone(MateFiles.Pages.IAtom srcAtom, Point location)
        {
            // Sizes the new card from this card's laid-out size times the page scale; if Info is
            // not a SavePhysicsLineInfo, the copy is built from the empty data string instead.
            Rect rect = new Rect(location.X, location.Y, ActualWidth * PagePara.Scal.Width, ActualHeight * PagePara.Scal.Height);
            return new PhysicsLineCard(Owner, PagePara, location,"",Info as SavePhysicsLineInfo,false, rect);
        }
    }
}
