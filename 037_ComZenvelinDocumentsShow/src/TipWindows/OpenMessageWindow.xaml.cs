/*
 * Reusable confirmation prompt shown before opening a file. ShowMsg takes an OpenMessageModel and
 * fills both message lines and the OK caption from it, then places the window relative to the
 * model's owner. It shows the window without blocking. Both buttons echo the model's FileKey
 * through OkEvent or CancelEvent, so one subscriber can tell which file the answer belongs to.
 * CloseMsg only hides the window, which keeps the instance alive for later ShowMsg calls. ShowMsg
 * and CloseMsg both marshal to the application dispatcher synchronously. They log failures instead
 * of throwing them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace Com.Zenvelin.DocumentsShow.TipWindows
{
    /// <summary>
    /// OpenMessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OpenMessageWindow : Window
    {
        private readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public event EventHandler<string> OkEvent;
        public event EventHandler<string> CancelEvent;
        /// <summary>
        /// The model from the last ShowMsg call. The button handlers read FileKey from it.
        /// </summary>
        private OpenMessageModel openMessageModel;
        private string FileNameKey = string.Empty;
        public void ShowMsg(OpenMessageModel openMessageModel)
        {
            if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                // Dispatcher.Invoke blocks until the re-entered call has finished on the UI
                // thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.ShowMsg(openMessageModel);
                }));
                return;
            }

            try
            {
                this.openMessageModel = openMessageModel;
                FileNameKey = openMessageModel.FileKey;
                this.lblMessage.Text = openMessageModel.FirstMessage;
                this.lblSecondMessage.Text = openMessageModel.SecondMessage;
                // An empty or null title falls back to "继续", e.g. OKButtonTitle "" gives a button
                // reading 继续.
                this.btn_OK.Content = string.IsNullOrEmpty(openMessageModel.OKButtonTitle) ? "继续" : openMessageModel.OKButtonTitle;

                // A model with an owner centres the prompt on that window and hides it from the
                // taskbar. A model without one centres it on screen.
                if (openMessageModel.Owner != null)
                {
                    this.Owner = openMessageModel.Owner;
                    this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    this.ShowInTaskbar = false;
                }
                else
                {
                    this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    this.ShowInTaskbar = true;
                }

                this.Show();
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a caller cannot tell whether the prompt
                // actually appeared.
                this.log.Error("OpenMessageWindow ShowMsg Error: " + ex);
            }
        }

        public void CloseMsg()
        {
            if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.CloseMsg();
                }));
                return;
            }
            try
            {
                // Hide rather than Close, because a closed WPF window cannot be shown again.
                // Closing is left to the owning document's Dispose.
                this.Hide();
            }
            catch (Exception ex)
            {
                this.log.Error("OpenMessageWindow CloseMsg Error: " + ex);
            }
        }

        public OpenMessageWindow()
        {
            InitializeComponent();
        }

        private void BtnOKClick(object sender, RoutedEventArgs e)
        {
            // The event is raised before hiding, so handlers run while the prompt is still
            // visible.
            this.OkEvent?.Invoke(this, openMessageModel.FileKey);
            this.CloseMsg();
        }

        private void BtnCloseClick(object sender, RoutedEventArgs e)
        {
            // Both the cancel button and the close button report through CancelEvent with the same
            // FileKey.
            this.CancelEvent?.Invoke(this, openMessageModel.FileKey);
            this.CloseMsg();
        }

        /// <summary>
        /// 打开窗口的默认信息
        /// </summary>
        public class OpenMessageModel
        {
            /// <summary>
            /// Optional. Null means screen-centred placement.
            /// </summary>
            public Window Owner;
            public string FirstMessage = string.Empty;
            public string SecondMessage = string.Empty;
            /// <summary>
            /// Identifies the file. It is passed unchanged to OkEvent and CancelEvent.
            /// </summary>
            public string FileKey = string.Empty;
            public string OKButtonTitle = string.Empty;
        }
    }
}
