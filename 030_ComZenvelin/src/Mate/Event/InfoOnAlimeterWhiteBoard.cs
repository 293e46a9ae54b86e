using EventCore;
using System.Collections.Generic;
using System.Windows;

namespace Com.Zenvelin.Mate.Event
{
   /// <summary>
   /// Event payload; all members are plain auto-properties, so ControlRenderRects stays null unless
   /// a sender sets it.
   /// </summary>
   internal class InfoOnAlimeterWhiteBoard : EventData
    {
        public int Mode
        {
            set;
            get;
        }

        public bool IsWhiteBoardOn
        {
            set;
            get;
        }

        public List<Rect> ControlRenderRects
        {
            set;
            get;
        }

        public int Source
        {
            get; set;
        }

        public int WBRequestType
        {
            get; set;
        }
    }
}
