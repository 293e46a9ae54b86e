using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json;
using SollaRo;
using SollaRo.Applications;
using Xunit;

namespace SollaRo.Tests
{
    [CollectionDefinition("AddIn")]
    public class AddInCollection : ICollectionFixture<TestEnv>
    {
    }

    /// <summary>
    /// The add-in as ThisAddIn_Startup joins it (less the WPF App): the PowerPoint stand-in with one presentation, the
    /// controller, and the pipe client "MicrosoftOrWPS" with the MateAddin message handler, connected to a hub that
    /// stands for LoginMain on a loopback port.
    /// </summary>
    public class TestEnv : IDisposable
    {
        public class Hub : PipeInterfaces
        {
            public readonly BlockingCollection<(int Type, Dictionary<string, object> Msg)> Received = new BlockingCollection<(int, Dictionary<string, object>)>();

            public Hub()
            {
                Init();
                Register((sender, type, msg) => { Received.Add((type, JsonConvert.DeserializeObject<Dictionary<string, object>>(msg))); return ""; });
            }

            /// <summary>
            /// The next message of this type; null after 10 s.
            /// </summary>
            public Dictionary<string, object> Next(PipeMsgType type)
            {
                while (Received.TryTake(out var got, 10000))
                {
                    if ((got.Type & ~(int)PipeMsgType.Encode) == (int)type)
                    {
                        return got.Msg;
                    }
                }
                return null;
            }
        }

        public const string PPTClientName = "MicrosoftOrWPS";

        public readonly Application App;
        public readonly Presentation Presentation;
        public readonly Hub Server = new Hub();
        private readonly MateAddinMsgDealHelper mateAddinMsgDealHelper = new MateAddinMsgDealHelper();

        public TestEnv()
        {
            string local = AppDomain.CurrentDomain.BaseDirectory;
            string data = Path.Combine(Path.GetTempPath(), "SollaRoTests" + Guid.NewGuid().ToString("N"));
            FileUtil.WriteSysIni(new Dictionary<string, string> { { "DataFolder", data } }, Path.Combine(local, "Config", "config.ini"), "Default");

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server.Start(port, true);

            App = new Application();
            new ThisAddIn(App);
            OfficeApplication.GetInstance().Init(App);
            PipeInterfaces.Instances().PipeClientName = PPTClientName;
            mateAddinMsgDealHelper.Initial();
            PipeInterfaces.Instances().Start(port);
            Assert.True(WaitFor(() => Server.CheckClientConnteced(PPTClientName)));

            Presentation = App.Presentations.Add();
            Presentation.Slides.Add(1, PpSlideLayout.ppLayoutBlank);
            Presentation.Slides.Add(2, PpSlideLayout.ppLayoutBlank);
            Presentation.Slides[1].Select();
        }

        public PPTVariableInfo Info => OfficeApplication.GetInstance().GetPPTVarInfo(Presentation);

        public void Dispose()
        {
            mateAddinMsgDealHelper.Dispose();
            PipeInterfaces.UnInstances();
            Server.Dispose();
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return condition();
        }
    }
}
