using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace Com.Zenvelin
{
    /// <summary>
    /// RECT：窗口矩形(屏幕像素)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// POINT：屏幕坐标(像素)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// SetWindowPos 的 hWndInsertAfter
    /// </summary>
    public enum SetWindowPosAfter
    {
        HWND_TOP = 0,
        TOP = HWND_TOP,
        HWND_BOTTOM = 1,
        HWND_TOPMOST = -1,
        TOPMOST = HWND_TOPMOST,
        HWND_NOTOPMOST = -2,
    }

    /// <summary>
    /// SetWindowPos 的 uFlags
    /// </summary>
    [Flags]
    public enum SetWindowPosFlags : uint
    {
        SWP_NOSIZE = 0x0001,
        NoSize = SWP_NOSIZE,
        SWP_NOMOVE = 0x0002,
        NoMove = SWP_NOMOVE,
        SWP_NOACTIVATE = 0x0010,
        NoActivate = SWP_NOACTIVATE,
        SWP_ASYNCWINDOWPOS = 0x4000,
        AsynchronousWindowPosition = SWP_ASYNCWINDOWPOS,
    }

    /// <summary>
    /// GetWindow 的 uCmd
    /// </summary>
    public enum GW : uint
    {
        HWNDNEXT = 2,
        HWNDPREV = 3,
        OWNER = 4,
    }

    /// <summary>
    /// GetWindowLong/SetWindowLong 的 nIndex
    /// </summary>
    public enum WndAttribute
    {
        GWL_HWNDPARENT = -8,
        GWL_STYLE = -16,
        GWL_EXSTYLE = -20,
    }

    /// <summary>
    /// GetSystemMetrics 的 nIndex
    /// </summary>
    public enum SystemMetricCode
    {
        SM_TABLETPC = 86,
        SM_DIGITIZER = 94,
        SM_MAXIMUMTOUCHES = 95,
    }
}

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 窗口消息
    /// </summary>
    public enum Messages
    {
        WM_CLOSE = 0x0010,
        WM_DPICHANGED = 0x02E0,
    }

    /// <summary>
    /// Win32 接口
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// ShowWindow 的 nCmdShow
        /// </summary>
        public enum WindowState
        {
            Hide = 0,
            Normal = 1,
            SW_SHOWNORMAL = Normal,
            Maximize = 3,
            ShowMaximized = Maximize,
            SW_SHOWMAXIMIZED = Maximize,
            Minimize = 6,
            SW_MINIMIZE = Minimize,
            Restore = 9,
            SW_RESTORE = Restore,
        }

        public const uint WS_EX_TOOLWINDOW = 0x00000080;
        public const uint WS_EX_APPWINDOW = 0x00040000;

        private const uint SPI_SETMENUDROPALIGNMENT = 0x001C;
        private const int LOGPIXELSX = 88;
        private const uint MONITOR_DEFAULTTONEAREST = 2;

        public delegate bool WNDENUMPROC(IntPtr hwnd, int lparam);

        [StructLayout(LayoutKind.Sequential)]
        public struct KEYBDINPUT
        {
            public short wVk;
            public short wScan;
            public int dwFlags;
            public int time;
            public IntPtr dwExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MOUSEINPUT
        {
            public int dx;
            public int dy;
            public int mouseData;
            public int dwFlags;
            public int time;
            public IntPtr dwExtraInfo;
        }

        [StructLayout(LayoutKind.Explicit)]
        public struct INPUTUNION
        {
            [FieldOffset(0)]
            public MOUSEINPUT mouseInput;
            [FieldOffset(0)]
            public KEYBDINPUT keyboardInput;
        }

        /// <summary>
        /// SendInput 的输入，type 1 为键盘
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct INPUT
        {
            public int type;
            public INPUTUNION union;
        }

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(int hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, WindowState nCmdShow);

        /// <summary>
        /// 按WPF窗口状态显示窗口
        /// </summary>
        public static bool ShowWindow(IntPtr hWnd, System.Windows.WindowState state)
        {
            switch (state)
            {
                case System.Windows.WindowState.Maximized:
                    return ShowWindow(hWnd, WindowState.Maximize);
                case System.Windows.WindowState.Minimized:
                    return ShowWindow(hWnd, WindowState.Minimize);
                default:
                    return ShowWindow(hWnd, WindowState.Normal);
            }
        }

        [DllImport("user32.dll")]
        public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool IsWindowVisible(int hWnd);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool EnumWindows(WNDENUMPROC lpEnumFunc, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, GW uCmd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetWindowLong(IntPtr hWnd, WndAttribute nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint SetWindowLong(IntPtr hWnd, WndAttribute nIndex, uint dwNewLong);

        [DllImport("user32.dll")]
        public static extern int GetWindowRect(IntPtr hWnd, out LRect lpRect);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

        public static bool SetWindowPos(IntPtr hWnd, SetWindowPosAfter hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags)
        {
            return SetWindowPos(hWnd, new IntPtr((int)hWndInsertAfter), X, Y, cx, cy, uFlags);
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, Messages msg, int wParam, int lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr SetClipboardViewer(IntPtr hWndNewViewer);

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(int nIndex);

        [DllImport("user32.dll")]
        public static extern int ShowCursor(int bShow);

        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(ref POINT lpPoint);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint SendInput(uint nInputs, ref INPUT pInputs, int cbSize);

        [DllImport("user32.dll")]
        public static extern int MapVirtualKey(int uCode, int uMapType);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, ref IntPtr lpdwProcessId);

        [DllImport("user32.dll")]
        public static extern bool AttachThreadInput(IntPtr idAttach, IntPtr idAttachTo, int fAttach);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetCurrentThreadId();

        [DllImport("kernel32.dll")]
        public static extern uint GetLastError();

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool IsWow64Process(IntPtr hProcess, out bool wow64Process);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll")]
        public static extern bool PrintWindow(IntPtr hwnd, IntPtr hdcBlt, uint nFlags);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int nWidth, int nHeight);

        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll", SetLastError = true)]
        public static extern int BitBlt(HandleRef hDC, int x, int y, int nWidth, int nHeight, HandleRef hSrcDC, int xSrc, int ySrc, int dwRop);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(System.Drawing.Point pt, uint dwFlags);

        [DllImport("Shcore.dll")]
        private static extern IntPtr GetDpiForMonitor(IntPtr hmonitor, DpiType dpiType, out uint dpiX, out uint dpiY);

        [DllImport("user32.dll")]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, IntPtr pvParam, uint fWinIni);

        /// <summary>
        /// 设置菜单弹出对齐方式：false 为左对齐(菜单在右侧展开)，避免触摸屏"惯用右手"设置让菜单向左弹出
        /// </summary>
        public static void SetAlignment(bool enable)
        {
            SystemParametersInfo(SPI_SETMENUDROPALIGNMENT, enable ? 1u : 0u, IntPtr.Zero, 0);
        }

        /// <summary>
        /// 窗口标题
        /// </summary>
        public static string GetFormTitle(IntPtr hWnd)
        {
            StringBuilder sb = new StringBuilder(256);
            GetWindowText(hWnd, sb, sb.Capacity);
            return sb.ToString();
        }

        /// <summary>
        /// 窗口类名
        /// </summary>
        public static string GetFormClassName(IntPtr hWnd)
        {
            StringBuilder sb = new StringBuilder(256);
            GetClassName(hWnd, sb, sb.Capacity);
            return sb.ToString();
        }

        /// <summary>
        /// 某一点所在显示器的DPI，Win8.1以下取系统DPI
        /// </summary>
        public static int GetPointDpi(System.Drawing.Point point)
        {
            try
            {
                IntPtr monitor = MonitorFromPoint(point, MONITOR_DEFAULTTONEAREST);
                if (GetDpiForMonitor(monitor, DpiType.Effective, out uint dpiX, out uint dpiY) == IntPtr.Zero)
                {
                    return (int)dpiX;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("GetPointDpi", ex);
            }
            IntPtr hdc = GetWindowDC(IntPtr.Zero);
            int dpi = GetDeviceCaps(hdc, LOGPIXELSX);
            ReleaseDC(IntPtr.Zero, hdc);
            return dpi;
        }

        /// <summary>
        /// 显示器的DPI(取显示器中心点)
        /// </summary>
        public static int GetScreenDpi(System.Windows.Forms.Screen screen)
        {
            var bounds = screen.Bounds;
            return GetPointDpi(new System.Drawing.Point(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2));
        }

        /// <summary>
        /// 按像素修改窗口大小，左上角不动
        /// </summary>
        public static void ChangeWindowSize(Window window, int width, int height)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            GetWindowRect(handle, out LRect rect);
            SetWindowPos(handle, SetWindowPosAfter.HWND_TOP, rect.Left, rect.Top, width, height, SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOACTIVATE);
        }

        /// <summary>
        /// 修改窗口Z序：0 置顶部，1 置底部，-1 置顶，-2 取消置顶
        /// </summary>
        public static void ChangeWindowZIndex(IntPtr handle, int zIndex)
        {
            SetWindowPos(handle, (SetWindowPosAfter)zIndex, 0, 0, 0, 0, SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOSIZE);
        }
    }
}
