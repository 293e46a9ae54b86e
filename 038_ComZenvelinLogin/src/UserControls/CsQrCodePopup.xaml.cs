/*
 * Shows a fixed-size panel (204 by 273, times App.ScreenScale) beside the main window's popups,
 * and its button hides it by clearing IsShowCsCode on the MainViewModel. The first read of
 * ViewModel caches the MainViewModel from DataContext and stores this popup in its CsQrCodePopup,
 * so the view model only gets that reference once something reads ViewModel.
 */
using Com.Zenvelin.Login.ViewModels;
using RG.WPF.Toolkit.Controls;
using System;
using System.Windows;

namespace Com.Zenvelin.Login.UserControls
{
    /// <summary>
    /// CsQrCodePopup.xaml 的交互逻辑
    /// </summary>
    public partial class CsQrCodePopup : PopupEx
    {
        private MainViewModel viewModel;

        private MainViewModel ViewModel
        {
            get
            {
                if (viewModel == null)
                {
                    viewModel = DataContext as MainViewModel;
                    viewModel.CsQrCodePopup = this;
                }
                return viewModel;
            }
        }
        public CsQrCodePopup()
        {
            InitializeComponent();
            Width = 204 * App.ScreenScale;
            Height = 273 * App.ScreenScale;
            Loaded += CsQrCodePopup_Loaded;
        }

        private void CsQrCodePopup_Loaded(object sender, RoutedEventArgs e)
        {
            Width = 204 * App.ScreenScale;
            Height = 273 * App.ScreenScale;
        }

        private void BtnCsQrCode_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.IsShowCsCode = false;
        }

        protected override void OnOpened(EventArgs e)
        {
            Width = 204 * App.ScreenScale;
            Height = 273 * App.ScreenScale;
            if (ViewModel.OwnerWindow is MainWindow mywin)
            {
                // Width is set just above, so the popup's right edge lands on mainPopup's offset:
                // scale 1.5 gives width 306, and an offset of 500 becomes 194.
                HorizontalOffset = mywin.mainPopup.HorizontalOffset - Width;
                VerticalOffset = mywin.qrCodePopup.VerticalOffset;
            }
            base.OnOpened(e);
        }
    }
}
