using log4net;
using MateLuncher.Communication.Models;
using MateLuncher.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace MateLuncher.Communication
{
    public class ALVILIATool
    {
        #region 私有类

        /// <summary>
        /// Holds the text and destination of a message that is resent after every successful
        /// connection.
        /// </summary>
        private class ConnectedMsg
        {
            public string Msg { get; set; }
            public DevServiceId DstId { get; set; }
        }
        /// <summary>
        /// Two entries are equal when both text and destination match. The hash uses only the text,
        /// so the same text sent to different destinations shares a bucket but is still kept as
        /// separate entries.
        /// </summary>
        private class ConnectedMsgComparser : IEqualityComparer<ConnectedMsg>
        {
            public bool Equals(ConnectedMsg x, ConnectedMsg y)
            {
                if (x == null && y == null)
                {
                    return true;
                }
                else if (x == null || y == null)
                {
                    return false;
                }
                else
                {
                    return x.Msg == y.Msg && x.DstId == y.DstId;
                }
            }

            public int GetHashCode(ConnectedMsg obj)
            {
                return obj.Msg.GetHashCode();
            }
        }

        #endregion

        #region 私有字段
        /// <summary>
        /// Backing field for MOCService. It stays null until that property is first read.
        /// </summary>
        private static ALVILIATool _mocService;
        private ALVILIAClient _client;

        /// <summary>
        /// Read through Id, which returns the current value and then increments it.
        /// </summary>
        private int _id = 0;
        private readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //默认127.0.0.1:3012
        private int _port = 3012;
        private IPAddress _ip = IPAddress.Parse("127.0.0.1");

        //下面是需要自动发送的命令
        private HashSet<ConnectedMsg> _connectedAutoSendMsg = new HashSet<ConnectedMsg>(new ConnectedMsgComparser());

        //关注的命令回调
        private Dictionary<CmdDataType, HashSet<Action<Dictionary<string, object>>>> _cmdHandleDict = new Dictionary<CmdDataType, HashSet<Action<Dictionary<string, object>>>>();

        #endregion

        #region 公共属性

        public static ALVILIATool MOCService
        {
            // The first read builds an instance with MOCService as source and MOC as destination.
            // Every later read returns that same instance.
            get => _mocService ?? (_mocService = new ALVILIATool(DevServiceId.MOCService, DevServiceId.MOC));
        }

        /// <summary>
        /// True only when the client exists and reports Connected. Init and SendMsg both check
        /// this.
        /// </summary>
        public bool IsRunning => _client != null && _client.Connected;

        /// <summary>
        /// Post-increment, so successive reads return 0, 1, 2 and so on.
        /// </summary>
        public int Id => _id++;

        #endregion

        public ALVILIATool(DevServiceId src_id, DevServiceId dst_id)
        {
            _client = new ALVILIAClient(_ip, _port, src_id, dst_id, false);
            // Subscribed in the constructor, before Init can start the client, so the first
            // Connected change is not missed.
            _client.ClientStateChangedEvent += OnClientStateChanged;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            if (IsRunning)
            {
                return;
            }
            else
            {
                // Not awaited. Connection progress is reported later through OnClientStateChanged.
                _client.RunAsync();
            }
        }

        /// <summary>
        /// 注册命令自动发送
        /// 每次连接成功时发送
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="dstId"></param>
        public void LinkConnected(object msg, DevServiceId dstId = null)
        {
            // The message is stored as its ToString text, and a repeat of the same text and
            // destination is kept only once.
            _connectedAutoSendMsg.Add(new ConnectedMsg() { Msg = msg.ToString(), DstId = dstId });
            if (IsRunning)
            {
                // When a connection already exists, the message is also sent now, because the
                // automatic resend only happens on the next Connected change.
                SendMsg(msg, dstId);
            }
        }

        /// <summary>
        /// Handlers are grouped per command in a HashSet, so adding the same delegate twice for one
        /// command still calls it only once.
        /// </summary>
        public void LinkReceived(CmdDataType cmd, Action<Dictionary<string, object>> action)
        {
            HashSet<Action<Dictionary<string, object>>> list;
            if (_cmdHandleDict.TryGetValue(cmd, out list))
            {
                list.Add(action);
            }
            else
            {
                list = new HashSet<Action<Dictionary<string, object>>>();
                list.Add(action);
                _cmdHandleDict.Add(cmd, list);
            }
        }

        /// <summary>
        /// Because this is async void, callers get control back at the first await and cannot
        /// observe when sending finishes or fails.
        /// </summary>
        public async void SendMsg(object data, DevServiceId dstId = null)
        {
            if (!IsRunning)
            {
                _log.Debug($"没有处于运行状态, isNull:{_client == null} isConnected:{_client?.Connected}");
                return;
            }
            // json数据封装
            _log.Debug("ALVILIATool SendMsg: " + data.ToString());
            // A null dstId falls back to the client's own DST_ID.
            await _client.SendJson(0x00, dstId ?? _client.DST_ID, data.ToString(), 0, 1);
        }

        private void OnDataReveiced(ALVILIAClient client, JsonTypeData json)
        {
            if (json == null)
            {
                _log.Debug($"获取到的数据是空的");
                return;
            }
            else if (json.JsonData == null)
            {
                _log.Debug($"JsonData is Null");
                return;
            }
            _log.Debug($"AlviLiaTool Receive: {json.JsonData}");
            // The handlers run on the thread pool, so slow callbacks do not hold up the client's
            // receive event.
            Task.Run(() =>
            {
                HashSet<Action<Dictionary<string, object>>> list;
                if (_cmdHandleDict.TryGetValue(json.JsonData.Cmd, out list))
                {
                    // A null Params becomes an empty string, which Json.NET turns into null, so
                    // handlers may receive null. The single dictionary produced here is passed to
                    // every handler.
                    var jsonParams = JsonConvert.DeserializeObject<Dictionary<string, object>>(json.JsonData.Params?.ToString() ?? "");
                    foreach (var item in list)
                    {
                        if (item == null)
                        {
                            continue;
                        }
                        item(jsonParams);
                    }
                }
            });
        }

        private void OnClientStateChanged(ClientState state)
        {
            switch (state)
            {
                case ClientState.Connected:
                    if (_client != null)
                    {
                        // Subscribing on Connected and unsubscribing on Disconnected keeps one
                        // subscription per connection cycle, as long as the two states alternate.
                        _client.JsonTypeDataEvent += OnDataReveiced;
                        SendConnectedMsg();
                    }
                    break;

                case ClientState.Disconnected:
                    if (_client != null)
                    {
                        _client.JsonTypeDataEvent -= OnDataReveiced;
                    }
                    break;

                case ClientState.Default:
                    break;

                case ClientState.Error:
                    break;

                default:
                    break;
            }
        }

        private void SendConnectedMsg()
        {
            // Works on a snapshot, so a LinkConnected call made during the loop cannot change the
            // set while it is being enumerated.
            List<ConnectedMsg> list = _connectedAutoSendMsg.ToList();
            foreach (var item in list)
            {
                SendMsg(item.Msg, item.DstId);
            }
        }
    }
}
