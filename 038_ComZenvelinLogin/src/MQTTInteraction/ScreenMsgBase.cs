/*
 * Base for screen messages; adds a sender name and a numeric timestamp to the MqttMsg JSON.
 */
using Com.Zenvelin.MQTTInteraction.Model;
using Newtonsoft.Json;

namespace Com.Zenvelin.Login.MQTTInteraction
{
    class ScreenMsgBase : MqttMsg
    {
        [JsonProperty("from")]
        public string From { get; set; }
        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }
    }
}
