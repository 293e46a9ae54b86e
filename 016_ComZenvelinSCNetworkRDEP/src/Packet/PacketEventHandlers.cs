/*
 * Delegate signatures for packet events and packet temporary-file events.
 */
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;

namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    public delegate void PacketEventHandler(object sender, PacketEventArgs e);

    public delegate void PacketTempFileEventHandle(object sender, PacketTempFileEventArgs e);
}
