using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Zenvelin.Internal.Ink.Utils
{
    public static class PointUtil
    {
        private const double Tolerance = 0.001;

        /// <summary>
        /// 两点是否重合（误差 0.001 以内）
        /// </summary>
        public static bool CompareToPoint(Point p1, Point p2)
        {
            return Math.Abs(p1.X - p2.X) < Tolerance && Math.Abs(p1.Y - p2.Y) < Tolerance;
        }

        public static double Distance(Point p1, Point p2)
        {
            return (p1 - p2).Length;
        }

        /// <summary>
        /// 线段 l1-l2 落在平行四边形内的部分。一个没有面积的平行四边形不与任何线段相交
        /// The ends of the inside part are where the segment crosses the sides, or the segment's own
        /// ends where they lie inside.
        /// </summary>
        public static CrossPoint GetCrossPoint(Point l1, Point l2, Parallelogram parallelogram)
        {
            var polygon = new[] { parallelogram.TopLeft, parallelogram.TopRight, parallelogram.BottomRight, parallelogram.BottomLeft };
            var ts = new List<double>();
            for (int i = 0; i < polygon.Length; i++)
            {
                double t;
                if (TryGetSegmentCross(l1, l2, polygon[i], polygon[(i + 1) % polygon.Length], out t))
                {
                    ts.Add(t);
                }
            }
            if (IsInPolygon(l1, polygon))
            {
                ts.Add(0);
            }
            if (IsInPolygon(l2, polygon))
            {
                ts.Add(1);
            }
            return ToCrossPoint(l1, l2, ts);
        }

        /// <summary>
        /// 线段 l1-l2 落在圆内的部分
        /// </summary>
        public static CrossPoint GetCrossPoint(Point l1, Point l2, Ellipse ellipse)
        {
            var ts = new List<double>();
            Vector d = l2 - l1;
            Vector f = l1 - ellipse.Center;
            double a = d * d;
            double b = 2 * (f * d);
            double c = f * f - ellipse.Radius * ellipse.Radius;
            if (a == 0)
            {
                if (c <= 0)
                {
                    ts.Add(0);
                }
            }
            else
            {
                double disc = b * b - 4 * a * c;
                if (disc >= 0)
                {
                    double sqrt = Math.Sqrt(disc);
                    double t1 = Math.Max((-b - sqrt) / (2 * a), 0);
                    double t2 = Math.Min((-b + sqrt) / (2 * a), 1);
                    if (t1 <= t2)
                    {
                        ts.Add(t1);
                        ts.Add(t2);
                    }
                }
            }
            return ToCrossPoint(l1, l2, ts);
        }

        private static CrossPoint ToCrossPoint(Point l1, Point l2, List<double> ts)
        {
            var ret = new CrossPoint();
            if (ts.Count == 0)
            {
                return ret;
            }
            Point dst = l1 + (l2 - l1) * ts.Min();
            Point dst2 = l1 + (l2 - l1) * ts.Max();
            ret.Dst = dst;
            ret.Ret = 1;
            if (!CompareToPoint(dst, dst2))
            {
                ret.Dst2 = dst2;
                ret.Ret = 2;
            }
            return ret;
        }

        /// <summary>
        /// 线段 p1-p2 与线段 q1-q2 的交点在 p1-p2 上的位置 t（0 到 1）
        /// </summary>
        private static bool TryGetSegmentCross(Point p1, Point p2, Point q1, Point q2, out double t)
        {
            t = 0;
            Vector r = p2 - p1;
            Vector s = q2 - q1;
            double denom = Vector.CrossProduct(r, s);
            if (denom == 0)
            {
                return false;
            }
            Vector qp = q1 - p1;
            t = Vector.CrossProduct(qp, s) / denom;
            double u = Vector.CrossProduct(qp, r) / denom;
            return t >= 0 && t <= 1 && u >= 0 && u <= 1;
        }

        private static bool IsInPolygon(Point point, Point[] polygon)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                if ((polygon[i].Y > point.Y) != (polygon[j].Y > point.Y)
                    && point.X < (polygon[j].X - polygon[i].X) * (point.Y - polygon[i].Y) / (polygon[j].Y - polygon[i].Y) + polygon[i].X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }
    }
}
