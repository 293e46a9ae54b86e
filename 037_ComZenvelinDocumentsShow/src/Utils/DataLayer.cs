/*
 * Connects the document-show module to the application's messaging. InitEvent registers a
 * named-pipe handler and the EventBus handlers, and UnInitEvent removes them. Token and user
 * events update GlobalProperty and the service and port constants, and an empty user closes every
 * open document. A path event opens a local file for playing, and pipe messages are passed on to
 * WhiteboardBackToDocumentHelper. The lazily created singleton holds no state of its own.
 */
using Com.Zenvelin.DataModel;
using Com.Zenvelin.DocumentsShow.Models;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using EventCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Com.Zenvelin.DocumentsShow.Utils
{
    public class DataLayer
    {
        private static DataLayer instance = null;
        public static DataLayer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DataLayer();
                }
                return instance;
            }
        }
        /// <summary>
        /// Handlers are registered for event ids 1 (token), 3 (user) and 305 (a document opened
        /// from the desktop to be played). UnInitEvent removes the same four.
        /// </summary>
        public void InitEvent()
        {
            Com.Zenvelin.NamedPipe.PipeInterfaces.Instances().Register(PipeHandler);
            EventBus.GetInstance().Register(1L, SetTokenHandler);
            EventBus.GetInstance().Register(3L, SetUserHandler);
            EventBus.GetInstance().Register(305L, OpenDocumentPlayHandler);
        }

        public void UnInitEvent()
        {
            Com.Zenvelin.NamedPipe.PipeInterfaces.Instances().UnRegister(PipeHandler);
            EventBus.GetInstance().UnRegister(1L, SetTokenHandler);
            EventBus.GetInstance().UnRegister(3L, SetUserHandler);
            EventBus.GetInstance().UnRegister(305L, OpenDocumentPlayHandler);
        }

        //桌面启动文档放映(主程序 StartLoading 发出，参数为文档路径)
        private void OpenDocumentPlayHandler(object sender, IEventData eventData)
        {
            // A payload that is not EventData<string>, or a blank path, is ignored.
            var docPath = (eventData as EventCore.EventData<string>)?.Content;
            if (!string.IsNullOrWhiteSpace(docPath))
            {
                DocumentShowHelper.Instance.ShowDocument(docPath, OpenDocSourceTypes.NativeFile);
            }
        }

        private void SetUserHandler(object sender, IEventData eventData)
        {
            // Non-module events and blank parameters are ignored.
            var mpoEvent = eventData as ModuleEventData;
            if (mpoEvent == null)
            { 
                return;
            }
            var userStr = mpoEvent.EventParams;
            if (string.IsNullOrWhiteSpace(userStr))
            { 
                return;
            }
            var userModel = JsonConvert.DeserializeObject<UserModel>(userStr);
            // An empty user is treated as a logout: it is stored and every open document is
            // closed. A non-empty user replaces the stored one only when its Id differs.
            if (userModel.IsEmpty())
            {
                GlobalProperty.Instance.UserInfo = userModel;
                DocumentShowHelper.Instance.CloseAllDocument();
            }
            else
            {
                if (userModel.Id != GlobalProperty.Instance.UserInfo.Id)
                {
                    GlobalProperty.Instance.UserInfo = userModel;
                }
            }
        }

        private void SetTokenHandler(object sender, IEventData eventData)
        {
            var mpoEvent = eventData as ModuleEventData;
            if (mpoEvent == null) 
            {
                return;
            }
            var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(mpoEvent.EventParams);
            object tokenObj = null;
            // Without a Token key the whole message is ignored, including service and port.
            if (!dict.TryGetValue("Token", out tokenObj))
            { 
                return;
            }
            // A blank service value keeps the previous BaseService.
            var serviceUrlStr = dict.GetValue("service", null)?.ToString() ?? "";
            if (!string.IsNullOrWhiteSpace(serviceUrlStr))
            {
                Constant.Constants.BaseService = serviceUrlStr;
            }
            // Prefixing "0" lets a missing or null port parse. The default 0 becomes "00", which
            // gives 0, while 8080 becomes "08080", which gives 8080.
            Constant.Constants.MqHostPort = int.Parse("0" + dict.GetValue("port", 0)?.ToString());
            var newToken = tokenObj?.ToString() ?? "";
            // An empty token clears both token and user. A non-empty token is written only when it
            // differs from the stored one.
            if (!string.IsNullOrEmpty(newToken))
            {
                if (newToken != GlobalProperty.Instance.Token)
                {
                    GlobalProperty.Instance.Token = newToken;
                }
            }
            else
            {
                GlobalProperty.Instance.Token = "";
                GlobalProperty.Instance.UserInfo = UserModel.Empty;
            }
        }

        private string PipeHandler(object sender, Int32 type, string msgParams)
        {
            try
            {
                // The WithReply bit is masked off, so a message sent with or without a reply
                // request reaches the same case.
                PipeMsgType pipeType = (PipeMsgType)((type & (int)PipeMsgType.WithReply) == (int)PipeMsgType.WithReply ? (type & ~((int)PipeMsgType.WithReply)) : type);
                switch (pipeType)
                {
                    case PipeMsgType.WhiteboardVisible:
                        WhiteboardBackToDocumentHelper.Instance.WhiteboardVisibleChanged(msgParams);
                        break;
                    case PipeMsgType.DLPNotifyPPTShareStatus:
                        WhiteboardBackToDocumentHelper.Instance.ActiveSlide(msgParams);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, and the handler returns an empty reply in every
                // case.
                LogUtil.Log.Error(string.Format(("DocumentsShow PipeHandler Error: " + ex.GetBaseException()), new object[0]));
            }
            return "";
        }
    }
}
