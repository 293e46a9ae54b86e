/*
 * Creates a new folder or a blank presentation in the folder selected in the breadcrumb, opens
 * files for editing, and watches opened local files so that a save queues them again for upload.
 * BtnEdit_Click sets isDownEdit and sends a cloud-only file to DownLoadFile or a local one to
 * OpenFile. OpenFile checks for Office or WPS and the add-in, then does one of three things: sends
 * the presentation over the pipe, shows the document through DocumentShowHelper, or launches it
 * with explorer and registers a FileSystemWatcher in dicWatch. The watcher's File_OnRenamed and
 * File_OnChanged handlers compare the file's MD5, clone the model, swap the clone into the shared
 * CloudGlobal lists on the dispatcher and add it to UploadListModels. The methods share
 * isDownEdit, pptSaveTime and dicWatch.
 */
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.Windows;
using RG.WPF.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Com.Zenvelin.Utils;
using System.Linq;
using System.Threading.Tasks;
using EventCore;
using Com.Zenvelin.MsgCore;
using System.Timers;
using System.Diagnostics;
using System.Windows.Documents;
using WinForm = System.Windows.Forms;
using Newtonsoft.Json;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel.NetMsgModel;
using Com.Zenvelin.DocumentsShow;
using Com.Zenvelin.DocumentsShow.Models;
using log4net;
using Com.Zenvelin.Cloud.UIControl;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent : UserControl
    {
        /// <summary>
        /// Creates a folder under the breadcrumb's selected folder. The model is built on the
        /// calling thread by CreateDirInit, and CreateDir then runs through BasicUtil.SetThreads
        /// with the same model and name.
        /// </summary>
        public void BtnNewDirLv_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When ShowNetErrorMsg returns false, the method returns before the popups close
                // or anything is created.
                if (!ShowNetErrorMsg())
                {
                    return;
                }
                if (TimerData != null)
                {
                    TimerData.Stop();
                }

                popLVMouseRightDown.IsOpen = false;
                parentControl.popNew.IsOpen = false;

                // The unique name is computed against the currently listed CloudFileModels before
                // the model exists, so it is only checked against what is visible in this folder.
                string dirName = DataLayer.GetName("新建文件夹", "", CloudGlobal.Instance.CloudFileModels.ToList(), 2, true, "");

                //创建路径
                CloudFileModel model = CreateDirInit(dirName, true, true, CrumbPaths[breadPath.SelectedIndex].BindingData as CloudFileModel);
                BasicUtil.SetThreads(delegate
                {
                    CreateDir(model, dirName);
                }, null);

                gridTool.Visibility = Visibility.Visible;

                ScollToHome();
                CloudGlobal.Instance.ClearSelectModel();
            }
            catch (Exception ex)
            {
                log.Error("BtnNewDirLv_Click: " + ex.ToString());
            }
        }

        /// <summary>
        /// Creates an empty .pptx in the selected folder and hands it to UploadFileInit. Unlike the
        /// folder button, this runs without the network check.
        /// </summary>
        public void BtnNewFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (TimerData != null)
                {
                    TimerData.Stop();
                }

                popLVMouseRightDown.IsOpen = false;
                parentControl.popNew.IsOpen = false;
                // If the breadcrumb item's BindingData is not a CloudFileModel, parentModel is
                // null and the next line throws; the catch below logs it.
                var parentModel = CrumbPaths[breadPath.SelectedIndex].BindingData as CloudFileModel;
                var datas = CloudGlobal.Instance.AllModels.ToList().Where(w => w.ParentId == parentModel.Id).ToList();

                // The name is made unique against the parent's children in AllModels, not only the
                // visible list. The path is the parent's ActualPath, a backslash, the generated
                // name and ".pptx".
                var filepath = (CrumbPaths[breadPath.SelectedIndex].BindingData as CloudFileModel).ActualPath + "\\" + DataLayer.GetName("未命名课件", ".pptx", datas, 2, false, "") + ".pptx";

                // File.OpenWrite does not truncate an existing file, so an existing file is
                // deleted first to make sure the created file has zero length.
                if (File.Exists(filepath))
                {
                    FileUtil.DeleteFile(filepath, true);
                }
                File.OpenWrite(filepath).Close();

                UploadFileInit(filepath, new FileInfo(filepath), true, parentModel, true,true,"uuid");

                gridTool.Visibility = Visibility.Visible;
                ScollToHome();

                CloudGlobal.Instance.ClearSelectModel();
            }
            catch (Exception ex)
            {
                log.Error("BtnNewFile_Click: " + ex.ToString());
            }
        }


        /// <summary>
        /// isDownEdit is set before any branch and cleared in each path that does not reach
        /// OpenFile. Its true value keeps OpenFile out of the pipe-sync and document-show branches,
        /// so edits always go through the explorer branch. Only the first model in the sender's
        /// DataContext list is used.
        /// </summary>
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            isDownEdit = true;
            popFileOperate.IsOpen = false;
            CloudFileModel file = (((e.OriginalSource as Control).DataContext) as List<CloudFileModel>).FirstOrDefault();
            if (file == null)
            {
                isDownEdit = false;
                return;
            }
            // A file in the Cloud state has no local copy yet, so it is downloaded. DownLoadFile's
            // default isOpen of true is recorded on the model.
            if (file.HasSync == HasSync.Cloud)
            {
                DownLoadFile(file);
            }
            else
            {
                // Normal, UpLoad and UpLoading are the states that have a local file and are
                // opened directly. Any other state, such as one already downloading, only clears
                // isDownEdit.
                if (file.HasSync == HasSync.Normal || file.HasSync == HasSync.UpLoad || file.HasSync == HasSync.UpLoading)
                {
                    OpenFile(file);
                }
                else
                {
                    isDownEdit = false;
                }
            }
        }

        /// <summary>
        /// Registers the PPTSync handler on the EventBus and subscribes to
        /// DocumentStateChangeEvent. The flag on CloudGlobal.Instance is global, so the
        /// subscriptions are made once for all instances while it stays true. The flag is set only
        /// after SendInitedMsg(true) returns.
        /// </summary>
        private void InitLoginMsgEvent()
        {
            log.Debug("CloudGlobal.Instance.IsPPTDownloadEventInited:" + CloudGlobal.Instance.IsPPTDownloadEventInited);
            if (!CloudGlobal.Instance.IsPPTDownloadEventInited)
            {
                EventBus.GetInstance().Register((long)MsgCode.PPTSync, PPTDownloadFileHandler);
                DocumentShowHelper.Instance.DocumentStateChangeEvent += Instance_DocumentStateChangeEvent;

                SendInitedMsg(true);
                CloudGlobal.Instance.IsPPTDownloadEventInited = true;
            }
        }

        /// <summary>
        /// Puts the model in the DownLoad state with SyncCount reset to 0, makes sure the target
        /// directory exists and stores isOpen on the model. It then starts DownloadExternal and
        /// tracks the file in downLoadFiles.
        /// </summary>
        private void DownLoadFile(CloudFileModel file, bool isOpen = true)
        {
            file.SyncCount = 0;
            file.HasSync = HasSync.DownLoad;

            if (!Directory.Exists(Path.GetDirectoryName(file.ActualPath)))
            {
                FileUtil.CreateDirectory(Path.GetDirectoryName(file.ActualPath));
            }
            file.IsOpen = isOpen;
            DownloadExternal(file);
            downLoadFiles.Add(file);
            file.IsHover = false;

            GernerMethod.SendDotModel(DotOperaType.主页_下载, file.ActualPath);
        }

        /// <summary>
        /// Starts RGAddin.exe from Constants.LocalFolder with the "/S" argument. The "runas" verb
        /// asks Windows for elevation and only works with UseShellExecute set to true. A
        /// Win32Exception is raised, for example, when the elevation prompt is declined. Both catch
        /// blocks only log.
        /// </summary>
        private void StartProcessWithAdmini()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = "RGAddin.exe",
                Verb = "runas",
                WorkingDirectory = Constants.LocalFolder,
                UseShellExecute = true,
                Arguments = "/S"
            };
            try
            {
                Process process = new Process { EnableRaisingEvents = true, StartInfo = startInfo };
                if (!process.Start())
                {
                    log.Debug("启动PPT安装插件脚本失败");
                }
            }
            catch (Win32Exception ex)
            {
                log.Error("StartProcessWithAdmini:" + ex?.ToString());
            }
            catch (Exception ex)
            {
                log.Error("StartProcessWithAdmini:" + ex?.ToString());
            }
        }

        /// <summary>
        /// async void, so every failure must be caught here. The catch sends the "actually opened"
        /// event with 0, and the finally clears isDownEdit on every path, including the early
        /// returns.
        /// </summary>
        private async void OpenFile(CloudFileModel file)
        {
            try
            {
                // With the board open, parentWindow.Uid is parsed as a window handle to bring that
                // window to the front. A non-numeric Uid skips this step, but the window is closed
                // either way.
                if (CloudGlobal.Instance.IsBoardOpen && parentWindow != null)
                {
                    string value = parentWindow.Uid;
                    int result;

                    if (Int32.TryParse(value, out result))
                    {
                        NativeMethods.SetForegroundWindow(new IntPtr(result));
                    }

                    parentWindow.Close();
                }

                // The extension is lowercased so that ".PPTX" and ".pptx" take the same branches.
                string extension = Path.GetExtension(file.ActualPath).ToLower();
                if (extension == ".pptx" || extension == ".ppt")
                {
                    bool isInstallOffice = PPTUtil.CheckIsInstallOffice();
                    bool isInstallWPS = PPTUtil.CheckIsInstallWPS();
                    log.Debug("office和wps的安装情况：" + isInstallOffice + "," + isInstallWPS);
                    // With neither Office nor WPS installed, IsOpen is cleared and a notice is
                    // shown instead of opening the file.
                    if (!isInstallOffice && !isInstallWPS)
                    {
                        file.IsOpen = false;
                        NoPPTMessageBox noPPTMessageBox = new NoPPTMessageBox(Window.GetWindow(this));
                        noPPTMessageBox.Show();
                        return;
                    }

                    // Both checks return bool?, and Equals(x, true) == false treats null the same
                    // as false. For example, Office installed with isPPTInstallAdd null shows the
                    // install prompt and stops.
                    bool? isPPTInstallAdd = PPTUtil.CheckAddInInstsall();
                    bool? isWPSInstallAdd = PPTUtil.CheckWPSAddinInstall();
                    log.Debug("Office插件和WPS插件的安装情况：" + isPPTInstallAdd + "," + isWPSInstallAdd);
                    if (isInstallOffice && Equals(isPPTInstallAdd, true) == false)
                    {
                        file.IsOpen = false;
                        InstallAddinMessageBox.ShowMessage(Window.GetWindow(this), GlobalConfig.IsScreen == true, file.ActualPath);
                        return;
                    }
                    if (isInstallWPS && Equals(isWPSInstallAdd, true) == false)
                    {
                        file.IsOpen = false;
                        InstallAddinMessageBox.ShowMessage(Window.GetWindow(this), GlobalConfig.IsScreen == true, file.ActualPath);
                        return;
                    }

                    // Only an explicit false blocks here, so a null result continues to open the
                    // file. On OK the add-in is loaded; any other result still opens the file
                    // through explorer.
                    bool? isAddinInstsall = PPTUtil.CheckAddinLoad();
                    log.Debug("插件是否加载上：" + isAddinInstsall);
                    if (Equals(isAddinInstsall, false))
                    {
                        file.IsOpen = false;
                        if (MateMessageBox.Show(new MsgInfo() { FirstMsg = SR.GetString("课件打开失败，大屏上需要开启PPT插件 下次启动生效！"), Owner = TreeHelper.TryFindParent<DockPanel>(this), BtnType = MessageBoxButton.OK, BIcon = MessageBoxImage.Exclamation, OkContent = SR.GetString("确认") }) == MessageBoxResult.OK)
                        {
                            PPTUtil.LoadPPTAddin();
                        }
                        else
                        {
                            FileUtil.StartProcess("explorer.exe", "\"" + file.ActualPath + "\"");
                        }
                        return;
                    }
                }

                //用于同步课件
                if ((extension == ".pptx" || extension == ".ppt") && (CloudGlobal.Instance.IsBoardOpen || GlobalConfig.IsScreen == true) && !isDownEdit)
                {
                    // OpenMsg is shown and then hidden at once. pptSaveTime is stamped so that
                    // File_OnRenamed ignores a rename within the next 10 seconds.
                    Constants.IsCheckNUIDialog = true;
                    CloudGlobal.Instance.OpenMsg.ShowMsg(file);
                    CloudGlobal.Instance.OpenMsg.Hide();
                    pptSaveTime = DateTime.Now;
                    // Two PPTSYNC messages with the same id, path and MD5 are sent in order: first
                    // Active with IType 0, then RequestPlay. Each is wrapped in a dictionary typed
                    // CLOUD and serialized to JSON.
                    PPTDownloadFileMsg downloadMsg = new PPTDownloadFileMsg
                    {
                        Id = file.Id,
                        ActualPath = file.ActualPath,
                        FileName = file.Name,
                        Request = RequestType.Active,
                        MD5 = file.Md5,
                        ISource = 1,
                        IType = 0,
                    };
                    var data = new Dictionary<string, dynamic>
                    {
                        {"type",Com.Zenvelin.NamedPipe.PipeMsgType.CLOUD},
                        {PipeMsgType.PPTSYNC.ToString(), downloadMsg}
                    };
                    PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(data), null);

                    PPTDownloadFileMsg downloadMsg2 = new PPTDownloadFileMsg
                    {
                        Id = file.Id,
                        ActualPath = file.ActualPath,
                        FileName = file.Name,
                        Request = RequestType.RequestPlay,
                        MD5 = file.Md5,
                        ISource = 1
                    };
                    var data2 = new Dictionary<string, dynamic>
                    {
                        {"type",Com.Zenvelin.NamedPipe.PipeMsgType.CLOUD},
                        {PipeMsgType.PPTSYNC.ToString(), downloadMsg2}
                    };
                    PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(data2), null);
                    // Waits 500 ms before the dot events and the finally block run.
                    await Task.Delay(500);
                }
                else if ((extension == ".doc" || extension == ".docx" || extension == ".pdf") && (CloudGlobal.Instance.IsBoardOpen || GlobalConfig.IsScreen == true) && !isDownEdit)
                {
                    DocumentShowHelper.Instance.ShowDocument(file.ActualPath,
                        OpenDocSourceTypes.FromCloudPPT, false);
                }
                else
                {
                    // Fallback branch: the system opens the file through explorer. The path is
                    // quoted so that paths with spaces stay one argument. pptSaveTime is set
                    // before the launch for the same 10-second rename suppression.
                    CloudGlobal.Instance.OpenMsg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    CloudGlobal.Instance.OpenMsg.ShowMsg(file);
                    pptSaveTime = DateTime.Now;
                    FileUtil.StartProcess("explorer.exe", "\"" + file.ActualPath + "\"");

                    // dicWatch is keyed by path, so each file gets at most one watcher. Only
                    // DocumentFile and ClassFile models are watched.
                    if (!dicWatch.ContainsKey(file.ActualPath))
                    {
                        if (file.FileType == SourceType.DocumentFile || file.FileType == SourceType.ClassFile)
                        {
                            FileSystemWatcher watcher = new FileSystemWatcher(Path.GetDirectoryName(file.ActualPath), Path.GetFileName(file.ActualPath));
                            watcher.EnableRaisingEvents = true;
                            watcher.NotifyFilter = NotifyFilters.LastWrite;
                            // This is a substring test on the comma list, so ".ppt", ".docx" and
                            // also an empty extension match. Matching Office files are watched for
                            // renames with a FileName filter that replaces LastWrite; all others
                            // are watched for Changed with LastWrite.
                            if (".ppt,.pptx,.xlsx,.xls,.doc,.docx".Contains(extension))
                            {
                                watcher.NotifyFilter = NotifyFilters.FileName;
                                watcher.Renamed += File_OnRenamed;
                            }
                            else
                            {
                                watcher.Changed += File_OnChanged;
                            }

                            log.Info(string.Format("Add FileWatcher {0}", file.ActualPath));
                            dicWatch.Add(file.ActualPath, watcher);
                        }
                    }

                    // For extensions in docPdfExtensions, the document detector is told to finish
                    // and a WindowMinimize request carrying the current timestamp is sent over the
                    // pipe.
                    if (docPdfExtensions.Contains(extension))
                    {
                        ModuleEventData closePPTDataEvent = new ModuleEventData((long)MsgCode.TeacherMateFinshPPTDocumentDetector, "mate");
                        EventBus.GetInstance().AsycTriggerId(closePPTDataEvent);

                        PipeInterfaces.Instances().SendWindowMinimized("WindowMinimize", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), null);
                    }
                }
                // The flag is also cleared in the finally block; clearing it here comes before the
                // success dot events. The "actually opened" event reports 1 here and 0 in the
                // catch.
                isDownEdit = false;
                GernerMethod.SendDotModel(DotOperaType.主页_开始编辑, file.ActualPath);
                GernerMethod.SendDotModel(DotOperaType.主页_编辑的课件是否被实际打开, 1);
            }
            catch (Exception ex)
            {
                GernerMethod.SendDotModel(DotOperaType.主页_编辑的课件是否被实际打开, 0);
                log.Error("Cloud OpenFile:" + ex.ToString());
            }
            finally
            {
                isDownEdit = false;
            }
        }

        /// <summary>
        /// Sends an image to the whiteboard. A local file goes by its ActualPath; a Cloud-state
        /// file goes by its Id, with ",IsCloud" appended when a presentation is open, so Id 42
        /// becomes "42,IsCloud". With a presentation open the single path goes over the pipe;
        /// otherwise a JSON dictionary goes through the EventBus.
        /// </summary>
        private void AddImageToWhiteBoard(CloudFileModel file, bool isPPTOpen)
        {
            file.IsSelect = false;
            file.IsHover = false;
            string[] paths = { file.ActualPath };
            if (file.HasSync == HasSync.Cloud)
            {
                string strAdd = "";
                if (isPPTOpen)
                {
                    strAdd = ",IsCloud";
                }
                paths = new string[] { file.Id.ToString() + strAdd };
            }
            if (isPPTOpen)
            {
                log.Debug("Cloud Img To PPT WhirtBoard");
                PipeInterfaces.Instances().SendImgResourceToWhiteBoard(paths[0]);
            }
            else
            {
                var data = new Dictionary<string, dynamic>
                {
                    {"AppPicPath",paths },
                    {"IsWbVisible",false },
                    {"IsWbMin",false },
                    {"IsOpenResourceToWb",file.HasSync==HasSync.Cloud },
                };
                string DataModel = JsonConvert.SerializeObject(data);
                ModuleEventData moduleEventData = new ModuleEventData((long)MsgCode.MateToPenEventCode, DataModel);
                EventBus.GetInstance().AsycTriggerId(moduleEventData);
            }
        }


        //ppt文件被改名，认为保存了
        private void File_OnRenamed(object sender, RenamedEventArgs e)
        {
            // Runs on the watcher's thread, so every list and UI change below is marshalled
            // through Dispatcher.Invoke.
            log.Debug("File_OnRenamed:" + e.OldFullPath + "  " + e.FullPath);

            try
            {
                // A ppt or pptx rename within 10 seconds of pptSaveTime is skipped once, and the
                // stamp is reset to MinValue so that the next rename is handled. For example, a
                // file opened at 10:00:00 and renamed at 10:00:04 is ignored.
                // ".ppt,.pptx".Contains is a substring test.
                if (".ppt,.pptx".Contains(Path.GetExtension(e.FullPath).ToLower()))
                {
                    if (DateTime.Now.AddSeconds(-10) < pptSaveTime)
                    {
                        pptSaveTime = DateTime.MinValue;
                        return;
                    }
                }
                // Only a rename whose new full path is exactly the watched directory, a backslash
                // and the filter (the file itself) is treated as a save.
                if (e.FullPath
                    != (sender as FileSystemWatcher).Path + "\\" + (sender as FileSystemWatcher).Filter)
                {
                    return;
                }

                // updateModel is the master record from AllModels. curUpdateModel is the copy in
                // the visible list and is null when the file is not in the current view.
                var updateModel = CloudGlobal.Instance.AllModels.FirstOrDefault 
                      (f => f.ActualPath == e.FullPath);
                var curUpdateModel = CloudGlobal.Instance.CloudFileModels.FirstOrDefault
                      (f => f.ActualPath == e.FullPath);
                if (updateModel == null)
                {
                    return;
                }
                // An unchanged MD5 means the content did not change, so nothing is re-uploaded.
                string fileMd5 = FileUtil.GetFileMD5(e.FullPath);
                if (fileMd5 == updateModel.Md5)
                {
                    return;
                }

                // The clone carries the new MD5, the UpLoad state, IsUpload set and an empty
                // UploadId, so its upload starts from scratch. The old stored record is deleted by
                // path before the lists are touched.
                var updateCloneModel = updateModel.Clone();

                updateCloneModel.Md5 = fileMd5;
                updateCloneModel.HasSync = HasSync.UpLoad;
                updateCloneModel.IsUpload = true;
                updateCloneModel.UploadId = "";

                CloudGlobal.Bll.Delete(updateModel.ActualPath);

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // If the previous version is still uploading, it is removed, marked StopSync
                    // and the add-in is told to close its window using the old Uuid. UploadCount
                    // drops by one here and rises again below, so the count stays the same when an
                    // upload is replaced.
                    if (CloudGlobal.Instance.UploadListModels.Contains(updateModel))
                    {
                        log.Debug(updateModel.ActualPath + "上次一次同步还未完成，又点击了同步，停止前一次的同步");
                        CloudGlobal.Instance.UploadListModels.Remove(updateModel);
                        PPTSaveToCloudModel data = new PPTSaveToCloudModel();
                        data.Uuid = updateModel.Uuid;
                        data.FilePath = updateModel.ActualPath;
                        data.SetType = MsgType.WB_PPTSaveForTOCloud;
                        data.DProgress = 0.00;
                        data.SendSource = 1;
                        data.IsCloudFile = true;
                        log.Debug("通知MateAddin关闭上一个同步窗口！" + updateModel.ActualPath + "  " + updateModel.Uuid);
                        string strData = JsonConvert.SerializeObject(data);
                        PipeInterfaces.Instances().SendPPTSaveToCloud(strData);
                        updateModel.HasSync = HasSync.StopSync;
                        (DataContext as CloudFileModels).UploadCount -= 1;
                    }
                    if (curUpdateModel != null)
                    {
                        // The clone takes the old model's place at index 0 in both lists. The
                        // cached thumbnail is deleted and cleared, and SnapThumbsLocal is raised
                        // so bindings reload it. Presentations also get a fresh date and a new
                        // local thumbnail.
                        curUpdateModel.Md5 = updateModel.Md5;
                        CloudGlobal.Instance.CloudFileModels.Remove(curUpdateModel);
                        CloudGlobal.Instance.CloudFileModels.Insert(0, updateCloneModel);

                        ShowVisibilityFile();
                        CloudGlobal.Instance.AllModels.Remove(updateModel);
                        CloudGlobal.Instance.AllModels.Insert(0, updateCloneModel);
                        FileUtil.DeleteFile(updateCloneModel.SnapThumbsFilePath, true);
                        updateCloneModel.SnapThumbsFilePath = null;
                        CloudGlobal.Instance.RaisePropertyChanged(updateCloneModel, "SnapThumbsLocal");
                        if (Path.GetExtension(updateCloneModel.ActualPath).ToLower() == ".ppt" || Path.GetExtension(updateCloneModel.ActualPath).ToLower() == ".pptx")
                        {
                            updateCloneModel.LastModifiedDate = BasicUtil.ConvertDateTimeToLong(DateTime.Now);
                            updateCloneModel.ExportThumbError = false;
                            TryToCreatLocalThumb(updateCloneModel, updateCloneModel.ActualPath, true);
                        }
                    }
                    else
                    {
                        CloudGlobal.Instance.AllModels.Remove(updateModel);
                        CloudGlobal.Instance.AllModels.Insert(0, updateCloneModel);
                    }
                    (DataContext as CloudFileModels).UploadCount += 1;

                    // The part counter is reset so that upload progress starts at zero for the new
                    // content.
                    updateCloneModel.UploadSuccessPartCount = 0;
                    CloudGlobal.Instance.UploadListModels.Add(updateCloneModel);
                }));

                // After the lists are swapped, presentations get a new 32-character hex Uuid
                // (format "N") on the clone and a CloudPPT_Open message. A later save then stops
                // this Uuid through the block above.
                if (Path.GetExtension(updateCloneModel.Name).ToLower() == ".pptx" ||
                    Path.GetExtension(updateCloneModel.Name).ToLower() == ".ppt")
                {
                    {
                        var data = new PPTSaveToCloudModel();
                        data.Uuid = Guid.NewGuid().ToString("N");
                        data.FilePath = updateCloneModel.ActualPath;
                        data.SetType = MsgType.CloudPPT_Open;
                        data.DProgress = 0.00;
                        data.SendSource = 1;
                        data.IsCloudFile = true;
                        updateCloneModel.Uuid = data.Uuid;
                        log.Debug("通知MateAddin显示课件同步窗体！" + updateCloneModel.ActualPath + "  " + updateCloneModel.Uuid);
                        string strData = JsonConvert.SerializeObject(data);
                        PipeInterfaces.Instances().SendPPTSaveToCloud(strData);
                    }
                }

            }
            catch (Exception ex)
            {
                log.Error("Cloud File_OnRenamed:" + ex.ToString());
            }
        }


        //单个文件被改变,认为已保存了
        private void File_OnChanged(object sender, FileSystemEventArgs e)
        {
            // Same flow as File_OnRenamed, without the 10-second suppression, the exact-path
            // check, the add-in messages and thumbnail regeneration. Once a handler has swapped in
            // the clone, a repeated Changed event for the same content finds the clone by path and
            // stops at the MD5 check.
            log.Debug("File_OnChanged:" + e.FullPath);

            try
            {
                var updateModel = CloudGlobal.Instance.AllModels.FirstOrDefault
                      (f => f.ActualPath == e.FullPath);
                var curUpdateModel = CloudGlobal.Instance.CloudFileModels.FirstOrDefault
                      (f => f.ActualPath == e.FullPath);
                if (updateModel == null)
                {
                    return;
                }
                string fileMd5 = FileUtil.GetFileMD5(e.FullPath);
                if (fileMd5 == updateModel.Md5)
                {
                    return;
                }

                var updateCloneModel = updateModel.Clone();

                updateCloneModel.Md5 = fileMd5;
                updateCloneModel.HasSync = HasSync.UpLoad;
                updateCloneModel.IsUpload = true;
                updateCloneModel.UploadId = "";

                CloudGlobal.Bll.Delete(updateModel.ActualPath);

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // A pending upload of the previous version is removed and marked StopSync, but
                    // unlike the rename path no stop message is sent over the pipe.
                    if (CloudGlobal.Instance.UploadListModels.Contains(updateModel))
                    {
                        log.Debug(updateModel.ActualPath + "上次一次同步还未完成，又点击了同步，停止前一次的同步");
                        CloudGlobal.Instance.UploadListModels.Remove(updateModel);
                        updateModel.HasSync = HasSync.StopSync;
                        (DataContext as CloudFileModels).UploadCount -= 1;
                    }
                    // Visible-list replacement and thumbnail reset match the rename path. When the
                    // file is not in view, only AllModels is updated.
                    if (curUpdateModel != null)
                    {
                        curUpdateModel.Md5 = updateModel.Md5;
                        CloudGlobal.Instance.CloudFileModels.Remove(curUpdateModel);
                        CloudGlobal.Instance.CloudFileModels.Insert(0, updateCloneModel);

                        ShowVisibilityFile();
                        CloudGlobal.Instance.AllModels.Remove(updateModel);
                        CloudGlobal.Instance.AllModels.Insert(0, updateCloneModel);
                        FileUtil.DeleteFile(updateCloneModel.SnapThumbsFilePath, true);
                        updateCloneModel.SnapThumbsFilePath = null;
                        CloudGlobal.Instance.RaisePropertyChanged(updateCloneModel, "SnapThumbsLocal");
                    }
                    else
                    {
                        CloudGlobal.Instance.AllModels.Remove(updateModel);
                        CloudGlobal.Instance.AllModels.Insert(0, updateCloneModel);
                    }
                    (DataContext as CloudFileModels).UploadCount += 1;

                    // Every handled change adds one to UploadCount and queues the clone with its
                    // part counter reset to zero.
                    updateCloneModel.UploadSuccessPartCount = 0;
                    CloudGlobal.Instance.UploadListModels.Add(updateCloneModel);
                }));
            }
            catch (Exception ex)
            {
                log.Error("Cloud File_OnChanged:" + ex.ToString());
            }
        }


    }
}
