/*
 * Routes incoming messages, whether from a TCP session or an MQTT payload, to handler classes
 * chosen by message number. A handler is found on first use by scanning the running assembly for a
 * class that implements IExecute and carries a ClassAttribute with that number. It is created
 * once, wired to the manager's done events, and cached for later messages. TCP handlers send their
 * replies back through the control server, and the JSON results of MQ handlers are wrapped as a
 * PPT state message and pushed for broadcast. A handler of the wrong kind for a route is skipped
 * without any error.
 */
using log4net;
using Com.Zenvelin.AppInteraction.Interaction.Net.Atttributes;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Interaction.Net.Executers;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using Com.Zenvelin.Login.Interaction.MQTTInteraction;
using Com.Zenvelin.MQTTInteraction.Model;
using Com.Zenvelin.Constant;

namespace Com.Zenvelin.AppInteraction.Interaction.Net.Executers
{
    class ExecuterManager
    {
        private static ExecuterManager instance;
        private static readonly object locker = new object();

        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from each building an instance.
        /// </summary>
        public static ExecuterManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                        {
                            instance = new ExecuterManager();
                        }

                    }
                }
                return instance;
            }
        }

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Filled lazily by TryGetExecuter under a lock on this map, so first lookups arriving on
        /// different threads for the same number share one handler.
        /// </summary>
        private Dictionary<int, IExecute> executers;

        private ExecuterManager()
        {
            executers = new Dictionary<int, IExecute>();
        }

        /// <summary>
        /// Returns the cached handler when there is one; otherwise it scans for one and caches it
        /// only if found, so an unknown number is scanned for again on every call. Errors are
        /// logged and reported as false with executer left null.
        /// </summary>
        private bool TryGetExecuter(int msgID, out IExecute executer)
        {
            executer = null;

            try
            {
                lock (executers)
                {
                    if (executers.ContainsKey(msgID))
                    {
                        executer = executers[msgID];
                        return true;
                    }

                    executer = GetInterface(msgID);
                    if (executer != null)
                    {
                        executers[msgID] = executer;
                        return true;
                    }

                    return false;
                }
            }
            catch (Exception e)
            {
                log.Error("TryGetExecuter:" + e);
                return false;
            }
        }

        /// <summary>
        /// Checks every loadable type. The first class that implements an interface named IExecute
        /// and whose ClassAttribute number equals msgId is created and returned. Before it is
        /// returned, a TCP handler gets its ExecuteDoneEvent subscribed and an MQ handler its
        /// ExecuteMqDoneEvent, so a class implementing both gets both. Null means no class matched
        /// or the scan failed.
        /// </summary>
        private IExecute GetInterface(int msgId)
        {
            IExecute execute = null;

            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    // Types that cannot load (a window class whose UI assembly is missing) are
                    // left out; executers need none of them.
                    types = e.Types;
                }
                foreach (Type item in types)
                {
                    if (item != null && item.GetInterface("IExecute") != null)
                    {
                        object[] att = item.GetCustomAttributes(true);
                        foreach (object at in att)
                        {
                            ClassAttribute classAttribute = at as ClassAttribute;
                            if ((classAttribute != null) && (classAttribute.MsgId == msgId))
                            {
                                // The false argument allows only a public parameterless
                                // constructor; a matching class without one throws here, and the
                                // catch below makes the whole lookup return null.
                                Object obj = Activator.CreateInstance(item, false);
                                execute = obj as IExecuteTcp;
                                if (execute is IExecuteTcp)
                                {
                                    (execute as IExecuteTcp).ExecuteDoneEvent += Executer_ExecuteDoneEvent;
                                }

                                execute = obj as IExecuteMq;
                                if (execute is IExecuteMq)
                                {
                                    (execute as IExecuteMq).ExecuteMqDoneEvent += ExecuterManager_ExecuteMqDoneEvent;
                                }
                                return obj as IExecute;
                            }
                        }
                    }
                }
                return execute;
            }
            catch (Exception e)
            {
                log.Error("GetInterface:" + e);
                return null;
            }
        }

        /// <summary>
        /// Runs when an MQ handler finishes: its JSON is read as a PPTMsg and sent on the current
        /// user's broadcast topic, with the sender marked as screen or terminal according to
        /// GlobalConfig.IsScreen. The current user must be set, because its Id is read with no null
        /// check.
        /// </summary>
        private void ExecuterManager_ExecuteMqDoneEvent(string json)
        {
            var pPTStateMsg = new PPTStateMsg()
            {
                CommandType = MqttType.PubPPTState,
                From = GlobalConfig.IsScreen == true ? AppType.Screen.ToString() : AppType.Terminal.ToString(),
                PushTopic = "client/broadcast/" + GlobalProperty.Instance.CurUser.Id,
                PPTInfo = JsonConvert.DeserializeObject<PPTMsg>(json)
            };
            MsgInterfaces.Instances().PushMsg(pPTStateMsg.KeyId, pPTStateMsg);
        }

        /// <summary>
        /// Lets a TCP handler reply on its session through the control server, passing back the
        /// result of SendMessage.
        /// </summary>
        private bool Executer_ExecuteDoneEvent(Com.Zenvelin.Net.TCPSession session, byte[] data)
        {
            return GlobalProperty.Instance.ControlServer.SendMessage(session, data);
        }

        /// <summary>
        /// Handles a message from a TCP session: it finds the handler for mainMsg.MsgID and runs it
        /// only if it is a TCP handler. Any exception, including one thrown by the handler, is
        /// logged and not rethrown.
        /// </summary>
        public void Execute(Com.Zenvelin.Net.TCPSession session, NetMainMsg mainMsg)
        {
            try
            {
                IExecute iExecute;
                if (TryGetExecuter(mainMsg.MsgID, out iExecute))
                {
                    if (iExecute is IExecuteTcp)
                    {
                        (iExecute as IExecuteTcp).Excute(session, mainMsg);
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("ExecuterManager.Execute:" + e);
            }
        }

        /// <summary>
        /// MQTT counterpart: passes the raw message string to the handler for msgId only if that
        /// handler is an MQ handler; exceptions are logged.
        /// </summary>
        public void Execute(int msgId,string msg)
        {
            try
            {
                IExecute iExecute;
                if (TryGetExecuter(msgId, out iExecute))
                {
                    if (iExecute is IExecuteMq)
                    {
                        (iExecute as IExecuteMq).ExecuteMq(msg);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("ExecuterManager.Execute:" + ex);
            }
        }

        /// <summary>
        /// Creates and caches the handler for msgID ahead of any message if needed, then calls
        /// InitEvent on it when it is a TCP handler. Unlike in the Execute methods, an exception
        /// from InitEvent is not caught here.
        /// </summary>
        public void InitInstanceEvent(int msgID)
        {
            IExecute iExecute = null;
            if (TryGetExecuter(msgID, out iExecute))
            {
                if (iExecute is IExecuteTcp)
                {
                    (iExecute as IExecuteTcp).InitEvent();
                }
            }
        }
    }
}
