/*
 * Handles two parts of the cloud file list: removing files after the server confirms a delete, and
 * downloading files from a remote folder tree. A finished delete task enters DeleteFileEnd, which
 * moves to the dispatcher thread and calls DeleteLocalFile. DeleteLocalFile clears each entry from
 * the database, the in-memory model lists and the local disk, and its two recursive helpers handle
 * folder contents. For downloads, DownLoadFlord and GetDownLoadFlordListEnd walk folder listings
 * and queue files in downLoadFiles, which RefleshDownloadThread drains through DownloadFile. The
 * queue is throttled on the count of CloudGlobal.Instance.FilesDownloading and on two wait
 * handles.
 */
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using RG.WPF.Toolkit.MouseHook;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Com.Zenvelin.Cloud.Dictionaries;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent : UserControl
    {
        private DispatcherTimer wheelStopTimer;
        private bool isMoveInScroll;
        private Grid gridScroll;
        private System.Windows.Controls.Primitives.ScrollBar scrollBar;
        private List<CloudFileModel> filesUpLoading;
        private DragDropAdorner adorner;
        private System.Windows.Documents.AdornerLayer _mAdornerLayer;
        private MouseHook mh;
        private WatchPasteLogManager watchManager;
        private bool isDownOnFiles = false;
        private TouchPoint touchPoint;
        private CloudFileModel selFile;
        private int lastIndex = 0;
        static Point startPos;
        private double distance = 0;
        Point bgnPoint = new Point(0, 0);
        private List<CloudFileModel> copyModel;
        public long? LastCheckTime;
        public System.Timers.Timer TimerData;
        private bool isLastbreadPath = false;
        /// <summary>
        /// Read after deletes: when it holds search text, the result-count label is recomputed from
        /// the visible models.
        /// </summary>
        TextBox txtSearch = null;
        MyFileListControl parentControl = null;
        private bool isDownEdit, isFileMouseDownHandleSelect = false;
        public Thread DownLoadFileThread;
        private Window parentWindow;

        #region 删除
        /// <summary>
        /// Continuation of the server delete task, so obj.Result is already available and does not
        /// block. The work is posted through a dispatcher context because it touches controls and
        /// UI-bound collections from a pool thread. On success the deleted ids leave deleteFiles
        /// first; then local cleanup and the view refresh follow, in the order noted below.
        /// </summary>
        private void DeleteFileEnd(Task<ResultBase<string>> obj, object deleteListModel)
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(pl =>
            {
                var result = obj.Result;
                var deleteListTmp = deleteListModel as List<CloudFileModel>;
                if (result.Success)
                {
                    deleteListTmp.ForEach(f =>
                    {
                        var tmp = deleteFiles.FirstOrDefault(x => x.Id == f.Id);
                        if (null != tmp)
                        {
                            deleteFiles.Remove(tmp);
                        }
                    });
                    //文件操作步骤：1、删除数据库；2、删除内存；3、删除本地磁盘；4、刷新界面
                    DeleteLocalFile(deleteListTmp);
                    ShowFileType(cbxFileType.SelectedIndex);
                    // Records the empty-cloud state once the last model is gone, so other code can
                    // show the empty view.
                    if (CloudGlobal.Instance.AllModels.Count == 0)
                    {
                        Constants.IsCloudEmpty = true;
                    }
                }
                else
                {
                    Com.Zenvelin.Component.TipWindows.MateMessageBox.Show(result.Message, "", MessageBoxButton.OK);
                }
            }, null);
        }

        /// <summary>
        /// Each file has its own try/catch, so one failing entry does not stop the rest from being
        /// removed. The finally block refreshes selection, the empty view and the upload counters
        /// even if the loop throws.
        /// </summary>
        private void DeleteLocalFile(List<CloudFileModel> files)
        {
            try
            {
                foreach (var file in files)
                {
                    try
                    {
                        // Marking Delete first lets any loop still holding this model, such as the
                        // download worker, see that it has been removed.
                        file.HasSync = HasSync.Delete;
                        if (downLoadFiles.Contains(file))
                        {
                            downLoadFiles.Remove(file);
                        }
                        CloudGlobal.Bll.Delete(file.Id);//文件操作步骤：1、删除数据库；
                        // Find returns null when the id is absent; List.Remove(null) then just
                        // returns false, so a missing model is harmless.
                        CloudGlobal.Instance.AllModels.Remove(
                            CloudGlobal.Instance.AllModels.Find(f => f.Id == file.Id)); //2、删除内存
                        if (!file.IsDir && File.Exists(file.ActualPath))
                        {
                            FileInfo fileInfo = new FileInfo(file.ActualPath);
                            // The item is hidden straight away so it vanishes from view even if
                            // the background delete is delayed or fails because the item is
                            // locked.
                            fileInfo.Attributes = FileAttributes.Hidden;
                            BasicUtil.SetThreads(() => { FileUtil.DeleteFile(file.ActualPath, true); }, null);//3、删除本地磁盘如果被外部文件占用可能无法删除
                        }

                        if (file.IsDir && Directory.Exists(file.ActualPath))
                        {
                            DirectoryInfo dirInfo = new DirectoryInfo(file.ActualPath);
                            dirInfo.Attributes = FileAttributes.Hidden;
                            BasicUtil.SetThreads(() => { FileUtil.DelectDir(file.ActualPath, true); }, null);//3、删除本地磁盘如果被外部文件占用可能无法删除
                        }
                        // The folder's descendants are cleared from memory by path match and from
                        // the database by ParentId, since deleting the folder row alone would
                        // leave orphans.
                        if (file.IsDir)
                        {
                            DeleteChild(file);//删除其全部子文件
                            DeleteChildData(file.ToSqlitModel());
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("DeleteFileEnd_for: ", ex);
                    }
                }
                if (!string.IsNullOrEmpty(txtSearch.Text))
                {
                    tbSearch.Text = CloudGlobal.Instance.CloudFileModels.Where(w => w.IsVisibility).Count() + "个结果";
                }
            }
            catch (Exception ex)
            {
                log.Error("DeleteFileEnd: ", ex);
            }
            finally
            {
                CbSelectFile_Checked(null, null);  //如果为选择状态，删除文件后改变选择文件内存数据并刷新选择界面
                if (CloudGlobal.Instance.CloudFileModels.Count <= 0)
                {
                    gridEmpty.Visibility = Visibility.Visible;
                    if (breadPath.Items.Count <= 1)
                    {
                        gridTool.Visibility = Visibility.Collapsed;
                    }
                    gridMain.Visibility = Visibility.Collapsed;
                }

                // Once every counted upload has finished, both counters go back to zero. For
                // example, 5 of 5 resets to 0 of 0, so later uploads start a fresh tally.
                if ((DataContext as CloudFileModels).UploadSuccessCount >= (DataContext as CloudFileModels).UploadCount)
                {
                    (DataContext as CloudFileModels).UploadSuccessCount = 0;
                    (DataContext as CloudFileModels).UploadCount = 0;
                }
            }
        }

        /// <summary>
        /// Recursive memory cleanup. A child matches only when its parent has the same Id and the
        /// same ActualPath. ToList takes a snapshot because the body removes items from AllModels,
        /// which would break a live Where enumeration.
        /// </summary>
        private void DeleteChild(CloudFileModel m)
        {
            CloudGlobal.Instance.AllModels.Where(a => a.ParentModel != null && a.ParentModel.Id == m.Id && a.ParentModel.ActualPath.Equals(m.ActualPath)).ToList().ForEach(u =>
            {
                if (u.IsDir)
                {
                    CloudGlobal.Instance.AllModels.Remove(u);
                    DeleteChild(u);
                }
                else
                {
                    // A pending upload of this child is cancelled. Its local file is deleted only
                    // if it was not already marked Delete, and UploadCount drops so the progress
                    // totals stay consistent.
                    var tmp = CloudGlobal.Instance.UploadListModels.Find(f => f.ActualPath == u.ActualPath);
                    if (null != tmp)
                    {
                        if (tmp.HasSync != HasSync.Delete)
                        {
                            FileUtil.DeleteFile(tmp.ActualPath, true);
                        }
                        tmp.HasSync = HasSync.Delete;
                        CloudGlobal.Instance.UploadListModels.Remove(tmp);
                        (DataContext as CloudFileModels).UploadCount--;
                    }
                    tmp = downLoadFiles.Find(f => f.ActualPath == u.ActualPath);
                    if (null != tmp)
                    {
                        tmp.HasSync = HasSync.Delete;
                        CloudGlobal.Instance.AllModels.Remove(u);
                        downLoadFiles.Remove(tmp);
                    }
                }
                // Runs for every child. A second Remove of an item already taken out just returns
                // false.
                CloudGlobal.Instance.AllModels.Remove(u);
            });
        }

        /// <summary>
        /// Deletes database rows depth-first by ParentId. Each subfolder's contents are removed
        /// before the subfolder row itself.
        /// </summary>
        private void DeleteChildData(Com.Zenvelin.SQLite.Model.CloudFileModel file)
        {
            if (null != file)
            {
                CloudGlobal.Bll.FindAll("ParentId", file.Id).ForEach(f =>
                {
                    if (f.IsDir)
                    {
                        DeleteChildData(f);
                    }
                    CloudGlobal.Bll.Delete(f.Id);
                });
            }
        }

        #endregion

        #region 下载
        #region 下载子文件夹文件
        /// <summary>
        /// Worker loop that runs while downLoadFiles exists. It sleeps up to one second on
        /// autoreDownFlesh when no entry is waiting in DownLoad state or when three or more
        /// downloads are in flight. Otherwise it drains the queue.
        /// </summary>
        private void RefleshDownloadThread()
        {
            //文件下载流程
            while (downLoadFiles != null)
            {
                if (downLoadFiles.Count < 1 || !downLoadFiles.Exists(u => u.HasSync == HasSync.DownLoad) || CloudGlobal.Instance.FilesDownloading.Count > 2)
                {
                    autoreDownFlesh.WaitOne(1000);
                }
                else
                {
                    DownloadFile();
                }
            }
        }

        private void DownloadFile()
        {
            try
            {
                // The Where query is lazy, so every Count and First call sees the current states.
                // Setting an entry to DownLoading or Cloud drops it from the query, and that is
                // what ends the while loop.
                IEnumerable<CloudFileModel> cloudFileModels = downLoadFiles.Where(u => u.HasSync == HasSync.DownLoad);
                while (cloudFileModels.Count() > 0)
                {
                    CloudFileModel file = cloudFileModels.First();
                    // A locked target shares SyncCount with the failure path. The third locked
                    // check (SyncCount 1, 2, 3) gives up on the entry and leaves it as a
                    // cloud-only file.
                    if (IsFileInUse(file))
                    {
                        log.Debug("文件正在被占用，无需进入下载流程!");
                        file.SyncCount++;
                        if (file.SyncCount > 2)
                        {
                            file.HasSync = HasSync.Cloud;
                            downLoadFiles.Remove(file);
                        }
                        else
                        {
                            downLoadFiles.Swap(0, downLoadFiles.Count - 1);
                        }
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        // Makes sure a database row exists before the state changes, so the
                        // downloaded file is tracked locally.
                        if (CloudGlobal.Bll.Find("Id", file.Id) == null)
                        {
                            CloudGlobal.Bll.Add(file.ToSqlitModel());
                        }

                        file.HasSync = HasSync.DownLoading;
                        if (!Directory.Exists(Path.GetDirectoryName(file.ActualPath)))
                        {
                            FileUtil.CreateDirectory(Path.GetDirectoryName(file.ActualPath));
                        }
                        // A failed attempt deletes the partial file. Codes 5858 and 5757 end
                        // retries at once. Otherwise, starting from SyncCount 0, the entry is
                        // re-queued after failures one to three, and the fourth failure gives up.
                        ResultBase<string> result = CloudDiskWebInterfaces.Main.DownloadPart(file.FileAddress, file.ActualPath, file);

                        if (!result.Success)
                        {
                            FileUtil.DeleteFile(file.ActualPath, true);//下载进程停止同时下载新文件会有覆盖关系
                            if (result.Code == 5858
                                || result.Code == 5757)
                            {
                                file.HasSync = HasSync.Cloud;
                                downLoadFiles.Remove(file);
                            }
                            else if (file.SyncCount < 3)
                            {
                                file.SyncCount++;
                                file.HasSync = HasSync.DownLoad;
                            }
                            else
                            {
                                file.HasSync = HasSync.Cloud;
                                downLoadFiles.Remove(file);
                            }

                            if (downLoadFiles.Count > 0)
                            {
                                // Swapping the first and last entries rotates the queue, so a
                                // failing entry does not block the others.
                                downLoadFiles.Swap(0, downLoadFiles.Count - 1);
                            }
                            log.Info("文件下载失败：" + result.Code + result.Message);
                        }
                        else
                        {
                            // FilesDownloading is shared with other threads, so additions are made
                            // under its lock.
                            lock (CloudGlobal.Instance.FilesDownloading)
                            {
                                CloudGlobal.Instance.FilesDownloading.Add(file);
                            }
                        }
                        // With three or more downloads in flight, this thread blocks until
                        // autoDownload is signalled. That caps how many transfers it starts.
                        if (CloudGlobal.Instance.FilesDownloading.Count > 2)
                        {
                            log.Debug("Cloud autoDownload WaitOne DownloadFile:" + CloudGlobal.Instance.FilesDownloading.Count);
                            autoDownload.WaitOne();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("DownloadFile", e);
            }
        }

        /// <summary>
        /// Starts an async listing of a remote folder. The continuation gets the folder and the
        /// copy-parent model packed as an object array, at index 0 and index 1.
        /// </summary>
        private void DownLoadFlord(CloudFileModel dirModel, CloudFileModel copyParentModel = null)
        {
            CloudDiskWebInterfaces.Main.GetUserFileList(dirModel.Id, null).ContinueWith(GetDownLoadFlordListEnd, new object[] { dirModel, copyParentModel });
        }

        /// <summary>
        /// Handles one folder listing. Each entry gets a database row if it has none, and folders
        /// recurse through DownLoadFlord. Files already on disk are copied at once; missing files
        /// are queued as DownLoad. When the parent has a CopyToLocalPath, each entry is mirrored
        /// into that copy folder as well.
        /// </summary>
        private void GetDownLoadFlordListEnd(Task<ResultBase<CloudFileCollection>> obj, object status)
        {
            var result = obj.Result;

            if (result.Success)
            {
                try
                {
                    foreach (var file in result.Content)
                    {
                        string copyPath = null;
                        string parentCopyPath = ((status as object[])[0] as CloudFileModel).CopyToLocalPath;
                        if (!string.IsNullOrEmpty(parentCopyPath))
                        {
                            // Entry names that resolve outside the copy folder come back as null
                            // and are skipped, so a listing cannot write outside the destination.
                            copyPath = CombineInFolder(parentCopyPath, file.Name);
                            if (copyPath == null)
                            {
                                log.Info("文件名不在目标文件夹内，跳过：" + file.Name);
                                continue;
                            }
                        }
                        file.ParentModel = (status as object[])[0] as CloudFileModel;
                        if (CloudGlobal.Bll.Find("Id", file.Id) == null)
                        {
                            file.HasSync = HasSync.Normal;
                            CloudGlobal.Bll.Add(file.ToSqlitModel());
                        }

                        if (file.IsDir)
                        {
                            CloudFileModel dirSCModel = null;
                            if (!Directory.Exists(file.ActualPath))
                            {
                                FileUtil.CreateDirectory(file.ActualPath);
                            }
                            if (!string.IsNullOrEmpty(((status as object[])[0] as CloudFileModel).CopyToLocalPath))
                            {
                                file.CopyToLocalPath = copyPath;
                                FileUtil.CreateDirectory(file.CopyToLocalPath);
                                // When the copy destination is inside the user's resource folder,
                                // a matching cloud folder is created. Its new id makes it the copy
                                // parent for the recursive listing; otherwise the recursion gets
                                // null.
                                if (file.CopyToLocalPath.Contains(Constants.GetMyResourceFolder(CloudGlobal.CloudUserModel.Id)))
                                {
                                    var dSModel = (status as object[])[1] as CloudFileModel;
                                    dirSCModel = CreateDirInit(Path.GetFileName(file.CopyToLocalPath), false, false, dSModel);
                                    dirSCModel.Id = CreateDir(dirSCModel, Path.GetFileName(file.CopyToLocalPath));

                                }
                            }
                            DownLoadFlord(file, dirSCModel);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(((status as object[])[0] as CloudFileModel).CopyToLocalPath))
                            {
                                // The same id may already be queued as a separate model instance.
                                // That instance gets the copy target too, so the copy happens when
                                // its download finishes.
                                var modeFi = downLoadFiles.FirstOrDefault(f => f.Id == file.Id);
                                if (null != modeFi)
                                {
                                    modeFi.CopyToLocalPath = copyPath;
                                    modeFi.CopyParentModel = (status as object[])[1] as CloudFileModel;
                                    // An empty .utmp file with the copy target's name is created
                                    // to stand for the copy until it is complete.
                                    FileUtil.CreateFile(Path.ChangeExtension(modeFi.CopyToLocalPath, ".utmp"));
                                }

                                file.CopyToLocalPath = copyPath;
                                file.CopyParentModel = (status as object[])[1] as CloudFileModel;
                                FileUtil.CreateFile(
                                    Path.ChangeExtension(file.CopyToLocalPath, ".utmp"));
                            }
                            if (File.Exists(file.ActualPath))
                            {
                                if (!string.IsNullOrEmpty(((status as object[])[0] as CloudFileModel).CopyToLocalPath))
                                {
                                    var filePath = copyPath;
                                    // An already-queued file is not copied here, because the
                                    // queued download handles it. The placeholder is removed only
                                    // after the copy is made.
                                    if (!downLoadFiles.Exists(e => e.Id == file.Id))
                                    {
                                        FileUtil.CopyFile(file.ActualPath, filePath, true);
                                        FileUtil.DeleteFile(Path.ChangeExtension(file.CopyToLocalPath, ".utmp"), true);
                                    }
                                    // Copies that land in the resource folder are also uploaded
                                    // under the new cloud folder.
                                    if (((status as object[])[0] as CloudFileModel).CopyToLocalPath.Contains(Constants.GetMyResourceFolder(CloudGlobal.CloudUserModel.Id)))
                                    {
                                        FileInfo fileIn = new FileInfo(filePath);
                                        UploadFileInit(filePath, fileIn, false, (status as object[])[1] as CloudFileModel, false, false, "uuid");
                                    }
                                }
                            }
                            else
                            {
                                // SyncCount is reset so the retry limits in DownloadFile count
                                // from zero for this download.
                                file.SyncCount = 0;
                                file.HasSync = HasSync.DownLoad;
                                downLoadFiles.Add(file);
                            }
                        }
                    }
                    // An empty remote folder produces no entries, so its copy folder is created
                    // here so that it still appears locally.
                    if (result.Content.Count() == 0)
                    {
                        var dirTmp = (status as object[])[0] as CloudFileModel;
                        if (dirTmp.IsDir && !Directory.Exists(dirTmp.CopyToLocalPath))
                        {
                            FileUtil.CreateDirectory(dirTmp.CopyToLocalPath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error("GetDownLoadFlordListEnd: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Returns Path.Combine(folder, name) only if the normalised result stays under folder;
        /// otherwise it returns null. Example: folder C:\A with name x.txt gives C:\A\x.txt. Name
        /// ..\B normalises to C:\B, which fails the prefix test and gives null. A rooted name
        /// replaces the folder in Path.Combine and is caught the same way.
        /// </summary>
        private static string CombineInFolder(string folder, string name)
        {
            string combined = Path.Combine(folder, name);
            // The trailing separator keeps a sibling such as C:\AB from passing the prefix test
            // for C:\A. Comparison ignores case, as Windows paths do.
            string basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(combined);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? combined : null;
        }
        #endregion
        #endregion
    }
}
