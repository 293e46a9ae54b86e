/*
 * Runs the login process's view model: it wires up services, the named-pipe server, background
 * tasks, event-bus handlers and network monitoring, answers pipe messages from other processes,
 * and decides when the login QR code may appear. Init(window) must run first. It stores the owner
 * window and starts the pipe, and only then does PipeHandler receive messages. PipeHandler strips
 * the pack flag from each message type and dispatches it to a handler. Handlers parse the JSON
 * payload, update GlobalProperty, GlobalConfig or Constants, show or hide QR-code windows, or
 * reply through PipeInterfaces. Login state is read from the token in GlobalProperty.Instance.
 * IsShowQrCode combines that state with configuration and the user-driven flags. UnInit reverses
 * Init's wiring.
 */
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMoniter;
using Com.Zenvelin.Component;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Events;
using Com.Zenvelin.Login.Interaction;
using Com.Zenvelin.Login.Interaction.Net;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Mate.Event;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.DataModel.NetMsgModel;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.Login.UserControls;
using Com.Zenvelin.Login.Utils;
using Com.Zenvelin.Login.WebInteraction;
using Com.Zenvelin.Login.Windows;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.Utils;
using Com.Zenvelin.ViewModels;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;
using EventCore;
using Newtonsoft.Json;
using Zenvelin.LogUpLoad;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.Login.DataModel;

namespace Com.Zenvelin.Login.ViewModels
{
    /// <summary>
    /// Bindings are notified by property name through RaisePropertyChanged. Dispose only calls
    /// UnInit, so disposing an instance that was never initialised does nothing.
    /// </summary>
    public class MainViewModel : NotifyObject, IViewModel, IDisposable
    {
        /// <summary>
        /// Pipe client name for the add-in process. It is the target of forwarded PPT messages, and
        /// UpdateMateAddinPipeState compares disconnect senders against it.
        /// </summary>
        private const string MateAddinProcessName = "MateAddin";
        /// <summary>
        /// Pipe client name that MateAddinToPPTMsg forwards add-in replies to.
        /// </summary>
        private const string MicrosoftOrWPSProcessName = "MicrosoftOrWPS";

        /// <summary>
        /// 区分是否是用户点击的切换窗口模式:[false:通过人脸识别打开窗口;true:用户点击打开窗口]
        /// </summary>
        public bool IsUserClickChageMode = false; //是否人为点击切换

        /// <summary>
        /// Backing field for the lazily created resource QR window. IsShowResourceLoginWindow reads
        /// this field directly, so asking for visibility never creates the window.
        /// </summary>
        private OpenResourceQrCodeWindow openResourceQrCodeWindow;
        /// <summary>
        /// Backing field for the whiteboard QR window, created on first access through
        /// WhiteBoardQrCodeWindow.
        /// </summary>
        private WhiteBoardQrCodeWindow whiteBoardQrCodeWindow;
        /// <summary>
        /// Dialog state that Logout restores into CurControl when the app is not in screen mode. It
        /// defaults to the simple QR-code login state.
        /// </summary>
        private int registerMemory = (int)DialogStateDefine.SimpleQrCodeLoginState;
        /// <summary>
        /// Starts true. It is reset to true before each Logout handled from the pipe or after
        /// class, and the Logout pipe payload may then turn it off.
        /// </summary>
        private bool needToShowWindow = true;
        /// <summary>
        /// Set when the user dismisses the QR code. IsShowQrCode checks it before IsUserOpenQrCode,
        /// so a close overrides an open until the open flag is set again.
        /// </summary>
        private bool isUserCloseQrCode = false;
        /// <summary>
        /// Set when the user explicitly opens the QR code. Setting it true clears
        /// IsUserCloseQrCode, and CanShowQrCode = false clears it.
        /// </summary>
        private bool isUserOpenQrCode = false;
        /// <summary>
        /// Automatic permission to show the QR code. QueryWhiteboardWindow and SetNotifyIcon
        /// recompute it from whiteboard and main-window visibility.
        /// </summary>
        private bool canShowQrCode = false;
        private bool isShowCsCode = false;
        private ImageSource csQrImage;
        /// <summary>
        /// Holds a DialogStateDefine value cast to int and selects which dialog the main window
        /// presents.
        /// </summary>
        private int curControl;
        /// <summary>
        /// The window body starts in the loading state until IsLoading is set false.
        /// </summary>
        private bool isLoading = true;
        private string errorMsg;
        /// <summary>
        /// Set only through OwnerWindow in Init(window). While it is null, Login returns early,
        /// Show only logs, and IsMainWindowShowed is false.
        /// </summary>
        private Window mainWindow = null;
        /// <summary>
        /// Guards Init against running twice. Init sets it false again if any step throws, so a
        /// later Init can retry. UnInit does not reset it.
        /// </summary>
        private bool isInit = false;
        private readonly Dictionary<string, Communicator> localClient;
        /// <summary>
        /// Created once and reused across Init calls. Each InitTask starts it and UnInitTask stops
        /// it.
        /// </summary>
        private HttpService dotHttpService;
        /// <summary>
        /// Primary screen size captured in Init and sent to pipe peers at the end of Init.
        /// </summary>
        private double primaryScreenWidth;
        private double primaryScreenHeight;

        /// <summary>
        /// These three child view models are created lazily by their getters, and their setters
        /// replace them and notify bindings.
        /// </summary>
        private LoginViewModel loginViewModel;
        private RegisterViewModel regViewModel;
        private PasswordView pwdViewModel;

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMsg
        {
            get { return this.errorMsg; }
            set
            {
                this.errorMsg = value;
                this.RaisePropertyChanged("ErrorMsg");
            }
        }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password
        {
            // Stored in the shared GlobalProperty, so every view model reading Global.Password
            // sees the change. IsAllow is also raised so bindings that depend on the password
            // re-evaluate.
            get => Global.Password;
            set
            {
                Global.Password = value;
                this.RaisePropertyChanged("Password");
                this.RaisePropertyChanged("IsAllow");
            }
        }

        public string Phone
        {
            // Phone also lives in GlobalProperty. InitInterfaces reads it to build the MQTT client
            // identifier and the log-upload user.
            get => Global.Phone;
            set
            {
                Global.Phone = value;
                this.RaisePropertyChanged("Phone");
            }
        }

        /// <summary>
        /// token质量
        /// </summary>
        public AccessToken TokenModel
        {
            // Pass-through to GlobalProperty. This setter raises no notification itself; login
            // changes reach bindings through Global_PropertyChanged when Global raises "IsLogin".
            get => Global.TokenModel;

            set { Global.TokenModel = value; }
        }

        public Window OwnerWindow
        {
            get => mainWindow;

            private set => mainWindow = value;
        }

        public bool WaitForHide
        {
            get
            {
                // The property returns false and the setter does nothing until an owner window is
                // set. When one is set, it is cast to MainWindow to reach its WaitForHide flag.
                if (OwnerWindow == null)
                {
                    return false;
                }

                return (OwnerWindow as MainWindow).WaitForHide;
            }

            set
            {
                if (OwnerWindow == null)
                {
                    return;
                }

                (OwnerWindow as MainWindow).WaitForHide = value;
            }
        }

        /// <summary>
        /// 登录二维码
        /// </summary>
        public QrCodePopup QrCodePopup { get; set; }

        /// <summary>
        /// 反馈人工服务
        /// </summary>
        public CsQrCodePopup CsQrCodePopup { get; set; }

        /// <summary>
        /// 打开云上资源二维码
        /// </summary>
        public OpenResourceQrCodeWindow OpenResourceQrCodeWindow
        {
            get
            {
                // The window is created on first access and kept out of the taskbar. Any caller of
                // this getter therefore creates it.
                if (this.openResourceQrCodeWindow == null)
                {
                    this.openResourceQrCodeWindow = new OpenResourceQrCodeWindow();
                    this.openResourceQrCodeWindow.ShowInTaskbar = false;
                }

                return this.openResourceQrCodeWindow;
            }
        }

        /// <summary>
        /// Hands focus back before hiding: first to the window's own Handle, then to Phandle. The
        /// parent is activated last, so it ends up in the foreground.
        /// </summary>
        private void OpenResourceQrCodeWindow_Deactivated(object sender, EventArgs e)
        {
            NativeMethods.SetForegroundWindow((IntPtr)this.OpenResourceQrCodeWindow.Handle);
            NativeMethods.SetForegroundWindow((IntPtr)this.OpenResourceQrCodeWindow.Phandle);
            this.OpenResourceQrCodeWindow.Hide();
        }
        public WhiteBoardQrCodeWindow WhiteBoardQrCodeWindow
        {
            get
            {
                // Created on first access, so every caller of this getter, including the null
                // checks elsewhere, receives a window instance.
                if (whiteBoardQrCodeWindow == null)
                {
                    whiteBoardQrCodeWindow = new WhiteBoardQrCodeWindow();
                }

                return this.whiteBoardQrCodeWindow;
            }
        }
        /// <summary>
        /// Both properties go through the creating getter, so reading them creates the whiteboard
        /// QR window if it does not exist yet.
        /// </summary>
        public Window WhiteBoradLoginWindow => this.WhiteBoardQrCodeWindow == null ? null : this.WhiteBoardQrCodeWindow.LoginWindow;
        public bool IsShowWhiteBoardLoginWindow => this.WhiteBoradLoginWindow != null && this.WhiteBoradLoginWindow.IsVisible;
        /// <summary>
        /// Uses the field instead of the getter, so it reports false without creating the resource
        /// window.
        /// </summary>
        public bool IsShowResourceLoginWindow => this.openResourceQrCodeWindow != null && this.openResourceQrCodeWindow.IsVisible;

