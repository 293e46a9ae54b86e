namespace Com.Zenvelin.MQTT.Msgs
{
    /// <summary>
    /// MQTT常量
    /// </summary>
    public class MqttConst
    {
        /// <summary>
        /// 消息服务质量等级，与MQTT协议的QoS取值相同
        /// </summary>
        public enum EnumQosLevel : byte
        {
            atMostOnce = 0,
            atLeastOnce = 1,
            exactlyOnce = 2,
        }
    }
}
