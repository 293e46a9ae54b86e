/*
 * Packages a document's state for the app inside a ScreenMsgBase message, which Newtonsoft.Json
 * writes under the "data" and "clientId" keys.
 */
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.MQTTInteraction;
using Newtonsoft.Json;

namespace Com.Zenvelin.Login.Interaction.MQTTInteraction
{
    /// <summary>
    /// 文档状态通知消息
    /// </summary>
    internal class DocumentStateMsg : ScreenMsgBase
    {
        /// <summary>
        /// DocInfo2App adds no members to DocumentMsg.
        /// </summary>
        [JsonProperty("data")]
        public DocInfo2App DocInfo { get; set; }
        [JsonProperty("clientId")]
        public string ClientID { get; set; }
    }

    /// <summary>
    /// 给app发送的文档状态
    /// </summary>
    internal class DocInfo2App : DocumentMsg
    {

    }
}
