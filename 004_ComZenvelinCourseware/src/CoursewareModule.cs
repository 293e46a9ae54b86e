using Com.Zenvelin.Constant;
using Com.Zenvelin.Courseware.Dictionaries;
using Com.Zenvelin.Courseware.UIContent;
using Com.Zenvelin.Courseware.ViewModels;
using Com.Zenvelin.Courseware.WebInteraction;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Plugin;
using EventCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.Courseware
{
    /// <summary>
    /// 资源库内容模块：主程序从插件目录加载，按 Name "Courseware" 找到它，内容为 FileListContent。
    /// Init 订阅令牌(1)与登录用户(3)消息，UnInit 取消
    /// </summary>
    [Module, Guid("99dc96ff-6be9-4845-a27b-9b7155cbaba4")]
    public class CoursewareModule : ContentModule
    {
        private const long SetTokenEvent = ModuleMsgType.SetToken;
        private const long ModuleMsgEvent = ModuleMsgType.SetUserInfo;

        private bool isInit;
        private bool isSelect;
        private FileListContent content;

        public CoursewareModule()
        {
            FontIconValue = "icon_nav_courseware";
        }

        #region 模块信息
        public override UIElement Content
        {
            get { return content; }
        }

        public override string Name
        {
            get { return "Courseware"; }
        }

        public override string DisplayName
        {
            get { return SR.GetString("资源库"); }
        }

        public override double Index
        {
            get { return 2; }
        }

        public override ImageSource Icon
        {
            get { return null; }
        }

        public override bool IsSelect
        {
            get { return isSelect; }
            set
            {
                isSelect = value;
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

        #region 模块API
        public override bool Init()
        {
            if (isInit)
            {
                return true;
            }
            isInit = true;
            EventBus.GetInstance().Register(SetTokenEvent, SetTokenHandler);
            EventBus.GetInstance().Register(ModuleMsgEvent, SetUserHandler);
            content = new FileListContent();
            return true;
        }

        /// <summary>
        /// info 为令牌
        /// </summary>
        public override string SetInfo(int type, string info)
        {
            CoursewareGlobal.Instance.Token = info;
            CoursewareWebInterfaces.Main.SetToken(info);
            return null;
        }

        public override void UnInit()
        {
            if (!isInit)
            {
                return;
            }
            isInit = false;
            EventBus.GetInstance().UnRegister(SetTokenEvent, SetTokenHandler);
            EventBus.GetInstance().UnRegister(ModuleMsgEvent, SetUserHandler);
        }
        #endregion

        #region 事件处理
        /// <summary>
        /// 参数为 Json：Token、service、port；给了服务地址时先切换服务地址
        /// </summary>
        private void SetTokenHandler(object sender, IEventData eventData)
        {
            if (!(eventData is ModuleEventData evData) || string.IsNullOrWhiteSpace(evData.EventParams))
            {
                return;
            }
            try
            {
                Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(evData.EventParams);
                if (!dict.TryGetValue("Token", out object obj))
                {
                    return;
                }
                string service = dict.GetValue("service", null)?.ToString() ?? "";
                if (!string.IsNullOrWhiteSpace(service))
                {
                    Constants.BaseService = service;
                    CoursewareWebInterfaces.Main.SetSevice(Constants.BaseUrl);
                }
                SetInfo(0, (obj ?? "").ToString());
            }
            catch (Exception ex)
            {
                log.Error("Courseware SetTokenHandler", ex);
            }
        }

        /// <summary>
        /// 参数为登录用户的 Json，空用户表示已退出
        /// </summary>
        private void SetUserHandler(object sender, IEventData eventData)
        {
            if (!(eventData is ModuleEventData evData) || string.IsNullOrWhiteSpace(evData.EventParams))
            {
                return;
            }
            try
            {
                CoursewareGlobal.CoursewareUserModel = JsonConvert.DeserializeObject<CoursewareUserModel>(evData.EventParams);
            }
            catch (Exception ex)
            {
                log.Error("Courseware SetUserHandler", ex);
            }
        }
        #endregion
    }
}
