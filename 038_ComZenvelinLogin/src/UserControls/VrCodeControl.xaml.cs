/*
 * Code-behind for a code-and-password login view that passes input and button actions to
 * LoginViewModel and switches views through MainViewModel.CurControl. Each time the view becomes
 * visible, it starts a new operaId and clears the password box, its checked state and the code.
 * That operaId is passed to GernerMethod.SendDotModel with every dot event until the next showing.
 * Both phone combo boxes accept only digit input and clear their selection while the user types,
 * and IsInput tells the view model whether the number was typed or picked. The password box's
 * plain-text part is hooked after a timer, so focus follows whichever of the two boxes is
 * displayed.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login.ViewModels;
using Com.Zenvelin.UserControls;
using Com.Zenvelin.Utils;
using log4net;
using RG.WPF.Toolkit.Controls.Helper;
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Com.Zenvelin.Login.UserControls
{
    /// <summary>
    /// VrCodeControl.xaml 的交互逻辑
    /// </summary>
    public partial class VrCodeControl
    {
        #region 变量初始化

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private MainViewModel viewModel;
        /// <summary>
        /// Time of the last mouse-down on the image, compared in Img_MouseUp against a 300 ms
        /// limit.
        /// </summary>
        private DateTime codeClickTime = DateTime.Now;

        // 黑盒保存用户登录账户统一operaId
        private Guid operaId = Guid.Empty;
        #endregion
        private MainViewModel ViewModel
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

        private LoginViewModel loginView;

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

        public VrCodeControl()
        {
            InitializeComponent();
            Loaded += VrCodeControl_Loaded;
        }
        void VrCodeControl_Loaded(object sender, RoutedEventArgs e)
        {
            // These are set once on the first Loaded, and later visibility changes do not reset
            // them.
            LoginView.IsEnableViewbox = false;
            LoginView.IsCodeSelect = true;
            // Subscribed on Loaded, so only visibility changes after that create an operaId. Until
            // the first one, dot events carry Guid.Empty.
            IsVisibleChanged += VrCodeControl_IsVisibleChanged;
        }

        void VrCodeControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(true))
            {
                operaId = Guid.NewGuid();
                password.Password = "";
                password.SetValue(PasswordBoxHelper.IsCheckedProperty, false);
                LoginView.Code = string.Empty;

            }
        }

        private void BtnCode_Click(object sender, RoutedEventArgs e)
        {
            // 认证页面的获取验证码按钮
            GernerMethod.SendDotModel(DotOperaType.LocalLogin, operaId, 0);
            LoginView.GetCode();
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            LoginView.BeginLogin();
        }

        private void TxtCodeChanged(object sender, TextChangedEventArgs e)
        {
            // Guarded by IsLoaded, so text set during initialization does not overwrite
            // LoginView.Code.
            if(IsLoaded)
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
            ViewModel.CurControl = 3;
            // Copies the phone entered here into PasswordView.
            ViewModel.PasswordView.Phone = LoginView.Phone;
        }   

        private void BtnRegister_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CurControl = 2;
            ViewModel.RegisterMemory = 5;
        }

        private void Img_MouseDown(object sender, MouseButtonEventArgs e)
        {
            codeClickTime = DateTime.Now;
            ViewModel.IsUserClickChageMode = true;
            ViewModel.CurControl = 4;
        }

        private void Img_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if ((DateTime.Now - codeClickTime).TotalMilliseconds > 300)
            {
                return;
            }
            ViewModel.CurControl = 4;
        }

        private void TxtPhone_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Space is always swallowed. If text is selected in the combo box's inner editable
                // TextBox, that selection is deleted first, so Space acts as delete on a selection
                // and does nothing otherwise.
                if (txtPhone.TryFindChild("PART_EditableTextBox", out TextBox txt))
                {
                    if (txt.SelectedText.Length > 0)
                    {
                        txt.SelectedText = "";
                    }
                }
                e.Handled = true;
            }
        }

        private void TxtPhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // 绑定控件在输入文字
            LoginView.IsInput = true;
            // 将组合框设置为无选中状态
            txtPhone.SelectedIndex = -1;
            // Rejects the typed text unless RegularUtil.IsNumber accepts it. IsInput and the
            // cleared selection are set before this check, even for rejected text.
            e.Handled = !RegularUtil.IsNumber(e.Text);
        }

        private void TxtPhone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (txtPhone.SelectedIndex != -1)
            {
                LoginView.IsInput = false;
                // Picking an entry from txtPhone also empties the password box, which
                // txtLoginPhone's handler does not do.
                password.Password = "";

            }
        }

        private void TxtLoginPhone_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                if (txtLoginPhone.TryFindChild("PART_EditableTextBox", out TextBox txt))
                {
                    if (txt.SelectedText.Length > 0)
                    {
                        txt.SelectedText = "";
                    }
                }
                e.Handled = true;
            }
        }

        private void TxtLoginPhone_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // 绑定控件在输入文字
            LoginView.IsInput = true;
            // 将组合框设置为无选中状态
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

        private void PasswordLoaded(object sender, RoutedEventArgs e)
        {
            // The lookup is deferred through BasicUtil.SetTimers and then the dispatcher. If
            // PART_PasswordShower is found, each of its visibility changes calls PwdFocusTextBox
            // with whether it is now visible.
            BasicUtil.SetTimers(() =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // 密码框获取密文框状态改变
                    var passwprdShow = password.Template.FindName("PART_PasswordShower", password) as TextBox;
                    if (passwprdShow != null)
                    {
                        passwprdShow.IsVisibleChanged += (s, te) =>
                        {
                            this.PwdFocusTextBox(Equals(te.NewValue, true));
                        };
                    }
                }));
            }, 100);
        }

        private void Pwbox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            LoginView.ErrorMsg = string.Empty;
            // Each change clears ErrorMsg, pushes the text to LoginView.Password and mirrors it
            // into the attached PasswordText.
            LoginView.Password = password.Password;
            ControlAttachProperty.SetPasswordText(password, password.Password);
        }

        /// <summary>
        /// 密码框文本框切换高亮
        /// </summary>
        /// <param name="foucusText">true:文本框高亮，false:密码框高亮</param>
        private void PwdFocusTextBox(bool foucusText)
        {
            System.Threading.Thread.Sleep(1);
            // Queued on the dispatcher. When the plain-text box is shown, it gets focus with the
            // caret at the end, so a 6-character password puts SelectionStart at 6. Otherwise the
            // password box selects to the end.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (foucusText)
                {
                    TextBox passwprdShow = password.Template.FindName("PART_PasswordShower", password) as TextBox;
                    if (passwprdShow == null)
                    {
                        return;
                    }
                    passwprdShow.Focus();
                    passwprdShow.SelectionStart = password.Password.Length;
                }
                else
                {
                    password.SelectToEnd();
                }
            }));
        }

        private void txtLoginPhone_LostFocus(object sender, RoutedEventArgs e)
        {
            // Sent with 1 here and with 0 from txtPhone_LostFocus, on every focus loss, tagged
            // with the current operaId.
            GernerMethod.SendDotModel(DotOperaType.SelectAccount, operaId, 1);
            // The tip appears when focus leaves with a number that IsPhone rejects, and GotFocus
            // hides it again.
            if (!LoginView.IsPhone)
            {
                phoneTips.Visibility = Visibility.Visible;
            }
        }

        private void txtLoginPhone_GotFocus(object sender, RoutedEventArgs e)
        {
            phoneTips.Visibility = Visibility.Hidden;
        }

        private void txtPhone_LostFocus(object sender, RoutedEventArgs e)
        {
            GernerMethod.SendDotModel(DotOperaType.SelectAccount, operaId, 0);
        }
    }
}
