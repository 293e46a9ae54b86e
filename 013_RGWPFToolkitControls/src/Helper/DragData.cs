using System.Windows;

namespace RG.WPF.Toolkit.Controls.Helper
{
    /// <summary>
    /// 当前拖动中的元素
    /// </summary>
    public static class DragData
    {
        public static UIElement Data { get; set; }
    }
}
