using log4net;
using MateLuncher.Communication.Models;
using MateLuncher.Data;
using QUARARIX.Communication;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MateLuncher.Communication
{
    /// <summary>
    /// TCP客户端，连接本机QUARARIX服务（TcpHead协议）。
    /// 连接后先发注册报文，收到注册回复（带Service_Index）后才算已连接。
    /// </summary>
    public class ALVILIAClient : IDisposable
    {
        #region 公共属性

        public IPAddress IP { get; }
        public int Port { get; }
        public DevServiceId SRC_ID { get; }
        public DevServiceId DST_ID { get; }
        public byte Service_Index { get; private set; }

        /// <summary>
        /// 已注册，可以发送
        /// </summary>
        public bool Connected { get; private set; }

        #endregion 公共属性

        #region 私有字段

        public const int ReadCount = 1024 * 10;

        private ILog log = LogManager.GetLogger(typeof(ALVILIAClient));

        private object objlock = new object();
        private TcpClient tcpClient;
        private Thread thread;
        private volatile bool stop;

        //断开后是否自动重连（直到Close）
        private readonly bool autoReconnect;

        #endregion 私有字段

        #region 构造函数

        public ALVILIAClient(IPAddress ip, int port, DevServiceId src_id, DevServiceId dst_id, bool autoReconnect)
        {
            IP = ip;
            Port = port;
            SRC_ID = src_id;
            DST_ID = dst_id;
            this.autoReconnect = autoReconnect;
        }

        #endregion 构造函数

        #region 事件

        public event Action<ClientState> ClientStateChangedEvent;

        public event Action<ALVILIAClient, JsonTypeData> JsonTypeDataEvent;

        #endregion 事件

        #region 公共方法

        /// <summary>
        /// 连接并注册，返回是否连上；接收在后台线程
        /// </summary>
        public bool RunAsync()
        {
            stop = false;
            ClientStateChangedEvent?.Invoke(ClientState.Start);
            try
            {
                TcpClient client = new TcpClient();
                client.Connect(IP, Port);
                tcpClient = client;
                thread = new Thread(ReceiveData) { IsBackground = true, Name = "ALVILIAClient" };
                thread.Start(client);
                TcpHead head = TcpHead.CreateSendHead(SRC_ID, DST_ID, new byte[] { 0x01, 0x00 }, new byte[] { 1 });
                return Write(head.ToBytes()) == null;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                OnDisconnected();
                return false;
            }
        }

        public async Task<string> SendJson(byte flag, DevServiceId dst_id, string json, int level = 0, int rule = 0)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            TcpHead head = TcpHead.CreateSendHead(SRC_ID, dst_id, new byte[] { 0x02, 0x00 }, bytes, flag, Service_Index, (byte)level, (byte)rule);
            byte[] bys = head.ToBytes();
            return await Task.Run(() => Write(bys));
        }

        /// <summary>
        /// 关闭连接，不再重连
        /// </summary>
        public void Close()
        {
            stop = true;
            Connected = false;
            try
            {
                tcpClient?.Close();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            ClientStateChangedEvent?.Invoke(ClientState.Stop);
        }

        public void Dispose()
        {
            Close();
        }

        #endregion 公共方法

        #region 发送接收

        private string Write(byte[] data)
        {
            try
            {
                lock (objlock)
                {
                    if (tcpClient == null || !tcpClient.Connected)
                    {
                        return "连接已断开,发送失败!";
                    }
                    tcpClient.GetStream().Write(data, 0, data.Length);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return ex.Message;
            }
            return null;
        }

        private void ReceiveData(object obj)
        {
            TcpClient client = (TcpClient)obj;
            List<byte> receive = new List<byte>();
            byte[] receiveBytes = new byte[ReadCount];
            try
            {
                while (!stop)
                {
                    int receiveCount = client.GetStream().Read(receiveBytes, 0, receiveBytes.Length);
                    if (receiveCount <= 0)
                    {
                        //远端已关闭连接
                        break;
                    }
                    byte[] bys = new byte[receiveCount];
                    Array.Copy(receiveBytes, 0, bys, 0, receiveCount);
                    receive.AddRange(bys);
                    DoHandle(receive);
                }
            }
            catch (Exception ex)
            {
                if (!stop)
                {
                    log.Error(ex);
                }
            }
            if (!stop && client == tcpClient)
            {
                OnDisconnected();
            }
        }

        /// <summary>
        /// 数据处理
        /// </summary>
        private void DoHandle(List<byte> receive)
        {
            while (receive.Count > 0 && receive[0] != TcpHead.RJSYNC)
            {
                receive.RemoveAt(0);
            }
            if (receive.Count == 0)
            {
                return;
            }

            var bys = TcpHead.ReceiveTrans(receive.ToArray(), out int next);
            if (bys.Length < TcpHead.HeadByteCount)
            {
                if (next < receive.Count)
                {
                    //后面已是下一帧（本帧不完整），丢弃该帧并继续解析后面的数据
                    receive.RemoveRange(0, next);
                    DoHandle(receive);
                }
                else if (receive.Count > ReadCount)
                {
                    log.Info($"大于最大接收内容，清空当前接收");
                    receive.Clear();
                }
                return;
            }

            var checkResult = TcpHead.CreateReceiveHead(bys, out TcpHead head, out string error, IP.ToString());
            if (checkResult != DataCheckType.Success)
            {
                log.Error(error);
                if (checkResult == DataCheckType.FcsError || next < receive.Count)
                {
                    //校验错误，或后面已是下一帧（本帧不完整），丢弃该帧并继续解析后面的数据
                    receive.RemoveRange(0, next);
                    DoHandle(receive);
                }
                else if (receive.Count > ReadCount)
                {
                    log.Info($"大于最大接收内容，清空当前接收");
                    receive.Clear();
                }
                return;
            }

            switch (head.GetDataType())
            {
                case 0x0001:
                    //注册回复，记下服务分配的Service_Index
                    Service_Index = head.Service_Index;
                    Connected = true;
                    ClientStateChangedEvent?.Invoke(ClientState.Connected);
                    break;

                case 0x0002:
                    JsonTypeData data = head.ToJsonTypeData(out string jsonError);
                    if (data == null)
                    {
                        log.Error(jsonError);
                    }
                    else
                    {
                        JsonTypeDataEvent?.Invoke(this, data);
                    }
                    break;

                default:
                    log.Info($"未识别的报文类型：{head.MType.ToHexString(",")}");
                    break;
            }
            receive.RemoveRange(0, next);
            DoHandle(receive);
        }

        private void OnDisconnected()
        {
            Connected = false;
            tcpClient?.Close();
            ClientStateChangedEvent?.Invoke(ClientState.Disconnected);
            if (autoReconnect && !stop)
            {
                Task.Delay(3000).ContinueWith(t =>
                {
                    if (!stop)
                    {
                        RunAsync();
                    }
                });
            }
        }

        #endregion 发送接收
    }
}
