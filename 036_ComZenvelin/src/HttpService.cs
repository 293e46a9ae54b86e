/*
 * Runs a background loop that every ten seconds collects the .data files in the Temp folder under
 * Constants.BaseFolder, parses each as a DotModel and sends all valid records in one UploadDotData
 * call. Enable, Start and Stop switch the loop on and off. A token object made per start, copied
 * into a thread-static field on the worker, lets an older worker notice that a newer one has
 * replaced it and exit. After each pass each processed file goes to FileUtil.DeleteFile, or to
 * FileUtil.DeleteFileToError when it failed to parse or lacked required fields.
 */
using log4net;
using Com.Zenvelin.Model;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

using Com.Zenvelin.Constant;
using System.Threading;

namespace Com.Zenvelin
{
    public class HttpService
    {
        readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool enable = false;
        /// <summary>
        /// The setter acts only on a change, so setting the same value twice does not start a
        /// second worker.
        /// </summary>
        public bool Enable
        {
            get
            {
                return enable;
            }
            set
            {
                if (enable != value)
                {
                    enable = value;
                    if (enable)
                    {
                        Start();
                    }
                    else
                    {
                        Stop();
                    }
                }
            }
        }
        /// <summary>
        /// A non-null fileThread means a worker was launched and not yet released; Start checks it
        /// to avoid launching another.
        /// </summary>
        private Thread fileThread = null;
        /// <summary>
        /// Token of the most recently launched worker; a worker keeps looping only while its own
        /// token still equals this one.
        /// </summary>
        private object workerToken = null;
        /// <summary>
        /// Thread-static, so each worker thread holds only the token it set for itself when it
        /// began.
        /// </summary>
        [ThreadStatic]
        private static object currentToken;

        public HttpService()
        {
        }

        /// <summary>
        /// A fresh token per launch means that if Stop and Start run while the old worker sleeps,
        /// the old worker sees a mismatched token on waking and ends.
        /// </summary>
        public void Start()
        {
            enable = true;
            if (fileThread == null)
            {
                object token = new object();
                workerToken = token;
                fileThread = BasicUtil.SetThreads(() => { currentToken = token; Threading(); }, null);
            }
        }
        public void Stop()
        {
            enable = false;
            if (fileThread != null)
            {
                // Dropping the reference lets a following Start launch a new worker at once; the
                // running worker ends on its next loop check, which can be up to the ten-second
                // sleep away.
                fileThread = null;
            }
        }
        private void Threading()
        {
            try
            {
                // The same folder UploadDotDataInterface.WriteDao writes its numbered .data files
                // into.
                string tempPath = Path.Combine(Constants.BaseFolder, "Temp");

                while (enable && currentToken == workerToken)
                {
                    var fileInfo = FileUtil.GetFiles(tempPath, "data");
                    try
                    {
                        if (fileInfo.Count > 0)
                        {
                            // Iterates over a copy because entries are removed from fileInfo
                            // inside the loop.
                            foreach (var f in fileInfo.ToArray())
                            {
                                // A file whose same-named copy already sits in the bak subfolder
                                // is taken as handled and deleted without being uploaded.
                                if (CheckFileDealed(f.FullName))
                                {
                                    System.IO.File.Delete(f.FullName);
                                    fileInfo.Remove(f);
                                }
                            }
                            // DealText returns one status per path in the same order, so
                            // resultList[i] describes fileInfo[i] after the removals above.
                            List<int> resultList = DealText(fileInfo.ConvertAll(x => x.FullName));
                            for (int i = 0; i < resultList.Count; i++)
                            {
                                // Statuses -1, 1 and 2 go to the error path; 0 (queued for upload)
                                // and 3 (other read failure) take the default path, whatever the
                                // upload itself returned.
                                switch (resultList[i])
                                {
                                    case -1://空参数，数据结构错误
                                    case 1://格式错误
                                    case 2://反序列异常，数据结构错误
                                        FileUtil.DeleteFileToError(fileInfo[i].FullName, false);
                                        break;
                                    default:
                                        FileUtil.DeleteFile(fileInfo[i].FullName, false);
                                        break;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("Threading GetFiles", e);
                    }
                    // Poll interval between passes over the Temp folder.
                    Thread.Sleep(10000);
                    
                }
            }
            catch (Exception e)
            {
                log.Error("Threading", e);
            }
            log.Info("Threading Ending");
            // Only the worker that is still current resets the shared fields, so a replaced worker
            // ending late leaves its successor's state alone.
            if (currentToken == workerToken)
            {
                fileThread = null;
                enable = false;
            }
        }
        private List<int> DealText(List<string> fileList)
        {
            //状态，0正常，-1空参数，1格式错误，2反序列异常，3其它
            List<int> statusList = new List<int>();
            List<DotModel> dotList = new List<DotModel>();
            foreach (var f in fileList)
            {
                try
                {
                    // Every failure while reading or parsing ends in one of the catches below, so
                    // each file adds exactly one status and the list stays aligned with fileList.
                    DotModel dotInfo = JsonConvert.DeserializeObject<DotModel>(FileUtil.ReadFile(f, Encoding.UTF8));
                    log.Debug($"version:[{dotInfo.Version}] - OperaType:[{dotInfo.OperaType}]");
                    // A record counts only with a non-empty Version and a Timestamp other than -1;
                    // for example Timestamp -1 gives status -1 and the file is not sent.
                    if (!string.IsNullOrEmpty(dotInfo.Version) && dotInfo.Timestamp != -1)
                    {
                        dotList.Add(dotInfo);
                        statusList.Add(0);
                    }
                    else
                    {
                        log.Info($"ArgumentIsNull:Version:[{dotInfo.Version}] Or Timestamp[{dotInfo.Timestamp}]");
                        statusList.Add(-1);
                    }
                }
                catch (JsonSerializationException e)
                {
                    // JsonSerializationException derives from JsonException, so this catch has to
                    // stay ahead of the next one for status 1 to be produced.
                    log.Error("LoadText1", e);
                    statusList.Add(1);
                }
                catch (JsonException e)
                {
                    log.Error("LoadText2", e);
                    statusList.Add(2);
                }
                catch (Exception e)
                {
                    log.Error("LoadText3", e);
                    statusList.Add(3);
                }
            }
            // All valid records go out in one request, and .Result blocks this worker thread until
            // the service answers.
            if (dotList.Count > 0)
            {
                //统一发送一次
                ResultBase<string> result = ServiceInteraction.Main.UploadDotData(dotList).Result;
                // An Unauthorized answer clears fileThread, so a later Start call launches a new
                // worker.
                if(result.Code== ErrorCode.Unauthorized)
                {
                    fileThread = null;
                }
                log.Debug("result.Success: " + result.Success);
            }
            return statusList;
        }
        private bool CheckFileDealed(string fullPath)
        {
            // Looks for the file's name inside a bak folder within the file's own directory.
            string basePath = System.IO.Path.GetDirectoryName(fullPath) + "//bak";
            return File.Exists(Path.Combine(basePath, Path.GetFileName(fullPath)));
        }
    }
}
