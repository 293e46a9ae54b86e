/*
 * Event payload that keeps an MQTT message as raw text and turns it into T on the first read of
 * MqttMsg, caching the result; converters are used only when at least one was passed.
 */
using Com.Zenvelin.MQTTInteraction.Model;
using EventCore;
using Newtonsoft.Json;

namespace Com.Zenvelin.MQTT.Msgs
{
    //接收到的MQTT消息
    public class MqttMsgEventData<T> : EventData where T : MqttMsg
    {
        private readonly string strMsg;

        public string StrMsg { get { return strMsg; } }

        private T msg;

        public T MqttMsg
        {
            get
            {
                // A JSON null leaves msg null, so each read deserialises again; malformed JSON
                // throws here, not in the constructor.
                if (msg == null) msg = MsgInit();
                return msg;
            }
        }

        private readonly JsonConverter[] convert;
        public MqttMsgEventData(string msg, params JsonConverter[] curConverts)
        {
            strMsg = msg;
            convert = curConverts;
        }

        private T MsgInit()
        {
            if (convert != null && convert.Length > 0)
                return JsonConvert.DeserializeObject<T>(StrMsg, convert);

            return JsonConvert.DeserializeObject<T>(StrMsg);
        }
    }
}
