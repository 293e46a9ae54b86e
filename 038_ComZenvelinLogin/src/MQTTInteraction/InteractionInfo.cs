/*
 * Carries the connection details a screen or PC announces to the mobile app. Newtonsoft.Json
 * serializes each property under the lowercase name given in its JsonProperty.
 */
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.MQTTInteraction.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Com.Zenvelin.Login.MQTTInteraction
{
    class InteractionInfo : ScreenMsgBase
    {
        [JsonProperty("hostIp")]
        public string HostIp { get; set; }
        [JsonProperty("ctrlPort")]
        public int CtrlPort { get; set; }
        [JsonProperty("filePort")]
        public int FilePort { get; set; }
        [JsonProperty("scrcpyPort")]
        public int ScrcpyPort { get; set; }
        [JsonProperty("className")]
        public string ClassName { get; set; }
        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }
        [JsonProperty("ssid")]
        public string SSID { get; set; }
        /// <summary>
        /// Sent as preformatted text; Reply2App fills it in the "yyyy-MM-dd HH:mm:ss" form.
        /// </summary>
        [JsonProperty("loginTime")]
        public string LoginTime { get; set; }
        [JsonProperty("hostIps")]
        public List<IpInfo> HostIps { get; set; }
        /// <summary>
        /// Reply2App sets this to 1.
        /// </summary>
        [JsonProperty("protocol")]
        public int ProtocolVersion { get; set; }
    }
}
