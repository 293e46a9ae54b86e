/*
 * Tracks online downloads that are requested over the named pipe and reported back through the
 * event bus. SendStartDownloadMsg sends a JSON request and arms a watchdog. Progress messages
 * arrive as ModuleEventData, are parsed into OnlineDownloadInfo and passed to the progress
 * callback. checkDownloadActivates maps each download type to its last activity time. A timer from
 * BasicUtil.SetTimers, created with 15000, reports types idle for more than 10 seconds to the
 * timeout callback and then forgets them. Initial must run first to register the handler and
 * callbacks; Dispose unregisters, clears the tracking and drops the timer.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using EventCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Com.Zenvelin.WhiteBoard.Utils {
    public class OnlineDownloadHelper : IDisposable {
        /// <summary>
        /// Receives the types found idle at a check; it is invoked on every check, even with an
        /// empty list.
        /// </summary>
        private Action<List<Constants.OnlineDownloadTypes>> timerOutAction;
        private Action<OnlineDownloadInfo> onlineDownladProgressAction;
        /// <summary>
        /// Last activity per download type. DateTime.MinValue marks a request that was sent but has
        /// had no progress yet, so it always counts as idle at the next check.
        /// </summary>
        private Dictionary<Constants.OnlineDownloadTypes, DateTime> checkDownloadActivates = new Dictionary<Constants.OnlineDownloadTypes, DateTime>();
        /// <summary>
        /// At most one timer exists at a time; every place that replaces or ends it stops, closes,
        /// disposes and nulls it.
        /// </summary>
        private Timer downloadActivateTimer;

        public OnlineDownloadHelper() {
        }

        /// <summary>
        /// With a specific type, reports only that type's availability; with None, reports each
        /// type in a fixed list that holds only ClassInCourse. Availability is computed even when
        /// the callback is null.
        /// </summary>
        public void InitialControlsState(Action<Constants.OnlineDownloadTypes, bool> initialControlsStateAction, Constants.OnlineDownloadTypes onlySearchType = Constants.OnlineDownloadTypes.None) {
            if (onlySearchType != Constants.OnlineDownloadTypes.None) {
                var isCanUse = Constants.CheckOnlineDownloadDataIsCanUse(onlySearchType);
                if (initialControlsStateAction != null) {
                    initialControlsStateAction(onlySearchType, isCanUse);
                }
            }
            else {
                var types = new List<Constants.OnlineDownloadTypes>() { Constants.OnlineDownloadTypes.ClassInCourse };
                foreach (var onlineDownloadType in types) {
                    var isCanUse = Constants.CheckOnlineDownloadDataIsCanUse(onlineDownloadType);
                    if (initialControlsStateAction != null) {
                        initialControlsStateAction(onlineDownloadType, isCanUse);
                    }
                }
            }
        }

        public void Initial(Action<OnlineDownloadInfo> onlineDownladProgressAction, Action<List<Constants.OnlineDownloadTypes>> timerOutAction) {
            this.onlineDownladProgressAction = onlineDownladProgressAction;
            this.timerOutAction = timerOutAction;

            // Unregistering first keeps a repeated Initial call from adding the same handler
            // twice. The callbacks given in the latest call replace earlier ones.
            EventBus.GetInstance().UnRegister(ModuleMsgType.OnlineDownloadSendMsg, OnlineDownloadHandler);
            EventBus.GetInstance().Register(ModuleMsgType.OnlineDownloadSendMsg, OnlineDownloadHandler);
        }

        /// <summary>
        /// Clears the callbacks and the tracking, and stops and releases the timer, so nothing from
        /// this instance keeps reacting after disposal.
        /// </summary>
        public void Dispose() {
            onlineDownladProgressAction = null;
            timerOutAction = null;
            EventBus.GetInstance().UnRegister(ModuleMsgType.OnlineDownloadSendMsg, OnlineDownloadHandler);
            checkDownloadActivates.Clear();
            if (downloadActivateTimer != null) {
                downloadActivateTimer.Stop();
                downloadActivateTimer.Close();
                downloadActivateTimer.Dispose();
                downloadActivateTimer = null;
            }
        }

        public void SendStartDownloadMsg(Constants.OnlineDownloadTypes onlineDownloadType) {
            // The request is a JSON object with "type" and the enum name under
            // "OnlineDownloadType", for example {"type":…,"OnlineDownloadType":"ClassInCourse"}.
            var msgParams = new Dictionary<string, object>() {
                {"type",PipeMsgType.MATE_MSG_REQ_ONLINE_DOWNLOAD },
                {"OnlineDownloadType",onlineDownloadType.ToString() }
            };
            var msg = JsonConvert.SerializeObject(msgParams);
            PipeInterfaces.Instances().SendMsg(msg, null, false);
            // Arms the watchdog after sending, so a request that never gets a reply is reported as
            // timed out.
            StartCheckDownloadActivate(onlineDownloadType);
        }

        /// <summary>
        /// Ignores event data that is not ModuleEventData or whose parameters fail to parse.
        /// Exceptions, including those thrown by the progress callback, are logged and not
        /// rethrown.
        /// </summary>
        private void OnlineDownloadHandler(object sender, IEventData eventData) {
            try {
                var moduleEventData = (eventData as ModuleEventData);
                if (moduleEventData != null) {
                    var onlineDownload = new OnlineDownloadInfo();
                    var result = GetOnlineDownloadMessageInfo(moduleEventData.EventParams, onlineDownload);
                    if (!result) {
                        return;
                    }

                    // An exact 100 is logged as completion for debugging; it does not change the
                    // flow.
                    if (onlineDownload.ProgressValue == 100d) {
                        LogUtil.Log.Debug($"OnlineDownloadHelper OnlineDownloadHandler ProgressValue:100, DownloadInfo:{onlineDownload}");
                    }

                    if (onlineDownladProgressAction != null) {
                        onlineDownladProgressAction.Invoke(onlineDownload);
                    }
                }
            }
            catch (Exception ex) {
                LogUtil.Log.Error($"OnlineDownloadHelper OnlineDownloadHandler Error: {ex.GetBaseException()?.ToString()}");
            }
        }

        /// <summary>
        /// Resets the info to defaults, then fills it field by field. A false return can leave some
        /// fields already filled, so callers must discard the info when this returns false. Besides
        /// parsing, it updates the watchdog: a terminal step ends tracking, and any other step
        /// counts as activity.
        /// </summary>
        private bool GetOnlineDownloadMessageInfo(string msgParams, OnlineDownloadInfo onlineDownload) {
            onlineDownload.DownloadType = Constants.OnlineDownloadTypes.None;
            onlineDownload.DownloadStep = Constants.OnlineDownloadSteps.Default;
            onlineDownload.StepRemark = string.Empty;
            onlineDownload.ProgressValue = 0d;
            onlineDownload.IsCanUse = false;

            try {
                // JSON "null" deserializes to null, so the ContainsKey call then throws; the catch
                // below turns that into a false return.
                var needParams = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);

                // All four keys must be present and non-null; one missing key rejects the whole
                // message.
                if (needParams.ContainsKey("OnlineDownloadType") == false || needParams["OnlineDownloadType"] == null ||
                    needParams.ContainsKey("OnlineDownloadStep") == false || needParams["OnlineDownloadStep"] == null ||
                    needParams.ContainsKey("ProgressValue") == false || needParams["ProgressValue"] == null ||
                    needParams.ContainsKey("StepRemark") == false || needParams["StepRemark"] == null) {
                    return false;
                }

                // Enum.TryParse is case-sensitive here and also accepts numeric strings.
                if (!Enum.TryParse<Constants.OnlineDownloadTypes>(needParams["OnlineDownloadType"].ToString(), out var downloadType)) {
                    return false;
                }
                onlineDownload.DownloadType = downloadType;
                
                if (!Enum.TryParse<Constants.OnlineDownloadSteps>(needParams["OnlineDownloadStep"].ToString(), out var downloadStep)) {
                    return false;
                }
                onlineDownload.DownloadStep = downloadStep;

                // Takes JSON numbers or numeric strings, for example 42.5 or "42.5"; anything
                // non-numeric rejects the message.
                if (!double.TryParse(needParams["ProgressValue"].ToString(), out var progressValue)) {
                    return false;
                }
                onlineDownload.ProgressValue = progressValue;

                onlineDownload.StepRemark = needParams["StepRemark"].ToString();

                // Success, Fail and Cancel end the download. The timer is released, availability
                // is rechecked, and the type stops being tracked.
                if (downloadStep is Constants.OnlineDownloadSteps.Success || downloadStep is Constants.OnlineDownloadSteps.Fail || downloadStep is Constants.OnlineDownloadSteps.Cancel) {
                    if (downloadActivateTimer != null) {
                        downloadActivateTimer.Stop();
                        downloadActivateTimer.Close();
                        downloadActivateTimer.Dispose();
                        downloadActivateTimer = null;
                    }

                    onlineDownload.IsCanUse = Constants.CheckOnlineDownloadDataIsCanUse(downloadType);

                    if (checkDownloadActivates.ContainsKey(downloadType)) {
                        checkDownloadActivates.Remove(downloadType);
                    }
                }
                else {
                    // Any non-terminal step stamps the type with the current time and recreates
                    // the timer, so the next check comes a full interval after the latest progress
                    // message.
                    checkDownloadActivates[onlineDownload.DownloadType] = DateTime.Now;
                    CheckDownloadActivate();
                }
                
                return true;
            }
            catch (Exception ex) {
                LogUtil.Log.Error($"GetOnlineDownloadMessageInfo Error: {ex.GetBaseException()?.ToString()}");
                return false;
            }
        }

        /// <summary>
        /// A type that already has a real timestamp (progress seen) is left alone. Otherwise it is
        /// marked with MinValue and the timer is recreated.
        /// </summary>
        private void StartCheckDownloadActivate(Constants.OnlineDownloadTypes onlineDownloadType) {
            if (checkDownloadActivates.ContainsKey(onlineDownloadType) && checkDownloadActivates[onlineDownloadType] != DateTime.MinValue) {
                return;
            }
            checkDownloadActivates[onlineDownloadType] = DateTime.MinValue;
            CheckDownloadActivate();
        }

        /// <summary>
        /// Replaces any running timer with a fresh one. At each check, every type idle for more
        /// than 10 seconds is reported and removed. The timer is released once nothing is tracked.
        /// </summary>
        private void CheckDownloadActivate() {
            if (downloadActivateTimer != null) {
                downloadActivateTimer.Stop();
                downloadActivateTimer.Close();
                downloadActivateTimer.Dispose();
                downloadActivateTimer = null;
            }
            downloadActivateTimer = BasicUtil.SetTimers(() => {
                try {
                    var now = DateTime.Now;
                    var timerOutTypes = new List<Constants.OnlineDownloadTypes>();
                    foreach (var checkDownloadActive in checkDownloadActivates) {
                        // Example: last activity at time t, check at t+15 s, so 15 > 10 and the
                        // type times out. A MinValue entry gives a huge difference and always
                        // times out.
                        if ((now - checkDownloadActive.Value).TotalSeconds > 10d) {
                            timerOutTypes.Add(checkDownloadActive.Key);
                        }
                    }

                    if (timerOutTypes.Count > 0) {
                        LogUtil.Log.Debug($"OnlineDownloadHelper CheckDownloadActivate TimerOut:{string.Join(";", timerOutTypes)}");
                    }
                    if (timerOutAction != null) {
                        timerOutAction(timerOutTypes);
                    }
                    // Removal happens after the callback, so the callback still sees the idle
                    // types as tracked.
                    foreach (var timerOutType in timerOutTypes) {
                        checkDownloadActivates.Remove(timerOutType);
                    }

                    // While any type is still tracked, the timer object is kept.
                    if (checkDownloadActivates.Count <= 0 && downloadActivateTimer != null) {
                        downloadActivateTimer.Stop();
                        downloadActivateTimer.Close();
                        downloadActivateTimer.Dispose();
                        downloadActivateTimer = null;
                    }
                }
                catch (Exception ex) {
                    LogUtil.Log.Error($"CheckDownloadActivate Error: {ex.GetBaseException()?.ToString()}");
                }

            }, 15000, false);
        }

        /// <summary>
        /// Plain result record for one progress message. ToString formats all five fields for the
        /// logs.
        /// </summary>
        public class OnlineDownloadInfo {
            public Constants.OnlineDownloadTypes DownloadType;
            public Constants.OnlineDownloadSteps DownloadStep;
            public string StepRemark = string.Empty;
            public double ProgressValue;
            public bool IsCanUse;
            public override string ToString() {
                return $"DownloadType:{DownloadType}; DownloadStep:{DownloadStep}; ProgressValue:{ProgressValue}; StepRemark:{StepRemark}; IsCanUse:{IsCanUse}";
            }
        }
    }
}
