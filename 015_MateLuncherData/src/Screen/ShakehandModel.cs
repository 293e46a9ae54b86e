using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MateLuncher.Data.Screen
{
    /// <summary>
    /// opsip and opsmac are absent for a main or single screen, so readers must accept null for
    /// them. sn is documented as 11 characters but is not checked here.
    /// </summary>
    public class ShakehandModel
    {
        /// <summary>
        ///  操作系统的ip，当是主屏或单屏无此栏位
        /// </summary>
        public string opsip { get; set; }
        /// <summary>
        /// 操作系统的mac，当是主屏或单屏无此栏位
        /// </summary>
        public string opsmac { get; set; }
        /// <summary>
        /// 终端的IP
        /// </summary>
        public string ip { get; set; }
        /// <summary>
        /// 终端的MAC
        /// </summary>
        public string mac { get; set; }
        /// <summary>
        /// 终端的11位SN码
        /// </summary>
        public string sn { get; set; }
    }


}
