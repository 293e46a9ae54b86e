using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MateLuncher.Data.Screen
{
    /// <summary>
    /// Keys are the lower-case property names ip, mac and sn; the values are strings that are not
    /// checked.
    /// </summary>
    public class ScreenOpsShakehandInfo
    {
        /// <summary>
        /// 操作系统的ip
        /// </summary>

        public string ip { get; set; }
        /// <summary>
        /// 操作系统的mac
        /// </summary>

        public string mac { get; set; }

        /// <summary>
        /// 主板SN
        /// </summary>

        public string sn { get; set; }
    }


}
