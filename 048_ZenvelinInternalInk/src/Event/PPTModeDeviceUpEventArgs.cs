using System;
using System.Windows;

namespace Com.Zenvelin.Internal.Event
{
    /// <summary>
    /// PPT 模式下触点抬起
    /// </summary>
    public class PPTModeDeviceUpEventArgs : EventArgs
    {
        public PPTModeDeviceUpEventArgs(int stylusId, int touchOverCount, Point point)
        {
            StylusId = stylusId;
            TouchOverCount = touchOverCount;
            Point = point;
        }

        public int StylusId { get; }

        /// <summary>
        /// 抬起时仍在控件上的触点数（含本触点）
        /// </summary>
        public int TouchOverCount { get; }

        public Point Point { get; }
    }
}
