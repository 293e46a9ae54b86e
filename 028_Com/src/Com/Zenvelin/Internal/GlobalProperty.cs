/*
 * Keeps shared runtime registries for ink input, and sends fast-writing region commands over a TCP
 * client. Ink controls are registered with their InkPresenter and with a map from input device to
 * collected stylus points. Each DynamicRenderer is registered with its map from stylus id to
 * StrokeInfo. Lookups scan these maps by stylus id or by dictionary reference, under a lock on the
 * map being read. The send methods turn the registered controls' pen bounds or skip regions into
 * JSON region lists, scaling them into 1920x1080 space. They send only when a client is set and
 * connected.
 */
using Com.Zenvelin.Internal.Ink;
using Com.Zenvelin.Utils;
using MateLuncher.Communication;
using MateLuncher.Data;
using MateLuncher.Data.Screen;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Input.StylusPlugIns;

namespace Com.Zenvelin.Internal
{
    public class GlobalProperty
    {
        /// <summary>
        /// Created lazily by Instance. The constructor is public, so code that calls it directly
        /// gets a separate object with its own empty registries.
        /// </summary>
        private static GlobalProperty instance;

        private static readonly object locker = new object();
        /// <summary>
        /// 笔迹与DynamicRenderer对应字典
        /// </summary>
        private Dictionary<DynamicRenderer, Dictionary<int, StrokeInfo>> strokeInfosList = new Dictionary<DynamicRenderer, Dictionary<int, StrokeInfo>>();
        /// <summary>
        /// Kept apart from strokeInfosList. None of the registry methods read or write it; it is
        /// reached only through StrokeInfos.
        /// </summary>
        private Dictionary<int, StrokeInfo> strokeInfos;
        /// <summary>
        /// 墨迹控件与对应的StylusPointCollection
        /// </summary>
        private Dictionary<InkControl, Dictionary<InputDevice, StylusPointCollection>> inputObjects = new Dictionary<InkControl, Dictionary<InputDevice, StylusPointCollection>>();
        /// <summary>
        /// 墨迹控件与对应的InkPresenter
        /// </summary>
        private ConcurrentDictionary<InkControl, InkPresenter> inkPresents = new ConcurrentDictionary<InkControl, InkPresenter>();
        private ALVILIAClient tcpClient;
        internal Dictionary<int, StrokeInfo> StrokeInfos { get => strokeInfos; set => strokeInfos = value; }
        public bool IsSupport { set; get; }
        /// <summary>
        /// 当前是否支持手写笔
        /// </summary>
        public bool IsOnSerial { set; get; }
        public int AndroidVertion { set; get; }
        /// <summary>
        /// The destination service passed with every SendJson call below.
        /// </summary>
        private DevServiceId _dstDevServiceId = DevServiceId.AcceleratedWriting;

        public Thread TurboKeepAliveThread { get; set; }

        #region 基础设置

        public  Dictionary<int, RawStylusInput> leaveRaws = new Dictionary<int, RawStylusInput>();

