/*
 * Collects pen, touch and mouse input into strokes on a WPF content control and, when turbo is
 * enabled, sends each stroke's start and stop, plus keepalives, queries and writing regions, to a
 * turbo peer. The peer is reached through a shared ALVILIAClient connection or, for the UClass app
 * type, through the OnSendPenTurboMsgToUClass event. Static class handlers start and end strokes,
 * the move overrides add points, and per-device points live in inputObject until release turns
 * them into a CsStroke in the InkPresenter and StrokeCollected fires. inputObject, the presenter,
 * the client and the keepalive thread are shared through GlobalProperty.Instance, so split-view
 * controls can finish strokes begun on another control. A restartable timer on the tracked device
 * drives smart-pen shape recognition.
 */
using TalteNia;
using MateLuncher.Communication;
using MateLuncher.Communication.Models;
using MateLuncher.Data;
using MateLuncher.Data.Common;
using MateLuncher.Data.Screen;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using SizeF = System.Drawing.SizeF;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using Com.Zenvelin.Internal.Ink;
using Com.Zenvelin.Internal.Event;
using Com.Zenvelin.Internal.Utils;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Utils;
using log4net;


namespace Com.Zenvelin.Internal
{
    /// <summary>
    /// 笔迹控件
    /// </summary>
    public class InkControl : ContentControl
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Dependency属性

        /// <summary>
        /// 后台是否支持手势识别
        /// </summary>
        public static readonly DependencyProperty EnableGestureProperty = DependencyProperty.Register(
            "EnableGesture", typeof(bool), typeof(InkControl), new PropertyMetadata(true, OnEnableGestureChanged));

        /// <summary>
        /// 后台是否支持书写加速
        /// </summary>
        public static readonly DependencyProperty EnableTurboProperty = DependencyProperty.Register(
            "EnableTurbo", typeof(bool), typeof(InkControl), new PropertyMetadata(false, OnEnableTurboChanged));

        /// <summary>
        /// 当前应用是否支持书写加速
        /// </summary>
        public static readonly DependencyProperty IsSupportTurboProperty = DependencyProperty.Register(
           "IsSupportTurbo", typeof(bool), typeof(InkControl), new PropertyMetadata(false, OnIsSupportTurboChanged));

