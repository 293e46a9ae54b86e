/*
 * Hosts one 3D solid viewport (cube, cone or cylinder) and connects the window's toolbar to it:
 * mode switching, brush filling with matching cursors, unfold and fold animations, undo and redo
 * through the viewport's Steps history, numeric size boxes, a zoom slider and drag-panning of the
 * ScrollViewer. The constructor runs in a fixed order: clone the storyboards, deserialize the
 * saved info, InitializeComponent, create the viewport, wire its callbacks, then apply the saved
 * state. Panning shares _lastPoint, where NaN means no drag, and _isInnerCaptured, which blocks
 * panning while inner controls hold the pointer. Closing is deferred until a fade-out finishes,
 * and inserting waits for any fast-forwarded animation before raising InsertClick.
 */
using HelixToolkit.Wpf;
using log4net;
using Newtonsoft.Json;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Controls;
using RG.WPF.SolidGeometry.Model;
using RG.WPF.SolidGeometry.Utils;
using RG.WPF.Toolkit.Base;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using System.Windows.Resources;

namespace RG.WPF.SolidGeometry {

    /// <summary>
    /// GeometryWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GeometryWindow : Window, IClassToolWindow {
        /// <summary>
        /// Logger for the declaring type; the constructor writes storyboard-loading or
        /// deserialization failures here.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Saved state parsed from the constructor's info string; it stays null when parsing yields
        /// nothing or throws, and InitInfo then does nothing.
        /// </summary>
        private ISaveInfo _saveinfo;
        /// <summary>
        /// Active viewport, assigned once in the constructor and replaced by a cube when
        /// AddGeometry returns null; most handlers dereference it without a null check.
        /// </summary>
        private IBaseGeometry _geometry;

        /// <summary>
        /// 显示动画
        /// </summary>
        private Storyboard _showStoryboard;

        /// <summary>
        /// 关闭动画
        /// </summary>
        private Storyboard _closeStoryboard;

        /// <summary>
        /// 撤销/恢复
        /// </summary>
        private Operation _operation;

        /// <summary>
        /// 关闭动画是否已完成
        /// </summary>
        private bool _isCloseStoryboardCompleted = false;

        /// <summary>
        /// 上次刷新窗体时鼠标的位置
        /// </summary>
        private Point _lastPoint = new Point(0, 0);

        /// <summary>
        /// Sentinel for "no drag in progress"; CalculateScroll returns early while either
        /// coordinate of _lastPoint is NaN.
        /// </summary>
        private static readonly Point NaNPoint = new Point(double.NaN, double.NaN);

        /// <summary>
        /// 3D模型控件是否被捕获(包括缩放、旋转、插入3个控件)，如果被捕获则禁止其它事件的触发
        /// </summary>
        private bool _isInnerCaptured = false;

        /// <summary>
        /// 默认大小
        /// </summary>
        private const double DefaultWidth = 970;
        /// <summary>
        /// These size grdHost in the restored state, while the window itself becomes 1010 by 696;
        /// that is 970 + 2 × 20 and 656 + 2 × 20, which leaves room for the 20-pixel grdHost
        /// margin.
        /// </summary>
        private const double DefaultHeight = 656;

        #region ClosedClick事件定义
        /// <summary>
        /// Bubbling event raised by OnInsert with InsertInfoEventArgs carrying GeometryType and the
        /// viewport's serialized info.
        /// </summary>
        public static readonly RoutedEvent InsertClickEvent = EventManager.RegisterRoutedEvent(
            "InsertClick", RoutingStrategy.Bubble,
            typeof(InsertInfoEventHandler), typeof(GeometryWindow));

        // Provide CLR accessors for the event
        public event InsertInfoEventHandler InsertClick {
            add { AddHandler(InsertClickEvent, value); }
            remove { RemoveHandler(InsertClickEvent, value); }
        }

        /// <summary>
        /// Raised by Cancel and BtnClose_Click; neither calls Close, so listeners decide what
        /// happens to the window.
        /// </summary>
        public static readonly RoutedEvent CloseClickEvent = EventManager.RegisterRoutedEvent(
            "CloseClick", RoutingStrategy.Bubble,
            typeof(EventHandler<RoutedEventHandler>), typeof(GeometryWindow));

        // Provide CLR accessors for the event
        public event RoutedEventHandler CloseClick {
            add { AddHandler(CloseClickEvent, value); }
            remove { RemoveHandler(CloseClickEvent, value); }
        }
        #endregion

