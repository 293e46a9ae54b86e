/*
 * Computes and caches screen size, scale ratios, DPI and refresh rate for the primary display, and
 * can change the display refresh rate through the Win32 display APIs. Screen-derived values sit in
 * static fields where zero means "not yet computed", and property getters fill them on first read.
 * A static constructor hooks the system display-change notification, which clears those caches,
 * re-measures the desktop, re-raises the event to subscribers and logs the new values. Scale
 * ratios compare the primary screen's pixel bounds against a design base size, while DPI scale
 * compares monitor DPI against 96.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Security.Principal;
using System.Management.Automation;
using Microsoft.Win32;

namespace Com.Zenvelin.Utils
{
    public class DpiUtil
    {
        #region dll导入
        /// <summary>
        /// GetDC with a zero window handle yields a device context for the whole screen; every
        /// caller below releases it with ReleaseDC using the same zero handle.
        /// </summary>
        [DllImport("User32.dll")]
        static extern IntPtr GetDC(HandleRef hWnd);

        [DllImport("User32.dll")]
        static extern int ReleaseDC(HandleRef hWnd, HandleRef hDC);

        [DllImport("GDI32.dll")]
        static extern int GetDeviceCaps(HandleRef hDC, int nIndex);

        [DllImport("User32.dll")]
        static extern IntPtr MonitorFromPoint([In]System.Drawing.Point pt, [In]uint dwFlags);

        [DllImport("Shcore.dll")]
        static extern IntPtr GetDpiForMonitor([In]IntPtr hmonitor, [In]DpiType dpiType, out uint dpiX, out uint dpiY);


        [DllImport("User32.dll", EntryPoint = "GetDesktopWindow")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int ChangeDisplaySettings([In] ref DEVMODE lpDevMode, int dwFlags);

        #endregion
        /// <summary>
        /// Desktop size in WPF units, assumed to be 1920x1080 until UpdateActualWindowSize measures
        /// it.
        /// </summary>
        private static SizeF actualWindowSize = new SizeF(1920, 1080);
        private const int S_OK = 0;
        private const int MONITOR_DEFAULTTONEAREST = 2;
        private const int E_INVALIDARG = unchecked((int)0x80070057);
        private const int PointPerInch = 72;
        private const int DotsPerInchBase = 96;
        /// <summary>
        /// Zero means DPI has not been read yet; DPI fills it on first access and the
        /// display-change handler clears it.
        /// </summary>
        private static int _dpi = 0;
        /// <summary>
        /// Cached refresh rate, read once by FPS; the display-change handler does not clear it, so
        /// GetRefreshRate is the way to get a fresh value.
        /// </summary>
        private static int fps = 0;
       
        /// <summary>
        /// Design resolution that ScalSize and ActialWindowScale divide by; it can be replaced
        /// through BaseSize.
        /// </summary>
        private static SizeF baseSize = new SizeF(3840F, 2160F);
        /// <summary>
        /// The three cached sizes below use a zero width to mean "recompute on next read".
        /// </summary>
        private static SizeF scalSize = new SizeF(0f, 0f);
        private static SizeF screenSize = new SizeF(0f, 0f);
        private static SizeF scaleSizeBy1080p = new SizeF(0f, 0f);

        /// <summary>
        /// 系统显示设置修改事件
        /// </summary>
        public static event EventHandler DisplaySettingsChanged;
        static DpiUtil()
        {
            // Subscribing here means the caches are invalidated whenever the display changes, as
            // soon as any member of the class is first used.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
        }
        /// <summary>
        /// 当屏幕显示设置发送变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // Clearing the caches before anything else makes the next read of ScalSize,
            // ScreenSize, ScaleSizeBy1080p and DPI recompute from the new screen bounds.
            scalSize = new SizeF(0f, 0f);
            screenSize = new SizeF(0f, 0f);
            scaleSizeBy1080p = new SizeF(0f, 0f);
            _dpi = 0;
            // The DPI scale is read here only so it can be written to the log.
            var scl = GetDpiScale(null);
            UpdateActualWindowSize();

            // Subscribers are notified after ActualWindowSize has been re-measured; the lazily
            // cached sizes are recomputed when they are first read.
            if (DisplaySettingsChanged != null)
            {
                DisplaySettingsChanged(sender, e);
            }
            // Reading ScalSize and ScreenSize for the log refills their caches from the new
            // bounds.
            LogUtil.Log.Info(string.Format("系统显示设置发生改变 ScaleSize:{0} ScreenSize:{1} DpiScale:{2}", ScalSize, ScreenSize, scl));
        }
        /// <summary>
        /// 初始化实际桌面大小
        /// </summary>
        public static void UpdateActualWindowSize()
        {
            try
            {
                // Shows a borderless, transparent, maximized window that has no taskbar entry,
                // reads its actual size, then closes it. The measured size is in WPF
                // device-independent units, not pixels.
                var window = new Window();
                window.AllowsTransparency = true;
                window.WindowStyle = WindowStyle.None;
                window.WindowState = WindowState.Maximized;
                window.Background = System.Windows.Media.Brushes.Transparent;
                window.ShowInTaskbar = false;
                window.Show();
                ActualWindowSize = new SizeF((float)window.ActualWidth, (float)window.ActualHeight);
                window.Close();
            }
            catch (Exception ex)
            {
                // On failure, for example without a usable WPF environment, the error is logged
                // and ActualWindowSize keeps its previous value.
                LogUtil.Log.Error(ex);
            }
        }
        /// <summary>
        /// 获取桌面实际大小
        /// </summary>
        public static SizeF ActualWindowSize
        {
            get
            {
                return actualWindowSize;
            }
            set
            {
                actualWindowSize = value;
            }
        }
        /// <summary>
        /// 桌面缩放比例
        /// </summary>
        public static double ActialWindowScale
        {
            get
            {
                // Takes the larger of the two axis ratios. Example: desktop 1920x1040 against base
                // 3840x2160 gives max(0.5, 0.4815) = 0.5.
                return Math.Max(ActualWindowSize.Width / BaseSize.Width, ActualWindowSize.Height / BaseSize.Height);
            }
        }
        /// <summary>
        /// 基准分辨率
        /// </summary>
        public static SizeF BaseSize
        {
            get { return baseSize; }
            set
            {
                baseSize = value;
                // A non-positive base size would make the ratios meaningless, so the scale falls
                // back to 1x1 and the ratio computation is skipped.
                if (baseSize.Width <= 0 || baseSize.Height <= 0)
                {
                    scalSize = new SizeF(1f, 1f);
                    return;
                }
                //计算缩放比例
                double width = Screen.PrimaryScreen.Bounds.Width;
                double height = Screen.PrimaryScreen.Bounds.Height;
                float scalWidth = (float)Math.Round((width / baseSize.Width), 4);
                float scalHeight = (float)Math.Round(((height / baseSize.Height)), 4);
                scalSize = new SizeF(scalWidth, scalHeight);
            }
        }
        /// <summary>
        /// 获取缩放比例
        /// </summary>
        public static SizeF ScalSize
        {
            get
            {
                // Example: a 1920x1080 primary screen with the default 3840x2160 base gives
                // 0.5x0.5, rounded to four decimals.
                if (scalSize.Width == 0)
                {
                    //计算缩放比例
                    double width = Screen.PrimaryScreen.Bounds.Width;
                    double height = Screen.PrimaryScreen.Bounds.Height;
                    float scalWidth = (float)Math.Round((width / baseSize.Width), 4);
                    float scalHeight = (float)Math.Round(((height / baseSize.Height)), 4);
                    scalSize = new SizeF(scalWidth, scalHeight);
                }
                return scalSize;
            }
        }
        /// <summary>
        /// 获取各屏分辨率为1920*1080的宽高缩放比
        /// </summary>
        public static SizeF ScaleSizeBy1080p
        {
            get
            {
                // Same lazy pattern as ScalSize, but against a fixed 1920x1080 reference. Example:
                // 2560x1440 gives 1.3333x1.3333.
                if (scaleSizeBy1080p.Width == 0)
                {
                    //计算缩放比例
                    double width = Screen.PrimaryScreen.Bounds.Width;
                    double height = Screen.PrimaryScreen.Bounds.Height;
                    float scalWidth = (float)Math.Round((width / 1920), 4);
                    float scalHeight = (float)Math.Round((height / 1080), 4);
                    scaleSizeBy1080p = new SizeF(scalWidth, scalHeight);
                }
                return scaleSizeBy1080p;
            }
        }
        /// <summary>
        /// 获取屏幕大小
        /// </summary>
        public static SizeF ScreenSize
        {
            get
            {
                // Screen bounds are in physical pixels, so this can differ from ActualWindowSize,
                // which is in WPF units.
                if (screenSize.Width == 0)
                {
                    screenSize = new SizeF(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
                }
                return screenSize;
            }
        }

        /// <summary>
        /// 获取DPI
        /// </summary>
        public static int DPI
        {
            get
            {
                if (_dpi == 0)
                {
                    // Reads the device capability at index 88 from a screen device context and
                    // caches it until the display settings change.
                    HandleRef hWnd = new HandleRef(null, (IntPtr)(0));
                    HandleRef hDC = new HandleRef(null, GetDC(hWnd));
                    _dpi = GetDeviceCaps(hDC, 88);
                    ReleaseDC(hWnd, hDC);
                }
                return _dpi;
            }
        }

        /// <summary>
        /// 获取屏幕刷新率
        /// </summary>
        public static int FPS
        {
            get
            {
                if (fps == 0)
                {
                    // Same screen device-context query as DPI, using index 116, and cached for the
                    // lifetime of the process.
                    HandleRef hWnd = new HandleRef(null, (IntPtr)(0));
                    HandleRef hDC = new HandleRef(null, GetDC(hWnd));
                    fps = GetDeviceCaps(hDC, 116);
                    ReleaseDC(hWnd, hDC);
                }
                return fps;
            }
        }

        /// <summary>
        /// 像素转逻辑像素
        /// </summary>
        /// <param name="pixels"></param>
        /// <returns></returns>
        public static double ConvertPixelsToDIPixels(int pixels)
        {
            // Example: at a DPI of 144, 300 pixels become 300*96/144 = 200 device-independent
            // units. If DPI is zero, the division yields infinity.
            return (pixels * (double)DotsPerInchBase) / DPI;
        }

        /// <summary>
        /// 判断是否为WIN8.1（6.3）及以上版本
        /// </summary>
        public static bool RunningOnWin81OrGreater
        {
            get
            {
                // Version 6.3 or later is required because the per-monitor path calls
                // GetDpiForMonitor from Shcore.dll.
                return Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 3);
            }
        }

        /// <summary>
        /// 获取屏幕DPI
        /// </summary>
        /// <param name="screen"></param>
        /// <param name="dpiX"></param>
        /// <param name="dpiY"></param>
        public static void GetDpi(Screen screen, out uint dpiX, out uint dpiY)
        {
            if (RunningOnWin81OrGreater)
            {
                // On newer systems, uses the effective DPI of the monitor that holds the given
                // screen.
                GetDpi(screen, DpiType.Effective, out dpiX, out dpiY);
            }
            else
            {
                // On older systems, reads the DPI from a Graphics object for the zero window
                // handle, so every screen reports the same value.
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                {
                    dpiX = (uint)g.DpiX;
                    dpiY = (uint)g.DpiY;
                }
            }
        }

        private static void GetDpi(Screen screen, DpiType dpiType, out uint dpiX, out uint dpiY)
        {
            // Probes one pixel inside the screen's top-left corner, or at (1,1) when no screen is
            // given, and takes the nearest monitor in case the point falls on no monitor.
            var pnt = new System.Drawing.Point(1, 1);
            if (screen != null)
            {
                pnt = new System.Drawing.Point(screen.Bounds.Left + 1, screen.Bounds.Top + 1);
            }
            //获取屏幕的DPI
            var mon = MonitorFromPoint(pnt, 2/*MONITOR_DEFAULTTONEAREST*/);
            // The return value is an HRESULT. Only S_OK returns normally with dpiX and dpiY
            // filled; an invalid argument throws ArgumentException and any other code throws
            // COMException.
            switch (GetDpiForMonitor(mon, dpiType, out dpiX, out dpiY).ToInt32())
            {
                case S_OK: return;
                case E_INVALIDARG:
                    throw new ArgumentException("Unknown error. See https://msdn.microsoft.com/en-us/library/windows/desktop/dn280510.aspx for more information.");
                default:
                    throw new COMException("Unknown error. See https://msdn.microsoft.com/en-us/library/windows/desktop/dn280510.aspx for more information.");
            }
        }

        /// <summary>
        /// 获取屏幕DPI缩放比
        /// </summary>
        /// <param name="screen"></param>
        public static PointF GetDpiScale(Screen screen = null)
        {
            //获取屏幕的DPI
            uint dpiX, dpiY;
            GetDpi(screen, out dpiX, out dpiY);
            // Example: an effective DPI of 144 on both axes gives a scale of (1.5, 1.5).
            return new PointF(dpiX / (float)DotsPerInchBase, dpiY / (float)DotsPerInchBase);
        }

        /// <summary>
        /// 配合当前大小比例
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static System.Windows.Size UpdateSize(System.Windows.Size size)
        {
            // Uses the smaller axis ratio so both dimensions scale equally. Example: ratios 0.5
            // and 0.6 turn 200x100 into 100x50.
            var scaleSize = Math.Min(ScalSize.Width, ScalSize.Height);
            size.Width = size.Width * scaleSize;
            size.Height = size.Height * scaleSize;
            return size;
        }
        /// <summary>
        /// 根据缩放比更新窗体
        /// </summary>
        /// <param name="window"></param>
        public static void UpdateWindowSize(Window window)
        {
            PointF scl = DpiUtil.GetDpiScale(null);
            // A maximized window is set to the primary screen's full pixel bounds. Otherwise each
            // dimension is multiplied by the design ratio divided by the horizontal DPI scale.
            if (window.WindowState == WindowState.Maximized)
            {
                window.Width = Screen.PrimaryScreen.Bounds.Width;
                window.Height = Screen.PrimaryScreen.Bounds.Height;
            }
            else
            {
                // Example: ScalSize width 0.5 and DPI scale 1.5 give a factor of 0.3333, so a
                // width of 900 becomes 300.
                window.Width = window.Width * (ScalSize.Width / scl.X);
                window.Height = window.Height * (ScalSize.Height / scl.X);
            }
        }
        /// <summary>
        /// 更新控件
        /// </summary>
        /// <param name="control"></param>
        public static void UpdateControlSize(System.Windows.Controls.ContentControl control)
        {
            // Each axis is scaled by its own ratio, so the aspect ratio changes when the width and
            // height ratios differ.
            control.Width = control.Width * ScalSize.Width;
            control.Height = control.Height * ScalSize.Height;
        }
        
        /// <summary>
        /// Display rotation values in 90-degree steps, used for the orientation field of DEVMODE.
        /// </summary>
        public enum DMDO
        {
            DEFAULT = 0,
            D90 = 1,
            D180 = 2,
            D270 = 3
        }
       
        /// <summary>
        /// Result codes returned by ChangeDisplaySettings; the code here only compares against the
        /// success value.
        /// </summary>
        enum DisplaySettingVul
        {
            DISP_CHANGE_SUCCESSFUL = 0,
            DISP_CHANGE_RESTART = 1,
            DISP_CHANGE_FAILED = -1,
            DISP_CHANGE_BADMODE = -2,
            DISP_CHANGE_NOTUPDATED = -3,
            DISP_CHANGE_BADFLAGS = -4,
            DISP_CHANGE_BADPARAM = -5,
            DISP_CHANGE_BADDUALVIEW = -6,
        }
        /// <summary>
        /// 获取硬件刷新率
        /// </summary>
        /// <returns></returns>
        public static int GetRefreshRate()
        {
            // Unlike FPS, this queries the device context on every call, so it reflects the
            // current rate.
            HandleRef hWnd = new HandleRef(null, (IntPtr)(0));
            HandleRef hDC = new HandleRef(null, GetDC(hWnd));
            int rate = GetDeviceCaps(hDC, 116);
            ReleaseDC(hWnd, hDC);
            return rate;
        }
        /// <summary>
        /// 修改刷新率
        /// </summary>
        /// <param name="frequency"></param>
        public static void ChangeRes(int frequency)
        {
            DEVMODE vDevMode = new DEVMODE();
            int result;
            // The current rate is captured before the change so the code can revert to it.
            var curFrequency = GetRefreshRate();
            // The size field must be set to the marshaled struct size, and only the frequency bit
            // is set in the field mask, so only the refresh rate is requested.
            vDevMode.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            vDevMode.dmDisplayFrequency = frequency;
            vDevMode.dmFields = DEVMODE.DM_DISPLAYFREQUENCY;
            // A flags value of 0 applies the change to the current session without saving it to
            // the registry.
            result = ChangeDisplaySettings(ref vDevMode, 0);
            if (result != (int)DisplaySettingVul.DISP_CHANGE_SUCCESSFUL)
            {
                // If the requested rate is rejected, the code tries to restore the rate captured
                // before the change; the result of this second call is not checked.
                vDevMode.dmDisplayFrequency = curFrequency;
                result = ChangeDisplaySettings(ref vDevMode, 0);
            }
        }
        /// <summary>
        /// 获取当前缩放比例
        /// </summary>
        /// <returns></returns>
        public static System.Windows.Point GetScalingFactor(System.Windows.Window window)
        {
            // Maps 100 device-independent units to screen pixels and inverts the ratio. Example:
            // if 100 units span 150 pixels, the result is 0.6667 on that axis. The window must be
            // shown, because PointToScreen needs a presentation source.
            var p1 = window.PointToScreen(new System.Windows.Point(0, 0));
            var p2 = window.PointToScreen(new System.Windows.Point(100, 100));
            return new System.Windows.Point(100 / (p2.X - p1.X), 100 / (p2.Y - p1.Y));
        }


        /// <summary>
        /// Managed mirror of the native display mode structure. Field order, sizes and the fixed
        /// 32-character strings must match the native layout exactly, because Marshal.SizeOf and
        /// ChangeDisplaySettings rely on that layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DEVMODE
        {
            public const int DM_DISPLAYFREQUENCY = 0x400000;
            public const int DM_PELSWIDTH = 0x80000;
            public const int DM_PELSHEIGHT = 0x100000;
            private const int CCHDEVICENAME = 32;
            private const int CCHFORMNAME = 32;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public String dmDeviceName;

            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            /// <summary>
            /// Position, orientation and fixed output take the place of the printer fields in the
            /// native union, so this is the display form of the structure.
            /// </summary>
            public int dmPositionX;
            public int dmPositionY;
            public DMDO dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public String dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;

            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;

            public int dmPanningWidth;
            public int dmPanningHeight;


        }
    }
}
