/*
 * Shape event payload that always reports the Copy event type as its EventId and passes the sender
 * to its base.
 */
namespace Com.Zenvelin.WhiteBoard.Msgs
{
    public class CopyShapesEventData : ShapesEventData
    {

        public override long EventId
        {
            get
            {
                return (long)ShapeEventType.Copy;
            }
        }

        public CopyShapesEventData(object sender) : base(sender)
        {

        }
    }
}
