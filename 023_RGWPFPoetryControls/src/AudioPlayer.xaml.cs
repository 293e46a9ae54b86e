/*
 * A WPF user control that plays a poem's reading and background music in one of three modes:
 * reading with music, reading only, or music only (index 2). Setting PoetryInfo creates a
 * PoetryMediaPlayer once and subscribes to its notifications. Those notifications drive the time
 * labels, the position slider, the button glyph, and a loading, playing or network-error look. The
 * PlayStatus and PoetryInfo setters raise the control's own PropertyChanged with the new value as
 * sender, and OnPlayerStatsuChanged turns that into Play, Pause or media loading. Changing the
 * mode combo box pauses playback and reports the previous index to OnPlayTypeChangedEvent, unless
 * SetPlayType is restoring it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using RG.WPF.Toolkit.Controls.Helper;
using Com.Zenvelin.Constant;
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.Utils;
using RG.WPF.Toolkit;
using RG.WPF.Toolkit.Controls;
using System.Windows.Media.Animation;

namespace RG.WPF.Poetry.Controls
{
    /// <summary>
    /// AudioPlayer.xaml 的交互逻辑
    /// </summary>
    public partial class AudioPlayer : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Receives the index of the play type that was selected before the change, so a listener
        /// can restore it later through SetPlayType.
        /// </summary>
        public delegate void PlayTypeChanged(int index);
        private PoetryInfo poetryInfo;
        private PoetryMediaPlayer poetryMediaPlayer;
        /// <summary>
        /// Kept on the slider's 0–100 scale; the player's ControlVolume receives this value divided
        /// by 100.
        /// </summary>
        private double volume = 0;
        public bool ShowingState = true;
        /// <summary>
        /// True while the row2–row4 columns are at their full widths; Button_Click_1 sets the
        /// widths to 0 and flips it to false, then back.
        /// </summary>
        private bool collapsed = true;
        // 是否为撤销 重做撤销导致的朗读类型变化.
        private bool isUndoRedo = false;
        /// <summary>
        /// Last index seen by CbPlayType_SelectionChanged; 2 is music only, 0 and 1 use the reading
        /// track.
        /// </summary>
        public int SelectedIndex = -1;
        /// <summary>
        /// Seconds left before the network-error popup closes itself; 0 means no countdown is
        /// running.
        /// </summary>
        private int poetryNetErrorPopupShowTime = 0;
        // 加载旋转动画（XAML 资源 LoadingStoryboard）
        private Storyboard storyboard => loadingBorder.Resources["LoadingStoryboard"] as Storyboard;
        /// <summary>
        /// Mirrors IsVisibleChanged; while true, Button_Click ignores every click.
        /// </summary>
        private bool ishiden = false;
        /// <summary>
        /// When set, the window must provide GetPoetryCardID, because Button_Click calls it through
        /// dynamic and a missing method fails at run time.
        /// </summary>
        public Window OwnerWindow;

        /// <summary>
        /// DataContext is the control itself, so XAML bindings resolve against Items and
        /// CurrentItem. CurrentItem is a separate instance from Items[0], so later writes to
        /// CurrentItem never change the list entries.
        /// </summary>
        public AudioPlayer()
        {
            this.InitializeComponent();
            Items = new List<AudioPlayerItem>()
            {
                new AudioPlayerItem("\xE732", "朗读与配乐"),new AudioPlayerItem("\xE72B", "仅朗读"),new AudioPlayerItem("\xE73B", "仅配乐")
            };

            this.CurrentItem = new AudioPlayerItem("\xE732", "朗读与配乐");
            this.DataContext = this;
            // The control listens to its own PropertyChanged, which routes PlayStatus and
            // PoetryInfo changes into OnPlayerStatsuChanged.
            this.PropertyChanged += OnPlayerStatsuChanged;

            // The toolkit buttons can trigger the same handlers through InvokeAction; passing null
            // is harmless because neither handler reads sender or e.
            button.InvokeAction = () => { this.Button_Click(null, null); };
            btncollapse.InvokeAction = () => { this.Button_Click_1(null, null); };
            cbPlayType.SelectionChanged += CbPlayType_SelectionChanged;
            this.IsVisibleChanged += OnVisblieChanged;
        }
        /// <summary>
        /// 判定是否是在默认朗读模式的时候对悬浮诗文添加的朗读, 默认模式模式下, 
        /// 朗读区理论上肯定可见
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnVisblieChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a bool NewValue updates ishiden; any other payload leaves the previous state.
            if (e.NewValue is bool)
            {
                var isvisible = (bool)e.NewValue;
                ishiden = !isvisible;
            }
        }

        // 播放器播放结束事件接受
        private void OnPlayerEnded()
        {
            // Setting PlayStatus goes through OnPlayerStatsuChanged, which pauses the player.
            // Clearing both last-muted IDs lets the mute warnings in Button_Click appear again on
            // the next play.
            PlayStatus = "暂停";
            GlobalNotifyProperty.LastPlayerMutePoetryID = string.Empty;
            GlobalNotifyProperty.LastSystemMutePoetryID = string.Empty;
            button.Content = "\xE608";
        }
        /// <summary>
        /// The player reports each change with the new value as sender: a string for the play state
        /// and a bool for the flags.
        /// </summary>
        private void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs e)   // 播放器PropertyChanged事件接受
        {
            if (e.PropertyName == "PlayStatuts")
            {
                if (sender.ToString().Equals("播放"))
                {
                    button.Tag = ("播放");
                    button.Content = "\xE6DA";
                }
                else
                {
                    button.Tag = ("暂停");
                    button.Content = "\xE608";
                }
            }

            // In music-only mode the reading position is ignored so the slider follows the music.
            // Example: 125.7 s gives Floor(125.7/60)=2 and Floor(125.7%60)=5, shown as "02:05".
            if (e.PropertyName == "CurrentSeconds" && cbPlayType.SelectedIndex != 2)     //主时间变化
            {
                currentTimeText.Text = Math.Floor(PoetryMediaPlayer.CurrentSeconds / 60).ToString("00") + ":"
                     + (Math.Floor(PoetryMediaPlayer.CurrentSeconds % 60)).ToString("00");
                sliderPosition.Value = PoetryMediaPlayer.CurrentSeconds;

            }
            if (e.PropertyName == "TotalSeconds")                                          //主时间变化
            {
                // The update runs on the control's dispatcher whichever thread raised the
                // notification, and it only applies in the reading modes.
                this.Dispatcher.Invoke(() =>
                {
                    if (cbPlayType.SelectedIndex != 2)
                    {
                        fullTimeText.Text = '/' + Math.Floor(PoetryMediaPlayer.TotalSeconds / 60).ToString("00") + ":"
                            + (Math.Floor(PoetryMediaPlayer.TotalSeconds % 60)).ToString("00");
                        sliderPosition.Maximum = PoetryMediaPlayer.TotalSeconds;

                    }
                });
            }
            // The music-only counterpart of the reading position update, using BGMSeconds for both
            // the label and the slider.
            if (e.PropertyName == "BGMSeconds" && cbPlayType.SelectedIndex == 2)            //背景音乐时间
            {

                currentTimeText.Text = Math.Floor(PoetryMediaPlayer.BGMSeconds / 60).ToString("00") + ":"
                                    + (Math.Floor(PoetryMediaPlayer.BGMSeconds % 60)).ToString("00");
                sliderPosition.Value = PoetryMediaPlayer.BGMSeconds;

            }
            if (e.PropertyName == "BgmTotalSeconds")                                 //背景音乐时间
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (cbPlayType.SelectedIndex == 2)
                    {
                        fullTimeText.Text = '/' + Math.Floor(PoetryMediaPlayer.BgmTotalSeconds / 60).ToString("00") + ":"
                                     + (Math.Floor(PoetryMediaPlayer.BgmTotalSeconds % 60)).ToString("00");
                        sliderPosition.Maximum = PoetryMediaPlayer.BgmTotalSeconds;
                    }
                });
            }
            // A failed reading download forces music-only mode and locks the selector. Setting
            // SelectedIndex fires CbPlayType_SelectionChanged before the return.
            if (e.PropertyName == "IsContentDownloadError")                     //主朗读源下载失败
            {
                if (sender is bool && ((bool)sender))
                {
                    cbPlayType.SelectedIndex = 2;
                    cbPlayType.IsEnabled = false;
                    return;
                }
            }
            // In reading modes a completed reading only leaves the loading look. In music-only
            // mode with the selector locked and IsWavCorrect equal to "1", the selector is
            // unlocked and switched back to index 0, which fires the selection handler again.
            if (e.PropertyName == "IsContentPlayerCompleted")                     //主朗读播放完毕
            {
                if (sender is bool && ((bool)sender))
                {
                    if (cbPlayType.SelectedIndex != 2)
                    {
                        SetPlayMode();
                        return;
                    }
                    else
                    {
                        if (!cbPlayType.IsEnabled && poetryInfo.IsWavCorrect.Equals("1"))
                        {
                            SetPlayMode();
                            cbPlayType.IsEnabled = true;
                            cbPlayType.SelectedIndex = 0;
                            return;
                        }
                    }
                }
            }
            // Acts only in music-only mode: it refreshes the total and the slider range from the
            // music, then leaves the loading look.
            if (e.PropertyName == "IsBGMPlayerCompleted")                             //背景音乐播放完毕
            {
                if (sender is bool && cbPlayType.SelectedIndex == 2 && ((bool)sender))
                {
                    fullTimeText.Text = '/' + Math.Floor(PoetryMediaPlayer.BgmTotalSeconds / 60).ToString("00") + ":"
                                         + (Math.Floor(PoetryMediaPlayer.BgmTotalSeconds % 60)).ToString("00");
                    sliderPosition.Maximum = PoetryMediaPlayer.BgmTotalSeconds;
                    SetPlayMode();
                    return;
                }
            }

            // Network notices are ignored once the reading has completed, or once the music has
            // completed in music-only mode. True switches to the error look; false shows the play
            // look if media is ready, otherwise the spinner.
            if (e.PropertyName == "IsNeterror")                                   //网络报错
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (sender is bool)
                    {
                        var neterr = (bool)sender;
                        if (this.poetryMediaPlayer.IsContentPlayerCompleted)
                        {
                            return;
                        }
                        if (this.poetryMediaPlayer.IsBGMPlayerCompleted && cbPlayType.SelectedIndex == 2)
                        {
                            return;
                        }
                        if (neterr)
                        {
                            SetNetErrorMode();

                            return;
                        }

                        else
                        {
                            if (this.poetryMediaPlayer.IsContentPlayerCompleted && cbPlayType.SelectedIndex != 2
                                || this.poetryMediaPlayer.IsBGMPlayerCompleted && cbPlayType.SelectedIndex == 2)
                            {
                                SetPlayMode();
                                return;
                            }
                            SetLodingMode();
                        }

                    }



                });
            }

        }

        /// <summary>
        /// The sender is the new property value, so ToString() on it gives the requested play
        /// state.
        /// </summary>
        private void OnPlayerStatsuChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PlayStatus")                    // 是否播放
            {
                if (this.PoetryMediaPlayer != null)
                {
                    // While the network is down and the reading is incomplete in a reading mode,
                    // play and pause requests are dropped without touching the player.
                    if (this.poetryMediaPlayer.IsNeterror)
                    {
                        if (cbPlayType.SelectedIndex != 2 && !this.poetryMediaPlayer.IsContentPlayerCompleted)
                        {
                            return;
                        }
                    }
                    if (sender.ToString().Equals("播放"))
                    {
                        button.Content = "\xE6DA";
                        // The current mode's label text is passed to Play, so the player receives
                        // the mode by its text rather than by its index.
                        this.PoetryMediaPlayer.Play(CurrentItem.ItemText);
                        return;
                    }
                    button.Content = "\xE608";
                    this.PoetryMediaPlayer.Pause();
                }
                return;
            }
            if (e.PropertyName == "PoetryInfo")                  //诗文路径
            {
                LoadMediaSource();
                return;
            }
        }

        /// <summary>
        /// The player is created only while none exists, so a later PoetryInfo keeps the first
        /// player. Setting SelectedIndex before creation is seen by the selection handler while the
        /// player is still null, and it returns at once.
        /// </summary>
        private void LoadMediaSource()
        {
            if (this.poetryInfo != null)
            {
                if (poetryInfo.IsWavCorrect.Equals("1") == false)
                {
                    cbPlayType.SelectedIndex = 2;
                    cbPlayType.IsEnabled = false;
                }
                if (this.PoetryMediaPlayer == null)
                {
                    // The new player starts with the app-wide network error flag.
                    this.PoetryMediaPlayer = new PoetryMediaPlayer(poetryInfo.Id.ToString(), poetryInfo.BackgroundMusic.ToString())
                    {
                        IsNeterror = GlobalNotifyProperty.NetError
                    };
                    this.PoetryMediaPlayer.PropertyChanged += OnPlayerPropertyChanged;
                    this.PoetryMediaPlayer.PlayerEndedEvent += OnPlayerEnded;

                    // If the reading's duration is already known, the total is shown at once;
                    // otherwise it waits for the TotalSeconds notification.
                    if (this.PoetryMediaPlayer.ContentPlayer.NaturalDuration.HasTimeSpan)
                    {
                        fullTimeText.Text = '/' + Math.Floor(PoetryMediaPlayer.TotalSeconds / 60).ToString("00") + ":"
                                              + (Math.Floor(PoetryMediaPlayer.TotalSeconds % 60)).ToString("00");
                    }
                }
            }
        }

        #region 属性
        /// <summary>
        /// The three modes in index order; many checks in this class compare the selected index
        /// against 2 (music only).
        /// </summary>
        public List<AudioPlayerItem> Items
        {
            get;
            set;
        }
        public AudioPlayerItem CurrentItem
        {
            get;
            set;
        }
        /// <summary>
        /// The setter raises PoetryInfo even when the value is unchanged, passing the value itself
        /// as sender.
        /// </summary>
        public PoetryInfo PoetryInfo
        {
            get
            {
                return poetryInfo;
            }

            set
            {
                poetryInfo = value;
                this.PropertyChanged?.Invoke(value, new PropertyChangedEventArgs("PoetryInfo"));
            }
        }
        /// <summary>
        /// The play state is stored in button.Tag as "播放" (playing) or "暂停" (paused); the getter
        /// relies on Tag being non-null.
        /// </summary>
        public string PlayStatus
        {
            get
            {
                return button.Tag.ToString();
            }

            set
            {
                button.Tag = (value);
                this.PropertyChanged?.Invoke(value, new PropertyChangedEventArgs("PlayStatus"));
            }
        }

        /// <summary>
        /// The setter raises Volume with the value as sender; OnPlayerStatsuChanged does not act on
        /// it.
        /// </summary>
        public double Volume
        {
            get
            {
                return volume;
            }

            set
            {
                volume = value;
                this.PropertyChanged?.Invoke(value, new PropertyChangedEventArgs("Volume"));
            }
        }

        /// <summary>
        /// The setter attaches no handlers; LoadMediaSource subscribes to the player's events after
        /// creating it.
        /// </summary>
        public PoetryMediaPlayer PoetryMediaPlayer
        {
            get
            {
                return poetryMediaPlayer;
            }

            set
            {
                poetryMediaPlayer = value;
            }
        }

        #endregion



        #region 方法定义


        /// <summary>
        /// Nothing happens until a player exists; after that, every mode change pauses first and
        /// then restores the right time range.
        /// </summary>
        private void CbPlayType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.poetryMediaPlayer == null)
            {
                return;
            }
            this.PoetryMediaPlayer.Pause();
            var item = cbPlayType.SelectedItem as AudioPlayerItem;
            if (item != null)
            {
                // The text and type are copied into the existing CurrentItem instead of replacing
                // it, so bindings on CurrentItem see the change through its notifications.
                CurrentItem.ItemText = item.ItemText.ToString();
                CurrentItem.ItemType = item.ItemType.ToString();
            }
            SelectedIndex = cbPlayType.Items.IndexOf(e.AddedItems[0]);
            if (SelectedIndex == 2)                   //仅配乐
            {
                // Music-only mode shows the spinner only when the music has not completed and no
                // music file exists on disk; otherwise the music times are shown.
                if (!this.poetryMediaPlayer.IsBGMPlayerCompleted && !File.Exists(MediaFileMananger.Instance.BgmPath(PoetryInfo)))
                {
                    SetLodingMode();
                }
                else
                {
                    currentTimeText.Text = Math.Floor(PoetryMediaPlayer.BGMSeconds / 60).ToString("00") + ":"
                                                          + (Math.Floor(PoetryMediaPlayer.BGMSeconds % 60)).ToString("00");
                    fullTimeText.Text = '/' + Math.Floor(PoetryMediaPlayer.BgmTotalSeconds / 60).ToString("00") + ":"
                                                              + (Math.Floor(PoetryMediaPlayer.BgmTotalSeconds % 60)).ToString("00");
                    sliderPosition.Maximum = PoetryMediaPlayer.BgmTotalSeconds;
                    sliderPosition.Value = PoetryMediaPlayer.BGMSeconds;
                    SetPlayMode();
                    // Reassigning the same status raises PlayStatus again: if playing, Play
                    // restarts with the new mode text; if paused, Pause runs again.
                    PlayStatus = PlayStatus.ToString();
                }

            }
            else
            {
                // The reading modes are treated as ready once the reading has completed or its
                // file already exists; otherwise the control shows the error look if the network
                // is down, else the spinner.
                if (this.poetryMediaPlayer.IsContentPlayerCompleted || File.Exists(MediaFileMananger.Instance.ReaderPath(PoetryInfo)))
                {
                    currentTimeText.Text = Math.Floor(PoetryMediaPlayer.CurrentSeconds / 60).ToString("00") + ":"
                                          + (Math.Floor(PoetryMediaPlayer.CurrentSeconds % 60)).ToString("00");
                    fullTimeText.Text = '/' + Math.Floor(PoetryMediaPlayer.TotalSeconds / 60).ToString("00") + ":"
                                              + (Math.Floor(PoetryMediaPlayer.TotalSeconds % 60)).ToString("00");
                    sliderPosition.Value = PoetryMediaPlayer.CurrentSeconds;
                    sliderPosition.Maximum = PoetryMediaPlayer.TotalSeconds;
                    SetPlayMode();
                    PlayStatus = PlayStatus.ToString();
                }
                else
                {
                    if (this.poetryMediaPlayer.IsNeterror)
                    {
                        SetNetErrorMode();
                        return;
                    }
                    SetLodingMode();
                }
            }

            // Restores triggered by SetPlayType are not reported, so undoing a change does not
            // record a new one; the removed item's index is the mode being left.
            if (!isUndoRedo)
            {
                if (e.RemovedItems.Count > 0)
                {
                    OnPlayTypeChangedEvent?.Invoke(cbPlayType.Items.IndexOf(e.RemovedItems[0]));
                }
            }

        }

        /// <summary>
        /// 点击播放后的情况
        /// </summary>
        private void SetPlayMode()
        {
            // The spinner is hidden and its animation paused, and the button returns in the brand
            // brush with the paused glyph.
            this.Dispatcher.Invoke(() =>
            {
                loadingBorder.Visibility = Visibility.Hidden;
                storyboard.Pause();
                this.button.Visibility = Visibility.Visible;
                button.Background = this.TryFindResource("Brushes.Brand.Main") as System.Windows.Media.Brush;
                button.Content = "\xE608";
            });
        }
        /// <summary>
        /// 设置旋转等待模式
        /// </summary>
        private void SetLodingMode()
        {
            this.Dispatcher.Invoke(() =>
            {
                loadingBorder.Visibility = Visibility.Visible;
                button.Visibility = Visibility.Hidden;
                storyboard.Begin();
                button.Background = this.TryFindResource("Brushes.Brand.Main") as System.Windows.Media.Brush;
                button.Content = "\xE608";
            });
        }
        /// <summary>
        /// The button stays visible but uses the disabled brush and its own glyph; clicks then open
        /// PoetryNetErrorPopup instead of playing.
        /// </summary>
        private void SetNetErrorMode()
        {
            this.Dispatcher.Invoke(() =>
            {
                loadingBorder.Visibility = Visibility.Hidden;
                storyboard.Pause();
                button.Background = this.TryFindResource("Brushes.Disabled") as System.Windows.Media.Brush;
                this.button.Visibility = Visibility.Visible;
                button.Content = "\xE632";

            });
        }
        /// <summary>
        /// 撤销重做 还原播放类型状态
        /// </summary>
        /// <param name="index"></param>
        public void SetPlayType(int index)
        {
            // SelectionChanged fires synchronously inside the assignment, so the flag is set for
            // the whole handler; an index equal to the current one raises no event.
            this.isUndoRedo = true;
            cbPlayType.SelectedIndex = index;
            this.isUndoRedo = false;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored while the control is hidden.
            if (ishiden)
            {
                return;
            }
            if (this.poetryMediaPlayer?.IsNeterror == true)
            {
                if (cbPlayType.SelectedIndex != 2 && !this.poetryMediaPlayer.IsContentPlayerCompleted)
                {
                    this.PoetryNetErrorPopup.IsOpen = true;
                    return;
                }
            }

            // "暂停" means the player is paused, so the click starts playback; any other state
            // pauses.
            if (PlayStatus.ToString().Equals("暂停"))
            {
                PlayStatus = "播放";
                string poetryid = String.Empty;
                if (OwnerWindow != null)
                {
                    poetryid = ((dynamic)OwnerWindow).GetPoetryCardID();
                }
                // Each warning is shown once per poetry card: system mute is checked against
                // LastSystemMutePoetryID and a player volume of 0 against LastPlayerMutePoetryID.
                // An empty card ID never warns.
                if (!string.IsNullOrEmpty(poetryid) && poetryid != GlobalNotifyProperty.LastSystemMutePoetryID && SystemVolumeOper.IsMuted())
                {
                    RG.WPF.Toolkit.Controls.Helper.NotificationManager.ShowSystemMuted("");
                    GlobalNotifyProperty.LastSystemMutePoetryID = poetryid;
                }
                if (!string.IsNullOrEmpty(poetryid) && poetryid != GlobalNotifyProperty.LastPlayerMutePoetryID && this.poetryMediaPlayer?.ControlVolume == 0.0)
                {
                    RG.WPF.Toolkit.Controls.Helper.NotificationManager.ShowPlayerMuted("");
                    GlobalNotifyProperty.LastPlayerMutePoetryID = poetryid;
                }
            }
            else
            {
                PlayStatus = "暂停";
            }

        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Only a drag by the user seeks: the left button must be down over the slider, so the
            // player's own updates to Value do not seek.
            if (Mouse.LeftButton == MouseButtonState.Pressed && this.PoetryMediaPlayer != null)   //按住slider改变位置
            {
                if (sliderPosition.IsMouseOver == true)
                {
                    if (cbPlayType.SelectedIndex != 2)
                    {
                        this.PoetryMediaPlayer.leadSeconds = 2000;       //模拟slider移动造成的1秒停顿误差
                        // After the seek, the player's seconds counter is taken from the new
                        // Position so the counter and the position agree.
                        this.PoetryMediaPlayer.ContentPlayer.Position = TimeSpan.FromSeconds(sliderPosition.Value);
                        this.PoetryMediaPlayer.CurrentSeconds = PoetryMediaPlayer.ContentPlayer.Position.TotalSeconds;

                    }
                    else
                    {
                        this.PoetryMediaPlayer.BGMPlayer.Position = TimeSpan.FromSeconds(sliderPosition.Value);
                        this.PoetryMediaPlayer.BGMSeconds = PoetryMediaPlayer.BGMPlayer.Position.TotalSeconds;

                    }
                }
            }

        }


        /// <summary>
        /// When the columns are restored, each Tag must hold a number string, because double.Parse
        /// throws on anything else.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (collapsed)
            {
                row2.Width = new GridLength(0);
                row3.Width = new GridLength(0);
                row4.Width = new GridLength(0);
                this.collapsed = false;
                btncollapse.Content = "\xE60D";
            }
            else
            {
                row2.Width = new GridLength(double.Parse(row2.Tag.ToString()));
                row3.Width = new GridLength(double.Parse(row3.Tag.ToString()));
                row4.Width = new GridLength(double.Parse(row4.Tag.ToString()));
                this.collapsed = true;
                btncollapse.Content = "\xE60E";
            }

        }

        /// <summary>
        /// 校正模式时隐藏后的状态
        /// </summary>
        public void SetHidenMode()
        {
            // Setting PlayStatus already requests a pause through OnPlayerStatsuChanged; the
            // explicit Pause runs only when the player's timerPlay exists.
            PlayStatus = "暂停";
            if (this.PoetryMediaPlayer != null && this.PoetryMediaPlayer.timerPlay != null)
            {
                this.PoetryMediaPlayer.Pause();
            }
        }

        /// <summary>
        /// 校正模式时显示后的状态
        /// </summary>
        public void SetShownMode()
        {
            // Same pause as SetHidenMode, then the control is made visible if it is not.
            PlayStatus = "暂停";
            if (this.PoetryMediaPlayer != null && this.PoetryMediaPlayer.timerPlay != null)
            {
                this.PoetryMediaPlayer.Pause();
            }
            if (this.Visibility != Visibility.Visible)
            {
                this.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// 换桥或换屏获取要保持的音量信息
        /// </summary>
        /// <param name="value"></param>
        public void SetVolumnWithOutChange(double value)
        {
            // The handler is detached during the write, so restoring the value changes neither
            // Volume nor the player's ControlVolume. The value is 0–1 scaled to the slider: 0.35
            // becomes 35.
            this.sliderVolumn.ValueChanged -= SliderVolumn_ValueChanged;
            this.sliderVolumn.Value = (value) * 100;
            this.sliderVolumn.ValueChanged += SliderVolumn_ValueChanged;
        }

        private void SliderVolumn_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Ignored until the player and both of its inner players exist. Example: a slider
            // value of 60 shows "60" and sets ControlVolume to 0.6; 7 shows "07".
            if (this.PoetryMediaPlayer != null && this.PoetryMediaPlayer.ContentPlayer != null && this.PoetryMediaPlayer.BGMPlayer != null)
            {
                Volume = e.NewValue;
                tbVolumn.Text = Volume.ToString("00");
                this.PoetryMediaPlayer.ControlVolume = Volume / 100.0;

            }
        }

        private void CbVolumn_Checked(object sender, RoutedEventArgs e)
        {
            // The check box drives the popup; PopVolume_Closed unchecks it so that closing the
            // popup by clicking away keeps the two in step.
            if (this.cbVolumn.IsChecked == true)
            {
                popVolumn.IsOpen = true;
            }
            else
            {
                popVolumn.IsOpen = false;
            }
        }

        private void PopVolumn_Opened(object sender, EventArgs e)
        {
            if (this.PoetryMediaPlayer != null)
            {
                // The label is read from the player's ControlVolume, scaled back to 0–100.
                this.tbVolumn.Text = (this.PoetryMediaPlayer.ControlVolume * 100.0).ToString("00");
            }
        }

        private void PopVolume_Closed(object sender, EventArgs e)
        {
            this.cbVolumn.IsChecked = false;
        }

        public void ClearBinding()
        {
            // Removes every subscriber of OnPlayTypeChangedEvent at once.
            this.OnPlayTypeChangedEvent = null;
        }



        private void PoetryNetErrorPopup_Opened(object sender, EventArgs e)
        {
            // The first open starts a background loop that counts down from 3, one second per
            // step, then closes the popup on the UI thread and resets the counter to 0. Opening it
            // again during the countdown resets the counter to 3, so the popup stays up about 3 s
            // after the latest open.
            if (poetryNetErrorPopupShowTime == 0)
            {
                poetryNetErrorPopupShowTime = 3;
                Task.Run(() =>
                {
                    while (poetryNetErrorPopupShowTime > 0)
                    {
                        poetryNetErrorPopupShowTime--;
                        Thread.Sleep(1000);
                    }

                    this.Dispatcher.Invoke(() =>
                    {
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

        #endregion

        #region 接口实现
        public event PropertyChangedEventHandler PropertyChanged;
        public event PlayTypeChanged OnPlayTypeChangedEvent;
        #endregion
    }

    /// <summary>
    /// A glyph code and a label for one play mode. It raises change notifications, so views bound
    /// to CurrentItem update when the selection handler overwrites its fields; the constructor
    /// takes the glyph first and then the label.
    /// </summary>
    public class AudioPlayerItem : INotifyPropertyChanged
    {
        private string itemText;
        private string itemType;
        public AudioPlayerItem(string type, string text)
        {
            ItemType = type;
            ItemText = text;
        }

        public string ItemType
        {
            get
            {
                return this.itemType;
            }

            set
            {
                this.itemType = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ItemType"));
            }
        }

        public string ItemText
        {
            get
            {
                return this.itemText;
            }

            set
            {
                this.itemText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ItemText"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
