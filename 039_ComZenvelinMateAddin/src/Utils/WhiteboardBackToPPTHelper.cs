using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.DocumentsShow.Utils;
using Com.Zenvelin.MateAddin.Windows;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using log4net;
using Newtonsoft.Json;

namespace Com.Zenvelin.MateAddin.Utils
{
    /// <summary>
    /// 把PPT放映窗口告诉独立白板(BackType "PPT")，白板“返回PPT”时激活对应的放映
    /// </summary>
    public class WhiteboardBackToPPTHelper
    {
        #region 单例
        private static WhiteboardBackToPPTHelper instance;

        public static WhiteboardBackToPPTHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new WhiteboardBackToPPTHelper();
                }
                return instance;
            }
        }

        private WhiteboardBackToPPTHelper()
        {
        }
        #endregion

        private const string BackType = "PPT";

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 打开白板时所在的PPT，返回时优先激活
        /// </summary>
        private string backToPPT_OpenWhiteBoardKey = string.Empty;

        /// <summary>
        /// 从放映白板打开独立白板：发送所有放映窗口，并记下当前PPT
        /// </summary>
        public void OpenWhiteBoard(Window window)
        {
            SendPPTSlideHandlesToWhiteboard("OpenWhiteBoard");
            WhiteBoardWindow whiteBoardWindow = window as WhiteBoardWindow;
            if (whiteBoardWindow != null)
            {
                backToPPT_OpenWhiteBoardKey = whiteBoardWindow.PPTMateKey;
            }
        }

        /// <summary>
        /// 白板显示状态：PPT白板的互斥量存在时重新发送放映窗口
        /// </summary>
        public void WhiteboardVisibleChanged(string msgParams)
        {
            Dictionary<string, object> messageObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            object obj;
            WhiteboardType objEnum;
            Mutex exist;
            if (messageObject.TryGetValue("WhiteboardType", out obj) && Enum.TryParse(obj.ToString(), out objEnum)
                && objEnum == WhiteboardType.PPT
                && Mutex.TryOpenExisting("Mateluncher_" + objEnum.ToString(), out exist))
            {
                exist.Close();
                SendPPTSlideHandlesToWhiteboard("WhiteBoardShowed");
            }
        }

        /// <summary>
        /// 放映开始
        /// </summary>
        public void SlideShowBegin(IntPtr slideHandle)
        {
            SendMsg("SlideShowBegin", slideHandle.ToInt32());
        }

        /// <summary>
        /// 放映结束：没有其他放映时发送 AllSlideShowEnd
        /// </summary>
        public void SlideShowEnd(IntPtr slideHandle)
        {
            bool others = PPTMsgDeal.Instance.GetPPTVariableInfos().Any(p => p.IsSlideShowed && p.SlideShowHandle != slideHandle);
            SendMsg(others ? "SlideShowEnd" : "AllSlideShowEnd", slideHandle.ToInt32());
        }

        /// <summary>
        /// 激活白板返回的放映：消息指定的放映，其次打开白板时的PPT，再次最上层的放映
        /// </summary>
        public void ActiveSlide(string messageParam)
        {
            if (string.IsNullOrEmpty(messageParam))
            {
                return;
            }
            try
            {
                Dictionary<string, object> messageObject = JsonConvert.DeserializeObject<Dictionary<string, object>>(messageParam);
                if (!messageObject.ContainsKey("WhiteBoardBackToPPT") || messageObject["WhiteBoardBackToPPT"] == null
                    || !messageObject.ContainsKey("BackType") || messageObject["BackType"]?.ToString() != BackType)
                {
                    return;
                }
                List<PPTVariableInfo> shows = PPTMsgDeal.Instance.GetPPTVariableInfos().Where(p => p.IsSlideShowed).ToList();
                IntPtr handle = new IntPtr(Convert.ToInt32(messageObject["WhiteBoardBackToPPT"].ToString()));
                PPTVariableInfo target = shows.FirstOrDefault(p => p.SlideShowHandle == handle)
                    ?? shows.FirstOrDefault(p => p.PPTMateKey == backToPPT_OpenWhiteBoardKey)
                    ?? GetTopSlideShow(shows);
                if (target == null)
                {
                    return;
                }
                log.Info("BackToPPT_ActiveSlide: " + target.PPTFullName);
                ToolsHelper.DispatcherInvoke(() =>
                {
                    NativeMethods.SetForegroundWindow(target.SlideShowHandle);
                    WhiteBoardWindow window = PPTMsgDeal.Instance.GetWhiteBoardWindow(target.PPTMateKey);
                    if (window != null)
                    {
                        window.WindowState = WindowState.Normal;
                        window.Activate();
                    }
                });
            }
            catch (Exception e)
            {
                log.Error("BackToPPT_ActiveSlide Error: " + e.GetBaseException());
            }
        }

        /// <summary>
        /// 按窗口层次取最上层的放映
        /// </summary>
        private PPTVariableInfo GetTopSlideShow(List<PPTVariableInfo> shows)
        {
            PPTVariableInfo top = null;
            if (shows.Count > 0)
            {
                NativeMethods.EnumWindows((hwnd, lparam) =>
                {
                    top = shows.FirstOrDefault(p => p.SlideShowHandle == hwnd);
                    return top == null;
                }, 0);
            }
            return top;
        }

        /// <summary>
        /// 把当前的放映窗口发送给白板，句柄以“;”连接
        /// </summary>
        private void SendPPTSlideHandlesToWhiteboard(string msgKey)
        {
            List<IntPtr> handles = PPTMsgDeal.Instance.GetPPTVariableInfos().Where(p => p.IsSlideShowed && p.SlideShowHandle != IntPtr.Zero).Select(p => p.SlideShowHandle).ToList();
            if (handles.Count <= 0)
            {
                return;
            }
            SendMsg(msgKey, string.Join(";", handles));
        }

        private void SendMsg(string msgKey, object value)
        {
            var pipeMsg = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                {"type", PipeMsgType.ExcuteSelfEvent},
                {msgKey, value},
                {"BackType", BackType }
            });
            PipeInterfaces.Instances().SendMsg(pipeMsg);
        }
    }
}
