/*
 * Keeps the whiteboard canvas's tool state in step with whichever toolbar drives it, and turns
 * some touch input into page turns or a temporary eraser. While CurActiveTarget is null the
 * canvas's own ToolManager answers ToolType, IsPen, IsEraser, IsLasso and IsPointer; once a shared
 * toolbar is set, its ToolMode answers instead. Toolbars become current through their Activated
 * event and stop being current through owner-window presses, hiding, or a 50 ms check after
 * deactivation. Each change raises property notifications and refreshes the pen settings panel.
 * Stylus-plugin controls have their actions queued on the dispatcher, and a single-touch swipe can
 * turn the page. A touch contact large enough on both sides switches to an eraser until the
 * contact ends.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Ink;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.Internal;
using Com.Zenvelin.Internal.Event;
using Newtonsoft.Json;
using Timer = System.Threading.Timer;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Documents;
using RG.WPF.Toolkit.Controls;
using static Com.Zenvelin.Internal.InkControl;
using Com.Zenvelin.WhiteBoard;
using Com.Zenvelin.WhiteBoard.Enums;
using RG.WPF.Toolkit.Base;
using RG.WPF.Toolkit.Controls.Helper;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Size = System.Windows.Size;
using System.Drawing;
using RG.WPF.Toolkit;
using System.Timers;
using Com.Zenvelin.Constant;
using System.Text.RegularExpressions;

namespace Com.Zenvelin.WhiteBoard
{
    public partial class WhiteBoardCanvas : Canvas, IPageCanvas, INotifyPropertyChanged, IUnTurbo, IDisposable
    {

        #region 触摸事件

        /// <summary>
        /// 用于在分屏时触发 PreviewTouchDown ,issue 分屏时对应窗口未创建控件未生成
        /// </summary>
        public event EventHandler<TouchEventArgs> BoardTouchDownEvent;
        /// <summary>
        /// Raises the event with this canvas as sender; the null-conditional call makes it a no-op
        /// when nothing is subscribed.
        /// </summary>
        private void InvokeBoardTouchDown(TouchEventArgs e)
        {
            BoardTouchDownEvent?.Invoke(this, e);
        }
        /// <summary>
        /// 用于在分屏时触发 PreviewTouchMove ,issue 分屏时对应窗口未创建控件未生成
        /// </summary>
        public event EventHandler<TouchEventArgs> BoardTouchMoveEvent;

        private void InvokeBoardTouchMove(TouchEventArgs e)
        {
            BoardTouchMoveEvent?.Invoke(this, e);
        }

        /// <summary>
        /// 用于在分屏时触发 PreviewTouchUp ,issue 分屏时对应窗口未创建控件未生成
        /// </summary>
        public event EventHandler<TouchEventArgs> BoardTouchUpEvent;
        private void InvokeBoardTouchUp(TouchEventArgs e)
        {
            BoardTouchUpEvent?.Invoke(this, e);
        }

        #endregion

        #region 符号事件

        public event EventHandler WhiteBoardChangePreEvent;
        public event EventHandler WhiteBoardChangeNextEvent;
        public event EventHandler<int> WhiteBoardChangeGotoPageEvent;

        #endregion

        #region 是否是自己的工具栏


        /// <summary>
        /// While a shared toolbar is current, the getter casts its ShareToolMode straight to
        /// ToolType, so the two enums must match by value. The setter only writes the canvas's own
        /// field, which is ignored until CurActiveTarget returns to null. It raises a notification
        /// only when the value really changes.
        /// </summary>
        public ToolType ToolType
        {
            get
            {
                if (!IsMySelf)
                {
                    return (ToolType)CurActiveTarget.ToolMode;
                }
                return toolType;
            }
            set
            {
                if (toolType != value)
                {
                    toolType = value;
                    this.SetPropretyChanged(this, "ToolType");
                }
            }
        }

        /// <summary>
        /// 当前是等待书写状态
        /// </summary>
        public bool IsPointer
        {
            // For the own toolbar, pointer means none of pen, eraser or lasso is active. Reading
            // this property also binds mulitSelect to the pointer tool the first time ToolManager
            // is available, so a read has a side effect.
            get
            {
                //IsMySelf 解决当toolManager加载好时，mulitSelect会自动激活并切换成等待模式
                var result = IsMySelf ? !IsPen && !IsEraser && !IsLasso : CurActiveTarget.ToolMode == ShareToolMode.Pointer;

                //这里是为了解决当选择切换成我的等待书写工具时，mulitSelect.IsChecked会被自动选中（因为新增将选中工具存储在toolmanager中了）
                if (this.currentMultiSelect == null && this.ToolManager != null)
                {
                    // 如果初始化成功,则可以进行数据绑定
                    currentMultiSelect = this.ToolManager.Tools[Tools.InkType.pointer.ToString()] as PointerTool;
                    // Runs at most once after a successful lookup, because currentMultiSelect is
                    // then non-null.
                    this.mulitSelect.DataContext = this.CurrentMultiSelect;
                }

                return result;
            }
        }

        /// <summary>
        /// 当前是画笔模式
        /// </summary>
        public bool IsPen
        {
            get
            {
                // A shared toolbar's mode is returned without touching Constants.IsPen, so that
                // global reflects only the canvas's own tool.
                if (!IsMySelf)
                {
                    return CurActiveTarget.ToolMode == ShareToolMode.Pen;
                }
                if (ToolManager == null || ToolManager.ActiveTool == null)
                {
                    Constants.IsPen = false;
                    return false;
                }

                // Mirrors the own-tool pen state into the global Constants.IsPen on every read,
                // and also when ToolManager or its active tool is missing.
                Constants.IsPen = ToolManager.ActiveTool.InkType == InkType.pen;

                return ToolManager.ActiveTool.InkType == InkType.pen;
            }
        }

        /// <summary>
        /// 当前是橡皮擦模式
        /// </summary>
        public bool IsEraser
        {
            get
            {
                if (!IsMySelf)
                {
                    return CurActiveTarget.ToolMode == ShareToolMode.Eraser;
                }
                // A missing ToolManager or active tool counts as not erasing.
                if (ToolManager?.ActiveTool == null)
                {
                    return false;
                }

                return ToolManager.ActiveTool.InkType == InkType.eraser;
            }
        }

        /// <summary>
        /// 当前是选择模式
        /// </summary>
        public bool IsLasso
        {
            get
            {
                if (!IsMySelf)
                {
                    return CurActiveTarget.ToolMode == ShareToolMode.Lasso;
                }
                if (ToolManager?.ActiveTool == null)
                {
                    return false;
                }
                //倍速的时候会报 Collection was modified; enumeration operation may not execute
                if (currentLassoTool == null)
                {
                    // 如果初始化成功,则可以进行数据绑定
                    CurrentLassoTool = this.ToolManager.Tools[Tools.InkType.lasso.ToString()] as LassoTool;
                    // The lasso control is bound only while currentLassoTool is still null. After
                    // a successful lookup, later reads skip this step.
                    this.lasso.DataContext = this.CurrentLassoTool;
                }
                return ToolManager.ActiveTool.InkType == InkType.lasso;
            }
        }

        /// <summary>
        /// 是否是自己的工具栏
        /// </summary>
        public bool IsMySelf => CurActiveTarget == null;

        /// <summary>
        /// 工具栏
        /// </summary>
        public IShareToolBar CurActiveTarget
        {
            get { return _curActiveTarget; }
            // Switching toolbars deactivates the old one or all of them, registers the new one,
            // activates it, and then republishes every derived property. The whole body is skipped
            // when the value is unchanged.
            set
            {
                try
                {
                    log.Debug($"before: {value} {ToolManager.ActiveTool}");
                    if (_curActiveTarget != value)
                    {
                        // The owner window's preview stylus and mouse handlers are attached only
                        // on the first real change, so they are never added twice.
                        if (_isFirstListen)
                        {
                            _isFirstListen = false;
                            this.ownerWindow.PreviewStylusDown += ShareToolBarWindow_PreviewStylusDown;
                            this.ownerWindow.PreviewMouseDown += ShareToolBarWindow_PreviewMouseDown;
                        }
                        // Null means the canvas takes its tools back, so every toolbar seen so far
                        // is deactivated, not just the current one.
                        if (value == null)
                        {
                            //反激活所有
                            this._shareToolBars.ForEach(t =>
                            {
                                t.Deactive();
                                t.IsActived = false;
                            });

                        }
                        else if (_curActiveTarget != null)
                        {
                            _curActiveTarget.Deactive();
                            _curActiveTarget.IsActived = false;
                        }
                        // The Contains check registers each toolbar and its four event handlers
                        // once, however often it becomes current again.
                        if (value != null && !_shareToolBars.Contains(value))
                        {
                            this._shareToolBars.Add(value);
                            value.Activated += ShareToolBar_OnActivated;
                            value.Deactivated += ShareToolBar_OnDeactivated;
                            value.IsVisibleChanged += ShareToolBar_IsVisibleChanged;
                            value.ToolModeChanged += ShareToolBar_ToolModeChanged;
                        }

                        // The field is assigned before Active() is called. If activation raises
                        // Activated, ShareToolBar_OnActivated sets the same value and the equality
                        // check makes that call a no-op.
                        _curActiveTarget = value;
                        if (value != null)
                        {
                            value.Active();
                            value.IsActived = true;
                        }
                        // Every one of these properties reads CurActiveTarget, so all of them must
                        // be re-queried after a switch.
                        this.SetPropretyChanged(this, "ToolType");
                        this.SetPropretyChanged(this, "IsPointer");
                        this.SetPropretyChanged(this, "IsPen");
                        this.SetPropretyChanged(this, "IsEraser");
                        this.SetPropretyChanged(this, "IsLasso");
                        this.SetPropretyChanged(this, "PenColor");
                        this.SetPropretyChanged(this, "PenTypeIconFontMain");
                        this.PenSetting?.penSettingControl.ShareToolBar_UpdatePen(CurActiveTarget);

                        // Without an OwnerControl, the pen panel is found through the visual tree.
                        // The search stops if the canvas has no parent window, if the window has
                        // no PresentationSource (it is closing or closed), or if no
                        // WhiteBoardControl is found.
                        if (this.OwnerControl == null)
                        {
                            var ownerWindow = this.FindVisualParent<Window>(false);
                            if (ownerWindow == null)
                            {
                                log.Debug("ShareToolBar - 获取父窗体对象 Parent is Null");
                                return;
                            }

                            if (PresentationSource.FromVisual(ownerWindow) == null)
                            {
                                log.Debug("ShareToolBar - 获取父窗体对象 Parent is Closing");
                                return;
                            }

                            // 可能在窗口关闭后才调用这个监听事件,你说坑不坑爹
                            var whiteboardControl = ownerWindow.FindVisualChild<WhiteBoardControl>(false);
                            if (whiteboardControl == null)
                            {
                                log.Debug("ShareToolBar - 获取WhiteboardControl is Null");
                                return;
                            }

                            whiteboardControl.penSettingControl.ShareToolBar_UpdatePen(CurActiveTarget);
                        }
                        else
                        {
                            //临时橡皮界面问题
                            this.OwnerControl.penSettingControl.ShareToolBar_UpdatePen(CurActiveTarget);
                        }
                    }
                    log.Debug($"after: {value} {ToolManager.ActiveTool}");
                }
                catch (Exception ex)
                {
                    // Any exception is logged and swallowed, so the steps that already ran stay in
                    // effect.
                    log.Error(ex);
                }
            }
        }

        private void ShareToolBar_ToolModeChanged(object sender, ShareToolMode e)
        {
            // Mode changes from toolbars that are not current do not affect the derived
            // properties, so they are ignored.
            if (this.CurActiveTarget == sender)
            {
                this.SetPropretyChanged(this, "ToolType");
                this.SetPropretyChanged(this, "IsPointer");
                this.SetPropretyChanged(this, "IsPen");
                this.SetPropretyChanged(this, "IsEraser");
                this.SetPropretyChanged(this, "IsLasso");
                this.SetPropretyChanged(this, "PenColor");
                this.SetPropretyChanged(this, "PenTypeIconFontMain");
            }
        }

        /// <summary>
        /// 工具栏隐藏时，如果当前是工具焦点，置空当前工具焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShareToolBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hiding the current toolbar hands the tools back to the canvas. Equals compares the
            // boxed bool in NewValue.
            if (CurActiveTarget == sender && Equals(e.NewValue, false))
            {
                CurActiveTarget = null;
            }
        }

        private void ShareToolBarWindow_PreviewStylusDown(object sender, StylusDownEventArgs e)
        {
            log.Debug("ShareToolBarWindow_PreviewMouseDown");
            ShareToolBarWindowPreviewDown(e.OriginalSource);
        }


        public void ShareToolBarWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A stylus press also reaches this handler as a mouse press. Skipping it while the
            // stylus is over the window keeps a single press from being processed twice.
            if (this.ownerWindow.IsStylusOver)
            {
                return;
            }
            log.Debug("ShareToolBarWindow_PreviewMouseDown");
            ShareToolBarWindowPreviewDown(e.OriginalSource);
        }

        /// <summary>
        /// Decides whether a press in the owner window keeps the shared toolbar current. Color
        /// elements always keep it, and other named elements keep it only if the toolbar lists
        /// them. Any other source, including one that is not a DependencyObject, clears
        /// CurActiveTarget.
        /// </summary>
        private void ShareToolBarWindowPreviewDown(object originalSource)
        {
            if (IsMySelf)
            {
                return;
            }
            if (originalSource is DependencyObject obj)
            {
                ShareToolName shareToolName = ShareToolBarHelper.GetShareToolName(obj);

                if ((shareToolName == ShareToolName.Color) || (shareToolName != ShareToolName.None &&
                    CurActiveTarget.ShareToolNames.Contains(shareToolName)))
                {
                    // A toolbar that is a Window is also given window focus so it keeps input
                    // after the press.
                    if (this.CurActiveTarget is Window toolBar)
                    {
                        //如果点击了工具栏 工具栏获取焦点,
                        toolBar.Activate();
                    }

                    CurActiveTarget.Active();
                    return;
                }
            }

            this.CurActiveTarget = null;
        }

        /// <summary>
        /// Only the most recently deactivated toolbar is remembered, so when several deactivate
        /// quickly the timer checks just the last one.
        /// </summary>
        private IShareToolBar _deactivatedShareToolBar;

        /// <summary>
        /// Deactivation is not acted on at once. A 50 ms timer first checks which window became
        /// active, so switching focus between the toolbar and its owner does not drop the toolbar.
        /// </summary>
        private void ShareToolBar_OnDeactivated(object sender, EventArgs e)//响应ShareToolBar_OnActivated
        {
            log.Debug("ShareToolBar_OnDeactivated");
            var shareToolBar = sender as IShareToolBar;
            if (shareToolBar != null)
            {
                // A toolbar without an owner window is deactivated directly, and CurActiveTarget
                // is left as it is.
                if (shareToolBar.Owner == null)
                {
                    LogUtil.Log.Debug("ShareToolBar.Owner is null");
                    shareToolBar.Deactive();
                    return;
                }

                // An owner without a PresentationSource is closing or closed, so nothing is
                // scheduled.
                if (PresentationSource.FromVisual(shareToolBar.Owner) == null)
                {
                    return;
                }
                _deactivatedShareToolBar = shareToolBar;
                if (_shareToolBarTimer == null)
                {
                    // The timer is created once and reused. Stopping and restarting it below
                    // restarts the 50 ms wait, so a burst of deactivations leads to a single
                    // check.
                    _shareToolBarTimer = new DispatcherTimer();
                    _shareToolBarTimer.Tick += (s, arg) =>
                    {
                        _shareToolBarTimer.Stop();
                        var deactivatedBar = _deactivatedShareToolBar;
                        // CurActiveTarget is cleared only if the active window handle belongs to
                        // neither the owner nor the toolbar itself.
                        IntPtr handle = NativeMethods.GetActiveWindow();
                        if (IsEqual(handle, deactivatedBar.Owner))
                        {
                            LogUtil.Log.Debug("当前激活的窗口是 父窗体");
                            return;
                        }
                        if (IsEqual(handle, deactivatedBar as Window))
                        {
                            LogUtil.Log.Debug("当前激活的窗口是 自己");
                            return;
                        }
                        this.CurActiveTarget = null;
                    };
                    _shareToolBarTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
                }
                _shareToolBarTimer.Stop();
                _shareToolBarTimer.Start();
            }
        }

        /// <summary>
        /// Compares the handle with the HwndSource behind the window. It returns false for a null
        /// window, such as a toolbar that is not a Window, and for a window that has no HwndSource.
        /// </summary>
        private bool IsEqual(IntPtr handle, Window window)
        {
            if (window == null)
                return false;
            if (PresentationSource.FromVisual(window) is HwndSource windowHwnd && windowHwnd.Handle == handle)
                return true;
            return false;
        }

        /// <summary>
        /// Activating any registered toolbar makes it current through the setter, which deactivates
        /// the previous one.
        /// </summary>
        private void ShareToolBar_OnActivated(object sender, EventArgs e)
        {
            var shareToolBar = sender as IShareToolBar;
            if (shareToolBar != null)
            {
                this.CurActiveTarget = shareToolBar;
            }
        }
        #endregion

        #region 第三方插件处理


        /// <summary>
        /// 725 消息协议处理触摸插件过程中的按钮等事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InkControl_StylusPluginObjectEvent(object sender, StylusPluginObjectEventArgs e)
        {
            // Dispatches on the runtime type of the shared InkConstants.StylusPlugInObject. Each
            // branch queues its work with BeginInvoke, so the action runs after this handler
            // returns. The shared object is cleared inside the queued work only after a successful
            // run.
            if (InkConstants.StylusPlugInObject != null)
            {
                if (InkConstants.StylusPlugInObject is StylusPlugInButton btn)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // For buttons, labels and text blocks, the control's InvokeAction runs and
                        // all touch and stylus captures are released. When there is no action, the
                        // type name is logged instead.
                        Action action = btn.InvokeAction;
                        if (action != null)
                        {
                            action();
                            ReleaseAllTouchCaptures();
                            ReleaseStylusCapture();
                            InkConstants.StylusPlugInObject = null;
                        }
                        else
                        {
                            log.Error(InkConstants.StylusPlugInObject != null
                                ? InkConstants.StylusPlugInObject.GetType().Name
                                : "StylusPlugInObject : InvokeAction is Null");
                        }
                    }));
                }

                if (InkConstants.StylusPlugInObject is StylusPlugInLabel lb)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Action action = lb.InvokeAction;
                        if (action != null)
                        {
                            action();
                            ReleaseAllTouchCaptures();
                            ReleaseStylusCapture();
                            InkConstants.StylusPlugInObject = null;
                        }
                        else
                        {
                            log.Error(InkConstants.StylusPlugInObject != null
                                ? InkConstants.StylusPlugInObject.GetType().Name
                                : "StylusPlugInObject : InvokeAction is Null");
                        }
                    }));
                }

                if (InkConstants.StylusPlugInObject is StylusPlugInTextBlock tb)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Action action = tb.InvokeAction;
                        if (action != null)
                        {
                            action();
                            ReleaseAllTouchCaptures();
                            ReleaseStylusCapture();
                            InkConstants.StylusPlugInObject = null;
                        }
                        else
                        {
                            log.Error(InkConstants.StylusPlugInObject != null
                                ? InkConstants.StylusPlugInObject.GetType().Name
                                : "StylusPlugInObject : InvokeAction is Null");
                        }
                    }));
                }

                // List items are handled by selecting them rather than running an action.
                if (InkConstants.StylusPlugInObject is ListBoxItem item)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        item.IsSelected = true;
                        ReleaseAllTouchCaptures();
                        ReleaseStylusCapture();
                        InkConstants.StylusPlugInObject = null;
                    }));
                }

                // The toggle button is captured by the stylus and clicked through its automation
                // peer. Unlike the other branches, this one leaves captures in place.
                if (InkConstants.StylusPlugInObject is StylusPlugInToggleButton toggleButton)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Stylus.Capture(toggleButton);
                        AutomationPeerHelper.InvokeIt(toggleButton);
                        InkConstants.StylusPlugInObject = null;
                    }));
                }

                if (InkConstants.StylusPlugInObject is StylusPlugInCheckBox cbBox)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Flips true and false and keeps null as null, so an indeterminate check
                        // box is left unchanged.
                        cbBox.IsChecked = cbBox.IsChecked == null ? (bool?)null : !cbBox.IsChecked.Value;
                        ReleaseAllTouchCaptures();
                        ReleaseStylusCapture();
                        InkConstants.StylusPlugInObject = null;
                    }));
                }
            }
        }
        #endregion

        #region 教师端翻页手势

        /// <summary>
        /// Reads a one-finger swipe from the recorded touch paths as a page turn. This happens only
        /// in the GeneralDeviceFormat app type.
        /// </summary>
        private void InkControl_PPTModeDeviceUpEvent(object sender, PPTModeDeviceUpEventArgs e)
        {
            if (inkControl.AppType != InkControl.AppTypeEnum.GeneralDeviceFormat)
            {
                return;
            }

            // c++先抬起2点触摸 ,之后还会抬起一个点的触摸，本来drawingContext里的点就会被清理掉
            if (e.TouchOverCount == 1 && MovePointsLists.Count <= 1)
            {
                // When one touch lifts and at most one path was recorded, the paths are simply
                // cleared.
                MovePointsLists.Clear();
                return;
            }

            // Recognition only runs when exactly one touch remains over the control at lift.
            if (e.TouchOverCount != 1)
            {
                return;
            }
            ApplicationGesture gesture = ApplicationGesture.NoGesture;

            // The ink control's gesture flag and first timestamp are reset so the next gesture
            // starts fresh.
            if (ReadyToGesture)
            {
                //开始翻页的判断
                inkControl.ReadyToGetsure = false;
                inkControl.FirstTimestamp = 0;

                // Each path with at least two points becomes a stroke with pressure 1 for the
                // recognizer. The first path that yields a gesture decides it, and the loop
                // iterates over a copy of the values.
                foreach (var points in MovePointsLists.Values.ToList())
                {
                    StrokeCollection inkData = new StrokeCollection();
                    if (points.Count >= 2)
                    {
                        StylusPointCollection s = new StylusPointCollection();
                        foreach (Point p in points)
                        {
                            s.Add(new StylusPoint(p.X, p.Y, 1));
                        }
                        Stroke stroke = new Stroke(s);
                        inkData.Add(stroke);
                        List<GestureRecognitionResult> results = Recognizer.Recognize(inkData).ToList();
                        if (results.Count >= 1)
                        {
                            if (results.First().ApplicationGesture == ApplicationGesture.NoGesture)
                            {
                                // If the recognizer finds nothing, the path's start and end points
                                // must be at least 15 apart, and the points must pass
                                // IsPointCanBeLine, before GetGesture classifies the direction.
                                // For example, (0,0) to (10,10) is about 14.1 apart and is
                                // skipped, while (0,0) to (20,0) goes on.
                                Vector v = Point.Subtract(points.First(), points.Last());
                                if (Math.Abs(v.Length) < 15)
                                    continue;
                                Point[] ps = points.ToArray();
                                if (!Com.Zenvelin.Utils.PointUtil.IsPointCanBeLine(ps))
                                    continue;
                                gesture = GetGesture(ps.First(), ps.Last());
                                break;
                            }
                            else
                            {
                                gesture = results.First().ApplicationGesture;
                                break;
                            }
                        }
                    }
                }
            }

            // The recorded paths are cleared whatever the outcome, so the next swipe starts empty.
            MovePointsLists.Clear();
            switch (gesture)
            {
                // Vertical swipes turn pages only when IsMicrosoftOpenPPT is false. Horizontal
                // swipes always do, with left going to the next page and right to the previous
                // one.
                case ApplicationGesture.Down:
                    if (IsMicrosoftOpenPPT == false)
                    {
                        AutomationPeerHelper.InvokeIt(OwnerControl.prePage);
                    }
                    break;
                case ApplicationGesture.Up:
                    if (IsMicrosoftOpenPPT == false)
                    {
                        AutomationPeerHelper.InvokeIt(OwnerControl.nextPage);
                    }
                    break;
                case ApplicationGesture.Left:
                    AutomationPeerHelper.InvokeIt(OwnerControl.nextPage);
                    break;
                case ApplicationGesture.Right:
                    AutomationPeerHelper.InvokeIt(OwnerControl.prePage);
                    break;
                case ApplicationGesture.NoGesture:
                    break;
            }

            //先发dot
            if (Constants.GestureEnableList.Contains(gesture))
            {
                // Enabled gestures are reported, and isChangingPage is held true for 500 ms. It is
                // reset on a thread-pool continuation, not on the dispatcher.
                GernerMethod.SendDotModel(DotOperaType.MulitGetsureInWhiteBoard);
                isChangingPage = true;
                Task.Delay(500).ContinueWith(_ =>
                {
                    isChangingPage = false;
                });
            }
        }
        #endregion

        #region  书写模式的橡皮擦
        /// <summary>
        /// Double-side infrared platforms use a fixed threshold of 70. A null PlatformInfo falls
        /// back to MinEraserTouchSize.
        /// </summary>
        public double MinEraserTouchCheckSize
        {
            get
            {
                var isDoubleSideInfrared = Constants.PlatformInfo?.IsDoubleSideInfrared;
                return isDoubleSideInfrared == true ? 70 : MinEraserTouchSize;
            }
        }

        public bool IsInTempEraser => tempEraTool != null;

        /// <summary>
        /// Ends the eraser that was started by a large contact. It does nothing while more than one
        /// touch is over the canvas, and it ends roaming when no temporary eraser exists.
        /// </summary>
        private void ResetTempEraTool(Point point)
        {
            if (TouchesOver.Count() > 1)
            {
                return;
            }

            if (tempEraTool != null)
            {
                log.Debug("ResetTempEraTool:取消画笔模式下的橡皮擦:InkType = " + ToolManager.ActiveTool.InkType.ToString());
                if (IsPen)
                {
                    // The ink control is hidden while the temporary eraser runs, so it is shown
                    // again only when the pen is the real tool.
                    this.inkControl.Visibility = Visibility.Visible;
                    log.Debug("ResetTempEraTool:设置inkConrol可见");
                }

                // Finishes the erase stroke and drops the input device before the tool is
                // released.
                this.BoardMouseUp(point);
                this.inputDevice = null;
                // When the eraser is itself the selected tool, Stop is skipped so the eraser the
                // user chose keeps running.
                if (IsEraser == false)
                {
                    tempEraTool.Stop();
                }
                else
                {
                    //会将橡皮擦重置了
                    log.Error("之前这里会将橡皮擦重置导致报错：5421");
                }

                tempEraTool = null;
                // This always evaluates to false here, because the field was just cleared.
                this.inkControl.IsEraserMode = tempEraTool != null;
                SetAtomMouseHitTest(true);

                this.ReleaseAllTouchCaptures();
                Mouse.Capture(null);
                Stylus.Capture(null);
            }
            else
            {
                EndRoming(false);
            }
        }


        /// <summary>
        /// Treats a single touch contact as a palm eraser when its bounds exceed
        /// MinEraserTouchCheckSize in both width and height. With a threshold of 70, an 80x90
        /// contact qualifies and an 80x60 contact does not. Pointer mode during PPT never
        /// qualifies. The method returns true whenever a temporary eraser exists, including one
        /// started earlier.
        /// </summary>
        public bool CheckSetEraserSizeV1(TouchPoint touchPoint)
        {
            if (IsPointer && Constants.IsMicrosoftOpenPPT != null)
            {
                return false;
            }

            var inputTouchPoint = touchPoint;
            var rec_In_Pen = inputTouchPoint.Bounds;

            log.Debug($"{inputTouchPoint.TouchDevice.Id}  rec_In_Pen.Bounds.Width={rec_In_Pen.Size.Width},rec.Bounds.Height={rec_In_Pen.Size.Height} Topleft{rec_In_Pen.TopLeft} rifhtbottom:{rec_In_Pen.BottomRight}");
            //宽度为x的横向画线
            if (rec_In_Pen.Width > MinEraserTouchCheckSize && rec_In_Pen.Height > MinEraserTouchCheckSize)
            {
                if (TouchesOver.Count() == 1)
                {
                    GernerMethod.SendDotModel(DotOperaType.StylusEraser);
                    // The current tool's stroke is ended at the contact position before the eraser
                    // takes over, so ink is not left half drawn.
                    ActiveTool.MouseUp(touchPoint.Position);
                    inputDevice = null;

                    if (inkControl.IsSupportTurbo)
                    {
                        log.Debug("先强制关闭书写加速");
                        inkControl.StopTurbo(true);
                    }

                    if (this.InRoaming == true)
                    {
                        this.EndRoming(true);
                    }

                    if (tempEraTool == null)
                    {

                        tempEraTool = ToolManager.Tools[InkType.eraser.ToString()] as EraserTool;
                    }

                    // The eraser takes over with the cursor hidden, its size range set, the ink
                    // control collapsed, and atom hit testing off. ResetTempEraTool undoes these
                    // steps.
                    tempEraTool.Start(this);
                    this.Cursor = Cursors.None;
                    //设置橡皮大小
                    SetEraserSizeRange(true);
                    this.inkControl.Visibility = Visibility.Collapsed;
                    SetAtomMouseHitTest(false);

                    // In pointer mode the canvas captures the stylus and mouse and clears the
                    // selection, so erasing does not act on selected items.
                    if (IsPointer)
                    {
                        Stylus.Capture(this);
                        Mouse.Capture(this);
                        CleanSelect();
                    }

                    inkControl.IsEraserMode = tempEraTool != null;
                }
            }
            return tempEraTool != null;
        }

        /// <summary>
        /// 设置橡皮擦大小
        /// </summary>
        /// <param name="isEraserInPen"></param>
        private void SetEraserSizeRange(bool isEraserInPen, SplitViewInfo splitView = null)
        {
            // Without a split view, the size range is applied only when ActiveTool is an
            // EraserTool. Otherwise only that split view's eraser is changed.
            if (splitView == null)
            {
                if (ActiveTool is EraserTool eraser)
                {
                    eraser.SetEraserSizeRange(isEraserInPen);
                }
            }
            else
            {
                splitView.SplitEraser?.SetEraserSizeRange(isEraserInPen);
            }
        }

        /// <summary>
        /// Split-view variant that changes the SplitViewInfo instead of canvas fields. It gives up
        /// when that view's ink control has more than one touch. It switches to eraser mode only
        /// when the view's TouchDownId is -1.
        /// </summary>
        private bool CheckSetEraserSizeSplit(TouchPoint touchPoint, SplitViewInfo splitViewInfo = null)
        {
            if (IsPointer && Constants.IsMicrosoftOpenPPT != null)
            {
                return false;
            }

            if (splitViewInfo == null) { return false; }
            var inputTouchPoint = touchPoint;
            var rec_In_Pen = inputTouchPoint.Bounds;

            log.Debug($"SplitView:{inputTouchPoint.TouchDevice.Id}  rec_In_Pen.Bounds.Width={rec_In_Pen.Size.Width},rec.Bounds.Height={rec_In_Pen.Size.Height} Topleft{rec_In_Pen.TopLeft} rifhtbottom:{rec_In_Pen.BottomRight}");
            //宽度为x的横向画线
            if (rec_In_Pen.Width > MinEraserTouchCheckSize && rec_In_Pen.Height > MinEraserTouchCheckSize)
            {
                var tovercount = splitViewInfo.SplitInkControl.TouchesOver.Count();
                if (splitViewInfo.SplitInkControl.TouchesOver.Count() > 1)
                {
                    return false;
                }

                if (splitViewInfo.TouchDownId == -1)
                {
                    log.Debug($"识别橡皮成功...");
                    splitViewInfo.SplitEraser?.MouseUp(touchPoint.Position);
                    splitViewInfo.InputDevice = null;

                    // IsEraserInPen is set only on the first entry into eraser mode, so later
                    // large contacts do not overwrite it.
                    if (!splitViewInfo.IsEraserMode)
                    {
                        splitViewInfo.IsEraserInPen = true;
                    }

                    splitViewInfo.IsEraserMode = true;
                    //设置橡皮大小
                    SetEraserSizeRange(true, splitViewInfo);
                }

            }
            // The report is sent whenever the early checks pass, even when the contact was too
            // small. The return value says whether the split eraser exists, not whether a switch
            // happened.
            GernerMethod.SendDotModel(IsPPT ? DotOperaType.EraserManualInPPT : DotOperaType.EraserManual);

            return splitViewInfo.SplitEraser != null;
        }

        #endregion



        #region 远程控制触摸

        /// <summary>
        /// Records each device's down time for the 400 ms window in OnPreviewTouchMove. A single
        /// large contact then starts the temporary eraser and is marked handled, so no further
        /// touch processing happens for it.
        /// </summary>
        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            base.OnPreviewTouchDown(e);

            if (IsSplitView)                    // 分屏模式下，返回
            {
                return;
            }

            int deviceId = e.TouchDevice.Id;
            var touchPoint = e.GetTouchPoint(Window.GetWindow(this));
            touchDeviceDownTime[deviceId] = e.Timestamp;
            if (tempEraTool == null && TouchesOver.Count() == 1)
            {
                if (this.CheckSetEraserSizeV1(touchPoint))
                {
                    // If no stylus device is in range yet, the current one is taken and erasing
                    // begins at its position on this canvas.
                    if (inputDevice == null || !inputDevice.InRange)
                    {
                        this.inputDevice = Stylus.CurrentStylusDevice;
                        var point = inputDevice.GetPosition(this);
                        BoardMouseDown(point);
                    }

                    log.Debug($"WhiteBoardTools OnPreviewTouchDown CheckSetEraserSize:");
                    e.Handled = true;
                    return;
                }
            }
        }

        /// <summary>
        /// A contact can become an eraser only within 400 ms of its recorded time. For example,
        /// with a down at 1000, a move at 1350 is tested and a move at 1450 is ignored. A
        /// successful test resets the recorded time.
        /// </summary>
        protected override void OnPreviewTouchMove(TouchEventArgs e)
        {
            base.OnPreviewTouchMove(e);
            if (IsSplitView)                    // 分屏模式下，返回
            {
                return;
            }


            var touchPoint = e.GetTouchPoint(Window.GetWindow(this));
            var rec = touchPoint.Bounds;
            int deviceId = e.TouchDevice.Id;

            if (touchDeviceDownTime.ContainsKey(deviceId) &&
                (e.Timestamp - touchDeviceDownTime[deviceId]) > 400)
            {
                return;
            }

            if (TouchesOver.Count() == 1 && tempEraTool == null)
            {

                if (this.CheckSetEraserSizeV1(touchPoint))
                {

                    touchDeviceDownTime[deviceId] = e.Timestamp;
                    if (inputDevice == null || !inputDevice.InRange)
                    {
                        this.inputDevice = Stylus.CurrentStylusDevice;
                        var point = inputDevice.GetPosition(this);
                        BoardMouseDown(point);
                    }

                    log.Debug($"WhiteBoardTools OnPreviewTouchMove CheckSetEraserSize");
                    e.Handled = true;
                    return;
                }
            }
        }

        protected override void OnPreviewTouchUp(TouchEventArgs e)
        {
            base.OnPreviewTouchUp(e);
            // The entry is removed on lift, even in split view, so a reused device id starts
            // without a stale timestamp.
            touchDeviceDownTime.Remove(e.TouchDevice.Id);
        }
        #endregion

        /// <summary>
        /// In split view, a stylus that leaves while its view's eraser is erasing has the erase
        /// ended at a default point, so erasing does not stay active after it leaves.
        /// </summary>
        protected override void OnStylusLeave(StylusEventArgs e)
        {
            base.OnStylusLeave(e);
            log.Debug("OnStylusLeave:" + e.StylusDevice.Id);
            if (IsSplitView && TryGetSplitViewInfo(e.StylusDevice, out SplitViewInfo splitView) &&
                splitView.SplitEraser != null && splitView.SplitEraser.IsErasering)
            {
                splitView.SplitEraser.MouseUp(new Point());
            }
        }
    }
}
