using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MateLuncher.Data;
using QUARARIX.Communication;
using Xunit;
using M = MateLuncher.Communication;

namespace QUARARIX.Tests
{
    // ElroTia (the service's TCP<->serial bridge) on a loopback port, its serial port one end of a socat pty pair;
    // the test holds the other end as the device.
    public class BridgeFixture : IDisposable
    {
        private readonly PtyPair pty = new PtyPair();
        public readonly ElroTia Service;
        public readonly SerialPort Device;
        public readonly int Port;
        private readonly List<byte> buffer = new List<byte>();

        public BridgeFixture()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Service = new ElroTia(Port, pty.Port);
            Service.Start();
            Device = pty.Device;
            Device.ReadTimeout = 5000;
        }

        public void Write(TcpHead head) => Write(head.ToBytes());

        public void Write(byte[] bytes) => Device.Write(bytes, 0, bytes.Length);

        // Next whole frame the bridge wrote to the serial port.
        public TcpHead ReadFrame()
        {
            var chunk = new byte[4096];
            while (true)
            {
                var frames = Frames.Take(buffer);
                if (frames.Count > 0) return frames[0];
                int n = Device.Read(chunk, 0, chunk.Length);
                buffer.AddRange(chunk.Take(n));
            }
        }

        public void Dispose()
        {
            Service.Stop();
            pty.Dispose();
        }
    }

    public static class Frames
    {
        public static byte[] Src(byte dev, byte svc) => new byte[] { dev, svc };

        public static TcpHead Json(byte[] src, byte[] dst, string json, byte serviceIndex = 0, byte rule = 0)
            => TcpHead.CreateSendHead(src, dst, new byte[] { 0x00, 0x02 }, Encoding.UTF8.GetBytes(json), 0, serviceIndex, 0, rule);

        // Takes the complete frames off the front of buf, one at a time.
        public static List<TcpHead> Take(List<byte> buf)
        {
            var result = new List<TcpHead>();
            while (buf.Count >= 16)
            {
                var data = TcpHead.ReceiveTrans(buf.ToArray(), out var next);
                if (TcpHead.CreateReceiveHead(data, out var head, out _) != DataCheckType.Success) break;
                buf.RemoveRange(0, next);
                result.Add(head);
            }
            return result;
        }
    }

    // A raw TcpHead peer on the bridge's TCP port.
    public class Peer : IDisposable
    {
        private readonly TcpClient tcp = new TcpClient();
        private readonly List<TcpHead> received = new List<TcpHead>();
        public readonly byte[] SrcId;
        public byte Index;

        public Peer(int port, byte[] srcId)
        {
            SrcId = srcId;
            tcp.Connect(IPAddress.Loopback, port);
            new Thread(() =>
            {
                var buf = new List<byte>();
                var chunk = new byte[4096];
                try
                {
                    int n;
                    while ((n = tcp.GetStream().Read(chunk, 0, chunk.Length)) > 0)
                    {
                        buf.AddRange(chunk.Take(n));
                        var frames = Frames.Take(buf);
                        lock (received) received.AddRange(frames);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public List<TcpHead> Received { get { lock (received) return received.ToList(); } }

        public List<string> Texts => Received.Where(h => h.GetDataType() == 2).Select(h => Encoding.UTF8.GetString(h.Pdu)).ToList();

        public void Send(TcpHead head)
        {
            var bytes = head.ToBytes();
            tcp.GetStream().Write(bytes, 0, bytes.Length);
        }

        // Registers (MType 1, Service_Index 0) and returns the server's reply.
        public TcpHead Register()
        {
            Send(TcpHead.CreateSendHead(SrcId, new byte[] { 0x20, 0x05 }, new byte[] { 0x00, 0x01 }, new byte[] { 1 }));
            var reply = WaitFor(h => h.GetDataType() == 1);
            Index = reply.Service_Index;
            return reply;
        }

        public TcpHead WaitFor(Func<TcpHead, bool> match)
        {
            for (int i = 0; i < 500; i++)
            {
                var head = Received.FirstOrDefault(match);
                if (head != null) return head;
                Thread.Sleep(10);
            }
            return null;
        }

        public bool WaitForText(string text) => WaitFor(h => h.GetDataType() == 2 && Encoding.UTF8.GetString(h.Pdu) == text) != null;

        public void Dispose() => tcp.Close();
    }

    public class BridgeTests : IClassFixture<BridgeFixture>
    {
        private readonly BridgeFixture bridge;

        public BridgeTests(BridgeFixture bridge)
        {
            this.bridge = bridge;
        }

        [Fact]
        public void RegisteredPeerGetsItsIndexAndItsJsonComesOutOnSerial()
        {
            using (var a = new Peer(bridge.Port, Frames.Src(0x30, 1)))
            using (var b = new Peer(bridge.Port, Frames.Src(0x30, 1)))
            {
                var reply = a.Register();
                Assert.NotNull(reply);
                Assert.Equal((byte)1, reply.Service_Index);
                Assert.Equal(new byte[] { 1 }, reply.Pdu);
                Assert.Equal(new byte[] { 0x30, 1 }, reply.DST_ID);
                Assert.Equal(new byte[] { 0x20, 5 }, reply.SRC_ID);
                // A second peer of the same address gets the next index.
                Assert.Equal((byte)2, b.Register().Service_Index);

                a.Send(Frames.Json(a.SrcId, Frames.Src(0x20, 5), "{\"id\":1}", a.Index, 1));
                var frame = bridge.ReadFrame();
                Assert.Equal(new byte[] { 0x30, 1 }, frame.SRC_ID);
                Assert.Equal(new byte[] { 0x20, 5 }, frame.DST_ID);
                Assert.Equal((byte)1, frame.Service_Index);
                Assert.Equal("{\"id\":1}", Encoding.UTF8.GetString(frame.Pdu));
            }
        }

        [Fact]
        public void SerialFrameReachesOnlyThePeersItsRuleSelects()
        {
            using (var a = new Peer(bridge.Port, Frames.Src(0x40, 1)))
            using (var b = new Peer(bridge.Port, Frames.Src(0x40, 1)))
            using (var c = new Peer(bridge.Port, Frames.Src(0x40, 2)))
            using (var d = new Peer(bridge.Port, Frames.Src(0x41, 1)))
            {
                var peers = new[] { a, b, c, d };
                foreach (var p in peers) Assert.NotNull(p.Register());
                var dst = Frames.Src(0x40, 1);
                var cases = new (string text, byte rule, Peer[] to)[]
                {
                    ("r0", 0, new[] { b }),          // same address and index
                    ("r1", 1, new[] { a, b }),       // same address
                    ("r2", 2, new[] { a, b, c }),    // same first byte
                    ("r3", 3, peers),                // everyone
                };
                foreach (var item in cases)
                {
                    bridge.Write(Frames.Json(Frames.Src(0x20, 5), dst, item.text, b.Index, item.rule));
                    foreach (var p in item.to) Assert.True(p.WaitForText(item.text), item.text);
                }
                bridge.Write(Frames.Json(Frames.Src(0x20, 5), dst, "end", 0, 3));
                foreach (var p in peers) Assert.True(p.WaitForText("end"));
                foreach (var p in peers)
                {
                    var expected = cases.Where(x => x.to.Contains(p)).Select(x => x.text).Concat(new[] { "end" });
                    Assert.Equal(expected.OrderBy(x => x), p.Texts.OrderBy(x => x));
                }
            }
        }

        [Fact]
        public void FrameWithBadFcsIsDroppedAndTheNextOneStillArrives()
        {
            using (var a = new Peer(bridge.Port, Frames.Src(0x50, 1)))
            {
                Assert.NotNull(a.Register());
                var bad = Frames.Json(Frames.Src(0x20, 5), a.SrcId, "bad", 0, 1).ToBytes();
                bad[bad.Length - 1] ^= 0x01;
                var good = Frames.Json(Frames.Src(0x20, 5), a.SrcId, "good", 0, 1).ToBytes();
                bridge.Write(bad.Concat(good).ToArray());
                Assert.True(a.WaitForText("good"));
                Assert.DoesNotContain("bad", a.Texts);
            }
        }

        [Fact]
        public async Task MateLuncherClientRegistersAndExchangesJson()
        {
            var connected = new ManualResetEventSlim();
            var json = new ManualResetEventSlim();
            M.Models.JsonTypeData got = null;
            var client = new M.ALVILIAClient(IPAddress.Loopback, bridge.Port, DevServiceId.WhiteBoard, DevServiceId.AcceleratedWriting, false);
            client.ClientStateChangedEvent += s => { if (s == M.ClientState.Connected) connected.Set(); };
            client.JsonTypeDataEvent += (c, data) => { got = data; json.Set(); };
            try
            {
                Assert.True(client.RunAsync());
                Assert.True(connected.Wait(5000));
                Assert.True(client.Connected);
                Assert.NotEqual((byte)0, client.Service_Index);

                Assert.Null(await client.SendJson(0, DevServiceId.AcceleratedWriting, "{\"id\":5,\"cmd\":\"keeplive\"}", 0, 1));
                var frame = bridge.ReadFrame();
                Assert.Equal(DevServiceId.WhiteBoard.ToBytes(), frame.SRC_ID);
                Assert.Equal(DevServiceId.AcceleratedWriting.ToBytes(), frame.DST_ID);
                Assert.Equal(client.Service_Index, frame.Service_Index);

                bridge.Write(Frames.Json(DevServiceId.AcceleratedWriting.ToBytes(), DevServiceId.WhiteBoard.ToBytes(), "{\"id\":7,\"cmd\":\"keeplive_ack\"}", 0, 1));
                Assert.True(json.Wait(5000));
                Assert.Equal(7, got.JsonData.Id);
                Assert.Equal(CmdDataType.keeplive_ack, got.JsonData.Cmd);
            }
            finally
            {
                client.Close();
            }
        }
    }

    public class ServerClientTests
    {
        [Fact]
        public async Task ConcurrentLargeSendsToOneClientArriveWhole()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var peer = new Peer(((IPEndPoint)listener.LocalEndpoint).Port, Frames.Src(0x60, 1)))
            using (var client = new ALVILIAClient(listener.AcceptTcpClient()))
            {
                listener.Stop();
                // Each frame is longer than one 51200-byte write.
                var texts = Enumerable.Range(0, 4).Select(i => new string((char)('a' + i), 120000)).ToList();
                var errors = await Task.WhenAll(texts.Select(t => Task.Run(() => client.Send(Frames.Json(Frames.Src(0x20, 5), peer.SrcId, t, 0, 1)))));
                Assert.All(errors, Assert.Null);
                for (int i = 0; i < 500 && peer.Texts.Count < texts.Count; i++) Thread.Sleep(10);
                Assert.Equal(texts.OrderBy(x => x), peer.Texts.OrderBy(x => x));
            }
        }
    }
}
