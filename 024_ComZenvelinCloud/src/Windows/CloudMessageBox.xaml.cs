using Com.Zenvelin.Cloud.Dictionaries;
using System;
using System.Linq;
using System.Windows;

namespace Com.Zenvelin.Cloud.Windows
{
    /// <summary>
    /// 上传时列出格式不允许上传的文件(CloudGlobal.NoUpListModels)，关闭后清空该列表
    /// </summary>
    public partial class CloudMessageBox : Window
    {
        public CloudMessageBox()
        {
            InitializeComponent();
            lbFiles.ItemsSource = CloudGlobal.Instance.NoUpListModels.ToList();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            CloudGlobal.Instance.NoUpListModels.Clear();
            base.OnClosed(e);
        }
    }
}
