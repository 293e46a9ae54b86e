/*
 * Provides a single shared poetry search window that hides instead of closing and fades in and
 * out. Searching and selecting happen in poetryControl, whose events drive three paths. Closing
 * calls the fading Hide. Preview builds an "outside" PoetryPreviewWindow with an AudioPlayer,
 * hides this window, and shows it again when the preview exits. Insert pushes the chosen poems
 * into a lazily created PoetryExportWindow, clears the selection, hides this window and starts the
 * export. pHandel, set through setOwner, is the owner handle for the child windows and gets the
 * foreground after each hide.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using log4net;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using System.Reflection;
using RG.WPF.Poetry.Controls.Enum;
using RG.WPF.Poetry.Controls;
using Com.Zenvelin.Utils;
using System.Windows.Interop;
using Com.Zenvelin.SQLite.Model;
using Newtonsoft.Json;
using RG.WPF.Toolkit.Base;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// PoetrySearchWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PoetrySearchWindow : Window , IClassToolWindow
    {
        /// <summary>
        /// 实例
        /// </summary>
        private static PoetrySearchWindow instance = null;
        /// <summary>
        /// 对象锁
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// 操作状态
        /// </summary>
        public Action CancelAction;
        /// <summary>
        /// 插入回调
        /// </summary>
        public Action<string, string> InsertAction;

        /// <summary>
        /// Only a duration and the Opacity target are set on these animations here; Show and Hide
        /// start and stop them.
        /// </summary>
        private Storyboard show_storyboard;
        private Storyboard hide_storyboard;
        private DoubleAnimation animation1;
        private DoubleAnimation animation2;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Backing field for the lazy PoetryExportWindow property; it goes back to null when that
        /// window closes.
        /// </summary>
        private PoetryExportWindow poetryExportWindow;

        /// <summary>
        /// 诗词预览窗口
        /// </summary>
        private Window previewWindow;

        /// <summary>
        /// poetryExportWindow的getter
        /// </summary>
        public PoetryExportWindow PoetryExportWindow
        {
            get
            {
                // A new export window is created on first access and again after the previous one
                // has closed, so callers always get an open instance.
                if (poetryExportWindow is null)
                {
                    poetryExportWindow = new PoetryExportWindow();
                    poetryExportWindow.Closed += (sender, e) =>
                    {
                        poetryExportWindow = null;
                    };
                }
                return poetryExportWindow;
            }
        }

        /// <summary>
        /// 点击预览按钮事件
        /// </summary>
        public event RoutedEventHandler OnPreviewButton;

        /// <summary>
        /// 点击插入PPT按钮事件
        /// </summary>
        public event RoutedEventHandler OnInsertToPPTButton;

        /// <summary>
        /// 获取实例
        /// </summary>
        public static PoetrySearchWindow Instance
        {
            get
            {
                // The lock covers only the null check and creation, so concurrent first calls
                // cannot create two windows.
                lock (lockObj)
                {
                    if (instance == null)
                    {
                        instance = new PoetrySearchWindow();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// presentation的句柄
        /// </summary>
        public IntPtr pHandel = IntPtr.Zero;

        #region Ctor
        /// <summary>
        /// 构造
        /// </summary>
        private PoetrySearchWindow()
        {
            this.InitializeComponent();

            // poetryControl events are the only entry points to close, preview and insert.
            this.poetryControl.CloseWindow += OnCloseWindow;
            this.poetryControl.PrviewButtonClick += OnPreviewButtonClick;
            this.poetryControl.InsertToPPTButtonClick += OnInsertButtonClick;
            poetryControl.TargetScene = TARGETSCENE.POETRY;

            #region 动画
            this.show_storyboard = new Storyboard();
            animation1 = new DoubleAnimation();
            animation1.Duration = TimeSpan.FromSeconds(0.2);
            Storyboard.SetTarget(animation1, this);
            Storyboard.SetTargetProperty(animation1, new PropertyPath(OpacityProperty));
            this.show_storyboard.Children.Add(animation1);

            this.hide_storyboard = new Storyboard();
            animation2 = new DoubleAnimation();
            animation2.Duration = TimeSpan.FromSeconds(0.05);
            Storyboard.SetTarget(animation2, this);
            Storyboard.SetTargetProperty(animation2, new PropertyPath(OpacityProperty));
            this.hide_storyboard.Children.Add(animation2);

            // The overridden Hide only starts this fade; the real hide happens here, after focus
            // has gone back to the presentation window.
            this.hide_storyboard.Completed += (s, e) =>
            {
                NativeMethods.SetForegroundWindow(pHandel);
                base.Hide();
            };
            // Starts invisible and 20 px up; Show moves the window down 20 px and sets the opacity
            // to 1 before running the show animation.
            this.Opacity = 0;
            this.Top -= 20;
            #endregion
            this.Closing += (s, e) =>
            {
                // Close() is always cancelled and turned into an immediate hide, so the singleton
                // survives and instance is not reset by a normal close.
                e.Cancel = true;
                this.show_storyboard.Stop();
                this.hide_storyboard.Stop();
                base.Hide();
            };
            Closed += (s, e) => { instance = null; };
        }

        #endregion
        public new void Show()
        {
            // Sizes come from a 990x691 design scaled by the screen factor; for example, 1.25
            // gives 1237.5x863.75.
            this.Width = 990 * ScreenUtil.ActialWindowScale;
            this.Height = 691 * ScreenUtil.ActialWindowScale;
            base.Show();
            this.Activate();
            // Each Show moves the window down 20 px, so callers that show it again first move it
            // up 20 px to keep its place.
            this.Top += 20;
            this.Opacity = 1;
            show_storyboard.Begin(this, true);
        }

        public new void Hide()
        {
            // Stopping both storyboards first makes sure a running fade-in cannot override the
            // fade-out.
            show_storyboard.Stop();
            hide_storyboard.Stop();
            hide_storyboard.Begin(this, true);
        }

        /// <summary>
        /// 获取选中的诗词名
        /// </summary>
        /// <returns></returns>
        public PoetryInfo getPoetryInfo()
        {
            return poetryControl.getPoetryInfo();
        }

        /// <summary>
        /// 获取诗人信息
        /// </summary>
        /// <returns></returns>
        public PoetryAuthor getAuthorInfo()
        {
            return poetryControl.getPoetryAuthor();
        }

        /// <summary>
        /// 操作取消接口
        /// </summary>
        public void Cancel()
        {
        }

        /// <summary>
        /// 设置父元素的句柄
        /// </summary>
        /// <param name="presentationHandle"></param>
        public void setOwner(IntPtr presentationHandle)
        {
            pHandel = presentationHandle;
        }


        private void OnCloseWindow(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed; the exception is
                // logged instead of being passed on.
                base.OnMouseLeftButtonDown(e);
                this.DragMove();
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("PoetrySearchWindow Window_MouseLeftButtonDown Error: " + ex);
            }
        }

        /// <summary>
        /// 退出预览
        /// </summary>
        public void OnClickExitPreview(PoetryPreviewWindow poemPreview)
        {
            // Reached through OnExitButton because previews from here have Type "outside". It
            // closes the preview, hides the audio player and shows the search window again at its
            // previous height.
            poemPreview.Close();
            AudioPlayerWindow.Instance.PlayerHiden();
            PoetrySearchWindow.Instance.Top -= 20;
            PoetrySearchWindow.Instance.Show();
            log.Debug($"诗词搜索 预览返回");
        }

        private void OnPreviewButtonClick(object sender, RoutedEventArgs e)
        {
            GernerMethod.SendDotModel(DotOperaType.POETRY, "poetry", 0);
            var poetryCardControl = new PoetryCardControl();//卡片数据
            poetryCardControl.Poetry = getPoetryInfo();
            poetryCardControl.Author = getAuthorInfo();
            // Arguments are positional: PPT preview, not JSON, horizontal ratio 0.42, base height
            // 0, this window's callbacks, only oClick enabled, and this window as the search
            // window.
            PoetryPreviewWindow poemPreviewWindow = new PoetryPreviewWindow(
                    poetryCardControl,
                    true,
                    false,
                    0.42f,
                    0,
                    this.CancelAction,
                    this.InsertAction,
                    false,//titleClick
                    false,//poetClick
                    true,//oClick
                    false,//iClick
                    this
                );

            poemPreviewWindow.PptPreview = true;
            poemPreviewWindow.ShowInTaskbar = false;//任务栏显示
            // "outside" makes the exit button raise OnExitButton, which returns here, instead of
            // fading the preview closed.
            poemPreviewWindow.Type = "outside";

            poemPreviewWindow.AudioPlayer = new AudioPlayer() { PoetryInfo = poetryCardControl.Poetry }; //诗词音频播放事件

            poemPreviewWindow.OnExitButton += OnClickExitPreview; //退出诗词
            previewWindow = poemPreviewWindow;
            //初始化播放器，当出现页面的时候才绑定
            AudioPlayerWindow.Instance.UpdateMediaPlayer(poemPreviewWindow.AudioPlayer, true);
            initAudioPlayer();
            poemPreviewWindow.Show();
            // The preview is topmost only while it is shown and its owners are set up; afterwards
            // it goes back to normal stacking under the presentation handle.
            poemPreviewWindow.Topmost = true;
            WindowUtil.SetOwnerHandle(poemPreviewWindow, pHandel);
            AudioPlayerWindow.Instance.Owner = poemPreviewWindow;
            MorePoetryWindow.Instance.Owner = poemPreviewWindow;
            poemPreviewWindow.Topmost = false;
            this.Hide();
            log.Debug($"诗词搜索 预览诗词: 标题 {poetryCardControl.Poetry.Title}, 诗人 {poetryCardControl.Poetry.Author}");
        }

        private void initAudioPlayer()
        {
            var scSize = ScreenUtil.ScalSize;
            // The player window is always sized for 1920x1080, whatever the screen size.
            AudioPlayerWindow.Instance.UpdateSize(1920, 1080);
        }

        /// <summary>
        /// 从搜索框直接插入到pp
        /// </summary>
        /// <param name="info"></param>
        /// <param name="author"></param>
        public void DynamicInsertPoetry(PoetryInfo info, PoetryAuthor author)
        {
            // Closes any open preview through its exit logic first; for "outside" previews that
            // calls OnClickExitPreview, which shows this window again before the Hide below.
            foreach (Window window in Application.Current.Windows)
            {
                if(window is PoetryPreviewWindow)
                {
                    (window as PoetryPreviewWindow).OnExitButtonClick(this, null);
                }
            }
            // Order: set the callback, queue the item, set the owner, show, clear the checkboxes,
            // hide this window, then export.
            PoetryExportWindow?.SetInsertAction(this.InsertAction);
            PoetryExportWindow?.AddExportItem(info, author);
            WindowUtil.SetOwnerHandle(this.PoetryExportWindow, pHandel);
            PoetryExportWindow?.Show();
            this.poetryControl.InvokeCheckAll(false);
            this.Hide();//为了保证全局 只能在toolframe里才能插入 所以先hide搜索窗口
            //因为export大小和摄像头传过来的一样 所以显示出来不会遮挡
            PoetryExportWindow?.ExportItems();
        }

        private void OnInsertButtonClick(object sender, RoutedEventArgs e)
        {
            PoetryExportWindow?.SetInsertAction(this.InsertAction);
            // Queues one export item per selected entry. With no selection the queue stays empty,
            // and the export window hides itself as soon as it is shown.
            foreach(var item in this.poetryControl.Select_Items)
            {
                GernerMethod.SendDotModel(DotOperaType.POETRY, "poetry", 0);
                PoetryExportWindow?.AddExportItem(item.Poetry, item.Author);
            }
            WindowUtil.SetOwnerHandle(this.PoetryExportWindow, pHandel);
            PoetryExportWindow?.Show();
            this.poetryControl.InvokeCheckAll(false);
            this.Hide();//为了保证全局 只能在toolframe里才能插入 所以先hide搜索窗口
            //因为export大小和摄像头传过来的一样 所以显示出来不会遮挡
            PoetryExportWindow?.ExportItems();
        }
    }
}
