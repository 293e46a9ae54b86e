namespace MateLuncher.Communication
{
    /// <summary>
    /// DisConnected shares Disconnected's value 2, so Stop takes the next value, 3, the same as
    /// Error.
    /// </summary>
    public enum ClientState
    {
        /// <summary>
        /// 默认状态
        /// </summary>
        Default,

        /// <summary>
        /// 连接中
        /// </summary>
        Connected,

        /// <summary>
        /// 断开
        /// </summary>
        Disconnected,

        /// <summary>
        /// 错误
        /// </summary>
        Error,

        /// <summary>
        /// 开始连接
        /// </summary>
        Start,

        /// <summary>
        /// 断开（同Disconnected）
        /// </summary>
        DisConnected = Disconnected,

        /// <summary>
        /// 已关闭
        /// </summary>
        Stop
    }
}
