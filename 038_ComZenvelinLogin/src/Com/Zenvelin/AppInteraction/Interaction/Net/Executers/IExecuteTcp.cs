using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.Interaction.Net.Executers;
using Com.Zenvelin.Net;
using System;

namespace Com.Zenvelin.AppInteraction.Interaction.Net.Executers
{
    /// <summary>
    /// TCP接口
    /// </summary>
    internal interface IExecuteTcp : IExecute
    {
        /// <summary>
        /// 执行请求事件（Func参数1为session，参数2为客户端连接时携带的消息）
        /// </summary>
        event Func<TCPSession, byte[], bool> ExecuteDoneEvent;
        /// <summary>
        /// 执行接口
        /// </summary>
        /// <param name="session">TCP的Session</param>
        /// <param name="mainMsg">消息体</param>
        void Excute(TCPSession session, NetMainMsg mainMsg);

        /// <summary>
        /// 初始化事件
        /// </summary>
        void InitEvent();
    }
}
