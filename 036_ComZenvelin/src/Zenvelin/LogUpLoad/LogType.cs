namespace Zenvelin.LogUpLoad
{
    /// <summary>
    /// 日志上传的范围，取值为上传的日志天数(LogUpLoadTask.StartUploadLog的day)
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// 系统操作日志：最近两天
        /// </summary>
        SYSTEM_OPERATE_LOG = 2,
    }
}
