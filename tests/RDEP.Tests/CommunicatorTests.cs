using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.SC.Network.RDEP.Crypto;
using Com.Zenvelin.SC.Network.RDEP.Handshake;
using Com.Zenvelin.SC.Network.RDEP.Packet;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;
using Xunit;

namespace RDEP.Tests
{
    // Two Communicators over a loopback TCP connection, the way the named-pipe/socket server joins them.
    public class CommunicatorTests : IDisposable
    {
        private readonly TcpClient client;
        private readonly TcpClient server;
        private readonly Communicator a;
        private readonly Communicator b;

        public CommunicatorTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            client = new TcpClient();
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            server = listener.AcceptTcpClient();
            listener.Stop();
            a = new Communicator(client.GetStream(), true);
            b = new Communicator(server.GetStream(), true);
        }

        public void Dispose()
        {
            a.Dispose();
            b.Dispose();
            client.Close();
            server.Close();
        }

        private static TextPacket Text(string text)
        {
            var packet = new TextPacket(TextType.Json);
            packet.Body.Text = text;
            return packet;
        }

        [Fact]
        public void TextAndFilePacketsReadBackOnThePeer()
        {
            byte[] data = Encoding.UTF8.GetBytes("file data 文件");
            var file = new FilePacket(FilePacketType.None);
            file.Body.FileName = "a.txt";
            file.Body.FileDate = new DateTime(2022, 7, 6, 0, 0, 0, DateTimeKind.Utc);
            file.Body.SetFileData(new MemoryStream(data), data.Length, false);

            a.Send(Text("{\"cmd\":\"keeplive\"}"));
            a.Send(file);

            var text = Assert.IsType<TextPacket>(b.Receive());
            Assert.Equal(TextType.Json, text.Header.TextType);
            Assert.Equal("{\"cmd\":\"keeplive\"}", text.Body.Text);

            var got = Assert.IsType<FilePacket>(b.Receive());
            Assert.Equal("a.txt", got.Body.FileName);
            Assert.Equal(file.Body.FileDate, got.Body.FileDate);
            var saved = new MemoryStream();
            got.SaveFile(saved);
            Assert.Equal(data, saved.ToArray());
        }

        private static void RunHandshake(IHandshakeProcessor processor, Communicator comm)
        {
            while (!processor.Completed)
            {
                processor.Handle(comm.Receive());
            }
        }

        [Fact]
        public async Task DefaultHandshakeCompletesOnBothSides()
        {
            var receiver = Task.Run(() =>
            {
                var p = new DefaultHandshakeProcessor(b, HandshakeRole.Receiver);
                RunHandshake(p, b);
                return p.Completed;
            });
            var initiator = new DefaultHandshakeProcessor(a, HandshakeRole.Initiator);
            RunHandshake(initiator, a);

            Assert.True(initiator.Completed);
            Assert.True(await receiver);
        }

        // After the AES handshake each side encrypts the head of a body (WriteEncryptStream) and
        // the peer decrypts it (ReadDecryptStream).
        [Fact]
        public async Task AesHandshakeThenEncryptedTextReadsBack()
        {
            byte[] password = Encoding.UTF8.GetBytes("pipe-password");
            var receiver = Task.Run(() => RunHandshake(new AESHandshakeProcessor(b, HandshakeRole.Receiver, password), b));
            RunHandshake(new AESHandshakeProcessor(a, HandshakeRole.Initiator, password), a);
            await receiver;
            Assert.NotNull(a.Encryptor);

            string longText = new string('x', 100) + "尾";
            a.Send(Text(longText));
            a.Send(Text("short"));
            b.Send(Text("reply"));

            Assert.Equal(longText, ((TextPacket)b.Receive()).Body.Text);
            Assert.Equal("short", ((TextPacket)b.Receive()).Body.Text);
            Assert.Equal("reply", ((TextPacket)a.Receive()).Body.Text);
        }

        // An empty body has nothing to encrypt: the packet still reaches the peer, in order.
        [Fact]
        public async Task AesHandshakeThenEmptyTextReadsBack()
        {
            byte[] password = Encoding.UTF8.GetBytes("pipe-password");
            var receiver = Task.Run(() => RunHandshake(new AESHandshakeProcessor(b, HandshakeRole.Receiver, password), b));
            RunHandshake(new AESHandshakeProcessor(a, HandshakeRole.Initiator, password), a);
            await receiver;

            a.Send(Text(""));
            a.Send(Text("next"));

            Assert.Equal("", ((TextPacket)b.Receive()).Body.Text);
            Assert.Equal("next", ((TextPacket)b.Receive()).Body.Text);
        }

        [Fact]
        public async Task AesHandshakeWithWrongPasswordFailsOnBothSides()
        {
            var receiver = Task.Run(() => RunHandshake(
                new AESHandshakeProcessor(b, HandshakeRole.Receiver, Encoding.UTF8.GetBytes("right")), b));
            Assert.Throws<RdepException>(() => RunHandshake(
                new AESHandshakeProcessor(a, HandshakeRole.Initiator, Encoding.UTF8.GetBytes("wrong")), a));
            await Assert.ThrowsAsync<RdepException>(() => receiver);
        }

        // Bytes before a header are skipped one at a time until the sync byte lines up.
        [Fact]
        public void JunkBeforeAHeaderIsSkipped()
        {
            var ms = new MemoryStream();
            ms.Write(new byte[] { 0x00, 0x12, 0x34 }, 0, 3);
            Text("after junk").WriteTo(ms);
            ms.Position = 0;

            using (var comm = new Communicator(ms, false))
            {
                Assert.Equal("after junk", ((TextPacket)comm.Receive()).Body.Text);
            }
        }

        // The connection ends in the middle of a body: no packet with a zero-filled tail is returned.
        [Fact]
        public void BodyCutShortByTheEndOfTheStreamIsNotReturned()
        {
            var ms = new MemoryStream();
            Text("{\"cmd\":\"keeplive\"}").WriteTo(ms);
            var cut = new MemoryStream(ms.ToArray(), 0, (int)ms.Length - 5);

            using (var comm = new Communicator(cut, false))
            {
                Assert.Throws<EndOfStreamException>(() => comm.Receive());
            }
        }
    }
}
