/*
 * Plays one course audio or video source inside a WPF control built around an FFME MediaElement,
 * which is created on each Loaded and removed on each Unloaded. Setting PlayPath opens the source.
 * When it opens, Media_MediaOpened sets the progress range and calls Media_SeekingEnded, which
 * starts playback unless isMediaStop is set. The flags isChangeSlider, isDownWindow and
 * isMediaStop are shared by the slider, window-mouse and media event handlers. They decide whether
 * playback or a user drag moves the progress slider, and whether a finished seek resumes play.
 * Previous/next navigation is handed to subscribers through Func<bool> events, two dispatcher
 * timers drive the buffering prompt and the download bar, and a loading animation runs on its own
 * STA thread behind a HostVisual.
 */
using Com.Zenvelin.Component.Tras;
using Com.Zenvelin.Courseware.Dictionaries;
using Com.Zenvelin.Courseware.ViewModels;
using Com.Zenvelin.Courseware.WebInteraction;
using Com.Zenvelin.Utils;
using log4net;
using RG.WPF.Toolkit.Controls.Helper;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using Unosquare.FFME;
using Unosquare.FFME.Common;

namespace Com.Zenvelin.Courseware.UserControls
{
    /// <summary>
    /// MultiMediaPlayer.xaml 的交互逻辑
    /// </summary>
    public partial class MultiMediaPlayer : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// One logger for the declaring type, shared by every handler below for debug and error
        /// output.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Storyboard taken from the "audioStory" resource on each Loaded; every start or stop of
        /// it is guarded by HasAudio, so it only runs for audio sources.
        /// </summary>
        private Storyboard story = null;
        /// <summary>
        /// Drives the buffering prompt. A null value means no prompt is active, and ShowBufferMsg
        /// only creates a new one when it is null. Media_MediaEnded sets it to null so the next
        /// BufferTimer_tick closes the prompt.
        /// </summary>
        private DispatcherTimer mediaBufferTimer = null;
        /// <summary>
        /// Timer for the loading-dot animation, assigned in StackPanel_Loaded and left stopped
        /// until ShowBufferMsg starts it; BufferTimer_tick stops it again.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// 100 ms timer that fills the download bar. It is created in MediaPlayer_Loaded only while
        /// null, and MediaPlayer_UnLoaded nulls it so the next load builds a new one.
        /// </summary>
        private DispatcherTimer mediaDownLoadTimer;
        /// <summary>
        /// A new element is built on each Loaded and removed from gridVideo on Unloaded, so its
        /// events are attached and detached in matching pairs.
        /// </summary>
        private Unosquare.FFME.MediaElement media = null;
        /// <summary>
        /// Set to true after previous/next and after playback ends. While true, Media_SeekingEnded
        /// does not resume playback and Media_BufferingStarted shows no buffering prompt.
        /// </summary>
        private bool isMediaStop;
        /// <summary>
        /// Flags that keep CheckMute from repeating its player-muted and system-muted warnings.
        /// They are cleared when the path changes, when media opens and when it ends.
        /// </summary>
        public bool PlayerVoiceMuteNotification = false;
        public bool SystemVoiceMuteNotification = false;
        /// <summary>
        /// Id sent to GetCoursewareDetailById by the retry button when no play path is known yet.
        /// </summary>
        public long FileId { get; set; }

        /// <summary>
        /// Starts with an empty handler so every setter can raise the event without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (sender, e) => { };

        /// <summary>
        /// 是否有音频
        /// </summary>
        public bool HasAudio
        {
            get
            {
                // True only for SourceType.音频. Every other source type counts as video for the
                // storyboard and audio-cache decisions.
                return sourceType == SourceType.音频;
            }
        }

        private string playPath;

        public string PlayPath
        {
            get
            {
                return playPath;
            }
            set
            {
                // The mute warnings are re-armed only for a different path, so setting the same
                // path again does not show them a second time.
                if (playPath != value)
                {
                    SystemVoiceMuteNotification = false;
                    PlayerVoiceMuteNotification = false;
                }
                playPath = value;
                // A null path is stored without opening anything. A non-null path is opened
                // through the element built in MediaPlayer_Loaded, and the previous/next buttons
                // take clicks again.
                if (value != null)
                {
                    media.Open(new Uri(value));
                    btnNext.IsHitTestVisible = true;
                    btnPre.IsHitTestVisible = true;
                }
            }
        }

        /// <summary>
        /// 是否由播放进度更新滑动条
        /// </summary>
        private bool isChangeSlider = true;

        private string curTime;

        public string CurTime
        {
            get
            {
                return curTime;
            }
            set
            {
                curTime = value;
                PropertyChanged(this, new PropertyChangedEventArgs("CurTime"));
            }
        }

        private string totalTime;

        public string TotalTime
        {
            get
            {
                return totalTime;
            }
            set
            {
                totalTime = value;
                PropertyChanged(this, new PropertyChangedEventArgs("TotalTime"));
            }
        }

        private string volumn = "100";

        public string Volumn
        {
            get
            {
                return volumn;
            }

            set
            {
                volumn = value;
                PropertyChanged(this, new PropertyChangedEventArgs("Volumn"));
            }
        }

