using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// The screen helpers under the name ScreenUtil: everything of DpiUtil (base size, scale,
    /// window sizing, display change event) plus the window-area sizes in device-independent units.
    /// </summary>
    public class ScreenUtil : DpiUtil
    {
        /// <summary>
        /// 取自 AppContext 开关 Switch.System.Windows.DoNotScaleForDpiChanges
        /// </summary>
        public static bool DoNotScaleForDpiChanges { get; set; }

        /// <summary>
        /// 主屏工作区(不含任务栏)大小
        /// </summary>
        public static Size MaxWindowInWorkArea
        {
            get { return SystemParameters.WorkArea.Size; }
        }

        /// <summary>
        /// 主屏大小
        /// </summary>
        public static Size MaxWindowInScreen
        {
            get { return new Size(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight); }
        }

        /// <summary>
        /// 系统DPI缩放比例，如 144dpi 为 1.5
        /// </summary>
        public static double ScreenScal
        {
            get { return DPI / 96.0; }
        }

        /// <summary>
        /// 当前进程使用的DPI缩放比例，用于把像素换算为WPF单位
        /// </summary>
        public static float GetCurProcessDpi()
        {
            return (float)ScreenScal;
        }

        /// <summary>
        /// 窗口所在屏幕的大小
        /// </summary>
        public static Size GetMaxWindowInScreen(Window window)
        {
            var screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle);
            DpiScale dpi = VisualTreeHelper.GetDpi(window);
            return new Size(screen.Bounds.Width / dpi.DpiScaleX, screen.Bounds.Height / dpi.DpiScaleY);
        }
    }
}
