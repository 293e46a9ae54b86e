/*
 * Hosts a licence tip and a version tip in one window, showing each on demand and closing the
 * window once no tip is open. msgTypes records the open tips: ShowMsg makes a grid visible and
 * calls Show only for a type not yet recorded, and CloseMsg collapses a grid and closes the window
 * when the list empties. The version tip closes itself five seconds after it becomes visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// NoLicensedMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class NoLicensedMessageBox : Window
    {
        public enum MsgTypes
        {
            LicensedTip,
            SuckVersionTip
        }

        /// <summary>
        /// After ShowMsg(LicensedTip) and ShowMsg(SuckVersionTip) it holds both; once the timer
        /// removes the second, the window stays open until LicensedTipCloseClick empties the list.
        /// </summary>
        private List<MsgTypes> msgTypes = new List<MsgTypes>();

        public NoLicensedMessageBox()
        {
            InitializeComponent();
            this.gridStuckVersionTip.IsVisibleChanged += GridStuckVersionTip_IsVisibleChanged;
            this.ShowInTaskbar = false;
        }

        public NoLicensedMessageBox ShowMsg(MsgTypes msgType)
        {
            switch (msgType)
            {
                case MsgTypes.LicensedTip:
                    gridLicensedTip.Visibility = Visibility.Visible;
                    break;
                case MsgTypes.SuckVersionTip:
                    gridStuckVersionTip.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }

            // A repeated type keeps its grid visible but adds no second entry and does not call
            // Show again.
            if(msgTypes.Contains(msgType))
                {
                return this;
            }
            msgTypes.Add(msgType);
            this.Show();
            return this;
        }

        public void CloseMsg(MsgTypes msgType)
        {
            switch (msgType)
            {
                case MsgTypes.LicensedTip:
                    gridLicensedTip.Visibility = Visibility.Collapsed;
                    break;
                case MsgTypes.SuckVersionTip:
                    gridStuckVersionTip.Visibility = Visibility.Collapsed;
                    break;
                default:
                    break;
            }
            msgTypes.Remove(msgType);
            if (msgTypes.Count() <= 0)
            {
                this.Close();
            }
        }

        private void GridStuckVersionTip_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // The delay continues on a thread pool thread, so CloseMsg is sent back to the
                // window's dispatcher; the timer starts only when the grid really becomes visible,
                // which needs the window shown.
                Task.Delay(5000).ContinueWith(t => 
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        CloseMsg(MsgTypes.SuckVersionTip);
                    });
                });
            }
        }

        private void LicensedTipCloseClick(object sender, RoutedEventArgs e)
        {
            CloseMsg(MsgTypes.LicensedTip);
        }

        private void StuckVersionHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the target address of the hyperlink that raised the click.
            Com.Zenvelin.Utils.NetWorkUtil.OpenUrlAndSetForeground((sender as System.Windows.Documents.Hyperlink).NavigateUri.AbsoluteUri, false);
        }

        private void StuckVersionCloseClick(object sender, RoutedEventArgs e)
        {
            CloseMsg(MsgTypes.SuckVersionTip);
        }
    }
}
