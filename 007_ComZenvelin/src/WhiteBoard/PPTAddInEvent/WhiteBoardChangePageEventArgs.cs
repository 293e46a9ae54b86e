/*
 * Immutable event arguments for a whiteboard page change, holding a direction flag Next and a page
 * Index, both fixed at construction.
 */
using System;

namespace Com.Zenvelin.WhiteBoard.PPTAddInEvent
{
    public class WhiteBoardChangePageEventArgs : EventArgs
    {
        private readonly bool next;
        private readonly int index;

        public WhiteBoardChangePageEventArgs(bool next, int index)
        {
            this.next = next;
            this.index = index;
        }

        public bool Next { get {return next;} }
        public int Index { get { return index; } }
    }
}
