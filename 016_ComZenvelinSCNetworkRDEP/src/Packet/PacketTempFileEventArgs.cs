/*
 * Event data whose Length is set once at construction, while FilePath stays settable by any holder
 * of the args.
 */
using System;

namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    public class PacketTempFileEventArgs : EventArgs
    {
        private int length;

        public PacketTempFileEventArgs(int length)
        {
            this.length = length;
        }

        public int Length
        {
            get { return length; }
        }

        public string FilePath { get; set; }
    }
}
