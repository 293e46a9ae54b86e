/*
 * Base for shapes made of points joined by straight segments. It builds PlainLineSegments between
 * consecutive points, closing the loop when there are more than two, and uses them to snap a
 * dragged shape. Against another line it snaps parallel segments onto it or tries point hits.
 * Against arc shapes it snaps to their centre through PlainArcGeometry, or tangent to circles and
 * pies, with the drag applied to this shape.
 */
namespace RG.WPF.PlainGeometry.Controls
{
    using System.Collections.Generic;
    using RG.WPF.PlainGeometry.Utils;
    using System.Windows;

    /// <summary>
	/// 支持直线、线段的基类
	/// </summary>
	public abstract class PlainLinearGeometry: BasePlainGeometry
    {

        protected override bool HitLinearGeometry(PlainLinearGeometry linearGeometry)
        {
            // The cast yields null for other linear shapes, which then go straight to HitPoint.
            if (HitLineSegment(linearGeometry as PlainLine))
            {
                return true;
            }
            else if (HitPoint(linearGeometry))
            {
                return true;
            }
            return false;
        }

        protected bool HitLineSegment(PlainLine lineSegment)
        {
            if (lineSegment == null)
            {
                return false;
            }

            double minLength = double.MaxValue;
            bool isContact = false;
            Vector offset = new Vector();
            Vector lineSegmentVector = lineSegment.WorldBgnPoint - lineSegment.WorldEndPoint;
            Vector temp = lineSegmentVector;
            temp.Normalize();
            // Returns early unless the target segment is parallel to
            // GlobalConstants.HorizontalVector or VerticalVector; the exact zero test admits only
            // exactly aligned segments.
            if (Vector.CrossProduct(GlobalConstants.HorizontalVector, temp) != 0 &&
                Vector.CrossProduct(GlobalConstants.VerticalVector, temp) != 0)
            {
                return false;
            }
            foreach (var plainLine in PlainLines)
            {
                var bgnPoint = plainLine.BgnPlainPoint.WorldPoint + _dragGeometryOffset;
                var endPoint = plainLine.EndPlainPoint.WorldPoint + _dragGeometryOffset;
                var coinedPointVector = bgnPoint;
                // Only own segments exactly parallel to the target are snapped, by moving their
                // start point onto the target's line.
                if (Vector.CrossProduct(bgnPoint - endPoint, lineSegmentVector) == 0)
                {
                    // bgnVector 减去 endVector 的值乘 方向向量 / 方向向量的长度
                    // 值相当于 局部向量坐标 乘 方向向量
                    // 这个值相当于 bgnVector 在 方向向量（lineSegmentVector）上面的向量投影
                    // 然后去除系数进行基底的调整
                    Vector tempVector = lineSegment.WorldBgnPoint - bgnPoint;
                    double dotMultiply = lineSegmentVector * tempVector / lineSegmentVector.Length;
                    // crossPoint is the foot of the perpendicular from bgnPoint. Example: target
                    // (0,0)-(100,0) and bgnPoint (30,5) give lineSegmentVector (-100,0), temp
                    // (-1,0), tempVector (-30,-5), dotMultiply 30 and crossPoint (30,0), so the
                    // distance is 5 and the offset is (0,-5).
                    Point crossPoint = lineSegment.WorldBgnPoint - temp * dotMultiply;
                    Rect rect = MathUtil.GetBound(new Point[] { lineSegment.WorldBgnPoint, lineSegment.WorldEndPoint });
                    var vectorLength = (coinedPointVector - crossPoint).Length;
                    if (vectorLength <= GlobalConstants.SmallHitGap && vectorLength < minLength)
                    {
                        minLength = vectorLength;
                        isContact = true;
                        offset = crossPoint - coinedPointVector;
                    }
                }
            }

            if (isContact)
            {
                offset += _dragGeometryOffset;
                AdjustLocation(offset, true);
                return true;
            }

            return false;
        }

        protected override bool HitArcGeometryByCentre(PlainArcGeometry arcGeometry)
        {
            if (arcGeometry == null)
            {
                return false;
            }

            // The arc tests this shape's undragged WorldPoints, so the drag offset is added
            // afterwards.
            if (arcGeometry.GeometryAbsorbArcGeometryByCentre(WorldPoints, out var offset))
            {
                // Already snapped to this arc: return true without another move.
                if (_hitedGeometry != arcGeometry)
                {
                    offset += _dragGeometryOffset;
                    AdjustLocation(offset, true);
                }

                return true;
            }

            return false;
        }

        protected override bool HitCircle(PlainCircle circle)
        {
            // false marks this line, not the circle, as the shape being dragged.
            return PlainArcGeometry.LinearContactAbsorb(this, circle, _dragGeometryOffset, false);
        }

        protected override bool HitPie(PlainPie pie)
        {
            if (HitPoint(pie))
            {
                return true;
            }

            return PlainArcGeometry.LinearContactAbsorb(this, pie, _dragGeometryOffset, false);
        }

        protected internal override void MoveToMouseUp()
        {
            // On release, each PlainPoint runs AdjustPoints.
            foreach (var plainPoint in PlainPoints)
            {
                plainPoint.AdjustPoints();
            }
        }

        protected override void InitGeometryData()
        {
            base.InitGeometryData();
            // Segments are built after the base data step, from the PlainPoints present at that
            // point.
            CreatePlainLines();
        }
        
        protected override void CreatePlainPoints()
        {
            // Every point of a linear shape is marked to show and snap angles.
            base.CreatePlainPoints();

            foreach (var point in PlainPoints)
            {
                point.HasShowAngleable = true;
                point.HasAngleAdsorbable = true;
            }
        }
        /// <summary>
        /// 创建连线
        /// </summary>
        private void CreatePlainLines()
        {
            // Nothing is built without points, and PlainLines then keeps its earlier value.
            if (Points == null || PlainPoints.Count == 0)
            {
                return;
            }
            PlainLines = new List<PlainLineSegment>();
            for (var i = 1; i < PlainPoints.Count; i++)
            {
                //循环创建线条
                var bgnPlainPoint = PlainPoints[i - 1];
                var endPlainPoint = PlainPoints[i];
                var plainLine = new PlainLineSegment(this, bgnPlainPoint, endPlainPoint);
                PlainLines.Add(plainLine);
            }
            //最开始的最后一个点和最开始的一个点的线条
            if (Points.Count > 2)
            {
                var bgnPlainPointIndex = Points.Count - 1;
                var endPlainPointIndex = 0;
                var bgnPlainPoint = PlainPoints[bgnPlainPointIndex];
                var endPlainPoint = PlainPoints[endPlainPointIndex];
                var plainLine = new PlainLineSegment(this, bgnPlainPoint, endPlainPoint);
                PlainLines.Add(plainLine);
            }
        }
    }
}
