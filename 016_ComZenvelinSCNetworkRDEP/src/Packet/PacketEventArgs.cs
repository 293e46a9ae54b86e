/*
 * Event data carrying a single packet, fixed at construction; a null packet is not rejected.
 */
using System;

namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    public class PacketEventArgs : EventArgs
    {
        private readonly IPacket packet;

        public PacketEventArgs(IPacket packet)
        {
            this.packet = packet;
        }

        public IPacket Packet
        {
            get { return packet; }
        }
    }
}
