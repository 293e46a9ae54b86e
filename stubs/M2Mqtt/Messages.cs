// Small working replacement for M2Mqtt's message types (the library is not served): the CONNACK codes and
// the event arguments that MqttClient raises, only the members the project reads.
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// CONNACK 返回码(MQTT 3.1.1)
    /// </summary>
    public static class MqttMsgConnack
    {
        public const byte CONN_ACCEPTED = 0x00;
        public const byte CONN_REFUSED_PROT_VERS = 0x01;
        public const byte CONN_REFUSED_IDENT_REJECTED = 0x02;
        public const byte CONN_REFUSED_SERVER_UNAVAILABLE = 0x03;
        public const byte CONN_REFUSED_USERNAME_PASSWORD = 0x04;
        public const byte CONN_REFUSED_NOT_AUTHORIZED = 0x05;
    }

    /// <summary>
    /// 收到的 PUBLISH
    /// </summary>
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public string Topic { get; }
        public byte[] Message { get; }
        public bool DupFlag { get; }
        public byte QosLevel { get; }
        public bool Retain { get; }

        public MqttMsgPublishEventArgs(string topic, byte[] message, bool dupFlag, byte qosLevel, bool retain)
        {
            Topic = topic;
            Message = message;
            DupFlag = dupFlag;
            QosLevel = qosLevel;
            Retain = retain;
        }
    }

    /// <summary>
    /// 自己的 PUBLISH 已发出(QoS 0)或已被确认(QoS 1/2)
    /// </summary>
    public class MqttMsgPublishedEventArgs : EventArgs
    {
        public ushort MessageId { get; }
        public bool IsPublished { get; }

        public MqttMsgPublishedEventArgs(ushort messageId, bool isPublished)
        {
            MessageId = messageId;
            IsPublished = isPublished;
        }
    }

    /// <summary>
    /// SUBACK
    /// </summary>
    public class MqttMsgSubscribedEventArgs : EventArgs
    {
        public ushort MessageId { get; }
        public byte[] GrantedQoSLevels { get; }

        public MqttMsgSubscribedEventArgs(ushort messageId, byte[] grantedQosLevels)
        {
            MessageId = messageId;
            GrantedQoSLevels = grantedQosLevels;
        }
    }

    /// <summary>
    /// UNSUBACK
    /// </summary>
    public class MqttMsgUnsubscribedEventArgs : EventArgs
    {
        public ushort MessageId { get; }

        public MqttMsgUnsubscribedEventArgs(ushort messageId)
        {
            MessageId = messageId;
        }
    }
}
