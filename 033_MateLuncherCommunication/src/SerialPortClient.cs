/*
 * Opens a serial port, reads its bytes on a background thread into a growing buffer, and cuts that
 * buffer into frames that start with TcpHead.RJSYNC. Each valid frame raises the register or JSON
 * event. Receiving a frame also updates DST_ID and Service_Index, and SendJson and SendRegister
 * use both values, so replies go back to the most recent sender. Run must be called before any
 * send, because it is Run that creates SerialPort. Close, or any exit from the read loop, closes
 * the port.
 */
using log4net;
using MateLuncher.Communication.Models;
using MateLuncher.Data;
using Newtonsoft.Json;
using QUARARIX.Communication;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;

namespace MateLuncher.Communication
{
    /// <summary>
    /// Holds one port, one reader thread and the addressing state that receiving and sending share.
    /// </summary>
    public class SerialPortClient
    {
        #region 公共属性

        public DevServiceId SRC_ID { get; } = DevServiceId.SCH;
        /// <summary>
        /// Replaced by the SRC_ID of each valid received frame, so outgoing frames are addressed to
        /// whoever sent last.
        /// </summary>
        public DevServiceId DST_ID { get; private set; } = DevServiceId.Screen;

        public SerialPort SerialPort { get; set; }
        public bool Stop { get; set; }
        /// <summary>
        /// Copied from each valid received frame and echoed back in every frame sent afterwards.
        /// </summary>
        public byte Service_Index { get; set; }

        public string PortName { get; }

        #endregion 公共属性

        #region 私有字段

        /// <summary>
        /// Writes of 10240 bytes or more are sent in chunks of this size. ReadCount is both the
        /// read buffer size and the limit on unparsed buffered bytes.
        /// </summary>
        public const int WriteCount = 1024 * 10;
        public const int ReadCount = 1024 * 10;

        //定义读写线程
        private Thread thread = null;

        private ILog log = log4net.LogManager.GetLogger(typeof(SerialPortClient));

        //定义局部锁变量
        private object objlock = new object();

        /// <summary>
        /// Read by Open. Any key that is absent falls back to the default passed to GetValue.
        /// </summary>
        private Dictionary<string, string> configSettings = new Dictionary<string, string>();

        #endregion 私有字段

        #region 构造函数

        /// <summary>
        /// Only stores the arguments. The port is not opened until Run is called.
        /// </summary>
        public SerialPortClient(string portName, DevServiceId src_id, DevServiceId dst_id)
        {
            SRC_ID = src_id;
            DST_ID = dst_id;
            PortName = portName;
        }

        #endregion 构造函数

        #region 发送接收

        /// <summary>
        /// 数据处理
        /// </summary>
        /// <param name="receive"></param>
        /// <param name="needClose"></param>
        private bool DoHandle(List<byte> receive, out bool needClose)
        {
            needClose = false;
            // Discards leading bytes up to the first sync byte. For example, [0x00, 0x11, SYNC,
            // ...] loses its first two bytes.
            while (receive.Count > 0)
            {
                if (receive[0] != TcpHead.RJSYNC)
                {
                    receive.RemoveAt(0);
                }
                else
                {
                    break;
                }
            }
            // Every byte was discarded, so the buffer is now empty and there is nothing to parse
            // yet.
            if (receive.Count == 0)
            {
                log.Info($"未找到固定包头，丢弃并继续接收");
                return false;
            }

            //开始解析接收到的数据
            var bys = TcpHead.ReceiveTrans(receive.ToArray(), out int next);
            if (bys.Length < TcpHead.HeadByteCount)
            {
                if (next < receive.Count)
                {
                    //后面已是下一帧（本帧不完整），丢弃该帧并继续解析后面的数据
                    receive.RemoveRange(0, next);
                    return DoHandle(receive, out needClose);
                }
                // A frame at the end of the buffer stays buffered and waits for more bytes, unless
                // the buffer has grown past ReadCount. Then it is cleared so it cannot grow
                // without limit.
                if (receive.Count > ReadCount)
                {
                    log.Info($"大于最大接收内容，清空当前接收");
                    receive.Clear();
                }
                return false;
            }

            TcpHead head;
            var checkResult = TcpHead.CreateReceiveHead(bys, out head, out string error);
            if (checkResult != DataCheckType.Success)
            {
                log.Error(error);
                // A checksum failure, or any failure with bytes still after the frame, drops only
                // this frame and retries on the rest. Other failures at the buffer's end wait for
                // more data.
                if (checkResult == DataCheckType.FcsError || next < receive.Count)
                {
                    //校验错误，或后面已是下一帧（本帧不完整），丢弃该帧并继续解析后面的数据
                    receive.RemoveRange(0, next);
                    return DoHandle(receive, out needClose);
                }
                if (receive.Count > ReadCount)
                {
                    log.Info($"大于最大接收内容，清空当前接收");
                    receive.Clear();
                }
                return false;
            }

            // Reply addressing is updated before the handlers run, so a handler that sends a reply
            // targets this frame's sender.
            Service_Index = head.Service_Index;
            DST_ID = head.SRC_ID;
            // Type 0x0001 is a register frame and 0x0002 is a JSON frame. Other types are logged
            // and dropped.
            switch (head.GetDataType())
            {
                case 0x0001:
                    RegisterTypeData registerData = head.ToRegisterTypeData();
                    RegisterTypeDataEvent?.Invoke(this, registerData);
                    break;

                case 0x0002:
                    JsonTypeData jsonData = head.ToJsonTypeData(out string jsonError);
                    if (jsonData == null)
                    {
                        log.Error(jsonError);
                    }
                    else
                    {
                        JsonTypeDataEvent?.Invoke(this, jsonData);
                    }
                    break;

                default:
                    log.Info($"未识别的报文类型：{head.MType.ToHexString(",")}");
                    break;
            }
            // Handles any remaining frames recursively and ignores their result. The returned true
            // reports only that this first frame was handled.
            if (next < receive.Count)
            {
                receive.RemoveRange(0, next);
                DoHandle(receive, out needClose);
            }
            else
            {
                receive.Clear();
            }
            return true;
        }

