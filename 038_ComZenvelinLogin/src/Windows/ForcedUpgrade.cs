/*
 * Shows a forced version of the upgrade prompt: both dismiss buttons are hidden, so the update
 * action is the only way forward. It reuses the static myBox slot inherited from UpgradeWindow,
 * creating the window once and moving calls from other threads onto the UI dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.Login.Tasks.VersionTask;
using log4net;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// 强制升级窗口.xaml 的交互逻辑
    /// </summary>
    class ForcedUpgrade : UpgradeWindow
    {
        public ForcedUpgrade()
        {
            btnCancel.Visibility = Visibility.Collapsed;
            btnClose.Visibility = Visibility.Collapsed;
        }
        // 创建新实例
        public ForcedUpgrade(AppVersion msg) : this()
        {
            versionInfo = msg;
        }
        public static new void Show(Window owner, AppVersion info)
        {
            if (null == Application.Current)
            {
                return;
            }

            //不同线程进来设置主线程
            if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Show(owner, info);
                }));
                return;
            }

            // myBox is shared with UpgradeWindow, so if an ordinary upgrade window is already held
            // there, that window is shown instead of a new forced one.
            if (myBox == null)
            {
                myBox = new ForcedUpgrade(info);
                myBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            myBox.Owner = owner;
            myBox.Show();
        }
    }
}
