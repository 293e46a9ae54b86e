/*
 * Manages the whiteboard canvas's split-view mode, in which the named InkControl children of
 * gdSplit act as separate drawing panes. InitSplitTools builds the splitViews dictionary once,
 * keyed by control name, and the TryGetSplitViewInfo lookups route stylus input to a pane by name,
 * device, device id or point. BeginSplit and EndSplit save and restore the main ink control and
 * rectangle visibility and recompute each pane's PenBound. Both then store this canvas's excluded
 * rectangles in unTurboRegions, keyed by GetHashCode, and call SendTurboRegion, which clips them
 * against the pen bounds and sends them through GlobalProperty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Internal;
using Com.Zenvelin.Internal.Ink;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.MsgModel;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.Utils;
using log4net;
using RG.WPF.Chemist;
using RG.WPF.Toolkit.Base;
using RG.WPF.Toolkit.Controls.Helper;
using RG.WPF.Toolkit.Model;
using RG.WPF.Poetry.Controls;
using CefSharp.Wpf;

namespace Com.Zenvelin.WhiteBoard
{
    public partial class WhiteBoardCanvas : Canvas, IUnTurbo, INotifyPropertyChanged, IDisposable, IPageCanvas
    {
        private ILog log = LogManager.GetLogger(typeof(WhiteBoardCanvas));
        private int baseCount;
        #region 变量1

        /// <summary>
        /// Backing field for IsSplitView; reading it does not start or end a split.
        /// </summary>
        private bool isSplitView;

        private ScaleTransform contextMenuTransfrom;
        private Popup popup;
        private bool isChangingPage;

        private Window ownerWindow;
        /// <summary>
        /// Saved by BeginSplit and put back by EndSplit, so the rectangle returns to its state
        /// before the split.
        /// </summary>
        private string uuidWhiteBoard;
        private Dictionary<int, NotificationContent> notificationContentDic;
        /// <summary>
        /// Split panes keyed by their InkControl name; null until InitSplitTools has run
        /// GetInkControls.
        /// </summary>
        private Dictionary<string, SplitViewInfo> splitViews;
        /// <summary>
        /// Guards InitSplitTools so the dictionary is built and the AndrVersionGetted handler is
        /// attached only once.
        /// </summary>
        private bool isIntied;
        /// <summary>
        /// Main ink control visibility saved by BeginSplit or InitSplitTools and restored by
        /// EndSplit.
        /// </summary>
        private Visibility lastInkVis;
        private Visibility rectVisiblity;
        public event Action<bool> SplitViewBeginChanged;
        private ToolType toolType;
        private IShareToolBar _curActiveTarget;
        private DispatcherTimer _shareToolBarTimer;
        /// <summary>
        /// Created on each BeginSplit and sent again on EndSplit, so the open and close duration
        /// records of one split share an id.
        /// </summary>
        private Guid beginSplitGuid;
        public const double MinEraserTouchSize = 40;

        private Tools.EraserTool tempEraTool;
        private double distance;
        private Point? downPoint;
        private double downSlideScale;
        private double lastLen;
        private StylusDevice curStylusDrive;
        private bool showScal;
        private Timer hideBgtimer;

        private bool? inRoaming;
        private double minVecY;
        private double maxVecY;
        private double minVecX;
        private double maxVecX;
        private bool allowLeft;
        private bool allowRight;
        private bool allowTop;
        private bool allowBottom;
        private SimTransfer.KalmanFacade kalman;
        private int changeType;
        public bool? IsMicrosoftOpenPPT;
        private Cursor spaceCursor;
        private int curType;
        public PenSettingWindow PenSetting;
        private bool otherStylusUpCanChangePage;
        public const double ZoomInRate = 0.6;
        public const double ZoomOutRate = 1.4;
        public bool IsShowSixiansangeEditTipShown;
        public bool IsGettingPenSizeAndColor;
        private ToolManager toolManager;

        public int SupportMaxTouch
        {
            get
            {
                // A cached value of -1 means not yet computed. The first device's count always
                // replaces -1, and later devices win only if they have more stylus devices. For
                // example, tablets with 10 and 32 stylus devices give 32, which is then capped to
                // 20.
                if (supportMaxTouch == -1)
                {
                    foreach (TabletDevice device in Tablet.TabletDevices)
                    {
                        supportMaxTouch = supportMaxTouch > device.StylusDevices.Count ? supportMaxTouch : device.StylusDevices.Count;
                    }
                    log.Debug($"获取到系统最多支持触摸点位：{supportMaxTouch},当超过20点的时候，固定20个点");
                    // The cap is applied after logging, so the log shows the raw system count.
                    supportMaxTouch = supportMaxTouch > 20 ? 20 : supportMaxTouch;
                }
                return supportMaxTouch;
            }
        }
        private bool isAddImgScaling;
        private SizeGripContext resizingContext;
        private IBaseAtom curAtomClone;
        private bool advanceOnClick;

        public bool IsSplitView
        {
            set
            {
                isSplitView = value;
                SetPropretyChanged(this, "IsSplitView");
                // Each set runs BeginSplit or EndSplit even when the value is unchanged, and
                // listeners are notified before either one runs.
                if (isSplitView)
                {
                    BeginSplit();
                }
                else
                {
                    EndSplit();
                }
            }
            get { return isSplitView; }
        }
        public Brush DefalutPenColor
        {
            get
            {
                // Black normally and white in deep color mode.
                Brush color = Brushes.Black;
                if (IsDeepColorMode)
                {
                    color = Brushes.White;
                }
                // Reading this property also pushes the color to every split pane at width 3
                // through SetAttributes, which sends one color dot per pane.
                foreach (var splitViewInfo in splitViews)
                {
                    // The brush is converted to a Color through its string form, because
                    // SetAttributes needs a Color.
                    Color colors = (Color)ColorConverter.ConvertFromString(color.ToString());
                    SetAttributes(splitViewInfo.Key, colors, 3);
                }
                return color;
            }
        }
        private int lastKeyVTime;
        private StylusDevice inputDevice;

        public Rect TurboRegion
        {
            get
            {
                // A fixed 1920 by 1080 region; the setter discards any value given.
                return new Rect(0, 0, 1920, 1080);
            }
            set
            {
            }
        }
        #endregion

        #region 变量2

        private IDrawTool lastActiveTool;
        private Timer changeBackgroundThumbTimer;
        private int changeShapeNum;
        private Color bgColor;
        private LassoTool currentLassoTool;
        private PointerTool currentMultiSelect;
        private bool isDeepColorMode;
        private bool canRomeInPC;
        #endregion

        #region 成员属性

        public bool IsRomingKeydown;

        public Point LastCloudImgPoint;
        public Point LastInsertImgPoint;
        public int LastInsertImgCount;
        public Point LastAppImgPoint;
        public int LastAppImgCount;

        #endregion

        #region 结束事件

        private bool isQuitMode;
        private ChromiumWebBrowser chromiumWebBrowser;
        private SlidePage curPage;
        private FileContent curFile;
        private bool isCreatingThumb;
        private bool isInit;
        private bool isDeletePagesFromHttp;
        private PenDrawingAttributes inkDA;
        private InkType penType;
        private Canvas thumbCanvas;

        #endregion

        #region ist版本

        private bool isSlideChanged;
        private RecognizedShape recognizedShape;
        private Path currentPath;
        private PoetryCardControl poetryCardControl;
        private MathCardWindow mathCardWindow;
        private MathWindow mathWindow;
        #endregion
        #region 切换页面时候加载问题调整2021年1月25日

        public bool IsLoadAtom;
        public int WaitLoadAtom;

        #endregion
        #region AndriodVesion

        private int? andriodVersion
        {
            get;
            set;
        }

        #endregion

        #region 界面元素

        // canvas, gridCM, rectangle, bdCanvas, ToolCanvas, pageBorder, showMsg, cbShowMsg, inkControl, lasso,
        // mulitSelect, gdSplit, inkControlSplitView_1 and inkControlSplitView_2 are the named elements of
        // WhiteBoardCanvas.xaml.

        #endregion

        #region Turbo

        private bool enableTurbo;

        public List<Rect> UnTurboRegions
        {
            set
            {
            }
            get
            {
                List<Rect> rects = new List<Rect>();
                // Without an owner control the list is empty. Each rectangle is built by
                // translating an element's top-left and bottom-right corners into this canvas's
                // coordinates.
                if (OwnerControl != null)
                {
                    // In split view the two split grids and the end-split button are excluded;
                    // otherwise the user head, the tool stack and the right grid are excluded.
                    if (IsSplitView)
                    {
                        Point leftTop = OwnerControl.gdSplit_1.TranslatePoint(new Point(), this);
                        Point rightBottom = OwnerControl.gdSplit_1.TranslatePoint(new Point(OwnerControl.gdSplit_1.ActualWidth, OwnerControl.gdSplit_1.ActualHeight), this);
                        Rect region = new Rect(leftTop, rightBottom);
                        rects.Add(region);

                        leftTop = OwnerControl.btnEndSplit.TranslatePoint(new Point(), this);
                        rightBottom = OwnerControl.btnEndSplit.TranslatePoint(new Point(OwnerControl.btnEndSplit.ActualWidth, OwnerControl.btnEndSplit.ActualHeight), this);
                        region = new Rect(leftTop, rightBottom);
                        rects.Add(region);

                        leftTop = OwnerControl.gdSplit_2.TranslatePoint(new Point(), this);
                        rightBottom = OwnerControl.gdSplit_2.TranslatePoint(new Point(OwnerControl.gdSplit_2.ActualWidth, OwnerControl.gdSplit_2.ActualHeight), this);
                        region = new Rect(leftTop, rightBottom);
                        rects.Add(region);
                    }
                    else
                    {
                        var leftTops = OwnerControl.userHead.TranslatePoint(new Point(), this);
                        var rightBottoms = OwnerControl.userHead.TranslatePoint(new Point(OwnerControl.userHead.ActualWidth, OwnerControl.userHead.ActualHeight), this);
                        var regions = new Rect(leftTops, rightBottoms);
                        rects.Add(regions);

                        leftTops = OwnerControl.StkAllTool.TranslatePoint(new Point(), this);
                        rightBottoms = OwnerControl.StkAllTool.TranslatePoint(new Point(OwnerControl.StkAllTool.ActualWidth, OwnerControl.StkAllTool.ActualHeight), this);
                        regions = new Rect(leftTops, rightBottoms);
                        rects.Add(regions);

                        leftTops = OwnerControl.gridRight.TranslatePoint(new Point(), this);
                        rightBottoms = OwnerControl.gridRight.TranslatePoint(new Point(OwnerControl.gridRight.ActualWidth, OwnerControl.gridRight.ActualHeight), this);
                        regions = new Rect(leftTops, rightBottoms);
                        rects.Add(regions);
                    }
                }
                return rects;
            }
        }

        #endregion

        #region UntrubowinInterface

        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        public static extern bool SetProcessWorkingSetSize(IntPtr proc, int min, int max);

        #endregion

        #region 分屏信息查找

        public bool TryGetSplitViewInfo(string name, out SplitViewInfo info)
        {
            // Returns the first pane whose ink control has this name. Any exception, for example
            // when splitViews has not been built, is logged and reported as not found.
            try
            {
                info = null;
                foreach (SplitViewInfo item in splitViews.Values)
                {
                    if (item.SplitInkControl.Name == name)
                    {
                        info = item;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                log.Error("TryGetSplitViewInfo:" + ex);
                info = null;
                return false;
            }
        }

        /// <summary>
        /// Matches by reference, so only the exact device object stored when a stylus first touched
        /// the pane is found. Unlike the name and point overloads, this one does not catch
        /// exceptions.
        /// </summary>
        public bool TryGetSplitViewInfo(InputDevice inputDevice, out SplitViewInfo info)
        {
            info = null;
            foreach (SplitViewInfo item in splitViews.Values)
            {
                if (ReferenceEquals(inputDevice, item.InputDevice))
                {
                    info = item;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches on the device id, so a different device object with the same id is found; panes
        /// with no device are skipped.
        /// </summary>
        public bool TryGetSplitViewInfo(int inputDeviceID, out SplitViewInfo info)
        {
            info = null;
            foreach (SplitViewInfo item in splitViews.Values)
            {
                if (item.InputDevice != null && inputDeviceID == item.InputDevice.Id)
                {
                    info = item;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the first pane whose PenBound contains the point, in canvas coordinates.
        /// Exceptions are logged and reported as not found.
        /// </summary>
        public bool TryGetSplitViewInfo(Point point, out SplitViewInfo info)
        {
            try
            {
                info = null;
                foreach (SplitViewInfo item in splitViews.Values)
                {
                    if (item.SplitInkControl.PenBound.Contains(point))
                    {
                        info = item;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                log.Error("TryGetSplitViewInfo:" + ex);
                info = null;
                return false;
            }
        }

        #endregion

        #region 分屏开始与结束

        public void BeginSplit()
        {
            log.Debug("开始分屏...");
            // Tools are stopped before the split so that no stroke or erase carries over into the
            // panes.
            ActiveTool?.Stop();
            tempEraTool?.Stop();
            // The split grid is shown even when splitViews is null; in that case the method
            // returns before anything else changes.
            gdSplit.Visibility = Visibility.Visible;
            if (splitViews == null)
            {
                log.Debug("splitViews为null");
                return;
            }
            foreach (SplitViewInfo item in splitViews.Values)
            {
                item.SplitInkControl.Visibility = Visibility.Visible;
                // UpdateLayout makes ActualWidth and ActualHeight valid for a pane that was just
                // made visible, so the translated corners give its real bounds.
                item.SplitInkControl.UpdateLayout();
                Point leftTop = item.SplitInkControl.TranslatePoint(new Point(0, 0), this);
                Point rightBottom = item.SplitInkControl.TranslatePoint(new Point(item.SplitInkControl.ActualWidth, item.SplitInkControl.ActualHeight), this);
                item.SplitInkControl.PenBound = new Rect(leftTop, rightBottom);
                // Publishes the new bounds to Constants; this depends on PenBound having just been
                // set.
                SetConstantSplitRect(item);
                item.SplitInkControl.DefaultDrawingAttributes.PenType = inkDA.PenType;
                Matrix m = Matrix.Identity;
                // Calligraphy gets a skew matrix with M12 = 0.7. Calligraphy1 scales x by 0.45 and
                // then rotates by -15 degrees. Other pen types keep the identity matrix.
                if (inkDA.PenType == PenType.Calligraphy)
                {
                    m = new Matrix(1, .7, 0, 1, 0, 0);
                }
                else if (inkDA.PenType == PenType.Calligraphy1)
                {
                    m.Scale(0.45, 1);
                    m.Rotate(-15);
                }
                item.DefaultDrawingAttributes.StylusTipTransform = m;
                // The dynamic renderer gets the same bounds as the pane, so live ink uses the
                // pane's area.
                item.SplitInkControl.DynamicRenderer.InkPenBound = item.SplitInkControl.PenBound;
            }
            CanRoaming = false;
            // Visibility is saved before it is changed, so EndSplit can restore it.
            lastInkVis = inkControl.Visibility;
            inkControl.Visibility = Visibility.Collapsed;
            rectVisiblity = rectangle.Visibility;
            rectangle.Visibility = IsNotWhteBoard ? Visibility.Visible : Visibility.Collapsed;
            Constants.IsSplitView = true;
            beginSplitGuid = Guid.NewGuid();
            GernerMethod.SendDotModel(IsPPT ? DotOperaType.PPTSplitViewOpen : DotOperaType.WhiteBoardSplitViewOpen);
            // The duration record uses the new beginSplitGuid; EndSplit sends the same id.
            GernerMethod.SendDotModel(IsPPT ? DotOperaType.PPTSplitViewDuration : DotOperaType.WhiteBoardSplitViewDuration, beginSplitGuid);
            SplitViewBeginChanged?.Invoke(true);
            // The previous rectangles are kept in LastUnTurboRect before they are replaced,
            // because CanSendUpdateRegionMsg compares the two lists.
            if (unTurboRegions.Keys.Contains(GetHashCode()))
            {
                unTurboRegions[GetHashCode()].LastUnTurboRect = unTurboRegions[GetHashCode()].UnTurboRect;
                unTurboRegions[GetHashCode()].UnTurboRect = UnTurboRegions;
            }
            SendTurboRegion(false);
        }

        private static void SetConstantSplitRect(SplitViewInfo item)
        {
            // Pane names are tested for containing "1" and "2"; a name holding both digits would
            // set both constant slots.
            if (item.SplitInkControl.Name.Contains("1"))
            {
                Constants.SplitViewRect1 = item.SplitInkControl.PenBound;
                Constants.SplitControl1 = item.SplitInkControl;
            }
            if (item.SplitInkControl.Name.Contains("2"))
            {
                Constants.SplitViewRect2 = item.SplitInkControl.PenBound;
                Constants.SplitControl2 = item.SplitInkControl;
            }
        }

        private void SendTurboRegion(bool isNewTurboRegion = true, bool? isActive = null)
        {
            // SingleOrDefault returns null when no window is active, and throws if more than one
            // is marked active.
            TurboWinInfo activeInfo = unTurboRegions.Values.Where(p => p.IsWinActive).SingleOrDefault();
            if (activeInfo == null)
            {
                return;
            }
            if (!CanSendUpdateRegionMsg(activeInfo, isNewTurboRegion, isActive))
            {
                return;
            }
            // For a ChemistWindow only its own turbo region is sent, with coordinates truncated to
            // int, and the per-pane clipping below is skipped.
            if (activeInfo.ChangeWin is ChemistWindow)
            {
                Com.Zenvelin.Internal.GlobalProperty.Instance.SendSingleTurboRegion((int)activeInfo.TurboRegion.Left, (int)activeInfo.TurboRegion.Top, (int)activeInfo.TurboRegion.Right, (int)activeInfo.TurboRegion.Bottom, 3);
                Com.Zenvelin.Internal.GlobalProperty.Instance.SendUnTurboRegion(isNewTurboRegion, true, false);
                return;
            }
            // In split view each pane gets only the excluded rectangles that overlap its own pen
            // bounds.
            if (IsSplitView)
            {
                foreach (SplitViewInfo item in splitViews.Values)
                {
                    List<Rect> regions = UpdateRegion(item.SplitInkControl.PenBound);
                    item.SplitInkControl.UnTurboRegion = regions;
                    SetMask(regions);
                }
            }
            else
            {
                List<Rect> regions = UpdateRegion(inkControl.PenBound);
                inkControl.UnTurboRegion = regions;
                SetMask(regions);
            }
            Com.Zenvelin.Internal.GlobalProperty.Instance.SendTurboRegion(IsSplitView);
            Com.Zenvelin.Internal.GlobalProperty.Instance.SendUnTurboRegion(isNewTurboRegion, false, !IsSplitView);
        }

        /// <summary>
        /// Collects, from every registered window, each excluded rectangle clipped to rect. For
        /// example, rect (0,0,960,1080) and an excluded (900,0,200,100) give (900,0,60,100). A
        /// rectangle that only touches an edge intersects with zero width and is dropped, and one
        /// with no overlap gives Rect.Empty.
        /// </summary>
        private List<Rect> UpdateRegion(Rect rect)
        {
            List<Rect> regions = new List<Rect>();
            foreach (TurboWinInfo info in unTurboRegions.Values)
            {
                if (info.UnTurboRect != null && info.UnTurboRect.Count > 0)
                {
                    foreach (Rect unTurboRect in info.UnTurboRect)
                    {
                        Rect intersect = Rect.Intersect(rect, unTurboRect);
                        if (!intersect.IsEmpty && intersect.Width != 0 && intersect.Height != 0)
                        {
                            regions.Add(intersect);
                        }
                    }
                }
            }
            return regions;
        }

        private bool CanSendUpdateRegionMsg(TurboWinInfo infoItem, bool isNewWin, bool? isActive)
        {
            // Checks are made in order: an active window with a non-empty region, a new window, a
            // changed turbo region, then any current excluded rectangle that is missing from the
            // last list.
            if (infoItem.TurboRegion != Rect.Empty && isActive == true)
            {
                return true;
            }
            if (isNewWin)
            {
                return true;
            }
            if (!Equals(infoItem.LastTurboRegion, infoItem.TurboRegion))
            {
                return true;
            }
            // Only additions count here: a list that only lost rectangles compared with
            // LastUnTurboRect is treated as unchanged.
            foreach (Rect rect in infoItem.UnTurboRect)
            {
                if (!infoItem.LastUnTurboRect.Contains(rect))
                {
                    return true;
                }
            }
            return false;
        }

        public void EndSplit()
        {
            log.Debug("结束分屏");
            gdSplit.Visibility = Visibility.Collapsed;
            if (splitViews == null)
            {
                return;
            }
            // Per-pane touch, device and eraser state is cleared, so the next split starts with no
            // device bound to any pane.
            foreach (SplitViewInfo item in splitViews.Values)
            {
                item.TouchDownId = -1;
                item.IsEraserMode = false;
                item.SplitEraser = null;
                item.InputDevice = null;
                item.IsEraserInPen = false;
            }
            // Roaming is turned back on only outside PPT mode, while BeginSplit turns it off in
            // every mode.
            if (!IsPPT)
            {
                CanRoaming = true;
            }
            inkControl.Visibility = lastInkVis;
            // The tool that BeginSplit stopped is restarted on this canvas.
            ActiveTool?.Start(this);
            Constants.IsSplitView = false;
            SetAtomMouseHitTest(true);
            // The saved rectangle visibility is put back only when not in altimeter mode. In PPT
            // mode, when not on screen and with the pointer active, the rectangle is kept
            // collapsed instead.
            if (!IsAltimeter)
            {
                rectangle.Visibility = rectVisiblity;
                if (IsPPT && GlobalConfig.IsScreen == false && IsPointer)
                {
                    rectangle.Visibility = Visibility.Collapsed;
                }
            }
            SplitViewBeginChanged?.Invoke(false);
            GernerMethod.SendDotModel(IsPPT ? DotOperaType.PPTSplitViewClose : DotOperaType.WhiteBoardSplitViewClose);
            GernerMethod.SendDotModel(IsPPT ? DotOperaType.PPTSplitViewDuration : DotOperaType.WhiteBoardSplitViewDuration, beginSplitGuid);
            // Rect takes x, y, width and height, so this strip starts at y 980 and spans the full
            // 1920 width.
            inkControl.UnTurboRegion = new List<Rect> { new Rect(0, 980, 1920, 1080) };
            if (unTurboRegions.Keys.Contains(GetHashCode()))
            {
                unTurboRegions[GetHashCode()].LastUnTurboRect = unTurboRegions[GetHashCode()].UnTurboRect;
                unTurboRegions[GetHashCode()].UnTurboRect = UnTurboRegions;
            }
            SendTurboRegion(false);
        }

        #endregion

        #region 分屏画笔设置

        public void SetAttributes(string controlName, Color color, double width = 3)
        {
            // Unknown names and an unbuilt dictionary are ignored. The width goes into the pane's
            // PenSize, not its drawing attributes, and the color change is reported as a dot type.
            if (splitViews != null && splitViews.ContainsKey(controlName))
            {
                splitViews[controlName].SplitInkControl.DefaultDrawingAttributes.Color = color;
                splitViews[controlName].PenSize = width;
                splitViews[controlName].SplitInkControl.SetAttribute(splitViews[controlName].SplitInkControl.DefaultDrawingAttributes);
                int colorType = ConvertColor2DotType(color);
                GernerMethod.SendDotModel(IsPPT ? DotOperaType.PPTSplitViewPenColor : DotOperaType.WhiteBoardSplitViewPenColor, colorType);
            }
        }

        public void SetEraserMode(string controlName, bool isEraserMode)
        {
            // Throws if splitViews has not been built. A dot is sent only when eraser mode is
            // turned on.
            if (splitViews.ContainsKey(controlName))
            {
                splitViews[controlName].IsEraserMode = isEraserMode;
                log.Debug($"设置{controlName}的IsEraserMode为{isEraserMode}");
                if (isEraserMode)
                {
                    GernerMethod.SendDotModel(IsPPT ? DotOperaType.PPTSplitViewEraser : DotOperaType.WhiteBoardSplitViewEraser);
                }
            }
        }

        /// <summary>
        /// Returns the pane's IsStylusClickEraser flag and clears it, so each call to
        /// DisableEraserRender allows exactly one true result; unknown names give false.
        /// </summary>
        public bool CanRender(string name)
        {
            bool canRender = false;
            SplitViewInfo splitView = splitViews.Values.Where(p => p.SplitInkControl.Name == name).FirstOrDefault();
            if (splitView != null)
            {
                canRender = splitView.IsStylusClickEraser;
                splitView.IsStylusClickEraser = false;
            }
            return canRender;
        }

        public void DisableEraserRender(string name)
        {
            SplitViewInfo splitView = splitViews.Values.Where(p => p.SplitInkControl.Name == name).FirstOrDefault();
            if (splitView != null)
            {
                splitView.IsStylusClickEraser = true;
            }
        }

        /// <summary>
        /// Maps exact ARGB strings to small integers and returns 0 for any other color. In PPT or
        /// document mode "#FF0E6D37" gives 5; otherwise "#FFFFFFFF" gives 5 and "#FF0E6D37" gives
        /// 6.
        /// </summary>
        private int ConvertColor2DotType(Color color)
        {
            if (color.ToString() == "#FFFF5252")
            {
                return 2;
            }
            if (color.ToString() == "#FF000000")
            {
                return 1;
            }
            if (color.ToString() == "#FFFFC510")
            {
                return 3;
            }
            if (color.ToString() == "#FF0D63B4")
            {
                return 4;
            }
            if (IsPPT || IsDocument)
            {
                if (color.ToString() == "#FF0E6D37")
                {
                    return 5;
                }
            }
            else
            {
                if (color.ToString() == "#FFFFFFFF")
                {
                    return 5;
                }
                if (color.ToString() == "#FF0E6D37")
                {
                    return 6;
                }
            }
            return 0;
        }

        #endregion

        private void InitSplitTools()
        {
            if (!isIntied)
            {
                // Must run before the split methods, because they all read splitViews.
                GetInkControls();
                isIntied = true;
                lastInkVis = inkControl.Visibility;
                inkControl.AndrVersionGetted += InkControl_AndrVersionGetted;
            }
        }

        #region 方法2

        private void OwnerWindow_Activated(object sender, EventArgs e)
        {
            // On activation, focus is taken, the turbo helper is told the window is active, and
            // the current pen type is applied again.
            KeyFoucsOnWin();
            ChangeWinState(sender, ChangeType.Active);
            SetPenType((int)inkDA.PenType);
        }

        private void ChangeWinState(object sender, ChangeType type)
        {
            TurboRegionChangeHelper.Instance.WhiteboardChangeWinState(this, type);
        }

        #endregion

        private PenDrawingAttributes GetPenDrawingAttributes(string inkControlName)
        {
            // Known panes return their stored instance, so a caller's changes affect that pane;
            // unknown names get a new clone that belongs to no pane.
            if (splitViews != null && splitViews.ContainsKey(inkControlName))
            {
                return splitViews[inkControlName].DefaultDrawingAttributes;
            }
            log.Debug("SplitView不包含" + inkControlName);
            return new PenDrawingAttributes().Clone();
        }

        private void InitInkControl(InkControl inkControl)
        {
            if (inkControl == null)
            {
                log.Debug("inkControl为null");
                return;
            }
            // Each pane may track up to the capped system touch count; gestures and smart pen mode
            // are turned off.
            inkControl.PenMaxCount = SupportMaxTouch;
            inkControl.EnableGesture = false;
            inkControl.IsSplitView = true;
            inkControl.OnSmartPenMode = false;
        }

        private void SetMask(List<Rect> rects)
        {
        }

        /// <summary>
        /// 获取分屏操作的InkControl集合
        /// </summary>
        private void GetInkControls()
        {
            // The dictionary is replaced, not merged. Only InkControl children are used, and
            // Dictionary.Add throws if two have the same Name.
            splitViews = new Dictionary<string, SplitViewInfo>();
            foreach (var item in gdSplit.Children)
            {
                if (item is InkControl control)
                {
                    InitInkControl(control);
                    SplitViewInfo splitView = new SplitViewInfo()
                    {
                        SplitInkControl = control,
                        DefaultDrawingAttributes = new PenDrawingAttributes
                        {
                            PenType = PenType.Line,
                            PenCount = SupportMaxTouch
                        }.Clone(),

                        SplitEraser = null
                    };
                    // The pane's drawing attributes are assigned to the control, and every pane
                    // starts with the Line pen type.
                    control.DefaultDrawingAttributes = splitView.DefaultDrawingAttributes;
                    splitViews.Add(control.Name, splitView);
                }
            }
        }

        private void OnSplitViewModeStylusDown(StylusDownEventArgs e)
        {
            try
            {
                log.Debug("OnSplitViewModeStylusDown:");
                // Touches on sources that CheckCanTouch rejects are ignored before any pane
                // lookup.
                if (!CheckCanTouch(e.OriginalSource))
                {
                    return;
                }
                if (TryGetSplitViewInfo(e.GetPosition(this), out SplitViewInfo splitView))
                {
                    // A pane takes this stylus only if it has none or its stylus has left range,
                    // so a second stylus cannot take over while the first is still in range.
                    if ((splitView.InputDevice == null || !splitView.InputDevice.InRange))
                    {
                        splitView.InputDevice = e.StylusDevice;
                    }

                    // Only single taps start a board press; repeated taps are not forwarded.
                    if (e.TapCount == 1)
                    {
                        BoardMouseDown(e.GetPosition(this), splitView);
                    }
                }
                else
                {
                    log.Debug("未找到点位对应的分屏信息");
                }
            }
            catch (Exception ex)
            {
                log.Error("OnSplitViewModeStylusDown" + ex);
            }
        }

        private void OnSplitEraserMouseDown(SplitViewInfo splitViewInfo, Point point)
        {
            // Does nothing when the pane has no eraser; MouseDown is always called with false
            // here.
            if (splitViewInfo != null && splitViewInfo.SplitEraser != null)
            {
                log.Debug("OnSplitEraserDown");
                splitViewInfo.SplitEraser.MouseDown(point, false);
            }
        }

        private void OnSplitEraserMouseMove(Point point)
        {
            // The cursor is hidden only while the point is inside a pane that is in eraser mode;
            // other moves leave it unchanged.
            if (TryGetSplitViewInfo(point, out SplitViewInfo splitView) && splitView.IsEraserMode)
            {
                this.Cursor = Cursors.None;
                splitView.SplitEraser?.MouseMove(point);
            }
        }
    }
}
