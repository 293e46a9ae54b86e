/*
 * Shows a full-screen preview of one poetry card by hosting a PoemPreviewControl built from a
 * PoetryCardControl and fitting it to 16:9. Leaving and inserting both end in a fade of the window
 * opacity from 1 to 0. In the cancel path, an "inside" window fades, runs CancelAction and closes
 * itself; any other Type hands the exit to OnExitButton subscribers. In the insert path, started
 * by the save button or by setInsertAfterLoad, the control writes a screenshot, the code waits for
 * the image file, and InsertAction receives the JSON and the image path. The window also mirrors
 * its visibility to the audio player and the more-poetry window.
 */
using log4net;
using Newtonsoft.Json;
using RG.WPF.Poetry.Controls;
using RG.WPF.Poetry.Controls.Enum;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Animation;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// 诗词预览
    /// </summary>
    public partial class PoetryPreviewWindow : Window
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 诗词卡片
        /// </summary>
        public Com.Zenvelin.WhiteBoard.Tools.ClassTools.PoetryCard PoetryCard { get; set; }
        /// <summary>
        /// 取消操作
        /// </summary>
        public Action CancelAction;
        /// <summary>
        /// 插入诗词图片及数据
        /// </summary>
        public Action<string, string> InsertAction;
        /// <summary>
        /// 语音播放器
        /// </summary>
        public AudioPlayer AudioPlayer { get; set; }
        /// <summary>
        /// 诗词窗口
        /// </summary>
        public PoetrySearchWindow SearchWindow;

        /// <summary>
        /// 类型 inside:工具框 outside:搜索诗词页面
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 是否为PPT预览
        /// </summary>
        public bool PptPreview { get; set; }

        private Storyboard closeStory;
        private Storyboard insertStory;
        private PoemPreviewControl ppc;

        #region 横向预览图
        /// <summary>
        /// 横向背景图比例
        /// </summary>
        const float HORIZONTAL_RATIO = 0.42f;
        #endregion 横向预览图

        private float ratio;

        private float baseHeight;

        /// <summary>
        /// 退出诗词预览按钮点击委托
        /// </summary>
        /// <param name="poemPreview"></param>
        public delegate void PoemPreviewExitButtonClickHandler(PoetryPreviewWindow poemPreview);
        /// <summary>
        /// 退出诗词预览事件
        /// </summary>
        public event PoemPreviewExitButtonClickHandler OnExitButton;

        /// <summary>
        /// Starts true; only BtnSaveClick sets it to false before the screenshot, so the save
        /// button and the post-load insert pass different flags to CreateElementScreenshot.
        /// </summary>
        private bool isNew = true;


        /// <summary>
        /// 诗词预览窗口
        /// </summary>
        /// <param name="pptPreview">是否为PPT预览</param>
        /// <param name="ratio">比例0.42f:横向预览</param>
        /// <param name="baseHeight"></param>
        /// <param name="cancelAction">取消回调</param>
        /// <param name="insertAction">插入回调</param>
        /// <param name="titleClick"></param>
        /// <param name="poetClick"></param>
        /// <param name="oClick"></param>
        /// <param name="iClick"></param>
        public PoetryPreviewWindow(
            PoetryCardControl poetryCardControl,
            bool pptPreview,
            bool isJson = false,
            float ratio = HORIZONTAL_RATIO,
            float baseHeight = 0,
            Action cancelAction = null,
            Action<string, string> insertAction = null,
            bool titleClick = false,
            bool poetClick = false,
            bool oClick = true,
            bool iClick = false,
            Window searchWindow = null)
        {
            InitializeComponent();

            // Pushes the window 7 px past the left and right edges of the work area and 7 px below
            // it, and makes the back panel match, so the preview covers the whole work area.
            this.Left = -7;
            this.Top = 0;
            this.Width = SystemParameters.WorkArea.Width + 14;
            this.Height = SystemParameters.WorkArea.Height + 7;
            this.backPanel.Width = this.Width;
            this.backPanel.Height = this.Height;

            CancelAction = cancelAction;
            InsertAction = insertAction;
            this.ratio = ratio;
            this.baseHeight = baseHeight;
            log.Debug($"诗词预览窗口: titleClick={titleClick}, poetClick={poetClick}, oClick={oClick}, iClick={iClick}");
            ppc = new PoemPreviewControl(poetryCardControl, titleClick, poetClick, oClick, iClick);
            ppc.PptPreview = pptPreview;
            ppc.SearchWindow = searchWindow;
            ppc.ExitButtonClick += OnExitButtonClick;
            ppc.Scene = TARGETSCENE.POETRY;
            // Fits 16:9 inside the window. For a 1920x1040 work area the window is 1934x1047, a
            // ratio of about 1.85, which is above 1.78, so the control is 1047 high and 1047/9*16
            // ≈ 1861.3 wide.
            if (this.Width / this.Height > 16.0 / 9.0) // 上下留空 
            {
                ppc.Height = this.Height;
                ppc.Width = this.Height / 9.0 * 16.0;
            }
            else
            {
                ppc.Width = this.Width;
                ppc.Height = this.Width / 16.0 * 9.0;
            }

            content.Children.Add(ppc);

            // Only JSON-based previews show the edit panel; otherwise it keeps its XAML
            // visibility.
            if (isJson)
            {
                dockpanel_edit.Visibility = Visibility.Visible;
            }

            // Both storyboards must exist before any exit or insert handler can call Begin on
            // them.
            InitStory();

            log.Debug($"诗词预览窗口: 宽={ppc.Width}, 高={ppc.Height}");
        }

        /// <summary>
        /// 退出诗词预览
        /// </summary>
        public void OnExitButtonClick(object sender, RoutedEventArgs e)
        {
            // Type is set by the creator after construction. A null or any value other than
            // "inside" raises OnExitButton, and if nobody subscribed, nothing happens and the
            // window stays open.
            if (Type == "inside")
            {
                closeStory.Begin(this, true);
            }
            else
            {
                OnExitButton?.Invoke(this);
            }
        }

        public void setInsertAfterLoad()
        {
            // Every call adds one more handler, so calling it twice would start the insert twice
            // after the control initializes.
            this.ppc.InitCompleted += (s, e) =>
            {
                insertStory.Begin(this, true);
            };
            log.Debug($"诗词预览窗口: 设置初始化完成插入回调");
        }

        /// <summary>
        /// 初始化窗口动画
        /// </summary>
        private void InitStory()
        {
            closeStory = new Storyboard();
            DoubleAnimation da1 = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.15)));
            closeStory.Children.Add(da1);
            Storyboard.SetTarget(da1, this);
            Storyboard.SetTargetProperty(da1, new PropertyPath(OpacityProperty));
            // Runs the cancel callback first, then closes the control's child windows, then closes
            // this window, so the callback still sees an open preview.
            closeStory.Completed += (s, a) =>
            {
                CancelAction?.Invoke();

                ppc?.CloseMorePoetryWindow();
                ppc?.ClosePotryPopupWindow();

                this.Close();

                log.Debug($"诗词预览窗口: 插入取消");
            };

            insertStory = new Storyboard();
            // The same fade animation is reused, so inserting also fades the window out over 0.15
            // s before the screenshot is taken.
            insertStory.Children.Add(da1);
            insertStory.Completed += (s, a) =>
            {
                Task.Delay(100);
                // When the audio player and its media player are present, their playback and BGM
                // positions go into the screenshot data; otherwise both are 0.
                string json = AudioPlayer?.PoetryMediaPlayer != null
                ? ppc.CreateElementScreenshot(isNew, AudioPlayer.PoetryMediaPlayer.CurrentSeconds, AudioPlayer.PoetryMediaPlayer.BGMSeconds)
                : ppc.CreateElementScreenshot(isNew, 0, 0);

                // The JSON must be an object with a "Path" key. A missing key makes the dictionary
                // indexer throw, and a non-string value becomes null, which FileInfo rejects.
                string img_path = JsonConvert.DeserializeObject<Dictionary<string, object>>(json)["Path"] as string;
                int i = 0;
                FileInfo logFileInfo = new FileInfo(img_path);

                // Polls up to 20 times at 100 ms intervals, about 2 s in all, until the file
                // exists and has at least 2048 bytes. After the last try, the insert goes ahead
                // anyway.
                while (!(logFileInfo.Exists && logFileInfo.Length >= 2048) && i < 20)
                {
                    i++;
                    log.Debug($"诗词图片异常, Exists = {logFileInfo.Exists}, Length = {(logFileInfo.Exists ? logFileInfo.Length : 0)}, 等待第{i}次, 路径 = {img_path}");
                    Thread.Sleep(100);
                    // FileInfo caches Exists and Length, so without Refresh the loop would never
                    // see the file being written.
                    logFileInfo.Refresh();
                }

                InsertAction?.Invoke(json, img_path);

                ppc?.CloseMorePoetryWindow();

                this.Close();

                log.Debug($"诗词预览窗口: 插入诗词, 诗词信息={json}");
            };
        }

        /// <summary>
        /// 保存横向图
        /// </summary>
        private void BtnSaveClick(object sender, RoutedEventArgs e)
        {
            // Closes the control's popup before the fade so it is not left over the presentation.
            isNew = false;
            ppc?.ClosePotryPopupWindow();
            insertStory.Begin(this, true);
        }

        #region 其他
        /// <summary>
        /// 点取消调
        /// </summary>
        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            // Cancel goes through the same Type-dependent exit logic as the control's exit button.
            OnExitButtonClick(this, null);
        }
        #endregion 其他

        #region 其他
        /// <summary>
        /// 窗口显示隐藏事件
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The audio player follows this window's visibility, and the more-poetry window
            // follows it only while its own IsHide flag is false.
            if (AudioPlayer != null) AudioPlayer.Visibility = this.Visibility;
            var morePoetryWindow = MorePoetryWindow.Instance;
            if (!morePoetryWindow.IsHide) morePoetryWindow.Visibility = this.Visibility;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Losing activation closes the control's popup so it does not stay above other
            // applications.
            ppc?.ClosePotryPopupWindow();
        }
        #endregion 其他
    }
}
