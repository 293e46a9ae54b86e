// Plain stand-in for Unosquare FFME's MediaElement (the FFmpeg media player is not served): a UserControl that
// hands playback on to WPF's own MediaElement and raises the FFME events the callers handle (opening, opened,
// failed, ended, buffering, seeking, state and position changes). WPF's player knows how much of the stream is
// downloaded only as a fraction, so MediaStreamSize is 1 and PacketBufferLength is that fraction. The FFmpeg and
// renderer options are kept as set; MessageLogged and AudioDeviceStopped are never raised.
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Unosquare.FFME.Common;

namespace Unosquare.FFME
{
    public class MediaElement : UserControl
    {
        private readonly System.Windows.Controls.MediaElement player = new System.Windows.Controls.MediaElement
        {
            LoadedBehavior = MediaState.Manual,
            UnloadedBehavior = MediaState.Manual
        };

        private readonly DispatcherTimer positionTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };

        private TaskCompletionSource<bool> opening;

        private MediaPlaybackState mediaState = MediaPlaybackState.Close;

        private TimeSpan lastPosition;

        public MediaElement()
        {
            Content = player;
            player.MediaOpened += Player_MediaOpened;
            player.MediaEnded += Player_MediaEnded;
            player.MediaFailed += Player_MediaFailed;
            player.BufferingStarted += (s, e) => BufferingStarted?.Invoke(this, EventArgs.Empty);
            positionTimer.Tick += (s, e) => RaisePositionChanged();
        }

        public event EventHandler<MediaInitializingEventArgs> MediaInitializing;

        public event EventHandler<MediaOpeningEventArgs> MediaOpening;

        public event EventHandler<MediaOpenedEventArgs> MediaOpened;

        public event EventHandler<MediaFailedEventArgs> MediaFailed;

        public event EventHandler MediaEnded;

        public event EventHandler BufferingStarted;

        public event EventHandler SeekingStarted;

        public event EventHandler SeekingEnded;

        public event EventHandler<MediaStateChangedEventArgs> MediaStateChanged;

        public event EventHandler<PositionChangedEventArgs> PositionChanged;

        public event EventHandler<MediaLogMessageEventArgs> MessageLogged;

        public event EventHandler AudioDeviceStopped;

        public Stretch Stretch
        {
            get { return player.Stretch; }
            set { player.Stretch = value; }
        }

        public StretchDirection StretchDirection
        {
            get { return player.StretchDirection; }
            set { player.StretchDirection = value; }
        }

        /// <summary>
        /// 打开后的状态：Play 时打开即播放，其它值打开后停在开头
        /// </summary>
        public MediaPlaybackState LoadedBehavior { get; set; } = MediaPlaybackState.Play;

        public RendererOptions RendererOptions { get; } = new RendererOptions();

        public Uri Source { get; private set; }

        public double Volume
        {
            get { return player.Volume; }
            set { player.Volume = value; }
        }

        public TimeSpan Position
        {
            get { return player.Position; }
            set { player.Position = value; }
        }

        public TimeSpan? ActualPosition => Source == null ? (TimeSpan?)null : player.Position;

        public TimeSpan? NaturalDuration => player.NaturalDuration.HasTimeSpan ? player.NaturalDuration.TimeSpan : (TimeSpan?)null;

        public bool IsPlaying => mediaState == MediaPlaybackState.Play;

        public bool HasMediaEnded { get; private set; }

        public double BufferingProgress => player.BufferingProgress;

        public double DownloadProgress => player.DownloadProgress;

        public long MediaStreamSize => 1;

        public double PacketBufferLength => player.DownloadProgress;

        public bool IsAtEndOfStream => player.DownloadProgress >= 1;

