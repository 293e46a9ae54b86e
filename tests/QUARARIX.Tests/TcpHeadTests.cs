using System.Collections.Generic;
using System.Linq;
using QUARARIX.Communication;
using Xunit;
using M = MateLuncher.Communication;
using MateLuncher.Data;

namespace QUARARIX.Tests
{
    public class TcpHeadTests
    {
        [Fact]
        public void EscapeAndFcsRoundTrip()
        {
            // SRC, PDU, and (through MLen/FCS) the header carry 0xFE and 0xFD, which must be escaped after byte 0.
            var pdu = new byte[] { 0x7B, 0xFE, 0xFD, 0x01, 0xFD, 0x02, 0x7D };
            var head = TcpHead.CreateSendHead(new byte[] { 0xFE, 0x01 }, new byte[] { 0x20, 0xFD }, new byte[] { 0x00, 0x02 }, pdu, 0, 3, 0, 1);
            var wire = head.ToBytes();
            Assert.Equal(0xFE, wire[0]);
            Assert.DoesNotContain((byte)0xFE, wire.Skip(1));

            var data = TcpHead.ReceiveTrans(wire, out var next);
            Assert.Equal(wire.Length, next);
            Assert.Equal(DataCheckType.Success, TcpHead.CreateReceiveHead(data, out var back, out _));
            Assert.Equal(new byte[] { 0xFE, 0x01 }, back.SRC_ID);
            Assert.Equal(new byte[] { 0x20, 0xFD }, back.DST_ID);
            Assert.Equal(2, back.GetDataType());
            Assert.Equal(pdu.Length + 16, back.GetLen());
            Assert.Equal((byte)3, back.Service_Index);
            Assert.Equal((byte)1, back.Rule);
            Assert.Equal(pdu, back.Pdu);

            // 033's client side writes the very same bytes for the same frame.
            var client = M.TcpHead.CreateSendHead(new DevServiceId(0xFE, 0x01), new DevServiceId(0x20, 0xFD), new byte[] { 0x02, 0x00 }, pdu, 0, 3, 0, 1);
            Assert.Equal(wire, client.ToBytes());

            // One flipped byte makes the FCS fail.
            data[data.Length - 1] ^= 0x40;
            Assert.Equal(DataCheckType.FcsError, TcpHead.CreateReceiveHead(data, out _, out _));
        }
    }
}
