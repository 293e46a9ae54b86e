/*
 * Shows login progress bound to a LoginViewModel, hidden from Alt+Tab, and keeps it on screen for
 * at least two seconds. A close request before that is cancelled, and a one-shot DispatcherTimer
 * closes the window when the remaining time runs out, unless login has already succeeded.
 */
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Login.ViewModels;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Utils;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// LoginStateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginStateWindow : Window
    {
        private DispatcherTimer _timer = new DispatcherTimer();
        private Stopwatch _stopwatch;
        /// <summary>
        /// Set by the timer so its own Close passes the two-second check.
        /// </summary>
        private bool _timedToClose = false;

        public LoginStateWindow(LoginViewModel loginView)
        {
            this.DataContext = loginView; ;
            InitializeComponent();
            this.Loaded += LoginStateWindow_Loaded;
            _stopwatch = new Stopwatch();
        }

        private void LoginStateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WindowUtil.HideOnAltTab(this);
            // Timing starts at Loaded, so the two seconds count from when the window is shown.
            _stopwatch.Start();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // 已经登录成功了, 就直接关闭
            if (GlobalProperty.Instance.IsLogin)
                return;
            // 定时器关闭
            if (_timedToClose)
                return;

            var elapsed = _stopwatch.ElapsedMilliseconds;
            if (elapsed < 1000 * 2)
            {
                _stopwatch.Stop();
                _timer?.Stop();
                _timer = new DispatcherTimer();
                // Example: a close at 500 ms sets the interval to 1.5 s. The stopwatch is stopped,
                // so a second early close restarts the same remainder.
                _timer.Interval = TimeSpan.FromSeconds(2) - _stopwatch.Elapsed;
                _timer.Tick += (s, args) =>
                {
                    _timer.Stop();
                    _timer = null;
                    _timedToClose = true;
                    LogUtil.Log.Debug($"LoginStateWindow 显示2s了 定时器 -- 关闭了");
                    this.Close();
                };
                _timer.Start();
                e.Cancel = true;
                LogUtil.Log.Debug($"LoginStateWindow 显示低于2s, 取消关闭");
            }
            else
            {
                _stopwatch = null;
            }
        }
    }
}
