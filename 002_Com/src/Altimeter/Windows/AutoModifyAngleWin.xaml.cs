/*
 * Provides a test-only helper window that is created lazily as a single shared instance. Its
 * methods log timestamped messages to it, show it, and read an integer setting from its text box.
 * Every UI access goes through the dispatcher, so callers on any thread can use it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Com.Zenvelin.AppInteraction.Dictionaries;

namespace Altimeter.Windows
{
    /// <summary>
    /// AutoModifyAngleWin.xaml 的交互逻辑
    /// </summary>
    public partial class AutoModifyAngleWin : Window
    {
        /// <summary>
        /// Private, so instances are created only by the TestWin getter.
        /// </summary>
        private AutoModifyAngleWin()
        {
            InitializeComponent();
        }

        private static AutoModifyAngleWin testWin;
        public static AutoModifyAngleWin TestWin
        {
            get
            {
                // The window is built on the application's UI thread because a WPF window belongs
                // to the thread that creates it, and Invoke returns only after the instance
                // exists.
                Application.Current.Dispatcher.Invoke(() =>
                 {
                     if (testWin == null)
                     {
                         testWin = new AutoModifyAngleWin();
                     }
                 });

                return testWin;
            }
            set => testWin = value;
        }

        public void ShowWin()
        {
            this.Dispatcher.Invoke(() =>
            {
                // Does nothing unless the test flag is on.
                if (!Com.Zenvelin.Constant.Constants.IsTest)
                {
                    return;
                }
                if (TestWin != null)
                {
                    TestWin.Close();
                    // Because the backing field is now null, reading TestWin on the next line
                    // makes the getter build a fresh window, so Show runs on a new instance rather
                    // than on the closed one.
                    TestWin = null;
                }
                TestWin.Show();
            });
        }

        public void AddLogText(string msg)
        {
            if (!Com.Zenvelin.Constant.Constants.IsTest)
            {
                return;
            }
            this.Dispatcher.Invoke(() =>
            {
                // Messages that arrive while the window is hidden are dropped, not buffered.
                if (Visibility != Visibility.Visible)
                {
                    return;
                }
                // A message "ok" logged at 14:03:07.512 becomes "14:03:07 512:ok " followed by a
                // line break.
                string content = DateTime.Now.ToString("HH:mm:ss fff") + ":" + msg + " \r\n";
                txtLog.Text += content;
            });
        }

        public int GetSettingValue()
        {
            // Starts from the global setting and replaces it only when the box text parses as an
            // int: "15" returns 15, while "" or "abc" returns the global value. Invoke is
            // synchronous, so the override is applied before the return.
            int settingValue = GlobalProperty.Instance.SettingValue;

            this.Dispatcher.Invoke(() =>
            {
                int parsedValue;
                if (int.TryParse(txtSetValue.Text, out parsedValue))
                {
                    settingValue = parsedValue;
                }
            });

            return settingValue;

        }

    }
}
