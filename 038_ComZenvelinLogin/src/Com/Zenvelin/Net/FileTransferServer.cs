/*
 * Runs one TCP listener that hands accepted connections to queued file transfer tasks, and also
 * holds keyed stores of transfer messages for later lookup. StartTask checks a request, opens or
 * reuses the listening socket, posts one asynchronous accept and queues a FileTransferTask. Each
 * accepted connection, whether it completes at once or through Connect_Completed, is paired with
 * the oldest queued task, so tasks and connections are matched only by arrival order. File names
 * and request IDs of queued transfers are tracked in lists that Remove, CancelTask and Clear
 * prune, and Stop or a login event with an empty token wipes that state.
 */
namespace Com.Zenvelin.Net
{
    using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
    using Com.Zenvelin.Login.Events;
    using Com.Zenvelin.Login.Interaction.Net.Helpers;
    using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
    using Com.Zenvelin.Utils;
    using EventCore;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;

    public class FileTransferServer
    {
        /// <summary>
        /// Same value as the listen backlog passed in StartListen, which uses the literal 9.
        /// </summary>
        private const int MaximumConnectNumber = 9;
        private static FileTransferServer _instance;
        private readonly object _lockObj = new object();
        /// <summary>
        /// FIFO queue of tasks waiting for a connection; OnConnected takes index 0. Only this list
        /// is guarded by _lockObj.
        /// </summary>
        private readonly List<FileTransferTask> _tasks = new List<FileTransferTask>();
        /// <summary>
        /// Names of files being sent, used by Contains; the same name can appear once per queued
        /// request.
        /// </summary>
        private readonly List<string> _transferFiles = new List<string>();
        private readonly List<long> _transferRequestIDs = new List<long>();
        /// <summary>
        /// Session and message stored per request ID by AddRequest_3003; a repeated ID replaces the
        /// earlier entry.
        /// </summary>
        private Dictionary<long, Tuple<TCPSession, NetMainMsg>> _dicts3003 = new Dictionary<long, Tuple<TCPSession, NetMainMsg>>();
        private Dictionary<string, AppTransportPicMsgs> _dicts2009 = new Dictionary<string, AppTransportPicMsgs>();
        /// <summary>
        /// Handlers added through AddNotifier, keyed by name, so Clear can unsubscribe them from
        /// OnTransferStatusChanged.
        /// </summary>
        private Dictionary<string, FileTransferStatusChangedEventHandler> _notifiers = new Dictionary<string, FileTransferStatusChangedEventHandler>();
        private Dictionary<string, PPTMsg> _dicts2003 = new Dictionary<string, PPTMsg>();
        /// <summary>
        /// Port chosen when the socket was bound, returned to later StartTask calls while _server
        /// is alive.
        /// </summary>
        private int _port;
        private SocketAsyncEventArgs _connectEventArgs;
        private Socket _server;

        private FileTransferServer()
        {
            InitEvent();
        }

        /// <summary>
        /// Created on first access; the constructor subscribes to login events, so the instance is
        /// needed before any clearing on logout can happen.
        /// </summary>
        public static FileTransferServer Instance => _instance ?? (_instance = new FileTransferServer());

        public event FileTransferStatusChangedEventHandler OnTransferStatusChanged;

        /// <summary>
        /// Returns true and the listening port when a task was queued. On bad input or a listen
        /// failure it returns false with port set to -1. Each successful call posts exactly one
        /// accept, so n calls expect n incoming connections in the same order.
        /// </summary>
        public bool StartTask(FileTransRequest request, ref int port)
        {
            port = -1;
            // A null request, an empty file name or a size of zero or less is rejected before any
            // socket work.
            if ((((request == null) || string.IsNullOrEmpty(request.FileName)) || (request.FileSize <= 0L)))
            {
                LogUtil.Log.Debug("FileTransferServer - StartTask: FileTransRequest 数据错误");
                return false;
            }
            if (StartListen(IPAddress.Any, ref port))
            {
                Add(new FileTransferTask(_server, request.RequestId, request.FileName, request.FileSize));
                return true;
            }
            port = -1;
            return false;
        }


