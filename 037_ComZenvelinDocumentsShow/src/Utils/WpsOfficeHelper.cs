/*
 * Finds and starts Microsoft Word or WPS and manages their windows while documents are opening.
 * StartOfficeWpsExe prefers the Office install path and falls back to WPS; in that case it arms a
 * short-lived timer that pushes a foreground WPS main window to the bottom of the z-order.
 * CheckOfficeWpsMessageboxAndSetForeground scans top-level windows for known Word or WPS dialog
 * classes and raises them to topmost. WordExportPdfHelper calls it on a timer while a document
 * opens. The sendWpsMinTimer field is shared by the start and stop methods, and callers reach the
 * object through the lazily created static Instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.DocumentsShow.Utils
{
    /// <summary>
    /// The class of Helper of this WpsOfficeHelper
    /// <para>类描述：WpsOfficeHelper的帮助类</para>
    /// </summary>
    public class WpsOfficeHelper
    {
        private static WpsOfficeHelper? instance = null;
        /// <summary>
        /// The instance is created on first access and returned on every later access.
        /// </summary>
        public static WpsOfficeHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new WpsOfficeHelper();
                }
                return instance;
            }
        }

        /// <summary>
        /// Timer armed by StartOrRestartWpsMinTimer. It is null when no timer is running.
        /// </summary>
        private System.Timers.Timer? sendWpsMinTimer;

        /// <summary>
        ///  判断进程Wps和word的进程是否在运行
        /// </summary>
        /// <returns></returns>
        public bool CheckHasWordProcess()
        {
            // Returns true as soon as any process named WINWORD exists, and otherwise checks for
            // wps.
            Process[] processes = Process.GetProcessesByName("WINWORD");
            if (processes.Length > 0) { return true; }
            processes = Process.GetProcessesByName("wps");
            if (processes.Length > 0) { return true; }
            return false;
        }

        /// <summary>
        ///  启动Wps和word的进程
        /// </summary>
        /// <returns></returns>
        public bool StartOfficeWpsExe()
        {
            // Office is tried first. WPS is used only when no Office path comes back, and then
            // with its own arguments and the window-lowering timer.
            string office = WordUtil.GetOfficeWpsInstallPath(true, "");
            string wps = WordUtil.GetOfficeWpsInstallPath(false, "");
            string argm = "";
            string? startpath = office;
            if (string.IsNullOrEmpty(startpath))
            {
                startpath = wps;
                argm = "/wps /w /q";
                StartOrRestartWpsMinTimer();
            }
            // If neither path is found, the timer that may just have started is stopped and false
            // is returned.
            if (string.IsNullOrEmpty(startpath))
            {
                StopWpsMinTimer();
                LogUtil.Log.Info("文档放映，无office、wps安装路径");
                return false;
            }
            try
            {
                // The program is started through the shell with a hidden window and the current
                // directory as its working directory. A return of true only means Start did not
                // throw.
                ProcessStartInfo procInfo = new ProcessStartInfo()
                {
                    FileName = startpath,
                    WorkingDirectory = Environment.CurrentDirectory,
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Arguments = argm,
                };
                Process pro = new Process()
                {
                    EnableRaisingEvents = true,
                    StartInfo = procInfo,
                };
                pro.Start();
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("Start Office Or wps Error: " + ex);
                // A failed launch also stops the WPS timer that may have been armed above.
                StopWpsMinTimer();
                return false;
            }
        }

        public bool CheckOfficeWpsMessageboxAndSetForeground()
        {
            bool hasMessage = false;
            // Each entry pairs a window class name with an exact title that must also match, or
            // with null to accept any title.
            var messageBoxStrs = new List<Tuple<string, string?>>()
            {
                 new Tuple<string, string?>("#32770 (对话框)", "Microsoft Word"),
                 new Tuple<string, string?>("#32770 (Dialog)", "Microsoft Word"),
                 new Tuple<string, string?>("#32770", "Microsoft Word"),
                 new Tuple<string, string?>("NUIDialog", "Microsoft Word"),
                 new Tuple<string, string?>("NUIDialog", "Microsoft Office 激活向导"),
                 new Tuple<string, string?>("bosa_sdm_msword", null),
                 new Tuple<string, string?>("Qt5QWindow", null),
                 new Tuple<string, string?>("QWidget", null),
                 new Tuple<string, string?>("bosa_sdm_Microsoft Office Word 11.0", null),
                 new Tuple<string, string?>("Qt5QWindowIcon", null),
            };
            List<string> classNames = messageBoxStrs.Select(p => p.Item1).ToList();

            NativeMethods.EnumWindows((hwnd, lparam) =>
            {
                // Invisible windows are skipped. Returning true keeps EnumWindows going through
                // every top-level window, so each matching dialog is handled, not just the first
                // one.
                if (!NativeMethods.IsWindowVisible(hwnd.ToInt32())) { return true; }
                string title = NativeMethods.GetFormTitle(hwnd);
                string className = NativeMethods.GetFormClassName(hwnd);
                if(!string.IsNullOrEmpty(className) && classNames.Contains(className))
                {
                    // Qt5QWindowIcon windows count as dialogs only when BasicUtil.FindWindowInfo
                    // finds matching text under them. Otherwise the scan moves on.
                    if (className.ToLower() == "Qt5QWindowIcon".ToLower())
                    {
                        var windowInfos = BasicUtil.FindWindowInfo(hwnd, "无法打开");
                        if (windowInfos == null || windowInfos.Count() == 0)
                        {
                            return true;
                        }
                    }
                    foreach (var stritem in messageBoxStrs)
                    {
                        if (stritem.Item1 == className)
                        {
                            // When a class is listed more than once, the first entry whose title
                            // rule matches wins. The window is then brought to the foreground and
                            // made topmost without moving or resizing it.
                            if (stritem.Item2 == null || (stritem.Item2 != null && stritem.Item2 == title))
                            {
                                NativeMethods.SetForegroundWindow(hwnd.ToInt32());
                                NativeMethods.SetWindowPos(hwnd, SetWindowPosAfter.HWND_TOPMOST, 0, 0, 0, 0, SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE);
                                hasMessage = true;
                                break;
                            }
                        }
                    }
                }
                return true;
            }, 0);
            // Returns true when at least one window matched during the scan.
            return hasMessage;
        }

        /// <summary>
        ///  开始最小化进程
        /// </summary>
        public void StartOrRestartWpsMinTimer()
        {
            StopWpsMinTimer();
            // The start time is captured each time the timer is armed, so every restart gets a
            // fresh 5-second window.
            var StartTimer = DateTime.Now;
            sendWpsMinTimer = BasicUtil.SetTimers(new Action(() =>
            {
                // After 5 seconds the timer stops itself, so this check only runs during WPS
                // startup. Each tick comes from the 300 ms passed to BasicUtil.SetTimers.
                if ((DateTime.Now - StartTimer).TotalSeconds > 5)
                {
                    StopWpsMinTimer();
                    return;
                }
                Process[] processeswps = Process.GetProcessesByName("wps");
                if (processeswps != null && processeswps.Count() > 0)
                {
                    foreach (var proc in processeswps)
                    {
                        if (proc.MainWindowHandle != IntPtr.Zero)
                        {
                            if (NativeMethods.IsWindowVisible(proc.MainWindowHandle.ToInt32()))
                            {
                                // Only a visible WPS main window that currently has the foreground
                                // is sent to the bottom of the z-order, keeping its size and
                                // position. Three identical calls are made on each tick.
                                if (NativeMethods.GetForegroundWindow() == proc.MainWindowHandle)
                                {
                                    NativeMethods.SetWindowPos(proc.MainWindowHandle, SetWindowPosAfter.HWND_BOTTOM, 0, 0, 0, 0, SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE);
                                    NativeMethods.SetWindowPos(proc.MainWindowHandle, SetWindowPosAfter.HWND_BOTTOM, 0, 0, 0, 0, SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE);
                                    NativeMethods.SetWindowPos(proc.MainWindowHandle, SetWindowPosAfter.HWND_BOTTOM, 0, 0, 0, 0, SetWindowPosFlags.SWP_NOSIZE | SetWindowPosFlags.SWP_NOMOVE);
                                }
                            }
                        }
                    }
                }
            }), 300, true);

        }

        /// <summary>
        /// 停止最小化进程
        /// </summary>
        public void StopWpsMinTimer()
        {
            if (sendWpsMinTimer != null)
            {
                sendWpsMinTimer.Stop();
                sendWpsMinTimer.Close();
                sendWpsMinTimer.Dispose();
                sendWpsMinTimer = null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool task for about 4 seconds, polling every 50 ms for Word and WPS
        /// processes and minimizing each visible main window once.
        /// </summary>
        private void SendOfficeWpsWindowMinMessage()
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                var reset = new System.Threading.AutoResetEvent(false);
                var starttime = System.DateTime.Now;
                List<nint> miniHandles = new List<nint>();
                while (true)
                {
                    if ((System.DateTime.Now - starttime).TotalSeconds >= 4)
                    {
                        break;
                    }
                    // WaitOne on an event that is never set works as a 50 ms pause on each pass of
                    // the loop.
                    reset.WaitOne(50);

                    var processes = Process.GetProcessesByName("WINWORD").ToList();
                    var processeswps = Process.GetProcessesByName("wps").ToList();
                    if (processeswps.Count() > 0)
                    {
                        processes.AddRange(processeswps);
                    }
                    if (processes.Count() > 0)
                    {
                        foreach (var proc in processes)
                        {
                            if (proc.MainWindowHandle != System.IntPtr.Zero)
                            {
                                if (NativeMethods.IsWindowVisible(proc.MainWindowHandle.ToInt32()))
                                {
                                    // miniHandles records the handles already minimized, so a
                                    // window restored during the 4 seconds is not minimized again.
                                    if (!miniHandles.Contains(proc.MainWindowHandle))
                                    {
                                        NativeMethods.ShowWindow(proc.MainWindowHandle, NativeMethods.WindowState.SW_MINIMIZE);
                                        miniHandles.Add(proc.MainWindowHandle);
                                    }
                                }
                            }
                        }
                    }
                }
                reset.Dispose();
            });
        }
    }

}
