/*
 * Account-and-password login window that shares the main window's MainViewModel and passes its
 * input to the LoginViewModel. The QR-code window positions it through TargetX and TargetY and
 * listens for HideEvent. The close button raises that event, and so do forgotten-password and
 * register, which first switch the main window to a chosen page. The phone box accepts digits
 * only, and picking a history item clears the password; the password box is also emptied each time
 * the window becomes visible.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login.ViewModels;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.UserControls;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Login
{
    /// <summary>
    /// WhiteBoradLoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WhiteBoradLoginWindow : Window
    {
        private readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        IntPtr hwnd = IntPtr.Zero;
        /// <summary>
        /// Raised by the close button; the QR-code window handles it by returning the foreground to
        /// its owner.
        /// </summary>
        public event HideEventHandler HideEvent;

        private double targetX;
        public double TargetX
        {
            get { return targetX; }
            set
            {
                targetX = value;
                // Uses the same horizontal offset as the QR window: six scaled units right of the
                // target.
                Left = targetX + 6 * ScreenUtil.ScalSize.Width;
            }
        }
        private double targetY;
        public double TargetY
        {
            get { return targetY; }
            set
            {
                targetY = value;
                // Unlike the QR window, this uses a fixed height scaled by ScalSize.Height instead
                // of ActualHeight; e.g. with a scale of 1 and targetY 900, Top is 451.
                Top = targetY - 449 * ScreenUtil.ScalSize.Height;//靠近下边缘向上登陆窗口，向下减
            }
        }

        MainViewModel viewModel;
        /// <summary>
        /// Cached cast of DataContext, retried while it is still null.
        /// </summary>
        MainViewModel ViewModel
        {
            get
            {
                if (viewModel == null)
                {
                    viewModel = DataContext as MainViewModel;
                }
                return viewModel;
            }
        }

        LoginViewModel loginView;
        /// <summary>
        /// ViewModel must be non-null on first access; the LoginViewModel is cached after that.
        /// </summary>
        public LoginViewModel LoginView
        {
            get
            {
                if (loginView == null)
                {
                    loginView = ViewModel.LoginViewModel;
                }
                return loginView;
            }
        }
        public WhiteBoradLoginWindow()
        {
            InitializeComponent();
            // When the window is built with an object initializer, the initializer's DataContext
            // is assigned after the constructor and replaces the one set here.
            SetDataContext();
            ScreenUtil.UpdateWindowSize(this);
            Loaded += WhiteBoradLoginWindow_Loaded;
            IsVisibleChanged += WhiteBoradLoginWindow_IsVisibleChanged;
        }

        private void WhiteBoradLoginWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The password box is emptied every time the window becomes visible.
            if (e.NewValue.Equals(true))
            {
                password.Password = "";
            }
        }

        private void WhiteBoradLoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr handle = (PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource).Handle;
            WindowUtil.HideOnAltTab(handle);
            Opacity = 1;

            LoginView.IsEnableViewbox = true;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Raises HideEvent with a null sender and null args; ShowMainWindow also calls this.
            HideEvent(null, null);
        }

        private void BtnForgetPwd_Click(object sender, RoutedEventArgs e)
        {
            //找回密码永远显示主界面，并且将登录界面消失
            ShowMainWindow();
            // Switches the main view model to page 3 and copies the phone typed here into the
            // password view.
            ViewModel.CurControl = 3;
            ViewModel.PasswordView.Phone = LoginView.Phone;
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginView.BeginLogin();
        }

        private void BtnRegister_Click(object sender, RoutedEventArgs e)
        {
            // 登录界面点击这个界面的去注册跳转到主界面
            ShowMainWindow();
            // Switches the main view model to page 2.
            ViewModel.CurControl = 2;
        }

        private void TxtPhone_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A space is never inserted; if the combo box's inner text box has a selection, that
            // selection is deleted instead.
            if (e.Key == Key.Space)
            {
                if (ControlsExtension.TryFindChild(txtPhone, "PART_EditableTextBox", out TextBox textBox) &&
                    textBox.SelectedText.Length > 0)
                    textBox.SelectedText = "";
                e.Handled = true;
            }
        }
        private void TxtPhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typing marks manual input and clears any picked history item; text that
            // RegularUtil.IsNumber rejects is discarded.
            LoginView.IsInput = true;
            txtPhone.SelectedIndex = -1;
            e.Handled = !(RegularUtil.IsNumber(e.Text));
        }

        private void TxtPhone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking a list item instead of typing resets the manual-input flag and clears the
            // password.
            if (txtPhone.SelectedIndex != -1)
            {
                LoginView.IsInput = false;
                password.Password = "";
            }
        }

        private void PasswordLoaded(object sender, RoutedEventArgs e)
        {
            // Lets pending dispatcher work run first so the template is applied before
            // PART_PasswordShower is looked up; focus then follows that text box whenever it is
            // shown or hidden.
            DispatcherHelper.DoEvents();
            if (password.Template.FindName("PART_PasswordShower", password) is TextBox PART_PasswordShower)
            {
                PART_PasswordShower.IsVisibleChanged += (s, te) =>
                {
                    PwdFocusTextBox(object.Equals(te.NewValue, true));
                };
            }
        }



        private void Pwbox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Each change clears the error message and copies the password to the view model and
            // to the attached PasswordText property.
            LoginView.ErrorMsg = string.Empty;
            LoginView.Password = password.Password;
            ControlAttachProperty.SetPasswordText(password, password.Password);
        }

        /// <summary>
        /// 光标获取焦点
        /// </summary>
        private void PwdFocusTextBox(bool foucusText)
        {
            // Focus changes are queued on the dispatcher so they run after the visibility switch;
            // when the plain-text box is visible the caret goes to the end, otherwise
            // ControlsTool.SelectToEnd is applied to the password box.
            Thread.Sleep(1);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (foucusText)
                {
                    if (!(password.Template.FindName("PART_PasswordShower", password) is TextBox passwordBox))
                        return;
                    passwordBox.Focus();
                    passwordBox.SelectionStart = password.Password.Length;
                }
                else
                {
                    ControlsTool.SelectToEnd(password);
                }

            }));
        }

        private void ShowMainWindow()
        {
            // For each MainWindow found, raises the close event, then shows and restores the
            // window, centres it on the primary screen and activates it.
            foreach (Window item in Application.Current.Windows)
            {
                if (item is MainWindow mainWindow)
                {
                    BtnClose_Click(null, null);
                    mainWindow.Show();
                    mainWindow.WindowState = WindowState.Normal;
                    mainWindow.Opacity = 1;
                    mainWindow.Left = (SystemParameters.PrimaryScreenWidth - mainWindow.Width) / 2;
                    mainWindow.Top = (SystemParameters.PrimaryScreenHeight - mainWindow.Height) / 2;
                    mainWindow.Activate();
                    log.Debug($"main window --------------------- width:{mainWindow.Width}  height:{mainWindow.Height}");
                }
            }
        }

        private void SetDataContext()
        {
            // Keeps a DataContext that is already set; otherwise takes the DataContext of the last
            // MainWindow in the application's window list, since the loop does not stop at the
            // first.
            if (DataContext != null)
            {
                return;
            }
            foreach (Window item in Application.Current.Windows)
            {
                if (item is MainWindow mainWindow)
                {
                    DataContext = mainWindow.DataContext;
                }
            }
        }


    }
}
