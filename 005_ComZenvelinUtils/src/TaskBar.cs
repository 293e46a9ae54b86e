using System;
using System.Windows;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 系统任务栏
    /// </summary>
    public static class TaskBar
    {
        /// <summary>
        /// 隐藏任务栏再执行 action；element 所在的窗口隐藏或关闭时任务栏重新显示
        /// </summary>
        public static void DoWithoutTaskBar(Action action, DependencyObject element)
        {
            IntPtr taskBar = NativeMethods.FindWindow("Shell_TrayWnd", null);
            NativeMethods.ShowWindow(taskBar, NativeMethods.WindowState.Hide);

            Window window = element as Window ?? (element == null ? null : Window.GetWindow(element));
            if (window != null)
            {
                DependencyPropertyChangedEventHandler restore = null;
                restore = (s, e) =>
                {
                    if (!window.IsVisible)
                    {
                        window.IsVisibleChanged -= restore;
                        NativeMethods.ShowWindow(taskBar, NativeMethods.WindowState.Normal);
                    }
                };
                window.IsVisibleChanged += restore;
            }
            action?.Invoke();
        }
    }
}
