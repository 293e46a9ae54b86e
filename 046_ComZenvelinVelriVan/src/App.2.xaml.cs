/*
 * Runs the WPF application's startup and lifetime. OnStartup ends another running instance, parses
 * the first command-line argument into a StartType, and builds the StartLoading window that later
 * requests go through. NextRun takes a later argument list; it acts only once IsInited is set, and
 * passes the resolved type to StartWindow on that same window. After the window loads,
 * crash-restart registration and a timed dispatcher check start. Unhandled UI exceptions are
 * logged and answered with a retry-or-quit prompt. The win field is shared by these paths and is
 * set to null when the window closes; OnExit checks it before closing.
 */
using Com.Zenvelin.VelriVan.Windows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using static Com.Zenvelin.Utils.LogUtil;
using Com.Zenvelin.Component.TipWindows;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;

namespace Com.Zenvelin.VelriVan {
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application, ISingleApp, IRestartApp {
        public static readonly string SRestartFlag = "6";//StartType.Restart

        /// <summary>
        /// The one loading window: created in OnStartup, used by StartWindow, and cleared in
        /// Win_Closed.
        /// </summary>
        private StartLoading win;

        /// <summary>
        /// 是否重启
        /// </summary>
        public bool IsRestart { get; set; }

        /// <summary>
        /// Set only after the window is shown in OnStartup; until then NextRun returns without
        /// doing anything.
        /// </summary>
        public bool IsInited { get; set; }

        public int RestartCount { get; set; }

        public int MaxRestartCount { get => 5; }

        public string RestartFlag { get => SRestartFlag; }

        public List<string> Args { get; set; }

        protected override void OnStartup(StartupEventArgs e) {
            try {
                // Kills a process that RunningInstance reports and waits for it to exit before any
                // setup, so only this process goes on.
                Process instance = BasicUtil.RunningInstance();
                if (instance != null) {
                    instance.Kill();
                    instance.WaitForExit();
                }

                NetWorkUtil.SetCertificatePolicy();
                // A first argument that does not parse ends the process inside ParseArgs.
                StartType type = ParseArgs(e.Args);
                win = new StartLoading {
                    WindowType = type
                };
                win.InitEnvironment();

                InitEvent();
                // For OpenPPT and UpDates the window is still shown and made MainWindow, but at
                // zero opacity; UpDates also sends the cloud message over the pipe.
                if (type == StartType.OpenPPT || type == StartType.UpDates) {
                    LogUtil.Log.Debug("PPT启动下不需要启动窗口!");
                    win.Opacity = 0;//隐藏窗口

                    if (type == StartType.UpDates) {
                        //打开云平台
                        OpenCloud();
                    }
                }

                // Only the first argument is logged, e.g. args ["OpenHome"] logs "args: OpenHome
                // ParseArgs - OpenHome"; with no arguments the prefix is empty.
                string text = e.Args.Any() ? "args: " + e.Args[0] + " " : "";
                LogUtil.Log.Debug(text + "ParseArgs - " + type.ToString());

                win.Loaded += Win_Loaded;

                win.Closed += Win_Closed;

                win.Show();
                MainWindow = win;
                IsInited = true;
                // This runs after IsInited is true, so if it throws the error is only logged and
                // the app keeps running.
                CommonUtils.CefsharpHelper.CopyFileAndInitializeCefSharp();

                HasValidTabletDevice();
            } catch (Exception ex) {
                LogUtil.Log.Error("OnStartup", ex);
                // Failures before the window is shown shut the application down; later ones are
                // only logged.
                if (!IsInited) {
                    Shutdown();
                }
            }
        }

        public void NextRun(string[] args) {
            if (!IsInited) {
                return;
            }

            StartType type;
            // With no arguments the screen setting picks the window, and the config is loaded
            // first if IsScreen has never been set. An argument that is not a StartType name is
            // logged and ignored, whereas ParseArgs exits on it.
            if (args.Length == 0) {
                if (!GlobalConfig.IsScreen.HasValue) {
                    GlobalConfig.InitConfig();
                }

                // IsScreen true gives OpenClassMate; false, or still null after InitConfig, gives
                // OpenHome.
                type = GlobalConfig.IsScreen == true ? StartType.OpenClassMate : StartType.OpenHome;
            } else {

                if (!Enum.TryParse(args[0], out type)) {
                    LogUtil.Log.Debug("OnStartupNextInstance 无效的启动参数:" + args[0]);
                    return;
                }
            }

            StartWindow(type);
        }

        /// <summary>
        /// Serializes a one-entry dictionary keyed "type" with the PipeMsgType value and sends it
        /// through the pipe singleton.
        /// </summary>
        private static void OpenCloud() {
            var message = JsonConvert.SerializeObject(new Dictionary<string, object>() {
                    {
                        "type",
                        PipeMsgType.ShowHabook
                    }
                });

            PipeInterfaces.Instances().SendMsg(message);
        }

        /// <summary>
        /// Reads only the first argument and maps Restart to OpenHome. With no arguments IsScreen
        /// decides, and no InitConfig is called here, so a null IsScreen gives OpenHome.
        /// </summary>
        public StartType ParseArgs(IEnumerable<string> args) {
            StartType type;
            if (args.Any()) {
                if (!Enum.TryParse(args.First(), out type)) {
                    Environment.Exit(0);
                }

                if (type == StartType.Restart) {
                    type = StartType.OpenHome;
                }
            } else {
                type = GlobalConfig.IsScreen == true ? StartType.OpenClassMate : StartType.OpenHome;
            }

            return type;
        }

        public void StartWindow(StartType type) {
            win.StartWindow(type);
        }

        /// <summary>
        /// Runs when the loading window has loaded. It sets the window as MainWindow again,
        /// registers restart and recovery, subscribes a handler that only logs, updates DPI sizes
        /// and starts the timed hang check on this Dispatcher.
        /// </summary>
        private void Win_Loaded(object sender, RoutedEventArgs e) {
            MainWindow = win;
            ApplicationCrashRecovery.RegisterApplicationRestart("重启信息", CrashRecoveryApi.RestartFlags.NONE);
            ApplicationCrashRecovery.RegisterApplicationRecoveryCallback();
            ApplicationCrashRecovery.OnApplicationCrashed += ApplicationCrashRecovery_OnApplicationCrashed;
            DpiUtil.UpdateActualWindowSize();
            BasicUtil.TimedCheckDispatcherHang(Dispatcher);
        }

        private static async Task<bool> CheckDispatcherHangAsync(Dispatcher dispatcher) {
            TaskCompletionSource<bool> completed = new TaskCompletionSource<bool>();
            dispatcher.InvokeAsync(() => completed.TrySetResult(true));
            await Task.WhenAny(
                completed.Task, // task indicating operation finished
                Task.Delay(TimeSpan.FromSeconds(2))); // task modeling timeout
            return !completed.Task.IsCompleted;
        }

        private void ApplicationCrashRecovery_OnApplicationCrashed() {
            LogUtil.Log.Error("ApplicationCrashRecovery_OnApplicationCrashed 触发了");
        }

        private void InitEvent() {
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }
        
        /// <summary>
        /// 寻找是否有可用的数位板设备
        /// </summary>
        private void HasValidTabletDevice() {
            bool? hasTableDevice = DeviceUtil.HasSuccessRegisterTableDevice();
            // Restarts only when the check returns a known false and the device is a screen; null
            // or true does nothing.
            if (hasTableDevice.HasValue
                && hasTableDevice == false
                && GlobalConfig.IsScreen == true) {
                    Com.Zenvelin.Utils.StartUp.Restart(this);
            }
        }

        private void Win_Closed(object sender, EventArgs e) {
            win = null;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            LogUtil.Log.Error("CurrentDomain_UnhandledException");
            LogUtil.Log.Error(e.ExceptionObject);
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
            LogUtil.Log.Error("发生未处理的异常", e.Exception);
            // Marking it handled keeps WPF running unless a branch below exits.
            e.Handled = true;
            try {
                //非H平台进程内存高将遍布到桌面进程  上传日志过多   导致卡死
                if (e.Exception is OutOfMemoryException) {
                    MessageBox.Show("系统异常" + e.Exception.Message);
                    Environment.Exit(0);
                }

                MsgInfo msgInfo = new MsgInfo {
                    FirstMsg = SR.GetString("亲，程序发生错误了"),
                    BtnType = MessageBoxButton.OKCancel,
                    BIcon = MessageBoxImage.Error,
                    OkContent = "重试一下",
                    CancleContent = "退出软件"
                };
                // Only OK (retry) keeps the process alive; any other result exits.
                if (MateMessageBox.Show(msgInfo) != MessageBoxResult.OK) {
                    Environment.Exit(0);
                }
            } catch (Exception ex) {
                // If showing the prompt itself throws, the process exits.
                LogUtil.Log.Error("提示出错，应该是内存异常了", ex);
                Environment.Exit(0);
            }
        }

        protected override void OnExit(ExitEventArgs e) {
            base.OnExit(e);
            // Closes the loading window if it is still open after base exit processing.
            if (win != null) {
                win.Close();
            }
        }
    }
}
