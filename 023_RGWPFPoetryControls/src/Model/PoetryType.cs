namespace RG.WPF.Poetry.Controls.Model
{
    /// <summary>
    /// 增删诗词库种类
    /// </summary>
    public enum PoetryType
    {
        /// <summary>
        /// Values run 0 to 3 in this order; reordering renumbers them.
        /// </summary>
        学段, 诗人, 题材, 意象
    }
}
