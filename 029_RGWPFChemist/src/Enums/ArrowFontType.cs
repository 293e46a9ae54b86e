namespace RG.WPF.Chemist.Enums
{
    /// <summary>
    /// 箭头上写的字体类型
    /// </summary>
    public enum ArrowFontType
    {
        /// <summary>
        /// 上面的字号
        /// </summary>
        UpArrow,
        /// <summary>
        /// 下面的字号
        /// </summary>
        DownArrow
    }
}
