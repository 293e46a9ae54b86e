/*
 * Hosts a solid-geometry control, supplied as IBaseGeometry, inside a whiteboard card. It places
 * the control in a viewbox and binds the geometry view model's Mode to a dependency property. It
 * keeps the card's size, location, rotation, brush index and expand-animation index in step with
 * the geometry. Both public constructors route through Init: one builds a new shape, the other
 * rebuilds one from saved JSON and bounds. Expand/fold changes push an undo entry into _uro, which
 * the storyboard-completed callback finishes, saves and announces through the EventBus. Lazily
 * built static cursor and brush lists are indexed by the same brush index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using System.Xml.Linq;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Com.Zenvelin.WhiteBoard.Utils;
using EventCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Controls;
using RG.WPF.SolidGeometry.Model;
using RG.WPF.SolidGeometry.Utils;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    [JsonObject(MemberSerialization.OptIn)]
    public partial class BaseSolidGeometryCard : ClassToolBase, IAtom
    {
        /// <summary>
        /// Shared by both public constructors and by Clone; a card built only through this
        /// constructor has no geometry attached.
        /// </summary>
        private BaseSolidGeometryCard()
        {
            InitializeComponent();
            SecondType = ShapeType.solidgeometry;
        }

        #region DependencyProperty

        /// <summary>
        /// Init binds this property to the geometry view model's Mode, so mode changes made inside
        /// the geometry reach OnGeometryModeChanged. Stretch is the default value until the binding
        /// supplies one.
        /// </summary>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
                           "Mode",
                           typeof(GeometryMode),
                           typeof(BaseSolidGeometryCard),
                           new PropertyMetadata(GeometryMode.Stretch, OnGeometryModeChanged));

        /// <summary>
        /// Runs on every mode transition. It acts on the mode being left (Fill) and then on the
        /// mode being entered.
        /// </summary>
        private static void OnGeometryModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BaseSolidGeometryCard card = d as BaseSolidGeometryCard;
            if (card is null) return;
            // Leaving Fill stores the current brush index in LastBrushIndex and switches to index
            // 0, which holds a null cursor and a null brush.
            if (Equals(e.OldValue, GeometryMode.Fill))
            {
                // 保存填充颜色
                card.SaveFillColor();
            }
            // Stretch and Rotate deliberately leave Scale untouched, so the card's size does not
            // jump while the user drags.
            if (Equals(e.NewValue, GeometryMode.Stretch)
                || Equals(e.NewValue, GeometryMode.Rotate))
            {
                // 旋转拉伸模式下保持当前缩放
            }
            else if (Equals(e.NewValue, GeometryMode.Fill))
            {
                // 恢复填充颜色
                card.RestoreFillColor();
            }
            else
            {
                // Default, Expand and any other mode re-read the viewbox's ScaleTransform, so
                // Scale matches what is actually drawn.
                card.UpdateScale();
            }
        }

        #endregion DependencyProperty

        #region Para

        /// <summary>
        /// 缩放比 只读缓存 计算缩放时使用
        /// </summary>
        private double scale = 1;

        /// <summary>
        /// 是否是默认状态下创建的
        /// </summary>
        public bool IsDefaultCreate { get; set; } = true;

        /// <summary>
        /// 默认使用的笔刷索引
        /// </summary>
        private int brushIndex = 1;

        /// <summary>
        /// 最后一次选择的笔刷 用于填充模式下还原
        /// </summary>
        protected int lastBrushIndex = 1;

        /// <summary>
        /// 拓展菜单显示的类型
        /// </summary>
        private int showIndex = 0;

        /// <summary>
        /// 只调用viewSize_SizeChanged一次的
        /// </summary>
        private int _loadingSteps = 2;

        /// <summary>
        /// 存储几何对象容器
        /// </summary>
        private ContainerVisual containerVisual;

        /// <summary>
        /// 支持短线翻转动画需要
        /// </summary>
        private bool _inUndo = false;

        /// <summary>
        /// 撤销时等待动画完成的信号
        /// </summary>
        private AutoResetEvent _auto = new AutoResetEvent(false);

        /// <summary>
        /// 上一模式
        /// </summary>
        private GeometryMode _lastMode = GeometryMode.Stretch;

        /// <summary>
        /// 画板操作区全局所有光标
        /// </summary>
        private static List<Cursor> scursors = null;

        /// <summary>
        /// Built on first access, so the cursor files are loaded only once and only when a card
        /// first needs them.
        /// </summary>
        protected static List<Cursor> SCursors
        {
            get
            {
                // The list is filled by InitCursor; index 0 is null so cursor indices line up with
                // SBrushes indices.
                if (scursors == null)
                {
                    InitCursor();
                }
                return scursors;
            }
        }

        /// <summary>
        /// 画板操作区全局所有颜色
        /// </summary>
        private static List<Brush> sbrushes = null;

        /// <summary>
        /// Built on first access from application resources; the order matches SCursors entry for
        /// entry.
        /// </summary>
        protected static List<Brush> SBrushes
        {
            get
            {
                if (sbrushes == null)
                {
                    InitBrushes();
                }
                return sbrushes;
            }
        }

        /// <summary>
        /// 判断几何对象是否处于动画状态
        /// </summary>
        public bool IsAnimating
        {
            get
            {
                // Reads the geometry's Playing flag. HitShape and HasMultisSelect use it to keep a
                // playing shape from being picked.
                return _geometry.Playing;
            }
        }

        /// <summary>
        /// 缩放比例
        /// </summary>
        public double Scale
        {
            get => scale;
            // The view model receives the card scale multiplied by the page zoom M11. For example,
            // card scale 0.5 on a page zoomed by 2 gives the view model 1.0.
            set
            {
                // Equal values are skipped, so repeated UpdateScale calls with an unchanged
                // transform do not touch the view model.
                if (scale != value)
                {
                    scale = value;
                    _geometry.BaseViewModel.Scale = value * PagePara.Matrix.M11;
                }
            }
        }

        /// <summary>
        /// 模式设置
        /// </summary>
        public GeometryMode Mode
        {
            // The getter reads the view model directly rather than the dependency property, while
            // the setter goes through ModeProperty.
            get => _geometry.BaseViewModel.Mode;
            set => SetValue(ModeProperty, value);
        }

        /// <summary>
        /// 默认笔刷设置
        /// </summary>
        public int BrushIndex
        {
            get => brushIndex;
            // The index has no range check. It indexes both static lists at once: for example, 1
            // gives the red cursor and red brush, and 9 gives the no-color cursor and the
            // transparent brush.
            set
            {
                brushIndex = value;
                Cursor = SCursors[value];
                _geometry.SetBrushe(SBrushes[value], FillType.Temporary);
            }
        }

        /// <summary>
        /// 展开设置
        /// </summary>
        public int ShowIndex
        {
            get => showIndex;
            set
            {
                // Only a real change plays an animation and records an undo entry.
                if (showIndex != value)
                {
                    showIndex = value;

                    //动画把选中状态取消 + 图元重算更新
                    Owner.CleanSelect();

                    // Index 0 folds the shape: default mode, the put-away animation, and the
                    // unexpanded menu. Any other value opens that animation number.
                    if (value == 0)
                    {
                        SetMode_Default();
                        _geometry.PutAnimation();
                        MenuType = GetDefaultMenuType();
                    }
                    else
                    {
                        MenuType = GetExpandMenuType();
                        _geometry.OpenAnimation(value);
                    }

                    //添加动画撤销
                    _uro = Owner.PushNewUro2UndoList(this, ActionType.update, true);
                    _uro.IShapeIndex = Owner.CurPage.IndexOf(this);
                    //显隐状态需要单独加入撤销队列
                }
            }
        }

        /// <summary>
        /// 拉伸模式
        /// </summary>
        public bool IsStretchMode
        {
            get
            {
                return Mode == GeometryMode.Stretch;
            }
        }

        /// <summary>
        /// 旋转模式
        /// </summary>
        public bool IsRotateMode
        {
            get
            {
                return Mode == GeometryMode.Rotate;
            }
        }

        /// <summary>
        /// 是否是填充模式
        /// </summary>
        /// <returns></returns>
        public bool IsFillMode
        {
            get
            {
                return Mode == GeometryMode.Fill;
            }
        }

        /// <summary>
        /// 展开模式
        /// </summary>
        public bool IsExpandMode
        {
            get
            {
                return Mode == GeometryMode.Expand;
            }
        }

        /// <summary>
        /// 存储几何对象容器
        /// </summary>
        protected ContainerVisual ContainerVisual
        {
            get
            {
                if (containerVisual == null)
                {
                    // The viewbox's first visual child is cached. UpdateScale reads its Transform,
                    // and the "as" cast leaves null when the child is not a ContainerVisual.
                    containerVisual = VisualTreeHelper.GetChild(viewbox, 0) as ContainerVisual;
                }
                return containerVisual;
            }
        }
        /// <summary>
        /// 最后一次选择的笔刷索引
        /// </summary>
        protected int LastBrushIndex
        {
            get => lastBrushIndex;
            set
            {
                // Zero is ignored, so the "no brush" index set while in Fill mode never overwrites
                // the last real brush choice. RestoreFillColor reads the field directly.
                if (lastBrushIndex != value && value != 0)
                {
                    lastBrushIndex = value;
                }
            }
        }
        /// <summary>
        /// 旋转模式下的角度值
        /// </summary>
        public double? RotateValue { get; set; } = null;

        /// <summary>
        /// 默认大小
        /// </summary>
        public virtual Size DefaultSize { get; }
        /// <summary>
        /// 几何对象实例指针
        /// </summary>
        private IBaseGeometry _geometry;

        /// <summary>
        /// 操作对象属性
        /// </summary>
        private BaseGeometryViewModel _viewModel => _geometry?.BaseViewModel;

        /// <summary>
        /// 撤销恢复数据对象
        /// </summary>
        private UndoRedoObject _uro = null;

        /// <summary>
        /// 控制对象指针
        /// </summary>
        private Control _control;

        /// <summary>
        /// 重写线条和填充颜色
        /// </summary>
        /// <param name="brush"></param>
        private void SetBrush(Brush brush, Brush limitBrush)
        {
            // Applies the same brush and limit brush with both values of the geometry's boolean
            // flag. ChangeColor passes the old brush as limitBrush.
            _geometry.SetDefaultBrush(brush, true, limitBrush);
            _geometry.SetDefaultBrush(brush, false, limitBrush);
        }

        /// <summary>
        /// 读取数据初始化
        /// </summary>
        /// <param name="geometry"></param>
        /// <param name="owner"></param>
        /// <param name="parameter"></param>
        public BaseSolidGeometryCard(
            IBaseGeometry geometry,
            WhiteBoardCanvas owner,
            PageParameter parameter) : this()
        {
            // Init sets the _owner field; Owner is then assigned here before the menu and
            // dark-mode checks read it.
            Init(geometry, owner, parameter);
            Owner = owner;

            // New shapes always start folded, so they show the unexpanded menu.
            MenuType = GetDefaultMenuType();

            //画板存在缩放时按缩放换算默认高度
            if (!PagePara.Matrix.IsIdentity)
            {
                // DefaultSize is in screen units. Mapping it through the inverse page transform
                // keeps the on-screen height constant: at page zoom 2, the viewbox height becomes
                // DefaultSize.Height / 2.
                Rect rect = new Rect(new Point(), DefaultSize);
                rect = PagePara.Transform.Inverse.TransformBounds(rect);
                viewbox.Height = rect.Height;
            }
            // On a dark board the geometry's default brush for the false flag is switched to
            // white.
            if (Owner.IsDeepColorMode)
            {
                //深色画板默认线条换色
                geometry.SetDefaultBrush(Brushes.White, false, null);
            }
        }

        /// <summary>
        /// 恢复控件状态 恢复使用
        /// </summary>
        /// <param name="geometry"></param>
        /// <param name="owner"></param>
        /// <param name="parameter"></param>
        /// <param name="json"></param>
        /// <param name="saveInfo"></param>
        /// <param name="rect"></param>
        public BaseSolidGeometryCard(
            IBaseGeometry geometry,
            WhiteBoardCanvas owner,
            PageParameter parameter,
            string json,
            ISaveInfo saveInfo,
            Rect rect) : this()
        {
            // IsDefaultCreate is set to false, so Control_SizeChanged will not re-center, select
            // or cloud-update a restored shape.
            Init(geometry, owner, parameter);
            IsDefaultCreate = false;

            // Starts at Default, so selecting the restored card does not re-expand it unless saved
            // data marks it unfolded.
            _lastMode = GeometryMode.Default;
            if (saveInfo == null)
            {
                MenuType = GetDefaultMenuType();
            }
            else
            {
                // Turns the saved fill brush back into a brush index when it matches an entry in
                // SBrushes.
                SelectBrush(saveInfo.DefaulFill);
                if (saveInfo.IsUnfold)
                {
                    // An unfolded shape needs only one size-change pass before it is shown,
                    // instead of the usual two.
                    _loadingSteps = 1;
                    MenuType = GetExpandMenuType();
                    // A saved animation of 0 is mapped to 1, so an unfolded shape never ends up
                    // with the folded index.
                    showIndex = saveInfo.Animation == 0 ? 1 : saveInfo.Animation;
                    _lastMode = GeometryMode.Expand;
                }
                else
                {
                    MenuType = GetDefaultMenuType();
                }
                // Saved 3D view data is applied only when save info exists.
                geometry.InitViewPort3DInfo(json);
            }
            // The restored geometry always starts in Default mode; false is passed here, whereas
            // the SetMode_* helpers pass true.
            geometry.SetMode(GeometryMode.Default, false);
            Console.WriteLine($"Rect: {rect}");
            Point location;
            // The saved rect is in page coordinates. When the page is transformed, it is mapped
            // back before its height and top-left are used.
            if (PagePara != null && !PagePara.Matrix.IsIdentity)
            {
                rect = PagePara.Transform.Inverse.TransformBounds(rect);
                viewbox.Height = rect.Height;
                location = rect.TopLeft;
            }
            else
            {
                viewbox.Height = rect.Height;
                location = rect.TopLeft;
            }
            if (Owner != null)
            {
                // Shapes created inside PPT or document pages are shifted 4 units up and left.
                if (Owner.IsPPT || Owner.IsDocument)
                {
                    //调整ppt 文档中创建几何对象的默认位置偏移
                    location = new Point(location.X - 4, location.Y - 4);
                }
            }
            Location = location;

            // As in the other constructor, only a dark board switches the default brush to white.
            if (owner != null && owner.IsDeepColorMode)
            {
                //传递的深色画板才改变画板颜色
                geometry.SetDefaultBrush(Brushes.White.Clone(), false);
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="geometry"></param>
        /// <param name="canvas"></param>
        /// <param name="parameter"></param>
        private void Init(IBaseGeometry geometry, WhiteBoardCanvas canvas, PageParameter parameter)
        {
            // The geometry reference and the owner field are set first, because the binding and
            // callbacks below read them.
            _geometry = geometry;
            _owner = canvas;

            //支持几何图形模式属性绑定
            SetBinding(ModeProperty, new Binding("Mode")
            {
                Source = geometry.BaseViewModel
            });

            PagePara = parameter;
            // Only a geometry that is also a WPF Control can be hosted. Otherwise no size tracking
            // or storyboard callback is attached.
            if (geometry is Control control)
            {
                _control = control;
                ClassToolControl = control;
                control.SizeChanged += Control_SizeChanged;
                // Runs when an expand or fold storyboard ends. It finishes the pending undo entry,
                // if there is one, by resizing the viewbox, storing a clone as the after-state and
                // uploading.
                geometry.OnStoryboardCompleted = new Action(() =>
                {
                    // Re-enables the card after the animation has finished.
                    IsEnabled = true;
                    if (_uro != null)
                    {
                        OnChildSizeChanged(true);
                        //只影响自身
                        _uro.OUndoRedoData.OAfterObject = Clone();
                        // A fast-forwarded animation either wakes a waiter on _auto or uploads to
                        // the page index recorded in _uro, not the current page.
                        if (geometry.IsFastforward)
                        {
                            if (_inUndo)
                            {
                                _inUndo = false;
                                _auto.Set();
                            }
                            else
                            {
                                UploadWithSwitchPage();
                            }
                        }
                        else
                        {
                            // A normal finish uploads to the current page. It reselects the card
                            // only if nothing else is selected, the board is not roaming, the
                            // pointer tool is active and no element holds mouse capture.
                            Upload(_uro.IShapeIndex);
                            //动画过程被打断时 需要在完成时选择 
                            if (Owner.SelectAtom == null
                                && Owner.InRoaming != true
                                && Owner.IsPointer
                                && Mouse.Captured is null)
                            {
                                Owner.SelectAtom = this;
                                Owner.RefleshSeletion(true);
                            }
                        }
                        // Clearing _uro marks the animation's undo entry as complete, so later
                        // completions do nothing.
                        _uro = null;
                    }
                });
                viewbox.Child = control;
            }
            geometry.LineColorChangedEvent += Geometry_ColorChangedEvent;
            geometry.PageColorChangedEvent += Geometry_ColorChangedEvent;
            // Grabbing the 3D view clears the board selection. Releasing it selects the card,
            // passing the bool on as needToSync.
            _viewModel.OnCaptured = new Action(() =>
            {
                Owner.CleanSelect();
            });
            _viewModel.OnReleased = new Action<bool>((b) =>
            {
                Select(b);
            });

            // Hiding the card fast-forwards any running animation so the geometry does not keep
            // playing while unseen.
            IsVisibleChanged += (s, e) =>
            {
                if (e.NewValue.Equals(false))
                {
                    geometry.Fastforward();
                }
            };
        }
        #endregion Para

        /// <summary>
        /// The first _loadingSteps size changes (2 for new cards, 1 for restored unfolded ones)
        /// only sync Scale. After that, each change keeps the card's center in place.
        /// </summary>
        private void Control_SizeChanged(Object sender, SizeChangedEventArgs e)
        {
            if (_loadingSteps > 0)
            {
                UpdateScale();
                _loadingSteps--;
                // On the last loading pass, a new card is centered, selected without sync and
                // cloud-updated, and the control is made fully opaque.
                if (_loadingSteps == 0)
                {
                    if (IsDefaultCreate)
                    {
                        SetCenter();
                        Select(false, false);//绘制后的第一次选中状态为false 需要加入同步;
                        Owner.CloudUpdate(this);
                    }
                    _control.Opacity = 1;
                }
            }
            else
            {
                // Half of the size change, scaled to display units, is moved off the location. For
                // example, width 100 to 140 at Scale 0.5 moves X left by 20 * 0.5 = 10.
                double deltaW = (e.NewSize.Width - e.PreviousSize.Width) / 2;
                double deltaH = (e.NewSize.Height - e.PreviousSize.Height) / 2;

                deltaW *= Scale;
                deltaH *= Scale;

                Location = new Point(Location.X - deltaW, Location.Y - deltaH);

                //动画中实时托盘位置刷新
                OnChildSizeChanged(!_geometry.BaseViewModel.InSphereRotate);

                //重置动画托盘位置在显示大小变化时
                if (!_geometry.Playing)
                {
                    // Selection adorners are redrawn only when no animation is running; the
                    // storyboard callback handles the end of playback.
                    Owner.RefleshSeletion(true);
                }
                Console.WriteLine($"{e.PreviousSize} {e.NewSize}");
            }
            //强制渲染控件
            this.InvalidateVisual();
        }
        /// <summary>
        /// 图元属性颜色变化
        /// </summary>
        /// <param name="oldBrush"></param>
        /// <param name="newBrush"></param>
        private void Geometry_ColorChangedEvent(Brush oldBrush, Brush newBrush)
        {
            // Any line or face color change in the geometry is synced through CloudAsync with all
            // three flags set to true.
            CloudAsync(_control, true, true, true);
        }

        #region Static

        /// <summary>
        /// 旧的方法已废弃 无需处理
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static ISaveInfo GetSaveInfo(string json)
        {
            // Deserializes straight to ISaveInfo. Any exception is logged and null is returned.
            try
            {
                var saveInfo = JsonConvert.DeserializeObject<ISaveInfo>(json);
                return saveInfo;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// 恢复控件使用 通过类型获取自定义保存信息
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static ISaveInfo GetSaveInfo(string json, GeometryType type)
        {
            try
            {
                // Only Cube, Cone and Cylinder have concrete save types; any other GeometryType
                // returns null.
                switch (type)
                {
                    case GeometryType.Cube:
                        return JsonConvert.DeserializeObject<CubeSaveInfo>(json);

                    case GeometryType.Cone:
                        return JsonConvert.DeserializeObject<ConeSaveInfo>(json);

                    case GeometryType.Cylinder:
                        return JsonConvert.DeserializeObject<CylinderSaveInfo>(json);
                }
                return null;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
                Console.WriteLine(ex);
                return null;
            }
        }

        /// <summary>
        /// 初始化各颜色对应的光标
        /// </summary>
        private static void InitCursor()
        {
            // A null first entry reserves index 0 for "no brush", so the nine files become indices
            // 1 to 9.
            scursors = new List<Cursor>() { null };
            string[] names =
            {
                "mouse_paint_red.cur",
                "mouse_paint_orange.cur",
                "mouse_paint_yellow.cur",
                "mouse_paint_black.cur",
                "mouse_paint_blue.cur",
                "mouse_paint_purple.cur",
                "mouse_paint_green.cur",
                "mouse_paint_white.cur",
                "mouse_paint_nocolor.cur"
            };
            foreach (string name in names)
            {
                // Each cursor is loaded from the toolkit assembly's embedded mouse resources by
                // pack URI.
                Uri uri = new Uri("pack://application:,,,/RG.WPF.Toolkit;component/Resources/mouse/" + name, UriKind.Absolute);
                StreamResourceInfo info = Application.GetResourceStream(uri);
                scursors.Add(new Cursor(info.Stream));
            }
        }

        /// <summary>
        /// 初始化画笔颜色
        /// </summary>
        private static void InitBrushes()
        {
            // Every key is inserted at index 1, which reverses the key order. The final list is
            // null, Red, Orange, Yellow, Black, Blue, Purple, Green, White, Transparent, matching
            // the cursor order.
            sbrushes = new List<Brush>() { null, Brushes.Transparent };
            string[] keys =
            {
                "Brushes.Pen.White",
                "Brushes.Pen.Green",
                "Brushes.Pen.Purple",
                "Brushes.Pen.Blue",
                "Brushes.Pen.Black",
                "Brushes.Pen.Yellow",
                "Brushes.Pen.Orange",
                "Brushes.Pen.Red"
            };
            foreach (string key in keys)
            {
                Brush brush = (Brush)Application.Current.FindResource(key);
                sbrushes.Insert(1, brush);
            }
        }
        #endregion Static

        /// <summary>
        /// 选中状态变化时 记录或恢复几何对象的模式
        /// </summary>
        /// <param name="isSelected"></param>
        protected override void OnIsSelectedChanged(bool isSelected)
        {
            // Selecting the card restores Expand if it was recorded. Deselecting records the mode
            // and brush, then usually drops back to Default.
            base.OnIsSelectedChanged(isSelected);
            if (isSelected)
            {
                RestoreMode();
                return;
            }

            _lastMode = Mode;
            LastBrushIndex = BrushIndex;

            // Without a hosting window, the card goes straight to Default, keeping the recorded
            // mode.
            Window window = Window.GetWindow(this);
            if (window == null)
            {
                SetMode_Default();
                return;
            }
            //鼠标或触笔仍在控件上时保持当前模式
            if (window.IsActive && (_control.IsMouseOver || _control.IsStylusOver))
            {
                return;
            }
            // A folded Expand state or a Fill state is not worth restoring, so the next selection
            // stays in Default.
            if (Mode == GeometryMode.Expand && ShowIndex == 0)
            {
                _lastMode = GeometryMode.Default;
            }
            else if (IsFillMode)
            {
                _lastMode = GeometryMode.Default;
            }
            SetMode_Default();
        }

        /// <summary>
        /// 恢复展开模式
        /// </summary>
        public void RestoreMode()
        {
            // Only Expand is restored; any other recorded mode leaves the geometry's current mode
            // unchanged.
            if (_lastMode == GeometryMode.Expand)
            {
                _geometry.SetMode(_lastMode, true);
            }
        }

        public void SetMode_Default()
        {
            // Each SetMode_* helper passes true to the geometry; the restore constructor passes
            // false.
            _geometry.SetMode(GeometryMode.Default, true);
        }

        public void SetMode_Stretch()
        {
            _geometry.SetMode(GeometryMode.Stretch, true);
        }

        public void SetMode_Rotate()
        {
            _geometry.SetMode(GeometryMode.Rotate, true);
        }

        public void SetMode_Fill()
        {
            _geometry.SetMode(GeometryMode.Fill, true);
        }

        public void SetMode_Expand()
        {
            _geometry.SetMode(GeometryMode.Expand, true);
        }

        /// <summary>
        /// 收起展开动画
        /// </summary>
        public void SetMode_Fold()
        {
            // Goes through ShowIndex, so folding plays the put-away animation and records an undo
            // entry.
            ShowIndex = 0;
        }

        public void SetBrush(int brushIndex = 1)
        {
            // Sets the cursor and the temporary brush through the BrushIndex setter.
            BrushIndex = brushIndex;
        }

        public void SetExpand(int index = 1)
        {
            // Index 0 folds; any other value opens that animation and records an undo entry.
            ShowIndex = index;
        }

        /// <summary>
        /// 随机填充
        /// </summary>
        public void RandomFill()
        {
            // The geometry fills randomly and the card then leaves any active mode.
            _geometry.RandomFill();
            SetMode_Default();
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        public override IBaseAtom Clone()
        {
            // Builds a data snapshot through the private constructor, with no geometry or Init.
            // The undo entry stores it as the after-state.
            return new BaseSolidGeometryCard()
            {
                Rotate = Rotate,
                Location = Location,
                PagePara = PagePara,
                EditType = EditType,
                RealWidth = RealWidth,
                RealHeight = RealHeight,
                Info = _geometry.GetSaveInfo(),
                Shape = Shape,
                ClassToolControl = ClassToolControl
            };
        }

        /// <summary>
        /// 是否是同一实例
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool IsMove(object info)
        {
            // Matches by the string form of the save info, so two cards with identical info count
            // as the same.
            if (info != null && info.ToString() == Info.ToString())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 撤销与恢复
        /// </summary>
        /// <param name="undoAtom"></param>
        /// <param name="uro"></param>
        /// <param name="isUndo"></param>
        public void ExecuteUndoRedo(IAtom undoAtom, UndoRedoObject uro, bool isUndo)
        {
            // Inner operations replay the geometry's own step history. Other operations move this
            // card to the other card's bounds.
            if (!(undoAtom is BaseSolidGeometryCard card)) return;
            if (uro.IsInnerOperation)
            {
                if (isUndo)
                    Undo();
                else
                    Redo();

                return;
            }

            // Passes 5 to MoveTo when only the position differs (sizes equal to five decimals) and
            // 9 when the size also differs.
            int i = 9;
            if (Math.Round(card.RealWidth, 5) == Math.Round(RealWidth, 5) &&
                Math.Round(card.RealHeight, 5) == Math.Round(RealHeight, 5))
            {
                i = 5;
            }
            // Resetting to identity makes the ScaleMatrix getter rebuild the rotation about the
            // new center on its next read.
            ScaleMatrix = Matrix.Identity;
            MoveTo(card.Bound, i);
        }

        /// <summary>
        /// 对图元进行撤销
        /// 动画播放时点播撤销，尽量少播放滚动动画
        /// </summary>
        public void Undo()
        {
            // While an animation plays, the geometry jumps straight to the undone state and the
            // pending undo entry is completed at once, so there is no long replay.
            if (IsAnimating)
            {
                _geometry.UndoFast(this.UndoRedo);
                _uro.OUndoRedoData.OAfterObject = Clone();
                _uro = null;
            }
            else
            {
                // Stepping back happens only when the geometry has an earlier step.
                if (_geometry.Steps.HasLast())
                {
                    _geometry.Steps.Undo(this.UndoRedo);
                }
            }
        }

        /// <summary>
        /// 对图元进行恢复
        /// </summary>
        public void Redo()
        {
            // Stepping forward happens only when the geometry has a later step.
            if (_geometry.Steps.HasNext())
            {
                _geometry.Steps.Recover(this.UndoRedo);
            }
        }

        /// <summary>
        /// 撤销恢复时 恢复几何对象的状态
        /// </summary>
        /// <param name="operation"></param>
        private void UndoRedo(Operation operation)
        {
            // Writes the showIndex field rather than ShowIndex, so restoring state neither pushes
            // a new undo entry nor replays the animation.
            if (operation.IsUndoFast)
            {
                if (operation.OldInfo == null)
                {
                    showIndex = 0;
                    MenuType = GetDefaultMenuType();
                    _lastMode = GeometryMode.Default;
                }
                else
                {
                    showIndex = operation.OldInfo.Animation;
                    _lastMode = GeometryMode.Expand;
                    MenuType = GetExpandMenuType();
                }
                return;
            }

            // For animation steps, a folded card expands to the step's index. An expanded card
            // folds when either side is empty, and otherwise flips between the old and new index:
            // with old 2, new 3 and current 2, the result is 3.
            if (operation.Type == OperationType.Animation)
            {
                if (ShowIndex == 0)
                {
                    if (operation.NewInfo is null)
                    {
                        showIndex = operation.OldInfo.Animation;
                    }
                    else
                    {
                        showIndex = operation.NewInfo.Animation;
                    }
                    _lastMode = GeometryMode.Expand;
                    MenuType = GetExpandMenuType();
                }
                else if (operation.OldInfo is null || operation.NewInfo is null)
                {
                    showIndex = 0;
                    _lastMode = GeometryMode.Default;
                    MenuType = GetDefaultMenuType();
                }
                else
                {
                    if (ShowIndex == operation.OldInfo.Animation)
                    {
                        showIndex = operation.NewInfo.Animation;
                    }
                    else
                    {
                        showIndex = operation.OldInfo.Animation;
                    }
                }

                //延迟保存 因为撤销状态下的信息不代表当前图形的真实状态;
                Task.Delay(100).ContinueWith((t) =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        SaveFile(_control);
                    }));
                });
            }
            // Every undo/redo step is uploaded against the card's position in the current page.
            Upload(Owner.CurPage.IndexOf(this));
        }

        /// <summary>
        /// 通知上传服务器
        /// </summary>
        /// <param name="shapeIndex"></param>
        private void Upload(int shapeIndex)
        {
            // The file is saved before the event fires, so listeners see the updated data.
            SaveFile(_control);

            ShapeEventData shapeEventData = new ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_CHANGED, this, _owner, null)
            {
                ShapeIndex = shapeIndex,
                PageId = Owner.CurPage.Id
            };
            // Fires the shape-changed event asynchronously, tagged with the shape index and the
            // current page id.
            EventBus.GetInstance().AsycTriggerId(shapeEventData);
        }

        /// <summary>
        ///切换页面上传服务器
        /// </summary>
        private void UploadWithSwitchPage()
        {
            // Uses the page index stored in _uro, so a fast-forwarded animation reports to the
            // page where it started. It needs _uro to still be set.
            ShapeEventData shapeEventData = new ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_CHANGED, this, Owner, null)
            {
                ShapeIndex = _uro.IShapeIndex,
                PageId = (Owner.CurFile.SlidePages[_uro.IPageIndex]).Id
            };
            EventBus.GetInstance().AsycTriggerId(shapeEventData);
        }

        /// <summary>
        /// 根据初始画刷选择笔刷颜色索引
        /// 初始笔刷 与 默认创建时的笔刷 亮度不同
        /// </summary>
        /// <param name="brush"></param>
        private void SelectBrush(Brush brush)
        {
            // A null brush leaves the index unchanged.
            if (brush is null)
                return;

            foreach (Brush b in SBrushes)
            {
                // Brush equality here is reference equality, so only the very instances held in
                // SBrushes match. If no entry matches, BrushIndex is left unchanged.
                if (brush.Equals(b))
                {
                    BrushIndex = SBrushes.IndexOf(b);
                    break;
                }
            }
        }

        #region virtul Instance

        /// <summary>
        /// 拓展展开模式下需要显示的菜单类型
        /// </summary>
        /// <returns></returns>
        protected virtual MenuType GetExpandMenuType()
        {
            // Subclasses may return another menu for the expanded state; the folded menu is fixed.
            return MenuType.SolidGeometryMenu2;
        }

        protected MenuType GetDefaultMenuType()
        {
            return MenuType.SolidGeometryUnExpandMenu;
        }
        #endregion virtul Instance

        protected override string GetId()
        {
            // The card's id comes from the geometry.
            return _geometry.Id;
        }

        protected override object GetInfo()
        {
            // The null check covers clones, which have no geometry.
            return _geometry?.GetSaveInfo();
        }

        protected override void SetRealWidth(double value)
        {
            // Width goes straight onto the viewbox, without the 8-unit margin that Bound adds.
            viewbox.Width = value;
        }

        /// <summary>
        /// 获取真实宽度
        /// </summary>
        /// <returns></returns>
        protected override double GetRealWidth()
        {
            // Prefers an explicit viewbox width, then the laid-out width, then the cached
            // _realWidth. For example, before the first layout, Width is NaN and ActualWidth is 0,
            // so _realWidth is returned.
            if (!Double.IsNaN(viewbox.Width))
            {
                return viewbox.Width;
            }
            else if (viewbox.ActualWidth != 0)
            {
                return viewbox.ActualWidth;
            }
            else
            {
                return _realWidth;
            }
        }

        protected override void SetRealHeight(double value)
        {
            // Height goes straight onto the viewbox, matching SetRealWidth.
            viewbox.Height = value;
        }

        protected override double GetRealHeight()
        {
            // Same fallback order as GetRealWidth: explicit height, then actual height, then the
            // cached value.
            if (!Double.IsNaN(viewbox.Height))
            {
                return viewbox.Height;
            }
            else if (viewbox.ActualHeight != 0)
            {
                return viewbox.ActualHeight;
            }
            else
            {
                return _realHeight;
            }
        }

        /// <summary>
        /// 保存填充颜色
        /// </summary>
        private void SaveFillColor()
        {
            // Goes through the LastBrushIndex setter, so a 0 index is not stored. Setting 0 clears
            // the cursor and sets a null temporary brush.
            LastBrushIndex = BrushIndex;
            BrushIndex = 0;
        }

        /// <summary>
        /// 恢复填充颜色
        /// </summary>
        private void RestoreFillColor()
        {
            // Reads the field, which only ever holds a nonzero index once a real brush has been
            // chosen.
            BrushIndex = lastBrushIndex;
        }

        /// <summary>
        /// 更新图元的实际大小匹配画刷颜色需要以外的大小
        /// </summary>
        private void UpdateScale()
        {
            //更新缩放
            if (!(ContainerVisual.Transform is ScaleTransform transform))
            {
                return;
            }
            Scale = transform.ScaleX;
        }

        /// <summary>
        /// 重选缩放大小
        /// </summary>
        /// <param name="value"></param>
        private void UpdateScale(double value)
        {
            // Used by MoveTo to set a scale computed from the target width instead of reading it
            // from the viewbox.
            Scale = value;
        }

        /// <summary>
        /// 刷新展开菜单
        /// </summary>
        private void OnChildSizeChanged(bool needToUpdateLayout = true)
        {
            // 几何对象在失去焦点后控件会重绘制，此时控件还未正常计算actualwidth

            //宽或高不能为0
            if (_control.ActualWidth == 0 || _control.ActualHeight == 0)
            {
                return;
            }
            // The viewbox takes the control's size times Scale. For example, 200x150 at Scale 0.5
            // becomes 100x75.
            viewbox.Height = _control.ActualHeight * Scale;
            viewbox.Width = _control.ActualWidth * Scale;

            LogUtil.Log.Debug($"OnChildSizeChanged: {Scale} {needToUpdateLayout} {viewbox.Width}x{viewbox.Height}");
            if (needToUpdateLayout)
            {
                viewbox.UpdateLayout();
            }
        }

        /// <summary>
        /// 初始化展示移动到黑板中心
        /// </summary>
        private void SetCenter()
        {
            // The random spot is picked in screen units (size times the page zoom, with a 0.05
            // factor) and then mapped back to page coordinates.
            Point location = Owner.GetRandomLocation(ActualWidth * PagePara.Matrix.M11, ActualHeight * PagePara.Matrix.M22, 0.05f);
            location = PagePara.MatrixInvert.Transform(location);
            Location = location;
        }

        /// <summary>
        /// 选择图元——触发代码
        /// </summary>
        private void Select(bool needToSync = true, bool isInnerOperating = true)
        {
            // needToSync false skips CloudAsync; the card is selected and the selection is redrawn
            // either way.
            if (needToSync)
            {
                CloudAsync(_control, true, isInnerOperating, true);
            }
            Owner.SelectAtom = this;
            Owner.RefleshSeletion(true);
        }

        protected override void SetOwner(bool inSet = true)
        {
            // Only a real owner assignment (inSet) with a dark board recolors the default brush
            // white.
            if (!inSet)
                return;
            if (Owner.IsDeepColorMode)
            {
                _geometry?.SetDefaultBrush(Brushes.White.Clone(), false);
            }
        }

        protected override bool Compare(ClassToolBase classTool)
        {
            // Two tools are equal when their save info serializes to the same JSON text.
            string targetStr = JsonConvert.SerializeObject(classTool.Info);
            string thisStr = JsonConvert.SerializeObject(Info);
            return targetStr == thisStr;
        }

        /// <summary>
        /// 更新数据时触发
        /// </summary>
        /// <param name="info">图元保存依赖属性信息</param>
        public override void UpdateData(object info, bool isLocal = true, bool isRedoUndo = false)
        {
            // Incoming info identical in string form is ignored. Otherwise the 3D view is rebuilt
            // from it.
            if (info != null && info.ToString() != Info.ToString())
            {
                _geometry.InitViewPort3DInfo(info.ToString());
                if (info is ISaveInfo saveInfo)
                {
                    // The field is written rather than the property, so remote or undo data does
                    // not push an undo entry or play an animation.
                    showIndex = saveInfo.Animation;
                    MenuType = ShowIndex == 0 ? GetDefaultMenuType() : GetExpandMenuType();
                }
            }
        }

        protected override object BeforeSaveFile()
        {
            // In Stretch or Rotate the base viewport is hidden while the file is written, and the
            // mode is returned so AfterSaveFile can bring it back.
            switch (Mode)
            {
                case GeometryMode.Stretch:
                    _geometry.HideBaseViewPort();
                    return GeometryMode.Stretch;

                case GeometryMode.Rotate:
                    _geometry.HideBaseViewPort();
                    return GeometryMode.Rotate;
            }
            return null;
        }

        protected override void AfterSaveFile(object param)
        {
            // Re-shows the base viewport with true for Rotate and false for Stretch; a null param
            // from other modes does nothing.
            if (param is GeometryMode mode)
            {
                switch (mode)
                {
                    case GeometryMode.Stretch:
                        _geometry.ShowBaseViewPort(false);
                        break;
                    case GeometryMode.Rotate:
                        _geometry.ShowBaseViewPort(true);
                        break;
                }
            }
        }
        #region UIPara

        /// <summary>
        /// 获取几何现实的区域
        /// </summary>
        public override Rect Bound
        {
            get
            {
                // Before the viewbox has an explicit width, the card's laid-out size is used.
                // After that, 8 is added to each side: a 100x75 viewbox gives a 108x83 bound.
                if (Double.IsNaN(viewbox.Width))
                {
                    return new Rect(Location.X, Location.Y, ActualWidth, ActualHeight);
                }
                return new Rect(Location.X, Location.Y, viewbox.Width + 8, viewbox.Height + 8);
            }
        }

        /// <summary>
        /// 缩放矩阵
        /// </summary>
        public override Matrix ScaleMatrix
        {
            get
            {
                // While no transform is set and the card is rotated, a rotation about the bound's
                // center is built once and stored. Every later read returns the stored matrix.
                if (AtomAttr.ShapeTransform.Matrix.IsIdentity && Rotate != 0)
                {
                    //注：这里只考虑中心轴的旋转，其他的旋转后续考虑
                    Matrix matrix = Matrix.Identity;
                    if (!Bound.IsEmpty)
                    {
                        Point center = Bound.Center();//scale
                        matrix.RotateAt(Rotate, center.X, center.Y);
                    }
                    else
                    {
                        matrix.Rotate(Rotate);
                    }
                    AtomAttr.ShapeTransform.Matrix = matrix;
                }
                return AtomAttr.ShapeTransform.Matrix;
            }
            set => AtomAttr.ShapeTransform.Matrix = value;
        }

        /// <summary>
        /// 旋转
        /// </summary>
        public override double Rotate
        {
            get => AtomAttr.ShapeTransform.Rotate;
            set
            {
                // C# remainder keeps the sign: 370 becomes 10, and -30 stays -30. Clones have no
                // view model, so the value is stored but not forwarded.
                AtomAttr.ShapeTransform.Rotate = value % 360;
                if (_viewModel is null)
                    return;
                _viewModel.Rotate = AtomAttr.ShapeTransform.Rotate;
            }
        }

        /// <summary>
        /// 是否可旋转
        /// </summary>
        public override bool CanRotate { get; set; } = true;

        #endregion UIPara

        /// <summary>
        /// 命中测试形状
        /// 画布上的点转为几何体内的点，命中为1
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public override int HitShape(Point point)
        {
            // A playing shape reports -1, so it cannot be hit; otherwise the base test applies.
            if (_geometry.Playing)
            {
                return -1;
            }
            return base.HitShape(point);
        }

        /// <summary>
        /// 移动图元到指定区域
        /// </summary>
        public override void MoveTo(Rect newRect, int index = 0)
        {
            // Nothing happens until the card is loaded or when the rect is empty.
            if (!this.IsLoaded || newRect == Rect.Empty)
                return;

            #region 形状定位差异化处理

            //在非披露图形上翻转时调整到默认模式 - 不处理的话位置会偏移
            Point newLocation = newRect.Location;
            // An infinite position, which occurs while a shape is still being drawn, keeps the
            // current location.
            if (Double.IsInfinity(newRect.Location.X) || Double.IsInfinity(newRect.Location.Y))
            {
                //绘制中的无限大 
                newLocation = Location;
            }
            // A folded Expand state or a Fill state is reset to Default first, so the move is
            // measured against the default layout.
            if (Mode == GeometryMode.Expand && ShowIndex == 0)
            {
                SetMode_Default();
            }
            else if (IsFillMode)
            {
                SetMode_Default();
            }

            #endregion 形状定位差异化处理

            //平移
            Vector translate = newLocation - Location;
            //缩放
            double scale = newRect.Size.Width / Bound.Width;//根据显示最终值计算
            double oriScale = newRect.Width / _control.ActualWidth;//根据原始值计算

            #region 历史数据备份

            //锚点
            Point anchor = newRect.Center();
            //last位置
            Point lastLocation = Location;

            #endregion 历史数据备份

            // The previous location is kept in lastLocation, and the anchor is the target center;
            // both are handed to Translate.
            Location = newLocation;

            #region 更新Size实现

            //新大小与旧大小对比 - 去除小数点影响
            bool updateW = Math.Abs(newRect.Size.Width - Bound.Size.Width) > 0.1;
            bool updateH = Math.Abs(newRect.Size.Height - Bound.Size.Height) > 0.1;

            //更新大小必须进行(障碍:+8&&2很小时) 缩放c需要考虑上去掉边框后的影响
            if (newRect.Height - 8 <= 0 || newRect.Width - 8 <= 0)
            {
                scale = 1;
            }
            else if ((updateW | updateH)
                && newRect.Height != 0 && newRect.Width != 0)
            {
                // The 8-unit margin that Bound adds is removed again: a 208x158 target gives a
                // 200x150 viewbox.
                viewbox.Height = newRect.Height - 8;
                viewbox.Width = newRect.Width - 8;

                UpdateScale(oriScale);
            }
            else
            {
                scale = 1;
            }

            #endregion 更新Size实现

            // A rotation value set for rotate mode takes priority over the stored Rotate.
            Translate(translate, scale, lastLocation, anchor, index, RotateValue == null ? Rotate : RotateValue.Value);
        }

        /// <summary>
        /// 重写获取图元唯一标识
        /// </summary>
        public override Shape Shape
        {
            // Created on first read and then reused.
            get => _shape ?? (_shape = new BaseSolidGeometryShape(this));
            set => base.Shape = value;
        }

        /// <summary>
        /// 通过替换填充前后的颜色替换整体颜色
        /// </summary>
        /// <param name="color"></param>
        public override bool ChangeColor(Color color)
        {
            // Looks in the saved info for the first brush whose string equals white (or black when
            // the new color is white) and replaces it with the new color.
            ISaveInfo saveInfo = Info as ISaveInfo;
            bool hasChange = false;
            var newBrush = new SolidColorBrush(color);
            // Color.ToString gives #AARRGGBB text, for example #FFFFFFFF for white, and this is
            // compared with each stored brush's string form.
            string str = color.ToString();
            if(color == Colors.White)
            {
                str = Colors.Black.ToString();
            }
            else
            {
                str = Colors.White.ToString();
            }
            switch (saveInfo.Type)
            {
                case GeometryType.Cube:
                    CubeSaveInfo cube = saveInfo as CubeSaveInfo;
                    if (cube != null)
                    {
                        // Cubes search Pages first and Lines only when no page brush matched;
                        // cones and cylinders do the same with Animations and then Annulus.
                        for (int i = 0; i < cube.Pages.Values.Count; i++)
                        {
                            if (cube.Pages[i].ToString() == str)
                            {
                                Brush oldBrush = cube.Pages[i];
                                SetBrush(newBrush, oldBrush);
                                hasChange = true;
                                break;
                            }
                        }
                        if (!hasChange)
                        {
                            for (int i = 0; i < cube.Lines.Values.Count; i++)
                            {
                                if (cube.Lines[i].ToString() == str)
                                {
                                    Brush oldBrush = cube.Lines[i];
                                    SetBrush(newBrush, oldBrush);
                                    hasChange = true;
                                    break;
                                }
                            }
                        }
                    }
                    break;
                case GeometryType.Cone:
                    ConeSaveInfo cone = saveInfo as ConeSaveInfo;
                    if (cone != null)
                    {
                        for (int i = 0; i < cone.Animations.Values.Count; i++)
                        {
                            if (cone.Animations[i].ToString() == str)
                            {
                                Brush oldBrush = cone.Animations[i];
                                SetBrush(newBrush, oldBrush);
                                hasChange = true;
                                break;
                            }
                        }
                        if (!hasChange)
                        {
                            for (int i = 0; i < cone.Annulus.Values.Count; i++)
                            {
                                if (cone.Annulus[i].ToString() == str)
                                {
                                    Brush oldBrush = cone.Annulus[i];
                                    SetBrush(newBrush, oldBrush);
                                    hasChange = true;
                                    break;
                                }
                            }
                        }
                    }
                    break;
                case GeometryType.Cylinder:
                    CylinderSaveInfo cylinder = saveInfo as CylinderSaveInfo;
                    if (cylinder != null)
                    {
                        for (int i = 0; i < cylinder.Animations.Values.Count; i++)
                        {
                            if (cylinder.Animations[i].ToString() == str)
                            {
                                Brush oldBrush = cylinder.Animations[i];
                                SetBrush(newBrush, oldBrush);
                                hasChange = true;
                                break;
                            }
                        }
                        if (!hasChange)
                        {
                            for (int i = 0; i < cylinder.Annulus.Values.Count; i++)
                            {
                                if (cylinder.Annulus[i].ToString() == str)
                                {
                                    Brush oldBrush = cylinder.Annulus[i];
                                    SetBrush(newBrush, oldBrush);
                                    hasChange = true;
                                    break;
                                }
                            }
                        }
                    }
                    break;
            }
            // Only a replacement marks the card dirty and returns true; no match returns false.
            if (hasChange)
            {
                Dirty = true;
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 是否正在播放动画 播放动画时不能被选中
        /// </summary>
        /// <param name="geometry"></param>
        /// <param name="isFill"></param>
        /// <returns></returns>
        public override bool HasMultisSelect(Geometry geometry, bool isFill = false)
        {
            // A playing shape is left out of lasso selection.
            if (_geometry.Playing)
            {
                return false;
            }
            return base.HasMultisSelect(geometry, isFill);
        }
        /// <summary>
        /// 是否正在播放动画 播放动画时不能被选中
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public override bool HasMultisSelect(Rect rect)
        {
            // A playing shape is left out of rectangle selection.
            if (_geometry.Playing)
            {
                return false;
            }
            return base.HasMultisSelect(rect);
        }
    }
}
