namespace RG.WPF.Toolkit.Controls.Helper
{
    /// <summary>
    /// 分享工具栏的工具模式
    /// </summary>
    public enum ShareToolMode
    {
        Pointer,
        Pen,
        Eraser,
        Lasso
    }
}
