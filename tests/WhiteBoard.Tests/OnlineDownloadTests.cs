using System.Collections.Concurrent;
using Com.Zenvelin.Constant;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.WhiteBoard.Utils;
using EventCore;
using Xunit;

namespace WhiteBoard.Tests
{
    /// <summary>
    /// Download progress arrives on the bus as a ModuleEventData (id ModuleMsgType.OnlineDownloadSendMsg).
    /// </summary>
    public class OnlineDownloadTests
    {
        private static string Message(string type, string step, string progress, string remark)
        {
            return "{\"OnlineDownloadType\":\"" + type + "\",\"OnlineDownloadStep\":\"" + step + "\",\"ProgressValue\":\"" + progress + "\"" +
                (remark == null ? "" : ",\"StepRemark\":\"" + remark + "\"") + "}";
        }

        [Fact]
        public void ProgressMessage_IsParsed_AndBadOnesAreDropped()
        {
            var received = new BlockingCollection<OnlineDownloadHelper.OnlineDownloadInfo>();
            var helper = new OnlineDownloadHelper();
            helper.Initial(info => received.Add(info), types => { });
            try
            {
                // Missing StepRemark, then an unknown type: neither reaches the callback.
                EventBus.GetInstance().AsycTriggerId(new ModuleEventData(ModuleMsgType.OnlineDownloadSendMsg, Message("Math", "Download", "10", null)));
                EventBus.GetInstance().AsycTriggerId(new ModuleEventData(ModuleMsgType.OnlineDownloadSendMsg, Message("Nothing", "Download", "10", "x")));
                EventBus.GetInstance().AsycTriggerId(new ModuleEventData(ModuleMsgType.OnlineDownloadSendMsg, Message("Math", "ONLINE_DOWNLOAD_DOWNLOADING", "42", "downloading")));

                Assert.True(received.TryTake(out var info, 10000));
                Assert.Equal(Constants.OnlineDownloadTypes.Math, info.DownloadType);
                Assert.Equal(Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_DOWNLOADING, info.DownloadStep);
                Assert.Equal(42d, info.ProgressValue);
                Assert.Equal("downloading", info.StepRemark);
                Assert.False(info.IsCanUse);
            }
            finally
            {
                helper.Dispose();
            }
        }
    }
}
