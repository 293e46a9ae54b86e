/*
 * Drives the user-head panel of a whiteboard window. It reacts when the data context switches
 * between a WhiteBoardCanvas and a UserModel, and restores or keeps each user's pen settings. It
 * sends login, logout, resource-window and return-to-desktop requests through the PipeInterfaces
 * singleton. Replies come back into PipeHandler, which routes them by message type to login-window
 * status, window-owner attachment, logout window selection and back-to-PPT handling. Init
 * registers the pipe handler and two EventBus handlers once, and UiControl_Unloaded removes them
 * after closing the tool windows. Most handlers dereference OwnerCanvas without a null check, so
 * the data context has to supply a canvas before they run.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Login;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Com.Zenvelin.WhiteBoard.Utils;
using EventCore;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.Controls.CommonTool;
using RG.WPF.Toolkit.Controls.Helper;
using System;
using Image = System.Windows.Controls.Image;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// userhead.xaml 的交互逻辑
    /// </summary>
    public partial class UserLeftPanel : UserControl, IUIContent, IDisposable
    {
        private ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Guards Init so handlers are registered only once. UiControl_Unloaded also checks it, so
        /// unregistering happens only while the panel is initialised.
        /// </summary>
        private bool isInit = false;
        public bool IsInit
        {
            get { return isInit; }
        }

        /// <summary>
        /// Handles the back-to-PPT and back-to-document operations. It gets its canvas from the
        /// OwnerCanvas setter and calls AdjustControlTextAction to relabel the close button.
        /// </summary>
        BackToPPTOrDocumentHelper backToPPTOrDocumentHelper = new BackToPPTOrDocumentHelper();

        public Point LeftTopLocationPoint
        {
            get
            {
                // Takes the panel's top-left corner in screen pixels, moves it 6 pixels up and
                // left, then divides by the DPI scale to get device-independent units. Example: at
                // 192 DPI the scale is 2, so the screen point (406, 206) becomes (200, 100).
                double dpiscale = DpiUtil.DPI / 96;
                Point point = new Point(0, 0);
                point = panelUser.PointToScreen(point);
                point.X = (point.X - 6) / dpiscale;
                point.Y = (point.Y - 6) / dpiscale;
                return point;
            }
        }

        /// <summary>
        /// Host window captured on Loaded, or lazily by CloseResourceHandler. BtnClose_Click closes
        /// it and CloseMateHandler checks whether it is visible.
        /// </summary>
        Window show;
        /// <summary>
        /// Holds the stream of the last downloaded head image, which Image_DataContextChanged
        /// assigns as the BitmapImage source.
        /// </summary>
        MemoryStream ms;
        WhiteBoardCanvas ownerCanvas;
        public WhiteBoardCanvas OwnerCanvas
        {
            get
            {
                return ownerCanvas;
            }
            set
            {
                this.ownerCanvas = value;
                // Keeps the helper pointed at the same canvas, so back-to-PPT operations act on
                // this panel's canvas.
                backToPPTOrDocumentHelper.OwnerCanvas = ownerCanvas;
            }
        }

        bool handWriteStatus = false;
        private bool HandWriteStatus
        {
            get
            {
                return handWriteStatus;
            }
            set
            {
                // Only a real change updates the tbMultiHandWrite toggle. Setting the same value
                // again leaves the toggle untouched.
                if (handWriteStatus != value)
                {
                    handWriteStatus = value;
                    tbMultiHandWrite.IsChecked = value;
                }
            }

        }

        /// <summary>
        /// Set when ShowHead_Click requests a login window. A FrmWhiteLoginHided message clears it,
        /// and a second click while it is set only clears it instead of starting another login.
        /// </summary>
        bool isLoginWindowShowed = false;
        private bool IsLoginWindowShowed
        {
            get
            {
                return isLoginWindowShowed;
            }
            set
            {
                if (isLoginWindowShowed != value)
                {
                    isLoginWindowShowed = value;
                }
            }
        }


        IntPtr mHwnd = IntPtr.Zero;
        private IntPtr Hwnd
        {
            get
            {
                // Resolved lazily and cached once the control is loaded and attached to a window.
                // Until then it returns IntPtr.Zero and tries again on the next read.
                if (mHwnd == IntPtr.Zero && this.IsLoaded)
                {
                    Window window = Window.GetWindow(this);
                    if (window != null)
                    {
                        mHwnd = WindowUtil.GetWindowHandle(window);
                    }
                }
                return mHwnd;
            }
        }

        public UserLeftPanel()
        {
            InitializeComponent();

            Init();
        }

        public void Init()
        {
            // Subscribes the lifecycle events and registers the pipe handler plus the EventBus
            // handlers for ids 15 and 23. The isInit check keeps a repeated call from registering
            // them twice.
            if (isInit) return;
            isInit = true;
            this.Loaded += UiControl_Loaded;
            this.Unloaded += UiControl_Unloaded;
            this.IsVisibleChanged += UiControl_IsVisibleChanged;
            this.DataContextChanged += UiControl_DataContextChanged;
            PipeInterfaces.Instances().Register(PipeHandler);
            EventBus.GetInstance().Register(15L, CloseResourceHandler);
            EventBus.GetInstance().Register(23L, CloseMateHandler);

            backToPPTOrDocumentHelper.AdjustControlTextAction = AdjustControlTextAction;
        }

        private void UiControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A WhiteBoardCanvas context becomes the owner. Otherwise the owner is looked up once
            // among the window's children, so a later UserModel context keeps the canvas already
            // found.
            if (this.DataContext is WhiteBoardCanvas)
            {
                OwnerCanvas = (WhiteBoardCanvas)this.DataContext;
            }
            else
            {
                if (OwnerCanvas == null)
                {
                    OwnerCanvas = Window.GetWindow(this).FindChildren<WhiteBoardCanvas>(false).FirstOrDefault();
                }
            }
            //切换用户存储上一次的笔
            string currentpen = ((int)InkConstants.PenType).ToString() ?? "";
            string newUserId = "";
            string oldUserId = "";
            // Pen configs are read with the key SavePenMode + user id + "_" + pen type number. For
            // example, mode "P", user 42 and pen type 1 give "P42_1".
            string saveMode = Constants.SavePenMode;
            if (this.DataContext is Com.Zenvelin.DataModel.UserModel)
            {
                newUserId = (this.DataContext as UserModel).Id.ToString() ?? "";
                // The new user's id is also published globally through Constants.UserID.
                Constants.UserID = newUserId;
                // Going from a canvas context to a user context loads the new user's stored pen
                // size and colour.
                if (e.OldValue is WhiteBoardCanvas && e.NewValue is UserModel)
                {
                    oldUserId = oldUserId = DataLayer.Instance.GetConfig(saveMode + newUserId + "_" + currentpen);
                    this.OwnerCanvas.SetPenSizeAndColorWithConfig(oldUserId);
                }
                if (e.OldValue is UserModel && e.NewValue is UserModel)
                {
                    UserModel oldUserModel = (e.OldValue as UserModel);
                    UserModel newUserModel = (e.NewValue as UserModel);
                    if (oldUserModel.Id == newUserModel.Id)//如果用户没有变化，说明只是白板右下方的菜单区栏变化,不需要判断替换
                        return;
                    // The pen logic below runs only when switching away from the user whose id
                    // reads "-1", and only on PPT, document or altimeter canvases.
                    if ((oldUserModel.Id.ToString() ?? "") == "-1")
                    {
                        if (OwnerCanvas.IsPPT || OwnerCanvas.IsDocument || OwnerCanvas.IsAltimeter)
                        {
                            // Scans the slide pages of the current file for any LineShape atom and
                            // stops at the first one found. A null CurFile counts as no writing.
                            bool isHaveLine = false;
                            if (OwnerCanvas.CurFile != null)
                            {
                                foreach (SlidePage SlidePage in OwnerCanvas.CurFile.SlidePages)
                                {
                                    if (isHaveLine)
                                        break;
                                    foreach (IAtom atom in SlidePage.Atoms)
                                    {
                                        if (atom.Shape is LineShape)
                                        {
                                            isHaveLine = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!isHaveLine)//判断如果未书写，将记录过的笔清空
                            {
                                oldUserId = DataLayer.Instance.GetConfig(saveMode + newUserId + "_" + currentpen);
                                this.OwnerCanvas.SetPenSizeAndColorWithConfig(oldUserId);
                                log.Info("判断未书写，替换配置属性。");
                            }
                            else
                            {
                                // When writing exists, the current pen settings are kept and saved
                                // through SavePenKindMode instead of being replaced by the stored
                                // config.
                                OwnerCanvas.SavePenKindMode();
                                log.Info("判断有书写，记录属性");
                            }
                        }
                    }
                }
            }
        }
        private void UiControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            if (Constants.IsShowAndHideWindow)//显示和隐藏窗口状态跳过
                return;
            try
            {
                // Showing creates a mutex and hiding disposes it. Document views use the
                // CommonDocument mutex and other non-PPT views use the instance mutex. PPT views
                // touch no mutex. In split view, hiding keeps the instance mutex. A null
                // OwnerCanvas throws here and is logged.
                if ((bool)e.NewValue)
                {
                    if (OwnerCanvas.IsPPT)
                    {
                    }
                    else
                    {

                        if (OwnerCanvas.IsDocument)
                        {
                            Com.Zenvelin.Login.Utils.MutexTool.CreateMutex(WhiteboardType.CommonDocument);
                        }

                        else
                        {
                            Com.Zenvelin.Login.Utils.MutexTool.Instance.CreateMutex();
                        }

                    }
                }
                else if (!(bool)e.NewValue)
                {
                    if (!OwnerCanvas.IsPPT)
                    {
                        if (OwnerCanvas.IsDocument)
                        {
                            Com.Zenvelin.Login.Utils.MutexTool.DisposeMutex(WhiteboardType.CommonDocument);
                        }
                        else if (!OwnerCanvas.IsSplitView)//分屏禁用独立窗口
                        {
                            Com.Zenvelin.Login.Utils.MutexTool.Instance.DisposeMutex();
                        }
                    }
                    // Hiding the panel closes the head popup in every mode.
                    PopupHead.IsOpen = false;
                }
            }
            catch (Exception ex) { log.Error("UiControl_IsVisibleChanged", ex); }

        }

        public void UnInit()
        {
            if (!isInit) return;
            // Only resets the flag. UiControl_Unloaded removes the handlers before it calls
            // Dispose, which reaches here.
            isInit = false;
        }

        public void Dispose()
        {
            UnInit();
        }

        public void UiControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Captures the host window and subscribes to its Closed event. The close button is
                // relabelled for PPT or document shows.
                show = Window.GetWindow(this);
                show.Closed += new EventHandler(MainWindow_Closed);
                if (OwnerCanvas.IsPPT || OwnerCanvas.IsDocument)
                {
                    btnClose.Content = "结束放映";
                }
                if (OwnerCanvas.IsAltimeter)
                {
                    btnCloud.Visibility = Visibility.Collapsed;//高拍仪中隐藏插入资源
                }
            }
            catch (Exception ex) { log.Error("GetUserFileById", ex); }

        }


        public void UiControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Runs only while initialised. It closes the tool windows and removes the same pipe
            // and EventBus handlers Init added. Dispose then clears isInit, so a repeated Unloaded
            // returns early.
            if (!IsInit)
                return;
            log.Info("EditControl_Unloaded");
            CloseAllWindow();

            PipeInterfaces.Instances().UnRegister(PipeHandler);
            EventBus.GetInstance().UnRegister(15L, CloseResourceHandler);
            EventBus.GetInstance().UnRegister(23L, CloseMateHandler);
            Dispose();
        }

        public void Login()
        {
            LoginAppTask.GetLoginTaskInt().StartLoginApp();
            // The mode defaults to WhiteBoard and becomes Altimeter for an altimeter ink control.
            // PPT overrides both when the mutex tool reports PPT.
            WhiteboardType whiteboardflag = WhiteboardType.WhiteBoard;
            if (OwnerCanvas.inkControl.AppType == Com.Zenvelin.Internal.InkControl.AppTypeEnum.Altimeter)
            {
                whiteboardflag = WhiteboardType.Altimeter;
            }
            if (Com.Zenvelin.Login.Utils.MutexTool.Instance.WhiteboardType == WhiteboardType.PPT)
            {
                whiteboardflag = WhiteboardType.PPT;
            }
            Window window = Window.GetWindow(this);
            Point Point = LeftTopLocationPoint;
            // Without a host window the rectangle stays Rect.Empty. Otherwise it starts at this
            // panel's corner and takes the window's size.
            Rect rect = Rect.Empty;
            if (window != null)
            {
                rect = new Rect(Point, new Size(window.ActualWidth, window.ActualHeight));
            }
            // Hwnd is sent so that the later FrmWhiteLoginHided reply can be matched to this
            // window in UpdateLoginWindowStatus.
            PipeInterfaces.Instances().SendWhiteBoardWayLogin((int)Hwnd, rect, HandWriteStatus, whiteboardflag);
        }

        private void BtnLogout_Click(object sender, RoutedEventArgs e)
        {
            // The order is: refresh the canvas matrix, close the resource window, close the
            // geometry menu, then send the logout.
            OnBeforeCloseAndUpdateWhiteBoardMatrix();

            OnBeforeCloseAndCloseMyResourceWindow(OwnerCanvas.IsPPT);

            CloseGeometryMenuPopupWindow();
            // The second argument is true only when the canvas is neither altimeter nor PPT. The
            // same condition decides whether the audio windows are closed.
            PipeInterfaces.Instances().SendLogout(null, !OwnerCanvas.IsAltimeter && !OwnerCanvas.IsPPT);
            //判断是否为高拍仪模式退出，如果是就不进入以下代码
            if (!OwnerCanvas.IsAltimeter && !OwnerCanvas.IsPPT)
                ClosePotryAudioWindowAndUpdateAtom();
            this.PopupHead.IsOpen = false;
            // Clearing the UserInfo parameter and the one-stroke flag resets per-user state after
            // logout.
            GlobalConfig.SetParams("UserInfo", null);
            //注销时需重置单笔选择属性
            GlobalNotifyProperty.IsEnableOneStroke = false;
            // object.Equals matches only a boxed bool true, so an altimeter in screen mode starts
            // a new login straight away.
            if (OwnerCanvas.IsAltimeter && object.Equals(GlobalConfig.IsScreen, true))
            {
                this.Login();
            }
        }
        private void BtnCloseHelp_Click(object sender, RoutedEventArgs e)
        {
            PopupHelp.IsOpen = false;
        }

        private void BtnReturnDesktop_Click(object sender, RoutedEventArgs e)
        {
            log.Info(string.Format("ReturnDesktop BtnReturnDesktop Click"));
            try
            {
                // Unchecks the head toggle and sends a ReturnDesktop pipe message. It then closes
                // the poetry popup and, outside PPT, the audio windows. Finally it shows the
                // desktop and records a dot event.
                showHead.IsChecked = false;
                if (!(OwnerCanvas.IsPPT && OwnerCanvas.IsDocument))
                {
                    Window.GetWindow(this).WindowState = System.Windows.WindowState.Minimized;
                }
                var jsonInfo = JsonConvert.SerializeObject(new Dictionary<string, object>()
                {
                    {"type",Com.Zenvelin.NamedPipe.PipeMsgType.ReturnDesktop},
                });
                PipeInterfaces.Instances().SendMsg(jsonInfo);

                ClosePoetyPopupWindow();
                if (!OwnerCanvas.IsPPT)
                {
                    ClosePotryAudioWindowAndUpdateAtom();
                }
                WindowUtil.ShowDesktop();

                GernerMethod.SendDotModel(DotOperaType.WhiteBoardReturnDestop);

            }
            catch (Exception ex)
            {
                log.Info($"ReturnDesktop BtnReturnDesktop_Click Error: {ex.GetBaseException().ToString()}");
            }
           
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            log.Info($"BtnClose_Click : Click");
            // Sends the same resource-window close request as
            // OnBeforeCloseAndCloseMyResourceWindow. The request has isOpen false, a zero handle
            // and a 1920 by 1080 size.
            PipeInterfaces.Instances().SendWhiteOpenResource(false, 0, false, 0, 0, 1920, 1080, OwnerCanvas.IsPPT);
            if (OwnerCanvas.IsPPT)
            {
                GernerMethod.SendDotModel(DotOperaType.PPTClose);
            }
            // Tool windows are closed and the matrix refreshed before the host window captured on
            // Loaded is closed. CloseMateHandler calls this method with null sender and args,
            // which it never reads.
            CloseAllWindow();

            OnBeforeCloseAndUpdateWhiteBoardMatrix();

            if (this.DataContext is WhiteBoardCanvas)
            {
                log.Info($"BtnClose_Click : this.DataContext is WhiteBoardCanvas");
                show.Close();
            }
            else
            {
                show.Close();
            }

        }


        public bool IsBackToPPTOperate()
        {
            return backToPPTOrDocumentHelper.BackToPPT_OpenPPT();
        }

        private void BtnOpenCloud_Click(object sender, RoutedEventArgs e)
        {
            // Asks for the resource window to open with the default arguments, then closes the
            // head popup.
            OpenClund();
            this.PopupHead.IsOpen = false;
        }

        private void ShowHead_Click(object sender, RoutedEventArgs e)
        {
            // For an empty user the click toggles a login request instead of the popup. The first
            // click calls Login and sets the flag, and the next click only clears it. A null or
            // non-empty user toggles the head popup instead, and opening it asks the pipe to
            // refresh the user info.
            UserModel userModel = this.DataContext as UserModel;
            if (userModel != null && userModel.IsEmpty())
            {
                if (IsLoginWindowShowed)
                {
                    IsLoginWindowShowed = false;
                    return;
                }

                this.Login();
                IsLoginWindowShowed = true;
                return;
            }

            PopupHead.IsOpen = !PopupHead.IsOpen;

            if (PopupHead.IsOpen)
            {
                PipeInterfaces.Instances().RefreshUserInfo();
            }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            PopupHelp.IsOpen = !PopupHelp.IsOpen;
        }

        private void PopupHead_Opened(object sender, EventArgs e)
        {
            // Sends a resource request with isOpen false, which records no OpenCloud dot event. It
            // then plays a cloned copy of the shared popup storyboard on the popup's child.
            // Completed is attached to the clone, and removing the clone when it finishes drops
            // its animation clocks from the child.
            OpenClund(false);
            var pop = sender as Popup;
            if (pop == null)
                return;
            var sb = SR.GetValue("RG.Storyboard.MateWindow.Popup.Pop") as Storyboard;
            sb = sb.Clone();
            sb.Completed += (ss, ee) =>
            {
                sb.Remove(pop.Child as FrameworkElement);
            };
            sb.Begin(pop.Child as FrameworkElement);
        }

        private void PopupHead_Closed(object sender, EventArgs e)
        {
            // Closing the head popup also closes the help popup.
            PopupHelp.IsOpen = false;
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Tool windows are closed on every Closed event. Dispose runs only if the panel is
            // still initialised.
            CloseAllWindow();
            if (IsInit)
            {
                log.Info("MainWindow_Closed");
                Dispose();
            }
        }

        private string PipeHandler(object sender, int type, string msgParams)
        {
            try
            {
                // Only the first 75 characters of the params are logged. A null msgParams throws
                // here and is caught below, and the handler always returns an empty string.
                log.Debug(string.Format("Type: {0}, Params:{1}", type, msgParams.Substring(0, Math.Min(msgParams.Length, 75))));
                // Clearing the 4096 bit before matching makes type n and type 4096 + n select the
                // same case. For example, 4096 + 7 is handled as 7.
                switch ((PipeMsgType)(type & ~4096))
                {
                    case PipeMsgType.ReturnDesktop:
                        log.Info(string.Format($"ReturnDesktop:OwnerCanvas.IsPPT:{OwnerCanvas.IsPPT.ToString()}, IsDocument:{OwnerCanvas.IsDocument.ToString()}"));
                        // Only plain whiteboard or altimeter canvases minimise, not PPT or
                        // document ones. The BeginInvoke body returns early if the window is
                        // already minimised.
                        if (!OwnerCanvas.IsPPT && !OwnerCanvas.IsDocument)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                try
                                {
                                    var window = Window.GetWindow(this);
                                    if(window != null)
                                    {
                                        if(window.WindowState == System.Windows.WindowState.Minimized)
                                        {
                                            log.Info(string.Format($"ReturnDesktop:当前已经最小化"));
                                            return;
                                        }
                                        window.WindowState = System.Windows.WindowState.Minimized;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Info(string.Format($"ReturnDesktop BeginInvoke Error: {ex.GetBaseException()?.ToString()}"));
                                }

                            }));
                        }
                        break;
                    case PipeMsgType.FrmWhiteLoginHided:
                        UpdateLoginWindowStatus(msgParams);
                        break;
                    case PipeMsgType.RefreshController:
                        // Waits 5 seconds, then runs CheckVersion on the UI thread. The
                        // null-conditional operators skip the call when there is no canvas or
                        // owner control.
                        Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(_ =>
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                OwnerCanvas?.OwnerControl?.CheckVersion();
                            }));
                        });
                        break;
                    case PipeMsgType.LoginWhiteBoard:
                        // A synchronous Invoke opens the resource window in login mode, but only
                        // if this window is active and its canvas is a whiteboard.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (Window.GetWindow(this).IsActive && OwnerCanvas != null && OwnerCanvas.IsWhiteBoard)
                            {
                                OpenClund(true, true);
                            }
                        }));
                        break;
                    case PipeMsgType.ExcuteSelfEvent:
                        // The raw params are passed unchanged to the helper.
                        backToPPTOrDocumentHelper.BackToPPT_Operate(msgParams);
                        break;
                    case PipeMsgType.Logout:
                        Logout();
                        break;
                    case PipeMsgType.AttachParentHandle:
                        AttachParentHandle(msgParams);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format($"PipeHandler Error: {ex.GetBaseException()?.ToString()}"));
            }

            return "";
        }

        private void UpdateLoginWindowStatus(string msgParams)
        {
            try
            {
                // Expects JSON such as {"Handle":1234,"HandWriteStatus":1}. The flag is cleared in
                // every case. The rest runs only if Handle parses to a non-zero value equal to
                // this window's Hwnd. In that case the login window is closed, and HandWriteStatus
                // 0 turns handwriting off while any other integer turns it on.
                IsLoginWindowShowed = false;

                if (!string.IsNullOrEmpty(msgParams))
                {
                    Dictionary<string, object> dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                    object value = null;

                    int handle = 0;
                    if (dictionary.TryGetValue("Handle", out value) && Int32.TryParse(value.ToString(), out handle))
                    {
                        bool isReturn = false;
                        // Hwnd reads IsLoaded and Window.GetWindow, so it is read through
                        // Dispatcher.Invoke. Invoke is synchronous, so isReturn is set before it
                        // is checked.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (Hwnd != (IntPtr)handle || handle == 0)
                                isReturn = true;
                        }));
                        if (isReturn)
                        {
                            return;
                        }
                        PipeInterfaces.Instances().SendCloseWhiteBoardLogin();
                        int intHandWriteStatus = 0;
                        if (dictionary.TryGetValue("HandWriteStatus", out value) && Int32.TryParse(value.ToString(), out intHandWriteStatus))
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                HandWriteStatus = intHandWriteStatus == 0 ? false : true;
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format($"UpdateLoginWindowStatus Error: {ex?.ToString()}"));
            }

        }

        private void AttachParentHandle(string msgParams)
        {
            try
            {
                // Makes the window in Handle owned by the window in PHandle and brings it to the
                // front. Values go through ToString and Convert.ToInt32, so both "100" and 100
                // work. Non-numeric text throws and is logged.
                if (string.IsNullOrEmpty(msgParams))
                    return;
                Dictionary<string, object> dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                object fromValue = null;
                object toValue = null;
                // "from" is the window in "Handle" and "to" its owner in "PHandle". A missing key
                // or a zero value ends the call without any change.
                if (!dictionary.TryGetValue("Handle", out fromValue))
                    return;
                if (!dictionary.TryGetValue("PHandle", out toValue))
                    return;
                int toInt = Convert.ToInt32(toValue.ToString());
                int fromInt = Convert.ToInt32(fromValue.ToString());
                if (fromInt == 0 || toInt == 0)
                    return;
                WindowUtil.SetOwnerHandle((IntPtr)fromInt, (IntPtr)toInt);
                WindowUtil.SetOwnerHandle((IntPtr)fromInt, (IntPtr)toInt);
                NativeMethods.SetForegroundWindow((IntPtr)fromInt);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }

        }

        /// <summary>
        /// 退出处理逻辑
        /// 如果白板、高拍仪都启动的话，需要对当前显示的窗口处理
        /// </summary>
        private void Logout()
        {
            // Runs only in screen logout mode. A background task looks up the whiteboard and
            // altimeter windows by their localised titles and keeps the visible ones. It then
            // picks one, and only if that window matches this canvas's mode does it restore it
            // when needed, focus it and call Login.
            if (!Constants.IsScreenLogoutMode)
                return;
            if (OwnerCanvas.IsPPT && OwnerCanvas.IsDocument)
                return;
            Task.Run(() =>
            {
                List<Tuple<IntPtr, bool, bool>> dics = new List<Tuple<IntPtr, bool, bool>>();
                // Each title maps to whether this canvas is in that mode, so the chosen window's
                // value says whether the logout applies to this panel.
                Dictionary<string, bool> check = new Dictionary<string, bool>()
                {
                    { SR.GetString("WindowTitle.WhiteBoard"), OwnerCanvas.IsWhiteBoard == true },
                    { SR.GetString("WindowTitle.Altimeter"), OwnerCanvas.IsAltimeter == true }
                };
                foreach (var item in check)
                {
                    var handle = NativeMethods.FindWindow(null, item.Key);
                    //窗口不存在
                    if (handle == IntPtr.Zero)
                        continue;
                    //窗口显示
                    bool isVisible = NativeMethods.IsWindowVisible((int)handle);
                    //窗口最小化
                    bool isMin = NativeMethods.IsIconic(handle);
                    // Visible windows are kept even when minimised, together with their minimised
                    // state and mode match. Hidden or missing windows are skipped.
                    if (isVisible)
                    {
                        dics.Add(new Tuple<IntPtr, bool, bool>(handle, isMin, item.Value));
                    }
                }

                if (dics.Count <= 0)
                {
                    log.Debug("左下角二维码：无界面显示返回");
                    return;
                }
                IntPtr resultHandle = IntPtr.Zero;
                bool resultIsMin = false;
                bool resultMode = false;
                var notMin = dics.Where(p => p.Item2 == false);
                // With two or more non-minimised windows, EnumWindows walks windows from top to
                // bottom and the first known one wins. Otherwise the first non-minimised entry is
                // used; if all are minimised the first visible entry is used and later restored.
                if (notMin.Count() >= 2)
                {
                    //枚举界面，取最前面的界面
                    var handles = dics.Select(p => p.Item1).ToList();
                    NativeMethods.EnumWindows((hwnd, lparam) =>
                    {
                        if (handles.Contains(hwnd))
                        {
                            var match = dics.Where(p => p.Item1 == hwnd).FirstOrDefault();
                            resultHandle = match.Item1;
                            resultIsMin = match.Item2;
                            resultMode = match.Item3;
                            // Returning false stops the enumeration at the first listed handle. If
                            // none is found, resultMode stays false and the check below returns.
                            return false;
                        }
                        return true;
                    }, 0);
                }
                else
                {
                    var data = notMin.FirstOrDefault() ?? dics.FirstOrDefault();
                    resultHandle = data.Item1;
                    resultIsMin = data.Item2;
                    resultMode = data.Item3;
                }
                //若模式不匹配返回
                if (!resultMode)
                {
                    log.Debug("左下角二维码：模式不匹配返回");
                    return;
                }
                // Invoking an async Func returns at its first await, so the background task does
                // not wait for the delays. The 500 ms pause gives a restored window time before
                // SetForegroundWindow, and 50 ms pass before Login reads this panel's position.
                this.Dispatcher.Invoke(new Func<Task>(async () =>
                {
                    if (resultIsMin)
                    {
                        NativeMethods.ShowWindow(resultHandle, NativeMethods.WindowState.Restore);
                        await Task.Delay(500);
                    }
                    NativeMethods.SetForegroundWindow(resultHandle);
                    await Task.Delay(50);
                    Login();
                }));
            });
        }

        private void OpenClund(bool isOpen = true, bool isLoginOpen = false)
        {
            log.Debug($"OpenClund");
            // When isOpen is true, an OpenCloud dot event is recorded and the resource window is
            // asked to open. When it is false, the same request goes out with isOpen false.
            if (isOpen)
            {
                GernerMethod.SendDotModel(DotOperaType.OpenCloud);
            }

            // Nothing is sent for altimeter canvases or before the control is loaded. The window
            // size falls back to 1920 by 1080 when there is no host window.
            if (OwnerCanvas.IsAltimeter)
            {
                return;
            }

            if (IsLoaded)
            {
                Window window = Window.GetWindow(this);
                double width = 1920, height = 1080;
                if (window != null)
                {
                    width = window.ActualWidth;
                    height = window.ActualHeight;
                }
                // isLoginOpen is forwarded unchanged. Only the LoginWhiteBoard pipe case passes
                // true.
                PipeInterfaces.Instances().SendWhiteOpenResource(isOpen, (int)Hwnd, HandWriteStatus, LeftTopLocationPoint.X, LeftTopLocationPoint.Y, width, height, OwnerCanvas.inkControl.AppType == Com.Zenvelin.Internal.InkControl.AppTypeEnum.Altimeter, null, isLoginOpen);
            }
        }

        private void CloseResourceHandler(object sender, IEventData eventData)
        {
            // Reactivates the host window, capturing it first if Loaded has not run yet.
            if (show == null)
                show = Window.GetWindow(this);
            show.Activate();
        }

        private void CloseMateHandler(object sender, IEventData eventData)
        {
            try
            {
                ModuleEventData data = eventData as ModuleEventData;
                // Acts only when the event params equal "mate" exactly and the host window is
                // visible. It then runs the full close-button sequence.
                if(data != null && !string.IsNullOrEmpty(data.EventParams) && data.EventParams == "mate")
                {
                    if (show != null && show.IsVisible)
                    {
                        BtnClose_Click(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error($"CloseMateHandler: {ex.ToString()}");
            }

        }
        private bool IsType(Type type, string fullTypeName)
        {
            // An exact match on FullName, so a derived type does not count. A null type or an
            // empty name gives false.
            if (type == null || string.IsNullOrEmpty(fullTypeName))
                return false;
            return type.FullName == fullTypeName;
        }
        //更改关闭按钮名称
        private void AdjustControlTextAction(string adjustType)
        {
            // Called by the helper. "PPT" and "Document" set return labels with the exit icon, and
            // any other value restores the close-whiteboard label and its icon. A missing icon
            // resource sets an empty icon.
            if (adjustType == "PPT")
            {
                btnClose.Content = "返回课件";
                ControlsHelper.SetIconfont(btnClose, SR.GetValue("icon_exit")?.ToString() ?? "");
            }
            else if (adjustType == "Document")
            {
                btnClose.Content = "返回文档";
                ControlsHelper.SetIconfont(btnClose, SR.GetValue("icon_exit")?.ToString() ?? "");
            }
            else
            {
                btnClose.Content = "关闭白板";
                ControlsHelper.SetIconfont(btnClose, SR.GetValue("icon_clear_line")?.ToString() ?? "");
            }
        }
        #region Action 各个工具前关闭窗口
        /// <summary>
        /// 关闭所有独立菜单窗口
        /// </summary>
        private void CloseAllWindow()
        {
            //资源库
            if (OwnerCanvas != null)
            {
                // The resource window is closed only when there is a canvas, because the PPT flag
                // comes from it.
                OnBeforeCloseAndCloseMyResourceWindow(OwnerCanvas.IsPPT);
            }
            ClosePotryAudioWindowAndUpdateAtom();

            //小学词典
            CloseEcdictWindow();
            //时钟
            CloseTimerWindow();
            //数学绘图
            CloseMathWindow();
            //诗词
            ClosePoetryWindow();

            //几何菜单
            CloseGeometryMenuPopupWindow();
            //诗词弹出框关闭
            ClosePoetyPopupWindow();
            //关闭化学方程式窗口
            CloseChemistWindow();
        }

        private void CloseChemistWindow()
        {
            try
            {
                //关闭化学方程式窗口
                RG.WPF.Chemist.ChemistWindow.CloseWin();
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
            }
        }
        private void CloseEcdictWindow()
        {
            try
            {
                // GetWindow may return null, in which case nothing is closed.
                ECDictWindow.GetWindow()?.Close();
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
            }
        }

        private void CloseTimerWindow()
        {
            try
            {
                TimerWindow.GetWindow()?.Close();
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
            }
        }
        private void CloseMathWindow()
        {
            try
            {
                // All three math windows share one try block, so an exception closing one skips
                // the ones after it.
                MathWindow.GetWindow()?.Close();
                MathPreviewWindow.GetWindow()?.Close();
                MathInsertWindow.GetWindow()?.Close();
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
            }
        }

        private void ClosePoetryWindow()

        {
            try

            {
                // The poetry windows are hidden rather than closed.
                PoetryWindow.Lazy?.Hide();
                RG.WPF.Poetry.Controls.MorePoetryWindow.Lazy?.Hide();
            }

            catch (Exception ex)

            {
                log.Error(ex.StackTrace);
            }
        }
        /// <summary>
        /// 关闭几何菜单
        /// </summary>
        private void CloseGeometryMenuPopupWindow()
        {
            try
            {
                Com.Zenvelin.WhiteBoard.UIControls.GeometryPopup.GetGeometryPopupWindow(null)?.Close();
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
            }
        }

        private void ClosePoetyPopupWindow()
        {
            // Does nothing until the canvas has a poem preview.
            if (OwnerCanvas != null && OwnerCanvas.PoemPreview != null)
            {
                OwnerCanvas.PoemPreview.PoemPreviewControl.ClosePotryPopupWindow();
            }
        }

        /// <summary>
        /// 关闭诗词手写、点读菜单并且将诗词、点读原子设置成未选中状态
        /// </summary>
        private void ClosePotryAudioWindowAndUpdateAtom()
        {
            // Hides every AudioPlayerWindow among the application's windows and pauses the poetry
            // players. Each poem preview or poetry card atom on the current page then goes through
            // UpdateAtom with an update action.
            foreach (Window win in Application.Current.Windows)
            {
                AudioPlayerWindow apWin = win as AudioPlayerWindow;
                if (apWin != null)
                    apWin.PlayerHiden();
            }
            RG.WPF.Poetry.Controls.PoetryMediaPlayerManager.PauseOthers(null);

            if (OwnerCanvas != null && OwnerCanvas.CurPage != null)
            {
                foreach (IAtom atom in OwnerCanvas.CurPage.Atoms)
                {
                    if ((atom is PoemPreview || atom is PoetryCard))
                    {
                        //更新原子操作
                        OwnerCanvas.UpdateAtom(atom, ActionType.update, null);
                    }
                }
            }
        }

        /// <summary>
        /// 关闭之前先刷新当前矩阵
        /// </summary>
        private void OnBeforeCloseAndUpdateWhiteBoardMatrix()
        {

            // Uses the canvas from the context when there is one. With a UserModel context it uses
            // the first canvas found among the window's children. Any other context does nothing.
            WhiteBoardCanvas CurWhiteBoardCanvas = this.DataContext as WhiteBoardCanvas;
            if (CurWhiteBoardCanvas != null)
            {
                CurWhiteBoardCanvas.OnBeforeSlideChanged();
            }
            else
            {
                if (this.DataContext is UserModel)
                {
                    WhiteBoardCanvas CurPPTWhiteBoardCanvas = Window.GetWindow(this).FindChildren<WhiteBoardCanvas>(false).FirstOrDefault();
                    if (CurPPTWhiteBoardCanvas != null)
                    {
                        CurPPTWhiteBoardCanvas.OnBeforeSlideChanged();
                    }
                }
            }
        }

        /// <summary>
        /// 关闭资源库窗口
        /// </summary>
        public static void OnBeforeCloseAndCloseMyResourceWindow(bool isPPT)
        {
            // Static, so it needs no panel instance. It sends the resource-window close request
            // with isOpen false, a zero handle and a 1920 by 1080 size.
            PipeInterfaces.Instances().SendWhiteOpenResource(false, 0, false, 0, 0, 1920, 1080, isPPT);
        }
        #endregion

        private void Image_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reads the panel's DataContext, not the image's. Only a non-empty user with no name
            // and a HeadUrl containing "http" in any letter case starts a synchronous download. A
            // null HeadUrl or a failed download is logged.
            Image im = (Image)sender;
            if (this.DataContext is UserModel)
            {
                UserModel user = this.DataContext as UserModel;
                //判断是否还在加载中
                if (user.IsEmpty())
                    return;
                try
                {
                    if (!user.HasName && user.HeadUrl.ToLower().IndexOf("http") >= 0)
                    {
                        using (WebClient wc = new WebClient())
                        {
                            // The download sends the current user's default credentials.
                            wc.Credentials = CredentialCache.DefaultCredentials;
                            ms = new MemoryStream(wc.DownloadData(user.HeadUrl));
                            BitmapImage bi3 = new BitmapImage();
                            // StreamSource is set between BeginInit and EndInit, where BitmapImage
                            // accepts property changes before it loads.
                            bi3.BeginInit();
                            bi3.StreamSource = ms;
                            bi3.EndInit();
                            im.Source = bi3;
                        }
                    }
                }
                catch (Exception ex) { log.Error("Image_DataContextChanged：" + ex?.ToString()); }
            }
        }

    }
}
