/*
 * List of ShapeEventData sent as a single event with id 115. It also holds the shared page id, a
 * files map, and a source set once at construction.
 */
using System.Collections.Generic;
using EventCore;

namespace Com.Zenvelin.WhiteBoard.Msgs
{
    public class ShapesEventData : List<ShapeEventData>, IEventData
    {
        /// <summary>
        /// Virtual, so a derived message can report a different id.
        /// </summary>
        public virtual long EventId => 115L;

        public System.DateTime EventTime { get; protected set; }

        private object eventSource;
        public object EventSource
        {
            get => eventSource;
            // Ignores any assignment once a non-null source is stored.
            protected set
            {
                if (this.eventSource != null) return;
                this.eventSource = value;
            }
        }

        private string pageId;
        public string PageId { get => pageId; set => pageId = value; }

        private Dictionary<string, string> upFiles;
        public Dictionary<string, string> UpFiles
        {
            get => upFiles;set => upFiles = value;
        }

        public ShapesEventData():this(null)
        {
            
        }

        public ShapesEventData(object sender)
        {
            this.EventTime = System.DateTime.Now;
            this.EventSource = sender;
            upFiles = new Dictionary<string, string>();
        }
    }
}
