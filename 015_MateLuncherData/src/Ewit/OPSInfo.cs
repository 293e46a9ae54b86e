using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace MateLuncher.Data.Ewit
{
    /// <summary>
    /// Hardware report. Sizes and CPU frequency are strings, so their units come from the sender
    /// and are not converted. network is null when its key is absent.
    /// </summary>
    public class OPSInfo
    {
        /// <summary>
        /// OPS对象版本
        /// </summary>
        public string ver { get; set; }
        /// <summary>
        /// stb序列号
        /// </summary>
        public string serial_numb { get; set; }

        /// <summary>
        /// stb型号
        /// </summary>
        public string model { get; set; }

        /// <summary>
        /// 系统网口数据
        /// </summary>
        public List<Network> network { get; set; }
        
        /// <summary>
        /// cpu实时频率
        /// </summary>
        public string cpu_hz { get; set; }

        /// <summary>
        /// 内存总量
        /// </summary>
        public string memory_size { get; set; }
        /// <summary>
        /// 硬盘总量
        /// </summary>

        public string disk_size { get; set; }
        /// <summary>
        /// 硬盘已使用量
        /// </summary>

        public string disk_use_size { get; set; }
    }
}
