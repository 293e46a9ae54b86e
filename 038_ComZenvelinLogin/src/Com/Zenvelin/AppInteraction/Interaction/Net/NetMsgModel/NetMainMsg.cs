namespace Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel
{
    /// <summary>
    /// 消息类型，请求，返回或者无返回消息
    /// </summary>
    public enum MsgType : byte
    {
        /// <summary>
        /// The underlying type is byte, so each value fits in a single byte of a message header.
        /// </summary>
        Message = 0x00,
        Request = 0x01,
        Response = 0x02,
    }

    /// <summary>
    /// 加密类型
    /// </summary>
    public enum SecurityType : byte
    {
        /// <summary>
        /// Stored as one byte; None (0) is the default for an unset field.
        /// </summary>
        None = 0x00,
        Des = 0x01,
    }

    /// <summary>
    /// 编码方式
    /// </summary>
    public enum BodyProtocol : byte
    {
        /// <summary>
        /// 二进制形式编码
        /// </summary>
        Binary = 0x00,
        /// <summary>
        /// Json格式编码
        /// </summary>
        Json = 0x01,

    }
}