        /// <summary>
        /// Does nothing unless the ID is still tracked. It cancels every queued task with that ID,
        /// then every other queued task that shares one of their file names. For example, if
        /// requests 5 and 7 both queue "a.ppt", cancelling 5 also drops 7's task. Tasks already
        /// paired with a connection have left _tasks and are not reached.
        /// </summary>
        public void CancelTask(long requestId)
        {
            //检测是否需要取消
            if (_transferRequestIDs.Contains(requestId))
            {
                //取消文件
                List<FileTransferTask> taskList = _tasks.Where(t => t.RequestId == requestId).ToList();
                List<string> files = new List<string>();
                if (taskList != null && taskList.Any())
                {
                    foreach (var task in taskList)
                    {
                        files.Add(task.FileName);
                        CancelTask(task);
                    }
                    //取消相同的文件
                    foreach (var filename in files)
                    {
                        taskList = _tasks.Where(t => t.FileName == filename).ToList();
                        if (taskList != null && taskList.Any())
                        {
                            foreach (var task in taskList)
                            {
                                CancelTask(task);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Untracks the task without raising the status event, then removes it from the connection
        /// queue.
        /// </summary>
        private void CancelTask(FileTransferTask task)
        {
            Remove(task, false);
            lock (_lockObj)
            {
                _tasks.Remove(task);
            }
        }

        public bool ContainsRequest(long requstId)
        {
            return this._transferRequestIDs.Contains(requstId);
        }
        public bool Contains(string fileName)
        {
            return _transferFiles.Contains(fileName);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry, so a name queued twice stays in
        /// Contains until removed twice. The status event fires only when isSuccess is true. The
        /// task is not taken out of _tasks here.
        /// </summary>
        public void Remove(FileTransferTask task, bool isSuccess = true)
        {
            if (task == null)
            {
                return;
            }
            _transferFiles.Remove(task.FileName);
            _transferRequestIDs.Remove(task.RequestId);
            if (isSuccess)
            {
                // Copying the delegate to a local before invoking keeps a handler removed at the
                // same time from turning the invoke into a null call.
                FileTransferStatusChangedEventHandler onTransferStatusChanged = this.OnTransferStatusChanged;
                onTransferStatusChanged?.Invoke(task.RequestId, task.FileName);
            }

        }

        public void Add(FileTransferTask task)
        {
            lock (_lockObj)
            {
                _tasks.Add(task);
            }
            _transferFiles.Add(task.FileName);
            _transferRequestIDs.Add(task.RequestId);
        }

        /// <summary>
        /// Clears all tracking first, then releases the accept arguments and the listener. The
        /// finally block nulls both fields even after an exception, so the next StartTask binds a
        /// fresh socket, possibly on another port.
        /// </summary>
        public void Stop()
        {
            try
            {
                this.Clear();
                if (_connectEventArgs != null)
                {
                    _connectEventArgs.AcceptSocket = null;
                    _connectEventArgs.Dispose();
                }
                if (_server != null)
                {
                    _server.Close();
                    _server.Dispose();
                }
            }
            catch (Exception exception)
            {
                LogUtil.Log.Error(exception);
            }
            finally
            {
                _server = null;
                _connectEventArgs = null;
            }
        }

        /// <summary>
        /// Upsert keyed by file name: a second call for the same name replaces the stored messages.
        /// </summary>
        public void AddRequest_2009(string fileName, AppTransportPicMsgs appTransportPicMsgs)
        {
            if (_dicts2009.ContainsKey(fileName))
            {
                _dicts2009[fileName] = appTransportPicMsgs;
            }
            else
            {
                _dicts2009.Add(fileName, appTransportPicMsgs);
            }
        }


        public bool TryGetRequest_2009(string fileName, out AppTransportPicMsgs appTransportPicMsgs)
        {
            return _dicts2009.TryGetValue(fileName, out appTransportPicMsgs);
        }

        public void AddRequest_3003(long requestId, TCPSession session, NetMainMsg mainMsg)
        {
            if (_dicts3003.ContainsKey(requestId))
            {
                _dicts3003[requestId] = new Tuple<TCPSession, NetMainMsg>(session, mainMsg);
            }
            else
            {
                _dicts3003.Add(requestId, new Tuple<TCPSession, NetMainMsg>(session, mainMsg));
            }
        }
        public bool TryGetRequest_3003(long requestId, out Tuple<TCPSession, NetMainMsg> tuple)
        {
            return _dicts3003.TryGetValue(requestId, out tuple);
        }
        /// <summary>
        /// Binds only when no listener exists, picking a free port from 10023 to 10042. If binding
        /// or listening fails, the socket is closed and nulled so a later call can retry. When a
        /// listener already exists, the stored port is reused and only a new accept is prepared.
        /// </summary>
        private bool StartListen(IPAddress ip, ref int port)
        {
            if (_server == null)
            {
                // TryGetPort fills port; on failure the method returns false and StartTask resets
                // port to -1.
                if (NetUtils.TryGetPort(out port, 10023, 10042, new bool?(true)))
                {
                    _port = port;
                    IPEndPoint localEP = new IPEndPoint(ip, port);
                    _server = new Socket(localEP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                    try
                    {
                        _server.Bind(localEP);
                        _server.Listen(9);
                    }
                    catch (SocketException exception)
                    {
                        LogUtil.Log.Error(exception);
                        _server.Close();
                        _server = null;
                        return false;
                    }

                    _connectEventArgs = new SocketAsyncEventArgs();
                    _connectEventArgs.Completed += new EventHandler<SocketAsyncEventArgs>(Connect_Completed);
                }
                else
                {
                    LogUtil.Log.Error("开启新版文件传输失败！没有可用的端口号");
                    return false;
                }
            }
            else
            {
                port = _port;
                _connectEventArgs = new SocketAsyncEventArgs();
                _connectEventArgs.Completed += new EventHandler<SocketAsyncEventArgs>(Connect_Completed);
            }
            // Each accept gets its own SocketAsyncEventArgs, since one still waiting for a
            // connection cannot be posted again. AcceptAsync needs AcceptSocket cleared.
            _connectEventArgs.AcceptSocket = null;
            StartListen();
            return true;
        }

        /// <summary>
        /// AcceptAsync returns false when the accept finished at once; in that case Completed is
        /// not raised, so OnConnected must be called here or the connection would never reach a
        /// task.
        /// </summary>
        private void StartListen()
        {
            try
            {
                LogUtil.Log.Debug("FileTransferServer 准备开始监听连接");
                if (!_server.AcceptAsync(_connectEventArgs))
                {
                    OnConnected(_connectEventArgs);
                }
            }
            catch (Exception exception)
            {
                LogUtil.Log.Error(exception);
            }
        }

        /// <summary>
        /// Drops the oldest queued task, because the accept that belonged to it produced no usable
        /// socket; this keeps later connections paired with later tasks.
        /// </summary>
        private void ConnectError(string msg)
        {
            LogUtil.Log.Debug("OnConnected: Error");
            LogUtil.Log.Debug(msg);
            if ((_tasks.Count > 0))
            {
                lock (_lockObj)
                {
                    _tasks.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Each failed check goes through ConnectError so that one queued task is used up for each
        /// accept.
        /// </summary>
        private void OnConnected(SocketAsyncEventArgs e)
        {
            if ((e == null))
            {
                ConnectError("e 为 null");
                return;
            }
            if ((e.AcceptSocket == null))
            {
                ConnectError("e.AcceptSocket 为 null");
                return;
            }
            if ((e.AcceptSocket.RemoteEndPoint == null))
            {
                ConnectError("e.AcceptSocket.RemoteEndPoint 为null");
                return;
            }

            if ((((e == null) || (e.AcceptSocket == null)) || (e.AcceptSocket.RemoteEndPoint == null)))
            {
                LogUtil.Log.Debug("OnConnected: SocketAsyncEventArgs 为null");
                return;
            }
            try
            {
                LogUtil.Log.Debug(string.Format("FileTransferServer 已经连接上了 {0} {1}", e.AcceptSocket.RemoteEndPoint, e.AcceptSocket.LocalEndPoint));

                FileTransferTask task = null;
                // Count is read outside the lock, and the removal inside it takes the oldest task,
                // which is the one whose StartTask posted this accept.
                if ((_tasks.Count > 0))
                {
                    lock (_lockObj)
                    {
                        task = _tasks[0];
                        _tasks.RemoveAt(0);
                    }
                }
                if (task == null)
                {

                    LogUtil.Log.Error("连接上了，但是没有对应的FileTransferTask对象，因此取消传输");
                    return;
                }
                // The accepted socket is passed to the task, which carries out the transfer from
                // here.
                task.OnConnected(e.AcceptSocket);
            }
            catch (Exception exception)
            {
                LogUtil.Log.Error(exception);
            }
        }

        private void InitEvent()
        {
            EventCore.EventBus.Instance.Register<LoginEventData>(LoginHandler);
        }

        /// <summary>
        /// Only a LoginEventData whose Token IsEmpty clears state; other events and non-empty
        /// tokens are ignored.
        /// </summary>
        private void LoginHandler(object sender, IEventData eventData)
        {
            LoginEventData arg = eventData as LoginEventData;
            if (arg != null && arg.Token.IsEmpty())
            {
                Clear();
            }
        }

        /// <summary>
        /// Also unsubscribes each handler registered through AddNotifier; handlers added straight
        /// to OnTransferStatusChanged stay attached. The listening socket is left open, and
        /// _dicts2003 is not cleared here.
        /// </summary>
        public void Clear()
        {
            _transferFiles.Clear();
            _transferRequestIDs.Clear();
            _dicts3003.Clear();
            _dicts2009.Clear();
            foreach (var fileTransferStatusChangedEventHandler in _notifiers.Values)
            {
                OnTransferStatusChanged -= fileTransferStatusChangedEventHandler;
            }
            _notifiers.Clear();
            lock(_lockObj) { 
                _tasks.Clear();
            }
        }

        /// <summary>
        /// Raised when AcceptAsync completed asynchronously; it shares the synchronous path through
        /// OnConnected.
        /// </summary>
        private void Connect_Completed(object sender, SocketAsyncEventArgs e)
        {
            OnConnected(e);
        }

        /// <summary>
        /// A name already present is ignored, so a handler is subscribed at most once per name even
        /// when called repeatedly.
        /// </summary>
        internal void AddNotifier(string name, FileTransferStatusChangedEventHandler onFileTransferStatusChanged)
        {
            if (_notifiers.ContainsKey(name))
            {
                return;
            }
            OnTransferStatusChanged += onFileTransferStatusChanged;
            _notifiers.Add(name, onFileTransferStatusChanged);
        }

        internal bool TryGetRequest_2003(string fileName, out PPTMsg msg)
        {
            if (_dicts2003.TryGetValue(fileName, out msg))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Upsert keyed by file name, like AddRequest_2009.
        /// </summary>
        internal void AddRequest_2003(string fileName, PPTMsg msg)
        {
            if (_dicts2003.ContainsKey(fileName))
            {
                _dicts2003[fileName] = msg;
            }
            else
            {
                _dicts2003.Add(fileName, msg);
            }
        }

        /// <summary>
        /// Called with the request ID and file name of a task that Remove finished with isSuccess
        /// true.
        /// </summary>
        public delegate void FileTransferStatusChangedEventHandler(long requestId, string fileName);
    }
}
