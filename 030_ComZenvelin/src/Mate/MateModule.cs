/*
 * Plugs the Mate whiteboard into the host as a content module, with its name, icon, sort index and
 * a FileListControl as its UI. Init runs once: it registers the token and user-info handlers on
 * the EventBus, then builds the content control. The host then pushes JSON through those handlers.
 * A token starts MQTT and loads file pages. User info points the file and cloud helpers at that
 * user's folders and refreshes the window. UnInit reverses this: it unregisters the handlers,
 * drops the content and tears down the pipe, MQTT, event bus, web and file-helper singletons.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

using log4net;
using Com.Zenvelin.Mate.ViewModels;
using Com.Zenvelin.Mate.Windows;
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.Constant;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.MateFiles.FileHelpers;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using EventCore;
using Com.Zenvelin.Mate.Msgs;
using Com.Zenvelin.MateFiles;
using Newtonsoft.Json;
using System.Collections.Generic;
using Com.Zenvelin.Mate.WebInteraction;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Mate.UIControls;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Extensions;

namespace Com.Zenvelin.Mate
{
    [Guid("f7ccf7e0-3ce5-48e4-b7fa-b90fae0022af"),Module]
    public class MateModule : ContentModule
    {
        private bool isInit = false;
        private FileListControl content;
        private readonly ImageSource icon;

        public override UIElement Content
        {
            get { return content; }
        }
        public override string Name
        {
            get { return "Mate"; }
        }
        public override string DisplayName
        {
            get { return SR.GetString("MateDisplayName"); }
        }
        public override double Index
        {
            get { return 3; }
        }
        public override ImageSource Icon
        {
            get { return icon; }
        }

        private bool isSelect;
        public override bool IsSelect
        {
            get { return isSelect; }
            // Raises a change for "FontIcon" rather than "IsSelect", so bindings on the font icon
            // re-evaluate when selection changes.
            set { isSelect = value; SetPropretyChanged(this, "FontIcon"); }
        }

        public double FontSize
        {
            get { return 22.59; }
        }
        public override bool IsInit
        {
            get { return isInit; }
        }

        public MateModule()
        {
            try
            {
                // If loading the icon throws, the error is only logged: Icon stays null and
                // FontIconValue is never assigned.
                var assemblyName = string.Format("pack://application:,,,/Com.Zenvelin.Mate;component/Image/icon.ico");
                this.icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(assemblyName));
                FontIconValue = "icon_nav_whiteboard";
            }
            catch (Exception ex)
            {
                log.Error("",ex);
            }
        }

        public override bool Init()
        {
            // Repeat calls return true without registering the handlers a second time.
            if (isInit)
                return true;
            isInit = true;

            // Handlers go on the bus before content exists, so an event arriving in between
            // reaches handlers that read content.
            InitEvent();
            content = new FileListControl();
            content.EditControlValue = new EditControl();
            return true;
        }

        public override string SetInfo(int type, string info)
        {
            // The type argument is ignored; any info string replaces the global token directly,
            // without the web-interface update the token event performs.
            MateGlobal.Instance.Token = info;
            return null;
        }
    
        public override void UnInit()
        {
            if (!isInit)
                return;
            isInit = false;

            UnInitEvent();
            content = null;
            PipeInterfaces.UnInstances();
            MqttInterfaces.UnInstances();
            EventBus.UnInstances();
            // Ordered after EventBus teardown; nothing here re-registers with the bus.
            WebInterfaces.Main.Dispose();
            FileHelper.UnInstances();
            log.Info("UnInit");
        }

        public ShowWindows GetMateWindow()
        {
            // Requires Init to have run, since content is null before Init and after UnInit.
            return content.ShowWindow;
        }

        public void ShowMateWindow()
        {
            if (content != null)
           content.ShowEmptyWhiteBoard();
        }
        private void InitEvent()
        {
            EventBus.GetInstance().Register(ModuleMsgType.SetToken, SetTokenHandler);
            EventBus.GetInstance().Register(ModuleMsgType.SetUserInfo, SetUserHandler);
        }

        private void UnInitEvent()
        {
            EventBus.GetInstance().UnRegister(ModuleMsgType.SetToken, SetTokenHandler);
            EventBus.GetInstance().UnRegister(ModuleMsgType.SetUserInfo, SetUserHandler);
        }

        private void SetTokenHandler(object sender, IEventData eventData)
        {
            if (eventData is ModuleEventData data)
            {
                Dictionary<string, object> map = JsonConvert.DeserializeObject<Dictionary<string, object>>(data.EventParams);

                // Payloads with no "Token" key are ignored entirely, including any service or port
                // they carry.
                if (map.TryGetValue("Token", out object mapValue))
                {
                    
                    var service = map.GetValue("service", null)?.ToString() ?? "";
                    if (!string.IsNullOrWhiteSpace(service))
                    {
                        Constants.BaseService = service;
                        WebInterfaces.Main.SetSevice(Constants.BaseUrl);
                    }
                    // Prefixing "0" keeps a missing or null port parsable. For example, 1883
                    // becomes "01883", which parses to 1883, and an absent port becomes "00",
                    // which parses to 0. A non-numeric value throws.
                    Constants.MqHostPort =int.Parse("0" + map.GetValue("port", 0)?.ToString());
                    string strToken = mapValue == null ? "" : mapValue.ToString();

                    if (!string.IsNullOrEmpty(strToken))
                    {
                        // The web layer is told only when the token actually changes. MQTT start
                        // and the page load below still run on every non-empty token.
                        if (strToken != MateGlobal.Instance.Token)
                        {
                            MateGlobal.Instance.Token = strToken;
                            WebInterfaces.Main.SetToken(strToken);
                        }

                        MqttInterfaces.Instances();
                        if (MateGlobal.Instance.CurrentFile == null)
                            BasicUtil.SetThreads(content.GetFilePages);
                    }
                    else
                    {
                        // An empty or null token clears the stored token but leaves MQTT and the
                        // web token as they were.
                        MateGlobal.Instance.Token = strToken;
                    }
                }
            }

        }
       
        private void SetUserHandler(object sender, IEventData eventData)
        {
            if (eventData is ModuleEventData data)
            {
                if (string.IsNullOrWhiteSpace(data.EventParams))
                {
                    return;
                }
                UserModel userInfo = JsonConvert.DeserializeObject<UserModel>(data.EventParams);
                // FileHelper.Init ignores repeat calls until FileHelper.UnInstances, so a later
                // user keeps the first user's cache folders.
                FileHelper.Instances().Init(userInfo.Id);
                CloudHelper.Instances().Init(userInfo.Id);
                if (log.IsDebugEnabled)
                { log.Debug("SetUserHandler" + userInfo.Id); }
                MateGlobal.Instance.UserInfo = userInfo;
                GlobalConfig.SetParams("UserInfo", userInfo);

                // An empty user drops the open file and resets the window. A real user in
                // screen-logout mode re-binds the first EditControl's bus handlers instead.
                if (userInfo.IsEmpty())
                {
                    MateGlobal.Instance.CurrentFile = null;
                    if (content != null)
                        content.ResetShowWindow();
                }
                else
                {
                    if (log.IsDebugEnabled)
                    { log.Debug("SetUserHandler userInfo NotEmpty"); }

                    if (Constants.IsScreenLogoutMode && content != null && content.ShowWindow != null)
                    {
                        var editControls = ControlsTool.GetChildObjects<EditControl>(content.ShowWindow);
                        if (editControls.Count > 0)
                        {
                            var edit = editControls.First();
                            edit.UnInitEvent();
                            edit.InitEventBus();

                        }
                    }
                }
                if (content != null)
                {
                    content.StartTimerByTokenChanged();
                }
                if (!MateGlobal.Instance.IsUpdateWhiteBoard)
                {
                    // Loads pages through a new, separate FileListControl rather than the module's
                    // content.
                    BasicUtil.SetThreads(new FileListControl().GetFilePages);
                }
            }
        }
    }
}
