using Com.Zenvelin.AppInteraction.Extentions;
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Net;
using Com.Zenvelin.Utils;
using System.Collections.Generic;

namespace Com.Zenvelin.AppInteraction.Interaction.Net
{
    /// <summary>
    /// 把一个TCP服务收到的字节流按客户端拼成NetMainMsg，逐条交给ExecuterManager
    /// </summary>
    public class NetMsgProcesser
    {
        /// <summary>
        /// 控制通道
        /// </summary>
        public static NetMsgProcesser InstanceControl { get; } = new NetMsgProcesser();

        /// <summary>
        /// 文件通道
        /// </summary>
        public static NetMsgProcesser InstanceFile { get; } = new NetMsgProcesser();

        private readonly Dictionary<TCPSession, List<byte>> buffers = new Dictionary<TCPSession, List<byte>>();

        public void OnReceived(TCPSession session, byte[] data)
        {
            List<NetMainMsg> msgs = new List<NetMainMsg>();
            lock (buffers)
            {
                if (!buffers.TryGetValue(session, out List<byte> buffer))
                {
                    buffer = new List<byte>();
                    buffers[session] = buffer;
                }
                buffer.AddRange(data);
                NetMainMsg msg;
                while ((msg = buffer.TakeMsg()) != null)
                {
                    msgs.Add(msg);
                }
            }
            // 同一客户端的消息按到达顺序执行
            foreach (var msg in msgs)
            {
                LogUtil.Log.Debug($"NetMsgProcesser 收到消息: {msg.MsgID} {session}");
                ExecuterManager.Instance.Execute(session, msg);
            }
        }

        public void OnDisconnected(TCPSession session)
        {
            lock (buffers)
            {
                buffers.Remove(session);
            }
        }

        /// <summary>
        /// 清除所有未组成消息的数据
        /// </summary>
        public void ClearAllData()
        {
            lock (buffers)
            {
                buffers.Clear();
            }
        }
    }
}