        //接收数据
        private void ReceiveData(object obj)
        {
            // The buffer outlives each individual read, so a frame split across several reads is
            // rebuilt here before parsing.
            List<byte> receive = new List<byte>();
            while (Stop == false)
            {
                try
                {
                    // Polls the port every 100 ms while no bytes are waiting.
                    if (SerialPort.BytesToRead > 0 && SerialPort.IsOpen)
                    {
                        byte[] receiveBytes = new byte[ReadCount];
                        int receiveCount = SerialPort.Read(receiveBytes, 0, receiveBytes.Length);
                        if (receiveCount > 0)
                        {
                            byte[] bys = new byte[receiveCount];
                            Array.Copy(receiveBytes, 0, bys, 0, receiveCount);
                            receive.AddRange(bys);
                            DoHandle(receive, out bool needClose);

                            if (needClose)
                            {
                                break;
                            }
                        }
                        else
                        {
                            // A read that returns zero bytes ends the loop and closes the port.
                            break;
                        }
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is logged, passed to ErrorEvent subscribers, and ends reading.
                    log.Error(ex);
                    OnError(ex.Message);
                    break;
                }
            }
            // Every exit from the loop closes the port.
            Close();
        }

        //发送数据
        private string Write(byte[] data)
        {
            try
            {
                int len = data.Length;
                // Example: 25000 bytes are written as 10240, then 10240, then 4520. Returns null
                // on success, or the exception message on failure.
                if (len < WriteCount)
                {
                    SerialPort.Write(data, 0, data.Length);
                }
                else
                {
                    int index = 0;
                    byte[] bys = null;
                    while (index < len)
                    {
                        if (index + WriteCount <= len)
                        {
                            bys = new byte[WriteCount];
                            Array.Copy(data, index, bys, 0, bys.Length);
                        }
                        else
                        {
                            bys = new byte[len - index];
                            Array.Copy(data, index, bys, 0, bys.Length);
                        }
                        index += bys.Length;
                        SerialPort.Write(bys, 0, bys.Length);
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

        #endregion 发送接收

        #region 事件

        public event Action<string> ErrorEvent;

        public event Action<SerialPortClient, RegisterTypeData> RegisterTypeDataEvent;

        public event Action<SerialPortClient, JsonTypeData> JsonTypeDataEvent;

        #endregion 事件

        #region 公共方法
        /// <summary>
        /// 启动
        /// </summary>
        public bool Run(out string error)
        {
            // Cleared so the new reader loop runs even after an earlier Close.
            Stop = false;
            try
            {
                SerialPort = Open(out error);
                if (SerialPort == null)
                {
                    return false;
                }
                // A background thread does not keep the process alive. The thread is named after
                // the port.
                thread = new Thread(ReceiveData) { IsBackground = true, Name = PortName };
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

        private SerialPort Open(out string error)
        {
            try
            {
                error = string.Empty;
                SerialPort port = new SerialPort();
                port.PortName = PortName;

                // Uses 115200 baud when no BaudRate entry exists.
                port.BaudRate = configSettings.GetValue("BaudRate", 115200);

                string settingChild = configSettings.GetValue("Parity", "");
                if (!string.IsNullOrEmpty(settingChild))
                {
                    // Parity must be given as an enum name or number. An unknown value makes
                    // Enum.Parse throw, so Open returns null with the message.
                    port.Parity = (Parity)Enum.Parse(typeof(Parity), settingChild);
                }
                settingChild = configSettings.GetValue("StopBits", "");
                if (!string.IsNullOrEmpty(settingChild))
                {
                    // Accepts "0", "1", "1.5" and "2". Any other text is parsed as a StopBits name
                    // or number.
                    switch (settingChild)
                    {
                        case "0":
                            port.StopBits = StopBits.None;
                            break;

                        case "1":
                            port.StopBits = StopBits.One;
                            break;

                        case "1.5":
                            port.StopBits = StopBits.OnePointFive;
                            break;

                        case "2":
                            port.StopBits = StopBits.Two;
                            break;

                        default:
                            port.StopBits = (StopBits)Enum.Parse(typeof(StopBits), settingChild);
                            break;
                    }
                }

                settingChild = configSettings.GetValue<string>("DtrEnable", null);
                if (settingChild != null)
                {
                    // Set to true for "true" in any letter case or for "1". Any other text sets it
                    // to false.
                    port.DtrEnable = settingChild.ToLower() == "true" || settingChild == "1";
                }
                settingChild = configSettings.GetValue<string>("RtsEnable", null);
                if (settingChild != null)
                {
                    port.RtsEnable = settingChild.ToLower() == "true" || settingChild == "1";
                }
                settingChild = configSettings.GetValue<string>("Handshake", null);
                if (settingChild != null)
                {
                    port.Handshake = (Handshake)Enum.Parse(typeof(Handshake), settingChild);
                }
                // Any failure in the settings above or in opening the port is caught below. The
                // caller then gets null plus the error text.
                port.Open();

                return port;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// 关闭监听
        /// </summary>
        public void Close()
        {
            try
            {
                // Stop is set first so the reader loop exits instead of reading from a closed
                // port.
                Stop = true;
                SerialPort.Close();
                thread?.Abort();
            }
            catch (Exception ex)
            {
                // Failures while closing are logged only and never reach the caller.
                log.Error(ex);
            }
        }

        #endregion 公共方法

        #region 私有方法

        /// <summary>
        /// 异常事件触发
        /// </summary>
        /// <param name="info"></param>
        public void OnError(string info)
        {
            ErrorEvent?.Invoke(info);
        }

        public string SendJson(byte flag, string json)
        {
            // The JSON text is UTF-8 encoded and sent with type bytes {0x02, 0x00}, matching the
            // 0x0002 case in DoHandle. Returns Write's result: null or an error message.
            byte[] bytes = Encoding.UTF8.GetBytes(json);
            TcpHead head = TcpHead.CreateSendHead(SRC_ID, DST_ID, new byte[] { 0x02, 0x00 }, bytes, flag, Service_Index);
            byte[] bys = head.ToBytes();
            return Write(bys);
        }

        public string SendRegister(byte encrypt = 0)
        {
            // Sends a one-byte payload of 1 with type bytes {0x01, 0x00}. The encrypt argument
            // goes into the same header slot that SendJson uses for flag.
            TcpHead head = TcpHead.CreateSendHead(SRC_ID, DST_ID, new byte[] { 0x01, 0x00 }, new byte[] { 1 }, encrypt, Service_Index);
            byte[] bys = head.ToBytes();
            return Write(bys);
        }

        #endregion 私有方法

        #region IDisposable

        public void Dispose()
        {
            // Does the same as Close.
            Close();
        }

        #endregion IDisposable
    }

    public static class Extend
    {
        /// <summary>
        /// Converts the stored string with Convert.ChangeType, so "9600" read as int gives 9600.
        /// Text that cannot be converted throws; only a missing key returns defaultValue.
        /// </summary>
        public static T GetValue<T>(this Dictionary<string, string> @this, string key, T defaultValue = default(T))
        {
            if (@this.ContainsKey(key))
            {
                return (T)Convert.ChangeType(@this[key], typeof(T));
            }
            return defaultValue;
        }
    }
}
