/*
 * Shows one shared full-screen window that hosts a Chromium browser pointed at a netpad page for a
 * given file and access code, with overlay panels for the downloading, loading and error states.
 * UpdatePage records the file and starts fetching a code in the background. A worker thread waits
 * for that code, then the UI thread builds the page URL and asks the download helper whether the
 * local component can be used. The helper answers through InitialControlsStateAction, which either
 * attaches and navigates the browser or starts a download whose progress and timeout callbacks
 * drive AdjustControlsState. Closing hides the window instead of destroying it, and the expand
 * button fades it out before invoking CancelAction.
 */
using log4net;
using Newtonsoft.Json;
using RG.WPF.Math.Controls.Model;
using RG.WPF.Math.Controls.Tool;
using RG.WPF.Toolkit;
using Com.Zenvelin.Utils;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CefSharp;
using CefSharp.Wpf;
using RG.WPF.Toolkit.InputPaneRcw;
using Window = System.Windows.Window;
using Com.Zenvelin.Constant;
using Com.Zenvelin.CefHandler;
using System.Collections.Generic;
using Com.Zenvelin.WhiteBoard.Utils;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    [JsonObject(MemberSerialization.OptIn)]
    public partial class MathInsertWindow : Window
    {
        /// <summary>
        /// Shared instance, created lazily by Instance and reset to null by NetPadWindow_Closed;
        /// GetWindow reads it without creating one.
        /// </summary>
        private static MathInsertWindow instance = null;
        private static readonly object lockObj = new object();

        private log4net.ILog log;
        private string cardId;

        /// <summary>
        /// Invoked when the close fade finishes and then cleared by ClearAllEvent, so a caller must
        /// assign it again before each close.
        /// </summary>
        public Action CancelAction;
        private string id;
        private ChromiumWebBrowser chromiumWebBrowser;
        private TouchKeyboardEventManager touchKeyboardEventManager;
        /// <summary>
        /// Counts page reloads triggered by known script errors; UpdatePage resets it to zero when
        /// it switches to a different card.
        /// </summary>
        private int errorTimes = 0;

        Storyboard closeStory;

        public void SetInfo(object info)
        {
            // The as cast yields null for anything that is not a SaveMathInfo, replacing the
            // default instance created when the field is initialised.
            this.saveInfo = (info as SaveMathInfo);
        }

        public Button ExpandButton { get => cardchange; }

        public string Code { get; set; }
        public int FileID { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// Filled by GetCode's worker and cleared by UpdatePage after use; a non-null value means a
        /// fresh code is ready for the page URL.
        /// </summary>
        public string NowCode { get => nowCode; set => nowCode = value; }
        public bool IsShow { get => isShow; set => isShow = value; }
        private string nowCode;
        private bool isShow;

        /// <summary>
        /// Fire-and-forget; callers wait on NowCode instead of awaiting this. If the fetched code
        /// is null the fetch is repeated every second until a code arrives.
        /// </summary>
        private async void GetCode()
        {
            string code = await NetPadWebInterfaces.Main.GetCode();
            string key = code;
            // The retry loop runs on a thread-pool thread, so its one-second blocking sleeps do
            // not hold the calling thread.
            await Task.Run(async () =>
            {
                while (key == null)
                {
                    Thread.Sleep(1000);
                    key = await NetPadWebInterfaces.Main.GetCode();
                }
                // Publishing the code here is what releases the 200 ms polling loop in UpdatePage.
                NowCode = key.ToString();
            });
        }

        #region 单例模式   
        public static MathInsertWindow Instance
        {
            get
            {
                // The lock keeps two threads that read Instance at the same moment from each
                // constructing a window.
                lock (lockObj)
                {
                    if (instance == null)
                        instance = new MathInsertWindow();
                }

                return instance;
            }
        }

        #endregion

        private SaveMathInfo saveInfo = new SaveMathInfo();
        /// <summary>
        /// True when the next UpdatePage must navigate the browser; UpdatePage sets it per card and
        /// clears it once the load has been requested.
        /// </summary>
        public bool firstLoaded = true;
        /// <summary>
        /// URL of the netpad page for the current file and code; it is read when the browser is
        /// attached and in log messages.
        /// </summary>
        private string mathTemplatePath = string.Empty;
        private OnlineDownloadHelper onlineDownloadHelper = new OnlineDownloadHelper();

        /// <summary>
        /// 构造方法
        /// </summary>
        public MathInsertWindow()
        {
            this.id = Guid.NewGuid().ToString();
            InitializeComponent();
            this.cardchange.Click += Cardchange_Click;
            this.Left = 0;
            this.Top = 0;

            // Fade used by the expand button: a 0.15 s opacity animation on this window whose
            // completion fires CancelAction and then clears it.
            closeStory = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation();
            animation.Duration = TimeSpan.FromSeconds(0.15);
            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(OpacityProperty));
            closeStory.Children.Add(animation);
            closeStory.Completed += (s, a) =>
            {
                this.CancelAction?.Invoke();
                ClearAllEvent();
            };

            this.Loaded += (s, e) =>
            {
                // Full-screen sizing is applied each time the window raises Loaded.
                FullScreenHelper.StartFullScreen(this);
            };
        }


        public void UpdatePage(int id, string code, string name, string height, string cardId = null)
        {
            // A new or null card id forces a fresh load: firstLoaded is set, the error counter is
            // reset and the old page is blanked. Example: calling with cardId "A" and then "A"
            // again takes the else branch the second time, so the URL is rebuilt but the browser
            // is not navigated again.
            if (this.cardId != cardId || this.cardId == null)
            {
                LogUtil.Log.Debug("MathInsertWindow setIdAndCodeAndName cardId: " + cardId);
                firstLoaded = true;
                this.errorTimes = 0;
                if (chromiumWebBrowser != null)
                {
                    chromiumWebBrowser.Address = "";
                }
            }
            else
            {
                firstLoaded = false;
            }
            this.cardId = cardId;
            Code = code;
            FileID = id;
            FileName = name;
            GetCode();
            IsShow = true;
            // Polls every 200 ms on a worker thread until GetCode has set NowCode, then switches
            // to the UI thread to build the URL and start the load.
            Task.Run((() =>
            {
                while (NowCode == null)
                {
                    Thread.Sleep(200);
                }
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // Example: FileID 12 and NowCode "k1" give BaseUrl +
                    // "/netpad/index.html?fileID=12&code=k1".
                    string path = Constants.BaseUrl + "/netpad/index.html?fileID=" + FileID + "&code=" + NowCode;
                    mathTemplatePath = path;
                    if (firstLoaded)
                    {
                        // The helper reports back through InitialControlsStateAction, which
                        // navigates to mathTemplatePath when the component is usable and starts a
                        // download otherwise.
                        onlineDownloadHelper.InitialControlsState(InitialControlsStateAction, Constants.OnlineDownloadTypes.Math);
                        firstLoaded = false;
                    }
                    // Clearing the code makes the next UpdatePage wait for a newly fetched one
                    // instead of reusing this value.
                    NowCode = null;
                }));
            }));
        }

        private void Cardchange_Click(object sender, RoutedEventArgs e)
        {
            // Close is attempted first, the owner is brought forward if it is loaded and visible,
            // and then the fade starts; CancelAction runs only when that fade completes.
            Close();
            Window parentWindow = Owner;
            if (parentWindow != null && parentWindow.IsLoaded && parentWindow.IsVisible == true)
            {
                parentWindow.Activate();
            }
            closeStory.Begin(this, true);
        }

        private void MathInsertWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The logger is created here, so the methods that write to log depend on this handler
            // having run.
            log = log4net.LogManager.GetLogger(this.GetType().Name);
            this.IsShow = true;
            try
            {
                // The progress and timeout callbacks are registered before the state query, whose
                // answer arrives in InitialControlsStateAction. A failure is only logged, and the
                // window is still made visible.
                onlineDownloadHelper.Initial(OnlineDownladProgressAction, OnlineDownloadTimerOutAction);
                onlineDownloadHelper.InitialControlsState(InitialControlsStateAction, Constants.OnlineDownloadTypes.Math);
            }
            catch (Exception)
            {
                log.Debug("数学全屏预加载出错");
            }
            finally
            {
                this.Visibility = Visibility.Visible;
            }
        }

        private void MathInsertWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            onlineDownloadHelper.Dispose();
        }

        private void NetPadWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close keeps the singleton alive and only hides it, so Closed is not
            // raised and instance is not reset on this path.
            IsShow = false;
            this.Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// 清除订阅的所有事件
        /// </summary>
        public void ClearAllEvent()
        {
            this.CancelAction = null;
        }

        /// <summary>
        /// 拿到插入公式的单例
        /// </summary>
        /// <returns></returns>
        public static MathInsertWindow GetWindow()
        {
            return instance;
        }

        private void InitialControlsStateAction(Constants.OnlineDownloadTypes type, bool isCanUse)
        {
            // Callback from the download helper; answers for other download types are ignored.
            if (type != Constants.OnlineDownloadTypes.Math)
            {
                return;
            }
            //在线资源状态调整
            if (isCanUse)
            {
                //本地有wbres资源直接加载使用
                AdjustControlsState(1, "正在加载中，请稍候...", "本服务由<网络画板>提供");
                // Browser creation and navigation run on the window's dispatcher because this
                // callback can arrive from another thread. The browser is created once, at a fixed
                // 1920x1080 size, and reused afterwards.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (chromiumWebBrowser == null)
                    {
                        chromiumWebBrowser = new ChromiumWebBrowser { Width = 1920, Height = 1080 };
                        chromiumWebBrowser.KeyboardHandler = new CefKeyBoardHandler();
                    }
                    // Each handler is removed before it is added, so repeated calls, such as the
                    // first load and a later finished download, leave exactly one subscription.
                    chromiumWebBrowser.FrameLoadStart -= ChromiumWebBrowser_FrameLoadStart;
                    chromiumWebBrowser.FrameLoadStart += ChromiumWebBrowser_FrameLoadStart;
                    chromiumWebBrowser.FrameLoadEnd -= ChromiumWebBrowser_FrameLoadEnd;
                    chromiumWebBrowser.FrameLoadEnd += ChromiumWebBrowser_FrameLoadEnd;

                    chromiumWebBrowser.VirtualKeyboardRequested -= BrowserVirtualKeyboardRequested;
                    chromiumWebBrowser.IsBrowserInitializedChanged -= BrowserIsBrowserInitializedChanged;

                    chromiumWebBrowser.VirtualKeyboardRequested += BrowserVirtualKeyboardRequested;
                    chromiumWebBrowser.IsBrowserInitializedChanged += BrowserIsBrowserInitializedChanged;
                    // Navigates to the URL that UpdatePage built most recently.
                    chromiumWebBrowser.Address = mathTemplatePath;
                    viewBox.Child = chromiumWebBrowser;
                }));
            }
            else
            {
                AdjustControlsState(1, "正在下载网络画板组件0%...");
                onlineDownloadHelper.SendStartDownloadMsg(Constants.OnlineDownloadTypes.Math);
            }
        }

        private void BrowserIsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Once the native browser exists, its window is brought to the foreground on the UI
            // thread and a touch keyboard manager is bound to its handle; when the browser goes
            // away, that manager is disposed.
            if (Convert.ToBoolean(e.NewValue))
            {
                IBrowserHost browserHost = chromiumWebBrowser.GetBrowser().GetHost();
                var wp = browserHost.GetWindowHandle();
                if (wp != System.IntPtr.Zero)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        NativeMethods.SetForegroundWindow(wp);
                    });
                }
                touchKeyboardEventManager = new TouchKeyboardEventManager(browserHost.GetWindowHandle());
            }
            else
            {
                if (touchKeyboardEventManager != null)
                {
                    touchKeyboardEventManager.Dispose();
                }
            }
        }

        private void BrowserVirtualKeyboardRequested(object sender, VirtualKeyboardRequestedEventArgs e)
        {
            // The input pane is fetched and the browser is given focus; the pane is then hidden
            // for fields with no text input mode and shown for all others.
            IInputPane2 value = touchKeyboardEventManager.GetInputPane();
            log.Info(string.Format("BrowserVirtualKeyboardRequested == null :{0} , e.TextInputMopde = {1}", touchKeyboardEventManager == null, e.TextInputMode));
            chromiumWebBrowser.GetBrowser().GetHost().SetFocus(true);
            if (e.TextInputMode == CefSharp.Enums.TextInputMode.None)
            {
                value.TryHide();
                return;
            }
            value.TryShow();
            // The pane is shown once more after one second, on the UI thread.
            Task.Run(() =>
            {
                System.Threading.Thread.Sleep(1000);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    value.TryShow();
                });
            });
        }

        private void ChromiumWebBrowser_ConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            if (e.Level == LogSeverity.Error || e.Level == LogSeverity.Fatal)
            {
                LogUtil.Log.ErrorFormat("Window {0} , errorTimes{1} , Level {2} , Message {3} ",
                    "MathInsertWindow",
                    this.errorTimes,
                    e.Level.ToString(),
                    e.Message);
                //清算web超时报错、js报错，重载。
                if (e.Message.Contains("NetpadPreview is not defined") || e.Message.Contains("Cannot read property 'typed' of undefined"))
                {
                    this.errorTimes++;
                    if (this.errorTimes < 4)
                    {
                        chromiumWebBrowser.GetBrowser().Reload(true);
                    }
                    else
                    {
                        errorTimes = 0;
                    }
                }
            }
        }

        private void ChromiumWebBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Only frames with a parent, that is sub-frames, switch the view to the browser
                // (state 0); the main frame's load end does not change the panels.
                if (e.Frame.Parent != null)
                {
                    AdjustControlsState(0, "");
                    LogUtil.Log.Debug("MathInsertWindow ChromiumWebBrowser_FrameLoadEnd : " + mathTemplatePath);
                    this.Activate();
                }
            });
        }

        /// <summary>
        /// 数学全屏加载开始
        /// </summary>
        private void ChromiumWebBrowser_FrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {
            // Frame events are raised off the WPF UI thread, so the overlay update is marshalled
            // to it; every frame start, main or sub, shows the loading panel.
            this.Dispatcher.Invoke(() =>
            {
                LogUtil.Log.Debug("MathInsertWindow ChromiumWebBrowser_FrameLoadStart e.Frame.Parent: " + (e.Frame.Parent == null ? "null" : e.Frame.Parent.ToString()));
                AdjustControlsState(1, "正在展示中，请稍候...", "本服务由<网络画板>提供");
                this.Activate();
            });
        }

        /// <summary>
        /// 在线资源下载进度状态处理
        /// </summary>
        /// <param name="info"></param>
        private void OnlineDownladProgressAction(Utils.OnlineDownloadHelper.OnlineDownloadInfo info)
        {
            // Only Math downloads are handled here.
            if (info.DownloadType != Constants.OnlineDownloadTypes.Math)
            {
                return;
            }

            this.Dispatcher.Invoke(() =>
            {
                // Below 100 percent the panel shows a loading message while unzipping and the
                // percentage otherwise; for example, 42 gives "正在下载网络画板组件42%...". At 100, a usable
                // component is loaded into the browser, while an unusable one shows either the
                // timeout text or the generic failure text in the error panel.
                if (info.ProgressValue < 100)
                {
                    if (info.DownloadStep == Constants.OnlineDownloadSteps.unzipping)
                    {
                        AdjustControlsState(1, "正在加载中，请稍候...");
                        return;
                    }
                    AdjustControlsState(1, $"正在下载网络画板组件{info.ProgressValue}%...");
                    return;
                }
                if (info.IsCanUse)
                {
                    //加载起来
                    InitialControlsStateAction(Constants.OnlineDownloadTypes.Math, true);
                    return;
                }
                else
                {
                    //下载失败并且不能用
                    if (info.DownloadStep == Constants.OnlineDownloadSteps.Timeout)
                    {
                        AdjustControlsState(2, "网络不给力，请稍后再试");
                        return;
                    }
                    AdjustControlsState(2, "加载失败，请稍后再试");
                    return;
                }
            });
        }

        private void OnlineDownloadTimerOutAction(List<Constants.OnlineDownloadTypes> timeroutTypes)
        {
            foreach (Constants.OnlineDownloadTypes type in timeroutTypes)
            {
                if (type == Constants.OnlineDownloadTypes.Math)
                {
                    // When the Math download times out, data that is already usable switches the
                    // window to the browser view, where state 0 leaves the label text unchanged;
                    // otherwise the error panel shows the network message.
                    if (Constants.CheckOnlineDownloadDataIsCanUse(type))
                    {
                        AdjustControlsState(0, "正在下载网络画板组件0%...");
                    }
                    else
                    {
                        AdjustControlsState(2, "网络不给力，请稍后再试");
                    }
                }
            }
        }

        /// <summary>
        /// 整体状态调整
        /// </summary>
        /// <param name="windowState">0-正常；1-下载中；其它-异常</param>
        /// <param name="desc">描述</param>
        /// <param name="secondDesc">二级描述</param>
        private void AdjustControlsState(int windowState, string desc, string secondDesc = "")
        {
            // Re-enters itself on the application dispatcher when called from another thread, so
            // callers on download or browser threads can use it directly.
            if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Application.Current.Dispatcher.Invoke(() => AdjustControlsState(windowState, desc, secondDesc));
                return;
            }
            // Exactly one of the three areas is visible for states 0, 1 and 2; any other value
            // hides all three.
            this.viewBox.Visibility = windowState == 0 ? Visibility.Visible : Visibility.Hidden;
            this.spOnlineDownloadling.Visibility = windowState == 1 ? Visibility.Visible : Visibility.Hidden;
            this.spErrorDownload.Visibility = windowState == 2 ? Visibility.Visible : Visibility.Hidden;
            // desc reaches a label only in states 1 and 2.
            if (windowState == 1)
            {
                lblOnlineDownloadInfo.Text = desc;
            }
            else if (windowState == 2)
            {
                this.tbNetErrorName.Text = desc;
            }
            // An empty secondDesc collapses the second line, so leaving it out clears text left by
            // an earlier call.
            lblSecondOnlineDownloadInfo.Visibility = string.IsNullOrEmpty(secondDesc) ? Visibility.Collapsed : Visibility.Visible;
            lblSecondOnlineDownloadInfo.Text = secondDesc;
        }

        /// <summary>
        /// 重试
        /// </summary>
        private void BtnNetErrorTryagain_Click(object sender, RoutedEventArgs e)
        {
            // Retry restarts the download and shows 0% until the first progress callback arrives.
            AdjustControlsState(1, "正在下载网络画板组件0%...");
            onlineDownloadHelper.SendStartDownloadMsg(Constants.OnlineDownloadTypes.Math);
        }

        /// <summary>
        /// 关闭
        /// </summary>
        private void NetPadWindow_Closed(object sender, System.EventArgs e)
        {
            // Dropping the reference lets the next read of Instance build a new window.
            MathInsertWindow.instance = null;
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new WindowAutomationPeer(this);
        }
    }
}
