/*
 * Keeps one process-wide MQTT connection over TLS 1.2 and restores it when it drops. Init stores
 * the client id and password, builds the M2Mqtt client, hooks its events and hands Connect to
 * BasicUtil.SetThreads; a successful Connect subscribes the per-client topic plus every topic
 * saved in subscribeDictionary. A refused or failed connect, or a closed connection, starts
 * reconnectTimer, whose Reconnect retries under lockClient, waits while IsNetError is set and,
 * after more than ten failures, tears everything down and runs Init again. UnInit ends this cycle
 * by clearing isInit and unhooking the client.
 */
using log4net;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using uPLibrary.Networking.M2Mqtt.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Timers;

using Com.Zenvelin.Constant;
using Com.Zenvelin.MQTTInteraction.Model;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.MQTTInteraction
{
    public class MQTTApp : IDisposable
    {
        /// <summary>
        /// The single instance handed out by Instances; UnInstances sets it back to null.
        /// </summary>
        private static MQTTApp client;
        private readonly ILog log = LogManager.GetLogger("MQTTApp");
        private MqttClient mqttClient;
        /// <summary>
        /// Held by Init, Reconnect and the teardown part of UnInit so that building, retrying and
        /// closing the client do not interleave; C# locks are reentrant, which lets Reconnect reach
        /// Init and UnInit through ReconnectByTimeOut while holding it.
        /// </summary>
        private readonly object lockClient = new object();

        /// <summary>
        /// Maps the message id of a SUBSCRIBE to its topic; it is also the list OnConnected
        /// subscribes again after every successful connect, so entries stay after the SUBACK
        /// arrives.
        /// </summary>
        private readonly Dictionary<UInt16, string> subscribeDictionary = new Dictionary<UInt16, string>();
        /// <summary>
        /// Maps the message id of a pending UNSUBSCRIBE to its topic; the entry is removed when the
        /// broker acknowledges it.
        /// </summary>
        private readonly Dictionary<UInt16, string> unsubscribeDictionary = new Dictionary<UInt16, string>();

        #region 字段

        private string clientId = "PC";
        private bool isNetError;
        private string pwd;
        /// <summary>
        /// Counts failed Reconnect attempts in a row; it tags the client id of each retry,
        /// stretches the retry interval and triggers a full reinitialisation once it passes 10.
        /// </summary>
        private int recount;

        /// <summary>
        /// True between a successful Init and UnInit; Connect, Reconnect and the ConnectionClosed
        /// handler schedule or run retries only while it is set.
        /// </summary>
        private bool isInit;

        /// <summary>
        /// Auto-reset event that cuts short Reconnect's five-second wait; the IsNetError setter and
        /// UnInit set it.
        /// </summary>
        private AutoResetEvent reconnectWakeup = new AutoResetEvent(false);

        /// <summary>
        /// 默认的服务器与端口取自设置(iibMate.ini 的 BaseService、MqHostPort，登录后由服务端下发)
        /// </summary>
        private static string MqHostName => Constants.BaseService;

        private static int MqHostPort => Constants.MqHostPort;

        private string hostName;
        private int hostPort = -1;

        /// <summary>
        /// True while there is no open connection for CloseMqttClient to close: it starts true,
        /// OnConnected clears it, and CloseMqttClient and the ConnectionClosed handler set it
        /// again.
        /// </summary>
        private bool isClosed = true;

        private System.Timers.Timer reconnectTimer;
        #endregion

        #region 属性

        /// <summary>
        /// False when no client has been built yet, so callers need not check for null first.
        /// </summary>
        public bool IsConnected { get { return mqttClient != null && mqttClient.IsConnected; ; } }

        public string ClientId {
            get { return clientId; }
            set { clientId = value; }
        }

        public string Pwd {
            get { return pwd; }
            set { if (pwd != value) { pwd = value; } }
        }

        public bool IsNetError {
            get { return isNetError; }
            // Setting the flag also signals reconnectWakeup, so a Reconnect loop waiting on the network
            // re-checks it at once.
            set { isNetError = value;reconnectWakeup.Set(); }
        }

        public string HostName {
            get {
                // An unset or empty host name falls back to Constants.BaseService; the value is
                // read only when Init builds the client, so a change takes effect at the next
                // Init.
                if (string.IsNullOrEmpty(hostName)) return MqHostName;

                return hostName;
            }
            set { hostName = value; }
        }
        public int HostPort {
            get {
                // -1 is the "not set" marker, so the port falls back to Constants.MqHostPort; like
                // HostName it is read only by Init.
                if (hostPort == -1) return MqHostPort;

                return hostPort;
            }
            set { hostPort = value; }
        }

        #endregion

        #region 方法

        /// <summary>
        /// Routes the library trace (errors and information) into this log at debug level and
        /// creates reconnectTimer stopped; no client exists until Init.
        /// </summary>
        private MQTTApp() {
            try {
                Trace.TraceListener = MqttTrace;
                Trace.TraceLevel = TraceLevel.Error | TraceLevel.Information;
                reconnectTimer = BasicUtil.SetTimers(Reconnect, 100);
                reconnectTimer.Stop();
            } catch (System.Net.Sockets.SocketException ex) {
                log.Error("MQTTApp Instance", ex);
            } catch (Exception ex) {
                log.Error("MQTTApp Instance", ex);
                mqttClient = null;
            }
        }

        /// <summary>
        /// Creates the instance on the first call and returns the same one until UnInstances drops
        /// it.
        /// </summary>
        public static MQTTApp Instances() {
            if (client == null) client = new MQTTApp();

            return client;
        }

        /// <summary>
        /// Tears down the current connection, if any, and forgets the instance so the next
        /// Instances call starts fresh; it returns true in every case.
        /// </summary>
        public static bool UnInstances() {
            if (client != null) {
                client.UnInit();
                client = null;
            }
            return true;
        }

        /// <summary>
        /// Does its work only on the first call after construction or UnInit; later calls return
        /// true without touching the client. An empty password returns false and leaves isInit
        /// false, so Init can be called again. The result does not depend on whether the broker
        /// accepts the connection, since Connect is handed to BasicUtil.SetThreads and its outcome
        /// only drives the retry timer.
        /// </summary>
        public bool Init(string clientid = null, string pwd = null) {
            try {
                lock (lockClient) {
                    log.Debug("Init: lock mqttClient");
                    if (!isInit) {

                        if (!string.IsNullOrEmpty(clientid)) ClientId = clientid;

                        if (string.IsNullOrEmpty(pwd)) {
                            Pwd = null;
                            log.Error("MQTT pwd is null!");

                            return false;
                        }
                        Pwd = pwd;

                        isInit = true;
                        log.Info("----------------MQTTApp Init-----------------------");

                        // The third argument turns on TLS; RemoteCertificateValidate decides
                        // whether the server certificate is accepted and
                        // UserCertificateSelectionCallback offers no client certificate.
                        mqttClient = new MqttClient(HostName, HostPort, true, MqttSslProtocols.TLSv1_2,
                            RemoteCertificateValidate, UserCertificateSelectionCallback);
                        mqttClient.ConnectionClosed += MqttClient_ConnectionClosed;
                        mqttClient.MqttMsgPublished += MqttClient_MqttMsgPublished;
                        mqttClient.MqttMsgPublishReceived += MqttClient_MqttMsgPublishReceived;
                        mqttClient.MqttMsgSubscribed += MqttClient_MqttMsgSubscribed;
                        mqttClient.MqttMsgUnsubscribed += MqttClient_MqttMsgUnsubscribed;
                        mqttClient.ProtocolVersion = MqttProtocolVersion.Version_3_1_1;

                        // UnInit sets reconnectTimer to null, so an Init after UnInit must build
                        // it again before Connect can schedule retries.
                        if (reconnectTimer == null) {
                            reconnectTimer = BasicUtil.SetTimers(Reconnect, 100);
                            reconnectTimer.Stop();
                        }
                        BasicUtil.SetThreads(() => {
                            Connect();
                        }, null);
                        log.Info("----------------MQTTApp Init End-----------------------");

                        // Network-change events from the bus feed IsNetError, which Reconnect
                        // waits on.
                        EventCore.EventBus.GetInstance().Register<Event.NetChangedEventData>(NegChangedHandle);
                    }
                }
                log.Debug("Init: lock mqttClient End");

                return isInit;
            } catch (Exception ex) {
                log.Error("MQTTApp Init", ex);
            }

            return false;
        }

        /// <summary>
        /// 资源释放
        /// </summary>
        public void Dispose() {
            UnInit();
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="topic"></param>
        /// <param name="msg"></param>
        /// <param name="qos"></param>
        /// <param name="retain"></param>
        /// <returns></returns>
        public int Publish(string topic, string msg, byte qos = 0, bool retain = false) {
            // Returns -1 without sending when there is no client or it is not connected, otherwise
            // the message id from the library; the text goes out as UTF-8 bytes and only its first
            // 300 characters are logged.
            if (mqttClient == null) return -1;

            log.Debug(msg.Substring(0, Math.Min(msg.Length, 300)));
            byte[] sendMsg = System.Text.Encoding.UTF8.GetBytes(msg);

            if (mqttClient.IsConnected) {

                return mqttClient.Publish(topic, sendMsg, qos, retain);
            }

            return -1;
        }

        /// <summary>
        /// 订阅消息
        /// </summary>
        /// <param name="topic"></param>
        /// <param name="qos"></param>
        public void Subscribe(string topic, byte qos = 0) {
            log.Info("Subscribe:" + topic);

            if (mqttClient == null) {
                log.Info("Subscribe mqttClient is null:" + topic);
                return;
            }
            if (string.IsNullOrEmpty(topic)) {
                log.Info("Subscribe topic is null:" + topic);
                return;
            }
            // The id of this single-topic request is stored so the SUBACK handler can log the
            // topic and OnConnected can send it again after a reconnect; Subscribes returns 0 when
            // it rejects its input.
            UInt16 messageId = Subscribes(new[] { topic }, new byte[] { qos });
            subscribeDictionary.Add(messageId, topic);

            log.Info("Subscribe end:" + topic);
        }

        /// <summary>
        /// Checks that both arrays are non-empty and of equal length, logging and returning 0
        /// otherwise; for example one topic with two QoS levels is rejected before it reaches the
        /// library.
        /// </summary>
        private UInt16 Subscribes(string[] topics, byte[] qosLevels) {
            if (topics == null || topics.Length == 0) {
                log.Error("Subscribe Topics Is Null or Zero");
                return 0;
            }
            if (qosLevels == null || qosLevels.Length == 0) {
                log.Error("Subscribe qosLevels Is Null or Zero");
                return 0;
            }
            if (qosLevels.Length != topics.Length) {
                log.Error("Subscribe qosLevels Length NotEquals Topics");
                return 0;
            }

            return mqttClient.Subscribe(topics, qosLevels);
        }

        /// <summary>
        /// 清空订阅
        /// </summary>
        public void CleanScribe() {
            // Sends one UNSUBSCRIBE for every recorded topic and forgets them, so later reconnects
            // no longer restore them; the id of that request is not tracked in
            // unsubscribeDictionary.
            if (mqttClient == null) return;

            if (subscribeDictionary.Count > 0) {
                mqttClient.Unsubscribe(subscribeDictionary.Values.ToArray());
                subscribeDictionary.Clear();
            }
            subscribeDictionary.Clear();
        }

        /// <summary>
        /// 取消订阅消息
        /// </summary>
        /// <param name="topic"></param>
        public void Unsubscribe(string topic) {
            if (mqttClient == null) return;

            // The pending request is tracked by message id until MqttClient_MqttMsgUnsubscribed
            // sees its acknowledgement.
            UInt16 messageId = mqttClient.Unsubscribe(new[] { topic });
            unsubscribeDictionary.Add(messageId, topic);
            // Every entry for this topic is removed, so a reconnect no longer restores it; the
            // keys are copied to a list first because changing a Dictionary while enumerating it
            // throws.
            foreach (UInt16 key in subscribeDictionary.Where(p => p.Value == topic).Select(p => p.Key).ToList()) {
                subscribeDictionary.Remove(key);
            }
        }

        /// <summary>
        /// 超时处理：结束并重新开始TCP连接
        /// </summary>
        public void ReconnectByTimeOut() {

            // Topics are copied first because UnInit clears subscribeDictionary; once Init
            // connects again, OnConnected subscribes them anew.
            List<string> savedTopics = subscribeDictionary.Values.ToList();
            // When called from Reconnect, lockClient is already held; UnInit and Init lock it
            // again on the same thread, which the reentrant C# lock allows.
            UnInit();
            // Saved topics are kept under keys from the top of the range so that message ids of
            // the new client do not clash with them.
            for (int i = 0; i < savedTopics.Count; i++) {
                // With three saved topics the keys become 65535, 65534 and 65533.
                subscribeDictionary.Add((UInt16)(UInt16.MaxValue - i), savedTopics[i]);
            }

            Thread.Sleep(2000);

            // Uses the stored ClientId and Pwd; with an empty Pwd Init returns false and the
            // instance stays uninitialised.
            Init(ClientId, Pwd);
        }

        protected virtual void OnConnected(string clientid = null) {
            try {
                // Marking the connection open lets a later CloseMqttClient close it, and stopping
                // the timer ends any pending retries.
                isClosed = false;
                if (reconnectTimer != null) reconnectTimer.Stop();

                if (string.IsNullOrWhiteSpace(clientid)) clientid = ClientId;

                List<String> topics = new List<string>();
                List<byte> qos = new List<byte>();

                // All topics go in one SUBSCRIBE at QoS 0. The first is the per-client topic built
                // from the id actually used to connect, so a retry with ClientId PC and recount 2
                // subscribes client/p2p/PC-2.
                topics.Add("client/p2p/" + clientid);
                qos.Add(0);
                try {
                    if (subscribeDictionary.Count > 0) {
                        for (int i = 0; i < subscribeDictionary.Count; i++) {
                            qos.Add(0);
                            topics.Add(subscribeDictionary.ElementAt(i).Value);
                        }
                    }
                } catch (Exception e) {
                    LogUtil.Log.Error(e);
                }

                Subscribes(topics.ToArray(), qos.ToArray());

                log.InfoFormat("重新订阅成功：[{0}-{1}]", topics.Count, topics);

                if (Connectioned != null) Connectioned("重连成功:");
            } catch (Exception ex) {
                log.Error("OnConnected", ex);
            }
        }

        /// <summary>
        /// Returns true only when the broker accepts the CONNECT, after which OnConnected
        /// subscribes. It connects with user name Token, password Pwd, a persistent session (clean
        /// session false) and a 60-second keep-alive. Any failure, a refusal included, ends in the
        /// catch, which schedules the next Reconnect while the instance is initialised.
        /// </summary>
        private bool Connect(string clientid = null) {
            try {
                log.Debug("mqttClient Connect:");
                if (string.IsNullOrEmpty(Pwd)) {
                    log.Error("MQTTAPP Connect Pwd is null!");
                    return false;
                }
                if (string.IsNullOrEmpty(clientid)) clientid = ClientId;

                log.Debug("mqttClient Connect:" + clientid);
                //client.Connect 连接未CONNECT成功时，disconnect不返回结果，需另启线程
                byte mqttMsgConnack = mqttClient.Connect(clientid, "Token", Pwd, false, 60);

                // A non-zero CONNACK return code is a refusal; a bad user name or password refusal
                // also passes Pwd to PipeInterfaces.PushTokenInvalid and raises bus event 201
                // carrying Pwd.
                if (mqttMsgConnack > 0) {
                    if (mqttMsgConnack == MqttMsgConnack.CONN_REFUSED_USERNAME_PASSWORD) {
                        PipeInterfaces.Instances().PushTokenInvalid(Pwd, null);
                        EventCore.EventBus.GetInstance().AsycTriggerId(new EventCore.EventData<string>(
                                     201L, Pwd));
                    }
                    log.Debug("Connect mqttMsgConnack.ReturnCode:" + mqttMsgConnack);
                    // isClosed is cleared first because CloseMqttClient returns at once while it
                    // is set, and the refused client must still be closed.
                    isClosed = false;
                    CloseMqttClient();
                    // The throw sends a refusal through the same catch as a socket failure, so
                    // both schedule a retry.
                    throw new Exception();
                }

                log.Debug("mqttClient Connect End:" + clientid);
                OnConnected(clientid);

                return true;
            } catch (Exception ex) {
                log.Debug("mqttClient Connect Error:" + clientid);
                log.Error("mqttClient.Connect:" + clientid, ex);

                if (isInit) {
                    if (reconnectTimer != null) {
                        // The wait grows with the failure count: recount 0 to 9 gives 3000 ms, and
                        // recount 10, the last try before reinitialisation, gives 3000 × 2 = 6000
                        // ms.
                        reconnectTimer.Interval = 3000 * (recount / 10 + 1);
                        reconnectTimer.Start();
                    }
                } else { UnInit(); }
            }
            return false;
        }

        /// <summary>
        /// Runs on the timer under lockClient. It waits while the network is flagged as down,
        /// checked every five seconds or when reconnectWakeup is set.
        /// </summary>
        private void Reconnect() {
            try {
                log.Debug("Reconnect: lock mqttClient Begin");
                lock (lockClient) {
                    log.Debug("Reconnect: lock mqttClient");

                    if (!isInit) {
                        log.Info("Reconnect: isInit is False");
                        return;
                    }
                    // Leaves the loop once the network is no longer flagged as failing or once
                    // UnInit has cleared isInit and set reconnectWakeup.
                    while (isInit) {
                        if (!IsNetError) break;

                        log.Error("MQTTApp Reconnect 网络错误");
                        reconnectWakeup.WaitOne(5000);
                    }
                    if (IsConnected) return;

                    // recount reaches 11 only after the attempts numbered 0 through 10 have all
                    // failed; the next tick then rebuilds the client from scratch and resets the
                    // count.
                    if (recount > 10) {
                        log.Info(string.Format("重连超过10次，发起重新初始化"));
                        recount = 0;
                        ReconnectByTimeOut();
                        return;
                    }

                    // Each retry connects under a numbered id, for example PC-0, then PC-1 after
                    // one failure, while ClientId itself stays unchanged.
                    string tmpId = string.Format("{0}-{1}", ClientId, recount);
                    if (Connect(tmpId)) {
                        log.Info(string.Format("第{0}次重连 [{1}] 成功", recount, tmpId));
                        recount = 0;
                    } else {
                        log.Error(string.Format("第{0}次重连 失败", recount));
                        recount++;
                    }
                }
                log.Debug("Reconnect: lock mqttClient End");

            } catch (Exception ex) {
                log.Error(string.Format("第{0}次重连", recount), ex);
            }
        }

        /// <summary>
        /// 销毁链接
        /// </summary>
        private void UnInit() {
            try {
                log.Info("UnInit: lock mqttClient");
                // isInit is cleared and reconnectWakeup set before taking the lock, so a Reconnect holding the
                // lock leaves its wait loop and releases it.
                if (!isInit) return;

                isInit = false;
                reconnectWakeup.Set();
                lock (lockClient) {
                    log.Info("----------------MQTTApp UnInit-----------------------");

                    // Handlers are detached before closing so callbacks from the closing client,
                    // such as ConnectionClosed restarting the timer, no longer reach this
                    // instance.
                    if (mqttClient != null) {
                        mqttClient.ConnectionClosed -= MqttClient_ConnectionClosed;
                        mqttClient.MqttMsgPublished -= MqttClient_MqttMsgPublished;
                        mqttClient.MqttMsgPublishReceived -= MqttClient_MqttMsgPublishReceived;
                        mqttClient.MqttMsgSubscribed -= MqttClient_MqttMsgSubscribed;
                        mqttClient.MqttMsgUnsubscribed -= MqttClient_MqttMsgUnsubscribed;

                        CloseMqttClient();
                    }


                }
                log.Info("UnInit: lock mqttClient End");
                // Saved topics and pending unsubscribes are dropped, and reconnectTimer is
                // released so the next Init creates a new one.
                subscribeDictionary.Clear();
                unsubscribeDictionary.Clear();

                if (reconnectTimer != null) {
                    reconnectTimer.Stop();
                    reconnectTimer = null;
                }

            } catch (Exception ex) {
                log.Error("MQTTApp UnInit", ex);
            }
        }

        private void CloseMqttClient() {
            try {
                // The isClosed guard makes the close run once per connection. The client reference
                // is kept while isInit is set, so Reconnect can call Connect on the same client
                // again; after UnInit it becomes null.
                if (isClosed) return;
                isClosed = true;

                log.Info("CloseMqttClient:" + mqttClient);
                if (mqttClient != null) {
                    MqttClientReflection.Close(mqttClient);

                    if (!isInit) {
                        mqttClient = null;
                    }
                }
            } catch (Exception ex) {
                log.Error("CloseMqttClient Error: " + ex);
            }
        }

        #endregion

        #region 事件

        /// <summary>
        /// 收到MQTT消息
        /// </summary>
        public event Action<string, string> MsgReceived;


        public event Action<string> ConnectionClosed;


        public event Action<string> Connectioned;

        /// <summary>
        /// 消息发布成功
        /// </summary>
        public event Action<int> Published;

        /// <summary>
        /// Drops the pending entry once the broker acknowledges the UNSUBSCRIBE; ids not in the
        /// dictionary, such as the one from CleanScribe, are ignored.
        /// </summary>
        private void MqttClient_MqttMsgUnsubscribed(object sender, MqttMsgUnsubscribedEventArgs e) {
            try {
                if (unsubscribeDictionary.ContainsKey(e.MessageId)) {
                    unsubscribeDictionary.Remove(e.MessageId);
                }
            } catch (Exception ex) {
                log.Error("MqttClient_MqttMsgUnsubscribed Error: " + ex);
            }
        }

        /// <summary>
        /// Only logs the topic; the entry stays so the topic is restored after a reconnect. Ids not
        /// found, such as that of the SUBSCRIBE sent by OnConnected, log nothing.
        /// </summary>
        private void MqttClient_MqttMsgSubscribed(object sender, MqttMsgSubscribedEventArgs e) {
            try {
                if (subscribeDictionary.ContainsKey(e.MessageId)) {
                    string subscribe = subscribeDictionary[e.MessageId];
                    log.Info("订阅消息成功:" + subscribe);
                }
            } catch (Exception ex) {
                log.Error("MqttClient_MqttMsgSubscribed Error: " + ex);
            }
        }

        private void MqttClient_MqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e) {
            try {
                log.Info("收到订阅消息成功");
                // Empty or missing payloads are dropped without raising MsgReceived; others are
                // decoded as UTF-8 and passed on with their topic.
                if (e.Message == null || e.Message.Length == 0) return;

                string recMsg = System.Text.Encoding.UTF8.GetString(e.Message);

                if (MsgReceived != null) MsgReceived(e.Topic, recMsg);
            } catch (Exception ex) {
                log.Error("MqttClient_MqttMsgPublishReceived Error: " + ex);
            }
        }

        private void MqttClient_MqttMsgPublished(object sender, MqttMsgPublishedEventArgs e) {
            try {
                // Forwards the id of each message the library reports as published.
                if (Published != null) Published(e.MessageId);
            } catch (Exception ex) {
                log.Error("MqttClient_MqttMsgPublished Error: " + ex);
            }
        }

        //1. 连接突然断开，触发此事件；2. MQTT判断自己超过时间没有发送保持链接消息时，使得接收方主动关闭连接
        private void MqttClient_ConnectionClosed(object sender, EventArgs e) {
            // isClosed is set so a later CloseMqttClient does not close this connection again, and
            // while initialised the retry timer is restarted at a one-second interval instead of
            // the growing interval Connect uses.
            try {
                if (ConnectionClosed != null) ConnectionClosed("连接已断开");
                isClosed = true;
                string info = string.Format("MqttClient_ConnectionClosed - IsInit:[{0}],IsNetError:[{1}] ", isInit, IsNetError);
                log.Info(info);
                info = "断开的原因可能是网络异常，也可能是发送消息的的权限不够,还有一种可能是被踢了，需要做一下排查，暂时先继续重连";

                log.Info(info); //第一次重连超过10次，则TCP链接失效，开始执行清理动作
                if (isInit && reconnectTimer != null) {
                    reconnectTimer.Stop();
                    reconnectTimer.Interval = 1000;
                    reconnectTimer.Start();
                }

            } catch (Exception ex) {

                log.Error("MqttClient_ConnectionClosed", ex);
            }
        }

        /// <summary>
        /// SSL证书校验回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="cert"></param>
        /// <param name="chain"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        private static bool RemoteCertificateValidate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error) {
            // With Constants.IsTest any server certificate is accepted; otherwise it is accepted
            // only when SslPolicyErrors is None, so a name mismatch alone rejects it.
            if (Constants.IsTest) {
                LogUtil.Log.Debug("Warning, trust any certificate:" + error);
                return true;
            } else {
                return error == SslPolicyErrors.None;
            }
        }

        /// <summary>
        /// 客户端证书认证回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="targetHost"></param>
        /// <param name="localCertificates"></param>
        /// <param name="remoteCertificate"></param>
        /// <param name="acceptableIssuers"></param>
        /// <returns></returns>
        private X509Certificate UserCertificateSelectionCallback(object sender, string targetHost, X509CertificateCollection localCertificates, X509Certificate remoteCertificate, string[] acceptableIssuers) {
            // Returning null offers no client certificate during the TLS handshake.
            return null;
        }

        private void MqttTrace(string format, object[] args) {
            log.Debug(string.Format(format, args));
        }

        /// <summary>
        /// Ignores bus events of any other type; a NetChangedEventData updates IsNetError, whose
        /// setter also wakes a waiting Reconnect.
        /// </summary>
        private void NegChangedHandle(object sender, EventCore.IEventData eventData) {
            Event.NetChangedEventData data = eventData as Event.NetChangedEventData;
            if (data != null) IsNetError = data.IsError;
        }
        #endregion
    }
}
