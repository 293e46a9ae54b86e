namespace QUARARIX.Communication
{
    /// <summary>
    /// Default is the zero value, so an unset state reads as Default.
    /// </summary>
    public enum ClientState
    {
        Default,
        /// <summary>
        /// 已连接
        /// </summary>
        Connected,
        /// <summary>
        /// 已断开
        /// </summary>
        Disconnected,
        /// <summary>
        /// 异常
        /// </summary>
        Error
    }
}
