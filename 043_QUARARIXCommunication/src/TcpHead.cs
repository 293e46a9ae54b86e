/*
 * Builds and parses frames of a binary TCP protocol: a 16-byte header, followed by a payload. The
 * header holds a sync byte, an XOR checksum, two-byte source and destination IDs, a two-byte type,
 * a four-byte big-endian total length and four flag bytes. To send, CreateSendHead fills a head,
 * and ToBytes computes the length and checksum, then escapes the frame with SendTrans. On receipt,
 * ReceiveTrans unescapes the bytes and stops at the next sync byte. CreateReceiveHead then parses
 * and validates the result, and the To*TypeData methods wrap the payload for its type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QUARARIX.Communication.Models;

namespace QUARARIX.Communication
{
    /// <summary>
    /// 检测状态
    /// </summary>
    public enum DataCheckType
    {
        /// <summary>
        /// 无状态
        /// </summary>
        None,
        /// <summary>
        /// 长度错误
        /// </summary>
        LengthError,
        /// <summary>
        /// 校验码错误
        /// </summary>
        FcsError,
        /// <summary>
        /// 成功
        /// </summary>
        Success
    }

    /// <summary>
    /// 自组网设备Tcp协议头
    /// </summary>
    public class TcpHead
    {
        /// <summary>
        /// 头内容长度
        /// </summary>
        public const byte HeadByteCount = 16;

        /// <summary>
        /// 同步字的值
        /// </summary>
        public const byte RJSYNC = 0xfe;

        /// <summary>
        /// 同步字
        /// </summary>
        public byte SYNC { get; private set; } = RJSYNC;

        /// <summary>
        /// 异或和校验，即源地址字节～帧内容最后一个字节依次异或的数值
        /// </summary>
        public byte Fcs { get; private set; }

        /// <summary>
        /// 用于表示信源IP地址最低两字节
        /// </summary>
        public byte[] SRC_ID;

        /// <summary>
        /// 信宿IP地址最低2字节
        /// </summary>
        public byte[] DST_ID;

        /// <summary>
        /// Data Format Type
        /// </summary>
        public byte[] MType { get; set; } = new byte[2];

        /// <summary>
        /// 表示数据包长度，包括头与负载长目标
        /// </summary>
        public byte[] MLen { get; private set; } = new byte[4];

        /// <summary>
        /// 是否是加密数据包：0：不加密，1：加密
        /// </summary>
        public byte Encrypt { get; set; }

        /// <summary>
        /// 服务序号(加密情况下提供)
        /// </summary>
        public byte Service_Index { get; set; }

        /// <summary>
        /// 优先级，值越大越优先
        /// </summary>
        public byte Level { get; set; }

        /// <summary>
        /// 规则定义：
        /// 用于表示同一优先级数据包发送规则，
        /// 0x00：依次发送（按顺序传送）
        /// 0x0F：并发发送
        /// </summary>
        public byte Rule { get; private set; }

        /// <summary>
        /// 有效负荷PDU。
        /// </summary>
        /// <remarks>
        /// 帧内容在传输时需进行相应的相应的编解码。
        /// 实际值为源数据经相应编码后的结果。
        /// </remarks>
        public byte[] Pdu { get; set; }

        /// <summary>
        /// 私有构造函数
        /// </summary>
        private TcpHead()
        {

        }

        /// <summary>
        /// 头内容转为字节数组
        /// </summary>
        public byte[] ToBytes()
        {
            // Total length is the payload plus the 16 header bytes. GetBytes gives host byte
            // order, so the copy is reversed to put the most significant byte first on a
            // little-endian host. Example: a 4-byte Pdu gives 20, so {0x14,0,0,0} is reversed to
            // {0,0,0,0x14}. MLen itself keeps the unreversed bytes.
            MLen = BitConverter.GetBytes(Pdu.Length + HeadByteCount);
            byte[] mLen = new byte[4];
            Array.Copy(MLen, mLen, 4);
            Array.Reverse(mLen);

            // The checksum XORs every byte after SYNC and Fcs, in wire order, from SRC_ID through
            // the last Pdu byte. CreateReceiveHead recomputes it over the same range. It is taken
            // before escaping, so a receiver must unescape first.
            Fcs = 0x00;
            foreach (byte item in SRC_ID)
            {
                Fcs ^= item;
            }
            foreach (byte item in DST_ID)
            {
                Fcs ^= item;
            }
            foreach (byte item in MType)
            {
                Fcs ^= item;
            }
            foreach (byte item in mLen)
            {
                Fcs ^= item;
            }
            Fcs ^= Encrypt;
            Fcs ^= Service_Index;
            Fcs ^= Level;
            Fcs ^= Rule;
            foreach (byte item in Pdu)
            {
                Fcs ^= item;
            }

            // The header is 16 bytes, matching the length added above, only when SRC_ID, DST_ID
            // and MType are two bytes each; no lengths are checked here.
            var head = new List<byte> { SYNC, Fcs };
            head.AddRange(SRC_ID);
            head.AddRange(DST_ID);
            head.AddRange(MType);
            head.AddRange(mLen);
            head.Add(Encrypt);
            head.Add(Service_Index);
            head.Add(Level);
            head.Add(Rule);
            head.AddRange(Pdu);

            // Escaping runs on the finished list, so a 0xfe or 0xfd in Fcs or any header field is
            // escaped as well.
            return SendTrans(head);
        }

        /// <summary>
        /// 发送转译。0xfe->0xfd，0x01；0xfd->0xfd，0x02
        /// </summary>
        public static byte[] SendTrans(List<byte> lst)
        {
            // Starting at 1 leaves the leading SYNC byte raw, so after escaping 0xfe appears only
            // at frame starts, which lets ReceiveTrans treat any later 0xfe as a new frame.
            // Example: {0xfe,0x12,0xfe,0xfd} becomes {0xfe,0x12,0xfd,0x01,0xfd,0x02}.
            for (int i = 1; i < lst.Count; i++)
            {
                if (lst[i] == 0xfe)
                {
                    lst[i] = 0xfd;
                    lst.Insert(i + 1, 0x01);
                    // Skipping the inserted marker keeps the loop from examining it; 0x01 and 0x02
                    // themselves need no escaping.
                    i++;
                }
                else if (lst[i] == 0xfd)
                {
                    // A 0xfd stays in place and only gains the 0x02 marker after it.
                    lst.Insert(i + 1, 0x02);
                    i++;
                }
            }
            return lst.ToArray();
        }

        /// <summary>
        /// 接收转译方法，将接收数据进行解码。0xfd，0x01->0xfe；0xfd，0x02->0xfd
        /// </summary>
        /// <param name="receiveBys">接收到的字节</param>
        /// <param name="next">下一个解码点，如果只有一帧，那么代表原始数据的长度，如果有多帧，则代表下一帧的开始点</param>
        public static byte[] ReceiveTrans(byte[] receiveBys, out int next)
        {
            // next stays at the input length when no second sync byte is found.
            next = receiveBys.Length;
            List<byte> result = new List<byte>();
            for (int i = 0; i < receiveBys.Length; i++)
            {
                if (receiveBys[i] == 0xfd)
                {
                    // The bounds checks mean a trailing 0xfd, or one followed by anything but 0x01
                    // or 0x02, falls through and is copied unchanged.
                    if (i + 1 < receiveBys.Length && receiveBys[i + 1] == 1)
                    {
                        result.Add(0xfe);
                        i++;
                        continue;
                    }
                    else if (i + 1 < receiveBys.Length && receiveBys[i + 1] == 2)
                    {
                        result.Add(0xfd);
                        i++;
                        continue;
                    }
                }
                else if (receiveBys[i] == RJSYNC && i > 0)
                {
                    // A raw 0xfe after index 0 is taken as the SYNC of the next frame, so decoding
                    // stops and next holds its index in the raw input. Example:
                    // {0xfe,0x12,0xfd,0x01,0xfe,...} yields {0xfe,0x12,0xfe} with next = 4.
                    next = i;
                    break;
                }
                result.Add(receiveBys[i]);
            }
            return result.ToArray();
        }

        /// <summary>
        /// 获取数据类型
        /// </summary>
        public short GetDataType()
        {
            // MType is read big-endian without modifying it: {0x00,0x29} reverses to {0x29,0x00},
            // which BitConverter reads on a little-endian host as 0x0029, i.e. 41.
            byte[] mType = new byte[2];
            Array.Copy(MType, mType, 2);
            Array.Reverse(mType);
            return System.BitConverter.ToInt16(mType, 0);
        }

        /// <summary>
        /// 获取包长度
        /// </summary>
        public int GetLen()
        {
            // Reads MLen as big-endian, which matches the bytes CreateReceiveHead stores:
            // {0,0,0,0x14} gives 20.
            byte[] mLen = new byte[4];
            Array.Copy(MLen, mLen, 4);
            Array.Reverse(mLen);
            return BitConverter.ToInt32(mLen, 0);
        }

        /// <summary>
        /// 静态方法，创建发送头
        /// </summary>
        /// <param name="src_id">自身ID</param>
        /// <param name="dst_id">目标ID</param>
        /// <param name="mtype">数据类型</param>
        /// <param name="pdu">数据包内容</param>
        /// <param name="flag">是否加密：0：不加密（默认），1：加密</param>
        /// <param name="serviceIndex">服务序号(加密情况下提供)</param>
        /// <param name="level">优先级，值越大越优先</param>
        /// <param name="rule">规则定义：用于表示同一优先级数据包发送规则，0x00：依次发送（按顺序传送）（默认） 0x0F：并发发送</param>
        public static TcpHead CreateSendHead(byte[] src_id, byte[] dst_id, byte[] mtype, byte[] pdu,
            byte flag = 0x00, byte serviceIndex = 0x00, byte level = 0x00, byte rule = 0x00)
        {
            // Besides CreateReceiveHead, this is the only way to obtain an instance, since the
            // constructor is private. The caller's arrays are stored as references.
            var tcpHead = new TcpHead
            {
                SRC_ID = src_id,
                DST_ID = dst_id,
                MType = mtype,
                Pdu = pdu,
                Encrypt = flag,
                Service_Index = serviceIndex,
                Level = level,
                Rule = rule
            };
            return tcpHead;
        }

        /// <summary>
        /// 静态方法，解析接收头
        /// </summary>
        /// <param name="receiveHead">接收到的所有数据</param>
        /// <param name="tcpHead">接收到的TCPHead信息</param>
        /// <param name="error">错误消息</param>
        /// <param name="dstip">目标IP</param>
        public static DataCheckType CreateReceiveHead(byte[] receiveHead, out TcpHead tcpHead, out string error, string dstip = "")
        {
            error = null;
            // tcpHead is never null on return, even on error; it holds whatever fields were parsed
            // before the failure.
            tcpHead = new TcpHead();
            if (receiveHead == null || receiveHead.Length < HeadByteCount)
            {
                error = string.Format("目标IP：{0},接收到的长度不够，接收长度：{1},实际需要长度：{2}", dstip, receiveHead == null ? 0 : receiveHead.Length, HeadByteCount);
                return DataCheckType.LengthError;
            }
            // Fixed offsets apply: 0 SYNC (not checked), 1 Fcs, 2-3 source, 4-5 destination, 6-7
            // type, 8-11 length, and 12-15 Encrypt, Service_Index, Level, Rule. The input is
            // expected to be already unescaped.
            tcpHead.Fcs = receiveHead[1];
            byte[] srcId = new byte[2];
            srcId[0] = receiveHead[2];
            srcId[1] = receiveHead[3];
            tcpHead.SRC_ID = srcId;
            byte[] dstId = new byte[2];
            dstId[0] = receiveHead[4];
            dstId[1] = receiveHead[5];
            tcpHead.DST_ID = dstId;
            byte[] mType = new byte[2];
            mType[0] = receiveHead[6];
            mType[1] = receiveHead[7];
            tcpHead.MType = mType;
            byte[] mLen = new byte[4];
            mLen[0] = receiveHead[8];
            mLen[1] = receiveHead[9];
            mLen[2] = receiveHead[10];
            mLen[3] = receiveHead[11];
            tcpHead.MLen = mLen;
            tcpHead.Encrypt = receiveHead[12];
            tcpHead.Service_Index = receiveHead[13];
            tcpHead.Level = receiveHead[14];
            tcpHead.Rule = receiveHead[15];
            var len = tcpHead.GetLen();
            // A declared length under 16 would make the payload size negative below.
            if (len < HeadByteCount)
            {
                error = string.Format("目标IP：{0},包长度不正确，接收长度：{1},包长度：{2}", dstip, receiveHead.Length, len);
                error += "实际接收内容：" + receiveHead.ToHexString(",");
                return DataCheckType.LengthError;
            }
            // Only a buffer shorter than the declared length is rejected; bytes past it are
            // ignored.
            if (receiveHead.Length < len)
            {
                error = string.Format("目标IP：{0},接收到的长度不够，接收长度：{1},实际需要长度：{2}", dstip, receiveHead.Length, len);
                error += "实际接收内容：" + receiveHead.ToHexString(",");
                return DataCheckType.LengthError;
            }

            // The payload is copied before the checksum is verified, so a head returned with
            // FcsError still carries its Pdu.
            tcpHead.Pdu = new byte[tcpHead.GetLen() - HeadByteCount];
            Array.Copy(receiveHead, HeadByteCount, tcpHead.Pdu, 0, tcpHead.Pdu.Length);
           
            byte fcsCheck = 0x00;
            // XORing from index 2 up to the declared length covers the same bytes as ToBytes,
            // leaving out SYNC and Fcs.
            for (int i = 2; i < len; i++)
            {
                fcsCheck ^= receiveHead[i];
            }

            //校验和不相等，数据不完整
            if (fcsCheck != tcpHead.Fcs)
            {
                error = string.Format("目标IP：{0},检验和不正确，接收到的检验：{1},实际校验结果：{2}", dstip, tcpHead.Fcs, fcsCheck);
                return DataCheckType.FcsError;
            }

            return DataCheckType.Success;
        }

        /// <summary>
        /// json类型数据
        /// </summary>
        public JsonTypeData ToJsonTypeData(out string error)
        {
            error = string.Empty;
            try
            {
                // With Encrypt 0x01, Pdu is replaced by the output of Common.DesDecrypt; any other
                // value leaves Pdu as received. An exception from that call returns null with its
                // message in error.
                switch (Encrypt)
                {
                    case 0x00:
                        break;
                    case 0x01:
                        Pdu = Common.DesDecrypt(Pdu, "DESKEY00");
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
            // Payload bytes are decoded as UTF-8; error stays empty when the object is created.
            var tmp = System.Text.Encoding.UTF8.GetString(Pdu);
            try
            {
                return new JsonTypeData(tmp);
            }
            catch (Exception ex)
            {
                error = "内容：" + tmp + "，错误：" + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// register类型数据
        /// </summary>
        public RegisterTypeData ToRegisterTypeData()
        {
            // Pdu replaces the default 16-byte array, so Datas has whatever length the payload
            // had.
            return new RegisterTypeData() { Datas = Pdu };
        }

        /// <summary>
        /// xml类型数据
        /// </summary>
        public XMLTypeData ToXMLTypeData()
        {
            // Unlike ToJsonTypeData, no decryption is attempted before UTF-8 decoding.
            return new XMLTypeData() { XMLData = System.Text.Encoding.UTF8.GetString(Pdu) };
        }

        /// <summary>
        /// 16进制类型数据
        /// </summary>
        public HexadecimalTypeData ToHexadecimalTypeData()
        {
            // The raw payload is wrapped as is, without decryption.
            return new HexadecimalTypeData() { Datas = Pdu };
        }
    }
}
