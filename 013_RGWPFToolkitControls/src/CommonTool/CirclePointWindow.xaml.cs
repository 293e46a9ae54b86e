/*
 * Shows a small overlay window that loops a local video and slides in and out using cloned
 * application storyboards. UpdateLoactionAndSize scales a 1920×1080 layout to parentWidth and
 * parentHeight and re-aims the slide animations at the new Top, so set those fields before Show.
 * Show fades in from zero opacity, restarts the video and begins the show storyboard. Hide stops
 * the video and begins the hide storyboard, whose completion hides the window. The known button
 * raises KnownClickEvent and clears the video source, which Play reloads on the next Show.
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
    /// CirclePointWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CirclePointWindow : Window
    {
        private Storyboard showStoryboard;
        private Storyboard hideStoryboard;
        public double parentWidth = 1920;
        public double parentHeight = 1080;
        public CirclePointWindow()
        {
            InitializeComponent();
            Loaded += CirclePointWindow_Loaded;
            UpdateLoactionAndSize();
        }

        DoubleAnimation topAminiation;
        DoubleAnimation bottomAminiation;
        public void UpdateLoactionAndSize()
        {
            // Design pixels are rescaled from 1920×1080. For a 1280×720 parent, Width = 371 × 1280
            // / 1920 ≈ 247.3 and Top = 720 × 671 / 1080 ≈ 447.3.
            Width = 371 * parentWidth / 1920;
            Height = 323 * parentHeight / 1080;
            Top = parentHeight * 671 / 1080;
            Left = parentWidth * 753 / 1920;
            // The storyboards are cloned and their Completed handlers attached only once, because
            // this method runs from the constructor and again on each Show.
            if (showStoryboard == null)
            {
                showStoryboard = (Application.Current.Resources["RG.Storyboard.Window.Circle.Show"] as Storyboard).Clone();
                showStoryboard.Completed += (ss, ee) =>
                {
                    // Removing the storyboard releases the values it holds, and Opacity is then
                    // fixed at 1 so the window stays visible.
                    showStoryboard.Remove(this);
                    this.Opacity = 1;
                };
            }
            if (topAminiation == null)
            {
                topAminiation = (showStoryboard.Children[1] as DoubleAnimation);
            }
            // This is re-aimed on every call so the slide ends at the current Top, starting 40
            // units lower scaled by the DPI height factor; a factor of 1.5 gives Top + 60.
            topAminiation.From = Top + 40 * DpiUtil.ScalSize.Height;
            topAminiation.To = Top;

            if (hideStoryboard == null)
            {
                hideStoryboard = (Application.Current.Resources["RG.Storyboard.Window.Circle.Hide"] as Storyboard).Clone();
            }
            if (bottomAminiation == null)
            {
                bottomAminiation = (hideStoryboard.Children[1] as DoubleAnimation);
                hideStoryboard.Completed += (sender, e) =>
                {
                    StopPlay();
                    this.Visibility = Visibility.Hidden;
                    this.Opacity = 0;
                };
            }
            bottomAminiation.From = Top;
            bottomAminiation.To = Top + 40 * DpiUtil.ScalSize.Height;
        }
        public delegate void KnownClick(object sender, RoutedEventArgs e);
        public event KnownClick KnownClickEvent;
        private void CirclePointWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var mediaUrl = Path.Combine(Constants.LocalFolder, "Resources/video_circle_point.mp4");
            media.Source = new Uri(mediaUrl);
            Com.Zenvelin.Utils.LogUtil.Log.Debug("CirclePointWindow mediaUrl:" + mediaUrl);
        }
        private void BtnKnown_Click(object sender, RoutedEventArgs e)
        {
            KnownClickEvent(sender, e);
            media.Source = null;
        }
        private void MediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Restarting at the end loops the video, and a cleared Source ends the loop.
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
        /// This hides Window.Show, so the animated path runs only through a CirclePointWindow
        /// reference.
        /// </summary>
        public void Show()
        {
            UpdateLoactionAndSize();
            this.Opacity = 0;
            base.Show();
            Play();
            showStoryboard?.Begin(this, true);
        }
       
        public void Hide()
        {
            if (media.Source != null)
            {
                media.Stop();
            }
            hideStoryboard?.Begin(this, true);
        }
        public void StopPlay()
        {
            if (media.Source != null)
            {
                media.Stop();
            }
        }

        /// <summary>
        /// A Source cleared by the known button is restored here, so each Show plays the video from
        /// the start.
        /// </summary>
        public void Play()
        {
            if (media.Source != null)
            {
                media.Stop();
            }
            if (media.Source == null)
            {
                var mediaUrl = Path.Combine(Constants.LocalFolder, "Resources/video_circle_point.mp4");
                media.Source = new Uri(mediaUrl);
            }
            media.Play();
        }
    }
}
