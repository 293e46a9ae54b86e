using System.IO;
using System.Net.Sockets;
using System.Text;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Net;
using Xunit;

namespace Login.Tests
{
    /// <summary>
    /// The new-style file transfer (3001's port): each requested file is sent over its own connection to the shared listener.
    /// </summary>
    [Collection("Login")]
    public class FileTransferTests
    {
        [Fact]
        public void TwoFilesRequestedBeforeEitherConnects_BothArrive()
        {
            Directory.CreateDirectory(Constants.TcpTempFileDirPath);
            byte[] first = Encoding.ASCII.GetBytes("first photo");
            byte[] second = Encoding.ASCII.GetBytes("second photo");
            int port = 0, port2 = 0;
            try
            {
                Assert.True(FileTransferServer.Instance.StartTask(new FileTransRequest { RequestId = 1, FileName = "first.jpg", FileSize = first.Length }, ref port));
                Assert.True(FileTransferServer.Instance.StartTask(new FileTransRequest { RequestId = 2, FileName = "second.jpg", FileSize = second.Length }, ref port2));
                Assert.Equal(port, port2);
                foreach (byte[] data in new[] { first, second })
                {
                    using (var client = new TcpClient("127.0.0.1", port))
                    {
                        client.GetStream().Write(data, 0, data.Length);
                    }
                    // The phone sends one file after the other: two connections at once could complete the two
                    // pending accepts in either order.
                    Assert.True(TestEnv.WaitFor(() => File.Exists(Path.Combine(Constants.TcpTempFileDirPath, "first.jpg")), 5000));
                }
                Assert.True(TestEnv.WaitFor(() => File.Exists(Path.Combine(Constants.TcpTempFileDirPath, "second.jpg")), 5000));
                Assert.Equal("first photo", File.ReadAllText(Path.Combine(Constants.TcpTempFileDirPath, "first.jpg")));
            }
            finally
            {
                FileTransferServer.Instance.Stop();
            }
        }
    }
}
