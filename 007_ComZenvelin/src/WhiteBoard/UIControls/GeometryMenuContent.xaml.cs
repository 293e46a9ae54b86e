/*
 * Hosts a geometry-shape menu either inside a Popup or inside a standalone Window, as chosen by
 * the Mode property. In Popup mode, dragging the title bar moves the popup by offset deltas and
 * dims the parent content control. Releasing after a real move, or pressing the pin button, closes
 * the popup and shows the shared GeometryPopup window over the popup's screen rectangle. The flags
 * isDrag, showZhiDing and showingWindow coordinate the mouse handlers, and Refresh clears the
 * first two and releases title capture after nearly every step. Each shape button switches the
 * whiteboard to the pointer tool and then asks it to add that shape.
 */
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Utils;
using EventCore;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.Controls.Helper;

namespace Com.Zenvelin.WhiteBoard.UIControls
{
    /// <summary>
    /// GeometryMenuContent.xaml 的交互逻辑
    /// </summary>
    public partial class GeometryMenuContent : System.Windows.Controls.UserControl
    {
        public delegate void ReturnClickHandler();

        /// <summary>
        /// Raised last by the return button's mouse-down handler, after the popup offsets and drag
        /// state have been reset; it carries no arguments.
        /// </summary>
        public event ReturnClickHandler ReturnClickEvent;

