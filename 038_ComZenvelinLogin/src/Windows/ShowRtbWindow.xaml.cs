/*
 * Shows a rich-text file in a window. The constructor fixes the path, defaulting to an RTF file in
 * the current directory. The Loaded handler hides the minimize button, copies the file into the
 * cache folder and loads the copy into the rich text box. A missing file, an access error or any
 * other failure shows a message and closes the window, and closing clears the document first.
 */
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// ShowRtbWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ShowRtbWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        string loadPath = "";
        /// <summary>
        /// 构造方法
        /// </summary>
        public ShowRtbWindow(string path = "")
        {
            this.InitializeComponent();
            this.loadPath = path;
            if (string.IsNullOrEmpty(this.loadPath))
            {
                this.loadPath = Environment.CurrentDirectory + @"\隐私政策.rtf";
            }

            this.Loaded += delegate
            {

                // Finds the control named btnMin among the window's children and hides it, which
                // matches the empty minimize handler below.
                Button PackupBtn = ControlsTool.GetChildObjects<Button>(this).Find((Button x) => x.Name == "btnMin");
                if (PackupBtn != null)
                {
                    PackupBtn.Visibility = Visibility.Hidden;
                }
                if (File.Exists(this.loadPath))
                {
                    try
                    {
                        // The copy goes to an Other subfolder of Constants.CacheFolder under the
                        // same file name, and the stream is opened on that copy rather than on
                        // loadPath.
                        var cachePath = System.IO.Path.Combine(Constants.CacheFolder, "Other", System.IO.Path.GetFileName(this.loadPath));
                        FileUtil.CopyFile(this.loadPath, cachePath, true);
                        FileStream stream = new FileStream(cachePath, FileMode.Open);
                        // Loading through Selection replaces the current selection, which in a
                        // fresh box is the whole empty document, with the file's RTF content.
                        this.rtb.Selection.Load(stream, DataFormats.Rtf);
                        stream.Close();
                        stream.Dispose();
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Access errors get their own message; every other exception is logged and
                        // reported as the file being in use.
                        MateMessageBox.Show("文件权限不足！");
                        this.Close();
                    }
                    catch (Exception e)
                    {
                        LogUtil.Log.Error(e);
                        MateMessageBox.Show("文件被占用！");
                        this.Close();
                    }
                }
                else
                {
                    MateMessageBox.Show("文件不存在");
                    this.Close();
                }
            };

        }

        /// <summary>
        /// Left empty, so minimize commands have no effect in this window.
        /// </summary>
        private void CommandBinding_MinimizeExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
        }

        private void CommandBinding_CloseExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            this.rtb.Document.Blocks.Clear();
            this.Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Passes null for the event args, which the close handler never reads.
            this.CommandBinding_CloseExecuted(sender, null);
        }
    } 
}
