/*
 * Geometry helpers for WPF types: the center of a Rect, and comparisons of doubles and Points that
 * treat values within a small relative tolerance as equal.
 */
using System;
using System.Windows;

namespace Com.Zenvelin.Extensions
{
    public static class PointExtension
    {
        /// <summary>
        /// 获取外界矩形的中心点
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static Point Center(this Rect rect)
        {
            // An empty Rect has infinite coordinates, so it is handled separately and gives (0,0);
            // otherwise (10,20,100,50) gives (60,45).
            if (rect.IsEmpty) return new Point();
            return rect.TopLeft + new Vector(rect.Width / 2, rect.Height / 2);
        }

        /// <summary>
        /// 两个数是否近似相等 (相对误差在双精度舍入范围内)
        /// </summary>
        public static bool AreClose(this double value1, double value2)
        {
            if (value1 == value2) return true;
            // The tolerance grows with the operands' magnitudes, and the +10 sets a floor near
            // zero. For 1.0 and 1.000000000000001 the tolerance is about 2.7e-15 and the
            // difference is about 1.1e-15, so the result is true.
            double eps = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * 2.2204460492503131e-016;
            double delta = value1 - value2;
            return -eps < delta && eps > delta;
        }

        /// <summary>
        /// 两个点是否近似相等
        /// </summary>
        public static bool AreClose(this Point point1, Point point2)
        {
            return point1.X.AreClose(point2.X) && point1.Y.AreClose(point2.Y);
        }
    }
}
