using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RG.WPF.Toolkit
{
    /// <summary>
    /// 窗口提醒动画：计时器已显示时再次启动，用动画提示它的位置
    /// </summary>
    public static class AnimationManager
    {
        /// <summary>
        /// The window's content swells by a tenth and springs back twice. The window is also
        /// activated so it comes to the front.
        /// </summary>
        public static void KawayiTimerWindow(Window window)
        {
            if (!(window?.Content is UIElement content))
                return;
            window.Activate();
            var scale = new ScaleTransform(1, 1);
            content.RenderTransformOrigin = new Point(0.5, 0.5);
            content.RenderTransform = scale;
            var animation = new DoubleAnimation(1, 1.1, TimeSpan.FromMilliseconds(150))
            {
                AutoReverse = true,
                RepeatBehavior = new RepeatBehavior(2),
                EasingFunction = new QuadraticEase()
            };
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
        }

        /// <summary>
        /// The small window shakes sideways for half a second and stops where it was.
        /// </summary>
        public static void MinTimerShack(Window window)
        {
            if (window == null)
                return;
            window.Activate();
            double left = window.Left;
            var shake = new DoubleAnimationUsingKeyFrames { Duration = TimeSpan.FromMilliseconds(500), FillBehavior = FillBehavior.Stop };
            double[] offsets = { 0, -10, 10, -8, 8, -4, 4, 0 };
            for (int i = 0; i < offsets.Length; i++)
            {
                shake.KeyFrames.Add(new LinearDoubleKeyFrame(left + offsets[i], KeyTime.FromPercent((double)i / (offsets.Length - 1))));
            }
            window.BeginAnimation(Window.LeftProperty, shake);
        }
    }
}
