using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Com.Zenvelin.Mate.Windows
{
    /// <summary>
    /// 窗口最大化时只铺满所在屏幕的工作区(不盖住任务栏)
    /// </summary>
    public static class WindowSizingUtil
    {
        private const int WM_GETMINMAXINFO = 0x0024;
        private const int MONITOR_DEFAULTTONEAREST = 2;

        private static readonly Dictionary<IntPtr, HwndSourceHook> hooks = new Dictionary<IntPtr, HwndSourceHook>();

        /// <summary>
        /// Hooks the window's messages; call once its handle exists (SourceInitialized).
        /// </summary>
        public static void WindowInitialized(IntPtr handle)
        {
            var source = HwndSource.FromHwnd(handle);
            if (source == null || hooks.ContainsKey(handle))
                return;
            HwndSourceHook hook = WindowProc;
            hooks[handle] = hook;
            source.AddHook(hook);
        }

        public static void WindowUnInitialized(IntPtr handle)
        {
            if (!hooks.TryGetValue(handle, out var hook))
                return;
            hooks.Remove(handle);
            HwndSource.FromHwnd(handle)?.RemoveHook(hook);
        }

        /// <summary>
        /// Answers WM_GETMINMAXINFO with the work area of the monitor nearest the window, in
        /// coordinates relative to that monitor.
        /// </summary>
        private static IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != WM_GETMINMAXINFO)
                return IntPtr.Zero;
            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            var info = new MONITORINFO { cbSize = Marshal.SizeOf(typeof(MONITORINFO)) };
            if (monitor == IntPtr.Zero || !GetMonitorInfo(monitor, ref info))
                return IntPtr.Zero;
            var mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            mmi.ptMaxPosition.X = info.rcWork.Left - info.rcMonitor.Left;
            mmi.ptMaxPosition.Y = info.rcWork.Top - info.rcMonitor.Top;
            mmi.ptMaxSize.X = info.rcWork.Right - info.rcWork.Left;
            mmi.ptMaxSize.Y = info.rcWork.Bottom - info.rcWork.Top;
            Marshal.StructureToPtr(mmi, lParam, true);
            return IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MINMAXINFO
        {
            public POINT ptReserved;
            public POINT ptMaxSize;
            public POINT ptMaxPosition;
            public POINT ptMinTrackSize;
            public POINT ptMaxTrackSize;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            public int cbSize;
            public LRect rcMonitor;
            public LRect rcWork;
            public int dwFlags;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int dwFlags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);
    }
}
