namespace RG.WPF.Chinese.Controls
{
    /// <summary>
    /// 汉字卡片及其格子的模式
    /// </summary>
    public enum CharacterMode
    {
        Default,
        Show,
        /// <summary>
        /// 格子正在键盘输入
        /// </summary>
        TextInput,
        /// <summary>
        /// 笔顺
        /// </summary>
        Stroke,
        Parent,
        Editable,
        Normal,
        One,
        Two,
        Writing
    }
}
