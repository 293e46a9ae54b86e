using System.Windows.Threading;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 界面线程消息处理
    /// </summary>
    public static class DispatcherHelper
    {
        /// <summary>
        /// 处理完当前界面线程队列中已有的消息再返回，使之前的界面改动立即生效
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(f =>
            {
                ((DispatcherFrame)f).Continue = false;
                return null;
            }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
