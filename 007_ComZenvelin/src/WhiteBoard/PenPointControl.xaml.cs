/*
 * Plays a bundled clip in a loop. Play assigns the clip's path under the local folder only when no
 * source is set, then starts playback. The MediaEnded handler stops and restarts the clip so it
 * repeats. StopPlay stops playback and clears the source, so the next Play loads the clip again.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// PenPointControl.xaml 的交互逻辑
    /// </summary>
    public partial class PenPointControl : UserControl
    {
        public PenPointControl()
        {
            InitializeComponent();
            Loaded += PenPointWindow_Loaded;
        }

        private void PenPointWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Stopping and then playing restarts the clip from its start. The source check skips an
        /// element that StopPlay has already cleared, and any failure is only logged.
        /// </summary>
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (media.Source != null)
                {
                    media.Stop();
                    media.Play();
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("MediaElement_MediaEnded" + ex?.ToString());
            }
        }

        private void MediaElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (media.Source != null)
                media.Stop();
        }

        public void StopPlay()
        {
            if (media.Source != null)
            {
                media.Stop();
                media.Source = null;
            }
        }

        public void Play()
        {
            if (media.Source == null)
                media.Source = new Uri(Path.Combine(Constants.LocalFolder, "Resources/video_onestroke_point.mp4"));
            media.Play();
        }
    }
}
