/*
 * Tolerance-based equality for points and numbers, and a hit test of a point against a box line's
 * rectangle.
 */
using System;
using RG.WPF.Chemist.Interfaces;
using System.Windows;

namespace RG.WPF.Chemist.Utils
{
    public static class VectorUtil
    {
        /// <summary>
        /// Compares each axis on its own, so this is a square test rather than a distance test; a
        /// negative tolerance acts as its positive value.
        /// </summary>
        public static bool IsEqual(this Point p1, Point p2, double tolerance)
        {
            tolerance = Math.Abs(tolerance);
            var v = p1 - p2;
            v = new Vector(Math.Abs(v.X), Math.Abs(v.Y));
            if (v.X <= tolerance && v.Y <= tolerance)
            {
                return true;
            }
            return false;
        }
        public static bool IsEqual(double v1,double v2, double tolerance)
        {
            return Math.Abs(v1 - v2) <= tolerance;
        }

        /// <summary>
        /// Rect.Contains counts points on the edges as inside.
        /// </summary>
        public static bool Contain(this IBoxLine line, Point point)
        {
            Rect rect = new Rect(line.Left, line.Top, line.LineWidth, line.LineHeight);
            return rect.Contains(point);
        }
    }
}
