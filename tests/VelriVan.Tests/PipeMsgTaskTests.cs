using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Com.Zenvelin.Cloud.Event;
using Com.Zenvelin.Event;
using Com.Zenvelin.Mate.Event;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.VelriVan.MessageCenter;
using Com.Zenvelin.VelriVan.TaskCenter;
using EventCore;
using Newtonsoft.Json;
using Xunit;

namespace VelriVan.Tests
{
    /// <summary>
    /// VelriVan's PipeMsgTask on the process's pipe client (PipeInterfaces.Instances(), as LoginAppTask starts it),
    /// connected to a hub on a loopback port that plays LoginMain and sends with 008's Send* message types.
    /// (App/ParseArgs and ToolModules can't be tested here: App derives from WPF's Application, and 003's Module
    /// holds an ImageSource field, so Mono loads neither without PresentationFramework/PresentationCore.)
    /// </summary>
    public class PipeMsgTaskTests : IClassFixture<PipeMsgTaskTests.LoginMainHub>
    {
        public class LoginMainHub : PipeInterfaces, IDisposable
        {
            public readonly BlockingCollection<(int Type, string Msg)> Received = new BlockingCollection<(int, string)>();
            private readonly ITask task;

            public LoginMainHub()
            {
                Init();
                Register((sender, type, msg) => { Received.Add((type, msg)); return ""; });
                int port = FreePort();
                Start(port, true);
                PipeInterfaces.Instances().Start(port);
                Assert.True(WaitFor(() => CheckClientConnteced(PipeInterfaces.Instances().PipeClientName)));
                // as StartLoading.StartTask does
                task = new PipeMsgTask();
                task.Init();
            }

            public void Send(PipeMsgType type, Dictionary<string, object> msg)
            {
                msg["type"] = (uint)type | (uint)PipeMsgType.FromService;
                SendMsg(JsonConvert.SerializeObject(msg));
            }

            public new void Dispose()
            {
                task.Dispose();
                PipeInterfaces.UnInstances();
                base.Dispose();
            }
        }

        private readonly LoginMainHub hub;

        public PipeMsgTaskTests(LoginMainHub hub)
        {
            this.hub = hub;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool WaitFor(Func<bool> condition, int timeoutMs = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < timeoutMs)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        /// <summary>What the modules get on the bus under eventId once the hub has sent msg.</summary>
        private string ToModule(long eventId, Dictionary<string, object> msg)
        {
            var got = new BlockingCollection<string>();
            BusEventHanlder handler = (sender, data) => got.Add(((ModuleEventData)data).EventParams);
            EventBus.GetInstance().Register(eventId, handler);
            try
            {
                hub.SendMsg(JsonConvert.SerializeObject(msg));
                return got.TryTake(out string json, 15000) ? json : null;
            }
            finally
            {
                EventBus.GetInstance().UnRegister(eventId, handler);
            }
        }

        [Fact]
        public void NetErrorFromLoginMain_IsTriggeredToTheModules()
        {
            var changes = new BlockingCollection<bool>();
            BusEventHanlder handler = (sender, data) => changes.Add(((NetChangedEventData)data).IsError);
            EventBus.GetInstance().Register<NetChangedEventData>(handler);
            try
            {
                hub.SendNetError(true);
                Assert.True(changes.TryTake(out bool isError, 15000) && isError);
                hub.SendNetError(false);
                Assert.True(changes.TryTake(out isError, 15000) && !isError);
            }
            finally
            {
                EventBus.GetInstance().UnRegister<NetChangedEventData>(handler);
            }
        }

        [Fact]
        public void OpenCloud_RelayedByLoginMain_OpensTheResourceWindowOnTheCloud()
        {
            // App.OpenCloud's message, which LoginMain relays unchanged
            string json = ToModule(ModuleMsgType.OpenResource, new Dictionary<string, object> { { "type", PipeMsgType.MsgTypeExeOpenCloud } });
            Assert.Equal(2, JsonConvert.DeserializeObject<ParentHandleModel>(json).Type);
        }

        [Fact]
        public void AltimeterModeFromLoginMain_GoesToTheConnectModule()
        {
            // as LoginMain's Send2WhiteBoard sends it
            var msg = new Dictionary<string, object> { { "type", PipeMsgType.PIPE_PACK | PipeMsgType.ALIMETER }, { "AlimeterWhiteBoard", new InfoOnAlimeterWhiteBoard { Mode = 3 } } };
            Assert.Equal(3, JsonConvert.DeserializeObject<InfoOnAlimeterWhiteBoard>(ToModule(ModuleMsgType.InfoOnAlimeterWhiteBoard, msg)).Mode);
        }

        [Fact]
        public void TokenFromLoginMain_GoesToTheModules_AndVelriVanAsksForTheVersion()
        {
            var toModules = new BlockingCollection<string>();
            BusEventHanlder handler = (sender, data) => toModules.Add(((ModuleEventData)data).EventParams);
            EventBus.GetInstance().Register(ModuleMsgType.SetToken, handler);
            try
            {
                hub.Send(PipeMsgType.PushToken, new Dictionary<string, object> { { "service", "127.0.0.1" }, { "port", 1884 }, { "Token", "t-1" } });

                Assert.True(toModules.TryTake(out string tokenMsg, 15000));
                var sent = JsonConvert.DeserializeObject<Dictionary<string, object>>(tokenMsg);
                Assert.Equal("t-1", sent["Token"]);
                Assert.Equal("127.0.0.1", sent["service"]);
                Assert.True(WaitFor(() => GlobalProperty.Instance.Token == "t-1"));
                Assert.True(WaitFor(() => hub.Received.Any(x => (x.Type & ~0x1000) == (int)PipeMsgType.CheckVersion)));
            }
            finally
            {
                EventBus.GetInstance().UnRegister(ModuleMsgType.SetToken, handler);
            }
        }

        [Fact]
        public void OpenResourceFromTheWhiteboard_GoesToTheResourceHandler_AsAParentHandleModel()
        {
            var opened = new BlockingCollection<string>();
            BusEventHanlder handler = (sender, data) => opened.Add(((ModuleEventData)data).EventParams);
            EventBus.GetInstance().Register(ModuleMsgType.OpenResource, handler);
            try
            {
                // as the whiteboard asks for the resource window (008 puts IsOpen on the wire inverted: 0 = open)
                hub.SendWhiteOpenResource(true, 42, true, 100d, 200d, 2880, 1620, true, null, true);

                Assert.True(opened.TryTake(out string json, 15000));
                var model = JsonConvert.DeserializeObject<ParentHandleModel>(json);
                Assert.Equal(0, model.Type);
                Assert.Equal(new IntPtr(42), model.Handle);
                Assert.True(model.HandWriteStatus && model.IsPPT && model.IsLoginOpen);
                Assert.Equal(100d, model.Point.X);
                Assert.Equal(200d, model.Point.Y);
                Assert.Equal(2880d, model.ParentSize.Width);
            }
            finally
            {
                EventBus.GetInstance().UnRegister(ModuleMsgType.OpenResource, handler);
            }
        }
    }
}
