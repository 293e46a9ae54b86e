/*
 * Carries JSON text messages between this process and its peers over a PipeServer channel, either
 * as the listening side or as a client. Outgoing text goes into a shared queue that a background
 * send loop drains one item at a time once the link is up. Incoming text packets go into a second
 * queue that a receive loop parses: each one either records the peer's announced name or is handed
 * to registered handlers by its numeric type. Peers that announce a name are tracked under that
 * name so messages can be aimed at them, and messages for a name that has no connection yet are
 * held until it registers. Init must run before either loop exists (Instances does this), and
 * Start must create the channel before anything is actually delivered.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.SC.Network.RDEP.Packet;
using Com.Zenvelin.Utils;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Com.Zenvelin.NamedPipe
{
    /// <summary>
    /// One shared instance is kept in a static field and obtained through Instances or
    /// Instances&lt;T&gt;. Dispose and UnInstances both tear it down through UnInit.
    /// </summary>
    public class PipeInterfaces : LogObject, IDisposable
    {
        /// <summary>
        /// OnConnected and server-mode Start set this to true, and a client-side disconnect sets it
        /// to false. SendMsg reads it to choose between holding and waking, and SendThread reads it
        /// to decide whether to wait.
        /// </summary>
        public bool IsConnected
        {
            get { return isConnected; }
            set { isConnected = value; }
        }
        /// <summary>
        /// OnConnected increments this and OnDisConnected decrements it, so it is the number of
        /// connect events minus disconnect events. It is not clamped at zero.
        /// </summary>
        public int ConnectCount
        {
            get { return connectCount; }
            set { connectCount = value; }
        }
        /// <summary>
        /// This is the name a client announces in its type-0 handshake. The receiving side files
        /// the connection under this name in commDic.
        /// </summary>
        public string PipeClientName
        {
            get
            {
                // A null, empty or whitespace name falls back to Constants.ClientName, and the
                // fallback is stored. For example, after assigning "  ", the next read stores and
                // returns Constants.ClientName, and later reads skip this branch.
                if (string.IsNullOrWhiteSpace(pipeClientName))
                {
                    pipeClientName = Constants.ClientName;
                }
                return pipeClientName;
            }
            set
            {
                // Only a changed value does any work. Assigning the current name again sends
                // nothing.
                if (pipeClientName != value)
                {
                    pipeClientName = value;
                    // While connected, the new name is announced at once. Otherwise it goes out
                    // with the next OnConnected.
                    if (IsConnected)
                    {
                        SendClientName();
                    }
                }
            }
        }

        private int connectCount;
        private string pipeClientName;
        /// <summary>
        /// Raised by Service_DisConnected after the communicator has already been removed from its
        /// name list. The sender is this instance when isService is true, and otherwise the peer's
        /// registered name or "Other".
        /// </summary>
        public event EventHandler<ConnectedEventArgs> DisConnected;
        /// <summary>
        /// Raised for every connection event the channel reports, including events whose
        /// IsConnected is false.
        /// </summary>
        public event EventHandler<ConnectedEventArgs> Connected;
        /// <summary>
        /// The singleton returned by Instances. UnInstances clears it so that a later Instances
        /// call builds a new one.
        /// </summary>
        private static PipeInterfaces client;
        /// <summary>
        /// Controls both background loops and every Send* builder. Init sets it, UnInit clears it,
        /// and each loop leaves its while condition on the next check after it turns false.
        /// </summary>
        private bool isInit;
        /// <summary>
        /// Created lazily by Start. Stop sets it to null, and so does OnDisConnected when a client
        /// is not reconnecting.
        /// </summary>
        private PipeServer service;
        private bool isConnected;
        /// <summary>
        /// Guards only the lazy creation of service in both Start overloads, so concurrent first
        /// calls build one channel and subscribe its three handlers once.
        /// </summary>
        private object lockService = new object();
        /// <summary>
        /// Callbacks that ReturnMsg invokes for every message that is not a name handshake.
        /// Register refuses duplicates.
        /// </summary>
        private List<NamePipeHandler> pipeHandlers = new List<NamePipeHandler>();
        /// <summary>
        /// Outgoing FIFO shared by callers and SendThread. Additions and removals lock on the list
        /// itself, and SendThread always takes the head item.
        /// </summary>
        private List<PipeMsg> sendMsgs = new List<PipeMsg>();
        /// <summary>
        /// Maps each announced peer name to the communicators that announced it. Several
        /// connections may share one name. An entry can remain with an empty list after all its
        /// connections drop, and CheckClientConnteced treats such an entry as not connected.
        /// </summary>
        private Dictionary<string, List<Communicator>> commDic;

        /// <summary>
        /// When true, a client-side disconnect calls service.ReStart instead of discarding the
        /// channel. Stop clears it, and the port overload of Start sets it again.
        /// </summary>
        public bool ReConnected
        {
            get { return reConnected; }
            set { reConnected = value; }
        }

        private bool reConnected = true;
        /// <summary>
        /// Messages addressed by name to a peer with no live connection yet. ReciveThread moves a
        /// name's list into sendMsgs, aimed at the new connection, when that name registers.
        /// </summary>
        private Dictionary<string, List<string>> nameClientMsg = new Dictionary<string, List<string>>();

        protected PipeInterfaces()
        {
            sendMsgs = new List<PipeMsg>();
            // commDic exists from construction onward, before Init runs, so name-based sends and
            // CheckClientConnteced work even before the loops are set up.
            commDic = new Dictionary<string, List<Communicator>>();
        }

        /// <summary>
        /// ////客户端
        /// </summary>
        /// <returns></returns>
        public static PipeInterfaces Instances()
        {
            // Builds the singleton lazily and runs Init, so both loops are set up before the
            // caller receives it. Later calls return the same object without running Init again.
            if (client == null)
            {
                client = new PipeInterfaces();
                client.Init();
            }
            return client;
        }

        /// <summary>
        /// Creates the singleton as subclass T through Activator.CreateInstance, which requires T
        /// to have a public parameterless constructor. If a singleton already exists and is not a
        /// T, the as cast returns null rather than a new instance.
        /// </summary>
        public static T Instances<T>() where T : PipeInterfaces
        {
            if (client == null)
            {
                client = (T)Activator.CreateInstance(typeof(T));
                client.Init();
            }
            return client as T;
        }

        /// <summary>
        /// Tears down the singleton through UnInit, which also stops the channel, and clears the
        /// field. It returns true whether or not an instance existed.
        /// </summary>
        public static bool UnInstances()
        {
            if (client != null)
            {
                client.UnInit();
                client = null;
            }
            return true;
        }

        /// <summary>
        /// Runs the same teardown as UnInit. The static client field is left set, so Instances
        /// keeps returning this instance afterwards.
        /// </summary>
        public void Dispose()
        {
            UnInit();
        }
        /// <summary>
        /// Starts the channel on a named pipe. In server mode IsConnected becomes true at once, so
        /// queued messages can be sent as soon as clients attach. In client mode it stays false
        /// until the channel's Connected event reaches OnConnected.
        /// </summary>
        public void Start(string pipeName_, bool isServer_ = false)
        {
            Log.Info("PipeInterfaces Start：" + pipeName_);
            // The lock makes a single caller create the channel and attach Service_Received,
            // Service_Connected and Service_DisConnected. Concurrent first calls therefore cannot
            // build two channels or subscribe twice.
            lock (lockService)
            {
                if (service == null)
                {
                    service = new PipeServer();
                    service.Received += Service_Received;
                    service.Connected += Service_Connected;
                    service.DisConnected += Service_DisConnected;
                }
            }
            // Starts on one channel object are serialized. IsConnected is assigned before
            // service.Start, so a Connected event raised during the start is not overwritten
            // afterwards.
            lock (service)
            {
                IsConnected = isServer_;
                service.Start(pipeName_, isServer_);
                Log.Info("PipeInterfaces Start End：" + pipeName_);
            }
        }
        /// <summary>
        /// Starts the channel on a port. IsConnected takes the boolean that service.Start returns,
        /// and ReConnected is re-armed after an earlier Stop.
        /// </summary>
        public void Start(int port, bool isServer_ = false)
        {
            Log.Info("PipeInterfaces Start：" + port);
            lock (lockService)
            {
                if (service == null)
                {
                    service = new PipeServer();
                    service.Received += Service_Received;
                    service.Connected += Service_Connected;
                    service.DisConnected += Service_DisConnected;
                }
            }
            lock (service)
            {
                IsConnected = service.Start(port, isServer_);
                ReConnected = true;
                Log.Info("PipeInterfaces Start End：" + IsConnected);
            }
            // isService records the role given here. It decides whether DisConnected subscribers
            // receive this instance or a peer name as sender.
            isService = isServer_;
        }
        /// <summary>
        /// Clears ReConnected before stopping, so OnDisConnected, if it runs for this shutdown,
        /// discards the channel instead of calling ReStart. IsConnected is not changed here.
        /// </summary>
        public void Stop()
        {
            Log.Info("PipeInterfaces Stop：");
            if (service != null)
            {
                ReConnected = false;
                service.Stop();
                service = null;
            }
        }

        public void Register(NamePipeHandler pipeHandler)
        {
            // Delegates compare by target and method, so the same method on the same object is
            // registered only once. The log line records the runtime type of the handler's
            // MethodInfo.
            if (pipeHandlers.Contains(pipeHandler))
            {
                Log.Info("Already Register:" + pipeHandler.Method.GetType());
                return;
            }
            Log.Info("Register:" + pipeHandler.Method.GetType());
            pipeHandlers.Add(pipeHandler);
        }

        /// <summary>
        /// Removes one matching delegate. A delegate that was never registered is ignored.
        /// ReturnMsg iterates a copy, so a handler may unregister itself while it is being called.
        /// </summary>
        public void UnRegister(NamePipeHandler pipeHandler)
        {
            Log.Info("UnRegister:" + pipeHandler.Method.GetType());
            pipeHandlers.Remove(pipeHandler);
        }

        /// <summary>
        /// Every outgoing message passes through here. When offline, isResend decides whether the
        /// message waits in sendMsgs or is discarded, and the send loop is not woken because it
        /// cannot send until OnConnected signals it. When online, the message is queued and
        /// sendWakeup is set. For example, SendMsg(text, null, false) while disconnected drops the
        /// text.
        /// </summary>
        public virtual void SendMsg(string msg, Communicator comm = null, bool isResend = true)
        {
            if (!IsConnected)
            {
                if (isResend)
                {
                    lock (sendMsgs) { sendMsgs.Add(new PipeMsg { Msg = msg, Comm = comm }); }
                    Log.Debug("isResend: Length:" + msg.Length);
                }
                return;
            }
            // The log shows at most the first 30 characters. Math.Min keeps Substring in range, so
            // a 12-character message logs all 12.
            Log.Debug("SendMsg: " + msg.Substring(0, Math.Min(30, msg.Length)));
            lock (sendMsgs) { sendMsgs.Add(new PipeMsg { Msg = msg, Comm = comm }); }
            sendWakeup.Set();
        }

        /// <summary>
        /// A blank name sends untargeted. A registered name receives one copy on each of its
        /// communicators. An unknown name, or a name with no live connection, has the message
        /// parked. For example, sending "x" to "Board" before Board connects stores ["x"] under
        /// that name; when Board later announces itself, ReciveThread queues "x" for that
        /// connection.
        /// </summary>
        public virtual void SendMsg(string msg, string clientName)
        {
            if (string.IsNullOrWhiteSpace(clientName))
            {
                SendMsg(msg);
            }
            else
            {
                if (CheckClientConnteced(clientName))
                {
                    // Each copy goes through the default overload with isResend true, so a copy
                    // made while offline is queued, not dropped.
                    foreach (var comm in commDic[clientName])
                    {
                        SendMsg(msg, comm);
                    }
                }
                else
                {
                    // An existing list is reused, so earlier parked messages stay ahead of this
                    // one and go out in the order they were parked.
                    List<string> msgs = new List<string>();
                    if (nameClientMsg.ContainsKey(clientName))
                    {
                        msgs = nameClientMsg[clientName];
                    }
                    msgs.Add(msg);
                    nameClientMsg[clientName] = msgs;
                }
            }
        }

        public bool CheckClientConnteced(string clientName)
        {
            // Returns true only when the name exists and still has at least one communicator. A
            // name whose connections have all dropped counts as not connected, so messages to it
            // are parked again.
            return commDic.Keys.Contains(clientName) && commDic[clientName].Count > 0;
        }
        #region  ---事件---

        /// <summary>
        /// Guards additions to reciveMsg in OnReceived and the head removal in ReciveThread.
        /// </summary>
        private readonly object msg_lock = new object();
        /// <summary>
        /// Incoming queue of (delivering communicator, text) pairs in arrival order. Init creates
        /// it.
        /// </summary>
        private List<KeyValuePair<Communicator, string>> reciveMsg;
        /// <summary>
        /// These fields hold the Thread objects that BasicUtil.SetThreads returns for the two
        /// loops. UnInit only drops these references; the loops end when they next see isInit
        /// false.
        /// </summary>
        private Thread reciveThread;
        private Thread sendThread;

        /// <summary>
        /// Auto-reset events release one wait per Set. A Set with no waiter is kept until the next
        /// WaitOne, so a signal sent just before a loop starts waiting is not lost.
        /// </summary>
        private AutoResetEvent receiveWakeup = new AutoResetEvent(false);
        private AutoResetEvent sendWakeup = new AutoResetEvent(false);
        /// <summary>
        /// Only the port overload of Start assigns this field.
        /// </summary>
        private bool isService;

        /// <summary>
        /// Forwards every received packet to the virtual OnReceived, so subclasses can act on it
        /// before it is queued.
        /// </summary>
        private void Service_Received(object sender, ReceivedEventArgs e)
        {
            Log.Info("Service_Received:");
            OnReceived(e.Comm, e.Packet);
        }

        /// <summary>
        /// Finds which name owned the departing communicator and removes it from that list in
        /// place, then runs OnDisConnected and raises DisConnected. Any exception on this path is
        /// logged and not rethrown.
        /// </summary>
        private void Service_DisConnected(object sender, ConnectedEventArgs e)
        {
            try
            {
                string key = null;

                key = GetCommunicators(e.Comm, out List<Communicator> comms);
                if (comms != null)
                {
                    comms.Remove(e.Comm);
                }
                // A communicator that never announced a name is reported under the key "Other".
                key = string.IsNullOrWhiteSpace(key) ? "Other" : key;
                OnDisConnected(e.Comm);
                if (DisConnected != null)
                {
                    // Subscribers receive different sender types by role: this instance when
                    // isService is true, otherwise a string key. They must handle both.
                    DisConnected(isService ? this : (object)key, e);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Service_DisConnected", ex);
            }
        }

        private void Service_Connected(object sender, ConnectedEventArgs e)
        {
            // OnConnected runs only for events that report a live connection. Connected
            // subscribers see every event and have to check e.IsConnected themselves.
            if (e.IsConnected)
            {
                OnConnected(e.Comm);
            }
            if (Connected != null)
            {
                Connected(this, e);
            }
        }

        /// <summary>
        /// The client name goes out first and is queued ahead of anything held while offline.
        /// Setting sendWakeup then flushes everything queued during the outage.
        /// </summary>
        protected virtual void OnConnected(Communicator comm)
        {
            // IsConnected turns true before the name is announced, so SendClientName's call to
            // SendMsg takes the online path and wakes the send loop itself.
            IsConnected = true;
            ConnectCount++;
            SendClientName();
            if (sendMsgs == null)
            {
                return;
            }
            sendWakeup.Set();
        }
        /// <summary>
        /// Every disconnect lowers the counter. With no channel, the instance is only marked
        /// offline. A client goes offline and then either restarts its channel or discards it,
        /// depending on ReConnected. A server leaves IsConnected unchanged, so its send loop keeps
        /// draining the queue after one peer leaves.
        /// </summary>
        protected virtual void OnDisConnected(Communicator comm)
        {
            Log.Info("OnDisconnected....");
            ConnectCount--;
            if (service == null)
            {
                IsConnected = false;
                return;
            }
            if (!service.IsServer)
            {
                IsConnected = false;
                if (ReConnected)
                {
                    service.ReStart();
                }
                else
                {
                    service = null;
                }
            }
        }

        /// <summary>
        /// Only TextPacket bodies are queued; any other packet type is ignored here. The append and
        /// the wakeup happen under msg_lock. The communicator's hash code in the log matches the
        /// one SendThread logs for the same connection.
        /// </summary>
        protected virtual void OnReceived(Communicator comm, IPacket ipacket)
        {
            var tp = ipacket as TextPacket;
            if (tp != null)
            {
                string msg = tp.Body.Text;
                lock (msg_lock)
                {
                    Log.Debug(string.Format("{0}:OnReceived: Length:{1}", comm.GetHashCode(), msg?.Length));
                    reciveMsg.Add(new KeyValuePair<Communicator, string>(comm, msg));
                    receiveWakeup.Set();
                }
            }
        }

        /// <summary>
        /// Running Init again does nothing. isInit is set before the loops are created, so their
        /// while(isInit) condition already holds on the first check. The receive queue is created
        /// here, so packets must not be queued before Init.
        /// </summary>
        protected void Init()
        {
            Log.Info("PipeInterfaces Init:" + isInit);
            if (isInit)
            {
                return;
            }
            isInit = true;
            reciveMsg = new List<KeyValuePair<Communicator, string>>();
            reciveThread = BasicUtil.SetThreads(ReciveThread);
            sendThread = BasicUtil.SetThreads(SendThread);
            Log.Info("PipeInterfaces Init End:" + isInit);
        }

        /// <summary>
        /// Clears isInit first, then sets both wakeups. Loops parked in WaitOne return at once
        /// instead of after up to 5 seconds, see the flag and exit. Outgoing messages, handlers and
        /// the name registry are then discarded, and Stop closes the channel. nameClientMsg and
        /// reciveMsg are not cleared here.
        /// </summary>
        protected void UnInit()
        {
            Log.Info("PipeInterfaces UnInit:" + isInit);
            if (!isInit)
            {
                return;
            }
            isInit = false;
            if (reciveThread != null)
            {
                reciveThread = null;
            }
            receiveWakeup.Set();
            if (sendThread != null)
            {
                sendThread = null;
            }
            sendWakeup.Set();
            lock (sendMsgs) { sendMsgs.Clear(); }
            pipeHandlers.Clear();
            commDic.Clear();
            Stop();
        }

        /// <summary>
        /// Dispatches to a ToList snapshot, so handlers that Register or UnRegister during dispatch
        /// do not disturb the loop. A handler that throws is logged by its Target, and the
        /// remaining handlers still run. The sender passed to handlers is the communicator that
        /// delivered the message.
        /// </summary>
        private void ReturnMsg(object sender, int type, string msg)
        {
            foreach (var pipeHandler in pipeHandlers.ToList())
            {
                try
                {
                    pipeHandler(sender, type, msg);
                }
                catch (Exception ex)
                {
                    Log.Error("pipeHandler:" + pipeHandler.Target, ex);
                }
            }
        }

        /// <summary>
        /// Consumes reciveMsg in arrival order. The head entry is read and processed, and only then
        /// removed, so OnReceived can keep appending behind it. Empty text becomes type 2 with a
        /// null message. JSON whose type works out to 0 is treated as a name registration. Any
        /// other type goes to the handlers together with the raw JSON.
        /// </summary>
        private void ReciveThread()
        {
            while (isInit)
            {
                try
                {
                    // While the queue is empty, the loop waits up to 5 seconds or until OnReceived
                    // or UnInit signals it, then checks isInit again.
                    if (reciveMsg.Count < 1)
                    {
                        receiveWakeup.WaitOne(5000);
                        continue;
                    }
                    KeyValuePair<Communicator, string> reciveItems = reciveMsg.First();
                    if (string.IsNullOrEmpty(reciveItems.Value))
                    {
                        // Handlers receive type 2 and a null message for an empty or null body, so
                        // they cannot read any payload for this case.
                        ReturnMsg(reciveItems.Key, 2, null);
                    }
                    else
                    {
                        try
                        {
                            // Malformed JSON, or a message without a "type" key (a
                            // KeyNotFoundException from dic["type"]), throws here. The inner catch
                            // logs it, and the entry is still removed below, so one bad message
                            // does not block the queue.
                            Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(reciveItems.Value);
                            int type = 0;
                            // The "0" prefix turns a null value into "0" and leaves digits
                            // unchanged. For example, 35 becomes "035" and parses to 35, null
                            // gives "0", and a value such as "-3" or "abc" becomes "0-3" or
                            // "0abc", which fails to parse and leaves type at 0.
                            int.TryParse("0" + dic["type"], out type);
                            if (type == 0)
                            {
                                // A missing or blank Name means nothing is registered. The message
                                // is then dropped without reaching any handler.
                                string name = dic.GetValue("Name")?.ToString() ?? "";
                                if (!string.IsNullOrWhiteSpace(name))
                                {
                                    Log.Info($"客户端：{name} 连接成功，HashCode:{reciveItems.Key.GetHashCode()}");
                                    // Several connections can announce the same name, and each one
                                    // is appended to that name's list, so a named send fans out to
                                    // all of them.
                                    if (commDic.ContainsKey(name))
                                    {
                                        commDic[name].Add(reciveItems.Key);
                                    }
                                    else
                                    {
                                        List<Communicator> comms = new List<Communicator>();
                                        comms.Add(reciveItems.Key);
                                        commDic.Add(name, comms);
                                    }
                                    // Parked messages for this name are queued to this connection
                                    // only, in the order they were parked. The parked list is then
                                    // emptied, so a later connection with the same name does not
                                    // receive them again.
                                    if (nameClientMsg.ContainsKey(name))
                                    {
                                        foreach (var item in nameClientMsg[name])
                                        {
                                            lock (sendMsgs) { sendMsgs.Add(new PipeMsg { Msg = item, Comm = reciveItems.Key }); }
                                        }
                                        nameClientMsg[name].Clear();
                                        sendWakeup.Set();
                                    }
                                }
                            }
                            else
                            {
                                // Handlers get the original JSON string, not the parsed
                                // dictionary, so each handler parses the fields it needs.
                                ReturnMsg(reciveItems.Key, type, reciveItems.Value);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error("JsonConvert.DeserializeObject", ex);
                        }
                    }
                    // The head is removed under msg_lock, the same lock OnReceived holds while
                    // appending.
                    lock (msg_lock)
                    {
                        reciveMsg.RemoveAt(0);
                    }
                    // The one-millisecond sleep yields between items, so a burst of messages does
                    // not keep this loop busy.
                    Thread.Sleep(1);
                }
                catch (Exception ex)
                {
                    Log.Error("ReciveThread", ex);
                }
            }
            Log.Debug("ReciveThread End");
        }
        /// <summary>
        /// Drains sendMsgs from the head while the instance is initialized. It idles while offline
        /// or while the queue is empty, waking on sendWakeup or every 5 seconds. Each item is
        /// removed only after Send returns. Items with a Comm go to that connection, and the rest
        /// use the channel's untargeted Send. When there is no channel, the item is removed without
        /// being sent.
        /// </summary>
        private void SendThread()
        {
            // tempItems remembers the item in flight, so the ObjectDisposedException handler knows
            // which item and which connection to drop.
            PipeMsg tempItems = null;
            while (isInit)
            {
                try
                {
                    if (!IsConnected)
                    {
                        sendWakeup.WaitOne(5000);
                        continue;
                    }
                    if (sendMsgs.Count < 1)
                    {
                        sendWakeup.WaitOne(5000);
                        continue;
                    }
                    PipeMsg sendItems;
                    lock (sendMsgs) { sendItems = sendMsgs.First(); }
                    tempItems = sendItems;
                    // A null entry is removed and skipped, so it cannot stay at the head of the
                    // queue.
                    if (sendItems == null)
                    {
                        Log.Debug("SendThread Item Is NULL");
                        lock (sendMsgs) { sendMsgs.Remove(sendItems); }
                        continue;
                    }
                    Log.Debug($"SendThread: {sendItems.Comm?.GetHashCode()} Length:{sendItems.Msg?.Length}");
                    if (service != null)
                    {
                        if (sendItems.Comm != null)
                        {
                            service.Send(sendItems.Comm, sendItems.Msg);
                        }
                        else
                        {
                            service.Send(sendItems.Msg);
                        }
                    }
                    // Removal is by reference, so it takes out exactly the item that was just
                    // sent, even if callers appended more items meanwhile.
                    lock (sendMsgs) { sendMsgs.Remove(sendItems); }
                    Thread.Sleep(1);
                }
                catch (ObjectDisposedException ex)
                {
                    // A send to a disposed connection discards the item and removes that
                    // connection from its name list, so later named sends no longer aim at it. The
                    // loop then continues with the next item.
                    Log.Error(ex.Message);
                    if (sendMsgs != null)
                    {
                        lock (sendMsgs) { sendMsgs.Remove(tempItems); }
                        GetCommunicators(tempItems.Comm, out List<Communicator> comms);
                        if (comms != null)
                        {
                            comms.Remove(tempItems.Comm);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // For any other failure the item stays at the head of the queue, and the next
                    // pass tries it again.
                    Log.Error("SendThread", ex);
                }
            }
        }

        /// <summary>
        /// Scans commDic linearly and returns the first name whose list contains comm. The list
        /// itself is also returned, so callers can remove from it in place. Both outputs are null
        /// when no name holds the communicator.
        /// </summary>
        private string GetCommunicators(Communicator comm, out List<Communicator> comms)
        {
            if (commDic == null)
            {
                comms = null;
                return null;
            }
            foreach (var item in commDic)
            {
                if (item.Value.Contains(comm))
                {
                    comms = item.Value;
                    return item.Key;
                }
            }
            comms = null;
            return null;
        }

        /// <summary>
        /// Only a client announces its name; in the server role this returns without sending. The
        /// announcement goes through SendMsg with no target and resend on, so an announcement made
        /// while offline waits in the queue.
        /// </summary>
        private void SendClientName()
        {
            if (service.IsServer)
            {
                return;
            }
            var text = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "type", PipeMsgType.None },
                { "Name", PipeClientName },
            });
            SendMsg(text);
        }

        #endregion

        #region  ---服务端发消息---
        /// <summary>
        /// Every message builder below follows the same pattern. While isInit is true, it
        /// serializes a dictionary with a "type" taken from PipeMsgType, and many builders OR in
        /// FromService in the server role. When isInit is false, the builder logs or does nothing.
        /// Exceptions are logged, never rethrown. For example, on a server type is (uint)PushToken
        /// | (uint)FromService, while on a client or before Start it is (uint)PushToken alone. This
        /// message also carries Constants.BaseService and Constants.MqHostPort.
        /// </summary>
        public void SendToken(string token = "", Communicator comm = null)
        {
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        {"type", (uint)PipeMsgType.PushToken | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0)},
                        {"service",Constants.BaseService},
                        {"port",Constants.MqHostPort},
                        {"Token",token},
                    });
                    SendMsg(text, comm);
                }
                else
                {
                    Log.Info("SendToken isInit is False");
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendToken", ex);
            }
        }

        /// <summary>
        /// The user information string is placed under LoginUser exactly as given. The type carries
        /// the FromService bit in the server role.
        /// </summary>
        public void SendUserInfo(string userInfo, Communicator comm = null)
        {
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.PushLoginUser | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0)},
                        { "LoginUser", userInfo},
                    });
                    SendMsg(text, comm);
                }
                else
                {
                    Log.Info("SendUserInfo isInit is False");
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendToken", ex);
            }
        }
        /// <summary>
        /// Handle, X, Y, width and height are converted to strings with ToString, which uses the
        /// current culture. HandWriteStatus becomes 1 for true and 0 for false. For example, a rect
        /// at (100.5, 20) sized 800 by 600 gives "100.5", "20", "800" and "600" under a culture
        /// with a dot decimal separator.
        /// </summary>
        public virtual void SendWhiteBoardWayLogin(int handle, Rect rect, bool handWriteStatus, WhiteboardType type, Communicator comm = null)
        {
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.OpenWhiteBoardLogin | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                        { "Handle", handle.ToString() },
                        { "StartPointX", rect.Location.X.ToString() },
                        { "StartPointY", rect.Location.Y.ToString() },
                        { "HandWriteStatus", handWriteStatus ? 1 : 0 },
                        { "WhiteboardType", type },
                        { "ParentWidth",rect.Width.ToString()},
                        { "ParentHeight",rect.Height.ToString()}
                    });
                    SendMsg(text, comm);
                }
                else
                {
                    Log.Info("SendLogin isInit is False");
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendLogin", ex);
            }

        }

        /// <summary>
        /// 展示批注工具和资源位置
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="pHandle"></param>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="parentWidth"></param>
        /// <param name="parentHeight"></param>
        /// <param name="comm"></param>
        public virtual void SendResourceLogin(int handle, int pHandle, double left, double top, double parentWidth = 1920, double parentHeight = 1080, Communicator comm = null)
        {
            // Handle, PHandle, left and top are sent as strings, while ParentWidth and
            // ParentHeight stay numeric. When the sizes are omitted they default to 1920 by 1080.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.OpenResourceLogin | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                        { "Handle", handle.ToString() },
                        { "PHandle", pHandle.ToString() },
                        { "StartPointX", left.ToString() },
                        { "StartPointY", top.ToString() },
                        { "ParentWidth",parentWidth},
                        { "ParentHeight",parentHeight}
                    });
                    SendMsg(text, comm);
                }
                else
                {
                    Log.Info("SendResourceLogin isInit is False");
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendResourceLogin", ex);
            }
        }
        /// <summary>
        /// 隐藏登录窗口
        /// </summary>
        /// <param name="comm"></param>
        public virtual void SendLogin(Communicator comm = null)
        {
            // This builder sends only the Login type, with no payload fields.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        //隐藏登录窗体
                        { "type", (uint)PipeMsgType.Login | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                    });
                    SendMsg(text, comm);
                }
                else
                {
                    Log.Info("SendLogin isInit is False");
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendLogin", ex);
            }
        }

        /// <summary>
        /// This login message has no target parameter and is always queued untargeted. Phone and
        /// password go into the JSON exactly as given.
        /// </summary>
        public virtual void SendLogin(string phone, string pwd)
        {
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.Login | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                        {"LoginPhone",phone},
                        {"LoginPwd",pwd},
                    });
                    SendMsg(text);
                }
                else
                {
                    Log.Info("SendLogin isInit is False");
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendLogin", ex);
            }
        }

        /// <summary>
        /// 白板登出
        /// </summary>
        /// <param name="comm"></param>
        public void SendLogout(Communicator comm = null, bool needToShowWindow = true)
        {
            // NeedToShowLoginWindow is 1 or 0. IsScreen carries the opposite of
            // GlobalConfig.IsScreen, so false sends true. Timestamp comes from
            // BasicUtil.GetTickTimes. When not initialized, nothing is sent or logged.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.Logout | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                        { "NeedToShowLoginWindow",needToShowWindow ? 1 : 0 },
                        { "IsScreen", GlobalConfig.IsScreen == false },
                        {"Timestamp",BasicUtil.GetTickTimes() },
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendLogout", ex);
            }
        }
        /// <summary>
        /// 远程账号登录
        /// </summary>
        /// <param name="token"></param>
        /// <param name="comm"></param>
        public void PushTokenInvalid(string token, Communicator comm = null)
        {
            // Carries the given token under Token, with the FromService bit added in the server
            // role.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.TokenInvalid | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0)},
                        { "Token", token }
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("PushTokenInvalid", ex);
            }
        }

        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="comm"></param>
        public void SendExit(Communicator comm = null)
        {
            // Sends only the Exit type, with no payload fields.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.Exit | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) }
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendExit", ex);
            }

        }

        /// <summary>
        /// 关闭Login白板
        /// </summary>
        /// <param name="comm"></param>
        public void SendCloseWhiteBoardLogin(Communicator comm = null)
        {
            // Sends only the CloseWhiteBoardLogin type, with no payload fields.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.CloseWhiteBoardLogin | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) }
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendCloseWhiteBoardLogin", ex);
            }
        }

        /// <summary>
        /// 获取版本信息
        /// </summary>

        public void CheckVersion(string versionInfo, Communicator comm = null)
        {
            // The version string is sent under the lower-case key "version".
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.CheckVersion | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                        {"version",versionInfo }
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("CheckVersion", ex);
            }
        }

        /// <summary>
        /// The start location is sent as the enum member's name, produced by ToString, rather than
        /// as a number. When hwnd is not given, Handle is 0.
        /// </summary>
        public void ShowUpdateWindow(Communicator comm = null, UpdateWindowStartLocation location = UpdateWindowStartLocation.Center, int hwnd = 0)
        {
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.ShowUpdateWindow | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0)},
                        {"startlocation",location.ToString() },
                        {"Handle", hwnd }
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("CheckVersion", ex);
            }
        }

        /// <summary>
        /// 展示关于铱云窗口
        /// </summary>
        /// <param name="comm"></param>
        public void ShowAboutWindow(Communicator comm = null, AboutWindowStartLocation location = AboutWindowStartLocation.Center, int hwnd = 0)
        {
            // Same shape as ShowUpdateWindow, using its own type and the AboutWindowStartLocation
            // name.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.ShowUAboutWindow | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0)},
                        {"startlocation",location.ToString() },
                        {"Handle", hwnd }
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("CheckVersion", ex);
            }
        }

        /// <summary>
        /// 发送消息，当批注窗口被主程序隐藏时所有模块最小化，当显示时恢复（使用最小化恢复，手动置顶和聚焦）
        /// </summary>
        /// <param name="type"></param>
        /// <param name="comm"></param>
        public void SendWhiteboardVisible(WhiteboardType type, Communicator comm = null)
        {
            // The type carries no FromService bit, so the value is the same in both roles.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.WhiteboardVisible },
                        { "WhiteboardType", type },
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendWindowHided", ex);
            }
        }

        /// <summary>
        /// Messages from this builder use isResend false, so they are dropped rather than queued
        /// while offline. From is sent as a string, so 2 becomes "2".
        /// </summary>
        public void SendPPTPlyedMuetex(Communicator comm = null, int from = 0, string transMsg = "")
        {
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.PPTPlyedMuetex},
                        { "From", from + "" },
                    });
                    // A non-empty transMsg is sent verbatim in place of the JSON built above.
                    if (!string.IsNullOrEmpty(transMsg))
                    {
                        //发送传输窗体信息
                        SendMsg(transMsg, comm, false);
                    }
                    else
                    {
                        SendMsg(text, comm, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendPPTPlyedMuetex", ex);
            }
        }

        /// <summary>
        /// 发送批注窗口隐藏的通知
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="handWriteStatus"></param>
        /// <param name="comm"></param>
        public void SendWhiteLoginHided(int handle, bool handWriteStatus, Communicator comm = null)
        {
            // Here Handle is numeric, unlike the string handles in the login builders, and the
            // type carries no FromService bit.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.FrmWhiteLoginHided },
                        { "Handle",handle},
                        { "HandWriteStatus",handWriteStatus ? 1 : 0 }
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendHandWriteStatus", ex);
            }

        }

        /// <summary>
        /// The comm parameter has no default, so callers always pass one; passing null still queues
        /// the message untargeted.
        /// </summary>
        public void SendAttachParentHandle(int windowHandle, int ownerHandle, Communicator comm)
        {
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.AttachParentHandle },
                        { "Handle",windowHandle},
                        { "PHandle",ownerHandle},
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// The type carries no FromService bit. IsLoginOpen tells the receiver whether the request
        /// comes from the login state.
        /// </summary>
        public void SendWhiteOpenResource(bool isOpen, int handle, bool handWriteStatus, Object x, Object y, double width = 1920, double height = 1080, bool isPPT = false, Communicator comm = null, bool isLoginOpen = false)
        {
            try
            {
                if (isInit)
                {
                    //兼容关闭批注的情况
                    if (!Constants.IsBoardOpend && !isOpen)
                    {
                        // Reached only for a close request (isOpen false) while
                        // Constants.IsBoardOpend is false, so such a request sends nothing. Open
                        // requests always pass this check.
                        return;
                    }
                    // IsOpen is inverted: true is sent as 0 and false as 1. For example, opening a
                    // resource sends IsOpen 0 and closing it sends 1.
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.OpenResource },
                        { "IsOpen", isOpen ? 0 : 1 },
                        { "Handle",handle},
                        { "StartPointX", x},
                        { "StartPointY", y},
                        { "ParentWidth",width},
                        { "ParentHeight",height},
                        { "HandWriteStatus",handWriteStatus ? 1 : 0 },
                        { "IsPPT",isPPT },
                        {"IsLoginOpen",isLoginOpen }
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendWhiteOpenResource", ex);
            }
        }

        /// <summary>
        /// Sends only the OpenLoginResourceWin type, with no payload fields.
        /// </summary>
        public void SendOpenLoginResourceWin(Communicator comm = null)
        {
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.OpenLoginResourceWin },
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendOpenLoginResourceWin", ex);
            }
        }

        //from WhiteBoard show
        //获取传输工具和资源展示的用户配置
        public void SendGetUserConfig(string pointKey, object configValue, Communicator comm = null)
        {
            // The caller's key sits next to "type". A key equal to "type" makes the collection
            // initializer throw an ArgumentException, and a null key throws an
            // ArgumentNullException. Both are caught and logged here, and nothing is sent.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.SendShareToolConfig },
                        { pointKey, configValue },
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendGetUserConfig", ex);
            }
        }
        //from WhiteBoard
        //白板批注最小化
        public void SendWindowMinimized(string pointKey, object configValue, Communicator comm = null)
        {
            // Same key-and-value shape as SendGetUserConfig, with the same failure when pointKey
            // is "type" or null.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.WindowMizimized },
                        { pointKey, configValue },
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendWindowMinimized", ex);
            }
        }
        //from WhiteBoard prism
        //白板退出关闭窗体
        public void SendExitWindowClose(Communicator comm = null)
        {
            // Carries a Timestamp from BasicUtil.GetTickTimes, the same source SendLogout uses.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.ExitCloseWindow },
                        {"Timestamp",BasicUtil.GetTickTimes() },
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendExitWindowClose", ex);
            }
        }

        //from WhiteBoard show
        //保存传输工具和资源展示的用户配置
        public void SendSetUserConfig(string pointKey, object configValue, Communicator comm = null)
        {
            // Same key-and-value shape as SendGetUserConfig, but with the ResSetShareToolConfig
            // type.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.ResSetShareToolConfig },
                        { pointKey, configValue },
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendSetUserConfig", ex);
            }
        }

        /// <summary>
        /// 关闭批注或者传输工具和资源展示
        /// </summary>
        /// <param name="isOpen">是否打开传输工具和资源展示</param>
        /// <param name="handle"></param>
        /// <param name="handWriteStatus"></param>
        /// <param name="comm"></param>
        public void SendWhiteCloseResource(bool isOpen, int handle, bool handWriteStatus, Object x, Object y, double width = 1920, double height = 1080, bool isPPT = false, Communicator comm = null)
        {
            // Uses the same OpenResource type and inverted IsOpen encoding as
            // SendWhiteOpenResource. It has no IsLoginOpen field and no Constants.IsBoardOpend
            // check, so a close request is always sent.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.OpenResource },
                        { "IsOpen", isOpen ? 0 : 1 },
                        { "Handle",handle},
                        { "StartPointX", x},
                        { "StartPointY", y},
                        { "ParentWidth",width},
                        { "ParentHeight",height},
                        { "HandWriteStatus",handWriteStatus ? 1 : 0 },
                        { "IsPPT",isPPT }
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendWhiteCloseResource", ex);
            }
        }

        /// <summary>
        /// The parameters take height before width. Both are sent as numbers.
        /// </summary>
        public void SendPrimaryScreen(double primaryScreenHeight, double primaryScreenWidth, Communicator comm = null)
        {
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.PrimaryScreen },
                        { "PrimaryScreenHeight",primaryScreenHeight},
                        { "PrimaryScreenWidth",primaryScreenWidth},
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendPrimaryScreen", ex);
            }
        }


        /// <summary>
        /// /发送app图片资源打开快捷工具栏的 传输工具和资源展示 位置
        /// </summary>
        /// <param name="resultMsg"></param>
        /// <param name="transportType"></param>
        /// <param name="transportState"></param>
        /// <param name="isWbVisible"></param>
        /// <param name="isWbMin"></param>
        /// <param name="comm"></param>
        public virtual void SendMateActionInfo(string resultMsg, int transportType = 0, int transportState = 0, bool isWbVisible = false, bool isWbMin = false, Communicator comm = null)
        {
            // Sends the picture path together with the visibility, minimized and transport values.
            // The type carries the FromService bit in the server role.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.SendAppPhotoDisplayInWb | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                        { "AppPicPath", resultMsg},
                        { "IsWbVisible", isWbVisible},
                        { "IsWbMin", isWbMin},
                        { "TransportType", transportType},
                        { "TransportState", transportState},

                    });
                    SendMsg(text, comm);
                }
                else
                {
                    Log.Info("SendAppPhotoDisplayInWb isInit is False");
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendLogin", ex);
            }
        }

        /// <summary>
        /// 关闭登录状态下打开的传输资源窗体
        /// </summary>
        public void SendCloseResourceLoginWindow()
        {
            // This builder has no target parameter and always queues the message untargeted.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.SendMateActionLWindow | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                    });
                    SendMsg(text);
                }
                else
                {
                    Log.Info("SendCloseResourceLoginWindow isInit is False");
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendCloseResourceLoginWindow", ex);
            }
        }

        /// <summary>
        /// The image string is sent untargeted. When not initialized, nothing is sent or logged.
        /// </summary>
        public void SendImgResourceToWhiteBoard(string img)
        {
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.RsSaveImgByCutScreen | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                        { "ResourceImgMsg", img },
                    });
                    SendMsg(text);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendImgResourceToWhiteBoard", ex);
            }
        }

        /// <summary>
        /// 发送是否PPT展示，用来关闭登录状态下的传输资源窗口
        /// </summary>
        public void SendIsPPTOpenLoginWindow(bool isPPT = true)
        {
            // The IsPPT flag is sent untargeted and defaults to true.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.SendIsPPTOpenLoginWindow | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                        {"IsPPT",isPPT }
                    });
                    SendMsg(text);
                }
                else
                {
                    Log.Info("SendIsPPTOpenLoginWindow isInit is False");
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendIsPPTOpenLoginWindow", ex);
            }
        }
        /// <summary>
        /// 发送托盘状态
        /// </summary>
        /// <param name="isVisible"></param>
        public void SendNotifyIconVisible(bool isVisible = false)
        {
            // The tray visibility flag is sent untargeted and defaults to false.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.SendNotifyIconVisible | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                        {"IsVisible", isVisible }
                    });
                    SendMsg(text);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendNotifyIconVisible", ex);
            }
        }
        /// <summary>
        /// 发送白板是否加载完成
        /// </summary>
        /// <param name="isLoad"></param>
        public void SendWhiteBoardIsLoad(bool isLoad = false)
        {
            // The load flag is sent untargeted and defaults to false.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.SendWhiteBoardIsLoad | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                        {"IsLoad", isLoad }
                    });
                    SendMsg(text);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendWhiteBoardIsLoad", ex);
            }
        }
        #region 发送多模块加载状态
        /// <summary>
        /// 发送多模块加载时状态
        /// </summary>
        public void SendModulesIsLoad(bool isLoad = false)
        {
            // Same shape as SendWhiteBoardIsLoad, but with its own type.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.SendModulesIsLoad | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                        {"IsLoad", isLoad }
                    });
                    SendMsg(text);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendModulesIsLoad", ex);
            }
        }
        #endregion

        /// <summary>
        /// 发送切换到白板
        /// </summary>
        public void SendIsScreenSwitch()
        {
            // Sends only the SendIsScreenSwitch type, untargeted, with no payload fields.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.SendIsScreenSwitch | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                    });
                    SendMsg(text);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendIsScreenSwitch", ex);
            }
        }

        /// <summary>
        /// ppt保存到云
        /// </summary>
        /// <param name="saveFilePath"></param>
        public void SendPPTSaveToCloud(string saveFilePath)
        {
            // The path is sent under the key "fileName", untargeted.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.SendPPTSaveToCloud | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                        { "fileName",saveFilePath}
                    });
                    SendMsg(text);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendPPTSaveToCloud", ex);
            }
        }

        /// <summary>
        /// 发送网络状态
        /// </summary>
        /// <param name="isNetError"></param>
        /// <param name="comm"></param>
        public void SendNetError(bool isNetError, Communicator comm = null)
        {
            // The network flag is sent to the given communicator, or untargeted when comm is null.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.SendIsNetError | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                        { "IsNetError", isNetError},
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendNetError", ex);
            }
        }

        /// <summary>
        /// 发送升级状态包
        /// </summary>
        /// <param name="comm"></param>
        /// <param name="isLock"></param>
        /// <param name="nowProcess"></param>
        public void SendUpdateState(Communicator comm = null, bool isLock = false, string nowProcess = "", int handle = 0, bool isVis = false, bool isIcon = false)
        {
            // Sends the lock flag, the process text, the handle and the two visibility flags. The
            // handle defaults to 0.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.SendIsUpdating | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                        { "IsWindowsLock", isLock },
                        { "NowProcess", nowProcess },
                        { "NowHandle", handle },
                        { "IsVis",isVis},
                        { "IsIcon",isIcon}
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendUpdateState", ex);
            }
        }

        /// <summary>
        /// 发送开启进程消息
        /// </summary>
        /// <param name="comm"></param>
        /// <param name="exe"></param>
        /// <param name="arg"></param>
        /// <param name="name"></param>
        /// <param name="title"></param>
        public void SendRunProcess(Communicator comm = null, string exe = "", string arg = "", string name = "", string title = "")
        {
            // Executable, arguments, name and title are sent under upper-case keys. Each defaults
            // to an empty string.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                        {
                            { "type", (uint)PipeMsgType.SendUpdateProcess | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                            {"EXE",exe },
                            {"ARG",arg },
                            {"NAME",name },
                            {"TITLE",title },
                        });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendRunProcess", ex);
            }
        }

        /// <summary>
        /// 升级完成消息
        /// </summary>
        /// <param name="comm"></param>
        /// <param name="exe1"></param>
        public void SendMinProcess(Communicator comm = null, string exe = "", string exe1 = "")
        {
            // Sends two executable strings, under EXE and EXE1.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.SendUpdateProcessmin | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                        {"EXE",exe },
                        {"EXE1",exe1 }
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendMinProcess", ex);
            }
        }
        #endregion


        /// <summary>
        /// 发送编辑人员信息
        /// </summary>
        /// <param name="data"></param>
        /// <param name="remark"></param>
        /// <param name="comm"></param>
        public void SendEditUserInfo(string action, object data, string remark, Communicator comm = null)
        {
            // isInit is checked before the try block. Data may be any object that Json.NET can
            // serialize, and a null Data or Remark becomes JSON null.
            if (!isInit)
            {
                return;
            }
            try
            {
                var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.EditUserInfo | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                        {"Action",action },
                        {"Data",data },
                        {"Remark",remark }
                    });
                SendMsg(text, comm);
            }
            catch (Exception ex)
            {
                Log.Error("SendEditUserInfo", ex);
            }
        }

        /// <summary>
        /// 显示PC端主窗口
        /// </summary>
        public void SendShowPCMainWindow(Communicator comm = null)
        {
            // Sends only the ShowMainWindow type, with no payload fields.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.ShowMainWindow | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendShowPCMainWindow", ex);
            }
        }

        /// <summary>
        /// 通知各进程重新读取配置
        /// </summary>
        public void SendSyncConfigMsg(Communicator comm = null)
        {
            // Sends only the SyncConfig type, to the given communicator or untargeted.
            try
            {
                if (isInit)
                {
                    var text = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", (uint)PipeMsgType.SyncConfig | (service!=null && service.IsServer ? (uint)PipeMsgType.FromService : 0) },
                    });
                    SendMsg(text, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendSyncConfigMsg", ex);
            }
        }

        /// <summary>
        /// 获取登录人员信息
        /// </summary>
        public void RefreshUserInfo(Communicator comm = null)
        {
            // Sends the "Refresh" action with null Data and Remark. The message is queued with no
            // target communicator, so the untargeted Send delivers it.
            SendEditUserInfo("Refresh", null, null);
        }

        /// <summary>
        /// An entry in the outgoing queue. A null Comm makes SendThread use the channel's
        /// untargeted Send.
        /// </summary>
        private class PipeMsg
        {
            public Communicator Comm { get; set; }
            public string Msg { get; set; }
        }
    }


}
