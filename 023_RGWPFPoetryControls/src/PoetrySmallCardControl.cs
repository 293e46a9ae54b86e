/*
 * A movable card that shows one poem's title, author line and text, with a play button, a progress
 * stroke and a loading animation, all tied to a PoetryMediaPlayer. When given a player, the
 * constructor subscribes to its PropertyChanged and chooses between the loading animation and a
 * ready play button. OnPlayerPropertyChanged turns the player's status, progress, network-error
 * and completion notices into button glyphs, brushes and slider dashes. PlayStatus and
 * Btnplay_Click drive the player the other way. Whether poetryInfo.IsWavCorrect is "1" selects the
 * reading-audio path (ContentPlayer) or the music-only path (BGMPlayer) throughout, and HitShape,
 * MoveTo and Bound let a host place and hit-test the card by Location.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.Utils;
using RG.WPF.Toolkit.Controls.Helper;

namespace RG.WPF.Poetry.Controls
{
    /// <summary>
    /// PoetrySmallCardControl.xaml 的交互逻辑
    /// </summary>
    public partial class PoetrySmallCardControl : UserControl, IBaseAtom, IDisposable
    {
        /// <summary>
        /// Used by the slider dash lengths, where ActualWidth*PI is the full stroke length.
        /// </summary>
        const double PI = 3.1415926;
        /// <summary>
        /// Returned by GetInfo until SetInfo replaces it.
        /// </summary>
        private object info = "poetry";
        private string id = string.Empty;
        private System.Windows.Point _location;
        PoetryMediaPlayer poetryMediaPlayer;
        PoetryInfo poetryInfo;
        /// <summary>
        /// Seconds left before PoetryNetErrorPopup closes itself; zero means no countdown is
        /// running. Both the UI thread and the countdown task read and write it.
        /// </summary>
        int poetryNetErrorPopupShowTime = 0;
        Storyboard loadingStory;

        public Button ExpandButton
        {
            get { return btnExpand; }
        }

        /// <summary>
        /// Title, PotryContent and Author are set before InitializeComponent and DataContext. They
        /// are plain auto-properties that raise no change notification, so their values must
        /// already be in place when the bindings first read them.
        /// </summary>
        public PoetrySmallCardControl(PoetryInfo poetryInfo)
        {
            this.poetryInfo = poetryInfo;
            string content = string.Empty;
            Title = poetryInfo.Title;
            content = poetryInfo.Content;
            // With the "indent" layout each line gets four leading spaces. Split drops the '\n'
            // separators, so each one is appended back, which leaves a trailing newline: "a\nb"
            // becomes "    a\n    b\n".
            if (poetryInfo.Layout == "indent")
            {
                content = string.Empty;
                string[] lines = poetryInfo.Content.Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    lines[i] = "    " + lines[i] + "\n";
                    content += lines[i];
                }
            }
            loadingStory = this.Resources["LoadingStory"] as Storyboard;
            // Every "@" is stripped from the displayed text.
            PotryContent = content.Replace("@", "");
            Author = string.Format("{0}・{1} ", poetryInfo.Dynasty, poetryInfo.Author);
            InitializeComponent();
            this.DataContext = this;
            // The font from Font.xaml is applied in code to the title, author and content alike.
            ResourceDictionary resource = new ResourceDictionary() { Source = new System.Uri("pack://application:,,,/RG.WPF.Poetry.Controls;component/Styles/Themes/Font.xaml") };
            FontFamily fangSong = (FontFamily)resource["text_font"];
            labPoemtitle.FontFamily = fangSong;
            labPoet.FontFamily = fangSong;
            tbPoemContant.FontFamily = fangSong;

            // Lets InvokeAction run the same handlers as a click; sender and args arrive as null.
            this.btnplay.InvokeAction = new System.Action(() => { Btnplay_Click(null, null); });
            this.btnExpand.InvokeAction = new System.Action(() => { BtnExpand_Click(null, null); });
        }

        /// <summary>
        /// Only this constructor wires up a player and picks the initial loading state.
        /// </summary>
        public PoetrySmallCardControl(PoetryInfo poetryInfo, PoetryMediaPlayer poetryMediaPlayer):this(poetryInfo)
        {
            // Looked up again now that the chained constructor has run InitializeComponent.
            loadingStory = this.Resources["LoadingStory"] as Storyboard;
            this.PoetryMediaPlayer = poetryMediaPlayer;
            this.PoetryMediaPlayer.PropertyChanged += OnPlayerPropertyChanged;
            // Seeds the player's error flag from the global network state.
            this.PoetryMediaPlayer.IsNeterror = GlobalNotifyProperty.NetError;
            // Not "1" means music-only. The card counts as ready if the BGM player already holds
            // audio or the BGM file exists on disk; otherwise the loading animation runs until a
            // completion notice calls HideLoading. The reading branch below does the same with
            // ContentPlayer and ReaderPath.
            if (!poetryInfo.IsWavCorrect.Equals("1"))
            {
                if (this.PoetryMediaPlayer.BGMPlayer.HasAudio || File.Exists(MediaFileMananger.Instance.BgmPath(poetryInfo)))
                {
                    HideLoading();
                    // A progress stroke is shown only once some playback time has accumulated.
                    if (this.PoetryMediaPlayer.BGMSeconds != 0)
                    {
                        SetBGMSlider(Visibility.Visible);
                    }
                }
                else
                {
                    loadingStory.Begin();
                }
            }
            else
            {
                if (this.PoetryMediaPlayer.ContentPlayer.HasAudio || File.Exists(MediaFileMananger.Instance.ReaderPath(poetryInfo)))
                {
                    HideLoading();
                    if (this.PoetryMediaPlayer.CurrentSeconds != 0)
                    {
                        SetContentSlider(Visibility.Visible);
                    }
                }
                else
                {
                    loadingStory.Begin();
                }
            }
        }

        /// <summary>
        /// The player passes the new value as sender: something whose text is "播放" or not for
        /// "PlayStatuts", and a bool for "IsNeterror". The first two name checks run independently;
        /// from "BGMSeconds" on, the checks form an else-if chain.
        /// </summary>
        private void OnPlayerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PlayStatuts")
            {
                // Reading mode with a network error and unfinished reading audio leaves the button
                // untouched, matching the block in Btnplay_Click.
                if (poetryMediaPlayer.IsNeterror && poetryInfo.IsWavCorrect.Equals("1")&&!poetryMediaPlayer.IsContentPlayerCompleted)
                {
                    return;
                }
                if (sender.ToString().Equals("播放"))
                {
                    btnplay.Tag = "播放";
                    btnplay.Content = "\ue6da";
                }
                else
                {
                    btnplay.Tag = "暂停";
                    btnplay.Content = "\ue608";
                }
            }
            // Progress updates redraw the stroke only while the reading player has audio.
            if (e.PropertyName == "CurrentSeconds")
            {
                if (this.PoetryMediaPlayer.ContentPlayer.HasAudio)
                {
                    SetContentSlider(Visibility.Visible);
                }
            }
            if (e.PropertyName == "BGMSeconds")
            {
                // BGM progress drives the stroke in music-only mode, or after the reading download
                // failed. Without BGM audio the stroke is hidden.
                if (!poetryInfo.IsWavCorrect.Equals("1")||poetryMediaPlayer.IsContentDownloadError)
                {
                    if (this.PoetryMediaPlayer.BGMPlayer.HasAudio)
                    {
                        SetBGMSlider(Visibility.Visible);
                    }
                    else
                    {
                        SetBGMSlider(Visibility.Hidden);
                    }
                }
            }
            else if (e.PropertyName == "IsNeterror")
            {
                // Once the player needed by the current mode has completed, network changes no
                // longer alter the button.
                if (poetryMediaPlayer.IsContentPlayerCompleted)
                {
                    return;
                }
                if (poetryMediaPlayer.IsBGMPlayerCompleted&&!poetryInfo.IsWavCorrect.Equals("1"))
                {
                    return;
                }
                if (sender is bool)
                {
                    var isNetError = (bool)sender;
                    if (isNetError)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            HideLoading();
                            btnplay.Background = TryFindResource("Brushes.Disabled") as Brush;
                            btnplay.Content = "\ue632";
                        }
                        );
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                        btnplay.Background = TryFindResource("Brushes.Brand.Main") as Brush;
                        if (poetryMediaPlayer.IsContentPlayerCompleted&&poetryInfo.IsWavCorrect.Equals("1"))
                        {
                            HideLoading();
                            btnplay.Content = "\ue608";
                        }
                        if (poetryMediaPlayer.IsBGMPlayerCompleted&&!poetryInfo.IsWavCorrect.Equals("1"))
                        {
                            HideLoading();
                            btnplay.Content = "\ue608";
                        }
                        }
                        );
                    }
                }
            }
            else if (e.PropertyName == "IsContentPlayerCompleted")
            {
                if (poetryMediaPlayer.IsContentPlayerCompleted&&poetryInfo.IsWavCorrect.Equals("1"))
                {
                    HideLoading();
                    slider.StrokeDashArray = new DoubleCollection(new List<double> { 0, 0 });
                    this.Dispatcher.Invoke(() => {
                        if (btnplay.Content.ToString() == "\ue632")
                        {
                            btnplay.Content = "\ue608";
                            btnplay.Background = TryFindResource("Brushes.Brand.Main") as Brush; ;
                        }
                    });
                }
            }
            else if (e.PropertyName == "IsBGMPlayerCompleted")
            {
                if (poetryMediaPlayer.IsBGMPlayerCompleted&&!poetryInfo.IsWavCorrect.Equals("1"))
                {
                    HideLoading();
                    slider.StrokeDashArray = new DoubleCollection(new List<double> { 0, 0 });
                    this.Dispatcher.Invoke(() => {
                        if (btnplay.Content.ToString() == "\ue632")
                        {
                            btnplay.Content = "\ue608";
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Goes through Dispatcher.Invoke, so constructor code and player notices can both call it.
        /// It stops the storyboard and shows the play button in place of loadingBorder.
        /// </summary>
        void HideLoading()
        {
            this.Dispatcher.Invoke(() =>
            {
                loadingStory?.Stop();
                loadingBorder.Visibility = Visibility.Hidden;
                btnplay.Visibility = Visibility.Visible;
            }
            );
        }

        /// <summary>
        /// StrokeDashArray entries are multiples of StrokeThickness, so the played fraction of an
        /// ActualWidth*PI stroke is divided by it. Example: 30 of 120 seconds, width 40, thickness
        /// 4 gives 0.25*40*3.1415926/4 ≈ 7.85 units, about 31.4 pixels. The second entry is the
        /// gap.
        /// </summary>
        private void SetContentSlider(Visibility visibility)
        {
            slider.Visibility = visibility;
            slider.StrokeDashArray = new DoubleCollection(new List<double> {
                    PoetryMediaPlayer.CurrentSeconds/PoetryMediaPlayer.TotalSeconds/slider.StrokeThickness*slider.ActualWidth*PI,
                    slider.ActualWidth*PI});
        }
        /// <summary>
        /// Same computation as SetContentSlider, using BGMSeconds over BgmTotalSeconds.
        /// </summary>
        private void SetBGMSlider(Visibility visibility)
        {
            slider.Visibility = visibility;
            slider.StrokeDashArray = new DoubleCollection(new List<double> {
                    PoetryMediaPlayer.BGMSeconds/PoetryMediaPlayer.BgmTotalSeconds/slider.StrokeThickness*slider.ActualWidth*PI,
                    slider.ActualWidth*PI});
        }
        #region 属性
        /// <summary>
        /// 播放状态
        /// </summary>
        public string PlayStatus
        {
            // The status text lives in the button's Tag.
            get
            {
                return btnplay.Tag.ToString();
            }
            // Setting "播放" starts playback. It plays "仅配乐" when not in reading mode or after a
            // reading download error, and "朗读与配乐" once the reading player has completed. Any other
            // value pauses.
            set
            {
                btnplay.Tag = value.ToString();

                if (value.Equals("播放"))
                {
                    btnplay.Content = "\ue6da";

                    if (!poetryInfo.IsWavCorrect.Equals("1")||poetryMediaPlayer.IsContentDownloadError)
                    {
                        this.PoetryMediaPlayer.Play("仅配乐");
                    }
                    else
                    {
                        if (poetryMediaPlayer.IsContentPlayerCompleted)
                        {
                            this.PoetryMediaPlayer.Play("朗读与配乐");
                        }
                        else
                        {
                            //朗读音频如果未播放完毕，但Tag播放合，说明是从其他控件被设置为"播放"状态，所以需要状态调整为"暂停"
                            btnplay.Tag = "暂停";
                        }
                    }
                }
                else
                {
                    // Pause is skipped in the blocked state (network error, reading mode, reading
                    // audio not completed), so the button keeps the glyph set by the error branch.
                    if (!poetryMediaPlayer.IsNeterror || !poetryInfo.IsWavCorrect.Equals("1") || poetryMediaPlayer.IsContentPlayerCompleted)
                    {
                        btnplay.Content = "\ue608";
                        this.PoetryMediaPlayer.Pause();
                    }
                }
            }
        }

        public object GetInfo()
        {
            return info;
        }

        public void SetInfo(object info)
        {
            this.info = info;
        }

        /// <summary>
        /// Cloning is not supported; callers get NotSupportedException.
        /// </summary>
        public IBaseAtom Clone()
        {
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// Raised by BtnExpand_Click before the resource download check.
        /// </summary>
        public event RoutedEventHandler ExpandButtonClick; 

        #region IBaseAtom成员

        /// <summary>
        /// Returns 1 when the point lies inside Bound with edges included, else -1. With Location
        /// (10,10) and size 100x50, the point (110,60) hits and (111,60) misses.
        /// </summary>
        public int HitShape(Point point)
        {
            if (Location.X <= point.X &&
                                point.X <= Location.X + this.ActualWidth &&
                                Location.Y <= point.Y &&
                                point.Y <= Location.Y + this.ActualHeight)
            {
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// Location always moves. The grid is resized only when the size differs and neither
        /// dimension is zero, so a zero-size Rect acts as a pure move.
        /// </summary>
        public void MoveTo(Rect newRect, int index = 0)
        {
            Location = new System.Windows.Point(newRect.X, newRect.Y);
            if (!newRect.Size.Equals(this.Bound.Size))
            {
                if (newRect.Height != 0 && newRect.Width != 0)
                {
                    var width = newRect.Width;
                    var height = newRect.Height;
                    this.grid.Height = height;
                    this.grid.Width = width;
                }
            }
        }

        public void Dispose()
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            this.PoetryMediaPlayer.Close();
        }

        /// <summary>
        /// Generated lazily as a GUID on first read and then kept; assignments are discarded. It
        /// keys the once-per-card mute warnings in Btnplay_Click.
        /// </summary>
        public string Id
        {
            get
            {
                if (id == string.Empty)
                {
                    id = Guid.NewGuid().ToString();
                }
                return id;
            }
            set
            {
            }
        }

        public System.Windows.Point Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
            }
        }

        /// <summary>
        /// Built from Location and the rendered size.
        /// </summary>
        public Rect Bound
        {
            get
            {
                return new Rect(Location.X,Location.Y,this.ActualWidth,this.ActualHeight);
            }
        }

        public Boolean IsSelected { get; set; }

        public Thickness MarginBound
        {
            get
            {
                return new Thickness(0);
            }
        }

        public Boolean Dirty { get; set; }

        public Matrix ScaleMatrix { get; set; }

        public string Title { get; set; }

        public string PotryContent { get; set; }

        public string Author { get; set; }

        public bool Resizable
        {
            get { return true; }
        }

        public bool KeepScale
        {
            get { return true; }
        }

        public bool CanRotate
        {
            get { return false; }
        }

        public bool CanTransPoint
        {
            get { return false; }
        }

        public double Rotate { get; set; }

        public PoetryMediaPlayer PoetryMediaPlayer { get => poetryMediaPlayer; set => poetryMediaPlayer = value; }
        #endregion

        /// <summary>
        /// Notifies listeners first, then asks MediaFileMananger to fetch this poem's resources if
        /// needed.
        /// </summary>
        private void BtnExpand_Click(object sender, RoutedEventArgs e)
        {
            ExpandButtonClick?.Invoke(sender, e);
            MediaFileMananger.Instance.CheckToDownloadResource(poetryInfo);
        }

        /// <summary>
        /// In reading mode with a network error and unfinished reading audio, a click only opens
        /// the error popup.
        /// </summary>
        private void Btnplay_Click(object sender, RoutedEventArgs e)
        {
            if (poetryMediaPlayer.IsNeterror&&poetryInfo.IsWavCorrect.Equals("1") && !poetryMediaPlayer.IsContentPlayerCompleted)
            {
                PoetryNetErrorPopup.IsOpen = true;
                return;
            }
            if (this.PlayStatus.ToString().Equals("暂停"))
            {
                // A player parked at its end is rewound, so "播放" restarts from the beginning.
                if (this.PoetryMediaPlayer.ContentPlayer.Position == this.PoetryMediaPlayer.ContentPlayer.NaturalDuration)
                {
                    this.PoetryMediaPlayer.ContentPlayer.Position = TimeSpan.Zero;
                } 
                PlayStatus = "播放";
                // The global IDs record which card was warned last, so each mute warning repeats
                // only after another card has taken it. Playing card A twice while muted warns
                // once; playing A, B, A warns three times.
                if (GlobalNotifyProperty.LastPlayerMutePoetryID != Id)
                {
                    if (this.PoetryMediaPlayer.ControlVolume == 0)
                    {
                        NotificationManager.ShowPlayerMuted("");
                        GlobalNotifyProperty.LastPlayerMutePoetryID = Id;
                    }
                }
                if (GlobalNotifyProperty.LastSystemMutePoetryID != Id)
                {
                    if (SystemVolumeOper.IsMuted())
                    {
                        NotificationManager.ShowSystemMuted("");
                        GlobalNotifyProperty.LastSystemMutePoetryID = Id;
                    }
                }
            }
            else
            {
                PlayStatus = "暂停";
            }
        }

        /// <summary>
        /// Showing and hiding the card both force the paused state.
        /// </summary>
        public void SetShownMode()
        {
            this.PlayStatus = "暂停";
        }

        public void SetHidenMode()
        {
            this.PlayStatus = "暂停";
        }

        /// <summary>
        /// Content text wraps at the combined width of the title and the button panel.
        /// </summary>
        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            tbPoemContant.MaxWidth = labPoemtitle.ActualWidth + stackbtn.ActualWidth;
        }

        /// <summary>
        /// Each open restarts a three-second auto-close. The first open starts a background
        /// countdown, and later opens while it runs reset the counter to 3. Opened at 0 s and again
        /// at 2 s, the popup closes at about 5 s.
        /// </summary>
        private void PoetryNetErrorPopup_Opened(object sender, EventArgs e)
        {
            if (poetryNetErrorPopupShowTime==0)
            {
                poetryNetErrorPopupShowTime = 3;
                Task.Run(()=> { 
                   while (poetryNetErrorPopupShowTime>0)
                   {
                        poetryNetErrorPopupShowTime--;
                        System.Threading.Thread.Sleep(1000);
                    }
                    // Closing runs on the UI thread and only if the popup is still open. The
                    // counter ends at zero, so the next open starts a fresh task.
                    this.Dispatcher.Invoke(() =>{
                        if (PoetryNetErrorPopup.IsOpen)
                        {
                            PoetryNetErrorPopup.IsOpen = false;
                            poetryNetErrorPopupShowTime = 0;
                        }
                    });
                });
            }
            else
            {
                poetryNetErrorPopupShowTime = 3;
            }
        }
    }
}
