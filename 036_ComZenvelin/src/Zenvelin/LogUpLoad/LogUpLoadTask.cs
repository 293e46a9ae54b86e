/*
 * Collects log files and machine diagnostics into one zip and uploads it with user and version
 * metadata. Runs are started by a daily timer at 12:00 (only while the user has joined the
 * experience plan), by a StartUploadLog event-bus message, and by a pipe message when the tablet
 * display-orientation registry values appear or disappear. Each run queues three tasks (system
 * event logs via a run.bat tool, recent files under BaseFolder, and system/registry info), which
 * add paths to folderListToZip under a lock. Every finishing task calls GetLogEnd, and the last
 * one zips and uploads; the upload-completed callback shows a tip for uploadType 1 and resets the
 * type. The thread and isUploading flags keep a second run from starting while one is in progress.
 */
using Com.Zenvelin;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Constant.Tasks;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Tools;
using Com.Zenvelin.Utils;
using EventCore;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace Zenvelin.LogUpLoad {
    public class LogUpLoadTask : LogObject {
        /// <summary>
        /// Created on first access to Main, which also calls Init.
        /// </summary>
        private static LogUpLoadTask main;
        /// <summary>
        /// Maps a path relative to BaseFolder to the full file path; it is also the lock object
        /// guarding both this map and the tasks list.
        /// </summary>
        private Dictionary<string, string> folderListToZip;
        /// <summary>
        /// Collection tasks still running in the current run; once it is empty the last task has
        /// finished.
        /// </summary>
        private readonly List<Task> tasks = new List<Task>();
        /// <summary>
        /// Age window in days: files written earlier are skipped, and the value is passed to
        /// run.bat.
        /// </summary>
        private int day = 2;
        private System.Threading.Thread thread;
        private static string user;
        private static string equmentType;
        private bool isUploading = false;
        private Timer timer = null;
        /// <summary>
        /// Together with runTime this schedules the timer for 12:00 local time, moving to the next
        /// day once that time has passed.
        /// </summary>
        private readonly TimeSpan spanNextDay = new TimeSpan(1, 0, 0, 0);
        private readonly TimeSpan runTime = new TimeSpan(12, 00, 00);
        private bool isInit = false;

        /// <summary>
        /// 0 for the timer run, 1 by default for StartUploadLog, 3 for registry changes, and 3 or 2
        /// from the event bus; only 1 shows a tip when the upload completes.
        /// </summary>
        private int uploadType = 0;

        public static LogUpLoadTask Main {
            get {
                if (main == null) {
                    main = new LogUpLoadTask();
                    main.Init();
                }
                return main;
            }
        }

        public static string EqumentType { get => equmentType; set => equmentType = value; }

        public static string User { get => user; set => user = value; }

        /// <summary>
        /// Reads the current registry state as a baseline so that RegistryPipeHandler reacts only
        /// to changes.
        /// </summary>
        private LogUpLoadTask() {
            hasDeviceValue = HasRegistryValue();
            Com.Zenvelin.ServiceInteraction.Main.UpLoadFileCompleted += Main_UpLoadFileCompleted;
            EventBus.GetInstance().Register(ModuleMsgType.StartUploadLog, OnStartUpLoadLog);
            PipeInterfaces.Instances().Register(RegistryPipeHandler);
        }

        ~LogUpLoadTask() {
            Com.Zenvelin.ServiceInteraction.Main.UpLoadFileCompleted -= Main_UpLoadFileCompleted;
            EventBus.GetInstance().UnRegister(ModuleMsgType.StartUploadLog, OnStartUpLoadLog);
            this.StopTimer();
        }



        /// <summary>
        /// Guarded by isInit so repeated calls create neither a second map nor a second timer.
        /// </summary>
        public void Init() {
            if (this.isInit) {
                return;
            }
            this.isInit = true;
            this.folderListToZip = new Dictionary<string, string>();
            this.StartTimer();
        }

        /// <summary>
        /// day and uploadType are written before the busy check, so the collection and the upload
        /// metadata of a running pass read whatever the latest request set.
        /// </summary>
        public void StartUploadLog(int day = 2, int uploadType = 1) {
            Log.Info("StartUploadLog:" + day);
            this.uploadType = uploadType;
            this.day = day;
            // thread is cleared as soon as the collection tasks are queued, but isUploading stays
            // true until the last task finishes. Both flags are checked so a request in either
            // window is dropped.
            if (thread != null || isUploading) {
                Log.Info("StartUploadLog Return: thread:" + (thread == null ? "null" : "not null") + ", isUploading:" + isUploading);
                return;
            }

            thread = BasicUtil.SetThreads(this.UploadLogThread);
        }

        public void CleanUpload() {
        }

        /// <summary>
        /// 备份系统日志
        /// </summary>
        public void BackSystemLog() {
            // Runs only when RCCType is RESTORE or RESTORE2; a missing parameter becomes "" and
            // returns early.
            string rccType = GlobalConfig.GetParams("RCCType", null)?.ToString() ?? "";
            if (rccType != "RESTORE2" && rccType != "RESTORE") {
                return;
            }
            string saveFolder = Path.Combine(Constants.BaseFolder, "SystemBakLog");
            FileUtil.CreateDirectory(saveFolder);
            List<string> windowsEventTypes = new List<string>();
            windowsEventTypes.Add("Application");
            windowsEventTypes.Add("System");
            windowsEventTypes.Add("Setup");
            windowsEventTypes.Add("ForwardedEvents");
            foreach (string item in windowsEventTypes) {
                // The name carries the hour, so two calls within the same hour target the same
                // file for each log type.
                string destPath = Path.Combine(saveFolder, DateTime.Now.ToString("yyyy年MM月dd日HH") + item + ".evtx");
                ExportSystemEventLog(item, destPath, 2);
            }
        }

        private void StartTimer() {
            if (this.timer == null) {
                // The 60000 ms interval is replaced by SetNextDone before the timer starts.
                timer = BasicUtil.SetTimers(this.RunTimerClock, 60000, false);
            }
            this.SetNextDone();
        }

        private void StopTimer() {
            if (timer != null) {
                timer.Stop();
                timer = null;
            }
        }

        private void RunTimerClock() {
            if (!GlobalConfig.IsJoinExperience) {
                Log.Info("用户关闭了参加体验计划，根据隐私政策不进行定时日志上传");
                return;
            }
            // Timer runs cover one day with uploadType 0, so no tip is shown.
            StartUploadLog(1, 0);
            SetNextDone();
        }


        private void SetNextDone() {
            // Midnight today. At 09:30 the interval becomes 2.5 h; at 15:00 it becomes 21 h, up to
            // 12:00 tomorrow. At exactly 12:00:00 neither branch runs and the previous interval is
            // kept.
            DateTime nowDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            DateTime doneTime = nowDate + runTime;
            if (DateTime.Now < doneTime) {
                this.timer.Interval = (doneTime - DateTime.Now).TotalMilliseconds;
                this.Log.Info($"定时任务将于{doneTime.ToString("yyyy-MM-dd HH:mm:ss")}执行一次。");
            }
            if (DateTime.Now > doneTime) {
                this.timer.Interval = (doneTime + this.spanNextDay - DateTime.Now).TotalMilliseconds;
                this.Log.Info($"下次定时任务将于{(doneTime + this.spanNextDay).ToString("yyyy-MM-dd HH:mm:ss")}执行一次。");
            }
            this.timer.Start();
        }

        /// <summary>
        /// The isUploading check here also covers a call that gets past StartUploadLog while a run
        /// is still finishing.
        /// </summary>
        private void UploadLogThread() {
            try {
                if (isUploading) {
                    return;
                }
                isUploading = true;
                tasks.Clear();
                // The lock covers the creation of the tasks. The tasks themselves take it again for
                // each write to folderListToZip.
                lock (folderListToZip) {
                    folderListToZip.Clear();
                    this.GetSystemLog();
                    this.GetSoftLog();
                    this.GetOtherInfo();
                }
            } catch (Exception ex) {
                Log.Error("UploadLogThread", ex);
                // isUploading is reset here only on failure. On success it is reset by GetLogEnd
                // after the last task completes.
                isUploading = false;
            }

            // Cleared on success and failure alike, so StartUploadLog's thread check only spans
            // the queueing step.
            thread = null;
        }

        private void GetOtherInfo() {
            Log.Info("GetOtherInfo");
            // Created unstarted so that it is listed in tasks and has its continuation before it
            // can run; ContinueWith with default options calls GetLogEnd even if the task faults.
            Task task = new Task(() => {
                string otherInfoFolder = Path.Combine(Constants.BaseFolder, "OtherInfo");
                if (Directory.Exists(otherInfoFolder)) {
                    // Empties the folder but keeps it, so stale output from an earlier run is not
                    // zipped again.
                    FileUtil.DelectDir(otherInfoFolder, delectSelf: false);
                }
                this.CopyPCInfo(otherInfoFolder);
                this.GetRegistryInfo(otherInfoFolder);
                // isLog is true, so every recent file under OtherInfo is included, not just names
                // containing "log".
                this.GetSoftLog(otherInfoFolder, true);
            });
            tasks.Add(task);
            task.ContinueWith(this.GetLogEnd);
            task.Start();

            Log.Info("GetOtherInfo End");
        }


        private bool CopyPCInfo(string otherInfoFolder) {
            try {
                FileUtil.CreateDirectory(otherInfoFolder);
                // The text written is stdout followed by stderr; a failed command writes an empty
                // file.
                string text = ExecuteCmdExe("systeminfo");
                File.WriteAllText(Path.Combine(otherInfoFolder, "PCInfo.txt"), text);
                return true;
            } catch (Exception ex) {
                Log.Error("CopyPCInfo Error: " + ex.GetBaseException());
                return false;
            }
        }

        private void GetRegistryInfo(string otherInfoFolder) {
            try {
                string filepath = Path.Combine(otherInfoFolder, "Registry.reg");
                if (File.Exists(filepath)) {
                    File.Delete(filepath);
                }
                this.GetDisplayOrientationInfo(filepath);
            } catch (Exception ex) {
                Log.Error("GetRegistryInfo Error: " + ex.GetBaseException());
            }
        }

        /// <summary>
        /// Exports the current-user orientation key, then for every value name of the form "A#B"
        /// exports LocalMachine's HID\A\B\Device Parameters key; names that do not split into
        /// exactly two parts are skipped.
        /// </summary>
        public void GetDisplayOrientationInfo(string file) {
            RegistryKeyTool.RootKEY = RegistryKeyTool.CurrentUser;
            RegistryKey registryKey = RegistryKeyTool.OpenPath("Control Panel\\TabletPC\\TiltData\\DisplayOrientationDefault", RegistryKeyPermissionCheck.ReadSubTree);
            if (registryKey != null) {
                RegistryKeyTool.ExportReg(file, registryKey);
                string[] valueNames = registryKey.GetValueNames();

                // RootKEY is shared static state and stays at LocalMachine afterwards;
                // HasRegistryValue resets it to CurrentUser before opening its key.
                RegistryKeyTool.RootKEY = RegistryKeyTool.LocalMachine;
                foreach (var item in valueNames) {
                    string[] tagInfo = item.Split('#');
                    if (tagInfo.Length != 2) {
                        continue;
                    }
                    registryKey = RegistryKeyTool.OpenPath("SYSTEM\\CurrentControlSet\\Enum\\HID\\" + tagInfo[0] + "\\" + tagInfo[1] + "\\Device Parameters", RegistryKeyPermissionCheck.ReadSubTree);
                    if (registryKey != null) {
                        RegistryKeyTool.ExportReg(file, registryKey);
                    }
                }
            }
        }

        private void GetSystemLog() {
            Log.Info("GetSystemLog");
            Task task = new Task(() => {
                string folder = this.GetSystemEventLog();
                if (!string.IsNullOrWhiteSpace(folder)) {
                    // The copied event logs are then walked with isLog true so all of them enter
                    // the zip list.
                    this.GetSoftLog(folder, true);
                }
            });
            tasks.Add(task);
            task.ContinueWith(this.GetLogEnd);
            task.Start();

            Log.Info("GetSystemLog End");
        }


        private string GetSystemEventLog() {
            string systemLogGetFolder = Path.Combine(Constants.BaseFolder, "SystemLogGet");
            // The tool folder is copied from LocalFolder only once; later runs reuse the copy in
            // BaseFolder.
            if (!Directory.Exists(systemLogGetFolder)) {
                string sourceFolder = Path.Combine(Constants.LocalFolder, "SystemLogGet");
                if (Directory.Exists(sourceFolder)) {
                    Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(sourceFolder, systemLogGetFolder);
                    FileUtil.SetAccessRule(systemLogGetFolder);
                } else {
                    Log.Info("GetSystemLog systool Folder Is Null");
                    return null;
                }
            }
            DirectoryInfo directory = new DirectoryInfo(systemLogGetFolder);
            ProcessStartInfo startInfo = new ProcessStartInfo {
                FileName = Path.Combine(systemLogGetFolder, "run.bat"),//被调用程序的完整路径
                WindowStyle = ProcessWindowStyle.Hidden,//窗口方式
                Arguments = day + "",//要传递的参数
            };
            try {
                Process proc = new Process {
                    StartInfo = startInfo,
                };
                proc.Start();
                // Waits up to 20 seconds without ending the process; only the .xls files present
                // by then are collected.
                proc.WaitForExit(20000);
            } catch (Exception ex) {
                Log.Error("GetSystemEventLog", ex);
            }
            var folder = Path.Combine(Constants.BaseFolder, "SystemLog");
            // Cleared and recreated so files from an earlier run are not collected again.
            FileUtil.DelectDir(folder, false);
            FileUtil.CreateDirectory(folder);
            foreach (FileInfo logFile in directory.GetFiles("*.xls", SearchOption.AllDirectories)) {
                // Files from all subfolders are flattened by name; a duplicate name makes CopyTo
                // throw, which ends this task, though its continuation still runs GetLogEnd.
                logFile.CopyTo(Path.Combine(folder, logFile.Name));
            }
            return folder;
        }


        private void GetSoftLog() {
            Log.Info("GetSoftLog");
            Task task = new Task(() => {
                // null makes the walk start at BaseFolder.
                GetSoftLog(null);
            });
            tasks.Add(task);
            task.ContinueWith(this.GetLogEnd);
            task.Start();

            Log.Info("GetSoftLog End");
        }
        /// <summary>
        /// Walks the folder tree depth-first. Once a folder name ends in "Log", that folder and
        /// everything below it count as log folders. Elsewhere only files whose names contain "log"
        /// are taken. In both cases a file must have been written within the last day days.
        /// </summary>
        private void GetSoftLog(string folder, bool isLog = false) {
            if (folder == null) {
                folder = Constants.BaseFolder;
            }
            DirectoryInfo folderInfo = new DirectoryInfo(folder);
            if (folderInfo.Exists) {
                try {
                    DateTime logDate = DateTime.Now - new TimeSpan(day, 0, 0, 0);

                    // Matches names like SystemLog and SystemBakLog but not SystemLogGet; the flag
                    // is passed down to every subfolder.
                    isLog = isLog || folder.EndsWith("Log", StringComparison.CurrentCultureIgnoreCase);

                    List<DirectoryInfo> children = folderInfo.GetDirectories().ToList();
                    Log.Info("GetSoftLog Children Count:" + children.Count);
                    while (children.Count() > 0) {
                        GetSoftLog(children[0].FullName, isLog);
                        children.RemoveAt(0);
                    }

                    foreach (FileInfo file in folderInfo.GetFiles()) {
                        if (file.LastWriteTime > logDate) {
                            if (!isLog) {
                                if (file.Name.ToLower().Contains("log")) {
                                    lock (folderListToZip) {
                                        // Keys are relative to BaseFolder, so a file reached
                                        // twice, e.g. SystemLog found both by the BaseFolder walk
                                        // and by the system-log task, stays one entry; a path
                                        // outside BaseFolder keeps its full path as key.
                                        folderListToZip[file.FullName.Replace(Constants.BaseFolder + "\\", "")] = file.FullName;
                                    }
                                }
                            } else {
                                lock (folderListToZip) {
                                    folderListToZip[file.FullName.Replace(Constants.BaseFolder + "\\", "")] = file.FullName;
                                }
                            }
                        }
                    }

                } catch (Exception ex) {
                    // An error stops the rest of this folder only; the parent's walk goes on.
                    Log.Error("GetSoftLog", ex);
                }
            }
        }

        private string ZipLogFile() {
            string zipFile = FileUtil.GetDefTempFile(".zip", Constants.LogFolder);
            lock (folderListToZip) {
                Log.Info("ZipLogFile File Count:" + folderListToZip.Count);
                // The zip result is only logged; the path is returned whatever the outcome.
                var result = ZipArchiveHelper.Zip(folderListToZip, zipFile);
                Log.Info($"ZipLogFile {zipFile}:{JsonConvert.SerializeObject(result)}");
            }
            return zipFile;
        }

        private void UploadLogFile(string file) {

            Dictionary<string, object> metadata = new Dictionary<string, object>() {
                { "name", Path.GetFileName(User) },
                { "equmentType", EqumentType },
                { "version", Constants.ProductVersion},
                { "remoteaddr", GlobalConfig.GetParams("Remoteaddr",null) },
                { "uploadType",uploadType},
            };
            Com.Zenvelin.ServiceInteraction.Main.UploadLogFile(file, metadata);
        }


        #region 导出系统日志
        private static bool ExportSystemEventLog(string windowsEventType, string destPath, int day = 2) {
            try {
                var timeNow = DateTime.Now;
                var t = timeNow.Date.AddDays(-day);
                // The query is XML, hence the escaped &gt;; it selects levels 0 to 5 from midnight
                // day days ago onward.
                string query = "<QueryList> <Query><Select Path=\"" + windowsEventType + "\">*[System[(Level=1 or Level=2 or Level=3 or Level=4 or Level=0 or Level=5) \r\n" +
                    "                    and TimeCreated[@SystemTime&gt;='" + t.ToString(@"yyyy-MM-dd") + "T" + t.ToString(@"HH:mm:ss") + ".000Z']]]</Select>" +
                    " </Query> </QueryList>";

                EventLogSession session = new EventLogSession();
                session.ExportLogAndMessages(windowsEventType, PathType.LogName, query, destPath);
                return true;
            } catch (Exception ex) {
                LogUtil.Log.Error("ExportSystemEventLog Error: " + ex.GetBaseException());
                // A failed export still counts as success if the destination file was created.
                if (File.Exists(destPath)) {
                    return true;
                }
                return false;
            }
        }

        private string ExecuteCmdExe(string command) {
            try {
                // A trailing & is stripped and "&exit" appended so cmd ends after the command and
                // ReadToEnd can return, e.g. "systeminfo" becomes "systeminfo&exit".
                command = command.Trim().TrimEnd(new[] { '&' }) + "&exit";
                using (Process p = new Process()) {
                    p.StartInfo.FileName = "cmd.exe";
                    p.StartInfo.UseShellExecute = false;    //是否使用操作系统shell启动  
                    p.StartInfo.RedirectStandardInput = true;//接受来自调用程序的输入信息  
                    p.StartInfo.RedirectStandardOutput = true;//由调用程序获取输出信息  
                    p.StartInfo.RedirectStandardError = true;//重定向标准错误输出  
                    p.StartInfo.CreateNoWindow = true;//不显示程序窗口  
                    p.Start();//启动程序  

                    //向cmd窗口发送输入信息  
                    p.StandardInput.WriteLine(command);

                    p.StandardInput.AutoFlush = true;
                    StreamReader reader = p.StandardOutput;//截取输出流
                    StreamReader error = p.StandardError;//截取错误信息
                    string result = reader.ReadToEnd() + Environment.NewLine + error.ReadToEnd();

                    p.WaitForExit();//等待程序执行完退出进程
                    p.Close();
                    reader.Close();
                    error.Close();

                    return result;
                }

            } catch (Exception ex) {
                LogUtil.Log.Error("ExecuteCmdExe Error: " + ex.GetBaseException());
                // Callers get an empty string rather than an exception.
                return string.Empty;
            }
        }

        #endregion
        /// <summary>
        /// Baseline for the orientation registry values, set in the constructor and updated only by
        /// RegistryPipeHandler.
        /// </summary>
        private bool hasDeviceValue = false;
        /// <summary>
        /// True when any value under the default orientation key is a non-empty byte array. A
        /// non-null value that is not byte[] is skipped.
        /// </summary>
        private bool HasRegistryValue() {
            RegistryKeyTool.RootKEY = RegistryKeyTool.CurrentUser;
            RegistryKey registryKey = RegistryKeyTool.OpenPath("Control Panel\\TabletPC\\TiltData\\DisplayOrientationDefault", RegistryKeyPermissionCheck.ReadSubTree);
            if (registryKey != null) {
                var valueNames = registryKey.GetValueNames();
                foreach (var item in valueNames) {
                    var value = registryKey.GetValue(item);
                    var sValue = value?.ToString() ?? "";
                    if (!string.IsNullOrEmpty(sValue) && value is byte[] bytes && bytes.Length >= 1) {
                        return true;
                    }
                }
            }
            return false;
        }

        private void GetLogEnd(Task task) {
            bool isLast = false;
            try {
                Log.Info("GetLogEnd:" + tasks.Count);
                // UploadLogThread holds this lock while queueing, so an early-finishing task waits
                // here until all three tasks are listed and cannot see an empty list too soon.
                lock (folderListToZip) {
                    tasks.Remove(task);
                    isLast = tasks.Count < 1;
                }
                if (isLast) {

                    string zipFile = ZipLogFile();
                    UploadLogFile(zipFile);
                }
            } catch {
                // The rethrow leaves the finally block to clear isUploading for the last task.
                throw;
            } finally {
                // Runs for every finishing task; isUploading is cleared only by the last one.
                if (isLast) {
                    isUploading = false;
                }
            }
        }

        private void Main_UpLoadFileCompleted(object sender, bool e) {
            Log.Info("上传服务后，执行回调方法：" + e);
            // The tip is shown only for manual runs; e is only logged.
            if (uploadType == 1) {
                Dictionary<string, object> dic = new Dictionary<string, object>() {
                    {"WindowType",1},
                    {"FirstMsg","日志上传成功"},
                    {"Showtime", 3 }
                };
                EventBus.Instance.AsycTriggerId(new ModuleEventData(ModuleMsgType.TipWindowMsg, Newtonsoft.Json.JsonConvert.SerializeObject(dic)));
            }
            // Reset after every completion, so a later timer-driven run shows no tip unless a
            // caller sets the type again.
            uploadType = 0;
        }

        /// <summary>
        /// With no parameters the defaults are 2 days and type 3. With JSON, the second argument of
        /// GetValue is the fallback, e.g. {"days":5} gives 5 days and type 2.
        /// </summary>
        private void OnStartUpLoadLog(object sender, IEventData eventData) {
            if (eventData is ModuleEventData _eventData) {
                string eventParams = _eventData.EventParams;
                int day = 2;
                int uploadType = 3;
                if (!string.IsNullOrWhiteSpace(eventParams)) {
                    Dictionary<string, object> jsonDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(eventParams);
                    day = Convert.ToInt32(jsonDic.GetValue("days", 2));
                    uploadType = Convert.ToInt32(jsonDic.GetValue("uploadType", 2));
                }
                this.StartUploadLog(day, uploadType);
            }
        }

        private string RegistryPipeHandler(object sender, int type, string msgParams) {
            // Matches the whiteboard-visible message with or without the FromService bit.
            if (type == (int)PipeMsgType.WhiteboardVisible || type == (int)(PipeMsgType.WhiteboardVisible | PipeMsgType.FromService)) {
                bool hasValue = HasRegistryValue();
                // An upload starts only when the presence of orientation values changes, covering
                // one day with type 3.
                if (hasValue != this.hasDeviceValue) {
                    this.hasDeviceValue = hasValue;
                    StartUploadLog(1, 3);
                }
            }
            // The handler always returns null.
            return null;
        }
    }
}