        /// <summary>
        /// Defaults to Popup, and OnModeChanged runs only when the value actually changes, so in
        /// the default mode button visibility stays as the XAML sets it.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
          DependencyProperty.Register("Mode", typeof(GeometryMenuType), typeof(GeometryMenuContent), new PropertyMetadata(GeometryMenuType.Popup, OnModeChanged));
        public GeometryMenuType Mode
        {
            get => (GeometryMenuType)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }
        /// <summary>
        /// Shows the close button only in Window mode, and the return and pin buttons only in Popup
        /// mode; any other value leaves visibility unchanged.
        /// </summary>
        private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is GeometryMenuContent content)
            {
                if (e.NewValue is GeometryMenuType mode)
                {
                    switch (mode)
                    {
                        case GeometryMenuType.Window:
                            content.btnClose.Visibility = Visibility.Visible;
                            content.btnReturn.Visibility = Visibility.Collapsed;
                            content.btnZhiDing.Visibility = Visibility.Collapsed;
                            break;
                        case GeometryMenuType.Popup:
                            content.btnClose.Visibility = Visibility.Collapsed;
                            content.btnReturn.Visibility = Visibility.Visible;
                            content.btnZhiDing.Visibility = Visibility.Visible;
                            break;
                    }
                }
            }

        }

        #region 成员
        /// <summary>
        /// True from a Popup-mode title mouse-down, which also captures the mouse, until Refresh
        /// runs; mouse moves are ignored while it is false.
        /// </summary>
        private bool isDrag = false;
        /// <summary>
        /// Set on the first mouse move of a drag, so that mouse-up knows the popup really moved and
        /// should be detached into a window rather than treated as a click.
        /// </summary>
        private bool showZhiDing = false;
        /// <summary>
        /// True while ShowPopupWindow is detaching the menu, until the new window's Loaded fires;
        /// title mouse-downs start no drag meanwhile.
        /// </summary>
        private bool showingWindow = false;
        /// <summary>
        /// Mouse-down position relative to this control, the reference point for each move delta.
        /// </summary>
        private Point startPoint = new Point();

        /// <summary>
        /// Resolved lazily from Mode at first access and then cached, so a later Mode change does
        /// not re-resolve it; a failed lookup stays null and is retried on the next access.
        /// </summary>
        private FrameworkElement geometryMenuParent = null;
        public FrameworkElement GeometryMenuParent
        {
            get
            {
                if (geometryMenuParent == null)
                {
                    switch (Mode)
                    {
                        case GeometryMenuType.Window:
                            geometryMenuParent = this.TryFindParent<Window>();
                            break;
                        case GeometryMenuType.Popup:
                            geometryMenuParent = this.TryFindParent<Popup>();
                            break;
                    }
                }
                return geometryMenuParent;
            }
        }
        private ContentControl parentContentControl = null;
        public ContentControl ParentContentControl
        {
            get
            {
                if (parentContentControl == null)
                {
                    parentContentControl = this.TryFindParent<ContentControl>();
                }
                return parentContentControl;
            }
        }

        #region 连接 白板
        /// <summary>
        /// 白板 依赖属性
        /// </summary>
        public static readonly DependencyProperty WhiteBoardCanvasProperty =
            DependencyProperty.Register("WhiteBoardCanvas", typeof(WhiteBoardCanvas), typeof(GeometryMenuContent), new PropertyMetadata(null));
        /// <summary>
        /// 白板
        /// </summary>
        public WhiteBoardCanvas WhiteBoardCanvas
        {
            get => (WhiteBoardCanvas)GetValue(WhiteBoardCanvasProperty);
            set => SetValue(WhiteBoardCanvasProperty, value);
        }
        #endregion

        /// <summary>
        /// 独立对话框
        /// </summary>
        private Window popupWindow => GeometryPopup.GetGeometryPopupWindow(WhiteBoardCanvas);
        #endregion

        #region 构造
        /// <summary>
        /// Loaded resets any stale drag state, and every visibility change repositions the popup.
        /// </summary>
        public GeometryMenuContent()
        {
            InitializeComponent();
            Loaded += GeometryMenuContent_Loaded;
            IsVisibleChanged += GeometryMenuContent_IsVisibleChanged;
        }

        #endregion

        #region  事件
        private void GeometryMenuContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RefreshPopupPosition((bool)e.NewValue);
        }
        private void GeometryMenuContent_Loaded(object sender, RoutedEventArgs e)
        {
            showZhiDing = false;
            isDrag = false;
            if (geometryTitle.IsMouseCaptured)
            {
                geometryTitle.ReleaseMouseCapture();
            }
        }

        private void Refresh()
        {
            isDrag = false;
            showZhiDing = false;
            if (geometryTitle.IsMouseCaptured)
            {
                geometryTitle.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Only acts in Popup mode. Becoming visible closes the detached window so only one copy of
        /// the menu shows, restores full opacity, and sets the offsets to (-129, -5); becoming
        /// hidden sets them to (-180, -5). In both cases the parent's angle is shown again, and
        /// drag state is always cleared at the end.
        /// </summary>
        private void RefreshPopupPosition(bool isVisibility)
        {
            if (Mode == GeometryMenuType.Popup)
            {
                if (isVisibility)
                {
                    if (popupWindow != null)
                    {
                        popupWindow.Close();
                    }

                    if (GeometryMenuParent is Popup popup)
                    {
                        ParentContenControDrag(false);
                        popup.VerticalOffset = -5.0;
                        popup.HorizontalOffset = -129.0;
                        if (ParentContentControl != null)
                        {
                            ParentContentControl.SetContenControlAngleVisibility(Visibility.Visible);
                        }
                    }
                }
                else
                {
                    if (GeometryMenuParent is Popup popup)
                    {
                        popup.VerticalOffset = -5.0;
                        popup.HorizontalOffset = -180.0;
                        if (ParentContentControl != null)
                        {
                            ParentContentControl.SetContenControlAngleVisibility(Visibility.Visible);
                        }
                    }
                }
            }
            Refresh();
        }

        /// <summary>
        /// Dims the parent content control to half opacity during a drag and restores it
        /// afterwards; it has no effect unless the parent is a Popup.
        /// </summary>
        private void ParentContenControDrag(bool isDrag)
        {
            if (GeometryMenuParent is Popup popup)
            {
                if (isDrag)
                {
                    ParentContentControl.Opacity = 0.5;
                }
                else
                {
                    ParentContentControl.Opacity = 1;
                }
            }
        }

        /// <summary>
        /// Swaps the popup for the shared GeometryPopup window at the same place on screen.
        /// GetWindowRect gives the popup's native rectangle in device pixels, and DpiUtil's scaling
        /// factor converts it to WPF units. For example, with a factor of 0.8 and a rectangle
        /// spanning 300 to 630, the window's Left is 240 and its Width is 264.
        /// </summary>
        private void ShowPopupWindow()
        {
            try
            {
                showZhiDing = false;
                var window = Window.GetWindow(this);
                LRect rc = new LRect();
                if (GeometryMenuParent is Popup popup)
                {
                    // Blocks new title drags until the window has loaded.
                    showingWindow = true;

                    NativeMethods.GetWindowRect(((HwndSource)PresentationSource.FromVisual(popup.Child)).Handle, out rc);
                    Point matrix = DpiUtil.GetScalingFactor(window);
                    var geometryWindow = GeometryPopup.GetGeometryPopupWindow(WhiteBoardCanvas);
                    // The window is shared, so this handler is attached again on every detach; it
                    // ends the detach state and drops any mouse capture left over from the drag.
                    geometryWindow.Loaded += (sender, e) =>
                    {
                        showingWindow = false;
                        geometryTitle.ReleaseMouseCapture();
                    };
                    geometryWindow.Owner = window;
                    geometryWindow.Width = (rc.Right - rc.Left) * matrix.X;
                    geometryWindow.Height = (rc.Bottom - rc.Top) * matrix.Y;
                    geometryWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                    geometryWindow.Top = rc.Top * matrix.Y;
                    geometryWindow.Left = rc.Left * matrix.X;
                    // The popup is closed before the window is shown, so the menu never appears
                    // twice.
                    popup.IsOpen = false;
                    geometryWindow.Show();
                    // Tells EventBus listeners about the newly shown window with a Hidden change.
                    EventBus.Instance.TriggerAction(new UnturboWinChangeEventData()
                    {
                        ChangeObj = geometryWindow,
                        WinChangeType = ChangeType.Hidden
                    });

                }
            }
            catch (Exception)
            {
                // The exception is discarded; state is reset here and again in finally.
                Refresh();
            }
            finally
            {
                Refresh();
            }
        }
        #endregion

        #region PreviewMouse事件

        #region geometryTitle
        /// <summary>
        /// Records where the press started. In Popup mode it begins a captured drag unless a drag
        /// or a detach is already in progress; Window mode does nothing here.
        /// </summary>
        private void geometryTitle_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            showZhiDing = false;
            startPoint = e.GetPosition(this);
            switch (Mode)
            {
                case GeometryMenuType.Window:
                    break;
                case GeometryMenuType.Popup:
                    if (!isDrag && !showingWindow)
                    {
                        isDrag = true;
                        geometryTitle.CaptureMouse();
                        Console.WriteLine("CaptureMouse");
                    }
                    break;
            }
        }
        /// <summary>
        /// On the first move of a drag, dims the parent and hides its angle. It then shifts the
        /// popup by the distance from startPoint. Because the popup moves with the pointer, the
        /// pointer ends up near startPoint again relative to this control, so startPoint needs no
        /// update. For example, pressing at (10,10) and moving to (15,12) adds +5 horizontally and
        /// +2 vertically.
        /// </summary>
        private void geometryTitle_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (isDrag)
            {
                Point location = e.GetPosition(this);
                if (Mode == GeometryMenuType.Popup && !showZhiDing)
                {
                    ParentContenControDrag(true);
                    showZhiDing = true;
                    this.TryFindParent<ContentControl>().SetContenControlAngleVisibility(Visibility.Hidden);
                }
                double dx = location.X - startPoint.X;
                double dy = location.Y - startPoint.Y;
                switch (Mode)
                {
                    case GeometryMenuType.Window:
                        break;
                    case GeometryMenuType.Popup:
                        if (GeometryMenuParent is Popup popup)
                        {
                            popup.VerticalOffset = popup.VerticalOffset + dy;
                            popup.HorizontalOffset = popup.HorizontalOffset + dx;
                        }
                        break;
                }               
                
            }
        }

        /// <summary>
        /// In Popup mode after a real move, marks the event handled and detaches into a window. A
        /// press and release without moving only ends the drag. In Window mode it reports the
        /// containing window as Hidden on EventBus.
        /// </summary>
        private void geometryTitle_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode == GeometryMenuType.Popup && showZhiDing)
            {
                e.Handled = true;
                ShowPopupWindow();
            }
            else
            {
                if (Mode == GeometryMenuType.Window)
                {
                    EventBus.Instance.TriggerAction(new UnturboWinChangeEventData()
                    {
                        ChangeObj = Window.GetWindow(this),
                        WinChangeType = ChangeType.Hidden
                    });
                }
            }
            Refresh();
        }
        #endregion

        #region btnClose
        /// <summary>
        /// Closes the host only when it is a Window; in Popup mode it only resets drag state.
        /// </summary>
        private void btnClose_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Refresh();
            if (GeometryMenuParent is Window)
            {
                (GeometryMenuParent as Window).Close();
            }
        }
        #endregion

        #region btnZhiDing
        /// <summary>
        /// Detaches straight away without a drag; marking the event handled stops the press from
        /// reaching the title handlers as well.
        /// </summary>
        private void btnZhiDing_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            Refresh();
            ShowPopupWindow();
        }
        #endregion

        #region btnReturn
        /// <summary>
        /// Repositions for the current visibility, which also closes the detached window when
        /// visible, and then notifies ReturnClickEvent subscribers.
        /// </summary>
        private void btnReturn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            showZhiDing = false;
            RefreshPopupPosition(Visibility == Visibility.Visible);
            Refresh();
            ReturnClickEvent?.Invoke();
        }
        #endregion

        #endregion

        #region click 事件

        #region 线段
        /// <summary>
        /// Each 2D shape handler switches to the pointer tool before adding the shape, and then
        /// calls SendDotModel with the matching DotOperaType. All calls are skipped when no
        /// whiteboard is bound.
        /// </summary>
        private void btnLine_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddLineSegment();
            GernerMethod.SendDotModel(DotOperaType.几何图线段, 0);
        }
        #endregion
        #region 三角形
        private void btnTriangle_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddTriangle();
            GernerMethod.SendDotModel(DotOperaType.几何图三角形, 0);
        }
        #endregion
        #region 直角三角形
        private void btnRightTriangle_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddRightTriangle();
            GernerMethod.SendDotModel(DotOperaType.几何图直角三角形, 0);
        }
        #endregion
        #region 矩形
        private void btnRectangle_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddRectangle();
            GernerMethod.SendDotModel(DotOperaType.几何图矩形, 0);
        }
        #endregion
        #region 五边形
        private void btnPentagon_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddPentagon();
            GernerMethod.SendDotModel(DotOperaType.几何图五边形, 0);
        }
        #endregion
        #region 六角形
        private void btnHexagon_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddHexagon();
            GernerMethod.SendDotModel(DotOperaType.几何图六角形, 0);
        }
        #endregion
        #region 圆
        private void btnCircle_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddCircle();
            GernerMethod.SendDotModel(DotOperaType.几何图圆, 0);
        }
        #endregion
        #region 立方体
        /// <summary>
        /// The 3D shapes (cube, cylinder, cone) make no SendDotModel call.
        /// </summary>
        private void btnCube_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddCube();
        }
        #endregion
        #region 圆柱
        private void btnCylinder_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddCylinder();
        }
        #endregion
        #region 圆锥
        private void btnCone_Click(object sender, RoutedEventArgs e)
        {
            WhiteBoardCanvas?.SetActiveTool("pointer");
            WhiteBoardCanvas?.AddCone();
        }
        #endregion
        #endregion
    }
}
