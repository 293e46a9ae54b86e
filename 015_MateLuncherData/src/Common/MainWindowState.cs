namespace MateLuncher.Data.Common
{
    /// <summary>
    /// None means leave the window unchanged and is the default in ShowMainModel; every other value
    /// asks for a change.
    /// </summary>
    public enum MainWindowState
    {
        /// <summary>
        /// 没有变化
        /// </summary>
        None,
        /// <summary>
        /// 显示
        /// </summary>
        Show,
        /// <summary>
        /// 隐藏
        /// </summary>
        Hide,
        /// <summary>
        /// 最小化
        /// </summary>
        Minimized,
        /// <summary>
        /// 退出
        /// </summary>
        Exit,
        /// <summary>
        /// 关机对话框
        /// </summary>
        CloseShowDialog
    }
}
