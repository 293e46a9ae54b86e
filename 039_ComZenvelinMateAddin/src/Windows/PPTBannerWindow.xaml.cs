/*
 * Runs a rating banner that opens on an entry panel (gridGoBanner) and switches to a rating panel
 * (gridBanner) where the user picks a score from radio buttons, may tick a checkbox, and submits.
 * Submitting sends CommitBannerInfo, unless GlobalProperty reports a network error.
 * CommitBannerTask then brings the reply back to the UI dispatcher. On success it marks the user
 * as IsUpCloud and pipes that change out, shows the reply message, and three seconds later hides
 * the window and restores the panels. Hiding the window clears every selection and disables
 * commit.
 */
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.MateAddin.Dictionaries;
using Com.Zenvelin.DocumentsShow.Models;
using Com.Zenvelin.DocumentsShow.Interaction.WebInteraction;
using Com.Zenvelin.MateAddin.Interaction.WebInteraction;
using Com.Zenvelin.MateAddin.Utils;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Web.Model;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// PPTBannerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PPTBannerWindow : Window
    {
        /// <summary>
        /// Holds the last picked score. It starts at 10, is overwritten on each radio button click,
        /// and is not reset when the window hides.
        /// </summary>
        private int score = 10;
        public PPTBannerWindow()
        {
            InitializeComponent();
        }
        private void Btn_Close(object sender, RoutedEventArgs e)
        {
            // Hide raises IsVisibleChanged, which clears the selections. Resetting the panels
            // makes the next show start on the entry panel.
            Hide();
            gridGoBanner.Visibility = Visibility.Visible;
            gridBanner.Visibility = Visibility.Hidden;
        }
        private void Btn_Commit(object sender, RoutedEventArgs e)
        {
           
            // The dot event is sent before the network check, so it is reported even when
            // submission is aborted.
            GernerMethod.SendDotModel(DotOperaType.MessageBoxScoreSubmit);
            if(GlobalProperty.Instance.IsNetError )
            {
                NetErrorWindow.Show($"当前网络异常，请稍后再试", this, 3);
                return;
            }
            // A ticked checkbox sends 1, otherwise 0. The continuation may run off the UI thread,
            // so CommitBannerTask has to post back to the dispatcher.
            MateWebInterfaces.Main.CommitBannerInfo(score, tbCheck.IsChecked.Value ? 1 : 0).ContinueWith(CommitBannerTask);
        }

        /// <summary>
        /// 评分按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScoreRBtn_Click(object sender, RoutedEventArgs e)
        {
            // OriginalSource is cast, so any click whose source is not a RadioButton is ignored.
            var btn = e.OriginalSource as RadioButton;
            if (btn != null)
            {
                btnCommit.IsEnabled = true;
                // The score is parsed from the button's text, so content "7" gives 7. A failed
                // parse sets score to 0.
                int.TryParse(btn.Content.ToString(),out score);
                GernerMethod.SendDotModel(DotOperaType.MessageBoxScore,score);
            }
        }
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue false means the window has just become hidden.
            if(!((bool)e.NewValue))
            {
                foreach (RadioButton item in wrap.Children.OfType<RadioButton>())
                {
                    item.IsChecked = false;
                }
                tbCheck.IsChecked = false;
                btnCommit.IsEnabled = false;
            }
            else
            {
                // IsUpCloud is set to true by CommitBannerTask after a successful submit, which
                // switches the caption to the plain confirm text.
                if (GlobalProperty.Instance.UserInfo.IsUpCloud)
                    btnCommit.Content = "确认";
                else
                    btnCommit.Content = "领取奖励（云空间升级至50G）";
            }
            
        }
        /// <summary>
        /// 提交banner评分任务
        /// </summary>
        /// <param name="obj"></param>
        private void CommitBannerTask(System.Threading.Tasks.Task<ResultBase<object>> obj)
        {
            // A dispatcher context is installed on the continuation's thread so that Post queues
            // the lambda onto the UI dispatcher, where controls can be touched.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext(Application.Current.Dispatcher));
            System.Threading.SynchronizationContext.Current.Post(
          pl =>
          {
              ResultBase<object> result = obj.Result;
              if (result.Success)
              {
                  GlobalProperty.Instance.UserInfo.IsUpCloud = true;
                  // Pipes the changed IsUpCloud flag out so the process on the other end of the
                  // pipe sees the same user state.
                  PipeInterfaces.Instances().SendEditUserInfo("IsUpCloud", GlobalProperty.Instance.UserInfo.IsUpCloud, "");
                  // On success the main grid is hidden, so only the tip remains visible.
                  this.gridMain.Visibility = Visibility.Hidden;
              }
              // Runs for both success and failure, showing the server's message for 3 seconds.
              TipWindow.Show(result.Message, this, 3, true);
              // The 3000 ms delay matches the tip's 3-second display. Invoke is needed because the
              // delay continuation is not on the UI thread.
              System.Threading.Tasks.Task.Delay(3000).ContinueWith(t=> {
                  Application.Current.Dispatcher.Invoke(() => { 
                      this.Hide();
                      this.gridMain.Visibility = Visibility.Visible;
                      this.gridGoBanner.Visibility = Visibility.Visible;
                      this.gridBanner.Visibility = Visibility.Hidden;
                  });
              });
         },
         null);
        }

        private void Btn_GoBanner(object sender, RoutedEventArgs e)
        {
            gridGoBanner.Visibility = Visibility.Hidden;
            gridBanner.Visibility = Visibility.Visible;
        }
        private void Btn_GoToDelete(object sender, RoutedEventArgs e)
        {
            // Asks the main window to show through the pipe, then hides this banner.
            PipeInterfaces.Instances().SendShowPCMainWindow();
            this.Hide();
        }

        private void TbCheck_Click(object sender, RoutedEventArgs e)
        {
            // Sends the checkbox's current nullable state as the dot payload.
            GernerMethod.SendDotModel(DotOperaType.MessageBoxOfflineCheckBox, tbCheck.IsChecked);
        }
    }
}