        public string ShowVersion
        {
            get
            {
                // Example: with IsTest set and ProductVersion "2.1", the text is "Test V 2.1";
                // otherwise it is "V 2.1".
                if (Constants.IsTest)
                {
                    return "Test V " + Constants.ProductVersion;
                }

                return "V " + Constants.ProductVersion;
            }
        }

        /// <summary>
        /// Every Global access in this class reaches the same process-wide GlobalProperty
        /// singleton.
        /// </summary>
        public GlobalProperty Global => GlobalProperty.Instance;

        public bool IsInit
        {
            get => this.isInit;
        }

        /// <summary>
        /// 窗口主体是否在加载，默认加载
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return this.isLoading;
            }

            set
            {
                // Every assignment is logged at debug level, even when the value does not change.
                this.isLoading = value;
                this.Log.Debug(string.Format("IsLoading :{0}", value));
                this.RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// 窗口是否正在展示
        /// </summary>
        public bool IsMainWindowShowed
        {
            get
            {
                // Visible alone is not enough: Login sets Opacity to 1 before showing, so a window
                // kept visible at opacity 0 counts as hidden. The setter ignores its value and
                // only raises IsShowQrCode.
                if (mainWindow == null)
                {
                    return false;
                }
                return mainWindow.Visibility == Visibility.Visible && mainWindow.Opacity != 0;
            }
            set
            {
                RaisePropertyChanged("IsShowQrCode");
            }
        }
        /// <summary>
        /// 是否用户主动关闭了二维码
        /// </summary>
        public bool IsUserCloseQrCode
        {
            get { return isUserCloseQrCode; }
            set
            {
                // Storing the flag raises IsShowQrCode, because that getter reads this flag.
                isUserCloseQrCode = value;
                this.RaisePropertyChanged("IsShowQrCode");
            }
        }

        /// <summary>
        /// 是否用户主动打开了二维码
        /// </summary>
        public bool IsUserOpenQrCode
        {
            get { return isUserOpenQrCode; }
            set
            {
                isUserOpenQrCode = value;
                // Exactly one IsShowQrCode notification results on either branch. The true branch
                // gets it through the IsUserCloseQrCode setter, and the false branch raises it
                // directly.
                if (value == true)
                {
                    IsUserCloseQrCode = false;
                }
                else
                {
                    this.RaisePropertyChanged("IsShowQrCode");
                }
            }
        }

        /// <summary>
        /// 是否能展示二维码
        /// </summary>
        public bool CanShowQrCode
        {
            get { return canShowQrCode; }
            set
            {
                // Setting false cascades to IsUserOpenQrCode = false, which raises IsShowQrCode.
                // Example: Login sets CanShowQrCode false, which also cancels a QR code the user
                // had opened.
                canShowQrCode = value;
                if (value == false)
                {
                    IsUserOpenQrCode = false;
                }
                else
                {
                    this.RaisePropertyChanged("IsShowQrCode");
                }
            }
        }

        /// <summary>
        /// Conditions are checked in order and the first match wins, with each result logged. The
        /// QR code is hidden when logged in, outside screen mode, when auto-show is off, during
        /// device login, or after a user close. A user open then forces it on. Only after all those
        /// checks does CanShowQrCode decide.
        /// </summary>
        public bool IsShowQrCode
        {
            get
            {
                if (IsLogin)
                {
                    this.Log.Debug("IsShowQrCode - false - IsLogin:true");
                    return false;
                }

                // GlobalConfig.IsScreen is compared with true, so both false and an unset value
                // hide the QR code.
                if (GlobalConfig.IsScreen != true)
                {
                    this.Log.Debug("IsShowQrCode - false - IsScreen:false");
                    return false;
                }
                //配置开机自启不显示二维码时，二维码不显示
                if (!GlobalConfig.IsAutoShowQrCode)
                {
                    this.Log.Debug("IsShowQrCode - false - IsAutoShowQrCode:false");
                    return false;
                }

                if (LoginViewModel.InDeviceLogining)
                {
                    this.Log.Debug("IsShowQrCode - true - InLogining");
                    return false;
                }

                if (IsUserCloseQrCode)
                {
                    this.Log.Debug("IsShowQrCode - false - IsUserCloseQrCode:true");
                    return false;
                }

                // This check comes before CanShowQrCode, so a user-opened QR code stays visible
                // even if automatic display would not allow it. The pair only goes false together
                // when CanShowQrCode is set to false.
                if (IsUserOpenQrCode)
                {
                    this.Log.Debug("IsShowQrCode - true - IsUserOpenQrCode:true and IsUserCloseQrCode:false");
                    return true;
                }

                if (!CanShowQrCode)
                {
                    this.Log.Debug("IsShowQrCode - false - CanShowQrCode:false");
                    return false;
                }
                return true;
            }
        }

        public bool IsShowCsCode
        {
            get => isShowCsCode;
            set
            {
                this.isShowCsCode = value;
                this.RaisePropertyChanged("IsShowCsCode");
            }
        }

        public ImageSource CsQrImage
        {
            get { return csQrImage; }
            set
            {
                csQrImage = value;
                this.RaisePropertyChanged("CsQrImage");
            }
        }

        /// <summary>
        /// Shared VersionCheckTask singleton; InitTask and CheckVersion use the same instance.
        /// </summary>
        public VersionCheckTask Version => VersionCheckTask.Instance();

        /// <summary>
        /// 窗体模式
        /// </summary>
        public int CurControl
        {
            get
            {
                return this.curControl;
            }
            set
            {
                this.curControl = value;
                this.RaisePropertyChanged("CurControl");
            }
        }

        public int RegisterMemory
        {
            get { return registerMemory; }
            set
            {
                registerMemory = value;
                this.RaisePropertyChanged("RegisterMemory");
            }
        }

        /// <summary>
        /// True only while CurControl holds the register dialog state. It is computed on read and
        /// has no change notification of its own.
        /// </summary>
        public bool IsRegister => this.CurControl == (int)DialogStateDefine.RegisterState;

        /// <summary>
        /// Login state is just a non-empty token string on the shared TokenModel. Logout, SendExit
        /// and the TokenInvalid case change the token.
        /// </summary>
        public bool IsLogin => !string.IsNullOrEmpty(TokenModel.Token);

        /// <summary>
        /// 在教室服务间隔时间内的多次打开登录窗口是否显示
        /// </summary>
        public bool NeedToShowWindow
        {
            // Plain field access with no change notification. It is written by the Logout pipe
            // case and by the after-class handler.
            get { return needToShowWindow; }
            set { needToShowWindow = value; }
        }

        /// <summary>
        /// 登录窗体
        /// </summary>
        public LoginViewModel LoginViewModel
        {
            get
            {
                // Created on first access. UserEventHanlder goes through this getter before it
                // uses the loginViewModel field directly.
                if (this.loginViewModel == null)
                {
                    this.loginViewModel = new LoginViewModel();
                }

                return this.loginViewModel;
            }

            set
            {
                this.loginViewModel = value;
                this.RaisePropertyChanged("LoginViewModel");
            }
        }

        /// <summary>
        /// 注册窗体
        /// </summary>
        public RegisterViewModel RegViewModel
        {
            get
            {
                if (this.regViewModel == null)
                {
                    this.regViewModel = new RegisterViewModel();
                }

                return this.regViewModel;
            }

            set
            {
                this.regViewModel = value;
                this.RaisePropertyChanged("RegViewModel");
            }
        }

        /// <summary>
        /// 重置密码窗体
        /// </summary>
        public PasswordView PasswordView
        {
            get
            {
                if (this.pwdViewModel == null)
                {
                    this.pwdViewModel = new PasswordView();
                }

                return this.pwdViewModel;
            }

            set
            {
                this.pwdViewModel = value;
                this.RaisePropertyChanged("PasswordView");
            }
        }

        public MainViewModel()
        {
            try
            {
                // Any exception during construction is logged and rethrown, so a failed
                // construction never yields an instance.
                this.localClient = new Dictionary<string, Communicator>();
                Global.PropertyChanged += Global_PropertyChanged;
            }
            catch (Exception e)
            {
                this.Log.Error(e.ToString());
                throw e;
            }
        }

        public bool Init()
        {
            // Returns true even if Init(null) failed and reset isInit; check IsInit for the real
            // outcome.
            Init(null);
            return true;
        }

        public void Dispose()
        {
            this.UnInit();
        }

        /// <summary>
        /// Initialisation order: build the feedback QR image, capture the screen size, then start
        /// services, tasks, web notices, event handlers, Wi-Fi name, TCP servers and network
        /// monitoring. The screen size is pushed over the pipe last. If any step throws, the later
        /// steps are skipped and isInit returns to false. Steps that already ran stay active.
        /// </summary>
        public void Init(Window window)
        {
            this.Log.Info("Init:" + isInit);
            if (isInit)
            {
                return;
            }

            this.isInit = true;

            try
            {
                // The feedback link adds the type, the device serial (sn) and the client version
                // (v) as query parameters to the configured base URL, and it is then rendered as a
                // QR image.
                string featureLink = Constants.BaseUrl + "/worker?type=classmate_rb" + "&sn=" + Constants.PlatformInfo.DeviceId + "&v=" + Constants.Version;
                this.CsQrImage = ImageUtil.Str2QRCdeoImg(featureLink);

                primaryScreenHeight = SystemParameters.PrimaryScreenHeight;
                primaryScreenWidth = SystemParameters.PrimaryScreenWidth;

                // A null window keeps any previously set owner. Init() without arguments therefore
                // works without a window, and Login then returns early.
                if (window != null)
                {
                    this.OwnerWindow = window;
                }

                // InitService registers PipeHandler before the pipe starts, and the screen-size
                // message goes out only after the pipe has started.
                this.InitService();
                this.InitTask(window);
                this.InitWeb();
                this.InitEvent();
                this.SaveWifiName();
                AppInteract.Istance.IniTcpServers();
                this.InitNetMoniter();
                PipeInterfaces.Instances().SendPrimaryScreen(primaryScreenHeight, primaryScreenWidth);
            }
            catch (Exception e)
            {
                this.isInit = false;
                Log.Error("MainViewModel Init", e);
            }

            this.Log.Info("Init End:" + isInit);
        }

        public bool UnInit()
        {
            // UnInit does nothing when Init never ran or failed. After a successful UnInit, isInit
            // stays true, so a later Init returns immediately.
            if (!isInit)
            {
                return true;
            }

            this.Log.Info("UnInit");

            // When a user is still logged in, the token is cleared and a logout notice goes out
            // over the pipe before the pipe is torn down by StopService.
            if (IsLogin)
            {
                Global.TokenModel = null;
                PipeInterfaces.Instances().SendLogout();
            }

            this.StopService();
            this.UnInitInterfaces();
            this.UnInitEvent();
            this.UnInitTask();
            AppInteract.UnIstance();
            EventBus.UnInstances();
            return true;
        }

        public void Logout()
        {
            this.Log.Info("Logout");

            // Before logging out, peers receive a white-open-resource notice with no handles and a
            // fixed size, carrying the current IsPPT flag.
            PipeInterfaces.Instances().SendWhiteOpenResource(false, 0, false, 0, 0, 1920, 1080, Constants.IsPPT);

            // Logout order matters. LoginTask logs out before the token is cleared. Clearing
            // IsCloudEmpty makes SendUserInfo query resources again after the next login. Peers
            // hear of the logout before MQTT stops, and the LogoutEventData event then fires
            // asynchronously.
            LoginTask.Instance().Logout();
            TokenModel = null;
            Constants.IsCloudEmpty = null;
            // 退出登录成功发送事件
            PipeInterfaces.Instances().SendLogout();
            MqttTask.Main.StopTask();

            EventBus.GetInstance().AsycTriggerAction(new LogoutEventData());
            // In screen mode the simple QR-code login dialog is always shown. Otherwise the
            // remembered dialog state is restored. Example: with IsScreen false and RegisterMemory
            // at the register state, the register dialog comes back.
            if (GlobalConfig.IsScreen == true)
            {
                //退出登录后展开正式的登录窗体，登录窗体应该完成圆角边框的蒙版隐藏处理
                CurControl = (int)DialogStateDefine.SimpleQrCodeLoginState;
            }
            else
            {
                CurControl = RegisterMemory; //该值指向of dialogstate, 2 do register, 4 simple login
            }

            // Clears the code-login messages so that the next login starts without stale error
            // text.
            this.LoginViewModel.CodeErrorMsg = string.Empty;
            this.LoginViewModel.CodeMsg = string.Empty;
            this.LoginViewModel.CodePhoneError = string.Empty;
        }

        /// <summary>
        /// Public hook for callers outside this class that change inputs of IsShowQrCode without
        /// going through these setters.
        /// </summary>
        public void RaiseIsShowQrCodeProperty()
        {
            RaisePropertyChanged("IsShowQrCode");
        }

        /// <summary>
        /// Called from UserEventHanlder after login. It hands the token to the service layer and
        /// starts MQTT with the phone number plus "Login" as its first argument. It also tags log
        /// uploads with the phone number.
        /// </summary>
        private void InitInterfaces(string token)
        {
            ServiceInteraction.Main.SetToken(token);
            MqttTask.Main.StartTask(Phone + "Login", token);
            LogUpLoadTask.User = Phone;
        }

        /// <summary>
        /// Only the MQTT task is stopped. The token already handed to ServiceInteraction is left as
        /// it is.
        /// </summary>
        private void UnInitInterfaces()
        {
            MqttTask.Main.StopTask();
        }

        /// <summary>
        /// With an empty token model, Login(null) shows the login window, because there is nobody
        /// to reply to. Otherwise LoginTask refreshes the existing token.
        /// </summary>
        private void RefleshToken()
        {
            if (Global.TokenModel.IsEmpty())
            {
                Login(null);
            }
            else
            {
                LoginTask.Instance().RefleshToken();
            }
        }

        /// <summary>
        /// 连接管道并且Http服务
        /// </summary>
        private void InitService()
        {
            // The handler and the Connected/DisConnected subscriptions are set up before Start, so
            // the first peer that connects is already routed to PipeHandler and
            // MainViewModel_Connected.
            ServiceInteraction.Main.Init();
            PipeInterfaces.Instances().Register(this.PipeHandler);
            PipeInterfaces.Instances().Connected += MainViewModel_Connected;
            PipeInterfaces.Instances().DisConnected += Pipe_DisConnected;
            PipeInterfaces.Instances().Start(38406, true);
            ExecuterManager.Instance.InitInstanceEvent(2003);
            ExecuterManager.Instance.InitInstanceEvent(2007);
        }

        /// <summary>
        /// Each newly connected peer receives the current network-error flag only on its own
        /// communicator. Exceptions are logged and not rethrown, so the pipe's Connected event is
        /// never interrupted.
        /// </summary>
        private void MainViewModel_Connected(object sender, ConnectedEventArgs e)
        {
            try
            {
                var comm = e.Comm;
                if (comm != null)
                {
                    PipeInterfaces.Instances().SendNetError(GlobalProperty.Instance.IsNetError, comm);
                }
            }
            catch (Exception ex)
            {
                this.Log.Error("PipeInterfaces.Instances().Connected", ex);
            }
        }

        /// <summary>
        /// 断开服务
        /// </summary>
        private void StopService()
        {
            // Tears down the pipe singleton first, then the service layer, the reverse of
            // InitService's order.
            PipeInterfaces.UnInstances();
            ServiceInteraction.Main.UnInit();
        }

        /// <summary>
        /// 网络交互
        /// </summary>
        private void InitWeb()
        {
            // GetSystemNotice may return no task. When it returns one, GetSystemNoticeEnd runs
            // after the task finishes, so Init does not wait for the notice.
            Task<ResultBase<string>> msg = WebInterfaces.Main.GetSystemNotice();
            if (msg != null)
            {
                msg.ContinueWith(this.GetSystemNoticeEnd);
            }
        }

        /// <summary>
        /// Two sources are watched. Address changes restart the LAN TCP servers through
        /// RestartTcpServer, while WebInterfaces' net-change callback is only logged.
        /// </summary>
        private void InitNetMoniter()
        {
            WebInterfaces.Main.OnNetChangedHandle += Main_OnNetChangedHandle;
            NetworkChange.NetworkAddressChanged += Main_NetworkAddressChanged;
        }

        private void InitTask(Window window)
        {
            LogUpLoadTask.Main.Init();
            // The equipment type is the AppType enum name as a string: MetaClass in screen mode,
            // otherwise ClassmateH5.
            LogUpLoadTask.EqumentType = ((GlobalConfig.IsScreen == true ? AppType.MetaClass : AppType.ClassmateH5) + "");

            VersionCheckTask.Instance().OwnerWindow = OwnerWindow;
            //检测新版本
            if (window?.GetType().Name != "WhiteBoradLoginWindow")
            {
                VersionCheckTask.Instance().AutoCheckVersion();
            }
            //向应用端上传用户信息任务
            if (this.dotHttpService == null)
            {
                this.dotHttpService = new HttpService();
            }
            this.dotHttpService.Start();
        }

        private void UnInitTask()
        {
            // Releases the version-check singleton and stops the upload service. The service
            // object itself is kept for reuse.
            VersionCheckTask.UnInstance();
            if (this.dotHttpService != null)
            {
                this.dotHttpService.Stop();
            }
        }

        /// <summary>
        /// Each registration here has a matching UnRegister in UnInitEvent. A handler that is added
        /// in one must also be removed in the other, or it would keep firing after UnInit.
        /// </summary>
        private void InitEvent()
        {
            // 注册消息用户
            EventBus.GetInstance().Register<UserEventData>(this.UserEventHanlder);
            //下课 -》 退出登录
            EventBus.GetInstance().Register<AfterClassEventData>(this.AfterClassEventHandler);
            //另一台设备登录 -》 提示窗口
            EventBus.GetInstance().Register<UserAnotherLoginEventData>(this.UserAnotherLoginEventHandler);

            // The numeric event key routes to OnDllTokenInvalid, which only stops MQTT.
            EventBus.GetInstance().Register(201L, OnDllTokenInvalid);
        }

        private void UnInitEvent()
        {
            // Removes PipeHandler from the pipe and then mirrors InitEvent's registrations in the
            // same order.
            PipeInterfaces.Instances().UnRegister(this.PipeHandler);

            EventBus.GetInstance().UnRegister<UserEventData>(this.UserEventHanlder);
            //下课 -》 退出登录
            EventBus.GetInstance().UnRegister<AfterClassEventData>(this.AfterClassEventHandler);
            //另一台设备登录 -》 提示窗口
            EventBus.GetInstance().UnRegister<UserAnotherLoginEventData>(this.UserAnotherLoginEventHandler);
            EventBus.GetInstance().UnRegister(201L, OnDllTokenInvalid);
        }

        private void SaveWifiName()
        {
            // The SSID starts empty and is filled through the ref argument. Whatever comes back,
            // including an empty string, becomes GlobalProperty.CurSSID, which RestartTcpServer
            // refreshes.
            WifiMgr wifiInfo = new WifiMgr();
            string ssid = "";
            wifiInfo.EnumerateAvailarleNetwork(ref ssid, 3);
            GlobalProperty.Instance.CurSSID = ssid;
        }

        /// <summary>
        /// 接收管道消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="type"></param>
        /// <param name="msgParams"></param>
        /// <returns></returns>
        private string PipeHandler(object sender, int type, string msgParams)
        {
            this.Log.Debug(string.Format("Type: {0}, Params:{1}", type, msgParams));
            // A type with the PIPE_PACK bit set is routed by the same case as its bare type; the
            // bit is stripped before the switch. Example: PIPE_PACK | Login reaches the Login
            // case.
            PipeMsgType pipeType = (PipeMsgType)((type & (int)PipeMsgType.PIPE_PACK) == (int)PipeMsgType.PIPE_PACK ? type & (~(int)PipeMsgType.PIPE_PACK) : type);
            switch (pipeType)
            {
                case PipeMsgType.Login:
                    this.Login(sender as Communicator);
                    break;
                case PipeMsgType.OpenWhiteBoardLogin:
                    this.WhiteBoradLogin(sender as Communicator, msgParams);
                    break;
                case PipeMsgType.CloseWhiteBoardLogin:
                    // Hiding runs asynchronously on the UI dispatcher, and the pipe handler
                    // returns without waiting for it.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (this.WhiteBoardQrCodeWindow != null)
                        {
                            this.WhiteBoardQrCodeWindow.HideWindow();
                        }
                    }));

