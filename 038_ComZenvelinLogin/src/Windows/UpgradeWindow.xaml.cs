/*
 * Shows an optional upgrade prompt with the target version and one list row per remark line. One
 * window at a time is kept in the static myBox slot, which Show fills on the UI thread and the
 * close paths clear. Cancel records a postponement in the config, while update-now starts the
 * update and shuts the owner down. On load the window is placed according to configuration and
 * closes any open AboutWindowd, which does the same to this window, so the last one opened stays.
 */
using log4net;
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// UpgradeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpgradeWindow : Window
    {
        /// <summary>
        /// Shared with ForcedUpgrade and cleared by CloseClick and window_Closing, so the next Show
        /// creates a fresh window.
        /// </summary>
        protected static Window myBox;
        protected DataModel.AppVersion versionInfo;
        private readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        public UpgradeWindow()
        {
            InitializeComponent();
            this.Loaded += Window_Loaded;
            Com.Zenvelin.Utils.ScreenUtil.UpdateWindowSize(this);
        }
        public UpgradeWindow(DataModel.AppVersion msg) : this()
        {
            versionInfo = msg;
            this.tbNewVersion.Text = "可更新至 V" + msg.Version;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (!string.IsNullOrEmpty(msg.Remark))
            {
                // Each line becomes one row bound through its Remark property, e.g. "a\nb" gives
                // rows "a" and "b"; a trailing newline adds an empty row.
                var lstInfo = msg.Remark.Split('\n');
                var source = new ObservableCollection<object>();
                foreach (var i in lstInfo)
                {
                    source.Add(new { Remark = i });
                }
                listUpdate.ItemsSource = source;
            }
            else
            {
                log.Info("UpgradeWindowInfo: 传过来的AppVersion.Remark为空，只能自己编一个了");
                // Without remarks, the list gets a single default row instead of staying empty.
                var source = new ObservableCollection<object>(){
                    new { Remark ="提升了软件的稳定性"}
                };
                listUpdate.ItemsSource = source;
            }
        }
        public static bool GetWindowIsVisible()
        {
            if (myBox == null) return false;
            return myBox.IsVisible;
        }

        public static void Show(Window owner, DataModel.AppVersion info, int handle = 0)
        {
            if (Application.Current == null) return;
            if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    UpgradeWindow.Show(owner, info, handle);
                }));
                return;
            }

            // An existing window is reused as it is, so the info passed on later calls does not
            // change its content.
            if (myBox == null)
            {
                myBox = new UpgradeWindow(info);
            }
            myBox.Owner = owner;
            myBox.Show();
            // A non-zero handle makes that native window the owner, then brings this window and
            // the handle's window forward.
            if (handle != 0)
            {
                Com.Zenvelin.Utils.WindowUtil.SetOwnerHandle(Com.Zenvelin.Utils.WindowUtil.GetWindowHandle(myBox), (IntPtr)handle);
                myBox.Activate();
                Com.Zenvelin.Utils.NativeMethods.SetForegroundWindow((IntPtr)handle);
            }
        }
        #region 关闭、升级按钮
        private void CloseClick(object sender, RoutedEventArgs e)
        {
            // Cancel and close both route here; only cancel stores the current time, under a key
            // such as LaterUpdate2.1.0 for version 2.1.0.
            if ((sender as Button).Name == this.btnCancel.Name)
            {
                Constant.GlobalConfig.UpdateConfig("LaterUpdate" + versionInfo.Version, DateTime.Now.ToString());
            }
            myBox = null;
            this.Close();
        }

        private void UpdateNowClick(object sender, RoutedEventArgs e)
        {
            // The prompt closes before the update starts, and the owner is closed last, after exit
            // has been sent over the named pipe.
            log.Info("准备升级：" + versionInfo.FullName);
            this.Close();
            Tasks.VersionCheckTask.Instance().StartUpdate(true,false);
            NamedPipe.PipeInterfaces.Instances().SendExit();
            if (this.Owner != null)
                this.Owner.Close();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Constant.UpdateWindowStartLocation startLocation = Constant.Constants.StartUpdateWindowStartLocation;
            switch (startLocation)
            {
                case Constant.UpdateWindowStartLocation.右下角:
                    {
                        // Example: a work area 1040 high and a window 300 high give Top = 1040 -
                        // 300 - 23 = 717.
                        Top = SystemParameters.WorkArea.Height - ActualHeight - 23;
                        Left = SystemParameters.WorkArea.Width - ActualWidth;
                        break;
                    }
                case Constant.UpdateWindowStartLocation.右上角:
                    {
                        Left = SystemParameters.WorkArea.Width - ActualWidth;
                        Top = SystemParameters.WorkArea.Top;
                        break;
                    }
                case Constant.UpdateWindowStartLocation.不修改原坐标:
                    {
                        break;
                    }
                default:
                    break;
            }

            foreach (Window win in Application.Current.Windows)
            {
                if (win is AboutWindowd)
                {
                    win.Close();
                    break;
                }
            }
            this.Activate();
        }
        #endregion

        private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            myBox = null;
        }
    }
}