        /// <summary>
        /// Pushes the new value into DynamicRenderer.IsSupportTurbo. It then resets the query
        /// budget to 3 whether support was gained or lost, so the next TurboQuery or
        /// UClassSETurboQuery gets a full set of retries.
        /// </summary>
        private static void OnIsSupportTurboChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InkControl ic)
            {
                ic.DynamicRenderer.IsSupportTurbo = (bool)e.NewValue;

                //当前支持，重置状态
                ic.turboQueryTimes = 3;
            }
        }

        /// <summary>
        /// 开始智能笔模式
        /// </summary>
        public static readonly DependencyProperty StartSmartPenModeProperty = DependencyProperty.Register(
            "OnSmartPenMode", typeof(bool), typeof(InkControl), new PropertyMetadata(false, OnSmartPenModeChanged));

        /// <summary>
        /// 智能笔滞留阈值，默认0.3秒（不允许修改，解决画圆圈问题）
        /// </summary>
        public static readonly DependencyProperty SmartPenRegionTimeProperty = DependencyProperty.Register(
             "SmartPenRegionTime", typeof(double), typeof(InkControl), new PropertyMetadata(300.0));

        /// <summary>
        /// 智能笔形状差异化判断阈值, 默认0.5（不允许修改，解决画圆圈问题）
        /// </summary>
        public static readonly DependencyProperty InkAnalyzerThresholdProperty = DependencyProperty.Register(
             "InkAnalyzerThreshold", typeof(double), typeof(InkControl), new PropertyMetadata(0.5));

        /// <summary>
        /// 书写加速串口端口
        /// </summary>
        public static readonly DependencyProperty TurboPortNameProperty = DependencyProperty.Register(
             "TurboPortName", typeof(string), typeof(InkControl), new PropertyMetadata("COM1"));

        /// <summary>
        /// 橡皮擦模式
        /// </summary>
        public static readonly DependencyProperty IsEraserModeProperty = DependencyProperty.Register(
             "IsEraserMode", typeof(bool), typeof(InkControl), new PropertyMetadata(false));

        /// <summary>
        /// Ink最大笔记数量
        /// </summary>
        public static readonly DependencyProperty PenMaxCountProperty = DependencyProperty.Register(
            "PenMaxCount", typeof(int), typeof(InkControl), new PropertyMetadata(1, OnPenMaxCountChanged));

        #endregion

        #region 共有属性

        /// <summary>
        /// 当前正在使用的App类型
        /// </summary>
        public AppTypeEnum AppType { get; set; }

        /// <summary>
        /// 用于标识手卡端笔迹在接收端显示的范围
        /// </summary>
        public Rect PenBound { get; set; }

        // Dependency属性
        public bool EnableGesture
        {
            get => (bool)GetValue(EnableGestureProperty);
            set => SetValue(EnableGestureProperty, value);
        }

        // Dependency属性:后台支持书写加速
        public bool EnableTurbo
        {
            get => (bool)GetValue(EnableTurboProperty);
            set => SetValue(EnableTurboProperty, value);
        }

        // Dependency属性:当前应用是否支持书写加速
        public bool IsSupportTurbo
        {
            get => (bool)GetValue(IsSupportTurboProperty);
            set => SetValue(IsSupportTurboProperty, value);
        }

        // Dependency属性
        public bool OnSmartPenMode
        {
            get => (bool)GetValue(StartSmartPenModeProperty);
            set => SetValue(StartSmartPenModeProperty, value);
        }

        // Dependency属性
        public double SmartPenRegionTime
        {
            get => (double)GetValue(SmartPenRegionTimeProperty);
            set => SetValue(SmartPenRegionTimeProperty, value);
        }

        // Dependency属性
        public double InkAnalyzerThreshold
        {
            get => (double)GetValue(InkAnalyzerThresholdProperty);
            set => SetValue(InkAnalyzerThresholdProperty, value);
        }

        // Dependency属性
        public string TurboPortName
        {
            get => (string)GetValue(TurboPortNameProperty);
            set => SetValue(TurboPortNameProperty, value);
        }

        // Dependency属性:橡皮擦模式
        public bool IsEraserMode
        {
            get => (bool)GetValue(IsEraserModeProperty);
            set => SetValue(IsEraserModeProperty, value);
        }

        /// <summary>
        /// 同时存在笔迹的总数量
        /// </summary>
        public int PenMaxCount
        {
            get => (int)GetValue(PenMaxCountProperty);
            set => SetValue(PenMaxCountProperty, value);
        }
        private static void OnPenMaxCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InkControl ic)
            {
                ic.DefaultDrawingAttributes.PenCount = (int)e.NewValue;
            }
        }

        /// <summary>
        /// In split view the control does not capture the stylus and starts no turbo from
        /// InkStylusDown. Touch moves are fed in by hand, and a finished stroke can be added to
        /// another registered control's presenter.
        /// </summary>
        public bool IsSplitView { get; set; }
        /// <summary>
        /// Defaults to true, which marks a secondary surface. When false and AppType is not UClass,
        /// InkControl_Loaded hooks the window's Deactivated event. StartTrubo also uses this flag
        /// to choose the shared-client send path.
        /// </summary>
        public bool IsNotMainInk
        {
            get => isNotMainInk;
            set => isNotMainInk = value;
        }
        #endregion

        #region 私有属性

        private DynamicRenderer _dynamicRenderer;
        /// <summary>
        /// The setter only stores the reference. Plug-in registration and visual attachment happen
        /// once in the constructor, and the input handlers call Reset, MoveRender and CanRender on
        /// whatever object is stored here.
        /// </summary>
        public DynamicRenderer DynamicRenderer
        {
            get => _dynamicRenderer;
            set
            {
                if (!ReferenceEquals(_dynamicRenderer, value))
                {
                    _dynamicRenderer = value;
                }
            }
        }

        private PenDrawingAttributes _defaultDrawingAttributes;
        /// <summary>
        /// The setter forwards a new attribute set to the renderer when one exists, so live drawing
        /// matches the strokes committed later. OnStrokeCollected and Timer_Tick clone this object
        /// for each stroke, so later changes do not alter strokes already committed.
        /// </summary>
        public PenDrawingAttributes DefaultDrawingAttributes
        {
            get => _defaultDrawingAttributes;
            set
            {
                if (_defaultDrawingAttributes != value)
                {
                    _defaultDrawingAttributes = value;
                    if (_dynamicRenderer != null)
                    {
                        _dynamicRenderer.DrawingAttributes = value;
                    }
                }
            }
        }

        private bool isNotMainInk = true;

        private static void OnSmartPenModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InkControl ic)
            {
                bool isSmartPenMode = ic.isSmartPenMode = (bool)e.NewValue;
                if (isSmartPenMode)
                {
                    ic.log.Info($"开启智能笔模式");
                }
                else
                {
                    ic.log.Info($"停止智能笔模式");
                }
            }
        }

        private static void OnEnableGestureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InkControl ic)
            {
                if ((bool)e.NewValue)
                {
                    ic.log.Info($"开启手势识别...");
                }
                else
                {
                    ic.log.Info($"关闭手势识别...");
                }
            }
        }

        private static void OnEnableTurboChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InkControl ic)
            {
                if ((bool)e.NewValue)
                {
                    ic.SetPenTurboEnable();
                    ic.log.Info($"PenTurbo_开启书写加速");
                }
                else
                {
                    ic.SetPenTurboDisable();
                    ic.log.Info($"PenTurbo_关闭书写加速");
                }
            }
        }

        //BRendering
        public bool BRendering { get; set; }

        // 笔迹数据
        private System.Windows.Controls.InkPresenter ip;
        /// <summary>
        /// The constructor always creates ip, so null is only possible before construction
        /// finishes.
        /// </summary>
        public StrokeCollection Strokes
        {
            get
            {
                if (ip != null)
                {
                    return ip.Strokes;
                }

                return null;
            }
        }

        public ALVILIAClient TcpClient => GlobalProperty.Instance.TcpClient;

        // 设备Id具体类型和Rectangle的Tag类型一样
        // stylusid或者button
        private Dictionary<InputDevice, StylusPointCollection> inputObject = new Dictionary<InputDevice, StylusPointCollection>();

        /// <summary>
        /// 安卓的偏移量
        /// </summary>
        private double offsetX => IsSupportTurbo ? InkConstants.AndroidOffset.Width : 0;
        private double offsetY => IsSupportTurbo ? InkConstants.AndroidOffset.Height : 0;

        ///<summary>
        ///函数介绍:是否直接连接
        ///</summary>
        private bool _isTcpConnected => TcpClient != null && TcpClient.Connected;

        /// <summary>
        /// 是否发送书写加速消息
        /// </summary>
        private bool _isSendPenTurbo
        {
            // Split view combined with a peer version below 2 disables all turbo traffic.
            // Otherwise either a connected TCP client or the UClass SE route is enough. The
            // keepalive loop tests this value each cycle, so the thread exits once it turns false.
            get
            {
                //splitview且android版本是V1的设备不支持书写加速
                if (IsSplitView && GlobalProperty.Instance.AndroidVertion < 2)
                {
                    return false;
                }
                return _isTcpConnected || _isSendByUClassSE;
            }
        }
        private bool _isOnSerial => GlobalProperty.Instance.IsOnSerial;
        /// <summary>
        /// 定时器
        /// </summary>
        System.Timers.Timer timer = null;
        /// <summary>
        /// 监听智能笔的结束事件
        /// </summary>
        private InputDevice driveID = null;

        /// <summary>
        /// 获取到android版本
        /// </summary>
        public event Action<int> AndrVersionGetted;

        /// <summary>
        /// android软件版本信息
        /// </summary>
        private int androidVersion { get; set; }

        /// <summary>
        /// 第一次绘制笔迹在非PPT模式下调用的时间戳
        /// </summary>
        public int FirstTimestamp = 0;
        /// <summary>
        /// Once set, every further stylus down while touches remain abandons the current stroke
        /// instead of drawing. It is cleared by a single-touch lift (except in PPTAddIn), by a down
        /// with no touches over the control, and by ReleaseAll.
        /// </summary>
        public bool ReadyToGetsure = false;

        /// <summary>
        /// Sent in turbo_start and, outside deactivation, in turbo_stop. SetSingleTurboRegion and
        /// RefreshSingleTurboRegion set it to 1, and SetFullScreenTurboRegion sets it to 0.
        /// </summary>
        public int RegionId { get; set; }
        public Rect TurboRegion { get; set; }
        public List<Rect> UnTurboRegion { get; set; }

        #endregion

        #region 变量

        // 记录智能笔识别时的上一个点，用于对移动的偏移量的计算
        private Point lastShapeRecognitionPoint = new Point();

        private MateLuncher.Data.DevServiceId _srcDevServiceId = MateLuncher.Data.DevServiceId.WhiteBoard;
        /// <summary>
        /// These defaults are replaced by InitTurboClient(src, dst), and SetUClassType replaces the
        /// source. Every SendJson in this class addresses _dstDevServiceId.
        /// </summary>
        private MateLuncher.Data.DevServiceId _dstDevServiceId = MateLuncher.Data.DevServiceId.AcceleratedWriting;
        /// <summary>
        /// Distance in the control's coordinate units. A stroke whose last point and interior
        /// points all stay within 15 of its first point counts as stationary, which is treated as a
        /// tap or as the start of a gesture.
        /// </summary>
        private double maxDistance = 15;
        /// <summary>
        /// Window in milliseconds. A stylus down arriving less than 120 ms after FirstTimestamp
        /// while a touch is present starts gesture mode.
        /// </summary>
        private double maxTimestamp = 120;
        /// <summary>
        /// Remaining turbo_query sends. The query loops decrement it before each send and stop at
        /// 0, while connection, support and SE changes set it back to 3.
        /// </summary>
        private int turboQueryTimes = 3;
        public bool IsSingleTurboRegion = false;
        /// <summary>
        /// Set to true only after SetSingleTurboRegion's send task finishes without throwing. The
        /// visibility handler and the SE reply handler re-send _uclassTurboRegion only when this is
        /// true.
        /// </summary>
        private bool _isInitedSingleTurboRegion = false;
        public bool IsLimitedRange { get; set; } = true;

        /// <summary>
        /// Holds the region last computed by SetSingleTurboRegion in the 1920x1080 base space.
        /// RefreshSingleTurboRegion re-sends it, and UClassTurboRegion exposes it.
        /// </summary>
        private TurboRegionModel _uclassTurboRegion = new TurboRegionModel()
        {

        };

        // 是否处于智能笔形状识别中
        private bool isInShapeRecognition;

        // 是否开启智能笔模式
        private bool isSmartPenMode;

        /// <summary>
        /// Mirror of IsUClassSEProperty, kept in step by OnIsUClassSEChanged and by the IsUClassSE
        /// setter. _isSendByUClassSE and the query guards read this field rather than the property.
        /// </summary>
        private bool _isUClassSE = false;
        #endregion

        #region 构造函数和静态方法

        public InkControl()
        {
            // DynamicRenderer is still null at this point, so the setter only stores the
            // attributes. The renderer created on the next line receives the same object.
            DefaultDrawingAttributes = new PenDrawingAttributes(){Color = Colors.Red, Height = 10,Width = 10 };

            SizeF sizeF = DpiUtil.ScreenSize;

            DynamicRenderer = new DynamicRenderer(){DrawingAttributes = DefaultDrawingAttributes, UIElement = this};

            ip = new System.Windows.Controls.InkPresenter();
            this.Content = ip;
            // The renderer's root visual is attached inside the presenter, so live drawing and
            // committed strokes share the control's content. The renderer is then added as a
            // stylus plug-in so it sees raw stylus input.
            ip.AttachVisuals(DynamicRenderer.RootVisual, DynamicRenderer.DrawingAttributes);

            this.StylusPlugIns.Add(DynamicRenderer);

            this.Unloaded += InkControl_Unloaded;

            this.Loaded += InkControl_Loaded;

            this.IsVisibleChanged += WhiteBoardInk_IsVisibleChanged;

            // Registering the device dictionary and the presenter lets split-view controls look up
            // this control's in-progress points by stylus id and add finished strokes here.
            // DisposeControlInfo removes both on unload.
            GlobalProperty.Instance.AddInputObjs(this, inputObject);

            GlobalProperty.Instance.AddInkPre(this,ip);
        }

        static InkControl()
        {
            Type typeFromHandle = typeof(InkControl);
            // Down and up for both stylus and mouse go through the two generic handlers. The up
            // handlers pass handledEventsToo as true, so a stroke is still closed when a child has
            // already handled the up event.
            EventManager.RegisterClassHandler(typeFromHandle, Stylus.StylusDownEvent, new StylusDownEventHandler(_OnDeviceDown<StylusDownEventArgs>));
            EventManager.RegisterClassHandler(typeFromHandle, Mouse.MouseDownEvent, new MouseButtonEventHandler(_OnDeviceDown<MouseButtonEventArgs>));
            EventManager.RegisterClassHandler(typeFromHandle, Stylus.StylusUpEvent, new StylusEventHandler(_OnDeviceUp<StylusEventArgs>), true);
            EventManager.RegisterClassHandler(typeFromHandle, Mouse.MouseUpEvent, new MouseButtonEventHandler(_OnDeviceUp<MouseButtonEventArgs>), true);
            // Defaulting ClipToBounds to true keeps ink drawn near the edges from showing outside
            // the control.
            UIElement.ClipToBoundsProperty.OverrideMetadata(typeFromHandle, new FrameworkPropertyMetadata(true));
        }

        /// <summary>
        /// Starts a stroke or diverts into gesture mode. A mouse press begins a point list unless
        /// it is a right press or a press promoted from a stylus. A stylus press either draws at
        /// once, or, while touches are over the control, decides from timing and stroke movement
        /// whether a multi-finger gesture is under way. When a gesture is chosen it drops the
        /// tracked stroke and releases captures.
        /// </summary>
        private static void _OnDeviceDown<TEventArgs>(object sender, TEventArgs e) where TEventArgs : InputEventArgs
        {
            InkControl ink = (InkControl)sender;

            if (e is MouseButtonEventArgs mouseButtonEventArgs)
            {
                if (mouseButtonEventArgs.RightButton == MouseButtonState.Pressed)
                {
                    ink.BRendering = false;
                    return;
                }

                // Presses promoted from stylus or touch are ignored here because the stylus branch
                // already handles that contact. Without this check each touch would create two
                // strokes.
                if (mouseButtonEventArgs.StylusDevice != null || Stylus.CurrentStylusDevice != null)
                {
                    return;
                }

                ink.CaptureMouse();

                Point currentPosition = mouseButtonEventArgs.GetPosition(ink);
                ink.CreateStroke(mouseButtonEventArgs.MouseDevice,
                                  new StylusPoint(currentPosition.X, currentPosition.Y));
            }
            else
            {
                StylusEventArgs stylusEventArgs = e as StylusEventArgs;
                //停止手势识别，直接按下
                if (!ink.EnableGesture) {
                    ink.InkStylusDown(stylusEventArgs);
                    ink.BRendering = true;
                    return;
                }

                // Any touch over the control sends the stylus press through gesture detection
                // before it can draw.
                if (ink.TouchesOver.Count() >= 1)
                {
                    // Gesture mode is already on: the tracked stroke is discarded, live ink and
                    // smart-pen state are cleared, and captures are released so the press does not
                    // draw.
                    if (ink.ReadyToGetsure)
                    {
                        ink.log.Debug("Ink_OnDeviceDown_IsInGetsure,TouchesOver.Count()=" + ink.TouchesOver.Count().ToString());
                        if (ink.driveID != null)
                        {
                            ink.inputObject.Remove(ink.driveID);
                        }
                        ink.DynamicRenderer.Reset();
                        if (ink.driveID != null)
                        {
                            ink.ClearSmartPenMode(ink.driveID);
                        }
                        ink.ReleaseMouseCapture();
                        Stylus.Capture(null);
                        return;
                    }

                    //e.TimeStamp 这个形参的值有问题，需要用e.Timestamp,你懂的
                    if (e.Timestamp - ink.FirstTimestamp < ink.maxTimestamp)
                    {
                        ink.FirstTimestamp = e.Timestamp;
                        ink.ReadyToGetsure = true;
                    }
                    else
                    {
                        // Outside the time window, gesture mode is chosen only when the stroke
                        // already tracked on driveID has barely moved. A stroke with one point, or
                        // one whose ends and interior stay within maxDistance, qualifies. A stroke
                        // that travelled is left to keep drawing.
                        if (ink.driveID != null)
                        {
                            if (ink.inputObject.ContainsKey(ink.driveID) && ink.inputObject[ink.driveID] != null)
                            {
                                StylusPointCollection TempStrokes = ink.inputObject[ink.driveID];
                                if (TempStrokes.Count>1)
                                {
                                    double distance = GetDistance(TempStrokes[0].ToPoint(), TempStrokes[TempStrokes.Count - 1].ToPoint());

                                    if (distance < ink.maxDistance)
                                    {
                                        if (TempStrokes.Count > 3)
                                        {
                                            Point pointFirstPoint = TempStrokes[0].ToPoint();
                                            bool isUnOffset = false;
                                            // Checks interior points from index 1 through Count-3.
                                            // Example: with 6 points, indices 1, 2 and 3 are
                                            // measured against point 0, and any distance above 15
                                            // keeps the stroke as ink.
                                            for (int j = 1; j < TempStrokes.Count - 2; j++)
                                            {
                                                Point pointPre = TempStrokes[j].ToPoint();
                                                if (GetDistance(pointFirstPoint, pointPre) > ink.maxDistance)
                                                {
                                                    isUnOffset = true;
                                                    break;
                                                }
                                            }
                                            ink.ReadyToGetsure = !isUnOffset;
                                        }
                                        else
                                        {
                                            ink.ReadyToGetsure = true;
                                        }
                                    }
                                    else
                                    {
                                        ink.ReadyToGetsure = false;
                                    }
                                }
                                else
                                {
                                    ink.ReadyToGetsure = true;
                                }
                            }
                        }
                    }

                    // Entering gesture mode drops the tracked stroke and calls TimerStatusChange
                    // with StylusUp, which clears smart-pen state and driveID. It then force-stops
                    // turbo so the peer drops its fast ink, and releases both captures.
                    if (ink.ReadyToGetsure)
                    {
                        if (ink.driveID != null)
                        {
                            ink.inputObject.Remove(ink.driveID);
                        }
                        ink.DynamicRenderer.Reset();
                        if (ink.driveID != null)
                        {
                            ink.ClearSmartPenMode(ink.driveID);
                        }
                        ink.TimerStatusChange(stylusEventArgs.StylusDevice, DeviceStatusChangeEnum.StylusUp, e);
                        ink.log.Debug("Ink_OnDeviceDown_ReadyToGetsure...");
                        ink.StopTurbo(true);
                        ink.ReleaseMouseCapture();
                        Stylus.Capture(null);
                        Console.WriteLine("#####################_OnDeviceDown,ink.ReleaseMouseCapture : " + ink.TouchesOver.Count().ToString());
                        return;
                    }
                }
                else
                {
                    // With no touch over the control, this press becomes the timing baseline and
                    // gesture mode is switched off.
                    ink.FirstTimestamp = e.Timestamp;
                    ink.ReadyToGetsure = false;
                }

                ink.InkStylusDown(stylusEventArgs);
            }

            ink.BRendering = true;
        }

        /// <summary>
        /// Ends a stroke. A real mouse release adds its final point, releases capture and commits
        /// the stroke. A stylus release goes through InkStylusUp, then resets gesture timing when
        /// TouchesOver reports one touch, and for PPTAddIn reports the lift with the current touch
        /// count. Finally the device's entry is removed from inputObject, whichever branch ran.
        /// </summary>
        private static void _OnDeviceUp<TEventArgs>(object sender, TEventArgs e) where TEventArgs : InputEventArgs
        {
            InkControl ink = (InkControl)sender;
            ink.BRendering = false;

            if (e is MouseButtonEventArgs mouseButtonEventArgs)
            {
                // Releases promoted from a stylus are skipped, matching the down handler, so they
                // are not committed twice.
                if (mouseButtonEventArgs.StylusDevice != null)
                {
                    return;
                }

                Point currentPosition = mouseButtonEventArgs.GetPosition(ink);
                ink.AddStrokes(mouseButtonEventArgs.MouseDevice, new StylusPoint(currentPosition.X, currentPosition.Y));

                ink.ReleaseMouseCapture();

                ink.OnStrokeCollected(mouseButtonEventArgs.MouseDevice);
            }
            else
            {
                StylusEventArgs stylusEventArgs = e as StylusEventArgs;

                ink.InkStylusUp(stylusEventArgs);
                if (ink.TouchesOver.Count() == 1)
                {
                    if (ink.AppType != AppTypeEnum.PPTAddIn)
                    {
                        ink.ReadyToGetsure = false;
                        ink.FirstTimestamp = 0;
                    }

                    ink.log.Debug("InkStylusUp ID:" + stylusEventArgs.StylusDevice.Id.ToString() + " and ink.TouchesOver.Count() == 1  and clear FirstTimestamp");
                }

                if (ink.AppType == AppTypeEnum.PPTAddIn)
                {
                    Point touchPoint = stylusEventArgs.GetPosition(ink);
                    ink.PPTModeDeviceUpEventInvoke(new Event.PPTModeDeviceUpEventArgs(stylusEventArgs.StylusDevice.Id, ink.TouchesOver.Count(), touchPoint));
                }
            }

            ink.inputObject.Remove(e.Device);
        }

        #endregion

        #region 书写加速相关

        /// <summary>
        /// 初始化书写加速
        /// </summary>
        public void InitTurboClient(MateLuncher.Data.DevServiceId src_id, MateLuncher.Data.DevServiceId dst_id)
        {
            if (src_id != null && dst_id != null)
            {
                _srcDevServiceId = src_id;
                _dstDevServiceId = dst_id;

                log.Info(
                    $"Penturbo_初始化书写加速参数:" +
                    $"_srcDevId={src_id.DEV_ID},_srcServiceId={src_id.ServiceID}," +
                    $"_dstDevId={_dstDevServiceId.DEV_ID},_dstServiceId={_dstDevServiceId.ServiceID}"
                );
            }

            InitTurboClient();

        }

        /// <summary>
        /// 初始化Turbo链接
        /// </summary>
        private void InitTurboClient()
        {
            // Runs on the thread pool and returns at once when GlobalProperty already holds a
            // client, so only one connection exists across controls. The new client is stored
            // globally before RunAsync so other controls see it, and the keepalive thread is then
            // started. Exceptions are logged and swallowed.
            Task.Run(() =>
            {
                try
                {
                    if (GlobalProperty.Instance.TcpClient != null)
                    {
                        log.Debug($"当前已连接RG-SCCS服务");
                        return;
                    }

                    IPAddress address = IPAddress.Parse("127.0.0.1");
                    tcpClient = new ALVILIAClient(address, 3012, _srcDevServiceId, _dstDevServiceId, IsUClassDotNET6);

                    // 事件绑定
                    tcpClient.ClientStateChangedEvent += TcpClient_ClientStateChangedEvent;
                    GlobalProperty.Instance.TcpClient = tcpClient;
                    bool isConnected = tcpClient.RunAsync();

                    StartTurboKeepAliveThread();
                    log.Debug($"连接RG-SCCS服务:{isConnected}");
                }
                catch (Exception ex)
                {
                    log.Error($"InitTurboClient:{ex}");
                }
            });
        }

        /// <summary>
        /// Closes and clears only the shared client. This control's own tcpClient field and its
        /// event subscriptions are left as they are.
        /// </summary>
        public void DisposeTurboClient()
        {
            if (GlobalProperty.Instance.TcpClient != null)
            {
                GlobalProperty.Instance.TcpClient.Close();
                GlobalProperty.Instance.TcpClient = null;
            }
        }

        /// <summary>
        /// Background counterpart of InitTurboClient used when EnableTurbo becomes true. It does
        /// nothing for UClass, which uses the SE route, or when a shared client already exists.
        /// Otherwise it unhooks and closes this control's previous client, and refuses to connect
        /// from a split-view control.
        /// </summary>
        private void SetPenTurboEnable()
        {
            Task.Run(() =>
            {
                try
                {
                    if (AppType == AppTypeEnum.UClass)
                    {
                        return;
                    }
                    if (GlobalProperty.Instance.TcpClient != null)
                    {
                        log.Debug($"当前已连接RG-SCCS服务");
                        return;
                    }
                    if (tcpClient != null)
                    {
                        tcpClient.JsonTypeDataEvent -= TcpClient_JsonTypeDataEvent;
                        tcpClient.ClientStateChangedEvent -= TcpClient_ClientStateChangedEvent;
                        tcpClient?.Close();
                    }
                    if (IsSplitView)
                    {
                        log.Debug($"当前不是主inkControl，不创建连接");
                        return;
                    }

                    IPAddress address = IPAddress.Parse("127.0.0.1");
                    tcpClient = new ALVILIAClient(address, 3012, _srcDevServiceId, _dstDevServiceId, IsUClassDotNET6);

                    // 事件绑定
                    tcpClient.ClientStateChangedEvent += TcpClient_ClientStateChangedEvent;
                    GlobalProperty.Instance.TcpClient = tcpClient;
                    tcpClient.RunAsync();

                    StartTurboKeepAliveThread();
                    log.Debug($"连接RG-SCCS服务");
                }
                catch (Exception ex)
                {
                    log.Error($"Penturbo_SetPenTurboEnable:{ex}");
                }
            });
        }

        private ALVILIAClient tcpClient;
        /// <summary>
        /// On Connected it subscribes to incoming JSON and starts the turbo_query retries. On
        /// DisConnected it unsubscribes and, unless SE messaging is active, marks turbo as
        /// unsupported and restores the query budget. The UI thread is used because IsSupportTurbo
        /// is a dependency property.
        /// </summary>
        private void TcpClient_ClientStateChangedEvent(ClientState state)
        {
            try
            {
                switch (state)
                {
                    case ClientState.Start:
                        break;
                    case ClientState.Connected:
                        if (tcpClient != null)
                        {
                            tcpClient.JsonTypeDataEvent += TcpClient_JsonTypeDataEvent;

                            log.Info("Penturbo_tcpClient is Connected");
                            TurboQuery();
                            
                        }
                        break;
                    case ClientState.DisConnected:
                        if (tcpClient != null)
                        {
                            Dispatcher.Invoke(() =>
                            {
                                if (_isUClassSE == false)
                                {
                                    IsSupportTurbo = false;
                                    GlobalProperty.Instance.IsSupport = false;
                                    turboQueryTimes = 3;
                                }
                                
                            });
                            
                            tcpClient.JsonTypeDataEvent -= TcpClient_JsonTypeDataEvent;

                            log.Info("Penturbo_tcpClient is DisConnected");
                        }
                        break;
                    case ClientState.Stop:
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                log.Error("TcpClient_ClientStateChangedEvent:", ex);
            }
        }

        Thread turboKeepAliveThread = null;
        public bool IsUClassDotNET6 { get; set; }

        /// <summary>
        /// Aborts this control's keepalive thread unless IsUClassDotNET6 is set, in which case the
        /// thread keeps running. The reference is cleared either way, but
        /// GlobalProperty.TurboKeepAliveThread is not touched.
        /// </summary>
        private void SetPenTurboDisable()
        {
            if (turboKeepAliveThread != null)
            {
                try
                {
                    //UClass6.0需要保持后台，程序退出才关闭
                    if (IsUClassDotNET6)
                    {
                        log.Info("SetPenTurboDisable turboKeepAliveThread UClass6.0");
                    }
                    else
                    {
                        log.Info("SetPenTurboDisable turboKeepAliveThread Abort");
                        turboKeepAliveThread.Abort();
                    }
                }
                catch (Exception ex)
                {
                    log.Error("SetPenTurboDisable:", ex);
                }

                turboKeepAliveThread = null;
            }
        }

        /// <summary>
        /// True from StartTurbo until StopTurbo. Every control's keepalive loop reads this flag
        /// across all registered controls through GlobalProperty.GetInkControls.
        /// </summary>
        internal bool isTurboStarted;

        /// <summary>
        /// Called on each stylus down outside split view. The first block only logs why turbo may
        /// not be sent. A stroke-type pen in a non-split control goes to StartTrubo. A split
        /// control also needs a connected shared client and sends with isSplit true.
        /// </summary>
        private async void StartTurbo(Point startPoint)
        {
            if (EnableTurbo)
            {
                if (TcpClient == null)
                {
                    log.Debug($"PenTurbo_TcpClient is null");
                }
                else if (!TcpClient.Connected)
                {
                    log.Debug($"PenTurbo_TcpClient is disconnect");
                }

                if (GlobalProperty.Instance.TcpClient == null)
                {
                    log.Debug($"GlobalProperty.Instance.TcpClient is null");
                }
                else if (!GlobalProperty.Instance.TcpClient.Connected)
                {
                    log.Debug($"GlobalProperty.Instance.TcpClient is disconnect");
                }
            }

            // The flag is set before the send conditions are checked, so the keepalive loop treats
            // turbo as active even when no turbo_start was sent.
            isTurboStarted = true;
            if (EnableTurbo && _isSendPenTurbo && (IsSupportTurbo || GlobalProperty.Instance.IsSupport) && !IsSplitView &&
                (DefaultDrawingAttributes.PenType == PenType.Stroke || DefaultDrawingAttributes.PenType == PenType.DoubleHeadLine
                || DefaultDrawingAttributes.PenType == PenType.WaterBrush || DefaultDrawingAttributes.PenType == PenType.StrokePlusLine))
            {
                await StartTrubo(startPoint);
            }
            else if (EnableTurbo && _isSendPenTurbo && (IsSupportTurbo || GlobalProperty.Instance.IsSupport) &&
                GlobalProperty.Instance.TcpClient != null &&
                GlobalProperty.Instance.TcpClient.Connected && IsSplitView &&
                (DefaultDrawingAttributes.PenType == PenType.Stroke || DefaultDrawingAttributes.PenType == PenType.DoubleHeadLine
                || DefaultDrawingAttributes.PenType == PenType.WaterBrush || DefaultDrawingAttributes.PenType == PenType.StrokePlusLine))
            {
                await StartTrubo(startPoint, true);
            }
        }

        /// <summary>
        /// 开始加速绘制
        /// </summary>
        /// <param name="startPoint">起始点</param>
        /// <param name="isSplit">是否是拆分模式</param>
        /// <returns></returns>
        private async Task StartTrubo(Point startPoint, bool isSplit = false)
        {
            log.Debug($"StartTrubo:isSplit={isSplit}...");
            Point size = PointToScreen(new Point(this.ActualWidth, this.ActualHeight));
            //当前2倍缩放下分辨率
            SizeF scalSize = DpiUtil.ScaleSizeBy1080p;
            //显示器当前分辨率
            SizeF screenSize = DpiUtil.ScreenSize;

            //笔宽缩放
            double widthScale = Math.Round(1920 / DpiUtil.BaseSize.Width, 5);
            double width = Math.Round(DefaultDrawingAttributes.Width * widthScale, 5);

            // 获取屏幕缩放
            int dpi = DpiUtil.DPI;
            // Example: 192 dpi gives 2.0. Multiplying by ScaleSizeBy1080p turns screen pixels into
            // base units.
            double scalDpi = dpi / 96.0;
            // 换算基础分辨率（8K4K）缩放
            double scalx = scalSize.Width * scalDpi;
            double scaly = scalSize.Height * scalDpi;
            //笔迹起始点 基础分辨率
            Point point = this.PointToScreen(startPoint);
            // Example: a screen point X of 1000 with scalx 2 is sent as 500. The window origin and
            // far corner are converted the same way, so WindowW and WindowH are the converted
            // right and bottom edges in screen coordinates, not widths.
            point = new Point(Math.Round(point.X / scalx, 5), Math.Round(point.Y / scaly, 5));
            Point leftTop = this.PointToScreen(new Point(0, 0));
            leftTop = new Point(Math.Round(leftTop.X / scalx, 5), Math.Round(leftTop.Y / scaly, 5));
            size = new Point(Math.Round(size.X / scalx, 5), Math.Round(size.Y / scaly, 5));
            TurboStartModel model = new TurboStartModel();
            model.Color = DefaultDrawingAttributes.Color.ToString();
            model.Size = width;
            model.StartX = point.X;
            model.StartY = point.Y;
            model.StylusType = (int)DefaultDrawingAttributes.PenType;
            model.WindowX = leftTop.X;
            model.WindowY = leftTop.Y;
            model.WindowW = size.X;
            model.WindowH = size.Y;
            model.ScreenW = screenSize.Width;
            model.ScreenH = screenSize.Height;
            model.FingerCount = this.PenMaxCount;
            model.RegionId = this.RegionId;

            ProtocolJsonData<object> jsonData = new ProtocolJsonData<object>
            {
                Id = RGCommon.Id++,
                Cmd = CmdDataType.turbo_start,
                Params = model
            };
            string json = jsonData.ToString();
            // The serial flag is set by a TCP turbo_query reply, so a direct send requires that
            // reply. The else branch lets a secondary control of a non-UClass app reuse the shared
            // connection.
            if (_isTcpConnected && _isOnSerial)
            {   
                await TcpClient.SendJson(0, _dstDevServiceId, json);
                log.Debug($"PenTurbo_start turbo :" + json);
            }
            else if (IsNotMainInk && AppType != AppTypeEnum.UClass && GlobalProperty.Instance.TcpClient != null &&
                GlobalProperty.Instance.TcpClient.Connected)
            {   
                await GlobalProperty.Instance.TcpClient.SendJson(0, _dstDevServiceId, json);
                log.Debug($"SplitView：PenTurbo_start turbo :" + json);
            }

            if (_isSendByUClassSE)
            {
                SendPenTurboMsgToUClass(CmdDataType.turbo_start.ToString(), jsonData);
                log.Debug($"PenTurbo_SE_start turbo:" + json);
            }

        }

        ///<summary>
        ///函数介绍:停止加速
        ///</summary>
        ///<param name="force">是否强制清除</param>
        ///<param name="isDeactive">是否因窗口失去焦点</param>
        public async void StopTurbo(bool force = false, bool isDeactive = false)
        {
            isTurboStarted = false;
            await SendStopTurbo(IsSplitView ? GlobalProperty.Instance.TcpClient : TcpClient, force, isDeactive);
        }

        private async Task SendStopTurbo(ALVILIAClient alviLiaClient, bool force, bool isDeactive = false)
        {
            // A stop is sent only when turbo is enabled and supported and either the given client
            // is connected or the SE route applies.
            if (EnableTurbo && ((alviLiaClient != null && alviLiaClient.Connected) || _isSendByUClassSE) && (IsSupportTurbo || GlobalProperty.Instance.IsSupport))
            {
                Dictionary<string, object> param;
                // Example: StopTurbo(true, true) from window deactivation sends {force_clear:
                // true} alone. A normal stop in region 1 sends {force_clear: false, regionID: 1}.
                if (isDeactive)
                    param = new Dictionary<string, object>
                    {
                        { "force_clear", force }
                    };
                else
                    param = new Dictionary<string, object>
                    {
                        { "force_clear", force },
                        { "regionID", RegionId }
                    };

                ProtocolJsonData<object> jsonData = new ProtocolJsonData<object>
                {
                    Id = RGCommon.Id++,
                    Cmd = CmdDataType.turbo_stop,
                    Params = param
                };

                string json = jsonData.ToString();
                if (alviLiaClient != null && alviLiaClient.Connected && _isOnSerial)
                {
                    await alviLiaClient.SendJson(0, _dstDevServiceId, json);
                    log.Debug($"PenTurbo_stop turbo:" + json);
                }
                
                if (_isSendByUClassSE)
                {
                    SendPenTurboMsgToUClass(CmdDataType.turbo_stop.ToString(), jsonData);
                    log.Debug($"PenTurbo_SE_stop turbo:" + json);
                }
            }
        }

        /// <summary>
        /// Starts at most one keepalive thread for the whole app. If none is alive it waits 500 ms,
        /// so a control that initialises at the same moment can win, then returns when one now
        /// exists. The thread sends turbo_keepalive every 3000 ms while _isSendPenTurbo holds and
        /// any relevant control has turbo started.
        /// </summary>
        private async void StartTurboKeepAliveThread()
        {
            if (GlobalProperty.Instance.TurboKeepAliveThread?.IsAlive != true)
            {
                //额外等待一段时间，有可能有其他控件初始化的快
                await Task.Delay(500);
            }
            if (GlobalProperty.Instance.TurboKeepAliveThread?.IsAlive == true) return;

            log.Debug("_isSendPenTurbo:" + _isSendPenTurbo.ToString());
            turboKeepAliveThread = new Thread(() =>
                {
                    while (_isSendPenTurbo)
                    {
                        try
                        {
                            if (AppType == AppTypeEnum.UClass)
                            {
                                // For UClass, any control with turbo started keeps the session
                                // alive. Other apps count this control only when it is not split,
                                // plus any split control that has started turbo.
                                var inkControlInfo = GlobalProperty.Instance.GetInkControls().Any(p => p.isTurboStarted);
                                if (isTurboStarted|| inkControlInfo)
                                {
                                    SendTurboKeepAlive();
                                } 
                            }
                            else
                            {
                                //当非UClass的其他应用时，判断是否有中控的加速
                                var inkControlInfo = GlobalProperty.Instance.GetInkControls().Any(p => p.IsSplitView && p.isTurboStarted);
                                if ((isTurboStarted && !IsSplitView)||inkControlInfo)
                                {
                                    SendTurboKeepAlive();
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            log.Error("turboKeepAliveThread:", ex);
                        }

                        //发送keepalive间隔
                        Thread.Sleep(3000);
                    }
                });
            // A background thread does not keep the process alive, and it is published globally so
            // later calls find it through the IsAlive check.
            turboKeepAliveThread.IsBackground = true;
            turboKeepAliveThread.Start();

            // 程序全局只有一个线程
            GlobalProperty.Instance.TurboKeepAliveThread = turboKeepAliveThread;
        }

        /// <summary>
        /// Sends a turbo_keepalive carrying BasicUtil.GetTickTimes over the direct serial path
        /// and/or the SE event, and only logs when turbo sending is not possible.
        /// </summary>
        private async void SendTurboKeepAlive()
        {
            if (_isSendPenTurbo)
            {
                log.Debug("PenTurbo_send keepalive");

                ProtocolJsonData<KeepliveModel> jsonData = new ProtocolJsonData<KeepliveModel>
                {
                    Id = RGCommon.Id++,
                    Cmd = CmdDataType.turbo_keepalive,
                    Params = new KeepliveModel { time = BasicUtil.GetTickTimes() }
                };

                string json = jsonData.ToString();
                if (_isTcpConnected && _isOnSerial)
                {
                    await TcpClient.SendJson(0, _dstDevServiceId, json);
                    log.Debug($"PenTurbo_keepalive:" + json);
                }

                if (_isSendByUClassSE)
                {
                    SendPenTurboMsgToUClass(CmdDataType.turbo_keepalive.ToString(), jsonData);
                    log.Debug($"PenTurbo_SE_keepalive:" + json);
                }
            }
            else
            {
                log.Debug("PenTurbo_keepalive error.");
            }
        }

        /// <summary>
        /// Asks the peer whether it supports turbo. Split-view controls never ask, and neither do
        /// non-UClass apps while SE messaging is active. Each round sends one turbo_query over TCP
        /// and/or SE and then sleeps 3 s on a pool thread, and the loop ends early once
        /// IsSupportTurbo becomes true.
        /// </summary>
        private void TurboQuery()
        {
            if (IsSplitView)
            {
                return;
            }

            if (_isUClassSE == true && AppType != AppTypeEnum.UClass)
            {
                //非UClass应用不创建TURBO_QUERY消息
                return;
            }

            if (_isSendPenTurbo)
            {   
                Task.Run(async () =>
                {
                    // Example: with turboQueryTimes at 3 and no reply, queries go out at roughly 0
                    // s, 3 s and 6 s. The loop stops after the third, leaving the counter at 0
                    // until something resets it.
                    while (turboQueryTimes > 0)
                    {
                        bool isSupportTurbo = Dispatcher.Invoke(() => { return IsSupportTurbo; });
                        if (!isSupportTurbo)
                        {
                            Dictionary<string, object> dictionary = new Dictionary<string, object>
                            {
                                { "version", InkConstants.Version },
                            };
                            if (AppType == AppTypeEnum.UClass)
                                dictionary = new Dictionary<string, object>
                                {
                                    { "version", InkConstants.Version },
                                    { "limitedRange", IsLimitedRange },
                                };
                            ProtocolJsonData<object> jsonData = new ProtocolJsonData<object>
                            {
                                Id = RGCommon.Id++,
                                Cmd = CmdDataType.turbo_query,
                                Params = dictionary
                            };

                            string json = jsonData.ToString();
                            turboQueryTimes--;
                            if (_isTcpConnected)
                            {
                                //发送命令询问当前设备是否支持书写加速
                                await TcpClient.SendJson(0, _dstDevServiceId, json);
                                log.Debug($"PenTurbo_query:{json} 剩余重试次数：{turboQueryTimes}");
                            }

                            if (_isSendByUClassSE)
                            {
                                SendPenTurboMsgToUClass(CmdDataType.turbo_query.ToString(), jsonData);
                                log.Debug($"PenTurbo_SE_query:{json} 剩余重试次数：{turboQueryTimes}");
                            }
                            Thread.Sleep(3000);
                        }
                        else
                        {
                            return;
                        }
                    }
                });
            }
            else
            {
                log.Error("PenTurbo_query error.");
            }
        }

        /// <summary>
        /// Handles peer JSON from the TCP client. A turbo_query reply enables support and the
        /// serial flag and starts keepalives, then reads the opsh height and the finger count and
        /// version. A turbo_stop_line clears all in-progress ink without a forced stop.
        /// </summary>
        private void TcpClient_JsonTypeDataEvent(ALVILIAClient tcpClient, JsonTypeData json)
        {
            if (json.JsonData.Cmd == CmdDataType.turbo_query)
            {
                log.Info("PenTurbo_当前支持书写加速");
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsSupportTurbo = true;

                    GlobalProperty.Instance.IsOnSerial = true;
                    GlobalProperty.Instance.IsSupport = true;

                    StartTurboKeepAliveThread();

                    ////Android 平板 隐藏状态栏
                    Dictionary<string, object> dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(json.JsonData.Params?.ToString() ?? "");
                    // The offset is reset to zero first, and is only set when opsh parses to a
                    // height larger than the screen height. Example: opsh 1200 on a 1080-high
                    // screen gives an offset of (0.3, 0.1). A missing or non-numeric value leaves
                    // it at zero.
                    string opsh = dictionary.GetValue("opsh")?.ToString() ?? "";

                    int opshHeight = 0;
                    InkConstants.AndroidOffset = new Size(0, 0);
                    if (int.TryParse(opsh, out opshHeight))
                    {
                        if (opshHeight > DpiUtil.ScreenSize.Height)
                        {
                            //0.3 如果父亲窗口是全屏的话，Ink画板的Margin为（421， 90， 421， 90）
                            //如果父亲窗口是500而的话， Ink画板的Margin为（x, y ,z, 0）就是没有偏移量
                            InkConstants.AndroidOffset = new Size(0.3, 0.1);
                        }
                    }
                    try
                    {
                        TurboQueryModel turboQueryModel = JsonConvert.DeserializeObject<TurboQueryModel>(json.JsonData.Params.ToString());
                        if (turboQueryModel != null)
                        {
                            log.Info($"PenTurbo_fingerCount:{turboQueryModel.FingerCount},AndrVersion:{turboQueryModel.Version}");
                            // A reported finger count of 10 or more enables multi-finger turbo.
                            // Lower counts leave the property unchanged, and this code never sets
                            // it back to false.
                            if (turboQueryModel.FingerCount >= 10)
                            {
                                IsSupportMultiTurbo = true;
                            }

                            AndrVersionGetted?.Invoke(turboQueryModel.Version);

                            androidVersion = turboQueryModel.Version;
                            GlobalProperty.Instance.AndroidVertion = turboQueryModel.Version;
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("check turbo_query response:", ex);
                    }
                });
            }
            else if (json.JsonData.Cmd == CmdDataType.turbo_stop_line)
            {
                log.Debug("PenTurbo_JsonData:turbo_stop_line");
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ResetInk(false);
                });
            }

            log.Debug($"PenTurbo_JsonData:{json.Json}");
        }
        #endregion


        #region 外部方法

        /// <summary>
        /// 设置笔的属性
        /// </summary>
        /// <param name="penDrawingAttributes">笔的属性</param>
        public void SetAttribute(PenDrawingAttributes penDrawingAttributes)
        {
            if (penDrawingAttributes != null && DynamicRenderer != null)
            {
                DynamicRenderer.DrawingAttributes = penDrawingAttributes;
            }
        }

        /// <summary>
        /// 释放所有信息
        /// </summary>
        public void ReleaseAll()
        {
            // Does nothing unless a device is tracked. Otherwise it drops that device's stroke,
            // clears live ink and ends gesture mode.
            if (driveID == null) return;

            inputObject.Remove(driveID);
            DynamicRenderer.Reset();
            ReadyToGetsure = false;
            FirstTimestamp = 0;
        }

        /// <summary>
        /// Asks the peer to clear its turbo ink over the serial TCP path and/or the SE route. The
        /// message carries null params.
        /// </summary>
        public async void SendTurboClear()
        {
            if (_isSendPenTurbo)
            {
                ProtocolJsonData<object> jsonData = new ProtocolJsonData<object>
                {
                    Id = RGCommon.Id++,
                    Cmd = CmdDataType.turbo_clear,
                    Params = null
                };

                string json = jsonData.ToString();
                if (_isTcpConnected && _isOnSerial)
                {
                    await TcpClient.SendJson(0, _dstDevServiceId, json);
                    log.Debug($"PenTurbo_clear:" + json);
                }
                if (_isSendByUClassSE)
                {
                    SendPenTurboMsgToUClass(CmdDataType.turbo_clear.ToString(), jsonData);
                    log.Debug($"PenTurbo_SE_clear:" + json);
                }
                
            }
        }

        /// <summary>
        /// Tells the peer the layout mode, 2 for split and 1 otherwise, over TCP only. Nothing is
        /// sent when disconnected.
        /// </summary>
        public async void SendIsSplit(bool isSplitView)
        {
            if (_isTcpConnected)
            {
                ProtocolJsonData<object> jsonData = new ProtocolJsonData<object>
                {
                    Id = RGCommon.Id++,
                    Cmd = CmdDataType.mode_change,
                    Params = isSplitView ? 2 : 1,
                };

                string json = jsonData.ToString();
                await TcpClient.SendJson(0, _dstDevServiceId, json);
                log.Debug($"SendIsSplit:" + json);
            }
        }

        /// <summary>
        /// Sends the new stylus type over TCP only. The SE route is not used here.
        /// </summary>
        public async void ChangeTurboStylusType(int stylusType)
        {
            if (EnableTurbo
                && TcpClient != null
                && TcpClient.Connected)
            {
                Dictionary<string, object> keyValues = new Dictionary<string, object>
                {
                    { "stylusType", stylusType },
                };

                ProtocolJsonData<object> jsonData = new ProtocolJsonData<object>
                {
                    Id = RGCommon.Id++,
                    Cmd = CmdDataType.turbo_stylusType,
                    Params = keyValues,
                };

                string json = jsonData.ToString();
                await TcpClient.SendJson(0, _dstDevServiceId, json);
                log.Debug($"PenTurbo_change turbo stylus type:" + json);
            }
        }

        /// <summary>
        /// ResetInk sends a stop only when strokes were in progress. The non-forced StopTurbo that
        /// follows is sent regardless of that.
        /// </summary>
        public void ResetInkByTouchUp()
        {
            ResetInk(false);
            StopTurbo();
        }
        ///<summary>
        ///函数介绍:重置笔迹画板
        ///</summary>
        public void ResetInk(bool force = false)
        {
            if (inputObject.Count > 0)
            {
                StopTurbo(force);
            }
            inputObject.Clear();
            DynamicRenderer.Reset();
            timer?.Stop();
            timer = null;
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
            }

            if (IsStylusCaptured)
            {
                ReleaseStylusCapture();
            }
        }

        #region 释放资源
        /// <summary>
        /// Stops this control's keepalive thread as SetPenTurboDisable does, then unregisters the
        /// control and clears its dependency-property values.
        /// </summary>
        private void InkControl_Unloaded(object sender, RoutedEventArgs e)
        {
            log.Info("InkControl_Unloaded...");
            if (turboKeepAliveThread != null)
            {
                try
                {
                    //UClass6.0需要保持后台，程序退出才关闭
                    if (IsUClassDotNET6)
                    {
                        log.Info("InkControl_Unloaded turboKeepAliveThread UClass6.0");
                    }
                    else
                    {
                        log.Info("InkControl_Unloaded turboKeepAliveThread Abort");
                        turboKeepAliveThread.Abort();
                    }
                }
                catch (Exception ex)
                {
                    log.Error("PenTurbo_Unloaded:", ex);
                }

                turboKeepAliveThread = null;
            }

            DisposeControlInfo();
        }

        /// <summary>
        /// 清理笔迹信息
        /// </summary>
        private void DisposeControlInfo()
        {
            log.Info("DisposeControlInfo...");
            try
            {
                GlobalProperty.Instance.RemoveInputObjs(this);
                GlobalProperty.Instance.RemoveInkPre(this);
                GlobalProperty.Instance.RemoveStrokeInfo(DynamicRenderer);
                //清理绑定
                ClearValue(EnableGestureProperty);
                ClearValue(EnableTurboProperty);
                ClearValue(IsSupportTurboProperty);
                ClearValue(StartSmartPenModeProperty);
                ClearValue(SmartPenRegionTimeProperty);
                ClearValue(InkAnalyzerThresholdProperty);
                ClearValue(TurboPortNameProperty);
                ClearValue(IsEraserModeProperty);
                ClearValue(PenMaxCountProperty);
            }
            catch (Exception ex)
            {
                log.Error("DisposeControlInfo:", ex);
            }
        }
        #endregion

        #endregion

        #region 加速区域

        /// <summary>
        /// 设置单一区域
        /// </summary>
        public void SetSingleTurboRegion(int width, int height, int left, int top)
        {
            if (EnableTurbo)
            {
                IsSingleTurboRegion = true;
                RegionId = 1;
                log.Info($"设置加速区域...");

                double scalx = System.Math.Round(1920 / DpiUtil.BaseSize.Width, 5);
                double scaly = System.Math.Round(1080 / DpiUtil.BaseSize.Height, 5);
                log.Info($"PenTurbo_set turbo region: scalx = {scalx}");
                var model = new TurboRegionModel();
                model.RegionID = 1;
                model.Left = (int)(left * scalx);
                model.Right = (int)((left + width) * scalx);
                model.Top = (int)(top * scaly);
                model.Bottom = (int)((top + height) * scaly);
                _uclassTurboRegion = model;
            }
            if (EnableTurbo && IsSupportTurbo && (DefaultDrawingAttributes.PenType == PenType.Stroke || DefaultDrawingAttributes.PenType == PenType.DoubleHeadLine
                || DefaultDrawingAttributes.PenType == PenType.WaterBrush || DefaultDrawingAttributes.PenType == PenType.StrokePlusLine))
            {
                Task.Run(async () => {

                    try
                    {
                        // Waits up to 10 × 50 ms = 500 ms for a send route to appear, then tries
                        // anyway and only logs if none did.
                        int count = 0;
                        if (!_isSendPenTurbo)
                        {
                            while (count < 10)
                            {
                                await Task.Delay(50);
                                if (_isSendPenTurbo)
                                {
                                    break;
                                }

                                count++;
                            }
                        }

                        if (!_isSendPenTurbo)
                        {
                            log.Info($"SetSingleTurboRegion: _isSendPenTurbo is false...");
                        }

                        List<TurboRegionModel> turboRegionModels = new List<TurboRegionModel>();
                        turboRegionModels.Add(_uclassTurboRegion);
                        Dictionary<string, object> regions = new Dictionary<string, object>
                    {
                        { "regions",turboRegionModels}
                    };

                        var json = new ProtocolJsonData<object>
                        {
                            Id = RGCommon.Id++,
                            Cmd = CmdDataType.turbo_region,
                            Params = regions
                        };

                        string result = json.ToString();
                        if (_isSendByUClassSE)
                        {
                            log.Info($"PenTurbo_SE_set turbo region: " + result);
                            SendPenTurboMsgToUClass(CmdDataType.turbo_region.ToString(), json);
                        }
                        if (_isTcpConnected && _isOnSerial)
                        {
                            log.Info($"PenTurbo_set turbo region:" + result);
                            await TcpClient.SendJson(0, _dstDevServiceId, result);
                            log.Info($"PenTurbo_set turbo region success:" + result);
                        }
                        else
                        {
                            // When the direct path was not ready, a further wait of up to 500 ms
                            // for the TCP connection follows. The region is sent only if the
                            // serial flag is then also set, and otherwise it is silently not sent
                            // over TCP.
                            count = 0;
                            if (!_isTcpConnected)
                            {
                                while (count < 10)
                                {
                                    await Task.Delay(50);
                                    if (_isTcpConnected)
                                    {
                                        break;
                                    }
                                    count++;
                                }
                            }

                            if (_isTcpConnected && _isOnSerial)
                            {
                                log.Info($"PenTurbo_set turbo region:" + result);
                                await TcpClient.SendJson(0, _dstDevServiceId, result);
                                log.Info($"PenTurbo_set turbo region success:" + result);
                            }

                        }
                        _isInitedSingleTurboRegion = true;
                    }
                    catch (Exception ex)
                    {
                        log.Error("SetSingleTurboRegion:", ex);
                    }

                });
            }
        }

        /// <summary>
        /// Re-sends a stored region in the background. A null region or a RegionID of 0 or less is
        /// only logged and not sent. RegionId becomes 1 only when the region is valid.
        /// </summary>
        public void RefreshSingleTurboRegion(TurboRegionModel region)
        {
            if (EnableTurbo && _isSendPenTurbo && IsSupportTurbo && (DefaultDrawingAttributes.PenType == PenType.Stroke || DefaultDrawingAttributes.PenType == PenType.DoubleHeadLine
                || DefaultDrawingAttributes.PenType == PenType.WaterBrush || DefaultDrawingAttributes.PenType == PenType.StrokePlusLine))
            {
                Task.Run(async () => {

                    try
                    {
                        log.Info($"重新设置书写区域...");
                        if (region == null || region.RegionID <= 0)
                        {
                            log.Info($"重新设置书写区域: region is error...");
                            return;
                        }
                        RegionId = 1;
                        List<TurboRegionModel> turboRegionModels = new List<TurboRegionModel>();
                        turboRegionModels.Add(region);
                        Dictionary<string, object> regions = new Dictionary<string, object>
                    {
                        { "regions",turboRegionModels}
                    };

                        var json = new ProtocolJsonData<object>
                        {
                            Id = RGCommon.Id++,
                            Cmd = CmdDataType.turbo_region,
                            Params = regions
                        };

                        string result = json.ToString();

                        if (_isTcpConnected && _isOnSerial)
                        {
                            log.Info($"PenTurbo_set turbo region: " + result);
                            await TcpClient.SendJson(0, _dstDevServiceId, result);
                            log.Info($"PenTurbo_set turbo region success:" + result);
                        }
                        if (_isSendByUClassSE)
                        {   
                            log.Info($"PenTurbo_SE_set turbo region: " + result);
                            SendPenTurboMsgToUClass(CmdDataType.turbo_region.ToString(), json);
                        }
                    }
                    catch (Exception ex)
                    {

                        log.Error("RefreshSingleTurboRegion:", ex);
                    }

                });
            }
        }

        /// <summary>
        /// 设置全屏加速区域
        /// </summary>
        public void SetFullScreenTurboRegion()
        {
            if (EnableTurbo && _isSendPenTurbo && IsSupportTurbo && (DefaultDrawingAttributes.PenType == PenType.Stroke || DefaultDrawingAttributes.PenType == PenType.DoubleHeadLine
                || DefaultDrawingAttributes.PenType == PenType.WaterBrush || DefaultDrawingAttributes.PenType == PenType.StrokePlusLine))
            {
                Task.Run(async () =>
                {
                    try
                    {
                        log.Info($"设置默认全屏加速区域...");
                        var region = new MateLuncher.Data.Screen.TurboRegionModel();
                        region.RegionID = 0;
                        region.Left = 0;
                        region.Right = 1920;
                        region.Top = 0;
                        region.Bottom = 1080;
                        List<MateLuncher.Data.Screen.TurboRegionModel> turboRegionModels = new List<MateLuncher.Data.Screen.TurboRegionModel>();
                        turboRegionModels.Add(region);
                        Dictionary<string, object> regions = new Dictionary<string, object>
                    {
                        { "regions",turboRegionModels}
                    };

                        var json = new ProtocolJsonData<object>
                        {
                            Id = RGCommon.Id++,
                            Cmd = CmdDataType.turbo_region,
                            Params = regions
                        };

                        RegionId = 0;

                        string result = json.ToString();
                        if (_isTcpConnected && _isOnSerial)
                        {
                            log.Info($"PenTurbo_set turbo region: " + result);
                            await TcpClient.SendJson(0, _dstDevServiceId, result);
                            log.Info($"PenTurbo_set turbo region success:" + result);
                        }
                        if (_isSendByUClassSE)
                        {
                            log.Info($"PenTurbo_SE_set turbo region: " + result);
                            SendPenTurboMsgToUClass(CmdDataType.turbo_region.ToString(), json);
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("SetFullScreenTurboRegion:", ex);
                    }

                });
            }
        }
        #endregion

        #region 内部方法
        /// <summary>
        /// Turns a device's finished point list into a committed stroke. Points come from this
        /// control's dictionary, or from dic belonging to another control in split view. A
        /// registered plug-in object turns a stationary stroke into a click instead of ink.
        /// Split-view strokes go to the owning control's presenter, and StrokeCollected is raised
        /// with that owner as sender.
        /// </summary>
        private void OnStrokeCollected(InputDevice inputDevice, Dictionary<InputDevice, StylusPointCollection> dic = null)
        {
            try
            {
                // During shape recognition nothing is committed and the device's points stay in
                // inputObject. ClearSmartPenMode removes them when recognition ends.
                if (isInShapeRecognition)
                {
                    return;
                }

                StylusPointCollection stylusPoints = null;
                InkControl ink = null;

                lock (inputObject)
                {
                    inputObject.TryGetValue(inputDevice, out stylusPoints);
                    inputObject.Remove(inputDevice);
                }

                if (dic != null && stylusPoints == null)
                {
                    lock (dic)
                    {
                        ink = GlobalProperty.Instance.GetInkControl(dic);
                        dic.TryGetValue(inputDevice, out stylusPoints);
                        dic.Remove(inputDevice);
                    }
                }

                if (stylusPoints != null)
                {
                    // Same stationary test as the gesture check. Example: 5 points where the end
                    // is 4 units from the start and no interior point is more than 15 away count
                    // as a click, which raises StylusPluginObjectEvent and discards the stroke.
                    // Any travel clears StylusPlugInObject and the stroke is kept.
                    if (InkConstants.StylusPlugInObject != null)
                    {
                        bool isUnOffset = false;
                        if (GetDistance(stylusPoints[0].ToPoint(), stylusPoints[stylusPoints.Count - 1].ToPoint()) < maxDistance)
                        {
                            if (stylusPoints.Count > 3)
                            {
                                var pointFirstPoint = stylusPoints[0].ToPoint();
                                for (int j = 1; j < stylusPoints.Count - 2; j++)
                                {
                                    Point pointPre = stylusPoints[j].ToPoint();
                                    if (GetDistance(pointFirstPoint, pointPre) > maxDistance)
                                    {
                                        isUnOffset = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                isUnOffset = false;
                            }
                        }
                        else
                        {
                            isUnOffset = true;
                        }

                        if (!isUnOffset)
                        {
                            OnStylusPluginObjectClicked(new Event.StylusPluginObjectEventArgs());
                            stylusPoints = null;
                            return;
                        }
                        else
                        {
                            InkConstants.StylusPlugInObject = null;
                        }
                    }

                    // A clone is attached so that later pen changes on DefaultDrawingAttributes do
                    // not alter this stroke.
                    var csStroke = new CsStroke(stylusPoints)
                    {
                        DrawingAttributes = (PenDrawingAttributes)DefaultDrawingAttributes.Clone()
                    };

                    if (!IsSplitView)
                    {
                        ip.Strokes.Add(csStroke);
                    }
                    else
                    {
                        if (ink != null)
                        {
                            var inkPre = GlobalProperty.Instance.GetInkPre(ink);
                            inkPre.Strokes.Add(csStroke);
                        }
                    }

                    stylusPoints = null;

                    InkCanvasStrokeCollectedEventArgs inkCanvasStrokeCollectedEventArgs = new InkCanvasStrokeCollectedEventArgs(csStroke);
                    OnStrokeCollected(inkCanvasStrokeCollectedEventArgs, ink);
                }

                // Stylus capture is released once no stylus is active or no strokes remain in
                // progress. Strokes still running from other devices otherwise keep the capture.
                if (Stylus.CurrentStylusDevice == null
                    || inputObject.Count() < 1)
                {
                    log.Debug($"OnStrokeCollected ReleaseCapture:" + Stylus.Captured);
                    Stylus.Capture(null);
                }
            }
            finally
            {
            }
        }

        /// <summary>
        /// Begins a mouse stroke with its first point. A leftover list for the same device is
        /// replaced rather than extended, so an up that was never handled cannot join two strokes.
        /// </summary>
        private void CreateStroke(InputDevice inputDevice, StylusPoint newStylusPoint)
        {
            lock (inputObject)
            {
                StylusPointCollection stylusPoints = null;
                // 查询当前设备之前捕获的笔画
                inputObject.TryGetValue(inputDevice, out stylusPoints);

                if (stylusPoints == null)
                {
                    // 如果未捕获
                    stylusPoints = new StylusPointCollection();
                    inputObject.Add(inputDevice, stylusPoints);
                }
                else
                {
                    log.Error("CreateStroke stylusPoints is Not NUll");
                    stylusPoints = new StylusPointCollection();
                    inputObject[inputDevice] = stylusPoints;
                }
                stylusPoints.Add(newStylusPoint);
            }
        }

        /// <summary>
        /// A move with no stroke begun, such as after a right press, is ignored. Added points are
        /// offset and rounded like stylus points, but the first point from CreateStroke is stored
        /// as given.
        /// </summary>
        private void AddStrokes(InputDevice inputDevice, StylusPoint newStylusPoint)
        {
            lock (inputObject)
            {
                StylusPointCollection stylusPoints = null;
                // 查询当前设备之前捕获的笔画
                inputObject.TryGetValue(inputDevice, out stylusPoints);

                if (stylusPoints == null)
                {
                    return;
                }

                StylusPoint stylusPoint = new StylusPoint(Math.Round(newStylusPoint.X + offsetX, 2), Math.Round(newStylusPoint.Y + offsetY, 2));
                stylusPoints.Add(stylusPoint);
            }
        }

        /// <summary>
        /// Commits a stylus stroke on lift and decides whether to stop turbo. When this control
        /// holds no points for the device in split view, the stroke is looked up by stylus id
        /// across registered controls and committed from there.
        /// </summary>
        private void InkStylusUp(StylusEventArgs e)
        {
            StylusPointCollection stylusPoints = null;
            inputObject.TryGetValue(e.StylusDevice, out stylusPoints);

            log.Debug($"InkStylusUp ID:{e.StylusDevice.Id}");

            if (stylusPoints == null)
            {
                if (IsSplitView)//兼容Uclass的屏幕投影副屏幕逻辑
                {
                    var stylusDeviceValue = new KeyValuePair<InputDevice, StylusPointCollection>();
                    Dictionary<InputDevice, StylusPointCollection> dic = null;

                    var result = GlobalProperty.Instance.GetInpuDevice(e.StylusDevice.Id, out stylusDeviceValue, out dic);
                    if (!result)
                    {
                        log.Debug($"获取另一个inputDevice为空");
                        return;
                    }
                    if (dic == null)
                    {
                        return;
                    }

                    OnStrokeCollected(stylusDeviceValue.Key as StylusDevice, dic);
                    GlobalProperty.Instance.RemoveInfo(e.StylusDevice.Id, true);
                }
                else
                {
                    log.Debug($"stylusPoints is Null");
                }
                return;
            }

            StylusPointCollection PenStylusPoints = e.GetStylusPoints(this, stylusPoints.Description);


            stylusPoints.Add(PenStylusPoints);

            // ClearSmartPenMode returns false both when recognition was off and when it has just
            // ended recognition for this device. In the second case it has already removed the
            // points, so OnStrokeCollected finds nothing and the recognised shape is not also kept
            // as ink. It returns true when recognition is active but not ended here.
            if (!ClearSmartPenMode(e.StylusDevice))
            {
                OnStrokeCollected(e.StylusDevice);
            }

            // UClass stops turbo only when TouchesOver reports one touch. Other apps stop on every
            // lift outside split view, and split view returns before the multi-pen reset below.
            if (AppType == AppTypeEnum.UClass)
            {
                if (TouchesOver.Count() == 1)
                {
                    StopTurbo();

                }
            }
            else
            {
                if (!IsSplitView)
                {
                    StopTurbo();
                }
                else
                {
                    return;
                }
            }

            // With several pens allowed, the surface is reset after the last active stroke ends,
            // unless smart-pen mode is on.
            if (PenMaxCount > 1 && inputObject.Count == 0 && !OnSmartPenMode)
            {
                ResetInkByTouchUp();
            }

        }
        ///<summary>
        ///函数介绍:StylusDown
        ///</summary>
        ///<param name="e">笔事件参数</param>
        private void InkStylusDown(StylusEventArgs e)
        {
            lock (inputObject)
            {
                //捕获点击
                if (!IsSplitView)
                {
                    Stylus.Capture(this);
                }
                
                StylusPointCollection stylusPoints = null;

                //查询绘制笔迹点
                log.Debug($"InkStylusDown ID:{e.StylusDevice.Id}");
                inputObject.TryGetValue(e.StylusDevice, out stylusPoints);

                if (stylusPoints == null)
                {
                    // 如果未捕获
                    if (inputObject.Count() >= DefaultDrawingAttributes.PenCount)
                    {
                        log.Debug($"InkStylusDown inputObject.Count({inputObject.Count}) >= DefaultDrawingAttributes.PenCount ({DefaultDrawingAttributes.PenCount})");
                        if (inputObject.Keys.First() is StylusDevice)
                        {
                            log.DebugFormat($"Already has StylusID :{(inputObject.Keys.First() as StylusDevice).Id}");
                            return;
                        }
                        else
                        {
                            log.DebugFormat($"Already has StylusType :{inputObject.Keys.First()}");
                            inputObject.Clear();

                        }
                    }

                    stylusPoints = new StylusPointCollection();
                    inputObject.Add(e.StylusDevice, stylusPoints);
                    //设备按下(记录手动笔迹开始时间)
                    TimerStatusChange(e.StylusDevice, DeviceStatusChangeEnum.StylusDown, e);
                }

                // 取得点并缓存
                StylusPointCollection inputStylusPoints = e.GetStylusPoints(this, stylusPoints.Description);

                StylusPointCollection PenStylusPoints = new StylusPointCollection();

                foreach (StylusPoint point in inputStylusPoints)
                {
                    StylusPoint stylusPoint = new StylusPoint(Math.Round(point.X + offsetX, 2), Math.Round(point.Y + offsetY, 2), point.PressureFactor);
                    PenStylusPoints.Add(stylusPoint);
                }

                stylusPoints.Add(PenStylusPoints);
                Console.WriteLine($"_________TouchesOver.Count(){TouchesOver.Count()}");

                if (!IsSplitView)
                {
                    if (inputStylusPoints.Count > 0)
                    {
                        if (!isInShapeRecognition)
                        {
                            StartTurbo(inputStylusPoints[0].ToPoint());
                        }
                    }
                }
                else
                {
                    return;
                }
            }
        }
        #endregion

        #region 智能笔
        /// <summary>
        /// Fires after the pen has rested for SmartPenRegionTime. It wraps the tracked device's
        /// current points in a stroke and offers it to OnStylusStop. When a handler marks it
        /// Handled, the shape is being recognised, so turbo is force-stopped, live ink is cleared
        /// and the timer is dropped. An unhandled offer leaves drawing as it was.
        /// </summary>
        private void Timer_Tick()
        {
            // If smart-pen mode was switched off while the timer was pending, the timer is removed
            // and nothing is offered.
            if (!isSmartPenMode)
            {
                timer?.Stop();
                timer = null;

                return;
            }

            StylusPointCollection points = null;

            lock (inputObject)
            {
                inputObject.TryGetValue(driveID, out points);
            }

            if (points != null)
            {
                if (OnStylusStop != null)
                {
                    if (points != null)
                    {
                        var csStroke = new CsStroke(points)
                        {
                            DrawingAttributes = (PenDrawingAttributes)DefaultDrawingAttributes.Clone()
                        };

                        points = null;
                        InkCanvasStrokeCollectedEventArgs eNewPoints = new InkCanvasStrokeCollectedEventArgs(csStroke);

                        OnStylusStopInvoke(eNewPoints);

                        if (eNewPoints.Handled)
                        {
                            Dispatcher.Invoke(() => {
                                StopTurbo(true);
                            });

                            DynamicRenderer.Reset();

                            timer?.Stop();
                            timer = null;
                        }
                    }
                }
            }
        }

        #endregion

        #region 重写
        /// <summary>
        /// In split view each touch is captured to this control, so its move and up events still
        /// arrive when another element becomes the touch target.
        /// </summary>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);

            //SplitView状态下，checkbox选中改变了本次触点的Target,导致无法结束触屏
            if (IsSplitView)
            {
                e.TouchDevice.Capture(this);
            }
        }

        /// <summary>
        /// In split view, touches whose target is not reporting stylus-over are drawn by hand. The
        /// touch id is mapped to its stylus device, the renderer is moved, and the offset point is
        /// appended to that device's stroke. Touches without a mapped device or an open stroke are
        /// ignored.
        /// </summary>
        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);

            if (IsSplitView)
            {
                if (!e.TouchDevice.Target.IsStylusOver)
                {
                    var point = e.GetTouchPoint(this);
                    var id = InkOperation.GetStylusDevice(e.TouchDevice.Id);
                    if (id == null)
                    {
                        return;
                    }
                    DynamicRenderer.MoveRender(e.Timestamp, id);
                    StylusPointCollection stylusPoints = null;
                    inputObject.TryGetValue(id, out stylusPoints);
                    if (stylusPoints == null)
                    {
                        return;
                    }
                    StylusPoint stylusPoint = new StylusPoint(Math.Round(point.Position.X + offsetX, 2), Math.Round(point.Position.Y + offsetY, 2));
                    stylusPoints.Add(stylusPoint);
                }
            }
        }

        /// <summary>
        /// Releases the split-view touch capture. When the touch ended on another element, the
        /// stroke is committed from whichever registered control holds that device's points,
        /// because the normal stylus-up path here will not see it.
        /// </summary>
        protected override void OnPreviewTouchUp(TouchEventArgs e)
        {
            base.OnPreviewTouchUp(e);

            if (IsSplitView)
            {
                e.TouchDevice.Capture(null);

                if (e.TouchDevice.Target == this)
                {
                    return;
                }

                var stylusDeviceValue = new KeyValuePair<InputDevice, StylusPointCollection>();
                Dictionary<InputDevice, StylusPointCollection> dic = null;

                var result = GlobalProperty.Instance.GetInpuDevice(e.TouchDevice.Id, out stylusDeviceValue, out dic);

                if (!result)
                {
                    return;
                }

                if (dic == null)
                {
                    return;
                }

                OnStrokeCollected(stylusDeviceValue.Key as StylusDevice, dic);
            }
        }

        /// <summary>
        /// Appends the move's points, offset and rounded, to the device's open stroke and ignores
        /// devices without one. It then feeds smart-pen dragging and the resting timer.
        /// </summary>
        protected override void OnStylusMove(StylusEventArgs e)
        {
            StylusPointCollection stylusPoints = null;

            inputObject.TryGetValue(e.StylusDevice, out stylusPoints);

            if (stylusPoints == null)
            {
                return;
            }

            StylusPointCollection PenStylusPoints = e.GetStylusPoints(this, stylusPoints.Description);

            StylusPointCollection stylusPoint = new StylusPointCollection();
            foreach (StylusPoint point in PenStylusPoints)
            {
                StylusPoint measuredStylusPoint = new StylusPoint(Math.Round(point.X + offsetX, 2), Math.Round(point.Y + offsetY, 2), point.PressureFactor);
                stylusPoint.Add(measuredStylusPoint);
            }

            stylusPoints.Add(stylusPoint);

            Point currentPosition = e.GetPosition(this);
            //智能笔
            RecognizedShapeMove(e.StylusDevice, currentPosition);

            TimerStatusChange(e.StylusDevice, DeviceStatusChangeEnum.StylusMove, e);
        }


        /// <summary>
        /// Only real mouse drags with the left button held add points, while promoted stylus moves
        /// are handled by OnStylusMove.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.StylusDevice != null)
            {
                return;
            }

            if (e.LeftButton == MouseButtonState.Released)
            {
                return;
            }

            Point currentPosition = e.GetPosition(this);

            //智能笔
            RecognizedShapeMove(e.MouseDevice, currentPosition);

            AddStrokes(e.MouseDevice, new StylusPoint(currentPosition.X, currentPosition.Y));

            TimerStatusChange(e.MouseDevice, DeviceStatusChangeEnum.MouseMove, e);
        }

        // 鼠标Down事件响应
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // Presses from a stylus, or made during shape recognition, do not restart the resting
            // timer.
            if (e.StylusDevice != null || isInShapeRecognition)
            {
                return;
            }

            TimerStatusChange(e.Device, DeviceStatusChangeEnum.MouseDown, e);
        }

        // 鼠标Up事件响应
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.StylusDevice != null)
            {
                return;
            }

            // A real mouse release ends shape recognition for the tracked device.
            ClearSmartPenMode(e.Device);
        }

        #region 重绘erase模式下背景

        /// <summary>
        /// Fills the whole area with the Background brush, so the control's background is painted
        /// across its full size.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            drawingContext.DrawRectangle(this.Background, null, new Rect(0, 0, this.ActualWidth, this.ActualHeight));
        }
        #endregion
        #endregion

        #region 其他

        #region 时钟判断
        /// <summary>
        /// Runs the smart-pen resting timer for the tracked device. Input from another device only
        /// takes over driveID. Nothing happens outside smart-pen mode, during recognition or for
        /// non-stroke pens. Downs and meaningful moves restart the timer, while an up ends
        /// recognition and clears the timer and device.
        /// </summary>
        private void TimerStatusChange(InputDevice id, DeviceStatusChangeEnum deviceStatus, EventArgs e)
        {
            if (SmartPenRegionTime < 300)
            {
                SmartPenRegionTime = 300;
            }
            if (driveID == null)
            {
                driveID = id;
            }

            if (id != driveID)
            {
                driveID = id;
                return;
            }

            // Only the four stroke-type pens take part in shape recognition, the same set that
            // StartTurbo accepts.
            if (!OnSmartPenMode || isInShapeRecognition || (DefaultDrawingAttributes.PenType != PenType.Stroke && DefaultDrawingAttributes.PenType != PenType.DoubleHeadLine && DefaultDrawingAttributes.PenType != PenType.WaterBrush && DefaultDrawingAttributes.PenType != PenType.StrokePlusLine))
            {
                return;
            }
            switch (deviceStatus)
            {
                case DeviceStatusChangeEnum.MouseDown:
                    timer?.Stop();
                    timer = null;
                    timer = BasicUtil.SetTimers(Timer_Tick, (long)SmartPenRegionTime, false);
                    break;

                case DeviceStatusChangeEnum.StylusDown:
                    timer?.Stop();
                    timer = null;
                    timer = BasicUtil.SetTimers(Timer_Tick, (long)SmartPenRegionTime, false);
                    break;

                case DeviceStatusChangeEnum.StylusMove:
                    StylusPointCollection points = null;
                    inputObject.TryGetValue(driveID, out points);
                    if (points == null)
                    {
                        break;
                    }

                    // Only the last five segments are summed. Example: with 10 points, indices 9
                    // back to 5 give segments 9–8 through 5–4. If they total 0.8 and the threshold
                    // is 0.5, the pen is moving and the timer restarts. With six or fewer points,
                    // the timer always restarts.
                    if (points.Count > 6)
                    {
                        double mouseMoveDistance = 0;

                        for (int i = points.Count - 1; i > points.Count - 6; i--)
                        {
                            mouseMoveDistance += GetDistance(points[i].ToPoint(), points[i - 1].ToPoint());
                        }
                        if (mouseMoveDistance > InkAnalyzerThreshold)
                        {
                            TimerStatusChange(id, DeviceStatusChangeEnum.MouseDown, e);
                        }
                    }
                    else
                    {
                        TimerStatusChange(id, DeviceStatusChangeEnum.MouseDown, e);
                    }

                    break;

                case DeviceStatusChangeEnum.MouseMove:
                    TimerStatusChange(id, DeviceStatusChangeEnum.MouseDown, e);
                    break;

                case DeviceStatusChangeEnum.MouseUp:
                case DeviceStatusChangeEnum.StylusUp:

                    ClearSmartPenMode(id);

                    timer?.Stop();
                    timer = null;
                    driveID = null;
                    break;
            }
        }

        #endregion
        #region 智能笔

        // 智能笔移动时响应
        private void RecognizedShapeMove(InputDevice id, Point pt)
        {
            // While a recognised shape is active, each move of the tracked device raises
            // ShapeRecognizedMoveEvent with the step since the last move. Example: a last point of
            // (100, 100) and a new point of (105, 98) give the vector (5, -2).
            if (id != driveID)
            {
                return;
            }

            if (isInShapeRecognition && OnSmartPenMode)
            {
                // The first move after recognition starts only sets the anchor. A move exactly at
                // (0, 0) is taken as no anchor yet.
                if (lastShapeRecognitionPoint == default(Point))
                {
                    lastShapeRecognitionPoint = pt;
                    return;
                }

                Point currentPosition = pt;

                var vector = currentPosition - lastShapeRecognitionPoint;

                Event.ShapeRecognizedEventArgs eNewPoints = new Event.ShapeRecognizedEventArgs(vector, currentPosition);
                ShapeRecognizedMoveEventInvoke(eNewPoints);
                lastShapeRecognitionPoint = currentPosition;
            }

        }


        /// <summary>
        /// Euclidean distance between two points, used by every stationary and movement test in
        /// this class.
        /// </summary>
        public static double GetDistance(Point p1, Point p2)
        {
            return Math.Abs(Point.Subtract(p1, p2).Length);
        }

        // 清除智能笔标志
        private bool ClearSmartPenMode(InputDevice id)
        {
            // Returns the recognition flag unchanged when recognition is off, smart-pen mode is
            // off, or the device is not the tracked one. Otherwise it raises the end event,
            // releases the mouse, re-enables rendering and drops the device's points and live ink.
            // It then resets the anchor and driveID and returns false.
            if (!OnSmartPenMode || !isInShapeRecognition)
            {
                return isInShapeRecognition;
            }

            if (id != driveID)
            {
                return isInShapeRecognition;
            }

            if (isInShapeRecognition && OnSmartPenMode)
            {
                ShapeRecognizedEndEventInvoke(null);
                Mouse.Capture(null);
            }

            timer?.Stop();
            timer = null;

            this.DynamicRenderer.CanRender = true;//当做画笔的时候，打开DynamicRenderer渲染绘制功能
            inputObject.Remove(driveID);
            this.DynamicRenderer.Reset();

            isInShapeRecognition = false;
            lastShapeRecognitionPoint = new Point();
            driveID = null;

            return isInShapeRecognition;
        }
        #endregion
        #endregion
        #region 事件及响应
        /// <summary>
        /// Ink数据事件
        /// </summary>
        [field: NonSerialized()]
        public event EventHandler<InkCanvasStrokeCollectedEventArgs> OnStylusStop;

        /// <summary>
        /// Raised by the OnStrokeCollected overload after each committed stroke. The sender is the
        /// control whose presenter received the stroke, which in split view may differ from this
        /// one.
        /// </summary>
        [field: NonSerialized()]
        public event EventHandler<InkCanvasStrokeCollectedEventArgs> StrokeCollected;

        [field: NonSerialized()]
        public event EventHandler<Event.ShapeRecognizedEventArgs> ShapeRecognizedMoveEvent;

        [field: NonSerialized()]
        public event EventHandler<EventArgs> ShapeRecognizedEndEvent;

        [field: NonSerialized()]
        public event EventHandler<Event.PPTModeDeviceUpEventArgs> PPTModeDeviceUpEvent;

        [field: NonSerialized()]
        public event EventHandler<Event.StylusPluginObjectEventArgs> StylusPluginObjectEvent;
        #endregion


        private void OnStylusPluginObjectClicked(Event.StylusPluginObjectEventArgs e)
        {
            StylusPluginObjectEvent?.Invoke(this, e);
        }

        /// <summary>
        /// In split view the owning control is passed as sender, so listeners attach the stroke to
        /// the right surface.
        /// </summary>
        private void OnStrokeCollected(InkCanvasStrokeCollectedEventArgs e, InkControl ink = null)
        {
            if (ink == null)
            {
                StrokeCollected?.Invoke(this, e);
            }
            else
            {
                StrokeCollected?.Invoke(ink, e);
            }
        }

        /// <summary>
        /// Handlers run on the UI thread. Their Handled result becomes the recognition flag, and
        /// live rendering is turned off for as long as a shape is being recognised.
        /// </summary>
        private void OnStylusStopInvoke(InkCanvasStrokeCollectedEventArgs e)
        {
            if (OnStylusStop != null)
            {
                this.Dispatcher.Invoke(() => {
                    OnStylusStop(this, e);
                    isInShapeRecognition = e.Handled;
                    this.DynamicRenderer.CanRender = !isInShapeRecognition;

                });
            }

        }

        // 智能笔移动事件
        private void ShapeRecognizedMoveEventInvoke(Event.ShapeRecognizedEventArgs e)
        {
            ShapeRecognizedMoveEvent?.Invoke(this, e);
        }

        // 智能笔结束事件
        private void ShapeRecognizedEndEventInvoke(EventArgs e)
        {
            ShapeRecognizedEndEvent?.Invoke(this, e);
        }

        private void PPTModeDeviceUpEventInvoke(Event.PPTModeDeviceUpEventArgs e)
        {
            PPTModeDeviceUpEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Kinds of input change fed to TimerStatusChange.
        /// </summary>
        private enum DeviceStatusChangeEnum
        {
            MouseDown = 0,
            MouseUp = 1,
            MouseMove = 2,
            StylusDown = 3,
            StylusUp = 4,
            StylusMove = 5
        }

        /// <summary>
        /// Identifies the hosting app. The turbo code branches on UClass and PPTAddIn, and the
        /// other values take the default paths.
        /// </summary>
        public enum AppTypeEnum : int
        {
            MateLuncher = 0,    //MateLuncher
            Altimeter = 1,      //母鸡卡
            PPTAddIn = 2,       //Office PowerPoint
            UClass = 3,         //UClass课堂教学组件
            Word = 4,           //Office Word
            PDF = 5,            //PDF
            Demo = 6,           //Demo
            Other = 7,          //其他类型，不希望红色的加号图标显示
            WhiteBoard = 8,     //白板
            PPT = 9,            //PPT
            Document = 10,      //文档
            OfficeDocument = 11,
            DocShow = 12,       //文档展示
            Jxzx = 13,
            Com_Zenvelin_DocumentViewer_Word = 14,
            CrossPlatForm = 15, //跨平台（PPT插件）
            Calculator = 16,
            Film = 17,
            GeneralDeviceFormat = 18,
        }

        #region SplitView相关设置
        /// <summary>
        /// SplitView相关
        /// </summary>
        private void WhiteBoardInk_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any visibility change clears in-progress ink. On show, a non-split or UClass control
            // whose connection has dropped restarts keepalives and reconnects, then re-sends its
            // writing region.
            ResetInk();//清除笔迹

            if ((bool)e.NewValue)
            {
                // Secondary controls of non-UClass apps with turbo enabled neither reconnect nor
                // send a region when shown.
                if (EnableTurbo && IsNotMainInk && AppType != AppTypeEnum.UClass)
                {
                    return;
                }

                if (EnableTurbo)
                {
                    if (TcpClient == null || !TcpClient.Connected)
                    {
                        StartTurboKeepAliveThread();
                        SetPenTurboEnable();
                        log.Info($"InkControl显示，但是书写加速被异常关闭了，重新启动书写加速服务");
                    }
                }

                if (AppType == AppTypeEnum.UClass)
                {
                    if (EnableTurbo == false)
                    {
                        return;
                    }

                    if (IsSingleTurboRegion)
                    {
                        if (_isInitedSingleTurboRegion)
                        {
                            RefreshSingleTurboRegion(_uclassTurboRegion);
                        }
                        else
                        {
                            log.Info($"PenTurbo_SingleTurboRegion is not Inited...");
                        }
                    }
                    else
                    {
                        SetFullScreenTurboRegion();
                    }
                }
                else
                {
                    if (!IsSplitView)
                    {
                        SetFullScreenTurboRegion();
                    }
                }
            }
        }

        private Window parentWindow;
        /// <summary>
        /// The parent window is resolved once, and its Deactivated event is hooked by the main
        /// control, or by any control for UClass. Removing the handler before adding it keeps it
        /// from being attached twice.
        /// </summary>
        private void InkControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (parentWindow == null)
            {
                //设置自动编辑模式-安卓端判断是否离矩形区域就不会错乱啦（加了这个窗体失去焦点就关闭书写加速）
                parentWindow = TreeHelper.TryFindParent<Window>(this);

                if (parentWindow != null)
                {
                    if (AppType != AppTypeEnum.UClass)
                    {
                        if (!IsNotMainInk)
                        {
                            parentWindow.Deactivated -= ParentWindow_Deactivated;
                            parentWindow.Deactivated += ParentWindow_Deactivated;
                        }
                    }
                    else
                    {
                        parentWindow.Deactivated -= ParentWindow_Deactivated;
                        parentWindow.Deactivated += ParentWindow_Deactivated;
                    }
                }
            }
        }

        /// <summary>
        /// When the window loses focus, turbo is force-stopped without a region id outside split
        /// view. Captures are released, the tracked stroke is dropped and live rendering is
        /// re-enabled, so ink cannot be left hanging while the window is in the background.
        /// </summary>
        private void ParentWindow_Deactivated(object sender, EventArgs e)
        {
            if (EnableTurbo)
            {
                log.Debug("ParentWindow_Deactivated：关闭书写加速");
            }
            else
            {
                log.Debug("ParentWindow_Deactivated.");
            }

            if (!IsSplitView)
            {
                StopTurbo(true, true);
            }
            Mouse.Capture(null);
            Stylus.Capture(null);
            if (driveID != null)
            {
                inputObject.Remove(driveID);
            }
            DynamicRenderer.CanRender = true;
        }
        #endregion

        #region UClass SE通信

        /// <summary>
        /// UClass获取的书写范围
        /// </summary>
        public TurboRegionModel UClassTurboRegion
        {
            get { return _uclassTurboRegion; }
        }

        /// <summary>
        /// 发送UClass消息
        /// </summary>
        public event EventHandler<Event.PenTurboMsgToUClassEventArgs> OnSendPenTurboMsgToUClass;

        /// <summary>
        /// The getter returns the mirrored field. The setter writes the dependency property and
        /// copies it back, and bindings that set the property directly reach the field through
        /// OnIsUClassSEChanged.
        /// </summary>
        public bool IsUClassSE
        {
            get { return _isUClassSE; }
            set
            {
                this.SetValue(IsUClassSEProperty, value);
                if ((bool)GetValue(IsUClassSEProperty))
                {
                    _isUClassSE = true;
                }
                else
                {
                    _isUClassSE = false;
                }
            }
        }

        /// <summary>
        /// The SE route is used only when SE messaging is on and the host is UClass.
        /// </summary>
        private bool _isSendByUClassSE
        {
            get => _isUClassSE && AppType == AppTypeEnum.UClass;
        }

        /// <summary>
        /// 是否为UClassSE通信的依赖属性
        /// </summary>
        public static readonly DependencyProperty IsUClassSEProperty = DependencyProperty.Register(
       "IsUClassSE", typeof(bool), typeof(InkControl), new PropertyMetadata(false, OnIsUClassSEChanged));

        /// <summary>
        /// 是否支持多指书写加速
        /// </summary>
        public bool IsSupportMultiTurbo
        {
            get => (bool)GetValue(IsSupportMultiTurboProperty);
            set => SetValue(IsSupportMultiTurboProperty, value);
        }

        /// <summary>
        /// 是否支持多指的依赖属性
        /// </summary>
        public static readonly DependencyProperty IsSupportMultiTurboProperty = DependencyProperty.Register(
            "IsSupportMultiTurbo", typeof(bool), typeof(InkControl), new PropertyMetadata(false, OnIsSupportMultiTurboChanged));

        /// <summary>
        /// Switches the control to the UClass app type and its source service id. It should be
        /// called before InitTurboClient or SetPenTurboEnable, because the client is created with
        /// the ids current at that moment.
        /// </summary>
        public void SetUClassType(bool isDotNet6, bool isLimitedRange = true)
        {
            IsUClassDotNET6 = isDotNet6;
            IsLimitedRange = isLimitedRange;
            AppType = AppTypeEnum.UClass;
            _srcDevServiceId = DevServiceId.Uclass;
            log.Info($"SetUClassType,IsUClassDotNET6={IsUClassDotNET6}");
        }

        private static void OnIsSupportMultiTurboChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InkControl ic)
            {
                if ((bool)e.NewValue)
                {
                    ic.log.Info($"当前支持多指书写加速功能...");

                }
                else
                {
                    ic.log.Info($"当前不支持多指书写加速功能...");
                }
            }
        }


        /// <summary>
        /// Turning SE off clears turbo support unless the serial TCP path is active, and resets the
        /// query budget.
        /// </summary>
        private static void OnIsUClassSEChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InkControl ic)
            {
                if ((bool)e.NewValue)
                {
                    ic.log.Info($"当前为UClass的SE通信...");
                    ic._isUClassSE = true;

                }
                else
                {
                    ic.log.Info($"当前不是UClass的SE通信...");
                    ic._isUClassSE = false;

                    ic.CheckPenTurboStatusByUClassSEDisConnected();
                }
            }
        }

        /// <summary>
        /// 发送UClass消息
        /// </summary>
        /// <param name="cmd">命令</param>
        /// <param name="json">消息内容</param>
        public void SendPenTurboMsgToUClass(string cmd, object json)
        {
            // Raised on the UI thread. IsUClassSE is checked again there, so a message queued just
            // after SE was turned off is dropped.
            Dispatcher.Invoke(() =>
            {
                if (IsUClassSE == false)
                {
                    return;
                }
                OnSendPenTurboMsgToUClass?.Invoke(this, new Event.PenTurboMsgToUClassEventArgs(cmd, json));
            });

        }

        /// <summary>
        /// 接收UClass消息
        /// </summary>
        public void RecvPenTurboMsgByUClass(string recv)
        {
            // SE counterpart of TcpClient_JsonTypeDataEvent. It parses the host's JSON and handles
            // turbo_query replies and turbo_stop_line. Empty input is ignored, and parse errors
            // are logged and swallowed.
            if (string.IsNullOrEmpty(recv))
            {
                return;
            }

            try
            {
                ProtocolJsonData<object> json = JsonConvert.DeserializeObject<ProtocolJsonData<object>>(recv);
                if (json == null)
                {
                    return;
                }

                if (json.Cmd == CmdDataType.turbo_query)
                {
                    log.Info("PenTurbo_SE_当前支持书写加速");
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // When the serial TCP path is already active, the SE reply is ignored so
                        // the two routes do not both configure turbo.
                        if (_isOnSerial)
                        {
                            return;//处理串口连接逻辑
                        }

                        IsSupportTurbo = true;
                        GlobalProperty.Instance.IsSupport = true;

                        StartTurboKeepAliveThread();
                        try
                        {
                            TurboQueryModel turboQueryModel = JsonConvert.DeserializeObject<TurboQueryModel>(json.Params.ToString());
                            if (turboQueryModel != null)
                            {
                                log.Info($"PenTurbo_SE_fingerCount:" + turboQueryModel.FingerCount);
                                if (turboQueryModel.FingerCount >= 10)
                                {
                                    IsSupportMultiTurbo = true;
                                }
                                AndrVersionGetted?.Invoke(turboQueryModel.Version);
                                androidVersion = turboQueryModel.Version;
                                GlobalProperty.Instance.AndroidVertion = turboQueryModel.Version;
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error("check turbo_query response:", ex);
                        }
                        // When support arrives while the control is visible and not split, the
                        // writing region is sent again, because earlier region sends were skipped
                        // while support was off.
                        if (IsVisible && IsSplitView == false)
                        {
                            log.Info($"PenTurbo_SE_当前支持书写加速且页面显示中，重新设置下书写加速区域");
                            if (IsSingleTurboRegion)
                            {
                                if (_isInitedSingleTurboRegion)
                                {
                                    RefreshSingleTurboRegion(_uclassTurboRegion);
                                }
                                else
                                {
                                    log.Info($"PenTurbo_SingleTurboRegion is not Inited...");
                                }
                            }
                            else
                            {
                                SetFullScreenTurboRegion();
                            }
                        }
                    });
                }
                else if (json.Cmd == CmdDataType.turbo_stop_line)
                {
                    log.Debug("PenTurbo_SE_JsonData:turbo_stop_line");
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ResetInk();
                    });
                }
                log.Debug($"PenTurbo_SE_JsonData:{json.ToString()}");
            }
            catch (Exception ex)
            {
                log.Error("RecvPenTurboMsgByUClass:", ex);
            }

        }

        /// <summary>
        /// 检查UClass的SE是否连接
        /// </summary>
        private void CheckPenTurboStatusByUClassSEDisConnected()
        {
            // Only the SE path can lose support here. Support gained over serial TCP stays in
            // place.
            if (_isOnSerial)
            {
                return;//串口通信不受影响
            }
            Dispatcher.Invoke(() =>
            {
                if (IsSupportTurbo)
                {
                    log.Info("PenTurbo_SE SE disconnect, IsSupportTurbo is false.");
                    IsSupportTurbo = false;
                    GlobalProperty.Instance.IsSupport = false;
                }
            });
            turboQueryTimes = 3;//先发起一次查询指令
        }

        /// <summary>
        /// Starts up to three SE-only turbo_query sends, 3 s apart, restoring the budget first. The
        /// loop stops once IsSupportTurbo becomes true. Non-UClass apps with SE on are skipped, and
        /// nothing is sent when _isSendPenTurbo is false.
        /// </summary>
        public void UClassSETurboQuery()
        {
            turboQueryTimes = 3;

            if (_isUClassSE == true && AppType != AppTypeEnum.UClass) return;

            if (_isSendPenTurbo)
            {   
                Task.Run(async () =>
                {
                    while (turboQueryTimes > 0)
                    {
                        bool isSupportTurbo = Dispatcher.Invoke(() => { return IsSupportTurbo; });
                        if (!isSupportTurbo)
                        {
                            Dictionary<string, object> dictionary = new Dictionary<string, object>
                            {
                                { "version", InkConstants.Version },
                            };
                            if (AppType == AppTypeEnum.UClass)
                                dictionary = new Dictionary<string, object>
                                {
                                    { "version", InkConstants.Version },
                                    { "limitedRange", IsLimitedRange },
                                };

                            var jsonData = new ProtocolJsonData<object>
                            {
                                Id = RGCommon.Id++,
                                Cmd = CmdDataType.turbo_query,
                                Params = dictionary
                            };

                            string json = jsonData.ToString();

                            turboQueryTimes--;

                            if (_isSendByUClassSE)
                            {
                                SendPenTurboMsgToUClass(CmdDataType.turbo_query.ToString(), jsonData);
                                log.Debug($"PenTurbo_SE_query:{json} 剩余重试次数：{turboQueryTimes}");
                            }


                            await Task.Delay(3000);
                        }
                        else
                        {
                            return;
                        }
                    }
                });
            }
            else
            {
                log.Error("PenTurbo_SE_query error.");
            }
        }
        #endregion
    }
}
