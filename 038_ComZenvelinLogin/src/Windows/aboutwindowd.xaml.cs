/*
 * Shows an about window whose content binds to an IVersionTask and whose main button drives that
 * task's download and update. One instance lives in the static myBox slot; Show creates it on the
 * UI thread, raises it to the front and starts a version check on every call. On load it
 * repositions itself, closes any UpgradeWindow and subscribes to network-change events so a check
 * reruns when the network recovers. OnClosed removes that subscription and clears the slot.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Event;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.Login.Tasks.VersionTask;
using Com.Zenvelin.Login.Utils;
using Com.Zenvelin.Utils;
using EventCore;
using log4net;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// AboutWindowd.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWindowd : Window
    {
        #region 变量

        // 创建日志记录器
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected static AboutWindowd myBox = null;

        /// <summary>
        /// Also set as the DataContext, so the XAML binds to the task's state.
        /// </summary>
        protected IVersionTask versionInfo = null;

        /// <summary>
        /// Created on first use by the loading animation, then only stopped and restarted.
        /// </summary>
        private System.Timers.Timer timer;

        #endregion 变量

        #region 构造器

        public AboutWindowd()
        {
            InitializeComponent();
            this.Loaded += Window_Loaded;
            ScreenUtil.UpdateWindowSize(this);
        }


        // 创建新实例
        public AboutWindowd(IVersionTask msg) : this()
        {
            versionInfo = msg;
            tbVersion.Text = Constants.ShowProductVersion;
            this.DataContext = msg;
        }

        #endregion 构造器

        #region 功能

        public static bool GetWindowIsVisible()
        {
            if (null == myBox)
            {
                return false;
            }
            return myBox.IsVisible;
        }

        // 显示
        public static void Show(Window owner, IVersionTask iTask, int handle=0)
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
                    Show(owner, iTask, handle);
                }));
                return;
            }


            // An existing window keeps the task it was built with; iTask from later calls is
            // ignored.
            if (myBox == null)
            {
                myBox = new AboutWindowd(iTask);
                myBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // Topmost is set around Show and then cleared, which lifts the window above others
            // once without pinning it; WindowState Normal restores it if minimised.
            myBox.Topmost = true;
            myBox.WindowState = WindowState.Normal;
            myBox.Owner = owner;
            myBox.Show();
            // Runs on each Show, including for a window that was already open.
            myBox.versionInfo.CheckVersion();
            myBox.Topmost = false;
            
            // A non-zero handle sets that native window as owner and brings it to the foreground
            // after this one is activated.
            if (handle != 0)
            {
                WindowUtil.SetOwnerHandle(WindowUtil.GetWindowHandle(myBox), (IntPtr)handle);

                myBox.Activate();
                NativeMethods.SetForegroundWindow((IntPtr)handle);
            }
        }
        //关闭
        public static void CloseWindow()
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
                    CloseWindow();
                }));
                return;
            }


            if (myBox != null)
            {
                myBox.Close();
                myBox = null;
            }
        }
        //关闭
        private void CloseClick(object sender, RoutedEventArgs e)
        {
            myBox = null;
            this.Close();
        }

        private void UpdateNowClick(object sender, RoutedEventArgs e)
        {
            // Checks run in priority order: a finished download installs, an active one is
            // stopped, and otherwise an available version starts downloading. If none of these
            // apply, the click does nothing.
            if (versionInfo.HasDownloaded)
            {
                VersionCheckTask.Instance().StartUpdate(true, false);
            }
            else if (versionInfo.InDownLoading)
            {
                versionInfo.StopDownLoad();
            }
            else if (versionInfo.HasNewVersion)
            {
                versionInfo.StartDownLoad();
            }
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AboutWindowStartLocation aboutWindowStartLocation = Constants.AboutWindowStartLocation;
            // Only BottomRight moves the window; other values keep the startup location.
            if (aboutWindowStartLocation != AboutWindowStartLocation.Default)
            {
                if (aboutWindowStartLocation == AboutWindowStartLocation.BottomRight)
                {
                    // 显示在右下角
                    this.Left = SystemParameters.WorkArea.Width - this.ActualWidth;
                    this.Top = SystemParameters.WorkArea.Height - this.ActualHeight;
                }
            }

            this.Activate();

            /**如果版本升级窗口已经弹出则关闭版本升级窗口**/
            foreach (Window window in Application.Current.Windows)
            {
                // Only the first UpgradeWindow found is closed; UpgradeWindow's own Loaded closes
                // this window the same way.
                if (window is UpgradeWindow)
                {
                    window.Close();
                    break;
                }
            }
            /**如果版本升级窗口已经弹出则关闭版本升级窗口**/

            //重试网络事件绑定
            EventBus.GetInstance().Register<NetChangedEventData>(NetChangedHandle);
        }

        /// <summary>
        /// Unregistering the handler added in Window_Loaded stops a closed window from reacting to
        /// network events.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // 取消注册
            EventBus.GetInstance().UnRegister<NetChangedEventData>(NetChangedHandle);

            base.OnClosed(e);
            myBox = null;
        }
        //#65785
        //加载过程中……事件处理
        private void BtnOpera1IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue arrives boxed, so Equals compares it to true rather than casting.
            if (Equals(e.NewValue, true))
            {
                if (timer == null)
                {
                    // System.Timers.Timer ticks on a pool thread, so each tick moves to the
                    // dispatcher before turning the spinner 2 degrees.
                    timer = BasicUtil.SetTimers(() =>
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            tbLoadingRt.Angle += 2;
                        }));
                    }, 10, true);
                }
                timer.Start();
            }
            else
            {
                if (timer != null)
                {
                    // The timer is kept so the next show restarts it instead of creating another.
                    timer.Stop();
                }
            }
        }

        //#65785
        //重试事件
        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            versionInfo.CheckVersion();
        }
        //版本修复
        private void btnRestart_Click(object sender, RoutedEventArgs e)
        {
            UtilsTools.RestartAllByLastedVersion(this);
        }
        //#65785
        //网络监听事件
        private void NetChangedHandle(object sender, IEventData eventData)
        {
            NetChangedEventData netChanged = eventData as NetChangedEventData;
            if (netChanged != null)
            {
                // Only a successful network state triggers a new check; errors and other event
                // types are ignored.
                if (netChanged.IsError == false)
                {//真好了
                    versionInfo.CheckVersion();
                }
            }
        }
        #endregion 功能
    }
}
