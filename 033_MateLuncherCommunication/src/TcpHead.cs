/*
 * Builds and parses frames made of a 16-byte header followed by a payload. On the send side,
 * CreateSendHead fills the fields and ToBytes optionally encrypts the payload, sets the total
 * length, reverses the byte order of MType and MLen, computes an XOR check byte, lays out the
 * bytes and escapes them with SendTrans. On the receive side, ReceiveTrans undoes the escaping up
 * to the next sync byte, and CreateReceiveHead reads the header and checks both the length and the
 * XOR. The ToXxxTypeData methods then interpret Pdu according to the message type.
 */
using MateLuncher.Communication.Models;
using MateLuncher.Data;
using Newtonsoft.Json;
using QUARARIX.Communication;
using System;
using System.Collections.Generic;
using System.Text;

namespace MateLuncher.Communication
{
    /// <summary>
    /// TCP协议头信息
    /// </summary>
    public class TcpHead
    {
        /// <summary>
        /// Header size in bytes. MLen counts these 16 bytes plus the Pdu.
        /// </summary>
        public const byte HeadByteCount = 16;
        /// <summary>
        /// Frame start marker. SendTrans escapes it everywhere after the first byte, so a raw 0xFE
        /// inside a stream always marks the start of a new frame.
        /// </summary>
        public const byte RJSYNC = 0xFE;

        /// <summary>
        /// Key passed to Common.DesEncrypt and Common.DesDecrypt when Encrypt is 1.
        /// </summary>
        private const string DesKey = "CHANGEME";

        //表头同步字用于表头传输的数据流同步。
        public byte SYNC { get; private set; } = 0xFE;

        ///<summary>
        ///检验码 = SRC_ID+DST_ID+MType+MLen+Encrypt Flag+ Service Index+ Msg Level+Msg Rule+Msg Pdu)
        ///</summary>
        public byte Fcs { get; private set; }

        /// <summary>
        /// 数据源ID
        /// </summary>
        public DevServiceId SRC_ID;

        /// <summary>
        /// 数据目标ID
        /// </summary>
        public DevServiceId DST_ID;

        /// <summary>
        /// 报文类型
        /// </summary>
        public byte[] MType { get; set; } = new byte[2];

        /// <summary>
        /// 报文长度含16个字节的长度
        /// </summary>
        public byte[] MLen { get; private set; } = new byte[4];

        /// <summary>
        /// 指令不同业务类型通过报文级控制域标记报文级Encrypt控制域
        /// 0：不加密 1： DES加密
        /// </summary>
        public byte Encrypt { get; set; } = 0x00;

        /// <summary>
        /// 服务索引号
        /// </summary>
        public byte Service_Index { get; set; }

        /// <summary>
        /// Msg Control Domain消息等级
        /// Msg Control Domain-Level
        /// </summary>
        public byte Level { get; private set; } = 0x00;

        ///<summary>
        ///Msg Control Domain消息规则
        ///Msg Control Domain-Rule
        ///</summary>
        public byte Rule { get; private set; } = 0x00;

        /// <summary>
        /// Payload bytes. ToBytes and ToJsonTypeData overwrite this property with the encrypted or
        /// decrypted bytes.
        /// </summary>
        public byte[] Pdu { get; set; }

        /// <summary>
        /// Private, so instances come only from CreateSendHead or CreateReceiveHead.
        /// </summary>
        private TcpHead()
        {
        }

        /// <summary>
        /// 报文类型
        /// 1:注册报文（JSON编码）客户端向服务器发送数据需要先进行注册
        /// 2:JSON报文（JSON编码）客户端向服务器发送数据
        /// 3:XML报文（XML编码）客户端向服务器发送数据
        /// 4:16进制数据（BYTE数据）客户端向服务器发送数据
        /// </summary>
        /// <returns></returns>
        public short GetDataType()
        {
            // Reads MType in machine byte order. CreateReceiveHead stores the wire bytes reversed,
            // so on a little-endian host wire bytes 00 02 become {02,00}, which reads as 2.
            return BitConverter.ToInt16(MType, 0);
        }

        /// <summary>
        /// 数据长度
        /// </summary>
        /// <returns></returns>
        public int GetLen()
        {
            // Same reversal as MType: wire bytes 00 00 00 1A are stored as {1A,00,00,00} and read
            // as 26 on a little-endian host.
            return BitConverter.ToInt32(MLen, 0);
        }

