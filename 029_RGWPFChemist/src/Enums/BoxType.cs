namespace RG.WPF.Chemist.Enums
{
    /// <summary>
    /// The arrow values share names with ArrowType but not numbers, because ArrowType starts with
    /// None. For example, ArrowType.Equal is 1 while BoxType.Equal is 4, so converting needs a
    /// mapping, not a cast.
    /// </summary>
    public enum BoxType
    {
        /// <summary>
        /// 普通的字符行，包含普通字符，和上下标序列
        /// </summary>
        Normal,
        /// <summary>
        /// 上标序列
        /// </summary>
        Super,
        /// <summary>
        /// 下标序列
        /// </summary>
        Sub,
        /// <summary>
        /// 顶部标记
        /// </summary>
        Top,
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
