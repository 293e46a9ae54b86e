/*
 * Aggregates controller status: own and bound names, the versions and IPs of SCH, SCC and SIM,
 * on/off states, FTP and log paths, the multi-screen URL, screen state, streaming mode and how the
 * binding was set. Every enum property is written as its member name. A fresh instance starts with
 * ScreenState unknow, StreamingModel D_OPS and SetIPSourceType None.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.SCH
{
    public class SCHInfoModel
    {
        /// <summary>
        /// 本机串名
        /// </summary>
        public string OwnIP { get; set; }

        /// <summary>
        /// 绑定的串名
        /// </summary>
        public string SubIP { get; set; }

        public string SCHVersion { get; set; }
        /// <summary>
        /// SCH 版本时间
        /// </summary>
        public string SCHVersionTime { get; set; }
        public string SCCVersion { get; set; }
        public string SIMVersion { get; set; }
        public string SIMIP { get; set; }

        /// <summary>
        /// SIMState, SCCState and UClassState start at None (0) and serialize as "None" until set.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public OnOffStateType SIMState { get; set; }

        public string SCCIP { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public OnOffStateType SCCState { get; set; }


        [JsonConverter(typeof(StringEnumConverter))]
        public OnOffStateType UClassState { get; set; }

        /// <summary>
        /// Unlike the other states, this one starts at Off, so an instance that never sets it
        /// reports "Off" rather than "None".
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public OnOffStateType OtherUclassState { get; set; } = OnOffStateType.Off;

        /// <summary>
        /// FTP服务地址
        /// </summary>
        public string FTPRoot { get; set; }

        //log相关路径
        public string WLSProPath { get; set; }

        /// <summary>
        /// 多组合视频libsim播放地址
        /// </summary>
        public string MultiScreenURL { get; set; }

        /// <summary>
        /// 屏幕链接状态
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]

        public SCC.ScreenStateModel ScreenState { get; set; } = SCC.ScreenStateModel.unknow;
        /// <summary>
        /// 显示模式
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SCC.StreamingModel StreamingModel { get; set; } = SCC.StreamingModel.D_OPS;

        /// <summary>
        /// 绑定信息是否已经设定
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public SetIPSourceType SetIPSourceType { get; set; } = SetIPSourceType.None;
    }
}
