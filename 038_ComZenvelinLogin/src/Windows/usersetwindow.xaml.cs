/*
 * Lets the user edit a profile in a window that can be dragged from its Border areas. The name box
 * is limited to 20 bytes: when an edit pushes it over, the inserted text is trimmed with GB2312 so
 * only whole characters that fit remain, and the caret is placed after what was kept. The update
 * button calls EditUser on view and closes the window.
 */
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login.ViewModels;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// UserSetWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserSetWindow : Window
    {
        // 创建日志记录器
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private UserModel userModel;

        public UserModel UserModel
        {
            get { return userModel; }
            set { userModel = value; }
        }


        public UserSetWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 窗体拖动
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Dragging starts only when the press lands on a Border, so clicks on inner controls
            // keep working.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (e.OriginalSource is Border)
                {
                    this.DragMove();
                }
            }
        }

        /// <summary>
        /// 中文姓名限制
        /// </summary>
        private void NamePreviewChanged(object sender, TextChangedEventArgs e)
        {
            Encoding ecg = Encoding.GetEncoding("GB2312");

            //姓名长度限制为20字节
            if (this.txtUserName.Text.GetBytesLength() > 20)
            {
                int index = (e.OriginalSource as TextBox).SelectionStart;
                string value = txtUserName.Text;
                try
                {
                    // Changes are handled last to first; each one splits value into the text
                    // before the insertion, the inserted text and the text after it.
                    List<TextChange> changeList = new List<TextChange>(e.Changes);
                    changeList.Reverse();

                    string srcString = string.Empty;
                    string desString = string.Empty;
                    string current = string.Empty;
                    foreach (var item in changeList)
                    {
                        srcString = value.Substring(0, item.Offset);
                        desString = value.Substring(item.Offset + item.AddedLength);
                        current = value.Substring(item.Offset, item.AddedLength);
                        // Example: if the surrounding text takes 16 bytes, 4 bytes are left for
                        // the inserted text.
                        var bytesLeft = 20 - (srcString.GetBytesLength() + desString.GetBytesLength()); ;
                        if (bytesLeft > 0)
                        {
                            string theString = ecg.GetString(ecg.GetBytes(current), 0, (int)bytesLeft).Trim();

                            // A cut through a two-byte character decodes to a replacement
                            // character that is not found in the inserted text, so the last
                            // character is dropped; e.g. "张三" with 3 bytes left becomes "张".
                            if (current.IndexOf(theString) == -1)
                            {
                                theString = theString.Substring(0, theString.Length - 1);
                            }

                            value = srcString + theString + desString;
                            index = srcString.Length + theString.Length;
                            // Returning here still runs finally, which writes the trimmed value
                            // and caret.
                            return;
                        }
                        else
                        {
                            // With no room left, the whole insertion is discarded and the caret
                            // returns to where the insertion began.
                            index = srcString.Length;
                            value = srcString + desString;
                        }
                    }
                    if (20 - value.GetBytesLength() < 0)
                    {
                        value = ecg.GetString(ecg.GetBytes(value), 0, 20).Trim();
                    }
                }
                catch (Exception ex)
                {
                    log.Error("", ex);

                }
                finally
                {
                    // Writing Text raises TextChanged again; the byte check at the top ends the
                    // repeat once the text fits.
                    txtUserName.Text = value;
                    (e.OriginalSource as TextBox).SelectionStart = index;
                }
            }
        }

        private void UpdateUserClick(object sender, RoutedEventArgs e)
        {
            view.EditUser();
            this.Close();
        }

        private void BtnCloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
