/*
 * Carries a PPT's identity to the app inside a ScreenMsgBase message; Newtonsoft.Json writes the
 * PPTInfo2App under "data" and the client ID under "clientId".
 */
using Com.Zenvelin.Login.MQTTInteraction;
using Newtonsoft.Json;

namespace Com.Zenvelin.Login.Interaction.MQTTInteraction
{
    internal class PPTPlayStateMsg : ScreenMsgBase
    {
        [JsonProperty("data")]
        public PPTInfo2App PPTInfo { get; set; }

        [JsonProperty("clientId")]
        public string ClientID { get; set; }
    }

    /// <summary>
    /// 给app发送的PPT状态
    /// </summary>
    public class PPTInfo2App
    {
        /// <summary>
        /// These lowercase keys fix the wire format, and PPTFileInformation inherits them.
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("md5")]
        public string MD5 { get; set; }
    }
}
