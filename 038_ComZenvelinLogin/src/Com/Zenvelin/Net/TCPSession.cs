using System;
using System.Net;
using System.Net.Sockets;

namespace Com.Zenvelin.Net
{
    /// <summary>
    /// AsyncTcpServer上一个已连接的客户端
    /// </summary>
    public class TCPSession
    {
        public TCPSession(Socket client)
        {
            Client = client;
            RemoteEndPoint = client.RemoteEndPoint as IPEndPoint;
            ConnectedTime = DateTime.Now;
        }

        public Socket Client { get; private set; }

        public IPEndPoint RemoteEndPoint { get; private set; }

        public DateTime ConnectedTime { get; private set; }

        internal byte[] ReceiveBuffer { get; } = new byte[64 * 1024];

        public override string ToString()
        {
            return RemoteEndPoint?.ToString() ?? base.ToString();
        }
    }
}
