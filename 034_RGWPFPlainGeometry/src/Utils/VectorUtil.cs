/*
 * Point and vector helpers. They give offsets of a PlainPoint along screen compass directions,
 * points on a circle by direction or by rotation, distances, clamping and projection onto a line.
 * They also test parallel and perpendicular vectors, compare values for equality and detect NaN
 * points. Several tests normalize their arguments first, which never changes the caller's values
 * because Vector is a struct passed by value. Equality comes in three strengths: doubles and
 * vectors compare after rounding to five decimals, Point.IsEqual(p2) needs an exact match, and the
 * tolerance overload allows a per-axis difference.
 */
using System;
using System.Windows;
using System.Windows.Media;
using RG.WPF.PlainGeometry.Controls;

namespace RG.WPF.PlainGeometry.Utils
{
    public static class VectorUtil
    {
        /// <summary>
        /// 获取所在点向东偏移指定距离的新点
        /// </summary>
        /// <param name="point"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static Point GetEastPoint(this PlainPoint point, double length)
        {
            return point + new Vector(length, 0);
        }

        /// <summary>
        /// 获取所在点向西偏移指定距离的新点
        /// </summary>
        /// <param name="point"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static Point GetWestPoint(this PlainPoint point, double length)
        {
            return point - new Vector(length, 0);
        }

        /// <summary>
        /// 获取所在点向北偏移指定距离的新点
        /// </summary>
        /// <param name="point"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static Point GetNorthPoint(this PlainPoint point, double length)
        {
            // North subtracts from Y and South adds to it, because y grows downward on screen.
            return point - new Vector(0, length);
        }

        /// <summary>
        /// 获取所在点向南偏移指定距离的新点
        /// </summary>
        /// <param name="point"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static Point GetSouthPoint(this PlainPoint point, double length)
        {
            return point + new Vector(0, length);
        }

        public static Point GetCirclePoint(this Point point, double radius, Vector vector)
        {
            // Only the direction of vector counts. Example: center (10,10), radius 5, vector (3,4)
            // gives (13,14). A zero vector normalizes to NaN components, so the result is NaN.
            vector.Normalize();
            return point + vector * radius;
        }

        public static Point GetCirclePoint(this Point centerPoint, Point point, double angle)
        {
            // angle is in degrees, and positive turns clockwise on screen. Example: rotating
            // (20,10) about (10,10) by 90 gives (10,20).
            var transform = new RotateTransform(angle, centerPoint.X, centerPoint.Y);
            return transform.Transform(point);
        }

        /// <summary>
        /// 获取点间的直线距离
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static double GetLength(this Point p1, Point p2)
        {
            return (p1 - p2).Length;
        }

        /// <summary>
        /// 获取值在区间内的值
        /// </summary>
        /// <param name="value"></param>
        /// <param name="minValue"></param>
        /// <param name="maxValue"></param>
        /// <param name="isEqual"></param>
        /// <returns></returns>
        public static double GetValueInRegion(this double value, double minValue, double maxValue, bool isEqual = true)
        {
            // Both branches clamp to [minValue, maxValue] and give the same numbers. Example: 12
            // with bounds 0 and 10 gives 10, -3 gives 0, and 5 stays 5.
            if (isEqual)
            {
                if (value < minValue)
                {
                    value = minValue;
                }
                else if (value > maxValue)
                {
                    value = maxValue;
                }
            }
            else
            {
                if (value <= minValue)
                {
                    value = minValue;
                }
                else if (value >= maxValue)
                {
                    value = maxValue;
                }
            }
            return value;
        }

        public static Point Preject(this Point point, Point pointA, Point pointB)
        {
            // Projects point onto the infinite line through pointA and pointB, with no clamping to
            // the segment. Example: A (0,0), B (10,0), point (3,5) give v (-10,0), coefficient 30
            // / 10 = 3, and a result of (3,0). If pointA equals pointB, the result is NaN.
            Vector v = pointA - pointB;
            // 投影系数
            double xmul = (pointA - point) * v / v.Length;
            v.Normalize();
            return pointA - xmul * v;
        }

        /// <summary>
        /// 判断向量平行,无效向量返回false
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static bool IsParallel(this Vector v1, Vector v2)
        {
            // Opposite directions also count as parallel. The cross product must be exactly 0. A
            // zero vector normalizes to NaN, and NaN == 0 is false, which gives the false result
            // for invalid vectors.
            v1.Normalize();
            v2.Normalize();
            return Vector.CrossProduct(v1, v2) == 0;
        }
        /// <summary>
        /// 判断向量垂直
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static bool IsVertical(this Vector v1, Vector v2)
        {
            v1.Normalize();
            v2.Normalize();
            // Exact zero dot product, e.g. (1,0) and (0,5) are perpendicular.
            return v1 * v2 == 0;
        }

        /// <summary>
        /// 判断向量方向平行
        /// 注意这不是数学意义上的平行
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static bool IsSyntropyParallel(this Vector v1, Vector v2)
        {
            v1.Normalize();
            v2.Normalize();
            // Unlike IsParallel, the normalized vectors must point the same way, compared to five
            // decimals. (1,0) and (-2,0) give false.
            return v1.IsEqual(v2);
        }
        /// <summary>
        /// 判断相等
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static bool IsEqual(this Vector v1, Vector v2)
        {
            if (v1.X.IsEqual(v2.X) && v1.Y.IsEqual(v2.Y))
            {
                return true;
            }

            return false;
        }

        public static bool IsEqual(this Point p1, Point p2)
        {
            // Tolerance 0 means each coordinate must match exactly, which is stricter than the
            // five-decimal vector and double overloads.
            return p1.IsEqual(p2, 0);
        }

        public static bool IsEqual(this double d1, double d2)
        {
            // Example: 0.1234561 and 0.1234559 both round to 0.12346 and count as equal.
            if (Math.Round(d1, 5, MidpointRounding.AwayFromZero) == Math.Round(d2, 5, MidpointRounding.AwayFromZero))
            {
                return true;
            }

            return false;
        }

        public static bool IsEqual(this Point p1, Point p2, double tolerance)
        {
            // The check is a square box, not a circle. p1 (0,0) and p2 (3,3) with tolerance 3 are
            // equal, although their distance is about 4.24. A NaN coordinate always gives false.
            tolerance = Math.Abs(tolerance);
            var v = p1 - p2;
            v = new Vector(Math.Abs(v.X), Math.Abs(v.Y));
            if (v.X <= tolerance && v.Y <= tolerance)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取垂直向量
        /// </summary>
        /// <param name="vector"></param>
        /// <param name="isClockwise"></param>
        /// <returns></returns>
        public static Vector GetVerticalVector(this Vector vector, bool isClockwise)
        {
            // With y pointing down, isClockwise true turns (1,0) into (0,1), which points down the
            // screen, a quarter turn clockwise. false gives (0,-1).
            return isClockwise ? new Vector(-vector.Y, vector.X) : new Vector(vector.Y, -vector.X);
        }

        /// <summary>
        /// 判断点是否是可理解的坐标
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool IsNaNPoint(this Point point)
        {
            // Detects unset points such as GlobalConstants.NaNPoint or the NaN default of
            // BasePlainSaveInfo.RotateCenter. == cannot detect them.
            return Double.IsNaN(point.X) || Double.IsNaN(point.Y);
        }

    }
}
