/*
 * Plain holder of a window handle, a point, a size and several flags; Type is an int that nothing
 * here interprets.
 */
using System;
using System.Windows;

namespace Com.Zenvelin.Cloud.Event
{
    public class ParentHandleModel
    {
        public IntPtr Handle { get; set; }

        public int Type { get; set; }

        public Point Point { get; set; }

        public bool HandWriteStatus { get; set; }

        public bool IsPPT { get; set; }

        public Size ParentSize { get; set; }

        public bool IsLoginOpen { get; set; }
    }
}