        /// <summary>
        /// Call this once per head. It changes Pdu, MType and MLen in place, so a second call would
        /// encrypt Pdu again and flip MType back to its original order.
        /// </summary>
        public byte[] ToBytes()
        {
            //是否加密
            switch (Encrypt)
            {
                case 0:
                    break;

                case 1:
                    // An Encrypt value other than 0 or 1 leaves Pdu unchanged but still writes
                    // that value into the header.
                    Pdu = Common.DesEncrypt(Pdu, DesKey);
                    break;
            }

            //报文长度
            MLen = BitConverter.GetBytes((Pdu.Length + HeadByteCount));
            //设置大小端
            Array.Reverse(MLen);
            //报文命令大小端反转。
            Array.Reverse(MType);

            // At this point MLen holds the Pdu length plus 16, reversed from machine order (a
            // 10-byte Pdu gives 00 00 00 1A on a little-endian host). Fcs is the XOR of every
            // header byte from index 2 on plus every Pdu byte, which is the same range
            // CreateReceiveHead checks. For example, a Pdu of {01,03} contributes 02.
            Fcs = 0;
            //检验码 = SRC_ID+DST_ID+MType+MLen+Encrypt Flag+ Service Index+ Msg Level+Msg Rule+Msg Pdu)
            foreach (var item in SRC_ID.ToBytes())
            {
                Fcs ^= item;
            }
            foreach (var item in DST_ID.ToBytes())
            {
                Fcs ^= item;
            }
            foreach (var item in MType)
            {
                Fcs ^= item;
            }
            foreach (var item in MLen)
            {
                Fcs ^= item;
            }
            Fcs ^= Encrypt;
            Fcs ^= Service_Index;
            Fcs ^= Level;
            Fcs ^= Rule;
            foreach (var item in Pdu)
            {
                Fcs ^= item;
            }

            // Layout: 0 SYNC, 1 Fcs, 2-3 SRC_ID, 4-5 DST_ID, 6-7 MType, 8-11 MLen, 12 Encrypt, 13
            // Service_Index, 14 Level, 15 Rule, then Pdu.
            List<byte> data = new List<byte>();

            data.Add(SYNC);
            data.Add(Fcs);
            data.AddRange(SRC_ID.ToBytes());
            data.AddRange(DST_ID.ToBytes());
            data.AddRange(MType);
            data.AddRange(MLen);
            data.Add(Encrypt);
            data.Add(Service_Index);
            data.Add(Level);
            data.Add(Rule);
            data.AddRange(Pdu);

            // Escaping runs after the checksum, so the check byte covers the unescaped bytes.
            return SendTrans(data);
        }

        #region 转义

        /// <summary>
        /// 数据转义
        /// </summary>
        /// <returns></returns>
        public static byte[] SendTrans(List<byte> lst)
        {
            // Starts at 1 to keep the leading SYNC raw. A 0xFE becomes FD 01 and a 0xFD becomes FD
            // 02, and i++ skips the inserted byte. For example, {FE,12,FE,FD} becomes
            // {FE,12,FD,01,FD,02}.
            for (int i = 1; i < lst.Count; i++)
            {
                if (lst[i] == RJSYNC)
                {
                    lst[i] = 0xFD;
                    lst.Insert(i + 1, 0x01);
                    i++;
                }
                else if (lst[i] == 0xFD)
                {
                    lst.Insert(i + 1, 0x02);
                    i++;
                }
            }
            return lst.ToArray();
        }

        #endregion 转义

        #region 静态方法

        /// <summary>
        /// 消息转义
        /// </summary>
        /// <param name="receiveBys"></param>
        /// <returns></returns>
        public static byte[] ReceiveTrans(byte[] receiveBys, out int next)
        {
            // next starts at the array length, meaning the whole input was consumed. It is lowered
            // to the index of the first 0xFE after index 0, where the next frame begins. For
            // example, {FE,01,FD,01,05,FE,...} yields {FE,01,FE,05} with next = 5.
            next = receiveBys.Length;
            List<byte> lst = new List<byte>();
            for (int i = 0; i < receiveBys.Length; i++)
            {
                if (receiveBys[i] == 0xFD)
                {
                    if (i + 1 < receiveBys.Length)
                    {
                        if (receiveBys[i + 1] == 0x01)
                        {
                            lst.Add(RJSYNC);
                            i++;
                            continue;
                        }
                        else if (receiveBys[i + 1] == 0x02)
                        {
                            lst.Add(0xfd);
                            i++;
                            continue;
                        }
                    }
                }
                else if (receiveBys[i] == RJSYNC && i > 0)
                {
                    next = i;
                    break;
                }

                // A 0xFD that is last in the array, or followed by anything other than 01 or 02,
                // is copied through unchanged.
                lst.Add(receiveBys[i]);
            }
            return lst.ToArray();
        }

        /// <summary>
        /// 创建表头，发送使用
        /// </summary>
        /// <param name="src_id">源ID</param>
        /// <param name="dst_id">目标ID</param>
        /// <param name="mtype">报文类型</param>
        /// <param name="pdu">报文数据</param>
        /// <param name="flag"></param>
        /// <param name="serviceIndex">服务索引</param>
        /// <param name="level"></param>
        /// <param name="rule"></param>
        /// <returns></returns>
        public static TcpHead CreateSendHead(DevServiceId src_id, DevServiceId dst_id, byte[] mtype, byte[] pdu, byte flag = 0,
            byte serviceIndex = 0, byte level = 0x00, byte rule = 0x00)
        {
            TcpHead head = new TcpHead()
            {
                SRC_ID = src_id,
                DST_ID = dst_id,
                MType = mtype,
                Pdu = pdu,
                Encrypt = flag,//0：不加密 1： DES加密
                Service_Index = serviceIndex,
                Level = level,
                Rule = rule
            };
            return head;
        }

