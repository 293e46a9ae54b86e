/*
 * Shows a modeless network-error notice, keeping at most one instance in the static myBox field.
 * Show marshals to the UI thread, closes any previous notice, positions the new one centered on
 * the screen or owner or at a given point, and always returns None. A positive showtime closes the
 * notice after that many seconds, and a click on it, CloseMsg or OnClosed end its life and clear
 * myBox.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Com.Zenvelin.Component.TipWindows
{
    /// <summary>
    /// NetErrorWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NetErrorWindow : Window
    {
        #region 成员属性
        /// <summary>
        /// Cleared in OnClosed, so it refers only to the notice still open.
        /// </summary>
        static NetErrorWindow myBox;

        /// <summary>
        /// Auto-close delay in seconds; zero or less keeps the notice until it is closed
        /// explicitly.
        /// </summary>
        private int showtime;
        #endregion
        #region 初始化方法
        public NetErrorWindow()
        {
            InitializeComponent();
            Loaded += TipWindow_Loaded;
        }
        #endregion
        #region 静态方法

        public static MessageBoxResult Show(string msg, FrameworkElement owner = null, int showtime = 0, bool isCenter = true, double left = 0, double top = 0)
        {
            if (Application.Current == null)
            {
                return MessageBoxResult.None;
            }

            if(Application.Current.Dispatcher.Thread!= System.Threading.Thread.CurrentThread)
            {
                var result = MessageBoxResult.None;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    result = Show(msg, owner, showtime, isCenter, left, top);
                }));
                return result;
            }
            if (myBox != null)
            {
                myBox.Close();
                myBox = null;
            }

            if (isCenter)
            {
                myBox = new NetErrorWindow() { WindowStartupLocation = WindowStartupLocation.CenterScreen };
            }
            else
            {
                // With isCenter false the given left and top are used as screen coordinates.
                myBox = new NetErrorWindow() { Left = left, Top = top };
            }

            if(owner!=null)
            {
                // The owner is the window containing the element; with isCenter the notice then
                // centers on that window instead of the screen.
                myBox.Owner = Window.GetWindow(owner);
                if (isCenter)
                    myBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            myBox.txtMessage.Text = msg;
            myBox.showtime = showtime;

            myBox.Show();

            return MessageBoxResult.None;
        }

        public static void CloseMsg()
        {
            if (Application.Current == null)
            {
                return;
            }

            if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                    CloseMsg();
                }));
                return;
            }
            if (myBox != null)
                myBox.Close();
        }
        #endregion
        #region 初始化方法
        private void TipWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The timer callback closes the window only if it is still the current notice, so a
            // timer left over from a replaced notice closes nothing.
            if (showtime > 0)
                Utils.BasicUtil.SetTimers(() => Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (myBox == this)
                        Close();
                })), showtime * 1000, false);

        }
        #endregion
        #region 窗口事件
        protected override void OnClosed(EventArgs e)
        {
            myBox = null;
        }
        #endregion
        #region 成员事件
        /// <summary>
        /// Any click on the notice closes it.
        /// </summary>
        private void MouseClick(object sender, MouseButtonEventArgs e)
        {
            CloseMsg();
        }
        #endregion
    }
}
