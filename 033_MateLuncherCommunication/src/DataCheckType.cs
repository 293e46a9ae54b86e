namespace MateLuncher.Communication
{
    /// <summary>
    /// Result of checking a received frame; only Success lets the frame be dispatched.
    /// </summary>
    public enum DataCheckType
    {
        /// <summary>
        /// 无
        /// </summary>
        None,

        /// <summary>
        /// 长度错误
        /// </summary>
        LengthError,

        /// <summary>
        /// 检验码错误
        /// </summary>
        FcsError,

        Success,
    }
}
