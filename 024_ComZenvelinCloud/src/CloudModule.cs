/*
 * Plugs the cloud-disk feature into the host as a content module and keeps its session in step
 * with messages from an event bus. The constructor loads resources and the database connection.
 * Init then registers three bus handlers and builds the file-list control, and UnInit undoes both;
 * each is guarded by isInit, so a repeat call does nothing. Token messages update the service
 * address, the web client's token and the pipe peer, and the first token of a session cancels
 * leftover multipart uploads. User messages switch or clear the logged-in user and refresh the
 * control, with state shared through CloudGlobal, Constants and the isFirst flag.
 */
using Com.Zenvelin.Cloud.UIControl;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Plugin;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.WebInteraction;
using Com.Zenvelin.DataModel.NetMsgModel;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Constant;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.DocumentsShow;
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Web.Model;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using EventCore;
using Com.Zenvelin.SQLite;
using Com.Zenvelin.Component.TipWindows;
using System.Runtime.InteropServices;
using Com.Zenvelin.DataModel;

namespace Com.Zenvelin.Cloud
{
    [ModuleAttribute, Guid("a2872575-fd52-485d-83a2-e1118bef7ef6")]
    public class CloudModule : ContentModule
    {
        /// <summary>
        /// Event bus keys: InitEvent registers and UnInitEvent unregisters the same three handlers
        /// under them, so the two lists must stay matched.
        /// </summary>
        private const long ModuleStateChangeEvent = 17;
        private const long SetTokenEvent = 1;
        private const long ModuleMsgEvent = 3;

        public CloudModule()
        {
            // Any failure while loading resources or setting the database file is logged with an
            // empty message and swallowed, so the module is still constructed.
            try
            {

                SR.AddCurrentResource("Cloud.Resources");

                EvlaTo.SetConnectionString(Constants.DatabaseFile);

                FontIconValue = "icon_nav_mine";
            
            }
            catch (Exception ex)
            {
                log.Error("", ex);
            }
        }

        /// <summary>
        /// True until the first non-empty token has triggered AbrotUploadIds; SetUserHandler sets
        /// it back when the user is cleared, so the next login cancels leftover uploads again.
        /// </summary>
        private bool isFirst = true;          
        

        #region 模块信息

        private bool isInit;
        public override UIElement Content
        {
            get { return content; }
        }

        public override string Name
        {
            get { return "Cloud"; }
        }

        public override string DisplayName
        {
             get { return SR.GetString("Cloud.Title"); }
        }

        public override double Index
        {
            get { return 1; }
        }

        public override ImageSource Icon
        {
            get
            {
                return null;
            }
        }
        private bool isSelect;
        public override bool IsSelect
        {
            get
            {
                return isSelect;
            }
            set
            {
                this.isSelect = value;

                // Raises a change for "FontIcon" rather than for IsSelect, so bindings to the icon
                // re-read it whenever selection changes.
                SetPropretyChanged(this, "FontIcon");
                
            }
        }

        public double FontSize
        {
            get { return 20; }
        }

        public override bool IsInit
        {
            get { return isInit; }
        }
        #endregion

        #region  模块API
        MyFileListControl content;

        public override bool Init()
        {


            // A second call returns true without registering the handlers twice.
            if (isInit)
            {
                return true;
            }
            else
            {
                isInit = true;
            }

            // Handlers are registered before the control exists; until then SetUserHandler skips
            // its UI work because it tests content for null.
            InitEvent();

            content = new MyFileListControl();
            content.InitEvent();

            return true;

        }

        /// <summary>
        /// Ignores type and stores info as the token only in CloudGlobal; unlike SetTokenHandler it
        /// does not pass the token to the web client or notify the pipe, and it always returns
        /// null.
        /// </summary>
        public override string SetInfo(int type, string info)
        {
            CloudGlobal.Instance.Token = info;

            return null;
        }

        public override void UnInit()
        {
            if (!isInit)
            {
                return;
            }
            else
            {
                isInit = false;
            }

            UnInitEvent();
            // Only unhooks the control's events; content is not set to null, and a later Init
            // replaces it with a new control.
            content?.UnInitEvent();

        }

        #endregion
        #region 事件处理

        /// <summary>
        /// 初始化事件
        /// </summary>
        private void InitEvent()
        {

            EventBus.GetInstance().Register(ModuleStateChangeEvent, MateCloseHandler);
            EventBus.GetInstance().Register(SetTokenEvent, SetTokenHandler);
            EventBus.GetInstance().Register(ModuleMsgEvent, SetUserHandler);

            //初始化事件
            DocumentShowHelper.Instance.InitEventBus();
        }

        /// <summary>
        /// 取消初始化事件
        /// </summary>
        private void UnInitEvent()
        {

            EventBus.GetInstance().UnRegister(ModuleStateChangeEvent, MateCloseHandler);
            EventBus.GetInstance().UnRegister(SetTokenEvent, SetTokenHandler);
            EventBus.GetInstance().UnRegister(ModuleMsgEvent, SetUserHandler);
            //取消事件
            DocumentShowHelper.Instance.UnInitEventBus();
        }
        /// <summary>
        /// 设置当前是否需要am处理（返课堂主板按打开文件）
        /// </summary>
        /// <param name="isType"></param>
        public static void SetGlobalIsBoardOpen(bool isType = false, bool isPPT = false)
        {
            CloudGlobal.Instance.IsBoardOpen = isType;
            CloudGlobal.Instance.IsPPT = isPPT;
        }

