using System.Collections.Concurrent;
using System.Collections.Generic;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.SC.Network.RDEP;
using Newtonsoft.Json;
using Xunit;

namespace Messaging.Tests
{
    /// <summary>
    /// The hub over TCP on a loopback port: a server as LoginMain starts it and named clients as the
    /// other programs start them. Each hub is its own instance here (a process holds one through
    /// Instances()).
    /// </summary>
    [Collection("Messaging")]
    public class PipeHubTests
    {
        private class Hub : PipeInterfaces
        {
            public readonly BlockingCollection<(object Sender, int Type, string Msg)> Received = new BlockingCollection<(object, int, string)>();

            public Hub(string name = null)
            {
                Init();
                PipeClientName = name;
                Register((sender, type, msg) => { Received.Add((sender, type, msg)); return ""; });
            }
        }

        private static string Msg(uint type, string key, object value)
        {
            return JsonConvert.SerializeObject(new Dictionary<string, object> { { "type", type }, { key, value } });
        }

        /// <summary>
        /// Clients leave first and the server sees them go before it stops, as when the programs close.
        /// </summary>
        private static void Leave(Hub server, params Hub[] clients)
        {
            foreach (var client in clients)
            {
                client.Dispose();
                Assert.True(TestEnv.WaitFor(() => !server.CheckClientConnteced(client.PipeClientName)));
            }
        }

        [Fact]
        public void MessageToAName_ReachesThatClientOnly_AndUnknownTypesReachTheServerHandlers()
        {
            int port = TestEnv.FreePort();
            using (var server = new Hub())
            using (var a = new Hub("VelriVan"))
            using (var b = new Hub("MateAddin"))
            {
                server.Start(port, true);
                // One after the other, as the programs start.
                a.Start(port);
                Assert.True(TestEnv.WaitFor(() => server.CheckClientConnteced("VelriVan")));
                b.Start(port);
                Assert.True(TestEnv.WaitFor(() => server.CheckClientConnteced("MateAddin")));

                uint type = (uint)PipeMsgType.PushToken | (uint)PipeMsgType.FromService;
                server.SendMsg(Msg(type, "Token", "t-1"), "VelriVan");
                Assert.True(a.Received.TryTake(out var got, 10000));
                Assert.Equal((int)type, got.Type);
                Assert.Equal("t-1", JsonConvert.DeserializeObject<Dictionary<string, object>>(got.Msg)["Token"]);
                Assert.False(b.Received.TryTake(out _, 1000));

                // The hub hands every type but the name handshake to its handlers, with the sender's connection.
                b.SendMsg(Msg(3999, "Data", "x"));
                Assert.True(server.Received.TryTake(out var unknown, 10000));
                Assert.Equal(3999, unknown.Type);
                Assert.IsType<Communicator>(unknown.Sender);
                Assert.Contains("\"Data\":\"x\"", unknown.Msg);
                Assert.Empty(server.Received);
                Leave(server, a, b);
            }
        }

        [Fact]
        public void MessageToANameNotYetConnected_IsHeldUntilItsHandshake()
        {
            int port = TestEnv.FreePort();
            using (var server = new Hub())
            using (var late = new Hub("Altimeter"))
            {
                server.Start(port, true);
                server.SendMsg(Msg((uint)PipeMsgType.Logout, "NeedToShowLoginWindow", 1), "Altimeter");
                Assert.False(server.CheckClientConnteced("Altimeter"));

                late.Start(port);
                Assert.True(late.Received.TryTake(out var got, 10000));
                Assert.Equal((int)PipeMsgType.Logout, got.Type);
                Leave(server, late);
            }
        }

        private static bool Accepts(int port)
        {
            try
            {
                using (var probe = new System.Net.Sockets.TcpClient())
                {
                    probe.Connect("127.0.0.1", port);
                    return true;
                }
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void ListeningServer_StartedOnAnotherPort_ListensOnTheNewPort()
        {
            int first = TestEnv.FreePort();
            int second = TestEnv.FreePort();
            var server = new PipeServer();
            try
            {
                Assert.True(server.Start(first, true));
                Assert.True(server.Start(second, true));
                Assert.True(Accepts(second));
                Assert.False(Accepts(first));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ListeningServer_ReStart_ListensAgain()
        {
            int port = TestEnv.FreePort();
            var server = new PipeServer();
            try
            {
                Assert.True(server.Start(port, true));
                server.ReStart();
                Assert.True(Accepts(port));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ListeningServer_AfterAClientLeft_StartsAgainOnTheSameAndOnAnotherPort()
        {
            int first = TestEnv.FreePort();
            int second = TestEnv.FreePort();
            var server = new PipeServer();
            var left = new System.Threading.ManualResetEventSlim();
            server.DisConnected += (sender, e) => left.Set();
            try
            {
                Assert.True(server.Start(first, true));
                // A peer that connects and leaves at once.
                Assert.True(Accepts(first));
                Assert.True(left.Wait(10000));
                Assert.True(server.Start(first, true));
                Assert.True(server.Start(second, true));
                Assert.True(Accepts(second));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void TcpClientStart_OnAPortNobodyListensOn_ReturnsFalse()
        {
            using (var client = new TCPClient())
            {
                Assert.False(client.Start("127.0.0.1", TestEnv.FreePort(), 1));
            }
        }
    }
}
