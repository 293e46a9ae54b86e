/*
 * Tags a class with a message number, which the handler lookup matches to choose the class for
 * that message.
 */
using System;

namespace Com.Zenvelin.AppInteraction.Interaction.Net.Atttributes
{
    [AttributeUsage(AttributeTargets.Class)]
    class ClassAttribute:Attribute
    {
        private int msgId;

        public int MsgId
        {
            get { return msgId; }
            set { msgId = value; }
        }
        
        public ClassAttribute(int msgID)
        {
            this.msgId = msgID;
        }
    }
}
