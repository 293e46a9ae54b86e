namespace Com.Zenvelin.Cloud.ViewModels
{
    /// <summary>
    /// Values after Cloud are implicit (Normal = 1 to StopSync = 9), so inserting a member
    /// renumbers the ones after it. UpLoad, UpLoading, DownLoad and DownLoading count as transfers
    /// for the network-error flag.
    /// </summary>
    public enum HasSync
    {
        None = -1,

        Cloud = 0,

        Normal ,

        UpLoad ,

        UpLoading,

        DownLoad,

        DownLoading,

        Delete,
        /// <summary>
        /// 名字被修改
        /// </summary>
        CloudRename,
        /// <summary>
        /// 本地修改了名字
        /// </summary>
        LocalRename,
        /// <summary>
        /// 停止操作
        /// </summary>
        StopSync,

        /// <summary>
        /// 只在云端、本地未下载(同 Cloud)
        /// </summary>
        No = Cloud,

        /// <summary>
        /// 云端文件(同 Cloud)
        /// </summary>
        Select = Cloud,
    }
    /// <summary>
    /// Implicit values 0 to 5, so order matters if they are stored or compared as numbers.
    /// </summary>
    public enum SourceType
    {
        AllFile,

        ClassFile,
        /// <summary>
        /// 查用户文档用的
        /// </summary>
        DocumentFile,

        ImageFile,
        /// <summary>
        /// 音频文件数据
        /// </summary>
        AudioFile,
        /// <summary>
        /// 查用户视频用的
        /// </summary>
        VideoFile,
    }
}
