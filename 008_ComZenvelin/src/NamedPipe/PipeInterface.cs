/*
 * PipeServer carries packets between processes over either a named pipe (pipeType 1) or a loopback
 * TCP socket (pipeType 2), acting as the waiting side or the connecting side. Each new stream,
 * whether from DoRunPipe, OnSocketAccept or OnSocketConnected, goes to StartCommunicator, which
 * wraps it in a Communicator, runs a handshake, starts a thread for DoReceive and registers the
 * pair in comms through OnReady. Send writes to one or all registered communicators, incoming
 * packets surface through the Received event, and Comm_Closed drops a communicator and raises
 * DisConnected. The nullable isConnected field is read as idle (null), attempting (false) or
 * connected/listening (true), and Start, RunSocket and DoRunPipe check it before starting
 * anything. Stop releases the stream, listener, receive threads and communicators and returns the
 * flag to null.
 */
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.SC.Network.RDEP.Crypto;
using Com.Zenvelin.SC.Network.RDEP.Handshake;
using Com.Zenvelin.SC.Network.RDEP.Packet;
using Com.Zenvelin.Utils;
using log4net;
using Newtonsoft.Json;
using Com.Zenvelin.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Com.Zenvelin.NamedPipe
{
    /// <summary>
    /// 命名管道服务器类
    /// </summary>
    public class PipeServer
    {
        /// <summary>
        /// Its bytes in Settings.DefaultEncoding are the key handed to AESHandshakeProcessor when
        /// isCryptoChecked is set.
        /// </summary>
        private const string password = "PIPE_PASSWORD_PLACEHOLDER";
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Stream most recently created by DoRunPipe; a server replaces it on every accepted
        /// connection, so Stop and ReStart close only the latest one.
        /// </summary>
        private DuplexNamedPipeStream pipeStream;
        private string pipeName = "testPipe";
        /// <summary>
        /// Each Communicator whose handshake finished, mapped to the thread running its DoReceive
        /// loop; added in OnReady, removed in Comm_Closed, and every write is made under commsLock.
        /// </summary>
        private Dictionary<Communicator, Thread> comms;
        private readonly object commsLock = new object();
        /// <summary>
        /// Listening socket on a server, or the TCPClient on a client (assigned here, so TCPClient
        /// must derive from Socket).
        /// </summary>
        private Socket socket;
        private int port = 38406;
        /// <summary>
        /// 管道类型 1:命名管道 2:TCP
        /// </summary>
        private int pipeType;

        /// <summary>
        /// True: wait for or accept connections and take the handshake Receiver role; false:
        /// connect out and take the Initiator role.
        /// </summary>
        private bool isServer;
        public bool IsServer { get { return isServer; } }
        /// <summary>
        /// Selects AESHandshakeProcessor when true and DefaultHandshakeProcessor when false.
        /// </summary>
        private bool isCryptoChecked;

        /// <summary>
        /// Number of failed pipe attempts a server retries in DoRunPipe; the failure that pushes
        /// conNum past it ends the loop.
        /// </summary>
        private const int reConnectCount = 10;
        /// <summary>
        /// Failed attempts in the current DoRunPipe run; reset only when DoRunPipe starts, not
        /// after a successful connection.
        /// </summary>
        private int conNum = 0;
        private bool? isConnected = null;

        /// <summary>
        /// 启动成功事件
        /// </summary>
        public event EventHandler Started;

        /// <summary>
        /// 停止
        /// </summary>
        public event EventHandler Stoped;

        /// <summary>
        /// 连接成功
        /// </summary>
        public event EventHandler<ConnectedEventArgs> Connected;

        /// <summary>
        /// 断开
        /// </summary>
        public event EventHandler<ConnectedEventArgs> DisConnected;

        /// <summary>
        /// 接收到消息
        /// </summary>
        public event EventHandler<ReceivedEventArgs> Received;

        public PipeServer()
        {
            comms = new Dictionary<Communicator, Thread>();
        }

        /// <summary>
        /// Records pipeType 1, the name and the role and returns false; the pipe itself is opened
        /// by RunPipe, which ReStart calls for pipeType 1. It returns false at once while
        /// isConnected is not null, and true only when the name is unchanged and at least one
        /// communicator is registered.
        /// </summary>
        public bool Start(string pipeName_, bool isServer_ = true)
        {
            if (isConnected != null)
            {
                log.Info("PipeInterface In Connecting!!!");
                return false;
            }
            log.Info("NamedPipeServer Start：" + pipeName_ + " " + isServer.ToString());
            if (pipeName == pipeName_ && IsConnected())
            {
                log.Info("PipeInterfaces Already Connected!!!");
                return true;
            }
            pipeType = 1;
            pipeName = pipeName_;
            isServer = isServer_;
            return false;
        }

        /// <summary>
        /// Example: connected on 38406, Start(38406) returns true at once; Start(38407) stores the
        /// new port, runs Stop (which resets isConnected to null) and connects anew. The result
        /// reads isConnected after RunSocket: a server gets true once BeginAccept is armed, a
        /// client only if OnSocketConnected has already run. While an attempt is pending (false),
        /// RunSocket returns at once and so does this.
        /// </summary>
        public bool Start(int port_, bool isServer_ = true)
        {
            log.Info("Start：" + port.ToString() + " " + isServer.ToString());
            if (isConnected == true)
            {

                if (port == port_)
                {
                    log.Info("PipeInterfaces Already Connected!!!");
                    return true;
                }
                port = port_;
                Stop();
            }
            pipeType = 2;
            port = port_;
            isServer = isServer_;
            RunSocket();
            return isConnected == true;
        }

        /// <summary>
        /// 重启
        /// </summary>
        public void ReStart()
        {
            // With pipeType still 0, because no Start ran, neither case matches and nothing
            // happens.
            switch (pipeType)
            {
                case 1:
                    if (pipeStream != null)
                    {
                        pipeStream.Close();
                        pipeStream = null;
                    }
                    // isConnected is not reset here, so a client whose flag is still false returns
                    // from DoRunPipe without connecting.
                    RunPipe();
                    break;
                case 2:
                    if (socket != null)
                    {
                        socket.Dispose();
                        socket = null;
                    }
                    // A server whose listener is released no longer listens, so it is idle again;
                    // a client comes back to idle through its own disconnect.
                    if (isServer)
                    {
                        isConnected = null;
                    }
                    // socket is null now, so a server binds a fresh listener and a client builds a
                    // fresh TCPClient.
                    RunSocket();
                    break;
            }
        }

        public void Stop()
        {
            log.Info("NamedPipeServer Stop：" + pipeStream?.ToString());
            if (pipeStream != null)
            {
                pipeStream.Close();
                pipeStream = null;
            }
            if (socket != null)
            {
                socket.Dispose();
                socket = null;
            }
            // Idle again, so a later Start or ReStart runs; a server with no clients would
            // otherwise stay marked as listening.
            isConnected = null;
            // Keys are copied first, under the lock, because Dispose can raise Closed, and
            // Comm_Closed removes entries from comms, which would break enumeration of the live
            // dictionary.
            if (comms != null)
            {
                List<Communicator> keys;
                lock (commsLock)
                {
                    keys = new List<Communicator>(comms.Keys);
                }
                foreach (var key in keys)
                {
                    if (key != null)
                    {
                        // The thread is looked up again under the lock because an earlier Dispose
                        // may already have removed this key through Comm_Closed; val then stays
                        // null and only Dispose runs.
                        Thread val = null;
                        lock (commsLock)
                        {
                            comms.TryGetValue(key, out val);
                        }
                        if (val != null)
                        {
                            val.Abort();
                        }
                        key.Dispose();
                    }
                }
            }
            OnStoped(this, null);
            // With the name cleared, the next Start(string) compares against null and never takes
            // the already-connected shortcut.
            pipeName = null;
        }

        public void Send(string msg)
        {
            if (comms == null)
                return;
            // Walks a copy, because a failed send can run Comm_Closed and remove the current entry.
            List<Communicator> keys;
            lock (commsLock)
            {
                keys = new List<Communicator>(comms.Keys);
            }
            // Exceptions other than the two that Send(comm, msg) handles leave this loop, and the
            // remaining communicators get nothing.
            for (int i = keys.Count - 1; i >= 0; i--)
            {
                Send(keys[i], msg);
            }
        }

        /// <summary>
        /// Wraps msg in a TextPacket of TextType.Text and sends it on the caller's thread. An
        /// IOException closes comm; an ObjectDisposedException means the communicator is already
        /// disposed, so Comm_Closed is called directly to drop its entry and raise DisConnected.
        /// </summary>
        public void Send(Communicator comm, string msg)
        {
            Com.Zenvelin.SC.Network.RDEP.Packet.TextPacket packet = new Com.Zenvelin.SC.Network.RDEP.Packet.TextPacket(Com.Zenvelin.SC.Network.RDEP.Packet.Header.TextType.Text);
            packet.Body.Text = msg;
            try
            {
                var hashCode = comm.GetHashCode();
                log.Debug("OnSend :" + hashCode.ToString());
                comm.Send(packet);
                log.Debug($"Send(Communicator {hashCode}, string msg) 消息发送成功！");
            }
            catch (System.IO.IOException ex)
            {
                log.Error(ex.Message);
                comm.Close();
            }
            catch (ObjectDisposedException)
            {
                log.Error("System.ObjectDisposedException: 无法访问已释放的对象");
                Comm_Closed(comm, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True when at least one communicator has finished its handshake; Count is read without
        /// commsLock.
        /// </summary>
        public bool IsConnected()
        {
            return comms != null && comms.Count > 0;
        }

        /// <summary>
        /// Runs on a thread-pool thread queued by RunPipe. A client makes one attempt and leaves
        /// after queuing StartCommunicator; a server loops to wait for the next client, pausing 50
        /// ms after each.
        /// </summary>
        private void DoRunPipe(object state)
        {
            conNum = 0;
            while (true)
            {
                try
                {
                    log.Info("NamedPipeServer DoRunPipe：" + pipeName + " " + isServer.ToString());
                    // A client leaves if an attempt is already under way (false), so a second run
                    // does not start another one.
                    if (!isServer)
                    {
                        if (isConnected == false)
                        {
                            log.Info($"NamedPipeServer DoRunPipe: Now Connecting.....");
                            return;
                        }
                    }
                    isConnected = false;
                    pipeStream = new DuplexNamedPipeStream(pipeName, isServer);
                    if (pipeStream.IsRunAsServer)
                    {
                        log.Info("等待客户端连接……");
                        pipeStream.WaitForConnection();
                    }
                    else
                    {
                        log.Info("正在建立连接……");
                        pipeStream.Connect(10000);
                    }
                    // Stop can clear pipeStream from another thread while this one waits; a null
                    // here ends the run.
                    if (pipeStream == null)
                    {
                        log.Info("pipeStream == null");
                        return;
                    }
                    // The handshake runs on another pool thread so a server can go back to waiting
                    // at once; the stream is passed as state, so a later pass replacing pipeStream
                    // does not affect it.
                    ThreadPool.QueueUserWorkItem(StartCommunicator, pipeStream);
                    if (!isServer)
                    {
                        break;
                    }
                    Thread.Sleep(50);
                }
                catch (Exception error)
                {
                    // Example for a server: failures 1 to 10 each wait 10 s and retry; the 11th
                    // makes conNum 11, above reConnectCount, so a failed Connected event is raised
                    // and the loop ends. A client raises that event after its first failure.
                    log.Error("DoRunPipe", error);
                    isConnected = null;
                    if (IsServer)
                    {
                        conNum++;
                        if (conNum > reConnectCount)
                        {
                            log.DebugFormat("DoRunPipe 重连超过{0}次", reConnectCount);
                            OnConnected(null, false, "启动管道连接失败");
                            break;
                        }
                        Thread.Sleep(10000);
                        continue;
                    }
                    else
                    {
                        OnConnected(null, false, "启动管道连接失败");
                        break;
                    }
                }
                finally
                {
                    // Runs after every pass, including one that hit the catch or returned early,
                    // so a server ends each pass with isConnected true, overwriting the null set
                    // in the catch.
                    if (isServer)
                    {
                        isConnected = true;
                    }
                }
            }
            log.Info("NamedPipeServer: DoRunPipe End!!!");
        }

        private void RunPipe()
        {
            // Started is raised once DoRunPipe is queued, before any connection exists; if queuing
            // throws, the error is logged and Started is not raised.
            try
            {
                ThreadPool.QueueUserWorkItem(DoRunPipe);
            }
            catch (Exception error)
            {
                log.Error(error.Message);
                return;
            }
            OnStarted(EventArgs.Empty);
        }

        private void RunSocket()
        {
            // Only an idle (null) state proceeds; the attempt is marked false below.
            if (isConnected != null)
            {
                log.Info("Pipe In Connecting or Connected!!!");
                return;
            }
            isConnected = false;
            if (isServer)
            {
                try
                {
                    if (socket != null)
                    {
                        log.Info("已经启动监听了");
                        // The listener is still there after a client left, so the server is
                        // listening again rather than left mid-connect.
                        isConnected = true;
                        return;
                    }
                    // Bound to the loopback address only, with a backlog of 1; each accepted
                    // connection completes in OnSocketAccept.
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
                    socket.Listen(1);
                    log.Info("等待连接……");
                    socket.BeginAccept(OnSocketAccept, socket);
                    isConnected = true;
                }
                catch (Exception error)
                {
                    // A failed bind or listen returns to idle and drops the half-made socket, so a
                    // later RunSocket builds a new one.
                    isConnected = null;
                    log.Error(error);
                    if (socket != null)
                    {
                        socket.Close();
                        socket = null;
                    }
                }
            }
            else
            {
                log.Info("正在连接……");
                if (socket == null)
                {
                    // OnSocketConnected is what sets isConnected true and starts the handshake;
                    // keeping the TCPClient in socket lets later calls reuse it through Start.
                    var client = new TCPClient() { ConnectedCallback = OnSocketConnected };
                    client.StartTimer("127.0.0.1", port, 2);
                    socket = client;
                }
                else
                {
                    // On reuse the flag goes back to null rather than false and becomes true only
                    // when OnSocketConnected runs.
                    isConnected = null;
                    (socket as TCPClient).Start("127.0.0.1", port, 2);
                }
            }
        }

        /// <summary>
        /// Wraps the socket from AsyncState in a NetworkStream that does not own it, and runs the
        /// handshake on the callback's own thread.
        /// </summary>
        private void OnSocketConnected(IAsyncResult result)
        {
            isConnected = true;
            StartCommunicator(new NetworkStream(result.AsyncState as Socket));
        }

        private void OnSocketAccept(IAsyncResult result)
        {
            // BeginAccept is re-armed before EndAccept, so the listener keeps taking clients while
            // this one is handshaken here; the accepted socket is owned by its NetworkStream and
            // closes with it. If Stop or ReStart has cleared socket the result is ignored, and any
            // exception is reported as a failed Connected event.
            try
            {
                log.Info("创建新的监听");
                if (socket != null)
                {
                    socket.BeginAccept(OnSocketAccept, socket);
                    StartCommunicator(new NetworkStream(socket.EndAccept(result), true));
                }
            }
            catch (Exception ex)
            {
                OnConnected(null, false, "启动TCP连接失败");
                log.Error(ex);
            }
        }

        private void Comm_RequestTempFile(object sender, PacketTempFileEventArgs e)
        {
            // Path.GetTempFileName creates an empty, uniquely named file; its path goes back to
            // the Communicator through e.FilePath.
            e.FilePath = Path.GetTempFileName();
        }

        private void Comm_Closed(object sender, EventArgs e)
        {
            // Removing an absent key leaves comms unchanged, but DisConnected is still raised on
            // each call.
            if (comms != null)
            {
                lock (commsLock)
                {
                    comms.Remove(sender as Communicator);
                }
            }
            OnDisConnected(sender as Communicator);
        }

        /// <summary>
        /// Registration happens only after the handshake, so Send never writes to a connection
        /// mid-handshake; the indexer replaces the thread if the same communicator arrives twice,
        /// and Connected is raised outside the lock.
        /// </summary>
        private void OnReady(Communicator comm_, Thread thread)
        {
            lock (commsLock)
            {
                if (comms == null)
                {
                    comms = new Dictionary<Communicator, Thread>();
                }

                comms[comm_] = thread;
            }
            log.Info("OnConnected :" + comm_.GetHashCode().ToString());
            OnConnected(comm_);
        }

        /// <summary>
        /// state is the DuplexNamedPipeStream from DoRunPipe or a NetworkStream from the socket
        /// callbacks. Any failure, including in the handshake, is logged and the communicator
        /// closed, so it never enters comms.
        /// </summary>
        private void StartCommunicator(object state)
        {
            log.Info("连接已建立，正在通信握手……");
            var stream = state as Stream;
            Communicator comm = null;
            try
            {
                comm = new Communicator(stream, true);
                // Subscribed before the handshake so that, if Closed is raised during it,
                // Comm_Closed still runs.
                comm.Closed += Comm_Closed;
                comm.RequestTempFile += new PacketTempFileEventHandle(Comm_RequestTempFile);

                var processor = isCryptoChecked ?
                    new AESHandshakeProcessor(comm, isServer ? HandshakeRole.Receiver : HandshakeRole.Initiator, Settings.DefaultEncoding.GetBytes(password)) as IHandshakeProcessor :
                    new DefaultHandshakeProcessor(comm, isServer ? HandshakeRole.Receiver : HandshakeRole.Initiator);
                // Feeds each received packet to the processor until it reports Completed, blocking
                // this thread meanwhile; only then is the DoReceive thread made.
                while (!processor.Completed)
                {
                    processor.Handle(comm.Receive());
                }
                var thread = BasicUtil.SetThreads<Communicator>(DoReceive, comm);
                OnReady(comm, thread);

                log.Info("连接已建立，通信握手结束 ……");
            }
            catch (Exception ex)
            {
                log.Error("StartCommunicator", ex);

                if (comm != null)
                {
                    comm.Close();
                }
            }
        }

        /// <summary>
        /// Reads until Receive throws, raising Received for each packet on this thread, so a slow
        /// handler delays the next read. comm never changes in the loop, so only a break ends it.
        /// </summary>
        private void DoReceive(object state)
        {
            log.Info("开始接收数据 ……");
            Communicator comm = state as Communicator;
            while (comm != null)
            {
                IPacket packet = null;
                try
                {
                    packet = comm.Receive();
                }
                catch (ThreadAbortException)
                {
                    log.Error("线程终止！");
                    comm.Close();
                    // The abort comes from Stop's Thread.Abort; ResetAbort stops it being rethrown
                    // at the end of the catch, so the method closes the communicator and returns
                    // normally.
                    Thread.ResetAbort();
                    break;
                }
                catch (Exception ex)
                {
                    log.Error(ex.Message);
                    comm.Close();
                    break;
                }
                log.Debug($"已接收到管道消息");
                OnReceived(comm, packet);
                log.Debug($"准备处理接收到的管道消息");
            }
        }

        /// <summary>
        /// These helpers catch and log handler exceptions, so a failing subscriber cannot end the
        /// receive loop, the accept callback or Stop.
        /// </summary>
        private void OnStoped(object sender, EventArgs e)
        {
            try
            {
                if (Stoped != null)
                    Stoped(this, e);
            }
            catch (Exception ex)
            {
                log.Error("OnStoped", ex);
            }
        }

        private void OnStarted(EventArgs e)
        {
            try
            {
                if (Started != null)
                    Started(this, e);
            }
            catch (Exception ex)
            {
                log.Error("OnStarted", ex);
            }
        }

        private void OnReceived(Communicator comm, IPacket packet)
        {
            try
            {

                if (Received != null)
                    Received(this, new ReceivedEventArgs(comm, packet));
            }
            catch (Exception ex)
            {
                log.Error("OnReceived", ex);
            }
        }

        private void OnDisConnected(Communicator comm)
        {
            try
            {
                // Any single disconnect resets the flag to null, even on a server that still has
                // other clients.
                isConnected = null;
                if (DisConnected != null)
                    DisConnected(this, new ConnectedEventArgs(comm));
            }
            catch (Exception ex)
            {
                log.Error("OnDisConnected", ex);
            }
        }

        /// <summary>
        /// The parameter shadows the field, hence this.isConnected; only a successful client
        /// connection sets the field here, server state being kept by RunSocket and DoRunPipe.
        /// Success passes comm; failure passes the flag and message with Comm null.
        /// </summary>
        private void OnConnected(Communicator comm, bool isConnected = true, string errMsg = null)
        {
            try
            {
                if (!isServer & isConnected)
                {
                    this.isConnected = true;
                }
                if (Connected != null)
                    Connected(this, isConnected ? new ConnectedEventArgs(comm) : new ConnectedEventArgs(isConnected, errMsg));
            }
            catch (Exception ex)
            {
                log.Error("OnConnected", ex);
            }
        }
    }

    /// <summary>
    /// The success constructor sets Comm and IsConnected true; the failure one sets IsConnected and
    /// ErrMsg and leaves Comm null. DisConnected uses the Communicator constructor, so its
    /// IsConnected is true as well.
    /// </summary>
    public class ConnectedEventArgs : EventArgs
    {
        private Communicator comm;
        public Communicator Comm
        {
            get { return comm; }
            private set { comm = value; }
        }

        private bool isConnected = true;

        public bool IsConnected
        {
            get { return isConnected; }
            private set { isConnected = value; }
        }

        private string errMsg;
        public string ErrMsg
        {
            get { return errMsg; }
            private set { errMsg = value; }
        }

        public ConnectedEventArgs(Communicator comm)
        {
            Comm = comm;
            IsConnected = true;
        }

        public ConnectedEventArgs(bool isConnected, string errMsg)
        {
            IsConnected = isConnected;
            ErrMsg = errMsg;
        }
    }

    /// <summary>
    /// Pairs a received packet with the Communicator it came from, so a handler can answer through
    /// Send(comm, msg).
    /// </summary>
    public class ReceivedEventArgs : EventArgs
    {
        private Communicator comm;
        public Communicator Comm
        {
            get { return comm; }
            private set { comm = value; }
        }

        private IPacket packet;

        public IPacket Packet
        {
            get { return packet; }
            private set { packet = value; }
        }

        public ReceivedEventArgs(Communicator comm, IPacket packet)
        {
            Comm = comm;
            Packet = packet;
        }
    }
}
