namespace RG.WPF.Toolkit.Controls.Helper
{
    /// <summary>
    /// 分享工具栏的工具名
    /// </summary>
    public enum ShareToolName
    {
        none,
        /// <summary>
        /// The whiteboard reads the default under this spelling.
        /// </summary>
        None = none,
        Pen,
        Color
    }
}
