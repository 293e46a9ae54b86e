namespace RG.WPF.Chemist.Enums
{
    /// <summary>
    /// 光标的模式
    /// </summary>
    public enum CaretMode
    {
        /// <summary>
        /// 无效的默认状态
        /// </summary>
        Default,
        /// <summary>
        /// 输入状态
        /// </summary>
        Input,
        /// <summary>
        /// 选择状态
        /// </summary>
        Selected,
    }
}