        public static GlobalProperty Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from each creating an
                // instance.
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                        {
                            instance = new GlobalProperty();
                        }
                    }
                }
                return instance;
            }
        }

        public GlobalProperty()
        {
        }
        #endregion


        /// <summary>
        /// 添加墨迹控件与对应的InkPresenter
        /// </summary>
        /// <param name="ink"></param>
        /// <param name="inkPresenter"></param>
        public void AddInkPre(InkControl ink, InkPresenter inkPresenter)
        {
            // Takes a lock even though the map is concurrent, so adds and removes are also
            // serialised with each other.
            lock (inkPresents)
            {
                // TryAdd keeps the first presenter for a control; registering the same control
                // again leaves the earlier presenter in place.
                inkPresents.TryAdd(ink, inkPresenter);
            }
        }

        /// <summary>
        /// 移除墨迹控件与对应的InkPresenter
        /// </summary>
        /// <param name="ink"></param>
        public void RemoveInkPre(InkControl ink)
        {
            lock (inkPresents)
            {
                InkPresenter ip = new InkPresenter();
                // Removing a control that was never added does nothing.
                inkPresents.TryRemove(ink, out ip);
            }
        }

        internal void AddStrokeInfo(DynamicRenderer dynamicRenderer,Dictionary<int, StrokeInfo> info)
        {
            lock (strokeInfosList)
            {
                // Dictionary.Add throws if the same renderer is registered twice, so each renderer
                // must be removed before it is added again.
                strokeInfosList.Add(dynamicRenderer,info);
            }
        }
        internal void RemoveStrokeInfo(DynamicRenderer dynamicRenderer)
        {
            lock (strokeInfosList)
            {
                strokeInfosList.Remove(dynamicRenderer);
            }
        }

        /// <summary>
        /// 根据StylusPointCollection获取InkControl
        /// </summary>
        /// <param name="keyValuePairs"></param>
        /// <returns></returns>
        public InkControl GetInkControl(Dictionary<InputDevice, StylusPointCollection> keyValuePairs)
        {
            // Compares by reference, so only the exact dictionary passed to AddInputObjs matches.
            // Reads inputObjects under its lock.
            lock (inputObjects)
            {
                foreach (var pair in inputObjects)
                {
                    if (pair.Value == keyValuePairs)
                    {
                        return pair.Key;
                    }
                }
            }
            return null;
        }


        public void AddInputObjs(InkControl ink,Dictionary<InputDevice, StylusPointCollection> devicePoints)
        {
            lock (inputObjects)
            {
                // The indexer replaces an earlier map for the same control. GetInkControl then
                // matches only this newest dictionary instance.
                inputObjects[ink] = devicePoints;
            }
        }

        public void RemoveInputObjs(InkControl ink)
        {
            lock (inputObjects)
            {
                inputObjects.Remove(ink);
            }
        }

        public void RemoveInfo(int stylusId, bool abortStork=false)
        {
            lock (strokeInfosList)
            {
                // A stylus id is removed from every renderer that holds it, not only the first.
                // Each inner map is changed while the outer map is enumerated, which is allowed
                // because the outer map itself is not modified.
                foreach (var item in strokeInfosList)
                {
                    if (item.Value.ContainsKey(stylusId))
                    {
                        if (abortStork)
                        {
                            // When asked, the renderer aborts the stroke in progress for this
                            // stylus before its StrokeInfo is dropped.
                            item.Key.AbortOneStrokes(stylusId);
                        }
                        item.Value.Remove(stylusId);
                    }
                }
            }
        }
        internal bool TryGetStorkeInfo(DynamicRenderer dynamicRenderer,out Dictionary<int, StrokeInfo> dic)
        {
            lock (strokeInfosList)
            {
                dic = null;
                if (strokeInfosList.ContainsKey(dynamicRenderer))
                {
                    // Hands back the live dictionary, not a copy. Changes the caller makes after
                    // the lock is released affect the shared registry directly.
                    dic = strokeInfosList[dynamicRenderer];
                    return true;
                }
                return false;
            }
        }

        internal StrokeInfo TryGetStorkeInfo(int stylusId)
        {
            lock (strokeInfosList)
            {
                StrokeInfo strokeInfo = null;
                // Returns the first renderer's entry found for the id, in dictionary enumeration
                // order, or null when no renderer has it.
                foreach (var item in strokeInfosList)
                {
                    StrokeInfo info = null;
                    item.Value.TryGetValue(stylusId,out info);
                    if(info!=null)
                    {
                        return info;
                    }
                }
                return strokeInfo;
            }
        }

        public void OnStylusUp(int stylusId)
        {

        }

        public bool GetInpuDevice(int stylusId, out KeyValuePair<InputDevice, StylusPointCollection> keyValue, out Dictionary<InputDevice, StylusPointCollection> dic)
        {
            lock (inputObjects)
            {
                keyValue = default(KeyValuePair<InputDevice, StylusPointCollection>);
                dic = null;
                // Only StylusDevice keys are compared; points collected from other input device
                // types are never matched by stylus id.
                foreach (Dictionary<InputDevice, StylusPointCollection> keyValuePairs in inputObjects.Values)
                {
                    for (int i = 0; i < keyValuePairs.Count; i++)
                    {
                        KeyValuePair<InputDevice, StylusPointCollection> v = keyValuePairs.ElementAt(i);
                        var d = v.Key as StylusDevice;
                        if (d != null)
                        {
                            if (d.Id == stylusId)
                            {
                                keyValue = v;
                                dic = keyValuePairs;
                                // Returns both the matching device entry and the control's whole
                                // device map, so the caller can edit the map the entry came from.
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        internal InkPresenter GetInkPre(InkControl ink)
        {
            // The indexer throws KeyNotFoundException for a control that was never added with
            // AddInkPre.
            return inkPresents[ink];
        }

        /// <summary>
        /// Returns a snapshot list of the registered controls, so later adds and removes do not
        /// change a list already handed out.
        /// </summary>
        internal List<InkControl> GetInkControls()
        {
            if (inkPresents != null)
                return inkPresents.Keys.ToList();
            return null;
        }

        /// <summary>
        /// 极速书写TCP 客户端连接
        /// </summary>
        public ALVILIAClient TcpClient
        {
            get => tcpClient;
            set => tcpClient = value;
        }

        //写方法发Json区域大小 
        public async void SendTurboRegion(bool isSplit = true)
        {
            // Nothing is sent when no client is set or it is not connected. The method is async
            // void, so callers cannot await it or observe its exceptions.
            if (TcpClient != null && TcpClient.Connected)
            {
                List<TurboRegionModel> turboRegionModels = new List<TurboRegionModel>();
                IEnumerable<InkControl> inks;
                if (isSplit)
                    inks = GetInkControls().Where(p => p.RegionId != 0);
                else
                    inks = GetInkControls().Where(p => p.RegionId == 0);
                // Returns without sending when no control matches the filter.
                if (inks == null || inks.Count() < 1) return;
                LogUtil.Log.Debug("______________________________inks.Count:" + inks.Count());
                // Converts from the base layout size into 1920x1080 space. Example: a base width
                // of 1280 gives scalx 1.5, so a PenBound.Left of 100 is sent as 150.
                double scalx = Math.Round(1920f / DpiUtil.BaseSize.Width, 5);
                double scaly = Math.Round(1080f / DpiUtil.BaseSize.Height, 5);
                foreach (var item in inks)
                {
                    // Controls with a zero-width or zero-height pen bound are skipped. When
                    // several controls share a RegionId, only the first one's bound is sent.
                    if (item.PenBound.Width == 0 || item.PenBound.Height == 0 || turboRegionModels.Where(p => p.RegionID == item.RegionId).FirstOrDefault() != null) continue;
                    turboRegionModels.Add(new TurboRegionModel()
                    {
                        RegionID = item.RegionId,
                        Left = isSplit ? (int)(item.PenBound.Left * scalx) : 0,
                        Top = isSplit ? (int)(item.PenBound.Top * scaly) : 0,
                        Right = isSplit ? (int)(item.PenBound.Right * scalx) : (int)item.ActualWidth,
                        Bottom = isSplit ? (int)(item.PenBound.Bottom * scaly) : (int)item.ActualHeight
                    });
                }
                var pairs = new Dictionary<string, object>
                {
                    {"regions", turboRegionModels}
                };
                // Uses the current value of the shared Id as this request's id and increments it
                // for the next request.
                var json = new ProtocolJsonData<Object>
                {
                    Id = TalteNia.RGCommon.Id++,
                    Cmd = CmdDataType.turbo_region,
                    Params = pairs
                };
                string request = json.ToString();
                LogUtil.Log.Debug("SendTurboRegion:" + request);
                await TcpClient.SendJson(0, this._dstDevServiceId, request, 0, 1);
            }
        }
        //单个区域极速书写(画立即批注时设置)
        public async void SendSingleTurboRegion(int left, int top, int right, int bottom, int regionId = 3)
        {
            // The coordinates go out exactly as given, with no scaling, and the region id defaults
            // to 3.
            if (TcpClient != null && TcpClient.Connected)
            {
                List<TurboRegionModel> turboRegionModels = new List<TurboRegionModel>();
                turboRegionModels.Add(new TurboRegionModel()
                {
                    RegionID = regionId,
                    Left = left,
                    Top = top,
                    Right = right,
                    Bottom = bottom
                });
                var pairs = new Dictionary<string, object>
                {
                    {"regions", turboRegionModels}
                };
                var json = new ProtocolJsonData<Object>
                {
                    Id = TalteNia.RGCommon.Id++,
                    Cmd = CmdDataType.turbo_region,
                    Params = pairs
                };
                string request = json.ToString();
                LogUtil.Log.Debug("SendTurboRegion:" + request);
                await TcpClient.SendJson(0, this._dstDevServiceId, request, 0, 1);
            }
        }


        //写方法发Json区域内大小 
        /// <param name="inkControls">只发送这些墨迹控件的跳过区域，为 null 时发送全部</param>
        public async void SendUnTurboRegion(bool @add = true, bool isSingleRegion = false, bool isFullTrubo = false, List<InkControl> inkControls = null)
        {
            if (TcpClient != null && TcpClient.Connected)
            {
                // An explicit control list limits the message to those controls; null falls back
                // to every registered control.
                List<InkControl> inks = inkControls ?? GetInkControls();
                if (isFullTrubo)
                    inks = inks.Where(p => p.RegionId == 0).ToList();
                else
                    inks = inks.Where(p => p.RegionId != 0).ToList();
                // The same 1920x1080 scaling as SendTurboRegion, applied here to each control's
                // skip rectangles.
                double scalx = Math.Round(1920f / DpiUtil.BaseSize.Width, 5);
                double scaly = Math.Round(1080f / DpiUtil.BaseSize.Height, 5);

                List<UnTurboRegion> unTurboRegionModel = new List<UnTurboRegion>();
                // In single-region mode the controls are ignored and one entry for region 3 is
                // sent with an empty rectangle list.
                if (isSingleRegion)
                {
                    UnTurboRegion unTurboRegion = new UnTurboRegion();
                    unTurboRegion.RegionID = 3;
                    unTurboRegion.Operate = @add ? "add" : "replace";
                    unTurboRegion.UnRegions = new List<SingleRegion>();
                    unTurboRegionModel.Add(unTurboRegion);
                }
                else
                {
                    foreach (var item in inks)
                    {
                        List<SingleRegion> regions = new List<SingleRegion>();
                        // Controls with no skip regions add no entry. The message is still sent
                        // when the list ends up empty.
                        if (item.UnTurboRegion == null) continue;
                        else
                        {
                            foreach (var unTroboRegion in item.UnTurboRegion)
                            {
                                regions.Add(new SingleRegion()
                                {
                                    Left = (int)(unTroboRegion.Left * scalx),
                                    Top = (int)(unTroboRegion.Top * scaly),
                                    Right = (int)(unTroboRegion.Right * scalx),
                                    Bottom = (int)(unTroboRegion.Bottom * scaly)
                                });
                            }
                            UnTurboRegion unTurboRegion = new UnTurboRegion();
                            unTurboRegion.RegionID = item.RegionId;
                            unTurboRegion.Operate = @add ? "add" : "replace";
                            unTurboRegion.UnRegions = regions;
                            unTurboRegionModel.Add(unTurboRegion);
                        }
                    }
                }
                var pairs = new Dictionary<string, object>
                {
                    {"skip", unTurboRegionModel}
                };
                var json = new ProtocolJsonData<Object>
                {
                    Id = TalteNia.RGCommon.Id++,
                    Cmd = CmdDataType.turbo_skip,
                    Params = pairs
                };
                string request = json.ToString();
                LogUtil.Log.Debug("SendUnTurboRegion:" + request);
                // All three send methods wrap their region list in the same protocol envelope and
                // differ only in the command and params key.
                await TcpClient.SendJson(0, this._dstDevServiceId, request, 0, 1);
            }
        }

    }
}
