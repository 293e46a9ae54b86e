/*
 * Keeps one shared instance of this window, created on first access through Instance with a lock
 * and a second null check. Closing the window clears the shared reference, so the next access
 * builds a new window. The constructor is private, so Instance is the only way to get one.
 */
using System;
using System.Windows;

namespace Com.Zenvelin.WhiteBoard.UIControls
{
    /// <summary>
    /// 套锁选择音视频图片弹窗
    /// </summary>
    public partial class LassoChooseMessageBox : Window
    {
        /// <summary>
        /// Non-null only while the current window is open, because Instance_Closed resets it to
        /// null.
        /// </summary>
        private static LassoChooseMessageBox instance = null;
        private static readonly object lockObj = new object();

        public static LassoChooseMessageBox Instance
        {
            get
            {
                if (instance == null)
                {
                    // The check is repeated inside the lock so that two threads that both saw null
                    // cannot each create a window.
                    lock (lockObj)
                    {
                        if (instance == null)
                        {
                            instance = new LassoChooseMessageBox();
                            instance.Closed += Instance_Closed;
                        }
                    }

                }
                return instance;
            }

        }

        private static void Instance_Closed(object sender, EventArgs e)
        {
            instance = null;
        }
        private LassoChooseMessageBox()
        {
            InitializeComponent();
        }
    }
}
