/*
 * Replies to an incoming TCP message with an empty-bodied message of ID 1001, serializing it and
 * passing the bytes with the session to ExecuteDoneEvent subscribers.
 */
using Com.Zenvelin.AppInteraction.Extentions;
using Com.Zenvelin.AppInteraction.Interaction.Net;
using Com.Zenvelin.AppInteraction.Interaction.Net.Atttributes;
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Net;
using System;

namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    [Class(1001)]
    class HeartBeatExecuter : IExecuteTcp
    {
        /// <summary>
        /// Handlers get the session and the reply bytes; their bool result is not read here.
        /// </summary>
        public event Func<TCPSession, Byte[], bool> ExecuteDoneEvent;

        public void Excute(TCPSession session, NetMainMsg mainMsg)
        {

            if (ExecuteDoneEvent != null)
            {
                //存在就触发

                NetMainMsg retMsg = new NetMainMsg();
                retMsg.Body = new Byte[0];
                // Reply ID matches the 1001 in the Class attribute.
                retMsg.MsgID = 1001;

                Byte[] buffer = retMsg.GetMsgStructBytes();
                ExecuteDoneEvent(session, buffer);
            }
        }

        /// <summary>
        /// Nothing is set up here, so replies go out only once something subscribes to
        /// ExecuteDoneEvent.
        /// </summary>
        public void InitEvent()
        {
        }
    }
}