        /// <summary>
        /// 创建表头，接收用
        /// </summary>
        /// <param name="receiveHead"></param>
        /// <param name="tcpHead"></param>
        /// <returns></returns>
        public static DataCheckType CreateReceiveHead(byte[] receiveHead, out TcpHead tcpHead, out string error, string dstip = "")
        {
            // Expects an unescaped frame that starts with the sync byte. Bytes 1 to 15 are indexed
            // directly, so the array must hold at least 16 bytes before the length check can run.
            error = null;
            tcpHead = new TcpHead();
            tcpHead.Fcs = receiveHead[1];
            tcpHead.SRC_ID = new DevServiceId(receiveHead[2], receiveHead[3]);
            tcpHead.DST_ID = new DevServiceId(receiveHead[4], receiveHead[5]);
            // 报文类型是大小端互换的
            tcpHead.MType = new byte[] { receiveHead[7], receiveHead[6] };
            tcpHead.MLen = new byte[] { receiveHead[11], receiveHead[10], receiveHead[9], receiveHead[8] };
            tcpHead.Encrypt = receiveHead[12];
            tcpHead.Service_Index = receiveHead[13];
            tcpHead.Level = receiveHead[14];
            tcpHead.Rule = receiveHead[15];

            int dataLen = tcpHead.GetLen();

            // Rejects a frame shorter than MLen or an MLen below the header size. Longer arrays
            // pass, and the bytes after MLen are ignored.
            if (receiveHead.Length < dataLen || dataLen < HeadByteCount)
            {
                error = $"目标IP：{dstip},接收到的长度不够，接收长度：{receiveHead.Length},实际需要长度：{dataLen}";
                error += "实际接收内容：" + receiveHead.ToHexString(",");
                return DataCheckType.LengthError;
            }

            // Pdu is a copy of bytes 16 through MLen-1.
            tcpHead.Pdu = new byte[tcpHead.GetLen() - HeadByteCount];
            Array.Copy(receiveHead, HeadByteCount, tcpHead.Pdu, 0, tcpHead.Pdu.Length);

            //1.先进行检验码判断
            byte fcs = 0;
            // Recomputes the XOR over indexes 2 through MLen-1, mirroring ToBytes.
            for (int i = 2; i < dataLen; i++)
            {
                fcs ^= receiveHead[i];
            }
            if (fcs != tcpHead.Fcs)
            {
                error = $"目标IP：{dstip},检验和不正确，接收到的检验：{tcpHead.Fcs},实际校验结果：{fcs}";
                return DataCheckType.FcsError;
            }

            return DataCheckType.Success;
        }

        #endregion 静态方法

        #region Pdu数据格式解析

        /// <summary>
        /// When Encrypt is 1, Pdu is decrypted in place before the UTF-8 text is parsed. If
        /// decryption or parsing fails, the method returns null and puts the exception message in
        /// error. A parse error also includes the JSON text.
        /// </summary>
        public JsonTypeData ToJsonTypeData(out string error)
        {
            error = string.Empty;
            switch (Encrypt)
            {
                case 0:
                    break;

                case 1:
                    try
                    {
                        Pdu = Common.DesDecrypt(Pdu, DesKey);
                    }
                    catch (Exception ex)
                    {
                        error = ex.Message;
                        return null;
                    }
                    break;
            }
            string json = Encoding.UTF8.GetString(Pdu);
            try
            {
                var jsonData = JsonConvert.DeserializeObject<ProtocolJsonData<object>>(json);
                return new JsonTypeData(jsonData, json);
            }
            catch (Exception ex)
            {
                error = "内容：" + json + "，错误：" + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Datas is the same array as Pdu, not a copy.
        /// </summary>
        public RegisterTypeData ToRegisterTypeData()
        {
            RegisterTypeData data = new RegisterTypeData()
            {
                Datas = Pdu,
            };
            return data;
        }

        /// <summary>
        /// Decodes Pdu directly as UTF-8 text, with no decryption step.
        /// </summary>
        public XMLTypeData ToXMLTypeData()
        {
            XMLTypeData data = new XMLTypeData()
            {
                XMLData = Encoding.UTF8.GetString(Pdu),
            };
            return data;
        }

        /// <summary>
        /// Datas is the same array as Pdu, not a copy.
        /// </summary>
        public HexadecimalTypeData ToHexadecimalTypeData()
        {
            HexadecimalTypeData data = new HexadecimalTypeData()
            {
                Datas = Pdu,
            };
            return data;
        }

        #endregion Pdu数据格式解析
    }
}
