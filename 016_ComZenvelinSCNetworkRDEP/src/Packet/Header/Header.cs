/*
 * Enumerations used in packet headers for file packet flags, text payload formats, handshake
 * message kinds and handshake response results.
 */
using System;

namespace Com.Zenvelin.SC.Network.RDEP.Packet.Header
{
    /// <summary>
    /// Bits can be combined, so Fragment | FragmentLast is 0x05.
    /// </summary>
    [Flags]
    public enum FilePacketType
    {
        None = 0x00,

        Fragment = 0x01,

        FragmentFirst = 0x02,

        FragmentLast = 0x04,

        Cancel = 0x08,
    }

    public enum TextType
    {
        Text = 0,

        Json = 1,

        Xml = 2,

        Html = 3,
    }

    /// <summary>
    /// Values above Ready may be encrypted (see HandshakePacket.AllowEncrypt).
    /// </summary>
    public enum HandshakeType
    {
        KeepAlive = 0,

        KeepAliveRequest = 1,

        Ready = 2,

        HandshakeRequest = 3,

        HandshakeResponse = 4,

        AuthorityRequest = 5,

        AuthorityResponse = 6,
    }

    /// <summary>
    /// 握手响应报文正文的SubType
    /// </summary>
    public enum HandshakeSubcommandType
    {
        Success = 1,

        Failure = 2,
    }
}
