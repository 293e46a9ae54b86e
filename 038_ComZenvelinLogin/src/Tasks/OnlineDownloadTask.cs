/*
 * Runs on-demand downloads of optional resources, one per download type, and reports their
 * progress as JSON messages over the named pipe. A request string is vetted by CheckCanStart, then
 * a DownLoadInterface is built from version info fetched from the web service. Its progress and
 * completion events are wired to UpdateDownloadInfo and SendDownloadMessage, and the download is
 * started, all inside a thread-pool task. The onlineDownloads dictionary is the shared state: each
 * entry holds the latest step, percentage and remark for a type, and entries in an error or
 * completed step are dropped on the next request or timer tick. A periodic timer rebroadcasts
 * every entry still present and disposes itself once the dictionary is empty. Only the CEFSHARP
 * type has a download source and an unzip step.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.WebInteraction;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;

namespace Com.Zenvelin.Login.Tasks
{
    public class OnlineDownloadTask
    {
        /// <summary>
        /// Latest known state of one download type, stored in onlineDownloads and echoed back to
        /// the pipe by CheckCanStart and the timer.
        /// </summary>
        private class DownloadInfoClass
        {
            /// <summary>
            /// 在线下载类型
            /// </summary>
            public Constants.OnlineDownloadTypes DownloadType;
            //在线下载步骤
            public Constants.OnlineDownloadSteps OnlineDownloadStep;
            /// <summary>
            /// 下载进度
            /// </summary>
            public int ProgressValue;
            /// <summary>
            /// 提示信息
            /// </summary>
            public string Remark = "";
        }

        private static OnlineDownloadTask instance;
        /// <summary>
        /// 单例模式
        /// </summary>
        public static OnlineDownloadTask Instance
        {
            get
            {
                // Created on first read of Instance and reused afterwards.
                if (instance == null)
                {
                    instance = new OnlineDownloadTask();
                }
                return instance;
            }
        }

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 正在下载的内容
        /// </summary>
        private Dictionary<Constants.OnlineDownloadTypes, DownloadInfoClass> onlineDownloads = new Dictionary<Constants.OnlineDownloadTypes, DownloadInfoClass>();
        /// <summary>
        /// Folder where CefSharp.zip is downloaded; CheckCanStart deletes a leftover copy there and
        /// CefsharpDownloadCompleted unzips from it.
        /// </summary>
        private string cefDownPath = Path.Combine(Constants.BaseFolder, "OnlineDownloadTemp");
        /// <summary>
        /// 下载状态检测
        /// </summary>
        private Timer downloadActivateTimer;

        public OnlineDownloadTask()
        {

        }

        /// <summary>
        /// 开始下载在线资源
        /// </summary>
        /// <param name="msgParams"></param>
        /// <returns></returns>
        public void StartOnlineDownloadMsg(string msgParams)
        {
            // All work runs on a thread-pool task, so the caller returns at once and nothing is
            // reported back to it directly.
            Task.Run(() =>
            {
                Constants.OnlineDownloadTypes downloadType;
                /*文件状态检测是否可以继续下载*/
                if (!CheckCanStart(msgParams, out downloadType))
                {
                    return;
                }

                // Registering the type here, with a START step, makes CheckCanStart answer a
                // second request for it with the current state instead of starting again.
                UpdateDownloadInfo(downloadType, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_START, 0);

                // Fetches version info from the web service synchronously; null when the type has
                // no source or the lookup fails.
                DownLoadInterface downLoad = GetDownLoadInterface(downloadType);

                if (downLoad == null)
                {
                    log.Info("在线下载实例为null" + downloadType.ToString());
                    UpdateDownloadInfo(downloadType, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_INIT_ERROR, 100, "网络异常");
                    SendDownloadMessage(downloadType, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_INIT_ERROR, 100, "网络异常");
                    RemoveDownloadType(downloadType);
                    return;
                }

                // Percentages already announced, so each multiple of ten is sent to the pipe at
                // most once per download.
                List<int> progress = new List<int>();

                downLoad.DownloadProgressChanged += (sender, e) => {
                    int progressPercentage = e.ProgressPercentage;
                    UpdateDownloadInfo(downloadType, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_DOWNLOADING, progressPercentage);
                    // Every event updates the stored progress, but only multiples of ten are sent:
                    // 37 is stored silently, the first 40 is sent, a repeated 40 is skipped, and
                    // 100 is left to the completion path.
                    if (progressPercentage % 10 == 0)
                    {
                        if (progress.Contains(progressPercentage))
                        {
                            return;
                        }

                        progress.Add(progressPercentage);
                        if (progressPercentage != 100)
                        {
                            SendDownloadMessage(downloadType, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_DOWNLOADING, progressPercentage);
                        }
                    }
                };

                downLoad.DownloadFileCompleted += (sender, e) => {
                    // A cancelled download is reported as an init error carrying e.Error's
                    // message, and the entry is removed.
                    if (e.Cancelled)
                    {
                        UpdateDownloadInfo(downloadType, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_INIT_ERROR, 100, e.Error.Message);
                        SendDownloadMessage(downloadType, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_INIT_ERROR, 100, e.Error.Message);
                        RemoveDownloadType(downloadType);
                        return;
                    }

                    // DownloadCompleted unzips or reports completion; the entry is removed after
                    // it returns, whatever step it ended in, so the timer no longer rebroadcasts
                    // this type.
                    DownloadCompleted(downloadType);
                    RemoveDownloadType(downloadType);
                };

                // Both handlers are attached before StartDown, so they are in place when the
                // download begins.
                downLoad.StartDown();
                /*添加准备下载*/
                UpdateDownloadInfo(downloadType, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_DOWNLOADING, 0);
                // Announces 0% once the download has been started, then makes sure the rebroadcast
                // timer is running.
                SendDownloadMessage(downloadType, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_DOWNLOADING, 0);
                /*文件状态检测*/
                CheckDownloadActivate();
            });
        }

        /// <summary>
        /// 下载Cefsharp内核
        /// </summary>
        public void StartDownloadCefsharp()
        {
            // Only when Constants reports the CefSharp data still needs downloading, builds a
            // request of the form CheckCanStart expects, e.g. {"OnlineDownloadType":"CEFSHARP"}.
            if (Constants.CheckDataIsNeedDownload(Constants.OnlineDownloadTypes.CEFSHARP))
            {
                string eMsg = JsonConvert.SerializeObject(new Dictionary<string, string> {
                    { "OnlineDownloadType", Constants.OnlineDownloadTypes.CEFSHARP.ToString() },
                });

                StartOnlineDownloadMsg(eMsg);
            }
        }

        /// <summary>
        /// 检测文件是否可以下载
        /// </summary>
        /// <param name="msgParams"></param>
        /// <param name="downloadType"></param>
        /// <returns></returns>
        private bool CheckCanStart(string msgParams,out Constants.OnlineDownloadTypes downloadType)
        {
            // downloadType must be assigned before any return; NONE marks that no type was read.
            downloadType = Constants.OnlineDownloadTypes.NONE;
            // msgParams must be a JSON object; the type value is turned into a string and parsed
            // with Enum.TryParse, so an enum name or its number are both accepted.
            Dictionary<string, object> param = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            if (!param.ContainsKey("OnlineDownloadType") || param["OnlineDownloadType"] == null)
            {
                return false;
            }
            
            if(!Enum.TryParse(param["OnlineDownloadType"].ToString(), out downloadType))
            {
                log.Info("在线下载类型转换失败");
                return false;
            }
            // NONE parses successfully but is not a downloadable type.
            if(downloadType == Constants.OnlineDownloadTypes.NONE)
            {
                return false;
            }
            //如果在已下载列表里
            if (onlineDownloads.ContainsKey(downloadType))
            {
                // A finished or failed entry is discarded so the type can be downloaded again.
                if (onlineDownloads[downloadType].OnlineDownloadStep == Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_INIT_ERROR
                    || onlineDownloads[downloadType].OnlineDownloadStep == Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_ERROR
                    || onlineDownloads[downloadType].OnlineDownloadStep == Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_COMPLETED)
                {
                    onlineDownloads.Remove(downloadType);
                }
            }

            // An entry still present is in progress: the request is answered with its current
            // state instead of starting a second download.
            if (onlineDownloads.ContainsKey(downloadType))
            {
                log.Info("已经在线下载，不需要重复下载：" + downloadType.ToString());
                SendDownloadMessage(downloadType, onlineDownloads[downloadType].OnlineDownloadStep, onlineDownloads[downloadType].ProgressValue, onlineDownloads[downloadType].Remark);
                return false;
            }
            //数据合法性检测
            if (!Constants.CheckDataIsNeedDownload(downloadType))
            {
                // Nothing to download: report completed at 100%, then drop the entry that
                // UpdateDownloadInfo just created.
                UpdateDownloadInfo(downloadType, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_COMPLETED, 100);
                SendDownloadMessage(downloadType, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_COMPLETED, 100);
                RemoveDownloadType(downloadType);
                return false;
            }
            //删除无效文件
            string filePath = string.Empty;
            // Only CefSharp has a known target file; a leftover zip is deleted so no earlier
            // archive remains at that path.
            if (downloadType == Constants.OnlineDownloadTypes.CEFSHARP)
            {
                filePath = Path.Combine(cefDownPath, "CefSharp.zip");
            }
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            return true;
        }

        /// <summary>
        /// 下载状态检测
        /// </summary>
        private void CheckDownloadActivate()
        {
            // At most one timer exists at a time; later calls while it exists do nothing.
            if (downloadActivateTimer != null)
            {
                return;
            }
            // The callback is registered with 10 * 1000 as its period; it rebroadcasts state and
            // tidies the dictionary.
            downloadActivateTimer = BasicUtil.SetTimers(() =>
            {
                if(downloadActivateTimer != null)
                {
                    // Disabling during the callback keeps ticks from overlapping; finally turns it
                    // back on unless the timer was disposed in this tick.
                    downloadActivateTimer.Enabled = false;
                }
                try
                {
                    // With no entries the timer is disposed and nulled, so the next
                    // CheckDownloadActivate creates a fresh one; the rest of this tick then runs
                    // over an empty dictionary.
                    if (onlineDownloads.Count <= 0 && downloadActivateTimer != null)
                    {
                        downloadActivateTimer.Stop();
                        downloadActivateTimer.Close();
                        downloadActivateTimer.Dispose();
                        downloadActivateTimer = null;
                    }
                    /*去掉已经完成的*/
                    List<Constants.OnlineDownloadTypes> downloadTypes = onlineDownloads.Keys.ToList();
                    // Keys are copied to a list first so entries can be removed while iterating.
                    for (int i = downloadTypes.Count - 1; i >= 0;i--)
                    {
                        if (onlineDownloads[downloadTypes[i]].OnlineDownloadStep == Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_INIT_ERROR
                            || onlineDownloads[downloadTypes[i]].OnlineDownloadStep == Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_ERROR
                            || onlineDownloads[downloadTypes[i]].OnlineDownloadStep == Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_COMPLETED)
                        {
                            onlineDownloads.Remove(downloadTypes[i]);
                        }
                    }

                    // Each remaining entry is re-sent, so the client keeps receiving the state of
                    // every active download even between progress events.
                    foreach (var item in onlineDownloads)
                    {
                        SendDownloadMessage(item.Key, item.Value.OnlineDownloadStep, item.Value.ProgressValue, item.Value.Remark);
                    }
                }
                finally
                {
                    if (downloadActivateTimer != null)
                    {
                        downloadActivateTimer.Enabled = true;
                    }
                }
            }, 10 * 1000, true);
        }

        /// <summary>
        /// 获取在线下载实例
        /// </summary>
        /// <param name="onlineDownloadType"></param>
        /// <returns></returns>
        private DownLoadInterface GetDownLoadInterface(Constants.OnlineDownloadTypes onlineDownloadType)
        {
            DownLoadInterface downLoadInterface = null;
            // Only CEFSHARP maps to a downloader; any other type returns null, which
            // StartOnlineDownloadMsg reports as an init error.
            if (onlineDownloadType == Constants.OnlineDownloadTypes.CEFSHARP)
            {
                // Blocks on the web service call; null means the lookup failed or returned no
                // content.
                AppVersion appVersion = CefVersionInfo;
                if (appVersion == null)
                {
                    return null;
                }
                // Downloads appVersion.FileAddress into cefDownPath as CefSharp.zip, passing the
                // expected Md5 along.
                downLoadInterface = new DownLoadInterface(appVersion.FileAddress, cefDownPath, appVersion.Md5)
                {
                    UpVersion = "",
                    FileName = "CefSharp.zip",
                };
            }

            return downLoadInterface;
        }

        /// <summary>
        /// 下载完成
        /// </summary>
        /// <param name="downloadType"></param>
        private void DownloadCompleted(Constants.OnlineDownloadTypes downloadType)
        {
            try
            {
                // CefSharp is unzipped; any other type goes straight to installing at 99 and then
                // completed at 100.
                if(downloadType == Constants.OnlineDownloadTypes.CEFSHARP)
                {
                    CefsharpDownloadCompleted();
                }
                else
                {
                    UpdateDownloadInfo(downloadType, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_INSTALLING, 99);
                    SendDownloadMessage(downloadType, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_INSTALLING, 99);

                    UpdateDownloadInfo(downloadType, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_COMPLETED, 100);
                    SendDownloadMessage(downloadType, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_COMPLETED, 100);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and sent as an error at 100%; the stored entry is not
                // updated here, and the caller removes it anyway.
                log.Error("DownloadCompleted Error: " + e.GetBaseException());
                SendDownloadMessage(downloadType, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_ERROR, 100, e.Message);
            }
        }

        /// <summary>
        /// 删除某个下载类型
        /// </summary>
        /// <param name="downloadType"></param>
        private void RemoveDownloadType(Constants.OnlineDownloadTypes downloadType)
        {
            // Does nothing when the type has no entry.
            if (onlineDownloads.ContainsKey(downloadType))
            {
                onlineDownloads.Remove(downloadType);
            }
        }

        /// <summary>
        /// 更新下载状态
        /// </summary>
        /// <param name="downloadType"></param>
        /// <param name="onlineDownloadStep"></param>
        /// <param name="progressValue"></param>
        /// <param name="desc"></param>
        private void UpdateDownloadInfo(Constants.OnlineDownloadTypes downloadType, Constants.OnlineDownloadSteps onlineDownloadStep, int progressValue, string desc = "")
        {
            // Creates the entry on first use, so any update also registers the type.
            if (!onlineDownloads.ContainsKey(downloadType))
            {
                onlineDownloads[downloadType] = new DownloadInfoClass();
            }
            onlineDownloads[downloadType].DownloadType = downloadType;
            onlineDownloads[downloadType].OnlineDownloadStep = onlineDownloadStep;
            // -1 leaves the stored percentage unchanged; every other value is stored as given.
            if (progressValue != -1)
            {
                onlineDownloads[downloadType].ProgressValue = progressValue;
            }
            // Remark is overwritten each time, so omitting desc clears an earlier message.
            onlineDownloads[downloadType].Remark = desc;
        }

        /// <summary>
        /// 发送进度消息
        /// </summary>
        /// <param name="downloadType"></param>
        /// <param name="onlineDownloadStep"></param>
        /// <param name="progressValue"></param>
        /// <param name="desc"></param>
        private void SendDownloadMessage(Constants.OnlineDownloadTypes downloadType, Constants.OnlineDownloadSteps onlineDownloadStep, int progressValue, string desc = "")
        {
            // Step, type and progress are sent as strings: 40% for CEFSHARP while downloading
            // gives OnlineDownloadType "CEFSHARP", OnlineDownloadStep
            // "ONLINE_DOWNLOAD_DOWNLOADING" and ProgressValue "40".
            string eMsg = JsonConvert.SerializeObject(new Dictionary<string, object>()
                    {
                        { "type",PipeMsgType.ONLINE_DOWNLOAD_PROGRESS_NOTICE},
                        { "OnlineDownloadType",downloadType.ToString()},
                        {"OnlineDownloadStep", onlineDownloadStep.ToString()},
                        { "ProgressValue",progressValue.ToString()},
                        { "StepRemark",desc},
                    });
            PipeInterfaces.Instances().SendMsg(eMsg, null, false);
        }

        #region 版本模式检测更新
        /// <summary>
        /// Returns the file address of the current CefSharp version, or an empty string when there
        /// is no content or the lookup throws.
        /// </summary>
        private string CefsharpUrl
        {
            get
            {
                try
                {
                    // task.Wait blocks the calling thread and wraps failures in an
                    // AggregateException, which is why the log uses GetBaseException.
                    var task = WebInterfaces.Main.GetAppFilePage(AppType.CEFSHARP.ToString() ?? "", "");
                    task.Wait();
                    AppVersion appVersion = task.Result.Content;
                    if (appVersion != null)
                    {
                        // Only placeholder {1} appears, so the message carries the version and the
                        // AppType argument is not printed.
                        log.Info(string.Format("获取到Cefsharp版本:{1}", AppType.CEFSHARP, appVersion.Version));
                        return appVersion.FileAddress;
                    }
                    else
                    {
                        log.Info("获取到Cefsharp版本失败");
                        return string.Empty;
                    }
                }
                catch (Exception e)
                {
                    log.Error("CefsharpUrl Error: " + e.GetBaseException());
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Same blocking lookup as CefsharpUrl, returning the AppVersion itself, or null on no
        /// content or any exception.
        /// </summary>
        private AppVersion CefVersionInfo
        {
            get
            {
                try
                {
                    var task = WebInterfaces.Main.GetAppFilePage(AppType.CEFSHARP.ToString() ?? "", "");
                    task.Wait();
                    AppVersion appVersion = task.Result.Content;
                    if (appVersion != null)
                    {
                        log.Info(string.Format("获取到Cefsharp版本:{1}", AppType.CEFSHARP, appVersion.Version));
                        return appVersion;
                    }
                    else
                    {
                        log.Info("获取到Cefsharp版本失败");
                        return null;
                    }
                }
                catch (Exception e)
                {
                    log.Error("CefsharpUrl Error: " + e.GetBaseException());
                    return null;
                }
            }
        }

        /// <summary>
        /// Cefsharp资源下载完成
        /// </summary>
        private void CefsharpDownloadCompleted()
        {
            // If Constants already finds usable CefSharp data, the step is marked completed and
            // the entry removed, without unzipping or sending a message.
            if (Constants.CheckOnlineDownloadDataIsCanUse(Constants.OnlineDownloadTypes.CEFSHARP))
            {
                UpdateDownloadInfo(Constants.OnlineDownloadTypes.CEFSHARP, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_COMPLETED, 100);
                RemoveDownloadType(Constants.OnlineDownloadTypes.CEFSHARP);//移除
                return;
            }

            //解压覆盖文件
            string cacheFile = System.IO.Path.Combine(this.cefDownPath, "CefSharp.zip");

            // Without the downloaded zip, returns without changing the stored step or sending
            // anything; the caller then removes the entry.
            if (!System.IO.File.Exists(cacheFile))
            {
                return;
            }

            UpdateDownloadInfo(Constants.OnlineDownloadTypes.CEFSHARP, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_INSTALLING, 99);
            SendDownloadMessage(Constants.OnlineDownloadTypes.CEFSHARP, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_INSTALLING, 99);

            // Extracts into Constants.CefsharpPath; a false result is reported as an extraction
            // error at 100%.
            if (!ZipArchiveHelper.UnZip(cacheFile, Constants.CefsharpPath, null, false))
            {
                UpdateDownloadInfo(Constants.OnlineDownloadTypes.CEFSHARP, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_ERROR, 100, "解压失败");
                SendDownloadMessage(Constants.OnlineDownloadTypes.CEFSHARP, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_ERROR, 100, "解压失败");
                return;
            }

            // Success is reported at 100%; the caller removes the entry afterwards.
            UpdateDownloadInfo(Constants.OnlineDownloadTypes.CEFSHARP, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_COMPLETED, 100);
            SendDownloadMessage(Constants.OnlineDownloadTypes.CEFSHARP, Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_COMPLETED, 100);
        }
        
        #endregion
    }
}
