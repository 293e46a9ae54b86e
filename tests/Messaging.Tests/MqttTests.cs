using System.Collections.Concurrent;
using System.Text;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.MQTT.Msgs;
using Com.Zenvelin.MQTTInteraction;
using Com.Zenvelin.MQTTInteraction.Model;
using EventCore;
using Newtonsoft.Json;
using uPLibrary.Networking.M2Mqtt;
using Xunit;

namespace Messaging.Tests
{
    /// <summary>
    /// MsgInterfaces against the local broker (TLS, host and port from iibMate.ini); another client
    /// publishes and listens on the broker.
    /// </summary>
    [Collection("Messaging")]
    public class MqttTests
    {
        private readonly TestEnv env;

        public MqttTests(TestEnv env)
        {
            this.env = env;
        }

        [Fact]
        public void MsgInterfaces_ReceivesSubscribedTopic_OnTheBus_AndPushesToServerSave()
        {
            var onBus = new BlockingCollection<MqttMsgEventData<MqttMsg>>();
            BusEventHanlder handler = (s, e) => onBus.Add(e as MqttMsgEventData<MqttMsg>);
            EventBus.GetInstance().Register<MqttMsgEventData<MqttMsg>>(handler);
            var other = new MqttClient("127.0.0.1", env.MqttPort, true, MqttSslProtocols.TLSv1_2, (a, b, c, d) => true, null);
            var atServer = new BlockingCollection<string>();
            var subscribed = new BlockingCollection<ushort>();
            other.MqttMsgPublishReceived += (s, e) => atServer.Add(Encoding.UTF8.GetString(e.Message));
            other.MqttMsgSubscribed += (s, e) => subscribed.Add(e.MessageId);
            try
            {
                MsgInterfaces.ClientId = "pc-1";
                MsgInterfaces.Pwd = "token-1";
                MsgInterfaces msgs = MsgInterfaces.Instances();
                msgs.Subscribe(MsgInterfaces.FileSubscribe + "pc-1");
                Assert.True(TestEnv.WaitFor(() => MQTTApp.Instances().IsConnected));

                Assert.Equal(0, other.Connect("other", null, null, true, 30));
                other.Subscribe(new[] { MsgInterfaces.ShapePublish }, new byte[] { 1 });
                Assert.True(subscribed.TryTake(out _, 10000));
                // Retained, so it also reaches a subscription that the broker takes after this publish.
                var sent = new MqttMsg { MessageId = "m-1", CommandType = MqttType.FileListChanged };
                other.Publish(MsgInterfaces.FileSubscribe + "pc-1", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(sent)), 1, true);

                Assert.True(onBus.TryTake(out var got, 15000));
                Assert.Equal("m-1", got.MqttMsg.MessageId);
                Assert.Equal(MqttType.FileListChanged, got.MqttMsg.CommandType);

                msgs.PushMsg(new MqttMsg { MessageId = "p-1", CommandType = MqttType.Shape });
                Assert.True(atServer.TryTake(out var pushed, 15000));
                var back = JsonConvert.DeserializeObject<MqttMsg>(pushed);
                Assert.Equal("p-1", back.MessageId);
                Assert.Equal(MqttType.Shape, back.CommandType);
            }
            finally
            {
                EventBus.GetInstance().UnRegister<MqttMsgEventData<MqttMsg>>(handler);
                MsgInterfaces.UnInstances();
            }
        }
    }
}
