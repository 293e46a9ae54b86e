/*
 * Keeps one shared, lazily created object that links this client to an MQTT broker and starts a
 * log upload when a log message arrives. StartTask stores the token as the password, builds a
 * fresh client id from the name, registers a handler on the event bus and subscribes to two topics
 * keyed by the current user's id. StopTask undoes those steps in reverse order. Both methods share
 * the isStart flag and the topics list. Restart runs a stop followed by a start on a thread-pool
 * thread.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.Login.MQTTInteraction;
using Com.Zenvelin.Login.Windows;
using Com.Zenvelin.MQTT.Msgs;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.SC.Network.RDEP;
using EventCore;
using Zenvelin.LogUpLoad;

namespace Com.Zenvelin.Login.Tasks
{
    class MqttTask : LogObject
    {
        private static MqttTask main;
        public static MqttTask Main
        {
            get
            {
                if (main == null)
                {
                    main = new MqttTask();
                }
                return main;
            }
        }
        /// <summary>
        /// True only after StartTask finishes every step; StopTask clears it, so a second stop does
        /// nothing.
        /// </summary>
        private bool isStart = false;
        /// <summary>
        /// Holds the topics the last start subscribed to, so StopTask can unsubscribe exactly
        /// those.
        /// </summary>
        private readonly System.Collections.Generic.List<string> topics = new System.Collections.Generic.List<string>();

        public MqttTask()
        {
        }

        public void StartTask(string name,string token)
        {
            try
            {                
                Log.Debug("MqttTask StartTask:" + name + " - " + isStart.ToString())
                ;
                // The token is stored before the early return below, so a kept session still gets
                // the new password.
                MsgInterfaces.Pwd = token;
                if (isStart)
                {
                    // A running client whose id begins with the same name is kept; for example,
                    // name "alice" with ClientId "alice3f2a…" returns here.
                    if (MsgInterfaces.ClientId.StartsWith(name)) return;
                    StopTask();
                    System.Threading.Thread.Sleep(2000);
                }
                // The "N" format gives 32 hex digits without hyphens, so each start gets a unique
                // id that still begins with name, which the check above relies on.
                MsgInterfaces.ClientId = name + Guid.NewGuid().ToString("N");

                EventBus.GetInstance().Register<MqttMsgEventData<LogMsg>>(new BusEventHanlder(MqttMsgEvent));
                                
                topics.Clear();
                // If CurUser is not set, the exception is caught below and isStart stays false.
                topics.Add("client/logUpload/" + GlobalProperty.Instance.CurUser.Id.ToString());
                topics.Add("client/broadcast/" + GlobalProperty.Instance.CurUser.Id.ToString());
                foreach (var topic in topics)
                {
                    LogMsgInterfaces.Instances().Subscribe(topic, (byte)MqttConst.EnumQosLevel.exactlyOnce);
                }
                isStart = true;
            }
            catch (Exception ex)
            {
                Log.Error("MqttTask StartTask", ex);
            }finally
            {
                Log.Debug("MqttTask StartTask End:" + name);
            }
        }
        public void StopTask()
        {
            if (!isStart) return;
                        
            isStart = false;
            // A new delegate over the same method is passed; whether the bus matches it to the
            // registered one depends on EventBus.
            EventBus.GetInstance().UnRegister<MqttMsgEventData<LogMsg>>(new BusEventHanlder(MqttMsgEvent));
            foreach (var topic in topics)
            {
                LogMsgInterfaces.Instances().Unsubscribe(topic);
            }
            MsgInterfaces.UnInstances();
          
        }

        public void Restart(string name,string token)
        {
            // Running on the thread pool keeps the two-second pause off the caller's thread.
            Task.Run(() =>
            {

                if (isStart)
                {
                    StopTask();
                    System.Threading.Thread.Sleep(2000);
                }

                StartTask(name,token);
            });
        }

        private void MqttMsgEvent(object sender, IEventData eventData)
        {
            MqttMsgEventData<LogMsg> ed = eventData as MqttMsgEventData<LogMsg>;
            if (ed == null) return;

            // At least two days are uploaded; Days 0 becomes 2, and Days 7 stays 7.
            int days = Math.Max(2, ed.MqttMsg.Days);
            LogUpLoadTask.Main.StartUploadLog(days, (int)MqttConst.EnumQosLevel.exactlyOnce);
        }
    }
}
