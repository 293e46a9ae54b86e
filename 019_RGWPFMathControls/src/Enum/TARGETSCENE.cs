namespace RG.WPF.Math.Controls.Enum
{
    /// <summary>
    /// 数学资源插入的目标场景
    /// </summary>
    public enum TARGETSCENE
    {
        /// <summary>
        /// 文档（显示插入按钮）
        /// </summary>
        files,
        WHITEBOARD,
        PPT
    }
}
