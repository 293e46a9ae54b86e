/*
 * Displays a window with an image from the add-in's resources, owned by a native window whose
 * handle is passed to the constructor. The handle is kept until the Loaded event, when the owner
 * is set and the resource bitmap is converted and assigned. Close(myBox) lets code on another
 * thread close a box by moving the call onto the box's dispatcher.
 */
using Com.Zenvelin.MateAddin.Properties;
using System;
using System.Windows;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// DownloadAppBox.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadAppBox : Window
    {
        /// <summary>
        /// Native handle of the owning window. It stays zero until the constructor sets it, and it
        /// is read only in Window_Loaded.
        /// </summary>
        private IntPtr pHandel = IntPtr.Zero;
        public DownloadAppBox(IntPtr handel)
        {
            pHandel = handel;
            InitializeComponent();
        }

        /// <summary>
        /// 窗体加载完成事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Com.Zenvelin.Utils.WindowUtil.SetOwnerHandle(this, pHandel);
            imgCode.Source = Com.Zenvelin.Utils.ImageUtil.BitmapToBitmapImage(Properties.Resources.phonecode);
        }

        /// <summary> 关闭窗口 </summary>
        public void Close(DownloadAppBox myBox)
        {
            try
            {
                // A window must be closed on the thread that owns it, so calls from elsewhere go
                // through a synchronous Invoke and then return. Any exception is swallowed.
                if (myBox.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
                {
                    myBox.Dispatcher.Invoke(new Action(() =>
                    {
                        myBox.Close();
                    }));
                    return;
                }
                myBox.Close();
            }
            catch { }
        }

        /// <summary>
        /// 取消按钮点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
