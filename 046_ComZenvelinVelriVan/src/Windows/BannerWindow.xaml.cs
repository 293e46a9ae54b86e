/*
 * Code-behind for a rating banner: the user picks a score with radio buttons, may tick a check
 * box, and commits both through WebInterfaces. The window is hidden rather than closed, and
 * becoming hidden resets its choices, so each showing starts unanswered; becoming visible sets the
 * commit caption and sizes the layout to the main window's state. A successful commit marks the
 * user's cloud upgrade, reports it through the pipe interface and hides the window. Several
 * actions also record an event through GernerMethod.SendDotModel.
 */
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.VelriVan.WebInteraction;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Com.Zenvelin.VelriVan.Windows
{
    public partial class BannerWindow : Window
    {
        /// <summary>
        /// The score sent on commit; it stays 10 until a radio button is picked, and it is kept
        /// between showings because hiding resets only the controls.
        /// </summary>
        int score = 10;
        public BannerWindow()
        {
            InitializeComponent();
        }

        private void ViewBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Sizes the grid to the view box; only a maximized window drops the margin and the
            // rounded corners.
            gridMain.Width = viewBox.ActualWidth;
            gridMain.Height = viewBox.ActualHeight;
            if (WindowState == WindowState.Maximized)
            {
                gridMain.Margin = new Thickness(0);
                borderMain.CornerRadius = new CornerRadius(0);
            }
        }

        void Btn_Close(object sender, RoutedEventArgs e)
        {
            // Only the cancel button showing this exact caption sets the no-remind flag; every
            // close path just hides the window and activates its owner.
            if (sender is Button button && button.Name == "btnCancel" && button.Content.ToString() == "不再提示")
            {
                GlobalProperty.Instance.IsNoRemind = true;
            }
            Hide();
            gridGoBanner.Visibility = Visibility.Hidden;
            Owner?.Activate();
        }

        void Btn_Commit(object sender, RoutedEventArgs e)
        {
            // While the network is flagged as failing, a tip is shown and nothing is sent.
            if (GlobalProperty.Instance.IsNetError)
            {
                NetErrorWindow.Show("当前网络异常，请稍后再试", this, 3);
                return;
            }
            GernerMethod.SendDotModel(DotOperaType.BannerCommit);
            // The check box is sent as 1 when ticked and 0 otherwise; the reply is handled in
            // CommitBannerTask.
            WebInterfaces.Instances().CommitBannerInfo(score, tbCheck.IsChecked.Value ? 1 : 0).ContinueWith(CommitBannerTask);
        }

        private void ScoreRBtn_Click(object sender, RoutedEventArgs e)
        {
            // Reading OriginalSource lets a handler placed on a container still see which radio
            // button was clicked.
            if (e.OriginalSource is RadioButton radioButton)
            {
                btnCommit.IsEnabled = true;
                // The button's caption is the score, so "7" gives 7; a caption that isn't a number
                // sets the score to 0.
                int.TryParse(radioButton.Content.ToString(), out score);
                GernerMethod.SendDotModel(DotOperaType.BannerClick, score);
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                // Hiding clears the choices and disables commit until a new score is picked.
                foreach (var item in wrap.Children.OfType<RadioButton>())
                {
                    item.IsChecked = false;
                }
                tbCheck.IsChecked = false;
                btnCommit.IsEnabled = false;
            }
            else 
            {
                // The caption depends on whether the user's cloud upgrade has already been
                // granted.
                if (GlobalProperty.Instance.UserInfo.IsUpCloud)
                {
                    btnCommit.Content = "确认";
                }
                else 
                {
                    btnCommit.Content = "领取奖励（云空间升级至50G）";
                }
                gridMain.Width = viewBox.ActualWidth;
                gridMain.Height = viewBox.ActualHeight;
                // The layout follows the main window: maximized gives no margin and square
                // corners, otherwise the margin is 10 and the corner radius 8.
                if (GlobalProperty.Instance.MainWindow.WindowState == WindowState.Maximized)
                {
                    gridMain.Margin = new Thickness(0);
                    borderMain.CornerRadius = new CornerRadius(0);
                }
                else
                {
                    gridMain.Margin = new Thickness(10);
                    borderMain.CornerRadius = new CornerRadius(8);
                }
            }
        }

        void CommitBannerTask(Task<Web.Model.ResultBase<Object>> obj)
        {
            // The continuation can run off the UI thread, so its body is posted to the application
            // dispatcher before it reads the result and touches window state.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
            System.Threading.SynchronizationContext.Current.Post(pl =>
            {
                var response = obj.Result;
                // Only a successful reply records the upgrade and hides the window; the server
                // message is shown in either case.
                if (response.Success)
                {
                    GlobalProperty.Instance.UserInfo.IsUpCloud = true;
                    NamedPipe.PipeInterfaces.Instances().SendEditUserInfo("IsUpCloud", GlobalProperty.Instance.UserInfo.IsUpCloud, "");
                    Hide();
                    gridGoBanner.Visibility = Visibility.Hidden;
                    Owner?.Activate();
                }
                TipWindow.Show(response.Message, this, 3);
            }, null);
        }

        private void Btn_GoBanner(object sender, RoutedEventArgs e)
        {
            gridGoBanner.Visibility = Visibility.Hidden;
            gridBanner.Visibility = Visibility.Visible;
        }

        private void Window_Closed(object sender, EventArgs e)
        {

        }

        private void Btn_GoToDeleteClick(object sender, RoutedEventArgs e)
        {
            // When there is no main window yet, an open StartLoading window is asked to start it;
            // in both cases the banner is then hidden.
            var mainWindow = GlobalProperty.Instance.MainWindow;
            if (mainWindow == null)
            {
                foreach (Window w in Application.Current.Windows)
                {
                    if (w is StartLoading)
                    {
                        (w as StartLoading).StartWindow(StartAppType.MainWindow);
                        break;
                    }
                }
                Hide();
                gridGoBanner.Visibility = Visibility.Hidden;
                return;
            }
            // A minimized main window is restored first, so that activating it brings it into
            // view.
            if (mainWindow.WindowState == WindowState.Minimized)
            {
                mainWindow.WindowState = WindowState.Normal;
            }
            mainWindow.Activate();
            mainWindow.Show();
            Hide();
            gridGoBanner.Visibility = Visibility.Hidden;
        }

        private void TbCheck_Click(object sender, RoutedEventArgs e)
        {
            // Records the check box state, which may be null, along with the event.
            GernerMethod.SendDotModel(DotOperaType.CheckBannerDot, tbCheck.IsChecked);
        }
    }
}
