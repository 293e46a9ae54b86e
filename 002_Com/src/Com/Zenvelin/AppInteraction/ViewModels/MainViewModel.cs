using Com.Zenvelin.AppInteraction.Windows;

namespace Com.Zenvelin.AppInteraction.ViewModels
{
    /// <summary>
    /// 主窗口的数据上下文
    /// </summary>
    public class MainViewModel : NotifyObject
    {
        /// <summary>
        /// 主窗口
        /// </summary>
        public MainWindow Win { get; set; }
    }
}
