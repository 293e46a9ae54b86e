/*
 * Runs a named-pipe endpoint that either listens as a server or connects as a client, performs a
 * handshake on each connection, and then raises events for every packet received. Start records
 * the name and role, and RunPipe queues DoRunPipe on the thread pool, which opens a
 * DuplexNamedPipeStream and hands each connected stream to StartCommunicator on another pool
 * thread. StartCommunicator wraps the stream in a Communicator, drives the handshake to
 * completion, starts a DoReceive thread and registers the pair through OnReady. The comms
 * dictionary is shared by pool threads, Closed handlers and the public Send and Stop methods, so
 * it is touched under commsLock. Every event raiser catches and logs subscriber exceptions so that
 * a failing handler does not end the pipe threads.
 */
using Com.Zenvelin.SC.Network.RDEP.Crypto;
using Com.Zenvelin.SC.Network.RDEP.Handshake;
using Com.Zenvelin.SC.Network.RDEP.Packet;
using Com.Zenvelin.SC.Network.RDEP.Packet.Algorithm;
using Com.Zenvelin.SC.Network.RDEP.Packet.Body;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;
using Com.Zenvelin.SC.Network.RDEP.Packet.Trans;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.Utils;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using System.Threading;
using Com.Zenvelin.Interaction;

namespace Com.Zenvelin.NamedPipe
{
    public class NamedPipeServer
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public event EventHandler Started;
        public event EventHandler Stoped;
        public event EventHandler<ConnectedEventArgs> Connected;
        public event EventHandler<ConnectedEventArgs> DisConnected;
        public event EventHandler<ReceivedEventArgs> Received;

        /// <summary>
        /// Its bytes under Settings.DefaultEncoding become the key material for
        /// AESHandshakeProcessor when isCryptoChecked selects the AES handshake.
        /// </summary>
        private const string password = "<PIPE_PASSWORD>";

        /// <summary>
        /// Stop sets this to null, and the server retry loop in DoRunPipe checks for that after
        /// each sleep to stop retrying.
        /// </summary>
        private string pipeName = "testPipe";
        private DuplexNamedPipeStream pipeStream;
        /// <summary>
        /// Maps each handshaken Communicator to its receive thread. It stays null until the first
        /// OnReady, and Comm_Closed removes entries.
        /// </summary>
        private Dictionary<Communicator, Thread> comms;
        private readonly object commsLock = new object();


        private bool isServer;
        /// <summary>
        /// Chooses between the AES and the default handshake processor in StartCommunicator.
        /// </summary>
        private bool isCryptoChecked = false;

        /// <summary>
        /// 是否为服务端
        /// </summary>
        public bool IsServer {
            get {
                return isServer;
            }
        }

        /// <summary>
        /// Server retry budget: conNum counts failed passes. Failures 1 to 10 each wait 10 seconds,
        /// and the 11th reports failure through Connected and ends the loop.
        /// </summary>
        private const int reConnectCount = 10;
        private int conNum = 0;

        /// <summary>
        /// 启动命名管道
        /// </summary>
        /// <param name="isServer_"></param>
        public void Start(string pipeName_,bool isServer_=true)
        {
            log.Info("NamedPipeServer Start："+pipeName_+" "+isServer.ToString());
            // A repeated Start with the same name is ignored while any Communicator is registered.
            // A new name, or no connections, queues another DoRunPipe pass.
            if (pipeName ==pipeName_&& IsConnected())
            {
                return;
            }
            pipeName = pipeName_;
            isServer = isServer_;
            RunPipe();
        }

        /// <summary>
        /// 关闭命名管道
        /// </summary>
        public void Stop()
        {
            log.Info("NamedPipeServer Stop："+pipeStream?.ToString());
            if (this.pipeStream != null)
            {
                this.pipeStream.Close();
                pipeStream = null;
            }
            if (comms!=null)
            {
                List<Communicator> lst = new List<Communicator>();
                // The keys are copied under the lock so that Comm_Closed, which removes entries
                // while communicators are disposed, cannot invalidate the enumeration.
                lock (commsLock)
                {
                    foreach (KeyValuePair<Communicator, Thread> item in comms)
                    {
                        lst.Add(item.Key);
                    }
                }
                foreach (var comm in lst)
                {
                    if (comm != null)
                    {
                        Thread thread = null;
                        lock (commsLock)
                        {
                            // The entry may already have been removed by a Closed handler. The
                            // thread then stays null and only Dispose runs.
                            comms.TryGetValue(comm, out thread);
                        }
                        if (thread != null)
                        {
                            thread.Abort();
                        }
                        comm.Dispose();
                    }
                }
            }
            OnStoped(this, null);

            // A null name ends a sleeping server retry loop, and it keeps the next Start from
            // matching the old name.
            pipeName = null;
        }

