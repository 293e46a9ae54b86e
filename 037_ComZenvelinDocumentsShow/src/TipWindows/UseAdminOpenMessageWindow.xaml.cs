/*
 * Shows a non-modal message window naming a document and offering three buttons. ShowMsg runs on
 * the UI thread, stores the document path, shows the file name and shows the window. Each button
 * handler passes that stored path on: one opens a website and raises OpenWpsSiteEvent, one raises
 * UseOtherWayOpenEvent, and one asks DocumentShowHelper to close the document before closing the
 * window. Call ShowMsg before the buttons are used, or the handlers receive an empty path.
 */
using Com.Zenvelin.Utils;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.DocumentsShow.TipWindows
{
    /// <summary>
    /// UseAdminOpenMessageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UseAdminOpenMessageWindow : Window
    {

        private string documentPath = string.Empty;
        public UseAdminOpenMessageWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 功能描述: Wps无法打开文档，使用其他方式打开
        /// </summary>
        /// <param name="docPath"></param>
        /// <param name="fileName"></param>
        /// <param name="owner"></param>
        public void ShowMsg(string docPath, string fileName, Window owner)
        {
            // Off the UI thread, the call re-enters itself through the synchronous
            // Dispatcher.Invoke, and the return stops the body from running twice.
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    ShowMsg(docPath, fileName, owner);
                });
                return;
            }
            try
            {
                documentPath = docPath;
                lblSecondMessage.Text = fileName;
                // With an owner, the window centres on it and stays off the taskbar; without one,
                // it centres on screen and gets its own taskbar entry.
                if (owner != null)
                {
                    Owner = owner;
                    this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    this.ShowInTaskbar = false;
                }
                else
                {
                    this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    this.ShowInTaskbar = true;
                }
                // Show returns at once without waiting for a button.
                this.Show();
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the caller gets no error.
                LogUtil.Log.Error("UseAdminOpenMessageWindow ShowMsg Error: " + ex?.ToString());
            }
        }
        public event EventHandler<string> UseOtherWayOpenEvent;
        /// <summary>
        /// 打开wps官网
        /// </summary>
        public event EventHandler<string> OpenWpsSiteEvent;
        private void BtnOKClick(object sender, RoutedEventArgs e)
        {
            NetWorkUtil.OpenUrlAndSetForeground("https://www.wps.cn/", false);
            OpenWpsSiteEvent?.Invoke(this, documentPath);
        }
        private void BtnCloseClick(object sender, RoutedEventArgs e)
        {
            DocumentShowHelper.Instance.CloseDocument(documentPath);
            this.Close();
        }
        private void BtnOtherWayClick(object sender, RoutedEventArgs e)
        {
            // The window stays open after the event is raised.
            UseOtherWayOpenEvent?.Invoke(this, documentPath);
        }
    }
}
