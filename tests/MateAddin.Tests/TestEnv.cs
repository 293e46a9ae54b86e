using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using Xunit;

namespace MateAddin.Tests
{
    [CollectionDefinition("MateAddin")]
    public class MateAddinCollection : ICollectionFixture<TestEnv>
    {
    }

    /// <summary>
    /// MateAddin's pipe client connected, as App.OnStartup connects it, to a hub standing for LoginMain on a loopback port;
    /// the data folder points at a temp folder.
    /// </summary>
    public class TestEnv : IDisposable
    {
        public class Hub : PipeInterfaces
        {
            private readonly BlockingCollection<(int Type, Dictionary<string, object> Msg)> received = new BlockingCollection<(int, Dictionary<string, object>)>();

            public Hub()
            {
                Init();
                Register((sender, type, msg) => { received.Add((type, JsonConvert.DeserializeObject<Dictionary<string, object>>(msg))); return ""; });
            }

            /// <summary>
            /// The next message of this type; null after 10 s.
            /// </summary>
            public Dictionary<string, object> Next(PipeMsgType type)
            {
                while (received.TryTake(out var got, 10000))
                {
                    if ((got.Type & ~(int)PipeMsgType.Encode) == (int)type)
                    {
                        return got.Msg;
                    }
                }
                return null;
            }
        }

        public readonly Hub Server = new Hub();

        public TestEnv()
        {
            string data = Path.Combine(Path.GetTempPath(), "MateAddinTests" + Guid.NewGuid().ToString("N"));
            FileUtil.WriteSysIni(new Dictionary<string, string> { { "DataFolder", data } }, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "config.ini"), "Default");

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server.Start(port, true);
            PipeInterfaces.Instances().Start(port, false);
            SpinWait.SpinUntil(() => PipeInterfaces.Instances().IsConnected, 10000);
        }

        public void Dispose()
        {
            PipeInterfaces.UnInstances();
            Server.Dispose();
        }
    }
}
