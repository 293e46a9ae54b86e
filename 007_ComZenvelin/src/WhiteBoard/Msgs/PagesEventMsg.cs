/*
 * Batch event with the fixed id 105 that is itself a list of PageEventMsg, stamped with its local
 * creation time and a sender.
 */
using System.Collections.Generic;
using Com.Zenvelin.MateFiles.Pages;
using EventCore;

namespace Com.Zenvelin.WhiteBoard.Msgs
{
    public class PagesEventMsg : List<PageEventMsg>, IEventData
    {
        public long EventId => 105L;

        public System.DateTime EventTime { get; protected set; }

        private object eventSource;
        /// <summary>
        /// Write-once: after a non-null value is stored, later assignments are ignored. The
        /// parameterless constructor leaves it null, so it can still be set once afterwards.
        /// </summary>
        public object EventSource
        {
            get => eventSource;
            protected set
            {
                if (this.eventSource !=null)
                    return;
                this.eventSource = value;
            }
        }

        public PagesEventMsg():this(null)
        {
        }

        public PagesEventMsg(object sender)
        {
            this.EventTime = System.DateTime.Now;
            this.EventSource = sender;
        }
    }
}
