/*
 * Relays messages between a PowerPoint add-in and another process over a named pipe, and applies
 * the messages it receives. A lazily created singleton registers PipeHandler with PipeInterfaces
 * in its constructor. PipeHandler strips the Encode flag from each message type and routes the
 * JSON payload to a Process/Set/Get handler. Those handlers update shared user state in
 * GlobalProperty.Instance and GlobalConfig, drive the OfficApplication wrapper for paging,
 * playback and saving, and refresh the ribbon's login controls. Connection events resend startup
 * information on connect and restart the pipe on disconnect, while an ini-backed dictionary
 * supplies key/value settings.
 */
using Com.Zenvelin;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.DataModel.NetMsgModel;
using static Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.Utils;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json;
using SollaRo;
using SollaRo.Applications;
using SollaRo.Dictionaries;
using SollaRo.Properties;
using SollaRo.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace SollaRo
{
    /// <summary>
    /// Singleton that owns the pipe handler, the ini settings and the login-state refresh; it
    /// extends LogObject for its Log member.
    /// </summary>
    public class DataLayer: LogObject
    {
        private OfficeApplication application;
		/// <summary>
		/// Last PPT message decoded by ProcessPPTMsg; the delegates it queues read this shared
		/// field when they run, not a copy taken when the message arrived.
		/// </summary>
		public Info4Pipe CurPPTMsg;

		/// <summary>
		///     单例对象
		/// </summary>
		private static DataLayer instance;

		/// <summary>
		///     配置信息
		/// </summary>
		private Dictionary<string, string> configs;

		/// <summary>
		///     是否已经初始化
		/// </summary>
		private bool isInited;
		/// <summary>
		/// The first access runs the private constructor, so pipe registration, config loading and
		/// the login-window request all happen on that first read.
		/// </summary>
		public static DataLayer Instance
		{
			get
			{
				if (instance == null)
					instance = new DataLayer();
				return instance;
			}
		}
		/// <summary>
		/// Must be assigned before any pipe message or connection event arrives, because nearly
		/// every handler dereferences it.
		/// </summary>
		public OfficeApplication OfficApplication
		{
			get
			{
				return application;
			}
			set
			{
				application = value;
			}
		}

		/// <summary>
		/// Derived on every read from the shared user record; there is no separate flag, so
		/// clearing UserInfo to UserModel.Empty is what logs the user out.
		/// </summary>
		public bool IsLogin
		{
			get
			{
				return (!GlobalProperty.Instance.UserInfo.IsEmpty());
			}
		}

		/// <summary>
		/// Created as the last step of the constructor, so it stays null if any earlier step
		/// throws.
		/// </summary>
		public Dictionary<string, bool> Panles { get; set; }

		/// <summary>
		///     构造函数
		/// </summary>
		private DataLayer()
		{
			// Every failure is caught and only logged, so the singleton can exist with only part
			// of its setup done, for example without configs loaded.
			try
			{
                //设置WEB请求时的安全性，否则因为VSTO安全策略导致WEB请求出错
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                //设置WEB请求证书有效性验证器，否则因为VSTO安全策略导致WEB请求出错
                ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(RemoteCertificateValidate);

                //注册程序的名称管道服务
                PipeInterfaces.Instances().Register(PipeHandler);
                // Connect and disconnect handlers are wired once here; the instance lives for the
                // process, so they are not detached.
                PipeInterfaces.Instances().Connected += PipeConnected;
                PipeInterfaces.Instances().DisConnected += PipeDisConnected;

                //初始化配置文件夹与文件
                InitConfigFiles();

                //初始化LoginClient
                LoginAppTask.GetLoginTaskInt().Init();

                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Restart();

                // With no signed-in user at startup, the other pipe endpoint is asked to show its
                // login window.
                if (GlobalProperty.Instance.UserInfo.IsEmpty())
                {
                    PipeInterfaces.Instances().SendIsPPTOpenLoginWindow(true);
                }
                Panles = new Dictionary<string, bool>();
            }
			catch (Exception e)
			{
				Log.Error("DataLayer:" + e);
			}
		}
		/// <summary>
		///     程序的名称管道客户端初始化
		/// </summary>
		public void Init()
		{
            // isInited makes repeated calls do nothing; the pipe work already happened in the
            // constructor, so this only logs on the first call.
            if (!isInited)
            {
                Log.Debug("Datalayer Init:");
                isInited = true;
            }
        }

        private void PipeDisConnected(object sender, ConnectedEventArgs e)
        {
            LogUtil.Log.Debug("loginMain管道断开了，准备重连...");
            // The restart is handed to BasicUtil.SetThreads instead of being run inline in the
            // disconnect callback, and it is skipped once the add-in is being disposed.
            BasicUtil.SetThreads(() =>
            {
                if (OfficApplication.IsDisposePPTAddIn)
                {
                    Log.Debug("OfficApplication.IsDisposePPTAddIn is true");
                    return;
                }
                LogUtil.Log.Debug("开始管道重连..;");
                // Uses the same port and flag as StartService, so a reconnect reopens the same
                // endpoint.
                PipeInterfaces.Instances().Start(38406, false);
            });
        }

        private void MateAddinPipeClient_Connected(object sender, ConnectedEventArgs e)
        {
            // Only logs whether the event reports a connected state.
            LogUtil.Log.Debug($"MateAddinPipeClient_Connected:{e.IsConnected.ToString()}");
        }
        /// <summary>
        ///     程序的名称管道客户端释放
        /// </summary>
        public void UnInit()
        {
            // Releases the pipe singleton, the counterpart of the Instances() calls made in the
            // constructor.
            PipeInterfaces.UnInstances();
        }

        /// <summary>
        ///     根据key获取配置
        /// </summary>
        /// <param name="key">配置key</param>
        /// <returns>配置值，找不到时返回“”</returns>
        public string GetConfig(string key)
        {
            string v;
            // Missing keys yield an empty string, so callers cannot tell an absent key from one
            // stored as empty.
            if (configs.TryGetValue(key, out v))
                return v;
            return "";
        }

        /// <summary>
        ///     匹配key修改对应的值
        /// </summary>
        /// <param name="key">配置key</param>
        /// <param name="value">配置值</param>
        /// <returns>是否成功</returns>
        public bool SetConfig(string key, string value)
        {
            try
            {
                // The file is read again before writing, so values changed on disk since startup
                // are kept; if it does not exist, the in-memory dictionary is written out instead.
                string filePath = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
                if (File.Exists(filePath))
                    configs = FileUtil.GetConfigIni(filePath);
                // The indexer adds or overwrites, so duplicate keys are impossible and the last
                // write wins.
                configs[key] = value;
                FileUtil.WriteIni(configs, filePath);
            }
            catch (Exception ex)
            {
                LogUtil.WriteLog("SetConfig", ex);
                return false;
            }

            // True only when the reload, the update and the write all finished without throwing.
            return true;
        }

        /// <summary>
        ///     初始化配置文件
        /// </summary>
        private void InitConfigFiles()
        {
            string filePath = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
            try
            {
                // A missing file is not an error: the settings simply start empty.
                if (File.Exists(filePath))
                {
                    configs = FileUtil.GetConfigIni(filePath);
                }
                else
                    configs = new Dictionary<string, string>();
            }
            catch (ArgumentException)
            {
                // An ArgumentException is swallowed without logging, while every other exception
                // is logged; in both cases configs ends up as an empty dictionary, never null.
                configs = new Dictionary<string, string>();
            }
            catch (Exception ex)
            {
                configs = new Dictionary<string, string>();
                LogUtil.WriteLog("InitConfigFiles Init", ex);
            }
        }

        private void StartService()
        {
            Log.Info("StartService:");
            // Opens the pipe on the same fixed port that PipeDisConnected reconnects to.
            PipeInterfaces.Instances().Start(38406, false);
        }

        private string GetLoginExePath()
        {
            return Path.Combine(PPTConstants.LocalFolder, "LoginMain.exe");
        }


		/// <summary>
		/// Handles page, playback and activation commands that arrive under the "PPT" key. Each
		/// command is queued through UtilTools.DispatcherInvoke instead of calling the application
		/// wrapper on the pipe thread. A payload without that key is ignored, and parse errors are
		/// logged.
		/// </summary>
		private void ProcessPPTMsg(string msgParams)
		{
			Log.Debug("ProcessPPTMsg:" + msgParams);
			try
			{
				//处理确认、校验、通知类信息
				var msgObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
				object data = null;
				if (msgObj.TryGetValue("PPT", out data))
				{
                    
                    // The inner object is serialized back to text by ToString and parsed a second
                    // time into the typed message.
                    CurPPTMsg = JsonConvert.DeserializeObject<Info4Pipe>(data.ToString());
                    switch (CurPPTMsg.InfoActionType)
                    {
                        // Paged (moved to the next or last page) is deliberately not acted on.
                        case PPTActionType.Paged:
                            //不处理（点击下一页 或末页）
                            break;
                        case PPTActionType.Page:
                            UtilTools.DispatcherInvoke(() =>
                            {
                                // The incoming index is reduced by one before paging, so a message
                                // with CurPageIndex 3 calls GotoPage(2).
                                OfficApplication.GotoPage(CurPPTMsg.CurPageIndex - 1);
                            });
                            break;
                        case PPTActionType.Play:
                            UtilTools.DispatcherInvoke(() =>
                            {                              
                                // The presentation's own window is minimized before playback
                                // starts; when no handle is found (IntPtr.Zero), playback starts
                                // without minimizing.
                                var wnd = OfficApplication.GetPPTFileWnHwnd(OfficApplication.ActivedWindowHandle);
                                //播放之前先最小化主窗体
                                if (wnd != IntPtr.Zero)
                                {
                                    NativeMethods.ShowWindow(wnd, NativeMethods.WindowState.SW_MINIMIZE);
                                }
                                OfficApplication.StartPlay(CurPPTMsg.FullName);
                            });
                            break;
                        case PPTActionType.StopPlay:
                            UtilTools.DispatcherInvoke(() =>
                            {
                                OfficApplication.StopPlay(CurPPTMsg.FullName, true, false);
                            });
                            break;
                        case PPTActionType.Next:
                            UtilTools.DispatcherInvoke(() =>
                            {
                                OfficApplication.Next();
                            });
                            break;
                        case PPTActionType.Previous:
                            UtilTools.DispatcherInvoke(() =>
                            {
                                OfficApplication.Pre();
                            });
                            break;
                        case PPTActionType.RequestInfo:
                            //远程控制端请求文件信息
                            UtilTools.DispatcherInvoke(() =>
                            {
                                // Answers a remote request for file information by sending the
                                // current presentation's basic info.
                                OfficApplication.ReplyBasicInfo();
                            });
                            break;
                        case PPTActionType.Active:
                            UtilTools.DispatcherInvoke(() =>
                            {
                                OfficApplication.ActivePPT(CurPPTMsg.FullName);
                            });
                            break;
                    }
                }
            }
            catch (Exception e)
			{
				Log.Error("ProcessPPTMsg:" + e);
			}
		}
        private void ProcessPPTDownloadFileMsg(string msgParams)
        {
            try
            {
                var msgObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                object data = null;
                // The three keys are tried in order and the first one present supplies the
                // payload; all three carry the same PPTDownloadFileMsg shape.
                if (msgObj.TryGetValue(PipeMsgType.PPTDownloadFile.ToString(), out data) || msgObj.TryGetValue(PipeMsgType.CloudDownload.ToString(), out data)
                    || msgObj.TryGetValue(PipeMsgType.PPTSYNC.ToString(), out data))
                {
                    var msg = JsonConvert.DeserializeObject<PPTDownloadFileMsg>(data.ToString());
                    UtilTools.DispatcherInvoke(() =>
                    {
                        OfficApplication.OpenDownloadFile(msg);
                    });
                }
            }
            catch (Exception e)
            {
                Log.Error("ProcessPPTDownloadFileMsg:" + e);
            }
        }
        /// <summary>
        /// Entry point for every pipe message. The payload is logged with secrets masked, the
        /// Encode flag is cleared from the type, and the message is routed by type; unknown types
        /// fall through silently. The reply is always an empty string.
        /// </summary>
        private string PipeHandler(object sender, int type, string msgParams)
        {
            Log.Debug(string.Format("Type: {0}, Params:{1}", type, HideSecretParams(type, msgParams)));
            // Encode is a bit flag OR-ed onto the real type, so a sender using Logout | Encode is
            // routed exactly like a plain Logout.
            if ((type&(int)PipeMsgType.Encode)==(int)PipeMsgType.Encode)
            {
                type &= ~(int)PipeMsgType.Encode;
            }
            var msgType = (PipeMsgType)type;
            switch (msgType)
            {
                case PipeMsgType.Logout:
                    //退出登录
                    ReceiveLogout();
                    break;
                case PipeMsgType.PushToken:
                    //通知切换环境
                    GetToken(msgParams);
                    break;
                case PipeMsgType.AllProcessMsg:
                    //进程联动消息
                    ProcessPPTMsg(msgParams);
                    break;
                case PipeMsgType.ResSetShareToolConfig:
                    SetUserConfig(msgParams);
                    break;
                case PipeMsgType.SyncConfig:
                    {
                        // Reloads the global configuration from its source; the message payload is
                        // not used.
                        GlobalConfig.InitConfig();
                    }
                    break;
                case PipeMsgType.PushLoginUser:
                    //登录成功
                    GetUserInfo(msgParams);
                    // The user record must be stored first, because RefleshLoginStatus reads it
                    // through IsLogin and GlobalProperty.
                    RefleshLoginStatus();
                    break;
                case PipeMsgType.WindowMizimized:
                    SetWinMinimized(msgParams);
                    break;
                case PipeMsgType.ExitCloseWindow:
                    SetWhiteBoardWindowClose(msgParams);
                    break;
                case PipeMsgType.SendPPTSaveToCloud:
                    SetSyncFileMsg(msgParams);
                    break;
                case PipeMsgType.RequestPPTDownloadFile:
                case PipeMsgType.ALLCloud:
                case PipeMsgType.CLOUD:
                    //资源库、云盘打开PPT(登录程序转发给所有客户端)
                    ProcessPPTDownloadFileMsg(msgParams);
                    break;
            }

            return "";
        }

        /// <summary>
        /// Returns "***" in place of token and login-user payloads, so they never reach the debug
        /// log; every other type is logged verbatim.
        /// </summary>
        private static string HideSecretParams(int type, string msgParams)
        {
            var msgType = (PipeMsgType)(type & ~(int)PipeMsgType.Encode);
            if (msgType == PipeMsgType.PushToken || msgType == PipeMsgType.PushLoginUser)
            {
                return "***";
            }
            return msgParams;
        }

        /// <summary>
        /// SSL证书请求时的安全性验证
        /// </summary>
        /// <param name="sender">标头</param>
        /// <param name="cert">证书</param>
        /// <param name="chain">X509 证书颁发机构的链生成链。</param>
        /// <param name="error">错误信息</param>
        /// <returns>返回True就是放行，返回false就拦截</returns>
        private static bool RemoteCertificateValidate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            // Accepts a server certificate only when there are no SSL policy errors at all, so any
            // chain or name mismatch rejects the request.
            return error == SslPolicyErrors.None;
        }

        /// <summary>
        /// Handles save-to-cloud requests that come in under the "fileName" key. Only messages
        /// whose SendSource is non-zero are acted on, and every reply built here sets SendSource to
        /// 0. Nothing is done when the key is missing or the payload decodes to null.
        /// </summary>
        private void SetSyncFileMsg(string msgParams)
        {
            var msgObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            object data = null;
            if (msgObj.TryGetValue("fileName", out data))
            {
                PPTSaveToCloudModel pptSaveToCloudModel = JsonConvert.DeserializeObject<PPTSaveToCloudModel>(data.ToString());
                if (pptSaveToCloudModel == null)
                {
                    return;
                }
                if (pptSaveToCloudModel.SendSource!=0)
                {
                    switch (pptSaveToCloudModel.SetType)
                    {
                        case MsgType.LocalFileSaveStart:
                            // The target presentation is looked up by the request's Uuid; if no
                            // open presentation matches, the request is dropped after logging.
                            var pptModel = OfficeApplication.GetInstance().GetPPtVarInfoToKey(pptSaveToCloudModel.Uuid);
                            try
                            {
                                if (pptModel == null)
                                {
                                    Log.Debug("PPT 另存为没有找到对应的ppt窗体");
                                    return;
                                }
                                // An existing file at the target path is deleted before SaveAs, so
                                // the save overwrites it.
                                if (File.Exists(pptSaveToCloudModel.FilePath))
                                {
                                    FileUtil.DeleteFile(pptSaveToCloudModel.FilePath, true);
                                }

                                pptModel.PPTPresentation.SaveAs(pptSaveToCloudModel.FilePath, PpSaveAsFileType.ppSaveAsDefault, MsoTriState.msoTriStateMixed);
                                string data1 = JsonConvert.SerializeObject(new PPTSaveToCloudModel()
                                {
                                    Uuid = pptSaveToCloudModel.Uuid,
                                    FilePath = pptSaveToCloudModel.FilePath,
                                    SetType = MsgType.LocalFileSaveSuccess,
                                    DProgress = 0,
                                    SendSource = 0,
                                    IsCloudFile = pptSaveToCloudModel.IsCloudFile
                                });
                                // pptModel is re-resolved from the active presentation to obtain
                                // the MD5 that addresses the other add-in; after this line it no
                                // longer refers to the presentation found by Uuid.
                                pptModel = OfficeApplication.GetInstance().GetPPTVarInfo(Globals.ThisAddIn.Application.ActivePresentation);
                                //发送消息到WPS
                                OfficeApplication.GetInstance().SendPPTMsgToMateAddin(pptModel.PresentationMD5, PPTToMateAddinMsgTypes.SaveAsFile, data1);
                                //发送消息到LoginMain
                                PipeInterfaces.Instances().SendPPTSaveToCloud(data1);
                                // Records a successful local save as 1; the catch block records 0.
                                GernerMethod.SendDotModel(DotOperaType.LOCAL_FILE_SAVE, 1);
                            }
                            catch (Exception err)
                            {
                                GernerMethod.SendDotModel(DotOperaType.LOCAL_FILE_SAVE, 0);
                                Log.Error("本地文件保存到我的资源异常：" + err);
                                //发送消息到WPS
                                string data1 = JsonConvert.SerializeObject(new PPTSaveToCloudModel()
                                {
                                    Uuid = pptSaveToCloudModel.Uuid,
                                    FilePath = pptSaveToCloudModel.FilePath,
                                    SetType = MsgType.LocalFileSaveFail,
                                    DProgress = 0,
                                    SendSource = 0,
                                    IsCloudFile = false
                                });
                                OfficeApplication.GetInstance().SendPPTMsgToMateAddin(pptModel.PresentationMD5, PPTToMateAddinMsgTypes.SaveAsFile, data1);
                            }
                            break;

                        case MsgType.CloudSaveStart:
                            var pptModel1 = OfficeApplication.GetInstance().GetPPTVarInfo(Globals.ThisAddIn.Application.ActivePresentation);
                            // Progress is reported only when the active presentation's full path
                            // equals the requested path; otherwise the request is ignored.
                            if (pptModel1.PPTPresentation.FullName == pptSaveToCloudModel.FilePath)
                            {
                                Log.Debug("PPT 同步到我的资源开启同步进度窗体");
                                var data2 = JsonConvert.SerializeObject(new PPTSaveToCloudModel()
                                {
                                    Uuid = pptSaveToCloudModel.Uuid,
                                    FilePath = pptSaveToCloudModel.FilePath,
                                    SetType = MsgType.CloudProgress,
                                    DProgress = 0,
                                    SendSource = 0,
                                    IsCloudFile = pptSaveToCloudModel.IsCloudFile
                                });
                                PipeInterfaces.Instances().SendPPTSaveToCloud(data2);
                                OfficeApplication.GetInstance().SendPPTMsgToMateAddin(pptModel1.PresentationMD5, PPTToMateAddinMsgTypes.SaveAsFile, data2);
                            }
                            break;

                        default:
                            break;
                    }
                } 
            }
        }


        /// <summary>
        /// Stores the service address and port from a token push; nothing happens unless a "Token"
        /// key is present.
        /// </summary>
        private void GetToken(string msgParams)
        {
            var msgObj= JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            object token = null;
            if (msgObj.TryGetValue("Token", out token))
            {
                Constants.BaseService = msgObj.GetValue("service", null)?.ToString() ?? "";
                // Prefixing "0" makes a missing value parse: "8080" becomes "08080" and then 8080,
                // while a null value gives "0" and then 0. A non-numeric value throws, and nothing
                // here catches it.
                Constants.MqHostPort= int.Parse("0"+ msgObj.GetValue("port", 0)?.ToString());


            }
        }

        private bool GetUserInfo(string userInfo)
        {
            // Always returns true, even when no "LoginUser" key is present and nothing changes.
            var msgObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(userInfo);
            object token = null;
            if (msgObj.TryGetValue("LoginUser", out token))
            {
                UserModel user = JsonConvert.DeserializeObject<UserModel>((token != null ? token.ToString() : null ) ?? "");
                //用户变化
                if (GlobalProperty.Instance.UserInfo.Id != user.Id)
                {
                    GlobalProperty.Instance.UserInfo = user;
                    GlobalConfig.SetParams("UserInfo", user);
                }
                else
                {
                    GlobalProperty.Instance.UserInfo = user;
                }
            }
            return true;
        }

        private string GetHeadFilePath(string userid = "userHead")
        {
            // Plain concatenation, not Path.Combine, so HeadFolder has to end with a separator;
            // user Id 42 gives HeadFolder + "42.png".
            return PPTConstants.HeadFolder + userid + ".png";
        }

        /// <summary>
        ///     刷新登录状态
        /// </summary>
        private void RefleshLoginStatus()
        {
            // Builds the view state for the ribbon from the shared user record and hands it to
            // ReceiveLogin, which also covers the logged-out case.
            var model = new PPTLoginModel();
            if (IsLogin)  //刷新显示已登录
            {
                Log.Info(String.Format("RefleshLoginStatus:{0} Is Login", GlobalProperty.Instance.UserInfo.Phone));

                model.IsLogin = true;
                string name = GlobalProperty.Instance.UserInfo.ImgName;
                // Names longer than six characters are cut to six plus "...", so "ABCDEFGH" shows
                // as "ABCDEF..."; ScreenTip is set only in that case and otherwise stays null.
                if (name != null && name.Length > 6)
                {
                    model.LabelName = name.Substring(0, 6) + "...";
                    model.ScreenTip = name.Substring(0, 6) + "...";
                }
                else
                {
                    model.LabelName = name;
                }
                string headfilepath = GetHeadFilePath(GlobalProperty.Instance.UserInfo.Id.ToString());
                // An avatar file from an earlier sign-in is deleted and IsReLoadImage is set, so
                // ReceiveLogin disposes the old ribbon image before loading the new one.
                if (File.Exists(headfilepath))
                {
                    model.IsReLoadImage = true;
                    File.Delete(headfilepath);
                }
                if (!String.IsNullOrEmpty(name))
                {
                    if (GlobalProperty.Instance.UserInfo.HasName)
                    {

                        // The text avatar uses the last two characters of the name: "Alice" gives
                        // "ce", while a one-character name "A" gives Math.Max(0, -1) = 0 and so
                        // the whole "A".
                        UtilTools.CreateImage(name.Substring(Math.Max(0, name.Length - 2)), headfilepath, GlobalProperty.Instance.UserInfo.HeadBgColor, "文鼎ＰＬ简中楷");
                        model.HeadFilePath = headfilepath;
                    }
                    else
                    {
                        // Without a display name, the avatar is downloaded from HeadUrl and saved
                        // to the same path the text avatar would use.
                        using (WebClient client = new WebClient())
                        {
                            Bitmap image = new Bitmap(client.OpenRead(GlobalProperty.Instance.UserInfo.HeadUrl));
                            if (image != null)
                            {
                                image.Save(headfilepath);
                            }
                        }

                        model.HeadFilePath = headfilepath;

                    }
                }
                // A line break is appended to every logged-in label, including names that were
                // truncated.
                model.LabelName = model.LabelName + "\r\n";
            }
            else
            {
                Log.Info(String.Format("RefleshLoginStatus: Is UnLogin"));
                model.IsLogin = false;
            }
            ReceiveLogin(model);
        }



        /// <summary>
        /// Applies a login model to the ribbon: it shows the user menu with label and avatar, or
        /// delegates to ReceiveLogout when the model is not logged in.
        /// </summary>
        private void ReceiveLogin(PPTLoginModel pPTLoginModel)
        {
             if(pPTLoginModel.IsLogin)
            {
                var ribbon = Globals.Ribbons.MateRibbon;
                ribbon.login.Visible = false;
                ribbon.userMenu.Visible = true;
                if (pPTLoginModel.IsReLoadImage)
                {
                    if (ribbon.userMenu.Image != null)
                    {
                        ribbon.userMenu.Image.Dispose();
                    }
                }
                ribbon.userMenu.Label = pPTLoginModel.LabelName;
                ribbon.userMenu.ScreenTip = pPTLoginModel.ScreenTip;
                // With no avatar path, a bundled flag image is shown instead.
                if (String.IsNullOrEmpty(pPTLoginModel.HeadFilePath))
                {
                    ribbon.userMenu.Image = Resources.img_flag;
                }
                else
                {
                    using (FileStream fs = new FileStream(pPTLoginModel.HeadFilePath, FileMode.Open))
                    {
                        Bitmap bmpb = new Bitmap(fs);
                        MemoryStream ms = new MemoryStream();
                        
                        Log.Debug("头像大小:" + bmpb.Width);

                        // Images wider than 108 px are cropped to a centered ellipse scaled by the
                        // screen factor. At width 200, height 108 and scale 1.0, x = ceil(92 / 2)
                        // = 46 and y = 0, giving the region (46, 0, 107, 107).
                        if (bmpb.Width > 108)
                        {
                            int width = (int)Math.Ceiling(108 * ScreenUtil.ScreenScal);
                            int height = (int)Math.Ceiling(108 * ScreenUtil.ScreenScal);
                            var x = bmpb.Size.Width - 108 <= 0 ? 0 : (int)Math.Ceiling((bmpb.Size.Width - 108) * ScreenUtil.ScreenScal / 2);
                            var y = bmpb.Size.Height - 108 <= 0 ? 0 : (int)Math.Ceiling((bmpb.Size.Height - 108) * ScreenUtil.ScreenScal / 2);
                            Rectangle region = new Rectangle(x, y, width - 1, height - 1);
                            Bitmap newBmpb = UtilTools.CutEllipse(bmpb, region, bmpb.Size);
                            newBmpb.Save(ms, ImageFormat.Png);
                            ribbon.userMenu.Image = newBmpb;
                        }
                        else
                        {
                            bmpb.Save(ms, ImageFormat.Png);
                            ribbon.userMenu.Image = bmpb;
                        }
                        ms.Close();
                        ms.Dispose();
                        fs.Dispose();
                        fs.Close();
                    }
                }
                // The ribbon is laid out again so that the visibility, label and image changes
                // take effect.
                Globals.Ribbons.MateRibbon.ResumeLayout();
                Globals.Ribbons.MateRibbon.PerformDynamicLayout();
                Globals.Ribbons.MateRibbon.PerformLayout();
            }
            else
            {
                ReceiveLogout();
            }
        }
        /// <summary>
        /// Stops playback, swaps the ribbon back to the login button, clears the in-memory and
        /// persisted user, then lays out the ribbon again.
        /// </summary>
        public void ReceiveLogout()
        {
            OfficApplication.StopPlay("", true);
            Globals.Ribbons.MateRibbon.login.Visible = true;
            Globals.Ribbons.MateRibbon.userMenu.Visible = false;
            GlobalProperty.Instance.UserInfo = UserModel.Empty;
            // Only tab activation checks for a null ribbon; the lines before it already use the
            // ribbon without a check.
            if (Globals.Ribbons.MateRibbon != null && Globals.Ribbons.MateRibbon.RibbonUI != null)
            {
                Globals.Ribbons.MateRibbon.RibbonUI.ActivateTab("RgMateTab");
            }
            GlobalConfig.SetParams("UserInfo", UserModel.Empty);
            UpdateRibbon();

            // A second stop is issued when GlobalConfig.IsScreen is false.
            if (GlobalConfig.IsScreen == false)
            {
                OfficApplication.StopPlay("", true);
            }
        }
        private static void UpdateRibbon()
        {
            Globals.Ribbons.MateRibbon.ResumeLayout();
            Globals.Ribbons.MateRibbon.PerformDynamicLayout();
            Globals.Ribbons.MateRibbon.PerformLayout();
        }

        private void SetWinMinimized(string msgParams)
        {
            try
            {
                var msgObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                object token = null;
                if (msgObj.TryGetValue("WindowMinimize", out token))
                {
                    // The payload is a send time; messages more than five seconds old are
                    // discarded, so one sent seven seconds earlier minimizes nothing.
                    DateTime sendTime = Convert.ToDateTime(token.ToString());
                    //超过5秒的消息不再处理
                    if ((DateTime.Now - sendTime).TotalSeconds > 5)
                    {
                        return;
                    }
                    OfficApplication.MinimizePPT();
                    var wnd = OfficApplication.GetPPTFileWnHwnd(OfficApplication.ActivedWindowHandle);
                    // Both the application wrapper's minimize and a native minimize of the
                    // presentation's window are applied.
                    NativeMethods.ShowWindow(wnd, NativeMethods.WindowState.SW_MINIMIZE);
                }
            }
            catch (Exception e)
            {
                Log.Error("SetWinMinimized:" + e);
            }
        }

        private void SetWhiteBoardWindowClose(string msgParams)
        {
            try
            {
                var msgObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                object token = null;
                if (msgObj.TryGetValue("Timestamp", out token))
                {
                    // Json.NET stores whole numbers in an object as Int64, so the unboxing cast
                    // works for an integer timestamp, and any other type throws into the catch.
                    // Stale messages are dropped with the same five-second rule.
                    DateTime sendTime = BasicUtil.ConvertLongToDateTime((long)token);
                    //超过5秒的消息不再处理
                    if ((DateTime.Now - sendTime).TotalSeconds > 5)
                    {
                        return;
                    }
                    // Clears the in-memory user and swaps the ribbon to its login button, but does
                    // not persist the empty user the way ReceiveLogout does.
                    OfficApplication.StopPlay("", true);
                    Globals.Ribbons.MateRibbon.login.Visible = true;
                    Globals.Ribbons.MateRibbon.userMenu.Visible = false;
                    GlobalProperty.Instance.UserInfo = UserModel.Empty;
                }
            }
            catch (Exception e)
            {
                Log.Error("SetWhiteBoardWindowClose:" + e);
            }
        }

        private void SetUserConfig(string msgParams)
        {
            try
            {
                var msgObj = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                object token = null;
                // The setting is stored only while a user is signed in, keyed by "oneStroke" plus
                // the user Id, so each user keeps a separate value.
                if (msgObj.TryGetValue("oneStroke", out token) && !GlobalProperty.Instance.UserInfo.IsEmpty())
                {
                    GlobalConfig.SetParams("oneStroke" + GlobalProperty.Instance.UserInfo.Id, token);
                }
            }
            catch (Exception e)
            {
                Log.Error("SetUserConfig:" + e);
            }
        }
        /// <summary>
        /// View state handed from RefleshLoginStatus to ReceiveLogin; IsReLoadImage tells
        /// ReceiveLogin to dispose the old avatar image before replacing it.
        /// </summary>
        public class PPTLoginModel
        {
            public bool IsLogin { get; set; }

            public String LabelName { get; set; }

            public string ScreenTip { get; set; }
                
            public string HeadFilePath { get; set; }
            public Boolean IsReLoadImage { get; set; }


        }

        private void PipeConnected(object sender, ConnectedEventArgs e)
        {
            Log.Debug("LoginMain PipeConnected...");
            // Placeholder values (page -1, empty name and MD5) mark a pure connection announcement
            // rather than a real slide position.
            var pptInfoBas = new Info4Pipe { CurPageIndex = -1, FullName = "", InfoActionType = PPTActionType.PipeConnected, MD5 = "", TotalPageCount = 0 };
            var data = JsonConvert.SerializeObject(new Dictionary<string, object>()
            {
                { "type", PipeMsgType.AllProcessMsg | PipeMsgType.Encode },
                { "PPT", pptInfoBas }
            });
            PipeInterfaces.Instances().SendMsg(data);
            // After the announcement, current file info and then the token are sent, so the peer
            // learns the presentation state right after connecting.
            OfficApplication.ReplyBasicInfo();

            //消息中心、桌面助手、登录模块发出的请求
            PipeInterfaces.Instances().SendToken();

            /*注意:无论是PPTMate模块连接PPTLogin进程或者是LoginMain进程连接PPTMate模块，
           * 消息的发送方都需要用户是否开启微软PPT进行消息发送，消息接收方(PPTMate模块或者PPTLogin进程或者LoginMain进程)收到消息进行后续操作*/
           var aboutToMateAddInStartUp = new PPTToMateAddInStartUpModel()
            {
                IsMicrosoftOpenPPT = Constants.IsMicrosoftOpenPPT,
                OpenPPTExeDirectoryPath = Globals.ThisAddIn.Application.Path,
                SendMsgSource = "PipeConnected"
            };
            // The other add-in is told whether this application's PowerPoint process is open and
            // where its executable folder is, tagged as coming from a pipe connect.
            OfficeApplication.GetInstance().SendPPTMsgToMateAddin("", PPTToMateAddinMsgTypes.AboutToMateAddInStartUp, aboutToMateAddInStartUp.ToString());
        }
    }
}
