/*
 * Hosts a movable audio player window shared through a lazily created singleton. The constructor
 * places its own player control in the viewbox. UpdateMediaPlayer can swap in an external control,
 * but only one that has no parent. Size and position follow a 1920x1080 reference layout:
 * InitSizeAndPosition sets them once, and UpdateSize sets them again whenever DpiUtil reports a
 * display change. Visibility changes are passed on to the player so it switches between hidden and
 * shown modes, and closing the window clears the singleton so the next Instance access builds a
 * new one.
 */
using Com.Zenvelin.Internal;
using Com.Zenvelin.Utils;
using log4net;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Com.Zenvelin.WhiteBoard.Tools;
using System.Reflection;
using Com.Zenvelin.WhiteBoard.Utils;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// AudioPlayerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AudioPlayerWindow : Window
    {
        readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Lock taken only by the Instance getter, so that concurrent first accesses create a
        /// single window.
        /// </summary>
        private static object lockObj = new object();

        /// <summary>
        /// Stored by the first InitSizeAndPosition call. Left and Top come from the caller, while
        /// Right and Bottom hold the actual window size divided by DpiUtil.ActialWindowScale.
        /// PlayerShown logs its Bottom and Right.
        /// </summary>
        private LRect rect;
        
        public static AudioPlayerWindow Instance
        {
            get
            {
                lock(lockObj)
                {
                    // After OnClosed sets _instance to null, the next access creates a fresh
                    // window.
                    if (null == _instance)
                    {
                        _instance = new AudioPlayerWindow();
                    }
                }
                return _instance;
            }
        }
        private static AudioPlayerWindow _instance;

        /// <summary>
        /// Set to true by PlayerShown and to false by PlayerHiden.
        /// </summary>
        public bool HasPoemPreView { get; set; }

        /// <summary>
        /// 媒体组件播音器
        /// </summary>
        public RG.WPF.Poetry.Controls.AudioPlayer AudioPlayer { get; set;}
        public WhiteBoardCanvas OwnerCanvas { get; set; }      

        /// <summary>
        /// Limits InitSizeAndPosition to one run per window. That method multiplies the current
        /// Width and Height, so repeated calls would compound the scale.
        /// </summary>
        private bool isFirstLoad = true;

        public AudioPlayerWindow()
        {
            InitializeComponent();
            AudioPlayer = new RG.WPF.Poetry.Controls.AudioPlayer();
            // The player gets this window as its owner before it is placed in the viewbox, which
            // scales it with the window size.
            AudioPlayer.OwnerWindow = this;
            viewbox.Child = AudioPlayer;
            DpiUtil.DisplaySettingsChanged += DpiUtil_DisplaySettingsChanged;
            this.IsVisibleChanged += This_IsVisibleChanged;
        }

        /// <summary>
        /// 获得播放的古诗卡ID
        /// </summary>
        /// <returns>古诗卡ID</returns>
        public string GetPoetryCardID()
        {
            // Returns the Id of the poetry card in the owner canvas's poem preview. If the canvas,
            // the preview or the card is null, it returns an empty string.
            if(null != OwnerCanvas)
            {
                var poemPreview = OwnerCanvas.PoemPreview;
                if(null!= poemPreview && null!= poemPreview.PoetryCard)
                {
                    return poemPreview.PoetryCard.Id;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 设置播放器模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void This_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (null == AudioPlayer) return;
            // NewValue arrives boxed, so Equals is used. A false value means the window has just
            // become hidden.
            if (Equals(e.NewValue, false))
            {
               AudioPlayer.SetHidenMode();
            }
            else
            {
                AudioPlayer.SetShownMode();
            }
        }

        private void DpiUtil_DisplaySettingsChanged(object sender, EventArgs e)
        {
            UpdateSize(DpiUtil.ActualWindowSize.Width, DpiUtil.ActualWindowSize.Height);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove has to run while the left button is down, which holds inside this handler.
            // It lets a press anywhere on the window move it.
            this.DragMove();
        }

        protected override void OnClosed(EventArgs e)
        {
            // A closed WPF window cannot be shown again, so the singleton is dropped and Instance
            // builds a new window on next use.
            _instance = null;
            base.OnClosed(e);
        }

        /// <summary>
        /// 播放器隐藏
        /// </summary>
        public void PlayerHiden()
        {
            this.HasPoemPreView = false;
            this.Hide();
        }

        /// <summary>
        /// 播放器显示
        /// </summary>
        public void PlayerShown()
        {
            this.HasPoemPreView = true;
            this.log.Info(string.Format("音频调试信息：rect信息 Top:{0} " + "Left:{1}", this.rect.Bottom.ToString(), this.rect.Right.ToString()));
            this.Show();
            this.log.Info(string.Format("调试信息：音频已显示 Top:{0}" + " Left:{1} Height:{2} Width:{3}", Top.ToString(), Left.ToString(), Height.ToString(), Width.ToString()));
        }

        /// <summary>
        /// 设置暂停状态
        /// </summary>
        public void Pause()
        {
            AudioPlayer.PlayStatus = "暂停";
        }

        /// <summary>
        /// 更具窗口比例调整播放器窗体位置
        /// </summary>
        /// <param name="parentWidth">父元素宽度</param>
        /// <param name="parentHeight">父元素高度</param>
        public void UpdateSize(double parentWidth = 1920, double parentHeight = 1080)
        {
            // Scales a 495x95 window from the 1920x1080 reference and docks it to the right edge,
            // 135 scaled units above the bottom; that gap uses the horizontal factor. Example: a
            // 3840x2160 parent gives a scale of (2,2), a size of 990x190, Left 2850 and Top
            // 2160-(190+270)=1700.
            Point scaling = new Point(parentWidth /1920, parentHeight / 1080);
            Width =  495 * scaling.X;
            Height = 95 * scaling.Y;

            Left = 1920 * scaling.X - Width;
            Top = 1080 * scaling.Y - (Height + 135 * scaling.X);
        }

        /// <summary>
        /// 更新当前播放器媒体对象的音量
        /// </summary>
        /// <param name="audioPlayer"></param>
        /// <param name="show">true：修改后显示播放器窗口</param>
        public void UpdateMediaPlayer(RG.WPF.Poetry.Controls.AudioPlayer audioPlayer, bool show=true)
        {
            // A null player is ignored.
            if(null!= audioPlayer)
            {
                //创建更新控件的引用
                if(object.Equals(null, audioPlayer.Parent))
                {
                    // Only a parentless player is adopted into this window's viewbox. Otherwise
                    // the current AudioPlayer is kept and only reset.
                    if (null == audioPlayer.OwnerWindow)
                    {
                        audioPlayer.OwnerWindow = this;
                    }
                    AudioPlayer = audioPlayer;
                    viewbox.Child = AudioPlayer;
                }

                AudioPlayer.PlayStatus = "暂停";
                // Re-applies the media player's control volume through the method that does not
                // register a change. The window is then shown or hidden through the singleton.
                AudioPlayer.SetVolumnWithOutChange(AudioPlayer.PoetryMediaPlayer.ControlVolume);
                if (show)
                {
                    _instance.PlayerShown();

                }
                else
                {
                    _instance.PlayerHiden();
                }
            }
        }
        
        /// <summary>
        /// 播放窗口初始化
        /// 需要保证黑板的比例满足要求16：9
        /// </summary>
        /// <param name="scaling">比例调整系数</param>
        /// <param name="rect">目标显示区域</param>
        internal void InitSizeAndPosition(Point scaling, LRect rect)
        {
            // Multiplies the window by the screen's ratio to 1920x1080 and by the caller's factor.
            // It then docks the window to the bottom-right of the stored rect, 135 scaled units
            // above its bottom. Example: a 1920x1080 screen, scaling (1,1), a rect ending at
            // 1920x1080 and a 495x95 window give Left 1425 and Top 1080-(95+135)=850.
            if (isFirstLoad)
            {
                float scaleX, scaleY;
                scaleX = (float)(DpiUtil.ScreenSize.Width / 1920);
                scaleY = (float)(DpiUtil.ScreenSize.Height / 1080);
                this.rect = new LRect { Left=rect.Left, Top=rect.Top, Right=(int)(DpiUtil.ActualWindowSize.Width/ DpiUtil.ActialWindowScale), Bottom = (int)(DpiUtil.ActualWindowSize.Height / DpiUtil.ActialWindowScale) };
                Height *= scaleY * scaling.Y;
                Width *= scaleX * scaling.X;

                Left = this.rect.Right * scaleX * scaling.X - Width;
                Top = this.rect.Bottom * scaleY * scaling.Y - (Height + 135 * scaleY * scaling.X);

                isFirstLoad = false;
                this.log.Info(string.Format("音频调试信息：音频已初始化 Top:{0}" + " Left:{1} Height:{2} Width:{3}", Top.ToString(), Left.ToString(), Height.ToString(), Width.ToString()));
                // This line logs the rect argument, not the stored field.
                this.log.Info(string.Format("音频调试信息：初始化时rect信息 Top:{0} " + "Left:{1}", rect.Bottom.ToString(), rect.Right.ToString()));
            }
        }
    }
}
