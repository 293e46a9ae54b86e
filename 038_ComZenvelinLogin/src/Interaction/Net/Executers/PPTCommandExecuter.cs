using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Com.Zenvelin.AppInteraction.Extentions;
using Com.Zenvelin.AppInteraction.Interaction.Net.Atttributes;
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.MQTTInteraction.Model;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Net;
using EventCore;
using Newtonsoft.Json;

namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    /// <summary>
    /// 手机遥控PPT：命令经管道转给PPT插件，插件发来的PPT状态(总线上的Info4Pipe)从命令来的那条路回给手机
    /// </summary>
    [Class(2003)]
    class PPTCommandExecuter : LogObject, IExecuteMq, IExecuteTcp
    {
        /// <summary>
        /// 管道上PPT插件的客户端名
        /// </summary>
        private const string MicrosoftOrWPSProcessName = "MicrosoftOrWPS";

        private static readonly Dictionary<string, PPTActionType> Actions = new Dictionary<string, PPTActionType>
        {
            { PPTConstants.Open, PPTActionType.Play },
            { PPTConstants.Close, PPTActionType.StopPlay },
            { PPTConstants.Previous, PPTActionType.Previous },
            { PPTConstants.Next, PPTActionType.Next },
            { PPTConstants.Jump, PPTActionType.Page },
            { PPTConstants.ReSync, PPTActionType.RequestInfo }
        };

        /// <summary>
        /// 最近一条命令来自TCP时的手机连接，来自MQTT时为null
        /// </summary>
        private TCPSession session;

        public event Func<TCPSession, byte[], bool> ExecuteDoneEvent;

        public event Action<string> ExecuteMqDoneEvent;

        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {
            this.session = session;
            SendToPPT(Encoding.UTF8.GetString(mainMsg.Body));
        }

        public void ExecuteMq(string msg)
        {
            session = null;
            SendToPPT(msg);
        }

        public void InitEvent()
        {
            EventBus.GetInstance().Register<Info4Pipe>(OnPPTInfo);
        }

        private void SendToPPT(string msg)
        {
            Log.Debug("PPT Command: " + msg);
            PPTMsg pptMsg = JsonConvert.DeserializeObject<PPTMsg>(msg);
            if (pptMsg == null || !Actions.TryGetValue(pptMsg.Transition ?? "", out PPTActionType action))
            {
                return;
            }
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "type", PipeMsgType.CLOUD_PPT },
                { "PPT", new Info4Pipe { InfoActionType = action, CurPageIndex = pptMsg.Page } }
            }), MicrosoftOrWPSProcessName);
        }

        private void OnPPTInfo(object sender, IEventData eventData)
        {
            var info = (Info4Pipe)eventData;
            string json = JsonConvert.SerializeObject(new PPTMsg
            {
                FileName = Path.GetFileName(info.FullName),
                Transition = info.CurPageIndex > 0 ? PPTConstants.Page : PPTConstants.Closed,
                Page = info.CurPageIndex,
                PageSum = info.TotalPageCount
            });
            if (session != null)
            {
                ExecuteDoneEvent?.Invoke(session, new NetMainMsg { MsgID = (int)MqttType.PubPPTState, Body = Encoding.UTF8.GetBytes(json) }.GetMsgStructBytes());
            }
            else
            {
                ExecuteMqDoneEvent?.Invoke(json);
            }
        }
    }
}
