using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Com.Zenvelin.WhiteBoard;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.MsgModel;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using EventCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WhiteBoard.Tests
{
    /// <summary>
    /// Sync messages as the canvas raises them and 030's MqttInterfaces receives them (by bus id).
    /// </summary>
    public class SyncMessageTests
    {
        [Fact]
        public void PastedShapes_ReachTheShapeBatchHandler()
        {
            var received = new BlockingCollection<IEventData>();
            BusEventHanlder handler = (s, e) => received.Add(e);
            long batchId = new ShapesEventData().EventId;
            EventBus.GetInstance().Register(batchId, handler);
            try
            {
                var pasted = new CopyShapesEventData(this) { PageId = "page1" };
                var shape = new ShapeEventData(EventBusConst.EVENT_VALUE_ID_SHAPE_ADDED, null, this) { ShapeIndex = 3, PageId = "page1" };
                shape.UpFiles.Add("atom1", "c:/images/atom1.png");
                pasted.Add(shape);

                EventBus.GetInstance().AsycTriggerId(pasted);

                Assert.True(received.TryTake(out var got, 10000));
                var batch = Assert.IsAssignableFrom<ShapesEventData>(got);
                Assert.Equal("page1", batch.PageId);
                Assert.Same(this, batch.EventSource);
                var item = Assert.Single(batch);
                Assert.Equal(110L, item.EventId);
                Assert.Equal(3, item.ShapeIndex);
                Assert.Equal("c:/images/atom1.png", item.UpFiles["atom1"]);
            }
            finally
            {
                EventBus.GetInstance().UnRegister(batchId, handler);
            }
        }

        [Fact]
        public void OneStrokePenMessages_UseTheIdsTheHostsListenOn()
        {
            // 039, 002 and 037 register 18 (ShowGestureHandler, payload "oneStroke") and 130 (OneStrokeSetHandler).
            Assert.Equal(18L, (long)MsgTypeDef.ClientMsgType_ShowOneStroke);
            Assert.Equal(130L, (long)MsgTypeDef.ClientMsgType_ClickOneStrokeOnOff);
        }

        [Fact]
        public void ShapeMsg_RoundTrip_WritesOnlyItsJsonNames()
        {
            var msg = new ShapeMsg { ShapeId = "s1", ActionType = ActionType.delete, ShapeIdx = 4, IsTemp = true };

            var json = JObject.Parse(msg.GetJsonText());
            Assert.Equal(new[] { "shapeId", "shapeIdx", "type" }, json.Properties().Select(p => p.Name).OrderBy(n => n).ToArray());
            Assert.Equal("delete", (string)json["type"]);

            var back = JsonConvert.DeserializeObject<ShapeMsg>(msg.GetJsonText());
            Assert.Equal("s1", back.ShapeId);
            Assert.Equal(ActionType.delete, back.ActionType);
            Assert.Equal(4, back.ShapeIdx);
            Assert.False(back.IsTemp);
        }

        [Fact]
        public void PhotoMsg_FromThePhone_RoundTrips()
        {
            const string json = "{\"clientId\":\"c1\",\"fileId\":\"f1\",\"fileName\":\"class.jpg\",\"success\":true," +
                "\"images\":[{\"fileId\":\"i1\",\"width\":640.0,\"height\":480.0,\"fileName\":\"a.png\",\"PageId\":\"p\"}]}";

            var msg = JsonConvert.DeserializeObject<PhotoMsg>(json);
            Assert.Equal("c1", msg.ClientID);
            Assert.True(msg.Success);
            var image = Assert.Single(msg.Images);
            Assert.Equal(640.0, image.Width);
            Assert.Null(image.PageId);

            var again = JsonConvert.DeserializeObject<PhotoMsg>(JsonConvert.SerializeObject(msg));
            Assert.Equal("class.jpg", again.FileName);
            Assert.Equal("a.png", Assert.Single(again.Images).FileName);
        }
    }
}
