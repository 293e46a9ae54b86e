/*
 * Shows one transient tip window at a time, with an icon and a message, and slides and fades it in
 * through a cloned application storyboard. ShowMsg marshals to the UI thread, closes any earlier
 * tip held in the static field, and configures and shows a new one. On Loaded the storyboard
 * starts and, when showtime is positive, a timer is set up to close the tip. Closed clears the
 * static field and disposes that timer. SetColor and SetFontWeight style whichever tip is current.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.UserControls;
using Com.Zenvelin.Utils;
using Newtonsoft.Json.Linq;
using RG.WPF.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Com.Zenvelin.Component.TipWindows
{
    public partial class TipStoryboardWindow : Window
    {
        /// <summary>
        /// Holds the current tip. There is at most one, because ShowMsg closes the previous tip
        /// before creating another.
        /// </summary>
        static private TipStoryboardWindow myBox;
        int showtime = 0;
        System.Timers.Timer timer;

        Storyboard showStoryboard;
        private TipStoryboardWindow()
        {
            InitializeComponent();
            Loaded += TipStoryboardWindow_Loaded;
            Closed += TipStoryboardWindow_Closed;

            this.Top = (DpiUtil.ActualWindowSize.Height - this.Height) / 2;
            Opacity = 0;

            if (showStoryboard == null)
            {
                // Cloned so that the From/To values set below and the removal on completion act on
                // this window's copy, not on the shared application resource.
                showStoryboard = ((Storyboard)System.Windows.Application.Current.Resources["RG.Storyboard.Window.Thumbs.Show"]).Clone();
                showStoryboard.Completed += delegate
                {
                    // Removing the storyboard drops its animated values, so Opacity is set to 1
                    // locally to keep the tip visible.
                    showStoryboard.Remove(this);
                    Opacity = 1;
                };
            }

            var myDoubleAnimation1 = showStoryboard.Children[1] as DoubleAnimation;
            // Starts 12 DPI-scaled units above Top and settles at Top. For example, Top 300 with a
            // scale of 1.5 animates from 282 to 300.
            myDoubleAnimation1.From = this.Top - 12 * DpiUtil.ScalSize.Height;
            myDoubleAnimation1.To = this.Top;
            myDoubleAnimation1.BeginTime = TimeSpan.FromMilliseconds(0);

            var myDoubleAnimation2 = showStoryboard.Children[0] as DoubleAnimation;
            myDoubleAnimation2.From = 0;
            myDoubleAnimation2.To = 1;
            myDoubleAnimation2.BeginTime = TimeSpan.FromMilliseconds(0);

            Storyboard.SetTarget(showStoryboard, this);
        }
        static public void ShowMsg(string msg, Window onwer = null, int showtime = 2, string icon = "", int width = 0)
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            if (System.Windows.Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                // Invoke is synchronous, so a background caller returns only after the tip is
                // built on the UI thread.
                System.Windows.Application.Current.Dispatcher.Invoke(delegate
                {
                    ShowMsg(msg, onwer, showtime, icon, width);
                });
                return;
            }
            if (myBox != null)
            {
                // Close raises Closed, which already nulls myBox and disposes the old timer, so
                // that timer cannot close the new tip.
                myBox.Close();
                myBox = null;
            }
            myBox = new TipStoryboardWindow();
            myBox.Topmost = true;
            myBox.lblMsg.Text = msg;
            myBox.showtime = showtime;
            if (width != 0)
            {
                myBox.border.Width = width;
            }
            if (string.IsNullOrEmpty(icon))
            {
                // With no icon key given, the error icon resource is used; a missing resource
                // yields an empty glyph.
                myBox.fontIcon.Text = SR.GetValue("icon_head_error")?.ToString() ?? "";
            }
            else
            {
                myBox.fontIcon.Text = SR.GetValue(icon)?.ToString() ?? "";
            }
            if (onwer != null)
            {
                myBox.Owner = onwer;
                myBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                myBox.Topmost = false;
            }
            else
            {
                myBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            myBox.Show();
        }

        /// <summary>
        /// Styles the current tip. Call it on the UI thread after ShowMsg and while that tip is
        /// open; with no open tip, myBox is null.
        /// </summary>
        public static void SetColor(Brush textForeground, Brush backGround)
        {
            myBox.border.Background = backGround;
            myBox.fontIcon.Foreground = textForeground;
            myBox.lblMsg.Foreground = textForeground;
        }

        public static void SetFontWeight(System.Windows.FontWeight fontWeight)
        {
            myBox.lblMsg.FontWeight = fontWeight;
        }

        void CloseMsg()
        {
            if (System.Windows.Application.Current == null)
            {
                return;
            }
            if (System.Windows.Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                // The timer fires off the UI thread, so the close is queued with BeginInvoke.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(CloseMsg));
                return;
            }
            if (myBox != null)
            {
                myBox.Close();
            }
        }
        private void TipStoryboardWindow_Loaded(object sender, RoutedEventArgs e)
        {
            showStoryboard.Begin();
            if (showtime > 0)
            {
                if (timer != null)
                {
                    timer.Stop();
                    timer.Close();
                    timer.Dispose();
                    timer = null;
                }
                // The interval is showtime × 1000 ms; the default of 2 gives 2000 ms. A showtime
                // of zero or less creates no timer, so the tip stays open.
                timer = BasicUtil.SetTimers(CloseMsg, showtime * 1000, false);
            }
        }

        private void TipStoryboardWindow_Closed(object sender, EventArgs e)
        {
            myBox = null;
            if (timer != null)
            {
                timer.Stop();
                timer.Close();
                timer.Dispose();
            }
            timer = null;
        }
    }
}