                    break;
                case PipeMsgType.Logout:
                    // Example: params {"NeedToShowLoginWindow":0} give false, and a missing key
                    // also gives 0, so false. Outside screen mode the value is forced to 1, so
                    // true. With empty params the flag stays true.
                    this.NeedToShowWindow = true;
                    if (!string.IsNullOrEmpty(msgParams))
                    {
                        Dictionary<string, object> dicParams = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                        object needToShowValue = null;
                        int isShowLogin = 0;
                        if (dicParams.TryGetValue("NeedToShowLoginWindow", out needToShowValue))
                        {
                            int.TryParse(needToShowValue.ToString(), out isShowLogin);
                        }
                        if (GlobalConfig.IsScreen == false) isShowLogin = 1;
                        this.NeedToShowWindow = isShowLogin == 1 ? true : false;
                    }
                    this.Logout();
                    break;
                case PipeMsgType.PushToken:
                    this.GetToken(sender as Communicator);
                    break;
                case PipeMsgType.GET_USER_INFO:
                    SendUserInfo(sender as Communicator);
                    break;
                case PipeMsgType.TokenInvalid:
                    // When the reported token is the current one, MQTT stops first, the token is
                    // cleared and RefleshToken decides between refresh and showing login. A
                    // different token means the peer holds a stale one, so it gets the current
                    // token back. Without a "Token" key nothing happens.
                    Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                    object token = null;
                    if (dic.TryGetValue("Token", out token))
                    {
                        if (Equals(token?.ToString() ?? "", TokenModel.Token))
                        {
                            this.UnInitInterfaces();//先断
                            TokenModel.Token = "";
                            this.RefleshToken();
                        }
                        else
                        {
                            GetToken(sender as Communicator);
                        }
                    }
                    break;
                case PipeMsgType.Exit:
                    this.SendExit();
                    break;
                case PipeMsgType.CheckVersion:
                    this.CheckVersion(sender as Communicator);
                    break;
                case PipeMsgType.ShowUpdateWindow://显示更新窗口
                    Dictionary<string, object> dicupdatewindow = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                    object sttlocationupdatewindow = null;

