using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// 从外部拖入文件时，跟随光标的预览下方的提示文字
    /// </summary>
    public class DragTipTxt : TextBlock
    {
        public DragTipTxt()
        {
            Text = SR.GetString("上传到当前文件夹");
            FontSize = 12;
            Foreground = Brushes.White;
            Background = new SolidColorBrush(Color.FromArgb(0xCC, 0x33, 0x33, 0x33));
            Padding = new Thickness(6, 2, 6, 2);
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
        }
    }
}
