/*
 * Handles the login QR code's refresh button: it clears the view model's failure, no-network and
 * manual-refresh flags, then restarts QR scanning on the view model taken from the control's
 * DataContext.
 */
using Com.Zenvelin.Login.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.Login.UserControls
{
    /// <summary>
    /// 二维码登录界面的二维码及刷新按钮
    /// </summary>
    public partial class QrCodeImageControl : UserControl
    {
        private LoginViewModel _loginViewModel;
        /// <summary>
        /// Caches the DataContext cast on first successful read, so a later DataContext change is
        /// not picked up; while the cast yields null it is retried on each access.
        /// </summary>
        private LoginViewModel LoginViewModel
        {
            get
            {
                if (_loginViewModel == null)
                {
                    _loginViewModel = DataContext as LoginViewModel;
                }

                return _loginViewModel;
            }
        }

        public QrCodeImageControl()
        {
            InitializeComponent();
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            Com.Zenvelin.Utils.LogUtil.Log.Info("刷新二维码令牌");
            LoginViewModel.LoginFailTip = false;
            LoginViewModel.NeedNoNetTips = false;
            LoginViewModel.NeedManualRefresh = false;

            // Setting false before true makes ScaningQrCode go through a false-to-true change even
            // when it was already true.
            LoginViewModel.ScaningQrCode = false;
            LoginViewModel.ScaningQrCode = true;
        }
    }
}
