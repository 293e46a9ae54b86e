/*
 * Code-behind for a view bound to a LoginViewModel. It exposes a ReturnMargin dependency property,
 * which defaults to a top margin of 50, and its return button restarts QR scanning.
 */
using Com.Zenvelin.Login.ViewModels;
using System.Windows;

namespace Com.Zenvelin.Login.UserControls
{
    /// <summary>
    /// QrCodeScanSuccessControl.xaml 的交互逻辑
    /// </summary>
    public partial class QrCodeScanSuccessControl
    {
        public QrCodeScanSuccessControl()
        {
            InitializeComponent();
        }

        private LoginViewModel viewModel;

        private LoginViewModel LoginViewModel
        {
            get
            {
                if (viewModel == null)
                {
                    // Cached on first use, so a later DataContext change is not picked up.
                    viewModel = DataContext as LoginViewModel;
                }
                return viewModel;
            }
        }

        public static readonly DependencyProperty ReturnMarginProperty =
            DependencyProperty.Register("ReturnMargin", typeof(Thickness), typeof(QrCodeScanSuccessControl),
                new UIPropertyMetadata(new Thickness(0, 50, 0, 0)));

        public Thickness ReturnMargin
        {
            get { return (Thickness)GetValue(ReturnMarginProperty); }
            set { SetValue(ReturnMarginProperty, value); }
        }

        private void BtnReturnScan_Click(object sender, RoutedEventArgs e)
        {
            // Toggling to false and then true makes the true assignment a change even if scanning
            // was already on.
            LoginViewModel.ScaningQrCode = false;
            LoginViewModel.ScaningQrCode = true;
        }
    }
}
