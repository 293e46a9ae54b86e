using Com.Zenvelin.Login.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.Login.UserControls
{
    /// <summary>
    /// 注册界面：手机号加验证码注册并登录，返回时回到进入注册前的登录界面(RegisterMemory)
    /// </summary>
    public partial class RegisterControl : UserControl
    {
        public RegisterControl()
        {
            InitializeComponent();
        }

        private MainViewModel ViewModel => Window.GetWindow(this)?.DataContext as MainViewModel;

        private void BtnCode_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.RegViewModel.GetCode();
        }

        private void BtnRegister_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.RegViewModel.Register();
        }

        private void BtnReturn_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.RegViewModel.IsFirst = true;
            ViewModel.CurControl = ViewModel.RegisterMemory;
        }
    }
}
