using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Com.Zenvelin.Constant;
using Com.Zenvelin.MateAddin.Models;
using Com.Zenvelin.MateAddin.Utils;
using Com.Zenvelin.MsgCore;
using EventCore;
using Newtonsoft.Json;
using Xunit;

namespace MateAddin.Tests
{
    /// <summary>
    /// Download progress as LoginMain sends it: App.OnlineDownloadSendMsg passes it on as an AppInitAll event, and
    /// OnlineDownloadHelper (the download box) parses it and reports a download that has gone quiet.
    /// </summary>
    [Collection("MateAddin")]
    public class OnlineDownloadTests : IDisposable
    {
        private readonly OnlineDownloadHelper helper = new OnlineDownloadHelper();
        private readonly BlockingCollection<OnlineDownloadHelper.OnlineDownloadInfo> progress = new BlockingCollection<OnlineDownloadHelper.OnlineDownloadInfo>();
        private readonly BlockingCollection<List<Constants.OnlineDownloadTypes>> timeouts = new BlockingCollection<List<Constants.OnlineDownloadTypes>>();

        private readonly TestEnv env;

        public OnlineDownloadTests(TestEnv env)
        {
            this.env = env;
            helper.Initial(progress.Add, timeouts.Add);
        }

        public void Dispose()
        {
            helper.Dispose();
        }

        private static void Send(object type, object step, object value, string remark = "")
        {
            var msg = new Dictionary<string, object> { { "OnlineDownloadType", type }, { "OnlineDownloadStep", step }, { "ProgressValue", value } };
            if (remark != null) msg["StepRemark"] = remark;
            EventBus.GetInstance().AsycTriggerId(new ModuleEventData((long)EventTypeEnum.AppInitAll, JsonConvert.SerializeObject(msg)));
        }

        private OnlineDownloadHelper.OnlineDownloadInfo NextProgress()
        {
            Assert.True(progress.TryTake(out var info, 5000));
            return info;
        }

        [Fact]
        public void ProgressIsParsed_AndADownloadThatGoesQuietTimesOut()
        {
            // LoginMain sends every field but "type" as a string.
            Send("Stamp", "ONLINE_DOWNLOAD_DOWNLOADING", "30");
            var info = NextProgress();
            Assert.Equal(Constants.OnlineDownloadTypes.Stamp, info.DownloadType);
            Assert.Equal(Constants.OnlineDownloadSteps.ONLINE_DOWNLOAD_DOWNLOADING, info.DownloadStep);
            Assert.Equal(30d, info.ProgressValue);

            // A finished download leaves the watch; one still running is reported once after 10 s without news.
            Send("Stamp", "ONLINE_DOWNLOAD_COMPLETED", "100", "done");
            Assert.Equal(Constants.OnlineDownloadSteps.CompleteSuccess, NextProgress().DownloadStep);
            Send("CEFSHARP", "ONLINE_DOWNLOAD_INSTALLING", "99");
            Assert.Equal(Constants.OnlineDownloadTypes.CefSharp, NextProgress().DownloadType);

            Assert.False(timeouts.TryTake(out _, 9000));
            Assert.True(timeouts.TryTake(out var quiet, 15000));
            Assert.Equal(new List<Constants.OnlineDownloadTypes> { Constants.OnlineDownloadTypes.CefSharp }, quiet);
        }

        [Fact]
        public void DownloadRequest_ReachesLoginMain_UnderTheTypeItsHandlerTakes()
        {
            helper.SendStartDownloadMsg(Constants.OnlineDownloadTypes.WEBPAGE);

            var request = env.Server.Next(Com.Zenvelin.NamedPipe.PipeMsgType.MATE_MSG_REQ_ONLINE_DOWNLOAD);
            Assert.NotNull(request);
            Assert.Equal("WEBPAGE", request["OnlineDownloadType"]);
        }

        [Fact]
        public void AnIncompleteOrUnknownMessage_IsDropped()
        {
            Send("Stamp", "ONLINE_DOWNLOAD_DOWNLOADING", "10", null);
            Send("NoSuchTool", "ONLINE_DOWNLOAD_DOWNLOADING", "10");
            Send("Stamp", "ONLINE_DOWNLOAD_DOWNLOADING", "ten");
            Assert.False(progress.TryTake(out _, 1500));
        }
    }
}