                    // Enum.Parse accepts only a defined name or a number. Any other startlocation
                    // text throws out of the handler.
                    if (dicupdatewindow.TryGetValue("startlocation", out sttlocationupdatewindow))
                    {
                        var startupdwinlocation = sttlocationupdatewindow?.ToString() ?? "";
                        Constants.StartUpdateWindowStartLocation = (UpdateWindowStartLocation)Enum.Parse(typeof(UpdateWindowStartLocation), startupdwinlocation);
                    }
                    object oParentHUpdateWin = 0;
                    // When "Handle" is missing, TryGetValue overwrites the initial 0 with null,
                    // and Convert.ToInt32(null) still yields 0, so no parent handle is passed.
                    dicupdatewindow.TryGetValue("Handle", out oParentHUpdateWin);
                    VersionCheckTask.Instance().ShowNotyWindow(true, Convert.ToInt32(oParentHUpdateWin));
                    break;
                case PipeMsgType.ShowUAboutWindow://显示关于窗口
                    Dictionary<string, object> dicaboutwindow = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                    object sttlocationaboutwindow = null;

                    if (dicaboutwindow.TryGetValue("startlocation", out sttlocationaboutwindow))
                    {
                        var startaboutwinlocation = sttlocationaboutwindow?.ToString() ?? "";
                        Constants.AboutWindowStartLocation = (AboutWindowStartLocation)Enum.Parse(typeof(AboutWindowStartLocation), startaboutwinlocation);
                    }

                    object oParentHAboutWin = 0;
                    // As with the update window, a missing "Handle" becomes null, which converts
                    // to a parent handle of 0.
                    dicaboutwindow.TryGetValue("Handle", out oParentHAboutWin);

                    VersionCheckTask.Instance().ShowAboutWindow(Convert.ToInt32(oParentHAboutWin));
                    break;

                case PipeMsgType.CLOUD_PPT://云端消息
                    this.OnPPTMsgRecevied(msgParams);
                    break;
                case PipeMsgType.CLOUD_LOGIN://云端消息
                    this.OnCloudMsgRecevied(msgParams);
                    break;
                case PipeMsgType.WhiteboardVisible://白板状态变化
                    // After local processing, the same payload is forwarded to the other pipe
                    // peers.
                    this.OnWhiteboardVisibleChanged(msgParams);

