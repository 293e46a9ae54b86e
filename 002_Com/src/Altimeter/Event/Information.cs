/*
 * Holds mode, whiteboard state, control render rectangles, source and whiteboard request type as
 * settable properties, with no behaviour of its own.
 */
using System.Collections.Generic;
using System.Windows;

namespace Altimeter.Event
{
    /// <summary>
    /// 信息类
    /// </summary>
    internal class Information
    {
        /// <summary>
        /// 当前模式
        /// </summary>
        public int Mode { get; set; }

        public bool IsWhiteBoardOn { get; set; }
        /// <summary>
        /// Starts as null; this class never creates the list.
        /// </summary>
        public List<Rect> ControlRenderRects { get; set; }
        public int Source { get; set; }
        public int WBRequestType { get; set; }
    }
}
