/*
 * Handles drops onto the file list and the results of uploads. A drop started inside the list onto
 * a folder moves the selected cloud items there through one web call. A drop of local paths from
 * outside is handed to a background upload initializer for the folder selected in the breadcrumb.
 * UploadSuccessEvent reconciles each finished upload with the server result, the local database
 * and the counters on the DataContext, then frees its slot in FilesUpLoading and may signal the
 * autoupload gate. UploadPPTSaveToCloud answers PPT save messages that arrive over the named pipe:
 * name requests, upload starts, cancellations and rename-watch registrations.
 */
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.Events;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.Windows;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using EventCore;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Toolkit.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shapes;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.MsgCore;
using Microsoft.Win32;
using Com.Zenvelin.DocumentsShow;
using System.Windows.Documents;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent : UserControl
    {
        /// <summary>
        /// Re-fetches the layer for gridFiles whenever the cached one is missing or no longer the
        /// layer GetAdornerLayer returns. Each newly fetched layer gets IsEnabled and
        /// IsHitTestVisible set to false, so adorners on it do not take mouse input.
        /// </summary>
        private System.Windows.Documents.AdornerLayer AdornerLayer
        {
            get
            {
                if (_mAdornerLayer == null || !Equals(_mAdornerLayer, System.Windows.Documents.AdornerLayer.GetAdornerLayer(gridFiles)))
                {
                    _mAdornerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(gridFiles);
                    _mAdornerLayer.IsEnabled = false;
                    _mAdornerLayer.IsHitTestVisible = false;
                }
                return _mAdornerLayer;
            }
        }

        /// <summary>
        /// Created on first access only, so FileMoved is subscribed once per manager instance.
        /// Reading this property from the drop handler's finally block can be what creates it.
        /// </summary>
        private WatchPasteLogManager WatchManager
        {
            get
            {
                if (watchManager == null)
                {
                    watchManager = new WatchPasteLogManager();
                    watchManager.FileMoved += WatchManager_FileMoved;
                }
                return watchManager;
            }
        }

        /// <summary>
        /// Used as the drop handler for list items and the list area. The sender's DataContext
        /// decides the target: only a CloudFileModel with IsDir set becomes the move destination.
        /// </summary>
        private void File_DropIn(object sender, DragEventArgs e)
        {
            try
            {
                #region 基本校验
                if (parentControl == null)
                {
                    return;
                }
                // Runs the list's left-button-up logic with null arguments, so that handler has to
                // tolerate null sender and args.
                ListFiles_MouseLeftButtonUp(null, null);
                bool isdir = false;
                CloudFileModel moveParentModel = null;
                CloudFileModel senderModel = null;
                // A drop on a file item or on a non-model element leaves moveParentModel null and
                // isdir false. Such a drop can still be an external upload further down.
                if ((sender as FrameworkElement).DataContext is CloudFileModel)
                {
                    senderModel = (sender as FrameworkElement).DataContext as CloudFileModel;
                    if (senderModel.IsDir)
                    {
                        moveParentModel = senderModel;
                        isdir = true;
                        string id = moveParentModel.ParentId.ToString();
                    }
                }
                // If ShowNetErrorMsg returns false the drop is abandoned and the folder's hover
                // highlight is cleared. The finally block still marks the event handled and stops
                // the watch.
                if (!ShowNetErrorMsg())
                {
                    if (moveParentModel != null)
                    {
                        moveParentModel.IsHover = false;
                    }
                    return;
                }
                DataObject dataObject = (DataObject)e.Data;
                string[] formats = dataObject.GetFormats();
                List<string> fileLists = new List<string>();
                //文件拖动存在且为文件类型时

                if (formats.Contains(DataFormats.FileDrop))
                {
                    var file = dataObject.GetData(DataFormats.FileDrop);
                    if (dataObject.GetData("CloudFileModel") != null)
                    {
                        // An internal drag only does something when dropped on a folder. Dropped
                        // on a file or a blank area it just resets selection state and hover (the
                        // else branch).
                        if (isdir)
                        {
                            GernerMethod.SendDotModel(DotOperaType.DRAG_FILE, OperaFileType.MOVE);
                            #region 判断是否选择文件

                            // Without a "SelectedList" entry there is nothing to move.
                            // HandleNoSelectedList runs synchronously, then the selection checkbox
                            // logic and the hover reset run.
                            if (dataObject.GetData("SelectedList") == null)
                            {
                                new Action(HandleNoSelectedList)
                                .Invoke();
                                e.Handled = true;
                                CbSelectFile_Checked(null, null);
                                moveParentModel.IsHover = false;
                                return;
                            }
                            #region  移动文件

                            #region 判断文件移动到的文件夹的同名情况
                            List<CloudFileModel> selectList = dataObject.GetData("SelectedList") as List<CloudFileModel>;
                            List<long> fileIds = new List<long>();
                            bool isInUse = false;
                            // Collects the ids and checks each item for open handles, stopping at
                            // the first item in use. Folders are checked recursively through
                            // IsUseFileInDir. isInUse is always false when it is passed in,
                            // because the loop breaks as soon as it turns true.
                            foreach (var selectFile in selectList)
                            {
                                fileIds.Add(selectFile.Id);
                                //当有某个文件被占用时强制跳出;
                                isInUse = selectFile.IsDir ? WinFileMove.IsUseFileInDir(selectFile.ActualPath, isInUse) : WinFileMove.IsFileInUse(selectFile.ActualPath);
                                if (isInUse)
                                {
                                    break;
                                }
                            }
                            // One busy item cancels the whole move. No request is sent and the ids
                            // gathered so far are discarded.
                            if (isInUse)
                            {
                                MateMessageBox.Show(new MsgInfo()
                                {
                                    FirstMsg = SR.GetString("文件正在使用，请关闭该文件并重试。"),
                                    Owner = TreeHelper.TryFindParent<DockPanel>(this),
                                    BtnType = MessageBoxButton.OK,
                                    BIcon = MessageBoxImage.None,
                                    OkContent = "我知道了"
                                });
                                return;
                            }
                            // The move request runs asynchronously. MulitMoveToEnd gets the
                            // selected list and the target folder as an object[] state, and
                            // updates the list from the server result, because nothing here
                            // changes it.
                            CloudDiskWebInterfaces.Main.UserFileMultiMoveTo(fileIds, moveParentModel.Id).
                                    ContinueWith(MulitMoveToEnd, new object[] { selectList, moveParentModel });
                            e.Handled = true;
                            moveParentModel.IsHover = false;
                            #endregion
                            #endregion
                        }
                        else
                        {
                            e.Handled = true;
                            CbSelectFile_Checked(null, null);
                            if (senderModel != null)
                            {
                                senderModel.IsHover = false;
                            }

                        }

                    }
                    else
                    {
                        // External drop: the paths are uploaded into the folder at the
                        // breadcrumb's SelectedIndex, not into the item under the cursor.
                        GernerMethod.SendDotModel(DotOperaType.UPLOAD, OperaFileType.MOVE);
                        CloudFileModel parentModel = CrumbPaths[breadPath.SelectedIndex].BindingData as CloudFileModel;
                        // SendUploadInitCollection runs on a separate thread through SetThreads,
                        // so the drop handler returns without waiting for it.
                        BasicUtil.SetThreads(() => SendUploadInitCollection(file, parentModel), null);
                    }

                }
                else
                {
                    // Reached when the drag carries no FileDrop format, for example dragged text.
                    // Only a warning is shown.
                    MateMessageBox.Show(new MsgInfo()
                    {
                        FirstMsg = SR.GetString("拖入的不是文件/文件夹！"),
                        Owner = TreeHelper.TryFindParent<DockPanel>(this),
                        BtnType = MessageBoxButton.OK,
                        BIcon = MessageBoxImage.Exclamation,
                        OkContent = SR.GetString("OK")
                    });
                }
                #endregion
            }
            finally
            {
                // Runs on every path, including the early returns and the busy-file dialog, so the
                // event is always marked handled and the watch is always stopped.
                e.Handled = true;
                WatchManager.StopWatch();
            }
        }
        #endregion

        /// <summary>
        /// Raised for every finished upload, whether it succeeded or failed. The temporary copy at
        /// FileTempPath is deleted first in every case.
        /// </summary>
        public void UploadSuccessEvent(object sender, IEventData eventData)
        {
            UploadSuccessEventData uploadSuccessEventData = eventData as UploadSuccessEventData;
            // Read before the try block so the finally block can remove the model from the
            // tracking sets even when Result is null and the method returns early.
            CloudFileModel file = uploadSuccessEventData.FileModel;
            try
            {
                FileUtil.DeleteFile(uploadSuccessEventData.FileTempPath, true);
                if (uploadSuccessEventData.Result == null)
                {
                    log.Debug("UploadSuccessEvent: data.Result is NULL");
                    return;
                }
                var result = uploadSuccessEventData.Result;

                // Success copies the server's metadata onto the local model. It also handles a
                // delete or rename the user made while the upload was running.
                if (result.Success)
                {
                    GernerMethod.SendDotModel(DotOperaType.UPLOAD_FILE, 1);
                    log.Info(string.Format("上传文件：{0}成功！", file.ActualPath));


                    if (file != null)
                    {
                        //PPT文件后台上传保存啊
                        if (System.IO.Path.GetExtension(file.Name).ToLower() == ".pptx" || System.IO.Path.GetExtension(file.Name).ToLower() == ".ppt")
                        {
                            if (!string.IsNullOrEmpty(file.Uuid) && file.Uuid != "uuid")
                            {
                                string value = JsonConvert.SerializeObject(new PPTSaveToCloudModel()
                                {
                                    FilePath = file.ActualPath,
                                    SetType = MsgType.UPLOADSUCCESS,
                                    DProgress = 1,
                                    SendSource = 1,
                                    Uuid = file.Uuid
                                });
                                PipeInterfaces.Instances().SendPPTSaveToCloud(value);
                            }
                        }


                        // The server id has to be assigned before the delete and rename branches,
                        // because both calls address the server copy by that id.
                        file.Id = result.Content.Id;
                        // The user deleted the file during the upload, so the uploaded server copy
                        // is deleted as well. The list is refreshed only when that delete reports
                        // success.
                        if (file.HasSync == HasSync.Delete)
                        {
                            log.Info(string.Format("上传过程中用户主动删除", file.ActualPath));
                            new Action(async () =>
                            {
                                if ((await CloudDiskWebInterfaces.Main.UserFileDelete(new List<long> { result.Content.Id })).Success)
                                {
                                    ReflesUI();
                                }
                            }).Invoke();
                        }
                        else if (file.HasSync == HasSync.LocalRename)
                        {
                            CloudDiskWebInterfaces.Main.UserFileRename(result.Content.Id, file.Name);
                        }
                        file.IsDir = result.Content.IsDir;
                        file.LastModifiedDate = result.Content.LastModifiedDate;
                        file.FileSize = result.Content.FileSize;
                        file.Md5 = result.Content.Md5;
                        file.ParentId = result.Content.ParentId;
                        file.UploadId = "";
                        file.IsUpload = false;
                        // The local database row is replaced: delete by path, then add. Only files
                        // that were not deleted are written back, set to Normal and counted as
                        // successes.
                        if (file.HasSync != HasSync.Delete)
                        {
                            CloudGlobal.Bll.Delete(file.ActualPath);
                            CloudGlobal.Bll.Add(file.ToSqlitModel());
                            file.HasSync = HasSync.Normal;
                            (this.DataContext as CloudFileModels).UploadSuccessCount++;
                        }
                    }
                }
                else if (result.Code == ErrorCode.UserSpaceNoEnough || result.Code == ErrorCode.SystemSpaceNoEnough || result.Code == ErrorCode.FolderNoExist)
                {
                    FileUtil.DeleteFile(file.ActualPath, true);
                    if (!string.IsNullOrWhiteSpace(file.UploadId))
                    {
                        CloudDiskWebInterfaces.Main.AbortUploadParts(file.UploadId);
                    }
                    GernerMethod.SendDotModel(DotOperaType.UPLOAD_FILE, 0, result.Message);
                    log.Info(string.Format("上传文件：{0}失败！原因：{1}", file.ActualPath, result.Message));
                    // FolderNoExist skips the list removal and the dialog and goes straight to the
                    // finally block, so the model stays in the lists. The quota errors remove it
                    // everywhere and lower UploadCount.
                    if (result.Code != ErrorCode.FolderNoExist)
                    {
                        CloudGlobal.Instance.UploadListModels.Remove(file);
                        CloudGlobal.Instance.CloudFileModels.Remove(file);
                        CloudGlobal.Instance.AllModels.Remove(file);
                        (this.DataContext as CloudFileModels).UploadCount -= 1;

                        MateMessageBox.Show(new MsgInfo()
                        {
                            FirstMsg = SR.GetString(System.IO.Path.GetFileName(file.ActualPath)),
                            SecMsg = SR.GetString(result.Message),
                            Owner = TreeHelper.TryFindParent<DockPanel>(this),
                            BtnType = MsgInfo.Care,
                            BIcon = MessageBoxImage.Asterisk,
                            OkContent = SR.GetString("OK")
                        });

                        return;
                    }
                }
                else if (file.HasSync != HasSync.Delete)
                {
                    GernerMethod.SendDotModel(DotOperaType.UPLOAD_FILE, 0, result.Message);
                    //如果不是删除状态，直接标记为UpLoad
                    file.HasSync = HasSync.UpLoad;
                    log.Info(string.Format("上传文件：{0}失败！原因：{1} 重新上传", file.ActualPath, result.Message));
                }
            }
            finally
            {
                // Both sets are shared with other threads and are changed under their own locks.
                // The file leaves both sets whatever the outcome.
                lock (FilesUpLoading)
                {
                    FilesUpLoading.Remove(file);
                }
                lock (deleteFiles)
                {
                    deleteFiles.Remove(file);
                }
                // Fewer than 3 files in flight lets the autoupload wait handle release the next
                // upload. Example: 3 uploading, one finishes, Count becomes 2, Set() is called.
                if (FilesUpLoading.Count < 3)
                {
                    log.Debug("Cloud autoupload Set FilesUploading Count: " + filesUpLoading.Count);
                    autoupload.Set();
                }

                // The batch counters reset once successes reach the total. Example: UploadCount 5,
                // one quota failure lowers it to 4, and the fourth success resets both to 0. The
                // next batch then counts from zero.
                if ((this.DataContext as CloudFileModels).UploadSuccessCount >= (this.DataContext as CloudFileModels).UploadCount)
                {
                    (this.DataContext as CloudFileModels).UploadSuccessCount = 0;
                    (this.DataContext as CloudFileModels).UploadCount = 0;
                }

            }

        }
        /// <summary>
        /// 这个文件是下载保存到云盘或者直接进行root文件目录进行保存的逻辑，需要进行文件名的监控，不应该放置到下载管理器中，应该是放到上传文件逻辑中
        /// </summary>
        public void UploadPPTSaveToCloud(object sender, IEventData eventData)
        {
            // Breadcrumb index 0 is used, so these messages always resolve against the root
            // folder, not the folder currently shown.
            CloudFileModel parentModel = CrumbPaths[0].BindingData as CloudFileModel;
            ModuleEventData data = eventData as ModuleEventData;
            if (data != null)
            {
                PPTSaveToCloudModel pptSaveToCloudModel = JsonConvert.DeserializeObject<PPTSaveToCloudModel>(data.EventParams);
                // Messages with SendSource 1 are this side's own messages and are skipped. Null or
                // undeserializable payloads are also ignored.
                if (pptSaveToCloudModel != null && pptSaveToCloudModel.SendSource != 1)
                {
                    switch (pptSaveToCloudModel.SetType)
                    {
                        case MsgType.UPLOADSUCCESS:
                            break;
                        // A DISMISS for a file that is already in the cloud needs no name.
                        // Otherwise a name is built from the root's children and sent back as a
                        // full path under the root folder.
                        case MsgType.DISMISS:
                            if (pptSaveToCloudModel.IsCloudFile)
                            {
                                log.Debug("保存到我的资源为已存在云端的文件，无需获取文件名");
                                break;
                            }
                            List<CloudFileModel> fileModels = CloudGlobal.Instance.AllModels.ToList().Where(w => w.ParentId == parentModel.Id).ToList();
                            // The extension is stripped from the file name with Replace. GetName
                            // gets the base name, the extension and the sibling models, and its
                            // result plus the extension becomes the file name.
                            string name = DataLayer.GetName(System.IO.Path.GetFileName(pptSaveToCloudModel.FilePath).Replace(System.IO.Path.GetExtension(pptSaveToCloudModel.FilePath), ""), System.IO.Path.GetExtension(pptSaveToCloudModel.FilePath), fileModels) + System.IO.Path.GetExtension(pptSaveToCloudModel.FilePath);
                            string DismissAgentSendString = JsonConvert.SerializeObject(new PPTSaveToCloudModel()
                            {
                                Uuid = pptSaveToCloudModel.Uuid,
                                FilePath = System.IO.Path.Combine(parentModel.ActualPath, name),
                                SetType = MsgType.DISMISS,
                                DProgress = 0,
                                SendSource = 1
                            });
                            PipeInterfaces.Instances().SendPPTSaveToCloud(DismissAgentSendString);
                            break;
                        case MsgType.OPERATESUCCESS:
                            // Starts an upload of the saved file into the root folder and passes
                            // the Uuid along. The later UploadSuccessEvent can then report
                            // completion for the same Uuid.
                            UploadInit(new string[] { pptSaveToCloudModel.FilePath }, true, true, CrumbPaths[0].BindingData as CloudFileModel, true, pptSaveToCloudModel.Uuid);
                            break;
                        case MsgType.DELETEFILE:
                            // The model is looked up by Uuid in both the full model list and the
                            // displayed list. Only the first match in each list is used.
                            CloudFileModel updateModel = (from f in CloudGlobal.Instance.AllModels
                                                          where f.Uuid == pptSaveToCloudModel.Uuid
                                                          select f).FirstOrDefault();
                            CloudFileModel curUpdateModel = (from f in CloudGlobal.Instance.CloudFileModels
                                                             where f.Uuid == pptSaveToCloudModel.Uuid
                                                             select f).FirstOrDefault();
                            // No match by Uuid means the file was not uploaded by this mechanism,
                            // and nothing changes.
                            if (updateModel == null)
                            {
                                log.Debug("Not PPT Save Upload File");
                                break;
                            }
                            CloudFileModel updateCloneModel = updateModel.Clone();
                            updateCloneModel.HasSync = HasSync.Normal;
                            // All collection changes run synchronously on the UI thread through
                            // the dispatcher.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // An upload of this file still queued from an earlier sync is
                                // stopped by marking it StopSync, and it no longer counts toward
                                // UploadCount.
                                if (CloudGlobal.Instance.UploadListModels.Contains(updateModel))
                                {
                                    log.Debug($"{updateModel.ActualPath}上次一次同步还未完成，又点击了同步，停止前一次的同步");
                                    updateModel.HasSync = HasSync.StopSync;
                                    (this.DataContext as CloudFileModels).UploadCount -= 1;
                                }
                                if (curUpdateModel != null && !pptSaveToCloudModel.IsCloudFile)
                                {
                                    CloudGlobal.Instance.CloudFileModels.Remove(curUpdateModel);
                                    ShowVisibilityFile();
                                }

                                // A cancelled local file is only removed from the lists. A cloud
                                // file is instead replaced in both lists by a clone set to Normal,
                                // put at index 0 and flagged for a thumbnail refresh.
                                if (!pptSaveToCloudModel.IsCloudFile)
                                {
                                    log.Debug("UploadPPTSaveToCloud LocalFile Cancel Upload");
                                    CloudGlobal.Instance.AllModels.Remove(updateModel);
                                    return;
                                }

                                if (curUpdateModel != null)
                                {
                                    CloudGlobal.Instance.CloudFileModels.Remove(curUpdateModel);
                                    CloudGlobal.Instance.CloudFileModels.Insert(0, updateCloneModel);
                                    ShowVisibilityFile();
                                }
                                CloudGlobal.Instance.AllModels.Remove(updateModel);
                                CloudGlobal.Instance.AllModels.Insert(0, updateCloneModel);
                                updateCloneModel.IsUpdateThumb = true;
                            });
                            break;
                        // Only paths that contain the user's resource folder as a substring get a
                        // watcher. Other paths are logged and ignored.
                        case MsgType.REGISTEREDFILE:
                            string cloudFilePath = Constants.GetMyResourceFolder(CloudGlobal.CloudUserModel.Id);
                            if (!pptSaveToCloudModel.FilePath.Contains(cloudFilePath))
                            {
                                log.Debug("传递的文件不属于我的资源文件，无需开启文件检测" + pptSaveToCloudModel.Uuid);
                                break;
                            }
                            // dicWatch is keyed by full path, so registering the same file again
                            // does not add a second watcher. Each watcher watches just that one
                            // file name and passes renames to File_OnRenamed.
                            if (!dicWatch.ContainsKey(pptSaveToCloudModel.FilePath))
                            {
                                FileSystemWatcher watcher = new System.IO.FileSystemWatcher(System.IO.Path.GetDirectoryName(pptSaveToCloudModel.FilePath), System.IO.Path.GetFileName(pptSaveToCloudModel.FilePath));
                                watcher.EnableRaisingEvents = true;
                                watcher.NotifyFilter = NotifyFilters.FileName;
                                //添加文件改名监控
                                watcher.Renamed += File_OnRenamed;
                                log.Info("PPTSyncSuccess Add FileWatcher " + pptSaveToCloudModel.FilePath);
                                dicWatch.Add(pptSaveToCloudModel.FilePath, watcher);
                            }
                            break;
                        default:
                            break;
                    }
                    
                }
            }
        }

    }
}
