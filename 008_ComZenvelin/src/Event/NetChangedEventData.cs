/*
 * Event-bus payload with id 202 that reports whether the network is in error and, optionally, the
 * current IP; MQTTApp copies IsError into its IsNetError flag.
 */
using EventCore;

namespace Com.Zenvelin.Event
{
    //网络状态改变
    public class NetChangedEventData : EventData
    {
        private bool isError;
        private string curIp = null; //当前的IP，为空

        public bool IsError { get { return isError; } private set { isError = value; } }
        public string CurIp { get { return curIp; } private set { curIp = value; } }

        public override long EventId { get { return 202L; } }
        public NetChangedEventData()
        {
        }

        public NetChangedEventData(bool isError, string ip = null)
            : this()
        {
            IsError = isError;
            CurIp = ip;
        }
    }
}
