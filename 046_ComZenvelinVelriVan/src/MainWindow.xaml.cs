/*
 * Main shell window of the app: it shows a module list (mudulesView) whose selection moves each
 * module's content into one of three presenters, and it draws its own window chrome (drag area,
 * min/max/close, corner radii that follow the window state). The constructor wires the events.
 * Loaded then initializes the view model, selects the start module, registers the window in
 * GlobalConfig, installs a message hook and records the monitor DPI. OnClosed undoes the
 * registration. The account popup turns user actions (rename, settings, about, update, logout,
 * refresh) into requests sent through PipeInterfaces. Storage info and the head image are fetched
 * and pushed back into GlobalProperty.Instance.UserInfo.
 */
using Com.Zenvelin.Cloud.UIControl;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.VelriVan.MessageCenter;
using Com.Zenvelin.VelriVan.ViewModels;
using Com.Zenvelin.VelriVan.WebInteraction;
using Com.Zenvelin.VelriVan.Windows;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using EventCore;
using Newtonsoft.Json;
using RG.WPF.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using ControlsHelper = RG.WPF.Toolkit.Controls.Helper.ControlsHelper;
using Messages = Com.Zenvelin.Utils.Messages;
using ModuleEventData = Com.Zenvelin.MsgCore.ModuleEventData;
using Point = System.Drawing.Point;
using WindowsFormsApplication = System.Windows.Forms.Application;

namespace Com.Zenvelin.VelriVan
{
    public partial class MainWindow : Window
    {
        #region 成员变量
        /// <summary>
        /// Close-button corners applied in MainWindow_SizeChanged: square while maximized, rounded
        /// only at the top right (radius 8) otherwise.
        /// </summary>
        private readonly CornerRadius noRadius = new CornerRadius(0);
        private readonly CornerRadius rightTopRadius = new CornerRadius(0, 8, 0, 0);
        /// <summary>
        /// Id created each time showContent becomes visible and reused when it hides, so both dot
        /// events of one showing carry the same value.
        /// </summary>
        private string uuidCloud;
        /// <summary>
        /// Lets ListView_Selected run while the window is inactive. RefleshContent sets it, and the
        /// next run of the selection handler clears it.
        /// </summary>
        private bool isPCPPTCloseCloud = false;
        /// <summary>
        /// Stays -1 until MainWindow_Loaded measures the DPI at the window centre; OnDpiChanged
        /// divides by it to get the scale rate.
        /// </summary>
        private int deviceDpi = -1;
        #endregion

        public MainWindow()
        {
            InitializeComponent();
            InitEvents();

            // Caps the window to the size ScreenUtil.MaxWindowInWorkArea reports.
            MaxWidth = ScreenUtil.MaxWindowInWorkArea.Width;
            MaxHeight = ScreenUtil.MaxWindowInWorkArea.Height;
        }

