/*
 * Wraps one accepted TcpClient connection and turns its byte stream into TcpHead frames. Start
 * launches a background thread that appends every read to a persistent byte list and hands it to
 * DoHandle. DoHandle drops bytes until the RJSYNC value, decodes and checks frames through
 * TcpHead, and raises RegisterTypeDataEvent or MsgEvent for each valid one. It also overwrites
 * Service_Index, DST_ID and SRC_ID with the latest frame's header values. Send serializes a
 * TcpHead and writes it under a one-slot semaphore, split into pieces of at most WriteCount bytes.
 * The receive loop's exit, Dispose and outside callers all end in Close, which stops the loop,
 * raises ClientChangedEvent with Disconnected and shuts the socket.
 */
using log4net;
using QUARARIX.Communication.Models;
using QUARARIX.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace QUARARIX.Communication
{
    public class ALVILIAClient : ICommunication, IDisposable
    {
        ILog log = LogManager.GetLogger(typeof(ALVILIAClient));
        private object objlock = new object();
        /// <summary>
        /// A SemaphoreSlim is used rather than a lock statement because Write awaits inside the
        /// critical section; it keeps the chunks of two concurrent Send calls from interleaving on
        /// the stream.
        /// </summary>
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Payloads of this length or longer take the chunked path in Write, one WriteAsync per
        /// piece of at most this size.
        /// </summary>
        public const int WriteCount = 51200;
        /// <summary>
        /// This is both the size of each read buffer and the backlog limit above which DoHandle
        /// discards an unparseable buffer.
        /// </summary>
        public const int ReadCount = 51200;
        private TcpClient tcpClient;
        private Thread thread;
        private CancellationTokenSource tokenSource;

        public bool Connected { get; private set; }
        public string Session { get; private set; }
        /// <summary>
        /// Both IDs stay two zero bytes until the first valid frame, then hold that frame's values;
        /// Close and the receive loop log SRC_ID as hex.
        /// </summary>
        public byte[] DST_ID { get; private set; } = new byte[2];
        public byte[] SRC_ID { get; private set; } = new byte[2];
        public byte Service_Index { get; set; }

        public IPAddress RemoteIP { get; }
        public int Port { get; }

        public event Action<string> ErrorEvent;

        public event Action<ALVILIAClient, ClientState> ClientChangedEvent;

        public event Action<ALVILIAClient, RegisterTypeData> RegisterTypeDataEvent;
        public event Action<TcpHead> MsgEvent;

        /// <summary>
        /// The receive thread reads this flag and Close writes it, so volatile makes the write
        /// visible to the loop.
        /// </summary>
        private volatile bool stop = false;

        public ALVILIAClient(TcpClient tcpClient)
        {
            //获取连接方IP

            RemoteIP = (tcpClient.Client.RemoteEndPoint as IPEndPoint)?.Address;
            // The remote endpoint text serves as the session label in log lines and is passed to
            // CreateReceiveHead for its error messages.
            Session = tcpClient.Client.RemoteEndPoint.ToString();
            this.tcpClient = tcpClient;
            Connected = tcpClient.Connected;

            // The token source is created here rather than in Start, so Close can cancel it even
            // if Start was never called.
            tokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Subscribe the events before calling Start, because frames are raised on the receive
        /// thread as soon as they arrive.
        /// </summary>
        public void Start()
        {
            //开启接收数据线程
            thread = new Thread(ReceiveData);
            // As a background thread, the receiver does not keep the process alive on shutdown.
            thread.IsBackground = true;
            thread.Name = tcpClient.Client.RemoteEndPoint.ToString();
            thread.Start();
        }

        /// <summary>
        /// Consumes complete frames from the front of receive, one per call, and recurses on what
        /// remains. It returns true when the first frame found after resync was valid. Bytes that
        /// may still belong to a partial frame stay in the list for the next read.
        /// </summary>
        bool DoHandle(List<byte> receive, out bool needClose)
        {
            needClose = false;
            // Resync: leading bytes are dropped one by one until RJSYNC is at index 0. For
            // example, three stray bytes followed by a frame lose just those three bytes.
            while (receive.Count > 0)
            {
                if (receive[0] == TcpHead.RJSYNC)
                {
                    break;
                }
                else
                {
                    receive.RemoveAt(0);
                }
            }

            if (receive.Count == 0)
            {
                log.Info("未找到固定包头，丢弃并继续接收");
                // Every buffered byte was junk and has been removed, so there is nothing to keep
                // until the next read.
                return false;
            }

            // ReceiveTrans yields the frame bytes, and tcpHeadLength tells how many buffered bytes
            // that frame spans. When the decoded frame is shorter than HeadByteCount and spans the
            // whole buffer, the frame is treated as still arriving. Its bytes are then kept unless
            // the backlog exceeds ReadCount.
            var data = TcpHead.ReceiveTrans(receive.ToArray(), out var tcpHeadLength);
            //最小包长度
            if (data.Length < TcpHead.HeadByteCount && tcpHeadLength == receive.Count)
            {
                //避免解析不到包头，需要清除receive
                if (receive.Count > ReadCount)
                {
                    log.Info("大于最大接收内容，清空当前接收");
                    receive.Clear();
                }
                return false;
            }

            var datacheck = TcpHead.CreateReceiveHead(data, out var tcpHead, out var error, Session);
            if (datacheck != DataCheckType.Success)
            {
                log.Error(error);
                // The frame is dropped if the checksum failed, or if more bytes follow it (so it
                // cannot still be arriving); parsing then resumes right after it.
                if (datacheck == DataCheckType.FcsError || tcpHeadLength < receive.Count)
                {
                    //校验错误，或后面已是下一帧（本帧不完整），丢弃该帧并继续解析后面的数据
                    receive.RemoveRange(0, tcpHeadLength);
                    return DoHandle(receive, out needClose);
                }
                // Otherwise the failure may be an unfinished tail frame, so it is kept; clearing
                // only past ReadCount bounds how far the list can grow.
                if (receive.Count > ReadCount)
                {
                    log.Info("大于最大接收内容，清空当前接收");
                    receive.Clear();
                }
                return false;
            }

            // The header fields are copied before the events fire, so handlers can read the
            // sender's IDs from this client.
            Service_Index = tcpHead.Service_Index;
            DST_ID = tcpHead.DST_ID;
            SRC_ID = tcpHead.SRC_ID;

            // Data type 1 becomes RegisterTypeData and is raised with this client. Every other
            // type, including unknown ones, goes to MsgEvent, and unknown types are also logged.
            // Handlers run synchronously on the receive thread, so a slow handler delays the next
            // read.
            switch (tcpHead.GetDataType())
            {
                case 1:
                    var registerTypeData = tcpHead.ToRegisterTypeData();
                    RegisterTypeDataEvent?.Invoke(this, registerTypeData);
                    break;
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                    MsgEvent?.Invoke(tcpHead);
                    break;
                default:
                    MsgEvent?.Invoke(tcpHead);
                    log.Error($"未解析的类型:{tcpHead.GetDataType()}");
                    break;
            }

            // If bytes remain after this frame, it is removed and the rest is parsed recursively.
            // The recursion's result is ignored because this call already handled one frame.
            if (tcpHeadLength < receive.Count)
            {
                //解析完，移除
                receive.RemoveRange(0, tcpHeadLength);
                DoHandle(receive, out needClose);
            }
            else
            {
                //清除已解析数据
                receive.Clear();
            }
            return true;
        }

        private async void ReceiveData(object obj)
        {
            // The list lives across reads, so a frame split over several reads is reassembled
            // before DoHandle sees it.
            List<byte> receiveBytes = new List<byte>();
            while (!stop)
            {
                try
                {
                    //获取读取数据
                    byte[] receiveBys = new byte[ReadCount];
                    var receiveCount = await tcpClient.GetStream().ReadAsync(receiveBys, 0, receiveBys.Length, tokenSource.Token);
                    if (receiveCount > 0)
                    {
                        byte[] data = new byte[receiveCount];
                        // Only the bytes actually received are copied, so stale buffer contents
                        // never reach the frame list.
                        Array.Copy(receiveBys, 0, data, 0, receiveCount);
                        //数据存储到集合中
                        receiveBytes.AddRange(data);
                        //解析数据
                        DoHandle(receiveBytes, out var needClose);
                        //需要关闭，则跳出循环
                        if (needClose)
                        {
                            break;
                        }
                    }
                    else
                    {
                        //接收到空数据（远端已关闭连接）跳出循环
                        break;
                    }
                }
                catch (IOException)
                {
                    // Socket failures that surface as IOException end the loop quietly, without
                    // logging or ErrorEvent.
                    break;
                }
                catch (InvalidOperationException ex)
                {
                    // The session and product hex make this line traceable to one connection.
                    log.Error("IP：" + Session + "，产品：" + SRC_ID.ToHexString() + ",断开了InvalidOperationException," + ex.Message);
                    break;
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                    // Unexpected exceptions are also forwarded to ErrorEvent subscribers before
                    // the loop ends.
                    OnError(ex.Message);
                    break;
                }
            }
            // Every exit from the loop, including a remote close, ends here, so subscribers get
            // ClientChangedEvent Disconnected.
            Close();
        }

        /// <summary>
        /// Returns null on success, or an error message when the connection is down or the write
        /// throws.
        /// </summary>
        private async Task<string> Write(byte[] data)
        {
            await writeLock.WaitAsync();
            try
            {
                if (tcpClient == null || !tcpClient.Connected)
                {
                    return "连接已断开,发送失败!";
                }
                // For example, 120000 bytes go out as 51200, 51200 and 17600. A payload of exactly
                // 51200 takes the loop and is sent as one piece.
                var length = data.Length;
                //小于最大发送字节
                if (length < WriteCount)
                {
                    await tcpClient.GetStream().WriteAsync(data, 0, data.Length);
                }
                else
                {
                    int alreadWrite = 0;
                    byte[] newtemp = null;
                    while (alreadWrite < length)
                    {
                        if (alreadWrite + WriteCount <= length)
                        {
                            newtemp = new byte[WriteCount];
                            Array.Copy(data, alreadWrite, newtemp, 0, newtemp.Length);
                        }
                        else
                        {
                            newtemp = new byte[length - alreadWrite];
                            Array.Copy(data, alreadWrite, newtemp, 0, newtemp.Length);
                        }
                        //累计写入个数
                        alreadWrite += newtemp.Length;
                        await tcpClient.GetStream().WriteAsync(newtemp, 0, newtemp.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return ex.Message;
            }
            finally
            {
                writeLock.Release();
            }
            return null;
        }

        /// <summary>
        /// Connected is cleared here, so the disconnect is logged only on the first call, but
        /// ClientChangedEvent is raised on every call. Exceptions from the shutdown steps are
        /// logged and not rethrown.
        /// </summary>
        public void Close()
        {
            try
            {
                stop = true;
                tokenSource.Cancel();
                if (Connected)
                {
                    log.Info("连接已断开:" + Session + ",产品：" + SRC_ID.ToHexString());
                }
                Connected = false;
                ClientChangedEvent?.Invoke(this, ClientState.Disconnected);

                if (thread != null)
                {
                    thread.Abort();
                }
                if (tcpClient != null)
                {
                    tcpClient.Client?.Shutdown(SocketShutdown.Both);
                    tcpClient.Client?.Close();
                    tcpClient?.Close();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        public void OnError(string info)
        {
            ErrorEvent?.Invoke(info);
        }

        /// <summary>
        /// Returns whatever Write returns: null when the frame was written, otherwise the error
        /// text.
        /// </summary>
        public async Task<string/*error*/> Send(TcpHead tcpHead)
        {
            var data = tcpHead.ToBytes();
            return await Write(data);
        }

        public void Dispose()
        {
            Close();
        }
    }
}
