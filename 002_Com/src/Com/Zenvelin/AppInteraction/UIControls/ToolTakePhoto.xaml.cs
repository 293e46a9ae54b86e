using System;
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.AppInteraction.UIControls
{
    /// <summary>
    /// ToolTakePhoto.xaml 的交互逻辑：拍照按钮(取景时拍照，显示照片时返回取景)
    /// </summary>
    public partial class ToolTakePhoto : UserControl
    {
        /// <summary>
        /// 点击拍照
        /// </summary>
        public event EventHandler TakePhotoClick;

        public ToolTakePhoto()
        {
            InitializeComponent();
        }

        private void BtnTakePhotoClick(object sender, RoutedEventArgs e)
        {
            TakePhotoClick?.Invoke(this, EventArgs.Empty);
        }
    }
}