        private void InitEvents()
        {
            SizeChanged += MainWindow_SizeChanged;
            Loaded += MainWindow_Loaded;
            IsVisibleChanged += MainWindow_IsVisibleChanged;
            KeyDown += MainWindow_KeyDown;
            Activated += MainWindow_Activated;
            Deactivated += MainWindow_Deactivated;

            // The first SizeChanged is skipped because its previous size is zero, so mainPanel
            // gets its starting size from the viewbox's own Loaded event.
            viewBox.Loaded += ViewBox_Loaded;
        }
        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            // Losing activation dims the module list and menu panel to 0.8; MainWindow_Activated
            // sets them back to 1.
            mudulesView.Opacity = 0.8;
            windowsMenuPanel.Opacity = 0.8;
        }
        private void MainWindow_Activated(object sender, EventArgs e)
        {
            // Only outside screen mode and while the board is open, regaining activation posts an
            // OpenResource module event with a fixed JSON payload on the event bus, without
            // waiting for it.
            if (GlobalConfig.IsScreen == false && Constants.IsBoardOpend)
            {
                ModuleEventData eData = new ModuleEventData(Com.Zenvelin.MsgCore.ModuleMsgType.OpenResource,
                   "{ Handle:{ value:0},Type:1}");
                EventBus.GetInstance().AsycTriggerId(eData);
            }
            mudulesView.Opacity = 1;
            windowsMenuPanel.Opacity = 1;
        }
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys reach a module only when the selected module's content is a MyFileListControl;
            // any other module ignores window key presses.
            IContentModule selectContent = this.mudulesView.SelectedItem as IContentModule;
            if (selectContent != null)
            {
                if (selectContent.Content is Com.Zenvelin.Cloud.UIControl.MyFileListControl myFileContent)
                {
                    myFileContent.UserControl_PreviewKeyDown(sender, e);
                }
            }
        }
        private void MainWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Maximized removes all rounding and the 10 px outer border. Normal restores radius 8 on
        /// the main border, rounds only the left corners of the tool border, and sets the border
        /// back to 10. The panel margin is 0 in both states.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
            if (WindowState == WindowState.Maximized)
            {
                mainPanel.Margin = new Thickness(0);
                mainBorder.CornerRadius = new CornerRadius(0);
                toolBorder.CornerRadius = new CornerRadius(0);
                BorderThickness = new Thickness(0);
            }
            else
            {
                mainPanel.Margin = new Thickness(0);
                mainBorder.CornerRadius = new CornerRadius(8);
                toolBorder.CornerRadius = new CornerRadius(10, 0, 0, 10);
                BorderThickness = new Thickness(10);
            }
        }

        private void CloseWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }
        private void MaxWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Toggles between maximized and normal; a minimized window goes to maximized.
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }
        }
        private void MinWindow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// The drag area of the top bar. Dragging starts only when the event comes from a Panel
        /// itself, so controls placed on the bar keep their own mouse handling.
        /// </summary>
        private void TopPanelMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!(e.OriginalSource is System.Windows.Controls.Panel))
                {
                    return;
                }
                // Before DragMove, popups of the selected, initialized module are hidden with
                // argument 0; a later move with the button released shows them again with argument
                // 1.
                IContentModule selectContent = this.mudulesView.SelectedItem as IContentModule;
                if (selectContent != null)
                {
                    if (selectContent.IsInit)
                    {
                        if (selectContent.Content is Com.Zenvelin.Cloud.UIControl.MyFileListControl myFileContent)
                        {
                            myFileContent.SetPopupHide(0);
                        }
                        if (selectContent.Name == "Courseware")
                        {
                            // The courseware list type is known here only by its full name, so
                            // SetPopupHide is found and called by reflection with the same 0/1
                            // argument.
                            Type contentType = selectContent.Content.GetType();
                            if (contentType.FullName.Equals("Com.Zenvelin.Courseware.UIContent.FileListContent"))
                            {
                                contentType.GetMethod("SetPopupHide").Invoke(selectContent.Content, new object[] { 0 });
                            }
                        }
                    }
                }
                // Runs the window's drag loop, which returns once the left button is released.
                DragMove();
            }
            if (e.LeftButton == MouseButtonState.Released)
            {
                IContentModule selectContent = this.mudulesView.SelectedItem as IContentModule;
                if (selectContent != null)
                {
                    if (selectContent.IsInit)
                    {
                        if (selectContent.Content is Com.Zenvelin.Cloud.UIControl.MyFileListControl myFileContent)
                        {
                            myFileContent.SetPopupHide(1);
                        }
                        if (selectContent.Name == "Courseware")
                        {
                            Type contentType = selectContent.Content.GetType();
                            if (contentType.FullName.Equals("Com.Zenvelin.Courseware.UIContent.FileListContent"))
                            {
                                contentType.GetMethod("SetPopupHide").Invoke(selectContent.Content, new object[] { 1 });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Touch counterpart of the mouse-release branch above: a touch leaving the panel shows the
        /// selected module's popups again (argument 1).
        /// </summary>
        private void StackPanel_TouchLeave(object sender, TouchEventArgs e)
        {
            IContentModule selectContent = this.mudulesView.SelectedItem as IContentModule;
            if (selectContent != null)
            {
                if (selectContent.IsInit)
                {
                    if (selectContent.Content is Com.Zenvelin.Cloud.UIControl.MyFileListControl myFileContent)
                    {
                        myFileContent.SetPopupHide(1);
                    }
                    if (selectContent.Name == "Courseware")
                    {
                        Type contentType = selectContent.Content.GetType();
                        if (contentType.FullName.Equals("Com.Zenvelin.Courseware.UIContent.FileListContent"))
                        {
                            contentType.GetMethod("SetPopupHide").Invoke(selectContent.Content, new object[] { 1 });
                        }
                    }
                }
            }
        }

        private void ListView_Selected(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes made while the window is inactive are ignored unless
            // RefleshContent set the flag. Either way the flag is cleared, so it covers one
            // handler run.
            if (!IsActive && !isPCPPTCloseCloud) return;
            isPCPPTCloseCloud = false;

            // Exactly one module ends up with IsSelect true, or none when nothing is selected.
            foreach (IContentModule item in viewModel.Modules)
            {
                item.IsSelect = false;
            }
            // An empty selection clears showContent and showContentCourseware. showContentMate
            // keeps its content.
            if (this.mudulesView.SelectedItem == null)
            {
                this.showContent.Content = null;
                this.showContentCourseware.Content = null;
                return;
            }

            IContentModule newmodule = e.AddedItems[0] as IContentModule;
            newmodule.IsSelect = true;
            // The module's display name picks its presenter among the three Chinese names. Each
            // branch collapses the other two presenters and pumps the dispatcher so the switch
            // draws before the assignment. Content is set only when it differs, so reselecting a
            // module keeps its existing view.
            if (newmodule.DisplayName == "我的资源")
            {
                showContentMate.Visibility = Visibility.Collapsed;
                showContentCourseware.Visibility = Visibility.Collapsed;
                DispatcherHelper.DoEvents();
                if (showContent.Content == null || showContent.Content != newmodule.Content)
                {
                    // The transparent loading box covers the assignment of the content, which can
                    // be slow for the file modules.
                    WaitingBox.ShowTransparent(this, SR.GetString("In Loading"));
                    showContent.Content = newmodule.Content;
                    WaitingBox.CloseMsg(true);
                }

                this.showContent.Visibility = Visibility.Visible;
            }

            if (newmodule.DisplayName == "资源库")
            {
                showContent.Visibility = Visibility.Collapsed;
                showContentMate.Visibility = Visibility.Collapsed;

                DispatcherHelper.DoEvents();
                //重复选择时不去重新设置content
                if (showContentCourseware.Content != newmodule.Content)
                {
                    WaitingBox.ShowTransparent(this, SR.GetString("In Loading"));
                    showContentCourseware.Content = newmodule.Content;
                    WaitingBox.CloseMsg(true);
                }
                this.showContentCourseware.Visibility = Visibility.Visible;
            }

            if (newmodule.DisplayName == "白板")
            {
                showContentCourseware.Visibility = Visibility.Collapsed;
                showContent.Visibility = Visibility.Collapsed;

                DispatcherHelper.DoEvents();

                // The whiteboard branch sets its content without a loading box.
                if (showContentMate.Content != newmodule.Content)
                {
                    showContentMate.Content = newmodule.Content;
                }

                this.showContentMate.Visibility = Visibility.Visible;
            }
            ((FrameworkElement)sender).ReleaseMouseCapture();

            // Reports the module switch as a dot event, but only for modules with a non-null Name.
            if (newmodule.Name != null)
            {
                GernerMethod.SendDotModel(DotOperaType.AppModuleChange, newmodule.Name);
            }
        }

        /// <summary>
        /// Forces a full reload of the module at index, even if it is already selected. Example
        /// with index 2: setting -1 runs the selection handler's empty branch, which clears the two
        /// file presenters and the flag. After 100 ms, on the UI thread, the flag is set again and
        /// index 2 is selected. Its content now differs from the cleared presenter, so it is
        /// assigned again. An index of -1 does nothing.
        /// </summary>
        public void RefleshContent(int index = -1)
        {
            if (index == -1) return;
            isPCPPTCloseCloud = true;
            mudulesView.SelectedIndex = -1;

            Task.Delay(100).ContinueWith(t =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    isPCPPTCloseCloud = true;
                    mudulesView.SelectedIndex = index;
                }));
            });
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // Tag becomes true as soon as closing begins, before Closing handlers run, and stays
            // true even if one of them cancels.
            this.Tag = true;
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Drops the global banner and service-centre window references, so later use of them
            // through GlobalProperty sees null.
            GlobalProperty.Instance.BannerWin = null;
            GlobalProperty.Instance.CsCenterWin = null;

            viewModel.UnInit();
            base.OnClosed(e);

            // Undoes the registration made in MainWindow_Loaded.
            GlobalConfig.SetParams("MainWindow", null);
        }

        #region -------------MainWindow_SizeChanged-------------
        /// <summary>
        /// True while OnDpiChanged resizes the window, so the resulting SizeChanged events leave
        /// mainPanel alone.
        /// </summary>
        private bool isChangedDpi;
        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (IsLoaded)
            {
                // Size changes before load, the first sizing (previous size zero) and DPI-driven
                // resizes are ignored. Otherwise mainPanel copies the viewbox's actual size.
                if (e.PreviousSize.Width == 0 || e.PreviousSize.Height == 0) return;
                if (isChangedDpi) return;
                mainPanel.Width = viewBox.ActualWidth;
                mainPanel.Height = viewBox.ActualHeight;

                if (WindowState == WindowState.Maximized)
                {
                    ControlsHelper.SetCornerRadius(btnClose, noRadius);
                }
                else
                {
                    ControlsHelper.SetCornerRadius(btnClose, rightTopRadius);
                }
            }

        }
        #endregion

        #region -------------MainWindow_Loaded-------------
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Modules must exist before SetMudulesViewIndex selects one, so Init comes first.
                viewModel.Init();

                SetMudulesViewIndex();
                GlobalConfig.SetParams("MainWindow", this);

                // The head image is downloaded synchronously on the UI thread only when the user
                // has no name and a head URL is set. On failure the download returns null, and
                // that null is passed to both head controls.
                if (!GlobalProperty.Instance.UserInfo.HasName
                    && !string.IsNullOrEmpty(GlobalProperty.Instance.UserInfo.HeadUrl))
                {
                    byte[] rs = GetImageFromResponse(GlobalProperty.Instance.UserInfo.HeadUrl);
                    showHead.SetUserHead(rs);
                    showHead2.SetUserHead(rs);
                }

                ((HwndSource)PresentationSource.FromVisual(this)).AddHook(WndProc);
                // The window centre in device-independent units, converted to screen pixels and
                // truncated to ints, picks the monitor whose DPI is recorded.
                var centerPoint = PointToScreen(new System.Windows.Point(ActualWidth / 2, ActualHeight / 2));
                deviceDpi = NativeMethods.GetPointDpi(new Point((int)centerPoint.X, (int)centerPoint.Y));
            }
            catch (Exception ex)
            {
                // Any exception skips the remaining steps (hook, DPI) and is only logged, so the
                // window still opens.
                LogUtil.Log.Error("MainWindow_Loaded", ex);
            }
        }

        private void ViewBox_Loaded(object sender, RoutedEventArgs e)
        {
            mainPanel.Width = viewBox.ActualWidth;
            mainPanel.Height = viewBox.ActualHeight;
        }
        #endregion

        #region -------------处理DPI变化-------------
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Only WM_DPICHANGED is acted on. handled is never set and zero is returned, so every
            // message still reaches default processing.
            switch ((Messages)msg)
            {
                case Messages.WM_DPICHANGED:
                    OnDpiChanged();
                    break;
            }
            return IntPtr.Zero;
        }
        #endregion

        private void UpdateVersionClick(object sender, RoutedEventArgs e)
        {
            // The handle of the hosting window is sent as an int with the request. The update tip
            // is then turned off.
            IntPtr winHandle = WindowUtil.GetWindowHandle(Window.GetWindow(this));
            PipeInterfaces.Instances().ShowUpdateWindow(null, UpdateWindowStartLocation.WiThComputer, (int)winHandle);
            GlobalProperty.Instance.NeedShowTip = false;
        }

        private void BtnLogout_Click(object sender, RoutedEventArgs e)
        {
            PipeInterfaces.Instances().SendLogout(null, true);
        }

        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            IntPtr winHandle = WindowUtil.GetWindowHandle(Window.GetWindow(this));
            PipeInterfaces.Instances().ShowAboutWindow(null, AboutWindowStartLocation.WithInComputer, (int)winHandle);
            GlobalProperty.Instance.NeedShowTip = false;
        }

        private void BtnSetClick(object sender, RoutedEventArgs e)
        {
            IntPtr winHandle = WindowUtil.GetWindowHandle(Window.GetWindow(this));

            // The settings request is a JSON object with a "type" of SETWND and the window
            // "Handle", sent as a raw pipe message.
            var dict = new Dictionary<string, object>
            {
                { "type", PipeMsgType.SETWND },
                { "Handle", (int)winHandle }
            };

            string outstring = JsonConvert.SerializeObject(dict);
            PipeInterfaces.Instances().SendMsg(outstring, null);
        }

        private void TipCloseClick(object sender, RoutedEventArgs e)
        {
            GlobalProperty.Instance.NeedShowTip = false;
            // Saving the current NewVersion as IgnoreVersion in the config hides the tip, besides
            // clearing NeedShowTip.
            GlobalConfig.UpdateConfig("IgnoreVersion", GlobalProperty.Instance.NewVersion);
        }

        private void OnDpiChanged()
        {
            // Restored to normal first, so that ActualWidth and ActualHeight below are the
            // normal-state size that gets scaled.
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            isChangedDpi = true;
            int preDpi = deviceDpi;
            var windowFormsAppScreen = System.Windows.Forms.Screen.FromHandle(WindowUtil.GetWindowHandle(this));
            // The new DPI comes from the monitor that now holds the window handle.
            deviceDpi = NativeMethods.GetScreenDpi(windowFormsAppScreen);

            // Scale factor from the old to the new DPI. Example: moving from 96 to 144 DPI gives
            // 1.5, so an 800x600 window is resized to 1200x900; moving back gives 0.667 and
            // returns it to 800x600.
            double rate = 1.0 * deviceDpi / preDpi;
            POINT point = new POINT();
            NativeMethods.GetCursorPos(ref point);
            var mainPoint = PointToScreen(new System.Windows.Point(0, 0));
            var mousePoint = new System.Windows.Point(point.X - mainPoint.X, point.Y - mainPoint.Y);
            Vector v = new System.Windows.Point(mousePoint.X * rate, mousePoint.Y * rate) - mousePoint;
            var newRoot = mainPoint - v;

            NativeMethods.ChangeWindowSize(this, (int)(ActualWidth * rate), (int)(ActualHeight * rate));
            isChangedDpi = false;
        }
        /// <summary>
        /// 加载用户头像
        /// </summary>
        /// <param name="url"></param>
        /// <param name="cookie"></param>
        /// <returns></returns>
        public byte[] GetImageFromResponse(string url, string cookie = null)
        {
            // Any failure (bad URL, network error, read error) is logged and the method returns
            // null instead of throwing.
            try
            {
                WebRequest wReq = WebRequest.Create(url);
                // A Cookie header is added only when the cookie is not blank.
                if (!string.IsNullOrWhiteSpace(cookie))
                {
                    wReq.Headers[HttpRequestHeader.Cookie] = cookie;
                }
                using (Stream stream = wReq.GetResponse().GetResponseStream())
                {
                    using (MemoryStream destination = new MemoryStream())
                    {
                        byte[] buffer = new byte[1024];
                        int length = 0;
                        // Copies the response in chunks of up to 1024 bytes. The first pass writes
                        // zero bytes, and each chunk read is written at the top of the next pass.
                        // The loop stops when Read returns 0, so an empty body yields an empty
                        // array.
                        do
                        {
                            destination.Write(buffer, 0, length);
                            length = stream.Read(buffer, 0, buffer.Length);
                        } while (length != 0);
                        return destination.ToArray();
                    }
                }
            }
            catch (Exception ie)
            {
                LogUtil.Log.Error("PC 登录获取头像异常： GetImageFromResponse", ie);
            }

            return null;
        }
        /// <summary>
        /// At most one school window is kept: a visible one is brought forward, and a hidden one is
        /// closed and replaced.
        /// </summary>
        private JoinedSchoolWindow _joinedWindow;
        private void MainPopup_Opened(object sender, EventArgs e)
        {
            // Storage info is requested asynchronously, and SetCloudSizeEnd runs when the task
            // completes.
            WebInterfaces.Instances().GetStorageInfo().ContinueWith(SetCloudSizeEnd);

            // The popup always opens with the name editor unchecked, in display mode.
            this.editUser.IsChecked = false;
        }
        private void SetCloudSizeEnd(Task<ResultBase<StorageInfo>> obj)
        {
            // The continuation may run off the UI thread. Installing a dispatcher context on that
            // thread and posting to it moves the UserInfo update onto the application dispatcher.
            SynchronizationContext.SetSynchronizationContext(
                new DispatcherSynchronizationContext(Application.Current.Dispatcher));

            SynchronizationContext.Current.Post((pl) =>
            {
                // Result throws if the request task faulted. A failed result changes nothing.
                var res = obj.Result;
                if (res.Success)
                {
                    UserModel _userInfo = GlobalProperty.Instance.UserInfo;
                    _userInfo.StorageInfo = res.Content;
                    // The same user object is assigned back to the property after its StorageInfo
                    // changes, then the whole user is serialized and sent to the modules.
                    GlobalProperty.Instance.UserInfo = _userInfo;
                    ModuleMsgTask.Instances().SendUserToModule(JsonConvert.SerializeObject(GlobalProperty.Instance.UserInfo));
                }
            }, null);
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            NetWorkUtil.OpenUrlAndSetForeground(Constants.HelpUrl, false);
        }

        /// <summary>
        /// Starts on the second module when IsCloudEmpty is true, otherwise on the first. Callers
        /// must have initialized the modules first.
        /// </summary>
        public void SetMudulesViewIndex()
        {
            if (Constants.IsCloudEmpty == true)
            {
                mudulesView.SelectedIndex = 1;
            }
            else
            {
                mudulesView.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 输入框失去焦点，并且昵称发生改变了进行提交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditNameLostFocus(object sender, RoutedEventArgs e)
        {
            // Focus that stays in the name box, or moves to an element whose visual TextBox parent
            // is the name box, is not a real exit, so nothing is submitted.
            if (Keyboard.FocusedElement == tbEditName)
            {
                return;
            }
            if (ControlsTool.FindVisualParent<TextBox>(Keyboard.FocusedElement as DependencyObject, false) == tbEditName)
            {
                return;
            }
            this.editUser.IsChecked = false;
            // Closes the editor, then submits only when the text is not blank and differs from the
            // stored name. The comparison uses the untrimmed text: " Ann" versus "Ann" counts as a
            // change and sends "Ann".
            if (string.IsNullOrWhiteSpace(tbEditName.Text) || tbEditName.Text.Equals(GlobalProperty.Instance.UserInfo.Name))
            {
                return;
            }
            SendUserNameChanged();
        }

        private void SendUserNameChanged()
        {
            // Name edit request: "type" is MATE_MSG_USER_NAME_EDIT and "UserInfo" holds the
            // trimmed text, sent over the pipe. UserInfo is not changed locally here.
            var dict = new Dictionary<string, object>
            {
                { "type", PipeMsgType.MATE_MSG_USER_NAME_EDIT },
                { "UserInfo", tbEditName.Text.Trim() }
            };
            string outstring = JsonConvert.SerializeObject(dict);
            PipeInterfaces.Instances().SendMsg(outstring, null);
        }

        /// <summary>
        /// 输入框按Enter只进行焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditNameKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }

            // Moving focus to foucusBtn takes it out of the name box, which runs EditNameLostFocus
            // and submits the name. Handled stops the key from routing further.
            this.foucusBtn.Focus();
            this.editUser.IsChecked = false;
            e.Handled = true;
        }

        /// <summary>
        /// Popup区域点击让输入框失去焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void PopupMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Moving focus out of the name box here also leads to EditNameLostFocus and its submit
            // check.
            this.foucusBtn.Focus();
        }

        /// <summary>
        /// 用户名显示hide
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditNameChecked(object sender, RoutedEventArgs e)
        {
            // On check, WinForms messages are pumped first, then the box is filled with the stored
            // name so editing starts from the current value.
            if (this.editUser.IsChecked == true && this.tbEditName != null)
            {
                WindowsFormsApplication.DoEvents();
                this.tbEditName.Text = GlobalProperty.Instance.UserInfo.Name;
            }
        }

        private void TbEditNameIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each time the name box becomes visible it takes keyboard focus, with the caret
            // placed after the last character.
            if (object.Equals(e.NewValue, true))
            {
                tbEditName.Focus();
                Keyboard.Focus(tbEditName);
                tbEditName.Select(tbEditName.Text.Length, 0);
            }
        }

        private void UserHead_Checked(object sender, RoutedEventArgs e)
        {
            PipeInterfaces.Instances().RefreshUserInfo(null);
        }

        private void BtnBanner_Click(object sender, RoutedEventArgs e)
        {
            // Hides the banner for this session and reports it as a BannerError dot event.
            GlobalProperty.Instance.IsShowBanner = false;
            GernerMethod.SendDotModel(DotOperaType.BannerError);
        }

        private void BannerGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With a network error only a message window is shown. Otherwise the banner window
            // must already exist in GlobalProperty, which OnClosed clears.
            if (GlobalProperty.Instance.IsNetError)
            {
                NetErrorWindow.Show("当前网络异常，请稍后再试", this, 2);
                return;
            }
            // The banner window is laid exactly over this window, with the same size and position,
            // or at 0,0 while maximized. It switches to its banner grid and is shown non-modally
            // with this window as owner.
            GlobalProperty.Instance.BannerWin.WindowStartupLocation = WindowStartupLocation.Manual;
            GlobalProperty.Instance.BannerWin.Owner = this;
            GlobalProperty.Instance.BannerWin.Width = ActualWidth;
            GlobalProperty.Instance.BannerWin.Height = ActualHeight;
            GlobalProperty.Instance.BannerWin.Top = this.Top;
            GlobalProperty.Instance.BannerWin.Left = this.Left;
            if (WindowState == WindowState.Maximized)
            {
                GlobalProperty.Instance.BannerWin.Top = 0;
                GlobalProperty.Instance.BannerWin.Left = 0;
            }
            GlobalProperty.Instance.BannerWin.borderMain.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#60000000"));
            GlobalProperty.Instance.BannerWin.gridGoBanner.Visibility = Visibility.Collapsed;
            GlobalProperty.Instance.BannerWin.gridBanner.Visibility = Visibility.Visible;
            GlobalProperty.Instance.BannerWin.WindowState = WindowState.Normal;
            GlobalProperty.Instance.BannerWin.Show();
        }
        private void BtnCsClick(object sender, RoutedEventArgs e)
        {
            // Closes the account popup. A minimized service-centre window is only restored;
            // otherwise it is given this owner and shown.
            mainPopup.IsOpen = false;
            if (GlobalProperty.Instance.CsCenterWin.WindowState == WindowState.Minimized)
            {
                GlobalProperty.Instance.CsCenterWin.WindowState = WindowState.Normal;
            }
            else
            {
                GlobalProperty.Instance.CsCenterWin.Owner = this;
                GlobalProperty.Instance.CsCenterWin.Show();
            }
        }

        /// <summary>
        /// 显示课程中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShowContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each showing gets a fresh id for its dot event. On hide the same dot type is sent
            // with the last id, and nothing is sent if the content was never shown.
            if ((bool)e.NewValue == true)
            {
                uuidCloud = System.Guid.NewGuid().ToString("N");
                GernerMethod.SendDotModel(DotOperaType.CloudUploadCourseBegin, uuidCloud);
            }
            else
            {
                if (string.IsNullOrEmpty(uuidCloud)) { return; }
                GernerMethod.SendDotModel(DotOperaType.CloudUploadCourseBegin, uuidCloud);
            }
        }

        /// <summary>
        /// 班校切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSchoolMore_Click(object sender, RoutedEventArgs e)
        {
            // Users in more than one school get the school window; users in one school get the
            // inline school popup.
            if (GlobalProperty.Instance.UserInfo.Schools.Count > 1)
            {
                mainPopup.IsOpen = false;
                if (_joinedWindow != null)
                {
                    if (_joinedWindow.IsVisible)
                    {
                        _joinedWindow.Activate();
                        LogUtil.Log.Debug("BtnSchoolMore_Click 激活下 JoinedSchoolWindow");
                        return;
                    }
                    else
                    {
                        _joinedWindow.Close();
                    }
                }
                _joinedWindow = new JoinedSchoolWindow();
                // The window's DataContext is bound to GlobalProperty.Instance.UserInfo, so it
                // follows later replacements of the user object.
                _joinedWindow.SetBinding(DataContextProperty, new Binding()
                {
                    Source = GlobalProperty.Instance,
                    Path = new PropertyPath("UserInfo")
                });
                _joinedWindow.Owner = this;
                _joinedWindow.Show();
            }
            else
            {
                schoolPopup.IsOpen = true;
            }
        }
        private void BtnExitSchool_Click(object sender, RoutedEventArgs e)
        {
            mainPopup.IsOpen = false;
            //只有一所学校
            if (GlobalProperty.Instance.UserInfo.Schools.Count == 1)
            {
                var school = GlobalProperty.Instance.UserInfo.Schools[0];
                JoinedSchoolWindow.ShowExitDialog(this, school);
            }
            schoolPopup.IsOpen = false;
        }

        private void SchoolPopup_Opened(object sender, EventArgs e)
        {
            // Centres the popup grid on the button vertically: offset = (button height - grid
            // height) / 2. Example: a 40 px button and a 120 px grid give -40. If no popup root is
            // found for the grid, the offset is left unchanged and an error is logged.
            if (ControlsExtension.TryFindPopupRoot(grdSchool, out var root))
            {
                schoolPopup.VerticalOffset = (btnSchoolMore.ActualHeight - grdSchool.ActualHeight) / 2;
            }
            else
            {
                LogUtil.Log.Error("没找到SchoolPopup 控件!!!");
            }
        }
    }
}
