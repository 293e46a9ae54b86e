/*
 * Handles photo and file transfer messages that arrive from a phone over a message queue or TCP,
 * with one executer class per message kind, each tagged with a Class attribute number. The photo
 * executers skip work when GlobalProperty holds no token, start the app through
 * UtilsTools.StartVelriVan and poll GlobalProperty until its window is visible, then send JSON to
 * another process through PipeInterfaces.SendMateActionInfo. PhotoTransportExecuterTwo and
 * PhotoTransportStateExecuter coordinate only through GlobalProperty's IsWaitAppTransport and
 * IsWaitAppTcpTransport flags, so a completion notice is held back while the matching list
 * announcement is still being prepared. For files, FileAddExecuter records each request in
 * FileTransportRecorder and starts a FileTransferServer task. FileDataExecuter stores the incoming
 * slices and reports progress using the file name held in FileTransportRecorder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using System.Drawing;
using System.Net;
using Newtonsoft.Json;
using Com.Zenvelin.AppInteraction.Interaction.Net;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.AppInteraction.Extentions;
using Com.Zenvelin.Net;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using System.Threading;
using Com.Zenvelin.NamedPipe;
using System.Windows;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.Login.Events;
using Com.Zenvelin.AppInteraction.Interaction.Net.Atttributes;
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using Com.Zenvelin.Login.Utils;
using Com.Zenvelin.WhiteBoard.MsgModel;

namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    /// <summary>
    /// Announces the phone's list of pending images over the pipe with transportState 0. While it
    /// works it raises a GlobalProperty wait flag, which PhotoTransportStateExecuter polls before
    /// sending its transportState 1 notices.
    /// </summary>
    [Class(2008)]
    class PhotoTransportExecuterTwo : IExecuteMq, IExecuteTcp
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private List<String> downLoaedpics = null;
        private readonly Object locker = new Object();
        private List<String> downLoadedPics
        {
            get
            {
                if (downLoaedpics == null)
                {
                    downLoaedpics = new List<String>();
                }

                return downLoaedpics;
            }
        }


        /// <summary>
        /// Starts the app with reStart false, then polls on a pool thread every 200 ms for up to 5
        /// seconds, which is about 25 checks. It returns true as soon as the window is reported
        /// visible and not minimized, and false on timeout.
        /// </summary>
        private async Task<bool> IsMateOpened()
        {
            // StartAppType.SelfMirror is passed as its numeric string because of the "d" format.
            UtilsTools.StartVelriVan(StartAppType.SelfMirror.ToString("d"), reStart: false);
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            bool rst = false;
            await Task.Run(() =>
            {
                while (true)
                {
                    if (stopwatch.ElapsedMilliseconds > 5 * 1000)
                    {
                        log.Debug("5s打开白板超时...");
                        stopwatch.Stop();
                        rst = false;
                        return;
                    }

                    // Both conditions must hold, so a window that is visible but minimized keeps
                    // the loop polling until the timeout.
                    if (!GlobalProperty.Instance.IsMateMin && GlobalProperty.Instance.IsMateVisible)
                    {
                        log.Debug("Mate is visable...");
                        rst = true;
                        TopmostWbWn();
                        return;
                    }

                    Thread.Sleep(200);
                }
            });

            return rst;
        }

        /// <summary>
        /// Runs in the background and the caller does not wait for it. It looks up a top-level
        /// window by the exact title "白板" and brings it to the foreground, or logs and stops if no
        /// such window exists.
        /// </summary>
        private void TopmostWbWn()
        {
            Task.Run(() => {
                IntPtr hwnd = NativeMethods.FindWindow(null, "白板");
                if (hwnd == IntPtr.Zero)
                {
                    log.Debug("未找到白板窗口句柄...");
                    return;
                }

                WindowUtil.SetWindowForegroundAndActive(hwnd);

            });
        }

        /// <summary>
        /// Returns at once when logged out. Otherwise IsWaitAppTransport stays true for the whole
        /// run, so the Mq path of PhotoTransportStateExecuter waits until this announcement has
        /// gone out. A null or empty Images list sets the flag and clears it again without sending
        /// anything.
        /// </summary>
        private async Task TransportPicsByMq(PhotoMsg msgObj)
        {
            if (GlobalProperty.Instance.TokenModel.IsEmpty())
            {
                log.Debug("已退出登录，不处理接收的消息");
                return;
            }

            GlobalProperty.Instance.IsWaitAppTransport = true;

            log.Debug("收到Mq手机待传图数量：" + (msgObj.Images?.Count ?? 0).ToString());
            if (msgObj.Images != null && msgObj.Images.Count > 0)
            {
                // The result is only logged, and the method goes on to wait for the load flags
                // either way.
                bool isMateOpened = await IsMateOpened();
                if (!isMateOpened)
                {
                    log.Debug("Open mate Failed");
                }

                //传图给白板
                //发送通知给客户端，隐藏，显示，
                while (!GlobalProperty.Instance.IsWhritBoardLoad || !GlobalProperty.Instance.IsModuleLoad)
                {
                    // This loop blocks its thread in 100 ms steps, with no time limit, until
                    // IsWhritBoardLoad and IsModuleLoad are both true.
                    log.Debug("等待白板界面和白板管道加载成功,IsWhritBoardLoad." + GlobalProperty.Instance.IsWhritBoardLoad.ToString()
                                               + " IsModuleLoad:" + GlobalProperty.Instance.IsModuleLoad.ToString());
                    System.Threading.Thread.Sleep(100);
                }
                string transJson = JsonConvert.SerializeObject(msgObj);
                // Sends the whole PhotoMsg as JSON. PhotoTransportStateExecuter sends its
                // completion notice with the same transportType 1 and transportState 1.
                PipeInterfaces.Instances().SendMateActionInfo(transJson, transportType: 1, transportState: 0);
            }
            // Clearing the flag here releases the wait loop in
            // PhotoTransportStateExecuter.TransportPicsByMq.
            GlobalProperty.Instance.IsWaitAppTransport = false;
        }

        /// <summary>
        /// Follows the same steps as TransportPicsByMq but uses IsWaitAppTcpTransport and
        /// transportType 0. Images must be non-null, because its Count is read before any check,
        /// and there is no empty-list shortcut.
        /// </summary>
        private async Task TransportPicsByTcp(AppTransportPicMsgs appTransportPicMsgs)
        {
            if (GlobalProperty.Instance.TokenModel.IsEmpty())
            {
                log.Debug("已退出登录，不处理接收的消息");
                return;
            }

            GlobalProperty.Instance.IsWaitAppTcpTransport = true;

            log.Debug("收到Tcp手机待传图数量：" + appTransportPicMsgs.Images.Count.ToString());
            bool isMateOpened = await IsMateOpened();
            if (!isMateOpened)
            {
                log.Debug("Open mate Failed");
            }

            //传图给白板
            //发送通知给客户端，隐藏，显示，
            while (!GlobalProperty.Instance.IsWhritBoardLoad || !GlobalProperty.Instance.IsModuleLoad)
            {
                log.Debug("等待白板界面和白板管道加载成功,IsWhritBoardLoad." + GlobalProperty.Instance.IsWhritBoardLoad.ToString()
                                           + " IsModuleLoad:" + GlobalProperty.Instance.IsModuleLoad.ToString());
                System.Threading.Thread.Sleep(100);
            }

            string transJson = JsonConvert.SerializeObject(appTransportPicMsgs);
            // transportType 0 pairs this message with the Tcp completion notices sent by
            // PhotoTransportStateExecuter.
            PipeInterfaces.Instances().SendMateActionInfo(transJson, transportType: 0, transportState: 0);

            GlobalProperty.Instance.IsWaitAppTcpTransport = false;

        }

        #region IExecuteTcp 成员

        public event Func<TCPSession, byte[], bool> ExecuteDoneEvent;

        /// <summary>
        /// Decodes the body as UTF-8 JSON. The returned task is not awaited, so Excute returns
        /// while the transport, including the wait of up to 5 seconds for the window, is still
        /// running.
        /// </summary>
        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {
            log.Debug("Photo Transport:ExecuteTcp:");

            AppTransportPicMsgs appTransportPicMsgs = JsonConvert.DeserializeObject<AppTransportPicMsgs>(System.Text.Encoding.UTF8.GetString(mainMsg.Body));
            if (appTransportPicMsgs != null)
            {
                TransportPicsByTcp(appTransportPicMsgs);
            }
            if (ExecuteDoneEvent != null)
            {
                log.Debug("有注册完成事件，完成传输...");
            }
        }

        #endregion

        #region IExecuteMq 成员

        public event Action<string> ExecuteMqDoneEvent;

        /// <summary>
        /// A message is handled only when its ClientID equals MsgInterfaces.ClientId. For example,
        /// ClientID "A" against a local id "B" is logged and dropped. An empty ClientID is also
        /// dropped, and a body that deserializes to null is ignored without a log entry.
        /// </summary>
        public void ExecuteMq(string msg)
        {
            log.Debug("Photo Transport:ExecuteMq: " + msg);
            PhotoMsg image = JsonConvert.DeserializeObject<PhotoMsg>(msg);
            if (image != null)
            {
                if (!string.IsNullOrEmpty(image.ClientID))
                {
                    if (image.ClientID != MsgInterfaces.ClientId)
                    {
                        this.log.Debug(string.Format("Photo Transport:当前MsgInterfaces.ClientId：{0}和手机发来的clientID：{1}不一致，不处理", MsgInterfaces.ClientId, image.ClientID));
                        return;
                    }
                    TransportPicsByMq(image);
                }
                else
                {
                    this.log.Debug("消息中的data中的ClientID为空，不处理");
                }
            }
        }

        #endregion

        #region IExecute 成员

        public void InitEvent()
        {
        }

        #endregion
    }

    /// <summary>
    /// Sends one completion notice (transportState 1) per uploaded image. It first waits on
    /// GlobalProperty flags so that the notice follows the list announcement sent by
    /// PhotoTransportExecuterTwo for the same transport.
    /// </summary>
    [Class(2009)]
    class PhotoTransportStateExecuter : IExecuteMq, IExecuteTcp
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The message is serialized before the wait and sent unchanged afterwards. ExecuteMq calls
        /// this method synchronously, so the queue handler's thread stays blocked while
        /// IsWaitAppTransport is true.
        /// </summary>
        private void TransportPicsByMq(PhotoMsg msgObj)
        {
            if (GlobalProperty.Instance.TokenModel.IsEmpty())
            {
                log.Debug("已退出登录，不处理接收的消息");
                return;
            }

            log.Debug("手机通过Mq通知上传成功图片信息：" + msgObj.FileId);
            string transJson = JsonConvert.SerializeObject(msgObj);
            //传图给白板
            //发送通知给客户端，隐藏，显示，
            while (GlobalProperty.Instance.IsWaitAppTransport)
            {
                // Polls every 100 ms with no time limit.
                log.Debug("等待手机待传图消息传递后在传递");
                Thread.Sleep(100);
            }

            //完成状态信息
            PipeInterfaces.Instances().SendMateActionInfo(transJson, transportType: 1, transportState: 1);

        }

        /// <summary>
        /// While FileTransferServer still lists this FileName, the method schedules itself again on
        /// a pool thread about 20 ms later and returns. This repeats with no limit until the name
        /// is gone. Any work after the first retry runs on the pool thread instead of the caller's
        /// thread.
        /// </summary>
        private void TransportPicsByTcp(AppTransportPicMsgs appTransportPicMsgs)
        {
            if (GlobalProperty.Instance.TokenModel.IsEmpty())
            {
                log.Debug("已退出登录，不处理接收的消息");
                return;
            }

            if (FileTransferServer.Instance.Contains(appTransportPicMsgs.FileName))
            {
                //防止文件还没标记为完成时，请求发送过来，稍微延时后再处理
                Task.Run(() => {
                    System.Threading.Thread.Sleep(20);
                    TransportPicsByTcp(appTransportPicMsgs);
                });

                return;
            }


            log.Debug("手机通过Tcp通知上传成功图片信息：" + appTransportPicMsgs.FileId);
            if (appTransportPicMsgs.Success)
            {
                //兼容下
                appTransportPicMsgs.FileName = System.IO.Path.Combine(Constants.TcpTempFileDirPath, appTransportPicMsgs.FileName);
            }
            //传图给白板
            //发送通知给客户端，隐藏，显示，
            while (GlobalProperty.Instance.IsWaitAppTcpTransport)
            {
                // Waits for PhotoTransportExecuterTwo.TransportPicsByTcp to clear
                // IsWaitAppTcpTransport.
                log.Debug("等待手机待传图消息传递后在传递");
                Thread.Sleep(100);
            }

            string transJson = JsonConvert.SerializeObject(appTransportPicMsgs);

            //完成状态信息
            PipeInterfaces.Instances().SendMateActionInfo(transJson, transportType: 0, transportState: 1);

        }

        #region IExecuteTcp 成员

        public event Func<TCPSession, byte[], bool> ExecuteDoneEvent;

        /// <summary>
        /// TransportPicsByTcp runs synchronously here, so this handler returns only after the wait
        /// loop ends, unless the retry path has moved the work to a pool thread.
        /// </summary>
        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {
            log.Debug("Photo Transport:ExecuteTcp:");

            AppTransportPicMsgs appTransportPicMsgs = JsonConvert.DeserializeObject<AppTransportPicMsgs>(System.Text.Encoding.UTF8.GetString(mainMsg.Body));
            if (appTransportPicMsgs != null)
            {
                TransportPicsByTcp(appTransportPicMsgs);
            }
            if (ExecuteDoneEvent != null)
            {
                log.Debug("有注册完成事件，完成传输...");
            }
        }

        #endregion

        #region IExecuteMq 成员

        public event Action<string> ExecuteMqDoneEvent;

        /// <summary>
        /// Uses the same ClientID filter as PhotoTransportExecuterTwo.ExecuteMq, but does not log
        /// the message body.
        /// </summary>
        public void ExecuteMq(string msg)
        {
            log.Debug("Photo Transport:ExecuteMq:");
            PhotoMsg image = JsonConvert.DeserializeObject<PhotoMsg>(msg);
            if (image != null)
            {
                if (!string.IsNullOrEmpty(image.ClientID))
                {
                    if (image.ClientID != MsgInterfaces.ClientId)
                    {
                        this.log.Debug(string.Format("Photo Transport:当前MsgInterfaces.ClientId：{0}和手机发来的clientID：{1}不一致，不处理", MsgInterfaces.ClientId, image.ClientID));
                        return;
                    }
                    TransportPicsByMq(image);
                }
                else
                {
                    this.log.Debug("消息中的data中的ClientID为空，不处理");
                }
            }
        }

        #endregion

        #region IExecute 成员

        public void InitEvent()
        {
        }

        #endregion
    }

    /// <summary>
    /// Places each image in Constants.TempFolder under a fresh GUID name, by HTTP download for
    /// queue messages or by moving a received TCP file. It collects the resulting paths in a shared
    /// list and sends them over the pipe in batches with transportType 2.
    /// </summary>
    [Class(2007)]
    class PhotoTransportExecuter : IExecuteMq, IExecuteTcp
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The list is created lazily, and its only accessors, AddDownloadFile and Send2WhiteBoard,
        /// touch it inside lock(locker).
        /// </summary>
        private List<String> downLoaedpics = null;
        private readonly Object locker = new Object();
        private List<String> downLoadedPics
        {
            get
            {
                if (downLoaedpics == null)
                {
                    downLoaedpics = new List<String>();
                }

                return downLoaedpics;
            }
        }

        /// <summary>
        /// Returns the saved path, or "" when the url is empty or when any step throws, for example
        /// on a bad URI, a network error or data that is not an image. The extension comes from the
        /// URI's AbsolutePath, which drops the query string, so a path ending in /a.png followed by
        /// a query gives ".png".
        /// </summary>
        private async Task<string> DownloadPhoto(string url)
        {
            // Disposed in finally, which also covers the early return for an empty url.
            WebClient mywebclient = new WebClient();
            try
            {
                log.Debug("Begin DownloadPhoto:" + url);
                if (string.IsNullOrEmpty(url))
                {
                    return "";
                }


                string photoPahtExt = Path.GetExtension(new Uri(url).AbsolutePath);
                string photoPathName = Guid.NewGuid().ToString() + photoPahtExt;
                string photoPath = System.IO.Path.Combine(Constants.TempFolder, photoPathName);
                log.Debug("图片路径：" + photoPath);


                // The bytes are decoded with System.Drawing and saved again rather than written
                // as-is, so a response that is not an image throws and the method returns "".
                using (MemoryStream ms = new MemoryStream(await mywebclient.DownloadDataTaskAsync(url)))
                using (Image image = Image.FromStream(ms))
                {
                    image.Save(photoPath);
                }


                return photoPath;
            }
            catch (Exception ex)
            {
                this.log.Error("DownloadPhoto:" + ex);
                return "";
            }
            finally
            {
                mywebclient.Dispose();
            }
        }

        /// <summary>
        /// Works like PhotoTransportExecuterTwo.IsMateOpened: it starts the app, then checks every
        /// 200 ms for up to 5 seconds whether the window is visible and not minimized.
        /// </summary>
        private async Task<bool> IsMateOpened()
        {
            UtilsTools.StartVelriVan(StartAppType.SelfMirror.ToString("d"), reStart: false);

            //拉起白板，直到白板窗口句柄存在
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            bool rst = false;
            await Task.Run(() =>
            {
                while (true)
                {
                    if (stopwatch.ElapsedMilliseconds > 5 * 1000)
                    {
                        log.Debug("5s打开白板超时...");
                        stopwatch.Stop();
                        rst = false;
                        return;
                    }

                    if (!GlobalProperty.Instance.IsMateMin && GlobalProperty.Instance.IsMateVisible)
                    {
                        log.Debug("Mate is visable...");
                        rst = true;
                        TopmostWbWn();
                        return;
                    }

                    Thread.Sleep(200);
                }
            });

            return rst;
        }

        private void TopmostWbWn()
        {
            Task.Run(() => {
                IntPtr hwnd = NativeMethods.FindWindow(null, "白板");
                if (hwnd == IntPtr.Zero)
                {
                    log.Debug("未找到白板窗口句柄...");
                    return;
                }

                WindowUtil.SetWindowForegroundAndActive(hwnd);

            });
        }

        /// <summary>
        /// Has no login check, and PictureUrls must be non-null. ForAll takes the async lambda as a
        /// void-returning action, so it returns once each lambda reaches its first await. The
        /// downloads, and the batches they trigger, finish later on their own.
        /// </summary>
        private async Task TransportPicsByMq(PhotoMsg msgObj)
        {
            log.Debug("TransportPicsByMq：收到Mq传图数量：" + msgObj.PictureUrls.Count.ToString());
            bool mateOpened = await IsMateOpened();
            msgObj.PictureUrls.AsParallel().ForAll(async p =>
            {
                string photoPath = await DownloadPhoto(p);
                if (string.IsNullOrEmpty(photoPath))
                {
                    log.Debug("DownloadPhoto Failed...");
                    return;
                }

                // A failed window check is only logged, and the downloaded image is still queued.
                if (!mateOpened)
                {
                    log.Debug("Open Mate Failed...");
                }

                AddDownloadFile(photoPath);
                // The call is not awaited, so each image starts its own flush, delayed by 1
                // second. If three paths are added before the first delay ends, that first flush
                // sends all three and the other two find the list empty.
                Send2WhiteBoard();

                return;
            });
        }

        /// <summary>
        /// Moves each received file on a pool thread and queues its path the same way the Mq path
        /// queues downloads. ForAll returns before the moves finish.
        /// </summary>
        private async Task TransportPicsByTcp(AppTransportPicMsgs appTransportPicMsgs)
        {
            log.Debug("TransportPicsByTcp：收到tcp传图数量：" + appTransportPicMsgs.Images.Count.ToString());
            bool mateOpened = await IsMateOpened();

            appTransportPicMsgs.Images.AsParallel().ForAll(async p =>
            {
                string photoPath = await Task.Run(() => CopyTcpFile(p));

                if (!mateOpened)
                {
                    log.Debug("Open Mate Failed...");
                }

                AddDownloadFile(photoPath);
                Send2WhiteBoard();

                return;
            });


        }

        /// <summary>
        /// The lock is needed because the ForAll lambdas call this from several threads and List is
        /// not thread-safe.
        /// </summary>
        private void AddDownloadFile(string photoPath)
        {
            lock (locker)
            {
                downLoadedPics.Add(photoPath);
            }
        }

        /// <summary>
        /// Waits 1 second so more paths can collect. Then, under the lock, it sends the whole list
        /// as one JSON array and clears it, so each path is sent once. An empty list sends nothing.
        /// </summary>
        private async Task Send2WhiteBoard()
        {
            await Task.Delay(1000);
            lock (locker)
            {
                if (downLoadedPics.Count <= 0)
                {
                    return;
                }

                PipeInterfaces.Instances().SendMateActionInfo(JsonConvert.SerializeObject(downLoadedPics), transportType: 2, transportState: 0);
                log.Debug("传图给白板数量：" + downLoadedPics.Count.ToString());
                downLoadedPics.Clear();
            }
        }

        /// <summary>
        /// Builds the source path under Constants.TcpTempFileDirPath from the sender's FileName and
        /// rejects any path that resolves outside that folder. Otherwise it moves the file to
        /// Constants.TempFolder under a GUID name that keeps the extension. Returns "" on rejection
        /// or on any exception.
        /// </summary>
        private string CopyTcpFile(AppTransportPicMsg p)
        {
            try
            {
                string photoPahtExt = Path.GetExtension(p.FileName);
                string photoPathName = Guid.NewGuid().ToString() + photoPahtExt;
                //移动到白板图片展示目录
                string photoPath = System.IO.Path.Combine(Constants.TempFolder, photoPathName);
                // Path.Combine returns FileName unchanged when it is rooted, and ".." parts
                // survive the combine. The IsInsideFolder check catches both, for example
                // "..\x.jpg" resolves to the parent folder and is rejected.
                string oriFilePath = System.IO.Path.Combine(Constants.TcpTempFileDirPath, p.FileName);
                if (!IsInsideFolder(Constants.TcpTempFileDirPath, oriFilePath))
                {
                    this.log.Error("CopyTcpFile:文件不在传输目录内：" + p.FileName);
                    return "";
                }
                FileUtil.MoveFile(oriFilePath, photoPath);
                FileUtil.DeleteFile(oriFilePath);

                return photoPath;
            }
            catch (Exception ex)
            {
                this.log.Error("CopyTcpFile" + ex);
                return "";
            }
        }

        /// <summary>
        /// Resolves both paths with GetFullPath and compares them as a case-insensitive prefix. The
        /// root always ends in exactly one separator, so with a base of C:\t, C:\t\a.jpg passes,
        /// while C:\tx\a.jpg and C:\t itself fail. An empty or null base means the current
        /// directory.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        #region IExecuteTcp 成员

        public event Func<TCPSession, byte[], bool> ExecuteDoneEvent;

        /// <summary>
        /// TransportPicsByTcp is not awaited, so this returns while the window check and the file
        /// moves still run.
        /// </summary>
        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {
            log.Debug("Photo Transport:ExecuteTcp:");

            AppTransportPicMsgs appTransportPicMsgs = JsonConvert.DeserializeObject<AppTransportPicMsgs>(System.Text.Encoding.UTF8.GetString(mainMsg.Body));
            if (appTransportPicMsgs != null)
            {
                TransportPicsByTcp(appTransportPicMsgs);
            }
            if (ExecuteDoneEvent != null)
            {
                log.Debug("有注册完成事件，完成传输...");
            }
        }

        #endregion

        #region IExecuteMq 成员

        public event Action<string> ExecuteMqDoneEvent;

        /// <summary>
        /// Uses the same ClientID filter as the other photo executers: a message with a mismatched
        /// or empty ClientID is dropped.
        /// </summary>
        public void ExecuteMq(string msg)
        {
            log.Debug("Photo Transport:ExecuteMq:");

            PhotoMsg image = JsonConvert.DeserializeObject<PhotoMsg>(msg);
            if (image != null)
            {
                if (!string.IsNullOrEmpty(image.ClientID))
                {
                    if (image.ClientID != MsgInterfaces.ClientId)
                    {
                        this.log.Debug(string.Format("Photo Transport:当前MsgInterfaces.ClientId：{0}和手机发来的clientID：{1}不一致，不处理", MsgInterfaces.ClientId, image.ClientID));
                        return;
                    }
                    TransportPicsByMq(image);
                }
                else
                {
                    this.log.Debug("消息中的data中的ClientID为空，不处理");
                }
            }
        }

        #endregion

        #region IExecute 成员

        public void InitEvent()
        {
        }

        #endregion
    }

    /// <summary>
    /// Answers a file transfer request. It records the request in FileTransportRecorder under its
    /// RequestId, starts a FileTransferServer task that reports a port through ref, and replies
    /// with ResultCode C_0. The reply reuses the incoming mainMsg with only its Body replaced, so
    /// the other header fields are echoed back.
    /// </summary>
    [Class(3001)]
    class FileAddExecuter : LogObject, IExecuteTcp
    {
        #region IExecuteTcp 成员

        public event Func<TCPSession, byte[], bool> ExecuteDoneEvent;

        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {
            try
            {
                string json = System.Text.Encoding.UTF8.GetString(mainMsg.Body);
                Log.Debug("Excute,文件传输请求:" + json);
                FileTransRequest fileTransRequest = JsonConvert.DeserializeObject<FileTransRequest>(json);
                // If a request with the same RequestId was already recorded, the first one is
                // kept.
                FileTransportRecorder.Instance.AddFile(fileTransRequest.RequestId, fileTransRequest);
                int port = 0;

                // port stays 0 unless StartTask sets it, and in that case the reply carries no
                // Port value.
                FileTransferServer.Instance.StartTask(fileTransRequest, ref port);

                //开启完成后通知对方继续传
                if (ExecuteDoneEvent != null)
                {
                    //封装返回消息-文件反馈
                    FileTransResponse msg = new FileTransResponse();
                    msg.RequestId = fileTransRequest.RequestId;
                    msg.ResultCode = ErrorResult.C_0;
                    //支持新版tcp文件传输（开启端口）
                    if (port > 0)
                    {
                        msg.Port = port;
                        Log.Debug("新版Tcp传输 开启成功");
                    }
                    else
                    {
                        Log.Debug("新版Tcp传输 开启失败");
                    }

                    string retData = JsonConvert.SerializeObject(msg);
                    Log.Debug("收到文件传输请求，返回消息:" + retData);

                    mainMsg.Body = System.Text.Encoding.Default.GetBytes(retData);
                    Byte[] buffer = mainMsg.GetMsgStructBytes();

                    // The reply is sent only when a handler is attached to ExecuteDoneEvent.
                    ExecuteDoneEvent(session, buffer);
                }
            }
            catch (Exception ex)
            {
                this.Log.Error("Excute" + ex);

                if (ExecuteDoneEvent != null)
                {
                    FileTransResponse msg = new FileTransResponse();
                    msg.RequestId = mainMsg.RequestID;
                    msg.ResultCode = 1;
                }
            }
        }

        #endregion

        #region IExecute 成员

        public void InitEvent()
        {
        }

        #endregion
    }

    [Class(3004)]
    class FileCancelExecuter : LogObject, IExecuteTcp
    {
        #region IExecuteTcp 成员

        public event Func<TCPSession, byte[], bool> ExecuteDoneEvent;

        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {
            try
            {
                if (this.ExecuteDoneEvent != null)
                {
                }
            }
            catch (Exception ex)
            {
                this.Log.Debug("Excute:" + ex);
            }
        }

        #endregion

        #region IExecute 成员

        public void InitEvent()
        {
        }

        #endregion
    }


    /// <summary>
    /// 文件触发事件监听
    /// </summary>
    [Class(3002)]
    class FileDataExecuter : LogObject, IExecuteTcp
    {

        /// <summary>
        /// Returns a folder for one request, named after its RequestID under
        /// Constants.TcpTempFileDirPath, and creates it along with any missing parents.
        /// </summary>
        private string GetTempFilesDir(long id)
        {
            string tmp = System.IO.Path.Combine(Constants.TcpTempFileDirPath, id.ToString());
            if (!Directory.Exists(tmp))
            {
                Directory.CreateDirectory(tmp);
            }
            return tmp;
        }

        #region IExecuteTcp 成员

        public event Func<TCPSession, byte[], bool> ExecuteDoneEvent;

        /// <summary>
        /// Writes each slice to a file named after its SliceIndex inside the request's folder. For
        /// example, slice 2 of request 7 goes to 7\2.
        /// </summary>
        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {
            try
            {
                string tmpFileDir = GetTempFilesDir(mainMsg.RequestID);
                int fileName = mainMsg.SliceIndex;
                string tmpFilePath = System.IO.Path.Combine(tmpFileDir, fileName.ToString());

                //将文件写到本地
                FileTransferServer.Instance.CancelTask(mainMsg.RequestID);
                using (FileStream fs = new FileStream(tmpFilePath, FileMode.OpenOrCreate))
                {
                    fs.Write(mainMsg.Body, 0, mainMsg.Body.Length);
                }

                // The acknowledgement echoes SliceIndex and SliceCount and reuses mainMsg's header
                // in the same way as FileAddExecuter.
                if (this.ExecuteDoneEvent != null)
                {
                    //收到分片，返回响应
                    FileTransResponse fileTransResponse = new FileTransResponse();
                    fileTransResponse.RequestId = mainMsg.RequestID;
                    fileTransResponse.ResultCode = ErrorResult.C_0;
                    fileTransResponse.SliceIndex = mainMsg.SliceIndex;
                    fileTransResponse.SliceCount = mainMsg.SliceCount;
                    string retData = JsonConvert.SerializeObject(fileTransResponse);
                    Log.Debug("收到分片数据，返回消息：" + retData);

                    //修改消息字段下发
                    mainMsg.Body = System.Text.Encoding.UTF8.GetBytes(retData);
                    Byte[] buffer = mainMsg.GetMsgStructBytes();

                    //返回响应
                    ExecuteDoneEvent(session, buffer);

                    //通知进度
                    TransferFileProgressEventData eventData = new TransferFileProgressEventData(1.0 * mainMsg.SliceIndex / mainMsg.SliceCount, FileTransportRecorder.Instance.GetFileName(mainMsg.RequestID));
                    EventCore.EventBus.Instance.AsycTriggerAction(eventData);
                }
            }
            catch (Exception ex)
            {
                this.Log.Error("Excute:" + ex);
            }
        }

        #endregion

        #region IExecute 成员

        public void InitEvent()
        {
        }

        #endregion
    }

    /// <summary>
    /// Maps each RequestId to its FileTransRequest for the rest of the program. The single instance
    /// and the map are both created lazily on first use.
    /// </summary>
    class FileTransportRecorder
    {
        private static FileTransportRecorder instance;
        private Dictionary<long, FileTransRequest> files;

        public static FileTransportRecorder Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FileTransportRecorder();
                }
                return instance;
            }
        }

        private Dictionary<long, FileTransRequest> Files
        {
            get
            {
                if (files == null)
                {
                    files = new Dictionary<long, FileTransRequest>();
                }
                return files;
            }
        }

        private FileTransportRecorder()
        {
        }

        public void AddFile(long id, FileTransRequest fileTransRequest)
        {
            if (!Files.ContainsKey(id))
            {
                Files.Add(id, fileTransRequest);
            }
        }

        /// <summary>
        /// Removes the entry if it is present, and always calls ClosePop(-1), even when the id is
        /// unknown.
        /// </summary>
        public void DeleteFile(long id)
        {
            if (Files.ContainsKey(id))
            {
                Files.Remove(id);
            }

            UserControls.DownloadStateNotifyControl.Instacne.ClosePop(-1);
        }

        /// <summary>
        /// For an unknown id it returns a new GUID string on every call, so two calls give
        /// different names.
        /// </summary>
        public string GetFileName(long id)
        {
            if (Files.ContainsKey(id))
            {
                return Files[id].FileName;
            }
            else
            {
                return Guid.NewGuid().ToString();
            }
        }
    }

}
