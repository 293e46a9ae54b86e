/*
 * Receives messages from the named pipe and acts on each one by its numeric type. Once Init has
 * run, the pipe calls PipeHandler for each message. PipeHandler removes the FromService flag from
 * the type and hands the JSON payload to a handler. Handlers update shared global state such as
 * the token, user, version, screen size and cached config. They also forward payloads to modules
 * through ModuleMsgTask or EventBus, or close windows and end the process. Work that touches
 * windows is sent to the WPF dispatcher, and config fetches run on background threads started by
 * BasicUtil.SetThreads.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Mate.Windows;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.VelriVan.CommonUtils;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.VelriVan.TaskCenter;
using Com.Zenvelin.VelriVan.WebInteraction;
using Com.Zenvelin.VelriVan.Windows;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using Com.Zenvelin.Extensions;
using EventCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.Cloud.Event;
using static Com.Zenvelin.Cloud.DataLayer;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.Mate.Utils;

namespace Com.Zenvelin.VelriVan.MessageCenter
{
    /// <summary>
    /// Pipe messages are only handled between Init and UnInit. Dispose marks the instance as
    /// disposed and then runs UnInit.
    /// </summary>
    public class PipeMsgTask : ITask, IDisposable
    {
        public bool IsInit => isInit;

        readonly log4net.ILog log;
        /// <summary>
        /// Set by Init and cleared by UnInit, so a second call to either one returns without doing
        /// anything.
        /// </summary>
        bool isInit = false;
        /// <summary>
        /// Only Dispose sets this flag. Inside this class it is read only through IsDispose.
        /// </summary>
        bool isDispose = false;
        public bool IsDispose => isDispose;

        public PipeMsgTask()
        {
            try
            {
                log = log4net.LogManager.GetLogger("PipeMsgRecive");
            }
            catch (Exception e)
            {
                log.Error("", e);
            }
        }

        /// <summary>
        /// If the pipe is already connected, the handler is registered at once and an empty token
        /// is sent. The Connected subscription covers connections that are made later.
        /// </summary>
        public void Init()
        {
            if (isInit)
                return;
            isInit = true;
            if (PipeInterfaces.Instances().IsConnected)
            {
                PipeInterfaces.Instances().Register(PipeHandler);
                PipeInterfaces.Instances().SendToken("");
            }
            // These subscriptions re-register the handler on every reconnect. A disconnect
            // unregisters it and closes the loading window.
            PipeInterfaces.Instances().Connected += PipeConnected;
            PipeInterfaces.Instances().DisConnected += PipeDisConnected;
        }

        /// <summary>
        /// Only the handler is removed here. The Connected and DisConnected subscriptions added by
        /// Init stay in place.
        /// </summary>
        public void UnInit()
        {
            if (!isInit)
                return;
            PipeInterfaces.Instances().UnRegister(PipeHandler);
            isInit = false;
        }

        public void Dispose()
        {
            isDispose = true;
            UnInit();
        }

        /// <summary>
        /// Acts only when the payload has a "Token" key. BaseService and MqHostPort are reset on
        /// every such message, whether or not the token changed. Prefixing "0" makes the port parse
        /// to zero when the value is empty. For example, "8080" becomes "08080" and parses to 8080,
        /// while a missing port gives "00" and parses to 0. A non-numeric port throws a
        /// FormatException that is not caught here.
        /// </summary>
        void GetToken(string msgParams)
        {
            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            if (dic.TryGetValue("Token", out var wparam))
            {
                string token = wparam?.ToString() ?? "";
                Constants.BaseService = (dic.GetValue<string, object>("service")?.ToString() ?? "");
                Constants.MqHostPort = int.Parse("0"+(dic.GetValue<string, object>("port", 0)?.ToString()));
                // An empty token asks for a login over the pipe. This happens only outside screen
                // mode and only when the "Args" start parameter equals StartType.直接.
                if (string.IsNullOrEmpty(token))
                {
                    var startType = (GlobalConfig.GetParams("Args")?.ToString() ?? "");
                    if (GlobalConfig.IsScreen == false)
                    {
                        if (startType == StartType.直接.ToString())
                        {
                            PipeInterfaces.Instances().SendLogin();
                        }
                    }
                }

                // Runs only when the token differs from the stored one, so a repeated push of the
                // same token does nothing. A switch from a real token to an empty one also comes
                // through here and sends the empty value to the modules, the web layer and
                // MsgInterfaces.Pwd. The version check is requested last, after the new token is
                // in place.
                if (GlobalProperty.Instance.Token != token)
                {
                    WebInterfaces.Instances().SetSevice(Constants.BaseUrl);
                    ModuleMsgTask.Instances().SendToken(token);
                    GlobalProperty.Instance.Token = token;
                    WebInterfaces.Instances().SetToken(token);
                    // Token需转给模块
                    MsgInterfaces.Pwd = token;

                    PipeInterfaces.Instances().CheckVersion("");
                }
            }
        }

        /// <summary>
        /// Handles a pushed login user and always returns true. A user with a new Id replaces the
        /// stored user, restarts all tasks through TaskManager.InitTasks, forwards the raw JSON to
        /// the modules and refreshes the main windows. A user with the same Id only refreshes the
        /// stored object and forwards the JSON. In both cases the finally block starts the per-user
        /// config sync.
        /// </summary>
        bool GetUserInfo(string userInfo)
        {
            // If parsing throws or "LoginUser" is missing, the finally block sees this placeholder
            // with Id -1 instead of a deserialized user.
            UserModel userModel = new UserModel { Id = -1, Name = "未登录" };
            try
            {
                var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(userInfo);
                if (dic.TryGetValue("LoginUser", out var loginUser))
                {

                    userModel = JsonConvert.DeserializeObject<UserModel>(loginUser?.ToString() ?? "");
                    if (GlobalProperty.Instance.UserInfo.Id != userModel.Id)
                    {
                        GlobalProperty.Instance.UserInfo = userModel;
                        TaskManager.Instances().InitTasks();
                        ModuleMsgTask.Instances().SendUserToModule(loginUser?.ToString() ?? "");
                    }
                    else
                    {
                        // The pushed JSON creates a new object, so StorageInfo is copied over from
                        // the stored user before that user is replaced.
                        userModel.StorageInfo = GlobalProperty.Instance.UserInfo.StorageInfo;
                        GlobalProperty.Instance.UserInfo = userModel;
                        ModuleMsgTask.Instances().SendUserToModule(loginUser?.ToString() ?? "");
                        // The early return skips the IsCloudEmpty update and the window refresh,
                        // but the finally block still runs and starts the config threads.
                        return true;
                    }
                           

                    Constants.IsCloudEmpty = GlobalProperty.Instance.UserInfo.IsCloudDataEmpty;

                    // Windows can only be touched on the dispatcher thread. BeginInvoke queues the
                    // refresh there and does not wait for it, so every open MainWindow gets
                    // SetMudulesViewIndex.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        foreach (Window w in Application.Current.Windows)
                        {
                            if (w is MainWindow win)
                            {
                                win.SetMudulesViewIndex();
                            }
                        }
                    }));

                }
            }
            catch (Exception e)
            {
                log.Error("GetUserInfo:" + e);
            }
            finally
            {
                // Starts three separate background jobs. Each one fetches the user config from the
                // server on its own: two cache the "gesture" and "oneStroke" flags, and one syncs
                // the one-stroke switch.
                if (!userModel.IsEmpty())
                {
                    // 初始化灰度发布手势配置
                    BasicUtil.SetThreads(InitUserPointConfig, "gesture");
                    BasicUtil.SetThreads(InitUserPointConfig, "oneStroke");
                    BasicUtil.SetThreads(SyncOneStrokeConfig);
                    
                }
            }
            return true;
        }

        /// <summary>
        /// 刷新手势一笔画配置
        /// </summary>
        void SyncOneStrokeConfig()
        {
            try
            {
                var getConfigTask = WebInterfaces.Instances().GetUserConfig();

                getConfigTask.Wait();
                var res = getConfigTask.Result;
                if (res.Success)
                {
                    var configDic = res.Content;
                    if (configDic.ContainsKey("oneStrokeOn"))
                    {
                        log.Debug($"oneStrokeOn:{configDic["oneStrokeOn"]}");
                        if (!(bool)configDic["oneStrokeOn"])
                        {
                            if (GlobalNotifyProperty.IsEnableOneStroke)
                            {
                                WebInterfaces.Instances().SetUserConfig("oneStrokeOn", GlobalNotifyProperty.IsEnableOneStroke).Wait();
                            }
                        }
                        else
                        {
                            GlobalNotifyProperty.IsEnableOneStroke = true;
                        }
                    }
                    else
                    {
                        WebInterfaces.Instances().SetUserConfig("oneStrokeOn", GlobalNotifyProperty.IsEnableOneStroke).Wait();
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("SyncOneStrokeConfig:" + e);
            }
        }

        // 初始化灰度发布手势配置
        void InitUserPointConfig(string pointKey)
        {
            try
            {
                var dicKey = pointKey + GlobalProperty.Instance.UserInfo.Id.ToString();
                if (GlobalConfig.GetParams(dicKey) == null)
                {
                    var getConfigTask = WebInterfaces.Instances().GetUserConfig();
                    getConfigTask.Wait();
                    var res = getConfigTask.Result;
                    if (res.Success)
                    {
                        var configDic = res.Content;
                        if (configDic.ContainsKey(pointKey))
                        {
                            GlobalConfig.SetParams(dicKey, configDic[pointKey]);
                            log.Debug($"{pointKey}:{configDic[pointKey]}");
                        }
                        else
                        {
                            GlobalConfig.SetParams(dicKey, false);
                            WebInterfaces.Instances().SetUserConfig(pointKey, false).Wait();
                        }
                    }
                    else
                    {
                        GlobalConfig.SetParams(dicKey, false);
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("InitUserPointConfig:" + e);
            }
            finally
            {
                // This is in finally, so TouchModule gets the gesture event every time this runs
                // for "gesture". That includes runs where the value was already cached and runs
                // where the fetch threw.
                if (pointKey.Equals("gesture"))
                {
                    // 应用手势开关修改
                    var eventData = new ModuleEventData((long)ModuleID.TouchModule, pointKey);
                    EventBus.GetInstance().AsycTriggerId(eventData);
                }
            }
        }

        /// <summary>
        /// When called off the UI thread, the method queues itself on the dispatcher and returns.
        /// The queued call then closes the window stored under "StartLoading", if one is stored.
        /// </summary>
        void Exit()
        {
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(Exit));
                return;
            }
            if (GlobalConfig.GetParams("StartLoading") is Window win)
            {
                win.Close();
            }
        }

        /// <summary>
        /// Environment.Exit ends the process straight after the log line, without closing any
        /// window first.
        /// </summary>
        void ExitToUpdate()
        {
            log.Info("VelriVan:接收用户主动升级，即将结束");
            Environment.Exit(0);
        }

        void TokenInvalid()
        {
            Logout();
        }

        /// <summary>
        /// HasNewVersion is true whenever "version" is non-empty. The rest runs only in screen
        /// mode: a version that is already recorded returns early. Otherwise the version is stored,
        /// the config is reloaded, and the tip is shown unless the version equals IgnoreVersion.
        /// Example: version "2.1" with IgnoreVersion "2.1" gives NeedShowTip false.
        /// </summary>
        void CheckVersion(string msgParams)
        {
            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            // The result of TryGetValue is not checked. A missing key leaves wparam null, which
            // makes HasNewVersion false.
            dic.TryGetValue("version", out var wparam);
            GlobalProperty.Instance.HasNewVersion = !string.IsNullOrEmpty(wparam?.ToString()??"");
            if (GlobalConfig.IsScreen == true && GlobalProperty.Instance.HasNewVersion)
            {
                string version = wparam?.ToString() ?? "";
                if (GlobalProperty.Instance.NewVersion == version)
                    return;
                GlobalProperty.Instance.NewVersion = wparam?.ToString() ?? "";
                // InitConfig is called before IgnoreVersion is read on the next line.
                GlobalConfig.InitConfig();
                GlobalProperty.Instance.NeedShowTip = GlobalConfig.IgnoreVersion != (wparam?.ToString() ?? "");
                Constants.NewVersion = wparam?.ToString() ?? "";

            }
        }

        /// <summary>
        /// Does nothing if there is no WPF application or no stored main window. A minimized window
        /// is restored before Activate and Show.
        /// </summary>
        void ShowMainWindow()
        {
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Window mainWindow = GlobalProperty.Instance.MainWindow;
                    if (mainWindow == null)
                        return;
                    if (mainWindow.WindowState == WindowState.Minimized)
                    {
                        mainWindow.WindowState = WindowState.Normal;
                    }
                    mainWindow.Activate(); mainWindow.Show();
                }));
            }
        }
        /// <summary>
        /// Moves itself onto the UI thread first, because every later step closes windows. It then
        /// tells the pipe, closes the windows, clears the user, token and Pwd, and sends the user
        /// and then the token to the modules. MsgInterfaces.UnInstances runs last.
        /// </summary>
        void Logout()
        {
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(Logout));
                return;
            }
            // This pipe message is sent before any window is closed.
            PipeInterfaces.Instances().SendWhiteOpenResource(false, 0, false, 0, 0, 1920d, 1080d, false);

            Window main = GlobalProperty.Instance.MainWindow;
            if (main != null)
            {
                main.Close();
            }

            // In screen logout mode the mate window stays open and only its whiteboard is cleared.
            // In every other case it is closed.
            if (GlobalConfig.GetParams("MateWindow") is Window mateWin)
            {
                if (Constants.IsScreenLogoutMode)
                {
                    if (mateWin is ShowWindows shw)
                    {
                        // The canvas is found by the text of its runtime type name and called
                        // through dynamic, so the whiteboard type is never referenced at compile
                        // time. If ClearAllPages has a different signature, a
                        // RuntimeBinderException is thrown at runtime.
                        var borads = shw.GetChildObjects<Canvas>().Where(x => x.GetType().FullName.Contains("WhiteBoardCanvas"));
                        if (borads.Any())
                        {
                            dynamic borad = borads.First();

                            borad.ClearAllPages(true, quitMode: true);

                            var pg = borad.CurPage;
                        }
                    }
                }
                else{

                    mateWin.Close();
                }
            }
            // Outside screen mode, every remaining window except StartLoading is closed.
            if (GlobalConfig.IsScreen == false)
            {
                foreach (Window w in Application.Current.Windows)
                {
                    if (w is StartLoading)
                        continue;
                    w.Close();
                }
            }
            // UserInfo is set to null, which GlobalProperty keeps as the empty user
            // (UserModel.Empty), so modules receive that user before the empty token.
            GlobalProperty.Instance.UserInfo = null;

            GlobalProperty.Instance.Token = "";
            MsgInterfaces.Pwd = "";
            ModuleMsgTask.Instances().SendUserToModule(GlobalProperty.Instance.UserInfo?.ToString() ?? "");

            ModuleMsgTask.Instances().SendToken("");
            // Runs after the modules have already been sent the cleared user and the empty token.
            MsgInterfaces.UnInstances();
        }
        /// <summary>
        /// 用户信息编辑（退出班级、创建班级、加入班级）
        /// </summary>
        /// <param name="msgParams"></param>
        private void EditUserInfo(string msgParams)
        {
            if (GlobalProperty.Instance.UserInfo == null || GlobalProperty.Instance.UserInfo.IsEmpty())
            {
                log.Debug($"EditUserInfo 还未登录，不处理");
                return;
            }
            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            if (!dic.TryGetValue("Action", out var action))
            {
                log.Debug($"EditUserInfo 没找到Action");
                return;
            }
            if (!dic.TryGetValue("Data", out var data))
            {
                log.Debug($"EditUserInfo 没找到data");
                return;
            }
            var act = action.ToString(); SchoolModel schoolModel = null;
            switch (act)
            {
                case "Reply_ExitSchool":
                    // For an exit reply, "Remark" holds the school JSON and "Data" holds the
                    // result. bool.Parse accepts only "True" or "False", in any case, and any
                    // other value throws out of this method.
                    if (!dic.TryGetValue("Remark", out var schoolStr))
                    {
                        log.Debug($"EditUserInfo Reply_ExitSchool 没找到Remark");
                        return;
                    }
                    schoolModel = JsonConvert.DeserializeObject<SchoolModel>(schoolStr.ToString());
                    bool result = bool.Parse(data.ToString());
                    if (result)
                    {
                        // Invoke is synchronous, so the school is already removed when the count
                        // is checked below.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            GlobalProperty.Instance.UserInfo.RemoveSchool(schoolModel.Id);
                        }));
                    }
                    // The open MainWindow is passed only when exactly one school remains after the
                    // removal.
                    if (GlobalProperty.Instance.UserInfo.Schools.Count == 1)
                    {
                        JoinedSchoolWindow.ShowExitResult(result, schoolModel, GetExistWindow<MainWindow>());
                    }
                    else
                    {
                        JoinedSchoolWindow.ShowExitResult(result, schoolModel,null);
                    }
                    break;
                case "AddSchool":
                    // For "AddSchool", "Data" is the school JSON. It is joined on the calling
                    // thread, not on the dispatcher.
                    schoolModel = JsonConvert.DeserializeObject<SchoolModel>(data.ToString());
                    GlobalProperty.Instance.UserInfo.JoinSchool(schoolModel);
                    break;
            }
        }

        /// <summary>
        /// Searches the open windows on the dispatcher and waits for the result. A window matches
        /// only if its runtime type name equals the name of T exactly, so subclasses do not match.
        /// Returns the first match, or null if none is found.
        /// </summary>
        T GetExistWindow<T> () where T:Window
        {
            var win = Application.Current.Dispatcher.Invoke(() =>
            {
                string name = typeof(T).FullName;
                foreach (Window w in Application.Current.Windows)
                {
                    if (w.GetType().FullName == name)
                    {
                        return w;
                    }
                }
                return null;
            });
            if(win!=null)
                return win as T;
            return default(T);
        }
        /// <summary>
        /// This delegate is registered with the pipe and always replies "". Unknown types fall
        /// through the switch and are ignored. Handlers without their own try/catch, such as
        /// GetToken, CheckVersion and OnOpenResource, pass their exceptions on to the pipe caller.
        /// </summary>
        string PipeHandler(object sender, int type, string msgParams)
        {
            // Math.Min keeps Substring within range, so messages shorter than 75 characters are
            // logged in full.
            log.Debug($"Type: {type}, Params:{msgParams.Substring(0,Math.Min(msgParams.Length,75))}");
            // If every FromService bit is set in type, those bits are cleared, so FromService
            // combined with PushToken becomes PushToken. A type without those bits is used as it
            // is.
            PipeMsgType msgType = (PipeMsgType)((type & (int)PipeMsgType.FromService) == (int)PipeMsgType.FromService ? type & ~(int)PipeMsgType.FromService : type);
            switch (msgType)
            {
                case PipeMsgType.Logout:
                    Logout();
                    break;
                case PipeMsgType.PushToken:
                    GetToken(msgParams);
                    break;
                case PipeMsgType.TokenInvalid:
                    TokenInvalid();
                    break;
                case PipeMsgType.Exit:
                    ExitToUpdate();
                    break;
                case PipeMsgType.CheckVersion:
                    CheckVersion(msgParams);
                    break;
                case PipeMsgType.PushLoginUser:
                    GetUserInfo(msgParams);
                    break;
                case PipeMsgType.ShowMainWindow:
                    ShowMainWindow();
                    break;
                // The payload goes to the screen capture module unchanged.
                case PipeMsgType.MSG_PIPE_SHOW_SCREEN_SHOT:
                    {
                        ModuleMsgTask.Instances().SendToModel((long)ModuleID.ScreenCaptureModule, msgParams);
                    }
                    break;
                case PipeMsgType.MSG_PIPE_SEND_PPT_TO_CLOUD:
                    {
                        // Only the "PPTToCloud" value is forwarded. Without that key nothing is
                        // sent.
                        Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);

                        if (dic.TryGetValue("PPTToCloud", out object pptTocould))
                            ModuleMsgTask.Instances().SendToModel((long)ModuleID.PPTModule, pptTocould.ToString());
                    }
                    break;


                case PipeMsgType.MSG_PIPE_GESTURE_CLOUD_REAPTE_WHITEBOARD:
                    {
                        //发布事件，重新打开白板
                        ModuleEventData data = new ModuleEventData((long)ModuleID.CloudModule, "{ Handle:{ value:0},Type:2}");
                        EventBus.GetInstance().AsycTriggerId(data);
                    }
                    break;
                case PipeMsgType.MSG_PIPE_TYPE_USERGUIDE:
                    GlobalProperty.Instance.NeedShowTip = false;
                    break;
                case PipeMsgType.MSG_PIPE_ALIMETER_WHITE_BOARD:
                    OnAlimeterMsgRcv(msgParams);
                    break;
                case PipeMsgType.PrimaryScreen:
                    OnPrimaryScreen(msgParams);
                    break;
                case PipeMsgType.PPTPlyedMuetex:
                    OnPPTMutex(msgParams);
                    break;
                case PipeMsgType.SendAppPhotoDisplayInWb:
                    {
                        log.Debug("AppPhotoDisplayInWb Begin");
                        // This event is addressed by ModuleMsgType, not by a module id.
                        ModuleEventData data = new ModuleEventData(ModuleMsgType.ShowAppPic, msgParams);
                        EventBus.GetInstance().AsycTriggerId(data);
                    }
                    break;
                case PipeMsgType.OpenResource:
                    OnOpenResource(msgParams);
                    break;
                case PipeMsgType.MSG_PIPE_TOKEN_CHECK_FAILED:
                    CloseMateWindow();
                    break;
                case PipeMsgType.ResSetShareToolConfig:
                    SetUserConfig(msgParams);
                    break;

                case PipeMsgType.SendPPTSaveToCloud:
                    OnSendSaveToCloud(msgParams);
                    break;

                case PipeMsgType.WindowMizimized:
                    SetWinMinimized(msgParams);
                    break;
                case PipeMsgType.ExitCloseWindow:
                    SetWhiteBoardWindowClose(msgParams);
                    break;

                case PipeMsgType.SendIsNetError:
                    SetNetError(msgParams);
                    break;
                case PipeMsgType.ONLINE_DOWNLOAD_PROGRESS_NOTICE:
                    OnlineDownloadSendMsg(msgParams);
                    break;
                case PipeMsgType.EditUserInfo:
                    EditUserInfo(msgParams);
                    break;
            }
            return "";
        }

        /// <summary>
        /// On the UI thread, closes the first window whose runtime type name is the ShowWindows
        /// type and then stops looking. Unlike Logout, it does not use the "MateWindow" config
        /// entry.
        /// </summary>
        void CloseMateWindow()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Task.Delay(100);
                foreach (Window w in Application.Current.Windows)
                {
                    if (w.GetType().FullName == "Com.Zenvelin.Mate.Windows.ShowWindows")
                    {
                        w.Close();
                        return;
                    }
                }
            }));
        }

        /// <summary>
        /// 在线推送下载状态推送
        /// </summary>
        /// <param name="msgParams"></param>
        void OnlineDownloadSendMsg(string msgParams)
        {
            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);

            if (   !dic.ContainsKey("OnlineDownloadType") || dic["OnlineDownloadType"] == null
                || !dic.ContainsKey("OnlineDownloadStep") || dic["OnlineDownloadStep"] == null
                || !dic.ContainsKey("ProgressValue") || dic["ProgressValue"] == null
                || !dic.ContainsKey("StepRemark") || dic["StepRemark"] == null
                )
            {
                return;
            }

            Constants.OnlineDownloadTypes downloadType;
            if (!Enum.TryParse<Constants.OnlineDownloadTypes>(dic["OnlineDownloadType"].ToString(), out downloadType))
            {
                return;
            }

            Constants.OnlineDownloadSteps step;
            if (!Enum.TryParse<Constants.OnlineDownloadSteps>(dic["OnlineDownloadStep"].ToString(), out step))
            {
                return;
            }

            double progressValue;
            if (!double.TryParse(dic["ProgressValue"].ToString(), out progressValue))
            {
                return;
            }

            var stepRemark = dic["StepRemark"].ToString();

            // When the 语文 download reports 全部下载完成 and no further download is needed, CefSharp is
            // initialized.
            if (downloadType == Constants.OnlineDownloadTypes.语文 &&
                step == Constants.OnlineDownloadSteps.全部下载完成)
            {
                try
                {
                    if (!Constants.CheckDataIsNeedDownload(downloadType))
                    {
                        CefsharpHelper.InitializeCefSharp();
                    }
                }catch(Exception e)
                {
                    log.Error("OnlineDownloadSendMsg InitializeCefSharp Error: "+e.GetBaseException());
                    // If initialization fails, the message is rebuilt with step 下载失败 and a "type"
                    // key. The other values are kept, and the progress value is reformatted with
                    // ToString.
                    step = Constants.OnlineDownloadSteps.下载失败;
                    msgParams = JsonConvert.SerializeObject(new Dictionary<string, object>() {
                        {
                            "type" ,(int)PipeMsgType.MSG_PIPE_TYPE_ONNLINE_DOWNLOAD}
                           ,{ "OnlineDownloadType",downloadType.ToString() }
                           ,{ "OnlineDownloadStep",step.ToString() }
                           ,{ "ProgressValue",progressValue.ToString() }
                           ,{ "StepRemark",stepRemark}
                    });
                }
            }

            ModuleEventData eventData = new ModuleEventData((long)ModuleID.OnlineDownloadModule, msgParams);
            EventBus.GetInstance().AsycTriggerId(eventData);

        }


        /// <summary>
        /// MSG_PIPE_TYPE_NET_ERROR
        /// </summary>
        /// <param name="msgParams"></param>
        void SetNetError(string msgParams)
        {
            // Acts only when "IsNetError" holds a boxed bool. Json.NET produces that for JSON true
            // or false, so a quoted "true" string is ignored.
            try
            {
                var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                object error = null;
                if (dic.TryGetValue("IsNetError", out error))
                {
                    if (error is bool isError)
                        WebInterfaces.Instances().NetChanged(isError);
                }
            }catch(Exception e)
            {
                log.Error("SetNetError:" + e);
            }
        }
        /// <summary>
        /// "WindowMinimize" holds a date-time string, and messages more than 5 seconds old are
        /// dropped. Example: sent at 10:00:00 and handled at 10:00:07 gives 7 seconds, so nothing
        /// is raised. A future time gives a negative difference and passes. Parse errors are caught
        /// and logged.
        /// </summary>
        void SetWinMinimized(string msgParams)
        {
            try
            {
                var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                object value = null;
                if (dic.TryGetValue("WindowMinimize", out value))
                {
                    DateTime dtm = Convert.ToDateTime(value.ToString());
                    if ((DateTime.Now - dtm).TotalSeconds > 5)
                        return ;

                    ModuleEventData data = new ModuleEventData(ModuleMsgType.WindowMinimize, "mate");
                    EventBus.GetInstance().AsycTriggerId(data);
                }
            }
            catch (Exception e)
            {
                log.Error("MateLanucher SetWinMinimized:" + e);
            }
        }

        /// <summary>
        /// Same 5-second rule as SetWinMinimized, but with a numeric timestamp. The (long) unbox
        /// works because Json.NET stores JSON integers as Int64, while a string value throws and is
        /// logged. After the event and the empty user are sent, a background task waits 100 ms,
        /// closes every window on the UI thread, waits 1 s and exits with code 1. The handler
        /// itself returns at once.
        /// </summary>
        void SetWhiteBoardWindowClose(string msgParams)
        {
           
            try
            {
                var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                object value = null;
                if (dic.TryGetValue("Timestamp", out value))
                {
                    DateTime dtm = BasicUtil.ConvertLongToDateTime((long)value);
                    if ((DateTime.Now - dtm).TotalSeconds > 5)
                        return;
                    ModuleEventData data = new ModuleEventData(ModuleMsgType.WindowClose, "mate");
                    EventBus.GetInstance().AsycTriggerId(data);
                    ModuleMsgTask.Instances().SendUserToModule(UserModel.Empty?.ToString() ?? "");
                    Task.Run(() => 
                    {
                        Thread.Sleep(100);
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            foreach (Window w in Application.Current.Windows)
                            {
                                w.Close();
                            }
                        }));
                        Thread.Sleep(1000);
                        Environment.Exit(1);
                    });
                    
                }
            }
            catch (Exception e)
            {
                log.Error("MateLanucher SetWhiteBoardWindowClose:" + e);
            }
        }

        /// <summary>
        /// Blocks the pipe thread while the cloud is not loaded and a user is logged in. It
        /// re-sends the CloudModule open event every 2 seconds. If the user logs out during the
        /// wait, the loop ends and "fileName" is still forwarded.
        /// </summary>
        void OnSendSaveToCloud(string msgParams)
        {
            while (!CloudIsLoaded &&GlobalProperty.Instance.UserInfo.IsLogin)
            {
                ModuleEventData data = new ModuleEventData((long)ModuleID.CloudModule, "{ Handle:{ value:0},Type:2}");
                EventBus.GetInstance().AsycTriggerId(data);
                Thread.Sleep(2000);
            }
            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            if (dic.TryGetValue("fileName", out var fileName))
                ModuleMsgTask.Instances().SendToModel(20L, fileName.ToString());
        }

        /// <summary>
        /// Writes to the same "oneStroke" plus user Id key that InitUserPointConfig checks, so a
        /// cached value here makes that method skip its server fetch.
        /// </summary>
        void SetUserConfig(string msgParams)
        {
            try
            {
                var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                if (dic.TryGetValue("oneStroke", out var config) && !GlobalProperty.Instance.UserInfo.IsEmpty()) 
                {
                    GlobalConfig.SetParams("oneStroke" + GlobalProperty.Instance.UserInfo.Id.ToString() , config);
                }
            }
            catch (Exception e)
            {
                log.Error("SetUserConfig:" + e);
            }

        }
        /// <summary>
        /// Every field is optional. A missing, empty or unparseable value keeps its default, which
        /// is zero or false. The result is packed into a ParentHandleModel and sent to CloudModule
        /// as JSON.
        /// </summary>
        void OnOpenResource(string msgParams)
        {
            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            object value = null;

            //父窗口句柄
            IntPtr handle = IntPtr.Zero;
            if (dic.TryGetValue("Handle", out value)
                && !string.IsNullOrEmpty(value.ToString()))
            {
                int temp = 0;
                // The handle is parsed as an int, so only values that fit in 32 bits are accepted.
                if (int.TryParse(value.ToString(), out temp))
                {
                    handle = (IntPtr)temp;
                }
            }
            //手写模式
            bool isHandWrite = false;
            if (dic.TryGetValue("HandWriteStatus", out value)
                && !string.IsNullOrEmpty(value.ToString()))
            {
                var status = 0;
                if (int.TryParse(value.ToString(), out status))
                {
                    // Only 1 turns handwriting on. For example, "2" or "0" both give false.
                    isHandWrite = status == 1;
                }
            }
            //打开类型
            int type = 0;
            if (dic.TryGetValue("IsOpen", out value)
                && !string.IsNullOrEmpty(value.ToString()))
            {
                var istype = 0;
                if (int.TryParse(value.ToString(), out istype))
                {
                    type = istype;
                }
            }
            // 左上角X坐标
            double pointX = 0;
            if (dic.TryGetValue("StartPointX", out value)
                && !string.IsNullOrEmpty(value.ToString()))
            {
                var tempX = 0d;
                if (double.TryParse(value.ToString(), out tempX))
                {
                    pointX = tempX;
                }
            }
            // 左上角Y坐标
            double pointY = 0;
            if (dic.TryGetValue("StartPointY", out value)
                && !string.IsNullOrEmpty(value.ToString()))
            {
                var tempY = 0d;
                if (double.TryParse(value.ToString(), out tempY))
                {
                    pointY = tempY;
                }
            }
            //是否PPT主窗口
            bool isPPT = false;
            if (dic.TryGetValue("IsPPT", out value)
                && !string.IsNullOrEmpty(value.ToString()))
            {
                bool temp = false;
                if (bool.TryParse(value.ToString(), out temp))
                {
                    isPPT = temp;
                }
            }
            //父窗口尺寸 宽度
            double parentWidth = 0;
            if (dic.TryGetValue("ParentWidth", out value)
                && !string.IsNullOrEmpty(value.ToString()))
            {
                double temp = 0;
                if (double.TryParse(value.ToString(), out temp))
                {
                    parentWidth = temp;
                }
            }
            //父窗口尺寸 高度
            double parentHeight = 0;
            if (dic.TryGetValue("ParentHeight", out value)
                && !string.IsNullOrEmpty(value.ToString()))
            {
                double temp = 0;
                if (double.TryParse(value.ToString(), out temp))
                {
                    parentHeight = temp;
                }
            }

            //登录时是否直接打开
            bool isLoginOpen = false;
            if (dic.TryGetValue("IsLoginOpen", out value)
                && !string.IsNullOrEmpty(value.ToString()))
            {
                bool temp = false;
                if (bool.TryParse(value.ToString(), out temp))
                {
                    isLoginOpen = temp;
                }
            }
            //父窗口句柄及状态
            var parentInfo = new ParentHandleModel()
            {
                Handle = handle,
                Type = type,
                HandWriteStatus = isHandWrite,
                Point = new Point(pointX, pointY),
                IsPPT = isPPT,
                ParentSize = new Size(parentWidth, parentHeight),
                IsLoginOpen = isLoginOpen
            };
            ModuleEventData data = new ModuleEventData((long)ModuleID.CloudModule, JsonConvert.SerializeObject(parentInfo));
            EventBus.GetInstance().AsycTriggerId(data);
        }
        /// <summary>
        /// Height and width are updated separately. A missing or unparseable value leaves the
        /// previous global value in place.
        /// </summary>
        void OnPrimaryScreen(string msgParams)
        {
            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            object value = null;
            if (dic.TryGetValue("PrimaryScreenHeight", out value)
                && !string.IsNullOrEmpty(value.ToString()))
            {
                double temp = 0;
                if (double.TryParse(value.ToString(), out temp))
                {
                    GlobalNotifyProperty.PrimaryScreenHeight = temp;
                }
            }
            if (dic.TryGetValue("PrimaryScreenWidth", out value)
                && !string.IsNullOrEmpty(value.ToString()))
            {
                double temp = 0;
                if (double.TryParse(value.ToString(), out temp))
                {
                    GlobalNotifyProperty.PrimaryScreenWidth = temp;
                }
            }
        }
        void OnPPTMutex(string msgParams)
        {
            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            object value = null;
            if (dic.TryGetValue("From", out value)
                && !string.IsNullOrEmpty(value.ToString()))
            {
                int temp = -1;
                if(int.TryParse(value.ToString(),out temp))
                {
                    //过滤来自PPT发的消息
                    if (temp == 1)
                    {
                        return;
                    }
                }
                
            }
            // A missing, empty or non-numeric "From", or any value other than 1, closes the stored
            // mate window. The close is run synchronously through Invoke.
            Window win = GlobalConfig.GetParams("MateWindow") as Window;
            if (win != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    win.Close();
                });
            }
        }

        /// <summary>
        /// Only the "AlimeterWhiteBoard" value goes to ConnectModule. Without that key nothing is
        /// sent.
        /// </summary>
        void OnAlimeterMsgRcv(string msgParams)
        {
            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            object value = null;
            if (dic.TryGetValue("AlimeterWhiteBoard", out value))
            {
                ModuleMsgTask.Instances().SendToModel((long)ModuleID.ConnectModule, value.ToString());
            }
        }

        /// <summary>
        /// Unregisters before Exit, so no message is handled while the pipe is down. The next
        /// Connected event registers the handler again.
        /// </summary>
        void PipeDisConnected(object sender, ConnectedEventArgs e)
        {
            log.Debug($"PipeTask:PipeDisConnected:");
            PipeInterfaces.Instances().UnRegister(PipeHandler);
            Exit();
        }

        void PipeConnected(object sender, ConnectedEventArgs e)
        {
            PipeInterfaces.Instances().Register(PipeHandler);
        }
    }
}
