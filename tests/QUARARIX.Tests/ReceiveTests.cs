using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using MateLuncher.Data;
using QUARARIX.Communication;
using Xunit;
using M = MateLuncher.Communication;

namespace QUARARIX.Tests
{
    // A socat pty pair: Port is the side the client under test opens, Device the test's side.
    public class PtyPair : IDisposable
    {
        [DllImport("__Internal")]
        private static extern void mono_config_parse_memory(string buffer);

        private readonly Process socat;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "quararix-" + Guid.NewGuid().ToString("N"));
        public readonly string Port;
        public readonly SerialPort Device;

        public PtyPair()
        {
            // Mono's SerialPort sets DTR/RTS on open, an ioctl a pty refuses: map that one call to isatty for this process
            // (the lib entry is repeated after it so the rest of MonoPosixHelper stays where it is).
            mono_config_parse_memory("<configuration><dllmap dll=\"MonoPosixHelper\"><dllentry dll=\"libc.so.6\" name=\"set_signal\" target=\"isatty\"/></dllmap>"
                + "<dllmap dll=\"MonoPosixHelper\" target=\"$mono_libdir/libMonoPosixHelper.so\"/></configuration>");
            Directory.CreateDirectory(dir);
            Port = Path.Combine(dir, "ttyS");
            string ttyDev = Path.Combine(dir, "ttyDev");
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={ttyDev}") { UseShellExecute = false });
            for (int i = 0; i < 100 && !(File.Exists(Port) && File.Exists(ttyDev)); i++) Thread.Sleep(50);
            Device = new SerialPort(ttyDev, 115200);
            Device.Open();
        }

        public void Write(byte[] bytes) => Device.Write(bytes, 0, bytes.Length);

        public void Dispose()
        {
            Device.Close();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(dir, true);
        }
    }

    // Frames cut short ahead of a whole frame: each is dropped once the next frame's sync byte is there.
    public class TruncatedFrameTests
    {
        private static readonly byte[] Screen = { 0x20, 0x05 };
        private static readonly byte[] Board = { 0x30, 0x01 };

        // A frame cut inside its header, then one cut inside its payload (its length field asks for more), then a whole frame.
        private static byte[] CutThenWhole(TcpHead whole)
        {
            var cut = Frames.Json(Screen, Board, "{\"id\":1,\"cmd\":\"keeplive\",\"params\":\"cut\"}", 0, 1).ToBytes();
            return cut.Take(8).Concat(cut.Take(24)).Concat(whole.ToBytes()).ToArray();
        }

        [Fact]
        public void BridgeSerialPassesTheFrameAfterTruncatedOnes()
        {
            using (var bridge = new BridgeFixture())
            using (var a = new Peer(bridge.Port, Frames.Src(0x51, 1)))
            {
                Assert.NotNull(a.Register());
                bridge.Write(CutThenWhole(Frames.Json(Screen, a.SrcId, "good", 0, 1)));
                Assert.True(a.WaitForText("good"));
            }
        }

        [Fact]
        public void ServerSideClientPassesTheFrameAfterTruncatedOnes()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var peer = new TcpClient())
            {
                peer.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                using (var client = new ALVILIAClient(listener.AcceptTcpClient()))
                {
                    listener.Stop();
                    var got = new ManualResetEventSlim();
                    client.MsgEvent += h => { if (Encoding.UTF8.GetString(h.Pdu) == "good") got.Set(); };
                    client.Start();
                    var bytes = CutThenWhole(Frames.Json(Board, Screen, "good", 0, 1));
                    peer.GetStream().Write(bytes, 0, bytes.Length);
                    Assert.True(got.Wait(5000));
                }
            }
        }

        [Fact]
        public void MateLuncherClientPassesTheRegisterReplyAfterTruncatedFrames()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new M.ALVILIAClient(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port, DevServiceId.WhiteBoard, DevServiceId.AcceleratedWriting, false);
            var connected = new ManualResetEventSlim();
            client.ClientStateChangedEvent += s => { if (s == M.ClientState.Connected) connected.Set(); };
            try
            {
                Assert.True(client.RunAsync());
                using (var server = listener.AcceptTcpClient())
                {
                    listener.Stop();
                    var reply = TcpHead.CreateSendHead(Screen, DevServiceId.WhiteBoard.ToBytes(), new byte[] { 0x00, 0x01 }, new byte[] { 3 }, 0, 3);
                    var bytes = CutThenWhole(reply);
                    server.GetStream().Write(bytes, 0, bytes.Length);
                    Assert.True(connected.Wait(5000));
                    Assert.Equal((byte)3, client.Service_Index);
                }
            }
            finally
            {
                client.Close();
            }
        }

        [Fact]
        public void MateLuncherSerialClientPassesTheFrameAfterTruncatedOnes()
        {
            using (var pty = new PtyPair())
            {
                var client = new M.SerialPortClient(pty.Port, DevServiceId.WhiteBoard, DevServiceId.Screen);
                var got = new ManualResetEventSlim();
                client.JsonTypeDataEvent += (c, data) => { if (data.JsonData.Id == 7) got.Set(); };
                try
                {
                    Assert.True(client.Run(out var error), error);
                    pty.Write(CutThenWhole(Frames.Json(Screen, Board, "{\"id\":7,\"cmd\":\"keeplive_ack\"}", 0, 1)));
                    Assert.True(got.Wait(5000));
                }
                finally
                {
                    client.Close();
                }
            }
        }
    }

    public class MateLuncherSerialClientTests
    {
        [Fact]
        public void RunAgainAfterCloseReceives()
        {
            using (var pty = new PtyPair())
            {
                var client = new M.SerialPortClient(pty.Port, DevServiceId.WhiteBoard, DevServiceId.Screen);
                var got = new ManualResetEventSlim();
                client.JsonTypeDataEvent += (c, data) => { if (data.JsonData.Id == 8) got.Set(); };
                try
                {
                    Assert.True(client.Run(out var error), error);
                    client.Close();
                    Assert.True(client.Run(out error), error);
                    pty.Write(Frames.Json(new byte[] { 0x20, 0x05 }, new byte[] { 0x30, 0x01 }, "{\"id\":8,\"cmd\":\"keeplive_ack\"}", 0, 1).ToBytes());
                    Assert.True(got.Wait(5000));
                    Assert.True(client.SerialPort.IsOpen);
                }
                finally
                {
                    client.Close();
                }
            }
        }
    }

    public class SerialPortClientTests
    {
        [Fact]
        public void RunAgainAfterCloseReceives()
        {
            using (var pty = new PtyPair())
            {
                var client = new SerialPortClient(pty.Port);
                var got = new ManualResetEventSlim();
                client.MsgEvent += h => { if (Encoding.UTF8.GetString(h.Pdu) == "again") got.Set(); };
                try
                {
                    Assert.True(client.Run(out var error), error);
                    client.Close();
                    Assert.True(client.Run(out error), error);
                    pty.Write(Frames.Json(new byte[] { 0x20, 0x05 }, new byte[] { 0x30, 0x01 }, "again", 0, 1).ToBytes());
                    Assert.True(got.Wait(5000));
                }
                finally
                {
                    client.Close();
                }
            }
        }
    }
}
