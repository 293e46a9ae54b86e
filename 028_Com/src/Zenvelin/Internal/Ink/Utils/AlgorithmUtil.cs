/*
 * Geometry helpers: a point sequence's summed segment length and the centre of its bounding box.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Linq;

namespace Zenvelin.Internal.Ink.Utils
{
    public class AlgorithmUtil
    {
        /// <summary>
        /// 根据三次贝塞尔曲线上的四个坐标点获取贝塞尔曲线的总长度
        /// </summary>
        /// <param name="points">贝塞尔曲线上的四个坐标点</param>
        /// <returns></returns>
        public static double GetCureTotalLength(Point[] points)
        {
            // Sums the distance from each point to the next, so (0,0),(3,4),(3,8) gives 5 + 4 = 9;
            // an empty array makes the bfr size negative and throws.
            double length = 0;
            Point[] bfr = new Point[points.Length - 1];
            Array.Copy(points, 1, bfr, 0, bfr.Length);
            for (int i = 0; i < points.Length - 1; i++)
            {
                Point pStart = points[i];
                Point pEnd = bfr[i];
                length += (pEnd - pStart).Length;
            }
            return length;
        }

        public static Point GetPointsCenter(List<Point> points)
        {
            // This is the bounding-box centre, not the mean: (0,0),(1,0),(10,4) gives (5,2); an
            // empty list makes Min throw.
            double minX = points.Min(p => p.X);
            double maxX = points.Max(p => p.X);
            double minY = points.Min(p => p.Y);
            double maxY = points.Max(p => p.Y);

            return new Point((minX + maxX) / 2, (minY + maxY) / 2);

        }
    }
}