        private bool isChecked;

        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
            }
        }

        /// <summary>
        /// 当前播放进度
        /// </summary>
        private double curProgress = 0;

        public double CurProgress
        {
            get
            {
                return curProgress;
            }
            set
            {
                curProgress = value;
                // Only minutes and seconds are shown, so hours drop out: 3725 seconds gives
                // 1:02:05 and is shown as 02:05.
                TimeSpan t = TimeSpan.FromSeconds(curProgress);
                var curTime = string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);
                CurTime = curTime;
                PropertyChanged(this, new PropertyChangedEventArgs("CurProgress"));
            }
        }
        private double downLoadProgress = 0;

        public double DownLoadProgress
        {
            get
            {
                return downLoadProgress;
            }
            set
            {
                downLoadProgress = value;
                // The TimeSpan is built but not used; only the raw value is published.
                TimeSpan t = TimeSpan.FromSeconds(downLoadProgress);
                PropertyChanged(this, new PropertyChangedEventArgs("DownLoadProgress"));
            }
        }

        /// <summary>
        /// 总时间
        /// </summary>
        private double totalProgress = 0.1;

        public double TotalProgress
        {
            get
            {
                return totalProgress;
            }
            set
            {
                totalProgress = value;
                TimeSpan t = TimeSpan.FromSeconds(totalProgress);
                var totalTime = string.Format("{0:D2}:{1:D2}", t.Minutes, t.Seconds);
                TotalTime = totalTime;
                PropertyChanged(this, new PropertyChangedEventArgs("TotalProgress"));
            }
        }

        /// <summary>
        /// 音量
        /// </summary>
        private double curVolumn = 1;

        public double CurVolumn
        {
            get
            {
                return curVolumn;
            }
            set
            {
                curVolumn = value;
                // The 0–1 volume is shown as a truncated percentage, for example 0.756 becomes
                // "75".
                Volumn = ((int)(curVolumn * 100)).ToString() ?? "";
                PropertyChanged(this, new PropertyChangedEventArgs("CurVolumn"));
            }
        }

        private bool isFirst;

        public bool IsFirst
        {
            get
            {
                return isFirst;
            }
            set
            {
                isFirst = value;
                // Being the first item disables the previous button; IsLast does the same for the
                // next button.
                btnPre.IsEnabled = !isFirst;
            }
        }

        private bool isLast;

        public bool IsLast
        {
            get
            {
                return isLast;
            }
            set
            {
                isLast = value;
                btnNext.IsEnabled = !isLast;
            }
        }

        private SourceType sourceType;

        public SourceType SourceType
        {
            get
            {
                return sourceType;
            }
            set
            {
                sourceType = value;
            }
        }

        /// <summary>
        /// 切换上一个/下一个的事件定义
        /// </summary>
        public event Func<bool> OnPreviewousClicked;

        public event Func<bool> OnNextClicked;

        public MultiMediaPlayer()
        {
            InitializeComponent();

            //配置绑定源
            this.DataContext = this;
            // Blocks the constructor until the background thread has built the loading animation
            // visual, or has failed to.
            MutiCreateElement();
            this.Loaded += MediaPlayer_Loaded;
            this.Unloaded += MediaPlayer_UnLoaded;
        }

        private void MediaPlayer_UnLoaded(object sender, RoutedEventArgs e)
        {
            // Volume is zeroed and playback paused and stopped before the element is removed from
            // gridVideo and its handlers are detached; the next Loaded builds a fresh element.
            media.Volume = 0;
            cbVolumn.IsChecked = false;
            cbVolumn.IsHitTestVisible = true;
            media.Pause();
            media.Stop();
            if (mediaDownLoadTimer != null)
            {
                mediaDownLoadTimer.Stop();
                mediaDownLoadTimer = null;
            }
            gridVideo.Children.Remove(media);
            story = null;
            UnInitializeMediaEvents();
        }

        /// <summary>
        /// Initializes the media events.
        /// </summary>
        private void InitializeMediaEvents()
        {
            // The handlers attached here must match those removed in UnInitializeMediaEvents,
            // because every Loaded attaches them to a new element and every Unloaded detaches
            // them.
            media.MediaInitializing += Media_MediaInitializing;
            media.MediaOpened += Media_MediaOpened;
            media.MediaEnded += Media_MediaEnded;
            media.AudioDeviceStopped += OnAudioDeviceStopped;
            media.MessageLogged += OnMediaMessageLogged;
            media.PositionChanged += Media_PositionChanged; ;
            media.SeekingEnded += Media_SeekingEnded;
            media.SeekingStarted += Media_SeekingStarted;
            media.MediaFailed += Media_MediaFailed;
            media.BufferingStarted += Media_BufferingStarted;
            media.MediaStateChanged += Media_MediaStateChanged;
            media.MediaOpening += OnMediaOpening;
        }

        /// <summary>
        /// Position captured when a seek starts. The slider release handlers only call CheckMute
        /// when it equals zero, meaning the seek began from the start of the media.
        /// </summary>
        TimeSpan? lastSeekTime = TimeSpan.Zero;
        private void Media_SeekingStarted(object sender, EventArgs e)
        {
            if (media != null)
            {
                lastSeekTime = media.ActualPosition;
            }
        }

        /// <summary>
        /// Uninitializes the media events.
        /// </summary>
        private void UnInitializeMediaEvents()
        {
            media.MediaOpened -= Media_MediaOpened;
            media.SeekingEnded -= Media_SeekingEnded;
            media.SeekingStarted -= Media_SeekingStarted;
            media.MediaEnded -= Media_MediaEnded;
            media.AudioDeviceStopped -= OnAudioDeviceStopped;
            media.MessageLogged -= OnMediaMessageLogged;
            media.MediaFailed -= Media_MediaFailed;
            media.BufferingStarted -= Media_BufferingStarted;
            media.MediaStateChanged -= Media_MediaStateChanged;
            media.PositionChanged -= Media_PositionChanged; ;
            media.MediaOpening -= OnMediaOpening;
            media.MediaInitializing -= Media_MediaInitializing;
        }

        /// <summary>
        /// MediaPlayer加载完毕事件
        /// </summary>
        private bool isFirstLoad = true;

        private void MediaPlayer_Loaded(object sender, RoutedEventArgs e)
        {
            log.Debug("MediaPlayer_Loaded:");
            try
            {
                if (isFirstLoad)
                {
                    isFirstLoad = false;

                    // Window-wide handlers record whether a left press began outside the slider,
                    // so a press elsewhere that moves over the slider does not start a drag.
                    Window.GetWindow(this).MouseLeftButtonDown += Window_MouseLeftButtonDown;
                    Window.GetWindow(this).MouseLeftButtonUp += Window_MouseLeftButtonUp;
                }

                TotalProgress = 0.1;
                IsChecked = false;
                double iv;
                // Volume is saved per user under "MediaVolume" plus the user id (see
                // PopVolume_Closed); if the stored text does not parse, the current volume stays.
                if (double.TryParse(DataLayer.Instance.GetConfig("MediaVolume" + CoursewareGlobal.CoursewareUserModel.Id.ToString()), out iv))
                {
                    CurVolumn = iv;
                }
                
                // Each load takes the storyboard from the resources again, because Unloaded sets
                // it to null.
                story = (Storyboard)this.Resources["audioStory"];

                BrushConverter bc = new BrushConverter();
                    // LoadedBehavior Stop keeps a newly opened source from playing by itself;
                    // playback starts later through Media_SeekingEnded, called from
                    // Media_MediaOpened.
                    media = new Unosquare.FFME.MediaElement
                         {
                             Stretch = System.Windows.Media.Stretch.Uniform,
                             StretchDirection = System.Windows.Controls.StretchDirection.Both,
                             LoadedBehavior = Unosquare.FFME.Common.MediaPlaybackState.Stop,
                             Background = System.Windows.Media.Brushes.Transparent
                         };
                    
                    gridVideo.Children.Add(media);
                    InitializeMediaEvents();

                if (mediaDownLoadTimer == null)
                {
                    mediaDownLoadTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
                    mediaDownLoadTimer.Tick += DownloadProgressTimer_tick;
                    mediaDownLoadTimer.Start();
                }
            }
            catch (Exception err)
            {
                log.Error("MediaPlayer_Loaded" + err);
            }

        }

        private bool isDownWindow = false;
        /// <summary>
        /// A stylus press is ignored here because the stylus handlers on the slider handle it.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.IsStylusOver)
            {
                return;
            }
            isDownWindow = true;
        }
        private void Window_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.IsStylusOver)
            {
                return;
            }
            // Releasing anywhere ends a slider drag, so the playback position drives the slider
            // again.
            isDownWindow = false;
            isChangeSlider = true;
        }

        /// <summary>
        /// PlayerPre
        /// </summary>
        private void BtnPre_Click(object sender, RoutedEventArgs e)
        {
            // The reset is queued with BeginInvoke on the UI dispatcher, so it runs after this
            // handler returns, after OnPreviewousClicked has been called. It zeroes progress, sets
            // isMediaStop and stops the media and download timer.
            try
            {
                gridLoading.Visibility = Visibility.Visible;
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    isChangeSlider = false;
                    DownLoadProgress = 0;
                    TotalProgress = 0.1;
                    CurProgress = 0;
                    isMediaStop = true;
                    media.Pause();
                    media.Stop();
                    mediaDownLoadTimer.Stop();

                }));
                tbLoadingIcon.Text = (SourceType == SourceType.视频 ? SR.GetString("icon_file_video_2") : SR.GetString("icon_file_mp3_2"));

                // The loading overlay is shown even without a subscriber, but the button states
                // only change with one: the return value says whether the new item is first.
                if (OnPreviewousClicked != null)
                {
                    gridLoading.Visibility = Visibility.Visible;
                    var isfirst = OnPreviewousClicked();
                    btnPre.IsEnabled = !isfirst;
                    btnNext.IsEnabled = true;
                }
            }
            catch (Exception er)
            {
                log.Error("BtnPre_Click：" + er);
            }
        }

        /// <summary>
        /// PlayerNext
        /// </summary>
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the previous button, nothing happens here without a subscriber. With one, the
            // same deferred reset is queued, and the return value says whether the new item is
            // last.
            try
            {
                if (OnNextClicked != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        isChangeSlider = false;
                        DownLoadProgress = 0;
                        TotalProgress = 0.1;
                        CurProgress = 0;
                        isMediaStop = true;
                        media.Pause();
                        media.Stop();
                        mediaDownLoadTimer.Stop();
                    }));
                    gridLoading.Visibility = Visibility.Visible;
                    tbLoadingIcon.Text = (SourceType == SourceType.视频 ? SR.GetString("icon_file_video_2") : SR.GetString("icon_file_mp3_2"));
                    var islast = OnNextClicked();
                    btnNext.IsEnabled = !islast;
                    btnPre.IsEnabled = true;
                }
            }
            catch (Exception er)
            {
                log.Error("BtnNext_Click：" + er);
            }
        }

        /// <summary>
        /// PlayerPlay
        /// </summary>
        private void CbPlay_Click(object sender, RoutedEventArgs e)
        {
            // Clearing isMediaStop lets later seeks resume playback. Also called with null
            // arguments from GridVideo_MouseLeftButtonDown, since neither argument is read.
            isMediaStop = false;

            if (media.IsPlaying)
            {
                media.Pause();
                if (HasAudio)
                {
                    story.Stop(this);
                }
                gridPaused.Visibility = Visibility.Visible;
            }
            else
            {
                // Starting playback checks mute state and restarts the audio storyboard; pausing
                // stops the storyboard and shows the paused cover.
                media.Play();
                CheckMute();
                if (HasAudio)
                {
                    story.Begin(this, true);
                }
                gridPaused.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 控件不可见时停止播放并解除滑动条事件
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Stopping isChangeSlider here also keeps any late PositionChanged from moving the
                // slider while hidden. The slider handlers are attached only in the visible
                // branch, so dragging works only after the control has become visible.
                if (!((bool)e.NewValue))
                {
                    isChangeSlider = false;
                    sliderPlay.PreviewMouseLeftButtonUp -= SliderPlay_MouseLeftButtonUp;
                    sliderPlay.MouseMove -= SliderPlay_MouseMove;
                    sliderVolumn.MouseLeftButtonUp -= SliderVolumn_MouseLeftButtonUp;
                    sliderPlay.StylusUp -= SliderPlay_StylusUp;
                    sliderPlay.StylusDown -= SliderPlay_StylusDown;

                    if (HasAudio)
                    {
                        story.Stop(this);
                    }
                    if (media != null)
                    {
                        // Close releases the opened source; showing the control again does not
                        // reopen it by itself.
                        media.Stop();
                        media.Close();
                    }
                }
                else
                {
                    sliderPlay.PreviewMouseLeftButtonUp += SliderPlay_MouseLeftButtonUp;
                    sliderPlay.StylusUp += SliderPlay_StylusUp;
                    sliderPlay.StylusDown += SliderPlay_StylusDown;
                    sliderPlay.MouseMove += SliderPlay_MouseMove;
                    sliderVolumn.MouseLeftButtonUp += SliderVolumn_MouseLeftButtonUp;
                }
            }
            catch (Exception ee)
            {
                log.Error("MultiMediaPlayer UserControl_IsVisibleChanged:" + ee);
            }
        }
        /// <summary>
        /// On stylus release, seeks to the value the drag left in CurProgress, warns about mute
        /// when the seek started at zero, and then lets playback drive the slider again.
        /// </summary>
        private async void SliderPlay_StylusUp(object sender, StylusEventArgs e)
        {
            (e.OriginalSource as FrameworkElement).ReleaseStylusCapture();
            await media.Seek(TimeSpan.FromSeconds(CurProgress));
            if (lastSeekTime == new TimeSpan(0, 0, 0))
            {
                CheckMute();
            }
            isChangeSlider = true;
        }
        /// <summary>
        /// Capturing the stylus keeps its events on the slider even if the pen leaves it, and
        /// stopping slider updates keeps playback from overwriting the drag.
        /// </summary>
        private void SliderPlay_StylusDown(object sender, StylusEventArgs e)
        {
            (e.OriginalSource as FrameworkElement).CaptureStylus();
            isChangeSlider = false;
        }

        /// <summary>
        /// 播放进度滑动条ValueChanged事件
        /// </summary>
        private void SliderPlay_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only user drags (isChangeSlider false) are copied into CurProgress, which also
            // updates the CurTime label while dragging.
            if (!isChangeSlider)
            {
                CurProgress = e.NewValue;
            }
        }
        /// <summary>
        /// 音量滑动条ValueChanged事件
        /// </summary>
        private void SliderVolumn_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Applies volume live while dragging; the guard covers value changes raised before
            // MediaPlayer_Loaded has created the element.
            if (media != null)
            {
                media.Volume = e.NewValue;
            }
        }

        /// <summary>
        /// 音量滑动条MouseLeftButtonUp事件
        /// </summary>
        private void SliderVolumn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Reapplies the bound CurVolumn on release so the media matches the stored value.
            media.Volume = CurVolumn;
        }

        /// <summary>
        /// 播放进度滑动条MouseLeftButtonUp事件
        /// </summary>
        private async void SliderPlay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Stylus input is handled by SliderPlay_StylusUp, so mouse events promoted from a
            // stylus are ignored here.
            if (this.IsStylusOver)
            {
                return;
            }
            (e.OriginalSource as FrameworkElement).ReleaseMouseCapture();
            // Marking the event handled stops the bubbling up at the window, so
            // Window_MouseLeftButtonUp is called directly at the end instead.
            e.Handled = true;
            // The seek only happens when the press did not start elsewhere in the window. Setting
            // isDownWindow here is undone by the Window_MouseLeftButtonUp call below, which also
            // sets isChangeSlider again.
            if (!isDownWindow)
            {
                isDownWindow = true;
                isMediaStop = false;
                await media.Seek(TimeSpan.FromSeconds(CurProgress));
                if (lastSeekTime == new TimeSpan(0, 0, 0))
                {
                    CheckMute();
                }

            }
            Window_MouseLeftButtonUp(sender, e);
        }

        private void SliderPlay_MouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only with the left button down, a press that began on the slider and
            // no stylus over the control; capturing the mouse makes sure the release reaches
            // SliderPlay_MouseLeftButtonUp.
            if (e.LeftButton == MouseButtonState.Pressed && !isDownWindow && !this.IsStylusOver)
            {
                (e.OriginalSource as FrameworkElement).CaptureMouse();
                isChangeSlider = false;
            }
        }

        private async void BtnTryagain_Click(object sender, RoutedEventArgs e)
        {
            // Retry does nothing while the global network-error flag is set.
            if (CoursewareGlobal.Instance.IsNetError)
            {
                return;
            }
            // Without a known path, the detail is fetched by FileId and the "${X-Authorization}"
            // placeholder in its address is replaced with the current token. Assigning PlayPath
            // opens that address, and a failed request leaves the failure overlay as it is.
            if (string.IsNullOrEmpty(playPath))
            {
                var result = await CoursewareWebInterfaces.Main.GetCoursewareDetailById(FileId);
                if (!result.Success)
                {
                    return;
                }
                PlayPath = result.Content.TransitAddress.Replace("${X-Authorization}", CoursewareGlobal.Instance.Token);
            }
            btnTryagain.Visibility = Visibility.Hidden;
            tbLoadingName.Text = "加载中...";
            media.Open(new Uri(playPath));
        }

        private void PopVolume_Closed(object sender, EventArgs e)
        {
            // Closing the popup unchecks the volume button and lets it take clicks again. This
            // undoes CbVolumn_Checked, and the current volume is then saved for this user.
            cbVolumn.IsChecked = false;
            cbVolumn.IsHitTestVisible = true;

            string currentUserId = CoursewareGlobal.CoursewareUserModel.Id.ToString();
            DataLayer.Instance.SetConfig("MediaVolume" + currentUserId, CurVolumn.ToString());
        }

        /// <summary>
        /// Handles the MediaInitializing event of the Media control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Unosquare.FFME.Common.MediaInitializingEventArgs"/> instance containing the event data.</param>
        private void Media_MediaInitializing(object sender, MediaInitializingEventArgs e)
        {
            // Sets FFmpeg's global probe size before the input is probed.
            e.Configuration.GlobalOptions.ProbeSize = 32;
        }

        /// <summary>
        /// Handles the MediaOpening event of the Media control.
        /// Here we can configure options before the media opens such as stream selection or filtering
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Unosquare.FFME.Common.MediaOpeningEventArgs"/> instance containing the event data.</param>
        private void OnMediaOpening(object sender, MediaOpeningEventArgs e)
        {
            e.Options.SubtitlesDelay = TimeSpan.Zero;
            e.Options.IsTimeSyncDisabled = false;
            e.Options.VideoForcedFps = 10;//仅试用于视频的帧率为0的情况，导致视频加载出错
            if (HasAudio)
            {
                // The larger audio block cache is applied only to sources counted as audio by
                // HasAudio.
                e.Options.AudioBlockCache = 360000;
            }

            media.RendererOptions.AudioDisableSync = false;
            // Legacy audio output is chosen only for sources whose address ends in ".wmv",
            // compared without regard to case.
            media.RendererOptions.UseLegacyAudioOut = e.Info.MediaSource.EndsWith(".wmv", StringComparison.OrdinalIgnoreCase);
            media.RendererOptions.VideoRefreshRateLimit = 0;
            media.RendererOptions.VideoImageType = VideoRendererImageType.InteropBitmap;
        }

        /// <summary>
        /// 播放状态改变时更新播放按钮，开始播放时隐藏暂停封面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Media_MediaStateChanged(object sender, MediaStateChangedEventArgs e)
        {
            // IsChecked is true for every playback state except Play, so it tracks "not playing".
            IsChecked = e.MediaState != MediaPlaybackState.Play;
            if (e.MediaState == MediaPlaybackState.Play)
            {
                gridPaused.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Shows each of the two mute warnings at most once until its flag is cleared. Inside a
        /// window whose type name contains "ResourceWindow", the warning targets
        /// "MultiMediaPlayerArea"; otherwise an empty area name is passed.
        /// </summary>
        private void CheckMute()
        {
            // First check: the player's own volume is exactly zero.
            if (!PlayerVoiceMuteNotification && media.Volume == 0)
            {
                var window = Window.GetWindow(this);
                if (window != null && window.GetType().FullName.Contains("ResourceWindow"))
                {
                    NotificationManager.ShowPlayerMuted("MultiMediaPlayerArea");

                }
                else
                {
                    NotificationManager.ShowPlayerMuted("");
                }
                PlayerVoiceMuteNotification = true;
            }
            // Second check: the operating-system volume is muted, tested apart from the player
            // volume, so both warnings can appear together.
            if (!SystemVoiceMuteNotification && SystemVolumeOper.IsMuted())
            {
                var window = Window.GetWindow(this);
                if (window != null && window.GetType().FullName.Contains("ResourceWindow"))
                {
                    NotificationManager.ShowSystemMuted("MultiMediaPlayerArea");
                }
                else
                {
                    NotificationManager.ShowSystemMuted("");
                }

                SystemVoiceMuteNotification = true;
            }
        }

        /// <summary>
        /// 播放进度发生改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Media_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            // The slider is moved only when playback has moved ahead by more than one second or
            // has gone backwards. Example: with CurProgress 10, a position of 10.6 makes no
            // update, 11.2 sets 11.2, and 9.5 (err −0.5) sets 9.5.
            double err = media.Position.TotalSeconds - CurProgress;
            if (isChangeSlider)
            {
                if (err > 1 || err < 0)
                {
                    CurProgress = media.Position.TotalSeconds;
                }
            }
        }

        /// <summary>
        /// 记录播放器日志，跳过逐帧输出的 Trace 消息
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Unosquare.FFME.Common.MediaLogMessageEventArgs" /> instance containing the event data.</param>
        private void OnMediaMessageLogged(object sender, MediaLogMessageEventArgs e)
        {
            // Skip logging messages that show no information.
            if (e.MessageType == MediaLogMessageType.Trace)
            {
                // Trace messages are dropped; every other message type goes to debug.
                return;
            }
            log.Debug(e);
        }
        /// <summary>
        /// 记录 FFmpeg 的错误和警告日志，忽略非标准帧率提示
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Unosquare.FFME.Common.MediaLogMessageEventArgs" /> instance containing the event data.</param>
        private void OnMediaFFmpegMessageLogged(object sender, MediaLogMessageEventArgs e)
        {
            if (e.MessageType != MediaLogMessageType.Error && e.MessageType != MediaLogMessageType.Warning)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(e.Message) &&
                e.Message.ContainsOrdinal("Using non-standard frame rate"))
            {
                return;
            }
            log.Error(e);
        }

        /// <summary>
        /// 音频设备中断时重新加载媒体
        /// </summary>
        private async void OnAudioDeviceStopped(object sender, EventArgs e)
        {
            // When the audio device stops, the same element reloads its current media through
            // ChangeMedia.
            var mediaElement = sender as Unosquare.FFME.MediaElement;
            if (mediaElement != null)
                await mediaElement.ChangeMedia();
        }

        private void Media_MediaOpened(object sender, MediaOpenedEventArgs e)
        {
            try
            {
                // Audio sources show the audio grid above the video area at z-index 9; video hides
                // it.
                if (SourceType == SourceType.视频)
                {
                    gridAudio.Visibility = Visibility.Hidden;
                }
                else
                {
                    gridAudio.Visibility = Visibility.Visible;
                    System.Windows.Controls.Panel.SetZIndex(gridAudio, 9);
                }

                log.Debug("Media_MediaOpened:CurFile：" + playPath);
                media.Volume = (CurVolumn);
                // If the duration has no value the cast throws, and the catch below shows the
                // failure overlay with the retry button.
                TimeSpan MediaDuration = (TimeSpan)media.NaturalDuration;
                // Duration is cut to whole seconds, so 125.8 seconds gives a total of 125.
                TotalProgress = (int)MediaDuration.TotalSeconds;
                log.Debug("media Size：" + media.MediaStreamSize + "media BufferSzie: " + media.PacketBufferLength);
                log.Debug("media DownloadProgress：" + media.DownloadProgress + "media BufferProgress: " + media.BufferingProgress);

                // With isMediaStop cleared, the direct call to Media_SeekingEnded starts playback
                // of the newly opened source.
                isMediaStop = false;
                isChangeSlider = true;
                media.Position = TimeSpan.FromSeconds(0);
                Media_SeekingEnded(sender, e);

                gridLoading.Visibility = Visibility.Hidden;
                gridBuffer.Visibility = Visibility.Hidden;
                // Flags are cleared before CheckMute so every newly opened source gets its own
                // mute warnings.
                PlayerVoiceMuteNotification = false;
                SystemVoiceMuteNotification = false;
                CheckMute();

            }
            catch
            {
                gridLoading.Visibility = Visibility.Visible;
                btnTryagain.Visibility = Visibility.Visible;
                gridAudio.Visibility = Visibility.Hidden;
                tbLoadingIcon.Text = (SourceType == SourceType.视频 ? SR.GetString("icon_file_video_2") : SR.GetString("icon_file_mp3_2"));
                tbLoadingName.Text = "加载失败";
            }

        }

        /// <summary>
        /// Player播完
        /// </summary>
        private async void Media_MediaEnded(object sender, EventArgs e)
        {
            log.Debug("Media_MediaEnded：");
            // isMediaStop is set before seeking back to zero, so the Media_SeekingEnded raised by
            // that seek does not restart playback.
            isMediaStop = true;
            await media.Seek(TimeSpan.FromSeconds(0));
            if (HasAudio)
            {
                story.Stop(this);
            }
            CurProgress = 0;
            // Clearing the buffer timer reference lets the next BufferTimer_tick close the
            // buffering prompt and stop that timer through its sender.
            mediaBufferTimer = null;
            SystemVoiceMuteNotification = false;
            PlayerVoiceMuteNotification = false;
        }

        /// <summary>
        /// MediaFailed
        /// </summary>
        private void Media_MediaFailed(object sender, MediaFailedEventArgs e)
        {
            // Shows the same failure overlay, with the retry button, as a failed
            // Media_MediaOpened.
            log.Debug("Media_MediaFailed:");
            gridLoading.Visibility = Visibility.Visible;
            btnTryagain.Visibility = Visibility.Visible;
            gridAudio.Visibility = Visibility.Hidden;
            tbLoadingIcon.Text = (SourceType == SourceType.视频 ? SR.GetString("icon_file_video_2") : SR.GetString("icon_file_mp3_2"));
            tbLoadingName.Text = "加载失败";
        }

        /// <summary>
        /// 缓冲开始
        /// </summary>
        private void Media_BufferingStarted(object sender, EventArgs e)
        {
            log.Debug("Media_BufferingStarted: ");
            // Restarts the download bar timer, which stops itself once the stream is fully
            // buffered or has ended.
            mediaDownLoadTimer.Start();
            // No prompt is shown while stopped, once buffering has reached 0.96, or while already
            // playing.
            if (isMediaStop)
            {
                return;
            }
            if (media.BufferingProgress >= 0.96 || media.IsPlaying)
            {
                return;
            }
            ShowBufferMsg();
        }

        /// <summary>
        /// Seek结束
        /// </summary>
        private async void Media_SeekingEnded(object sender, EventArgs e)
        {
            // Resumes playback after any seek unless isMediaStop is set. Media_MediaOpened also
            // calls it directly after opening.
            try
            {
                log.Debug("Media_SeekingEnded: " + playPath);
                if (isMediaStop)
                {
                    return;
                }

                // Waits 100 ms on the calling thread before reading the element again.
                System.Threading.Thread.Sleep(100);
                if (media == null)
                {
                    log.Debug("Media_SeekingEnded: media is NULL");
                    return;
                }

                // If the opened source no longer matches playPath (compared as normalised URI
                // strings), that path is opened again instead of playing the old one.
                if (media.Source != null && !media.Source.ToString().Equals(new Uri(playPath).ToString()))
                {
                    log.Debug("播放和标题不一致时，重新开启一次！");
                    await media.Open(new Uri(playPath));
                    return;
                }

                // Playback resumes only when not already playing, and the audio storyboard is
                // restarted from its beginning.
                if (!media.IsPlaying)
                {
                    await media.Play();
                    if (HasAudio)
                    {
                        story.Stop(this);
                        story.Begin(this, true);
                    }
                }
            }
            catch
            {
                log.Error("Media_SeekingEnded: Error");
            }
        }


        /// <summary>
        /// Only one buffering prompt runs at a time. It shows the overlay, starts the loading
        /// animation and polls buffering progress every 50 ms.
        /// </summary>
        private void ShowBufferMsg()
        {
            if (mediaBufferTimer == null)
            {
                gridBuffer.Visibility = Visibility.Visible;
                if (timer != null)
                    timer.Start();
                txtMessage.Text = "正在缓冲0%...";
                mediaBufferTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
                mediaBufferTimer.Tick += BufferTimer_tick;
                log.Debug("mediaBufferTimer.StStartop()");
                mediaBufferTimer.Start();
            }
        }

        /// <summary>
        /// Highest buffering progress shown so far. Once buffering reaches 0.96 it jumps to 1, and
        /// the next tick closes the prompt.
        /// </summary>
        private double bufferProgressFlag = 0;

        /// <summary>
        /// 缓冲提示定时器
        /// </summary>
        private void BufferTimer_tick(object sender, EventArgs e)
        {
            // Closes the prompt when buffering is done, playback has started, or the timer
            // reference was cleared elsewhere; the sender is stopped as well, since the field may
            // already be null.
            if (bufferProgressFlag == 1 || media.IsPlaying || mediaBufferTimer == null)
            {
                gridBuffer.Visibility = Visibility.Hidden;
                bufferProgressFlag = 0;
                if (timer != null)
                    timer.Stop();
                if (mediaBufferTimer != null)
                {
                    log.Debug("mediaBufferTimer.Stop()");
                    mediaBufferTimer.Stop();
                    mediaBufferTimer = null;
                }
                ((DispatcherTimer)sender).Stop();
            }

            // The message only rises. Example: with the flag at 0.3 and progress 0.5, the flag
            // becomes 0.5 and the message shows 50; at 0.97 the flag becomes 1 and the prompt
            // closes on the next tick.
            if (media != null && !media.HasMediaEnded && (bufferProgressFlag < media.BufferingProgress))
            {
                bufferProgressFlag = (media.BufferingProgress < 0.96 ? media.BufferingProgress : 1);
                // Progress is rounded to two decimals before being scaled to a percentage.
                txtMessage.Text = "正在缓冲" + (Math.Round(media.BufferingProgress, 2) * 100) + "%...";
            }
        }

        /// <summary>
        /// 下载进度定时器
        /// </summary>
        private void DownloadProgressTimer_tick(object sender, EventArgs e)
        {
            // Stops itself when no element exists, such as between Unloaded and the next Loaded.
            if (media == null)
            {
                mediaDownLoadTimer.Stop();
                return;
            }
            // Buffered packet length over stream size. A zero size gives infinity or NaN, neither
            // of which is below 0.95, so the else branch fills the bar and stops the timer.
            double downloadProgressFlag = media.PacketBufferLength / (double)media.MediaStreamSize;
            if (!media.HasMediaEnded && downloadProgressFlag < 0.95 && !media.IsAtEndOfStream && totalProgress != 0)
            {
                // Adds the buffered fraction to the played fraction. Example: 2 MB of 20 MB
                // buffered (0.1) with 30 of 120 seconds played (0.25) gives 0.35.
                sliderBufferPlay.Value = (downloadProgressFlag + curProgress / totalProgress);

            }
            else
            {
                sliderBufferPlay.Value = 1;
                mediaDownLoadTimer.Stop();
            }

        }

        /// <summary>
        /// Runs on the animation thread that created the panel, so each timer callback goes back
        /// through the panel's own dispatcher before it touches the ellipses.
        /// </summary>
        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            var panel = sender as StackPanel;
            int nCount = 0;
            timer = BasicUtil.SetTimers(() =>
            {
                panel.Dispatcher.BeginInvoke(new Action(() =>
                {
                    var redCircle = ((panel.Children[0] as System.Windows.Controls.Border).Child as Ellipse);
                    var blueCircle = ((panel.Children[1] as System.Windows.Controls.Border).Child as Ellipse);
                    // nCount rises on each tick, and the size swings 0→6→0 over 12 ticks: 1 gives
                    // 1, 6 gives 6, 12 gives 0.
                    var circleDiameter = 6 - Math.Abs(6 - (++nCount) % 12);
                    // The first ellipse grows from 12 to 18 while the second shrinks from 18 to
                    // 12, so their widths always add up to 30.
                    redCircle.Width = redCircle.Height = 12 + circleDiameter;
                    blueCircle.Width = blueCircle.Height = 18 - circleDiameter;

                }));
            }, 50, true);
            // The animation timer starts stopped; ShowBufferMsg starts it and BufferTimer_tick
            // stops it.
            timer.Stop();
        }

        private void MutiCreateElement()
        {
            try
            {
                log.Info("MultiMediaPlayer_MutiCreateElement Begin");
                // The HostVisual placed in visualWrapper shows a visual tree that belongs to
                // another thread's dispatcher.
                HostVisual hostVisual = new HostVisual();

                visualWrapper.Child = hostVisual;

                AutoResetEvent notify = new AutoResetEvent(false);
                // The thread needs an STA apartment to host WPF visuals, and as a background
                // thread it does not keep the process alive.
                Thread t = new Thread((_) => CreateElementThread(hostVisual, notify));
                t.Name = "WebBrowserw";
                t.IsBackground = true;
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                // Waits until CreateElementThread signals, which it does both after the root
                // visual is set and when creation fails.
                notify.WaitOne();
                log.Info("MultiMediaPlayer_MutiCreateElement End");
            }
            catch (Exception err)
            {
                log.Error("MultiMediaPlayer_MutiCreateElement", err);

            }
        }

        private void CreateElementThread(HostVisual hostVisual, AutoResetEvent notify)
        {
            try
            {
                // The presentation source connects the visual built on this thread to the
                // HostVisual owned by the UI thread.
                var visualTargetPresentationSource = new VisualTargetPresentationSource(hostVisual);
                Visual visual = CreateEllipse();
                visualTargetPresentationSource.RootVisual = visual;
                notify.Set();
                // Runs this thread's dispatcher loop so the loading animation's queued updates are
                // processed here.
                Dispatcher.Run();
            }
            catch (Exception err)
            {
                // Signals on failure too, so the waiting constructor is released.
                notify.Set();
                log.Error("MultiMediaPlayer_CreateElementThread", err);
            }
        }

        private Visual CreateEllipse()
        {
            // Two ellipses in equal 18×18 borders start at 18 and 12, matching the first step of
            // the size swing in StackPanel_Loaded.
            Ellipse ellipse1 = new Ellipse() { Width = 18, Height = 18, Fill = SR.GetValue("Brushes.Brand.Main") as Brush };
            System.Windows.Controls.Border Bd1 = new System.Windows.Controls.Border()
            {
                Width = 18,
                Height = 18,
                Margin = new Thickness(2.5),
                Child = ellipse1
            };
            Ellipse ellipse2 = new Ellipse() { Width = 12, Height = 12, Fill = SR.GetValue("Brushes.Brand.Sub") as Brush };
            System.Windows.Controls.Border Bd2 = new System.Windows.Controls.Border()
            {
                Width = 18,
                Height = 18,
                Margin = new Thickness(2.5),
                Child = ellipse2
            };

            StackPanel stackPanel = new StackPanel()
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Orientation = Orientation.Horizontal
            };
            stackPanel.Children.Add(Bd1);
            stackPanel.Children.Add(Bd2);
            // The animation timer is set up once the panel is loaded on the animation thread.
            stackPanel.Loaded += StackPanel_Loaded;
            System.Windows.Controls.Border bg = new System.Windows.Controls.Border()
            {
                Child = stackPanel,
                Width = 64,
                Height = 64
            };
            return bg;
        }

        private void CbVolumn_Checked(object sender, RoutedEventArgs e)
        {
            // Opening the popup turns off hit testing on the volume button so it cannot be toggled
            // while open; PopVolume_Closed turns it back on.
            popVolumn.IsOpen = true;
            cbVolumn.IsHitTestVisible = false;
        }

        private void GridVideo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the video area toggles play and pause the same way as the play button.
            CbPlay_Click(null, null);
        }
    }
}
