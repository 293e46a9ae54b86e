// Plain stand-in for Unosquare FFME's Common namespace (the library is not served): the playback states, renderer
// options and event arguments the callers use. The FFmpeg options are kept as set and read by nothing, since WPF's
// media element behind the stand-in has no such settings.
using System;

namespace Unosquare.FFME.Common
{
    public enum MediaPlaybackState
    {
        Manual,
        Play,
        Close,
        Pause,
        Stop
    }

    public enum MediaLogMessageType
    {
        None,
        Info,
        Debug,
        Trace,
        Error,
        Warning
    }

    public enum VideoRendererImageType
    {
        WriteableBitmap,
        InteropBitmap
    }

    public class MediaOptions
    {
        public TimeSpan SubtitlesDelay { get; set; }

        public bool IsTimeSyncDisabled { get; set; }

        public double VideoForcedFps { get; set; }

        public int AudioBlockCache { get; set; }
    }

    public class RendererOptions
    {
        public bool AudioDisableSync { get; set; }

        public bool UseLegacyAudioOut { get; set; }

        public double VideoRefreshRateLimit { get; set; }

        public VideoRendererImageType VideoImageType { get; set; }
    }

    public class GlobalOptions
    {
        public int ProbeSize { get; set; }
    }

    public class ContainerConfiguration
    {
        public GlobalOptions GlobalOptions { get; } = new GlobalOptions();
    }

    public class MediaInfo
    {
        public MediaInfo(string mediaSource)
        {
            MediaSource = mediaSource;
        }

        public string MediaSource { get; }
    }

    public class MediaInitializingEventArgs : EventArgs
    {
        public ContainerConfiguration Configuration { get; } = new ContainerConfiguration();
    }

    public class MediaOpeningEventArgs : EventArgs
    {
        public MediaOpeningEventArgs(MediaOptions options, MediaInfo info)
        {
            Options = options;
            Info = info;
        }

        public MediaOptions Options { get; }

        public MediaInfo Info { get; }
    }

    public class MediaOpenedEventArgs : EventArgs
    {
        public MediaOpenedEventArgs(MediaInfo info)
        {
            Info = info;
        }

        public MediaInfo Info { get; }
    }

    public class MediaFailedEventArgs : EventArgs
    {
        public MediaFailedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; }
    }

    public class MediaStateChangedEventArgs : EventArgs
    {
        public MediaStateChangedEventArgs(MediaPlaybackState oldState, MediaPlaybackState newState)
        {
            OldMediaState = oldState;
            MediaState = newState;
        }

        public MediaPlaybackState OldMediaState { get; }

        public MediaPlaybackState MediaState { get; }
    }

    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(TimeSpan oldPosition, TimeSpan position)
        {
            OldPosition = oldPosition;
            Position = position;
        }

        public TimeSpan OldPosition { get; }

        public TimeSpan Position { get; }
    }

    public class MediaLogMessageEventArgs : EventArgs
    {
        public MediaLogMessageEventArgs(MediaLogMessageType messageType, string message)
        {
            MessageType = messageType;
            Message = message;
        }

        public MediaLogMessageType MessageType { get; }

        public string Message { get; }

        public override string ToString()
        {
            return MessageType + ": " + Message;
        }
    }
}
