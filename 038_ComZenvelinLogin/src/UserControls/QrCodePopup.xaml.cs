/*
 * Popup that shows the QR code pinned to the bottom-right corner of the screen work area, sized
 * from a 204 by 273 base times App.ScreenScale. On first access it takes its MainViewModel from
 * DataContext and registers itself on it as QrCodePopup. Opening shows the tray icon and sets
 * LoginViewModel.ScaningQrCode. Closing clears that flag unless the main window has been shown.
 * Position is recomputed on load, on open and on size changes while IsShowQrCode is true.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login.ViewModels;
using Com.Zenvelin.Utils;
using RG.WPF.Toolkit.Controls;
using System;
using System.Windows;
using System.Windows.Input;

namespace Com.Zenvelin.Login.UserControls
{
    /// <summary>
    /// QrCodePopup.xaml 的交互逻辑
    /// </summary>
    public partial class QrCodePopup : PopupEx
    {
        private MainViewModel viewModel;

        /// <summary>
        /// The first read caches the DataContext view model and registers this popup on it; later
        /// reads return the cached instance even if DataContext changes.
        /// </summary>
        private MainViewModel ViewModel
        {
            get
            {
                if (viewModel == null)
                {
                    viewModel = this.DataContext as MainViewModel;
                    viewModel.QrCodePopup = this;
                }
                return viewModel;
            }
        }

        public QrCodePopup()
        {
            InitializeComponent();
            // At ScreenScale 1.5 this gives 306 by 409.5.
            this.Width = 204 * App.ScreenScale;
            this.Height = 273 * App.ScreenScale;
            Loaded += QrCodePopup_Loaded;
        }

        private void QrCodePopup_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateSizeAndLocation();
        }

        private void BtnQrCode_Click(object sender, RoutedEventArgs e)
        {
            // Reads the cached field, which is filled on the first ViewModel property read.
            viewModel.IsUserCloseQrCode = true;
        }

        protected override void OnOpened(EventArgs e)
        {
            (ViewModel.OwnerWindow as MainWindow).NotifyIconSet.Visible = true;
            this.SetPosition();
            ViewModel.LoginViewModel.ScaningQrCode = true;
            LogUtil.Log.Debug("QrCodePopup Opened");
            base.OnOpened(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            if (!ViewModel.IsMainWindowShowed)
            {
                ViewModel.LoginViewModel.ScaningQrCode = false;
            }
            LogUtil.Log.Debug("QrCodePopup Closed");
            base.OnClosed(e);
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Repositioning and the base call both happen only while the QR code is meant to be
            // shown.
            if (ViewModel.IsShowQrCode)
            {
                this.SetPosition();
                base.OnRenderSizeChanged(sizeInfo);
            }
        }

        public void UpdateSizeAndLocation()
        {
            Width = 204 * App.ScreenScale;
            Height = 273 * App.ScreenScale;
            SetPosition();
        }

        private void SetPosition()
        {
            DependencyObject depenObj;
            // Offsets are set only when the popup's root can be found from grdContent.
            if (this.grdContent.TryFindPopupRoot(out depenObj))
            {
                try
                {
                    // With a 1920 by 1040 work area and a 204 by 273 size, the offsets are 1716
                    // and 767.
                    HorizontalOffset = ScreenUtil.MaxWindowInWorkArea.Width - Width;
                    VerticalOffset = ScreenUtil.MaxWindowInWorkArea.Height - Height;
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error("SetPosition Error: " + ex);
                }
            }
            else
            {
                LogUtil.Log.Error("没找到PopupRoot 控件!!!");
            }
        }

        private void PopupEx_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Setting Topmost and then clearing it raises the popup on a press without keeping it
            // above other windows.
            this.Topmost = true;
            this.Topmost = false;
        }
    }
}
