using System.Windows.Ink;
using System.Windows.Input;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// 正在书写的一笔：所属的笔、开始时间、绘制属性与已渲染的点
    /// </summary>
    public class StrokeInfo
    {
        public StrokeInfo(DrawingAttributes drawingAttributes, int stylusId, int startTime)
        {
            DrawingAttributes = drawingAttributes;
            StylusId = stylusId;
            StartTime = startTime;
            LastTime = startTime;
        }

        public int StylusId { get; }

        public int StartTime { get; }

        /// <summary>
        /// 最后一次渲染的时间戳
        /// </summary>
        public int LastTime { get; set; }

        public DrawingAttributes DrawingAttributes { get; }

        /// <summary>
        /// 已渲染的点，与笔的点有相同的描述
        /// </summary>
        public StylusPointCollection StylusPoints { get; set; } = new StylusPointCollection();
    }
}
