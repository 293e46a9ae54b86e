/*
 * Event payload built on EventData<SlidePage>, carrying a SlidePage together with its page index
 * and a map of files to upload.
 */
using System.Collections.Generic;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Utils;
using EventCore;
using Newtonsoft.Json;

namespace Com.Zenvelin.WhiteBoard.Msgs
{
    public class PageEventMsg : EventData<SlidePage>
    {
        private int pageIndex;

        /// <summary>
        /// 页面序号
        /// </summary>
        public int PageIndex
        {
            get => pageIndex;
            set => pageIndex = value;
        }

        private Dictionary<string, string> upFiles;

        /// <summary>
        /// 要上传到服务器端的文件
        /// </summary>
        public Dictionary<string, string> UpFiles
        {
            // Created on first read, so the getter never returns null, even after null has been
            // assigned through the setter.
            get
            {
                if (this.upFiles == null)
                    this.upFiles = new Dictionary<string, string>();

                return upFiles;
            }
            set => upFiles = value;
        }

        public PageEventMsg() { }

        public PageEventMsg(long eventId, SlidePage slidePage) : base(eventId, slidePage) { }

        /// <summary>
        /// Sets EventSource and Target after the two-argument constructor has run.
        /// </summary>
        public PageEventMsg(long eventId, SlidePage slidePage, object source, object target = null)
            : this(eventId, slidePage)
        {
            EventSource = source;
            Target = target;
        }

        /// <summary>
        /// Serializes the whole message with Json.NET default settings, so the public properties
        /// inherited from the base class appear as well.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
