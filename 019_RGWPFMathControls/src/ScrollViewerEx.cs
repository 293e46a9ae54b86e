namespace RG.WPF.Math.Controls
{
    /// <summary>
    /// 支持触摸拖动与滚轮半步滚动的ScrollViewer，即古诗词控件中的同名控件
    /// </summary>
    public class ScrollViewerEx : RG.WPF.Poetry.Controls.ScrollViewerEx
    {
    }
}