        /// <summary>
        /// Fetches the account's unfinished multipart uploads and aborts each one by its uploadId;
        /// a failed list call ends quietly, and each abort that throws is logged without stopping
        /// the rest.
        /// </summary>
        private async void AbrotUploadIds()
        {
            ResultBase<List<object>> result = await CloudDiskWebInterfaces.Main.GetListUploads("ruijiecloudPc");
            if (!result.Success)
            {
                return;
            }
            foreach (object upload in result.Content)
            {
                // Each list item is turned back into JSON text and read as a string map to pick
                // out its uploadId.
                string uploadId = JsonConvert.DeserializeObject<Dictionary<string, string>>(upload.ToString())["uploadId"].ToString();
                try
                {
                    CloudDiskWebInterfaces.Main.AbortUploadParts(uploadId);
                    log.Info("取消分片上传接口：" + uploadId + " 成功");
                }
                catch
                {
                    log.Error("取消分片上传接口：" + uploadId + " 失败");
                }
            }
        }
        private void MateCloseHandler(object sender, IEventData eventData)
        {
            ModuleEventData evData = eventData as ModuleEventData;
            if (evData != null)
            {
                // Only the exact parameter "close" clears the saved CloudGlobal.CurParams; other
                // module-state messages are ignored.
                if (!string.IsNullOrEmpty(evData.EventParams) && evData.EventParams == "close")
                {
                    CloudGlobal.CurParams.Clear();
                }
            }
        }
        private void SetTokenHandler(object sender, IEventData eventData)
        {
            ModuleEventData evData = eventData as ModuleEventData;

            if (evData != null)
            {
                // The payload is a JSON object, and nothing changes unless it has a "Token" key,
                // even when it also carries a service or port.
                Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(evData.EventParams);
                object tokenValue = null;
                if (dict.TryGetValue("Token", out tokenValue))
                {
                    string service = dict.GetValue("service", null)?.ToString() ?? "";
                    // A non-blank service replaces Constants.BaseService, and the web client is
                    // re-pointed at Constants.BaseUrl before the token below is applied.
                    if (!string.IsNullOrWhiteSpace(service))
                    {
                        Constants.BaseService = service;
                        CloudDiskWebInterfaces.Main.SetSevice(Constants.BaseUrl);
                    }

                    // Prefixing "0" lets a null port parse: null gives "0", which becomes 0, and
                    // 8080 gives "08080", which becomes 8080; a non-numeric value throws
                    // FormatException.
                    Constants.MqHostPort = int.Parse("0" + dict.GetValue("port", 0)?.ToString());


                    string token = (tokenValue ?? "").ToString();
                    if (!string.IsNullOrEmpty(token))
                    {
                        // Only a changed token is stored, sent to the web client and announced as
                        // usable, so repeated identical messages do not resend the pipe notice.
                        if (token != CloudGlobal.Instance.Token)
                        {
                            CloudGlobal.Instance.Token = token;
                            CloudDiskWebInterfaces.Main.SetToken(token);
                            //callback token可用
                            SendTokenUsefuldMsg(true);
                        }
                        // Runs once per session, on the first non-empty token, whether or not that
                        // token changed.
                        if (isFirst)
                        {
                            AbrotUploadIds();
                            isFirst = false;
                        }
                    }
                }
            }

        }

        private void SetUserHandler(object sender, IEventData eventData)
        {

            ModuleEventData evData = eventData as ModuleEventData;

            if (evData != null)
            {
                string param = evData.EventParams;
                if (string.IsNullOrWhiteSpace(param)) return;
                // The whole payload is lower-cased, values included, before it is read as a
                // UserModel.
                param = param.ToLower();
                UserModel model = JsonConvert.DeserializeObject<UserModel>(param);
                log.Debug("SetUserHandler: " + model.Id.ToString() + "  CloudGlobal.CloudUserModel.Id:" + CloudGlobal.CloudUserModel.Id.ToString());
                // For a known, non-empty user, a different Id rebinds CloudGlobal, records the
                // login in the local store, marks the store ready, refreshes the list and hands
                // GetAllModel to BasicUtil.SetThreads; the same Id only restarts the timer.
                if (content != null && !model.IsEmpty())
                {
                    if (model.Id != CloudGlobal.CloudUserModel.Id)
                    {
                        CloudGlobal.CloudUserModel = model;
                        CloudGlobal.Bll.UpdateLoginUser(CloudGlobal.CloudUserModel.Id.ToString());
                        CloudGlobal.IsInitSqlEnd = true;
                        content.fileListContent.ReflesUI();
                        BasicUtil.SetThreads(content.fileListContent.GetAllModel);
                    }
                    content.StartTimerByTokenChanged();
                    return;
                }
                // Reached for an empty user or when content is missing: isFirst is reset so the
                // next token cancels leftover uploads again, and the store is marked not ready.
                isFirst = true;
                CloudGlobal.CloudUserModel = model;
                CloudGlobal.IsInitSqlEnd = false;
                if (content != null)
                {
                    content.LoginOut();
                    //未登录，直接通知光影token不可用
                    SendTokenUsefuldMsg(false);
                }
            }

        }
        /// <summary>
        /// 发送回调通知，告知光影token是否可用
        /// </summary>
        private void SendTokenUsefuldMsg(bool tokenUseful)
        {
            // Builds the pipe message from a "type" entry plus the token flag stored under the
            // string form of PipeMsgType.CLOUAMSHOWFILES, then serializes it to JSON for
            // PipeInterfaces.
            PPTDownloadFileMsg pPTInfosMsg = new PPTDownloadFileMsg()
            {
                Request = RequestType.IsCloudGetToken,
                TokenUseful = tokenUseful
            };

            Dictionary<string, object> dict = new Dictionary<string, object>
            {
                {"type", PipeMsgType.AMPROCESSMETHODS },
                {PipeMsgType.CLOUAMSHOWFILES.ToString(), pPTInfosMsg}
            };
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(dict), null, true);
        }

        #endregion
    }
}
