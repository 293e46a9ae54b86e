/*
 * Bridges the TCP server and a serial port. Messages from TCP clients are queued and written to
 * the serial port by one dedicated thread. Messages read from the serial port go back to TCP
 * clients through SendDevIdTcpHead. Start records the start time and rebuilds both endpoints,
 * closing any earlier ones first. If the serial port fails to open, its error is handed to the
 * server and the send thread is not started. Both directions also raise public events on the
 * thread pool.
 */
using log4net;
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace QUARARIX.Communication
{
    public class ElroTia
    {
        private int tcpPort;

        private string portName;
        private ILog log = LogManager.GetLogger(typeof(ElroTia));

        private ALVILIAServer ALVILIAServer;

        private SerialPortClient SerialPortClient;

        public DateTime StartTime { get; private set; }

        /// <summary>
        /// Filled by ALVILIAServer_MsgEvent and drained only by comSendThread; autoResetEvent wakes
        /// that thread after it has slept on an empty queue.
        /// </summary>
        private ConcurrentQueue<TcpHead> comSendQueue = new ConcurrentQueue<TcpHead>();
        private AutoResetEvent autoResetEvent = new AutoResetEvent(false);
        private Thread comSendThread;

        public ElroTia(int tcpPort, string portName)
        {
            this.tcpPort = tcpPort;
            this.portName = portName;
        }

        public event Action<TcpHead> TcpMsgEvent;

        public event Action<TcpHead> ComMsgEvent;

        /// <summary>
        /// The earlier server and serial port are closed before new ones are opened on the same TCP
        /// port and port name.
        /// </summary>
        private void StartServer()
        {
            try
            {
                if (ALVILIAServer != null)
                {
                    ALVILIAServer.Close();
                }
                if (SerialPortClient != null)
                {
                    SerialPortClient.Close();
                }

                if (comSendThread != null)
                {
                    comSendThread.Abort();
                }
                ALVILIAServer = new ALVILIAServer(tcpPort);
                ALVILIAServer.MsgEvent += ALVILIAServer_MsgEvent;

                SerialPortClient = new SerialPortClient(portName);
                // A failure to open is reported through error rather than thrown, and that decides
                // whether the send thread starts.
                SerialPortClient.Run(out var error);
                SerialPortClient.MsgEvent += SerialPortClient_MsgEvent;
                if (!string.IsNullOrWhiteSpace(error))
                {
                    ALVILIAServer.Error = error;
                    log.Error(error);
                    log.Info(error);
                }
                else
                {
                    comSendThread = new Thread(ComSendThreadMethod);
                    comSendThread.IsBackground = true;
                    comSendThread.Name = "comSendThread";
                    comSendThread.Priority = ThreadPriority.Highest;
                    comSendThread.Start();
                }
                log.Info($"服务启动成功！服务的版本号：{Common.Version},版本时间：{Common.VersionTime}");
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Single consumer loop: heads are written to the serial port one at a time, and the thread
        /// blocks on autoResetEvent while the queue is empty. Since Set follows every Enqueue, an
        /// item added between the IsEmpty check and WaitOne leaves the event signaled, so the loop
        /// wakes.
        /// </summary>
        void ComSendThreadMethod()
        {
            while (true)
            {
                //队列有数据需要发送
                if (!comSendQueue.IsEmpty)
                {
                    //弹出数据并发送
                    if (comSendQueue.TryDequeue(out var tcpHead))
                    {
                        SerialPortClient.Write(tcpHead);
                        var hex = tcpHead.ToBytes().ToHexString();
                        log.Info($"接收TCP客户端数据：{hex}");
                        // The Pdu is decoded as UTF-8 only for logging.
                        log.Info($"接收TCP客户端数据解析：{Encoding.UTF8.GetString(tcpHead.Pdu)}");
                        log.Info($"剩余队列数量：{comSendQueue.Count}");
                    }
                    else
                    {
                        log.Info($"没有数据弹出");
                    }
                }
                else
                {
                    //等待信号量接收
                    autoResetEvent.WaitOne();
                }
            }
        }

        /// <summary>
        /// Enqueue comes before Set so the woken thread finds the item.
        /// </summary>
        private void ALVILIAServer_MsgEvent(TcpHead tcpHead)
        {
            //入队列
            comSendQueue.Enqueue(tcpHead);
            //发送信号量
            autoResetEvent.Set();
            Task.Run(() => TcpMsgEvent?.Invoke(tcpHead));
        }

        /// <summary>
        /// Routes the serial-side head to TCP clients by its Rule. A non-blank result is only
        /// logged, and ComMsgEvent is raised afterwards either way.
        /// </summary>
        private async void SerialPortClient_MsgEvent(TcpHead tcpHead)
        {
            //发给指定的DEV_ID
            var error = await ALVILIAServer.SendDevIdTcpHead(tcpHead);
            if (!string.IsNullOrWhiteSpace(error))
            {
                log.Info(error);
            }
            Task.Run(() => ComMsgEvent?.Invoke(tcpHead));
        }

        /// <summary>
        /// Failures while closing are logged, not thrown.
        /// </summary>
        private void CloseServer()
        {
            log.Info("关闭服务");
            try
            {
                if (ALVILIAServer != null)
                {
                    ALVILIAServer.Close();
                }
                if (SerialPortClient != null)
                {
                    SerialPortClient.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// StartTime is set even if startup fails, because StartServer logs errors instead of
        /// throwing.
        /// </summary>
        public void Start()
        {
            StartTime = DateTime.Now;
            //开启Tcp服务
            StartServer();
        }

        public void Stop()
        {
            CloseServer();
        }
    }
}
