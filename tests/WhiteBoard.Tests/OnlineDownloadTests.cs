using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Com.Zenvelin.Constant;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.WhiteBoard.Utils;
using EventCore;
using Newtonsoft.Json;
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

        private class Hub : PipeInterfaces
        {
            public readonly BlockingCollection<(int Type, string Msg)> Received = new BlockingCollection<(int, string)>();

            public Hub()
            {
                Init();
                Register((sender, type, msg) => { Received.Add((type, msg)); return ""; });
            }
        }

        /// <summary>
        /// The toolbar's download button asks LoginMain (the hub server) with the type its handler takes,
        /// and when no progress comes the button of that same tool is given back.
        /// </summary>
        [Fact]
        public void DownloadRequest_ReachesLoginMain_AndASilentDownloadTimesOut()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var timedOut = new BlockingCollection<List<Constants.OnlineDownloadTypes>>();
            var helper = new OnlineDownloadHelper();
            helper.Initial(info => { }, types => timedOut.Add(types));
            using (var loginMain = new Hub())
            {
                try
                {
                    loginMain.Start(port, true);
                    PipeInterfaces.Instances().PipeClientName = "VelriVan";
                    PipeInterfaces.Instances().Start(port);
                    var watch = Stopwatch.StartNew();
                    while (!loginMain.CheckClientConnteced("VelriVan") && watch.ElapsedMilliseconds < 15000)
                    {
                        Thread.Sleep(50);
                    }

                    helper.SendStartDownloadMsg(Constants.OnlineDownloadTypes.Mathboard);

                    Assert.True(loginMain.Received.TryTake(out var request, 10000));
                    Assert.Equal((int)PipeMsgType.MATE_MSG_REQ_ONLINE_DOWNLOAD, request.Type);
                    Assert.Equal("Mathboard", JsonConvert.DeserializeObject<Dictionary<string, object>>(request.Msg)["OnlineDownloadType"]);

                    Assert.True(timedOut.TryTake(out var types, 25000));
                    Assert.Contains(Constants.OnlineDownloadTypes.Mathboard, types);
                    Assert.DoesNotContain(Constants.OnlineDownloadTypes.ClassInCourse, types);
                }
                finally
                {
                    helper.Dispose();
                    PipeInterfaces.UnInstances();
                }
            }
        }
    }
}
