using System.Windows;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 全屏显示窗口
    /// </summary>
    public static class FullScreenHelper
    {
        /// <summary>
        /// 去掉边框并最大化, 窗口铺满所在屏幕 (盖住任务栏)
        /// </summary>
        public static void StartFullScreen(Window window)
        {
            window.WindowStyle = WindowStyle.None;
            window.ResizeMode = ResizeMode.NoResize;
            // 先还原再最大化, 已最大化的窗口才会按无边框重新铺满
            window.WindowState = WindowState.Normal;
            window.WindowState = WindowState.Maximized;
        }
    }
}
