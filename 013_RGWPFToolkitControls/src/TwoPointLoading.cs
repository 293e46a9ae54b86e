using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// 加载动画：两个圆点交替前后穿过，只在可见时运行
    /// </summary>
    public class TwoPointLoading : Canvas
    {
        private readonly Ellipse mainDot = new Ellipse();
        private readonly Ellipse subDot = new Ellipse();
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
        private int step;

        public TwoPointLoading()
        {
            Width = Height = 64;
            Children.Add(Wrap(mainDot));
            Children.Add(Wrap(subDot));
            timer.Tick += (s, e) => Step();
            IsVisibleChanged += (s, e) =>
            {
                if (IsVisible)
                    timer.Start();
                else
                    timer.Stop();
            };
            Loaded += (s, e) =>
            {
                mainDot.Fill = TryFindResource("Brushes.Brand.Main") as Brush ?? Brushes.DodgerBlue;
                subDot.Fill = TryFindResource("Brushes.Brand.Sub") as Brush ?? Brushes.LightSkyBlue;
                Step();
            };
        }

        private static Border Wrap(Ellipse dot)
        {
            var box = new Border { Width = 36, Height = 36, Child = dot };
            SetTop(box, 14);
            return box;
        }

        /// <summary>
        /// One of 32 steps per cycle: the dots slide in opposite directions between -11 and 40,
        /// the front one grows and the back one shrinks, their sizes always adding up to 28.
        /// </summary>
        private void Step()
        {
            step = (step + 1) % 32;
            int lv = step % 16;
            int depth = (step > 16 ? -1 : 1) * (8 - Math.Abs(8 - lv));
            lv = 16 - Math.Abs(16 - step);

            SetLeft(Children[0], lv * 3 - 11);
            SetZIndex(Children[0], depth);
            mainDot.Width = mainDot.Height = 14 + depth;

            SetLeft(Children[1], 40 - lv * 3);
            SetZIndex(Children[1], -depth);
            subDot.Width = subDot.Height = 14 - depth;
        }
    }
}