        //视图初始化
        #region
        public Constans.GeometryMode Mode {
            get { return (Constans.GeometryMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Mode.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(Constans.GeometryMode), typeof(GeometryWindow), new PropertyMetadata(Constans.GeometryMode.Stretch, OnModeChanges));

        /// <summary>
        /// Leaving Unfold for any mode except Fill resets UnfoldIndex to 0 and hides spExpand;
        /// going from Unfold to Fill keeps both, so the unfolded shape can be painted.
        /// </summary>
        private static void OnModeChanges(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            GeometryWindow window = d as GeometryWindow;
            if (window != null) {
                if (e.OldValue.Equals(Constans.GeometryMode.Unfold) && !e.NewValue.Equals(Constans.GeometryMode.Fill)) {
                    window.UnfoldIndex = 0;
                    window.spExpand.Visibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// 笔刷索引
        /// </summary>
        public int BrushIndex {
            // 0 means no brush is chosen yet; 1 to 10 match the Brush{i} buttons, and 9 is always
            // treated as transparent when a fill is applied.
            get { return (int)GetValue(BrushIndexProperty); }
            set { SetValue(BrushIndexProperty, value); }
        }

        // Using a DependencyProperty as the backing store for BrushIndex.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty BrushIndexProperty =
            DependencyProperty.Register("BrushIndex", typeof(int), typeof(GeometryWindow), new PropertyMetadata(0, null));

        /// <summary>
        /// 展开视图索引
        /// </summary>
        public int UnfoldIndex {
            // 0 means folded; any other value is the Tag of the unfold animation that is selected.
            get { return (int)GetValue(UnfoldIndexProperty); }
            set { SetValue(UnfoldIndexProperty, value); }
        }

        // Using a DependencyProperty as the backing store for UnfoldIndex.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty UnfoldIndexProperty =
            DependencyProperty.Register("UnfoldIndex", typeof(int), typeof(GeometryWindow), new PropertyMetadata(0, null));

        /// <summary>
        /// 获取展开视图的个数
        /// </summary>
        public int UnfoldList {
            // Number of unfold animations, copied from the viewport in InitGeometry.
            get { return (int)GetValue(UnfoldListProperty); }
            set { SetValue(UnfoldListProperty, value); }
        }

        // Using a DependencyProperty as the backing store for UnfoldList.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty UnfoldListProperty =
            DependencyProperty.Register("UnfoldList", typeof(int), typeof(GeometryWindow), new PropertyMetadata(0, null));

        /// <summary>
        /// Holds the constructor argument. When saved info supplies another Type, the viewport
        /// follows the saved type, but this property, which OnInsert reports, keeps the argument.
        /// </summary>
        public Constans.GeometryType GeometryType { get; set; }

        #endregion

        #region 视图初始化
        /// <summary>
        /// Read from DataContext right after InitializeComponent; it is null if the DataContext is
        /// not a GeometryWindowViewModel.
        /// </summary>
        public GeometryWindowViewModel ViewModel { get; set; }

        /// <summary>
        /// Chains through the type constructor to the main constructor with an empty info string.
        /// </summary>
        public GeometryWindow()
            : this(GeometryType.Cube) { }

        public GeometryWindow(GeometryType type)
            : this("", type) { }

        /// <summary>
        /// The info string is parsed as ISaveInfo here and is also passed unchanged to the
        /// viewport's InitViewPort3DInfo.
        /// </summary>
        public GeometryWindow(String info, GeometryType type = GeometryType.Cube) {
            try {
                // The storyboards are cloned so that Begin and the Completed handler apply only to
                // this window's copies, not to the shared application resources.
                _showStoryboard = (Application.Current.Resources["RG.Storyboard.Window.Show.FadeIn"] as Storyboard).Clone();
                _closeStoryboard = (Application.Current.Resources["RG.Storyboard.Window.Close.FadeOut"] as Storyboard).Clone();
                // The Completed handler sets the flag before calling Close, so the repeated
                // OnClosing lets the close go through.
                _closeStoryboard.Completed += (sender, e) => {
                    _isCloseStoryboardCompleted = true;
                    Close();
                };
                // Everything in this try block is optional: a failure is logged and the window
                // still builds, with the type argument and a null _saveinfo.
                GeometryType = type;
                _saveinfo = JsonConvert.DeserializeObject<ISaveInfo>(info);
                if (_saveinfo != null) {
                    // The saved type takes precedence over the parameter when the viewport is
                    // created.
                    type = _saveinfo.Type;
                }
            }
            catch (Exception e) {
                log.Error(e);
            }
            // This must come before AddGeometry and the Init calls, because they use named
            // elements such as ScrollViewer, GeometryGrid and spExpand.
            InitializeComponent();
            ViewModel = DataContext as GeometryWindowViewModel;
            IBaseGeometry geometry = AddGeometry(type);
            if (geometry == null) {
                geometry = new CubeViewport3D() { IsNotPPTPlugin = false };
            }
            _geometry = geometry;
            // These callbacks keep _isInnerCaptured in step with the viewport's capture state, and
            // every panning handler checks it before acting.
            _geometry.BaseViewModel.OnCaptured = () => _isInnerCaptured = true;
            _geometry.BaseViewModel.OnReleased = (b) => _isInnerCaptured = false;
            InitGeometry(_geometry);
            InitInfo(_saveinfo);
            _geometry.InitViewPort3DInfo(info);
            // Hides the loading overlay when the timer started by CommonUtil fires.
            CommonUtil.StartTimer(1, () => loading.Visibility = Visibility.Hidden);
        }

        /// <summary>
        /// Hides Window.Show with new, so only calls made through a GeometryWindow reference get
        /// the fade-in; Opacity starts at 0 so the storyboard fades in from invisible.
        /// </summary>
        public new void Show() {
            Opacity = 0;
            base.Show();
            _showStoryboard.Begin(this);
        }

        /// <summary>
        /// The first close request is cancelled and starts the fade-out; the Completed handler then
        /// sets the flag and calls Close again, which this check lets through.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) {
            e.Cancel = !_isCloseStoryboardCompleted;
            if (!_isCloseStoryboardCompleted) {
                _closeStoryboard.Begin(this);
            }
        }
        /// <summary>
        ///     窗体拖动处理
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="e"> 鼠标事件 </param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // DragMove needs the left button to be down, which holds inside this handler.
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        /// <summary>
        /// Returns null for types other than the three it handles. Each call subscribes another set
        /// of ScrollViewer handlers, and the constructor calls it once.
        /// </summary>
        public IBaseGeometry AddGeometry(GeometryType type) {
            IBaseGeometry geometry = null;
            switch (type) {
                case GeometryType.Cube:
                    geometry = new CubeViewport3D() { IsNotPPTPlugin = false };
                    break;
                case GeometryType.Cone:
                    geometry = new ConeViewport3D() { IsNotPPTPlugin = false };
                    break;
                case GeometryType.Cylinder:
                    geometry = new CylinderViewport3D() { IsNotPPTPlugin = false };
                    break;
                default:
                    return null;
            }
            // Every viewport created above is used as a UserControl; it is centered and added to
            // GeometryGrid.
            UserControl userControl = geometry as UserControl;
            userControl.VerticalAlignment = VerticalAlignment.Center;
            userControl.HorizontalAlignment = HorizontalAlignment.Center;
            ScrollViewer.StylusUp += ScrollViewer_StylusUp;
            ScrollViewer.StylusMove += ScrollViewer_StylusMove;
            ScrollViewer.PreviewStylusDown += ScrollViewer_PreviewStylusDown;
            ScrollViewer.MouseUp += ScrollViewer_MouseUp;
            ScrollViewer.MouseMove += ScrollViewer_MouseMove;
            ScrollViewer.PreviewMouseLeftButtonDown += ScrollViewer_PreviewMouseLeftButtonDown;
            GeometryGrid.Children.Add(userControl);
            return geometry;
        }

        private void InitGeometry(IBaseGeometry geometry) {
            GeometryGrid.SizeChanged += GeometryGrid_SizeChanged;
            // SphereRotate notifications move ViewboxCanvas between the two panels; see
            // SphereRotateMode.
            geometry.OnSphereRotate = (b) => SphereRotateMode(b);
            geometry.On3DSizeChanged = (size) => {
                // Sizes are shown as whole numbers: 150.4 shows "150", and 2.5 shows "2", because
                // Math.Round rounds halves to even by default.
                SizeX.Text = Math.Round(size.X).ToString();
                SizeY.Text = Math.Round(size.Y).ToString();
                SizeZ.Text = Math.Round(size.Z).ToString();
            };
            // During a fast-forward, completion signals _auto, which releases the insert task
            // waiting in BtnInsert_Click. Stretch and rotate are enabled again only when the shape
            // is folded.
            geometry.OnStoryboardCompleted = () => {
                //快进
                if (geometry.IsFastforward) {
                    _auto.Set();
                }
                if (UnfoldIndex == 0) {
                    rbnStretch.IsEnabled = rbnRotate.IsEnabled = true;
                }
            };
            //初始化UnfoldList列表长度
            UnfoldList = geometry.UnfoldList;
            //初始化标题
            Title = geometry.Title;
            Put_Button.Content = "收起" + Title;
            // Only the viewport whose title equals this literal keeps the Z size box; the other
            // types hide it.
            if (!"立方体".Equals(Title)) {
                //初始化立方体Z轴调节器，其他两个类型不可调节Z轴
                SizeZ.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Applies the saved brush, then either restores the unfolded state or applies the current
        /// Mode to the viewport.
        /// </summary>
        private void InitInfo(ISaveInfo saveinfo) {
            if (saveinfo == null)
                return;
            SelectBrush(saveinfo?.DefaulFill);
            if (saveinfo.IsUnfold) {
                spExpand.Visibility = Visibility.Visible;
                rbnStretch.IsEnabled = false;
                rbnRotate.IsEnabled = false;
                // A saved Animation of 0 becomes 1, so a shape saved as unfolded always selects a
                // real animation.
                UnfoldIndex = saveinfo.Animation == 0 ? 1 : saveinfo.Animation;
                Mode = Constans.GeometryMode.Unfold;
            } else {
                // Mode still holds its default, Stretch, here unless it was set earlier, and it is
                // applied with false, unlike the true used for user switches.
                _geometry.SetMode(Mode, false);
            }
        }

        /// <summary>
        ///  根据 String 画笔 选中 画笔
        /// </summary>
        /// <param name="brush">String 画笔</param>
        public void SelectBrush(Brush brush) {
            // Does nothing on a null brush. Brushes are matched by their ToString text, such as a
            // color string, against each button's Background. With no match, BrushIndex stays
            // unchanged.
            if (brush == null)
                return;
            for (int i = 1; i <= 10; i++) {
                // A transparent brush returns at the first pass with index 9, so transparency is
                // never matched against the buttons.
                if (BrushUtil.IsTransparent(brush)) {
                    BrushIndex = 9;
                    return;
                }
                RadioButton button = FindName($"Brush{i}") as RadioButton;
                if (button != null && button.Background.ToString().Equals(brush.ToString())) {
                    BrushIndex = i;
                    return;
                }
            }
        }
        #endregion

        //按钮事件
        #region

        /// <summary>
        /// 取消
        /// </summary>
        public void Cancel() {
            // Gives callers the same result as the close button: CloseClick is raised and the
            // window stays open.
            RaiseEvent(new RoutedEventArgs(CloseClickEvent, this));
        }

        /// <summary>
        /// Delegates to the viewport, which produces the info string that OnInsert sends and the
        /// constructor accepts back.
        /// </summary>
        public async Task<String> GetGeometryInfoAsync() {
            return await _geometry.GetViewPort3DInfoAsync();
        }
        #endregion

        //撤销、恢复
        #region
        private void Undo(Operation operation) {
            Mode = operation.Mode;
            _geometry?.SetMode(Mode, false);
            if (operation.Type == OperationType.Unfold) {
                if (operation.OldInfo != null) {
                    UnfoldIndex = operation.OldInfo.Animation;
                }
                spExpand.Visibility = operation.OldInfo != null ? Visibility.Visible : Visibility.Collapsed;
                rbnStretch.IsEnabled = operation.OldInfo == null;
                rbnRotate.IsEnabled = operation.OldInfo == null;
            }
        }
        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnUndo_Click(object sender, RoutedEventArgs e) {
            // While an animation plays, UndoFast takes the same callback; otherwise undo happens
            // only if the history has a previous step.
            if (_geometry.Playing) {
                _geometry.UndoFast(Undo);
            } else {
                if (_geometry.Steps.HasLast()) {
                    _geometry.Steps.Undo(Undo);
                }
            }
        }
        /// <summary>
        /// 重做
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRedo_Click(object sender, RoutedEventArgs e) {
            // Redo is ignored while an animation plays. The callback mirrors Undo but uses NewInfo
            // for the restored state.
            if (_geometry.Steps.HasNext() && !_geometry.Playing) {
                _geometry.Steps.Recover(operation => {
                    Mode = operation.Mode;
                    _geometry?.SetMode(Mode, false);
                    if (operation.Type == OperationType.Unfold) {
                        if (operation.NewInfo != null) {
                            UnfoldIndex = operation.NewInfo.Animation;
                        }
                        spExpand.Visibility = operation.NewInfo != null ? Visibility.Visible : Visibility.Collapsed;
                        rbnStretch.IsEnabled = operation.NewInfo == null;
                        rbnRotate.IsEnabled = operation.NewInfo == null;
                    }
                });
            }
        }
        #endregion

        //窗口事件
        #region
        /// <summary>
        /// 放大缩小按钮触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnMaxWindow_Button(object sender, RoutedEventArgs e) {
            // Maximizing sizes both the window and grdHost to the work area and removes the margin
            // and rounded corners. Restoring uses the default sizes with a 20-pixel margin and
            // rounded corners.
            if (WindowState.Maximized != WindowState) {
                //当前屏幕最大化
                Width = SystemParameters.WorkArea.Width;
                Height = SystemParameters.WorkArea.Height;
                grdHost.Width = SystemParameters.WorkArea.Width;
                grdHost.Height = SystemParameters.WorkArea.Height;
                this.MaxWindow();
                grdHost.Margin = new Thickness(0);
                bdrTop.CornerRadius = new CornerRadius(0);
                bdrBottom.CornerRadius = new CornerRadius(0);

            } else {
                //注：此时Visibility发生变化的话会再次触发
                Width = 1010;
                Height = 696;
                grdHost.Width = DefaultWidth;
                grdHost.Height = DefaultHeight;
                WindowState = WindowState.Normal;
                grdHost.Margin = new Thickness(20);
                bdrTop.CornerRadius = new CornerRadius(10, 10, 0, 0);
                bdrBottom.CornerRadius = new CornerRadius(0, 0, 10, 10);
            }
        }

        /// <summary>
        /// 取消事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnClose_Click(object sender, RoutedEventArgs e) {
            RaiseEvent(new RoutedEventArgs(CloseClickEvent, this));
        }

        /// <summary>
        /// 预览输入内容
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Rejects any typed text with a non-digit, so minus signs and decimal points cannot be
            // entered. Other text that still arrives is filtered by the TryParse in
            // UpdateGeometryState.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// 键盘事件时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Text_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Only Enter pressed inside a TextBox commits; marking it handled stops further Enter
            // processing.
            if (e.Key != Key.Return || !(e.OriginalSource is TextBox)) {
                return;
            }
            e.Handled = true;
            UpdateGeometryState(e.OriginalSource);
        }

        private void Text_LostFocus(object sender, RoutedEventArgs e) {
            // Focus loss also commits, so pressing Enter and then leaving the box adds two Stretch
            // steps to the history, even with the same value.
            UpdateGeometryState(e.OriginalSource);
        }
        #endregion

        //变大变小事件
        #region
        /// <summary>
        /// 重置缩放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnInitView_Click(object sender, RoutedEventArgs e) {
            // Resets zoom to 300 percent and clears any pan offset kept in ViewboxCanvas.Margin.
            Slider.Value = 300;
            UpdateViewboxCanvasSize();
            ViewboxCanvas.Margin = new Thickness(0, 0, 0, 0);
            UpdateScale();
        }
        /// <summary>
        /// Canvas size is the grid's actual size times the slider percent: a grid of 800 by 600 at
        /// 300 gives 2400 by 1800. It also runs on every GeometryGrid resize.
        /// </summary>
        private void UpdateViewboxCanvasSize() {
            ViewModel.SliderValue = Slider.Value;
            ViewboxCanvas.Width = GeometryGrid.ActualWidth * (ViewModel.SliderValue / 100);
            ViewboxCanvas.Height = GeometryGrid.ActualHeight * (ViewModel.SliderValue / 100);
        }
        /// <summary>
        /// 增加缩放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnAddView_Click(object sender, RoutedEventArgs e) {
            // Snaps down to a multiple of 10 and then steps up: 347 gives 350 and 350 gives 360.
            // The Slider keeps the result within its own Minimum and Maximum.
            Slider.Value = (int)Slider.Value / 10 * 10 + 10;
            UpdateViewboxCanvasSize();
            UpdateScale();
        }
        /// <summary>
        /// 减少缩放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSubView_Click(object sender, RoutedEventArgs e) {
            // Snaps down and then steps down: 347 gives 330 and 350 gives 340.
            Slider.Value = (int)Slider.Value / 10 * 10 - 10;
            UpdateViewboxCanvasSize();
            UpdateScale();
        }
        /// <summary>
        /// 改变左侧区域的布局大小时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GeometryGrid_SizeChanged(object sender, SizeChangedEventArgs e) {
            UpdateViewboxCanvasSize();
        }
        /// <summary>
        /// 改变Slider时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Slider_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e) {
            // Rounds to the nearest 10 while dragging: 347 gives 350, but 345 gives 340 because
            // Math.Round(34.5) rounds to even.
            Slider.Value = Math.Round(Slider.Value / 10) * 10;
            UpdateViewboxCanvasSize();
            UpdateScale();
        }

        #endregion

        //拖动事件
        #region ScrollViewer事件
        //触屏弹起
        private void ScrollViewer_StylusUp(object sender, StylusEventArgs e) {
            // Lifting the pen ends the drag; the next move is ignored until a new press sets
            // _lastPoint.
            _lastPoint = NaNPoint;
        }
        //触屏移动
        private void ScrollViewer_StylusMove(object sender, StylusEventArgs e) {
            // Pen moves do not pan while an inner control has capture or sphere rotation is
            // active.
            if (_isInnerCaptured || _geometry.BaseViewModel.InSphereRotate) return;
            CalculateScroll(e.GetPosition(ScrollViewer));
        }
        //触屏按下
        private void ScrollViewer_PreviewStylusDown(object sender, StylusDownEventArgs e) {
            if (_isInnerCaptured || _geometry.BaseViewModel.InSphereRotate) return;
            _lastPoint = e.GetPosition(ScrollViewer);
        }
        //鼠标弹起
        private void ScrollViewer_MouseUp(object sender, MouseButtonEventArgs e) {
            // The mouse handlers skip when a stylus is over the ScrollViewer, because stylus input
            // also arrives as promoted mouse events and would otherwise be handled twice.
            if (ScrollViewer.IsStylusOver) return;
            _lastPoint = NaNPoint;
        }
        //鼠标移动
        private void ScrollViewer_MouseMove(object sender, MouseEventArgs e) {
            if (ScrollViewer.IsStylusOver || _isInnerCaptured || _geometry.BaseViewModel.InSphereRotate) return;
            // Mouse panning needs the left button held, so hovering never scrolls.
            if (e.LeftButton != MouseButtonState.Pressed) return;
            CalculateScroll(e.GetPosition(ScrollViewer));
        }
        //鼠标按下
        private void ScrollViewer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (ScrollViewer.IsStylusOver || _isInnerCaptured || _geometry.BaseViewModel.InSphereRotate) return;
            _lastPoint = e.GetPosition(ScrollViewer);
        }

        /// <summary>
        /// 切换左右两边的视图方案
        /// </summary>
        /// <param name="isSphereRotate"></param>
        private void SphereRotateMode(bool isSphereRotate) {
            // ViewboxCanvas can have only one parent, so it must be removed from one panel before
            // it is added to the other.
            if (isSphereRotate) {
                GridCanvas.Children.Remove(ViewboxCanvas);
                grdGeometry.Children.Add(ViewboxCanvas);
            } else {
                grdGeometry.Children.Remove(ViewboxCanvas);
                GridCanvas.Children.Add(ViewboxCanvas);
            }
        }
        #endregion
        //处理滑动
        #region
        private void CalculateScroll(Point point) {
            // Delta is the last point minus the current one. Last (100,100) and current (90,105)
            // give offsets of 10 and -5: the margin shifts by 20 and -10 and the scroll offsets by
            // 10 and -5. Then the current point becomes the last.
            if (double.IsNaN(_lastPoint.X) || double.IsNaN(_lastPoint.Y)) return;
            //scrollViewer移动量
            double xOffset = _lastPoint.X - point.X;
            double yOffset = _lastPoint.Y - point.Y;
            if (xOffset == 0 && yOffset == 0) return;
            //模型区域移动量
            UpdateMargin(xOffset * 2, yOffset * 2, ViewboxCanvas);
            ScrollViewer.ScrollToHorizontalOffset(ScrollViewer.HorizontalOffset + xOffset);
            ScrollViewer.ScrollToVerticalOffset(ScrollViewer.VerticalOffset + yOffset);
            _lastPoint = point;
        }
        /// <summary>
        /// Moves a signed offset between opposite margins. For x &gt; 0, Left shrinks first, and
        /// when it passes zero the remainder becomes Right: Left 30 with x 50 gives Left 0 and
        /// Right 20. Once Left is 0 and Right is not negative, Right simply grows. Negative x
        /// mirrors this, and y does the same with Top and Bottom.
        /// </summary>
        private void UpdateMargin(double x, double y, FrameworkElement element) {
            double right = element.Margin.Right;
            double left = element.Margin.Left;
            double top = element.Margin.Top;
            double bottom = element.Margin.Bottom;
            double absx = Math.Abs(x);
            double absy = Math.Abs(y);

            // The two conditions in each branch are complements, so exactly one runs for any
            // nonzero x; x of 0 leaves Left and Right unchanged.
            if (x > 0) {//向右
                if (element.Margin.Right < 0 || element.Margin.Left != 0) {
                    left = element.Margin.Left - absx;
                    if (left <= 0) {
                        right = -left;
                        left = 0;
                    }
                } else if (element.Margin.Right >= 0 && element.Margin.Left == 0) {
                    right = element.Margin.Right + absx;
                    left = 0;
                }
            } else if (x < 0) {//向左
                if (element.Margin.Left < 0 || element.Margin.Right != 0) {
                    right = element.Margin.Right - absx;
                    if (right <= 0) {
                        left = -right;
                        right = 0;
                    }
                } else if (element.Margin.Left >= 0 && element.Margin.Right == 0) {
                    left = element.Margin.Left + absx;
                    right = 0;
                }
            }
            if (y > 0) {//向下
                if (element.Margin.Bottom < 0 || element.Margin.Top != 0) {
                    top = element.Margin.Top - absy;
                    if (top <= 0) {
                        bottom = -top;
                        top = 0;
                    }
                } else if (element.Margin.Bottom >= 0 && element.Margin.Top == 0) {
                    bottom = element.Margin.Bottom + absy;
                    top = 0;
                }
            } else if (y < 0) {//向上
                if (element.Margin.Top < 0 || element.Margin.Bottom != 0) {
                    bottom = element.Margin.Bottom - absy;
                    if (bottom <= 0) {
                        top = -bottom;
                        bottom = 0;
                    }
                } else if (element.Margin.Top >= 0 && element.Margin.Bottom == 0) {
                    top = element.Margin.Top + absy;
                    bottom = 0;
                }
            }
            element.Margin = new Thickness(left, top, right, bottom);
        }

        /// <summary>
        /// 按钮切换普通、拉伸、旋转功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GeometryMode_Switch(object sender, RoutedEventArgs e) {
            // The mode comes from the button's Tag parsed as a GeometryMode name, and Enum.Parse
            // throws if the Tag is not a member name. Cursors go back to the arrow unless Fill
            // sets a paint cursor below.
            RadioButton radio = e.OriginalSource as RadioButton;
            if (radio != null) {
                Mode = (Constans.GeometryMode)Enum.Parse(typeof(Constans.GeometryMode), radio.Tag.ToString());
                _geometry?.SetMode(Mode, true);
                Cursor = Cursors.Arrow;
                GeometryGrid.Cursor = Cursors.Arrow;
                ScrollViewer.Cursor = GeometryGrid.Cursor;
                if (Mode == Constans.GeometryMode.Fill) {
                    // Fill with no brush chosen yet defaults to index 1. Index 9 applies
                    // Transparent whatever its button shows, and the brush is applied to all
                    // faces.
                    BrushIndex = BrushIndex == 0 ? 1 : BrushIndex;
                    Brush brush = (FindName($"Brush{BrushIndex}") as RadioButton).Background;
                    if (BrushIndex == 9) {
                        brush = Brushes.Transparent;
                    }
                    _geometry?.SetBrushe(brush, FillType.All);
                    UpdateFillCorosr();
                }
            }
        }
        /// <summary>
        /// 按钮控件展开、收起动画
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GeometryExpand_Click(object sender, RoutedEventArgs e) {
            // OpenAnimation returns true when it starts a different animation; then the expand
            // panel shows, stretch and rotate lock, and the new index is stored.
            RadioButton radio = e.OriginalSource as RadioButton;
            if (radio != null) {
                int unfold = int.Parse(radio.Tag.ToString());
                if (_geometry.OpenAnimation(unfold)) {//点的不是当前动画
                    spExpand.Visibility = Visibility.Visible;
                    rbnStretch.IsEnabled = false;
                    rbnRotate.IsEnabled = false;
                    UnfoldIndex = unfold;
                } else {
                    // Setting a dependency property to its current value raises no change, so
                    // passing through 0 and back makes everything bound to UnfoldIndex see the
                    // value again.
                    int lastIndex = UnfoldIndex;
                    UnfoldIndex = 0;//把当前动画变换为收起
                    UnfoldIndex = lastIndex;//再把当前动画变换为原来动画
                }
            }
        }

        /// <summary>
        /// The Tag gives the brush index. Index 9 paints Transparent, and every other index uses
        /// the clicked button's Background on all faces.
        /// </summary>
        private void GeometryBrush_Click(object sender, RoutedEventArgs e) {
            RadioButton radio = e.OriginalSource as RadioButton;
            if (radio != null) {
                BrushIndex = int.Parse(radio.Tag.ToString());
                Brush brush = (BrushIndex == 9) ? Brushes.Transparent : radio.Background;
                _geometry?.SetBrushe(brush, FillType.All);
                UpdateFillCorosr();
            }
        }

        private void BtnRandomFill_Click(object sender, RoutedEventArgs e) {
            _geometry.RandomFill();
        }

        /// <summary>
        /// State is reset only when PutAnimation reports that the fold happened.
        /// </summary>
        private void GeometryFold_Click(object sender, RoutedEventArgs e) {
            if (_geometry.PutAnimation()) {
                UnfoldIndex = 0;
                spExpand.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Auto-reset: one Set releases one waiting insert and then resets. A Set with no waiter
        /// stays signaled, so the next WaitOne returns immediately.
        /// </summary>
        AutoResetEvent _auto = new AutoResetEvent(false);
        private Object _lockObject = new Object();//保证只触发一次插入

        /// <summary>
        /// 插入时方格禁止截图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnInsert_Click(object sender, RoutedEventArgs e) {
            // While playing, the animation is fast-forwarded, and a pool thread waits for the
            // completion signal before inserting, so the UI thread is not blocked. A click is
            // ignored while the viewport reports it is inserting.
            lock (_lockObject) {
                if (_geometry.InInserting) return;
                if (_geometry.Playing) {
                    _geometry.Fastforward();
                    Task.Run(() => {
                        _auto.WaitOne();
                        OnInsert();
                    });
                } else {
                    OnInsert();
                }
            }
        }
        /// <summary>
        /// Re-enters itself on the UI thread when called from the waiting task, because reading
        /// info and raising routed events need the dispatcher thread.
        /// </summary>
        private async void OnInsert() {
            if (!CheckAccess()) {
                Dispatcher.Invoke(() => OnInsert());
                return;
            }
            String info = await GetGeometryInfoAsync();
            RaiseEvent(new InsertInfoEventArgs(InsertClickEvent, this) { Type = GeometryType, Info = info });
        }
        /// <summary>
        /// 恢复到初始视角
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnResetAngle_Click(object sender, RoutedEventArgs e) {
            Viewport3DUtil.ResetCamera(_geometry.MainViewport, 10, 0);
            _geometry.BaseViewModel.UpdateGeometryVisiblity();
            _geometry.ResetViewportState(false);
        }
        /// <summary>
        /// 快进动画
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GeometryFastforward_Click(object sender, RoutedEventArgs e) {
            _geometry.Fastforward();
        }

        /// <summary>
        /// 更新缩放倍数
        /// </summary>
        private void UpdateScale() {
            // Reads the ScaleTransform on ViewboxCanvas's first visual child and copies its ScaleX
            // into the view model's Scale after each zoom change.
            ScaleTransform scaleTransform = VisualTreeHelper.GetChild(ViewboxCanvas, 0) is ContainerVisual containerVisual ? containerVisual.Transform as ScaleTransform : null;
            _geometry.BaseViewModel.Scale = scaleTransform.ScaleX;
        }
        /// <summary>
        /// 改变 拉伸、旋转 状态距离
        /// </summary>
        /// <param name="sender"></param>
        private void UpdateGeometryState(Object sender) {
            // The text is a percentage of DefaultLength: "150" gives 1.5 × DefaultLength. The
            // vector is recorded before and after the change, and the step is added to the history
            // even when no box matched or the value did not change.
            TextBox textBox = sender as TextBox;
            if (textBox == null || !int.TryParse(textBox.Text, out int number)) return;
            double value = number / 100.0;
            _operation = new Operation() {
                Type = OperationType.Stretch,
                Stretch = new Recode<Vector3D> { Old = _geometry.BaseViewModel.Vector }
            };
            value *= BaseGeometryViewModel.DefaultLength;
            if (textBox == SizeX) {
                _geometry.BaseViewModel.XHeight = value;
                _geometry.ResetViewportState(false);
            } else if (textBox == SizeY) {
                _geometry.BaseViewModel.YHeight = value;
                _geometry.ResetViewportState(false);
            } else if (textBox == SizeZ) {
                _geometry.BaseViewModel.ZHeight = value;
                _geometry.ResetViewportState(false);
            }
            _operation.Stretch.New = _geometry.BaseViewModel.Vector;
            _geometry.Steps.Add(_operation);
        }
        /// <summary>
        /// 根据颜色索引改变鼠标颜色
        /// </summary>
        private void UpdateFillCorosr() {
            // Picks the paint cursor for BrushIndex 1 to 9; any other index leaves only the folder
            // path. The same cursor is then set on both GeometryGrid and ScrollViewer.
            string basePath = "pack://application:,,,/RG.WPF.Toolkit;component/Resources/mouse/";
            switch (BrushIndex) {
                case 1:
                    basePath += "mouse_paint_red.cur";
                    break;
                case 2:
                    basePath += "mouse_paint_orange.cur";
                    break;
                case 3:
                    basePath += "mouse_paint_yellow.cur";
                    break;
                case 4:
                    basePath += "mouse_paint_black.cur";
                    break;
                case 5:
                    basePath += "mouse_paint_blue.cur";
                    break;
                case 6:
                    basePath += "mouse_paint_purple.cur";
                    break;
                case 7:
                    basePath += "mouse_paint_green.cur";
                    break;
                case 8:
                    basePath += "mouse_paint_white.cur";
                    break;
                case 9:
                    basePath += "mouse_paint_nocolor.cur";
                    break;
            }
            StreamResourceInfo resourceInfo = Application.GetResourceStream(new Uri(basePath, UriKind.Absolute));
            GeometryGrid.Cursor = new Cursor(resourceInfo.Stream);
            ScrollViewer.Cursor = GeometryGrid.Cursor;
        }

        #endregion
    }
}
