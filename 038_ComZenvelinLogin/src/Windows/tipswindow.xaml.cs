/*
 * Shows an agreement prompt hidden from Alt+Tab. The buttons report the choice through
 * RegisterAgreeEvent and leave closing to the subscriber, and the two links open RTF documents in
 * a modal viewer.
 */
using Com.Zenvelin.Utils;
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Navigation;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// 使用Windows窗体的消息提示框.xaml 的交互逻辑
    /// </summary>
    public partial class TipsWindow : Window
    {
        public delegate void RegisterAgree(TipsWindow window, bool agree);

        public event RegisterAgree RegisterAgreeEvent;

        public TipsWindow()
        {
            InitializeComponent();
            this.Loaded += TipsWindow_Loaded;
        }

        private void TipsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WindowUtil.HideOnAltTab((PresentationSource.FromVisual(this) as HwndSource).Handle);
        }

        private void Agree_Click(object sender, RoutedEventArgs e)
        {
            // The event is invoked directly, so a handler must be attached before the buttons are
            // used.
            RegisterAgreeEvent(this, true);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            RegisterAgreeEvent(this, false);
        }

        /// <summary>
        /// The handler detaches itself while the modal viewer is open and reattaches afterwards, so
        /// a repeated navigation request cannot open a second viewer. The file is resolved against
        /// the process's current directory.
        /// </summary>
        private void UserAgreement(object sender, RequestNavigateEventArgs e)
        {
            ((Hyperlink)sender).RequestNavigate -= UserAgreement;
            string path = Environment.CurrentDirectory + @"\用户协议.rtf";
            new ShowRtbWindow(path) { Owner = GetWindow(this) }.ShowDialog();
            ((Hyperlink)sender).RequestNavigate += UserAgreement;
        }

        private void UserPrivacy(object sender, RequestNavigateEventArgs e)
        {
            ((Hyperlink)sender).RequestNavigate -= UserPrivacy;
            string path = Environment.CurrentDirectory + @"\隐私政策.rtf";
            new ShowRtbWindow(path) { Owner = GetWindow(this) }.ShowDialog();
            ((Hyperlink)sender).RequestNavigate += UserPrivacy;
        }
    }
}
