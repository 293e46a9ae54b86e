/*
 * Starts the WPF application through a single-instance wrapper, prepares the environment, and
 * opens the main window either normally or, for cast launches, created but kept hidden. Main hands
 * the command line to the restart helper and then to SingletonStartUp, and any exception from
 * either is logged and swallowed. StartGetReady guards startup with a named mutex and may end or
 * kill an older instance. OnStartup then reads Args, builds and initialises MainWindow and sets
 * IsInited. NextRun handles later launch requests and does nothing until IsInited is true, and the
 * static WindowType holds the launch type chosen at startup.
 */
using Com.Zenvelin.AppInteraction.Windows;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Event;
using Com.Zenvelin.Utils;
using EventCore;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Com.Zenvelin.AppInteraction
{
    public static class Program
    {
        /// <summary>
        ///  应用程序的主入口点。
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                // SRestartFlag is the same value App exposes through RestartFlag, so this call and
                // the instance share one flag.
                StartUp.HandleRestart(args, App.SRestartFlag);
                new SingletonStartUp<App>().Run(args);
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
            }
        }
    }

    public partial class App : Application, ISingleApp, IRestartApp
    {
        public static readonly string SRestartFlag = "6";
        /// <summary>
        /// Set only at the end of OnStartup; NextRun ignores every request while it is false.
        /// </summary>
        public bool IsInited { get; set; }
        public bool IsRestart { get; set; } = false;
        public Action BeginExit { get; set; }
        public int RestartCount { get; set; }

        public string RestartFlag
        {
            get { return SRestartFlag; }
        }

        public int MaxRestartCount
        {
            get { return 5; }
        }
        public List<string> Args { get; set; }

        /// <summary>
        /// Held in a field so the named mutex created in StartGetReady stays referenced for the
        /// life of the App; it is closed and cleared only when startup is refused.
        /// </summary>
        private Mutex mutex;

        /// <summary>
        /// Launch type resolved by ParseArgs during OnStartup; defaults to Main.
        /// </summary>
        public static StartAppType WindowType { get; set; } = StartAppType.Main;

        private readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        protected override void OnStartup(StartupEventArgs e)
        {
            // Exception handlers are attached before any other startup step runs.
            InitEvent();

            // Reads the Args list, not e.Args; e.Args is only logged below.
            WindowType = ParseArgs();
            InitEnvironment();
            log.DebugFormat("【OnStartup:{0}】", string.Join(",", e.Args));
            var mainWindow = new MainWindow();
            MainWindow = mainWindow;
            // For a cast launch the window is shown once at 1x1, fully transparent and out of the
            // taskbar, so WPF creates it without it visibly appearing; IsShowAndHideWindow marks
            // this phase.
            if (WindowType == StartAppType.IIBMeetingCast)
            {
                Constants.IsShowAndHideWindow = true;
                mainWindow.Opacity = 0;
                mainWindow.ShowInTaskbar = false;
                mainWindow.WindowState = System.Windows.WindowState.Normal;
                mainWindow.Width = 1;
                mainWindow.Height = 1;
            }
            mainWindow.Show();
            if (WindowType == StartAppType.IIBMeetingCast)
            {
                // Hidden again, then the maximized, auto-sized, opaque taskbar settings are put
                // back so the window is ready when it is shown later.
                mainWindow.Hide();
                mainWindow.WindowState = System.Windows.WindowState.Maximized;
                mainWindow.Width = double.NaN;
                mainWindow.Height = double.NaN;
                mainWindow.Opacity = 1;
                mainWindow.ShowInTaskbar = true;
                Constants.IsShowAndHideWindow = false;
            }
            else
            {
                //投屏界面不恢复上次页面
                var keyboardMsg = new Com.Zenvelin.AppInteraction.Event.KeyEventMsg() { KeyValue = "9" };//打开投屏窗口
                EventBus.GetInstance().AsycTriggerAction(keyboardMsg);
            }
            // Init runs only after the window has been shown, in both branches.
            mainWindow.Init();

            // From here on NextRun acts on further launch requests.
            IsInited = true;

            GernerMethod.SendDotModel(DotOperaType.StartApp, WindowType);
            CheckOsVersion();
            BasicUtil.TimedCheckDispatcherHang(this.Dispatcher);
        }

        /// <summary>
        /// 检查系统版本
        /// </summary>
        void CheckOsVersion()
        {
            var version = System.Environment.OSVersion.Version;
            var win10Verion = new Version("10.0");
            // CompareTo is negative for any lower version, for example 6.1 against 10.0, which
            // shows the notice; 10.0 and later show nothing.
            if(version.CompareTo(win10Verion) < 0)
            {
                MateMessageBox.Show(new MsgInfo()
                {
                    Caption = SR.GetString("提示"),
                    FirstMsg = SR.GetString("当前展台不支持Win10以下的操作系统"),
                    SecMsg = SR.GetString("在部分设备上会出现显示异常问题"),
                    BtnType = MessageBoxButton.OK,
                    BIcon = MessageBoxImage.Question,
                    OkContent = "知道了",
                    IsOverrideCloseButton = true
                });
            }
        }

        /// <summary>
        /// Handles a later launch's arguments on the running instance; null or empty args select
        /// Main.
        /// </summary>
        public void NextRun(string[] args)
        {
            if (args != null)
            {
                log.Debug($@"【NextRun: {string.Join(",", args) }】");
            }
            if (!IsInited)
            {
                return;
            }

            StartAppType windowType = StartAppType.Main;
            if (args != null && args.Length > 0)
            {
                // On a failed parse TryParse sets windowType to the enum's default value, not
                // Main. Unlike ParseArgs, teacher and student types are not mapped to
                // IIBMeetingCast here.
                Enum.TryParse(args[0], out windowType);
            }
            StartWindow(windowType);
            GernerMethod.SendDotModel(DotOperaType.StartApp, windowType);
        }

        private void InitEvent()
        {
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        public void StartWindow(StartAppType windowType)
        {
            // Every type except IIBMeetingCast brings the main window forward, maximized and
            // activated; a cast request leaves the window as it is.
            if (windowType != StartAppType.IIBMeetingCast)
            {
                MainWindow.Show();
                MainWindow.WindowState = System.Windows.WindowState.Maximized;
                MainWindow.Activate();
            }
        }

        private void InitEnvironment()
        {
            //允许TLS1.2 代理SSL连读
            NetWorkUtil.SetCertificatePolicy();
            //用于kill不了进程
            System.Environment.CurrentDirectory = Constants.LocalFolder;
            // The logging configuration is read from the config folder under LocalFolder.
            LogUtil.UpdateLogFolder(Constants.LocalFolder + "\\config\\log4net.config", Constants.BaseFolder, "Altimeter", true, true);

            //解决高分屏字体问题
            ScreenUtil.BaseSize = new System.Drawing.Size(1920, 1080);
            // 注意：
            // ScreenSize 是针对 System.Windows.SystemParameters 的补充, 即: 不要使用 System.Windows.SystemParameters 获取屏幕大小
            AppContext.TryGetSwitch("Switch.System.Windows.DoNotScaleForDpiChanges", out var isDpiChanges);
            // TryGetSwitch leaves isDpiChanges false when the switch is not set, so
            // DoNotScaleForDpiChanges is false unless the switch is explicitly true.
            ScreenUtil.DoNotScaleForDpiChanges = isDpiChanges;
            NativeMethods.SetAlignment(false);

            log.InfoFormat("-------------------------------App Started V{0}-----------------------", Constants.Version);

            //获取是否有非屏幕设备，没有则变为正常模式
            HasValidTabletDevice();
        }

        /// <summary>
        /// Only logs; unlike the dispatcher handler below, there is nothing here to mark the
        /// exception handled.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogUtil.Log.Error("CurrentDomain_UnhandledException");
            LogUtil.Log.Error(e.ExceptionObject);
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogUtil.Log.Error("发生未处理的异常", e.Exception);
            // Marking it handled keeps the dispatcher running, so UI-thread exceptions are logged
            // instead of ending the app.
            e.Handled = true;
        }

        /// <summary>
        /// Decides whether this process may continue when another instance is running. It returns
        /// true if none is found or the older one is killed, and false if HandleRunningInstance
        /// returns true or any step throws.
        /// </summary>
        bool StartOnces()
        {
            try
            {
                var instance = BasicUtil.RunningInstance();
                if (instance != null)
                {
                    if (BasicUtil.HandleRunningInstance(instance, "展台"))
                    {
                        return false;
                    }
                    else
                    {
                        log.Debug("instance.Kill()");
                        instance.Kill();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                log.Error("StartOnces:" + ex);
                return false;
            }
        }

        public bool StartGetReady()
        {
            bool isCreateNew = false;
            InitEnvironment();
            // The name joins the assembly's full name and its version, so only instances of the
            // same version share this mutex.
            mutex = new Mutex(true, Assembly.GetExecutingAssembly().GetName()?.ToString() + "_" + Assembly.GetExecutingAssembly().GetName().Version?.ToString(), out isCreateNew);
            // If the mutex already existed, StartOnces decides; a refusal releases the handle and
            // returns false.
            if (!isCreateNew)
            {
                if (!StartOnces())
                {
                    mutex.Close();
                    mutex = null;
                    return false;
                }
            }
            return true;
        }

        #region Private Method

        /// <summary>
        /// With no args the result is Main, and a first arg that names no StartAppType ends the
        /// process with code 0. StartFromTeacher and StartFromStudent both become IIBMeetingCast.
        /// </summary>
        private StartAppType ParseArgs()
        {
            var type = StartAppType.Main;
            if (Args != null && Args.Count > 0)
            {
                if (!Enum.TryParse(Args[0], out type))
                {
                    Environment.Exit(0);
                }
            }

            if (type == StartAppType.StartFromTeacher || type == StartAppType.StartFromStudent)
            {
                return StartAppType.IIBMeetingCast;
            }

            return type;
        }

        /// <summary>
        /// 检查是否存在非屏幕设备
        /// </summary>
        private void HasValidTabletDevice()
        {
            var value = DeviceUtil.HasSuccessRegisterTableDevice();
            // A restart is requested only when no device registered and GlobalConfig.IsScreen is
            // true; otherwise nothing changes.
            if (value == false && GlobalConfig.IsScreen == true)
            {
                StartUp.Restart(this);
            }
        }

        #endregion Private Method
    }
}
