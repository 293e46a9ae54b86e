/*
 * Models one MQTT message: an id, a user, a message id, a type, a JSON body, a command type and a
 * push topic.
 */
namespace Com.Zenvelin.SQLite.Model
{
    /// <summary>
    /// Mqtt消息模型
    /// </summary>
    public class MqttMsgModel : ModelBase
    {
        /// <summary>
        /// Never reassigned in this class, so PushTopic returns "" rather than null when no topic
        /// is set.
        /// </summary>
        private string defaultTopic = "";

        private long id;
        public override long Id { get => id; set => id = value; }
        private string userId;
        public string UserId { get => userId; set => userId = value; }
        private string messageId;
        [Newtonsoft.Json.JsonProperty("messageId", Order = 0)]
        public string MessageId { get => messageId; set => messageId = value; }
        public string MessageType { get; set; }
        public string MessageJson { get; set; }
        private MqttType commandType;

        /// <summary>
        /// DefaultValueHandling.Ignore drops commandType from the JSON when it holds the enum's
        /// default value, 0.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("commandType", DefaultValueHandling = Newtonsoft.Json.DefaultValueHandling.Ignore)]
        public MqttType CommandType { get => commandType; set => commandType = value; }
        private string pushTopic;
        public string PushTopic
        {
            get
            {
                return string.IsNullOrEmpty(pushTopic) ? defaultTopic : pushTopic;
            }
            set
            {
                pushTopic = value;
            }
        }
    }
}
