using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Com.Zenvelin.AppInteraction.Extentions;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Interaction.Net;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.NamedPipe;
using EventCore;
using Newtonsoft.Json;
using Xunit;

namespace Login.Tests
{
    /// <summary>
    /// The phone's control channel as LoginMain runs it: AppInteract's TCP server, NetMsgProcesser framing, ExecuterManager
    /// choosing the executer by its [Class(id)], the reply going back through GlobalProperty.ControlServer.
    /// </summary>
    [Collection("Login")]
    public class ControlChannelTests : IDisposable
    {
        private readonly TcpClient client;
        private readonly List<byte> received = new List<byte>();

        public ControlChannelTests()
        {
            AppInteract.Istance.IniTcpServers();
            client = new TcpClient("127.0.0.1", GlobalProperty.Instance.ControlServerPort);
        }

        public void Dispose()
        {
            client.Close();
            AppInteract.UnIstance();
        }

        private void Send(NetMainMsg msg)
        {
            byte[] bytes = msg.GetMsgStructBytes();
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        private NetMainMsg Receive(int timeoutMs = 5000)
        {
            client.ReceiveTimeout = timeoutMs;
            NetMainMsg msg;
            byte[] buffer = new byte[4096];
            while ((msg = received.TakeMsg()) == null)
            {
                try
                {
                    int count = client.GetStream().Read(buffer, 0, buffer.Length);
                    if (count <= 0) return null;
                    received.AddRange(buffer.Take(count));
                }
                catch (IOException)
                {
                    return null;
                }
            }
            return msg;
        }

        private static void RecordFile(long requestId, string fileName)
        {
            // 3001 (FileAddExecuter) records the name before opening the new-style transfer, whose FileTransferTask holds a
            // progress window field and so cannot load under Mono; the record is made directly here.
            var recorder = typeof(AppInteract).Assembly.GetType("Com.Zenvelin.Login.Interaction.Net.Executers.FileTransportRecorder");
            object instance = recorder.GetProperty("Instance").GetValue(null);
            recorder.GetMethod("AddFile").Invoke(instance, new object[] { requestId, new FileTransRequest { RequestId = requestId, FileName = fileName } });
        }

        private void SendSlices(long requestId, byte[][] slices, IEnumerable<int> order)
        {
            foreach (int i in order)
            {
                Send(new NetMainMsg { MsgID = 3002, RequestID = requestId, SliceIndex = i, SliceCount = slices.Length, Body = slices[i] });
                var reply = Receive();
                Assert.Equal(3002, reply.MsgID);
                var response = JsonConvert.DeserializeObject<FileTransResponse>(Encoding.UTF8.GetString(reply.Body));
                Assert.Equal(i, response.SliceIndex);
                Assert.Equal(0, response.ResultCode);
            }
        }

        [Fact]
        public void Heartbeat_IsAnsweredByItsExecuter_AndAnIdWithoutExecuterGetsNoReply()
        {
            Send(new NetMainMsg { MsgID = 1001 });
            var reply = Receive();
            Assert.NotNull(reply);
            Assert.Equal(1001, reply.MsgID);
            Assert.Empty(reply.Body);

            Send(new NetMainMsg { MsgID = 9999 });
            Assert.Null(Receive(1000));
        }

        private class PipeClient : PipeInterfaces
        {
            public readonly BlockingCollection<string> Received = new BlockingCollection<string>();

            public PipeClient()
            {
                Init();
                Register((sender, type, msg) => { Received.Add(msg); return ""; });
            }
        }

        [Fact]
        public void PPTCommand_ReachesTheAddInsPipeClient_AndTheAddInsStateGoesBackToThePhone()
        {
            // LoginMain's pipe hub and the add-in's client on a free loopback port; 2003's bus handler as InitService sets it
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            PipeInterfaces.Instances().Start(port, true);
            var addIn = new PipeClient { PipeClientName = "MicrosoftOrWPS" };
            addIn.Start(port);
            var manager = typeof(AppInteract).Assembly.GetType("Com.Zenvelin.AppInteraction.Interaction.Net.Executers.ExecuterManager");
            manager.GetMethod("InitInstanceEvent").Invoke(manager.GetProperty("Instance").GetValue(null), new object[] { 2003 });
            try
            {
                Send(new NetMainMsg { MsgID = 2003, Body = Encoding.UTF8.GetBytes("{\"transition\":\"jump\",\"page\":3}") });
                Assert.True(addIn.Received.TryTake(out string text, 10000));
                var msg = JsonConvert.DeserializeObject<Dictionary<string, object>>(text);
                Assert.Equal((long)PipeMsgType.CLOUD_PPT, msg["type"]);
                var command = JsonConvert.DeserializeObject<Info4Pipe>(msg["PPT"].ToString());
                Assert.Equal(PPTActionType.Page, command.InfoActionType);
                Assert.Equal(3, command.CurPageIndex);

                // the add-in's reply as MainViewModel.OnPPTMsgRecevied puts it on the bus
                EventBus.GetInstance().AsycTriggerAction(new Info4Pipe { InfoActionType = PPTActionType.ResoponseInfo, FullName = Path.Combine("ppt", "lesson.pptx"), CurPageIndex = 3, TotalPageCount = 5 });
                var reply = Receive();
                Assert.Equal(2004, reply.MsgID);
                var state = JsonConvert.DeserializeObject<PPTMsg>(Encoding.UTF8.GetString(reply.Body));
                Assert.Equal("page", state.Transition);
                Assert.Equal("lesson.pptx", state.FileName);
                Assert.Equal(3, state.Page);
                Assert.Equal(5, state.PageSum);
            }
            finally
            {
                addIn.Dispose();
                PipeInterfaces.UnInstances();
            }
        }

        [Fact]
        public void FileSlices_ArriveInAnyOrder_AndAreMergedInSliceOrder()
        {
            long requestId = DateTime.Now.Ticks;
            RecordFile(requestId, "merged.bin");
            // Twelve slices, so a text sort of the slice names ("10" before "2") would show.
            byte[][] slices = Enumerable.Range(0, 12).Select(i => Encoding.ASCII.GetBytes("part" + i + ";")).ToArray();
            SendSlices(requestId, slices, Enumerable.Range(0, 12).Reverse());

            Send(new NetMainMsg { MsgID = 3003, RequestID = requestId, Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new FileTransResponse { RequestId = requestId })) });
            var reply = Receive();
            Assert.Equal(3003, reply.MsgID);
            var response = JsonConvert.DeserializeObject<FileTransResponse>(Encoding.Default.GetString(reply.Body));
            Assert.Equal(requestId, response.RequestId);
            Assert.Equal(0, response.ResultCode);

            string merged = Path.Combine(Constants.TcpTempFileDirPath, "merged.bin");
            Assert.Equal(string.Concat(slices.Select(Encoding.ASCII.GetString)), File.ReadAllText(merged));
            Assert.False(Directory.Exists(Path.Combine(Constants.TcpTempFileDirPath, requestId.ToString())));
        }

        [Fact]
        public void AMergeWhoseFileNameLeavesTheTempFolder_WritesNothing_AndIsNotAnswered()
        {
            long requestId = DateTime.Now.Ticks + 1;
            string outside = Path.Combine("..", "evil" + requestId + ".bin");
            RecordFile(requestId, outside);
            SendSlices(requestId, new[] { Encoding.ASCII.GetBytes("x") }, new[] { 0 });

            Send(new NetMainMsg { MsgID = 3003, RequestID = requestId, Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new FileTransResponse { RequestId = requestId })) });
            Assert.Null(Receive(1500));
            Assert.False(File.Exists(Path.GetFullPath(Path.Combine(Constants.TcpTempFileDirPath, outside))));
            // The slices stay for a merge under a valid name.
            Assert.True(File.Exists(Path.Combine(Constants.TcpTempFileDirPath, requestId.ToString(), "0")));
        }
    }
}
