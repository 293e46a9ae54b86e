using System.IO;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// 用户头像按钮
    /// </summary>
    public class UserHeader : ToggleButton
    {
        /// <summary>
        /// Shows the image held in the bytes (any format WPF decodes); null or empty bytes leave
        /// the current content.
        /// </summary>
        public void SetUserHead(byte[] data)
        {
            if (data == null || data.Length == 0)
                return;
            var image = new BitmapImage();
            using (var stream = new MemoryStream(data))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            Content = new Image { Source = image };
        }
    }
}
