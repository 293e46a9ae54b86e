/*
 * Handles adding local files and folders to the cloud list and uploading them, plus loading
 * thumbnails for listed files. UploadInit takes picked or dropped paths. Folders are recreated
 * remotely through CreateDirInit and CreateDir and walked by ForeachFile. Files go through
 * UploadFileInit, which renames clashes, registers a model, copies the file on a worker thread and
 * then queues it in UploadListModels. RefleshThread polls that queue and calls UploadFile, which
 * starts each waiting upload with UploadPart and blocks on autoupload once more than two are in
 * FilesUpLoading. Thumbnails come from the thumbs folder, a local render, or a download that
 * ShowThumbnail completes.
 */
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.Windows;
using log4net;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Cloud.WebInteraction.Model;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.Cloud.ViewModels;
using System.Linq;
using System.Threading;
using System.IO;
using System.Threading.Tasks;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Web.Model;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent : UserControl
    {

        /// <summary>
        /// 下载缩略图
        /// </summary>
        public void DownLoadThumbnailImg(CloudFileCollection oldFiles)
        {
            try
            {
                log.Debug("Cloud DownLoadThumbnailImg Begin: ");
                // Returns before any work when there is no collection or the global network-error
                // flag is set, so no thumbnail is fetched while offline.
                if (oldFiles == null || CloudGlobal.Instance.IsNetError)
                    return;
                // The thumbs folder must exist before UpdateThumbnailImg checks for cached files
                // there or a download writes into it.
                FileUtil.CreateDirectory(Constants.ThumbsFolder);
                for (int i = 0; i < oldFiles.Count; i++)
                {
                    if (oldFiles[i].ParentModel == null)
                    {
                        // Links a model to its parent by matching ParentId against AllModels; the
                        // reference stays null when no model has that id.
                        oldFiles[i].ParentModel = CloudGlobal.Instance.AllModels.FirstOrDefault(f => f.Id == oldFiles[i].ParentId);
                    }
                    // Only entries that pass IsNoZipOrDir and still have IsUpdateThumb set are
                    // refreshed; others are left as they are.
                    if (oldFiles[i].IsNoZipOrDir && oldFiles[i].IsUpdateThumb)
                    {
                        UpdateThumbnailImg(oldFiles[i]);
                        continue;
                    }
                }

                log.Debug("Cloud DownLoadThumbnailImg End: ");
            }
            catch (Exception exception)
            {
                // An exception ends the whole pass and is only logged, so files after the failing
                // one keep their IsUpdateThumb flag for a later pass.
                log.Error("CloudDownLoadThumbnailImg", exception);
            }
        }

        /// <summary>
        /// Tries three sources in order: a cached PNG in the thumbs folder, a local render from
        /// ActualPath, then a download from ThumbnailAdress that finishes later in ShowThumbnail.
        /// </summary>
        private void UpdateThumbnailImg(CloudFileModel file)
        {
            // The cache name joins id, name and last-modified value, e.g. id 12, name a.jpg and
            // date 1600 give 12_a.jpg_1600.png, so a file with a new date gets a new cache file.
            string path = Path.Combine(Constants.ThumbsFolder, string.Format("{0}_{1}_{2}.png", file.Id, file.Name,file.LastModifiedDate));
            if (File.Exists(path))
            {
                if (file.SnapThumbsFilePath == null || file.SnapThumbsFilePath != path)
                    file.SnapThumbsFilePath = path;
                file.IsUpdateThumb = false;
                return;
            }
            // A non-null SnapThumbsFilePath after this call ends the method, leaving IsUpdateThumb
            // as it was.
            TryToCreatLocalThumb(file, file.ActualPath, false);
            if (file.SnapThumbsFilePath != null)
            {
                return;
            }

            // With no server address nothing else can be tried, so the flag is cleared to stop
            // later passes from retrying this file.
            if (string.IsNullOrEmpty(file.ThumbnailAdress))
            {
                file.IsUpdateThumb = false;
                return;
            }
            var task = CloudDiskWebInterfaces.Main.GetDownloadWbThumbnail(file.ThumbnailAdress, path);
            // A null task means no download started; the flag then stays set, so the next
            // DownLoadThumbnailImg pass tries again.
            if (task != null)
            {
                // The model is passed as continuation state so ShowThumbnail knows which file the
                // finished download belongs to.
                task.ContinueWith(ShowThumbnail, file);
            }
        }

        /// <summary>
        /// Completes a download started by UpdateThumbnailImg. A null or failed result clears
        /// IsUpdateThumb so the file is not retried; on success it rebuilds the same cache path
        /// that was the download target instead of reading one from the result.
        /// </summary>
        private void ShowThumbnail(Task<ResultBase<string>> obj, object file)
        {
            
            var curFile = file as CloudFileModel;
            try
            {
                // Reading Result on a faulted task throws, which lands in the catch below and
                // leaves IsUpdateThumb set.
                if (obj.Result == null || !obj.Result.Success)
                {
                    if (obj.Result == null)
                        log.Debug("CloudDownLoadThumbnailImg下载缩略图: null");
                    else
                        log.Debug("CloudDownLoadThumbnailImg下载缩略图: " + obj.Result.Code.ToString() + " - " + obj.Result.Message);
                    curFile.IsUpdateThumb = false;
                    return;
                }
                curFile.SnapThumbsFilePath = Path.Combine(Constants.ThumbsFolder, string.Format("{0}_{1}_{2}.png", curFile.Id, curFile.Name, curFile.LastModifiedDate));
            }
            catch (Exception ex)
            {
                ex.WriteToConsoleLine();
            }
            
        }

        #region 上传
        /// <summary>
        /// Lazily created list of models whose UploadPart call succeeded. UploadFile adds to it
        /// under a lock on the list itself and blocks on autoupload once it holds more than two;
        /// the setter replaces the list, which also changes the object those locks use.
        /// </summary>
        public List<CloudFileModel> FilesUpLoading
        {
            get
            {
                if (filesUpLoading == null)
                {
                    filesUpLoading = new List<CloudFileModel>();
                }
                return filesUpLoading;
            }
            set
            {
                filesUpLoading = value;
            }
        }

        /// <summary>
        /// Background loop that runs as long as UploadListModels is not null. Each round checks,
        /// under the list's lock, whether any entry is in UpLoad or UpLoading; if none, it waits up
        /// to one second on autoreflesh, which a Set can end early, otherwise it calls UploadFile.
        /// </summary>
        private void RefleshThread()
        {
            while (CloudGlobal.Instance.UploadListModels != null)
            {
                bool isIdle;
                lock (CloudGlobal.Instance.UploadListModels)
                {
                    // Example: a queue holding only entries in other states counts as idle and is
                    // cleared, while a single UpLoading entry keeps the whole list.
                    isIdle = CloudGlobal.Instance.UploadListModels.Count < 1
                        || !CloudGlobal.Instance.UploadListModels.Exists(u => u.HasSync == HasSync.UpLoad || u.HasSync == HasSync.UpLoading);
                    if (isIdle)
                    {
                        // Clearing here also drops entries in other states, such as finished ones. New
                        // files are added under a lock in UploadFileInit, and this clear takes the
                        // same lock.
                        CloudGlobal.Instance.UploadListModels.Clear();//文件列表中没有等待上传的文件 清空上传队列数据
                    }
                }
                if (isIdle)
                {
                    autoreflesh.WaitOne(1000);
                    continue;
                }
                // Runs outside the lock. If only UpLoading or not-yet-copied entries remain,
                // UploadFile finds nothing and returns at once, and the loop goes round again
                // without the one-second wait.
                UploadFile();
            }
        }

        /// <summary>
        /// Sends queued files one after another on the calling thread until none is both in UpLoad
        /// and copied.
        /// </summary>
        private void UploadFile()
        {
            try
            {

            
            // The query is deferred, so each Count and First below re-reads the list and an entry
            // drops out as soon as its state leaves UpLoad.
            var models = CloudGlobal.Instance.UploadListModels.Where(u => u.HasSync == HasSync.UpLoad && u.IsCopySuccess);
            while (models.Count() > 0)
            {
                // Each chosen entry is either marked UpLoading or removed from the queue below, so
                // the same one is not picked twice in a pass.
                CloudFileModel oprator = models.First();
                if (File.Exists(oprator.ActualPath))
                {
                    // The state changes before the network call so both the query above and
                    // RefleshThread treat the entry as in progress.
                    oprator.HasSync = HasSync.UpLoading;
                    // The stored UploadId is passed in, and the id returned on success is written
                    // back to the model.
                    ResultBase<FileInitModel> upResult = CloudDiskWebInterfaces.Main.UploadPart(oprator.ActualPath, oprator.ParentId, oprator, oprator.UploadId);
                  
                    if (upResult.Success)
                    {
                        lock (FilesUpLoading)
                        {
                            FilesUpLoading.Add(oprator);
                        }
                        oprator.UploadId = upResult.Content.UploadId;
                    }
                    else if (upResult.Code == -100)
                    {
                        // Code -100 shows the server message for five seconds and removes the
                        // model from every list on the UI thread; any other failure leaves the
                        // entry UpLoading and still queued.
                        log.Debug("Cloud UploadFile UploadPart False" + upResult.Message);//删除正在上传的文件
                        TipWindow.Show(upResult.Message, this, 5, true, 0, 0);
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                (this.DataContext as CloudFileModels).UploadCount--;
                                CloudGlobal.Instance.CloudFileModels.Remove(oprator);
                                CloudGlobal.Instance.AllModels.Remove(oprator);
                                CloudGlobal.Instance.UploadListModels.Remove(oprator);
                            })
                        );
                    } 
                    // After the third entry joins FilesUpLoading this thread blocks on autoupload
                    // with no timeout, so the number of uploads in flight is held until that event
                    // is set.
                    if (FilesUpLoading.Count > 2)
                    {
                        log.Debug("Cloud autoupload WaitOne UpLoadFile:" + FilesUpLoading.Count);
                        autoupload.WaitOne();
                    }
                }
                else
                {
                    log.Debug(string.Format("Cloud File {0} Not Exist", oprator.ActualPath));
                    // A source file that has vanished is dropped from the queue under its lock;
                    // the UI removal follows on the dispatcher and lowers UploadCount to match the
                    // rise in UploadFileInit.
                    lock (CloudGlobal.Instance.UploadListModels)
                    {
                        TipWindow.Show(oprator.Name + "文件位置已被修改无法上传", this, 3, true, 0, 0);
                        CloudGlobal.Instance.UploadListModels.Remove(oprator);
                    }
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            (this.DataContext as CloudFileModels).UploadCount--;
                            CloudGlobal.Instance.CloudFileModels.Remove(oprator);
                            CloudGlobal.Instance.AllModels.Remove(oprator);
                        })
                    );
                }
            }
            }
            catch (Exception e)
            {
                
                log.Error("UploadFile",e);
                // After an error the method returns; RefleshThread calls it again on its next
                // round, and the pause keeps a repeating error from running in a tight loop.
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Creates a local folder model in state UpLoad with id 0, inserts it at the front of
        /// AllModels and, when isShow is set, at the top of the visible list. CreateDir must run
        /// afterwards to get the server id.
        /// </summary>
        private CloudFileModel CreateDirInit(string dirName , bool isUpdateTitle = true, bool isShow = true, CloudFileModel parentModel = null)
        {
            var model = new CloudFileModel
            {
                Name = dirName,
                IsDir = true,
                BshowUpdateTitle = isUpdateTitle,
                UserId = CloudGlobal.CloudUserModel.Id,
                FileSize = 0,
                ParentId = 0,
                LastModifiedDate = BasicUtil.ConvertDateTimeToLong(DateTime.Now),//获取修改时间
                HasSync = HasSync.UpLoad,
            };
            if (parentModel != null)
            {
                model.ParentModel = parentModel;
                model.ParentId = parentModel.Id;
            }
            lock (CloudGlobal.Instance.AllModels)
            {
                CloudGlobal.Instance.AllModels.Insert(0, model);
            }
            if (isShow)
            {
                // Invoke rather than BeginInvoke, so the caller waits until the folder is in the
                // visible list before creating it remotely.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            "CloudGlobal.Instance.CloudFileModels.Insert 5".WriteToConsoleLine();
                            CloudGlobal.Instance.CloudFileModels.Insert(0, model);
                            ShowVisibilityFile();
                            gridEmpty.Visibility = Visibility.Collapsed;
                            gridMain.Visibility = Visibility.Visible;
                        })
                    );
            }
            return model;
        }
        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="model"></param>
        /// <param name="dirName"></param>
        /// <returns></returns>
        private long CreateDir(CloudFileModel model, string dirName)
        {
            // Blocks on each service call through Result. Success copies id and date from the
            // server, marks the model Normal and saves it locally; an existing folder is adopted
            // by its id; a missing parent returns 0, which callers store as the id.
            Constants.IsCloudEmpty = false;
            while (true)
            {
                var dirResult = CloudDiskWebInterfaces.Main.UserDirCreate(model.ParentId, dirName).Result;
                if (dirResult.Success)
                {
                    model.Id = dirResult.Content.Id;
                    model.HasSync = HasSync.Normal;
                    model.LastModifiedDate = dirResult.Content.LastModifiedDate;
                    CloudGlobal.Bll.Add(model.ToSqlitModel());
                    return model.Id;
                }
                else
                {
                    log.Info(model.ActualPath + ": 创建文件夹失败，" + dirResult.Message);
                    if (dirResult.Code == ErrorCode.FolderRepeat)
                    {
                        model.HasSync = HasSync.Normal;
                        // The existing folder's id is reused, so files walked into this model are
                        // placed inside that folder on the server.
                        model.Id = dirResult.Content.ExistFileId;
                        CloudGlobal.Bll.Add(model.ToSqlitModel());
                        return model.Id;
                    }
                    else if (dirResult.Code == ErrorCode.FolderNoExist)
                    {
                        // The model stays in UpLoad with id 0, so children later queued under it
                        // get ParentId 0.
                        return 0;
                    }
                }

                // Any failure code other than 1505 or 1504 retries with no limit after a one-second
                // pause, so a lasting error keeps this thread calling the service once a second.
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Builds the model for one local file and returns it at once; the copy to ActualPath and
        /// the queueing run later on a worker thread from BasicUtil.SetThreads. Files whose
        /// extension is not allowed are only parked in NoUpListModels in state None, for the notice
        /// UploadInit shows.
        /// </summary>
        public CloudFileModel UploadFileInit(string file, FileInfo curFile , bool isShow = true, CloudFileModel parentModel = null, bool isWindowsDrop = false,bool isCreat = false,string uuid = "uuid")
        {
            CloudFileModel model = null;
            try
            {
                Constants.IsCloudEmpty = false;
                string fileName = curFile.Name;

                // A null parent stands for the root, whose children have ParentId 0.
                if (CloudGlobal.Instance.AllModels.ToList<CloudFileModel>().Exists(e => e.Name.ToLower() == curFile.Name.ToLower() && e.ParentId == (parentModel == null ? 0 : parentModel.Id)))
                {
                    if (!isWindowsDrop)
                    {
                        // A picked file gets " - 副本" put in place of its extension and is checked
                        // against the visible list, e.g. report.pdf starts from "report - 副本"; a
                        // Windows drop keeps the plain base name and is checked against all
                        // siblings in AllModels. The extension is appended after GetName.
                        fileName = DataLayer.GetName(string.IsNullOrEmpty(curFile.Extension) ? curFile.Name + " - 副本" : curFile.Name.Replace(curFile.Extension, " - 副本"), Path.GetExtension(curFile.Name), CloudGlobal.Instance.CloudFileModels.ToList<CloudFileModel>(), 2) + curFile.Extension;
                    }
                    else
                    {
                        var eList = (from w in CloudGlobal.Instance.AllModels.ToList<CloudFileModel>()
                                     where w.ParentId == (parentModel == null ? 0 : parentModel.Id)
                                     select w).ToList<CloudFileModel>();
                        fileName = DataLayer.GetName(string.IsNullOrEmpty(curFile.Extension) ? curFile.Name : curFile.Name.Replace(curFile.Extension,""), Path.GetExtension(curFile.Name), eList, 2) + curFile.Extension;
                    }
                }

                model = new CloudFileModel
                {
                    Name = fileName,
                    IsDir = false,
                    BshowUpdateTitle = isCreat,
                    UserId = CloudGlobal.CloudUserModel.Id,
                    FileSize = curFile.Length,
                    LastModifiedDate = BasicUtil.ConvertDateTimeToLong(DateTime.Now),//获取修改时间
                    IsUpload = true,
                    ParentId = 0,
                    IsCopySuccess = false,
                    IsNetError = CloudGlobal.Instance.IsNetError,
                    HasSync = HasSync.UpLoad,
                    Uuid = uuid
                };
                // The extension comes from the source path and is lower-cased, so .JPG and .jpg
                // are treated alike; rejected models are never added to AllModels or shown.
                if (!Constants.AllowUpFileExtension.Contains(Path.GetExtension(file).ToLower()))
                {
                    model.HasSync = HasSync.None;
                    CloudGlobal.Instance.NoUpListModels.Add(model);
                    return model;
                }         
                if (parentModel != null)
                {
                    model.ParentModel = parentModel;
                    model.ParentId = parentModel.Id;
                }       
                lock (CloudGlobal.Instance.AllModels)
                {
                    CloudGlobal.Instance.AllModels.Insert(0, model);
                }
                // UI updates are queued with BeginInvoke, so the method can return before the
                // entry appears; UploadCount rises here and falls on each removal path.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    model.UploadShowSize = "0MB";
                    (this.DataContext as CloudFileModels).UploadCount ++;
                    if (isShow)
                    {
                        "CloudGlobal.Instance.CloudFileModels.Insert 2".WriteToConsoleLine();
                        CloudGlobal.Instance.CloudFileModels.Insert(0, model);
                        ShowVisibilityFile();
                        DispatcherHelper.DoEvents();
                        gridEmpty.Visibility = Visibility.Collapsed;
                        gridMain.Visibility = Visibility.Visible;
                    }
                }));
                BasicUtil.SetThreads(new Action(() =>
                {
                    try
                    {
                        // When ActualPath differs from the source, any old file at the target is
                        // deleted and the source copied there. When they match, no copy happens
                        // and nothing in this method sets IsCopySuccess, which UploadFile
                        // requires.
                        if (file != model.ActualPath)//文件名被修改
                        {
                            if (File.Exists(model.ActualPath))
                            {
                                FileUtil.DeleteFile(model.ActualPath, true);
                            }
                            string msg = "";
                            if (!FileUtil.CopyFile(out msg, file, model.ActualPath, true))//复制文件到临时目录
                            {
                                log.Debug("UploadFileInit: SetThreads " + msg);
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        (this.DataContext as CloudFileModels).UploadCount--;
                                        CloudGlobal.Instance.CloudFileModels.Remove(model);
                                        ShowVisibilityFile();
                                        CloudGlobal.Instance.AllModels.Remove(model);
                                    })
                                );
                                // A message containing the disk-full text is cut down to just that
                                // text before the tip is shown.
                                if (msg.Contains("磁盘空间不足"))
                                {
                                    msg = "磁盘空间不足";
                                }
                                TipWindow.Show(msg + "，上传失败。", this, 3, true, 0, 0);
                                return;
                            }
                            model.IsCopySuccess = true;
                        }
                        TryToCreatLocalThumb(model, file,false);
                        log.Info("Add Model in UploadListModels:" + model.ActualPath);
                        // The add takes the same lock RefleshThread uses to clear. It is skipped
                        // when an ancestor folder was marked deleted meanwhile, and in that case
                        // the model remains in AllModels and the visible list.
                        lock (CloudGlobal.Instance.UploadListModels)
                        {
                            if(!CheckPathIsDelete(model))
                            CloudGlobal.Instance.UploadListModels.Add(model);
                        }
                    }
                    catch (Exception e)
                    {
                        log.Error("UploadFileInit Add UploadListModels: " + e.ToString());
                    }
                }));
            }
            catch (Exception e) 
            {
                log.Error("UploadFileInit: " + e.ToString());
            }
            return model;
        }

        /// <summary>
        /// Mirrors a local folder tree depth first: files directly inside are registered first,
        /// then each subfolder is created locally and remotely and walked in turn. Hidden files and
        /// folders are skipped.
        /// </summary>
        private void ForeachFile(String filePathByForeach, CloudFileModel dirModel)
        {
            try
            {
                //遍历文件夹
                DirectoryInfo TheFolder = new DirectoryInfo(filePathByForeach);
                DirectoryInfo[] dirInfo = TheFolder.GetDirectories();
                //遍历文件
                FileInfo[] fileInfos = TheFolder.GetFiles();
                foreach (FileInfo fileInfo in fileInfos)//遍历文件
                {
                    if ((fileInfo.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                    {
                        continue;
                    }

                    // Nothing is queued under a folder model with no ParentModel, or one lying
                    // under a folder marked deleted.
                    if (dirModel.ParentModel == null || CheckPathIsDelete(dirModel))
                    {
                        continue;
                    }
                    UploadFileInit(fileInfo.FullName, fileInfo, false, dirModel);
                }

                foreach (DirectoryInfo NextFolder in dirInfo)//遍历文件夹
                {

                    if ((NextFolder.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                    {
                        continue;
                    }
                    if (dirModel.ParentModel == null || CheckPathIsDelete(dirModel))
                    {
                        continue;
                    }
                    var model = CreateDirInit(NextFolder.Name, false, false, dirModel);
                    // CreateDir blocks until the server answers, so the child's id is set before
                    // its own files are queued under it.
                    model.Id =CreateDir(model, NextFolder.Name);
                    ForeachFile(NextFolder.FullName, model);
                }
            }
            catch (Exception ex)
            {
                // An error such as denied access ends the walk of this folder and its remaining
                // subfolders; files already queued stay queued.
                log.Error("ForeachFile:" + ex.ToString());
            }
        }

        /// <summary>
        /// Walks up ParentModel links and returns true if any ancestor is in state Delete; the
        /// model's own state is not checked. It stops after checking a parent with Id 0 or at a
        /// missing parent. Example: a file in folder B inside deleted folder A returns true when A
        /// is reached.
        /// </summary>
        public bool CheckPathIsDelete(CloudFileModel model)
        {
            log.Debug("CheckPathIsDelete Begin");
            if (model.ParentModel != null 
                &&(model.ParentModel.HasSync == HasSync.Delete))
            {
                return true;
            }
            if (model.ParentModel != null
                && model.ParentModel.Id != 0)
            { 
                return CheckPathIsDelete(model.ParentModel);
            }
            return false;
        }

        //上传用户选择的文件
        public void UploadInit(string[] fileNames , bool isUpdateTitle = true ,bool isShow = true , CloudFileModel parentModel = null, bool isWindowsDrop = false, string uuid = "uuid")
        {
            // Each path is handled in turn on the calling thread, and folder creation blocks on
            // the server, so a large tree keeps this call busy until every folder exists.
            foreach (string file in fileNames)
            {
                FileInfo curFile = new FileInfo(file);
                if ((curFile.Attributes & FileAttributes.Directory) == FileAttributes.Directory)//文件夹
                {
                    string fileName = curFile.Name;
                    if (CloudGlobal.Instance.AllModels.ToList<CloudFileModel>().Exists(e => e.Name.ToLower() == curFile.Name.ToLower() && e.ParentId == (parentModel == null ? 0 : parentModel.Id)))
                    {
                        if (!isWindowsDrop)
                        {
                            // Folders get a unique name the same way as files, but with the extra
                            // true argument to GetName and no extension split.
                            fileName = DataLayer.GetName(curFile.Name + " - 副本", Path.GetExtension(curFile.Name), CloudGlobal.Instance.CloudFileModels.ToList<CloudFileModel>(),2,true);
                        }
                        else
                        {
                            var eList = (from w in CloudGlobal.Instance.AllModels.ToList<CloudFileModel>()
                                         where w.ParentId == (parentModel == null ? 0 : parentModel.Id)
                                         select w).ToList<CloudFileModel>();
                            fileName = DataLayer.GetName(curFile.Name , Path.GetExtension(curFile.Name), eList, 2,true);
                        }
                    }
                    var fileModel = CreateDirInit(fileName, isUpdateTitle ,isShow , parentModel);
                    fileModel.Id = CreateDir(fileModel, fileName);
                    // Folder contents are queued through ForeachFile only after the folder has its
                    // server id.
                    ForeachFile(curFile.FullName, fileModel);
                }
                else//文件
                {
                    UploadFileInit(file, curFile , isShow, parentModel, isWindowsDrop, false, uuid);
                }
            }
            // Once all paths are handled, a dialog appears if NoUpListModels holds any entry; it
            // is owned by this control's window only when that window is visible and loaded,
            // otherwise it is centred on the screen.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (CloudGlobal.Instance.NoUpListModels.Count > 0)
                {
                    var cloudMessageBox = new CloudMessageBox();
                    var wind = Window.GetWindow(this);
                    if (wind.IsVisible && wind.IsLoaded)
                    {
                        cloudMessageBox.Owner = wind;
                    }
                    else
                    {
                        cloudMessageBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    cloudMessageBox.Topmost = true;
                    cloudMessageBox.ShowDialog();  
                }
            }));
        }
        #endregion
    }
}
