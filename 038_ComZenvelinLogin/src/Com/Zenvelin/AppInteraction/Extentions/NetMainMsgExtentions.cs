using System;
using System.Collections.Generic;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;

namespace Com.Zenvelin.AppInteraction.Extentions
{
    /// <summary>
    /// NetMainMsg 与字节流的转换
    /// </summary>
    public static class NetMainMsgExtentions
    {
        /// <summary>
        /// 组成发送用的字节：消息头加消息体
        /// </summary>
        public static byte[] GetMsgStructBytes(this NetMainMsg msg)
        {
            byte[] body = msg.Body ?? new byte[0];
            List<byte> bytes = new List<byte>(NetMainMsg.HeadLength + body.Length);
            bytes.AddRange(ToBigEndian(BitConverter.GetBytes(NetMainMsg.HeadLength + body.Length)));
            bytes.Add((byte)msg.MsgType);
            bytes.Add((byte)msg.SecurityType);
            bytes.Add((byte)msg.BodyProtocol);
            bytes.AddRange(ToBigEndian(BitConverter.GetBytes(msg.MsgID)));
            bytes.AddRange(ToBigEndian(BitConverter.GetBytes(msg.RequestID)));
            bytes.AddRange(ToBigEndian(BitConverter.GetBytes(msg.SliceIndex)));
            bytes.AddRange(ToBigEndian(BitConverter.GetBytes(msg.SliceCount)));
            bytes.AddRange(body);
            return bytes.ToArray();
        }

        /// <summary>
        /// 从缓存的开头取出一条完整的消息，并把它从缓存中移除；数据不够一条时返回null
        /// </summary>
        public static NetMainMsg TakeMsg(this List<byte> buffer)
        {
            if (buffer.Count < NetMainMsg.HeadLength)
            {
                return null;
            }
            byte[] head = buffer.GetRange(0, NetMainMsg.HeadLength).ToArray();
            int length = BitConverter.ToInt32(FromBigEndian(head, 0, 4), 0);
            if (length < NetMainMsg.HeadLength)
            {
                // 长度不合法，丢弃已收到的数据
                buffer.Clear();
                return null;
            }
            if (buffer.Count < length)
            {
                return null;
            }
            NetMainMsg msg = new NetMainMsg
            {
                MsgType = (MsgType)head[4],
                SecurityType = (SecurityType)head[5],
                BodyProtocol = (BodyProtocol)head[6],
                MsgID = BitConverter.ToInt32(FromBigEndian(head, 7, 4), 0),
                RequestID = BitConverter.ToInt64(FromBigEndian(head, 11, 8), 0),
                SliceIndex = BitConverter.ToInt32(FromBigEndian(head, 19, 4), 0),
                SliceCount = BitConverter.ToInt32(FromBigEndian(head, 23, 4), 0),
                Body = buffer.GetRange(NetMainMsg.HeadLength, length - NetMainMsg.HeadLength).ToArray(),
            };
            buffer.RemoveRange(0, length);
            return msg;
        }

        private static byte[] ToBigEndian(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            return bytes;
        }

        private static byte[] FromBigEndian(byte[] data, int index, int count)
        {
            byte[] bytes = new byte[count];
            Array.Copy(data, index, bytes, 0, count);
            return ToBigEndian(bytes);
        }
    }
}
