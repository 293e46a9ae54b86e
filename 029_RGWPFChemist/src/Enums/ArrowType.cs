namespace RG.WPF.Chemist.Enums
{
    /// <summary>
    /// 箭头元素的类型
    /// </summary>
    public enum ArrowType
    {
        /// <summary>
        /// 无
        /// </summary>
        None,
        /// <summary>
        /// 单等号
        /// </summary>
        Equal,
        /// <summary>
        /// 双等号
        /// </summary>
        DoubleEqual,
        /// <summary>
        /// 左箭头
        /// </summary>
        LeftArrow,
        /// <summary>
        /// 右箭头
        /// </summary>
        RightArrow,
    }
}
