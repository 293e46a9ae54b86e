using System;
using System.Windows;

namespace RG.WPF.Physics.Controls.Util
{
    /// <summary>
    /// 角度转圆弧上的点
    /// </summary>
    public static class AngleToArcTransducer
    {
        /// <summary>
        /// Point at angle degrees on a circle of radius r about the origin. Angles turn clockwise on
        /// screen (y grows downward), so 90 gives (0, r).
        /// </summary>
        public static Point TransformAngleToArc(double angle, double r)
        {
            double arc = angle * Math.PI / 180;
            return new Point(r * Math.Cos(arc), r * Math.Sin(arc));
        }
    }
}
