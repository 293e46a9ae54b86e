/*
 * Password prompt for a protected file. ShowWindow can be called from any thread and re-runs
 * itself on the application dispatcher. It resets the box, sets the hint text and file title,
 * places the window relative to an optional owner and shows it without blocking. The outcome comes
 * back through OKCancelClickEvent: the typed password from OK, or string.Empty from the close
 * button. Subscribers therefore treat an empty string as a cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.UserControls;
namespace Com.Zenvelin.DocumentsShow.TipWindows
{
    /// <summary>
    /// InputPasswordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InputPasswordWindow : Window
    {
        /// <summary>
        /// The sender is the clicked button. The string is the entered password, or string.Empty
        /// when the dialog was dismissed.
        /// </summary>
        public event EventHandler<string> OKCancelClickEvent;

        public InputPasswordWindow()
        {
            InitializeComponent();
        }

        public void ShowWindow(Window owner, string fileName, string message = "")
        {
            if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                // The call is marshalled synchronously and the original call returns, so the UI
                // work below always runs on the dispatcher thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.ShowWindow(owner, fileName, message);
                }));
                return;
            }

            // Cleared on each show so a reused window never shows the previous attempt's password.
            txtPassword.Password = "";
            SetMessageText(message);

            lblFileTitle.Text = fileName;
            // With an owner the prompt is centred on it and kept off the taskbar. Without one it
            // is centred on screen with its own taskbar entry.
            if (owner != null)
            {
                this.Owner = owner;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this.ShowInTaskbar = false;
            }
            else
            {
                this.Owner = null;
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                this.ShowInTaskbar = true;
            }
            this.Show();
        }

        private void BtnOKClick(object sender, RoutedEventArgs e)
        {
            // An empty password keeps the window open with a hint and raises no event.
            if (string.IsNullOrEmpty(txtPassword.Password))
            {
                SetMessageText("请输入密码");
                return;
            }

            SetMessageText("");
            this.Close();

            // The event fires after Close. The password is still read from the control, which
            // keeps its value after the window closes.
            this.OKCancelClickEvent?.Invoke(sender, this.txtPassword.Password);
        }

        private void BtnCloseClick(object sender, RoutedEventArgs e)
        {
            SetMessageText("");
            this.Close();

            this.OKCancelClickEvent?.Invoke(sender, string.Empty);
        }

        private void SetMessageText(string text)
        {
            lblPasswordError.Text = text;
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Mirrors the current password into the ControlAttachProperty attached text on every
            // keystroke.
            ControlAttachProperty.SetPasswordText(this.txtPassword, this.txtPassword.Password);
        }
    }
}
