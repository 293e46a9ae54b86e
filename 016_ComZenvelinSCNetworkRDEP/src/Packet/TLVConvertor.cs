/*
 * Builds and reads short TLV records: one type byte, a two-byte big-endian length, then the value.
 * Strings are encoded with Settings.DefaultEncoding, and a bool becomes type 1 or 0.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    /// <summary>
    /// TLV转换类
    /// </summary>
    public static class TLVConvertor
    {
        /// <summary>
        /// 布尔值转换为字节数组(简短型TLV VALUE = 0 时为false, VALUE = 1 时为true)
        /// </summary>
        public static byte[] ToShortBytes(bool type, string message)
        {
            return ToShortBytes((byte)(type ? 1 : 0), message);
        }

        /// <summary>
        /// 字符串转换为字节数组(简短型TLV)
        /// </summary>
        public static byte[] ToShortBytes(byte type, string message)
        {
            return ToShortBytes(type, message == null ? null :
                Settings.DefaultEncoding.GetBytes(message));
        }

        /// <summary>
        /// 字节数组转换为字节数组(简短型TLV)
        /// </summary>
        public static byte[] ToShortBytes(byte type, byte[] data)
        {
            // A null or empty value still yields the 3-byte prefix with length 0. For example, 300
            // data bytes give the length bytes 0x01 and 0x2C and a 303-byte result.
            byte[] result = new byte[3 + (data == null ? 0 : data.Length)];

            result[0] = type;
            if (data != null && data.Length != 0)
            {
                result[1] = (byte)(data.Length >> 8);
                result[2] = (byte)(data.Length);

                Array.Copy(data, 0, result, 3, data.Length);
            }

            return result;
        }

        /// <summary>
        /// 把字节数组解析之后还原为字符数组
        /// </summary>
        public static KeyValuePair<byte, byte[]> ParseShortMessage(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                throw new ArgumentNullException();
            }

            // One or two bytes hold only the type, so the value comes back null.
            if (data.Length < 3)
            {
                return new KeyValuePair<byte, byte[]>(data[0], null);
            }

            int length = (data[1] << 8) + data[2];
            // A declared length past the end throws, while bytes beyond the declared length are
            // ignored. For example, {7, 0, 2, 65, 66} gives type 7 with the value {65, 66}.
            if (3 + length > data.Length)
            {
                throw new ArgumentException();
            }

            byte[] msg = new byte[length];
            Array.Copy(data, 3, msg, 0, length);

            return new KeyValuePair<byte, byte[]>(data[0], msg);
        }
    }
}
