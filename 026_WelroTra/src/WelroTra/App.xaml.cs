/*
 * Runs one top-most timer window for the process. OnStartup hooks the unhandled-exception
 * handlers, parses the command line into WindowType and a restart counter, then sets up logging,
 * DPI defaults and a touch-device check that can relaunch the process. A maximized MaxSizeWindow
 * is shown briefly only to measure the screen, and that size goes to TimerWindow.GetInstance. The
 * Loaded handler, the focus-loss handlers and a once-per-second loop keep the timer above other
 * windows, and NextRun re-shows or animates it once IsInited is true. StartGetReady is a separate
 * single-instance check that uses a named mutex and any process already running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using RG.WPF.Toolkit;
using RG.WPF.Toolkit.Controls.CommonTool;
using log4net;
using Com.Zenvelin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Utils.LogUtil;
using Com.Zenvelin.Constant;
using System.Security.Principal;
using System.Drawing;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Threading;

namespace WelroTra
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application, ISingleApp
    {
        /// <summary>
        /// Created in StartGetReady and kept here after that call returns; it is closed and cleared
        /// when the other instance keeps priority.
        /// </summary>
        private Mutex mutex;
        /// <summary>
        /// Read from the last argument in ParseArgs, or set to 99 when that argument is not a
        /// number; GetTabletDevice stops relaunching once it exceeds 5.
        /// </summary>
        private int reStartNum;
        /// <summary>
        /// Command-line arguments with any restart prefix and counter removed by ParseArgs;
        /// GetTabletDevice passes them on to a relaunched process.
        /// </summary>
        private List<string> args;
        /// <summary>
        /// Same instance as timerWindow in OnStartup. NextRun reads its state, so it is assigned
        /// before IsInited becomes true.
        /// </summary>
        private TimerWindow timer;
        /// <summary>
        /// Shared by the LostKeyboardFocus and Deactivated handlers, so both react the same way.
        /// </summary>
        private Action timerWindowLostTopMostAction;
        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);
        /// <summary>
        /// Set true only at the end of OnStartup. NextRun returns early until then because timer
        /// may still be null.
        /// </summary>
        public bool IsInited { get; set; }

        /// <summary>
        /// Integer from the first remaining argument, or 0 when there are no arguments.
        /// </summary>
        public static int WindowType { get; set; }

        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics", SetLastError = true)]
        private static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// Explicit interface member that forwards to Application.Run and returns its exit code.
        /// </summary>
        int ISingleApp.Run()
        {
            return Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
           
            // Handlers are attached first so exceptions from the rest of startup are logged.
            InitEvent();

            args = new List<string>(e.Args);
            // ParseArgs runs before InitEnvironment because GetTabletDevice, called from there,
            // reads reStartNum and args.
            WindowType = ParseArgs(args);
            InitEnvironment();

            log.DebugFormat("【OnStartup:{0}】", string.Join(",",e.Args));

            // Used only for measuring: shown maximized so ActualWidth and ActualHeight report the
            // maximized size, then closed once the timer exists.
            Window maxSizeWindow = new Com.Zenvelin.Mate.Windows.MaxSizeWindow();
            maxSizeWindow.WindowState = WindowState.Maximized;
            maxSizeWindow.Show();
            double width = maxSizeWindow.ActualWidth;
            // For example, with width 1920 and ScreenSize 2560×1440, h = 1920 / 2560 × 1440 =
            // 1080. An ActualHeight of 1000 gives 1000 / 0.965 ≈ 1036.3, so 1080 is used.
            double heigth = maxSizeWindow.ActualHeight / 0.965;
            if (!DpiUtil.ScreenSize.IsEmpty)
            {
                var h = width / DpiUtil.ScreenSize.Width * DpiUtil.ScreenSize.Height;
                heigth = Math.Max(heigth, h);
            }
            TimerWindow timerWindow = TimerWindow.GetInstance(maxSizeWindow.ActualWidth, heigth);
            timer = timerWindow;
            // Closing fires MaxSizeWindow_Closed, which releases its handle from WindowSizingUtil.
            maxSizeWindow.Close();

            // Runs after load, when the timer's HWND exists for the native calls below.
            timerWindow.Loaded += (ss, ee) =>
            {
                WindowUtil.HideOnAltTab(timerWindow);
                (timerWindow as Window).Title = "锐捷计时器";
                
                // Windows 11上Window.Hide() 受Fluent 18205更新影响失效？；
                timer.btnClose.Click -= timer.BtnClose_Click;
                // Replaces the button's own handler with BeforeHideTimer followed by a Hide
                // delayed 100 ms on a worker thread. Hide is marshalled back through the
                // dispatcher because it must run on the UI thread.
                timer.btnClose.Click += (s1, e1) =>
                {
                    timerWindow.BeforeHideTimer();
                    
                    Task.Run(() =>
                    {
                        Thread.Sleep(100);
                        // Application.Current is null after shutdown, and the delayed hide is
                        // dropped in that case.
                        if (Application.Current == null)
                        {
                            return;
                        }
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            (timerWindow as Window).Hide();
                        });
                    });  
                };

                //避免部分电脑上提示语显示不全；
                Task.Run(() =>
                {
                    // Polls once per second for the life of the process; the loop ends only when
                    // Application.Current becomes null.
                    while (true)
                    {                       
                        if (Application.Current == null)
                        {
                            break;
                        }
                        // Invoke blocks the worker until the UI thread has run the body, so passes
                        // never overlap.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (!(timerWindow as Window).IsVisible)
                                   return;

                            if (PresentationSource.FromVisual(timerWindow as Visual) is HwndSource source)
                            {
                                // HWND_TOPMOST with SWP_NOMOVE | SWP_NOSIZE changes only the
                                // z-order and leaves position and size as they are.
                                NativeMethods.SetWindowPos(source.Handle, SetWindowPosAfter.HWND_TOPMOST, 0, 0, 0, 0,
                                      SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOSIZE);
                            }
                            // A visible timer that has been minimized is restored on the next
                            // pass.
                            if ((timerWindow as Window).WindowState == WindowState.Minimized)
                            {
                                (timerWindow as Window).WindowState = WindowState.Normal;
                            }
                        });
                        Thread.Sleep(1000);
                    }
                });

                // Replaces the Size set in InitEnvironment with the same 1920×1080, now as a
                // SizeF.
                DpiUtil.BaseSize = new SizeF(1920f, 1080f);
            };
            // 先把窗口设置到最顶层，以方便对父窗口进行遮罩；
            timerWindowLostTopMostAction = () =>
            {
                // A visible timer that is not maximized gets Topmost back whenever it loses focus
                // or activation.
                if (timerWindow.IsVisible && (!timerWindow.IsMax)) 
                {
                    timerWindow.Topmost = true; 
                }
                if (timerWindow.IsMax && !timerWindow.IsActive)
                {
                    // When maximized and inactive, TiminginCDTimer ends in CDTimingMax after
                    // passing through HOST_TIMING, and any other state ends in CDTimingMin after
                    // passing through HOST_NORMAL. Both values go through the TimerWinState setter
                    // in that order.
                    if (timerWindow.TimerWinState == TimerWindowState.TiminginCDTimer)
                    {
                        timerWindow.TimerWinState = TimerWindowState.HOST_TIMING;
                        timerWindow.TimerWinState = TimerWindowState.CDTimingMax;
                    }
                    else
                    {
                        timerWindow.TimerWinState = TimerWindowState.HOST_NORMAL;
                        timerWindow.TimerWinState = TimerWindowState.CDTimingMin;
                    }
                }
            };
            timerWindow.Topmost = true;
            timerWindow.LostKeyboardFocus += (ss, ee) =>
            {
                timerWindowLostTopMostAction?.Invoke();
            };
            timerWindow.Deactivated += (ss, ee) =>
            {
                timerWindowLostTopMostAction?.Invoke();
            };
            // GetInstance can return a window that is already visible; that window is activated
            // instead of shown again.
            if (timerWindow.IsVisible)
            {
                timerWindow.Activate();
            }
            else
            {
                timerWindow.Show();
            }

            // Hands the UI dispatcher to BasicUtil.TimedCheckDispatcherHang.
            Com.Zenvelin.Utils.BasicUtil.TimedCheckDispatcherHang(this.Dispatcher);
            IsInited = true;
        }
        /// <summary>
        /// A hidden timer in any of the four listed states is made visible, activated and set
        /// top-most. A visible one plays KawayiTimerWindow for the HOST states or MinTimerShack for
        /// the CDTiming states. Other states do nothing, and args is not read.
        /// </summary>
        public void NextRun(string[] args)
        {
            if (!IsInited)
            {
                return;
            }
            switch (timer.TimerWinState)
            {
                case TimerWindowState.HOST_NORMAL:
                case TimerWindowState.HOST_TIMING:
                    if (!timer.IsVisible)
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
                case TimerWindowState.CDTimingMin:
                case TimerWindowState.CDTimingMax:
                    if (!timer.IsVisible)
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
                default:
                    break;
            }
        }
        private void InitEvent()
        {
            DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(this.App_DispatcherUnhandledException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(this.CurrentDomain_UnhandledException);
        }

        private void InitEnvironment()
        {
            NetWorkUtil.SetCertificatePolicy();
            // Relative paths used later resolve against LocalFolder.
            System.Environment.CurrentDirectory = Constants.LocalFolder;

            LogUtil.UpdateLogFolder(Constants.LocalFolder + "\\config\\log4net.config", Constants.BaseFolder, "WelroTra", true, true);
            DpiUtil.BaseSize = new System.Drawing.Size(1920, 1080);
            NativeMethods.SetAlignment(false);
            log.InfoFormat("-------------------------------App Started V{0}-----------------------", Constants.Version);

            // Can start a second copy of the process from here, as described at its relaunch
            // check.
            GetTabletDevice();
        }

        /// <summary>
        /// Only logs the exception; this handler does not stop the process from terminating.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.Error("CurrentDomain_UnhandledException");
            Log.Error(e.ExceptionObject);
        }

        /// <summary>
        /// Marking the exception handled keeps the dispatcher running, so WPF does not shut the
        /// application down.
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Error("发生未处理的异常", e.Exception);
            e.Handled = true;
        }

        /// <summary>
        /// Returns true when no other process is found, or when one is found, HandleRunningInstance
        /// returns false for it, and it is then killed. Returns false when HandleRunningInstance
        /// returns true or when any step throws.
        /// </summary>
        private bool StartOnces()
        {
            try
            {
                Process running = BasicUtil.RunningInstance();
                if (running != null)
                {
                    if (BasicUtil.HandleRunningInstance(running, "锐捷计时器"))
                    {
                        return false;
                    }
                    else
                    {
                        log.Debug("instance.Kill()");
                        running.Kill();
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                log.Error("StartOnces:" + ex);
                return false;
            }
        }



        public bool StartGetReady()
        {
            bool runOnce = false;
            InitEnvironment();
            // The name joins the assembly name and version, so copies with different versions get
            // different mutexes. runOnce is true only when this call created the mutex.
            mutex = new Mutex(true, Assembly.GetExecutingAssembly().GetName()?.ToString() + "_" + Assembly.GetExecutingAssembly().GetName().Version?.ToString(), out runOnce);
            // When the mutex already existed, StartOnces decides; if it refuses, this process
            // drops its mutex reference and returns false.
            if (runOnce == false && (false == StartOnces()))
            {
                mutex.Close();
                mutex = null;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Example: arguments 6 3 x 2 give reStartNum 2 and args [3, x], then type 3. A lone 6
        /// clears the list, and 6 followed by one argument leaves an empty list once the counter is
        /// read. A first remaining argument that is not an integer exits the process with code 0.
        /// </summary>
        private int ParseArgs(List<string> args)
        {
            int type = 0;
            if (args != null && args.Count() > 0)
            {
                if (args[0] == "6")
                {
                    if (args.Count() > 1)
                    {

                        if (!int.TryParse(args.Last(), out this.reStartNum))
                        {
                            reStartNum = 99;
                        }
                        // GetRange(1, Count − 2) removes the leading 6 and the trailing counter.
                        args = args.GetRange(1, args.Count - 2);
                    }
                    else
                    {
                        args.Clear();
                    }

                    // Only this branch replaces the field; otherwise the field already holds the
                    // list passed in from OnStartup.
                    this.args = args;
                }
                if (args.Count() > 0 && !int.TryParse(args[0], out type))
                {
                    Environment.Exit(0);
                }
            }
            return type;
        }

        private void GetTabletDevice()
        {
            var devices = Tablet.TabletDevices;
            log.Info("TabletDevice Count:" + devices.Count.ToString());


            // The value is formatted as hex text, so the later comparison with "0" is true exactly
            // when the metric is zero.
            var SM_DIGITIZER = Convert.ToString(NativeMethods.GetSystemMetrics(94), 16);
            var SM_MAXIMUMTOUCHES = NativeMethods.GetSystemMetrics(95);
            var SM_TABLETPC = NativeMethods.GetSystemMetrics(086);

            var IsTabletPC = SystemParameters.IsTabletPC;
            log.Info("GetSystemMetrics(SM_DIGITIZER)：" + SM_DIGITIZER);
            log.Info("GetSystemMetrics(SM_MAXIMUMTOUCHES)：" + SM_MAXIMUMTOUCHES.ToString());
            log.Info("GetSystemMetrics(SM_TABLETPC)：" + SM_TABLETPC.ToString());
            log.Info("System.Windows.SystemParameters.IsTabletPC：" + IsTabletPC.ToString());
            // The metrics above are logged in every case; the relaunch check below runs only when
            // GlobalConfig.IsScreen is true.
            if (GlobalConfig.IsScreen != true)
            {
                return;
            }
            // When any metric reports touch hardware but WPF lists no tablet devices, the process
            // starts a copy of itself with 6, the current args and reStartNum + 1, so "6 3 x 2"
            // becomes "6 3 x 3". The current process keeps running.
            if ((!SM_DIGITIZER.Equals("0") || SM_MAXIMUMTOUCHES > 0 || SM_TABLETPC > 0 || IsTabletPC) && devices.Count == 0)
            {
                // Counters 0 through 5 relaunch, so a chain has at most six relaunches; a counter
                // of 99 stops at once.
                if (reStartNum > 5)
                {
                    return;
                }
                var fileName = Process.GetCurrentProcess().MainModule!.FileName;
                var arg = string.Join(" ", args);
                var processStartInfo = new ProcessStartInfo(fileName)
                {
                    Arguments = string.Format("6 {0} {1}", arg, reStartNum + 1)
                };
                var pro = new Process() { StartInfo = processStartInfo };
                pro.Start();
            }

        }
    }

}
