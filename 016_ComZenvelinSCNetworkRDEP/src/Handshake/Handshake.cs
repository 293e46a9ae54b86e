/*
 * Declares the handshake event delegate, the initiator and receiver roles, and the contract for
 * processors that handle handshake packets one at a time.
 */
using System.Security.Cryptography;
using System.Net.Sockets;
using Com.Zenvelin.SC.Network.RDEP.Packet;
using Com.Zenvelin.SC.Network.RDEP.Crypto;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;

namespace Com.Zenvelin.SC.Network.RDEP.Handshake
{
    public delegate void HandshakeEventHandler(object sender, HandshakeEventArgs e);

    public enum HandshakeRole
    {
        Initiator,

        Receiver,
    }

    public interface IHandshakeProcessor
    {
        /// <summary>
        /// Tells the caller when to stop passing packets to Handle.
        /// </summary>
        bool Completed
        {
            get;
        }

        void Handle(IPacket packet);
    }
}
