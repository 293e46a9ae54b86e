/*
 * Implements the main shell window's behaviour: module switching through the mudulesView list,
 * window chrome and dragging, the user popup with name editing, storage and school entries, and
 * scaling when the monitor DPI changes. Loading runs viewModel.Init, picks the start module,
 * registers the window in GlobalConfig and hooks window messages so WM_DPICHANGED reaches
 * OnDpiChanged. Selecting a module shows its content in one of three hosts (showContent,
 * showContentCourseware, showContentMate) and hides the other two. The isPCPPTCloseCloud flag lets
 * RefleshContent reselect a module while the window is inactive. Settings, update, about, logout
 * and user-name changes are sent to another process through PipeInterfaces.
 */
using Com.Zenvelin.Cloud.UIControl;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.VelriVan.Properties;
using Com.Zenvelin.VelriVan.ViewModels;
using Com.Zenvelin.VelriVan.WebInteraction;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.Utils;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Umu.Chat.PluginCore;
using EventCore;

namespace Com.Zenvelin.VelriVan
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Id of the current showing of showContent; the show and hide reports in
        /// ShowContent_IsVisibleChanged both send it, so they can be paired.
        /// </summary>
        string uuidCloud = string.Empty;

        /// <summary>
        /// PCPPT打开时关闭云课件的标识
        /// </summary>
        private bool isPCPPTCloseCloud = false;
        /// <summary>
        /// True only while OnDpiChanged resizes the window, so MainWindow_SizeChanged leaves
        /// mainPanel alone during that resize.
        /// </summary>
        private bool isChangedDpi = false;
        public MainWindow()
        {
            InitializeComponent();
            InitEvents();

            // Capping the size to the work area, which excludes the taskbar, keeps a maximized
            // borderless window from covering it.
            this.MaxWidth = SystemParameters.WorkArea.Width;
            this.MaxHeight = SystemParameters.WorkArea.Height;
        }

        private void InitEvents()
        {
            this.SizeChanged += new System.Windows.SizeChangedEventHandler(this.MainWindow_SizeChanged);
            this.Loaded += new RoutedEventHandler(MainWindow_Loaded);
            this.IsVisibleChanged += MainWindow_IsVisibleChanged;
            this.KeyDown += new KeyEventHandler(MainWindow_KeyDown);
            this.Activated += new EventHandler(MainWindow_Activated);
            viewBox.Loaded += new RoutedEventHandler(this.ViewBox_Loaded);
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            // Only when GlobalConfig.IsScreen is false and the board is open does activation raise
            // the board trigger, and it is raised asynchronously through the event bus.
            if(GlobalConfig.IsScreen == false && Constants.IsBoardOpend)
            {
                var data = new ModuleEventData((long)PluginTriggerType.TM_ID_BOARD_FORCE_STOP_COLLECT_MODE, "{ Handle:{ value:0},Type:1}");
                EventBus.GetInstance().AsycTriggerId(data);
            }
            
        }
        /// <summary>
        /// 当前模块键盘按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Key presses go on only when the selected module's content is a MyFileListControl;
            // any other module ignores them here.
            var module = mudulesView.SelectedItem as IContentModule;
            if (module != null)
            {
                var fileListControl = module.Content as MyFileListControl;
                if (fileListControl != null)
                {
                    fileListControl.UserControl_PreviewKeyDown(sender, e);
                }
            }
        }

        private void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            StringExtension.WriteToConsoleLine($"MainWindow_IsVisibleChanged:{e.NewValue}");
        }

        protected override void OnStateChanged(EventArgs e)
        {
            StringExtension.WriteToConsoleLine(e);
            base.OnStateChanged(e);
            // Maximized removes the 10 px outer border and rounded corners so the content fills
            // the screen; any other state restores the 10 px border, an 8 px main corner radius
            // and rounding on the toolbar's left side only.
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                mainPanel.Margin = new Thickness(0);
                mainBorder.CornerRadius = new CornerRadius(0);
                toolBorder.CornerRadius = new CornerRadius(0);
                this.BorderThickness = new Thickness(0);
            }
            else
            {
                mainPanel.Margin = new Thickness(0);
                mainBorder.CornerRadius = new CornerRadius(8);
                toolBorder.CornerRadius = new CornerRadius(10, 0, 0, 10);
                this.BorderThickness = new Thickness(10);
            }
        }
        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param name="sender">无用</param>
        /// <param name="e">无用</param>
        private void CloseWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 最大化窗体
        /// </summary>
        /// <param name="sender">无用</param>
        /// <param name="e">无用</param>
        private void MaxWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
                this.WindowState = WindowState.Normal;
            else
                this.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// 最小化窗体
        /// </summary>
        /// <param name="sender">无用</param>
        /// <param name="e">无用</param>
        private void MinWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }
        /// <summary>
        /// 拖动窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TopPanelMouseMove(object sender, MouseEventArgs e)
        {
            // Dragging starts only when the press began on a Panel, so buttons and other controls
            // in the top bar keep their own mouse handling.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!(e.OriginalSource is Panel) && !(e.OriginalSource is StackPanel))
                {
                    return;
                }
                // Before the drag the selected module's popups are hidden with argument 0; the
                // Courseware module's FileListContent is reached by reflection, matched on its
                // full type name, and its SetPopupHide is called the same way.
                var module = mudulesView.SelectedItem as IContentModule;
                if (module != null && module.IsInit)
                {
                    var fileListControl = module.Content as MyFileListControl;
                    if (fileListControl != null)
                    {
                        fileListControl.SetPopupHide(0);
                    }
                    if (module.Name == "Courseware")
                    {
                        var contentType = module.Content.GetType();
                        if (contentType.FullName.Equals("Com.Zenvelin.Courseware.UIContent.FileListContent"))
                         {
                            contentType.GetMethod("SetPopupHide").Invoke(module.Content, new object[] {0});
                         }
                    }
                }
                // DragMove does not return until the left button is released, so the Released
                // branch below can run in the same event once the drag is over.
                this.DragMove();
            }
            // After release the same popups are restored with argument 1, mirroring the hide step
            // above.
            if (e.LeftButton == MouseButtonState.Released)
            {
                var module = mudulesView.SelectedItem as IContentModule;
                if (module != null && module.IsInit)
                {
                    var fileListControl = module.Content as MyFileListControl;
                    if (fileListControl != null)
                    {
                        fileListControl.SetPopupHide(1);
                    }
                    if (module.Name == "Courseware")
                    {
                        var contentType = module.Content.GetType();
                        if (contentType.FullName.Equals("Com.Zenvelin.Courseware.UIContent.FileListContent"))
                        {
                            contentType.GetMethod("SetPopupHide").Invoke(module.Content, new object[] {1});
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A touch leaving the panel restores the popups with argument 1, as a mouse release does
        /// in TopPanelMouseMove.
        /// </summary>
        private void StackPanel_TouchLeave(object sender, TouchEventArgs e)
        {
            var module = mudulesView.SelectedItem as IContentModule;
            if (module != null && module.IsInit)
            {
                var fileListControl = module.Content as MyFileListControl;
                if (fileListControl != null)
                {
                    fileListControl.SetPopupHide(1);
                }
                if (module.Name == "Courseware")
                {
                    var contentType = module.Content.GetType();
                    if (contentType.FullName.Equals("Com.Zenvelin.Courseware.UIContent.FileListContent"))
                    {
                        contentType.GetMethod("SetPopupHide").Invoke(module.Content, new object[] { 1 });
                    }
                }
            }
        }

        /// <summary>
        /// 模块切换
        /// </summary>
        /// <param name="sender">触发切换项</param>
        /// <param name="e">切换事件参数</param>
        private void ListView_Selected(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes are ignored while the window is inactive unless RefleshContent set
            // isPCPPTCloseCloud; the flag serves one selection and is cleared at once.
            if (!this.IsActive && !this.isPCPPTCloseCloud)
                return;

            this.isPCPPTCloseCloud = false;

            foreach (var model in viewModel.Modules)
            {
                model.IsSelect = false;
            }
            // A null selection, as when RefleshContent sets index -1, empties showContent and
            // showContentCourseware and stops there.
            if (mudulesView.SelectedItem == null)
            {
                showContent.Content = null;
                showContentCourseware.Content = null;
                return;
            }
            var addItem = e.AddedItems[0];
            var moduleView = addItem as IContentModule;
            moduleView.IsSelect = true;

            // Each of the three display names has its own host: the other hosts are collapsed
            // first and DoEvents lets that render before new content is assigned behind a loading
            // box.
            if (moduleView.DisplayName == "我的资源")
            {
                showContentMate.Visibility = Visibility.Collapsed;
                showContentCourseware.Visibility = Visibility.Collapsed;
                DispatcherHelper.DoEvents();
                // Content is reassigned only when it differs, so returning to the same module
                // keeps its existing view and shows no loading box.
                if (showContent.Content == null || showContent.Content != moduleView.Content)
                {
                    WaitingBox.ShowTransparent(this as FrameworkElement, SR.GetString("In Loading"));
                    showContent.Content = moduleView.Content;
                    WaitingBox.CloseMsg(true);
                }
                
                showContent.Visibility = Visibility.Visible;
            }
            if (moduleView.DisplayName == "资源库")
            {
                showContent.Visibility = Visibility.Collapsed;
                showContentMate.Visibility = Visibility.Collapsed;
                DispatcherHelper.DoEvents();
                if (showContentCourseware.Content != moduleView.Content)
                {
                    WaitingBox.ShowTransparent(this as FrameworkElement, SR.GetString("In Loading"));
                    showContentCourseware.Content = moduleView.Content;
                    WaitingBox.CloseMsg(true);
                }
                showContentCourseware.Visibility = Visibility.Visible;
            }

            // The third module's host gets its content without a loading box.
            if (moduleView.DisplayName == "白板")
            {
                showContentCourseware.Visibility = Visibility.Collapsed;
                showContent.Visibility = Visibility.Collapsed;
                DispatcherHelper.DoEvents();

                if (showContentMate.Content != moduleView.Content)
                {
                    showContentMate.Content = moduleView.Content;
                }
                showContentMate.Visibility = Visibility.Visible;
            }
            (sender as FrameworkElement).ReleaseMouseCapture();

            // A module change is reported only for modules that have a Name.
            if (moduleView.Name != null)
            {
                GernerMethod.SendDotModel(DotOperaType.MODULE_CHANGED, moduleView.Name);
            }
        }

        /// <summary>
        /// 模块刷新
        /// </summary>
        /// <param name="index">刷新标签位置</param>
        public void RefleshContent(int index = -1)
        {
            // The default -1 means no refresh and returns without changing the selection.
            if (index == -1)
            {
                return;
            }
            // Setting index -1 makes ListView_Selected clear the hosts, and that call resets
            // isPCPPTCloseCloud to false.
            this.isPCPPTCloseCloud = true;
            this.mudulesView.SelectedIndex = -1;

            //Delay100ms解决PCPPT打开云课件后关闭软件云课件无法点击
            Task.Delay(100).ContinueWith((t =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    // The flag is set again because the -1 step cleared it; without it the
                    // reselection would be dropped while the window is inactive. Dispatcher.Invoke
                    // brings the change back to the UI thread from the delay continuation.
                    this.isPCPPTCloseCloud = true;
                    this.mudulesView.SelectedIndex = index;
                });
            }));
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Tag set to true marks that closing has started, for code that reads the window's
            // Tag.
            this.Tag = true;
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // The view model is uninitialised and the registration made in MainWindow_Loaded is
            // removed, so the shared "MainWindow" entry no longer points at a closed window.
            this.viewModel.UnInit();
            base.OnClosed(e);
            GlobalConfig.SetParams("MainWindow", null);
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.IsLoaded)
            {
                Console.WriteLine("MainWindow_SizeChanged Begin");
                // The first layout pass, with a previous size of zero, and the resize done by
                // OnDpiChanged are skipped; otherwise mainPanel follows the viewBox's actual size.
                if (e.PreviousSize.Width == 0 || e.PreviousSize.Height == 0)
                    return;
                if (isChangedDpi)
                    return;
                mainPanel.Width = viewBox.ActualWidth;
                mainPanel.Height = viewBox.ActualHeight;
            }
        }


        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // viewModel.Init runs before SetMudulesViewIndex so the modules exist when an
                // index is selected.
                this.viewModel.Init();
                SetMudulesViewIndex();
                GlobalConfig.SetParams("MainWindow", this);

                // The head image is fetched only for a user with no name and a non-empty head URL;
                // the download is synchronous, and a null result from a failed fetch is passed to
                // both head controls.
                if (!GlobalProperty.Instance.UserInfo.HasName && !string.IsNullOrEmpty(GlobalProperty.Instance.UserInfo.HeadUrl))
                {
                    byte[] headContent = GetImageFromResponse(GlobalProperty.Instance.UserInfo.HeadUrl);
                    showHead.SetUserHead(headContent);
                    showHead2.SetUserHead(headContent);
                }
                // The hook sends window messages to WndProc; the starting DPI is read at the
                // window's centre, so OnDpiChanged has a previous value to compare against.
                var source = PresentationSource.FromVisual(this) as HwndSource; //获取窗口句柄
                source.AddHook(WndProc);
                var point = this.PointToScreen(new Point(this.ActualWidth / 2, this.ActualHeight / 2));
                deviceDpi = NativeMethods.GetPointDpi(new System.Drawing.Point((int)point.X, (int)point.Y));
            }
            catch(Exception ex)
            {
                LogUtil.Log.Error("MainWindow_Loaded", ex);
            }
        }

        private void ViewBox_Loaded(object sender, RoutedEventArgs e)
        {
            // mainPanel takes the viewBox's size on first load, when MainWindow_SizeChanged still
            // skips because the previous size is zero.
            mainPanel.Width = viewBox.ActualWidth;
            mainPanel.Height = viewBox.ActualHeight;
        }

        #region 记录屏幕Dpi

        /// <summary>
        /// DPI of the monitor the window is on; -1 until MainWindow_Loaded reads it, then replaced
        /// on each DPI change.
        /// </summary>
        private int deviceDpi = -1;

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch ((Messages)msg)
            {
                // Only WM_DPICHANGED is acted on, and handled is left unchanged so default
                // processing still runs.
                case Messages.WM_DPICHANGED:
                    OnDpiChanged();
                    break;
                default:
                    break;
            }
            //处理消息
            return hwnd;
        }
        #endregion


        private void UpdateVersionClick(object sender, RoutedEventArgs e)
        {
            var handle = WindowUtil.GetWindowHandle(Window.GetWindow(this));
            // The window handle is passed as an int so the update window can be centred over this
            // window; the version tip is then hidden.
            PipeInterfaces.Instances().ShowUpdateWindow(null, Com.Zenvelin.Constant.UpdateWindowStartLocation.WindowCenter, (int)handle);
            GlobalProperty.Instance.NeedShowTip = false;
        }

        private void BtnLogout_Click(object sender, RoutedEventArgs e)
        {
            PipeInterfaces.Instances().SendLogout(null, true);
        }

        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            var handle = WindowUtil.GetWindowHandle(Window.GetWindow(this));
            PipeInterfaces.Instances().ShowAboutWindow(null, Com.Zenvelin.Constant.AboutWindowStartLocation.WindowCenter, (int)handle);
            GlobalProperty.Instance.NeedShowTip = false;
        }

        private void BtnSetClick(object sender, RoutedEventArgs e)
        {
            var handle = WindowUtil.GetWindowHandle(Window.GetWindow(this));
            // The settings request is a JSON object with the message type and this window's
            // handle, sent over the pipe.
            var otherClientMsg = new Dictionary<string, object>
            {
                { "type", PipeMsgType.SETTINGS_WINDOW_SHOW},
                { "Handle", (int)handle}
            };
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(otherClientMsg), null);
        }

        private void TipCloseClick(object sender, RoutedEventArgs e)
        {
            GlobalProperty.Instance.NeedShowTip = false;
            // Closing the tip records the offered version under IgnoreVersion in the config.
            GlobalConfig.UpdateConfig("IgnoreVersion", GlobalProperty.Instance.NewVersion);
        }

        private void OnDpiChanged()
        {
            // A maximized window is set back to Normal first so it can be resized; isChangedDpi
            // then keeps MainWindow_SizeChanged from overriding mainPanel during the resize.
            if (WindowState == WindowState.Maximized)
                WindowState = WindowState.Normal;
            isChangedDpi = true;
            var screenDpi = this.deviceDpi;

            var screen = System.Windows.Forms.Screen.FromHandle(WindowUtil.GetWindowHandle(this));
            this.deviceDpi = NativeMethods.GetScreenDpi(screen);
            // Scale is the new DPI over the old: moving from 96 to 144 gives 1.5, so an 800 by 600
            // window is resized to 1200 by 900.
            double scale = (double)this.deviceDpi / (double)screenDpi; //实际缩放倍数
            POINT cursor;
            cursor = new POINT();
            NativeMethods.GetCursorPos(ref cursor);
            //model的坐标
            Point origin = this.PointToScreen(new Point(0, 0));
            // Cursor position relative to the window's top-left corner; at (100, 50) and scale 1.5
            // the scaled point is (150, 75) and the move vector is (50, 25).
            Point mousePoint = new Point((double)(cursor.X - origin.X), (double)(cursor.Y - origin.Y));

            //model根据缩放调整设置
            Point newPoint = new Point(mousePoint.X * scale, mousePoint.Y * scale);
            Vector move = (newPoint - mousePoint);
            double left = (origin - move).X;
            double top = (origin - move).Y;
            NativeMethods.ChangeWindowSize(this, (int)(this.ActualWidth * scale), (int)(this.ActualHeight * scale));
            isChangedDpi = false;
            var bounds = EditModeMethod.Instance.GetScrrenRect();
            // A left bound of int.MinValue from GetScrrenRect puts EditModeMethod into
            // bounds-change mode.
            if (bounds.Left == int.MinValue)
            {
                EditModeMethod.Instance.SetBoundsChangeMode();
            }
        }

        private void MainPopup_Opened(object sender, EventArgs e)
        {
            // Storage info is requested every time the popup opens, and the name editor is closed
            // so the popup opens in display mode.
            WebInterfaces.Instances().GetStorageInfo().ContinueWith(SetCloudSizeEnd);
            editUser.IsChecked = false;
        }

        private void SetCloudSizeEnd(Task<Web.Model.ResultBase<StorageInfo>> obj)
        {
            // The continuation runs off the UI thread. Installing a dispatcher context there and
            // posting to it applies the result on the UI thread. A request that did not complete
            // is logged and skipped.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post((pl) =>
            {
                if (obj.Status != TaskStatus.RanToCompletion)
                {
                    LogUtil.Log.Error("SetCloudSizeEnd", obj.Exception);
                    return;
                }
                Web.Model.ResultBase<StorageInfo> result = obj.Result;
                if (result.Success)
                {
                    var user = GlobalProperty.Instance.UserInfo;
                    user.StorageInfo = result.Content;
                    GlobalProperty.Instance.UserInfo = user;
                }
            }, null);
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            NetWorkUtil.OpenUrlAndSetForeground(Constants.HelpUrl);
        }

        /// <summary>
        /// Index 1 is selected when the cloud is empty, otherwise index 0.
        /// </summary>
        public void SetMudulesViewIndex()
        {
            this.mudulesView.SelectedIndex = (Constants.IsCloudEmpty == true ? 1 : 0);
        }

        private void EditNameLostFocus(object sender, RoutedEventArgs e)
        {
            // Focus still on the text box, or on an element inside it, means the edit continues,
            // so nothing is committed.
            if (Keyboard.FocusedElement == tbEditName)
                return;
            if (ControlsTool.FindVisualParent<TextBox>(Keyboard.FocusedElement as DependencyObject, false) == tbEditName)
                return;

            editUser.IsChecked = false;
            // A blank name or one equal to the current name closes the editor without sending; the
            // comparison uses the untrimmed text.
            if (string.IsNullOrWhiteSpace(tbEditName.Text) || tbEditName.Text.Equals(GlobalProperty.Instance.UserInfo.Name))
            {
                return;
            }
            SendUserNameChanged();
        }

        void SendUserNameChanged()
        {
            var otherClientMsg = new Dictionary<string, object>
            {
                { "type", PipeMsgType.UPDATE_USER_NAME},
                {"UserInfo",tbEditName.Text.Trim()}
            };
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(otherClientMsg), null);
        }

        private void EditNameKeyUp(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the hidden button, so the lost-focus path commits the name.
            if (e.Key != Key.Return)
            {
                return;
            }
            foucusBtn.Focus();
            editUser.IsChecked = false;
            e.Handled = true;
        }

        protected void PopupMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Focus moves to the hidden button, so clicking elsewhere in the popup makes the name
            // box lose focus and commit through EditNameLostFocus.
            base.OnMouseLeftButtonDown(e);
            foucusBtn.Focus();
        }

        private void EditNameChecked(object sender, RoutedEventArgs e)
        {
            if (editUser.IsChecked == true && tbEditName != null)
            {
                // Pending WinForms messages are processed before the current name is copied into
                // the box as the editor opens.
                System.Windows.Forms.Application.DoEvents();
                tbEditName.Text = GlobalProperty.Instance.UserInfo.Name;
            }
        }

        private void TbEditNameIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the box becomes visible it takes focus and the caret goes to the end of the
            // text with nothing selected.
            if (object.Equals(e.NewValue, true))
            {
                tbEditName.Focus();
                Keyboard.Focus(tbEditName);
                tbEditName.Select(tbEditName.Text.Length, 0);
            }
        }

        public byte[] GetImageFromResponse(string url, string cookie = null)
        {
            try
            {
                byte[] response = null;
                //设置url的cookie
                WebRequest request = WebRequest.Create(url);
                // The Cookie header is set only for a non-blank cookie.
                if (!string.IsNullOrWhiteSpace(cookie))
                {
                    request.Headers[HttpRequestHeader.Cookie] = cookie;
                }
                using (Stream stream = request.GetResponse().GetResponseStream())
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        //写入返回值
                        byte[] buff = new byte[1024];
                        int len = 0;
                        do
                        {
                            ms.Write(buff, 0, len);
                            len = stream.Read(buff, 0, buff.Length);
                        } while (len != 0);
                        response = ms.ToArray();
                    }
                    return response;
                }
            }
            catch (Exception e)
            {
                LogUtil.Log.Error("PC 登录获取头像异常： GetImageFromResponse", e);
                return null;
            }
        }
        /// <summary>
        /// 点击事件上报
        /// </summary>
        private void ShowContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                // The "N" format gives 32 hex digits with no hyphens; on hide the same id is sent
                // again, and nothing is sent if no show has happened yet.
                uuidCloud = Guid.NewGuid().ToString("N");
                GernerMethod.SendDotModel(DotOperaType.SHOWCLOUD, uuidCloud);
            }
            else
            {
                if (string.IsNullOrEmpty(uuidCloud))
                {
                    return;
                }
                GernerMethod.SendDotModel(DotOperaType.SHOWCLOUD, uuidCloud);
            }
        }

        JoinedSchoolWindow _joinedWindow;
        private void BtnSchoolMore_Click(object sender, RoutedEventArgs e)
        {
            // With more than one school a JoinedSchoolWindow is used: a visible one is only
            // activated; a hidden one is closed and replaced.
            if (GlobalProperty.Instance.UserInfo.Schools.Count > 1)
            {
                mainPopup.IsOpen = false;
                if (_joinedWindow != null)
                {
                    if (this._joinedWindow.IsVisible)
                    {
                        this._joinedWindow.Activate();
                        LogUtil.Log.Debug($"BtnSchoolMore_Click 激活下 JoinedSchoolWindow");
                        return;
                    }
                    else
                    {
                        this._joinedWindow.Close();
                    }
                }

                this._joinedWindow = new JoinedSchoolWindow();
                // The new window's DataContext is bound to GlobalProperty.Instance.UserInfo, and
                // owning it keeps it above this window.
                this._joinedWindow.SetBinding(DataContextProperty, new System.Windows.Data.Binding()
                {
                    Source = GlobalProperty.Instance,
                    Path = new PropertyPath("UserInfo")
                });
                this._joinedWindow.Owner = this;
                this._joinedWindow.Show();
                return;
            }
            else
            {
                // Otherwise the popup shows the first school.
                this.schoolPopup.DataContext = GlobalProperty.Instance.UserInfo.Schools[0];
                this.schoolPopup.IsOpen = true;
                return;
            }
        }

        private void BtnExitSchool_Click(object sender, RoutedEventArgs e)
        {
            this.mainPopup.IsOpen = false;
            // The exit dialog appears only when there is exactly one school; the school popup is
            // closed in every case.
            if (GlobalProperty.Instance.UserInfo.Schools.Count == 1)
            {
                var schoolInfo = GlobalProperty.Instance.UserInfo.Schools[0];
                JoinedSchoolWindow.ShowExitDialog(this, schoolInfo);
            }
            this.schoolPopup.IsOpen = false;
        }

        private void SchoolPopup_Opened(object sender, EventArgs e)
        {
            DependencyObject popupRoot;
            if (grdSchool.TryFindPopupRoot(out popupRoot))
            {
                // The offset centres the grid on the button: a 40 px button, a 100 px grid and a
                // scale of 1.25 give 20 - 62.5 = -42.5.
                this.schoolPopup.VerticalOffset = this.btnSchoolMore.ActualHeight / 2 - this.grdSchool.ActualHeight * DpiUtil.ActialWindowScale / 2;
            }
            else
            {
                LogUtil.Log.Error("没找到SchoolPopup 控件!!!");
            }

        }

        private void UserHead_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the head button asks the other process over the pipe to refresh the user
            // info.
            PipeInterfaces.Instances().RefreshUserInfo(null);
        }

    }
}
