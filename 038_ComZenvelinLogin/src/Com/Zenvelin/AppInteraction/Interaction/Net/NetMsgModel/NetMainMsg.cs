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

namespace Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel
{
    /// <summary>
    /// 局域网控制通道的一条消息：固定长度的消息头加消息体。
    /// 消息头(大端序)：总长度(4) 消息类型(1) 加密类型(1) 编码方式(1) 消息号(4) 请求ID(8) 分片序号(4) 分片总数(4)，其后为消息体
    /// </summary>
    public class NetMainMsg
    {
        /// <summary>
        /// 消息头长度
        /// </summary>
        public const int HeadLength = 27;

        public MsgType MsgType { get; set; } = MsgType.Request;

        public SecurityType SecurityType { get; set; } = SecurityType.None;

        public BodyProtocol BodyProtocol { get; set; } = BodyProtocol.Json;

        /// <summary>
        /// 消息号，执行器按[Class(消息号)]选取
        /// </summary>
        public int MsgID { get; set; }

        public long RequestID { get; set; }

        public int SliceIndex { get; set; }

        public int SliceCount { get; set; }

        public byte[] Body { get; set; } = new byte[0];
    }
}
