namespace RG.WPF.Physics.Controls
{
    /// <summary>
    /// v-t 图撤销恢复的操作类型
    /// </summary>
    public enum OPERATETYPE
    {
        /// <summary>
        /// 添加线条
        /// </summary>
        ADD,
        /// <summary>
        /// 删除线条
        /// </summary>
        DELETE,
        /// <summary>
        /// 修改线条参数
        /// </summary>
        MODIFY
    }
}
