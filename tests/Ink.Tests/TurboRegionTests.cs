using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MateLuncher.Communication;
using MateLuncher.Data;
using MateLuncher.Data.Screen;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Ink.Tests
{
    // GlobalProperty holds registries keyed by WPF controls, so Mono cannot load it; this test builds
    // the same message that GlobalProperty.SendSingleTurboRegion sends (015's TurboRegionModel under
    // "regions", cmd turbo_region) and sends it the same way, through 033's ALVILIAClient, to a
    // local listener standing in for the RG-SCCS service.
    public class TurboRegionTests
    {
        private static byte[] ReadFrame(NetworkStream stream)
        {
            var buffer = new List<byte>();
            var chunk = new byte[4096];
            while (true)
            {
                int n = stream.Read(chunk, 0, chunk.Length);
                Assert.True(n > 0, "connection closed");
                buffer.AddRange(chunk.Take(n));
                var data = TcpHead.ReceiveTrans(buffer.ToArray(), out int next);
                if (data.Length >= TcpHead.HeadByteCount && TcpHead.CreateReceiveHead(data, out _, out _) == DataCheckType.Success)
                {
                    return data;
                }
            }
        }

        [Fact]
        public void SingleTurboRegionGoesToTheWritingServiceAsTurboRegionJson()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var client = new ALVILIAClient(IPAddress.Loopback, port, DevServiceId.WhiteBoard, DevServiceId.AcceleratedWriting, false);
            try
            {
                Assert.True(client.RunAsync());
                using (var server = listener.AcceptTcpClient())
                {
                    var stream = server.GetStream();
                    CreateReceiveHead(ReadFrame(stream), out TcpHead register);
                    Assert.Equal(1, register.GetDataType());

                    // The service answers the registration with the service index the client sends under.
                    var reply = TcpHead.CreateSendHead(DevServiceId.AcceleratedWriting, DevServiceId.WhiteBoard, new byte[] { 0x01, 0x00 }, new byte[] { 1 }, 0, 7).ToBytes();
                    stream.Write(reply, 0, reply.Length);
                    for (int i = 0; i < 100 && !client.Connected; i++)
                    {
                        Thread.Sleep(20);
                    }
                    Assert.True(client.Connected);

                    // As GlobalProperty.SendSingleTurboRegion(100, 50, 900, 600) builds it.
                    var regions = new List<TurboRegionModel> { new TurboRegionModel { RegionID = 3, Left = 100, Top = 50, Right = 900, Bottom = 600 } };
                    var json = new ProtocolJsonData<object>
                    {
                        Id = 12,
                        Cmd = CmdDataType.turbo_region,
                        Params = new Dictionary<string, object> { { "regions", regions } }
                    };
                    Assert.Null(client.SendJson(0, client.DST_ID, json.ToString(), 0, 1).Result);

                    CreateReceiveHead(ReadFrame(stream), out TcpHead head);
                    Assert.Equal(2, head.GetDataType());
                    Assert.Equal(DevServiceId.WhiteBoard.DEV_ID, head.SRC_ID.DEV_ID);
                    Assert.Equal(DevServiceId.ScreenID, head.DST_ID.DEV_ID);
                    Assert.Equal(5, head.DST_ID.ServiceID);
                    Assert.Equal(7, head.Service_Index);
                    Assert.Equal(1, head.Rule);
                    Assert.Equal(head.Pdu.Length + TcpHead.HeadByteCount, head.GetLen());

                    var sent = JObject.Parse(Encoding.UTF8.GetString(head.Pdu));
                    Assert.Equal("turbo_region", (string)sent["cmd"]);
                    Assert.Equal(12, (int)sent["id"]);
                    var region = sent["params"]["regions"].Single();
                    Assert.Equal(3, (int)region["regionID"]);
                    Assert.Equal(new[] { 100, 50, 900, 600 }, new[] { "l", "t", "r", "b" }.Select(k => (int)region[k]));
                }
            }
            finally
            {
                client.Close();
                listener.Stop();
            }
        }

        private static void CreateReceiveHead(byte[] data, out TcpHead head)
        {
            Assert.Equal(DataCheckType.Success, TcpHead.CreateReceiveHead(data, out head, out _));
        }
    }
}