        /// <summary>
        /// 发送信息
        /// </summary>
        /// <param name="msg"></param>
        /// <exception cref="Exception"></exception>
        public void Send(string msg)
        {
            // Nothing is broadcast before the first OnReady has created the dictionary.
            if (comms == null)
            {
                return;
            }
            //发送内容
            TextPacket pkgClone = new TextPacket(TextType.Noraml);
            pkgClone.Body.Text = msg;

            List<KeyValuePair<Communicator, Thread>> items;
            lock (commsLock)
            {
                // Sending works on a snapshot, so a blocking write does not hold commsLock and
                // removals during the loop do not break it.
                items = new List<KeyValuePair<Communicator, Thread>>(comms);
            }
            foreach (KeyValuePair<Communicator, Thread> item in items)
            {
                if (item.Key != null)
                {
                    try
                    {
                        item.Key.Send(pkgClone);
                        this.log.Info("Send(string msg) 消息发送成功！" + Environment.NewLine);
                    }
                    catch (Exception e)
                    {
                        // The first failing communicator ends the broadcast, so the communicators
                        // after it do not receive the message.
                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// 发送信息
        /// </summary>
        /// <param name="msg"></param>
        /// <exception cref="Exception"></exception>
        public void Send(Communicator comm,string msg)
        {
            //发送内容
            TextPacket pkgClone = new TextPacket(TextType.Noraml);
            pkgClone.Body.Text = msg;

            try
            {
                comm.Send(pkgClone);
                this.log.Info("Send(Communicator comm, string msg) 消息发送成功！" + Environment.NewLine);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 是否已经建立Communicator连接
        /// </summary>
        /// <returns></returns>
        public bool IsConnected()
        {
            return comms != null&& comms.Count > 0;
        }

        /// <summary>
        /// Used only for the client role, where it blocks a second concurrent connection attempt.
        /// </summary>
        public bool IsConnecting { get; private set; }

        //启动命名管道
        private void DoRunPipe(object state)
        {
            // Each Start gets a fresh retry budget.
            conNum = 0;
            while (true)
            {
                try
                {
                    log.Info("NamedPipeServer DoRunPipe：" + pipeName + " " + isServer.ToString());

                    // A client allows one connection attempt at a time. The flag is cleared by a
                    // successful OnConnected or by a failed connect or handshake. On a server the finally
                    // block clears it after every pass.
                    if (!isServer&&IsConnecting)
                    {
                        log.Info("NamedPipeServer DoRunPipe: Now Connecting.....");
                        return;
                    }

                    IsConnecting = true;

                    // Each pass creates a new stream and overwrites the field. Streams from
                    // earlier passes stay with the Communicator built on them.
                    pipeStream = new DuplexNamedPipeStream(pipeName, isServer);
                    if (pipeStream.IsRunAsServer)
                    {
                        this.log.Info("等待客户端连接……");
                        this.pipeStream.WaitForConnection();
                    }
                    else
                    {
                        this.log.Info("正在建立连接……");
                        this.pipeStream.Connect(10000);
                    }
                    // Stop can null the field while WaitForConnection or Connect is blocked.
                    if (pipeStream==null)
                    {
                        log.Info("pipeStream == null");
                        return;
                    }

                    // The handshake runs on another pool thread so that a server can return at
                    // once to waiting for the next client.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(StartCommunicator), pipeStream);

                    // A client makes one connection and leaves the loop, while a server keeps
                    // accepting connections.
                    if (!isServer)
                    {
                        break;
                    }
                    Thread.Sleep(50);
                }
                catch (Exception e)
                {
                    log.Error("DoRunPipe", e);
                    IsConnecting = false;

                    // Only the server role retries. A client reports one failure and stops.
                    if (IsServer)
                    {
                        conNum++;
                        if(conNum> reConnectCount)
                        {
                            log.DebugFormat("DoRunPipe 重连超过{0}次", reConnectCount);
                            OnConnected(null,false,"启动管道连接失败");
                            break;
                        }

                        Thread.Sleep(10000);
                        // A Stop during the 10-second wait ends the retries.
                        if (pipeName == null)
                        {
                            break;
                        }
                    }
                    else
                    {
                        OnConnected(null, false, "启动管道连接失败");
                        break;
                    }
                }
                finally
                {
                    if (isServer)
                    {
                        IsConnecting = false;
                    }
                }
            }
            log.Info("NamedPipeServer: DoRunPipe End!!!");
        }

        // 启动命名管道
        private void RunPipe()
        {
            try
            {
                // Started fires once the work item is queued, before any connection or handshake
                // has happened.
                ThreadPool.QueueUserWorkItem(new WaitCallback(DoRunPipe));
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                return;
            }
            this.OnStarted(EventArgs.Empty);
        }

        private void Comm_RequestTempFile(object sender, PacketTempFileEventArgs e)
        {
            // Supplies a new temporary file path whenever the Communicator asks for one.
            e.FilePath = Path.GetTempFileName();
        }

        private void Comm_Closed(object sender, EventArgs e)
        {
            // Closed can come from a communicator that was never registered, such as one whose
            // handshake failed. Removing an absent key does nothing, and DisConnected is still
            // raised.
            if (comms!=null)
            {
                lock (commsLock)
                {
                    comms.Remove(sender as Communicator);
                }
            }
            OnDisConnected(sender as Communicator);
        }

        private void OnReady(Communicator comm_,Thread thread)
        {
            lock (commsLock)
            {
                if (comms == null)
                {
                    comms = new Dictionary<Communicator, Thread>();
                }
                // The indexer adds or overwrites, so registering the same communicator again
                // cannot throw.
                comms[comm_] = thread;
            }
            // Raised after registration, so handlers already see IsConnected as true and can Send.
            OnConnected(comm_);
        }

        private void StartCommunicator(object state)
        {
            this.log.Info("连接已建立，正在通信握手……");
            // The local copy shadows the field, so a later DoRunPipe pass that replaces the field
            // does not affect this connection.
            Stream pipeStream = state as DuplexNamedPipeStream;
            Communicator comm = null;
            try
            {
                comm = new Communicator(pipeStream, true);
                comm.Closed += Comm_Closed;
                comm.RequestTempFile += Comm_RequestTempFile;
                #region 握手
                IHandshakeProcessor handshakeProcessor;
                if (isCryptoChecked)
                {
                    handshakeProcessor = new AESHandshakeProcessor(comm,isServer? HandshakeRole.Server:HandshakeRole.Client, Settings.DefaultEncoding.GetBytes(password));
                }
                else
                {
                    handshakeProcessor = new DefaultHandshakeProcessor(comm, isServer ? HandshakeRole.Server : HandshakeRole.Client);
                }
                // Packets are read synchronously and fed to the processor until it reports
                // completion. Any exception during this, such as a closed pipe, goes to the catch
                // block.
                while (!handshakeProcessor.Completed)
                {
                    handshakeProcessor.Handle(comm.Receive());
                }
                #endregion
                // The receive thread starts before registration, so packets can arrive before
                // Connected is raised.
                Thread thread = BasicUtil.SetThreads(DoReceive, comm);
                OnReady(comm, thread);
                
                this.log.Info("连接已建立，通信握手结束 ……");
            }
            catch (Exception e)
            {
                this.log.Error("StartCommunicator", e);
                // If the Communicator was built, it is closed. The raw stream is closed only when
                // construction itself failed.
                if (comm != null)
                {
                    comm.Close();
                }
                else if (pipeStream != null)
                {
                    pipeStream.Close();
                }
                // A client clears its flag here so that a later Start can try again. The server
                // loop is not affected.
                if (!isServer)
                {
                    IsConnecting = false;
                    OnConnected(null, false, "启动管道连接失败");
                }
            }
        }

        private void DoReceive(object state)
        {
            this.log.Info("开始接收数据 ……");
            Communicator comm = state as Communicator;
            // The loop ends only through an exception. A receive failure disposes the communicator
            // and ends the thread.
            while (comm!=null)
            {
                IPacket pkg;
                try
                {
                    pkg = comm.Receive();
                }
                catch (ThreadAbortException)
                {
                    this.log.Error("线程终止！");
                    comm.Dispose();
                    throw;
                }
                catch (Exception e)
                {
                    log.Error(e.Message);
                    comm.Dispose();
                    break;
                }
                // Handlers run on the receive thread, so a slow handler delays the next Receive on
                // that connection.
                OnReceived(comm,pkg);
            }
            
        }

        private void OnStoped(object sender, EventArgs e)
        {
            try
            {
                // Subscriber exceptions are logged, so Stop always finishes by clearing pipeName.
                if (Stoped!=null)
                {
                    Stoped(this, e);
                }
            }
            catch(Exception ex)
            {
                log.Error("OnStoped", ex);
            }
        }

        private void OnStarted(EventArgs e)
        {
            try
            {
                if (Started!=null)
                {
                    Started(this, e);
                }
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
                // The args pair the packet with its source communicator so that a handler can
                // reply through Send(comm, msg).
                if (Received != null)
                {
                        ReceivedEventArgs e = new ReceivedEventArgs(comm, packet);
                        Received(this, e);
                }
            }
            catch (Exception e)
            {
                log.Error("OnReceived", e);
            }
        }

        private void OnDisConnected(Communicator comm)
        {
            try
            {
                // The closed communicator is passed along even though it has already been removed
                // from comms.
                if (DisConnected != null)
                {
                    ConnectedEventArgs e = new ConnectedEventArgs(comm);
                    DisConnected(this, e);
                }
            }
            catch (Exception e)
            {
                log.Error("OnDisConnected", e);
            }

        }

        private void OnConnected(Communicator comm,bool isConnected=true,string errMsg=null)
        {
            try
            {
                // Only a successful connection clears the client flag here. On failure it is
                // cleared by the caller.
                if (!isServer&& isConnected)
                {
                    IsConnecting = false;
                }
                if (Connected != null)
                {
                    // A failure report carries no communicator, only the flag and errMsg.
                    // DoRunPipe and StartCommunicator both pass comm as null.
                    ConnectedEventArgs e = isConnected ? new ConnectedEventArgs(comm) : new ConnectedEventArgs(isConnected, errMsg);
                    Connected(this, e);
                }   
            }
            catch (Exception e)
            {
                log.Error("OnConnected", e);
            }

        }
    }
}
