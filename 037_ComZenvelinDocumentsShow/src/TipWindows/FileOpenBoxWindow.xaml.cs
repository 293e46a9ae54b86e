/*
 * Shows a short message in a tip window and closes it on request or after a timer runs out. The
 * constructor starts a 30-second DispatcherTimer whose tick calls CloseMsg, and ShowMsg restarts
 * that same timer, so each new message gets a full 30 seconds. ShowMsg and CloseMsg both move
 * themselves onto the application dispatcher thread before they touch the window, so worker
 * threads can call them.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Com.Zenvelin.Utils;
using log4net;

namespace Com.Zenvelin.DocumentsShow.TipWindows
{
    public partial class FileOpenBoxWindow : Window
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType ?? typeof(FileOpenBoxWindow));
        /// <summary>
        /// The constructor, ShowMsg and CloseMsg all share this one timer. Its Tick handler is
        /// attached only once, in StartCloseTimer.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        public FileOpenBoxWindow()
        {
            InitializeComponent();
            StartCloseTimer(30);
        }

        /// <summary>
        /// 显示消息
        /// </summary>
        /// <param name="message"></param>
        /// <param name="owner">父窗体，不设置则窗体居中显示</param>
        public void ShowMsg(string message, Window? owner = null)
        {
            // WPF windows may only be touched on their dispatcher thread. From any other thread,
            // the call is run again there synchronously through Invoke, and this call then
            // returns.
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ShowMsg(message);
                }));
                return;
            }

            try
            {
                lb_msg.Text = message;
                // Calling Stop and then Start resets the countdown, so the window closes 30
                // seconds after the latest message rather than after the first one.
                timer.Stop();
                timer.Start();

                // CenterOwner needs an owner that is loaded and has a presentation source.
                // Otherwise the window is left without an owner and is centered on the screen.
                if (owner != null && owner.IsLoaded && PresentationSource.FromVisual(owner) != null)
                {
                    Owner = owner;
                    WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    Owner = null;
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                Show();
            }
            catch (Exception ex)
            {
                log.Error("DocumentsShow FileOpenBoxWindow ShowMsg Error: " + ex);
            }
        }

        /// <summary>
        /// 关闭消息
        /// </summary>
        public void CloseMsg()
        {
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    CloseMsg();
                }));
                return;
            }

            try
            {
                timer.Stop();
                Close();
            }
            catch (Exception ex)
            {
                log.Error("DocumentsShow FileOpenBoxWindow CloseMsg Error: " + ex);
            }
        }

        /// <summary>
        ///  开始计时器，倒计时之后消息提示窗口自动关闭
        /// </summary>
        private void StartCloseTimer(int seconds = 30)
        {
            timer.Interval = TimeSpan.FromSeconds(seconds);
            timer.Tick += TimerTick;
            timer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            CloseMsg();
        }

        /// <summary>
        /// 关闭窗口时触发事件
        /// </summary>
        /// <param name="e">事件e</param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }
    }
}
