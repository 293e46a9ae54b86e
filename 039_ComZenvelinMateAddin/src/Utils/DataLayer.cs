/*
 * DataLayer is the add-in's single data hub. It takes JSON-string messages carrying the token, the
 * user, whiteboard requests and config values, and stores the results in GlobalProperty,
 * GlobalConfig and Constants. It publishes changes on the EventBus. Logging in and out goes
 * through the named-pipe and login-task interfaces. Phone features (photo, album, scan, text
 * recognition) work as a round trip: SendOperaMsg pushes a request and opens the shared myMsg box,
 * then MqttMsgEvent routes each reply to a download worker that closes that box and reports the
 * outcome with SendDotModel. Initial must run before events flow, because it registers the login
 * and key handlers that the rest depends on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login;
using Com.Zenvelin.MateAddin.Dictionaries;
using Com.Zenvelin.DocumentsShow.Models;
using Com.Zenvelin.DocumentsShow.Events;
using Com.Zenvelin.MateAddin.Events;
using Com.Zenvelin.MateAddin.Interaction.MQTTInteraction;
using Com.Zenvelin.MateAddin.Interaction.MQTTInteraction.Msgs;
using Com.Zenvelin.DocumentsShow.Interaction.WebInteraction;
using Com.Zenvelin.MateAddin.Models;
using Com.Zenvelin.MateAddin.Windows;
using Com.Zenvelin.MQTT.Msgs;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.SQLite;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using EventCore;
using log4net;
using Newtonsoft.Json;

namespace Com.Zenvelin.MateAddin.Utils
{
    /// <summary>
    /// One shared instance is reached through Instance. The private constructor stops any other
    /// copies, so every caller sees the same loginUser, myMsg and SQLite flag.
    /// </summary>
    public class DataLayer
    {
        private DataLayer()
        {

        }

        private static DataLayer instance = null;

        public static DataLayer Instance
        {
            get
            {
                // The instance is built on the first read of Instance and reused for every later
                // read.
                if (instance == null)
                {
                    instance = new DataLayer();
                }
                return instance;
            }
        }

        /// <summary>
        /// The logger is named after the declaring type, so this class's entries can be filtered
        /// separately from LogUtil.Log, which GetImageFromResponse uses.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 初始化数据
        /// </summary>
        public void Initial()
        {
            // The login task is initialised before the handlers are registered.
            LoginAppTask.GetLoginTaskInt().Init();
            // LoginEvent then runs for every LoginEventData published by the logout, token and
            // user methods below.
            EventBus.Instance.Register<LoginEventData>(LoginEvent);

            // Key events published under the numeric id 307 are sent to
            // WindowsKeyEventArgsDeliverEvent, which looks for a whiteboard window to handle them.
            EventBus.GetInstance().Register(307L, WindowsKeyEventArgsDeliverEvent);
        }

        /// <summary>
        /// Disposes the event-bus, pipe and login-message singletons as a group; no handler is
        /// unregistered one by one.
        /// </summary>
        public void UnInitial()
        {
            EventBus.UnInstances();
            PipeInterfaces.UnInstances();
            Com.Zenvelin.Login.Msgs.MsgInterfaces.UnInstances();
        }


        /// <summary>
        /// Reads a JSON object and acts only if it contains a "Token" entry. When it does, the
        /// service and port are always stored, even if the token turns out to be empty.
        /// </summary>
        public void GetToken(string msgParams)
        {
            Dictionary<string, object> dicParams = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            object value = null;
            if (dicParams.TryGetValue("Token", out value))
            {
                string token = value?.ToString() ?? "";
                Com.Zenvelin.Constant.Constants.BaseService = dicParams.GetValue("service", null)?.ToString() ?? "";
                // Putting "0" in front means a missing or empty port becomes "0" and parses to 0,
                // while "1883" becomes "01883" and parses to 1883.
                Constants.MqHostPort = int.Parse("0" + dicParams.GetValue("port", 0)?.ToString());

                // A non-empty token is stored and handed to the web interface along with the
                // service URL. An empty token is handled as an invalidated session.
                if (!string.IsNullOrEmpty(token))
                {
                    GlobalProperty.Instance.Token = token;
                    Com.Zenvelin.DocumentsShow.Interaction.WebInteraction.MateWebInterfaces.Main.SetSevice(Constants.BaseUrl);
                    Com.Zenvelin.DocumentsShow.Interaction.WebInteraction.MateWebInterfaces.Main.SetToken(token);
                }
                else
                {
                    TokenInvalid();
                }
            }
        }

        /// <summary>
        /// A user counts as logged in only while loginUser holds a phone number. GetUserInfo sets
        /// it; ReceiveLogout and TokenInvalid clear it.
        /// </summary>
        private bool IsLogin
        {
            get
            {
                return !string.IsNullOrEmpty(loginUser);
            }
        }

        private string loginUser = null;

        /// <summary>
        /// This only acts if a token is already held. It clears the in-memory user and the
        /// persisted "UserInfo", then announces the change. The token itself is left in place.
        /// </summary>
        public void ReceiveLogout()
        {
            if (!string.IsNullOrEmpty(GlobalProperty.Instance.Token))
            {
                loginUser = null;
                GlobalProperty.Instance.UserInfo = UserModel.Empty;
                GlobalConfig.SetParams("UserInfo", UserModel.Empty);

                EventBus.Instance.AsycTriggerAction(new LoginEventData());
            }
        }

        /// <summary>
        /// Like ReceiveLogout, but the persisted "UserInfo" in GlobalConfig is not overwritten;
        /// only the in-memory state is reset.
        /// </summary>
        public void TokenInvalid()
        {
            if (!string.IsNullOrEmpty(GlobalProperty.Instance.Token))
            {
                loginUser = null;
                GlobalProperty.Instance.UserInfo = UserModel.Empty;
                EventBus.Instance.AsycTriggerAction(new LoginEventData());
            }
        }

        /// <summary>
        /// Always returns true. The incoming "LoginUser" value is deserialised from its string form
        /// into a UserModel.
        /// </summary>
        public bool GetUserInfo(string userInfo)
        {
            Dictionary<string, object> dicParams = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(userInfo);
            object value = null;
            if (dicParams.TryGetValue("LoginUser", out value))
            {
                UserModel model = JsonConvert.DeserializeObject<UserModel>(value?.ToString() ?? "");

                // Only a change of user id counts as a new login. It persists the model, sets
                // loginUser and starts the per-user config jobs. The same id just refreshes the
                // in-memory model and raises the event again, and loginUser is not touched.
                if (GlobalProperty.Instance.UserInfo.Id != model.Id)
                {
                    GlobalProperty.Instance.UserInfo = model;
                    GlobalConfig.SetParams("UserInfo", model);
                    loginUser = model.Phone;

                    EventBus.Instance.AsycTriggerAction(new LoginEventData());

                    // The empty model sent on logout skips the web config sync, because there is
                    // no user id to store settings under.
                    if (!model.IsEmpty())
                    {
                        //根据配置初始化智能圈状态
                        BasicUtil.SetThreads<string>(InitUserPointConfig, "smartCircle");

                        //根据配置初始化一笔画状态
                        BasicUtil.SetThreads<string>(InitUserPointConfig, "oneStroke");

                        //同步一笔画状态
                        BasicUtil.SetThreads(SyncOneStrokeConfig);
                    }
                }
                else
                {
                    GlobalProperty.Instance.UserInfo = model;
                    EventBus.Instance.AsycTriggerAction(new LoginEventData());
                }
            }
            return true;
        }

        /// <summary>
        /// The "ResourceImgMsg" value is passed unchanged as a string to an ImageEventData, and the
        /// whiteboard side receives it through the EventBus.
        /// </summary>
        public void AddImgToWhriteBoard(string msgParams)
        {
            Dictionary<string, object> dicParams = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            object value = null;
            if (dicParams.TryGetValue("ResourceImgMsg", out value))
            {
                ImageEventData eventData = new ImageEventData(value.ToString());

                EventBus.Instance.AsycTriggerAction(eventData);
            }
        }

        /// <summary>
        /// Caches the "oneStroke" value under the key "oneStroke" plus the user id, for example
        /// "oneStroke42". This is the same key InitUserPointConfig checks, so a value stored here
        /// makes that method skip its web fetch.
        /// </summary>
        public void SetUserConfig(string msgParams)
        {
            try
            {
                Dictionary<string, object> dicParams = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);

                object value = null;
                if (dicParams.TryGetValue("oneStroke", out value))
                {
                    if (!GlobalProperty.Instance.UserInfo.IsEmpty())
                    {
                        GlobalConfig.SetParams("oneStroke" + GlobalProperty.Instance.UserInfo.Id.ToString(), value);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("SetUserConfig:" + ex);
            }
        }

        /// <summary>
        /// "IsOpen" defaults to 0 when it is missing or not an integer. Only 0 marks the board as
        /// opened.
        /// </summary>
        public void SetWhriteBoardBackground(string msgParams)
        {
            Dictionary<string, object> dicParams = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            object value = null;

            int noOpen = 0;

            if (dicParams.TryGetValue("IsOpen", out value))
            {
                if (!string.IsNullOrEmpty(value.ToString()))
                {
                    int intValue = 0;
                    if (int.TryParse(value.ToString(), out intValue))
                    {
                        noOpen = intValue;
                    }
                }
            }
            // For example, IsOpen "1" or "2" sets IsBoardOpend to false, and a missing or "abc"
            // value sets it to true.
            if (noOpen == 0)
            {
                Constants.IsBoardOpend = true;
            }
            else
            {
                Constants.IsBoardOpend = false;
            }

            // An explicit IsPPT of false stops the method before the background event is sent.
            // IsBoardOpend has already been updated by this point.
            if (dicParams.TryGetValue("IsPPT", out value))
            {
                if (!string.IsNullOrEmpty(value.ToString()) && (bool)value == false)
                {
                    return;
                }
            }

            // Only noOpen == 1 selects "Transparent". Every other value, including 0 and 2, keeps
            // the #01FFFFFF color.
            string colorStr = "#01FFFFFF";
            if (noOpen == 1)
            {
                colorStr = "Transparent";
            }
            BackgroundEventData eventData = new BackgroundEventData(colorStr);

            EventBus.Instance.AsycTriggerAction(eventData);
        }

        /// <summary>
        /// Downloads the whole response body into memory and returns it as bytes. The cookie header
        /// is added only when the cookie is not blank. Any exception is logged, and the method
        /// returns null.
        /// </summary>
        public byte[] GetImageFromResponse(string url, string cookie = null)
        {
            try
            {
                var httpWebRequest = WebRequest.Create(url);
                if (!string.IsNullOrWhiteSpace(cookie))
                {
                    httpWebRequest.Headers[HttpRequestHeader.Cookie] = cookie;
                }
                using (var stream = httpWebRequest.GetResponse().GetResponseStream())
                {
                    using (var memoryStream = new MemoryStream())
                    {
                        byte[] buffer = new byte[1024];
                        int bytesRead = 0;
                        // The first pass writes zero bytes because bytesRead starts at 0. After
                        // that, each chunk of up to 1024 bytes is written on the following pass,
                        // and the loop ends when Read returns 0.
                        do
                        {
                            memoryStream.Write(buffer, 0, bytesRead);
                            bytesRead = stream.Read(buffer, 0, buffer.Length);
                        }
                        while (bytesRead != 0);
                        return memoryStream.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("PPT 登录获取头像异常： GetImageFromResponse", ex);
            }
            return null;
        }

        private void BtnInsertResouce_Click()
        {

        }

        private void TaskPane_VisibleChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The pipe peer is asked to open its login window only when no user is present. Login info
        /// is requested in every case, so an existing session is refreshed as well.
        /// </summary>
        public void Login()
        {
            log.Info("GetLogin Msg");
            if (GlobalProperty.Instance.UserInfo.IsEmpty())
            {
                PipeInterfaces.Instances().SendIsPPTOpenLoginWindow(true);
            }
            LoginAppTask.GetLoginTaskInt().GetLoginInfo();
        }

        public void PPTLogOut()
        {
            log.Info("LogOutBtn_Click:" + GlobalProperty.Instance.UserInfo.Phone);
            SendLogout();
            log.Info("LogOutBtn_Click End");
        }

        /// <summary>
        /// 通知打开驱动登录系统
        /// </summary>
        public void SendLogout()
        {
            log.Info("SendLogout Msg");
            // The logout notice must go out before the login-window request so the peer clears the
            // old session first. The Sleep blocks whichever thread called this method.
            PipeInterfaces.Instances().SendLogout(null, true);

            //等待驱动清空 sqillite 文件,获取登录信息
            Thread.Sleep(20);
            PipeInterfaces.Instances().SendIsPPTOpenLoginWindow(true);
        }

        /// <summary>
        /// The SQLite connection string is set on the first login event only, guarded by
        /// isSqilteInied. The cloud login user is reset to "" on every event.
        /// </summary>
        private void LoginEvent(object sender, IEventData eventData)
        {
            if (eventData is LoginEventData)
            {
                if (!isSqilteInied)
                {
                    EvlaTo.SetConnectionString(Constants.DatabaseFile, false);
                }
                isSqilteInied = true;

                GlobalProperty.Instance.BLLCloud.UpdateLoginUser("");
            }
        }

        /// <summary>
        /// 用户登录成功之后,初始化智能圈状态
        /// </summary>
        /// <param name="pointKey"></param>
        private void InitUserPointConfig(string pointKey)
        {
            try
            {
                // The key combines the feature name and the user id, for example "smartCircle" and
                // 42 give "smartCircle42".
                string key = pointKey + GlobalProperty.Instance.UserInfo.Id.ToString();

                if (GlobalConfig.GetParams(key) == null)
                {
                    Task<ResultBase<Dictionary<string, Object>>> taskResult = MateWebInterfaces.Main.GetUserConfig();
                    taskResult.Wait();

                    ResultBase<Dictionary<string, Object>> result = taskResult.Result;
                    if (result.Success)
                    {
                        Dictionary<string, object> dicResult = result.Content;
                        if (dicResult.ContainsKey(pointKey))
                        {
                            GlobalConfig.SetParams(key, dicResult[pointKey]);
                        }
                        else
                        {
                            GlobalConfig.SetParams(key, false);
                            MateWebInterfaces.Main.SetUserConfig(pointKey, false).Wait();
                        }
                    }
                    else
                    {
                        GlobalConfig.SetParams(key, false);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("InitUserPointConfig:" + ex);
            }
            finally
            {
                // The ShowGesture event is sent for "smartCircle" even after an exception or a
                // cache hit, so the gesture UI is always refreshed after a login.
                if (pointKey.Equals("smartCircle"))
                {
                    ModuleEventData moduleEvent = new ModuleEventData(ModuleMsgType.ShowGesture, pointKey);
                    EventBus.GetInstance().AsycTriggerId(moduleEvent);
                }
            }
        }

        /// <summary>
        /// 同步网络所有状态
        /// </summary>
        private void SyncOneStrokeConfig()
        {
            try
            {
                Task<ResultBase<Dictionary<string, Object>>> taskResult = MateWebInterfaces.Main.GetUserConfig();
                taskResult.Wait();

                ResultBase<Dictionary<string, Object>> result = taskResult.Result;
                if (result.Success)
                {
                    Dictionary<string, object> dicResult = result.Content;
                    if (dicResult.ContainsKey("oneStrokeOn"))
                    {
                        if (!(bool)dicResult["oneStrokeOn"] && GlobalNotifyProperty.IsEnableOneStroke)
                        {
                            MateWebInterfaces.Main.SetUserConfig("oneStrokeOn", GlobalNotifyProperty.IsEnableOneStroke).Wait();
                        }
                        else
                        {
                            if ((bool)dicResult["oneStrokeOn"])
                            {
                                GlobalNotifyProperty.IsEnableOneStroke = true;
                            }
                        }
                    }
                    else
                    {
                        MateWebInterfaces.Main.SetUserConfig("oneStrokeOn", GlobalNotifyProperty.IsEnableOneStroke).Wait();
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("SyncOneStrokeConfig:" + ex);
            }
        }
        #region MQTT消息
        /// <summary>
        /// Builds the same isLogin probe that BtnPhone_Click sends. Each call uses a fresh
        /// RequestId written as a 32-digit GUID with no dashes.
        /// </summary>
        private void JudgePhoneOnline()
        {
            DataMsg dataMsg = new DataMsg();
            dataMsg.Action = ActionType.isLogin;
            dataMsg.RequestId = Guid.NewGuid().ToString("N");
            dataMsg.AppType = "app_pc_ppt";

            PushMsg(dataMsg);
        }

        /// <summary>
        /// Replies to the isLogin probe are ignored here. Any reply is dropped while
        /// GlobalProperty.IsCancel is set, and SendOperaMsg clears that flag before each new
        /// request.
        /// </summary>
        private void MqttMsgEvent(object sender, IEventData eventData)
        {
            var messageData = eventData as MqttMsgEventData<DataMsg>;
            if (messageData != null)
            {
                var msg = messageData.MqttMsg;

                if (msg.Action == ActionType.isLogin)
                {
                    return;
                }

                if (GlobalProperty.Instance.IsCancel) return;

                log.Info($"MqttMsgEvent:{msg.Action} - {msg.Data.IsCancel}");

                // A reply marked as cancelled goes to OperaCancle. Image actions go to
                // ReciveImages, recognizeWords goes to ReciveText, and any other action is
                // ignored.
                if (!msg.Data.IsCancel)
                {
                    switch (msg.Action)
                    {
                        case ActionType.takePhoto:
                        case ActionType.album:
                        case ActionType.scan:
                            //图片上传
                            BasicUtil.SetThreads(ReciveImages, msg);
                            break;
                        //文件上传
                        case ActionType.recognizeWords:
                            BasicUtil.SetThreads(ReciveText, msg);
                            break;

                    }
                }
                else
                {
                    OperaCancle(msg);
                }
            }
        }

        #endregion

        #region 智能助手相关

        private void Init()
        {

        }


        /// <summary>
        /// Ensures LoginEvent sets the SQLite connection string only once during the instance's
        /// lifetime.
        /// </summary>
        private bool isSqilteInied = false;

        private void DownloadECDict()
        {
        }

        #region 文字识别相关

        /// <summary>
        /// Maps the cancelled action to its cancel report, falling back to canceltakePhoto for any
        /// action not listed. It then closes the box opened by SendOperaMsg.
        /// </summary>
        private void OperaCancle(DataMsg dataMsg)
        {
            DotOperaType dotOpera = DotOperaType.canceltakePhoto;

            switch (dataMsg.Action)
            {
                case ActionType.album:
                    dotOpera = DotOperaType.canceltakeAlbum;
                    break;
                case ActionType.takePhoto:
                    dotOpera = DotOperaType.canceltakePhoto;
                    break;
                case ActionType.recognizeWords:
                    dotOpera = DotOperaType.canceltakeRecognizeWord;
                    break;
                case ActionType.scan:
                    dotOpera = DotOperaType.canceltakeScan;
                    break;
            }

            SendDotModel(dotOpera,GlobalProperty.Instance.UserInfo.Id);

            myMsg.Close(myMsg);
        }

        /// <summary>
        /// 接收图片信息(手机拍照,相册,扫描)
        /// </summary>
        /// <param name="dataMsg"></param>
        private void ReciveImages(DataMsg dataMsg)
        {
            // Reuses the box created by SendOperaMsg, so that method must have run before the
            // reply arrives.
            myMsg.UpdateMsg(myMsg, "正在接收中...", Com.Zenvelin.MateAddin.Properties.Resources.ico_jiazaizhong, true);

            using (WebClient client = new WebClient())
            {
                try
                {
                    int count = 1;
                    // Each picture URL is saved as a new file named by a GUID with a ".jpg" ending
                    // in Constants.DownloadFolder. The cancel flag is checked after each download,
                    // so breaking out on cancel still reaches the report below.
                    foreach (var item in dataMsg.Data.PictureUrls)
                    {
                        string tempFileName = Constants.DownloadFolder + Guid.NewGuid().ToString("N") + ".jpg";

                        byte[] mybyte = client.DownloadData(item);

                        //操作取消,终止接收
                        if (GlobalProperty.Instance.IsCancel) break;

                        using (MemoryStream stream = new MemoryStream(mybyte))
                        {
                            using (System.Drawing.Image data = System.Drawing.Image.FromStream(stream))
                            {
                                data.Save(tempFileName);
                            }
                        }

                        count++;
                    }
                }
                catch (Exception ex)
                {
                    log.Error("下载手机相册图片：" + ex.ToString());

                    return;
                }
                finally
                {
                    client.Dispose();
                    myMsg.Close(myMsg);
                }
            }

            // album, takePhoto and scan map to their image-data reports. Any other action keeps
            // the canceltakePhoto default.
            DotOperaType dotOpera = DotOperaType.canceltakePhoto;

            switch (dataMsg.Action)
            {
                case ActionType.album:
                    dotOpera = DotOperaType.takeAlbumImageData;
                    break;
                case ActionType.takePhoto:
                    dotOpera = DotOperaType.takePhotoImageData;
                    break;
                case ActionType.scan:
                    dotOpera = DotOperaType.takeScanImageData;
                    break;
            }

            SendDotModel(dotOpera, GlobalProperty.Instance.UserInfo.Id);
        }

        /// <summary>
        /// 接收文字文件,文字文件目前用来做文字提取(手机拍照提取文字,扫描提取文字)
        /// </summary>
        /// <param name="dataMsg"></param>
        private void ReciveText(DataMsg dataMsg)
        {
            myMsg.UpdateMsg(myMsg, "正在接收中...", Com.Zenvelin.MateAddin.Properties.Resources.ico_jiazaizhong, true);

            using (WebClient client = new WebClient())
            {
                try
                {
                    // Each file URL is saved to disk under a GUID name ending in ".txt" and then
                    // read back as UTF-8. A file that is missing after the download is logged and
                    // skipped.
                    foreach (var item in dataMsg.Data.FileUrls)
                    {
                        string tempFileName = Constants.DownloadFolder + Guid.NewGuid().ToString("N") + ".txt";

                        client.DownloadFile(item, tempFileName);

                        //操作取消,终止接收
                        if (GlobalProperty.Instance.IsCancel) break;

                        if (!File.Exists(tempFileName))
                        {
                            log.Info(string.Format("未找到文件{0},终止操作...", tempFileName));
                            continue;
                        }

                        string str = "";

                        using (FileStream fs = new FileStream(tempFileName, FileMode.Open))
                        {
                            using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                            {
                                str = sr.ReadToEnd();
                            }
                        }
                        // Bare "\n" line breaks are turned into Environment.NewLine, so "a\nb"
                        // becomes "a\r\nb" on Windows.
                        if (!string.IsNullOrWhiteSpace(str))
                        {
                            string enter = "\n";

                            str = str.Replace(enter, Environment.NewLine);
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error("读取识别的文字：", e);

                    return;
                }
                finally
                {
                    client.Dispose();
                    myMsg.Close(myMsg);
                }

            }

            DotOperaType dotOpera = DotOperaType.recognizeWordData;

            SendDotModel(dotOpera, GlobalProperty.Instance.UserInfo.Id);
        }

       
        #endregion

        /// <summary>
        /// 插件操作行为
        /// </summary>
        /// <param name="operaType"></param>
        /// <param name="userId"></param>
        private void SendDotModel(DotOperaType operaType, long userId)
        {
            GernerMethod.SendDotModel(operaType, userId);
        }

        /// <summary>
        /// Shared between the request and its reply. SendOperaMsg creates the box, and OperaCancle,
        /// ReciveImages and ReciveText update and close it.
        /// </summary>
        private MyMessageBox myMsg = null;
        /// <summary>
        /// Returns false and starts a fallback instead of sending when a step is not ready. With no
        /// user, it calls Login. With the phone offline, it calls BtnPhone_Click, which probes the
        /// phone when logged in.
        /// </summary>
        private bool SendOperaMsg(ActionType actionType)
        {
            if (!IsLogin)
            {
                Login();
                return false;
            }

            if (!GlobalProperty.Instance.IsPhoneOnline)
            {
                log.Info("SendOperaMsg IsPhoneOnline is False");
                BtnPhone_Click();
                return false;
            }

            // Any action not listed falls back to the takeAlbum report.
            DotOperaType operaType = DotOperaType.takeAlbum;

            switch (actionType)
            {
                case ActionType.takePhoto:
                    operaType = DotOperaType.takePhoto;
                    break;
                case ActionType.scan:
                    operaType = DotOperaType.scanDocument;
                    break;
                case ActionType.recognizeWords:
                    operaType = DotOperaType.recognizeWord;
                    break;
                case ActionType.album:
                    operaType = DotOperaType.takeAlbum;
                    break;
            }

            SendDotModel(operaType, GlobalProperty.Instance.UserInfo.Id);

            // The cancel flag is cleared before the request is pushed, so MqttMsgEvent accepts the
            // reply.
            GlobalProperty.Instance.IsCancel = false;

            DataMsg dataMsg = new DataMsg();

            dataMsg.Action = actionType;
            dataMsg.RequestId = Guid.NewGuid().ToString("N");
            dataMsg.AppType = "app_pc_ppt";

            PushMsg(dataMsg);

            myMsg = new MyMessageBox();

            return true;
        }

        #endregion

        /// <summary>
        /// When logged in, it pushes an isLogin probe to the phone. Otherwise it starts Login and
        /// returns early, so the "End" line is logged only on the probe path.
        /// </summary>
        private void BtnPhone_Click()
        {
            log.Info("BtnPhone_Click  :" + IsLogin);
            if (IsLogin)
            {
                DataMsg dataMsg = new DataMsg();
                dataMsg.Action = ActionType.isLogin;
                dataMsg.RequestId = Guid.NewGuid().ToString("N");
                dataMsg.AppType = "app_pc_ppt";

                PushMsg(dataMsg);
            }
            else
            {
                Login();
                return;
            }
            log.Info("BtnPhone_Click End");
        }

        /// <summary>
        /// Every outgoing DataMsg in this class, both probes and operation requests, goes through
        /// this message-interface singleton.
        /// </summary>
        private void PushMsg(DataMsg msg)
        {
            MsgInterfaces.Instances().PushMsg(msg);
        }


        /// <summary>
        /// Finds the window holding the element that raised the key event, then follows its Owner
        /// chain. The first WhiteBoardWindow found gets the event. For example, a key pressed in a
        /// dialog owned by the whiteboard window is forwarded to it. If no window in the chain is a
        /// whiteboard, nothing happens.
        /// </summary>
        private void WindowsKeyEventArgsDeliverEvent(object sender, IEventData eventData)
        {
            EventData<KeyEventArgs> keyData = (eventData as EventData<KeyEventArgs>);
            if (keyData != null && keyData.Content != null)
            {
                FrameworkElement fe = keyData.Content.OriginalSource as FrameworkElement;
                if (fe != null)
                {
                    Window window = Window.GetWindow(fe);

                    while (window != null)
                    {
                        WhiteBoardWindow whiteBoardWindow = window as WhiteBoardWindow;

                        if (whiteBoardWindow != null)
                        {
                            whiteBoardWindow.WhiteBoardWindow_PreviewKeyDown(window, keyData.Content);
                            break;
                        }

                        window = window.Owner;
                    }
                }
            }
        }
    }
}
