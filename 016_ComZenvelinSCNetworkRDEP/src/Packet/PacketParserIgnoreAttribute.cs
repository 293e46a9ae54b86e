using System;

namespace Com.Zenvelin.SC.Network.RDEP.Packet
{
    /// <summary>
    /// 包装包类型用到的属性，用这个属性的类在解析时被忽略
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    [Serializable]
    public class PacketParserIgnoreAttribute : Attribute
    {
    }
}
