/*
 * Starts the timer application: startup wires global exception logging, reads the window type from
 * the first argument, prepares the environment and shows a single TimerWindow kept above other
 * windows. A background loop reasserts topmost every second while the window is visible, and
 * losing focus shrinks a maximized timer back to a compact state. NextRun is how a repeated launch
 * reaches this running instance, and it waits for IsInited, which is set as the last startup step.
 * StartGetReady checks for a second copy through a named mutex and an existing-process check
 * before startup.
 */
using Com.Zenvelin;
using Com.Zenvelin.Utils;
using RG.WPF.Toolkit.Controls.CommonTool;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using RG.WPF.Toolkit;
using System.Windows.Threading;
using System.IO;
using Path = System.IO.Path;
using Com.Zenvelin.Constant;
using WelroTra;

namespace WelroTra
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application, ISingleApp, IRestartApp
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private Mutex mutex;
        /// <summary>
        /// Static so Program.Main can pass it to StartUp.HandleRestart before any App exists;
        /// RestartFlag exposes the same value.
        /// </summary>
        public static readonly string SRestartFlag = "6";
        public bool IsRestart { get; set; } = false;
        private List<string> args;

        public int RestartCount { get; set; } = 0;

        public int MaxRestartCount
        {
            get { return 5; }
        }

        public string RestartFlag
        {
            get { return SRestartFlag; }
        }

        public List<string> Args { get => args; set => args = value; }

        /// <summary>
        /// Same instance as the local timerWindow in OnStartup; NextRun reads its state, so it must
        /// be assigned before IsInited becomes true.
        /// </summary>
        TimerWindow timer;
        Action timerWindowLostTopMostAction;
        private bool isInited = false;
        public bool IsInited { get => isInited; set => isInited = value; }
        public static int WindowType { get; set; }
        public Action BeginExit { get; set; }
        protected override void OnStartup(StartupEventArgs e)
        {
            // Handlers are attached first so that failures in the later startup steps are logged.
            InitEvent();
            WindowType = ParseArgs(Args);
            InitEnvironment();
            log.DebugFormat("【OnStartup:{0}】", string.Join(",", e.Args));
            double width = ScreenUtil.MaxWindowInScreen.Width;
            double height = ScreenUtil.MaxWindowInScreen.Height;
            var timerWindow = TimerWindow.GetInstance(width, height);
            timer = timerWindow;
            timerWindow.Loaded += (ss, ee) =>
            {
                WindowUtil.HideOnAltTab(timerWindow);
                timerWindow.Title = "锐捷计时器";
                timerWindow.StateChanged += delegate (object s2, EventArgs e2)
                {
                    // A visible window that gets minimized is put straight back to Normal, so the
                    // timer can't stay minimized.
                    if (!(s2 is Window w) || !w.IsVisible)
                        return;
                    if (w.WindowState == WindowState.Minimized)
                        w.WindowState = WindowState.Normal;
                };
                // Replaces the window's own close handling: the timer is hidden after
                // BeforeHideTimer and a 100 ms wait, and never closed.
                timer.btnClose.Click -= timer.BtnClose_Click;
                timer.btnClose.Click += (s1, e1) =>
                {
                    timerWindow.BeforeHideTimer();
                    Task.Run(() =>
                    {
                        Thread.Sleep(100);
                        // The app may have shut down during the wait, so this bails out instead of
                        // touching a missing dispatcher.
                        if (null == Application.Current)
                            return;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            timerWindow.Hide();
                        });
                    });
                };
                Task.Run(() =>
                {
                    // Runs for the app's lifetime, pushing the visible window back to HWND_TOPMOST
                    // once a second without moving or resizing it. It stops when
                    // Application.Current is null, and an exception is logged without ending the
                    // loop.
                    while (true)
                    {
                        try
                        {
                            if (null == Application.Current)
                                break;
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                if (!timerWindow.IsVisible)
                                    return;
                                var hwndSource = PresentationSource.FromVisual(timerWindow) as HwndSource;
                                if (hwndSource != null)
                                {
                                    _ = NativeMethods.SetWindowPos(hwndSource.Handle, SetWindowPosAfter.HWND_TOPMOST, 0, 0, 0, 0, SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE);
                                }

                            });
                            Thread.Sleep(1000);
                        }
                        catch (Exception ex)
                        {
                            log.Error(ex);
                        }
                    }
                });
            };

            // Called on keyboard focus loss and on deactivation. A visible, non-maximized timer
            // just regains Topmost. A maximized one that is no longer active is shrunk: OpenMax
            // goes through OpenCirc to CloseMax, and any other state goes through None to MinCirc.
            timerWindowLostTopMostAction = new Action(() =>
            {
                if (timerWindow.IsVisible && !timerWindow.IsMax)
                {
                    timerWindow.Topmost = true;
                }
                if (timerWindow.IsMax && !timerWindow.IsActive)
                {
                    if (timerWindow.TimerWinState == TimerWindowState.OpenMax)
                    {
                        timerWindow.TimerWinState = TimerWindowState.OpenCirc;
                        timerWindow.TimerWinState = TimerWindowState.CloseMax;
                    }
                    else
                    {
                        timerWindow.TimerWinState = TimerWindowState.None;
                        timerWindow.TimerWinState = TimerWindowState.MinCirc;
                    }
                }
            });

            timerWindow.Topmost = true;
            timerWindow.LostKeyboardFocus += (ss, ee) =>
            {
                this.timerWindowLostTopMostAction?.Invoke();
            };

            timerWindow.Deactivated += (ss, ee) =>
            {
                this.timerWindowLostTopMostAction?.Invoke();
            };

            if (!timerWindow.IsVisible)
                timerWindow.Show();
            else
                timerWindow.Activate();

            BasicUtil.TimedCheckDispatcherHang(this.Dispatcher);

            // Set last, so NextRun ignores calls until the timer is shown and fully wired.
            IsInited = true;
        }

        /// <summary>
        /// Handles a repeated launch. A hidden timer is shown, activated and made topmost; a
        /// visible one plays an animation, KawayiTimerWindow for None or OpenCirc and MinTimerShack
        /// for MinCirc or CloseMax. Any other state does nothing.
        /// </summary>
        public void NextRun(string[] args)
        {
            if (!IsInited)
                return;
            switch (timer.TimerWinState)
            {
                default:
                    {
                        break;
                    }
                case TimerWindowState.None:
                case TimerWindowState.OpenCirc:
                    {
                        if (timer.IsVisible == false)
                        {
                            timer.Visibility = Visibility.Visible;
                            timer.Activate();
                            timer.Topmost = true;
                        }
                        else
                        {
                            AnimationManager.KawayiTimerWindow(timer);
                        }
                        break;
                    }
                case TimerWindowState.MinCirc:
                case TimerWindowState.CloseMax:
                    {
                        if (timer.IsVisible == false)
                        {
                            timer.Visibility = Visibility.Visible;
                            timer.Activate();
                            timer.Topmost = true;
                        }
                        else
                        {
                            AnimationManager.MinTimerShack(timer);
                        }
                        break;
                    }
            }
        }

        private void InitEvent()
        {
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        private void InitEnvironment()
        {
            NetWorkUtil.SetCertificatePolicy();
            // Makes relative paths resolve against Constants.LocalFolder for the rest of the
            // process.
            Environment.CurrentDirectory = Constants.LocalFolder;
            LogUtil.UpdateLogFolder(Constants.LocalFolder + "\\config\\log4net.config", Constants.BaseFolder, "WelroTra", true, true);
            ScreenUtil.BaseSize = new SizeF(1920, 1080);
            // The value stays false when the switch is not set, since TryGetSwitch outputs false
            // for a missing switch.
            AppContext.TryGetSwitch("Switch.System.Windows.DoNotScaleForDpiChanges", out var doNotScaleForDpiChanges);
            ScreenUtil.DoNotScaleForDpiChanges = doNotScaleForDpiChanges;
            NativeMethods.SetAlignment(false);
            log.InfoFormat("-------------------------------App Started V{0}-----------------------", Constants.Version);

            HasValidTabletDevice();
        }

        private void HasValidTabletDevice()
        {
            // Restarts through StartUp only when the device registration check fails and
            // GlobalConfig.IsScreen is true.
            if (DeviceUtil.HasSuccessRegisterTableDevice() == false
                && GlobalConfig.IsScreen is true)
            {
                StartUp.Restart(this);
            }
        }

        /// <summary>
        /// Only logs; this event can't stop the process from ending after an exception on a non-UI
        /// thread.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogUtil.Log.Error("CurrentDomain_UnhandledException");
            LogUtil.Log.Error(e.ExceptionObject);
        }



        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogUtil.Log.Error("发生未处理的异常", e.Exception);
            // Marking the exception handled keeps the application running after a UI-thread
            // exception.
            e.Handled = true;
        }

        /// <summary>
        /// Returns false when HandleRunningInstance reports the existing instance as handled, or
        /// when anything throws. Otherwise it kills that instance and returns true, and it also
        /// returns true when no instance is running.
        /// </summary>
        private bool StartOnces()
        {
            try
            {
                var instance = BasicUtil.RunningInstance();
                if (instance != null)
                {
                    if (BasicUtil.HandleRunningInstance(instance, "锐捷计时器"))
                        return false;
                    log.Debug("instance.Kill()");
                    instance.Kill();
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
            bool createNew = false;
            InitEnvironment();
            // createNew is false when a mutex with this name already exists; the name combines the
            // assembly name and version.
            mutex = new Mutex(true, Assembly.GetExecutingAssembly().GetName() + "_" + Assembly.GetExecutingAssembly().GetName().Version, out createNew);
            // A second launch proceeds only if StartOnces returns true after ending the earlier
            // process; otherwise the mutex handle is closed and startup is refused.
            if (!createNew && !StartOnces())
            {
                mutex.Close();
                mutex = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// No arguments give type 0, and a first argument of "2" gives 2; a first argument that is
        /// not an integer exits the process with code 0.
        /// </summary>
        private int ParseArgs(List<string> args)
        {
            int type = 0;
            if (args.Any() && !int.TryParse(args.First(), out type))
                Environment.Exit(0);
            return type;
        }
       
    }
}
