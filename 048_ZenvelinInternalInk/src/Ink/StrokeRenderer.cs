using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// 笔迹几何图形的计算，交给 WPF 的 Stroke 完成（点的压感决定各处的宽度）
    /// </summary>
    public static class StrokeRenderer
    {
        public static void CalcGeometryAndBounds(StrokeNodeIterator iterator, DrawingAttributes drawingAttributes, bool calculateBounds, out Geometry geometry, out Rect bounds)
        {
            var stroke = new Stroke(iterator.StylusPoints, iterator.DrawingAttributes);
            geometry = stroke.GetGeometry(drawingAttributes);
            bounds = calculateBounds ? geometry.Bounds : Rect.Empty;
        }
    }
}
