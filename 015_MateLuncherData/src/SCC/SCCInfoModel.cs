/*
 * Reports the audio-video and SCC version strings and the own and sub IP strings; all four stay
 * null when not sent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.SCC
{
    public class SCCInfoModel
    {
        /// <summary>
        /// 版本号为NA说明app未安装
        /// </summary>
        public const string NAVersion = "NA";

        /// <summary>
        /// 音视频版本
        /// </summary>
        public string simver { get; set; }

        /// <summary>
        /// SCC版本
        /// </summary>
        public string sccver { get; set; }

        public string ownip { get; set; }

        public string subip { get; set; }
    }
}
