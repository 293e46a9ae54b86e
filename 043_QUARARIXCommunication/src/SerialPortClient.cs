/*
 * Reads and writes TcpHead frames over a serial port, using the same framing rules as the TCP
 * client. Run opens the port with settings read from configSettings and starts a background
 * thread. That thread polls BytesToRead, appends each read to a persistent byte list and parses it
 * with DoHandle. Each valid frame is raised through MsgEvent on a thread-pool task. Write sends
 * serialized frames under a lock, split into pieces of at most WriteCount bytes. When the polling
 * loop ends or Close is called, the stop flag is set, the port is closed and the thread is
 * aborted.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace QUARARIX.Communication
{
    public class SerialPortClient
    {
        /// <summary>
        /// 1024 * 50 is 51200, the same as ReadCount; payloads of this size or more are written in
        /// pieces.
        /// </summary>
        public const int WriteCount = 1024 * 50;
        public const int ReadCount = 51200;

        private readonly ILog log = LogManager.GetLogger(typeof(SerialPortClient));

        private Thread thread;

        private SerialPort serialPort;

        private bool stop;

        private string portName;

        public event Action<string> ErrorEvent;

        public event Action<TcpHead> MsgEvent;

        /// <summary>
        /// This lock makes concurrent Write calls send their chunks one caller at a time.
        /// </summary>
        private object lockobj = new object();

        /// <summary>
        /// Open reads its port settings from this dictionary by key and falls back to the given
        /// defaults when a key is absent.
        /// </summary>
        private Dictionary<string, string> configSettings = new Dictionary<string, string>();
        public SerialPortClient(string portName)
        {
            this.portName = portName;
        }

        /// <summary>
        /// This follows the same resync, check and recursion rules as the TCP client's DoHandle. It
        /// differs in that no header fields are stored and events are raised off the receive
        /// thread.
        /// </summary>
        private bool DoHandle(List<byte> receive, out bool needClose)
        {
            needClose = false;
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
                return false;
            }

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

            // The log label is built from a fixed prefix plus portName, so checksum errors name
            // the port they came from.
            var datacheck = TcpHead.CreateReceiveHead(data, out var tcpHead, out var error, "串口" + portName);
            if (datacheck != DataCheckType.Success)
            {
                log.Error(error);
                // The frame is dropped on a checksum failure, or when more bytes follow it;
                // otherwise it may be an unfinished frame and is kept.
                if (datacheck == DataCheckType.FcsError || tcpHeadLength < receive.Count)
                {
                    //校验错误，或后面已是下一帧（本帧不完整），丢弃该帧并继续解析后面的数据
                    receive.RemoveRange(0, tcpHeadLength);
                    return DoHandle(receive, out needClose);
                }
                // The unfinished frame is discarded only after the backlog passes ReadCount.
                if (receive.Count > ReadCount)
                {
                    log.Info("大于最大接收内容，清空当前接收");
                    receive.Clear();
                }
                return false;
            }

            // Handlers run on thread-pool tasks, so the polling loop is not blocked; the cost is
            // that two frames from one buffer may reach handlers in either order.
            Task.Run(() => MsgEvent?.Invoke(tcpHead));
            // Any remaining bytes are parsed recursively after this frame is removed; otherwise
            // the list is emptied.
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

        private void ReceiveData(object obj)
        {
            List<byte> receiveBytes = new List<byte>();
            // A single buffer is reused for every read and zeroed before each one.
            var receiveBys = new byte[ReadCount];
            while (!stop)
            {
                try
                {
                    // When nothing is pending the loop sleeps 1 ms rather than spinning.
                    if (serialPort.BytesToRead > 0 && serialPort.IsOpen)
                    {
                        //获取读取数据
                        Array.Clear(receiveBys, 0, ReadCount);
                        //当接收数据超过50时，需要多次读取，解析会出现错误
                        var receiveCount = serialPort.Read(receiveBys, 0, receiveBys.Length);
                        // A read that returns zero ends the loop, which then closes the client.
                        if (receiveCount > 0)
                        {
                            byte[] data = new byte[receiveCount];
                            Array.Copy(receiveBys, 0, data, 0, receiveCount);
                            //数据存储到集合中
                            receiveBytes.AddRange(data);
                            //解析数据
                            DoHandle(receiveBytes, out var needClose);
                        }
                        else
                        {
                            //接收到空数据跳出循环
                            break;
                        }
                    }
                    else
                    {
                        Thread.Sleep(1);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as the port disappearing, is logged, sent to ErrorEvent,
                    // and ends the loop.
                    log.Error(ex);
                    OnError(ex.Message);
                    break;
                }
            }
            Close();
        }


        /// <summary>
        /// Returns null on success or the exception message. The split works as in the TCP client:
        /// 120000 bytes go out as 51200, 51200 and 17600.
        /// </summary>
        public string Write(byte[] data)
        {
            try
            {
                lock (lockobj)
                {
                    //小于最大发送字节
                    var length = data.Length;
                    if (length < WriteCount)
                    {
                        serialPort.Write(data, 0, data.Length);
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
                            serialPort.Write(newtemp, 0, newtemp.Length);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return ex.Message;
            }
            return null;
        }

        public string Write(TcpHead tcpHead)
        {
            return Write(tcpHead.ToBytes());
        }

        /// <summary>
        /// Resetting stop first lets a client that was closed be run again. It returns false with
        /// error set when the port cannot be opened.
        /// </summary>
        public bool Run(out string error)
        {
            stop = false;
            try
            {
                serialPort = Open(out error);
                if (serialPort == null)
                {
                    log.Error(error);
                    return false;
                }
                //开启接收数据线程
                thread = new Thread(ReceiveData);
                thread.IsBackground = true;
                // The thread is named after the port, so it can be told apart from other port
                // threads.
                thread.Name = portName;
                thread.Start();
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                log.Error(ex);
                OnError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Each setting is applied only when its key is present. 115200 is passed as the fallback
        /// baud rate. Any parse or open failure is caught, so the method returns null and error
        /// holds the message.
        /// </summary>
        private SerialPort Open(out string error)
        {
            try
            {
                error = string.Empty;
                SerialPort serialPort = new SerialPort();
                serialPort.PortName = portName;
                serialPort.BaudRate = configSettings.GetValue("BaudRate", 115200);
                var str = configSettings.GetValue("Parity", "");
                if (!string.IsNullOrEmpty(str))
                {
                    // Enum.Parse expects a Parity member name here and throws on anything else,
                    // which ends up in the catch below.
                    serialPort.Parity = (Parity)Enum.Parse(typeof(Parity), str);
                }
                str = configSettings.GetValue<string>("StopBits", "");
                if (!string.IsNullOrEmpty(str))
                {
                    switch (str)
                    {
                        // The numeric forms "0", "1", "1.5" and "2" are mapped directly; any other
                        // text is parsed as a StopBits member name such as OnePointFive.
                        case "0": serialPort.StopBits = StopBits.None; break;
                        case "1": serialPort.StopBits = StopBits.One; break;
                        case "1.5": serialPort.StopBits = StopBits.OnePointFive; break;
                        case "2": serialPort.StopBits = StopBits.Two; break;
                        default:
                            serialPort.StopBits = (StopBits)Enum.Parse(typeof(StopBits), str); break;
                    }
                }

                str = configSettings.GetValue<string>("DtrEnable", null);
                if (str != null)
                {
                    // "true" in any letter case or "1" enables DTR, and any other present value
                    // disables it; RtsEnable below follows the same rule.
                    serialPort.DtrEnable = str.ToLower() == "true" || str == "1";
                }
                str = configSettings.GetValue<string>("RtsEnable", null);
                if (str != null)
                {
                    serialPort.RtsEnable = str.ToLower() == "true" || str == "1";
                }
                str = configSettings.GetValue<string>("Handshake", null);
                if (str != null)
                {
                    serialPort.Handshake = (Handshake)Enum.Parse(typeof(Handshake), str);
                }
                // Opening can throw, for example when the port is missing or already in use; the
                // catch turns that into a null result.
                serialPort.Open();
                return serialPort;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                log.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// The stop flag is set first so the polling loop exits. The receive loop also calls Close
        /// when it ends, and exceptions here are only logged.
        /// </summary>
        public void Close()
        {
            try
            {
                stop = true;
                if (serialPort != null)
                {
                    serialPort.Close();
                }
                if (thread != null)
                {
                    thread.Abort();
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
    }
}
