/*
 * A templated control that counts seconds once per second, either down toward zero or up, and
 * shows the result as formatted text. Setting IsStart starts or stops a DispatcherTimer. Each tick
 * changes CountSecond through its CLR setter, and that setter rebuilds ShowText, stops the timer
 * at the end point and raises SyncTimeEvent. The default style is found through the TimeMeter type
 * key.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace RG.WPF.Toolkit.Controls
{
    public class TimeMeter:Control
    {
        static TimeMeter()
        {
            LineHeightProperty = DependencyProperty.Register("LineHeight", typeof(double), typeof(TimeMeter), new PropertyMetadata(0d));
            ShowTextProperty = DependencyProperty.Register("ShowText", typeof(string), typeof(TimeMeter), new PropertyMetadata("00:00"));
            CountSecondProperty = DependencyProperty.Register("CountSecond", typeof(int), typeof(TimeMeter), new PropertyMetadata(0));
            IsCountDownProperty = DependencyProperty.Register("IsCountDown", typeof(bool), typeof(TimeMeter), new PropertyMetadata(true));
            // No default is given, so IsStart starts false, and the callback runs only when the
            // value actually changes.
            IsStartProperty = DependencyProperty.Register("IsStart", typeof(bool), typeof(TimeMeter), new FrameworkPropertyMetadata(IsStartPropertyChangedCallback));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeMeter), new FrameworkPropertyMetadata(typeof(TimeMeter)));
        }

        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher thread, so Timer_Tick can set dependency
        /// properties directly.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();
        public TimeMeter()
        {
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += new EventHandler(Timer_Tick);
        }

        /// <summary>
        /// 线的宽度
        /// </summary>
        public double LineHeight
        {
            get { 
            return (double)GetValue(LineHeightProperty);
            }
            set {
            
                SetValue(LineHeightProperty,value);
            }
        }
        public static readonly DependencyProperty LineHeightProperty;
        private static void IsStartPropertyChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            (sender as TimeMeter).TimerRun();
        }
        /// <summary>
        /// 是否倒计时，否则计时
        /// </summary>
        public bool IsCountDown
        {
            get
            {
                return (bool)GetValue(IsCountDownProperty);
            }
            set
            {

                SetValue(IsCountDownProperty, value);
            }
        }
        public static readonly DependencyProperty IsCountDownProperty;
        /// <summary>
        /// 倒计时:倒数到00:00，正计时:计算小时
        /// </summary>
        public int CountSecond
        {
            get
            {
                return (int)GetValue(CountSecondProperty);
            }
            // The formatting and stop logic run only when the value is assigned through this
            // setter. A binding or a SetValue call on CountSecondProperty updates the value
            // without changing ShowText.
            set
            {

                SetValue(CountSecondProperty, value);
                if (IsCountDown)
                {
                    // Count-down shows mm:ss with uncapped minutes, for example 125 gives "02:05"
                    // and 3700 gives "61:40".
                    int m = CountSecond / 60;
                    int s1 = CountSecond % 60;

                    ShowText = string.Format("{0}:{1}", m.ToString().PadLeft(2, '0'), s1.ToString().PadLeft(2, '0'));
                    // Reaching 0 stops the timer, which is what ends a count-down.
                    if (CountSecond == 0)
                    {
                        timer.Stop();
                    }
                }
                else
                {
                    // Count-up shows hh:mm:ss, for example 3725 gives h1=1, m1=2, s1=5 and so
                    // "01:02:05".
                    int h1 = CountSecond / 3600;
                    int m1 = (CountSecond - h1 * 3600) / 60;
                    int s1 = (CountSecond - h1 * 3600) % 60;

                    ShowText = string.Format("{0}:{1}:{2}", h1.ToString().PadLeft(2, '0'), m1.ToString().PadLeft(2, '0'), s1.ToString().PadLeft(2, '0'));
                    // The count-up stops at 86399 seconds, shown as "23:59:59".
                    if(h1==23&&m1==59&&s1==59)
                    {
                        timer.Stop();
                    }
                }

                //同步时间，当一个轮询次数过多时，作为关闭的依据
                if (SyncTimeEvent != null)
                {
                    // Handlers receive every value set through this setter, including the final
                    // one, so outside code can decide to stop polling.
                    SyncTimeEvent(CountSecond);
                }
            }
        }
        public static readonly DependencyProperty CountSecondProperty;

        /// <summary>
        /// 启动开始计时
        /// </summary>
        public bool IsStart
        {
            get { return (bool)GetValue(IsStartProperty); }
            set { SetValue(IsStartProperty, value); }
        }
        public static readonly DependencyProperty IsStartProperty;
        /// <summary>
        /// 显示内容
        /// </summary>
        public string ShowText
        {
            get { return (string)GetValue(ShowTextProperty); }
            set { SetValue(ShowTextProperty, value); }
        }
        public static readonly DependencyProperty ShowTextProperty;

        public event SyncTime SyncTimeEvent;//同步事件，用于外部手动停止轮询

        private void Timer_Tick(object sender, EventArgs e)
        {

            if (IsCountDown)
            {
                // Decrementing through the property runs the setter, which formats the new value
                // and stops the timer at zero.
                CountSecond--;
            }
            else
            {
                CountSecond++;
            }
        }
        private void TimerRun()
        {
            // Only the IsStart callback calls this, so the timer follows each change of IsStart.
            if (IsStart)
            {
                timer.Start();
            }
            else
            {
                timer.Stop();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
        /// <summary>
        /// The handler signature for SyncTimeEvent, which receives the CountSecond value just set.
        /// </summary>
        public delegate void SyncTime(int countSeconds);
    }
}
