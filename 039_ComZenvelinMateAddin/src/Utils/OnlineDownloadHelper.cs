/*
 * Starts online data downloads with a named-pipe request, turns the progress messages that come
 * back over the event bus into OnlineDownloadInfo values, and passes each one to a progress
 * callback. Initial must be called first: it stores the progress and time-out callbacks and
 * subscribes the handler, and Dispose undoes both. Each download type has an entry in a shared map
 * of last-activity times, where DateTime.MinValue marks a request that has had no reply yet. One
 * timer is rebuilt after every request and every non-final message, and it reports types that have
 * been silent for more than 10 seconds.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using EventCore;
using Newtonsoft.Json;

namespace Com.Zenvelin.MateAddin.Utils
{
    // 在线下载处理
    public class OnlineDownloadHelper : IDisposable
    {
        #region 变量
        /// <summary>
        /// Maps each watched download type to the time of its last progress message.
        /// DateTime.MinValue means a request was sent but no reply has come yet. An entry leaves
        /// the map on a final step, when it times out, or on Dispose.
        /// </summary>
        private Dictionary<Constants.OnlineDownloadTypes, DateTime> checkDownloadActivates = new Dictionary<Constants.OnlineDownloadTypes, DateTime>();
        /// <summary>
        /// All watched types share this one timer. It is rebuilt by CheckDownloadActivate, and it
        /// is disposed on a final step, on Dispose, or when the map becomes empty.
        /// </summary>
        private Timer downloadActivateTimer = null;

        /// <summary>
        /// Receives the types that timed out on a timer tick; the list can be empty.
        /// </summary>
        private Action<List<Constants.OnlineDownloadTypes>> timerOutAction = null;
        /// <summary>
        /// Receives every progress message that parses; it is set by Initial and cleared by
        /// Dispose.
        /// </summary>
        private Action<OnlineDownloadInfo> onlineDownladProgressAction = null;
        #endregion

        #region 定义
        // 在线下载信息
        public class OnlineDownloadInfo
        {
            public Constants.OnlineDownloadTypes DownloadType;
            public Constants.OnlineDownloadSteps DownloadStep;
            public string StepRemark = string.Empty;
            public double ProgressValue;
            /// <summary>
            /// Parsing sets this only on a final step (success, failure or cancel); on any other
            /// step it stays false.
            /// </summary>
            public bool IsCanUse;
            /// <summary>
            /// Used in the debug log written when progress reaches 100.
            /// </summary>
            public override string ToString()
            {
                return "DownloadType:" + DownloadType.ToString() + "; DownloadStep:" + DownloadStep.ToString()
                    + "; ProgressValue:" + ProgressValue.ToString() + "; StepRemark:" + StepRemark + "; IsCanUse:" + IsCanUse.ToString();
            }
        }
        #endregion

        #region 初始化
        public OnlineDownloadHelper()
        {
        }

        /// <summary>
        /// Reports availability to the callback without changing any state. It reports only
        /// onlySearchType when one is given, and otherwise every type in the list below. With a
        /// null callback the availability is still checked but nothing is reported.
        /// </summary>
        public void InitialControlsState(Action<Constants.OnlineDownloadTypes, bool> initialControlsStateAction, Constants.OnlineDownloadTypes onlySearchType = Constants.OnlineDownloadTypes.None)
        {
            // 初始化界面
            if (onlySearchType != Constants.OnlineDownloadTypes.None)
            {
                // 仅查看某一特定数据是否可用
                var isDataCanUse = Constants.CheckOnlineDownloadDataIsCanUse(onlySearchType);
                if (initialControlsStateAction != null) initialControlsStateAction(onlySearchType, isDataCanUse);
            }
            else
            {
                // 检查所有数据
                var downloadTypes = new List<Constants.OnlineDownloadTypes>() { Constants.OnlineDownloadTypes.Stamp };
                // The list holds only Stamp, so only Stamp is reported.
                foreach (var downloadType in downloadTypes)
                {
                    var isDataCanUse = Constants.CheckOnlineDownloadDataIsCanUse(downloadType);
                    if (initialControlsStateAction != null) initialControlsStateAction(downloadType, isDataCanUse);
                }
            }
        }

        // 初始化
        public void Initial(Action<OnlineDownloadInfo> onlineDownladProgressAction, Action<List<Constants.OnlineDownloadTypes>> timerOutAction)
        {
            this.onlineDownladProgressAction = onlineDownladProgressAction;
            this.timerOutAction = timerOutAction;
            // The handler is subscribed only after both callbacks are stored, so the first message
            // can already use them.
            EventBus.GetInstance().Register(ModuleMsgType.OnlineDownloadSendMsg, OnlineDownloadHandler);
        }

        // 销毁
        public void Dispose()
        {
            // Callbacks are cleared first, so a timer tick or message still in flight during
            // Dispose notifies no one.
            onlineDownladProgressAction = null;
            timerOutAction = null;
            EventBus.GetInstance().UnRegister(ModuleMsgType.OnlineDownloadSendMsg, OnlineDownloadHandler);
            checkDownloadActivates.Clear();
            if (downloadActivateTimer != null)
            {
                downloadActivateTimer.Stop();
                downloadActivateTimer.Close();
                downloadActivateTimer.Dispose();
                downloadActivateTimer = null;
            }
        }

        /// <summary>
        /// Sends the request as JSON with the pipe message type and the type's enum name, then
        /// starts the no-reply watch.
        /// </summary>
        public void SendStartDownloadMsg(Constants.OnlineDownloadTypes onlineDownloadType)
        {
            // 发送下载请求信息
            var msgParams = new Dictionary<string, object>()
            {
                { "type", PipeMsgType.MATE_MSG_REQ_ONLINE_DOWNLOAD },
                { "OnlineDownloadType", onlineDownloadType.ToString() },
            };
            // After the send, a watch for the Stamp type is started, whatever type was requested.
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(msgParams), null, false);

            // 辅助无响应提示 开启检测
            StartCheckDownloadActivate(Constants.OnlineDownloadTypes.Stamp);
        }
        #endregion

        #region 消息侦听回调处理
        /// <summary>
        /// Runs for each OnlineDownloadSendMsg event. Data that is not ModuleEventData, or that
        /// fails to parse, is dropped silently. Exceptions, including those thrown by the progress
        /// callback, are logged and not rethrown.
        /// </summary>
        private void OnlineDownloadHandler(object sender, IEventData eventData)
        {
            try
            {
                var eventParms = eventData as ModuleEventData;
                if (eventParms == null) return;
                var onlineDownload = new OnlineDownloadInfo();
                if (!GetOnlineDownloadMessageInfo(eventParms.EventParams, onlineDownload)) return;

                // Compares exactly with 100, so a value such as 99.9 writes no log line.
                if (onlineDownload.ProgressValue == 100d)
                {
                    LogUtil.Log.Debug("OnlineDownloadHelper OnlineDownloadHandler ProgressValue:100, DownloadInfo:" + onlineDownload.ToString());
                }
                if (onlineDownladProgressAction != null) onlineDownladProgressAction(onlineDownload);
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("OnlineDownloadHelper OnlineDownloadHandler Error: " + ex.GetBaseException());
            }
        }

        /// <summary>
        /// Resets every field first, so a false return never leaves values from an earlier message.
        /// Parsing also updates the activity watch as a side effect. Invalid JSON or null input
        /// ends in the catch, is logged, and returns false.
        /// </summary>
        private bool GetOnlineDownloadMessageInfo(string msgParams, OnlineDownloadInfo onlineDownload)
        {
            // 解析json
            onlineDownload.DownloadType = Constants.OnlineDownloadTypes.None;
            onlineDownload.DownloadStep = Constants.OnlineDownloadSteps.None;
            onlineDownload.StepRemark = string.Empty;
            onlineDownload.ProgressValue = 0;
            onlineDownload.IsCanUse = false;
            try
            {
                var stateDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                // All four keys must be present and non-null; if any is missing the message is
                // rejected before any field is set.
                if (!stateDic.ContainsKey("OnlineDownloadType") || stateDic["OnlineDownloadType"] == null ||
                    !stateDic.ContainsKey("OnlineDownloadStep") || stateDic["OnlineDownloadStep"] == null ||
                    !stateDic.ContainsKey("ProgressValue") || stateDic["ProgressValue"] == null ||
                    !stateDic.ContainsKey("StepRemark") || stateDic["StepRemark"] == null)
                {
                    return false;
                }
                var downloadType = Constants.OnlineDownloadTypes.None;
                var downloadSteps = Constants.OnlineDownloadSteps.None;
                var progressValue = 0d;

                // 解析下载类型
                if (!Enum.TryParse(stateDic["OnlineDownloadType"].ToString(), out downloadType)) return false;
                // If the step or progress fails to parse after this, the method returns false with
                // only some fields filled; the handler drops the object anyway.
                onlineDownload.DownloadType = downloadType;

                // 解析下载步骤
                if (!Enum.TryParse(stateDic["OnlineDownloadStep"].ToString(), out downloadSteps)) return false;
                onlineDownload.DownloadStep = downloadSteps;
                

                // 解析下载进度
                if (!double.TryParse(stateDic["ProgressValue"].ToString(), out progressValue)) return false;
                // double.TryParse uses the current culture, so how a decimal separator in the text
                // is read depends on that culture.
                onlineDownload.ProgressValue = progressValue;

                // 解析提示
                onlineDownload.StepRemark = stateDic["StepRemark"].ToString();

                // A final step stops the shared timer and removes this type's entry, so no
                // time-out is reported for it later. IsCanUse is then checked again, because the
                // data on disk may have changed.
                if (downloadSteps == Constants.OnlineDownloadSteps.CompleteSuccess || downloadSteps == Constants.OnlineDownloadSteps.Failed || downloadSteps == Constants.OnlineDownloadSteps.Cancel)
                {
                    // 停止检测下载控制器的活动状态
                    if (downloadActivateTimer != null)
                    {
                        downloadActivateTimer.Stop();
                        downloadActivateTimer.Close();
                        downloadActivateTimer.Dispose();
                        downloadActivateTimer = null;
                    }
                    // 重新检查该类型数据是否可用
                    onlineDownload.IsCanUse = Constants.CheckOnlineDownloadDataIsCanUse(downloadType);
                    // Remove on a missing key would simply return false; the ContainsKey check
                    // keeps the intent explicit.
                    if (checkDownloadActivates.ContainsKey(downloadType)) checkDownloadActivates.Remove(downloadType);
                }
                else
                {
                    // 重新检测下载控制器的活动状态
                    checkDownloadActivates[onlineDownload.DownloadType] = DateTime.Now;
                    // Stamping the type with the current time and rebuilding the timer means the
                    // check runs only after a quiet period following the latest message.
                    CheckDownloadActivate();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("GetOnlineDownloadMessageInfo Error: " + ex.GetBaseException());
            }
            return false;
        }
        #endregion

        #region 辅助处理
        // 开启下载控制器的活动状态，为了辅助超时关闭
        private void StartCheckDownloadActivate(Constants.OnlineDownloadTypes onlineDownloadType)
        {
            // 下载控制器的活动状态
            if (checkDownloadActivates.ContainsKey(onlineDownloadType) && checkDownloadActivates[onlineDownloadType] != DateTime.MinValue) return;
            // MinValue makes the first tick always count this type as timed out, because now minus
            // MinValue is far over 10 seconds, unless a progress message has replaced it with a
            // real time first.
            checkDownloadActivates[onlineDownloadType] = DateTime.MinValue;
            CheckDownloadActivate();
        }

        // 捡查下载控制器的活动状态
        private void CheckDownloadActivate()
        {
            // 下载控制器的活动状态
            if (downloadActivateTimer != null)
            {
                downloadActivateTimer.Stop();
                downloadActivateTimer.Close();
                downloadActivateTimer.Dispose();
                downloadActivateTimer = null;
            }
            // The old timer is disposed first, so only one check is ever pending. 15000L and false
            // are passed on to BasicUtil.SetTimers unchanged.
            downloadActivateTimer = BasicUtil.SetTimers(() =>
            {
                try
                {
                    // 查找超时未响应的下载控制器的活动状态
                    var now = DateTime.Now;
                    var timerOutTypes = new List<Constants.OnlineDownloadTypes>();
                    foreach (var activate in checkDownloadActivates)
                    {
                        // Worked example: an entry stamped 12 seconds before the tick gives 12 >
                        // 10, so it times out. An entry stamped 8 seconds before stays in the map.
                        if ((now - activate.Value).TotalSeconds > 10)
                        {
                            timerOutTypes.Add(activate.Key);
                        }
                    }

                    if (timerOutTypes.Count > 0)
                    {
                        // 超时了，记录日志
                        LogUtil.Log.Debug("OnlineDownloadHelper CheckDownloadActivate TimerOut:" + string.Join(";", timerOutTypes));
                    }

                    // 通知超时未响应的下载类型
                    if (timerOutAction != null) timerOutAction(timerOutTypes);

                    // 清除超时对象
                    foreach (var onlineDownloadType in timerOutTypes)
                    {
                        // Removal happens after the callback, so each type is reported only once;
                        // a new request adds it again.
                        checkDownloadActivates.Remove(onlineDownloadType);
                    }

                    // 下载辅助检测为空时，释放对象
                    if (checkDownloadActivates.Count <= 0 && downloadActivateTimer != null)
                    {
                        // Once no types are watched, the timer is released; the next request or
                        // progress message creates a new one.
                        downloadActivateTimer.Stop();
                        downloadActivateTimer.Close();
                        downloadActivateTimer.Dispose();
                        downloadActivateTimer = null;
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error("CheckDownloadActivate Error: " + ex.GetBaseException());
                }
            }, 15000L, false);

        }
        #endregion
    }
}
