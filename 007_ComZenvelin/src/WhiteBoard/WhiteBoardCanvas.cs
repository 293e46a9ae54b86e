/*
 * Handles part of the whiteboard canvas: setting up and tearing down the canvas, split-screen
 * eraser input, gesture tips, cursors and the right-click menu popup. The constructor and the
 * Loaded handler both call Init, which runs its setup steps once until UnInit clears the isInit
 * flag, so a canvas that is unloaded and loaded again is set up again. In split view, each
 * SplitViewInfo carries its own eraser state: SplitEraser, InputDevice, TouchDownId, IsEraserMode
 * and IsEraserInPen. The stylus handlers and the two reset methods set these back together, ending
 * an erase by calling SplitEraser.MouseUp and then Stop. The gesture tip texts are built once into
 * notificationContentDic, and ShowGestureTip and ShowSplitGestureTip pick from them by integer
 * key.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.MsgModel;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Com.Zenvelin.WhiteBoard.Utils;
using EventCore;
using log4net;
using RG.WPF.Toolkit.Base;
using RG.WPF.Toolkit.Controls.Helper;
using RG.WPF.Toolkit.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Cursors = System.Windows.Input.Cursors;
using Point = System.Windows.Point;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// 白板内容画布
    /// </summary>
    public partial class WhiteBoardCanvas : Canvas, IUnTurbo, INotifyPropertyChanged, IDisposable, IPageCanvas
    {
        /// <summary>
        /// 分屏橡皮抬起
        /// </summary>
        /// <param name="point"></param>
        /// <param name="e"></param>
        private void OnSplitEraserMouseUp(Point point, InputEventArgs e = null)
        {
            log.Debug("OnSplitEraserMouseUp");
            // Stylus input releases only the views whose eraser belongs to the lifting stylus, and
            // clears the eraser state of views that were erasing in pen mode. Mouse input releases
            // every view in eraser mode and leaves their state as it is. Touch input or a null
            // argument does nothing here.
            if (e is StylusEventArgs args)
            {
                // The query is lazy, so it runs once for Count and again in the foreach.
                var eraserViews = splitViews.Values.Where(p => p.IsEraserMode && p.InputDevice == args.StylusDevice);
                if (eraserViews.Count() > 0)
                {
                    // Capture is released before each eraser gets its MouseUp, so later moves are
                    // no longer routed to this canvas.
                    this.ReleaseMouseCapture();
                    this.ReleaseAllTouchCaptures();
                    foreach (SplitViewInfo view in eraserViews)
                    {
                        view.SplitEraser?.MouseUp(point);
                        // Only a pen-mode eraser is fully reset here. A view that entered eraser
                        // mode another way keeps IsEraserMode and its eraser object after the
                        // MouseUp.
                        if (view.IsEraserInPen)
                        {
                            view.IsEraserMode = false;
                            view.SplitEraser = null;
                            // -1 marks that no stylus owns this view's eraser. ResetSplitEraser
                            // compares incoming ids against this value.
                            view.TouchDownId = -1;
                            view.IsEraserInPen = false;
                        }
                        log.Debug("释放分屏" + view.SplitInkControl.Name + "的橡皮");
                    }
                }
            }
            else if (e is MouseButtonEventArgs)
            {
                var eraserViews = splitViews.Values.Where(p => p.IsEraserMode);
                if (eraserViews.Count() > 0)
                {
                    this.ReleaseMouseCapture();
                    this.ReleaseAllTouchCaptures();
                    foreach (SplitViewInfo view in eraserViews)
                    {
                        // With a mouse, no stylus device is stored, so any view in eraser mode
                        // receives the release, and the views are not reset.
                        view.SplitEraser?.MouseUp(point);
                        log.Debug("释放分屏" + view.SplitInkControl.Name + "的橡皮");
                    }
                }
            }
        }

        /// <summary>
        /// 分屏下笔移动
        /// </summary>
        /// <param name="e"></param>
        private void OnSplitStylusMove(StylusEventArgs e)
        {
            // Outside split view this handler does nothing, so the single-view input path handles
            // the stylus.
            if (!IsSplitView)
            {
                return;
            }

            Point point = e.GetPosition(this);
            // The view is picked by where the stylus is over the canvas. A point that falls in no
            // split view is dropped.
            if (!TryGetSplitViewInfo(point, out SplitViewInfo splitViewInfo))
            {
                log.Debug("获取分屏信息失败...");
                return;
            }

            if (!CheckCanTouch(e.OriginalSource))
            {
                return;
            }

            // The system cursor is hidden over the view even when no eraser is active.
            splitViewInfo.SplitInkControl.Cursor = Cursors.None;
            if (splitViewInfo.SplitEraser != null)
            {
                // The move is ignored once the eraser's recorded device is gone or has left
                // detection range. This stops a stylus that has been lifted away from erasing.
                if (splitViewInfo.InputDevice == null || !splitViewInfo.InputDevice.InRange)
                {
                    log.Debug("splitViewInfo.InputDevice == null || !splitViewInfo.InputDevice.InRange");
                    return;
                }

                // Only the stylus that started the erase drives it. A second stylus over the same
                // view does not move the eraser.
                if (splitViewInfo.InputDevice.Id == e.StylusDevice.Id)
                {
                    BoardMouseMove(point);
                }
            }
        }

        /// <summary>
        /// 复位笔模式下的分屏橡皮
        /// </summary>
        /// <param name="point"></param>
        /// <param name="inputDeviceID"></param>
        private void ResetSplitEraser(Point point, int inputDeviceID)
        {
            log.Debug("笔模式橡皮识别：ResetSplitEraser:stylusId" + inputDeviceID);
            // The view is found from the point. If the point falls in no view, nothing is reset.
            if (!TryGetSplitViewInfo(point, out SplitViewInfo splitView))
            {
                return;
            }

            // The reset happens only for the stylus id recorded when the erase started. For
            // example, with TouchDownId 3, a reset from stylus 5 is ignored and the eraser stays
            // active.
            if (inputDeviceID != splitView.TouchDownId)
            {
                log.Debug("stylusID不相等，splitView.TouchDownId：" + splitView.TouchDownId);
                return;
            }

            if (splitView.SplitEraser != null)
            {
                if (splitView.IsEraserInPen)
                {
                    log.Debug("复位笔模式橡皮,显示inkControl控件");
                }
                // The view's ink control is made visible again before the eraser ends, since it
                // may have been hidden while erasing in pen mode.
                splitView.SplitInkControl.Visibility = Visibility.Visible;
                // MouseUp ends the current erase stroke before Stop shuts the eraser down.
                // SplitEraser is then nulled, so both calls go to the same eraser object.
                splitView.SplitEraser.MouseUp(point);
                // The atom menu is shown again once no split eraser is active.
                ShowAtomMenu = true;
                splitView.InputDevice = null;
                splitView.IsEraserInPen = false;
                splitView.TouchDownId = -1;
                splitView.SplitEraser.Stop();
                splitView.SplitEraser = null;
                log.Debug("笔模式橡皮识别：复位touchDownId,设置SplitEraser为null");
            }
        }

        /// <summary>
        /// 分屏笔迹绘制完成后复位橡皮
        /// </summary>
        /// <param name="name"></param>
        private void ResetSplitEraserByInkUp(string name)
        {
            log.Debug("分屏模式笔迹绘制完复位橡皮" + name);
            // Does the same reset as ResetSplitEraser, but finds the view by name and does not
            // check the stylus id. Any eraser left in that view is ended when ink drawing there
            // completes.
            if (!TryGetSplitViewInfo(name, out SplitViewInfo splitView))
            {
                return;
            }

            if (splitView.SplitEraser != null)
            {
                if (splitView.IsEraserInPen)
                {
                    log.Debug("复位笔模式橡皮,显示inkControl控件");
                }
                splitView.SplitInkControl.Visibility = Visibility.Visible;
                // No position is known here, so the eraser gets the default point (0,0) as its
                // release position.
                splitView.SplitEraser.MouseUp(default(Point));
                ShowAtomMenu = true;
                splitView.InputDevice = null;
                splitView.IsEraserInPen = false;
                splitView.TouchDownId = -1;
                splitView.SplitEraser.Stop();
                splitView.SplitEraser = null;
                log.Debug("笔模式橡皮识别：复位touchDownId,设置SplitEraser为null");
            }
        }

        /// <summary>
        /// The value is kept in the IsSupportTurboProperty dependency property, so setting it
        /// triggers OnIsSupportTurboChanged.
        /// </summary>
        public bool IsSupportTurbo
        {
            get => (bool)GetValue(IsSupportTurboProperty);
            set => SetValue(IsSupportTurboProperty, value);
        }

        /// <summary>
        /// 设置上一次触摸操作是否可漫游时触发
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnIsSupportTurboChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is WhiteBoardCanvas board)
            {
                // Raising the change for SupportTurboVisibility makes bindings read that property
                // again after the flag changes. The new flag is then sent as 1 or 0 through
                // GernerMethod.SendDotModel.
                board.SetPropretyChanged(board, "SupportTurboVisibility");
                GernerMethod.SendDotModel(DotOperaType.SetIsSupportTurbo, board.IsSupportTurbo ? 1 : 0);
            }
        }

        private int supportMaxTouch = -1;

        /// <summary>
        /// 获取已转换为无边白板的状态集合
        /// </summary>
        private Dictionary<int, TurboWinInfo> unTurboRegions = new Dictionary<int, TurboWinInfo>();
        #region Properties
        /// <summary>
        /// These type checks all read inkControl.AppType. SetInkControlType changes AppType, so
        /// their values follow the most recent call.
        /// </summary>
        public bool IsNotWhteBoard => !IsWhiteBoard;
        public bool IsPPT => this.inkControl.AppType == Internal.InkControl.AppTypeEnum.PPT;
        /// <summary>
        /// Both Document and OfficeDocument count as a document.
        /// </summary>
        public bool IsDocument => this.inkControl.AppType == Internal.InkControl.AppTypeEnum.Document || this.inkControl.AppType == Internal.InkControl.AppTypeEnum.OfficeDocument;
        public bool IsAltimeter => this.inkControl.AppType == Internal.InkControl.AppTypeEnum.Altimeter;
        public bool IsWhiteBoard => this.inkControl.AppType == Internal.InkControl.AppTypeEnum.WhiteBoard;
        /// <summary>
        /// When no cursor has been assigned, the getter builds a new Cursor from resource bytes on
        /// every read. The cursor is not cached; assigning a value, including null, decides which
        /// branch is taken.
        /// </summary>
        public Cursor SpaceCursor
        {
            get
            {
                if (this.spaceCursor == null)
                {
                    // Object.Equals compares InRoaming as an object against true. "dragging" is
                    // used only when InRoaming equals true; any other value, including null,
                    // selects "drag".
                    var name = Object.Equals(InRoaming, true) ? "dragging" : "drag";
                    // If the resource is missing or is not a byte array, the arrow cursor is
                    // returned.
                    if (!(Properties.Resources.ResourceManager.GetObject(name) is byte[] bytes))
                    {
                        return Cursors.Arrow;
                    }
                    else
                    {
                        // The eraser check comes after the resource lookup, so in eraser mode the
                        // arrow is returned even when the resource exists.
                        if (IsEraser)
                        {
                            return Cursors.Arrow;
                        }
                        else
                        {
                            using (MemoryStream stream = new MemoryStream(bytes))
                            {
                                return new Cursor(stream);
                            }
                        }
                    }
                }
                else
                {
                    return this.spaceCursor;
                }
            }
            set
            {
                this.spaceCursor = value;
            }
        }

        private Dictionary<string, string> tempSubjectInfoDic = new Dictionary<string, string>();
        #endregion

        private Dictionary<string, SubjectToolTempThumbClass> tempSubjectThumbDic = new Dictionary<string, SubjectToolTempThumbClass>();

        #region Fields

        /// <summary>
        /// 是否显示气泡提醒
        /// </summary>
        public bool IsNeedShowGestureTip = true;


        /// <summary>
        /// 气泡提示显示时长
        /// </summary>
        private TimeSpan notificationTimeSpan = new TimeSpan(0, 0, 0, 5, 400);

        // 是否首次监听
        private bool _isFirstListen = true;

        #region 快捷工具相关
        /// <summary>
        /// 当前底部的快捷工具
        /// </summary>
        private List<IShareToolBar> _shareToolBars = new List<IShareToolBar>();
        #endregion

        private Dictionary<int, int> touchDeviceDownTime = new Dictionary<int, int>();

        private Matrix downMatrix = Matrix.Identity;

        private int firstDownStylusId = -1;

        private double firstDownTime = -1;

        private Dictionary<int, System.Windows.Point> movePoints = new Dictionary<int, System.Windows.Point>();

        private double slideScal = 1;

        private double backgroundSpace = 22;

        private double minOffset = 5;

        /// <summary>
        /// Starts with keys 0 to 3, each set to 0.
        /// </summary>
        private Dictionary<int, int> operaDic = new Dictionary<int, int> { { 0, 0 }, { 1, 0 }, { 2, 0 }, { 3, 0 } };

        private int lastType = -1;

        /// <summary>
        /// Holds stylus device ids; a HashSet keeps each id only once.
        /// </summary>
        private HashSet<int> disableStylusIds = new HashSet<int>();

        /// <summary>
        /// 多点触控
        /// </summary>
        protected GestureRecognizer Recognizer { get; set; } = new GestureRecognizer();

        private bool needUpdateThums = true;

        public Point? PPTModePoemPreviewDownPoint = new Point(0, 0);

        public Dictionary<int, List<Point>> MovePointsLists = new Dictionary<int, List<Point>>();

        private List<IAtom> selectMultiAtom = new List<IAtom>();

        private object lockObject = new object();

        private string lastSavePenMode = "";

        private string lastSavePenModeValue = "";

        private bool isFirstShift = true;

        private List<string> changeBackgroundSubjectCardList = new List<string>();

        public string LastSlidePageId = string.Empty;

        public string LastAppSlidePageId = string.Empty;

        public Dictionary<ImageMsg, Atom> AppReceivePhotoDic = new Dictionary<ImageMsg, Atom>();

        private bool canRoaming = true;

        private string lastChangeColorPageId = string.Empty;

        private int curIndex = -1;

        private bool showAtomMenu = true;

        private bool isCurentUpdate = true;

        private ObservableCollection<UndoRedoObject> undoList = new ObservableCollection<UndoRedoObject>();

        private ObservableCollection<UndoRedoObject> redoList = new ObservableCollection<UndoRedoObject>();
        #endregion
        #region Delegate & Event
        #region Turbo && Turbo Windows
        private void UnturboWinChangedHandle(object sender, IEventData eventData)
        {
        }
        #endregion
        #endregion



        private void InkControl_AndrVersionGetted(int version)
        {
        }
        private Random random = new Random();

        /// <summary>
        /// Setup runs inside one try, so a failure stops the remaining steps and is only logged.
        /// The canvas is still created.
        /// </summary>
        public WhiteBoardCanvas()
        {
            InitializeComponent();
            try
            {
                // Flicks and the tap and touch feedback visuals are turned off for stylus input on
                // this canvas. Press-and-hold stays enabled.
                Stylus.SetIsFlicksEnabled(this, false);
                Stylus.SetIsPressAndHoldEnabled(this, true);
                Stylus.SetIsTouchFeedbackEnabled(this, false);
                Stylus.SetIsTapFeedbackEnabled(this, false);
                log = LogManager.GetLogger(GetType().Name);

                InitEvent();
                // Init guards itself with isInit. When the Loaded handler calls it again, nothing
                // is run twice.
                Init();
                //this is the size your design has been optimized for
                DpiUtil.BaseSize = new SizeF(1920, 1080);

                InitNotificationContent();
            }
            catch (Exception ex)
            {
                log.Error("WhiteBoardCanvas Constructors", ex);
            }
        }
        /// <summary>
        /// 分屏时候手指操作 
        /// </summary>
        public void ShowSplitGestureTip()
        {
            if (Constants.IsTouchable)
            {
                // Key 20 is the split-screen tip. The tip is shown only on touch-capable hardware.
                NotificationManager.Show(notificationContentDic[20], "WindowArea", notificationTimeSpan);
            }
        }

        /// <summary>
        /// 初始化画布上的元素
        /// </summary>
        public void Init()
        {
            // isInit is set before the steps run. If one of them throws, the flag stays true and
            // later calls do not retry.
            if (this.isInit)
            {
                return;
            }
            try
            {
                this.isInit = true;
                // Ink is set up first, then file 0, the tools, the split tools and roaming, in
                // that fixed order.
                this.InitInk();
                this.InitFile(0);
                this.InitTools();
                this.InitSplitTools();
                this.InitRoaming();
            }
            catch (Exception ex)
            {
                this.log.Error("WhiteBoardCanvas Init", ex);
            }
        }

        public void UnInit()
        {
            // Does nothing unless Init has completed its flag set, so Dispose can be called more
            // than once.
            if (!this.isInit)
            {
                return;
            }

            // The flag is cleared first, so the next Loaded runs Init again.
            this.isInit = false;

            this.OnCleanAtoms();
            this.UnInitTool();

            this.UnitRoaming();
            // The tool canvas children are removed last, after the tools are uninitialised.
            this.ToolCanvas.Children.Clear();
        }

        public void Dispose()
        {
            // Dispose only undoes Init. The Unloaded handler calls it, after detaching from the
            // owner window.
            this.UnInit();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new UICanvasPeer(this);
        }

        #region Properties
        public void SetInkControlType(Internal.InkControl.AppTypeEnum appType = Internal.InkControl.AppTypeEnum.WhiteBoard)
        {
            this.inkControl.AppType = appType;
            // Change notifications for CanPrev and CanNext are raised only for non-whiteboard
            // types. Switching back to WhiteBoard does not notify them.
            if (IsNotWhteBoard)
            {
                this.SetPropretyChanged(this, "CanPrev");
                this.SetPropretyChanged(this, "CanNext");
            }
        }

        public void DisableMenuItem()
        {
            this.canvas.ContextMenu = null;
        }
        #endregion

        private void InitNotificationContent()
        {
            // Entries are added with Add, so running this method a second time on the same
            // dictionary throws on the duplicate keys. The constructor calls it once.
            if (notificationContentDic == null)
            {
                notificationContentDic = new Dictionary<int, NotificationContent>();
            }
            //翻页提示
            notificationContentDic.Add(1, new NotificationContent()
            {
                Title = "",
                Message = "多指可翻页",
                IconPath = "pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/multipageturn.png",
                Width = 230,
                Height = 70,
                IconHeight = 55,
                IconWidth = 44
            });
            //橡皮提示
            notificationContentDic.Add(2, new NotificationContent()
            {
                Title = "",
                Message = "五指并拢，手掌擦除笔迹",
                IconPath = "pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/handeraser.png",
                Width = 286,
                Height = 70,
                IconHeight = 53.39,
                IconWidth = 62,
            });

            //选择提示
            notificationContentDic.Add(3, new NotificationContent()
            {
                Title = "",
                Message = "选择模式下，单指滑动即可选择内容",
                IconPath = "pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/onefingerslideselection.png",
                Width = 381,
                Height = 70,
                IconHeight = 70,
                IconWidth = 98
            });

            // 缩放提示
            notificationContentDic.Add(4, new NotificationContent()
            {
                Title = "",
                Message = "双指可缩放、移动",
                IconPath = "pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/twopointzoom.png",
                Width = 286,
                Height = 70,
                IconHeight = 55.11,
                IconWidth = 51.5
            });

            // 分屏提示
            notificationContentDic.Add(20, new NotificationContent()
            {
                Title = "",
                Message = "分屏书写时，暂时关闭手掌橡皮，白板漫游，缩放功能",
                IconPath = "pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/splitGestureTip.png",
                Width = 380,
                Height = 78,
                IconHeight = 62,
                IconWidth = 114.2
            });

            // 白板模式拖动画布提示
            notificationContentDic.Add(100, new NotificationContent()
            {
                Title = "",
                Message = "按住空格键或Alt键均可拖动画布",
                IconPath = "pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Images/space.png",
                Width = 420,
                Height = 70,
                IconHeight = 25,
                IconWidth = 150
            });
        }

        /// <summary>
        /// 重置白板
        /// </summary>
        public void ResetWhiteBoard()
        {
            // Re-arms the gesture tip, so the next ShowGestureTip can show one again.
            this.IsNeedShowGestureTip = true;
            this.OnCleanAtoms();
            this.CleanSelect();
            // In screen mode the board resets to the pen tool; otherwise it resets to no active
            // tool.
            if (GlobalConfig.IsScreen == true)
            {
                SetActiveTool("pen");
            }
            else
            {
                SetActiveTool(null);
            }

            this.CleanUro2UndoList();
            //清空剪切板
            this.LastClipObject = null;
            this.isSlideChanged = false;
        }

        private void InitEvent()
        {
            // Loaded and Unloaded pair up: Unloaded disposes the canvas and Loaded builds it
            // again. These handlers are attached once, in the constructor.
            this.Loaded += this.WhiteBoardCanvas_Loaded;
            this.Unloaded += this.WhiteBoardCanvas_Unloaded;

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(WhiteBoardCanvas_DataContextChanged);
        }

        private void RbPasteClick(object sender, RoutedEventArgs e)
        {
            this.Paste(false, null);
        }

        private void UpdateCursor(int idx, double rotate)
        {
            // With a stylus over the canvas the cursor is hidden and the handle index is ignored.
            if (IsStylusOver)
            {
                this.Cursor = Cursors.None;
                return;
            }
            this.Cursor = Cursors.SizeAll;
            switch (idx)
            {
                // Case 0 uses a bitmap cursor built from the rotate resource. If the bitmap or
                // cursor cannot be created, it falls back to ScrollWE.
                case 0:
                    try
                    {
                        Cursor rotateCursor = BitmapCursor.CreateBmpCursor(new Bitmap(Properties.Resources.rotate));
                        this.Cursor = rotateCursor;
                    }
                    catch (Exception ex)
                    {
                        this.log.Error("Create Cursor Exception", ex);
                        this.Cursor = Cursors.ScrollWE;
                    }
                    break;
                case 5:
                    this.Cursor = Cursors.SizeAll;
                    break;
                case 10:
                    this.Cursor = Cursors.Hand;
                    break;
                case 13:
                    this.Cursor = Cursors.Pen;
                    break;
                default:
                    // Indexes above 9 that have no case of their own keep the SizeAll cursor set
                    // above.
                    if (idx > 9)
                    {
                        break;
                    }
                    // The handle index is shifted by a step from the rotation and wrapped back
                    // into 1..9. For example, index 8 shifted by 2 gives 10, and (10 - 1) % 9 + 1
                    // = 1, which selects SizeNWSE. C# remainder keeps the sign, so a sum of -1
                    // gives (-2) % 9 + 1 = -1, which leaves the cursor as SizeAll.
                    idx += UtilTools.GetAngleValue(rotate);
                    idx = (idx - 1) % 9 + 1;
                    switch (idx)
                    {
                        // Handles opposite each other in the 1..9 numbering share a resize cursor:
                        // 1 and 9, 2 and 8, 3 and 7, 4 and 6.
                        case 1:
                        case 9:
                            this.Cursor = Cursors.SizeNWSE;
                            break;
                        case 2:
                        case 8:
                            this.Cursor = Cursors.SizeNS;
                            break;
                        case 3:
                        case 7:
                            this.Cursor = Cursors.SizeNESW;
                            break;
                        case 4:
                        case 6:
                            this.Cursor = Cursors.SizeWE;
                            break;
                        case -1:
                            break;
                        default:
                            this.Cursor = Cursors.SizeAll;
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// 获取手势
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        private ApplicationGesture GetGesture(Point point1, Point point2)
        {
            // The angle of the line from point1 to point2 is sorted into four bands around ±180,
            // 0, -90 and 90 degrees. Each band is widened or narrowed by Constants.GestureXLimits.
            double angle = PointUtil.TwoPointIncludedAngleX(point1, point2);
            // Left when the angle is within 90 minus the limit of ±180. All comparisons are
            // strict, so an angle exactly on a band edge, or exactly ±180, matches no band.
            if ((-180 < angle && angle < -90 - Constants.GestureXLimits)
                || (90 + Constants.GestureXLimits < angle && angle < 180))
            {
                return ApplicationGesture.Left;
            }
            else if (-90 + Constants.GestureXLimits < angle && angle < 90 - Constants.GestureXLimits)
            {
                return ApplicationGesture.Right;
            }
            else if (angle > -90 - Constants.GestureXLimits && angle < -90 + Constants.GestureXLimits)
            {
                return ApplicationGesture.Up;
            }
            else if (angle > 90 - Constants.GestureXLimits && angle < 90 + Constants.GestureXLimits)
            {
                return ApplicationGesture.Down;
            }
            return ApplicationGesture.NoGesture;
        }

        private void WhiteBoardCanvas_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The tip runs before Init. The tip check reads CurPage, and the finally block in
                // ShowGestureTip disarms it even on failure.
                this.ShowGestureTip();
                this.Init();
                // baseCount counts the children that are not IBaseAtom, so children added at
                // design time are told apart from atoms.
                this.baseCount = 0;
                foreach (object o in this.Children)
                {
                    if (!(o is IBaseAtom))
                    {
                        this.baseCount++;
                    }
                }
                // Registers the owner window as a clipboard viewer and hooks its message loop into
                // WndProc, so clipboard and other window messages reach this canvas.
                NativeMethods.SetClipboardViewer(WindowUtil.GetWindowHandle(Window.GetWindow(this)));
                (PresentationSource.FromVisual(this) as HwndSource).AddHook(new HwndSourceHook(WndProc));
                this.ownerWindow = Window.GetWindow(this);
                // Keyboard, visibility and activation events are taken from the owner window, so
                // keys pressed anywhere in the window reach this canvas.
                this.ownerWindow.KeyDown += WhiteBoardCanvas_KeyDown;
                this.ownerWindow.KeyUp += WhiteBoardCanvas_KeyUp;
                this.ownerWindow.IsVisibleChanged += WhiteBoardCanvas_IsVisibleChanged;
                this.ownerWindow.Activated += OwnerWindow_Activated;
                this.ownerWindow.Deactivated += OwnerWindow_Deactivated;
                ChangeWinState(sender, ChangeType.Visable);
                ChangeWinState(sender, ChangeType.SizeChange);
                // The whiteboard id is made once per canvas instance as a 32-character hex GUID
                // and sent out with the TeacherUnionId dot type. Later loads reuse it.
                if (string.IsNullOrEmpty(uuidWhiteBoard))
                {
                    uuidWhiteBoard = Guid.NewGuid().ToString("N");
                    GernerMethod.SendDotModel(DotOperaType.TeacherUnionId, uuidWhiteBoard);
                }

                this.OnLoadAtoms(true);

                // The thumbnail canvas is added to the nearest Grid ancestor only if it has no
                // parent yet. This avoids adding it twice on repeated loads.
                if (this.NeedUpdateThums && this.thumbCanvas.Parent == null)
                {
                    ControlsTool.FindVisualParent<Grid>(this, false).Children.Add(this.thumbCanvas);
                    this.thumbCanvas.Margin = new Thickness(0, 0, 0, 0);
                }

                // 注册EventBus
                TurboRegionChangeHelper.Instance.Init(this);
            }
            catch (Exception ex)
            {
                this.log.Error("WhiteBoardCanvas_Loaded", ex);
            }
        }

        /// <summary>
        /// 显示初始化提示
        /// </summary>
        private void ShowGestureTip()
        {
            try
            {
                // 若是诗词预览，则不显示任何手势提示
                if (CurPage != null && CurPage.Atoms != null
                    && CurPage.Atoms.Any(p => p is PoemPreview))
                {
                    return;
                }

                //先关闭之前的
                NotificationManager.Close(null, "WindowArea");
                if (IsNeedShowGestureTip && GlobalConfig.IsScreen == true && !IsAltimeter)
                {
                    //4种模式提示类型
                    int type = 1;
                    // The tip key is chosen here. Random.Next excludes its upper bound, so PPT
                    // gets 1 or 2, whiteboard gets 2, 3 or 4, and document gets 2 or 3, with 3
                    // remapped to 4. PPT on double-sided infrared always gets 2. Any other app
                    // type keeps 1.
                    if (IsPPT && (Constants.PlatformInfo?.IsDoubleSideInfrared ?? false))
                    {
                        type = 2;
                    }
                    else
                    {
                        // A new local Random is created here and hides the class field of the same
                        // name.
                        Random random = new Random();
                        if (IsPPT)
                        {
                            type = random.Next(1, 3);
                        }
                        else if (IsWhiteBoard)
                        {
                            type = random.Next(2, 5);
                        }
                        else if (IsDocument)
                        {
                            type = random.Next(2, 4);
                            type = type == 3 ? 4 : type;
                        }
                    }

                    if (notificationContentDic.ContainsKey(type))
                    {
                        NotificationManager.Show(notificationContentDic[type], "WindowArea", notificationTimeSpan);
                    }
                }
                else if (GlobalConfig.IsScreen != true && IsWhiteBoard && notificationContentDic.ContainsKey(100))
                {
                    NotificationManager.Show(notificationContentDic[100], "WindowArea", notificationTimeSpan);
                }
            }
            catch (Exception ex)
            {
                this.log.Error(ex.StackTrace);
            }
            finally
            {
                // The tip is shown at most once until ResetWhiteBoard or Unloaded sets the flag
                // back to true.
                IsNeedShowGestureTip = false;
            }
        }

        private void WhiteBoardCanvas_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.ownerWindow != null)
            {
                // These three handlers are detached here. Activated and Deactivated stay attached
                // to the owner window.
                this.ownerWindow.KeyDown -= this.WhiteBoardCanvas_KeyDown;
                this.ownerWindow.KeyUp -= this.WhiteBoardCanvas_KeyUp;
                this.ownerWindow.IsVisibleChanged -= this.WhiteBoardCanvas_IsVisibleChanged;
            }
            // The tip is re-armed, so the next Loaded shows it again. Dispose then runs UnInit,
            // which lets Loaded run Init again.
            IsNeedShowGestureTip = true;
            this.Dispose();
        }
        /// <summary>
        /// 右键菜单加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridCM_Loaded(object sender, RoutedEventArgs e)
        {
            //菜单目录显示不出来时，更新IsOpen属性再打开
            if (contextMenuTransfrom == null)
            {
                //查找(根)父级Viewbox控件
                Viewbox viewbox = ControlsTool.FindVisualParent<Viewbox>(this, true);
                // The lookup stops if there is no Viewbox ancestor, and the handler stays
                // attached, so the next Loaded tries again.
                if (viewbox == null) return;
                ContainerVisual containerVisual = VisualTreeHelper.GetChild(viewbox, 0) as ContainerVisual;
                // The menu popup lives outside the Viewbox's visual tree. Giving it the Viewbox's
                // scale makes the menu scale with the board.
                contextMenuTransfrom = containerVisual.Transform as ScaleTransform;
                popup = ControlsTool.FindVisualParent<Popup>(gridCM, true);
                if (popup != null && contextMenuTransfrom != null)
                {
                    popup.RenderTransform = contextMenuTransfrom;
                    // The handler is removed only once both the popup and the scale are found.
                    // Closing and reopening the menu applies the new transform at once.
                    gridCM.Loaded -= this.GridCM_Loaded;
                    gridCM.IsOpen = false;
                    gridCM.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// 右键菜单加载打开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridCM_Opened(object sender, RoutedEventArgs e)
        {
            // The handler detaches itself on the first open. Popup animation is turned off once,
            // and later openings keep that setting.
            gridCM.Opened -= this.GridCM_Opened;
            if (popup != null)
            {
                popup.PopupAnimation = PopupAnimation.None;
            }
        }
    }
}
