/*
 * Shows a modal message box with text, an optional image and one button, and lets other threads
 * show, update and close it. Each public method works on a target box, which the Show overloads
 * default to this one, and checks whether it runs on that box's dispatcher thread; if not, it
 * repeats itself through a dispatcher and blocks until done. CreateMessageBox fills text and image
 * before ShowDialog, and BtnCancel_Click sets the result that the Show methods return.
 */
using Com.Zenvelin.Utils;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// MyMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class MyMessageBox : Window
    {
        MessageBoxResult dlgResult;                            // Store the dialog result
        /// <summary>
        /// Native owner handle stored by the owner-taking Show overload and applied on load; it
        /// stays IntPtr.Zero unless that overload ran on this instance.
        /// </summary>
        IntPtr pHandel = IntPtr.Zero;
        public MyMessageBox()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on load, so the owner handle from Show(IntPtr, ...) is in place before the
            // dialog first appears.
            WindowUtil.SetOwnerHandle(this, pHandel);
        }

        /// <summary>
        /// A null myBox means this box; calls from another thread are redone on the application
        /// dispatcher and wait for the result.
        /// </summary>
        public MessageBoxResult Show(string strMsg, string strMsg2 = "", System.Drawing.Bitmap bIcon = null, MyMessageBox myBox = null, bool isShowBtn = true)
        {
            myBox = myBox ?? this;
            if (myBox.Dispatcher.Thread != Thread.CurrentThread)
            {
                MessageBoxResult result = MessageBoxResult.None;
                // Repeats the call on the application dispatcher rather than myBox's own, blocking
                // this thread until the dialog there closes.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    result = Show(strMsg, strMsg2, bIcon, myBox, isShowBtn);
                });
                return result;
            }

            CreateMessageBox(strMsg, bIcon, myBox);

            myBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (!isShowBtn)
            {
                myBox.btnCancel.Visibility = Visibility.Collapsed;
            }
            // ShowDialog yields false when the box closes without DialogResult set to true, so the
            // stored dlgResult is returned: OK after the button, or the default None after
            // Close(myBox); with DialogResult true the result is None.
            if (!myBox.ShowDialog().Value)
            {
                return myBox.dlgResult;
            }
            else
                return MessageBoxResult.None;
        }

        public MessageBoxResult Show(IntPtr owner, string strMsg, string strMsg2 = "", System.Drawing.Bitmap bIcon = null, MyMessageBox myBox = null, bool isShowBtn = true)
        {
            // Stored on this instance, which is the one whose Loaded handler applies it when myBox
            // is null.
            pHandel = owner;
            myBox = myBox ?? this;
            if (myBox.Dispatcher.Thread != Thread.CurrentThread)
            {
                MessageBoxResult result = MessageBoxResult.None;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    result = Show(owner, strMsg, strMsg2, bIcon, myBox, isShowBtn);
                });
                return result;
            }

            CreateMessageBox(strMsg, bIcon, myBox);

            // Undoes the Topmost set by CreateMessageBox, leaving stacking to the owner window.
            myBox.Topmost = false;
            myBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (!isShowBtn)
            {
                myBox.btnCancel.Visibility = Visibility.Collapsed;
            }
            if (!myBox.ShowDialog().Value)
            {
                return myBox.dlgResult;
            }
            else
                return MessageBoxResult.None;
        }

        /// <summary>
        /// Closes myBox on its own thread; any exception while closing is ignored.
        /// </summary>
        public void Close(MyMessageBox myBox)
        {
            try
            {
                if (myBox.Dispatcher.Thread != Thread.CurrentThread)
                {
                    myBox.Dispatcher.Invoke(() =>
                    {
                        myBox.Close();
                    });
                    return;
                }
                myBox.Close();
            }
            catch
            {
            }
        }

        public void UpdateMsg(MyMessageBox myBox, string msg, System.Drawing.Bitmap img, bool isProgress = false)
        {
            try
            {
                // Off the box's thread the call also switches between progress and image; on its
                // own thread only the text changes.
                if (myBox.Dispatcher.Thread != Thread.CurrentThread)
                {
                    myBox.Dispatcher.Invoke(() =>
                    {
                        myBox.lb_msg.Text = msg;
                        if (isProgress)
                        {
                            myBox.Progress.Visibility = Visibility.Visible;
                            myBox.image.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            // Hidden keeps the progress indicator's layout space, unlike
                            // Collapsed; the image gets the new bitmap while staying collapsed.
                            myBox.Progress.Visibility = Visibility.Hidden;
                            myBox.image.Visibility = Visibility.Collapsed;
                            myBox.image.Source = ImageUtil.BitmapToBitmapImage(img);
                        }
                    });
                    return;
                }
                myBox.lb_msg.Text = msg;
            }
            catch
            {
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The only button reports OK, which Show returns because the dialog closes with
            // ShowDialog false.
            dlgResult = MessageBoxResult.OK;
            Close();
        }
        /// <summary>
        /// Sets Progress, text, Topmost and image on myBox in that order; if a step throws, the
        /// rest are skipped and the box is returned as it stands.
        /// </summary>
        private static MyMessageBox CreateMessageBox(string strMsg, System.Drawing.Bitmap bimg, MyMessageBox myBox)
        {
            try
            {
                myBox.Progress.Visibility = Visibility.Collapsed;
                myBox.lb_msg.Text = strMsg;
                myBox.Topmost = true;
                myBox.image.Source = ImageUtil.BitmapToBitmapImage(bimg);
                return myBox;
            }
            catch
            {
                return myBox;
            }
        }
    }
}
