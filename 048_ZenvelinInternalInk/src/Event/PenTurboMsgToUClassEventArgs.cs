using System;

namespace Com.Zenvelin.Internal.Event
{
    /// <summary>
    /// 交给 UClass 转发的书写加速消息
    /// </summary>
    public class PenTurboMsgToUClassEventArgs : EventArgs
    {
        public PenTurboMsgToUClassEventArgs(string cmd, object json)
        {
            Cmd = cmd;
            Json = json;
        }

        public string Cmd { get; }

        /// <summary>
        /// 消息内容（ProtocolJsonData）
        /// </summary>
        public object Json { get; }
    }
}
