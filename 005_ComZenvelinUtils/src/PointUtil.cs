using System;
using System.Windows;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 点的计算(partial: further members may live in other files)
    /// </summary>
    public static partial class PointUtil
    {
        /// <summary>
        /// Whether the point lies in the area of the given size whose top-left corner is
        /// areaLeftTop, edges included. All values must be in the same units.
        /// </summary>
        public static bool IsPointInArea(Point point, Point areaLeftTop, double width, double height)
        {
            return point.X >= areaLeftTop.X && point.X <= areaLeftTop.X + width
                && point.Y >= areaLeftTop.Y && point.Y <= areaLeftTop.Y + height;
        }

        /// <summary>
        /// 两点间距离
        /// </summary>
        public static double GetDistance(this Point point1, Point point2)
        {
            return (point2 - point1).Length;
        }

        /// <summary>
        /// point1 到 point2 的连线与 X 轴的夹角, 单位度, 范围 (-180, 180]; 屏幕坐标 Y 向下, 向上为 -90
        /// </summary>
        public static double TwoPointIncludedAngleX(Point point1, Point point2)
        {
            return Math.Atan2(point2.Y - point1.Y, point2.X - point1.X) * 180 / Math.PI;
        }

        /// <summary>
        /// 各点是否都靠近首尾两点的连线 (离线距离不超过连线长度的五分之一), 即可以看作一条直线
        /// </summary>
        public static bool IsPointCanBeLine(this Point[] points)
        {
            if (points == null || points.Length < 2)
            {
                return false;
            }
            Vector line = points[points.Length - 1] - points[0];
            double length = line.Length;
            if (length == 0)
            {
                return false;
            }
            foreach (var point in points)
            {
                // 叉积除以长度即点到直线的距离
                double distance = Math.Abs(Vector.CrossProduct(line, point - points[0])) / length;
                if (distance > length / 5)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
