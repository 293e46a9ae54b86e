/*
 * Runs the WPF application that the singleton launcher in Program.Main creates, putting a single
 * StartLoading window at the centre of startup and later launches. OnStartup turns the Args
 * property into a StartAppType, prepares and shows the loading window, queues the raw command line
 * on it and marks the app initialised. NextRun handles later launches: it does nothing until
 * IsInited is set, always queues the arguments and only starts a window once the loading window
 * reports IsInitEnd. When the window loads, a crash restart is registered. Unhandled exceptions
 * are logged, and UI-thread ones also ask the user whether to carry on or quit.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Mate;
using Com.Zenvelin.VelriVan.CommonUtils;
using Com.Zenvelin.VelriVan.Utility;
using Com.Zenvelin.VelriVan.Windows;
using Com.Zenvelin.Utils;
using static Com.Zenvelin.Utils.LogUtil;
using System.Threading.Tasks;
using Com.Zenvelin.NamedPipe;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace Com.Zenvelin.VelriVan
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application, ISingleApp, IRestartApp
    {
        public bool IsInited { get; set; } = false;

        /// <summary>
        /// The loading window that OnStartup, NextRun, StartWindow and OnExit all use; Win_Closed
        /// sets it to null so OnExit does not close it a second time.
        /// </summary>
        Windows.StartLoading win = null;

        #region ISingleApp
        int ISingleApp.Run()
        {
            return base.Run();
        }

        public bool IsRestart { get; set; }
        public int RestartCount{ get; set; }
        /// <summary>
        /// A fixed limit of 5 given to the IRestartApp interface.
        /// </summary>
        public int MaxRestartCount { get { return 5; } }

        public Action BeginExit { get; set; }
        /// <summary>
        /// Static so Program.Main can pass it to StartUp.HandleRestart before any App exists;
        /// Win_Loaded also puts it first on the crash-restart command line.
        /// </summary>
        public static readonly string SRestartFlag = "6";
        public string RestartFlag {
            get { return  SRestartFlag; }
        }

        public List<string> Args { get; set; }

        #endregion

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                NetWorkUtil.SetCertificatePolicy();

                // This parses the Args property set by the launcher, not e.Args; e.Args is only
                // logged and queued below.
                StartAppType type = ParseArgs(Args);
                win = new StartLoading()
                {
                    WindowType = type
                };
                
                win.InitEnvironment();

                //有效的数位板设备
                HasValidTabletDevice();

                InitEvent();

                // In the PPT modes the window is still shown and becomes MainWindow, but with zero
                // opacity; only PPTPrimaryNoDesktop also sends the open-cloud pipe message.
                if (type == StartAppType.PPTPrimary || type == StartAppType.PPTPrimaryNoDesktop)
                {
                    LogUtil.Log.Debug("PPT启动下不需要启动窗口!");
                    win.Opacity = 0;
                    if (type == StartAppType.PPTPrimaryNoDesktop)
                    {
                        OpenCloud();
                    }
                }
                string argsStr = (e.Args.Any()) ? "args: " + e.Args[0] + " " : "";
                LogUtil.Log.DebugFormat("【OnStartup:{0}】", string.Join(",", e.Args));
                LogUtil.Log.Debug(argsStr + "ParseArgs - " + type);
                // The window reads these queued arguments itself; NextRun adds to the same queue.
                win.StartUpArgs.Enqueue(e.Args);
                win.Loaded += Win_Loaded;
                win.Closed += Win_Closed;
                win.Show();
                MainWindow = win;
                // Set only after the window is shown, so the catch exits the process only for
                // failures before this point; a CefSharp setup failure just gets logged.
                IsInited = true;
                CefsharpHelper.CopyFileAndInitializeCefSharp();
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("OnStartup", ex);
                if (!IsInited)
                {
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Example: ["FullScreen"] parses and is used; ["abc"] is logged and dropped before
        /// anything is queued; no args falls back to FullScreen when IsScreen is true, otherwise
        /// Second, loading the config first if IsScreen is still null. Unlike ParseArgs, Mini is
        /// not mapped to Second here.
        /// </summary>
        public void NextRun(string[] args)
        {
            if (!IsInited)
            {
                LogUtil.Log.Debug("OnStartupNextInstance 未初始化完成");
                return;
            }
            var type = StartAppType.Primary;
            if (args != null && args.Length > 0)
            {
                if (!Enum.TryParse(args[0], out type))
                {
                    LogUtil.Log.Debug("OnStartupNextInstance 无效的启动参数:" + args[0]);
                    return;
                }
            }
            else
            {
                if (GlobalConfig.IsScreen == null)
                {
                    GlobalConfig.InitConfig();
                }
                type = GlobalConfig.IsScreen == true ? StartAppType.FullScreen : StartAppType.Second;
            }
            // Queued even when the window is not ready, so the arguments wait in the queue instead
            // of being lost.
            win.StartUpArgs.Enqueue(args);
            if (!win.IsInitEnd)
            {
                LogUtil.Log.Debug("StartLoading 未初始化完成");
                return;
            }
            StartWindow(type);
        }

        /// <summary>
        /// Sends the JSON object {"type": MsgTypeExeOpenCloud} through the named-pipe interface.
        /// </summary>
        private static void OpenCloud()
        {
            var dic = new Dictionary<string, object>()
            {
                { "type", PipeMsgType.MsgTypeExeOpenCloud }
            };

            var json = JsonConvert.SerializeObject(dic);
            PipeInterfaces.Instances().SendMsg(json, null, true);
        }

        /// <summary>
        /// An argument that is not a StartAppType name ends the process at once. Mini becomes
        /// Second. With no arguments, a null IsScreen counts as not full screen, and the config is
        /// not loaded here.
        /// </summary>
        public StartAppType ParseArgs(IEnumerable<string> args)
        {
            StartAppType type;
            if (args.Any())
            {
                if (!Enum.TryParse(args.First(), out type))
                {
                    Environment.Exit(0);
                }
                if (type == StartAppType.Mini)
                {
                    type = StartAppType.Second;
                }
            } else
            {
                type = GlobalConfig.IsScreen == true ? StartAppType.FullScreen : StartAppType.Second;
            }
            return type;
        }
 

        public void StartWindow(StartAppType type)
        {
            win.StartWindow(type);
        }

        #region Event
        private void Win_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindow = win;
            // 崩溃后按重启参数启动(重启标志 次数)，ParseArgs认得
            ApplicationCrashRecovery.RegisterApplicationRestart(SRestartFlag + " " + (RestartCount + 1), CrashRecoveryApi.RestartFlags.NONE);
            ApplicationCrashRecovery.RegisterApplicationRecoveryCallback();
            ApplicationCrashRecovery.OnApplicationCrashed += ApplicationCrashRecovery_OnApplicationCrashed;

            BasicUtil.TimedCheckDispatcherHang(this.Dispatcher);
        }

        /// <summary>
        /// Posts a no-op to the dispatcher and waits for whichever comes first, that callback or a
        /// 2-second delay; it returns true (hung) only when the callback has not run by then.
        /// </summary>
        private static async Task<bool> CheckDispatcherHangAsync(System.Windows.Threading.Dispatcher dispatcher)
        {
            var lookDispatcherTask = new TaskCompletionSource<bool>();

            // 使用调度器返回一个任务
            dispatcher.InvokeAsync(() => { return lookDispatcherTask.TrySetResult(true); });

            // 等待任务完成或等待时间超过预设值
            await Task.WhenAny(lookDispatcherTask.Task, Task.Delay(TimeSpan.FromSeconds(2)));

            // 判断调度器任务是否完成
            if (lookDispatcherTask.Task.IsCompleted)
            {
                // 判断为没有卡死
                return false;
            }
            else
            {
                return true;
            }
        }
        private void ApplicationCrashRecovery_OnApplicationCrashed()
        {
            LogUtil.Log.Error("ApplicationCrashRecovery_OnApplicationCrashed 触发了");
        }

        private void InitEvent()
        {
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// Restarts the app only when the tablet device failed to register and the config is in
        /// screen mode; otherwise startup goes on.
        /// </summary>
        private void HasValidTabletDevice()
        {
            if (DeviceUtil.HasSuccessRegisterTableDevice() == false)
            {
                if (GlobalConfig.IsScreen == true)
                {
                    StartUp.Restart(this);
                }
            }
        }

        private void Win_Closed(object sender, EventArgs e)
        {
            // BeginExit is invoked before the field is cleared.
            BeginExit?.Invoke();
            win = null;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogUtil.Log.Error("CurrentDomain_UnhandledException");
            LogUtil.Log.Error(e.ExceptionObject);
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            LogUtil.Log.Error("发生未处理的异常", e.Exception);
            // Marking the exception handled keeps the dispatcher running, so the user's choice
            // below decides whether the app goes on.
            e.Handled = true;
            try
            {
                // Out of memory skips the themed dialog, shows a plain message box and exits.
                if (e.Exception is OutOfMemoryException)
                {
                    MessageBox.Show("系统异常"+ e.Exception.Message);
                    Environment.Exit(0);
                }

                // OK ("重试一下") lets the app go on; any other result exits.
                if (MateMessageBox.Show(new MsgInfo()
                {
                    FirstMsg = SR.GetString("亲，程序发生错误了"),
                    BtnType = MessageBoxButton.OKCancel,
                    BIcon = MessageBoxImage.Error,
                    OkContent = "重试一下",
                    CancleContent = "退出软件"
                }) != MessageBoxResult.OK)
                {
                    Environment.Exit(0);
                }
            }
            catch (Exception e2)
            {
                // If showing the dialog throws, the process exits instead of rethrowing.
                LogUtil.Log.Error("提示出错，应该是内存异常了", e2);
                Environment.Exit(0);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Closes the loading window only if Win_Closed has not already cleared it.
            base.OnExit(e);
            if (win != null)
            {
                win.Close();
            }
        }
        #endregion
    }
}
