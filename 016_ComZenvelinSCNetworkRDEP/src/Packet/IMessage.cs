/*
 * Contracts for messages that report their byte count and write themselves to a stream; packets
 * add a header, a body and an encryption flag, and bodies can also load from a stream.
 */
using System.IO;

namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    public interface IPacket : IMessage
    {
        Header.PacketHeader Header
        {
            get;
        }

        IPacketBody Body
        {
            get;
        }

        bool AllowEncrypt
        {
            get;
        }
    }

    public interface IMessage
    {
        int ByteCount
        {
            get;
        }

        void WriteTo(Stream stream);
    }

    public interface IPacketBody : IMessage
    {
        void LoadFrom(Stream stream, int count);
    }
}
