/*
 * Code-behind for a view whose visibility drives QR scanning through LoginViewModel.ScaningQrCode.
 * Showing the view turns scanning on. Hiding it turns scanning off unless IsShowQrCode is set or
 * OpenResourceQrCodeWindow or WhiteBoardQrCodeWindow is visible. Two IsVisibleChanged handlers
 * run. The one added in the constructor shows a loading tip for two seconds, or clears
 * IsUserClickChageMode on hide. The one added on Loaded restarts scanning. Clicking the image sets
 * CurControl to 5 and marks the change as the user's, which suppresses the tip on the next
 * showing.
 */
using Com.Zenvelin.Login.ViewModels;
using Com.Zenvelin.Utils;
using log4net;
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Com.Zenvelin.Login.UserControls
{
    /// <summary>
    /// QrCodeControl.xaml 的交互逻辑
    /// </summary>
    public partial class QrCodeControl
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private MainViewModel viewModel;
        /// <summary>
        /// Time of the last mouse-down on the image, read by Img_MouseUp to tell a quick click from
        /// a long press.
        /// </summary>
        private DateTime keyboardClickTime = DateTime.Now;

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
                    // Cached on first read, so a later replacement of MainViewModel.LoginViewModel
                    // is not seen here.
                    loginView = ViewModel.LoginViewModel;
                }
                return loginView;
            }
        }

        public QrCodeControl()
        {
            InitializeComponent();
            Loaded += QrCodeControl_Loaded;
            // 扫码界面显示和隐藏时都会触发回调
            IsVisibleChanged += QrCodeControl_IsVisibleChanged1;
        }

        private void QrCodeControl_IsVisibleChanged1(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(true))
            {
                ShowUserLoadingTip();
                return;
            }
            // Hiding resets the flag, so the next showing displays the tip again unless the user
            // clicks the image first.
            ViewModel.IsUserClickChageMode = false;
        }

        private void QrCodeControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // 刷新界面可见时会调用另外一个方法来生成二维码
                IsVisibleChanged += QrCodeControl_IsVisibleChanged;
                // Setting ScaningQrCode to false before true makes the true assignment a change
                // even when the flag was already true.
                ViewModel.LoginViewModel.NeedManualRefresh = false;
                ViewModel.LoginViewModel.ScaningQrCode = false;
                LoginView.ScaningQrCode = true;
            }
            catch (Exception ex)
            {
                log.Error(nameof(QrCodeControl_Loaded), ex);
            }
        }

        /// <summary>
        /// 扫码界面出现时，有两种情况(1.初始化时，2.从注册界面切换回扫码界面)
        /// <para>初始化时刷新界面可能被隐藏，需要进行判断</para>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void QrCodeControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // 如果显示，生成二维码
            if (e.NewValue.Equals(true))
            {
                // While WaitForHide is set, becoming visible leaves scanning as it is.
                if (ViewModel.WaitForHide)
                {
                    return;
                }
                ViewModel.LoginViewModel.NeedManualRefresh = false;
                ViewModel.LoginViewModel.ScaningQrCode = false;
                LoginView.ScaningQrCode = true;
            }
            else if (!ViewModel.IsShowQrCode && !ViewModel.OpenResourceQrCodeWindow.IsVisible && !ViewModel.WhiteBoardQrCodeWindow.IsVisible)
            {
                log.Debug("QrCodeControl_IsVisibleChanged -- ScaningQrCode = false");
                // 界面隐藏，没有大尺寸二维码的时候停止循环
                LoginView.ScaningQrCode = false;
            }
        }

        private void BtnRegister_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CurControl = 2;
            ViewModel.RegisterMemory = 4;
        }

        private void Img_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewModel.IsUserClickChageMode = true;
            keyboardClickTime = DateTime.Now;
            ViewModel.CurControl = 5;
        }

        private void Img_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A press held longer than 300 ms does nothing on release. MouseDown has already set
            // CurControl to 5, so a quick click assigns it twice.
            if ((DateTime.Now - keyboardClickTime).TotalMilliseconds > 300)
            {
                return;
            }
            ViewModel.CurControl = 5;
        }

        private void ShowUserLoadingTip()
        {
            try
            {
                if (!ViewModel.IsUserClickChageMode)
                {
                    // 用户未切换登录模式 则显示识别按钮
                    ViewModel.LoginViewModel.IsShowUserLoadingTip = true;
                    // The tip is cleared on the UI thread two seconds later from a pool thread.
                    // Nothing is checked at that point, so the tip is cleared even if the view was
                    // hidden in the meantime.
                    Task.Run(() =>
                    {
                        System.Threading.Thread.Sleep(2 * 1000);
                        this.Dispatcher.Invoke(() =>
                        {
                            ViewModel.LoginViewModel.IsShowUserLoadingTip = false;
                        });
                    });
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
            }
        }
    }
}
