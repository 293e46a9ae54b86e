/*
 * Plane-geometry helpers for WPF coordinates, where y grows downward. They cover angles between
 * three points, degree/radian conversion, angle bisectors and turn direction, bounding boxes,
 * rounded equality, range tests, circle contact and segment intersection. Signed angles come from
 * Vector.AngleBetween, applied to the vectors that run from the two outer points to the vertex p0.
 * IsClockwise builds the same vectors, so its answer agrees with the sign of GetAngle. Point and
 * vector equality round to five decimals, while the segment test rounds the intersection to whole
 * units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Shapes;
using RG.WPF.PlainGeometry.Controls;
using Com.Zenvelin.Utils;

namespace RG.WPF.PlainGeometry.Utils
{
    public static class MathUtil
    {
        /// <summary>
        /// 返回夹角
        /// </summary>
        /// <param name="p1">starting point</param>
        /// <param name="inPoint">Angle in point</param>
        /// <param name="p2">end point</param>
        /// <returns></returns>
        public static double CalculateAngle(Point p1, Point inPoint, Point p2)
        {
            // Law of cosines, giving an unsigned angle in [0, 180]. Example: p1 (1,0), inPoint
            // (0,0), p2 (0,1) give A = B = 1 and C2 = 2, so the cosine is 0 and the result is 90.
            // A zero-length leg makes the ratio 0/0, and the result is NaN.
            Vector v1 = p1 - inPoint, v2 = p2 - inPoint, v3 = p1 - p2;
            double A = v1.Length, B = v2.Length;
            double A2 = v1.LengthSquared, B2 = v2.LengthSquared;
            double C2 = v3.LengthSquared;

            return RadianToAngle(Math.Acos((A2 + B2 - C2) / (2 * A * B)));
        }

        public static double RadianToAngle(double radian)
        {
            // Example: Math.PI gives 180.
            return (180 / Math.PI) * radian;
        }

        public static double AngleToRadian(double angle)
        {
            return (Math.PI / 180) * angle;
        }

        /// <summary>
        /// 获取 p1o 与 p2o 之间的夹角 ,以顺时针方向为正
        /// 范围 (-180, 180]
        /// </summary>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static double GetAngle(Point p0, Point p1, Point p2)
        {
            // A point coinciding with the vertex p0 gives no direction, so 0 is returned instead
            // of normalizing a zero vector.
            if (p0.IsEqual(p1) || p0.IsEqual(p2))
            {
                return 0;
            }
            Vector vector1 = p0 - p1, vector2 = p0 - p2;

            vector1.Normalize();
            vector2.Normalize();
            // Same direction after normalizing is reported as 0, and exactly opposite directions
            // (their sum has length 0) as 180. Otherwise the signed angle is used. Example: p0
            // (0,0), p1 (1,0), p2 (0,1) give vectors (-1,0) and (0,-1), cross product 1, dot
            // product 0, so the result is 90.
            if (vector1 == vector2)
            {
                return 0;
            }
            else
            {
                if ((vector1 + vector2).Length == 0)
                {
                    return 180;
                }
                return Vector.AngleBetween(vector1, vector2);
            }
        }

        public static double GetAngle(PlainPoint point0, PlainPoint point1, PlainPoint point2)
        {
            // Any null point is logged and treated as a zero angle rather than throwing.
            if (point0 == null || point1 == null || point2 == null)
            {
                LogUtil.Log.Debug("GetAngle: PlainPoint 不能为 null");
                return 0;
            }
            else
            {
                return GetAngle(point0.Point, point1.Point, point2.Point);
            }
        }

        public static Vector GetAngularBisector(PlainPoint center, PlainPoint p1, PlainPoint p2, ref Vector v1, ref Vector v2)
        {
            // The normalized arm vectors are written back through v1 and v2 for the caller.
            // Example: center (0,0), p1 (2,0), p2 (0,3) give v1 (1,0), v2 (0,1) and a bisector of
            // about (0.707, 0.707).
            v1 = p1 - center;
            v2 = p2 - center;
            v1.Normalize();
            v2.Normalize();
            Vector result = v1 + v2;
            // Opposite arms cancel to a zero vector. The bisector is then taken perpendicular to
            // v1, e.g. v1 (1,0) gives (0,1).
            if (result.Length == 0)
            {
                result = new Vector(-v1.Y, v1.X);//与v1侧垂
            }
            result.Normalize();
            return result;
        }

        public static bool IsClockwise(Vector v1, Vector v2)
        {
            // A zero or 180 degree angle is not clockwise.
            return Vector.AngleBetween(v1, v2) > 0;
        }

        public static bool IsClockwise(Point p0, Point p1, Point p2)
        {
            return IsClockwise((p0 - p1), (p0 - p2));
        }
        /// <summary>
        /// 获取最小包围盒
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static Rect GetBound(params Point[] points)
        {
            // Forwards to the enumerable overload, so no points give a zero rect at the origin.
            return GetBound(points.ToList());
        }
        /// <summary>
        /// 获取最小包围盒
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static Rect GetBound(this IEnumerable<Point> points)
        {
            // A null or empty sequence gives Rect(0,0,0,0). The sequence is enumerated several
            // times (Count, First, foreach).
            if (points == null || points.Count() == 0)
            {
                return new Rect(0, 0, 0, 0);
            }
            Point pivot = points.First();
            double minX = pivot.X, maxX = pivot.X, minY = pivot.Y, maxY = pivot.Y;
            foreach (var p in points)
            {
                // Points equal to the first one add nothing, because min and max already start
                // from it. Example: (1,5) and (3,2) give Rect(1, 2, 2, 3).
                if (p == pivot)
                {
                    continue;
                }
                minX = Math.Min(minX, p.X);
                minY = Math.Min(minY, p.Y);
                maxX = Math.Max(maxX, p.X);
                maxY = Math.Max(maxY, p.Y);
            }

            return new Rect(minX, minY, maxX - minX, maxY - minY);
        }
        /// <summary>
        /// 点是否相等
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static bool EqualPoint(Point p1, Point p2)
        {
            // Each coordinate is rounded to five decimals, with midpoints away from zero, before
            // comparing. For example, 1.000004 and 1.0000049 both become 1.00000 and count as
            // equal.
            if (Math.Round(p1.X, 5, MidpointRounding.AwayFromZero) == Math.Round(p2.X, 5, MidpointRounding.AwayFromZero) &&
                Math.Round(p1.Y, 5, MidpointRounding.AwayFromZero) == Math.Round(p2.Y, 5, MidpointRounding.AwayFromZero))
            {
                return true;
            }

            return false;
        }

        public static bool EqualVector(this Vector v1, Vector v2)
        {
            if (Math.Round(v1.X, 5, MidpointRounding.AwayFromZero) == Math.Round(v2.X, 5, MidpointRounding.AwayFromZero) &&
                Math.Round(v1.Y, 5, MidpointRounding.AwayFromZero) == Math.Round(v2.Y, 5, MidpointRounding.AwayFromZero))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 判断是否在边框内
        /// </summary>
        /// <param name="point"></param>
        /// <param name="bound"></param>
        /// <returns></returns>
        public static bool InRegion(this Point point, Rect bound)
        {
            // Edges count as inside. An empty Rect has Left greater than Right, so no point is
            // inside it.
            return point.X >= bound.Left && point.X <= bound.Right
                         && point.Y >= bound.Top && point.Y <= bound.Bottom;
        }

        /// <summary>
        /// 数字是否在范围之内,判断偏差由 offset 设置
        /// </summary>
        /// <param name="value"></param>
        /// <param name="scope"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static bool InScope(double value, double scope, double offset)
        {
            // Closed interval [scope - offset, scope + offset]. Example: value 85, scope 80,
            // offset 14 gives true.
            return value <= scope + offset && value >= scope - offset;
        }

        /// <summary>
        /// 距离与半径是否相等
        /// </summary>
        /// <param name="length"></param>
        /// <param name="r1"></param>
        /// <param name="r2"></param>
        /// <returns></returns>
        public static bool IsContact(ref double length, double r1, double r2)
        {
            // length is passed by ref and on a match is replaced by the signed gap to the exact
            // touching distance. External contact (r1 + r2) is checked before internal contact
            // (|r1 - r2|), so external wins when both fit within SmallHitGap. Example: r1 50, r2
            // 30, length 85 matches 80 and length becomes -5. Length 25 misses 80 but matches 20,
            // and becomes -5.
            bool result = false;
            double plusRadius = r1 + r2;
            double minusRadius = Math.Abs(r1 - r2);
            if (InScope(length, plusRadius, GlobalConstants.SmallHitGap))
            {
                length = plusRadius - length;
                result = true;
            }
            else if (InScope(length, minusRadius, GlobalConstants.SmallHitGap))
            {
                length = minusRadius - length;
                result = true;
            }
            return result;
        }
        /// <summary>
        /// 判断线段之间是否相交
        /// </summary>
        /// <returns></returns>
        public static bool IsIntersection(Point l1p1, Point l1p2, Point l2p1, Point l2p2)//p1、p2、p3、p4四个点  
        {
            Point pp = new Point();
            pp.X = pp.Y = 0;


            // Zero-length segments have no direction, so any degenerate input returns false.
            if ((Math.Abs(l1p2.Y - l1p1.Y) + Math.Abs(l1p2.X - l1p1.X)
                + Math.Abs(l2p2.Y - l2p1.Y) + Math.Abs(l2p2.X - l2p1.X)) == 0)
                return false;


            if ((Math.Abs(l1p2.Y - l1p1.Y) + Math.Abs(l1p2.X - l1p1.X)) == 0)
                return false;


            if ((Math.Abs(l2p2.Y - l2p1.Y) + Math.Abs(l2p2.X - l2p1.X)) == 0)
                return false;


            // A zero determinant means parallel lines, including collinear overlapping segments,
            // and returns false. This check also keeps the division below from dividing by zero.
            if (((l1p2.Y - l1p1.Y) * (l2p1.X - l2p2.X) - (l1p2.X - l1p1.X) * (l2p1.Y - l2p2.Y)) == 0)
                return false;


            // Intersection of the two infinite lines. Example: (0,0)-(2,2) and (0,2)-(2,0) give
            // numerator -8 over determinant -8, so pp.X = 1, and likewise pp.Y = 1.
            pp.X = ((l1p2.X - l1p1.X) * (l2p1.X - l2p2.X) * (l2p1.Y - l1p1.Y)
                     - l2p1.X * (l1p2.X - l1p1.X) * (l2p1.Y - l2p2.Y)
                     + l1p1.X * (l1p2.Y - l1p1.Y) * (l2p1.X - l2p2.X))
                     / ((l1p2.Y - l1p1.Y) * (l2p1.X - l2p2.X) - (l1p2.X - l1p1.X) * (l2p1.Y - l2p2.Y));


            pp.Y = ((l1p2.Y - l1p1.Y) * (l2p1.Y - l2p2.Y) * (l2p1.X - l1p1.X)
                      - l2p1.Y * (l1p2.Y - l1p1.Y) * (l2p1.X - l2p2.X)
                      + l1p1.Y * (l1p2.X - l1p1.X) * (l2p1.Y - l2p2.Y))
                      / ((l1p2.X - l1p1.X) * (l2p1.Y - l2p2.Y) - (l1p2.Y - l1p1.Y) * (l2p1.X - l2p2.X));

            // The rounded point must lie within both segments' x and y spans. A product of 0
            // counts, so touching an endpoint counts as intersecting. Math.Round here uses the
            // default banker's rounding.
            if ((Math.Round(pp.X, 0) - Math.Round(l1p1.X, 0)) * (Math.Round(pp.X, 0) - Math.Round(l1p2.X, 0)) <= 0
                && (Math.Round(pp.X, 0) - Math.Round(l2p1.X, 0)) * (Math.Round(pp.X, 0) - Math.Round(l2p2.X, 0)) <= 0
              && (Math.Round(pp.Y, 0) - Math.Round(l1p1.Y, 0)) * (Math.Round(pp.Y, 0) - Math.Round(l1p2.Y, 0)) <= 0
              && (Math.Round(pp.Y, 0) - Math.Round(l2p1.Y, 0)) * (Math.Round(pp.Y, 0) - Math.Round(l2p2.Y, 0)) <= 0)
            {
                return true;
            }

            return false;
        }

        public static bool IsIntersection(Line l1, Line l2)
        {
            // Only the Line's X1, Y1, X2 and Y2 values are read.
            return IsIntersection(new Point(l1.X1, l1.Y1), new Point(l1.X2, l1.Y2), new Point(l2.X1, l2.Y1), new Point(l2.X2, l2.Y2));
        }
    }
}
