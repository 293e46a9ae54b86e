/*
 * Hosts a window that lists content modules in two lists, mudulesView and nativeView, and swaps
 * the chosen module's content into one of several content hosts, keeping only one list selected at
 * a time. The constructor stores the parent handle and placement model and sizes the window from
 * static base sizes scaled to the parent width. Loaded closes other instances, initializes the
 * view model, attaches the window to its parent, registers it in GlobalConfig and schedules
 * InitSelectIndex to restore the last chosen module. Without a token, choosing from mudulesView
 * sends a login request over the pipe instead of showing content. On close, the chosen module name
 * is saved for the next window and the shared contents are released.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Com.Zenvelin.Cloud;
using Com.Zenvelin.Cloud.Event;
using Com.Zenvelin.Cloud.UIControl;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.VelriVan.Windows;
using Com.Zenvelin.Tools;
using Com.Zenvelin.Utils;
using log4net;
using System.Reflection;
using Com.Zenvelin.VelriVan.ViewModels;
using Com.Zenvelin.VelriVan.DataCenter;

namespace Com.Zenvelin.VelriVan.Windows
{
    /// <summary>
    /// ResourceWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ResourceWindow : Window
    {
        /// <summary>
        /// 记住最后选中标签
        /// </summary>
        private string lastSeletModule = string.Empty;
        /// <summary>
        /// 最后选择标签索引
        /// </summary>
        private int selectIndex = -1;
        /// <summary>
        /// 最后选择标签索引
        /// </summary>
        public int SelectIndex
        {
            get { return selectIndex; }
            set { selectIndex = value; }
        }
        /// <summary>
        /// Shared by every instance: NaN means no window has been built yet, so the first
        /// constructor captures its designed size here and later ones restore it. UpdateSize scales
        /// from these values, so they always stay the unscaled base.
        /// </summary>
        public static double FirstTimeWidth = double.NaN;
        public static double FirstTimeHeight = double.NaN;
        /// <summary>
        /// 主界面选中标签索引
        /// </summary>
        public int MainSelectIndex { get; set; }
        /// <summary>
        /// 是否从电子册打开的资料包
        /// </summary>
        public bool IsPPT { get; set; }
        /// <summary>
        /// 启动窗口句柄
        /// </summary>
        private IntPtr intPtrParent = IntPtr.Zero;
        /// <summary>
        /// 窗口显示方法
        /// </summary>
        private Com.Zenvelin.Cloud.Event.ParentHandleModel model;
        /// <summary>
        /// 主界面
        /// </summary>
        private MainWindow mainWindow;
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// uuid
        /// </summary>        
        private String uuidCloud;
        /// <summary>
        /// 是否可以关闭控件
        /// </summary>
        private Boolean canClose = false;

        /// <summary>
        /// Size is settled before the window is shown: the base size is captured or restored, then
        /// UpdateSize rescales it for the parent's width.
        /// </summary>
        public ResourceWindow(IntPtr parentHandle, Boolean isPPT, ParentHandleModel model, MainWindow window)
        {
            InitializeComponent();
            Constants.IsBoardOpend = true;
            this.model = model;
            this.intPtrParent = parentHandle;
            mainWindow = window;
            // Read once, so InitSelectIndex restores the name that the previous window's OnClosed
            // saved.
            lastSeletModule = GlobalProperty.Instance.LastSelectModule;
            InitEvents();

            if (double.IsNaN(FirstTimeWidth))
            {
                FirstTimeWidth = Width;
                FirstTimeHeight = Height;
            }
            else
            {
                Width = FirstTimeWidth;
                Height = FirstTimeHeight;
            }
            UpdateSize();
            ShowInTaskbar = false;
            // Tag keeps the isPPT argument and Uid the parent handle as decimal text.
            Tag = isPPT;
            Uid = ((int)parentHandle).ToString();
        }

        /// <summary>
        /// Only Loaded is attached here, because owner setup and placement need the window handle
        /// and measured size.
        /// </summary>
        private void InitEvents()
        {
            Loaded += ResourceWindow_Loaded;
        }

        private void ResourceWindow_Deactivated(object sender, EventArgs e)
        {
            // Focus goes back to the launching window whenever this one loses activation.
            NativeMethods.SetForegroundWindow(this.intPtrParent);
        }

        private void CloseWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The parent is brought forward first; Close then runs OnClosing with canClose as it
            // stands, so in screen mode this may hide rather than close.
            NativeMethods.SetForegroundWindow(this.intPtrParent);
            this.Close();
        }

        /// <summary>
        /// Without a token only nativeView is considered: the saved name is matched there, else the
        /// first entry is chosen. With a token, mudulesView is searched by name, then nativeView,
        /// and if neither matches a default cloud index is chosen.
        /// </summary>
        private void InitSelectIndex()
        {
            // NativeView_Selected is attached here rather than in InitEvents, so nativeView
            // selections only reach it after this has run.
            nativeView.SelectionChanged += NativeView_Selected;
            if (string.IsNullOrEmpty(GlobalProperty.Instance.Token))
            {
                if (!string.IsNullOrEmpty(lastSeletModule))
                {
                    object selectModule = null;
                    // The loop does not stop on a match, so with duplicate display names the last
                    // one is chosen; every item is assumed to be an IContentModule.
                    foreach (object item in nativeView.ItemsSource)
                    {
                        IContentModule module = item as IContentModule;
                        if (module.DisplayName.Equals(lastSeletModule))
                        {
                            selectModule = module;
                        }
                    }
                    if (selectModule != null)
                    {
                        nativeView.SelectedItem = selectModule;
                        return;
                    }
                }
                // Cloud modules lose their highlight before nativeView falls back to its first
                // entry.
                foreach (IContentModule m in viewModel.Modules)
                {
                    m.IsSelect = false;
                }
                nativeView.SelectedIndex = 0;
                return;
            }
            if (!Cloud.DataLayer.CloudIsLoaded)
            {
                // This default can still be replaced below when the saved name matches.
                mudulesView.SelectedIndex = 0;
            }
            if (!string.IsNullOrEmpty(lastSeletModule))
            {
                object selectModule = null;
                foreach (object item in mudulesView.ItemsSource)
                {
                    IContentModule module = item as IContentModule;
                    if (module.DisplayName.Equals(lastSeletModule))
                    {
                        selectModule = module;
                    }
                }
                if (selectModule != null)
                {
                    mudulesView.SelectedItem = selectModule;
                    return;
                }
                foreach (object item in nativeView.ItemsSource)
                {
                    IContentModule module = item as IContentModule;
                    if (module.DisplayName.Equals(lastSeletModule))
                    {
                        selectModule = module;
                    }
                }
                if (selectModule != null)
                {
                    nativeView.SelectedItem = selectModule;
                    return;
                }
            }

            // Example: IsCloudDataEmpty true selects index 1; any other value selects index 0.
            mudulesView.SelectedIndex = (GlobalProperty.Instance.UserInfo.IsCloudDataEmpty == true) ? 1 : 0;
        }

        /// <summary>
        /// Does nothing when there is no model or the parent size is empty, leaving the current
        /// size. Public so the window can be rescaled after the parent changes size.
        /// </summary>
        public void UpdateSize()
        {
            if (model == null)
            {
                return;
            }
            if (!model.ParentSize.IsEmpty)
            {
                // Example: base 1000×700 with a parent 3840 wide gives bfb 2, so the window
                // becomes 2000×1400; a parent 1920 wide keeps the base size.
                double bfb = model.ParentSize.Width / 1920;//所选桌面宽度与1920的比，
                this.Height = ResourceWindow.FirstTimeHeight * bfb;
                this.Width = ResourceWindow.FirstTimeWidth * bfb;
            }
        }

        /// <summary>
        /// 重写关闭控件
        /// </summary>
        public void Close(Boolean force)
        {
            // Setting the flag before Close makes OnClosing skip the hide-instead-of-close branch;
            // Loaded uses this to close other instances for real.
            canClose = force;
            this.Close();
        }
        /// <summary>
        /// 拖动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TopPanelMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    if (!string.IsNullOrEmpty(GlobalProperty.Instance.Token))
                    {
                        IContentModule tmpModule = mudulesView.SelectedItem as IContentModule;
                        if (tmpModule != null)
                        {
                            MyFileListControl tmp = tmpModule.Content as MyFileListControl;
                            if (tmp != null)
                            {
                                tmp.SetPopupHide(0);
                            }
                        }
                    }

                    this.DragMove();
                }
                if (e.LeftButton == MouseButtonState.Released)
                {
                    if (!string.IsNullOrEmpty(GlobalProperty.Instance.Token))
                    {
                        IContentModule tmpModule = mudulesView.SelectedItem as IContentModule;
                        if (tmpModule != null)
                        {
                            MyFileListControl tmp = tmpModule.Content as MyFileListControl;
                            if (tmp != null)
                            {
                                tmp.SetPopupHide(1);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Touch leaving the panel restores the popup the same way a mouse release does.
        /// </summary>
        private void StackPanel_TouchLeave(object sender, TouchEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(GlobalProperty.Instance.Token))
                {
                    IContentModule tmpModule = mudulesView.SelectedItem as IContentModule;
                    if (tmpModule != null)
                    {
                        MyFileListControl tmp = tmpModule.Content as MyFileListControl;
                        if (tmp != null)
                        {
                            tmp.SetPopupHide(1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Clears every cloud highlight first. A null selection returns at once, which is where the
        /// -1 resets set by this window end up.
        /// </summary>
        private void MudulesView_Selected(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                foreach (IContentModule m in viewModel.Modules)
                {
                    m.IsSelect = false;
                }

                if (mudulesView.SelectedItem == null)
                {
                    return;
                }
                (sender as UIElement).ReleaseMouseCapture();

                if (string.IsNullOrEmpty(GlobalProperty.Instance.Token))
                {
                    // The login box is scaled by Width/1060 and centered. Example: a 1060×700
                    // window gives a 573×411 box at Left+243.5, Top+144.5; at width 2120 the box
                    // is 1146×822.
                    double alfb = this.Width / 1060;
                    double tpweith = alfb * 573;
                    double tpheith = alfb * 411;
                    double Tpleft = Left + ((this.Width - tpweith) / 2.0);
                    double Topright = Top + ((this.Height - tpheith) / 2.0);
                    PipeInterfaces.Instances().SendResourceLogin((int)WindowUtil.GetWindowHandle(this), (int)intPtrParent, Tpleft, Topright, model.ParentSize.Width, model.ParentSize.Height);
                    // The index is kept in SelectIndex and the list is cleared, so the handler
                    // runs again and returns at the null check.
                    SelectIndex = mudulesView.SelectedIndex;
                    mudulesView.SelectedIndex = -1;
                    return;
                }
                IContentModule tmpModule = mudulesView.SelectedItem as IContentModule;
                tmpModule.IsSelect = true;
                // The other hosts are collapsed and the dispatcher is pumped so the collapse is
                // processed before the content is swapped in.
                if (tmpModule.DisplayName == "我的资源")
                {
                    ResetCloseTimer();

                    showContentMate.Visibility = Visibility.Collapsed;
                    showContentCourseware.Visibility = Visibility.Collapsed;
                    showContentNativeView.Visibility = Visibility.Collapsed;
                    DispatcherHelper.DoEvents();
                    // Content is swapped only when it differs, so returning to the same tab keeps
                    // its state; the content is removed from the main window first because one
                    // element can have only one parent.
                    if (showContent.Content != tmpModule.Content)
                    {
                        WaitingBox.CloseMsg(false);
                        WaitingBox.ShowTransparent(this, SR.GetString("In Loading"));
                        mainWindow.showContent.Content = null;
                        showContent.Content = tmpModule.Content;
                    }
                    showContent.Visibility = Visibility.Visible;
                }
                // Same pattern for the second fixed name: the content is taken from the main
                // window's courseware host first, with a waiting box shown around the swap.
                if (tmpModule.DisplayName == "资源库")
                {
                    ResetCloseTimer();
                    showContentMate.Visibility = Visibility.Collapsed;
                    showContentNativeView.Visibility = Visibility.Collapsed;
                    showContent.Visibility = Visibility.Collapsed;
                    DispatcherHelper.DoEvents();
                    if (showContentCourseware.Content != tmpModule.Content)
                    {
                        WaitingBox.ShowTransparent(this, SR.GetString("In Loading"));
                        mainWindow.showContentCourseware.Content = null;
                        showContentCourseware.Content = tmpModule.Content;
                        WaitingBox.CloseMsg(true);
                    }
                    showContentCourseware.Visibility = Visibility.Visible;
                }
                if (tmpModule.Name != null)
                {
                    GernerMethod.SendDotModel(DotOperaType.Click3001, tmpModule.Name);
                }
                // Clearing nativeView keeps the two lists exclusive; NativeView_Selected then only
                // clears native highlights and returns.
                nativeView.SelectedIndex = -1;
            }
            catch (Exception ex)
            {
                log.Error("ResourceWindow MudulesView_Selected:" + ex.ToString());
            }
        }

        /// <summary>
        /// Mirrors MudulesView_Selected for nativeView, but each native module is initialized on
        /// every selection instead of having its content kept.
        /// </summary>
        private void NativeView_Selected(object sender, SelectionChangedEventArgs e)
        {
            foreach (IContentModule m in viewModel.NativeModules)
            {
                m.IsSelect = false;
            }
            if (nativeView.SelectedItem == null)
            {
                return;
            }
            //通知Panel抓住的鼠标失效
            (sender as IInputElement).ReleaseMouseCapture();

            showContent.Visibility = Visibility.Collapsed;
            showContentMate.Visibility = Visibility.Collapsed;
            showContentCourseware.Visibility = Visibility.Collapsed;
            DispatcherHelper.DoEvents();
            IContentModule nativeModule = nativeView.SelectedItem as IContentModule;
            if (nativeModule == null)
            {
                return;
            }
            // When a cloud module is still selected, its file list is disposed before the native
            // content replaces it.
            var moduleCloud = mudulesView.SelectedItem as IContentModule as CloudModule;
            if (moduleCloud != null)
            {
                (moduleCloud.Content as MyFileListControl).Dispose();
            }
            nativeModule.IsSelect = true;
            showContentNativeView.Visibility = Visibility.Visible;
            WaitingBox.ShowTransparent(this, SR.GetString("In Loading"));
            // Init runs between showing and closing the waiting box, and the content is assigned
            // afterwards, so the host shows the initialized content.
            nativeModule.Init();
            WaitingBox.CloseMsg(true);
            showContentNativeView.Content = nativeModule.Content;
            GernerMethod.SendDotModel(DotOperaType.Click3001, nativeModule.Name);
            // This triggers MudulesView_Selected, which clears cloud highlights and returns on the
            // null selection.
            mudulesView.SelectedIndex = -1;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // In screen mode an unforced close is cancelled and the window is only hidden. The
            // pipe messages and the waiting-box cleanup below still run, so hiding also notifies
            // the other side.
            if (canClose == false)
            {
                if (GlobalConfig.IsScreen == true)
                {
                    e.Cancel = true;
                    Hide();
                }
            }

            base.OnClosing(e);
            PipeInterfaces.Instances().SendCloseResourceLoginWindow();
            //向ppt聚合发送关闭消息
            if (IsPPT == true)
            {
                // When opened from the presentation side, a close notice with fixed values is sent
                // to it.
                PipeInterfaces.Instances().SendWhiteCloseResource(false, 0, false, 0, 0, 1920, 1080, IsPPT);
            }
            WaitingBox.CloseMsg(true);
        }

        protected override void OnClosed(EventArgs e)
        {
            log.Debug("ResourceWindow OnClosed:");
            // Undoes the flags set when the window opened, so other code sees the board as closed.
            Constants.IsBoardOpend = false;
            ToolModules toolMoudles = GlobalConfig.GetParams("ToolModules") as ToolModules;
            if (toolMoudles.ContentModules.Find(x => x.ID == "a2872575-fd52-485d-83a2-e1118bef7ef6") is CloudModule)
            {
                CloudModule.SetGlobalIsBoardOpen(false, false);//板书工具关闭，设置资源云状态
            }

            // The GlobalConfig registration made in Loaded is removed.
            GlobalConfig.SetParams("ResourceWindow", null);

            // The chosen display name is saved for the next window; nativeView is checked second,
            // so its name wins if both lists have a selection.
            if (mudulesView.SelectedIndex != -1)
            {
                IContentModule tmpModule = mudulesView.SelectedItem as IContentModule;
                GlobalProperty.Instance.LastSelectModule = tmpModule.DisplayName;
            }
            if (nativeView.SelectedIndex != -1)
            {
                IContentModule tmpModule = nativeView.SelectedItem as IContentModule;
                GlobalProperty.Instance.LastSelectModule = tmpModule.DisplayName;
            }
            // The shared module contents are let go, so the main window or the next resource
            // window can host them again.
            showContent.Content = null;
            showContentCourseware.Content = null;
            //非Screen板书时，刷新右上角内容
            if (GlobalConfig.IsScreen == false)
            {
                // Outside screen mode the main window redraws the tab given in MainSelectIndex,
                // which is then reset to -1.
                mainWindow.RefleshContent(MainSelectIndex);
                MainSelectIndex = -1;
            }
            viewModel.UnInit();
            base.OnClosed(e);
        }

        private void ResourceWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ResetCloseTimer();
                //重新加载
                foreach (Window window in Application.Current.Windows)
                {
                    // Other instances are closed with force, so screen mode cannot merely hide
                    // them and leave two windows.
                    if (window is ResourceWindow && window != this)
                    {
                        (window as ResourceWindow).Close(true);
                    }
                }
                // The view model is filled before InitSelectIndex runs, since the selection logic
                // walks its module lists.
                viewModel.Init();

                Constants.IsBoardOpend = true;

                WindowUtil.SetOwnerHandle(this, intPtrParent);
                // The native handle exists only once the window is loaded, so owner setup and
                // Alt+Tab hiding happen here.
                WindowUtil.HideOnAltTab(((HwndSource)PresentationSource.FromVisual(this)).Handle);//使用alt tab 不显示
                ///判断资源云模块是否已经加载
                ToolModules toolMoudles = GlobalConfig.GetParams("ToolModules") as ToolModules;
                if (toolMoudles.ContentModules.Find(x => x.ID == "a2872575-fd52-485d-83a2-e1118bef7ef6") is CloudModule)
                {
                    CloudModule.SetGlobalIsBoardOpen(true, IsPPT);//板书工具打开，设置资源云状态
                }
                GlobalConfig.SetParams("ResourceWindow", this);
                // InitSelectIndex is handed to BasicUtil.SetDispatcherTimer instead of being
                // called directly.
                BasicUtil.SetDispatcherTimer(InitSelectIndex, 10, true);
                log.InfoFormat("ActualHeight {0} , mainPanel.ActualHeight :{1} , DpiUtil.ScalSize.Height {2}", this.ActualHeight, mainPanel.ActualHeight, DpiUtil.ScalSize.Height);
                // The bottom edge is set near model.Point.Y, shifted by 15 per 700 of height.
                // Example: ActualHeight 700 and Point.Y 1000 give Top 315; ActualHeight 1400 and
                // Point.Y 1500 give Top 130.
                Top = model.Point.Y - (this.ActualHeight) + (15 * (this.ActualHeight / 700));
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("ResourceWindow_Loaded", ex);
            }
        }

        private void ResetCloseTimer()
        {
        }
        /// <summary>
        /// 处理鼠标按下事件--与登录窗口思路一致
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ResourceWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press while no user is signed in tells the pipe to close the login window.
            if (GlobalProperty.Instance.UserInfo.IsEmpty())
            {
                PipeInterfaces.Instances().SendCloseResourceLoginWindow();
            }
        }
        /// <summary>
        /// 资源云是否显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Showing the host starts a new session id and sends it; hiding sends the same id, so
            // both records share it. A hide before any show is skipped.
            if (Convert.ToBoolean(e.NewValue))
            {
                log.Debug("ShowContent_IsVisibleChanged:true");
                uuidCloud = Guid.NewGuid().ToString("N");
                GernerMethod.SendDotModel(DotOperaType.Session3123, uuidCloud);
            }
            else
            {
                if (string.IsNullOrEmpty(uuidCloud))
                {
                    return;
                }
                GernerMethod.SendDotModel(DotOperaType.Session3123, uuidCloud);
            }
        }
    }
}
