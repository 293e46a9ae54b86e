/*
 * Carries the data for one roaming (pan/zoom) event: the pan offset, the scale ratio, an optional
 * scale centre, and the kind of roam.
 */
using System.Windows;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// 漫游事件的参数                    
    /// </summary>
    public class RoamingEventArgs
    {
        public Vector Offset    /* 漫游偏移量 */
        {
            get;
            set;
        }

        public double Scale     /* 缩放比率   */
        {
            get;
            set;
        }

        public Point? ScaleCenter
        {
            get;
            set;
        }

        public RoamType RoamType
        {
            get;
            set;
        }
        
    }

}
