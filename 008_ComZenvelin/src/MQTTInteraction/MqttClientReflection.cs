/*
 * Looks up MqttClient's Close method once, public or not, and invokes it on a separate task,
 * waiting at most three seconds so a hanging close cannot block the caller; Wait rethrows a
 * failure from Close only if it happens within that time, and the method always returns null.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using M2Mqtt = uPLibrary.Networking.M2Mqtt;

namespace Com.Zenvelin.MQTTInteraction
{
    internal class MqttClientReflection
    {
        private static readonly MethodInfo _close;

        static MqttClientReflection() {
            MqttClient = Assembly.GetAssembly(typeof(M2Mqtt.MqttClient)).GetType("uPLibrary.Networking.M2Mqtt.MqttClient");

            _close = MqttClient.GetMethod("Close", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
        }

        private static Type MqttClient { get; set; }

        public static object Close(M2Mqtt.MqttClient mqttClient) {

            var task = new Task(() => {
                _close.Invoke(mqttClient, new object[] { });
            });
            task.Start();
            task.Wait(3000);
            return null;
        }
    }
}
