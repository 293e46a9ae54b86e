namespace Com.Zenvelin.MateAddin.Models
{
    /// <summary>
    /// 管道消息里的参数名(名字即消息中的键，须与发送方一致)
    /// </summary>
    public enum PipeParamKey
    {
        /// <summary>
        /// 网络是否异常 (PipeInterfaces.SendNetError)
        /// </summary>
        IsNetError,

        /// <summary>
        /// 同步文件信息 (PipeInterfaces.SendPPTSaveToCloud)
        /// </summary>
        fileName
    }
}
