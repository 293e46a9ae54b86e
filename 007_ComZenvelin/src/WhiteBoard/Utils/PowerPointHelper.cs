/*
 * Brings another running instance of the same executable to the front and maximizes it.
 * ActivedPowerPointHandle is a static property that any code can read or set.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.WhiteBoard.Utils {
    public class PowerPointHelper {
        public static int ActivedPowerPointHandle {
            get;
            set;
        }

        /// <summary>
        /// Picks the first process with the same name but a different Id; with none found it does
        /// nothing. For a while it attaches this thread's input to the foreground window's thread,
        /// because Windows limits which threads may change the foreground window. It then detaches.
        /// Errors are logged, not rethrown.
        /// </summary>
        public static void ActivedCurrentWindow() {
            try {
                Process currentProcess = Process.GetCurrentProcess();
                Process process = Process.GetProcessesByName(currentProcess.ProcessName).FirstOrDefault((Process x) => x.Id != currentProcess.Id);
                if (process != null) {
                    IntPtr mainWindowHandle = process.MainWindowHandle;
                    NativeMethods.SetForegroundWindow(mainWindowHandle);
                    IntPtr foregroundWindow = NativeMethods.GetForegroundWindow();
                    IntPtr currentThreadId = NativeMethods.GetCurrentThreadId();
                    IntPtr zero = IntPtr.Zero;
                    IntPtr windowThreadProcessId = NativeMethods.GetWindowThreadProcessId(foregroundWindow, ref zero);
                    NativeMethods.AttachThreadInput(currentThreadId, windowThreadProcessId, 1);
                    // Maximizes the window both directly and asynchronously; in Win32, 3 is
                    // SW_MAXIMIZE.
                    NativeMethods.ShowWindow(mainWindowHandle, NativeMethods.WindowState.Maximize);
                    NativeMethods.ShowWindowAsync(mainWindowHandle, 3);
                    // In Win32, -1 is HWND_TOPMOST and -2 is HWND_NOTOPMOST. Setting one and then
                    // the other lifts the window above others without leaving it pinned on top.
                    // NoSize and NoMove keep its bounds.
                    NativeMethods.SetWindowPos(mainWindowHandle, (SetWindowPosAfter)(long)(-1), 0, 0, 0, 0, SetWindowPosFlags.NoSize | SetWindowPosFlags.NoMove);
                    NativeMethods.SetWindowPos(mainWindowHandle, (SetWindowPosAfter)(long)(-2), 0, 0, 0, 0, SetWindowPosFlags.NoSize | SetWindowPosFlags.NoMove);
                    NativeMethods.SetForegroundWindow(mainWindowHandle);
                    NativeMethods.AttachThreadInput(currentThreadId, windowThreadProcessId, 0);
                }
            }
            catch (Exception arg) {
                LogUtil.Log.Error(arg);
            }
        }
    }
}
