/*
 * Event data carrying one integer scroll index, which is set through the constructor and cannot be
 * changed from outside.
 */
using System;

namespace Com.Zenvelin.WhiteBoard
{
    public class ScrollIndexEventArgs : EventArgs
    {
        private int scrollIndex;

        public int ScrollIndex
        {
            get => scrollIndex;
            private set => scrollIndex = value;
        }

        public ScrollIndexEventArgs(int scrollIndex)
        {
            ScrollIndex = scrollIndex;
        }
    }
}
