namespace QUARARIX.Communication
{
    /// <summary>
    /// QUARARIX 异常代码，随状态回复的ErrorCode发送
    /// </summary>
    public enum QUARARIXErrorCode
    {
        None,
        /// <summary>
        /// 串口打开失败
        /// </summary>
        FAULT
    }
}
