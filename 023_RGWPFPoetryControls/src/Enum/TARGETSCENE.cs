namespace RG.WPF.Poetry.Controls.Enum
{
    /// <summary>
    /// WHITEBOARD is 0, so an unset value means the whiteboard.
    /// </summary>
    public enum TARGETSCENE
    {
        WHITEBOARD,
        POWERPOINT,
        /// <summary>
        /// 只显示插入按钮（白板插入诗词工具）
        /// </summary>
        PPT_EDIT,
        /// <summary>
        /// 播放预览，显示“换一首”
        /// </summary>
        PlayerPrev,
        /// <summary>
        /// PPT插件古诗文
        /// </summary>
        POETRY,
        WhiteBoard = WHITEBOARD,
        插入诗词工具 = PPT_EDIT,
        PLAINSCREEN = PlayerPrev
    }
}
