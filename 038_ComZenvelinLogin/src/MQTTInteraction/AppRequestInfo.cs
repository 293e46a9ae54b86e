
/*
 * Message type that adds nothing to ScreenMsgBase's sender and timestamp fields.
 */
namespace Com.Zenvelin.Login.MQTTInteraction
{
    class AppRequestInfo : ScreenMsgBase
    {
        public AppRequestInfo()
        {

        }
    }
}
