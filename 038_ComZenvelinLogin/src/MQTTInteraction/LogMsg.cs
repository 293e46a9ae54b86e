/*
 * MQTT message type for log requests; Days is 2 unless it is set.
 */
using Com.Zenvelin.MQTTInteraction.Model;

namespace Com.Zenvelin.Login.MQTTInteraction
{
    class LogMsg : MqttMsg
    {
        private int days = 2;

        public int Days
        {
            get
            {
                return days;
            }
            set
            {
                days = value;
            }
        }
    }
}
