// 展台与白板之间的模式消息：经管道在登录程序(038)与白板(030)之间传递，两端共用这一份
using EventCore;
using System.Collections.Generic;
using System.Windows;

namespace Com.Zenvelin.Mate.Event
{
   /// <summary>
   /// Mode, IsWhiteBoardOn, Source and WBRequestType are plain settable values with no defaults
   /// beyond the type's own: zero for the ints and false for the flag.
   /// </summary>
   public class InfoOnAlimeterWhiteBoard : EventData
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

        /// <summary>
        /// No list is created by default, so this stays null until a sender assigns one; check it
        /// before enumerating.
        /// </summary>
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
