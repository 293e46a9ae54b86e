namespace Com.Zenvelin.SC.Network.RDEP.Packet.Body
{
    /// <summary>
    /// 握手报文的正文
    /// </summary>
    public class HandshakeBody : PacketBody
    {
        /// <summary>
        /// 默认构造
        /// </summary>
        public HandshakeBody() : base() { }
        
        /// <summary>
        /// 握手内容
        /// </summary>
        public virtual byte[] Data
        {
            // Returns and stores the array itself, not a copy, so changes to it change the body.
            get { return bytes; }
            set { bytes = value; }
        }
    }
}
