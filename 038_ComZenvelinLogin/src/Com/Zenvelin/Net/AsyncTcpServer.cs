using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Com.Zenvelin.Net
{
    /// <summary>
    /// 异步TCP服务端：接受局域网客户端(手机端)的连接，收到的数据交给DataReceived，回复经SendMessage发出
    /// </summary>
    public class AsyncTcpServer : IDisposable
    {
        private readonly object lockObj = new object();
        private readonly List<TCPSession> sessions = new List<TCPSession>();
        private Socket listener;

        public AsyncTcpServer(IPAddress address, int port)
        {
            Address = address;
            Port = port;
        }

        public IPAddress Address { get; private set; }

        public int Port { get; private set; }

        public bool IsRunning { get; private set; }

        /// <summary>
        /// 收到数据(在Socket的回调线程上)
        /// </summary>
        public event Action<TCPSession, byte[]> DataReceived;

        public event Action<TCPSession> ClientConnected;

        public event Action<TCPSession> ClientDisconnected;

        public void Start()
        {
            if (IsRunning)
            {
                return;
            }
            listener = new Socket(Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            listener.Bind(new IPEndPoint(Address, Port));
            listener.Listen(10);
            IsRunning = true;
            listener.BeginAccept(OnAccept, listener);
            LogUtil.Log.Info("AsyncTcpServer Start: " + Address + ":" + Port);
        }

        public void Stop()
        {
            if (!IsRunning)
            {
                return;
            }
            IsRunning = false;
            try
            {
                listener.Close();
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("AsyncTcpServer Stop", ex);
            }
            listener = null;
            foreach (var session in GetSessions())
            {
                Close(session);
            }
        }

        public List<TCPSession> GetSessions()
        {
            lock (lockObj)
            {
                return sessions.ToList();
            }
        }

        /// <summary>
        /// 发给一个客户端，发送失败或客户端已断开时返回false
        /// </summary>
        public bool SendMessage(TCPSession session, byte[] data)
        {
            if (session == null || data == null || session.Client == null || !session.Client.Connected)
            {
                return false;
            }
            try
            {
                lock (session)
                {
                    int sent = 0;
                    while (sent < data.Length)
                    {
                        sent += session.Client.Send(data, sent, data.Length - sent, SocketFlags.None);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("AsyncTcpServer SendMessage", ex);
                Close(session);
                return false;
            }
        }

        private void OnAccept(IAsyncResult result)
        {
            Socket server = result.AsyncState as Socket;
            TCPSession session = null;
            try
            {
                Socket client = server.EndAccept(result);
                session = new TCPSession(client);
                lock (lockObj)
                {
                    sessions.Add(session);
                }
                LogUtil.Log.Debug("AsyncTcpServer 客户端连接: " + session);
                ClientConnected?.Invoke(session);
                client.BeginReceive(session.ReceiveBuffer, 0, session.ReceiveBuffer.Length, SocketFlags.None, OnReceive, session);
            }
            catch (ObjectDisposedException)
            {
                // 服务已停止
                return;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("AsyncTcpServer OnAccept", ex);
                if (session != null)
                {
                    Close(session);
                }
            }
            if (IsRunning && server == listener)
            {
                try
                {
                    server.BeginAccept(OnAccept, server);
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error("AsyncTcpServer BeginAccept", ex);
                }
            }
        }

        private void OnReceive(IAsyncResult result)
        {
            TCPSession session = result.AsyncState as TCPSession;
            try
            {
                int count = session.Client.EndReceive(result);
                if (count <= 0)
                {
                    Close(session);
                    return;
                }
                byte[] data = new byte[count];
                Array.Copy(session.ReceiveBuffer, data, count);
                try
                {
                    DataReceived?.Invoke(session, data);
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error("AsyncTcpServer DataReceived", ex);
                }
                session.Client.BeginReceive(session.ReceiveBuffer, 0, session.ReceiveBuffer.Length, SocketFlags.None, OnReceive, session);
            }
            catch (Exception ex)
            {
                LogUtil.Log.Debug("AsyncTcpServer 客户端断开: " + session + " " + ex.Message);
                Close(session);
            }
        }

        private void Close(TCPSession session)
        {
            bool removed;
            lock (lockObj)
            {
                removed = sessions.Remove(session);
            }
            try
            {
                session.Client.Close();
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("AsyncTcpServer Close", ex);
            }
            if (removed)
            {
                ClientDisconnected?.Invoke(session);
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
