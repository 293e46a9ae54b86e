/*
 * Accepts TCP connections, keeps the live ones in a shared list, and forwards messages to them by
 * destination ID. A background thread polls the listener, wraps each new socket in an
 * ALVILIAClient, subscribes to its message, state and registration events, and then adds it to the
 * list under a lock. A disconnect removes the client from the list again. On registration the
 * server gives the client a service_index counted per source ID and replies with it; when Error is
 * set, it also sends a failure state message. SendDevIdTcpHead picks recipients from the list by
 * the head's Rule and returns the collected error text.
 */
using log4net;
using QUARARIX.Communication.Models;
using QUARARIX.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace QUARARIX.Communication
{
    public class ALVILIAServer : IDisposable
    {
        private TcpListener tcpListener;
        private readonly ILog log = LogManager.GetLogger(typeof(ALVILIAServer));

        /// <summary>
        /// Last service_index handed out per source ID, keyed by the hex text of SRC_ID (for
        /// example "0A,0B"); it is read and updated under one lock so the read and the increment
        /// form a single step.
        /// </summary>
        private Dictionary<string, byte> service_indexDict = new Dictionary<string, byte>();

        /// <summary>
        /// When non-blank, every registration reply is followed by a fault state message carrying
        /// this text; ElroTia sets it when the serial port fails to open.
        /// </summary>
        public string Error { get; set; }

        public int Port { get; }

        public event Action<ALVILIAClient, RegisterTypeData> RegisterTypeDataEvent;

        public event Action<TcpHead> MsgEvent;

        /// <summary>
        /// Live connections; guarded by lock(clients) in Run, OnClientChanged and SendDevIdTcpHead.
        /// </summary>
        private List<ALVILIAClient> clients = new List<ALVILIAClient>();

        public event Action<ALVILIAClient, ClientState> ClientChangedEvent;

        /// <summary>
        /// Assigns an index if the client has none, replies with it, optionally sends the fault
        /// state, then raises RegisterTypeDataEvent. Being async void, it returns to the client's
        /// event call at the first await that does not complete at once.
        /// </summary>
        protected async void OnRegisterTypeData(ALVILIAClient client, RegisterTypeData registerTypeData)
        {
            var srcId = client.SRC_ID.ToHexString();
            // A client that already carries a nonzero index keeps it, and the dictionary is left
            // untouched.
            var service_index = client.Service_Index;
            //分配service_index
            if (service_index == 0)
            {
                lock (service_indexDict)
                {
                    // Example: if source 0A,0B last got 3, this client gets 4, and the first
                    // client from a new source gets 1. The byte cast wraps 255+1 to 0.
                    if (service_indexDict.TryGetValue(srcId, out var current_service_index))
                    {
                        service_index = (byte)(current_service_index + 1);
                    }
                    else
                    {
                        //防止异常然后从1开始
                        service_index = 1;
                    }
                    // Stored so the next client with the same SRC_ID counts on from this value.
                    service_indexDict[srcId] = service_index;
                }
            }
            client.Service_Index = service_index;

            // The reply uses the two-byte code 0x00,0x01 and carries the assigned index as a
            // one-byte body.
            var registerTypeReplyHead = TcpHead.CreateSendHead(client.DST_ID, client.SRC_ID, new byte[] { 0x00, 0x01 }, new byte[] { service_index }, 0, service_index);
            // Send reports failure through a non-blank returned string, which is only logged here.
            var sendResult = await client.Send(registerTypeReplyHead);
            if (!string.IsNullOrWhiteSpace(sendResult))
            {
                log.Error(sendResult);
            }
            log.Info($"回复：{client.RemoteIP}的注册消息，回复的service_index值：{service_index}");

            //串口错误不为空表示异常
            if (!string.IsNullOrWhiteSpace(Error))
            {
                // JSON state message with Cmd QUARARIX_State, fail status and the FAULT code, sent
                // under code 0x00,0x02 after the registration reply.
                ProtocolJsonData<QUARARIXStateModel> protocolJsonData = new ProtocolJsonData<QUARARIXStateModel>
                {
                    Id = 0,
                    Cmd = CmdDataType.QUARARIX_State,
                    Params = new QUARARIXStateModel { Error = Error, ErrorCode = (int)QUARARIXErrorCode.FAULT },
                    Status = DataState.fail,
                    Reason = Error,
                };
                var json = protocolJsonData.ToString();
                var bytes = Encoding.UTF8.GetBytes(json);
                var tcpHeadSendData = TcpHead.CreateSendHead(client.DST_ID, client.SRC_ID, new byte[] { 0x00, 0x02 }, bytes);
                await client.Send(tcpHeadSendData);
                log.Info($"给客户端发送状态信息：{json}");
            }
            // Raised on the thread pool after the replies, so subscriber work does not hold up
            // this handler.
            Task.Run(() => RegisterTypeDataEvent?.Invoke(client, registerTypeData));
        }

        /// <summary>
        /// Listens on all interfaces and starts at once, so the constructor throws if the port
        /// cannot be bound; the accept thread starts last.
        /// </summary>
        public ALVILIAServer(int port)
        {
            Port = port;
            tcpListener = new TcpListener(IPAddress.Any, port);
            tcpListener.Start();
            log.Info("开启监听:" + tcpListener.LocalEndpoint.ToString());
            new Thread(Run) { IsBackground = true, }.Start();
        }

        /// <summary>
        /// Polls Pending every 10 ms instead of blocking in AcceptTcpClient, so the loop notices
        /// the stop flag set by Close. Exceptions are logged and the loop keeps running.
        /// </summary>
        private void Run()
        {
            while (!stop)
            {
                try
                {
                    if (tcpListener.Pending())
                    {
                        ALVILIAClient client = new ALVILIAClient(tcpListener.AcceptTcpClient());
                        // Handlers are attached before Start, so the events the client raises once
                        // started already have subscribers.
                        client.MsgEvent += Client_MsgEvent;
                        client.ClientChangedEvent += OnClientChanged;
                        client.RegisterTypeDataEvent += OnRegisterTypeData;
                        client.Start();
                        lock (clients)
                        {
                            clients.Add(client);
                            StringBuilder sb = new StringBuilder();
                            foreach (var item in clients)
                            {
                                sb.Append("链路：" + item.Session + "。");
                            }
                            log.Info("当前连接" + sb.ToString());
                        }
                        // Raised outside the lock, after the client is already in the list.
                        OnClientChanged(client, ClientState.Connected);
                    }
                    Thread.Sleep(10);
                }
                catch (Exception ex)
                {
                    log.Error("", ex);
                }
            }
        }

        /// <summary>
        /// Passed on through the thread pool so subscribers do not run on the client's receive
        /// path.
        /// </summary>
        private void Client_MsgEvent(TcpHead tcpHead)
        {
            Task.Run(() => MsgEvent?.Invoke(tcpHead));
        }

        /// <summary>
        /// Sets stop first so Run leaves its loop, closes clients from the end of the list
        /// backward, then closes the listening socket.
        /// </summary>
        public void Close()
        {
            try
            {
                log.Info("关闭服务");
                stop = true;
                for (int i = clients.Count - 1; i >= 0; i--)
                {
                    clients[i].Close();
                }
                clients.Clear();
                tcpListener.Server.Close();
                tcpListener.Stop();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// volatile so the accept thread sees the write made by Close.
        /// </summary>
        private volatile bool stop = false;

        /// <summary>
        /// On Disconnected it removes the client from the list, so later SendDevIdTcpHead calls
        /// skip it. Every state is then passed on; Run also calls this method directly with
        /// Connected.
        /// </summary>
        protected void OnClientChanged(ALVILIAClient client, ClientState clientState)
        {
            //断开连接
            if (clientState == ClientState.Disconnected)
            {
                client.ClientChangedEvent -= OnClientChanged;
                lock (clients)
                {
                    clients.Remove(client);
                }
            }
            ClientChangedEvent?.Invoke(client, clientState);
        }

        public void Dispose()
        {
            Close();
        }

        #region Server 发送消息

        /// <summary>
        /// Targets are copied out under the lock and sent to outside it, so slow sends do not block
        /// connects and disconnects.
        /// </summary>
        public async Task<string/*error*/> SendDevIdTcpHead(TcpHead tcpHead)
        {
            log.Info($"转发规则：{tcpHead.Rule}");

            bool hasSend = false;
            StringBuilder sb = new StringBuilder();
            List<ALVILIAClient> sendClients = new List<ALVILIAClient>();
            lock (clients)
            {
                foreach (var client in clients)
                {
                    // A Rule value other than 0x00 to 0x03 matches no client.
                    switch (tcpHead.Rule)
                    {
                        // Example: DST_ID 0A,0B with Service_Index 2 matches only clients whose
                        // SRC_ID starts 0A,0B and whose index is 2.
                        case 0x00:
                            //规则1：两个字节的DEST_ID发送给两个字节相同的SRC_ID，并且service_index
                            if (client.SRC_ID[0] == tcpHead.DST_ID[0] && client.SRC_ID[1] == tcpHead.DST_ID[1] && client.Service_Index == tcpHead.Service_Index)
                            {
                                sendClients.Add(client);
                            }
                            break;
                        case 0x01:
                            //规则2：两个字节的DEST_ID发送给两个字节相同的SRC_ID
                            if (client.SRC_ID[0] == tcpHead.DST_ID[0] && client.SRC_ID[1] == tcpHead.DST_ID[1])
                            {
                                sendClients.Add(client);
                            }
                            break;
                        case 0x02:
                            //规则3：两个字节的DEST_ID发送给第一个字节相同的SRC_ID
                            if (client.SRC_ID[0] == tcpHead.DST_ID[0])
                            {
                                sendClients.Add(client);
                            }
                            break;
                        case 0x03:   //规则4：广播
                            sendClients.Add(client);
                            break;
                    }
                }
            }
            if (sendClients != null && sendClients.Count > 0)
            {
                //转发
                foreach (var client in sendClients)
                {
                    try
                    {
                        var sendResult = await client.Send(tcpHead);
                        if (string.IsNullOrWhiteSpace(sendResult))
                        {
                            hasSend = true;
                        }
                        else
                        {
                            sb.AppendLine(sendResult);
                            log.Error(sendResult);
                        }
                    }
                    catch (Exception ex)
                    {
                        sb.AppendLine(ex.Message);
                        log.Error(ex);
                    }
                }
            }
            // hasSend becomes true once any single send succeeds, so this line is added only when
            // nothing matched or every send failed. Errors from failed sends stay in the result in
            // both cases.
            if (!hasSend)
            {
                sb.AppendLine($"未有设备：{tcpHead.DST_ID[0]}连接,内容未发送，匹配规则：{tcpHead.Rule}");
            }
            // An empty string means every chosen client accepted the message.
            return sb.ToString();
        } 

        #endregion
    }
}