        /// <summary>
        /// 打开媒体；任务在打开成功(true)或失败、被关闭(false)时完成
        /// </summary>
        public Task<bool> Open(Uri uri)
        {
            opening?.TrySetResult(false);
            opening = new TaskCompletionSource<bool>();
            HasMediaEnded = false;
            Source = uri;
            MediaInitializing?.Invoke(this, new MediaInitializingEventArgs());
            MediaOpening?.Invoke(this, new MediaOpeningEventArgs(new MediaOptions(), new MediaInfo(uri.ToString())));
            player.Source = uri;
            // In manual mode WPF's player opens the media on the first Play or Pause.
            player.Pause();
            return opening.Task;
        }

        public Task<bool> Play()
        {
            if (Source == null)
            {
                return Task.FromResult(false);
            }
            player.Play();
            HasMediaEnded = false;
            SetState(MediaPlaybackState.Play);
            positionTimer.Start();
            return Task.FromResult(true);
        }

        public Task<bool> Pause()
        {
            player.Pause();
            positionTimer.Stop();
            if (Source != null)
            {
                SetState(MediaPlaybackState.Pause);
            }
            RaisePositionChanged();
            return Task.FromResult(true);
        }

        public Task<bool> Stop()
        {
            player.Stop();
            positionTimer.Stop();
            if (Source != null)
            {
                SetState(MediaPlaybackState.Stop);
            }
            RaisePositionChanged();
            return Task.FromResult(true);
        }

        public Task<bool> Close()
        {
            player.Close();
            player.Source = null;
            Source = null;
            positionTimer.Stop();
            opening?.TrySetResult(false);
            SetState(MediaPlaybackState.Close);
            return Task.FromResult(true);
        }

        public Task<bool> Seek(TimeSpan position)
        {
            SeekingStarted?.Invoke(this, EventArgs.Empty);
            player.Position = position;
            HasMediaEnded = false;
            RaisePositionChanged();
            SeekingEnded?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(true);
        }

        /// <summary>
        /// 重新打开当前媒体，位置与播放状态不变
        /// </summary>
        public Task<bool> ChangeMedia()
        {
            if (Source == null)
            {
                return Task.FromResult(false);
            }
            TimeSpan position = player.Position;
            player.Close();
            player.Source = Source;
            player.Position = position;
            if (IsPlaying)
            {
                player.Play();
            }
            else
            {
                player.Pause();
            }
            return Task.FromResult(true);
        }

        private void Player_MediaOpened(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Source == null)
            {
                return;
            }
            if (LoadedBehavior == MediaPlaybackState.Play)
            {
                Play();
            }
            else
            {
                player.Pause();
                SetState(MediaPlaybackState.Stop);
            }
            MediaOpened?.Invoke(this, new MediaOpenedEventArgs(new MediaInfo(Source.ToString())));
            opening?.TrySetResult(true);
        }

        private void Player_MediaEnded(object sender, System.Windows.RoutedEventArgs e)
        {
            HasMediaEnded = true;
            positionTimer.Stop();
            SetState(MediaPlaybackState.Stop);
            MediaEnded?.Invoke(this, EventArgs.Empty);
        }

        private void Player_MediaFailed(object sender, System.Windows.ExceptionRoutedEventArgs e)
        {
            positionTimer.Stop();
            opening?.TrySetResult(false);
            SetState(MediaPlaybackState.Close);
            MediaFailed?.Invoke(this, new MediaFailedEventArgs(e.ErrorException));
        }

        private void SetState(MediaPlaybackState state)
        {
            if (mediaState == state)
            {
                return;
            }
            MediaPlaybackState old = mediaState;
            mediaState = state;
            MediaStateChanged?.Invoke(this, new MediaStateChangedEventArgs(old, state));
        }

        private void RaisePositionChanged()
        {
            TimeSpan position = player.Position;
            if (position == lastPosition)
            {
                return;
            }
            TimeSpan old = lastPosition;
            lastPosition = position;
            PositionChanged?.Invoke(this, new PositionChangedEventArgs(old, position));
        }
    }
}
