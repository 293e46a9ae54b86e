/*
 * Starts Altimeter.exe from the install directory when the control's click handler fires. It then
 * waits for the process to appear and brings its window to the front, maximized. Problems such as
 * a missing executable are thrown as ArgumentException inside the try block, logged, and turned
 * into a null result.
 */
using Com.Zenvelin.Constant;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.DocumentsShow.UIControls
{
    /// <summary>
    /// The control of Altimeter
    /// <para>类描述： 展台工具</para>
    /// </summary>
    public partial class Altimeter : UserControl
    {
        private bool isProcessReady = true;
        public Altimeter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 开启展台工具的进程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OpenAltimeter(object sender, RoutedEventArgs e)
        {
            // The process returned by StartAltimeterProcess is discarded, because errors are
            // already logged inside that method.
            await StartAltimeterProcess();
        }

        /// <summary>
        /// 开启展台工具Altimeter.exe
        /// </summary>
        /// <returns></returns>
        private async Task<Process?> StartAltimeterProcess()
        {
            Process? altimeterApp = null;
            try
            {
                string exePath = "";
                string? installPath = Constants.InstallMateLuncherDirectory;
                // An empty install directory and a missing file both end in the same exception, so
                // the catch below logs it and returns null without starting anything.
                if (!string.IsNullOrEmpty(installPath))
                {
                    exePath = Path.Combine(installPath, "Altimeter.exe");
                    if (!File.Exists(exePath))
                    {
                        throw new ArgumentException("登录程序不存在(" + exePath + ")");
                    }
                }
                else
                {
                    throw new ArgumentException("登录程序不存在(" + exePath + ")");
                }
                // This flag is cleared while the launch wait runs and set again once the wait
                // ends.
                isProcessReady = false;
                ProcessStartInfo startProc = new ProcessStartInfo(exePath);
                startProc.Arguments = "3";
                altimeterApp = Process.Start(startProc);
                int count = 0;
                // Polls on a worker thread every 10 ms for a running Altimeter instance and gives
                // up after 200 checks, roughly 2 seconds plus the cost of each lookup. The code
                // carries on whether or not the process was found.
                await Task.Run(() =>
                {
                    while (true)
                    {
                        if (count == 200) { break; }
                        Thread.Sleep(10);
                        var prosse = BasicUtil.RunningInstance("Altimeter");
                        if (prosse != null && prosse.Count() > 0) { break; }
                        count++;
                    }
                });
                isProcessReady = true;
                // Waits another half second before looking up the window titled 展台. If FindWindow
                // returns zero, the window is left alone and no operation record is sent.
                await Task.Delay(500);
                IntPtr hwnd = NativeMethods.FindWindow(null!, "展台");
                if (hwnd != IntPtr.Zero)
                {
                    // The window is brought forward and shown maximized both synchronously and
                    // asynchronously, and then brought forward again.
                    NativeMethods.SetForegroundWindow(hwnd);
                    NativeMethods.ShowWindow(hwnd, NativeMethods.WindowState.SW_SHOWMAXIMIZED);
                    NativeMethods.ShowWindowAsync(hwnd, (int)NativeMethods.WindowState.SW_SHOWMAXIMIZED);
                    NativeMethods.SetForegroundWindow(hwnd);

                    // 发送打开展台工具的操作记录
                    GernerMethod.SendDotModel(DotOperaType.Brower, 3);
                }
            }
            catch (Exception ex)
            {
                altimeterApp = null;
                LogUtil.Log.Error("StartAltimeterProcess", ex);
            }
            return altimeterApp;
        }
    }
}
