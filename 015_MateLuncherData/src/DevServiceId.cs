/*
 * Addresses a peer by a device-id byte and a service-id byte, and supplies named static addresses
 * for known devices. ToBytes writes the pair as two bytes, and the byte-array constructor reads
 * them back in the same order. Equals and GetHashCode both use the pair, so two instances with the
 * same bytes are interchangeable as dictionary keys. ToString names only the device byte through
 * DevIdType, so the service byte never shows in it.
 */
using System;
using MateLuncher.Data;

namespace MateLuncher.Data
{
    public class DevServiceId
    {
        public const byte EwitID = 0;
        public const byte SCC1000ID = 1;
        public const byte SCC800ID = 2;
        /// <summary>
        /// 加速书写
        /// </summary>
        public const byte AcceleratedWritingID = 5;
        public const byte SIM1000ID = 10;
        public const byte BOX100ID = 0xb;
        public const byte SCHID = 0x10;
        public const byte UclassID = 17;
        public const byte ScreenID = 32;
        public const byte WhiteBoardID = 18;
        public const byte QueryID = 56;

        /// <summary>
        /// This value is too large for a byte, so it can't be a DEV_ID; it exists only as the
        /// DevIdType.Broadcast value.
        /// </summary>
        public const long BroadcastID = 1000L;

        public byte DEV_ID { get; set; }
        public byte ServiceID { get; set; }

        public DevServiceId(byte dev_id, byte service_id)
        {
            DEV_ID = dev_id;
            ServiceID = service_id;
        }

        /// <summary>
        /// Throws ArgumentException when the array is null or shorter than two bytes, and ignores
        /// any extra bytes. Byte 0 is read as the device id and byte 1 as the service id, as
        /// ToBytes writes them.
        /// </summary>
        public DevServiceId(byte[] bys)
        {
            if (bys == null || bys.Length < 2)
            {
                throw new ArgumentException("bys参数无效");
            }
            DEV_ID = bys[0];
            ServiceID = bys[1];
        }
        public DevIdType GetDevIdType()
        {
            return GetDevIdType(DEV_ID);
        }

        /// <summary>
        /// 根据id返回设备类型
        /// </summary>
        /// <param name="PROTO_ID"></param>
        /// <returns></returns>
        public static DevIdType GetDevIdType(long PROTO_ID)
        {
            // This is a plain cast with no range check: an id with no member, such as WhiteBoardID
            // 18, gives an unnamed value whose ToString is "18".
            return (DevIdType)PROTO_ID;
        }

        public static readonly DevServiceId Ewit = new DevServiceId(DevServiceId.EwitID, 1);

        public static readonly DevServiceId SCC1000 = new DevServiceId(DevServiceId.SCC1000ID, 1);
        public static readonly DevServiceId SCC800 = new DevServiceId(DevServiceId.SCC800ID, 1);

        /// <summary>
        /// Box服务
        /// </summary>
        public static readonly DevServiceId SIM1000 = new DevServiceId(DevServiceId.SIM1000ID, 2);
        public static readonly DevServiceId BOX100 = new DevServiceId(DevServiceId.BOX100ID, 1);

        /// <summary>
        /// 控制器服务
        /// </summary>
        public static readonly DevServiceId SCH = new DevServiceId(DevServiceId.SCHID, 1);
        public static readonly DevServiceId Query = new DevServiceId(DevServiceId.QueryID, 1);

        /// <summary>
        /// uclass 服务对象
        /// </summary>
        public static readonly DevServiceId Uclass = new DevServiceId(DevServiceId.UclassID, 5);
        /// <summary>
        /// Several static addresses share a device byte and differ only in the service byte:
        /// Screen, AcceleratedWriting, SiderBar and MOC all use device 32, with services 1, 5, 8
        /// and 9.
        /// </summary>
        public static readonly DevServiceId Screen = new DevServiceId(DevServiceId.ScreenID, 1);
        public static readonly DevServiceId WhiteBoard = new DevServiceId(DevServiceId.WhiteBoardID, 1);
        public static readonly DevServiceId AcceleratedWriting = new DevServiceId(DevServiceId.ScreenID, 5);

        /// <summary>
        /// 侧边栏
        /// </summary>
        public static readonly DevServiceId SiderBar = new DevServiceId(DevServiceId.ScreenID, 8);


        /// <summary>
        /// SiderBarService and MOCService share device byte 18 with WhiteBoard and use services 2
        /// and 3.
        /// </summary>
        public static readonly DevServiceId SiderBarService = new DevServiceId(DevServiceId.WhiteBoardID, 2);
        public static readonly DevServiceId MOCService = new DevServiceId(DevServiceId.WhiteBoardID, 3);

        public static readonly DevServiceId MOC = new DevServiceId(DevServiceId.ScreenID, 9);


        /// <summary>
        /// Equality compares both bytes by value; a null argument or one of another type gives
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var dev = obj as DevServiceId;
            if (dev == null) return false;
            return dev.DEV_ID == this.DEV_ID && dev.ServiceID == ServiceID;
        }

        public override int GetHashCode()
        {
            // The device byte goes in the high byte and the service in the low byte. For example,
            // SCH (0x10, 1) hashes to 0x1001, so distinct pairs never collide.
            return (DEV_ID << 8) | ServiceID;
        }

        public byte[] ToBytes()
        {
            return new byte[] { this.DEV_ID, this.ServiceID };
        }

        public override string ToString()
        {
            // Only the device byte is named, so SiderBar and Screen both print "Screen".
            return this.GetDevIdType().ToString();
        }


    }
}