                    //transpond to mate
                    PipeInterfaces.Instances().SendMsg(msgParams);
                    break;
                case PipeMsgType.ALIMETER:
                    this.OnAltimeterMsgRcv(msgParams);
                    break;
                case PipeMsgType.SETWND:
                    this.OnShowSetWindow(msgParams);
                    break;
                case PipeMsgType.WHITEBOARD_WINSTATECHG:
                    OnMateWinStateChanged(msgParams);
                    break;
                case PipeMsgType.OpenResourceLogin:
                    // When already logged in, ResourceLogin replies with the token. Otherwise it
                    // positions and shows the resource QR window.
                    this.ResourceLogin(sender as Communicator, msgParams);
                    break;
                case PipeMsgType.SendMateActionLWindow:
                    this.CloseResourceLogin();
                    break;
                // Both message types carry a ResourceImgMsg path and are answered the same way.
                case PipeMsgType.RsSaveImgByCutScreen:
                case PipeMsgType.WHITEBOARD_SEND_MSG:
                    this.OnReceviedToWhritBoard(msgParams);
                    break;
                case PipeMsgType.SendIsPPTOpenLoginWindow:
                    this.OnPPTOpenLogin(msgParams);
                    break;
                case PipeMsgType.SendShareToolConfig:
                    this.GetUserConfig(sender as Communicator, msgParams);
                    break;
                case PipeMsgType.ResSetShareToolConfig:
                    this.SetUserConfig(msgParams);
                    break;
                case PipeMsgType.SendNotifyIconVisible:
                    this.SetNotifyIcon(msgParams);
                    break;
                case PipeMsgType.SendWhiteBoardIsLoad:
                    this.SetWhiteBoardIsLoad(msgParams);
                    break;
                case PipeMsgType.SendModulesIsLoad:
                    this.SetModulesIsLoad(msgParams);
                    break;
                case PipeMsgType.MATE_MSG_USER_NAME_EDIT:
                    this.UserNameEdit(msgParams);
                    break;
                case PipeMsgType.MATE_MSG_OPEN_MATE_WPS_OR_EXE:
                    OpenPPTMateExe(msgParams);
                    break;
                case PipeMsgType.MATE_MSG_MATE_ADDIN_TO_PPT:
                    MateAddinToPPTMsg(msgParams);
                    break;
                case PipeMsgType.MATE_MSG_MATE_ADDIN_MSG:
                    OnMateAddinMsgRcv(msgParams);
                    break;
                case PipeMsgType.MATE_MSG_REQ_ONLINE_DOWNLOAD:
                    OnlineDownloadTask.Instance.StartOnlineDownloadMsg(msgParams);
                    break;
                case PipeMsgType.EditUserInfo:
                    EditUserInfo(msgParams);
                    break;
                case PipeMsgType.MATE_MSG_DEFAULT_OPEN_WAY:
                    SetDefaultOpenWay(msgParams);
                    break;
                case PipeMsgType.NOTIFY_ACTIVATED:
                    // Reloads configuration from its source and logs the resulting values.
                    GlobalConfig.InitConfig();
                    GlobalConfig.LogConfig();
                    break;
                // Listed explicitly so that this type is dropped rather than forwarded by the
                // default branch.
                case PipeMsgType.GET_WHITEBOARD_STATUS:
                    break;
                default:
                    PipeInterfaces.Instances().SendMsg(msgParams);
                    break;
            }

            return "";
        }

        /// <summary>
        /// 响应白板传递消息
        /// </summary>
        /// <param name="msg"></param>
        private void OnPPTOpenLogin(string msg)
        {
            Dictionary<string, object> msgDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msg);
            bool isOpen = true;
            object isPPTValue = null;
            if (msgDic.TryGetValue("IsPPT", out isPPTValue))
            {
                Boolean.TryParse(isPPTValue.ToString(), out isOpen);
            }
            if (isOpen)
            {
                if (Global.TokenModel.IsEmpty())
                {
                    //PPT上传：本地判断、频繁，异步事件阻塞问题，增加IsPPTStart属性记录
                    GlobalProperty.Instance.IsPPTStart = true;
                }
                CanShowQrCode = false;
            }
            else
            {
                GlobalProperty.Instance.IsPPTStart = false;
            }
        }
        /// <summary>
        /// 托盘图标可见状态
        /// </summary>
        /// <param name="msg"></param>
        private void SetNotifyIcon(string msg)
        {
            // "IsVisible" must be a JSON boolean, because it is unboxed with a direct cast. The
            // update runs synchronously on the UI dispatcher.
            Dictionary<string, object> msgDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msg);

            object isVisible = null;
            if (msgDic.TryGetValue("IsVisible", out isVisible))
            {
                this.Log.Debug("SetNotifyIcon：托盘图标显示状态" + isVisible);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // 白板的状态是显示的，不显示二维码
                    CanShowQrCode = (bool)isVisible == true
                        && GlobalProperty.Instance.IsWhiteboardsVisible == false
                        && IsMainWindowShowed == false;
                    (OwnerWindow as MainWindow).NotifyIconSet.Visible = (bool)isVisible || IsLogin;
                });
            }
        }

        //打开WPS或MATE.exe(进行语音唤醒) 
        private void OpenPPTMateExe(string msgParams)
        {
            try
            {
                this.Log.Debug("登录程序接收到PPT的消息");
                if (string.IsNullOrEmpty(msgParams))
                    return;
                Dictionary<string, object> dicParams = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                if (dicParams.ContainsKey("PPTMateAddinMsgType")
                    && dicParams["PPTMateAddinMsgType"] != null)
                {
                    var pptMsg = JsonConvert.DeserializeObject<Com.Zenvelin.DataModel.PPTMateAddinMsgModels.PPTToMateAddinMsgModel>(dicParams["PPTMateAddinMsgType"].ToString());
                    //开启一个mate.exe进程
                    UtilsTools.StartMateAddin();
                    if (pptMsg.PPTMsgType != Com.Zenvelin.DataModel.PPTMateAddinMsgModels.PPTToMateAddinMsgTypes.None)
                    {
                        PipeInterfaces.Instances().SendMsg(msgParams, MateAddinProcessName);
                    }
                }
            }
            catch (Exception ex)
            {
                this.Log.Error("OpenPPTMateExe Error:" + ex.GetBaseException());
            }
        }

        /// <summary>
        /// Relays add-in messages to the Office/WPS pipe client unchanged.
        /// </summary>
        private void MateAddinToPPTMsg(string msgParams)
        {
            PipeInterfaces.Instances().SendMsg(msgParams, MicrosoftOrWPSProcessName);
        }

        /// <summary>
        /// The flag is set only when MateAddinToLoginMsg deserializes to the boolean true; the
        /// string "true" does not match object.Equals. This method never clears the flag.
        /// UpdateMateAddinPipeState does that on disconnect.
        /// </summary>
        private void OnMateAddinMsgRcv(string msgParams)
        {
            if (string.IsNullOrEmpty(msgParams))
                return;

            this.Log.Debug("OnMateAddinMsgRcv:" + msgParams);
            Dictionary<string, object> dicParams = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            if (dicParams.ContainsKey("MateAddinToLoginMsg") && dicParams["MateAddinToLoginMsg"] != null)
            {
                if (object.Equals(dicParams["MateAddinToLoginMsg"], true))
                {
                    GlobalProperty.Instance.MateAddinPipeConnected = true;
                }
            }
        }

        /// <summary>
        /// 标记白板是否加载完成
        /// </summary>
        /// <param name="msg"></param>
        private void SetWhiteBoardIsLoad(string msg)
        {
            // "IsLoad" must be a JSON boolean for the unboxing cast. A missing key leaves the
            // previous value in place.
            Dictionary<string, object> msgDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msg);

            object isLoad = null;
            if (msgDic.TryGetValue("IsLoad", out isLoad))
            {
                GlobalProperty.Instance.IsWhritBoardLoad = (bool)isLoad;
            }
        }

        /// <summary>
        /// 标记白板模块界面(录屏，截图，屏幕尺)是否加载完成
        /// </summary>
        /// <param name="msg"></param>
        private void SetModulesIsLoad(string msg)
        {
            // Same rule as SetWhiteBoardIsLoad, applied to the whiteboard module flag.
            Dictionary<string, object> msgDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msg);

            object isLoad = null;
            if (msgDic.TryGetValue("IsLoad", out isLoad))
            {
                GlobalProperty.Instance.IsModuleLoad = (bool)isLoad;
            }
        }

        private void UserNameEdit(string msg)
        {
            Dictionary<string, object> msgDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msg);

            object objectSTR = null;
            if (msgDic.TryGetValue("UserInfo", out objectSTR))
            {
                var name = objectSTR?.ToString() ?? "";
                // A null, empty or whitespace name is ignored without contacting the server.
                if (string.IsNullOrWhiteSpace(name))
                {
                    return;
                }
                // The rename is sent asynchronously. Only after the server reports success does
                // the continuation update the shared user and broadcast the new user info to pipe
                // peers.
                AuthInterfaces.Main.EditName(name).ContinueWith(s =>
                {
                    if (s.IsCompleted && s.Result.Success)
                    {
                        Global.CurUser.Name = name;
                        Global.CurUser.HasName = true;
                        PipeInterfaces.Instances().SendUserInfo(Global.CurUser.StrMsg());
                    }
                });
            }
        }

        /// <summary>
        /// 获取资源，发送消息到白板管道
        /// </summary>
        /// <param name="msg"></param>
        private void OnReceviedToWhritBoard(string msg)
        {
            // Without a "ResourceImgMsg" key nothing is sent back.
            Dictionary<string, object> msgDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msg);

            object objectSTR = null;
            if (msgDic.TryGetValue("ResourceImgMsg", out objectSTR))
            {
                string resImg = objectSTR.ToString();
                this.SendImg2WhiteBoard(resImg);
            }
        }

        /// <summary>
        /// The reply is always tagged PIPE_PACK | WHITEBOARD_SEND_MSG, even when the request came
        /// as RsSaveImgByCutScreen. Json.NET writes the enum as its combined numeric value.
        /// </summary>
        private void SendImg2WhiteBoard(string imgPath)
        {
            // 获取资源是否存在,发送消息至管道
            string msgStr = JsonConvert.SerializeObject(new Dictionary<string, object> { { "type", PipeMsgType.PIPE_PACK | PipeMsgType.WHITEBOARD_SEND_MSG }, { "ResourceImgMsg", imgPath } });
            // 白板
            PipeInterfaces.Instances().SendMsg(msgStr);
        }

        /// <summary>
        /// 白板窗体状态发生改变
        /// </summary>
        /// <param name="msgParams"></param>
        private void OnMateWinStateChanged(string msgParams)
        {
            // Each key is optional and must hold a JSON boolean. A missing key keeps the previous
            // visibility or minimised state.
            if (string.IsNullOrEmpty(msgParams))
                return;

            Dictionary<string, object> msgDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            object isVisibleObj = null;
            if (msgDic.TryGetValue("IsWbVisible", out isVisibleObj))
            {
                GlobalProperty.Instance.IsMateVisible = (bool)isVisibleObj;
            }
            object isMinObj = null;
            if (msgDic.TryGetValue("IsWbMin", out isMinObj))
            {
                GlobalProperty.Instance.IsMateMin = (bool)isMinObj;
            }
            this.Log.Debug("白板状态改变了：WinStateIsMin:" + GlobalProperty.Instance.IsMateMin + ",GlobalProperty.Instance.IsMateVisible" + GlobalProperty.Instance.IsMateVisible);
        }

        /// <summary>
        /// 白板窗口可见状态变更
        /// </summary>
        /// <param name="msgParams"></param>
        private void OnWhiteboardVisibleChanged(string msgParams)
        {
            // If WhiteboardType is missing or does not parse, nothing is queried. "All" probes the
            // fixed set of four types, and any other value probes only that type.
            Dictionary<string, object> msgDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            object wbType;
            WhiteboardType type = WhiteboardType.NONE;
            bool getWBTypeSuccess = msgDic.TryGetValue("WhiteboardType", out wbType) &&
                Enum.TryParse(wbType.ToString(), out type);
            if (getWBTypeSuccess)
            {
                if (type == WhiteboardType.All)
                {
                    this.QueryWhiteboardWindow();
                }
                else
                {
                    this.QueryWhiteboardWindow(type);
                }
            }
        }

        /// <summary>
        /// 白板打开系统设置窗口
        /// </summary>
        /// <param name="msgParams"></param>
        private void OnShowSetWindow(string msgParams)
        {
            //必须使用UI 线程打开系统设置窗体
            if (!Application.Current.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    OnShowSetWindow(msgParams);
                });
                return;
            }

            Dictionary<string, object> msgDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);

            // A settings window stored in GlobalConfig under "SetWindow" is reused. Otherwise a
            // new SettingsWindow is created for this call, and this method does not store it.
            var winSet = GlobalConfig.GetParams("SetWindow", null) as Window;
            if (winSet == null)
            {
                winSet = new SettingsWindow();
            }

            winSet.Show();

            object oParentHMMsg = null;
            IntPtr oParentHandle = IntPtr.Zero;
            // With a "Handle", the settings window is owned by that native window; int.Parse
            // throws if the handle is not numeric. Without one, the handle stays IntPtr.Zero and
            // that is what is later passed to SetForegroundWindow.
            if (msgDic.TryGetValue("Handle", out oParentHMMsg))
            {
                oParentHandle = new IntPtr(int.Parse(oParentHMMsg.ToString()));
                WindowUtil.SetOwnerHandle(WindowUtil.GetWindowHandle(winSet), oParentHandle);
            }

            winSet.Activate();
            NativeMethods.SetForegroundWindow(oParentHandle);
        }

        /// <summary>
        /// 光感仪消息响应
        /// </summary>
        /// <param name="msg"></param>
        private void OnAltimeterMsgRcv(string msg)
        {
            // Source 0 stores the reported screen mode. Source 1 with request type 0 gets the
            // stored mode back, and Send2WhiteBoard labels that reply as source 0. Any other
            // combination is ignored.
            Dictionary<string, object> msgDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msg);
            object objectSTR = null;
            if (msgDic.TryGetValue("AlimeterWhiteBoard", out objectSTR))
            {
                InfoOnAlimeterWhiteBoard alimeterWhiteBoard = JsonConvert.DeserializeObject<InfoOnAlimeterWhiteBoard>(objectSTR.ToString());
                if (alimeterWhiteBoard.Source == 0)
                {
                    GlobalProperty.Instance.ScreenMode = alimeterWhiteBoard.Mode;
                }
                else if (alimeterWhiteBoard.Source == 1)
                {
                    if (alimeterWhiteBoard.WBRequestType == 0)
                    {
                        this.Send2WhiteBoard(GlobalProperty.Instance.ScreenMode);
                    }
                }
            }
        }

        /// <summary>
        /// 响应PPT传递消息
        /// </summary>
        /// <param name="msgParams"></param>
        private void OnPPTMsgRecevied(string msgParams)
        {
            // Re-runs the same executer initialisation as InitService before raising the PPT info
            // event, so the executer is set up before the event is delivered.
            Dictionary<string, object> msgDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);

            object objectSTR = null;
            if (msgDic.TryGetValue("PPT", out objectSTR))
            {
                Info4Pipe info = JsonConvert.DeserializeObject<Info4Pipe>(objectSTR.ToString());
                ExecuterManager.Instance.InitInstanceEvent(2003);
                EventBus.GetInstance().AsycTriggerAction(info);
            }
        }

        /// <summary>
        /// 响应云端发送来的消息
        /// </summary>
        /// <param name="msgParams"></param>
        private void OnCloudMsgRecevied(string msgParams)
        {
            // Only the "PPTToCloud" entry is handled. It becomes a PPTDownloadFileMsg raised
            // asynchronously on the event bus.
            Dictionary<string, object> msgDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);

            object objectSTR = null;
            if (msgDic.TryGetValue("PPTToCloud", out objectSTR))
            {
                PPTDownloadFileMsg info = JsonConvert.DeserializeObject<PPTDownloadFileMsg>(objectSTR.ToString());
                EventBus.GetInstance().AsycTriggerAction(info);
            }
        }

        /// <summary>
        /// Needs the owner window. Opacity is restored synchronously first, so that
        /// IsMainWindowShowed can become true. A logged-in requester just receives the token and
        /// user info.
        /// </summary>
        private void Login(Communicator comm)
        {
            if (this.mainWindow == null)
            {
                this.Log.Info("MainViewModel: Login -> mainWindow is null,return!!!");
                return;
            }

            this.mainWindow.Dispatcher.Invoke(new Action(() =>
            {
                mainWindow.Opacity = 1;
            }));

            if (IsLogin)
            {
                GetToken(comm);
            }
            else
            {
                // Logged-out path: MQTT is stopped and a window-shown event is recorded. The
                // window is unhidden and shown unless device login is already in progress. Setting
                // CanShowQrCode false also clears a user-opened QR code.
                UnInitInterfaces();
                // 埋点流程: 登录窗口触发
                GernerMethod.SendDotModel(DotOperaType.LOGIN_WINDOW_SHOW_DOT);

                WaitForHide = false;
                if (!LoginViewModel.InDeviceLogining)
                    Show();
                CanShowQrCode = false;
            }
        }

        private void WhiteBoradLogin(Communicator comm, string msgParams)
        {
            // Logged-in requests are answered with the token. During device login the request is
            // ignored, and otherwise the QR window is prepared asynchronously on the UI
            // dispatcher.
            if (IsLogin)
            {
                GetToken(comm);
            }
            else
            {
                if (LoginViewModel.InDeviceLogining)
                    return;
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Dictionary<string, object> dicParams = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                    object oParentH = null;
                    if (dicParams.TryGetValue("Handle", out oParentH))
                    {
                        string p_handle = oParentH.ToString();
                        // Missing keys leave nulls, and Convert turns a null into 0. Example: no
                        // HandWriteStatus gives 0, so hand-writing is off. No ParentWidth gives a
                        // size of 0.
                        dicParams.TryGetValue("StartPointX", out var dx);
                        dicParams.TryGetValue("StartPointY", out var dy);
                        dicParams.TryGetValue("HandWriteStatus", out var handWriteStatus);
                        dicParams.TryGetValue("WhiteboardType", out var whiteboard);
                        dicParams.TryGetValue("ParentWidth", out object pWidth);
                        dicParams.TryGetValue("ParentHeight", out object pHeight);
                        // The parent handle is assigned before Show and again after it, and
                        // TargetX/TargetY are set only after Show.
                        this.WhiteBoardQrCodeWindow.HandWriteStatus = Convert.ToInt32(handWriteStatus) == 0 ? false : true;
                        int tempHandle = Convert.ToInt32(p_handle);
                        this.WhiteBoardQrCodeWindow.PHandle = tempHandle;
                        this.WhiteBoardQrCodeWindow.Opacity = 1;
                        this.WhiteBoardQrCodeWindow.UpdateSize(Convert.ToDouble(pWidth), Convert.ToDouble(pHeight));
                        this.WhiteBoardQrCodeWindow.Show();

                        // 赋值读取显示屏句柄
                        this.WhiteBoardQrCodeWindow.PHandle = tempHandle;
                        // 赋值显示屏所需偏移位置
                        this.WhiteBoardQrCodeWindow.TargetX = Convert.ToDouble(dx);
                        this.WhiteBoardQrCodeWindow.TargetY = Convert.ToDouble(dy);
                        this.WhiteBoardQrCodeWindow.WhiteboardType = (WhiteboardType)Enum.Parse(typeof(WhiteboardType), whiteboard.ToString());
                        //传值给管道
                        {
                            // After the window is shown, the requesting peer learns which native
                            // window to attach under its parent. A white-open-resource notice with
                            // the parent handle and offsets follows.
                            PipeInterfaces.Instances().SendAttachParentHandle((int)this.WhiteBoardQrCodeWindow.Handle, this.WhiteBoardQrCodeWindow.PHandle, comm);
                            PipeInterfaces.Instances().SendWhiteOpenResource(false, this.WhiteBoardQrCodeWindow.PHandle, this.WhiteBoardQrCodeWindow.HandWriteStatus, dx, dy, 1920, 1080);
                        }
                    }
                }));
            }
        }
          /// <summary>
        /// 获取用户配置 oneStroke
        /// </summary>
        private void GetUserConfig(Communicator comm, string msgParams)
        {
            try
            {
                Dictionary<string, object> dicParams = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                object value = null;
                object replyValue = null;
                string type = string.Empty;
                if (dicParams.TryGetValue("oneStroke", out value))
                {
                    type = "oneStroke";
                    replyValue = value;
                    var result = WebInterfaces.Main.GetUserConfig();
                    result.Wait();
                    ResultBase<Dictionary<string, object>> resulttemp = result.Result;
                    if (resulttemp.Success)
                    {
                        Dictionary<string, object> dic = resulttemp.Content;
                        if (dic.ContainsKey(type))
                        {
                            replyValue = dic[type];
                        }
                        else
                        {
                            WebInterfaces.Main.SetUserConfig(type, false).Wait();
                            replyValue = false;
                        }
                    }
                }
                if (dicParams.TryGetValue("oneStrokeOn", out value))
                {
                    type = "oneStrokeOn";
                    replyValue = value;
                    // The incoming oneStrokeOn value must be a JSON boolean, because it is unboxed
                    // directly.
                    bool oneStrokeOn = (bool)value;
                    var result = WebInterfaces.Main.GetUserConfig();
                    result.Wait();
                    ResultBase<Dictionary<string, object>> resulttemp = result.Result;
                    if (resulttemp.Success)
                    {
                        Dictionary<string, object> dic = resulttemp.Content;
                        if (dic.ContainsKey(type))
                        {
                            if (!(bool)dic[type] && oneStrokeOn)
                            {
                                WebInterfaces.Main.SetUserConfig(type, oneStrokeOn).Wait();
                                return;
                            }
                            else
                            {
                                if ((bool)dic[type])
                                {
                                    replyValue = true;
                                }
                            }
                        }
                        else
                        {
                            WebInterfaces.Main.SetUserConfig(type, oneStrokeOn).Wait();
                        }
                    }
                }
                // No reply is sent when neither key was present, because replyValue stays null.
                if (replyValue != null)
                {
                    PipeInterfaces.Instances().SendGetUserConfig(type, replyValue, comm);
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("GetUserConfig:" + ex);
            }
        }
        /// <summary>
        /// 设置用户配置 oneStroke
        /// </summary>
        private void SetUserConfig(string msgParams)
        {
            try
            {
                Dictionary<string, object> dicParams = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                object value = null;
                string type = string.Empty;
                if (dicParams.TryGetValue("oneStroke", out value))
                {
                    type = "oneStroke";
                    WebInterfaces.Main.SetUserConfig(type, value).Wait();
                    PipeInterfaces.Instances().SendSetUserConfig(type, value);
                }
                if (dicParams.TryGetValue("oneStrokeOn", out value))
                {
                    type = "oneStrokeOn";
                    WebInterfaces.Main.SetUserConfig(type, value).Wait();
                }
            }
            catch (System.Exception ex)
            {
                Log.Error("SetUserConfig:" + ex);
            }
        }

        private void ResourceLogin(Communicator comm, string msgParams)
        {
            if (IsLogin)
            {
                GetToken(comm);
            }
            else
            {
                // Every field is optional. Values that are missing or that do not parse fall back
                // to 0, which places the window at the top-left with no handles.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Dictionary<string, object> dicParams = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                    object value = null;
                    int handle = 0;
                    if (dicParams.TryGetValue("Handle", out value))
                    {
                        int.TryParse(value.ToString(), out handle);
                    }

                    int p_handle = 0;
                    if (dicParams.TryGetValue("PHandle", out value))
                    {
                        int.TryParse(value.ToString(), out p_handle);
                    }

                    double startX = 0;
                    if (dicParams.TryGetValue("StartPointX", out value))
                    {
                        double.TryParse(value.ToString(), out startX);
                    }

                    double startY = 0;
                    if (dicParams.TryGetValue("StartPointY", out value))
                    {
                        double.TryParse(value.ToString(), out startY);
                    }

                    this.OpenResourceQrCodeWindow.Handle = handle;
                    this.OpenResourceQrCodeWindow.Phandle = p_handle;
                    this.OpenResourceQrCodeWindow.Left = startX;
                    this.OpenResourceQrCodeWindow.Top = startY;

                    // Restores opacity in case the window was last left transparent, then shows
                    // and activates it before resizing.
                    if (this.OpenResourceQrCodeWindow.Opacity != 1)
                    {
                        this.OpenResourceQrCodeWindow.Opacity = 1;
                    }

                    this.OpenResourceQrCodeWindow.Show();
                    this.OpenResourceQrCodeWindow.Activate();
                    OpenResourceQrCodeWindow.UpdateSize();
                }));
            }
        }
        /// <summary>
        /// Called off the UI thread, it hides a visible resource window synchronously on the
        /// dispatcher. Called on the UI thread, it does not hide the window; it only gives focus to
        /// Handle and then Phandle.
        /// </summary>
        private void CloseResourceLogin()
        {
            if (System.Windows.Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                if (this.OpenResourceQrCodeWindow.IsVisible)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(this.OpenResourceQrCodeWindow.Hide));
                }
            }
            else
            {
                if (this.OpenResourceQrCodeWindow.IsVisible)
                {
                    NativeMethods.SetForegroundWindow((IntPtr)this.OpenResourceQrCodeWindow.Handle);
                    NativeMethods.SetForegroundWindow((IntPtr)this.OpenResourceQrCodeWindow.Phandle);
                }
            }
        }
        /// <summary>
        /// The requester always receives a token message. When logged out it receives an empty
        /// token and no user info.
        /// </summary>
        private void GetToken(Communicator comm)
        {
            if (IsLogin)
            {
                PipeInterfaces.Instances().SendToken(TokenModel.Token, comm);
                SendUserInfo(comm);
            }
            else
            {
                PipeInterfaces.Instances().SendToken("", comm);
            }
        }

        /// <summary>
        /// IsCloudEmpty is computed at most once per login, because Logout resets it to null. A
        /// failed request or zero resources count as empty. Example: three items give false. The
        /// call blocks on Wait.
        /// </summary>
        private void SendUserInfo(Communicator comm)
        {
            if (IsLogin)
            {
                if (Constants.IsCloudEmpty == null)
                {
                    Task<ResultBase<List<object>>> task = AuthInterfaces.Main.GetMyResourceIsData();
                    task.Wait();
                    // 默认不查询时资源包是空的
                    Constants.IsCloudEmpty = !task.Result.Success ||  !(task.Result.Content.Count > 0);
                    Global.CurUser.IsCloudDataEmpty = Constants.IsCloudEmpty;
                    this.Log.Debug("获取我的资源是否存在文件：" + task.Result.Message);
                }
                PipeInterfaces.Instances().SendUserInfo(Global.CurUser.StrMsg(), comm);
            }
            else
            {
                PipeInterfaces.Instances().SendUserInfo("", comm);
            }
        }

        /// <summary>
        /// The token is cleared and peers are told to exit before the owner window closes
        /// asynchronously on its dispatcher.
        /// </summary>
        private void SendExit()
        {
            this.Log.Info("SendExit");
            TokenModel = null;
            PipeInterfaces.Instances().SendExit();
            if (OwnerWindow != null)
            {
                OwnerWindow.Dispatcher.BeginInvoke(new Action(OwnerWindow.Close));
            }
        }

        private void CheckVersion(Communicator comm)
        {
            this.Log.Info("CheckVersion");
            // The version-check callback goes to the requesting communicator.
            PipeInterfaces.Instances().CheckVersion(VersionCheckTask.Instance().ShowNewVersion, comm);
        }

        //发送光感仪模式到白板
        private void Send2WhiteBoard(int mode)
        {
            // Replies always carry Source 0, so OnAltimeterMsgRcv on the other side stores the
            // mode instead of asking again.
            InfoOnAlimeterWhiteBoard msg = new InfoOnAlimeterWhiteBoard();
            msg.Mode = mode;
            msg.Source = 0; //是大屏.
            string msgStr = JsonConvert.SerializeObject(new Dictionary<string, object> { { "type", PipeMsgType.PIPE_PACK | PipeMsgType.ALIMETER }, { "AlimeterWhiteBoard", msg } });
            PipeInterfaces.Instances().SendMsg(msgStr, null, false);
        }

        private void Show()
        {
            // Callers on other threads are marshalled synchronously to the UI thread, and the
            // method then returns.
            if (System.Windows.Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(this.Show));
                return;
            }

            if (this.mainWindow != null)
            {
                this.Log.Info("mainWindow Showed");
                this.mainWindow.Show();
                this.mainWindow.ShowInTaskbar = true;
                this.mainWindow.WindowState = System.Windows.WindowState.Normal;
                // Switching Topmost on and then off brings the window to the front without leaving
                // it above other windows.
                this.mainWindow.Topmost = true;
                this.mainWindow.Topmost = false;
                this.mainWindow.Activate();
                this.mainWindow.Focus();
            }
            else
            {
                this.Log.Info("mainWindow is Null");
            }
        }

        /// <summary>
        /// 修改用户信息
        /// </summary>
        /// <param name="msgParams"></param>
        private void EditUserInfo(string msgParams)
        {
            if (!IsLogin)
            {
                this.Log.Debug("EditUserInfo 还未登录");
                return;
            }

            var json = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            if (!json.TryGetValue("Action", out var action))
            {
                Log.Debug("EditUserInfo 没找到Action");
                return;
            }

            if (action.ToString() == "Refresh")
            {
                LoginTask.Instance().RefreshUserInfo();
                return;
            }

            if (!json.TryGetValue("Data", out object data))
            {
                this.Log.Debug("EditUserInfo 没找到data");
                return;
            }

            SchoolModel sc;

            switch (action.ToString())
            {
                case "ExitSchool":
                    {
                        var scId = long.Parse(data.ToString());
                        sc = Global.CurUser.Schools.Find(s => s.Id == scId);
                        if (sc == null)
                        {
                            this.Log.Debug($"EditUserInfo 找不到这个学校 {scId}");
                            return;
                        }

                        // A failure while recording the exit event is logged and does not stop
                        // leaving the school.
                        try
                        {
                            // 埋点流程: M班客户端退出学校
                            GernerMethod.SendDotModel(DotOperaType.EXIT_SCHOOL_DOT, new Dictionary<string, object> { { "UserId", Global.CurUser.Id }, { "SchoolId", sc.Id } });
                        }
                        catch (Exception e)
                        {
                            LogUtil.Log.Error($"EditUserInfo ExitSchool埋点 {e}");
                        }

                        // The server call blocks. The school is removed locally on the UI thread
                        // only on success, but the reply goes out either way with the result and
                        // the school as JSON.
                        var rep = AuthInterfaces.Main.LeaveSchool(scId);
                        rep.Wait();
                        var rt = rep.Result.Code == ErrorCode.Success;
                        if (rt)
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                Global.CurUser.RemoveSchool(scId);
                            });
                        }

                        PipeInterfaces.Instances().SendEditUserInfo("Reply_ExitSchool", rt, JsonConvert.SerializeObject(sc));
                        break;
                    }
                case "IsUpCloud":
                    // Changes only the local flag and rebroadcasts user info. No server call is
                    // made here.
                    Global.CurUser.IsUpCloud = (bool)data;
                    PipeInterfaces.Instances().SendUserInfo(Global.CurUser.StrMsg());
                    break;
                default:
                    this.Log.Error("EditUserInfo action: " + action + " 没写处理方法");
                    break;
            }
        }

        private void SetDefaultOpenWay(string msgParams)
        {
            Dictionary<string, object> dicParams = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            string extend = string.Empty;
            string progID = string.Empty;
            object testValue;
            if (dicParams.TryGetValue("Extend", out testValue))
            {
                extend = testValue.ToString();
            }
            if (dicParams.TryGetValue("ProgID", out testValue))
            {
                progID = testValue.ToString();
            }
            // Both the extension and the ProgID must be non-empty; otherwise the request is logged
            // and ignored.
            if (string.IsNullOrEmpty(extend) || string.IsNullOrEmpty(progID))
            {
                LogUtil.Log.Debug("默认打开方式参数不合法");
                return;
            }

            UtilsTools.SetDefaultExe(extend, progID);
        }

        private void GetSystemNoticeEnd(Task<ResultBase<string>> task)
        {
            // Only a non-empty notice text opens the info window, owned by the main window.
            if (task.Result != null && !string.IsNullOrEmpty(task.Result.Content))
            {
                InfoMsgWindow.Show(OwnerWindow, task.Result.Content);
            }
        }

        /// <summary>
        /// 用户数据变更接听者
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventData"></param>
        private void UserEventHanlder(object sender, IEventData eventData)
        {
            UserEventData userData = eventData as UserEventData;
            if (userData == null)
            {
                return;
            }

            // A real user starts MQTT and the service token. The user's phone goes to the front of
            // the login history if it is missing, and the phone and avatar colour are copied to
            // the login view. The cloud-file store switches to this user's id. The empty user
            // stops MQTT.
            if (userData.User != UserModel.Empty)
            {
                this.InitInterfaces(TokenModel.Token);

                // 保证登录后的数据是最新的且可用的
                if (this.LoginViewModel.Global.LoginPhone.Find(x => x.Phone == userData.User.Phone) == null)
                {
                    this.LoginViewModel.Global.LoginPhone.Insert(0, LoginTask.Instance().LoginUser);
                }

                this.LoginViewModel.Phone = userData.User.Phone;
                this.loginViewModel.HeadBgColor = userData.User.HeadBgColor;

                GlobalProperty.Instance.BllCloudFile.UpdateLoginUser(userData.User.Id.ToString());
            }
            else
            {
                this.UnInitInterfaces();
            }
        }

        private void AfterClassEventHandler(object sender, IEventData data)
        {
            if (!(data is AfterClassEventData))
            {
                return;
            }
            this.Log.Debug("AfterClassEventHandler - 下课，退出登录");
            // After class, the window is marked to be shown again, the user is logged out and
            // one-stroke is disabled.
            this.NeedToShowWindow = true;
            this.Logout();
            GlobalNotifyProperty.IsEnableOneStroke = false;
        }

        private void UserAnotherLoginEventHandler(object sender, IEventData data)
        {
            if (!(data is UserAnotherLoginEventData))
            {
                return;
            }

            // Outside screen mode a login elsewhere is ignored. In screen mode the user is logged
            // out first and then shown the notice.
            if (GlobalConfig.IsScreen == true )
            {
                this.Log.Debug("UserAnotherLoginEventHandler - 大屏模式下，同一用户登录多个设备 退出登录");
                this.Logout();
                MateMessageBox.Show(new MsgInfo
                {
                    FirstMsg = SR.GetString("此账号已在另一台设备登录，如非本人操作请及时修改密码"),
                    Owner = this.mainWindow,
                    BtnType = MessageBoxButton.OK,
                    BIcon = MessageBoxImage.None,
                    TxtTextAlignment = TextAlignment.Center,
                    TxtMaxWitth = 350.0,
                    OkContent = "我知道了"
                });
            }
        }

        /// <summary>
        /// Only MQTT is stopped; the token and login state are left unchanged.
        /// </summary>
        private void OnDllTokenInvalid(object sender, IEventData eventData)
        {
            this.UnInitInterfaces();
        }

        /// <summary>
        /// 属性值变更回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Global_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Relays Global's IsLogin change. IsShowQrCode is re-raised only when the token model
            // is non-empty after the change, that is, on login.
            if (e.PropertyName == "IsLogin")
            {
                this.RaisePropertyChanged("IsLogin");

                // 如果是登录操作 ， 则需要刷新是否展示二维码
                if (!TokenModel.IsEmpty())
                {
                    this.RaisePropertyChanged("IsShowQrCode");
                }
            }
        }

        /// <summary>
        /// 重启局域网服务器
        /// </summary>
        private void RestartTcpServer(bool isRestart)
        {
            // A restart refreshes the SSID first, then recreates the TCP servers. When logged in,
            // it replies to connected apps, and failures there are logged.
            if (isRestart)
            {
                this.SaveWifiName();

                AppInteract.UnIstance();

                AppInteract.Istance.IniTcpServers();

                if (IsLogin)
                {
                    try
                    {
                        LogMsgInterfaces.Instances().Reply2App();
                    }
                    catch (Exception e)
                    {
                        this.Log.Error(e);
                    }
                }
            }
        }

        /// <summary>
        /// 连接状态改变了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Main_NetworkAddressChanged(object sender, EventArgs e)
        {
            Log.Debug($"{nameof(Main_NetworkAddressChanged)} {DateTime.Now}");
            // Passing isInit means address changes before a successful Init, or after Init failed,
            // restart nothing.
            this.RestartTcpServer(this.isInit);
        }

        /// <summary>
        /// Wifi 状态改变了
        /// </summary>
        /// <param name="isNetError"></param>
        /// <param name="ips"></param>
        private void Main_OnNetChangedHandle(bool isNetError, List<string> ips)
        {
            Log.Debug($"{nameof(Main_OnNetChangedHandle)} {DateTime.Now} {isNetError}");
        }

        private void Pipe_DisConnected(object sender, ConnectedEventArgs e)
        {
            // Whiteboard presence is re-probed first. The sender's name then tells which pipe
            // client went away, and a null sender falls back to checking the actual connections.
            DetectWhiteboard();
            UpdateMateAddinPipeState(sender?.ToString() ?? "");
            UpdateMatePipeState(sender?.ToString() ?? "");
        }

        private void QueryWhiteboardWindow()
        {
            // These four types are what "All" stands for in OnWhiteboardVisibleChanged and
            // DetectWhiteboard.
            QueryWhiteboardWindow(
                WhiteboardType.ClassMate ,//大/小班模式二维码通过白板类型选择
                WhiteboardType.Public,
                WhiteboardType.FishSchoolPartyGame,
                WhiteboardType.FishSchoolWechatGame);
        }

        /// <summary>
        /// Each whiteboard type counts as running when a named mutex "Mateluncher_&lt;type&gt;"
        /// exists; Global.Whiteboards adds it, and otherwise removes it. The opened handle is
        /// closed at once so this process holds nothing. isUpdate is only logged. Example: a mutex
        /// "Mateluncher_Public" existing adds Public.
        /// </summary>
        private void QueryWhiteboardWindow(params WhiteboardType[] types)
        {
            const string whiteBoardMutexMsg = "Mateluncher_";
            bool isUpdate = false;
            Mutex m;
            foreach (WhiteboardType type in types)
            {
                var name = whiteBoardMutexMsg + type.ToString();
                if (Mutex.TryOpenExisting(name, out m))
                {
                    m.Close();
                    m.Dispose(); //释放
                    m = null;
                    isUpdate = Global.Whiteboards.Add(type);
                    this.Log.DebugFormat("Add QueryWhiteboardWindow-Type: {0} = {1}", type, isUpdate);
                }
                else
                {
                    isUpdate = Global.Whiteboards.Remove(type);
                    this.Log.DebugFormat("Remove QueryWhiteboardWindow-Type: {0} = {1}", type, isUpdate);
                }
            }

            // With no current user and no visible whiteboard, one-stroke is switched off.
            if ((GlobalProperty.Instance.CurUser.IsEmpty())
                && (!Global.IsWhiteboardsVisible))
            {
                GlobalNotifyProperty.IsEnableOneStroke = false;
            }

            // Runs synchronously on the UI thread. When auto-show is disabled, CanShowQrCode keeps
            // its previous value. Otherwise the QR code is allowed only while no whiteboard is
            // visible and the main window is not showing.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // 白板的状态是显示的，不显示二维码
                //配置开机自启不显示二维码时，二维码不显示
                if (!GlobalConfig.IsAutoShowQrCode)
                {
                    this.Log.Debug("配置开机自启不显示二维码时，二维码不显示");
                    return;

                }
                this.Log.Debug($"Global.IsWhiteboardsVisible:{Global.IsWhiteboardsVisible}; IsMainWindowShowed:{IsMainWindowShowed}");
                this.CanShowQrCode = Global.IsWhiteboardsVisible == false
                            && IsMainWindowShowed == false;
            }));
        }

        /// <summary>
        /// 检测白板是否可见
        /// </summary>
        public void DetectWhiteboard()
        {
            this.QueryWhiteboardWindow();
            this.Log.DebugFormat("DetectWhiteboard Result:{0}", Global.IsWhiteboardsVisible);
        }

        /// <summary>
        /// 更新MateAddin状态
        /// </summary>
        /// <param name="name"></param>
        private void UpdateMateAddinPipeState(string name = null)
        {
            // Without a name, the pipe is asked whether the add-in client is connected. With a
            // name, result is false only when that name is the add-in. Example: sender "MateAddin"
            // clears the flag, while sender "VelriVan" leaves it.
            var result = false;
            if (string.IsNullOrEmpty(name))
            {
                result = PipeInterfaces.Instances().CheckClientConnteced(MateAddinProcessName);
            }
            else
            {
                result = !name.Equals(MateAddinProcessName);
            }

            if (!result && GlobalProperty.Instance.MateAddinPipeConnected)
            {
                this.Log.Debug("MateAddin管道断开了...");
                GlobalProperty.Instance.MateAddinPipeConnected = false;
            }
        }

        /// <summary>
        /// 更新云端管道的状态响应处理
        /// </summary>
        /// <param name="name"></param>
        private void UpdateMatePipeState(string name = null)
        {
            // Same rule for the "VelriVan" client. On a disconnect, IsCloudInited is cleared and
            // the disconnect logged, even if it was already false.
            var result = false;
            if (string.IsNullOrEmpty(name))
            {
                result = PipeInterfaces.Instances().CheckClientConnteced("VelriVan");
            }
            else
            {
                result = !name.Equals("VelriVan");
            }

            if (!result)
            {
                this.Log.Debug("VelriVan管道断开了...");
                GlobalProperty.Instance.IsCloudInited = false;    //云端断开连接就标志为未初始化.
            }
        }

        private void HideWhiteBoardQrCodeWindow()
        {
            // The getter creates the window if needed, so this call always reaches HideWindow.
            if (this.WhiteBoardQrCodeWindow != null)
            {
                this.WhiteBoardQrCodeWindow.HideWindow();
            }
        }
    }
}
