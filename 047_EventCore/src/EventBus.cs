using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace EventCore
{
    /// <summary>
    /// 事件处理器，sender 为事件的 EventSource
    /// </summary>
    public delegate void BusEventHanlder(object sender, IEventData data);

    /// <summary>
    /// 进程内事件总线（单例）。处理器按事件标识或事件数据类型注册，同一处理器在同一键下只登记一次，
    /// 按注册顺序调用，一个处理器抛出异常只记日志，不影响后面的处理器。
    /// 异步触发的事件在一个后台队列里依次处理，先触发的先送达；
    /// 在界面线程上注册的处理器回到该线程执行（窗口只能在它的线程上操作）。
    /// </summary>
    public class EventBus
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(EventBus));
        private static readonly object instanceLock = new object();
        private static EventBus instance;

        private readonly object syncRoot = new object();
        private readonly Dictionary<long, List<BusEventHanlder>> idHandlers = new Dictionary<long, List<BusEventHanlder>>();
        private readonly Dictionary<Type, List<BusEventHanlder>> typeHandlers = new Dictionary<Type, List<BusEventHanlder>>();
        private readonly Queue<Action> asyncQueue = new Queue<Action>();
        private readonly Dictionary<BusEventHanlder, SynchronizationContext> contexts = new Dictionary<BusEventHanlder, SynchronizationContext>();
        private bool draining;

        /// <summary>
        /// 当前实例，同 GetInstance()
        /// </summary>
        public static EventBus Instance => GetInstance();

        /// <summary>
        /// 获取实例，没有时新建
        /// </summary>
        public static EventBus GetInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new EventBus();
                }
                return instance;
            }
        }

        /// <summary>
        /// 释放实例，清除它的所有注册；下次 GetInstance() 得到新的实例
        /// </summary>
        public static void UnInstances()
        {
            lock (instanceLock)
            {
                if (instance != null)
                {
                    lock (instance.syncRoot)
                    {
                        instance.idHandlers.Clear();
                        instance.typeHandlers.Clear();
                    }
                    instance = null;
                }
            }
        }

        /// <summary>
        /// 按事件标识注册
        /// </summary>
        public void Register(long eventId, BusEventHanlder handler)
        {
            Add(idHandlers, eventId, handler);
        }

        /// <summary>
        /// 按事件数据类型注册
        /// </summary>
        public void Register<T>(BusEventHanlder handler)
        {
            Add(typeHandlers, typeof(T), handler);
        }

        public void UnRegister(long eventId, BusEventHanlder handler)
        {
            Remove(idHandlers, eventId, handler);
        }

        public void UnRegister<T>(BusEventHanlder handler)
        {
            Remove(typeHandlers, typeof(T), handler);
        }

        /// <summary>
        /// 异步通知按 data.EventId 注册的处理器
        /// </summary>
        public void AsycTriggerId(IEventData data)
        {
            Post(() => Invoke(Get(idHandlers, data.EventId), data, true));
        }

        /// <summary>
        /// 异步通知按 data 的类型注册的处理器
        /// </summary>
        public void AsycTriggerAction(IEventData data)
        {
            Post(() => Invoke(Get(typeHandlers, data.GetType()), data, true));
        }

        /// <summary>
        /// 在当前线程通知按 data 的类型注册的处理器
        /// </summary>
        public void TriggerAction(IEventData data)
        {
            Invoke(Get(typeHandlers, data.GetType()), data, false);
        }

        private void Add<TKey>(Dictionary<TKey, List<BusEventHanlder>> table, TKey key, BusEventHanlder handler)
        {
            lock (syncRoot)
            {
                if (!table.TryGetValue(key, out var list))
                {
                    list = new List<BusEventHanlder>();
                    table[key] = list;
                }
                if (!list.Contains(handler))
                {
                    list.Add(handler);
                }
                if (SynchronizationContext.Current is DispatcherSynchronizationContext context)
                {
                    contexts[handler] = context;
                }
            }
        }

        private void Remove<TKey>(Dictionary<TKey, List<BusEventHanlder>> table, TKey key, BusEventHanlder handler)
        {
            lock (syncRoot)
            {
                if (table.TryGetValue(key, out var list))
                {
                    list.Remove(handler);
                }
                if (!idHandlers.Values.Any(l => l.Contains(handler)) && !typeHandlers.Values.Any(l => l.Contains(handler)))
                {
                    contexts.Remove(handler);
                }
            }
        }

        /// <summary>
        /// 取送达时的处理器副本，处理器在回调里注销自己也不影响本次遍历
        /// </summary>
        private List<BusEventHanlder> Get<TKey>(Dictionary<TKey, List<BusEventHanlder>> table, TKey key)
        {
            lock (syncRoot)
            {
                return table.TryGetValue(key, out var list) ? new List<BusEventHanlder>(list) : new List<BusEventHanlder>();
            }
        }

        private void Invoke(List<BusEventHanlder> handlers, IEventData data, bool onOwnerThread)
        {
            foreach (var handler in handlers)
            {
                try
                {
                    SynchronizationContext context = null;
                    if (onOwnerThread)
                    {
                        lock (syncRoot)
                        {
                            contexts.TryGetValue(handler, out context);
                        }
                    }
                    if (context != null && context != SynchronizationContext.Current)
                    {
                        context.Send(_ => handler(data.EventSource, data), null);
                    }
                    else
                    {
                        handler(data.EventSource, data);
                    }
                }
                catch (Exception e)
                {
                    log.Error("事件处理失败：" + data.EventId + " " + data.GetType().Name, e);
                }
            }
        }

        private void Post(Action action)
        {
            lock (asyncQueue)
            {
                asyncQueue.Enqueue(action);
                if (draining)
                {
                    return;
                }
                draining = true;
            }
            Task.Run(() => Drain());
        }

        private void Drain()
        {
            while (true)
            {
                Action action;
                lock (asyncQueue)
                {
                    if (asyncQueue.Count == 0)
                    {
                        draining = false;
                        return;
                    }
                    action = asyncQueue.Dequeue();
                }
                action();
            }
        }
    }
}
