/*
 * Shows a single reusable message box. Show switches to the UI thread, creates the window once and
 * overwrites its text on every call, and the static slot is cleared when the window closes so the
 * next call builds a new one.
 */
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.Utils;
using EventCore;
using Com.Zenvelin.Event;
using Com.Zenvelin.Login.Utils;
using System.Threading;
using System.Security.Cryptography;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// 使用Windows窗体的消息提示框.xaml 的交互逻辑
    /// </summary>
    public partial class InfoMsgWindow : Window
    {
        private static Window myBox = null;

        public InfoMsgWindow()
        {
            InitializeComponent();
        }

        public InfoMsgWindow(string msg) : this()
        {
            this.txMsg.Text = msg;
        }

        public static void Show(Window owner, string msg)
        {
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Show(owner, msg);
                }));
                return;
            }

            if (myBox == null)
            {
                myBox = new InfoMsgWindow(msg);
                myBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // The sender check stops an older window's Closed event from clearing a newer
                // window already stored in the slot.
                myBox.Closed += (s, e) => { if (myBox == s) myBox = null; };
            }
            // When a window already exists, its owner and text are replaced, so only the latest
            // message is visible.
            myBox.Owner = owner;
            (myBox as InfoMsgWindow).txMsg.Text = msg;
            myBox.Show();
        }

        //#65785
        //关闭
        private void CloseClick(object sender, RoutedEventArgs e)
        {
            myBox = null;
            this.Close();
        }
    }
}
