namespace Com.Zenvelin.Event
{
    /// <summary>
    /// Values 0 and 1 may be stored or exchanged, so keep them unchanged.
    /// </summary>
    public enum CompleteStatus
    {
        /// <summary>
        /// 下载完成
        /// </summary>
        DownLoadComplete = 0,
        /// <summary>
        /// 解压完成
        /// </summary>
        UnZipComplete = 1,
        /// <summary>
        /// 下载成功(下载器的完成状态，同DownLoadComplete)
        /// </summary>
        SUCCESS = DownLoadComplete,

    }
}
