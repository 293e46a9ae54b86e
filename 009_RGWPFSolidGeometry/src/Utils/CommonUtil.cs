using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace RG.WPF.SolidGeometry.Utils
{
    public static class CommonUtil
    {
        /// <summary>
        /// 延时seconds秒后在界面线程执行一次
        /// </summary>
        public static DispatcherTimer StartTimer(double seconds, Action action)
        {
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                action?.Invoke();
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// 停止动画并清空引用，动画属性回到自身的值
        /// </summary>
        public static void StopStoryboard(ref Storyboard storyboard)
        {
            if (storyboard == null)
                return;
            storyboard.Stop();
            storyboard = null;
        }

        /// <summary>
        /// 最大化窗体，大小不超过工作区（无边框窗体不盖住任务栏）
        /// </summary>
        public static void MaxWindow(this Window window)
        {
            Rect workArea = SystemParameters.WorkArea;
            window.MaxWidth = workArea.Width;
            window.MaxHeight = workArea.Height;
            window.WindowState = WindowState.Maximized;
        }
    }
}
