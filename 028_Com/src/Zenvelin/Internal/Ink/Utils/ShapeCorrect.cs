using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Com.Zenvelin.Internal.Ink;

namespace Zenvelin.Internal.Ink.Utils
{
    /// <summary>
    /// 识别结果的纠正：把近似的图形归为具体类型，接近规则的图形摆正
    /// Angles within 10 degrees and side lengths within 10% count as equal.
    /// </summary>
    public static class ShapeCorrect
    {
        private const double AngleTolerance = 10;
        private const double LengthTolerance = 0.1;

        /// <summary>
        /// 直线：接近水平或竖直时摆正，起点不动
        /// </summary>
        public static void LineCorrect(ref RecognizedShape shape)
        {
            int last = shape.HotPoints.Count - 1;
            Point p1 = shape.HotPoints[0];
            Point p2 = shape.HotPoints[last];
            double angle = Math.Abs(Vector.AngleBetween(new Vector(1, 0), p2 - p1));
            if (angle < AngleTolerance || angle > 180 - AngleTolerance)
            {
                shape.HotPoints[last] = new Point(p2.X, p1.Y);
            }
            else if (Math.Abs(angle - 90) < AngleTolerance)
            {
                shape.HotPoints[last] = new Point(p1.X, p2.Y);
            }
        }

        /// <summary>
        /// 三角形：等边（摆成正三角形）、直角、等腰、钝角或锐角
        /// </summary>
        public static void TriangleCorrect(ref RecognizedShape shape)
        {
            var points = shape.HotPoints;
            double[] angles = GetAngles(points);
            double[] sides = GetSides(points);
            if (IsEqualLength(sides))
            {
                shape.Type = ShapeType.Equilateral;
                ToRegularPolygon(shape);
            }
            else if (angles.Any(a => Math.Abs(a - 90) < AngleTolerance))
            {
                shape.Type = ShapeType.Right;
            }
            else if (IsEqualLength(sides[0], sides[1]) || IsEqualLength(sides[1], sides[2]) || IsEqualLength(sides[2], sides[0]))
            {
                shape.Type = ShapeType.Isoceles;
            }
            else
            {
                shape.Type = angles.Max() > 90 ? ShapeType.Obtuse : ShapeType.Acute;
            }
        }

        /// <summary>
        /// 四边形：正方形、长方形（摆正）、菱形、平行四边形，其余为一般四边形
        /// </summary>
        public static void QuadrangleCorrect(ref RecognizedShape shape)
        {
            var points = shape.HotPoints;
            double[] angles = GetAngles(points);
            double[] sides = GetSides(points);
            bool equalSides = IsEqualLength(sides);
            if (angles.All(a => Math.Abs(a - 90) < AngleTolerance))
            {
                shape.Type = equalSides ? ShapeType.Square : ShapeType.Rectangle;
                ToRectangle(shape, equalSides);
            }
            else if (IsParallel(points[1] - points[0], points[2] - points[3]) && IsParallel(points[3] - points[0], points[2] - points[1]))
            {
                shape.Type = equalSides ? ShapeType.Rhombus : ShapeType.Parallelogram;
            }
            else
            {
                shape.Type = ShapeType.Quadrangle;
            }
        }

        /// <summary>
        /// 五边形及以上：摆成同中心、同平均半径的正多边形，第一个顶点的方向不变
        /// </summary>
        public static void RegularPolygonCorrect(ref RecognizedShape shape)
        {
            ToRegularPolygon(shape);
        }

        private static void ToRegularPolygon(RecognizedShape shape)
        {
            var points = shape.HotPoints;
            int n = points.Count;
            var center = new Point(points.Average(p => p.X), points.Average(p => p.Y));
            double radius = points.Average(p => (p - center).Length);
            double start = Math.Atan2(points[0].Y - center.Y, points[0].X - center.X);
            // The signed area keeps the vertices going round in the same direction as drawn.
            double direction = GetSignedArea(points) < 0 ? -1 : 1;
            shape.Center = center;
            for (int i = 0; i < n; i++)
            {
                double a = start + direction * 2 * Math.PI * i / n;
                points[i] = new Point(center.X + radius * Math.Cos(a), center.Y + radius * Math.Sin(a));
            }
        }

        private static void ToRectangle(RecognizedShape shape, bool square)
        {
            var p = shape.HotPoints;
            var center = new Point(p.Average(x => x.X), p.Average(x => x.Y));
            Vector u = p[1] - p[0];
            u.Normalize();
            var v = new Vector(-u.Y, u.X);
            if ((p[3] - p[0]) * v < 0)
            {
                v = -v;
            }
            double w = ((p[1] - p[0]).Length + (p[2] - p[3]).Length) / 2;
            double h = ((p[3] - p[0]).Length + (p[2] - p[1]).Length) / 2;
            if (square)
            {
                w = h = (w + h) / 2;
            }
            shape.Center = center;
            p[0] = center - u * w / 2 - v * h / 2;
            p[1] = center + u * w / 2 - v * h / 2;
            p[2] = center + u * w / 2 + v * h / 2;
            p[3] = center - u * w / 2 + v * h / 2;
        }

        /// <summary>
        /// 各顶点的内角（度）
        /// </summary>
        private static double[] GetAngles(List<Point> points)
        {
            int n = points.Count;
            var angles = new double[n];
            for (int i = 0; i < n; i++)
            {
                Vector a = points[(i + n - 1) % n] - points[i];
                Vector b = points[(i + 1) % n] - points[i];
                angles[i] = Math.Abs(Vector.AngleBetween(a, b));
            }
            return angles;
        }

        /// <summary>
        /// 各边长，第 i 条边从第 i 个顶点到下一个
        /// </summary>
        private static double[] GetSides(List<Point> points)
        {
            int n = points.Count;
            return Enumerable.Range(0, n).Select(i => (points[(i + 1) % n] - points[i]).Length).ToArray();
        }

        private static bool IsEqualLength(params double[] lengths)
        {
            double mean = lengths.Average();
            return lengths.All(l => Math.Abs(l - mean) <= LengthTolerance * mean);
        }

        private static bool IsParallel(Vector a, Vector b)
        {
            double angle = Math.Abs(Vector.AngleBetween(a, b));
            return angle < AngleTolerance || angle > 180 - AngleTolerance;
        }

        private static double GetSignedArea(List<Point> points)
        {
            double area = 0;
            for (int i = 0; i < points.Count; i++)
            {
                Point a = points[i];
                Point b = points[(i + 1) % points.Count];
                area += a.X * b.Y - b.X * a.Y;
            }
            return area / 2;
        }
    }
}
