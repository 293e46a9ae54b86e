/*
 * Shows a small overlay window that loops a local video and slides up into place using cloned
 * application storyboards. UpdateLoactionAndSize scales a 1920×1080 layout to parentWidth and
 * parentHeight and points every slide animation at the resulting Top. Show fades in from zero
 * opacity, restarts the video, and uses isInit to run the show storyboard the first time and the
 * hide-show storyboard on later calls. Hide stops the video and runs the hide storyboard, whose
 * completion stops playback and hides the window. Closing the window raises CloseThumbsEvent, and
 * the known button raises KnownClickEvent and clears the video.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace RG.WPF.Toolkit.Controls.CommonTool
{
    /// <summary>
    /// ThumbsPointWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ThumbsPointWindow : Window
    {
        private Storyboard showStoryboard;
        private Storyboard hideShowStoryboard;
        private Storyboard hideStoryboard;
        public double parentWidth = 1920;
        public double parentHeight = 1080;
        public ThumbsPointWindow()
        {
            InitializeComponent();
            this.Closed += ThumbsPointWindow_Closed;
            Loaded += ThumbsPointWindow_Loaded;
            UpdateLoactionAndSize();
        }
        DoubleAnimation topAminiation, topAminiation2;
        DoubleAnimation bottomAminiation;
        bool isInit = false;
        public void UpdateLoactionAndSize()
        {
            // With the default 1920×1080 parent, the window is 365×300 at Left 801, Top 508. A
            // 1280×720 parent gives Top = 720 × 508 / 1080 ≈ 338.7.
            Width = 365 * parentWidth / 1920;
            Height = 300 * parentHeight / 1080;
            Top = parentHeight * 508 / 1080;
            Left = parentWidth * 801 / 1920;
            
            // Each storyboard is cloned and gets its Completed handler only on the first call,
            // since this method runs in the constructor and again on every Show.
            if (showStoryboard == null)
            {
                showStoryboard = (Application.Current.Resources["RG.Storyboard.Window.Thumbs.Show"] as Storyboard).Clone();
                showStoryboard.Completed += (ss, ee) =>
                {
                    // Removing the finished storyboard releases the animated values, and setting
                    // Opacity to 1 keeps the window visible afterwards.
                    showStoryboard.Remove(this);
                    this.Opacity = 1;
                };
            }
            if (topAminiation == null)
            {
                topAminiation = (showStoryboard.Children[1] as DoubleAnimation);
            }
            // The start point lies 48 units below Top, scaled by the DPI height factor, so a
            // factor of 1.25 gives Top + 60 sliding up to Top.
            topAminiation.From = Top + 48 * DpiUtil.ScalSize.Height;
            topAminiation.To = Top;

            if (hideShowStoryboard == null)
            {
                hideShowStoryboard = (Application.Current.Resources["RG.Storyboard.Window.Thumbs.Hide.Show"] as Storyboard).Clone();
                hideShowStoryboard.Completed += (ss, ee) =>
                {
                    hideShowStoryboard.Remove(this);
                    this.Opacity = 1;
                };
            }
            if (topAminiation2 == null)
            {
                topAminiation2 = (hideShowStoryboard.Children[1] as DoubleAnimation);
            }
            // The hide-show slide uses the same range as the first-show slide, so re-shown windows
            // also end at the current Top.
            topAminiation2.From = Top+48* DpiUtil.ScalSize.Height;
            topAminiation2.To = Top;

            if (hideStoryboard == null)
            {
                hideStoryboard = (Application.Current.Resources["RG.Storyboard.Window.Thumbs.Hide"] as Storyboard).Clone();
                hideStoryboard.Completed += (ss, ee) =>
                {
                    // The hide storyboard is removed before the window is hidden, so its held
                    // values do not persist into the next Show.
                    hideStoryboard.Remove(this);
                    StopPlay();
                    this.Visibility = Visibility.Hidden;
                    this.Opacity = 0;
                };
            }
            if (bottomAminiation == null)
            {
                bottomAminiation = (hideStoryboard.Children[1] as DoubleAnimation);//为空会报错
               
            }
            // This slide is the reverse of the show slide, moving from Top down by the same scaled
            // 48.
            bottomAminiation.From = Top;
            bottomAminiation.To = Top + 48 * DpiUtil.ScalSize.Height;
        }

        private void ThumbsPointWindow_Closed(object sender, EventArgs e)
        {
            // Notifies any handler attached to CloseThumbsEvent when the window closes.
            CloseThumbsEvent?.Invoke(this);
        }

        public delegate void KnownClick(object sender, RoutedEventArgs e);
        public delegate void CloseThumbs(ThumbsPointWindow obj);
        public event CloseThumbs CloseThumbsEvent;
        public event KnownClick KnownClickEvent;

        private void ThumbsPointWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var mediaUrl= Path.Combine(Constants.LocalFolder, "Resources/video_thumbs_point.mp4");
            media.Source = new Uri(mediaUrl);
        }

        private void BtnKnown_Click(object sender, RoutedEventArgs e)
        {
            // Notifies any KnownClickEvent subscriber. The handler runs before Source is
            // cleared, so it still sees the video loaded.
            KnownClickEvent?.Invoke(sender, e);
            media.Source = null;
        }

        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Restarting at the end loops the video, and a Source cleared by the known button ends
            // the loop.
            if (media.Source != null)
            {
                media.Stop();
                media.Play();
            }
        }

        private void MediaElement_Loaded(object sender, RoutedEventArgs e)
        {
            if (media.Source != null)
            {
                media.Play();
            }
        }
        /// <summary>
        /// This hides Window.Show, so the storyboard path runs only through a ThumbsPointWindow
        /// reference. Opacity starts at 0 for the fade-in.
        /// </summary>
        public void Show()
        {
            UpdateLoactionAndSize();
            this.Opacity = 0;
            base.Show();
            Play();
            // isInit is set only here, so the show storyboard runs once and every later Show uses
            // the hide-show storyboard.
            if (isInit)
            {
                hideShowStoryboard.Begin(this, true);
            }
            else
            {
                showStoryboard.Begin(this, true);
                isInit = true;
            }
        }

        public void Hide()
        {
            if (media.Source != null)
            {
                media.Stop();
            }
            hideStoryboard.Begin(this, true);
        }

        public void StopPlay()
        {
            if (media.Source != null)
            {
                media.Stop();
            }
        }

        /// <summary>
        /// Stopping first rewinds a loaded video, and a Source cleared by the known button is
        /// reloaded, so playback restarts from the beginning.
        /// </summary>
        public void Play()
        {
            if (media.Source != null)
            {
                media.Stop();
            }
            if (media.Source == null)
            {
                var mediaUrl = Path.Combine(Constants.LocalFolder, "Resources/video_thumbs_point.mp4");
                media.Source = new Uri(mediaUrl);
            }
            media.Play();
        }
    }
}
