using System.Windows;

namespace RG.WPF.Toolkit.Model
{
    /// <summary>
    /// 通知内容：标题、消息、图标(字体图标或图片路径)和外观
    /// </summary>
    public class NotificationContent
    {
        public string Title { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// 字体图标字符
        /// </summary>
        public string IconFont { get; set; }

        /// <summary>
        /// 图标图片的 pack 路径
        /// </summary>
        public string IconPath { get; set; }

        public double IconWidth { get; set; } = double.NaN;

        public double IconHeight { get; set; } = double.NaN;

        /// <summary>
        /// NaN sizes the notice to its content.
        /// </summary>
        public double Width { get; set; } = double.NaN;

        public double Height { get; set; } = double.NaN;

        /// <summary>
        /// 背景色 ARGB 十六进制，可不带 #
        /// </summary>
        public string BackgroundColor { get; set; } = "90000000";

        public FontWeight FontWeight { get; set; } = FontWeights.Normal;

        /// <summary>
        /// The message stays on one line instead of wrapping.
        /// </summary>
        public bool NotChangeWidth { get; set; }
    }
}
