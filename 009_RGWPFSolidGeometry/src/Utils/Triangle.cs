using System.Windows;

namespace RG.WPF.SolidGeometry.Utils
{
    /// <summary>
    /// 平面三角形
    /// </summary>
    public class Triangle
    {
        public Point A { get; }
        public Point B { get; }
        public Point C { get; }

        public Triangle(Point a, Point b, Point c)
        {
            A = a;
            B = b;
            C = c;
        }

        /// <summary>
        /// 点是否在三角形内（含边上）：点在三条边的同一侧
        /// </summary>
        public bool IsPointInside(Point p)
        {
            double d1 = Cross(p, A, B);
            double d2 = Cross(p, B, C);
            double d3 = Cross(p, C, A);
            bool hasNegative = d1 < 0 || d2 < 0 || d3 < 0;
            bool hasPositive = d1 > 0 || d2 > 0 || d3 > 0;
            return !(hasNegative && hasPositive);
        }

        private static double Cross(Point p, Point a, Point b)
        {
            return (p.X - b.X) * (a.Y - b.Y) - (a.X - b.X) * (p.Y - b.Y);
        }
    }
}
