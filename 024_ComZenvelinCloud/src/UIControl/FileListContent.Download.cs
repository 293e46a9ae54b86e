/*
 * Queues cloud files and folders for download and handles the worker's completion event.
 * DownloadContent walks the selected models. Folders get a local directory and go to
 * DownLoadFlord. Files already on disk are only copied to a pending CopyToLocalPath. Other files,
 * and their attachments via DownloadExternal, are marked DownLoad and added to downLoadFiles.
 * DownloadSuccessEvent later moves the finished file into place, copies it and may re-upload it,
 * and updates sync state in memory and in the database; failures are retried a limited number of
 * times. In every case it drops the model from FilesDownloading under a lock and signals
 * autoDownload when fewer than three remain.
 */
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.Events;
using Com.Zenvelin.DataModel.NetMsgModel;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DocumentsShow;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.Web.Model;
using EventCore;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent : UserControl
    {
        #region 下载
        /// <summary>
        /// isCopy only affects folders; files act on CopyToLocalPath whenever it is set.
        /// </summary>
        private void DownloadContent(List<CloudFileModel> files, bool isCopy = false)
        {
            // Remembers the item being processed so each catch can clear that item's
            // CopyToLocalPath.
            CloudFileModel tempModel = null;
            try
            {
                // The try encloses the whole loop, so any exception stops the remaining items;
                // items handled before it stay queued.
                foreach (var file in files)
                {
                    tempModel = file;
                    // Starts as the copy's parent; for a folder copied into the user's resource
                    // folder it is replaced by the cloud folder created or found there, so
                    // DownLoadFlord places the children under it.
                    CloudFileModel parentModel = file.CopyParentModel;
                    if (file.IsDir)
                    {
                        //下载文件夹时，创建本地文件夹
                        if (!Directory.Exists(file.ActualPath))
                        {
                            FileUtil.CreateDirectory(file.ActualPath);
                        }

                        if (!string.IsNullOrEmpty(file.CopyToLocalPath) && isCopy)
                        {
                            FileUtil.CreateDirectory(file.CopyToLocalPath);

                            //如果为源文件是公共资源，并且下载目的路径不为公共资源，就讲以该目的路径为名的文件夹上传到公共资源下
                            if (file.CopyToLocalPath.Contains(Constants.GetMyResourceFolder() + "\\" + CloudGlobal.CloudUserModel.Id.ToString()))
                            {
                                // The new folder takes its name from the last segment of the copy
                                // target path.
                                CloudFileModel tempFileMode = CreateDirInit(Path.GetFileName(file.CopyToLocalPath), false, true, parentModel);
                                /** 
                                 * 如果该文件夹在公共资源下不存在的时候，创建文件夹
                                 * 如果存在，返回该文件夹的信息，供下框内文件上传
                                 */
                                tempFileMode.Id = CreateDir(tempFileMode, Path.GetFileName(file.CopyToLocalPath));
                                parentModel = tempFileMode;
                            }
                            
                        }

                        // Receives parentModel, which may be the replaced folder from above.
                        DownLoadFlord(file, parentModel);
                    }
                    else
                    {
                        //若文件存在则跳过下载
                        if (File.Exists(file.ActualPath))
                        {
                            //复制文件到本地路径下
                            if (!string.IsNullOrEmpty(file.CopyToLocalPath) && file.HasSync != HasSync.DownLoad && file.HasSync != HasSync.DownLoading)
                            {

                                // Runs only when no download of this model is pending or running;
                                // otherwise DownloadSuccessEvent does the copy after the move.
                                // Overwrite is true.
                                FileUtil.CopyFile(file.ActualPath, file.CopyToLocalPath, true);

                                FileInfo fileinfo = new FileInfo(file.CopyToLocalPath);

                                //如果为源文件是公共资源，并且下载目的路径不为公共资源，就讲下的文件继续上传下
                                if (file.CopyToLocalPath.Contains(Constants.GetMyResourceFolder() + "\\" + CloudGlobal.CloudUserModel.Id.ToString()))
                                {
                                    // paste is fixed to true here, whereas DownloadSuccessEvent
                                    // compares the parent with the folder currently shown.
                                    UploadFileInit(file.CopyToLocalPath, fileinfo, true, parentModel);
                                }

                                //本地有文件复制的情况下，会push回广播，之后执行下段代码，清空ModelType
                                file.CopyToLocalPath = string.Empty;
                            }

                            // A file already on disk is never queued again.
                            continue;
                        }
                        if (!string.IsNullOrEmpty(file.CopyToLocalPath))
                        {
                            // Creates a placeholder next to the target with the extension swapped,
                            // e.g. D:\a\b.docx becomes D:\a\b.utmp; DownloadSuccessEvent deletes
                            // it after copying.
                            FileUtil.CreateFile(Path.ChangeExtension(file.CopyToLocalPath, ".utmp"));
                        }
                        // Resets the retry budget that DownloadSuccessEvent checks against 2.
                        file.SyncCount = 0;
                        file.HasSync = HasSync.DownLoad;
                        downLoadFiles.Add(file);

                        //如果拥有附件，加入下载队列
                        DownloadExternal(file);
                    }
                }
            }
            catch (IOException IOEx)
            {
                //找不到指定路径的时候
                if (tempModel != null)
                {
                    tempModel.CopyToLocalPath = "";
                }
                MateMessageBox.Show(new MsgInfo
                {
                    FirstMsg = IOEx.Message,
                    Owner = TreeHelper.TryFindParent<DockPanel>(this),
                    BtnType = MessageBoxButton.OK,
                    BIcon = MessageBoxImage.Exclamation,
                    OkContent = SR.GetString("我知道了")
                });
                // After an IOException the method returns at once; the unauthorized case and the
                // generic case also end the loop.
                return;
            }
            catch (UnauthorizedAccessException ex)
            {
                //复制文件没有权限时
                MateMessageBox.Show(new MsgInfo
                {
                    FirstMsg = "无法访问！",
                    SecMsg = "你没有权限访问\"" + tempModel?.CopyToLocalPath + "\"",
                    Owner = TreeHelper.TryFindParent<DockPanel>(this),
                    BtnType = MessageBoxButton.OK,
                    BIcon = MessageBoxImage.Exclamation,
                    OkContent = SR.GetString("我知道了")
                });
                if (tempModel != null)
                {
                    tempModel.CopyToLocalPath = "";
                } 
                log.Error("DownloadContent:" + ex.ToString());
            }
            catch (Exception ex)
            {
                if (tempModel != null)
                {
                    tempModel.CopyToLocalPath = "";
                }
                log.Error("DownloadContent:" + ex.ToString());
            }
        }

        /// <summary>
        /// Looks up each attachment by Id in AllModels; attachments not found or already on disk
        /// are skipped.
        /// </summary>
        private void DownloadExternal(CloudFileModel fileModel)
        {
            //如果拥有附件，加入下载队列
            if(fileModel.External != null && fileModel.External.Count > 0)
            {
                fileModel.External.ForEach(fe =>
                {
                    // With duplicate Ids the first match wins.
                    CloudFileModel external = CloudGlobal.Instance.AllModels.FirstOrDefault(x => x.Id == fe.Id);
                    if (external != null && !File.Exists(external.ActualPath))
                    {
                        external.SyncCount = 0;
                        external.HasSync = HasSync.DownLoad;

                        //创建父级文件夹
                        if (!Directory.Exists(Path.GetDirectoryName(external.ActualPath)))
                        {
                            // The parent folder must exist before the downloaded file can be moved
                            // to ActualPath.
                            FileUtil.CreateDirectory(Path.GetDirectoryName(external.ActualPath));
                        }
                        downLoadFiles.Add(external);
                    }
                });

                // 文件属性发生了变化不会收到云端广播，避免收不到下载完成的广播，自己通知刷新一下
                ReflesUI();
            }            
        }

        /// <summary>
        /// Handles both success and failure results. A null or wrongly typed eventData returns
        /// before the try, so FilesDownloading is not touched; a null model or result returns
        /// inside it, so the finally still runs.
        /// </summary>
        public void DownloadSuccessEvent(object sender, IEventData eventData)
        {
            log.Debug("Cloud DownloadSuccessEvent Begin");
            var downLoadSuccessEventData = eventData as DownloadSuccessEventData;

            if (downLoadSuccessEventData == null)
            {
                log.Error("DownloadSuccessEvent: model is NULL");
                return;
            }

            var model = downLoadSuccessEventData.FileModel;
            try
            {
                var result = downLoadSuccessEventData.Result;

                if (model == null)
                {
                    log.Debug("DownloadSuccessEvent: model is NULL");
                    return;
                }

                if (result == null)
                {
                    log.Debug("DownloadSuccessEvent: result is NULL");
                    return;
                }

                //下载成功
                if (result.Success)
                {
                    // A model deleted during the download skips all of this and only has its file
                    // deleted.
                    if (model.HasSync != HasSync.Delete)
                    {
                        // Part counts are reset to 0 of 1.
                        model.UploadSuccessPartCount = 0;

                        model.UploadPartCount = 1;

                        //移出下载队列
                        downLoadFiles.Remove(model);

                        //移动文件
                        if (!File.Exists(model.ActualPath))
                        {
                            // Moves only when nothing exists at ActualPath yet; otherwise the file
                            // at DownLoadPath is left where it is.
                            FileUtil.MoveFile(downLoadSuccessEventData.DownLoadPath, model.ActualPath);
                        }

                        //复制到本地，再进行本地上传
                        if (!string.IsNullOrEmpty(model.CopyToLocalPath))
                        {
                            FileUtil.CopyFile(model.ActualPath, model.CopyToLocalPath, true);

                            //清除.utmp临时文件
                            FileUtil.DeleteFile(Path.ChangeExtension(model.CopyToLocalPath, ".utmp"),true);

                            //如果为源文件是公共资源，并且下载目的路径不为公共资源，就讲下的文件继续上传下
                            if (model.CopyToLocalPath.Contains(Constants.GetMyResourceFolder(CloudGlobal.CloudUserModel.Id)))
                            {
                                FileInfo fileinfo = new FileInfo(model.CopyToLocalPath);

                                //粘贴目标文件至当前路径
                                bool paste = model.CopyParentModel.ActualPath == (CrumbPaths[breadPath.SelectedIndex].BindingData as CloudFileModel).ActualPath;
                                UploadFileInit(model.CopyToLocalPath, fileinfo, paste, model.CopyParentModel);
                            }

                            //本地有文件复制的情况下，会push回广播，之后执行下段代码，清空ModelType
                            model.CopyToLocalPath = string.Empty;
                        }    
                        if (!model.IsThumbnail)
                        {
                            // Builds a local thumbnail unless the model itself is a thumbnail.
                            TryToCreatLocalThumb(model, model.ActualPath,false);
                        }


                        // Sync state is set on the event model, on the AllModels entry with the
                        // same Id, and persisted through Bll.UpdateSync.
                        model.HasSync = HasSync.Normal;

                        var temp = CloudGlobal.Instance.AllModels.Find(f => f.Id == model.Id);
                        if (temp != null)
                        {
                            temp.HasSync = HasSync.Normal;
                        }
                        CloudGlobal.Bll.UpdateSync(model.Id, Com.Zenvelin.SQLite.Model.HasSync.Normal);
                        log.Info(string.Format("下载文件：{0}成功！", model.Name));

                        //如果需要立即打开
                        if (model.IsOpen)
                        {
                            OpenFile(model);
                            // Cleared so a later download of the same model does not open it
                            // again.
                            model.IsOpen = false;
                        }

                        //如果文件为PPT或者PDF或者word
                        if (model.IsPPTReq)
                        {
                            //演示数据
                            var msg = new PPTDownloadFileMsg()
                            {
                                Id = model.Id,
                                FileName = model.Name,
                                ActualPath = model.ActualPath,
                                State = State.Exist,
                                ISource = 1,
                                CurDownMode = DownloadMode.CLoud,
                                MD5 = model.Md5
                            };

                            string extension = Path.GetExtension(model.ActualPath);
                            // The comparison is exact and case-sensitive, so ".PDF" does not call
                            // ShowDoc.
                            if (extension == ".doc" || extension == ".docx" || extension == ".pdf")
                            {
                                //下载后立即取消打开
                                if (!CloudGlobal.Instance.CancleFiles.Contains(model.Id))
                                    ShowDoc(model, msg, extension);
                            }

                            //如果为取消操作；
                            if (CloudGlobal.Instance.CancleFiles.Contains(model.Id))
                            {
                                // A cancel entry is consumed once, but the pipe message below is
                                // still sent.
                                CloudGlobal.Instance.CancleFiles.Remove(model.Id);
                            }

                            // The JSON object carries a "type" key and the message under the
                            // DOWNLOAD_FILE name.
                            Dictionary<string, object> sendDict = new Dictionary<string, object>();
                            sendDict.Add("type", Com.Zenvelin.NamedPipe.PipeMsgType.STUDENT_DOWNLOAD_FILE);
                            sendDict.Add(Com.Zenvelin.NamedPipe.PipeMsgType.DOWNLOAD_FILE.ToString(), msg);

                            Com.Zenvelin.NamedPipe.PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(sendDict), null);

                            // Cleared so the pipe message is sent only for this request.
                            model.IsPPTReq = false;
                        }

                    }
                    if (model.HasSync == HasSync.Delete)
                    {
                        // Removes the file downloaded for a model the user deleted meanwhile.
                        FileUtil.DeleteFile(model.ActualPath , true);
                        log.Info(string.Format("下载文件中用户主动删除：{0}", model.Name));
                    }
                }
                else
                {
                    //下载失败，删除文件
                    FileUtil.DeleteFile(model.ActualPath , true);

                    //判断是否为不存在该文件
                    if (result.Code == 2000)
                    {
                        // Code 2000 drops the model from the queue without retrying or changing
                        // its state.
                        downLoadFiles.Remove(model);
                        log.Info(string.Format("下载文件：{0}失败！原因：{1}", model.Name, result.Message));
                    }
                    else
                    {
                        
                        // SyncCount starts at 0: first failure gives 1 and a retry, second gives 2
                        // and a retry, third sets Cloud and stops.
                        if (model.SyncCount < 2)
                        {
                            TipWindow.Show(model.Name + "：下载异常, 重新下载！", this, 3);
                            model.HasSync = HasSync.DownLoad;
                            model.SyncCount++;
                        }
                        else
                        {
                            TipWindow.Show(model.Name + "：下载异常, 请联系技术人员！", this, 3);
                            //下载失败，改变状态
                            model.HasSync = HasSync.Cloud;
                        }
                        // Reset so a retried download starts counting parts from zero.
                        model.UploadSuccessPartCount = 0;
                        log.Error(string.Format("下载文件：{0}失败 ！Code:{2}, 原因：{1} 重新下载", model.Name, result.Message, result.Code));
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("DownloadSuccessEvent Error " + ex.ToString());
            }
            finally
            {
                // The lock guards removal; the count below is read after the lock is released.
                lock (CloudGlobal.Instance.FilesDownloading)
                {
                    CloudGlobal.Instance.FilesDownloading.Remove(model);
                }

                // E.g. three downloading, one finishes, two remain, so autoDownload is signalled.
                if (CloudGlobal.Instance.FilesDownloading.Count < 3)
                {
                    log.Debug("Cloud autoDownload Set FilesDownloading Count: " + CloudGlobal.Instance.FilesDownloading.Count.ToString());
                    autoDownload.Set();
                }
            }           
        }
        #endregion

    }
}
