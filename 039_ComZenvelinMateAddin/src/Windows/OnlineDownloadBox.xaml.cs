/*
 * Code-behind for a download window whose only logic beyond initialization closes it on cancel.
 */
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// OnlineDownloadBox.xaml 的交互逻辑
    /// </summary>
    public partial class OnlineDownloadBox : Window
    {
        public OnlineDownloadBox()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Only closes the window; no other cleanup happens here.
        /// </summary>
        private void Btn_Cancle(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
