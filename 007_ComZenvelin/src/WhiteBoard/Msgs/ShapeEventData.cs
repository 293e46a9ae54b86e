/*
 * Event payload for a single atom, adding the atom's index on the page, the page id and a map of
 * files to upload.
 */
using System.Collections.Generic;
using Com.Zenvelin.MateFiles.Pages;
using EventCore;

namespace Com.Zenvelin.WhiteBoard.Msgs
{
    /// <summary>
    /// 新建的事件
    /// </summary>
    public class ShapeEventData : EventData<IAtom>
    {
        /// <summary>
        /// Stays -1 until a caller sets it, as ProxyBatchClone does with the index returned by
        /// AddIAtom.
        /// </summary>
        private int shapeIndex = -1;
        public int ShapeIndex { get => shapeIndex; set => shapeIndex = value; }

        private string pageId;
        public string PageId { get => pageId; set => pageId = value; }

        private Dictionary<string, string> upFiles;
        public Dictionary<string, string> UpFiles { get => upFiles; set => upFiles = value; }

        public ShapeEventData(long eventId, IAtom atom) : base(eventId, atom)
        {
            // Starts empty here, though the setter can still replace it, including with null.
            upFiles = new Dictionary<string, string>();
        }

        public ShapeEventData(long eventId, IAtom atom, object source, object target = null)
            : this(eventId, atom)
        {
            EventSource = source;
            Target = target;
        }
    }
}
