/*
 * A login window that sits over an owner window given by a native handle and offers password
 * login, verification-code login and a switch to a QR-code window. It takes its DataContext from
 * the application's MainWindow, so this window, the main window and the QR-code window share the
 * same MainViewModel and its LoginViewModel. Most handlers pass input to that login view model.
 * The phone boxes accept only digit text and swallow spaces. Register and forgot-password send a
 * pipe message, then after a delay restore and center MainWindow and set the page it shows.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login.ViewModels;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.UserControls;
using Com.Zenvelin.Utils;
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Com.Zenvelin.Login
{
    /// <summary>
    /// OpenResourceLoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OpenResourceLoginWindow : Window
    {
        private MainViewModel viewModel;

        private MainViewModel ViewModel
        {
            // Caches DataContext cast to MainViewModel; while the cast yields null, nothing is
            // cached and every read tries again.
            get { return viewModel ?? (viewModel = DataContext as MainViewModel); }
        }

        private int handle;

        public int Handle
        {
            get { return handle; }
            set
            {
                // Setting the handle reparents the window at once; SetOwner ignores a zero handle
                // and keeps the previous owner.
                handle = value;
                SetOwner(this, handle);
            }
        }
        double parentWidth = 1920;
        double parentHeight = 1080;

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private LoginViewModel _loginView;
        public LoginViewModel LoginView
        {
            // Cached on first read, so a later replacement of ViewModel.LoginViewModel is not seen
            // here.
            get { return _loginView ?? (_loginView = ViewModel.LoginViewModel); }
        }
        private IntPtr hwnd = IntPtr.Zero;

        /// <summary>
        /// Time of the last mouse-down on the mode image; Img_MouseUp compares against it to tell a
        /// click from a long press.
        /// </summary>
        DateTime codeClickTime = DateTime.Now;

        public OpenResourceLoginWindow()
        {
            InitializeComponent();
            // Runs before anything reads ViewModel, so MainWindow must already be in
            // Application.Current.Windows; otherwise DataContext stays null and so does ViewModel.
            SetDataContext();
            Loaded += OpenResourceLoginWindow_Loaded;
            IsVisibleChanged += OpenResourceLoginWindow_IsVisibleChanged;
        }
        public void UpdateParentSize(double parentWidth = 1920, double parentHeight = 1080)
        {
            this.parentWidth = parentWidth;
            this.parentHeight = parentHeight;
        }
        private void OpenResourceLoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle exists only once the window has a presentation source, so hiding
            // from Alt+Tab is done here and not in the constructor.
            WindowUtil.HideOnAltTab(((HwndSource)PresentationSource.FromVisual(this)).Handle);
            Opacity = 1;
            LoginView.IsEnableViewbox = true;
            LoginView.IsOpenResourceCodeSelect = true;
            SetOwner(this, Handle);
        }
        private void InitLocation()
        {
            Top += ActualHeight / 2;
            Left += ActualWidth / 2;
        }

        private void OpenResourceLoginWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each time the window becomes visible the password box is emptied.
            if (e.NewValue.Equals(true))
                password.Password = "";
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // The QR-code window is brought to the foreground before this window hides, so focus
            // lands on it.
            NativeMethods.SetForegroundWindow(ViewModel.OpenResourceQrCodeWindow.Handle);
            Hide();
        }
        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginView.BeginLogin();
        }

        private void BtnRegister_Click(object sender, RoutedEventArgs e)
        {
            ShowMainWindow();
            ViewModel.CurControl = 2;
        }

        private void Img_MouseDown(object sender, MouseButtonEventArgs e)
        {
            codeClickTime = DateTime.Now;
            ViewModel.IsUserClickChageMode = true;

        }
        private void Img_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only a press shorter than 300 ms switches windows: a release 250 ms after mouse-down
            // hides this window and shows the QR-code window, while one after 400 ms does nothing.
            if ((DateTime.Now - codeClickTime).TotalMilliseconds > 300)
                return;
            Hide();
            ViewModel.OpenResourceQrCodeWindow.Show();
            ViewModel.OpenResourceQrCodeWindow.Activate();
        }

        private void TxtPhone_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // PART_EditableTextBox is the inner TextBox of the editable combo box. Space
                // deletes any selected text, but no space is inserted because the key is marked
                // handled.
                if (txtPhone.TryFindChild<TextBox>("PART_EditableTextBox", out var control))
                {
                    if (control.SelectedText.Length != 0)
                    {
                        control.SelectedText = "";
                    }
                }
                e.Handled = true;
                return;
            }
        }

        private void TxtPhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            LoginView.IsInput = true;
            // Typing marks the value as manual input and clears any chosen list entry. Text that
            // RegularUtil.IsNumber rejects is marked handled and never reaches the box.
            txtPhone.SelectedIndex = -1;
            e.Handled = !RegularUtil.IsNumber(e.Text);
        }

        private void TxtPhone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing a saved entry marks the phone as not typed and empties the password.
            if (txtPhone.SelectedIndex != -1)
            {
                LoginView.IsInput = false;
                password.Password = "";
            }
        }


        private void TxtLoginPhone_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                if (txtLoginPhone.TryFindChild<TextBox>("PART_EditableTextBox", out var control))
                {
                    if (control.SelectedText.Length != 0)
                    {
                        control.SelectedText = "";
                    }
                }
                e.Handled = true;
                return;
            }
        }

        private void TxtLoginPhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            LoginView.IsInput = true;
            txtLoginPhone.SelectedIndex = -1;
            e.Handled = !RegularUtil.IsNumber(e.Text);
        }

        private void TxtLoginPhone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (txtLoginPhone.SelectedIndex != -1)
            {
                LoginView.IsInput = false;
            }
        }

        private void TxtCodeChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can fire while the window is still being built; those early changes are
            // not copied to the view model.
            if (IsLoaded)
            {
                LoginView.Code = txtCode.Text;
            }
        }
        private void BtnCodeLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginView.BeginCodeLogin();
        }

        private void BtnForgetPwd_Click(object sender, RoutedEventArgs e)
        {
            ShowMainWindow();
            ViewModel.CurControl = 3;
            // Carries the phone entered here over to the forgot-password page.
            ViewModel.PasswordView.Phone = LoginView.Phone;
        }

        private void PasswordLoaded(object sender, RoutedEventArgs e)
        {
            // Pending dispatcher work runs first, then the template part is looked up.
            DispatcherHelper.DoEvents();
            var shower = password.Template.FindName("PART_PasswordShower", password) as TextBox;
            if (shower != null)
            {
                // The reveal TextBox shows when the password is displayed as text; focus follows
                // whichever of the two controls is visible.
                shower.IsVisibleChanged += (s, te) =>
                {
                    PwdFocusTextBox(Equals(te.NewValue, true));
                };
            }
        }

        private void Pwbox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Console.WriteLine((e.OriginalSource?.ToString()) + " - " + (Keyboard.FocusedElement?.ToString()));

            if (e.OriginalSource is Button || e.OriginalSource is System.Windows.Controls.Primitives.ToggleButton)
                return;
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            LoginView.ErrorMsg = string.Empty;
            // Each change clears the error, copies the plain password to the view model and
            // mirrors it into the attached property.
            LoginView.Password = password.Password;
            ControlAttachProperty.SetPasswordText(password, password.Password);
        }

        private void txtLoginPhone_LostFocus(object sender, RoutedEventArgs e)
        {
            // The tip is shown on leaving the box only when the view model does not accept the
            // text as a phone number.
            if (!LoginView.IsPhone)
                phoneTips.Visibility = Visibility.Visible;
        }

        private void txtLoginPhone_GotFocus(object sender, RoutedEventArgs e)
        {
            phoneTips.Visibility = Visibility.Hidden;
        }

        private void PwdFocusTextBox(bool foucusText)
        {
            System.Threading.Thread.Sleep(1);
            // Focus is moved later through the dispatcher, after the current visibility change has
            // been handled.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (foucusText)
                {
                    var shower = password.Template.FindName("PART_PasswordShower", password) as TextBox;
                    if (shower == null)
                        return;

                    shower.Focus();
                    // Puts the caret after the last character of the revealed text.
                    shower.SelectionStart = password.Password.Length;

                }
                else
                {
                    password.Focus();
                    // PasswordBox has no public caret setter, so its non-public Select(start,
                    // length) is invoked with (Length, 0) to put the caret at the end.
                    password.GetType().GetMethod("Select", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(password, new object[] { password.Password.Length, 0 });
                }
            }));
        }

        private void SetOwner(Window window, int handle)
        {
            if (window == null)
                return;
            // A zero handle means no owner, and then nothing is changed.
            var ownerHandle = (IntPtr)handle;
            if (ownerHandle != IntPtr.Zero)
            {
                hwnd = ownerHandle;
                WindowUtil.SetOwnerHandle(window, ownerHandle);
                // A null Owner after SetOwnerHandle is logged as a failed reparent.
                if (window.Owner == null)
                    log.Info($"{"OpenResourceWindow SetOwner is Failed"}");
                else
                    log.Info($"{"OpenResourceWindow SetOwner is Succus and CurOwner Handle is " + handle}");
            }
        }

        private void ShowMainWindow()
        {
            var rdep = PipeInterfaces.Instances();
            // Pipe message sent before MainWindow is restored; the numeric arguments are passed as
            // fixed values.
            rdep.SendWhiteCloseResource(false, 0, false, 0, 0, 1920, 1080, false);
            // ContinueWith runs off the UI thread, so the window work is handed to the application
            // dispatcher after the 300 ms delay.
            _ = Task.Delay(300).ContinueWith(t =>
            {
                    App.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        foreach (var item in App.Current.Windows)
                        {
                            if (item is MainWindow window)
                            {
                                window.Show();
                                window.WindowState = WindowState.Normal;
                                window.Opacity = 1;
                                // Size is 872 x 556 scaled and then centered: with ScreenScale 1.5
                                // on a 1920 x 1080 screen this gives 1308 x 834, Left (1920 -
                                // 1308) / 2 = 306 and Top (1080 - 834) / 2 = 123.
                                window.Width = 872 * App.ScreenScale;
                                window.Height = 556 * App.ScreenScale;

                                window.Left = (App.ScreenWidth - window.Width) / 2;
                                window.Top = (App.ScreenHeight - window.Height) / 2;
                                window.Activate();
                            }
                        }
                    }));
            });
        }

        private void SetDataContext()
        {
            // A DataContext that is already set is kept. Otherwise it is copied from MainWindow,
            // and if several MainWindows are open, the last one in the list wins.
            if (DataContext != null) return;
            foreach (var item in Application.Current.Windows)
            {
                if (item is MainWindow window)
                {
                    DataContext = window.DataContext;
                }
            }
        }

        private void BtnCode_Click(object sender, RoutedEventArgs e)
        {
            LoginView.GetCode();
        }

        public void ShowQrCodeWindow()
        {
            viewModel.OpenResourceQrCodeWindow.Opacity = 1;
            ViewModel.OpenResourceQrCodeWindow.Show();
            ViewModel.OpenResourceQrCodeWindow.Activate();
        }
    }
}
