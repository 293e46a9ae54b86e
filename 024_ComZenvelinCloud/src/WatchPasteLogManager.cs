/*
 * Finds the folder where the user pasted a marker file and reports it through the FileMoved event.
 * WatchPasteLog creates the FileSystemWatcher on first use, points it at the marker's folder and
 * enables it; only deletions are handled. When a deletion arrives, OnChanged looks for a copy of
 * the marker in the foreground window's folder, then in its direct subfolders. It deletes that
 * copy, stops watching, asks before overwriting an existing FileName there, and raises FileMoved
 * with the folder and the Params set at start.
 */
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Utils;
using System;
using System.IO;
using System.Windows;

namespace Com.Zenvelin.Cloud
{
    class WatchPasteLogManager
    {
        private string _fileName;
        private string _filePath;
        private FileSystemWatcher watcherPasteLog;
        private bool isInit = false;
        private string pastePath = "";
        /// <summary>
        /// Name of the marker file, taken from the path given to WatchPasteLog; OnChanged looks for
        /// it in the paste target.
        /// </summary>
        private string tempFile = "";
        #region 属性 FileName、FilePath 
        public WatchPasteLogManager()
        {

        }
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                if (_filePath != value)
                {
                    _filePath = value;
                }
                // The watcher path is reassigned on every set, so this must only be set after Init
                // has created the watcher; WatchPasteLog keeps that order.
                watcherPasteLog.Path = _filePath;
            }
        }

        public Object Params { get; set; }
        #endregion

        #region 启动监听

        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]//在此处添加权限
        public void WatchPasteLog(string path, string file, object @params = null)
        {
            if (path == null)
            {
                return;
            }
            if (!isInit)
            {
                Init(path);
            }


            FilePath = Path.GetDirectoryName(path);
            tempFile = Path.GetFileName(path);
            FileName = file;
            Params = @params;

            watcherPasteLog.EnableRaisingEvents = true;
        }
        #endregion

        #region 结束监听
        public void StopWatch()
        {
            // Does nothing before the first WatchPasteLog call, when no watcher exists yet.
            if (isInit)
            {


                watcherPasteLog.EnableRaisingEvents = false;
            }
        }
        #endregion

        #region 释放资源
        public void Dispose()
        {
            // No-op before the first WatchPasteLog call, since the watcher is created only there.
            if (isInit)
            {

                watcherPasteLog.Dispose();
            }
        }
        #endregion
        #region 初始化
        private void Init(string path)
        {
            if (isInit)
            {
                return;
            }
            else
            {
                isInit = true;
            }

            // No Filter is set, so the deletion of any file in the watched folder triggers
            // OnChanged, while subfolders are not watched.
            watcherPasteLog = new FileSystemWatcher()
            {
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.LastAccess,

            };
            watcherPasteLog.Deleted += new System.IO.FileSystemEventHandler(this.OnChanged);

        }

        #endregion

        #region 监听事件
        /// <summary>
        /// Runs on a watcher thread. The first check is for the marker in the foreground folder;
        /// then immediate subfolders are searched for the marker, and the first match wins.
        /// </summary>
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Deleted)
            {
                // The paste target comes from the foreground window, not from the event;
                // e.FullPath is not used.
                string pasteFolder = WindowApi.GetForegroundWindowPath();
                if (string.IsNullOrEmpty(pasteFolder))
                {
                    LogUtil.Log.Info("GetForegroundWindowPath 文件路径没找到");
                    return;
                }
                var tempPastePath = Path.Combine(pasteFolder, tempFile);
                if (File.Exists(tempPastePath))
                {
                    //删除剩余文件
                    FileUtil.DeleteFile(tempPastePath, true);
                    // Watching is switched off before the prompt, so declining leaves it off, and
                    // no event is raised until WatchPasteLog is called again.
                    pastePath = pasteFolder;
                    watcherPasteLog.EnableRaisingEvents = false;
                    if (File.Exists(Path.Combine(pastePath, FileName)))
                    {
                        if (MateMessageBox.Show(new MsgInfo() { FirstMsg = "检测的本地存在文件：" + FileName, SecMsg = "是否覆盖", BIcon = MessageBoxImage.Asterisk, BtnType = MessageBoxButton.YesNo }) != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }
                    OnFileMoved(pastePath);
                }
                else
                {
                    if (Directory.Exists(pasteFolder))
                    {
                        var directions = Directory.GetDirectories(pasteFolder);
                        foreach (string direction in directions)
                        {
                            var tempPastePaths = Path.Combine(direction, tempFile);
                            if (File.Exists(tempPastePaths))
                            {

                                FileUtil.DeleteFile(tempPastePaths, true);
                                // Folders found this way end with a separator, unlike in the
                                // direct-match case.
                                pastePath = direction + Path.DirectorySeparatorChar;
                                watcherPasteLog.EnableRaisingEvents = false;
                                if (File.Exists(Path.Combine(pastePath, FileName)))
                                {

                                    if (MateMessageBox.Show(new MsgInfo() { FirstMsg = "检测的本地存在文件：" + FileName, SecMsg = "是否覆盖", BIcon = MessageBoxImage.Asterisk, BtnType = MessageBoxButton.YesNo }) != MessageBoxResult.Yes)
                                    {
                                        return;
                                    }
                                }
                                OnFileMoved(pastePath);
                                return;
                            }

                        }

                        // Reached when no subfolder holds the marker; nothing is raised and the
                        // watcher stays enabled.
                        Console.WriteLine("遍历文件夹也没找到 OnFileMoved File Is Null:" + tempPastePath);
                    }
                    Console.WriteLine("OnFileMoved File Is Null:" + tempPastePath);
                }
            }
        }

        public event EventHandler<WatchEventArgs> FileMoved;

        #region 触发事件
        private void OnFileMoved(string pastePath)
        {
            Console.WriteLine("OnFileMoved:" + pastePath);
            // Raised on the watcher thread that ran OnChanged.
            if (FileMoved != null)
            {
                FileMoved(this, new WatchEventArgs(pastePath, this.Params));
            }
        }
        #endregion

        #endregion


    }


    /// <summary>
    /// Read-only carrier for the paste folder and the caller's Params; ToString gives
    /// "[folder-params]".
    /// </summary>
    class WatchEventArgs : EventArgs
    {
        private string _pastPath;
        private Object _param;
        #region 属性
        public string PastPath
        {
            get { return _pastPath; }
            private set { _pastPath = value; }
        }

        public Object Param
        {
            get { return _param; }
            private set { _param = value; }
        }
        #endregion

        public WatchEventArgs(string pastPath, object param)
        {
            PastPath = pastPath;
            Param = param;
        }

        public override string ToString()
        {
            return String.Format("[{0}-{1}]", PastPath, Param);
        }
    }


}
