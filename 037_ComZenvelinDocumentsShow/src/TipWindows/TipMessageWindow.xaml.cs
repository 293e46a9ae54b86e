/*
 * Transient notice window that keeps at most one tip on screen through the static myBox. Show is
 * callable from any thread. It closes any current tip and builds a new one, either centred or at
 * the given left/top. The new tip is owned by the owner's window, or made topmost when there is no
 * owner. It is shown without blocking. The tip goes away after showtime seconds, on a click, or
 * when the next Show replaces it. OnClosed clears myBox, which is what lets a later Show or timer
 * see that no tip is current.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Com.Zenvelin.Utils;
namespace Com.Zenvelin.DocumentsShow.TipWindows
{
    /// <summary>
    /// TipMessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TipMessageWindow : Window
    {
        /// <summary>
        /// The tip currently on screen, or null. It is set in Show and cleared in OnClosed.
        /// </summary>
        static TipMessageWindow myBox = null;
        /// <summary>
        /// Auto-close delay in seconds. 0 or less means no timer.
        /// </summary>
        private int showtime = 0;

        public static MessageBoxResult Show(string msg, string secondMsg, FrameworkElement owner = null,
            int showtime = 0, bool isCenter = true, int left = 0, int top = 0)
        {
            // Without a running WPF application there is nothing to show, so the call returns
            // None.
            if (Application.Current == null)
            {
                return MessageBoxResult.None;
            }

            if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                var result = MessageBoxResult.None;
                // Invoke is synchronous, so the nested call's result is assigned before it is
                // returned.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    result = Show(msg, secondMsg, owner, showtime, isCenter, left, top);
                }));
                return result;
            }

            if (myBox != null)
            {
                // Closing the previous tip runs its OnClosed, which also nulls myBox. The explicit
                // null here just makes the order plain.
                myBox.Close();
                myBox = null;
            }

            if (isCenter)
            {
                myBox = new TipMessageWindow() { WindowStartupLocation = WindowStartupLocation.CenterScreen };
            }
            else
            {
                // Left and Top are applied only when isCenter is false.
                myBox = new TipMessageWindow() { Left = left, Top = top };
            }

            if (owner != null)
            {
                myBox.Topmost = false;
                // The owner can be any element. Window.GetWindow resolves the window that hosts
                // it.
                myBox.Owner = Window.GetWindow(owner);
                if (isCenter)
                {
                    // When there is an owner, owner-centring replaces the screen-centring chosen
                    // above.
                    myBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }
            else
            {
                myBox.Topmost = true;
            }

            myBox.lblMessage.Text = msg;
            myBox.lblSecondMessage.Text = secondMsg;
            // Stored before Show so the Loaded handler sees the delay when it runs.
            myBox.showtime = showtime;

            myBox.Show();
            // Every path returns None. The tip collects no answer.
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
                // Unlike Show, the close is queued with BeginInvoke and this call returns before
                // the tip is closed.
                Application.Current.Dispatcher.BeginInvoke(new Action(CloseMsg));
                return;
            }

            if (myBox != null)
            {
                // Close runs OnClosed, which resets myBox to null.
                myBox.Close();
            }
        }

        public TipMessageWindow()
        {
            InitializeComponent();

            // The auto-close timer is started on Loaded, after Show has set showtime.
            this.Loaded += TipMessageWindow_Loaded;
        }

        private void TipMessageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // With showtime 0 the tip stays until it is clicked, closed through CloseMsg or
            // replaced by a new Show.
            if (this.showtime > 0)
            {
                // For example, a showtime of 3 closes the tip after 3000 ms. The timer closes only
                // this tip, and only while it is still the current one.
                BasicUtil.SetTimers(() => Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (myBox == this)
                        Close();
                })), this.showtime * 1000, false);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Clearing the static lets the next Show skip closing, and makes pending timers of
            // this tip find myBox != this.
            myBox = null;
        }

        private void MouseClick(object sender, MouseButtonEventArgs e)
        {
            // A click on the tip closes the current tip through CloseMsg.
            CloseMsg();
        }
    }
}
