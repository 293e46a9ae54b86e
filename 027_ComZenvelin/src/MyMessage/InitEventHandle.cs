/*
 * Subscribes to tip events on the event bus and routes each event's JSON payload to a tip window
 * or a message box.
 */
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.MsgCore;
using EventCore;
using Newtonsoft.Json;

namespace Com.Zenvelin.MyMessage
{
    public static class InitEventHandle
    {
       
        public static void InitTipsEvent()
        {
            // InitTipsEvent must run before event 301 is published; otherwise no handler is
            // registered for it.
            EventBus.GetInstance().Register(301L, TipWindowHandler);
        }

        private static void TipWindowHandler(object sender, IEventData eventData)
        {
            var data = eventData as ModuleEventData;
            if (data != null)
            {
                var parameters = data.EventParams;
                if (string.IsNullOrWhiteSpace(parameters))
                {
                    return;
                }
                // The payload is parsed as MsgInfo. WindowType 1 shows a TipWindow with FirstMsg
                // for Showtime, and any other value opens MateMessageBox with the whole MsgInfo.
                MsgInfo msgInfo = JsonConvert.DeserializeObject<MsgInfo>(parameters);
                switch (msgInfo.WindowType)
                {
                    case 1:
                        TipWindow.Show(msgInfo.FirstMsg, null, msgInfo.Showtime, true, 0, 0);
                        break;
                    default:
                        {
                            MateMessageBox.Show(msgInfo);
                        }
                        break;
                }
            }
        }
      
    }
}
