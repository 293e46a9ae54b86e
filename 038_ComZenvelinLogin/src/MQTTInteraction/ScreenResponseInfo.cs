/*
 * Envelope that Reply2App publishes: the connection details in data, the command it answers, and
 * the sender's MQTT client id.
 */
using Newtonsoft.Json;

namespace Com.Zenvelin.Login.MQTTInteraction
{
    class ScreenResponseInfo : ScreenMsgBase
    {
        [JsonProperty("data")]
        public InteractionInfo Data { get; set; }
        [JsonProperty("triggerCommand")]
        public int TriggerCommand { get; set; }
        [JsonProperty("clientId")]
        public string ClientID { get; set; }
    }
}
