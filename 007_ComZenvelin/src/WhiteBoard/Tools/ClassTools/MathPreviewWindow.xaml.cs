/*
 * Shows a singleton WPF window that previews a math drawing board page in an embedded Chromium
 * browser and lets the user insert the result into the whiteboard or a PPT, or return to
 * MathWindow. SetIdAndName drives the flow: it fetches an access code asynchronously, builds the
 * page URL from it, and asks OnlineDownloadHelper whether the math board component is usable. The
 * component is downloaded first if needed, and then InitialControlsStateAction creates the browser
 * and loads the URL. AdjustControlsState switches one shared panel area between content, progress
 * and error states. Closing is cancelled and turned into a hide, so the same instance and its
 * browser are reused across openings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media.Animation;
using CefSharp.Wpf;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.CefHandler;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Utils;
using RG.WPF.Toolkit;
using CefSharp.Enums;
using static Com.Zenvelin.Constant.Constants;
using RG.WPF.Math.Controls.Enum;
using RG.WPF.Math.Controls.Tool;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    public partial class MathPreviewWindow
    {
        /// <summary>
        /// 数学输入画板插入
        /// </summary>
        public event RoutedEventHandler OnInsertClick;

        /// <summary>
        /// 数学输入画板插入PPT
        /// </summary>
        public event RoutedEventHandler OnInsertPPTClick;

        /// <summary>
        /// 取消
        /// </summary>
        public Action CancelAction;

        /// <summary>
        /// 插入Action
        /// </summary>
        public Action<string, string> InsertAction;

        /// <summary>
        /// Both styles are read from the control library's resource dictionary in the constructor,
        /// so TargetScene must not be set before construction finishes.
        /// </summary>
        private System.Windows.Style pptButtonStyle;
        private System.Windows.Style buttonStyle;

        /// <summary>
        /// 获取或设置是否显示插入PPT的按钮
        /// </summary>
        public TARGETSCENE TargetScene
        {
            get
            {
                return _scene;
            }
            set
            {
                // WHITEBOARD gets the plain insert caption and style, and any other scene value
                // gets the PPT caption and style; InsertButton_Click routes on the same test.
                _scene = value;

                if (value == TARGETSCENE.WHITEBOARD)
                {
                    button_insert.Content = "插入";
                    button_insert.Style = buttonStyle;
                }
                else
                {
                    button_insert.Content = "插入PPT";
                    button_insert.Style = pptButtonStyle;
                }
            }
        }

        private TARGETSCENE _scene;

        /// <summary>
        /// Win32 mouse_event; the MouseFlags values below are passed to it as its flag argument.
        /// </summary>
        [DllImport("user32")]
        private static extern int mouse_event(int flag, int dx, int dy, int delta, int info);

        /// <summary>
        /// 触发鼠标操作：
        /// MOUSEEVENTF_ABSOLUTE = 0x8000 ;//将合并坐标转换为绝对坐标
        /// MOUSEEVENTF_LEFTDOWN = 0x2;// 模拟鼠标左键按下
        /// MOUSEEVENTF_LeftUp = 0x4;//模拟鼠标左键抬起
        /// MOUSEEVENTF_MIDDLEDOWN = 0x0020;//模拟鼠标中键按下
        /// MOUSEEVENTF_MIDDLEUP = 0x0040;//模拟鼠标中键抬起
        /// MOUSEEVENTF_MOVE = 0x0001;// 模拟鼠标移动
        /// MOUSEEVENTF_RIGHTDOWN = 0x0008;// 模拟鼠标右键按下
        /// MOUSEEVENTF_RIGHTUP = 0x0010;// 模拟鼠标右键抬起
        /// MOUSEEVENTF_ABSOLUTE = 0x8000;// 标示是否采用绝对坐标
        /// MOUSEEVENTF_WHEEL = 0x0800;//模拟鼠标滚轮滚动操作，必须配合dwData参数       
        /// </summary>
        public enum MouseFlags
        {
            MouseMove = 0x0001,
            MouseLeftDown = 0x0002,
            MouseLeftUp = 0x0004,
            MouseRightDown = 0x0008,
            MouseRightUp = 0x0010,
            MouseMiddleDown = 0x0020,
            MouseMiddleUp = 0x0040,
            IsAbsolute = 0x8000,
            MouseWheel = 0x0800,
        }

        /// <summary>
        /// Cleared in Window_Closed, so the next Instance access builds a fresh window; while the
        /// window is only hidden, the same object is returned.
        /// </summary>
        private static MathPreviewWindow instance = null;
        private static readonly object lockObj = new object();

        /// <summary>
        /// 获取Window对象
        /// </summary>
        public static MathPreviewWindow Instance
        {
            get
            {
                lock (lockObj)
                {
                    // The check and the creation both happen under lockObj, so concurrent first
                    // accesses create only one window.
                    if (instance == null)
                    {
                        instance = new MathPreviewWindow();
                    }
                }

                return instance;
            }
        }

        private string mathTemplatePath = string.Empty;

        private bool isShow;

        /// <summary>
        /// 是否是显示状态
        /// </summary>
        public bool IsShow
        {
            get { return isShow; }
            set { isShow = value; }
        }

        /// <summary>
        /// 获取一个Window对象
        /// </summary>
        /// <returns></returns>
        public static MathPreviewWindow GetWindow()
        {
            // Unlike Instance, this never creates a window and returns null when none exists yet.
            return instance;
        }

        Storyboard closeStory;

        ChromiumWebBrowser browser = null;

        /// <summary>
        /// Counts page script errors that trigger a reload in ChromiumWebBrowser_ConsoleMessage,
        /// and is reset when a different file id is set.
        /// </summary>
        int errorTimes = 0;

        TouchKeyboardEventManager touchKeyboardEventManager;

        FrameworkElementAutomationPeer frameworkElementAutomationPeer;
        OnlineDownloadHelper onlineDownloadHelper = new OnlineDownloadHelper();

        /// <summary>
        /// 构造函数
        /// </summary>
        public MathPreviewWindow()
        {
            InitializeComponent();

            //获取按钮资源
            ResourceDictionary resourceDictionary = new ResourceDictionary() { Source = new Uri(@"pack://application:,,,/RG.WPF.Math.Controls;component/Styles/ButtonStyle.xaml") };
            this.pptButtonStyle = resourceDictionary["button_insert_into_ppt_style"] as System.Windows.Style;
            this.buttonStyle = resourceDictionary["button_insert_into_style"] as System.Windows.Style;
            // Clicks that come from the embedded browser are ignored, so interacting with the page
            // does not start a window drag.
            this.MouseLeftButtonDown += (s, e) => 
            {
                if (e.OriginalSource is ChromiumWebBrowser || e.Source is ChromiumWebBrowser)
                {
                    return;
                }
                DragMove();
            };
            //关闭动画
            closeStory = new Storyboard();
            // No From or To is set, so over 0.15 seconds the opacity animates toward its base
            // value; only Completed matters here, and it runs the cancel callback, detaches all
            // callbacks, then closes.
            DoubleAnimation doubleAnimation1 = new DoubleAnimation()
            {
                Duration = TimeSpan.FromSeconds(0.15)
            };
            Storyboard.SetTarget(doubleAnimation1, this);
            Storyboard.SetTargetProperty(doubleAnimation1, new PropertyPath(OpacityProperty));
            closeStory.Children.Add(doubleAnimation1);
            closeStory.Completed += (s, a) =>
            {
                if (CancelAction != null)
                {
                    CancelAction();
                }

                ClearAllEvent();

                // Close is turned into a hide by Window_Closing, so the instance survives;
                // ClearAllEvent above prevents a later caller from triggering this caller's
                // handlers.
                Close();
            };

            frameworkElementAutomationPeer = new FrameworkElementAutomationPeer(this);
        }

        /// <summary>
        /// 清空绑定的事件
        /// </summary>
        public void ClearAllEvent()
        {
            this.OnInsertClick = null;
            this.OnInsertPPTClick = null;
            this.CancelAction = null;
            this.InsertAction = null;
        }

        /// <summary>
        /// 关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseLabel_Click(object sender, RoutedEventArgs e)
        {
            // The second argument makes the storyboard controllable; the actual close happens in
            // the Completed handler set up in the constructor.
            closeStory.Begin(this, true);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Resets per-showing state: the code is nulled so the next SetIdAndName waits for a
            // freshly fetched one, and the download helper is disposed before the close is
            // cancelled and the window hidden.
            isShow = false;
            onlineDownloadHelper.Dispose();
            this.code = null;
            this.Hide();
            e.Cancel = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            MathPreviewWindow.instance = null;
        }

        /// <summary>
        /// 设置Id和Name属性
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        public void SetIdAndName(int id, string name)
        {
            // A new file id clears the browser address, the error count and marks a first load.
            // With the same id, firstLoaded stays as it is and the component check below is not
            // requested again.
            if (this.fileId != id)
            {
                LogUtil.Log.Debug("MathPreviewWindow setIdAndCodeAndName Id: " + id);
                if (this.browser != null)
                {
                    this.browser.Address = "";
                }

                this.errorTimes = 0;
                this.firstLoaded = true;
            }
            this.fileId = id;
            this.fileName = name;
            titleTextBlock.Text = name;

            // GetCode is async void and returns at its first await, so the task below polls code
            // every 200 ms until the fetch has stored it.
            GetCode();

            Task.Run(() =>
            {
                while (this.code == null)
                {
                    System.Threading.Thread.Sleep(200);
                }

                // For example, id 42 with code abc gives BaseUrl +
                // "/netpad/index.html?fileID=42&code=abc"; the browser loads it later in
                // InitialControlsStateAction.
                string url = Constants.BaseUrl + "/netpad/index.html?fileID=" + id + "&code=" + this.code;
                mathTemplatePath = url;

                if (!GlobalNotifyProperty.NetError)
                {
                    // Registers the progress and timeout callbacks on each call; the progress
                    // callback eventually calls InitialControlsStateAction once a download
                    // completes.
                    onlineDownloadHelper.Initial((info) =>
                    {
                        OnlineDownladProgressAction(info);
                    }, (timeoutTypes) =>
                    {
                        OnlineDownloadTimerOutAction(timeoutTypes);
                    });

                    if (this.firstLoaded == true)
                    {
                        // The helper reports whether the MathBoard component is usable, and
                        // InitialControlsStateAction then either loads the page or starts a
                        // download.
                        onlineDownloadHelper.InitialControlsState((type, isCanuse) =>
                      {
                          InitialControlsStateAction(type, isCanuse);
                      }, OnlineDownloadTypes.MathBoard);

                        this.firstLoaded = false;
                    }
                }
                else
                {
                    this.fileId = id;
                    this.fileName = name;
                    // State 3 also sets lblFlag to "0", which makes the error panel's retry button
                    // go through RetryBtn_Click to fetch a new code.
                    AdjustControlsState(3, "网络不给力，请稍后再试");
                    WaitingBox.CloseMsg(false);
                }
            });
        }

        private async void GetCode()
        {
            string result = await NetPadWebInterfaces.Main.GetCode();

            // GetCode returns null when the request fails; code then stays null.
            await Task.Run(() =>
            {
                if (result == null)
                {
                    return;
                }
                // Runs on a pool thread, so the polling loops in SetIdAndName and RetryBtn_Click
                // see the value from their own background threads.
                this.code = result.ToString();
            });
        }

        private string code;
        private int fileId;
        private string fileName;

        /// <summary>
        /// 重试事件
        /// </summary>
        private void RetryBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!GlobalNotifyProperty.NetError)
            {
                viewBox.Visibility = Visibility.Visible;
                GetCode();
                int retryTimes = 0;
                Task.Run(() =>
                {
                    // A code equal to this specific message text is treated like a missing code
                    // and keeps the loop waiting.
                    while (this.code == null || this.code == "未将对象引用设置到对象的实例。")
                    {
                        // Ten checks 500 ms apart give the fetch about five seconds before state 3
                        // is shown and the loop stops.
                        if (retryTimes == 10)
                        {
                            AdjustControlsState(3, "网络不给力，请稍后再试");
                            break;
                        }
                        System.Threading.Thread.Sleep(500);

                        retryTimes++;
                    }

                    // Runs whether or not a code arrived; SetIdAndName then starts its own wait
                    // for the code.
                    this.Dispatcher.Invoke(() =>
                    {
                        this.SetIdAndName(this.fileId, this.fileName);
                    });
                });
            }
        }

        /// <summary>
        /// 返回事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // The callbacks are handed to MathWindow before ClearAllEvent nulls them here;
            // reversing the order would pass nulls on.
            MathWindow.Instance.CancelAction = this.CancelAction;
            MathWindow.Instance.InsertAction = this.InsertAction;
            MathWindow.Instance.SetTargetScene(this.TargetScene);
            MathWindow.Instance.Show();

            this.ClearAllEvent();
            WaitingBox.CloseMsg(true);
            Close();
        }

        /// <summary>
        /// 插入事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InsertButton_Click(object sender, RoutedEventArgs e)
        {
            // Only one of the two events fires, chosen by the same scene test the TargetScene
            // setter uses for the button caption.
            if (this.TargetScene == TARGETSCENE.WHITEBOARD)
            {
                OnInsertClick?.Invoke(this, e);
            }
            else
            {
                OnInsertPPTClick?.Invoke(this, e);
            }
            this.ClearAllEvent();
            Close();
        }

        /// <summary>
        /// 显示方法
        /// </summary>
        public new void Show()
        {
            // Sizing runs before base.Show, so the window appears at its scaled size instead of
            // resizing after showing.
            this.UpdateSize();
            base.Show();
            isShow = true;
            this.Activate();
        }

        private double scaleWidth = 1;
        private double scaleHeight = 1;

        public void UpdateSize()
        {
            DpiUtil.UpdateActualWindowSize();

            double screenWidth = DpiUtil.ActualWindowSize.Width;
            double screenHeight = DpiUtil.ActualWindowSize.Height;
            // The window scales against a 1920 by 1080 reference. Example: a 2880 pixel wide
            // screen gives scaleWidth 1.5, Width 1034 × 1.5 = 1551 and Height 1551 × 706 / 1034 =
            // 1059.
            scaleWidth = (screenWidth) / 1920;
            scaleHeight = (screenHeight) / 1080;

            this.Width = 1034 * scaleWidth;
            // Height is derived from Width, not from scaleHeight, so the 1034:706 aspect ratio is
            // kept on screens of any shape.
            this.Height = this.Width * 706 / 1034;
        }

        private void DpiUtil_DisplaySettingsChanged(object sender, EventArgs e)
        {
            this.UpdateSize();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Returns a plain FrameworkElementAutomationPeer instead of the default peer for a
            // Window.
            return new FrameworkElementAutomationPeer(this);
        }

        /// <summary>
        /// Set to true by SetIdAndName when the file id changes and cleared once the component
        /// check has been requested.
        /// </summary>
        private bool firstLoaded = false;
        private void InitialControlsStateAction(OnlineDownloadTypes type, bool isCanUse)
        {
            if (type == OnlineDownloadTypes.MathBoard)
            {
                if (isCanUse)
                {
                    // The component is ready, so only the loading text is shown while the page is
                    // prepared.
                    this.AdjustControlsState(1, "正在加载中，请稍候...", "本服务由<网络画板>提供");

                    //首次加载
                    this.Dispatcher.Invoke(() =>
                    {
                        if (!(this.browser != null))

                        {
                            // Created once and reused; it renders at a fixed 1920 by 1080 inside
                            // viewBox, which scales it to the window size set by UpdateSize.
                            this.browser = new ChromiumWebBrowser();
                            this.browser.Width = 1920;
                            this.browser.Height = 1080;
                            this.browser.KeyboardHandler = new CefKeyBoardHandler();

                            this.viewBox.Child = this.browser;
                            this.UpdateSize();
                        }
                        
                        // Each handler is removed before being added, so repeated calls on the
                        // reused browser do not attach it twice.
                        this.browser.FrameLoadStart -= ChromiumWebBrowser_FrameLoadStart;
                        this.browser.FrameLoadStart += ChromiumWebBrowser_FrameLoadStart;
                        this.browser.FrameLoadEnd -= ChromiumWebBrowser_FrameLoadEnd;
                        this.browser.FrameLoadEnd += ChromiumWebBrowser_FrameLoadEnd;
                        this.browser.VirtualKeyboardRequested -= BrowserVirtualKeyboardRequested;
                        this.browser.IsBrowserInitializedChanged -= BrowserIsBrowserInitializedChanged;
                        this.browser.VirtualKeyboardRequested += BrowserVirtualKeyboardRequested; // 加载虚拟键盘
                        this.browser.IsBrowserInitializedChanged += BrowserIsBrowserInitializedChanged;

                        // Setting the address starts navigation, which raises FrameLoadStart and
                        // FrameLoadEnd to switch the panels.
                        this.browser.Address = this.mathTemplatePath;
                        this.Activate();
                    });
                }
                else
                {
                    // Not usable yet: a download is requested, and its progress arrives in
                    // OnlineDownladProgressAction, which calls back here with true at completion.
                    this.AdjustControlsState(1, "正在下载数学画板组件0%...");
                    this.onlineDownloadHelper.SendStartDownloadMsg(OnlineDownloadTypes.MathBoard);
                }
            }
        }

        /// <summary>
        /// 加载WebBrowser
        /// </summary>
        private void BrowserIsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // When the browser finishes initializing, its native window is brought to the
                // foreground and given focus, so the page can take keyboard input at once.
                var host = browser.GetBrowser().GetHost();
                var wd = host.GetWindowHandle();
                if (wd != IntPtr.Zero)
                {
                    Application.Current.Dispatcher.Invoke(() => { NativeMethods.SetForegroundWindow(wd); });
                } 
                host.SetFocus(true);
                host.SendFocusEvent(true);
                host.SetFocus(true);
                host.SendFocusEvent(true);
                // Built from the browser's native window handle; BrowserVirtualKeyboardRequested
                // uses it to show and hide the touch input pane.
                touchKeyboardEventManager = new TouchKeyboardEventManager(host.GetWindowHandle());
            }
            else
            {
                if (touchKeyboardEventManager != null)
                {
                    // Disposed when the browser is torn down; the field still refers to the
                    // disposed manager afterwards.
                    touchKeyboardEventManager.Dispose();
                }
            }
        }

        public void RightDown()
        {
            // Zero coordinates without the absolute flag mean no movement, so the press happens at
            // the current cursor position.
            mouse_event((int)MouseFlags.MouseRightDown, 0, 0, 0, 0);
        }

        public void RightUp()
        {
            mouse_event((int)MouseFlags.MouseRightUp, 0, 0, 0, 0);
        }

        public void RightClick()
        {
            // A click is a down immediately followed by an up at the same spot.
            RightDown();
            RightUp();
            Console.WriteLine("RightClick RightClick RightClick");
        }

        /// <summary>
        /// 加载虚拟键盘
        /// </summary>
        private void BrowserVirtualKeyboardRequested(object sender,
            CefSharp.Wpf.VirtualKeyboardRequestedEventArgs e)
        {
            var host = this.browser.GetBrowser().GetHost();
            var inputPane = touchKeyboardEventManager.GetInputPane();
            LogUtil.Log.Info($"BrowserVirtualKeyboardRequested == null :{touchKeyboardEventManager == null} , e.TextInputMopde = {e.TextInputMode}");
            // The page asks for no text input, so the touch keyboard is hidden; any other input
            // mode shows it.
            if (e.TextInputMode == TextInputMode.None)
            {
                inputPane.TryHide();
            }
            else
            {
                inputPane.TryShow();
                // The pane is asked to show a second time one second later, on the UI thread.
                Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(1000);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        inputPane.TryShow();
                    });
                });
            }
        }

        private void ChromiumWebBrowser_ConsoleMessage(object sender, CefSharp.ConsoleMessageEventArgs e)
        {
            if (e.Level == CefSharp.LogSeverity.Error || e.Level == CefSharp.LogSeverity.Fatal)
            {
                LogUtil.Log.ErrorFormat("Window {0} , errorTimes{1} , Level {2} , Message {3}", nameof(MathPreviewWindow), errorTimes, e.Level.ToString(),e.Message);

                // Only these two script errors count. The first three occurrences reload while
                // ignoring the cache; the fourth resets the count to 0 without a reload, so the
                // next one reloads again.
                if (e.Message.Contains("NetpadPreview is not defined") || e.Message.Contains("Cannot read property 'typed' of undefined"))
                {
                    errorTimes++;
                    if (errorTimes < 4)
                    {
                        this.browser.GetBrowser().Reload(true);
                    }
                    else
                    {
                        errorTimes = 0;
                    }
                }
            }
        }

        private void ChromiumWebBrowser_FrameLoadEnd(object sender, CefSharp.FrameLoadEndEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Only frames with a parent frame switch to the content view; the main frame's
                // load end leaves the current panel shown.
                if (e.Frame.Parent != null)
                {
                    this.AdjustControlsState(0, "");
                    LogUtil.Log.Debug($"MathPreviewWindow ChromiumWebBrowser_FrameLoadEnd : {mathTemplatePath}");
                }
            });
        }

        /// <summary>
        /// 页面加载记数
        /// </summary>
        private void ChromiumWebBrowser_FrameLoadStart(object sender, CefSharp.FrameLoadStartEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                LogUtil.Log.Debug($"MathPreviewWindow ChromiumWebBrowser_FrameLoadStart e.Frame.Parent: {(e.Frame.Parent == null ? "null" : e.Frame.Parent.ToString())}");
                // Each frame load start shows the progress panel with the provider note, and a
                // later child-frame load end replaces it with the content.
                this.AdjustControlsState(1, "正在展示中，请稍候...", "本服务由<网络画板>提供");
            }); ;
        }

        private void OnlineDownloadTimerOutAction(List<OnlineDownloadTypes> timeroutTypes)
        {
            foreach (var type in timeroutTypes)
            {
                if (type == OnlineDownloadTypes.MathBoard)
                {
                    // After a timeout, the component's readiness is checked again: unusable data
                    // shows the download error, otherwise state 0 shows the content and the text
                    // passed is not used.
                    if (Constants.CheckOnlineDownloadDataIsCanUse(OnlineDownloadTypes.MathBoard) == false)
                    {
                        this.AdjustControlsState(2, "网络不给力，请稍后再试");
                    }
                    else
                    {
                        this.AdjustControlsState(0, "正在下载数学画板组件0%...");
                    }
                }
            }
        }

        private void OnlineDownladProgressAction(OnlineDownloadHelper.OnlineDownloadInfo info)
        {
            // The helper reports all download types, so progress for any other component is
            // ignored.
            if (info.DownloadType != OnlineDownloadTypes.MathBoard)
                return;

            this.Dispatcher.Invoke(() =>
            {
                if (info.ProgressValue < 100)
                {
                    // While below 100 percent, the download_progress step shows a generic loading
                    // text and every other step shows the percentage, for example
                    // "正在下载数学画板组件35%...".
                    if (info.DownloadStep == OnlineDownloadSteps.download_progress)
                    {
                        this.AdjustControlsState(1, string.Format("正在加载中，请稍候..."));
                    }
                    else
                    {
                        this.AdjustControlsState(1, $"正在下载数学画板组件{info.ProgressValue}%...");
                    }
                }
                else
                {
                    if (info.IsCanUse)
                    {
                        // At 100 percent with usable data, the same path as an already installed
                        // component runs and creates or loads the browser.
                        this.InitialControlsStateAction(OnlineDownloadTypes.MathBoard, true);
                    }
                    else
                    {
                        if (info.DownloadStep == OnlineDownloadSteps.fail_download)
                        {
                            this.AdjustControlsState(2, "网络不给力，请稍后再试");
                        }
                        else
                        {
                            this.AdjustControlsState(2, "加载失败，请稍后再试");
                        }
                    }
                }
            });
        }

        /// <summary>
        /// 调整控件状态
        /// windowState : 0 显示内容  1 在线下载中  2 在线下载失败   3 加载FanTi失败
        /// </summary>
        private void AdjustControlsState(int windowState, string desc, string secondDesc = "")
        {
            // Callers run on background tasks as well, so the call is re-dispatched to the UI
            // thread and the original returns.
            if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    AdjustControlsState(windowState, desc, secondDesc);
                });
                return;
            }

            // Exactly one panel is visible per state: 0 shows the browser, 1 the progress panel,
            // and 2 and 3 share the error panel.
            this.viewBox.Visibility = windowState == 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            this.spOnlineDownloadling.Visibility = windowState == 1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            this.spErrorDownload.Visibility = windowState == 2 || windowState == 3 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;

            // lblFlag records whether the error came from the code fetch ("0", state 3) or the
            // download ("1"), and BtnNetErrorTryagain_Click branches on it.
            this.lblFlag.Text = "1";
            if (windowState == 1)
            {
                this.lblOnlineDownloadInfo.Text = desc;
            }
            else if (windowState == 2)
            {
                this.tbNetErrorName.Text = desc;
            }
            else if (windowState == 3)
            {
                this.tbNetErrorName.Text = desc;
                this.lblFlag.Text = "0";
            }

            // An empty second text collapses the line so it takes no space; only the loading
            // states pass the provider note.
            this.lblSecondOnlineDownloadInfo.Visibility = string.IsNullOrEmpty(secondDesc) ? Visibility.Collapsed : Visibility.Visible;
            this.lblSecondOnlineDownloadInfo.Text = secondDesc;
        }

        /// <summary>
        /// 页面加载失败重试按钮
        /// </summary>
        private void BtnNetErrorTryagain_Click(object sender, RoutedEventArgs e)
        {
            if (this.lblFlag.Text == "0")
            {
                // Code fetch failure: retry the fetch and reload, as the retry button does.
                RetryBtn_Click(null, null);
            }
            else
            {
                // Download failure: show progress from 0 and request the component download again.
                this.AdjustControlsState(1, "正在下载数学画板组件0%...");
                this.onlineDownloadHelper.SendStartDownloadMsg(OnlineDownloadTypes.MathBoard);
            }
        }
    }
}
