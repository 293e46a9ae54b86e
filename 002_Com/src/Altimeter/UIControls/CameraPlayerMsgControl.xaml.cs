/*
 * A camera-error overlay whose single entry point, ShowMsg, picks the state to display. ShowMsg
 * first moves itself onto the UI thread, then either hides the control (None) or sets the main
 * text from a resource key plus appended text. It also sets a glyph and colour by icon, and a
 * per-type hint, button style and settings-button visibility. The restart button calls the
 * RestartCameraAction set by the owner, at most once per 500 ms. Each ShowMsg call resets that
 * limit. The settings button opens the Windows camera privacy page.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Com.Zenvelin;

namespace Altimeter.UIControls {
    /// <summary>
    ///     CameraPlayerMsgControl.xaml 的交互逻辑
    /// </summary>
    public partial class CameraPlayerMsgControl : UserControl {
        /// <summary>
        /// None hides the control, and NormalMsg hides the secondary hint. NotAccess shows the
        /// settings button and uses the half button style. Occupation, UnExist, NotAccess and
        /// EnableDevice each set their own hint text.
        /// </summary>
        public enum CameraPlayerMsgTypes {
            None,
            NormalMsg,
            Occupation,
            UnExist,
            NotAccess,
            EnableDevice
        }

        /// <summary>
        ///     是否展示异常提醒
        /// </summary>
        public bool IsShowMsg => 0 == Visibility.Visible.CompareTo(this.Visibility);

        public CameraPlayerMsgControl() {
            InitializeComponent();
            // The control starts hidden until a caller reports a real state.
            ShowMsg(CameraPlayerMsgTypes.None);
        }

        /// <summary>
        /// 按照传入的类型展示
        /// </summary>
        /// <param name="cameraPlayerMsg"></param>
        /// <param name="srKey">资源ID</param>
        /// <param name="icon"></param>
        /// <param name="append">追加信息</param>
        public void ShowMsg(CameraPlayerMsgTypes cameraPlayerMsg = CameraPlayerMsgTypes.UnExist, string srKey = "OpenDevice", MessageBoxImage icon = MessageBoxImage.Asterisk, string append ="") {
            // Off the UI thread, the same call is queued with BeginInvoke and the caller returns
            // without waiting, so the control changes later.
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread) {
                Application.Current.Dispatcher.BeginInvoke(new System.Action(
                    () => ShowMsg(cameraPlayerMsg, srKey, icon, append)
                ));
                return;
            }
            // Reset to MinValue so the first restart click after any new message is always
            // accepted.
            clickRestartCameraTime = DateTime.MinValue;
            if (CameraPlayerMsgTypes.None == cameraPlayerMsg) {
                Visibility = Visibility.Collapsed;
                return;
            }
            // If the resource is missing, the null result concatenates as empty, leaving just the
            // appended text.
            txtReminder.Text = SR.GetValue(srKey)?.ToString() + append;
            // Only Exclamation gets the warning glyph and red. Every other icon, including the
            // default Asterisk, gets the info glyph and border colour.
            if (MessageBoxImage.Exclamation == icon) {
                txtSearch.Text = SR.GetValue("icon_warn")?.ToString() ?? "";
                TextBlock.SetForeground(grdReminder, (Brush)SR.GetValue("Brushes.Rainbow.Red"));
            }
            else {
                txtSearch.Text = SR.GetValue("icon_ppt_rj_about")?.ToString() ?? "";
                TextBlock.SetForeground(grdReminder, (Brush)SR.GetValue("Brushes.Border.03"));
            }

            // None already returned above, so this always resolves to Visible here.
            Visibility = (CameraPlayerMsgTypes.None == cameraPlayerMsg) ? Visibility.Collapsed : Visibility.Visible;
            lblSecMsg.Visibility = (CameraPlayerMsgTypes.NormalMsg == cameraPlayerMsg) ? Visibility.Collapsed : Visibility.Visible;
            btnRefreshUI.Style = (CameraPlayerMsgTypes.NotAccess == cameraPlayerMsg)
                ? (Style)SR.GetValue("RG.Styles.Button.Half")
                : (Style)SR.GetValue("RG.Styles.Button.MainButton");

            btnOpenWindowSetting.Visibility = (CameraPlayerMsgTypes.NotAccess == cameraPlayerMsg) ? Visibility.Visible : Visibility.Collapsed;
            // NormalMsg falls to default and keeps the old hint text, which is harmless because
            // the hint is collapsed for that type.
            switch (cameraPlayerMsg) {
                case CameraPlayerMsgTypes.Occupation:
                    lblSecMsg.Text = "关闭其他正在运行的应用，如视频会议软件或相机。";
                    break;
                case CameraPlayerMsgTypes.UnExist:
                    lblSecMsg.Text = "若仍然无法连接，请尝试：\r\n▪ 重新插拔展台，等待系统识别并安装展台驱动程序。\r\n▪ 展台线是否连接正常，可打开Windows相机进行验证。\r\n▪ 检查计算机管理-设备管理器中的照相机设备是否被禁用。";
                    break;
                case CameraPlayerMsgTypes.NotAccess:
                    // https://msdn.microsoft.com/zh-cn/library/windows/desktop/ee330835.aspx
                    lblSecMsg.Text = $"▪ 请在Windows设置—隐私—摄像头，打开“允许桌面应用访问你的相机”的开关。\r\n▪ 检查杀毒软件是否有限制课堂小助访问相机";
                    break;
                case CameraPlayerMsgTypes.EnableDevice:
                    lblSecMsg.Text = "▪ 重新插拔展台，等待系统识别并安装展台驱动程序。\r\n▪ 前往计算机管理—设备管理器，启用照相机设备";
                    break;
                default: break;
            }
        }

        /// <summary>
        /// 重启摄像头
        /// </summary>
        public Action RestartCameraAction { get; set; }

        private DateTime clickRestartCameraTime = DateTime.MinValue;

        /// <summary>
        /// 重启摄像头
        /// </summary>
        private void BtnRestartCameraClick(object sender, RoutedEventArgs e) {
            if (null == RestartCameraAction) { return; }
            // Example: a click at T is accepted, one at T+300 ms is ignored, and one at T+600 ms
            // is accepted. Ignored clicks do not move the timestamp.
            if ((DateTime.Now - clickRestartCameraTime).TotalMilliseconds <= 500) { return; }//500ms 内只允许点击一次
            clickRestartCameraTime = DateTime.Now;
            RestartCameraAction?.Invoke();
        }

        private void BtnOpenWindowsSettingClick(object sender, RoutedEventArgs e) {
            // Opens the Windows camera privacy settings page, which the NotAccess hint tells the
            // user to change.
            Process.Start("ms-settings:privacy-webcam");
        }
    }
}
