namespace Com.Zenvelin.SQLite.Model
{
    /// <summary>
    /// These values are likely stored or exchanged as integers, so existing numbers must not be
    /// reused or renumbered. There is no 0; unset is -1.
    /// </summary>
    public enum HasSync
    {
        None = -1,
        /// <summary>
        /// 正常，本地与云端已同步状态
        /// </summary>
        Normal = 1,
        /// <summary>
        /// 需要上传，本地文件
        /// </summary>
        UpLoad = 2,
        /// <summary>
        /// 正在上传，本地文件
        /// </summary>
        UpLoading = 3,
        /// <summary>
        /// 需要下载，云端文件
        /// </summary>
        DownLoad = 4,
        /// <summary>
        /// 正在下载，云端文件
        /// </summary>
        DownLoading = 5,
        /// <summary>
        /// 文件需要删除，本地和云端文件
        /// </summary>
        Delete = 6,
        /// <summary>
        /// 云端重命名，要同步本地
        /// </summary>
        CloudRename = 7,
        /// <summary>
        /// 本地重命名，要同步云端
        /// </summary>
        LocalRename = 8
    }
}
