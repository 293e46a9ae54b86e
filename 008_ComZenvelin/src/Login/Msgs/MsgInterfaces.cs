/*
 * Queues outgoing MQTT messages and publishes them from one background loop, keeping the ones that
 * need a reply until a matching reply arrives. Instances creates the single shared instance, and
 * its Init wires the MQTTApp events and hands PushThread to a thread. PushMsg adds to msgList and
 * wakes the loop through pushWakeup. PushThread publishes the head of the queue, drops messages
 * that need no reply and moves the rest into sendMsgIds. It republishes pending messages once they
 * are overdue, and MsgInterfaces_MsgReceived removes them when a ClientAnswer or an echo with the
 * same MessageId comes in. ClientId and Pwd must be set before the first Instances call, since
 * Init passes them to MqttApp.Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Event;
using Com.Zenvelin.MQTT.Msgs;
using Com.Zenvelin.Utils;
using EventCore;
using Newtonsoft.Json.Converters;
using Com.Zenvelin.MQTTInteraction;
using Com.Zenvelin.MQTTInteraction.Model;
using Newtonsoft.Json;
using System.Threading;
using System.Dynamic;

namespace Com.Zenvelin.Login.Msgs
{
    /// <summary>
    /// 实时发送消息的接口
    /// </summary>
    public class MsgInterfaces : NotifyObject, IDisposable
    {
        /// <summary>
        /// Pairs the caller's key with a message; PushMsg compares this key, not the MessageId, to
        /// refuse a second queued copy.
        /// </summary>
        public class MsgItem
        {
            string id;
            MqttMsg msg;

            public string Id
            {
                get { return id; }
                set { id = value; }
            }

            public MqttMsg Msg
            {
                get { return msg; }
                set { msg = value; }
            }

            public MsgItem(string id, MqttMsg msg)
            {
                Id = id;
                Msg = msg;
            }
        }

        /// <summary>
        /// Default publish topic: pushTopic starts with this value, and the loop uses PushTopic for
        /// any message whose own PushTopic is empty.
        /// </summary>
        public const string ShapePublish = "server/save";
        //实时p2p发送消息
        public const string P2PPublish = "client/p2p/";
        //实时广播发送消息
        public const string OwnerPublish = "client/broadcast/";
        public const string TokenPublish = "sys/updateToken";

        //订阅所有投屏消息
        public const string ShapeSubscribe = "client/owner/";
        //订阅所有远控消息
        public const string ScreenSubscribe = "client/screen";
        //订阅所有文件下发消息
        public const string FileSubscribe = "client/fileSync/";
        //订阅所有日志收集消息
        public const string LogSubscribe = "client/logUpload/";
        /// <summary>
        /// Static, so changing it redirects every later publish and resend of messages that carry
        /// no topic of their own.
        /// </summary>
        private static string pushTopic = ShapePublish;
        /// <summary>
        /// Auto-reset signal for the push loop: each Set releases one wait, and a Set with no
        /// waiter is kept until the next WaitOne, so a push made while the loop is busy still cuts
        /// its next sleep short.
        /// </summary>
        private static AutoResetEvent pushWakeup = new AutoResetEvent(false);

        /// <summary>
        /// 彼此客户端的id
        /// </summary>
        static string clientId;
        static string pwd;

        /// <summary>
        /// Assigned in Init from BasicUtil.SetThreads and cleared by PushThread itself when its
        /// loop ends because isInit became false.
        /// </summary>
        Thread pushThread;
        /// <summary>
        /// Messages not yet published, in arrival order; guarded by msg_lock and replaced by a new
        /// list on each Init that gets past the isInit check.
        /// </summary>
        List<MsgItem> msgList;
        public List<MsgItem> MsgDic
        {
            get
            {
                return msgList;
            }
        }

        protected MQTTApp MqttApp
        {
            // Resolved on every access, so after MQTTApp.UnInstances in UnInit a later access goes
            // through MQTTApp.Instances again.
            get { return MQTTApp.Instances(); }
        }

        bool isInit;
        public bool IsSynchro
        {
            get
            {
                // The value is true while any message is queued or any message is still awaiting
                // its publish confirmation or its reply.
                return msgList.Count > 0 || resendMsg.Count > 0 || sendMsgIds.Count > 0;
            }
        }

        public bool IsNetError
        {
            // The network flag lives in MQTTApp; NetChangedHandle sets it from bus events and
            // PushThread stalls while it is true.
            get { return MqttApp.IsNetError; }
            set { MqttApp.IsNetError = value; }
        }

        public bool IsInit
        {
            get { return isInit; }
        }

        /// <summary>
        /// 客户端Id
        /// </summary>
        public static string ClientId
        {
            get { return clientId; }
            set { clientId = value; }
        }

        /// <summary>
        /// 秘钥
        /// </summary>
        public static string Pwd
        {
            get { return pwd; }
            set
            {
                if (pwd != value)
                {
                    pwd = value;
                }
                // Setting Pwd while an instance exists also hands the new value straight to its
                // MqttApp, not only to the next Init.
                if (client != null)
                {
                    client.MqttApp.Pwd = value;
                }
            }
        }

        public static string PushTopic
        {
            get { return pushTopic; }
            set { pushTopic = value; }
        }

        #region 静态部分
        private static MsgInterfaces client;
        readonly object msg_lock = new object();
        readonly object dic_lock = new object();
        /// <summary>
        /// Messages keyed by a publish id; OnPublished moves an entry whose id is confirmed into
        /// sendMsgIds. Guarded by dic_lock.
        /// </summary>
        readonly Dictionary<MqttMsg, int> resendMsg = new Dictionary<MqttMsg, int>();
        /// <summary>
        /// Published messages awaiting a reply, keyed by MessageId; PushThread republishes overdue
        /// entries, and an incoming reply or echo with the same id removes them.
        /// </summary>
        readonly Dictionary<string, MqttMsg> sendMsgIds = new Dictionary<string, MqttMsg>();

        /// <summary>
        /// Protected, so instances come from Instances or from the generic subclass.
        /// </summary>
        protected MsgInterfaces() { }

        protected static MsgInterfaces Client
        {
            get { return client; }
            set { client = value; }
        }

        /// <summary>
        /// 实例接口，默认使用自己的服务器
        /// </summary>
        public static MsgInterfaces Instances()
        {
            // The first call both creates and initializes the shared instance; later calls return
            // it as is, even if Init failed and left isInit false.
            if (client == null)
            {
                client = new MsgInterfaces();
                client.Init();
            }
            return client;
        }

        /// <summary>
        /// 释放实例
        /// </summary>
        public static bool UnInstances()
        {
            if (client != null)
            {
                client.UnInit();
                client = null;
            }
            // Credentials are cleared even when no instance exists, so a later Instances call
            // needs them set again.
            Pwd = null;
            ClientId = null;
            // Wakes the push loop so it re-checks isInit at once instead of after its current
            // wait.
            pushWakeup.Set();
            return true;
        }
        #endregion

        public void Subscribe(string topic, byte qos = 2)
        {
            MqttApp.Subscribe(topic, qos);
        }

        public void Unsubscribe(string topic)
        {
            MqttApp.Unsubscribe(topic);
        }

        /// <summary>
        /// 退出之前需要清除
        /// </summary>
        public void CleanScribe()
        {
            MqttApp.CleanScribe();
        }

        /// <summary>
        /// 检查投屏消息是否已同步给二机
        /// </summary>
        public bool CheckIsPushing(string shapeID)
        {
            if (string.IsNullOrEmpty(shapeID))
            {
                return false;
            }
            if (msgList == null)
            {
                return false;
            }
            // The id is matched as a substring of each message's ToString text, first in the
            // queue, then among messages awaiting a reply, then in resendMsg; the first hit
            // returns true.
            if (msgList.Count() > 0)
            {
                // ToList iterates a copy, so the push thread can change the queue while this loop
                // runs.
                foreach (var item in msgList.ToList())
                {
                    if (item.Msg.ToString().Contains(shapeID))
                    {
                        Log.Debug("CheckIsPushing msgList True : " + shapeID);
                        return true;
                    }
                }
            }
            if (sendMsgIds != null && sendMsgIds.Values.Count() > 0)
            {
                foreach (var item in sendMsgIds.Values.ToList())
                {
                    if (item.ToString().Contains(shapeID))
                    {
                        Log.Debug("CheckIsPushing sendMsgIds True : " + shapeID);
                        return true;
                    }
                }
            }
            if (resendMsg != null && resendMsg.Keys.Count() > 0)
            {
                foreach (var item in resendMsg.Keys.ToList())
                {
                    if (item.ToString().Contains(shapeID))
                    {
                        Log.Debug("CheckIsPushing resendMsg True : " + shapeID);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 添加多消息推送
        /// </summary>
        public virtual void PushMsg(string id, MqttMsg msg)
        {
            // Listeners are told before the add; the loop raises IsSynchro again after each pass.
            RaisePropertyChanged("IsSynchro");
            lock (msg_lock)
            {
                // Only queued items are checked: an id whose message was already published and now
                // waits in sendMsgIds can be queued again.
                if (msgList.Find(x => x.Id == id) != null)
                {
                    return;
                }
                msgList.Add(new MsgItem(id, msg));
            }
            // The wake-up comes after the lock is released, so the loop can take the lock at once.
            pushWakeup.Set();
        }

        /// <summary>
        /// 以消息的KeyId添加推送
        /// </summary>
        public void PushMsg(MqttMsg msg)
        {
            // Messages with equal KeyId collapse into one queued item.
            PushMsg(msg.KeyId, msg);
        }

        #region IDisposable 成员
        public virtual void Dispose()
        {
            UnInit();
        }
        #endregion

        protected virtual void OnMsgReceived(string topic, string msg)
        {
            try
            {
                // The raw text is parsed into event data; a MessageId still pending in sendMsgIds
                // marks the message as this client's own, and it is consumed instead of
                // dispatched. A null MessageId is looked up as an empty string, since a Dictionary
                // rejects null keys.
                var data = new MqttMsgEventData<MqttMsg>(msg);
                //自已接受不处理
                if (sendMsgIds.ContainsKey(data.MqttMsg.MessageId ?? ""))
                {
                    sendMsgIds.Remove(data.MqttMsg.MessageId ?? "");
                    return;
                }

                // Dispatch goes through the event bus asynchronously; exceptions here are logged,
                // not rethrown.
                EventBus.GetInstance().AsycTriggerAction(data);
            }
            catch (Exception err)
            {
                Log.Error("OnMsgReceived", err);
            }
        }

        protected virtual void OnPublished(int publishId)
        {
            lock (dic_lock)
            {
                try
                {
                    // ContainsValue and FirstOrDefault both scan the whole dictionary; the
                    // matching message moves into sendMsgIds to wait for its reply. Add throws if
                    // its MessageId is already pending, and the catch logs that.
                    if (resendMsg.ContainsValue(publishId))
                    {
                        var value = resendMsg.FirstOrDefault(x => x.Value == publishId);
                        resendMsg.Remove(value.Key);
                        sendMsgIds.Add(value.Key.MessageId, value.Key);
                    }
                    RaisePropertyChanged("IsSynchro");
                }
                catch (Exception err)
                {
                    Log.Error("OnPublished", err);
                }
            }
        }

        /// <summary>
        /// 初始化socket及消息线程
        /// </summary>
        protected virtual void Init()
        {
            // A second call on an initialized instance does nothing.
            if (isInit)
            {
                return;
            }
            try
            {
                // isInit is set first so PushThread's loop condition holds when it starts; any
                // failure resets it and logs.
                isInit = true;
                EventBus.GetInstance().Register<NetChangedEventData>(NetChangedHandle);
                msgList = new List<MsgItem>();
                MqttApp.Init(ClientId, Pwd);
                MqttApp.Published += new Action<int>(MsgInterfaces_Published);
                MqttApp.MsgReceived += new Action<string, string>(MsgInterfaces_MsgReceived);
                MqttApp.Connectioned += new Action<string>(MqttApp_Connectioned);
                if (pushThread != null)
                {
                    Log.Debug("pushThread is Not Null");
                }
                pushThread = BasicUtil.SetThreads(PushThread);
            }
            catch (Exception err)
            {
                isInit = false;
                Log.Error("MsgInterfaces Init", err);
            }
        }

        /// <summary>
        /// 释放此类资源
        /// </summary>
        protected virtual void UnInit()
        {
            if (isInit)
            {
                // The bus handler and MQTTApp are released before isInit is cleared and the queue
                // emptied; the final Set wakes the loop so it sees isInit false and ends.
                EventBus.GetInstance().UnRegister<NetChangedEventData>(NetChangedHandle);
                MQTTApp.UnInstances();
                isInit = false;
                msgList.Clear();
                pushWakeup.Set();
            }
        }


        protected virtual void OnConnectioned(string message)
        {
            pushWakeup.Set();
        }

        private void PushThread()
        {
            // The loop ends only once UnInit clears isInit; each Set on pushWakeup cuts its waits
            // short.
            while (isInit)
            {
                // While the network is flagged bad or the broker is not connected, nothing is sent
                // and the loop re-checks every five seconds or on the next wake-up.
                if (IsNetError)
                {
                    pushWakeup.WaitOne(5000);
                    continue;
                }
                if (!MqttApp.IsConnected)
                {
                    pushWakeup.WaitOne(5000);
                    continue;
                }
                // One pass takes at most 100 steps; each step either resends overdue pending
                // messages and waits, or publishes one queued message. Example: with 150 queued
                // messages and none overdue, the pass publishes 100, sleeps 2 s, and the next pass
                // publishes the other 50 and stops at the empty queue.
                for (int i = 0; i < 100; i++)
                {
                    #region 启动过多久的时间 如果发送队列超时或是重传次数超过起或是超时重新发一次的错误 对mosquito进行重新连接

                    // Pending messages whose Time is below this value, 5*1000 under the current
                    // GetTickTimes reading, count as overdue and are resent.
                    var resendCutoff = BasicUtil.GetTickTimes() - (5) * 1000;
                    #region 重传消息

                    //发送失败列队
                    if (sendMsgIds.Count > 0)
                    {
                        bool hasSend = false;
                        lock (dic_lock)
                        {
                            // j indexes the dictionary's values; after a failed resend removes an
                            // entry, --j retries the same index on the shrunken dictionary.
                            for (int j = 0; j < sendMsgIds.Count(); j++)
                            {
                                var sentMsg = sendMsgIds.Values.ElementAt(j);
                                if (sentMsg.Time < resendCutoff)
                                {
                                    string resendTopic = string.IsNullOrEmpty(sentMsg.PushTopic) ? PushTopic : sentMsg.PushTopic;
                                    try
                                    {
                                        // Resends use QoS 0 and no retain, as first sends do; a
                                        // failed resend drops the message for good.
                                        MqttApp.Publish(resendTopic, JsonConvert.SerializeObject(sentMsg), 0, false);
                                    }
                                    catch (Exception err)
                                    {
                                        Log.Error("这是一个严重错误,有一条消息无法同步 2 ");
                                        Log.Error(err);
                                        lock (dic_lock)
                                        {
                                            sendMsgIds.Remove(sentMsg.MessageId);
                                        }
                                        --j;
                                        continue;
                                    }
                                    sentMsg.UpdateSendTime();
                                    hasSend = true;
                                }

                                // More than five resends of any one message makes the loop ask
                                // MQTTApp to reconnect, resets every pending message's counters
                                // with RestTime, and ends this scan without waiting.
                                if (sentMsg.ResendTimes > 5)
                                {
                                    MqttApp.ReconnectByTimeOut();
                                    hasSend = false;
                                    foreach (var pair in sendMsgIds)
                                    {
                                        pair.Value.RestTime();
                                    }
                                    break;
                                }
                            }
                        }
                        // After any resend the loop waits up to 2 s and the step counts toward the
                        // 100, so a queued message is published only in a step where no resend
                        // happened.
                        if (hasSend)
                        {
                            pushWakeup.WaitOne(2000);
                            continue;
                        }
                    }

                    #endregion
                    #endregion

                    // An empty queue ends the pass early.
                    if (msgList.Count < 1)
                    {
                        break;
                    }

                    MsgItem item;
                    // Only the head is read under the lock; it stays queued until publishing is
                    // done, so PushMsg still sees its id as queued meanwhile.
                    lock (msg_lock)
                    {
                        item = msgList.First();
                        Log.DebugFormat("[PushThread id:{0},{1},[{2}]", item.Id, msgList.Count, item.Msg.MessageId);
                    }

                    // The local variable hides the static field; a message's own PushTopic
                    // overrides the shared default.
                    string pushTopic = PushTopic;
                    if (!string.IsNullOrEmpty(item.Msg.PushTopic))
                    {
                        pushTopic = item.Msg.PushTopic;
                    }
                    try
                    {
                        MqttApp.Publish(pushTopic, JsonConvert.SerializeObject(item.Msg), 0, false);
                    }
                    catch (Exception err)
                    {
                        // A failed first publish drops the message from the queue without a retry.
                        Log.Error("这是一个严重错误,有一条消息无法同步 ");
                        Log.Error(err);
                        lock (msg_lock)
                        {
                            msgList.Remove(item);
                        }
                        continue;
                    }
                    item.Msg.UpdateSendTime();
                    // Messages of these five command types leave the queue once published; every
                    // other type waits in sendMsgIds until a reply or echo with its MessageId
                    // arrives or a failed resend removes it.
                    switch (item.Msg.CommandType)
                    {
                        //无需应答的消息
                        case MqttType.RemoteOperation:
                        case MqttType.CommandResponse:
                        case MqttType.InfoResponseFromScreen:
                        case MqttType.PPTCommand:
                        case MqttType.DocumentCommand:
                            lock (msg_lock)
                            {
                                msgList.Remove(item);
                            }
                            break;
                        default:
                            lock (dic_lock)
                            {
                                // A message with the same MessageId that is still pending is
                                // replaced by this one.
                                sendMsgIds[item.Msg.MessageId] = item.Msg;
                            }
                            lock (msg_lock)
                            {
                                msgList.Remove(item);
                            }
                            break;
                    }
                }
                // Remaining work pauses the pass 2 s before IsSynchro is raised again.
                if (sendMsgIds.Count > 0 || msgList.Count > 0)
                {
                    Thread.Sleep(2000);
                }
                RaisePropertyChanged("IsSynchro");
                // With an empty queue the loop sleeps up to 5 s or until PushMsg, a connect or
                // UnInit wakes it, then re-checks pending resends.
                if (msgList.Count < 1)
                {
                    pushWakeup.WaitOne(5000);
                }
            }
            pushThread = null;
        }

        private void MsgInterfaces_Published(int publishId)
        {
            OnPublished(publishId);
        }

        private void MsgInterfaces_MsgReceived(string topic, string msg)
        {
            var mqttMsg = JsonConvert.DeserializeObject<MqttMsg>(msg);
            // A ClientAnswer is the reply that closes a pending message; it is never passed on,
            // even when its id matches nothing pending.
            if (mqttMsg.CommandType == MqttType.ClientAnswer)
            {
                Log.Debug("服务器回复消息：" + msg);
                lock (dic_lock)
                {
                    sendMsgIds.Remove(mqttMsg.MessageId ?? "");
                }
                return;
            }

            // A message whose MessageId is still pending is this client's own publish coming back
            // and is dropped.
            if (sendMsgIds.ContainsKey(mqttMsg.MessageId ?? ""))
            {
                Log.Debug("自身发送消息：" + msg);
                lock (dic_lock)
                {
                    sendMsgIds.Remove(mqttMsg.MessageId ?? "");
                }
                return;
            }
            OnMsgReceived(topic, msg);
        }

        /// <summary>
        /// Net change events only update MQTTApp's flag; PushThread polls it.
        /// </summary>
        private void NetChangedHandle(object sender, IEventData eventData)
        {
            var netData = eventData as NetChangedEventData;
            if (netData != null)
            {
                IsNetError = netData.IsError;
            }
        }

        private void MqttApp_Connectioned(string message)
        {
            OnConnectioned(message);
        }


    }

    /// <summary>
    /// 实时发送消息的接口
    /// </summary>
    public class MsgInterfaces<TMqtt> : MsgInterfaces where TMqtt : MqttMsg
    {
        /// <summary>
        /// Creates the requested subtype only when no instance exists and both ClientId and Pwd are
        /// non-blank; an existing instance is returned cast to TMsgInter, which throws
        /// InvalidCastException if it is of another type.
        /// </summary>
        public static TMsgInter Instances<TMsgInter>() where TMsgInter : MsgInterfaces<TMqtt>
        {
            if (Client == null && !string.IsNullOrWhiteSpace(ClientId) && !string.IsNullOrWhiteSpace(Pwd))
            {
                Client = Activator.CreateInstance(typeof(TMsgInter)) as TMsgInter;
            }
            if (Client == null)
            {
                // Reached when there is no instance and a credential is missing.
                throw new ArgumentNullException("Client or Pwd Is Null");
            }
            return (TMsgInter)Client;
        }
    }
}
