/*
 * Turns a received 4-byte header into a new packet object of the matching class. On first use it
 * registers each public concrete IPacket class in this assembly not marked PacketParserIgnore,
 * keyed by bytes 0 and 2 of its default header. TryParse looks up the incoming key, creates that
 * class, and copies in the encryption-size and minor-type bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Com.Zenvelin.SC.Network.RDEP.Packet.Header;

namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    /// <summary>
    /// RDEP包转换工具类
    /// </summary>
    public static class RdepPacketParser
    {
        private static readonly Dictionary<int, Type> allPacketTypes =
            new Dictionary<int, Type>();

        private static volatile bool packetTypesReady;

        private static int CalculatePacketTypeCode(byte[] headerBytes)
        {
            // Byte 0 is the 0xFF marker, so the code is 0xFF00 plus the major type; a binary
            // header with major 0x02 gives 65282.
            return (headerBytes[0] << 8) + headerBytes[2];
        }

        private static void InitPacketTypes()
        {
            if (!packetTypesReady)
            {
                // Double-checked with the volatile flag so that only the first caller scans; the
                // Count test inside the lock keeps a finished table from being rebuilt.
                lock (allPacketTypes)
                {
                    if (allPacketTypes.Count == 0)
                    {
                        byte[] bytes = new byte[PacketHeader.ByteCount];
                        using (MemoryStream ms = new MemoryStream(bytes))
                        {
                            Type pType = typeof(IPacket);

                            foreach (Type inst in Assembly.GetExecutingAssembly().GetTypes())
                            {
                                // Matching classes need a parameterless constructor, or
                                // CreateInstance throws; CryptoPacketWrapper avoids this by
                                // carrying the ignore attribute.
                                if (inst.IsClass
                                    && inst.IsPublic
                                    && !inst.IsAbstract
                                    && pType.IsAssignableFrom(inst)
                                    && !inst.IsDefined(typeof(PacketParserIgnoreAttribute), true))
                                {
                                    ((IPacket)Activator.CreateInstance(inst)).Header.WriteTo(ms);
                                    // Classes that share a major type overwrite each other, and
                                    // the last one scanned wins.
                                    allPacketTypes[CalculatePacketTypeCode(bytes)] = inst;
                                    // Rewinding lets the next header overwrite the same four
                                    // bytes.
                                    ms.Position = 0;
                                }
                            }
                        }
                    }
                    packetTypesReady = true;
                }
            }
        }

        /// <summary>
        /// 解析包头
        /// </summary>
        public static IPacket TryParse(byte[] headerBytes)
        {
            if (headerBytes == null)
            {
                throw new ArgumentNullException();
            }
            if (headerBytes.Length != PacketHeader.ByteCount)
            {
                throw new ArgumentException();
            }

            InitPacketTypes();

            if (allPacketTypes.Count > 0)
            {
                // 两个字节判断
                int packetId = CalculatePacketTypeCode(headerBytes);
                if (allPacketTypes.ContainsKey(packetId))
                {
                    IPacket packet = (IPacket)Activator.CreateInstance(allPacketTypes[packetId]);
                    // A byte above 127 makes this setter throw ArgumentOutOfRangeException.
                    packet.Header.EncryptByteCount = headerBytes[1];
                    packet.Header.MinorType = headerBytes[3];
                    return packet;
                }
            }
            // Returned when the marker and major type match no registered class.
            return null;
        }
    }
}
