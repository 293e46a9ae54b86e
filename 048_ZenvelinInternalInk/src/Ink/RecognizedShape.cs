using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// 智能笔识别结果：图形类型与关键点
    /// HotPoints are the vertices of a polygon, the two ends of a line, or four points on the axes of
    /// a circle or an ellipse, in order around it.
    /// </summary>
    public class RecognizedShape
    {
        public ShapeType Type { get; set; } = ShapeType.ShpEphemeral;

        /// <summary>
        /// 关键点
        /// </summary>
        public List<Point> HotPoints { get; set; } = new List<Point>();

        /// <summary>
        /// 圆心（圆与椭圆）
        /// </summary>
        public Point Center { get; set; }

        /// <summary>
        /// 识别时笔所在的最后一点
        /// </summary>
        public Point LastPoint { get; set; }

        /// <summary>
        /// 用于预览的几何图形
        /// </summary>
        public Geometry Geometry => CreateGeometry();

        /// <summary>
        /// The four axis points starting from the top-most one and going on in the same order, so
        /// the first and third span one axis and the second and fourth the other.
        /// </summary>
        public List<Point> GetEllipseHotPoints()
        {
            if (HotPoints.Count < 4)
            {
                return HotPoints.ToList();
            }
            int top = 0;
            for (int i = 1; i < HotPoints.Count; i++)
            {
                if (HotPoints[i].Y < HotPoints[top].Y)
                {
                    top = i;
                }
            }
            return HotPoints.Skip(top).Concat(HotPoints.Take(top)).ToList();
        }

        /// <summary>
        /// 智能笔拖动：整个图形按移动向量平移
        /// </summary>
        public Geometry Move(Vector moveVector, Point currentPoint)
        {
            HotPoints = HotPoints.Select(p => p + moveVector).ToList();
            Center += moveVector;
            LastPoint = currentPoint;
            return CreateGeometry();
        }

        private Geometry CreateGeometry()
        {
            if (HotPoints.Count < 2)
            {
                return Geometry.Empty;
            }
            if (Type == ShapeType.Linesegment)
            {
                return new LineGeometry(HotPoints[0], HotPoints[HotPoints.Count - 1]);
            }
            if ((Type == ShapeType.Circle || Type == ShapeType.Ellipse) && HotPoints.Count >= 4)
            {
                Vector a = HotPoints[0] - Center;
                Vector b = HotPoints[1] - Center;
                var ellipse = new EllipseGeometry(Center, a.Length, b.Length);
                ellipse.Transform = new RotateTransform(Vector.AngleBetween(new Vector(1, 0), a), Center.X, Center.Y);
                return ellipse;
            }
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(HotPoints[0], false, true);
                context.PolyLineTo(HotPoints.Skip(1).ToList(), true, true);
            }
            return geometry;
        }
    }
}
