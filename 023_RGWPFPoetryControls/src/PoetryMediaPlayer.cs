/*
 * Plays a poem recitation track and a looping background-music track, each in its own WPF
 * MediaPlayer, with the music fading in at the start and out at the end. Tracks are looked up as
 * "reader_" and "bgm_" prefixed names under the poetry resources folder. Missing tracks are
 * requested from MediaFileMananger, whose download event then opens the recitation or marks the
 * music as available. Play starts a 100 ms timer whose ticks drive the volume ramp, the play modes
 * and the position properties, and the end of the recitation starts a second timer for the
 * fade-out. Every instance registers in PoetryMediaPlayerManager, which pauses the other players
 * when one starts and makes them re-read the shared volume after one changes it.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Com.Zenvelin.Constant;

namespace RG.WPF.Poetry.Controls
{
    /// <summary>
    /// Playback state is exposed as change-notifying properties so a view can bind buttons and
    /// progress to it. The sender passed with each notification is the new value, not the player.
    /// </summary>
    public class PoetryMediaPlayer : INotifyPropertyChanged
    {
        /// <summary>
        /// 诗词播放日志
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Reads and writes the same field that OpenReader and FileDownloaded use to build the
        /// "reader_" name, so changing it affects which download event is recognised.
        /// </summary>
        public string ContentFilePath
        {
            get { return contentWavPath; }
            set { contentWavPath = value; }
        }




        #region 变量
        private double lastContentPosition;

        /// <summary>
        /// Resume point in seconds for the recitation. Close stores it, and ContentPlayerOpened and
        /// FileDownloaded seek back to it. Once the track is loaded, the setter also seeks the
        /// player and updates CurrentSeconds at once.
        /// </summary>
        public double LastContentPosition
        {
            get { return lastContentPosition; }
            set
            {
                lastContentPosition = value;
                if (isContentPlayerCompleted)
                {
                    CurrentSeconds = lastContentPosition;
                    contentPlayer.Position = TimeSpan.FromSeconds(lastContentPosition);

                }

            }
        }

        private double lastBgmPosition;

        /// <summary>
        /// Resume point in seconds for the music. It works like LastContentPosition and is applied
        /// again by BGMPlayerOpened each time the loop reopens the file.
        /// </summary>
        public double LastBgmPosition
        {
            get { return lastBgmPosition; }
            set
            {
                lastBgmPosition = value;
                if (isBGMPlayerCompleted)
                {
                    BGMSeconds = lastBgmPosition;
                    bGMPlayer.Position = TimeSpan.FromSeconds(lastBgmPosition);

                }

            }
        }


        /// <summary>
        /// Base folder with a trailing backslash. getAbsolutePath appends a prefixed name such as
        /// "bgm_7.mp3" to it.
        /// </summary>
        private string audioFilePath = Constants.PoetryResources + "\\";
        /// <summary>
        /// Music fade factor from 0 to 1. It starts at 0, so the first tick of a new player sets
        /// the music volume to 0. FadeOutBgm sets it back to 1 when a fade ends.
        /// </summary>
        private double gradientVolume;
        private double totalSeconds = 0;
        /// <summary>
        /// Seconds of fade-out elapsed, grown by 0.1 per tick. gradientVolume is 1 minus this value
        /// during the fade.
        /// </summary>
        private double postSeconds = 0;
        /// <summary>
        /// Milliseconds since playback began, grown by interval each tick. Up to 1500 it drives the
        /// fade-in, and the recitation starts only after it passes 1500. Pause keeps the value, so
        /// resuming skips the fade-in. FadeOutBgm resets it to 0.
        /// </summary>
        public double leadSeconds = 0;
        /// <summary>
        /// Milliseconds of fade-out elapsed. FadeOutBgm finishes on the tick where this reaches
        /// 1000.
        /// </summary>
        private double leadFadeSeconds = 0;
        private double currentSeconds;
        public string Bgmwavpath
        {
            get { return bgmwavpath; }
            set { bgmwavpath = value; }
        }

        private string contentWavPath;
        private string bgmwavpath;
        private double positon;
        private double controlVolume = 0.5;
        /// <summary>
        /// Serves as the tick length in milliseconds for timerPlay and timerFadeOut and also as the
        /// step added to the millisecond counters. Changing it therefore changes the granularity of
        /// the fades but not their 1.5 s and 1 s lengths.
        /// </summary>
        private double interval = 100;
        private MediaPlayer contentPlayer = new MediaPlayer();

        public MediaPlayer ContentPlayer
        {
            get { return contentPlayer; }
            set { contentPlayer = value; }
        }

        private MediaPlayer bGMPlayer = new MediaPlayer();

        public MediaPlayer BGMPlayer
        {
            get { return bGMPlayer; }
            set { bGMPlayer = value; }
        }
        public double Postion
        {
            get { return positon; }
            set { positon = value; }
        }
        /// <summary>
        /// True once the recitation is opened. OpenReader returns early while it is set, and the
        /// LastContentPosition setter seeks only when it is set.
        /// </summary>
        private bool isContentPlayerCompleted;
        private bool isContentDownloadError;
        public bool IsContentDownloadError
        {
            get { return isContentDownloadError; }
            set
            {
                isContentDownloadError = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(value,
                        new System.ComponentModel.PropertyChangedEventArgs("IsContentDownloadError"));
                }
            }
        }
        /// <summary>
        /// Fallback music opened by UsingDefalutBgm when three one-second ticks pass after a music
        /// download request.
        /// </summary>
        private string defalutbgm = "1.mp3";
        /// <summary>
        /// Counts timerBGMManager ticks since a music download was requested.
        /// </summary>
        private double bgmPrepareTime = 0;
        /// <summary>
        /// Set when the music file is found on disk or its download event arrives. Re-opening for
        /// the loop and after the fade-out happens only when this is true.
        /// </summary>
        private bool isBGMPlayerDownloaded;
        private bool isBGMPlayerCompleted;
        /// <summary>
        /// Mode passed to Play. "仅朗读" keeps the music paused, and "仅配乐" keeps the recitation paused
        /// and skips the fade-out. Any other value plays both.
        /// </summary>
        private string playmode;
        private string playstatuts;
        public string PlayStatuts
        {
            get { return playstatuts; }
            set
            {
                playstatuts = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(value,
                        new System.ComponentModel.PropertyChangedEventArgs("PlayStatuts"));
                }
            }
        }

        /// <summary>
        /// One-second timer that counts toward the fallback music. OpenBGM attaches its handler
        /// when it requests a download.
        /// </summary>
        private DispatcherTimer timerBGMManager;
        private DispatcherTimer timerFadeOut;
        public DispatcherTimer timerPlay;

        public bool IsContentPlayerCompleted
        {
            get { return isContentPlayerCompleted; }
            set
            {
                isContentPlayerCompleted = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(value,
                        new System.ComponentModel.PropertyChangedEventArgs("IsContentPlayerCompleted"));
                }
            }
        }
        public bool IsBGMPlayerCompleted
        {
            get { return isBGMPlayerCompleted; }
            set
            {
                isBGMPlayerCompleted = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(value,
                        new System.ComponentModel.PropertyChangedEventArgs("IsBGMPlayerCompleted"));
                }
            }
        }
        private bool isneterror = false;
        public double CurrentSeconds
        {
            get { return currentSeconds; }
            set
            {
                currentSeconds = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(value,
                        new System.ComponentModel.PropertyChangedEventArgs("CurrentSeconds"));
                }
            }
        }

        private double bgmSeconds;

        public double BGMSeconds

        {
            get { return bgmSeconds; }
            set
            {
                bgmSeconds = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(value,
                        new System.ComponentModel.PropertyChangedEventArgs("BGMSeconds"));
                }
            }
        }

        private double bgmtotalSeconds;

        public double BgmTotalSeconds
        {
            get { return bgmtotalSeconds; }
            set
            {
                bgmtotalSeconds = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(value,
                        new System.ComponentModel.PropertyChangedEventArgs("BgmTotalSeconds"));
                }
            }
        }

        public double TotalSeconds
        {
            get { return totalSeconds; }
            set
            {
                totalSeconds = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(value,
                        new System.ComponentModel.PropertyChangedEventArgs("TotalSeconds"));
                }
            }
        }

        public double ControlVolume
        {
            get
            {
                // The flag limits loading from config to one read. ReflushOtherVoluem clears it on
                // the other players so that their next get reloads the stored value.
                if (!HadReadVolume)
                {
                    var dataLayer = DataLayer.Instance;
                    dataLayer.RefleshConfig();
                    var volumkey = Constants.SavePoetryVoluemMode;
                    var result = dataLayer.GetConfig(volumkey);
                    // An empty setting falls back to 0.5 and is written back so later reads find a
                    // value.
                    if (string.IsNullOrEmpty(result))
                    {
                        log.InfoFormat("result is empty and set controlVolume  = 0.5 ");
                        controlVolume = 0.5;
                        dataLayer.SetConfig(volumkey, controlVolume.ToString());
                    }
                    else
                    {
                        if (double.TryParse(result, out controlVolume))
                        {
                            // A parsed value is clamped to 0–1, so "1.7" becomes 1 and "-0.2"
                            // becomes 0.
                            controlVolume = Math.Min(Math.Max(controlVolume, 0), 1);
                        }
                        else
                        {
                            // Unparsable text is replaced in config by 0.5.
                            controlVolume = 0.5;
                            dataLayer.SetConfig(volumkey, controlVolume.ToString());
                        }
                        log.InfoFormat("result is {0} and set controlVolume  = {1} ", result, controlVolume);
                    }
                    HadReadVolume = true;
                }
                return controlVolume;
            }

            set
            {
                // The value is stored and saved as given. Clamping to 0–1 happens only when a
                // player reloads it in the getter.
                controlVolume = value;
                DataLayer.Instance.SetConfig(Constants.SavePoetryVoluemMode, controlVolume.ToString());
                log.InfoFormat("诗词  set controlVolume  = {0} ", controlVolume);
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(value, new PropertyChangedEventArgs("ControlVolume"));
                }
                // This runs after saving, so the other players, once their flag is cleared, read
                // the new value on their next get.
                PoetryMediaPlayerManager.ReflushOtherVoluem(this);
            }

        }

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="contentwavpath">诗词播放地址</param>
        /// <param name="bgmwavpath">配置背景音地址</param>
        public PoetryMediaPlayer(string contentwavpath, string bgmwavpath)
        {
            // Each net-status change goes through IsNeterror, which retries loading both tracks.
            GlobalNotifyProperty.StaticPropertyChanged += onNetStatusChanged;
            // Registration lets Play on another instance pause this one, and lets volume changes
            // elsewhere reset its HadReadVolume.
            PoetryMediaPlayerManager.PoetryMediaPlayers.Add(this);
            // The recitation name gains ".mp3" here and is prefixed with "reader_" when it is
            // looked up.
            contentWavPath = contentwavpath + ".mp3";
            // Only the digits of the music name are kept and parsed as an int, which drops leading
            // zeros: "track07" becomes "7.mp3", looked up as "bgm_7.mp3". The name must contain
            // digits that fit in an int, or int.Parse throws.
            this.bgmwavpath = int.Parse(System.Text.RegularExpressions.Regex.Replace(bgmwavpath, "[^0-9]+", "")).ToString() + ".mp3";
                

            // timerPlay and timerFadeOut tick every 100 ms and timerBGMManager every second. Only
            // timerPlay gets its handler here; the other two get theirs when a fade-out or a music
            // download starts.
            timerPlay = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(interval) };
            timerFadeOut = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(interval) };
            timerBGMManager = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
            // Download completions for any track reach every player, and FileDownloaded filters
            // them by name.
            MediaFileMananger.Instance.OnFileDownloaded += FileDownloaded;

            ContentPlayer.MediaOpened += ContentPlayerOpened;
            ContentPlayer.MediaEnded += ContentPlayerEnded;

            BGMPlayer.MediaOpened += BGMPlayerOpened;
            BGMPlayer.MediaEnded += OnBGMplayerEnded;
            timerPlay.Tick += OnAudioPlaying;
        }

        private void onNetStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("NetError"))
            {
                // Every assignment goes through the setter, which retries loading regardless of
                // whether the value changed.
                IsNeterror = GlobalNotifyProperty.NetError;        //是否断网 
            }
        }

        public bool IsNeterror
        {
            get
            {
                return isneterror;
            }
            set
            {
                isneterror = value;
                // Both openers return early once their track is loaded, and they request a
                // download only while IsNeterror is false, so a reconnect restarts pending
                // requests.
                OpenReader(contentWavPath);
                OpenBGM(bgmwavpath);
                if (PropertyChanged != null)
                {
                    PropertyChanged.Invoke(value,
                        new System.ComponentModel.PropertyChangedEventArgs("IsNeterror"));
                }


            }
        }


        /// <summary>
        /// Player播放完成事件
        /// </summary>
        private void ContentPlayerEnded(object sender, EventArgs e)
        {
            if (ContentPlayer.HasAudio)
            {
                ContentPlayer.Pause();
            }

            GlobalNotifyProperty.LastPlayerMutePoetryID = string.Empty;
            GlobalNotifyProperty.LastSystemMutePoetryID = string.Empty;

            // The handler is added on each ending and removed on the fade's final tick, so the
            // next ending does not stack a second copy. timerPlay keeps ticking during the fade.
            timerFadeOut.Tick += FadeOutBgm;
            timerFadeOut.Start();
        }
        /// <summary>
        /// 背景音渐弱
        /// </summary>
        private void FadeOutBgm(object sender, EventArgs e)
        {
            // In "仅配乐" mode each tick does nothing, so no fade, rewind or PlayerEndedEvent comes
            // from here.
            if (!playmode.Equals("仅配乐"))
            {
                // Ticks at 100 to 900 ms lower gradientVolume to 0.9, 0.8 and so on down to 0.1.
                // The tick that reaches 1000 ms ends the fade.
                leadFadeSeconds += interval;
                if (leadFadeSeconds < 1000)
                {
                    postSeconds += interval / 1000;
                    gradientVolume = 1 - postSeconds;
                    BGMPlayer.Volume = ControlVolume * gradientVolume;
                    if (BGMPlayer.HasAudio)
                    {
                        BGMPlayer.Play();
                    }
                }
                else
                {   //背景音渐弱结束
                    // Pause stops timerPlay and marks both players paused, so a later Play resumes
                    // them through the tick logic.
                    Pause();
                    if (isBGMPlayerDownloaded)
                    {
                        // Reopening the music rewinds the loop, and BGMPlayerOpened then seeks to
                        // lastBgmPosition.
                        BGMPlayer.Open(new Uri(getAbsolutePath("bgm_" + bgmwavpath), UriKind.Absolute));
                    }
                    // With the counters reset, the next Play runs the 1.5 s fade-in again.
                    this.leadSeconds = 0;
                    leadFadeSeconds = 0;
                    postSeconds = 0;
                    gradientVolume = 1;
                    timerFadeOut.Stop();
                    // The recitation is rewound so the next play starts from the beginning, and
                    // CurrentSeconds reports 0.
                    ContentPlayer.Position = new TimeSpan(0);
                    CurrentSeconds = ContentPlayer.Position.TotalSeconds;
                    if (PlayerEndedEvent != null)
                    {
                        PlayerEndedEvent();
                    }
                    // Removed here so the handler does not stay attached once the fade has
                    // finished.
                    timerFadeOut.Tick -= FadeOutBgm;
                }

                Trace.WriteLine(BGMPlayer.Volume);

            }

        }

        private void BGMPlayerOpened(object sender, EventArgs e)
        {
            // NaturalDuration is read here because the length is known only after the media has
            // opened.
            BgmTotalSeconds = BGMPlayer.NaturalDuration.TimeSpan.TotalSeconds;
            // Marking the music paused makes the next timerPlay tick call Play on it. The loop
            // restarts this way after OnBGMplayerEnded reopens the file.
            isbgmPlayerPause = true;
            IsBGMPlayerCompleted = true;
            BGMSeconds = lastBgmPosition;
            BGMPlayer.Position = TimeSpan.FromSeconds(lastBgmPosition);

        }
        private void UsingDefalutBgm()
        {
            BGMPlayer.Open(new Uri(getAbsolutePath("bgm_" + defalutbgm), UriKind.Absolute));
            timerBGMManager.Stop();
        }
        private void OnBGMplayerPreparing(object sender, EventArgs e)
        {
            bgmPrepareTime++;
            // On the third one-second tick, the default music is opened and the timer is stopped,
            // without checking whether the requested download has arrived.
            if (bgmPrepareTime >= 3)
            {
                UsingDefalutBgm();
            }
        }
        private void ContentPlayerOpened(object sender, EventArgs e)
        {
            TotalSeconds = ContentPlayer.NaturalDuration.TimeSpan.TotalSeconds;
            CurrentSeconds = lastContentPosition;
            // Marking the recitation paused lets the tick logic start it with one Play call once
            // the fade-in has passed.
            iscontentPlayerPause = true;
            IsContentPlayerCompleted = true;    //获取到宽度后，将完成符设置为true 关联播放按钮使能
            ContentPlayer.Position = TimeSpan.FromSeconds((lastContentPosition));
        }

        private void FileDownloaded(object sender, EventArgs e)
        {
            System.ComponentModel.AsyncCompletedEventArgs eventargs = e as System.ComponentModel.AsyncCompletedEventArgs;
            // The sender's string form is matched against the expected names, and the music name
            // is checked first. For music, only availability is recorded here.
            if (sender.ToString().Contains("bgm_" + bgmwavpath))
            {
                isBGMPlayerDownloaded = true;
            }
            else if (sender.ToString().Contains("reader_" + contentWavPath))
            {
                // eventargs comes from an as-cast, so this branch expects AsyncCompletedEventArgs.
                // A failed or cancelled download raises IsContentDownloadError instead of opening
                // the track.
                if (eventargs.Error == null && !eventargs.Cancelled)
                {
                    // MediaPlayer is tied to the thread that created it, so opening is marshalled
                    // to the UI dispatcher.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The flag is set before the open completes, so OpenReader already treats
                        // the track as loaded.
                        IsContentPlayerCompleted = true;
                        ContentPlayer.Open(new Uri(getAbsolutePath("reader_" + contentWavPath), UriKind.Absolute));
                        ContentPlayer.Volume = ControlVolume * 0.7;
                        ContentPlayer.Position = TimeSpan.FromSeconds((lastContentPosition));
                    });
                }
                else
                {
                    IsContentDownloadError = true;
                }

            }
        }

        /// <summary>
        /// Opens the music from disk if present, otherwise requests it and starts the fallback
        /// countdown. The body runs on the UI dispatcher and returns at once if the track is
        /// already loaded.
        /// </summary>
        public void OpenBGM(string str)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (IsBGMPlayerCompleted)
                    {
                        return;
                    }
                    string filepath = getAbsolutePath("bgm_" + bgmwavpath);
                    if (System.IO.File.Exists(filepath))
                    {
                        try
                        {
                            BGMPlayer.Open(new Uri(filepath, UriKind.Absolute));
                            BGMPlayer.Volume = ControlVolume * 0.7;
                            isBGMPlayerDownloaded = true;
                        }
                        catch (Exception e)
                        {
                            Com.Zenvelin.Utils.LogUtil.Log.Error("OpenBgm: " + e.Message);
                        }
                        // The saved position is applied here and again by BGMPlayerOpened once the
                        // open completes.
                        BGMPlayer.Position = TimeSpan.FromSeconds(LastBgmPosition);
                    }

                    else
                    {
                        if (IsNeterror == false)
                        {
                            MediaFileMananger.Instance.BGMFileDownload("bgm_" + bgmwavpath);
                            timerBGMManager.Tick += OnBGMplayerPreparing;
                            timerBGMManager.Start();
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Com.Zenvelin.Utils.LogUtil.Log.Error("OpenBgm: " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }
        /// <summary>
        /// Unlike OpenBGM, this replaces contentWavPath with str before building the name, so str
        /// must already carry its extension, like the value held in contentWavPath.
        /// </summary>
        public void OpenReader(string str)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (IsContentPlayerCompleted)
                    {
                        return;
                    }
                    contentWavPath = str;
                    string filepath = getAbsolutePath("reader_" + contentWavPath);
                    if (System.IO.File.Exists(filepath))
                    {
                        try
                        {
                            ContentPlayer.Open(new Uri(filepath, UriKind.Absolute));
                            // The recitation is opened at full control volume here and at 70% on
                            // the download path. During playback, every tick resets it to
                            // ControlVolume.
                            ContentPlayer.Volume = ControlVolume;
                          
                        }
                        catch (Exception e)
                        {
                            Com.Zenvelin.Utils.LogUtil.Log.Error("OpenReader: " + e.Message);
                        }
                    }
                    else
                    {
                        if (IsNeterror == false)
                        {
                            // The recitation has no fallback, and the outcome arrives only through
                            // FileDownloaded.
                            MediaFileMananger.Instance.ReaderFileDownload("reader_" + contentWavPath);
                        }

                    }
                });
            }
            catch (Exception ex)
            {
                Com.Zenvelin.Utils.LogUtil.Log.Error("OpenReader: " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// 播放音频
        /// </summary>
        private void OnAudioPlaying(object sender, EventArgs e)
        {
            // Volumes are set before gradientVolume is updated below, so the music follows the
            // ramp one tick late. The music always plays at 70% of the control volume times the
            // fade factor.
            leadSeconds += interval;
            ContentPlayer.Volume = ControlVolume;
            BGMPlayer.Volume = ControlVolume * gradientVolume * 0.7;
                  
            if (playmode.Equals("仅朗读"))
            {
                if (BGMPlayer.HasAudio)
                {
                    BGMPlayer.Pause();
                    isbgmPlayerPause = true;
                }
            }
            else
            {

                if (BGMPlayer.HasAudio)
                {
                    // The flag makes Play run once after each pause instead of on every tick.
                    if (isbgmPlayerPause)
                    {
                        isbgmPlayerPause = false;
                        BGMPlayer.Play();
                    }
                    BGMSeconds = BGMPlayer.Position.TotalSeconds;
                }
            }

            //音频淡入
            if (leadSeconds <= 1500)
            {
                // Fade-in example: after five ticks leadSeconds is 500 and gradientVolume is 1/3.
                // At 1500 it reaches 1 and stays there until FadeOutBgm changes it.
                gradientVolume = leadSeconds / 1500;
            }
            else
            {
                // The recitation can first start on the 16th tick, at 1600 ms, and only while
                // CurrentSeconds is below TotalSeconds.
                if (CurrentSeconds < TotalSeconds)
                {
                    if (playmode.Equals("仅配乐"))
                    {
                        if (ContentPlayer.HasAudio)
                        {
                            ContentPlayer.Pause();
                            iscontentPlayerPause = true;
                        }

                    }
                    else
                    {

                        if (ContentPlayer.HasAudio)
                        {
                            if (iscontentPlayerPause)
                            {
                                ContentPlayer.Play();
                                iscontentPlayerPause = false;
                            }
                            // CurrentSeconds follows the player only while it has audio and the
                            // mode allows reading.
                            CurrentSeconds = ContentPlayer.Position.TotalSeconds;
                        }
                    }
                }
            }
        }


        private string getAbsolutePath(string filename)
        {
            // GetFullPath turns the base folder into an absolute path, which the UriKind.Absolute
            // URIs built from it require.
            return System.IO.Path.GetFullPath(audioFilePath + filename);
        }



        private void OnBGMplayerEnded(object sender, EventArgs e)
        {
            // The music loops by reopening its file once it is known to exist, and BGMPlayerOpened
            // restarts it at lastBgmPosition.
            if (sender is MediaPlayer && isBGMPlayerDownloaded)
            {
                BGMPlayer.Open(new Uri(getAbsolutePath("bgm_" + bgmwavpath), UriKind.Absolute));
            }
        }

        /// <summary>
        /// 播放
        /// </summary>
        /// <param name="playmode">播放模式</param>
        public void Play(string playmode)
        {
            // Pausing the other players first keeps one registered instance playing at a time.
            PoetryMediaPlayerManager.PauseOthers(this);
            BGMPlayer.Volume = ControlVolume * 0.7;
            this.playmode = playmode;
            PlayStatuts = "播放";
            // Playback itself starts in the timer ticks, the first about 100 ms later.
            timerPlay.Start();
        }
        /// <summary>
        /// 暂停
        /// </summary>
        public void Pause()
        {
            // Stopping the timer freezes leadSeconds and the fade-in. The pause flags let the next
            // Play resume each track with a single Play call.
            timerPlay.Stop();
            PlayStatuts = "暂停";
            if (ContentPlayer.HasAudio)
            {
                ContentPlayer.Pause();
                iscontentPlayerPause = true;
            }
            if (BGMPlayer.HasAudio)
            {
                BGMPlayer.Pause();
                isbgmPlayerPause = true;
            }


        }
        /// <summary>
        /// 停止
        /// </summary>
        public void Close()
        {
            if (ContentPlayer.HasAudio)
            {
                // Positions are saved through the setters before closing, so the Opened handlers
                // can seek back after the next open.
                LastContentPosition = ContentPlayer.Position.TotalSeconds;
                ContentPlayer.Close();
            }
            if (BGMPlayer.HasAudio)
            {
                LastBgmPosition = BGMPlayer.Position.TotalSeconds;
                BGMPlayer.Close();
            }
        }
        //继续播放前，是否读取背景音音量
        public bool HadReadVolume = false;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Set when a player is paused or freshly opened. The tick code calls Play only while the
        /// flag is set and then clears it.
        /// </summary>
        private bool isbgmPlayerPause, iscontentPlayerPause;

        #region EventHandler

        //播放结束事件
        public delegate void PlayerEnded();      //播放器结束委托
        /// <summary>
        /// Raised once a fade-out completes and the recitation has been rewound to the start. It is
        /// never raised in "仅配乐" mode.
        /// </summary>
        public event PlayerEnded PlayerEndedEvent;           //实例化事件

        #endregion



    }

    /// <summary>
    /// 诗词播放器管理
    /// </summary>
    public static class PoetryMediaPlayerManager
    {
        /// <summary>
        /// Every constructed player is added here, and entries are compared by reference.
        /// </summary>
        public static List<PoetryMediaPlayer> PoetryMediaPlayers = new List<PoetryMediaPlayer>();

        /// <summary>
        /// 暂停其他播放器
        /// </summary>
        /// <param name="poetryMediaPlayer"></param>
        public static void PauseOthers(PoetryMediaPlayer poetryMediaPlayer = null)
        {
            // With the default null argument, every registered player is paused.
            foreach (var media in PoetryMediaPlayers)
            {
                if (media != poetryMediaPlayer)
                {
                    media.Pause();
                }
            }
        }

        /// <summary>
        /// 刷新其他播放器音量
        /// </summary>
        /// <param name="poetryMediaPlayer"></param>
        public static void ReflushOtherVoluem(PoetryMediaPlayer poetryMediaPlayer = null)
        {
            // Only the flag is cleared. Each player reloads the volume the next time its
            // ControlVolume getter runs, such as on its next tick.
            foreach (var media in PoetryMediaPlayers)
            {
                if (media != poetryMediaPlayer)
                {
                    media.HadReadVolume = false;
                }
            }
        }
        

    }
}
