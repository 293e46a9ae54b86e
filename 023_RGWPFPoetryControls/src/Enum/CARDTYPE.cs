namespace RG.WPF.Poetry.Controls.Enum
{
    /// <summary>
    /// 卡片类型
    /// </summary>
    public enum CARDTYPE
    {
        /// <summary>
        /// 诗词
        /// </summary>
        POETRY = 0,

        /// <summary>
        /// 名人名言
        /// </summary>
        AUTHOR = 1
    }
}
