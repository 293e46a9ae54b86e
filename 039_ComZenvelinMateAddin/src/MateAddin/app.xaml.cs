/*
 * Runs the add-in process. At startup it joins a named-pipe link to the login process, then takes
 * in tokens, user data, config changes, download progress, cloud-sync progress and presentation
 * messages, and sends each to the right handler. OnStartup goes in a set order: exception and
 * assembly-resolve hooks first, then the environment (JSON defaults, logging, working directory),
 * then pipe registration and connection, then the data layer, the whiteboard window, a background
 * role lookup, a hang monitor and CefSharp. PipeHandler branches on the message type with the
 * MsgArgId bits removed. Most branches call the singletons DataLayer, PPTMsgDeal (whose DicSyncWin
 * holds the open sync progress windows) or GlobalProperty. When the pipe drops, a background loop
 * waits for the LoginMain process and then starts the pipe again.
 */
using EventCore;
using log4net;
using RG.WPF.Chinese.Model;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using static Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using Com.Zenvelin.MateAddin;
using Com.Zenvelin.MateAddin.Dictionaries;
using Com.Zenvelin.DocumentsShow.Models;
using Com.Zenvelin.DocumentsShow.Interaction.WebInteraction;
using Com.Zenvelin.MateAddin.Models;
using Com.Zenvelin.MateAddin.Utils;
using Com.Zenvelin.MateAddin.Windows;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
namespace MateAddin
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App :ISingleApp, IRestartApp
    {
        /// <summary>
        /// Set to true only as the last step of OnStartup, so it stays false if any startup step
        /// throws.
        /// </summary>
        public bool IsInited { get; set; }
        public Action BeginExit { get; set; }

        /// <summary>
        /// One logger for this class, named after its declaring type.
        /// </summary>
        private readonly ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public int RestartCount { get; set; }
        /// <summary>
        /// Fixed upper bound of 5 that goes with RestartCount through the restart interface.
        /// </summary>
        public int MaxRestartCount { get { return 5; } }
        public bool IsRestart { get; set; }
        /// <summary>
        /// Returns the static SRestartFlag, so callers going through the interface and callers
        /// using the type name read the same value.
        /// </summary>
        public string RestartFlag { get { return SRestartFlag; } }
        public static readonly string SRestartFlag = "6";

        public List<string> Args { get; set; }
        /// <summary>
        /// Every startup step runs inside one try block. The first exception stops the remaining
        /// steps, is logged, and shuts the application down.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                //##初始事件
                InitEvent();
                //##初始环境变量
                InitEnvironment();
                log.Info("......MateAddin Load......");
                // base.OnStartup runs only after the exception hooks and the environment settings
                // are in place.
                base.OnStartup(e);
                //从登录获取Token
                PipeInterfaces.Instances().Register(PipeHandler);
                //与登录连接成功
                PipeInterfaces.Instances().Connected += new EventHandler<ConnectedEventArgs>(Pipe_Connected);
                //与登录断开重连
                PipeInterfaces.Instances().DisConnected += new EventHandler<ConnectedEventArgs>(Pipe_DisConnected);
                //判断是否已经连接，进行重新连接
                if (!PipeInterfaces.Instances().IsConnected)
                    PipeInterfaces.Instances().Start(38406, false);
                //初始化词库
                log.Info("InitJiebaAnalyzer Begin...");
                // Must run before any segmentation so the segmenter finds its dictionary files in
                // the configured folder.
                InitJiebaAnalyzer();
                log.Info("InitJiebaAnalyzer End...");
                HanziManager.IsPPT = true;
                //初始化数据
                DataLayer.Instance.Initial();
                PreWhiteBoardManager.Instance.CreateWhiteboardWin();
                //获取组织架构管理员角色
                Task.Run(() =>
                {
                    // Runs on the thread pool so startup does not wait for the role lookup. Until
                    // the task finishes, PPTWindowRole keeps whatever value it had before.
                    var globalRole = BasicUtil.GetProjectRole();
                    GlobalProperty.Instance.PPTWindowRole = globalRole;
                    log.Info($"GetProjectRole: {(globalRole == null ? "null" : globalRole.ToString())}");
                });
                //全局监控卡死
                BasicUtil.TimedCheckDispatcherHang(Dispatcher);

                //拷贝CefSharp需要的dll
                CefsharpHelper.CopyFileAndInitializeCefSharp();
                // Reached only if every step above finished without throwing.
                IsInited = true;
            }
            catch (Exception ex)
            {
                // GetBaseException logs the innermost cause rather than any wrapping exception.
                log.Error("MateAddin Load Error: " + ex.GetBaseException());
                Current.Shutdown();
            }
        }
        /// <summary>
        /// Reads the first argument as an integer. An empty array or a non-numeric value gives 0,
        /// for example ["3"] gives 3 and ["x"] gives 0.
        /// </summary>
        public void NextRun(string[] args)
        {
            int type = 0;
            if (args.Length > 0)
            {
                int.TryParse(args[0], out type);
            }
            StartWindow(type);
        }

        /// <summary>
        /// 处理传输消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="type"></param>
        /// <param name="msgParams"></param>
        /// <returns></returns>
        private string ServerHandler(object sender, int type, string msgParams)
        {
            //ppt过来的消息
            int msgType = (type & (int)PipeMsgType.MsgArgId) == (int)PipeMsgType.MsgArgId ? type & ~(int)PipeMsgType.MsgArgId : type;
            // If every MsgArgId bit is set in type, those bits are cleared before the compare;
            // otherwise type is compared unchanged. Only the presentation message type is handled
            // here.
            if (msgType == (int)PipeMsgType.ToMateAddinMsgType)
            {
                log.Info("白板插件程序接收到PPT消息: " + msgParams);
                PPTToMateAddinMsgModel pptMateAddinMsgModel = GetPPTModelByMsg(msgParams);
                //处理ppt过来的消息
                PPTMsgDeal.Instance.DealPPTMsg(pptMateAddinMsgModel);
            }
            // The reply string is empty whatever the message type.
            return "";
        }

        /// <summary>
        /// 初始话全局事件
        /// </summary>
        private void InitEvent()
        {
            // Catches exceptions thrown on the UI dispatcher thread.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
            // Receives exceptions from any thread that no other handler caught.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            // Lets CefSharp assemblies load from a location the default probing does not search.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// 默认加载CefSharp需要的dll
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Only requests whose names start with "CefSharp" are redirected. Returning null for
            // the rest leaves their resolution to the runtime's default behaviour.
            if (args.Name.StartsWith("CefSharp"))
            {
                return CefsharpHelper.CefsharpAssemblyResolve(args.Name);
            }
            return null;
        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            LogUtil.Log.Error("App_DispatcherUnhandledException:");
            LogUtil.Log.Error(e.Exception);
            // Marking the exception handled keeps the application running after a UI-thread
            // exception instead of ending it.
            e.Handled = true;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogUtil.Log.Error("CurrentDomain_UnhandledException:");
            // Only logs. This event gives no way to mark the exception handled.
            LogUtil.Log.Error(e.ExceptionObject);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            log.Info("......MateAddin Exit......");
            // The handler is removed before the pipe is stopped, so no message arrives at it
            // during shutdown.
            PipeInterfaces.Instances().UnRegister(PipeHandler);
            PipeInterfaces.Instances().Stop();
            base.OnExit(e);
        }
        /// <summary>
        /// 处理传输消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="type"></param>
        /// <param name="msgParams"></param>
        /// <returns></returns>
        private string PipeHandler(object sender, int type, string msgParams)
        {
            try
            {
                // Same bit handling as in ServerHandler: the MsgArgId bits are cleared only when
                // all of them are set, and the remaining value is cast to PipeMsgType.
                PipeMsgType msgType = (PipeMsgType)((type & (int)PipeMsgType.MsgArgId) == (int)PipeMsgType.MsgArgId ? type & ~(int)PipeMsgType.MsgArgId : type);
                // Types with no case are ignored. An exception in any branch is logged and
                // swallowed, and the reply is always the empty string.
                switch (msgType)
                {
                    case PipeMsgType.PushToken:
                        //login到plugin(登录的用户信息)
                        DataLayer.Instance.GetToken(msgParams);
                        break;
                    case PipeMsgType.Logout:
                        // Sync progress windows are closed before the data layer handles the
                        // logout.
                        CloseSyncWin();
                        DataLayer.Instance.ReceiveLogout();
                        break;
                    case PipeMsgType.TokenInvalid:
                        DataLayer.Instance.TokenInvalid();
                        break;
                    case PipeMsgType.PushLoginUser:
                        DataLayer.Instance.GetUserInfo(msgParams);
                        break;
                    case PipeMsgType.WHITEBOARD_SEND_MSG:
                        DataLayer.Instance.AddImgToWhriteBoard(msgParams);
                        break;
                    case PipeMsgType.ResSetShareToolConfig:
                        DataLayer.Instance.SetUserConfig(msgParams);
                        break;
                    case PipeMsgType.SyncConfig:
                        // Reloads the configuration, then logs what was loaded.
                        GlobalConfig.InitConfig();
                        GlobalConfig.LogConfig();
                        break;
                    case PipeMsgType.OpenResource:
                        DataLayer.Instance.SetWhriteBoardBackground(msgParams);
                        break;
                    case PipeMsgType.SendPPTSaveToCloud:
                        SetSyncFileMsg(msgParams);
                        break;
                    case PipeMsgType.SendIsNetError:
                        SetNetError(msgParams);
                        break;
                    case PipeMsgType.DLPNotifyPPTShareStatus:
                        WhiteboardBackToPPTHelper.Instance.ActiveSlide(msgParams);
                        break;
                    case PipeMsgType.WhiteboardVisible:
                        WhiteboardBackToPPTHelper.Instance.WhiteboardVisibleChanged(msgParams);
                        break;
                    case PipeMsgType.ONLINE_DOWNLOAD_PROGRESS_NOTICE:
                        OnlineDownloadSendMsg(msgParams);
                        break;
                    case PipeMsgType.PPTSaveShareErrorExit:
                        //教学次数错误，退出
                        Environment.Exit(0);
                        break;
                    case PipeMsgType.ToMateAddinMsgType:
                        log.Info("白板插件程序接收到PPT消息: " + msgParams);
                        PPTToMateAddinMsgModel pptMateAddinMsgModel = GetPPTModelByMsg(msgParams);
                        //处理ppt过来的消息
                        PPTMsgDeal.Instance.DealPPTMsg(pptMateAddinMsgModel);
                        break;
                }
            }
            catch (Exception ex)
            {
                log.Error($"MateAddin PipeHandler Error: {ex.GetBaseException().ToString()}");
            }
            return "";
        }

        /// <summary>
        /// The payload must hold non-null OnlineDownloadType, OnlineDownloadStep, ProgressValue and
        /// StepRemark values that parse to the two enums and a double. If any check fails, the
        /// message is dropped silently. Otherwise it is published on the event bus, either
        /// unchanged or rewritten.
        /// </summary>
        private void OnlineDownloadSendMsg(string msgParams)
        {
            //特殊处理cefsharp 下载解压, 要通知其他功能停止和清界面, 发送消息
            var dicMsg = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            if (!dicMsg.ContainsKey("OnlineDownloadType") || dicMsg["OnlineDownloadType"] == null || !dicMsg.ContainsKey("OnlineDownloadStep") || dicMsg["OnlineDownloadStep"] == null || !dicMsg.ContainsKey("ProgressValue") || dicMsg["ProgressValue"] == null || !dicMsg.ContainsKey("StepRemark") || dicMsg["StepRemark"] == null)
            {
                return;
            }
            Constants.OnlineDownloadTypes enumOnlineDownloadType;
            if (!Enum.TryParse(dicMsg["OnlineDownloadType"].ToString(), out enumOnlineDownloadType))
            {
                return;
            }
            Constants.OnlineDownloadSteps enumOnlineDownloadSteps;
            if (!Enum.TryParse(dicMsg["OnlineDownloadStep"].ToString(), out enumOnlineDownloadSteps))
            {
                return;
            }
            double progressValue;
            if (!double.TryParse(dicMsg["ProgressValue"].ToString(), out progressValue))
            {
                return;
            }
            string stepRemark = dicMsg["StepRemark"].ToString();
            // Only the Run step of a CefSharp download does work here. CefSharp is initialized
            // when CheckDataIsNeedDownload reports that nothing more needs downloading.
            if (enumOnlineDownloadType == Constants.OnlineDownloadTypes.CefSharp && enumOnlineDownloadSteps == Constants.OnlineDownloadSteps.Run)
            {
                try
                {
                    if (!Constants.CheckDataIsNeedDownload(enumOnlineDownloadType))
                    {
                        CefsharpHelper.InitializeCefSharp();
                    }
                }
                catch (Exception ex1)
                {
                    log.Error("OnlineDownloadSendMsg InitializeCefSharp Error: " + ex1.GetBaseException().ToString());
                    // If initialization fails, the published message is rebuilt with the same
                    // type, progress and remark, and only the step changed to Fail, so listeners
                    // see a failure rather than Run.
                    enumOnlineDownloadSteps = Constants.OnlineDownloadSteps.Fail;
                    msgParams = JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "type", PipeMsgType.OnlineDownloadStep},
                        { "OnlineDownloadType", enumOnlineDownloadType.ToString() },
                        { "OnlineDownloadStep", enumOnlineDownloadSteps.ToString() },
                        { "ProgressValue", progressValue.ToString() },
                        { "StepRemark", stepRemark }
                    });
                }
            }

            // Publishes either the original payload or the rewritten one under the AppInitAll
            // event id, without waiting for the listeners.
            ModuleEventData md = new ModuleEventData((long)EventTypeEnum.AppInitAll, msgParams);
            EventBus.GetInstance().AsycTriggerId(md);
        }
        /// <summary>
        /// 设置网络断开或连接的提示
        /// </summary>
        /// <param name="msgParams"></param>
        private void SetNetError(string msgParams)
        {
            try
            {
                Dictionary<string, object> dicParams = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                object isNetError = null;
                // Does nothing when the IsNetError key is missing.
                if (!dicParams.TryGetValue(PipeParamKey.IsNetError.ToString(), out isNetError))
                    return;
                // Only a boxed bool is passed on. Json.NET reads JSON true or false into a bool
                // here, but a quoted "true" stays a string and is ignored.
                if (isNetError is bool)
                {
                    bool isConn = (bool)isNetError;
                    MateWebInterfaces.Main.NetChanged(isConn);
                }
            }
            catch (Exception ex)
            {
                log.Error("SetNetError:" + ex);
            }
        }

        /// <summary>
        /// 关闭同步窗口
        /// </summary>
        private void CloseSyncWin()
        {
            // Runs on the UI dispatcher because the progress windows belong to the UI thread.
            Current.Dispatcher.Invoke(() =>
            {
                // Loops over a copy of DicSyncWin, so the loop does not enumerate the dictionary
                // while each window is closed. The dictionary is cleared afterwards.
                List<KeyValuePair<string, SyncFileProgressWin>> list = new List<KeyValuePair<string, SyncFileProgressWin>>(PPTMsgDeal.Instance.DicSyncWin);
                list.ForEach(f => { f.Value.Btn_Close(null, null); });
                list.Clear();
                PPTMsgDeal.Instance.DicSyncWin.Clear();
            });
        }

        /// <summary>
        /// 设置同步文件消息
        /// </summary>
        /// <param name="msgParams"></param>
        private void SetSyncFileMsg(string msgParams)
        {
            // The outer JSON holds, under the fileName key, a second JSON string that is parsed
            // into PPTSaveToCloudModel.
            Dictionary<string, object> dicParams = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            object pptSaveToCloudModel = null;
            if (dicParams.TryGetValue(PipeParamKey.fileName.ToString(), out pptSaveToCloudModel))
            {
                var model = JsonConvert.DeserializeObject<PPTSaveToCloudModel>(pptSaveToCloudModel.ToString());
                // A SendSource of 0 stops processing. The message this method sends itself after a
                // finished sync uses SendSource 0.
                if (model == null || model.SendSource == 0)
                {
                    return;
                }
                if (model.Uuid == null)
                {
                    log.Debug("model.Uuid Is NULL: " + model.FilePath);
                }
                SyncFileProgressWin progressWin = null;
                // Looks up the progress window opened for this Uuid. When none is found the method
                // carries on with null, and each case below checks for it.
                PPTMsgDeal.Instance.DicSyncWin.TryGetValue(model.Uuid, out progressWin);
                if (progressWin == null)
                {
                    log.Debug("ProgressWin Is NULL: " + model.FilePath + ", " + model.Uuid);
                }
                switch (model.SetType)
                {
                    case MsgType.SaveAsName:
                        if (progressWin != null)
                        {
                            log.Debug("设置另存为后的路径");
                            // Only records the path the file was saved as. Nothing is shown to the
                            // user.
                            progressWin.SaveFilePath = model.FilePath;
                        }
                        break;
                    case MsgType.SyncCloud:
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            if (progressWin != null)
                            {
                                // Progress arrives as a fraction and is shown as a whole
                                // percentage, for example 0.456 × 100 = 45.6, truncated to 45.
                                // Both the local and the cloud bars get the same value.
                                progressWin.filePro.Value = Math.Truncate(model.DProgress * 100);
                                progressWin.fileCloudPro.Value = Math.Truncate(model.DProgress * 100);
                                // A value of 1 or more counts as finished.
                                if (model.DProgress >= 1)
                                {
                                    //自动保存模式下，本地恢复，并不是用户点击发送到云端的，不触发“我的资源”刷新
                                    if (!progressWin.model.IsCloudFile)
                                    {
                                        log.Debug("同步成功，开启我的资源文件检测: " + model.FilePath + ", " + model.Uuid);
                                        var pptSaveToCloudMsg = JsonConvert.SerializeObject(new PPTSaveToCloudModel()
                                        {
                                            Uuid = model.Uuid,
                                            FilePath = model.FilePath,
                                            SetType = MsgType.SetCloudMyResUploading,
                                            DProgress = 0,
                                            SendSource = 0
                                        });
                                        PipeInterfaces.Instances().SendPPTSaveToCloud(pptSaveToCloudMsg);
                                    }
                                    // Switches both the local and the cloud panels from uploading
                                    // to success.
                                    progressWin.DpUploading.Visibility = Visibility.Collapsed;
                                    progressWin.DpSuccessUpload.Visibility = Visibility.Visible;
                                    progressWin.DpCloudUploading.Visibility = Visibility.Collapsed;
                                    progressWin.DpCloudSuccessUpload.Visibility = Visibility.Visible;

                                    //成功后，隔1s后， 自动关闭窗体
                                    Task.Delay(1000).ContinueWith((t) =>
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            progressWin.Close();
                                        });
                                        log.Debug("同步成功，关闭同步窗体: " + model.FilePath + ", " + model.Uuid);
                                    });
                                }
                            }
                        }));
                        break;
                    case MsgType.CloseSyncCloudProgress:
                        if (progressWin != null)
                        {
                            // Closes the window on the UI thread when this message arrives,
                            // without checking progress.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                progressWin.Close();
                            }));
                        }
                        break;
                    case MsgType.SyncCloudError:
                        if (progressWin != null)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                // When IsScreen is true, the error shows only the not-enough-space
                                // panel. DoEvents makes that panel render before the window closes
                                // itself three seconds later.
                                if (GlobalConfig.IsScreen == true)
                                {
                                    progressWin.syncErrorBd.Visibility = Visibility.Collapsed;
                                    progressWin.localBd.Visibility = Visibility.Collapsed;
                                    progressWin.cloudBd.Visibility = Visibility.Collapsed;
                                    progressWin.UserSpaceNoEnoughBd.Visibility = Visibility.Visible;
                                    DispatcherHelper.DoEvents();
                                    Task.Delay(3000).ContinueWith((t) =>
                                    {
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            progressWin.Btn_Close(null, null);
                                        });
                                    });
                                }
                                else
                                {
                                    // Looks up the presentation details for this window's key, so
                                    // the banner can be placed above that presentation.
                                    var pptInfo = PPTMsgDeal.Instance.GetPPTVariableInfo(progressWin.key);
                                    // This code already runs on the UI thread, so this Invoke runs
                                    // right away, before the visibility settings below.
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        log.Debug("显示扩容或去删除操作: " + model.FilePath + ", " + model.Uuid);
                                        GlobalProperty.Instance.BannerWin.ShowInTaskbar = false;
                                        GlobalProperty.Instance.BannerWin.Show();
                                        var bannerHwnd = new WindowInteropHelper(GlobalProperty.Instance.BannerWin).Handle;
                                        Action callBack = () =>
                                        {
                                            log.Debug("关闭扩容窗口: " + model.FilePath + ", " + model.Uuid);
                                            // The callback given to SetWindowAboveInPPT sets
                                            // BannerWin to null, so later readers must handle
                                            // null.
                                            GlobalProperty.Instance.BannerWin = null;
                                        };
                                        //窗口置顶
                                        UtilTools.SetWindowAboveInPPT(pptInfo.PPTMateKey, bannerHwnd, pptInfo.PresentationHandle, callBack);
                                    }));
                                    // IsUpCloud selects which of the two message and button pairs
                                    // on the banner is visible.
                                    if (!GlobalProperty.Instance.UserInfo.IsUpCloud)
                                    {
                                        //扩容
                                        GlobalProperty.Instance.BannerWin.lb_msg.Visibility = Visibility.Visible;
                                        GlobalProperty.Instance.BannerWin.lb_msg2.Visibility = Visibility.Collapsed;
                                        GlobalProperty.Instance.BannerWin.btn_GoToDelete.Visibility = Visibility.Collapsed;
                                        GlobalProperty.Instance.BannerWin.btn_OK.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        //删除
                                        GlobalProperty.Instance.BannerWin.lb_msg.Visibility = Visibility.Collapsed;
                                        GlobalProperty.Instance.BannerWin.lb_msg2.Visibility = Visibility.Visible;
                                        GlobalProperty.Instance.BannerWin.btn_GoToDelete.Visibility = Visibility.Visible;
                                        GlobalProperty.Instance.BannerWin.btn_OK.Visibility = Visibility.Collapsed;
                                    }
                                    // The progress window is closed once the banner is set up.
                                    progressWin.Btn_Close(null, null);
                                }
                            }));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// 根据Msg获取MsgModel
        /// </summary>
        /// <param name="msgParams"></param>
        /// <returns></returns>
        private PPTToMateAddinMsgModel GetPPTModelByMsg(String msgParams)
        {
            // Null or empty input returns null without trying to parse.
            if (string.IsNullOrEmpty(msgParams))
            {
                return null;
            }
            try
            {
                Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                if (dic.ContainsKey("PPTMateAddinMsgType") && dic["PPTMateAddinMsgType"] != null)
                {
                    // The model sits as a nested JSON value under PPTMateAddinMsgType and is
                    // parsed a second time. A missing key, a null value or a parse error gives
                    // null, and that null is what DealPPTMsg receives.
                    return JsonConvert.DeserializeObject<PPTToMateAddinMsgModel>(dic["PPTMateAddinMsgType"].ToString());
                }
            }
            catch (Exception ex)
            {
                log.Error("MateAddin GetPPTModelByMsg Error: " + ex.GetBaseException().ToString());
            }
            return null;
        }

        /// <summary>
        /// 初始化环境变量
        /// </summary>
        private void InitEnvironment()
        {
            // Runs before logging is set up, so failures in these first steps surface only through
            // the catch in OnStartup.
            Constants.IsPPT = true;
            //设置高分屏
            NativeMethods.SetAlignment(false);
            //取得原始DPI
            ScreenUtil.BaseSize = new System.Drawing.Size(1920, 1080);
            bool doNotScaleForDpiChanges;
            // If the switch is not defined, TryGetSwitch leaves the value false.
            AppContext.TryGetSwitch("Switch.System.Windows.DoNotScaleForDpiChanges", out doNotScaleForDpiChanges);
            ScreenUtil.DoNotScaleForDpiChanges = doNotScaleForDpiChanges;
            JsonSerializerSettings setting = new JsonSerializerSettings();
            // The lambda returns the same settings object on every call. Every JsonConvert call
            // without its own settings therefore leaves out null properties when serializing,
            // skips reference loops, and writes dates in the format set below.
            JsonConvert.DefaultSettings = () =>
            {
                //Json序列化与反序列化默认设置
                setting.DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat;
                setting.DateFormatString = "yyyy-MM-dd HH:mm:ss";
                // For example, a PPTSaveToCloudModel with a null Uuid is serialized without any
                // Uuid property.
                setting.NullValueHandling = NullValueHandling.Ignore;
                setting.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                return setting;
            };
            //设置log4net配置文件
            InitLog();
            //检查是否插入手写板
            HasValidTabletDevice();
            //设置应用程序当前工作目录
            Environment.CurrentDirectory = Constants.LocalFolder;
        }

        private void InitLog()
        {
            string config = Constants.LocalFolder + @"\config\log4net.config";
            // Set before UpdateLogFolder runs, so anything it resolves against the working
            // directory uses LocalFolder.
            Environment.CurrentDirectory = Constants.LocalFolder;
            LogUtil.UpdateLogFolder(config, Constants.BaseFolder, "MateAddin", true, true);
        }
        private void InitJiebaAnalyzer()
        {
            try
            {
                // The dictionaries are read from LocalFolder\Resources.
                var dictpath = Path.Combine(Constants.LocalFolder, "Resources");
                JiebaNet.Segmenter.ConfigManager.ConfigFileBaseDir = dictpath;
            }
            catch (Exception ex)
            {
                // A failure is logged and not rethrown, so startup continues without a configured
                // dictionary folder.
                log.Error("初始化jieba分词数据库失败！", ex);
            }
        }
        /// <summary>
        /// 告诉login白板已连接
        /// </summary>
        /// <param name="pipeConnected"></param>
        private void SendMateMsgToLogin(bool pipeConnected)
        {
            // The payload carries the message type and the connection flag under
            // MateAddinToLoginMsg. Pipe_Connected always passes true.
            string msgParams = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "type", PipeMsgType.MATE_MSG_MATE_ADDIN_MSG},
                { "MateAddinToLoginMsg", pipeConnected }
            });
            PipeInterfaces.Instances().SendMsg(msgParams);
        }

        /// <summary>
        /// Each disconnect starts its own background task. The task checks every second, with no
        /// time limit, until a LoginMain process appears, and then starts the pipe again.
        /// </summary>
        private void Pipe_DisConnected(object sender, ConnectedEventArgs e)
        {
            log.Debug("Pipe_DisConnected:");
            //从新连接...
            Task.Run(() =>
            {
                //等待LoginMain启动..
                do
                {
                    System.Threading.Thread.Sleep(1000);
                }
                while (BasicUtil.RunningInstance("LoginMain") == null);
                LogUtil.Log.Debug("找到LoginMain进程了,开始管道重连..;");
                PipeInterfaces.Instances().Start(38406, false);
            });
        }

        private void Pipe_Connected(object sender, ConnectedEventArgs e)
        {
            // Whatever IsConnected says in the event, the login process is told that the
            // connection is up.
            log.Debug($"Pipe_Connected:{e.IsConnected}");
            //管道连接上就发送消息告知login
            SendMateMsgToLogin(true);
        }

        public void StartWindow(int windowType)
        {
        }

        /// <summary>
        /// 检查是否已经插入了手写板
        /// </summary>
        private void HasValidTabletDevice()
        {
            // A restart happens only when tablet registration has not succeeded and IsScreen is
            // exactly true. The instance is passed as the restart target so the restart logic can
            // use the restart members above.
            if (DeviceUtil.HasSuccessRegisterTableDevice() == false && GlobalConfig.IsScreen == true)
            {
                Com.Zenvelin.MateAddin.StartUp.Restart(this);
            }
        }
    }
}
