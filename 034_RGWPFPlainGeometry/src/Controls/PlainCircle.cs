/*
 * Circle shape built either at a default size or from four given points. It presents itself to the
 * arc snapping code as a full 360-degree pie, so no sector direction checks apply. Against lines
 * and pies it tries the base hit first and then tangent snapping; against another circle it tries
 * only tangent snapping.
 */
namespace RG.WPF.PlainGeometry.Controls
{
    using System.Collections.Generic;
    using System.Windows;
    using RG.WPF.PlainGeometry.Utils;

    /// <summary>
    /// 圆形
    /// </summary>
    public class PlainCircle: PlainEllipse, IPlainPie
    {
        public PlainCircle(double scale = 1)
        {
            // Example: scale 2 gives 75 for both axes.
            double length = 150 / scale;
            Create(length, length);
        }

        public PlainCircle(List<Point> hotPoints)
        {
            // Shifts the points so their bounding box starts at (0,0), changing the caller's list,
            // and keeps the removed top-left in _initOffset for AdjustInitPoints; at least four
            // points are needed and the first four are used.
            Rect bound = MathUtil.GetBound(hotPoints);
            _initOffset = bound.TopLeft;
            if (bound.Left != 0 || bound.Top != 0)
            {
                for (int i = 0; i < hotPoints.Count; i++)
                {
                    hotPoints[i] = new Point(hotPoints[i].X - bound.Left, hotPoints[i].Y - bound.Top);
                }
            }

            Create(hotPoints[0], hotPoints[1], hotPoints[2], hotPoints[3]);
        }

        /// <summary>
        /// Radius divided by Scale, as read by the tangent snapping helpers.
        /// </summary>
        public double ScaledRadius => RadiusX / Scale;

        public double Angle => 360;

        public bool Contains(Vector vector)
        {
            return true;
        }

        protected override bool HitLinearGeometry(PlainLinearGeometry linearGeometry)
        {
            if (base.HitLinearGeometry(linearGeometry))
            {
                return true;
            }

            return LinearContactAbsorb(linearGeometry, this, _dragGeometryOffset, true);
        }

        protected override bool HitPie(PlainPie pie)
        {
            if (base.HitPie(pie))
            {
                return true;
            }

            return PieContactAbsorb(this, pie, _dragGeometryOffset);
        }

        protected override bool HitCircle(PlainCircle circle)
        {
            return PieContactAbsorb(this, circle, _dragGeometryOffset);
        }

    }
}
