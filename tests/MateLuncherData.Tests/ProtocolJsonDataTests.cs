using MateLuncher.Data;
using MateLuncher.Data.Common;
using Newtonsoft.Json;
using Xunit;
using Q = QUARARIX.Data;

namespace MateLuncherData.Tests
{
    // The JSON envelopes of 015 (MateLuncher.Data) and 044 (QUARARIX.Data): cmd by name, nulls left out.
    public class ProtocolJsonDataTests
    {
        [Fact]
        public void MateEnvelopeRoundTripsAndLeavesOutNulls()
        {
            var data = new ProtocolJsonData<KeepliveModel> { Id = 7, Cmd = CmdDataType.keeplive_ack, Params = new KeepliveModel { time = 42 } };

            string json = data.ToString();
            Assert.Equal("{\"id\":7,\"cmd\":\"keeplive_ack\",\"params\":{\"time\":42}}", json);

            data.Status = DataState.success;
            var back = JsonConvert.DeserializeObject<ProtocolJsonData<KeepliveModel>>(data.ToString());
            Assert.Equal(CmdDataType.keeplive_ack, back.Cmd);
            Assert.Equal(42, back.Params.time);
            Assert.Equal(DataState.success, back.Status);
            Assert.Null(back.Reason);
        }

        [Fact]
        public void QuararixEnvelopeRoundTripsAndLeavesOutNulls()
        {
            var data = new Q.ProtocolJsonData<Q.QUARARIXStateModel> { Id = 3, Cmd = Q.CmdDataType.QUARARIX_State, Status = Q.DataState.fail };

            string json = data.ToString();
            Assert.Equal("{\"id\":3,\"cmd\":\"QUARARIX_State\",\"status\":\"fail\"}", json);

            data.Params = new Q.QUARARIXStateModel { ErrorCode = 5, Error = "port" };
            var back = JsonConvert.DeserializeObject<Q.ProtocolJsonData<Q.QUARARIXStateModel>>(data.ToString());
            Assert.Equal(Q.CmdDataType.QUARARIX_State, back.Cmd);
            Assert.Equal(Q.DataState.fail, back.Status);
            Assert.Equal("port", back.Params.Error);
        }

        [Fact]
        public void UnknownCmdNameReadsBackAsNone()
        {
            const string json = "{\"id\":1,\"cmd\":\"no_such_cmd\"}";
            Assert.Equal(CmdDataType.None, JsonConvert.DeserializeObject<ProtocolJsonData<object>>(json).Cmd);
            Assert.Equal(Q.CmdDataType.None, JsonConvert.DeserializeObject<Q.ProtocolJsonData<object>>(json).Cmd);
        }

        // ToBytes writes {DEV_ID, ServiceID} (TcpHead sends that pair); the byte[] constructor reads the same order.
        [Fact]
        public void DevServiceIdBytesRoundTrip()
        {
            var back = new DevServiceId(DevServiceId.SiderBar.ToBytes());
            Assert.Equal(DevServiceId.ScreenID, back.DEV_ID);
            Assert.Equal(8, back.ServiceID);
        }
    }
}
