namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 网卡类型
    /// </summary>
    public enum NetCardType
    {
        Unknown,
        PCI,
        USB,
        Bluetooth,
        Virtual,
        WiFi,
    }

    /// <summary>
    /// 网卡信息，由 Win32_NetworkAdapterConfiguration 的一条记录填充
    /// </summary>
    public class NetAdapter
    {
        /// <summary>
        /// SettingID
        /// </summary>
        public string Id { get; set; }

        public string MACAddress { get; set; }

        public string ServiceName { get; set; } = "";

        public bool IPEnabled { get; set; }

        /// <summary>
        /// IPv4地址
        /// </summary>
        public string IP { get; set; } = "";

        public string IPv6 { get; set; } = "";

        public NetCardType NetCardType { get; set; }
    }
}
