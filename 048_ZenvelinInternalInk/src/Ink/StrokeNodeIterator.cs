using System.Windows.Ink;
using System.Windows.Input;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// 笔迹节点：一组点与绘制它们的属性，由 StrokeRenderer 转成几何图形
    /// </summary>
    public class StrokeNodeIterator
    {
        private StrokeNodeIterator(StylusPointCollection stylusPoints, DrawingAttributes drawingAttributes)
        {
            StylusPoints = stylusPoints;
            DrawingAttributes = drawingAttributes;
        }

        public StylusPointCollection StylusPoints { get; }

        public DrawingAttributes DrawingAttributes { get; }

        public static StrokeNodeIterator GetIterator(StylusPointCollection stylusPoints, DrawingAttributes drawingAttributes)
        {
            return new StrokeNodeIterator(stylusPoints, drawingAttributes);
        }
    }
}
