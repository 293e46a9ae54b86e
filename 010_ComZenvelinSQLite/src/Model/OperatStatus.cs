namespace Com.Zenvelin.SQLite.Model
{
    /// <summary>
    /// 缓存写库的操作类型，与 BLLCloudFile 队列里的数字一致：1 插入，2、5 删除，3、4 更新
    /// </summary>
    public enum OperatStatus
    {
        Add = 1,
        Delete = 2,
        Update = 3,
        /// <summary>
        /// 标记删除，只更新记录
        /// </summary>
        DeleteFlag = 4,
        /// <summary>
        /// 删除实体记录
        /// </summary>
        DeleteEntity = 5
    }
}
