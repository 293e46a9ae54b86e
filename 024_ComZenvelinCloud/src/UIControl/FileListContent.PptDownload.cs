/*
 * Answers file requests from the PPT sidebar and manages the list's scrollbar, scroll position,
 * touch feedback and local thumbnails. PPTDownloadFileHandler reads a JSON PPTDownloadFileMsg from
 * a ModuleEventData and looks the file up in CloudGlobal.Instance.AllModels. For a file
 * transferred over TCP, it copies the file out of the TCP temp folder. Otherwise it compares the
 * file's MD5 with the server, then reports Exist, Downloading or NoExist, or queues a download in
 * downLoadFiles. Every reply goes through PipeInterfaces as a dictionary holding a "type" entry
 * and an entry keyed by the same enum name. The handler reads and changes state shared with the
 * rest of the program: AllModels, CloudFileModels, CancleFiles and each model's HasSync. The
 * scroll members hide the vertical bar after scrolling stops, using a 400 ms DispatcherTimer.
 */
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.Events;
using Com.Zenvelin.DataModel.NetMsgModel;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.DocumentsShow;
using Com.Zenvelin.DocumentsShow.Models;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Cloud.ThumbsUtils;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.SQLite;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using EventCore;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RG.WPF.Toolkit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent : UserControl
    {
        /// <summary>
        ///  PPT侧边工具栏需要下载文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventData"></param>
        public async void PPTDownloadFileHandler(object sender, IEventData eventData)
        {
            try
            {
                // Set on every event before the payload is even parsed, and left set whichever
                // branch runs below.
                Constants.IsCheckNUIDialog = true;
                log.Debug("PPTDownloadFileHandler:");
                //判断是初始化下载事件
                if (!CloudGlobal.Instance.IsDownloadEventInited)
                {
                    // Guarded by the shared flag so that repeated events register
                    // DownloadSuccessEvent only once, not once per request.
                    EventBus.GetInstance().Register<DownloadSuccessEventData>(DownloadSuccessEvent);
                    CloudGlobal.Instance.IsDownloadEventInited = true;
                }
                // Any other event type falls through without a reply.
                var ppteventdata = eventData as ModuleEventData;
                if (null != ppteventdata)
                {
                    // A payload that yields no object fails on the next line and ends in the catch
                    // at the bottom, which only logs it.
                    var msg = JsonConvert.DeserializeObject<PPTDownloadFileMsg>(ppteventdata.EventParams);
                    // Every reply built in this file sets ISource to 1, so a message carrying 1 is
                    // dropped here instead of being handled as a request.
                    if (msg.ISource == 1)
                    {
                        return;
                    }
                    //若AllModels为空
                    if (CloudGlobal.Instance.AllModels.Count < 1)
                    {
                        log.Debug("当前allmodel为空,重新获取一次...");
                        // Awaited so that the Find on the next line searches the reloaded list;
                        // file may still be null, and is only checked after the request-type
                        // branches.
                        await AsyncGetAllMedel(false);
                    }
                    CloudFileModel file = CloudGlobal.Instance.AllModels.Find(f => f.Id == msg.Id);
                    //请求状态
                    if (msg.Request == RequestType.RequestFileInfo)
                    {
                        // A file-info query needs both MD5 and path, or it gets no reply at all.
                        if (string.IsNullOrEmpty(msg.MD5) || string.IsNullOrEmpty(msg.ActualPath))
                        {
                            return;
                        }
                        // Matches on both MD5 and path. With no match, the reply echoes the
                        // request path, with Id -1, an empty MD5 and the name taken from the path;
                        // for example, D:\a\b.pptx gives FileName "b.pptx".
                        CloudFileModel md5Model = CloudGlobal.Instance.AllModels.Find(f => f.Md5 == msg.MD5 && f.ActualPath == msg.ActualPath);
                        PPTDownloadFileMsg fileMsg = new PPTDownloadFileMsg()
                        {
                            ActualPath = md5Model == null ? msg.ActualPath : md5Model.ActualPath,
                            Id = md5Model == null ? -1 : md5Model.Id,
                            ISource = 1,
                            Progress = 0,
                            Request = RequestType.RequestFileInfo,
                            FileName = md5Model == null ? Path.GetFileName(msg.ActualPath) : md5Model.Name,
                            MD5 = md5Model == null ? "" : md5Model.Md5
                        };

                        var data = new Dictionary<string, object>() 
                                { 
                                    { "type", PipeMsgType.FileListOperate }, 
                                    {PipeMsgType.FileListOperate.ToString(),fileMsg } 
                                };
                        // This two-entry dictionary shape is used for every pipe reply in this
                        // file.
                        PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(data), null, true);
                        return;
                    }
                    else if (msg.Request == RequestType.CancleDownload)
                    {
                        // Only records the id in the shared cancel list, without duplicates, and
                        // sends nothing back. The entry is removed again if PPT later asks for the
                        // same file while it is downloading.
                        if (!CloudGlobal.Instance.CancleFiles.Contains(msg.Id))
                        {
                            CloudGlobal.Instance.CancleFiles.Add(msg.Id);
                        }
                        return;
                    }
                    else if (msg.Request == RequestType.IsCloudGetToken)
                    {
                        log.Debug(string.Format("当前用户是否为空：{0}", CloudGlobal.CloudUserModel.IsEmpty()));
                        // Reports the token as useful whenever the current cloud user model is not
                        // empty.
                        SendTokenUsefuldMsg(!CloudGlobal.CloudUserModel.IsEmpty());
                        return;
                    }
                    else if (msg.Request == RequestType.IsCloudOpened)
                    {
                        // Unlike the other requests, this branch does not return, so after sending
                        // the init flag the handler goes on to resolve msg.Id as a normal file
                        // request.
                        SendInitedMsg(CloudGlobal.Instance.IsPPTDownloadEventInited);
                    }
                    // Reloads once more; if the id is still missing, the handler stops without
                    // sending any reply.
                    if (file == null)
                    {
                        log.Debug("allmodel中不存在项,重新查找一次");
                        await AsyncGetAllMedel(false);
                        file = CloudGlobal.Instance.AllModels.Find(f => f.Id == msg.Id);
                        if (file == null)
                        {
                            log.Debug("再次查找allmodel中不存在项,不继续查找...");
                            return;
                        }
                    }
                    // Keeps the leading dot, e.g. ".docx"; it later decides whether the document
                    // viewer is opened.
                    string fileType = Path.GetExtension(file.Name);
                    //与 各个文件夹视图 中的HasSync同步。
                    if (downLoadFiles.Exists(e => e.Id == file.Id))
                    {
                        // file was found by Id == msg.Id, so both lookups name the same file; the
                        // queued entry's HasSync is copied so the decisions below see the current
                        // download state.
                        file.HasSync = downLoadFiles.Find(d => d.Id == msg.Id).HasSync;
                    }
                    //关闭之前未关闭的提示框
                    MateMessageBox.CloseMsgBox();

                    // In TCP mode the file content is expected in Constants.TcpTempFileDirPath;
                    // any other mode goes to the cloud branch.
                    if (msg.CurDownMode == DownloadMode.TCP)
                    {
                        log.Debug("当前处于tcp传输模式");
                        //判断文件是否已经下载下来
                        string fileInTcpTempPath = Path.Combine(Constants.TcpTempFileDirPath, msg.FileName);
                        if (IsPathInFolder(Constants.TcpTempFileDirPath, fileInTcpTempPath) && File.Exists(fileInTcpTempPath))
                        {
                            //复制文件
                            CloudFileModel dfile = CloudGlobal.Instance.CloudFileModels.FirstOrDefault(f => f.Id == file.Id);
                            // If a cloud download is queued or running, both instances are set to
                            // StopSync and closed, and the copy waits 500 ms after that.
                            if (file.HasSync == HasSync.DownLoad || file.HasSync == HasSync.DownLoading)
                            {
                                log.Debug("该文件是云端下载时，tcp又传输完了，此时取消云端下载");
                                file.HasSync = HasSync.StopSync;
                                file.IsOpen = false;
                                if (null != dfile)
                                {
                                    dfile.HasSync = HasSync.StopSync;
                                    dfile.IsOpen = false;
                                }
                                
                                await Task.Delay(500);
                            }
                            log.Debug("准备复制文件：" + fileInTcpTempPath);  
                            // The target is the parent folder's ActualPath, created if missing,
                            // and the copied file takes the request's FileName, not file.Name.
                            string path = file.ParentModel.ActualPath;                        
                            FileUtil.CreateDirectory(path);
                            var fullname = Path.Combine(path, msg.FileName);
                            // Same containment rule as for the temp folder: a FileName escaping
                            // the parent folder stops the copy.
                            if (!IsPathInFolder(path, fullname))
                            {
                                log.Debug("目标路径不在文件夹内：" + fullname);
                                return;
                            }
                            // The copy overwrites any existing file, and the temp file is deleted
                            // afterwards. Setting Normal lets the check further down answer Exist
                            // when file.ActualPath names the copied file.
                            FileUtil.CopyFile(fileInTcpTempPath, fullname, true);                           
                            //准备删除文件
                            FileUtil.DeleteFile(fileInTcpTempPath, true);

                            file.HasSync = HasSync.Normal;
                            if (null != dfile)
                            {
                                dfile.HasSync = HasSync.Normal;
                            }

                        }
                        else
                        {
                            // No TCP temp file yet: the reply says whether the local copy can be
                            // used (IsFileExist), still in TCP mode.
                            PPTDownloadFileMsg fileMsg = new PPTDownloadFileMsg()
                            {
                                ActualPath = file.ActualPath,
                                Id = file.Id,
                                ISource = 1,
                                Progress = 0,
                                Request = RequestType.IsFileExist,
                                FileName = file.Name,
                                CurDownMode = DownloadMode.TCP,
                                MD5 = file.Md5
                            };
                            // Exist needs all three: the local file exists, it is not queued or
                            // downloading, and its MD5 equals the MD5 in the request.
                            if (File.Exists(file.ActualPath) && file.HasSync != HasSync.DownLoad && file.HasSync != HasSync.DownLoading && file.Md5 == msg.MD5)
                            {
                                log.Debug(string.Format("文件存在:{0}", file.ActualPath));
                                fileMsg.State = State.Exist;
                            }
                            else
                            {
                                // Otherwise the local copy is deleted, even while a download is in
                                // progress, and NoExist is reported.
                                FileUtil.DeleteFile(file.ActualPath, true);
                                if (file.HasSync == HasSync.DownLoad || file.HasSync == HasSync.DownLoading)
                                {
                                    log.Debug(string.Format("文件正在下载中:{0}", file.ActualPath));
                                }
                                log.Debug(string.Format("文件不存在:{0}", file.ActualPath));
                                fileMsg.State = State.NoExist;
                            }
                            
                            var mydata = new Dictionary<string, object>()
                                { 
                                    { "type", PipeMsgType.FileListOperate },
                                    {PipeMsgType.FileListOperate.ToString(),fileMsg } 
                                };
                            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(mydata), null, false);
                            return;
                        }
                    }
                    else
                    {
                        log.Debug("当前处于Cloud下载模式");
                        // Blocks the calling thread, polling every 100 ms, until SQLite setup has
                        // finished; there is no time limit.
                        while (!CloudGlobal.IsInitSqlEnd)
                        {
                            Thread.Sleep(100);
                        }
                        // Only files that have a local database record are compared with the
                        // server; without one, HasSync stays as it was.
                        SQLite.Model.CloudFileModel updateItem = CloudGlobal.Bll.FindModel(file.Id);
                        if (null != updateItem)
                        {
                            // If the server call fails, the failure is only logged and the local
                            // state is used unchanged.
                            ResultBase<CloudFileModel> result = await CloudDiskWebInterfaces.Main.GetFileInfoById(file.Id);
                            if (!result.Success)
                            {
                                log.Debug("对比云端数据失败！");
                            }
                            else
                            {
                                // A server MD5 different from the local one means the local copy
                                // is out of date and must be downloaded again.
                                if (file.Md5 != result.Content.Md5)
                                {
                                    // A file in use is not replaced. PPT receives a
                                    // TransportFailMessage with FailType.FileInUsed, a dialog asks
                                    // the user to close the PPT file, and nothing is queued.
                                    if (IsFileInUse(file))
                                    {
                                        log.Debug("文件在使用中...");
                                        var fileMsg = new PPTDownloadFileMsg
                                        {
                                            Id = file.Id,
                                            Request = RequestType.TransportFailMessage,
                                            FileDownloadFailType = FailType.FileInUsed,
                                            FileName = Path.GetFileName(file.ActualPath)
                                        };
                                        var dicData = new Dictionary<string, object> { { "type", PipeMsgType.FileListOperate }, { PipeMsgType.FileListOperate.ToString(), fileMsg } };
                                        PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(dicData), null, true);
                                        MateMessageBox.Show(new MsgInfo()
                                        {
                                            FirstMsg = SR.GetString("注意"),
                                            SecMsg = SR.GetString("请关闭当前PPT文件再进行双屏协同"),
                                            BtnType = MessageBoxButton.OK,
                                            BIcon = MessageBoxImage.Exclamation,
                                            OkContent = SR.GetString("知道了")
                                        });
                                        return;
                                    }
                                    // Appended to the end of downLoadFiles, while the other paths
                                    // in this handler insert at the front.
                                    file.SyncCount = 0;
                                    file.HasSync = HasSync.DownLoad;
                                    downLoadFiles.Add(file);
                                }
                            }
                            log.Debug("file.HasSync" + file.HasSync);
                            //若文件存在，且MD5相同，则置为正常状态
                            if (File.Exists(file.ActualPath) && file.Md5 == updateItem.Md5 && file.HasSync != HasSync.DownLoad && file.HasSync != HasSync.DownLoading)
                            {
                                file.HasSync = HasSync.Normal;
                            }
                        }
                    }
                    // A normal file that is present on disk is answered with Exist, unless the
                    // size check below sends it for download again.
                    if (file.HasSync == HasSync.Normal && File.Exists(file.ActualPath))
                    {

                        FileInfo fo = new FileInfo(file.ActualPath);

                        //文件存在，文件长度不符合，则重新下载
                        if (fo.Length <= 0 && fo.Length != file.FileSize)
                        {
                            // Reports NoExist and Downloading, deletes the file and queues it at
                            // the front, but does not call DownloadExternal the way the final path
                            // does.
                            SendToPPTFileNoExist(file);
                            log.Debug(string.Format("{0} 文件大小为0，重新下载。", file.ActualPath));
                            FileUtil.DeleteFile(file.ActualPath, true);
                            file.SyncCount = 0;
                            file.HasSync = HasSync.DownLoad;
                            downLoadFiles.Insert(0, file);
                            return;
                        }

                        //文件正常，立即返回
                        log.Debug("文件状态为Nomral");
                        var fileMsg = new PPTDownloadFileMsg
                        {
                            Id = file.Id,
                            FileName = file.Name,
                            ActualPath = file.ActualPath,
                            State = State.Exist,
                            ISource = 1,
                            CurDownMode = DownloadMode.ALL,
                            MD5 = file.Md5
                        };
                        // Only .doc, .docx and .pdf are opened in the document viewer, which puts
                        // its outcome into fileMsg before sending. PPT, PPTX and other types are
                        // sent without a document state.
                        if (fileType.ToLower() != ".ppt" && fileType.ToLower() != ".pptx")
                        {
                            if (fileType.ToLower() == ".doc" || fileType.ToLower() == ".docx" || fileType.ToLower() == ".pdf")
                            {
                                ShowDoc(file, fileMsg, fileType);
                            }
                        }
                        var dicData = new Dictionary<string, object>() { { "type", PipeMsgType.FileListOperate }, { PipeMsgType.FileListOperate.ToString(), fileMsg } };
                        PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(dicData), null, true);
                        return;
                    }
                    //判断文件是否是下载状态
                    if (file.HasSync == HasSync.DownLoad || file.HasSync == HasSync.DownLoading)
                    {
                        log.Debug("文件在下载中...");
                        // The request is marked on both instances, the AllModels one and, if
                        // present, the CloudFileModels one.
                        file.IsPPTReq = true;
                        var dfile = CloudGlobal.Instance.CloudFileModels.FirstOrDefault(f => f.Id == file.Id);
                        if (dfile != null)
                        {                            
                            dfile.IsPPTReq = true;
                        }
                        else
                        {
                            log.Debug("不存在正在下载中的文件......");
                        }
                        //清空取消下载文件列表
                        if (CloudGlobal.Instance.CancleFiles.Contains(file.Id))
                        {
                            CloudGlobal.Instance.CancleFiles.Remove(file.Id);
                        }
                        PPTDownloadFileMsg fileMsg = new PPTDownloadFileMsg()
                        {
                            Id = file.Id,
                            FileName = file.Name,
                            ActualPath = file.ActualPath,
                            State = State.Downloading,
                            Progress = (double)file.UploadSuccessPartCount / file.UploadPartCount,
                            ISource = 1
                        };
                        var data = new Dictionary<string, object>() { { "type", PipeMsgType.FileListOperate }, { PipeMsgType.FileListOperate.ToString(), fileMsg } };
                        PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(data), null, true);
                        // PPT therefore gets three messages in order: Downloading with progress,
                        // then NoExist, then Downloading again from the helper.
                        SendToPPTFileNoExist(file);
                        return;
                    }
                    log.Debug("文件不存在...");
                    // For files not on disk and not queued: report NoExist and Downloading, put
                    // the file at the front of the queue and start the download.
                    SendToPPTFileNoExist(file);
                    //开始下载
                    file.SyncCount = 0;
                    file.HasSync = HasSync.DownLoad;
                    downLoadFiles.Insert(0, file);
                    DownloadExternal(file);
                }
            }
            catch (Exception ex)
            {
                log.Error("PPTDownloadFileHandler: " + ex.ToString());
            }
        }

        /// <summary>
        /// Appends exactly one separator to the resolved folder, so "C:\Temp" accepts
        /// "C:\Temp\a.pptx" but not "C:\TempOld\a.pptx". An empty folder resolves to the current
        /// directory; paths are resolved and compared ignoring case.
        /// </summary>
        private static bool IsPathInFolder(string folder, string fullPath)
        {
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(fullPath).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        private void ShowDoc(CloudFileModel file, PPTDownloadFileMsg fileMsg, string fileType)
        {
            // Opens the document right away and records the resulting state in the outgoing
            // message.
            OpenDocumentStates fileState = DocumentShowHelper.Instance.ShowDocument(file.ActualPath, OpenDocSourceTypes.CloudDisk);
            log.Debug(string.Format("文档打开状态：{0}", fileState));

            // For .doc and .docx, SystemNotSupport is reported as OpenFail, while .pdf keeps
            // SystemNotSupport. fileType arrives in its original case, so ".PDF" follows the Word
            // rule.
            if (fileType != ".pdf" && fileState == OpenDocumentStates.SystemNotSupport)
            {
                fileMsg.DocumentStates = OpenDocumentStates.OpenFail;
            }
            else
            {
                fileMsg.DocumentStates = fileState;
            }

        }

        /// <summary>
        /// 检查状态，发送给PPT，提示未下载
        /// </summary>
        /// <param name="file"></param>
        private static void SendToPPTFileNoExist(CloudFileModel file)
        {
            // Sets IsPPTReq, then sends the same message object twice. It is serialized before
            // State is changed, so the first message carries NoExist and the second Downloading,
            // both in CLoud mode.
            file.IsPPTReq = true;
            PPTDownloadFileMsg fileMsg = new PPTDownloadFileMsg()
            {
                Id = file.Id,
                FileName = file.Name,
                ActualPath = file.ActualPath,
                State = State.NoExist,
                ISource = 1,
                CurDownMode = DownloadMode.CLoud
            };
            var data = new Dictionary<string, object>() { { "type", PipeMsgType.FileListOperate }, { PipeMsgType.FileListOperate.ToString(), fileMsg } };
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(data), null, true);
            fileMsg.State = State.Downloading;
            data = new Dictionary<string, object>() { { "type", PipeMsgType.FileListOperate }, { PipeMsgType.FileListOperate.ToString(), fileMsg } };
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(data), null, true);
        }

        private void SendTokenUsefuldMsg(bool tokenUseful)
        {
            // Only Request and TokenUseful are set; every other field keeps its default.
            PPTDownloadFileMsg fileMsg = new PPTDownloadFileMsg()
            {
                Request = RequestType.IsCloudGetToken,
                TokenUseful = tokenUseful
            };
            var data = new Dictionary<string, object>() { { "type", PipeMsgType.FileListOperate }, { PipeMsgType.FileListOperate.ToString(), fileMsg } };
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(data), null, true);
        }

        #region Icontrol ScrollBar改变滚动条样式
        /// <summary>
        /// Looks up "GridScroll" lazily inside the "scroll" ScrollViewer's template. The result is
        /// cached and MouseMove is hooked once, the first time it is found; before the template
        /// exists it returns null, so a later call tries again.
        /// </summary>
        private Grid GidScroll
        {
            get
            {
                if (gridScroll == null)
                {
                    ScrollViewer scrollViewer = listView.Template.FindName("scroll", listView) as ScrollViewer;
                    if (scrollViewer != null)
                    {
                        Grid _gridScroll = scrollViewer.Template.FindName("GridScroll", scrollViewer) as Grid;
                        if (_gridScroll != null)
                        {
                            gridScroll = _gridScroll;
                            gridScroll.MouseMove += GridScroll_MouseMove;
                        }
                        return _gridScroll;
                    }
                    return null;
                }
                else
                {
                    return gridScroll;
                }
            }
        }

        /// <summary>
        /// Lazily finds PART_VerticalScrollBar and hooks MouseLeave and IsVisibleChanged once. The
        /// result is cached only when found, so calls made before the template is applied return
        /// null and retry later.
        /// </summary>
        private ScrollBar VerScrollBar
        {
            get
            {
                if (scrollBar == null)
                {
                    ScrollViewer scrollViewer = listView.Template.FindName("scroll", listView) as ScrollViewer;
                    if (scrollViewer != null)
                    {
                        ScrollBar scroll = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;
                        if (scroll != null)
                        {
                            scrollBar = scroll;
                            scrollBar.MouseLeave += ScrollBar_MouseLeave;
                            scrollBar.IsVisibleChanged += ScrollBar_IsVisibleChanged;
                        }
                        return scrollBar;
                    }
                    return null;
                }
                else
                {
                    return scrollBar;
                }
            }
        }

        /// <summary>
        /// Runs every 400 ms. The bar is hidden and the timer stopped only while the pointer is not
        /// over the scroll grid, so a bar shown by hovering stays visible.
        /// </summary>
        private void WheelStopTimer_Tick(object sender, EventArgs e)
        {
            if (VerScrollBar == null)
            {
                return;
            }
            if (isMoveInScroll == false)
            {
                if (VerScrollBar.Visibility == Visibility.Visible)
                {
                    VerScrollBar.Visibility = Visibility.Hidden;
                    wheelStopTimer.Stop();
                }
            }
        }

        private void GridScroll_MouseMove(object sender, MouseEventArgs e)
        {
            // Marks the pointer as inside, which keeps the timer tick from hiding the bar.
            isMoveInScroll = true;
            if (VerScrollBar != null)
            {
                VerScrollBar.Visibility = Visibility.Visible;
            }
        }

        private void ScrollBar_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clears the flag so the next timer tick may hide the bar as well.
            isMoveInScroll = false;
            if (VerScrollBar != null)
            {
                VerScrollBar.Visibility = Visibility.Hidden;
            }
        }

        private void ListFilesScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            //关闭可能已打开的文件操作弹窗
            popFileOperate.IsOpen = false;
            // Shows the bar and restarts the timer, so the bar is hidden at a tick about 400 ms
            // later unless the pointer is over the scroll grid.
            if (VerScrollBar != null && wheelStopTimer != null)
            {
                VerScrollBar.Visibility = Visibility.Visible;
                wheelStopTimer.Start();
            }
        }


        //监听IsVisible属性改变，动态切换滚动条和容器大小
        private void ScrollBar_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            // Swaps the two: the grid is shown while the bar is hidden and hidden while the bar is
            // shown, so only one occupies the area at a time.
            if (VerScrollBar != null && GidScroll != null)
            {
                if (VerScrollBar.Visibility == Visibility.Hidden)
                {
                    GidScroll.Visibility = Visibility.Visible;
                }
                if (VerScrollBar.Visibility == Visibility.Visible)
                {
                    GidScroll.Visibility = Visibility.Hidden;
                }
            }
        }

        private void InitScrollTimer()
        {
            //定时监听是否滚轮停止滚动
            if (wheelStopTimer == null)
            {
                // Created only once; a second call while the timer exists does nothing. After
                // UnInitScrollTimer clears it, a new timer can be created.
                wheelStopTimer = new DispatcherTimer();
                wheelStopTimer.Interval = TimeSpan.FromMilliseconds(400);
                wheelStopTimer.Tick += WheelStopTimer_Tick;
                wheelStopTimer.Start();
            }

        }



        public void UnInitScrollTimer()
        {
            if (wheelStopTimer != null)
            {
                // Stopping before clearing the field keeps the old timer from calling
                // WheelStopTimer_Tick again.
                wheelStopTimer.Stop();
                wheelStopTimer = null;
            }
        }
        #endregion
        

        #region Control视图跳到最开始的地方
        /// <summary>
        /// 滚动到顶端
        /// </summary>
        public void ScollToHome()
        {
            // Installs a dispatcher context on the calling thread and posts to it. The scroll then
            // runs later on the UI dispatcher, and this method returns before it happens.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
            SynchronizationContext.Current.Post((pl) =>
            {
                // Uses the first ScrollViewer found in listView's visual tree; if none is found,
                // nothing happens.
                ScrollViewer srv = Com.Zenvelin.Utils.ControlsTool.FindVisualChild<ScrollViewer>(listView);
                if (srv != null)
                {
                    srv.ScrollToHome();
                }
            }, null);

        }
        #endregion

        #region 文件夹边界反弹
        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops WPF from moving the window as boundary feedback when
            // a touch manipulation reaches the end of the list.
            e.Handled = true;
        }
        #endregion

        #region 创建本地缩略图

        /// <summary>
        /// 创建本地缩略图
        /// </summary>
        /// <param name="model"></param>
        /// <param name="fullPath"></param>
        /// <param name="isUpdate"></param>
        private void TryToCreatLocalThumb(CloudFileModel model, string fullPath, bool isUpdate = false)
        {
            //文件夹直接返回
            if (model.IsDir)
            {
                return;
            }
            //如果是更新模式(最新的MD5值与本地缓存的值不同)，则强制生成缩略图
            if (!string.IsNullOrEmpty(model.ThumbnailAdress) && !isUpdate)
            {
                // An existing thumbnail address is reused unless isUpdate is set.
                return;
            }
            if (!File.Exists(fullPath))
            {
                return;
            }
            // Once a generation attempt has failed for this model, no further attempts are made on
            // it.
            if (model.ExportThumbError)
            {
                return;
            }
            //优先使用微软自带的生成缩略图方式
            if (Path.GetExtension(model.ActualPath).ToLower() == ".ppt"
                || Path.GetExtension(model.ActualPath).ToLower() == ".pptx")
            {
                // PPT thumbnails come from WindowsThumbnailProvider at 207x122. They are cached as
                // Id_ShowName_LastModifiedDate.png in ThumbsFolder, and an existing file with that
                // name is reused without being generated again.
                System.Drawing.Bitmap bitmap = null;
                try
                {
                    string thumbName = Path.Combine(Constants.ThumbsFolder,
                       string.Format("{0}_{1}_{2}.png", model.Id, model.ShowName, model.LastModifiedDate));
                    if (File.Exists(thumbName))
                    {
                        model.SnapThumbsFilePath = thumbName;
                        return;
                    }
                    if (!File.Exists(model.ActualPath))
                    {
                        return;
                    }
                    bitmap = WindowsThumbnailProvider.GetThumbnail(model.ActualPath, 207, 122,
                        ThumbnailOptions.ThumbnailOnly);
                    if (null != bitmap)
                    {
                        bitmap.Save(thumbName);
                        if (File.Exists(thumbName))
                        {
                            model.SnapThumbsFilePath = thumbName;
                            return;
                        }
                    }
                    else
                    {
                        // A null bitmap counts as a failure, the same as an exception.
                        model.ExportThumbError = true;
                    }
                }

                catch (Exception exp)
                {
                    model.ExportThumbError = true;
                    log.Error("生成PPT缩略图异常 \r\n" + exp.ToString() + model.ActualPath);
                }
                finally
                {
                    // Runs on every path out of the try, including the early returns, so the
                    // bitmap is always disposed.
                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                        bitmap = null;
                    }
                }
            }
            //图片文件生成缩略图
            if (ImageUtil.IsFileofType(Path.GetExtension(fullPath).ToLower(), ImageUtil.SupportArray))
            {
                // Reached after the PPT branch whenever that branch did not return. Here the
                // extension test uses fullPath, not model.ActualPath.
                try
                {
                    if (!File.Exists(model.ActualPath))
                    {
                        return;
                    }
                    // Named with model.Name, not ShowName, at 207x123. There is no check for an
                    // existing file here, so a reduced image is produced on every call that gets
                    // this far.
                    string thumbName = Path.Combine(Constants.ThumbsFolder,
                        string.Format("{0}_{1}_{2}.png", model.Id, model.Name, model.LastModifiedDate));

                    if (ImageUtil.SaveImage(ImageUtil.GetReducedBitmapImage(fullPath, 207, 123),
                        thumbName, Com.Zenvelin.Utils.ControlsTool.ImageFormat.PNG))
                    {
                        if (File.Exists(thumbName))
                        {
                            model.SnapThumbsFilePath = thumbName;
                        }
                    }
                }
                catch (Exception exp)
                {
                    model.ExportThumbError = true;
                    log.Error("生成缩略图异常 \r\n" + exp.ToString() + model.ActualPath);
                }
            }
        }

        #endregion
    }
}
