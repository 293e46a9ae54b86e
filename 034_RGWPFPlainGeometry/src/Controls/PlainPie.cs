using System;
using Newtonsoft.Json;
using Com.Zenvelin.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using RG.WPF.PlainGeometry.Utils;
using RG.WPF.PlainGeometry.Model;
using System.Windows.Documents;
using System.Collections;

namespace RG.WPF.PlainGeometry.Controls
{ 
    public class PlainPie : PlainArcGeometry, IPlainPie
    {
        /// <summary>
        /// Created lazily on first use and then reused, so GeometryData switches between these
        /// instances and the shared path geometry instead of allocating a new one on each refresh.
        /// </summary>
        private EllipseGeometry _circleGeometry;
        private LineGeometry _lineGeometry;

        /// <summary>
        /// Recomputed in UpdateSize as the length from Center to PointA, so the rim handle A
        /// defines the radius.
        /// </summary>
        public double Radius { get; set; }
        /// <summary>
        /// Sector size in degrees, 0 to 360; SetSaveInfo sets -1 when the saved record has no
        /// angle, and CreatePlainPointsAngle then derives it from the centre point.
        /// </summary>
        public double Angle { get; set; }
        public double ScaledRadius => Radius / Scale;

        /// <summary>
        /// Writes go straight into the Points collection, so they bypass the PlainPoint handles
        /// until UpdateSize copies Points back onto them.
        /// </summary>
        private Point PointA { set => Points[1] = value; get => Points[1]; }
        private Point PointB { set => Points[2] = value; get => Points[2]; }

        public PlainPoint PlainPointA => PlainPoints[1];
        public PlainPoint PlainPointB => PlainPoints[2];
        public PlainPoint PlainPointC => PlainPoints[0];

        private EllipseGeometry CircleGeometry => _circleGeometry ?? (_circleGeometry = new EllipseGeometry());
        private LineGeometry LineGeometry => _lineGeometry ?? (_lineGeometry = new LineGeometry());
        /// <summary>
        /// True when the sector spans more than 180 degrees, which makes the ArcSegment take the
        /// long way round from A to B.
        /// </summary>
        private bool _isLargeArc = true;
        /// <summary>
        /// Direction in which the arc runs from A to B; it is recomputed after each move and
        /// flipped by OnMirrorTypeChanged.
        /// </summary>
        private SweepDirection _sweepDirection;
        /// <summary>
        /// Holds the previous projected rim position during a drag so the next move can tell its
        /// rotation direction; set to NaN between drags.
        /// </summary>
        private Point _lastMovePoint = GlobalConstants.NaNPoint;
        /// <summary>
        /// Both segments are added to _pathFigure once in Init and only have their properties
        /// updated afterwards.
        /// </summary>
        private readonly ArcSegment _arcSegment = new ArcSegment();
        private readonly LineSegment _lineSegmentA = new LineSegment();

        public PlainPie()
        {
            Loaded += Pie_Loaded;
        }

        /// <summary>
        /// Returns the widened border first and a copy of the fill geometry second, both placed at
        /// Location, or null while no geometry exists yet.
        /// </summary>
        protected override IEnumerable<System.Windows.Media.Geometry> GetOutlines()
        {
            if (GeometryData == null)
            {
                return null;
            }
            System.Windows.Media.Geometry data = GeometryData.Clone();
            System.Windows.Media.Geometry border;
            // The pen is chosen by angle: under 0.5 degrees the shape is drawn as a line, from
            // 359.5 degrees as a full circle (the same threshold RefreshGeometryData uses), and
            // otherwise as a closed polygon-like path.
            if (Angle < 0.5)
            {
                border = GeometryData.GetWidenedPathGeometry(GlobalConstants.WiddenPenForLine);
            }
            else if (Angle >= 359.5)
            {
                border = GeometryData.GetWidenedPathGeometry(GlobalConstants.WiddenPenForCircle);
            }
            else
            {
                border = GeometryData.GetWidenedPathGeometry(GlobalConstants.WiddenPenForPolygon);
            }
            data.Transform = new TranslateTransform(Location.X, Location.Y);
            // Both outlines share the same TranslateTransform instance, so they stay aligned with
            // each other.
            border.Transform = data.Transform;
            return new List<System.Windows.Media.Geometry> { border, data };
        }

        /// <summary>
        /// The base class undoes the generic part first; the pie-specific drag is reversed with the
        /// negated drag offset and the Old snapshot, while recording is paused.
        /// </summary>
        public override void Undo(Operation operation)
        {
            base.Undo(operation);
            StopRecord();
            if (operation.Type == OperationType.DragPointInPie)
            {
                UndoRedoDragPointInPie(-operation.DragOffset, operation.PointIndex, operation.DragPointInPie.Old);
            }
            ResumeRecord();
        }

        /// <summary>
        /// Mirrors Undo, reapplying the stored offset and the New snapshot.
        /// </summary>
        public override void Redo(Operation operation)
        {
            base.Redo(operation);
            StopRecord();
            if (operation.Type == OperationType.DragPointInPie)
            {
                UndoRedoDragPointInPie(operation.DragOffset, operation.PointIndex, operation.DragPointInPie.New);
            }
            ResumeRecord();
        }

        private void UndoRedoDragPointInPie(Vector offset, int index, DragPointInPieStep step)
        {
            // The bounds offset that UpdateSize applied at the end of the drag is reversed or
            // reapplied first, so the restored handle position is in the same local frame it was
            // captured in.
            AdjustPoints(offset);
            // The handle and the Points entry are both written because UpdateSize reads Points,
            // while the geometry reads the handles.
            PlainPoints[index].Point = step.Point;
            Points[index] = step.Point;
            Angle = step.Angle;
            _isLargeArc = step.IsLarge;
            _sweepDirection = step.SweepDirection;
            PlainPointC.IsHollowPoint = step.IsHollowPoint;
            // Bounds are re-fitted after the flags are restored, since UpdateSize depends on
            // Angle, _isLargeArc and _sweepDirection; the offset is discarded because the recorded
            // one was already applied.
            UpdateSize(out Vector _);
            RefreshGeometry();
            ResetLocalRotateCenter();
        }

        /// <summary>
        /// When another pie is dragged against this one, a point hit is tried first and contact
        /// absorption only if no point snapped.
        /// </summary>
        protected override bool HitPie(PlainPie pie)
        {
            if (HitPoint(pie))
            {
                return true;
            }
            return PieContactAbsorb(this, pie, _dragGeometryOffset);
        }

        protected override bool HitCircle(PlainCircle circle)
        {
            return PieContactAbsorb(this, circle, _dragGeometryOffset);
        }

        /// <summary>
        /// Snaps this pie's world points onto another arc geometry's centre; returns false for null
        /// or when no absorption happens.
        /// </summary>
        protected override bool HitArcGeometryByCentre(PlainArcGeometry arcGeometry)
        {
            if (arcGeometry == null)
            {
                return false;
            }
            if (arcGeometry.GeometryAbsorbArcGeometryByCentre(WorldPoints, out Vector offsetVector))
            {
                // 如果吸附到的元素是自己，那么就不进行偏移量修正 
                if (_hitedGeometry != arcGeometry)
                {
                    // The absorption offset is combined with the pending drag offset so the final
                    // move lands exactly on the snap target.
                    offsetVector += _dragGeometryOffset;
                    AdjustLocation(offsetVector, true);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// As in HitPie, a point hit wins before linear contact absorption is tried.
        /// </summary>
        protected override bool HitLinearGeometry(PlainLinearGeometry linearGeometry)
        {
            if (HitPoint(linearGeometry))
            {
                return true;
            }
            return LinearContactAbsorb(linearGeometry, this, _dragGeometryOffset, true);
        }

        /// <summary>
        /// Refreshes the centre's angle display and derives _isLargeArc from it; an angle of
        /// exactly 180 counts as large here.
        /// </summary>
        protected internal void UpdatePoint(bool updateAngle)
        {
            PlainPointC.AngleValue.UpdateAngle(updateAngle);
            if (PlainPointC.AngleValue.Angle < 180)
            {
                _isLargeArc = false;
            }
            else
            {
                _isLargeArc = true;
            }
        }

        /// <summary>
        /// Hit test against the outline only, using the shared static pen, not the filled area.
        /// </summary>
        public bool Contains(Point localPoint)
        {
            return GeometryData.StrokeContains(_hitPen, localPoint);
        }

        /// <summary>
        /// Tests the rim point at Radius from Center in the direction opposite to the given vector;
        /// the vector is normalized on a local copy first.
        /// </summary>
        public bool Contains(Vector vector)
        {
            vector.Normalize();
            return Contains(Center - vector * Radius);
        }

        /// <summary>
        /// Mirroring reverses orientation, so the arc must run the other way to cover the same
        /// visual sector.
        /// </summary>
        protected internal void OnMirrorTypeChanged()
        {
            _sweepDirection = _sweepDirection == SweepDirection.Clockwise ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
        }

        private void Pie_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void DragPoint_Down(PlainPoint plainPoint)
        {
            // Seeds the rotation reference for the first DragPoint_Move call.
            _lastMovePoint = plainPoint.Point;
            PlainPointC.AngleValue.Show();
            PlainPointC.AngleValue.UpdateLocation();
            // Raises the dragged handle above the other one, which matters at 360 degrees when
            // both handles sit on the same spot.
            plainPoint.SetValue(Panel.ZIndexProperty, 1);
            if (plainPoint == PlainPointA)
            {
                PlainPointB.SetValue(Panel.ZIndexProperty, 0);
            }
            else
            {
                PlainPointA.SetValue(Panel.ZIndexProperty, 0);
            }
            // 记录操作
            _operation = new Operation(OperationType.DragPointInPie);
            _operation.PointIndex = plainPoint.Index;
            _operation.DragPointInPie.Old.Point = _lastMovePoint;
            _operation.DragPointInPie.Old.Angle = Angle;
            _operation.DragPointInPie.Old.IsLarge = _isLargeArc;
            _operation.DragPointInPie.Old.SweepDirection = _sweepDirection;
            _operation.DragPointInPie.Old.IsHollowPoint = PlainPointC.IsHollowPoint;
        }

        private void DragPoint_Up(PlainPoint plainPoint)
        {
            // Back to the NaN sentinel so a later drag does not compare against a stale position.
            _lastMovePoint = new Point(double.NaN, double.NaN);
            // Re-fitting the bounds may shift all points; the returned offset is stored so undo
            // and redo can reverse the shift.
            UpdateSize(out Vector offset);
            RefreshGeometry();
            LocalRotateCenter = GlobalConstants.NaNPoint;
            PlainPointC.AngleValue.Hide();
            // 没有移动，不产生操作 
            if (plainPoint.Point == _operation.DragPointInPie.Old.Point)
            {
                _operation = null;
                return;
            }
            _operation.DragOffset = offset;
            _operation.DragPointInPie.New.Point = plainPoint.Point;
            _operation.DragPointInPie.New.Angle = Angle;
            _operation.DragPointInPie.New.IsLarge = _isLargeArc;
            _operation.DragPointInPie.New.SweepDirection = _sweepDirection;
            _operation.DragPointInPie.New.IsHollowPoint = PlainPointC.IsHollowPoint;
            RecordOperation(_operation);
            ResetLocalRotateCenter();
        }

        /// <summary>
        /// Handles one pointer move for handle A or B, rejecting moves that break the 360-degree or
        /// snapped-angle rules, snapping to special angles, and otherwise deriving the angle from
        /// the signed angle to the other radius.
        /// </summary>
        private void DragPoint_Move(PlainPoint plainPoint, Point point)
        {
            // 判断是否是A点 
            bool isPlainPointA = IsPlainPointA(plainPoint, out PlainPoint otherPoint);
            // 计算单位向量 
            Vector unitVector = Center - point;
            unitVector.Normalize();
            // Projects the pointer onto the circle: the unit direction from the pointer towards
            // Center is walked back Radius units from Center, so calcPoint is always on the rim.
            Point calcPoint = Center - unitVector * Radius;
            // 位置没有发生变化不参与计算 
            if (MathUtil.EqualPoint(calcPoint, _lastMovePoint))
            {
                return;
            } 
            // Compares the last projected position with the new one around Center to get the
            // rotation direction.
            bool isClockWise = MathUtil.IsClockwise(Center, _lastMovePoint, calcPoint);
            bool isIncrease = isPlainPointA ? IsIncreaseInA(isClockWise) : IsIncreaseInB(isClockWise);
            LogUtil.Log.Debug($"Angle:{Angle} isClockwise: {isClockWise} " +
                $"lastMovePoint:{_lastMovePoint} calcPoint:{calcPoint} " +
                $"isPlainPointA:{isPlainPointA} isIncrease:{isIncrease} " +
                $"SweepDirection:{_sweepDirection}");
            // Updated before the checks below, so a rejected move still becomes the reference for
            // the next one.
            _lastMovePoint = calcPoint;
            // 当前角度增大，判断是不是在轨迹上 
            if (!CanMoveAt360(isIncrease, isClockWise, plainPoint.Point, calcPoint))
            {
                return;
            }
            // 当前角度已经被吸附，则挣脱需要比较大的距离 
            if (!CanMoveAbsorbAngle(plainPoint.Point, calcPoint))
            {
                return;
            }
            // 然后判断另一条边是否已经吸附到特殊角度上
            double curAngle = Angle;
            // On a snap, calcPoint and curAngle are already set to the special position, and the
            // computation below is skipped.
            if (!AbsorbAngle(isIncrease, isPlainPointA, otherPoint.Point, ref calcPoint, ref curAngle))
            {
                // 当前半径线段对应的 目标点
                Vector beforeVector = Center - plainPoint.Point;
                // 另一个半径线段对应的 目标点
                Vector otherVector = Center - otherPoint.Point;
                // 计算两者的夹角
                double beforeAngle = Vector.AngleBetween(otherVector, beforeVector);
                // 计算新的点与另一半径线段的夹角 
                curAngle = Vector.AngleBetween(otherVector, unitVector);
                // 是否需要产生交换
                bool isSweep = IsSweep(beforeAngle, curAngle);
                // 更新
                curAngle = CalculateAngle(isIncrease, _isLargeArc, isSweep, curAngle);
                if (curAngle == 360)
                {
                    // A full circle puts the dragged handle exactly on the other handle, so both
                    // radii coincide.
                    calcPoint = otherPoint.Point;
                }
            }
            // 更新弧大小及圆心角所对应象限
            _isLargeArc = curAngle > 180f;
            PlainPointC.IsHollowPoint = curAngle >= 180;
            // 记录计算结果
            plainPoint.Point = calcPoint;
            Angle = curAngle;
            // Must run after the handle and Angle are updated, since it reads both handle
            // positions and the new angle.
            UpdateSweepDirection(isPlainPointA);
            PlainPointC.AngleValue.Angle = curAngle;
            UpdateGeometryData(plainPoint);
        }

        /// <summary>
        /// True for 0 and every multiple of 30 or 45 below 360, for example 135 or 150, but never
        /// for 360 itself.
        /// </summary>
        private bool IsSpecialAngle()
        {
            return Angle != 360 && (Angle % 30 == 0 || Angle % 45 == 0);
        }

        /// <summary>
        /// For handle A the result is the rotation direction inverted when the sweep is clockwise;
        /// IsIncreaseInB applies the opposite mapping, because the two handles bound the sector
        /// from opposite sides.
        /// </summary>
        private bool IsIncreaseInA(bool isClockWise)
        {
            return _sweepDirection == SweepDirection.Clockwise ? !isClockWise : isClockWise;
        }

        private bool IsIncreaseInB(bool isClockWise)
        {
            return _sweepDirection == SweepDirection.Clockwise ? isClockWise : !isClockWise;
        }

        /// <summary>
        /// A product of zero or less means one of the two signed angles is zero or they have
        /// opposite signs.
        /// </summary>
        private bool IsSweep(double beforeAngle, double afterAngle)
        {
            return beforeAngle * afterAngle <= 0;
        }

        /// <summary>
        /// Identifies the dragged handle and returns the other one through otherPoint; any handle
        /// that is not A is treated as B.
        /// </summary>
        private bool IsPlainPointA(PlainPoint plainPoint, out PlainPoint otherPoint)
        {
            bool isPlainPointA;
            if (plainPoint == PlainPointA)
            {
                otherPoint = PlainPointB;
                isPlainPointA = true;
            }
            else
            {
                otherPoint = PlainPointA;
                isPlainPointA = false;
            }
            return isPlainPointA;
        }

        /// <summary>
        /// Picks the next 30/45 multiple above or below the current angle, within the current
        /// 90-degree quadrant. For example, Angle 100 gives quadrant 1 and 100 % 90 = 10, so
        /// increasing yields 30 + 90 = 120 and decreasing yields 0 + 90 = 90.
        /// </summary>
        private double GetSpecialAngle(bool isIncrease)
        {
            // Integer division gives the 90-degree block and the remainder gives the position
            // inside it.
            int quadrant = (int)Angle / 90;
            double angle = Angle % 90;
            int calcAngle;
            if (angle >= 0 && angle <= 30)
            {
                calcAngle = isIncrease ? 30 : 0;
            }
            else if (angle > 30 && angle <= 45)
            {
                calcAngle = isIncrease ? 45 : 30;
            }
            else if (angle > 45 && angle <= 60)
            {
                calcAngle = isIncrease ? 60 : 45;
            }
            else
            {
                calcAngle = isIncrease ? 90 : 60;
            }
            // The modulus leaves 360 unchanged, so Angle 350 increasing gives 90 + 3 * 90 = 360.
            return (calcAngle + quadrant * 90) % 361;
        }

        /// <summary>
        /// Maps the unsigned angle between the two radii (0 to 180) onto the pie angle. For
        /// example, when increasing without a crossing from Angle 200 with a new angle of 150, it
        /// gives 360 - 150 = 210.
        /// </summary>
        private double CalculateAngle(bool isIncrease, bool isLarge, bool isSweeped, double angle)
        {
            angle = Math.Abs(angle);
            double curAngle;
            if (isIncrease)
            {
                if (isSweeped)
                {
                    // Crossing the other radius while already above 270 completes the circle;
                    // DragPoint_Move then places the handle on the other handle.
                    if (Angle > 270)
                    {
                        Console.WriteLine($"OldAngle > 270");
                        curAngle = 360;
                    }
                    else if (Angle > 90)
                    {
                        // Crossing while between 90 and 270 moves the sector past 180, so the
                        // complement is used: from 170 with angle 175 it gives 185.
                        curAngle = 360 - angle;
                    }
                    else
                    {
                        curAngle = angle;
                    }
                }
                else
                {
                    // Without a crossing, the side of 180 the previous Angle was on decides
                    // whether the raw angle or its complement applies.
                    curAngle = Angle < 180 ? angle : 360 - angle;
                }
            }
            else
            {
                if (isSweeped)
                {
                    // Leaving a full circle backwards starts from 360, so the first crossing
                    // yields the complement of the small measured angle.
                    if (Angle == 360)
                    {
                        curAngle = 360 - angle;
                        Console.WriteLine($"Angle=360 decrease angle:{angle} calcAngle:{curAngle}");
                    }
                    else
                    {
                        curAngle = angle;
                    }
                }
                else
                {
                    // When shrinking without a crossing, a large arc stays on the complement side.
                    curAngle = !isLarge ? angle : 360 - angle;
                }
            }
            return curAngle;
        }

        /// <summary>
        /// 更新方向，因为A点和B点影响到弧线的方向 
        /// </summary>
        private void UpdateSweepDirection(bool isPlainPointA)
        {
            // Keeps the current direction for a half or full circle, where the handle positions
            // alone cannot define the orientation.
            var arcCoordinate = _sweepDirection;
            // 如果是半圆，或者是整圆，则已经在方法内部处理了，不需要重复调整 
            if (Angle == 180 || Angle == 360)
            {
                _sweepDirection = arcCoordinate;
                return;
            }
            // Vectors point from each handle towards Center; anAngle is only written to the
            // console output.
            var aVector = Center - PlainPointA;
            var bVector = Center - PlainPointB;
            double anAngle;
            if (isPlainPointA)
            {
                anAngle = Vector.AngleBetween(bVector, aVector);
                // The direction comes from the turn from the other handle to the dragged one
                // around Center; the two branches map the result in opposite ways because the
                // argument order is swapped.
                _sweepDirection = MathUtil.IsClockwise(Center, PlainPointB.Point, PlainPointA.Point) ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
            }
            else
            {
                anAngle = Vector.AngleBetween(aVector, bVector);
                _sweepDirection = MathUtil.IsClockwise(Center, PlainPointA.Point, PlainPointB.Point) ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
            }
            Console.WriteLine($"IsClockWise: {anAngle > 0} Angle:{anAngle}");
            // 产生异弧 
            if (_isLargeArc)
            {
                _sweepDirection = _sweepDirection == SweepDirection.Clockwise ? SweepDirection.Counterclockwise : SweepDirection.Clockwise;
            }
        }

        /// <summary>
        /// 一定要在轨迹上 
        /// </summary>
        private bool CanMoveAt360(bool isIncrease, bool isClockwise, Point lastPoint, Point calcPoint)
        {
            // Below 360 every move passes; at 360 only a short, decreasing move on the correct
            // side is allowed.
            if (Angle == 360)
            {
                if (isIncrease)
                {
                    LogUtil.Log.Debug($"Angle:360 现在还是在增大");
                    return false;
                }
                // The offset from calcPoint to its projection on the line through Center and
                // lastPoint is checked against a vector perpendicular to the old radius, chosen
                // from the rotation direction.
                var oldVector = Center - lastPoint;
                // 利用射影知识 ，投影在原点到上次鼠标所在位置的法线上 
                var nextPoint = VectorUtil.Preject(calcPoint, Center, lastPoint);
                var lastDistance = nextPoint - calcPoint;
                var verticalVector = VectorUtil.GetVerticalVector(oldVector, isClockwise);
                if (!VectorUtil.IsSyntropyParallel(lastDistance, verticalVector))
                {
                    LogUtil.Log.Debug($"Angle:360 不在减小的一侧");
                    return false;
                }
                // A long jump is rejected even on the correct side, so the circle cannot be broken
                // by a single large pointer move.
                if ((calcPoint - lastPoint).Length > GlobalConstants.MediumHitGap)
                {
                    LogUtil.Log.Debug($"Angle:360 距离太远了");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 当前角度已经被吸附，则挣脱需要比较大的距离 
        /// </summary>
        private bool CanMoveAbsorbAngle(Point lastPoint, Point calcPoint)
        {
            if (IsSpecialAngle())
            {
                // While the pie is snapped, a move within MediumHitGap of the handle keeps it
                // snapped.
                if ((calcPoint - lastPoint).Length <= GlobalConstants.MediumHitGap)
                {
                    LogUtil.Log.Debug($"Pie 已经被吸附了，需要更大的距离才能挣脱");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 另一条边是否已经吸附到特殊角度上
        /// </summary>
        private bool AbsorbAngle(bool isIncrease, bool isPlainPointA, Point otherPoint, ref Point calcPoint, ref double curAngle)
        {
            // Finds the next special angle in the direction of travel and checks whether the
            // projected point is close enough to snap there.
            double specialAngle = GetSpecialAngle(isIncrease);
            double op1 = specialAngle;
            // The rotation sign depends on which handle moves and on the sweep direction, so the
            // other handle is rotated towards the dragged handle's side of the sector.
            if (isPlainPointA)
            {
                op1 *= _sweepDirection == SweepDirection.Clockwise ? -1 : 1;
            }
            else
            {
                op1 *= _sweepDirection == SweepDirection.Clockwise ? 1 : -1;
            }
            // Rotating the fixed handle about Center by the special angle gives the rim position
            // where the dragged handle would sit.
            Matrix matrix1 = new Matrix();
            matrix1.RotateAt(op1, Center.X, Center.Y);
            Point op2 = matrix1.Transform(otherPoint);
            // When within MediumHitGap, the handle jumps exactly onto the special position and the
            // angle becomes that special value.
            if ((op2 - calcPoint).Length <= GlobalConstants.MediumHitGap)
            {
                calcPoint = op2;
                curAngle = specialAngle;
                return true;
            }
            return false;
        }

        /// <summary>
        /// point在target中的坐标象限
        /// 坐标象限 3 | 2 | 1 
        ///          ---------
        ///          4 | * | 0 
        ///          ---------
        ///          5 | 6 | 7 
        /// </summary>
        private bool GetQuadrantIndex(Point targetPoint, Point point, out int index)
        {
            // Returns false with index -1 when either point is NaN (as _lastMovePoint is between
            // drags) or the points coincide.
            index = -1;
            if (double.IsNaN(targetPoint.X) || double.IsNaN(targetPoint.Y) || double.IsNaN(point.X) || double.IsNaN(point.Y))
            {
                return false;
            }
            if (VectorUtil.IsEqual(point, targetPoint))
            {
                return false;
            }
            // Screen Y grows downward, so a point with a smaller Y lies above the target and gets
            // index 2 (top). Exact axis directions get even indices and the regions between them
            // odd ones.
            if (VectorUtil.IsEqual(point.X, targetPoint.X))
            {
                if (point.Y > targetPoint.Y)
                {
                    index = 6;
                }
                else
                {
                    index = 2;
                }
            }
            else if (point.X > targetPoint.X)
            {
                if (VectorUtil.IsEqual(point.Y, targetPoint.Y))
                {
                    index = 0;
                }
                else if (point.Y > targetPoint.Y)
                {
                    index = 7;
                }
                else
                {
                    index = 1;
                }
            }
            // point.X < target.X 
            else
            {
                if (VectorUtil.IsEqual(point.Y, targetPoint.Y))
                {
                    index = 4;
                }
                else if (point.Y > targetPoint.Y)
                {
                    index = 5;
                }
                else
                {
                    index = 3;
                }
            }
            return index != -1;
        }

        /// <summary>
        /// Only A and B get drag handlers; the centre is turned into an invisible, non-interactive
        /// point that just displays the angle.
        /// </summary>
        protected override void CreatePlainPoints()
        {
            base.CreatePlainPoints();
            PlainPointA.DownAction = PlainPointB.DownAction = DragPoint_Down;
            PlainPointA.UpAction = PlainPointB.UpAction = DragPoint_Up;
            PlainPointA.MoveAction = PlainPointB.MoveAction = DragPoint_Move;

            PlainPointC.HasShowAngleable = true;
            PlainPointC.Opacity = 0;
            PlainPointC.MustJudgeHollowPoint = false;
            // The centre starts hollow; later updates set this to Angle >= 180.
            PlainPointC.IsHollowPoint = true;
            PlainPointC.IsHitTestVisible = false;
        }

        /// <summary>
        /// Three control points (centre, A, B); the count and segments are set before base.Init
        /// runs.
        /// </summary>
        protected override void Init()
        {
            ControlPointsCount = 3;
            // Segment order builds the sector: the figure starts at Center, goes out to A, arcs to
            // B, and closing the figure draws the second radius back to Center.
            _pathFigure.Segments.Add(_lineSegmentA);
            _pathFigure.Segments.Add(_arcSegment);
            _pathFigure.IsClosed = true;
            base.Init();
        }

        /// <summary>
        /// A default WPF Pen, so Contains tests a stroke of thickness 1 around the outline.
        /// </summary>
        private static readonly Pen _hitPen = new Pen();

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Bounds and geometry are rebuilt once the template exists; if the size grip is
            // attached to this pie, it is relaid out and the handles are shown again.
            UpdateSize(out Vector _);
            RefreshGeometry();
            if (this.Equals(SizeGrip.Instance.Target))
            {
                SizeGrip.Instance.UpdateLayout();
                ShowPoints();
            }
        }

        /// <summary>
        /// Reports whether the direction of the point from Center falls on the outline at the rim,
        /// after rebuilding the geometry so the test uses the current angle and orientation.
        /// </summary>
        public override bool IsInRegion(Point point)
        {
            Vector unitVector = Center - point;
            unitVector.Normalize();
            RefreshGeometryData();
            return Contains(unitVector);
        }

        /// <summary>
        /// Applies the saved angle-label visibility once, then clears it so later calls keep the
        /// user's current setting.
        /// </summary>
        protected override void CreatePlainPointsAngle()
        {
            if (PlainPointC.AngleValue is PlainAngle plainAngle)
            {
                if (_angleVisibles != null)
                {
                    plainAngle.AngleVisibility = _angleVisibles[0] ? Visibility.Visible : Visibility.Collapsed;
                    _angleVisibles = null;
                }
                // A saved angle is used as is; the -1 sentinel means the angle is read back from
                // the centre point's own calculation instead.
                if (Angle != -1)
                {
                    _isLargeArc = Angle > 180;
                    PlainPointC.IsHollowPoint = Angle >= 180;
                    UpdateSweepDirection(true);
                    PlainPointC.AngleValue.Angle = Angle;
                }
                else
                {
                    PlainPointC.UpdateAngle(true);
                    Angle = PlainPointC.Angle;
                    _isLargeArc = Angle > 180;
                    PlainPointC.IsHollowPoint = Angle >= 180;
                    UpdateSweepDirection(true);
                }
            }
        }

        /// <summary>
        /// Loads a circle or pie record; a null record or the one already pending is ignored, and
        /// any other type throws.
        /// </summary>
        public override void SetSaveInfo(BasePlainSaveInfo info)
        {
            if (info == null)
            {
                return;
            }
            if (_info == info)
            {
                return;
            }
            if (info.Type != PlainGeometryType.Circle && info.Type != PlainGeometryType.Pie)
            {
                throw new Exception("无效的SaveInfo 去创建扇形卡片");
            }
            // An empty Id gets a fresh GUID, so the pie always has an identifier.
            Id = string.IsNullOrEmpty(info.Id) ? Guid.NewGuid().ToString() : info.Id;
            Type = PlainGeometryType.Pie;
            // A rotate centre at the default (0,0) is treated as not saved, and the current one is
            // kept.
            if (info.RotateCenter != new Point())
            {
                RotateCenter = info.RotateCenter;
                ResetLocalRotateCenter();
                IsRotatePointChanged = info.IsRotatePointChanged;
            }
            // Brush and style are applied with recording paused, so loading does not create undo
            // steps.
            StopRecord();
            LineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info.LineBrush));
            LineStyle = info.LineStyle;
            ResumeRecord();
            // A circle record becomes a pie: only the centre is taken from it, and two rim handles
            // are built around it.
            if (info.Type == PlainGeometryType.Circle)
            {
                Points = new PointCollection();
                // 第一个圆心 
                Points.Add(info.Points[0]);
                // 半径 
                Radius = Center.X;
                Points.Add(new Point(Radius * (1 - GlobalConstants.Cos30), Radius * (1 - GlobalConstants.Sin30)));
                Points.Add(new Point(Radius * (1 - GlobalConstants.Sin30), Radius * (1 - GlobalConstants.Cos30)));
                // Both generated handles lie up and to the left of the centre, and 330 is stored
                // as the sector between them.
                Angle = 330;
            }
            else
            {
                Points = info.Points;
                _angleVisibles = info.AngleVisibles;
                if (info is PieSaveInfo pieSaveInfo)
                {
                    Angle = pieSaveInfo.Angle;
                }
                else
                {
                    // -1 marks that no angle was saved; CreatePlainPointsAngle resolves it later.
                    Angle = -1;
                }
            }
            // When loaded, the state is applied at once; otherwise the record is kept in _info for
            // later.
            if (IsLoaded)
            {
                UpdatePoints();
                _isLargeArc = Angle > 180;
                PlainPointC.IsHollowPoint = Angle >= 180;
                // A fixed starting direction is needed because UpdateSweepDirection keeps the
                // existing value for 180 and 360 degrees.
                _sweepDirection = SweepDirection.Counterclockwise;
                UpdateSweepDirection(true);
                PlainPointC.AngleValue.Angle = Angle;
                UpdateSize(out Vector _);
                RefreshGeometry();
            }
            else
            {
                _info = info;
            }
        }

        /// <summary>
        /// Copies every Points entry onto the handle with the same index.
        /// </summary>
        private void UpdatePoints()
        {
            for (int i = 0; i < Points.Count; i++)
            {
                PlainPoints[i].Point = Points[i];
            }
        }

        /// <summary>
        /// Builds the record on the dispatcher thread, then serializes it to JSON and deserializes
        /// it again, so the caller gets a new PieSaveInfo built from the serialized values.
        /// </summary>
        public override BasePlainSaveInfo GetSaveInfo()
        {
            return JsonConvert.DeserializeObject<PieSaveInfo>(Dispatcher.Invoke(() =>
            {
                PieSaveInfo pieSaveInfo = new PieSaveInfo
                {
                    Id = Id,
                    Type = Type,
                    LineBrush = LineBrush.ToString(),
                    LineStyle = LineStyle,
                    RotateCenter = RotateCenter,
                    IsRotatePointChanged = IsRotatePointChanged,
                    Angle = Angle
                };
                // The angle-label visibility is saved only when the handles exist and the centre
                // shows a PlainAngle.
                if (PlainPoints.Count != 0)
                {
                    if (PlainPointC.AngleValue is PlainAngle angle)
                    {
                        pieSaveInfo.AngleVisibles = new List<bool> { angle.AngleVisibility == Visibility.Visible };
                    }
                }
                pieSaveInfo.Points = Points.Clone();
                return JsonConvert.SerializeObject(pieSaveInfo);
            }));
        }

        /// <summary>
        /// Fits the local bounds to the visible shape: a segment at 0 degrees, a square of side 2 *
        /// Radius at 360, and otherwise the handles, the centre and each axis extreme the arc
        /// passes.
        /// </summary>
        protected override void UpdateSize(out Vector offset)
        {
            offset = new Vector();
            Radius = (PointA - Center).Length;
            Size size;
            if (Angle == 0)
            {
                var bound = MathUtil.GetBound(new[] { Center, PointA });
                offset = (Vector)bound.TopLeft;
                size = bound.Size;
            }
            else if (Angle == 360)
            {
                var center = new Point(Radius, Radius);
                offset = Center - center;
                size = new Size(2 * Radius, 2 * Radius);
            }
            else if (GetQuadrantIndex(Center, PointA, out int aIndex) && GetQuadrantIndex(Center, PointB, out int bIndex))
            {
                // A small arc whose ends share one sector reaches no axis extreme, so the bounds
                // of the triangle suffice.
                if (aIndex == bIndex && !_isLargeArc)
                {
                    var bound = MathUtil.GetBound(new[] { PointA, PointB, Center });
                    offset = (Vector)bound.TopLeft;
                    size = bound.Size;
                    Console.WriteLine($"bound:{bound}");
                }
                else
                {
                    List<Point> points = new List<Point> { PointB, PointA, Center };
                    int start, end;
                    // The index walk always runs counterclockwise on screen: from A to B for a
                    // counterclockwise sweep, or from B to A for a clockwise one. Adding 8 handles
                    // wrap-around, so A=5 and B=1 counterclockwise walks 5 to 9.
                    if (_sweepDirection == SweepDirection.Clockwise)
                    {
                        start = bIndex;
                        end = bIndex >= aIndex ? aIndex + 8 : aIndex;
                    }
                    else
                    {
                        start = aIndex;
                        end = aIndex >= bIndex ? bIndex + 8 : bIndex;
                    }
                    for (int index = start; index <= end; index++)
                    {
                        // Even indices are the axis directions the arc crosses; in the 5-to-9
                        // walk, 6 adds the bottom extreme and 8 (mod 8 = 0) adds the right one.
                        // For a large arc with both handles in one sector, all four are added.
                        if (index % 2 == 0)
                        {
                            var mod = index % 8;
                            switch (mod)
                            {
                                case 0:
                                    points.Add(new Point(Center.X + Radius, Center.Y));
                                    break;
                                case 2:
                                    points.Add(new Point(Center.X, Center.Y - Radius));
                                    break;
                                case 4:
                                    points.Add(new Point(Center.X - Radius, Center.Y));
                                    break;
                                case 6:
                                    points.Add(new Point(Center.X, Center.Y + Radius));
                                    break;
                            }
                        }
                    }
                    var bound = MathUtil.GetBound(points);
                    offset = (Vector)bound.TopLeft;
                    size = bound.Size;
                    Console.WriteLine($"bound:{bound}");
                }
            }
            else
            {
                return;
            }
            // Points are moved so the bounds start at (0,0), and the control's location moves by
            // the same offset, so the shape stays in place on screen.
            if (offset.X != 0 || offset.Y != 0)
            {
                for (int index = 0; index < Points.Count; index++)
                {
                    var point = Points[index];
                    Points[index] = new Point(point.X - offset.X, point.Y - offset.Y);
                }
                AdjustLocation(offset, false);
                if (_needOffsetLocalRotateCenter)
                {
                    LocalRotateCenter -= offset;
                }
            }
            // Handles are synced from Points only once they exist.
            if (PlainPointA != null)
            {
                PlainPointC.Point = Points[0];
                PlainPointA.Point = Points[1];
                PlainPointB.Point = Points[2];
                PlainPointC.AngleValue.UpdateAngle(true);
            }
            // Bound always starts at the origin because the points were just shifted there.
            Bound = new Rect(new Point(0, 0), size);
        }

        /// <summary>
        /// Rebuilds the geometry for the current angle; UpdateSize should run first so Radius and
        /// the handles are current.
        /// </summary>
        protected override void RefreshGeometryData()
        {
            GeometryData = null;
            // Exactly 0 degrees draws a single radius line from Center to A.
            if (Angle == 0)
            {
                LineGeometry.StartPoint = Center;
                LineGeometry.EndPoint = PointA;
                GeometryData = LineGeometry;
                LineCap = PenLineCap.Square;
                return;
            }
            // From 359.5 degrees a full ellipse is drawn instead of an arc, whose two endpoints
            // would almost coincide.
            if (Angle >= 359.5)
            {
                CircleGeometry.Center = Center;
                CircleGeometry.RadiusX = Radius;
                CircleGeometry.RadiusY = Radius;
                GeometryData = CircleGeometry;
                return;
            }
            // Reuses the shared path and only updates its points and arc flags, which must already
            // reflect the latest drag.
            _pathFigure.StartPoint = Center;
            _lineSegmentA.Point = PlainPointA.Point;
            _arcSegment.Size = new Size(Radius, Radius);
            _arcSegment.Point = PlainPointB.Point;
            _arcSegment.IsLargeArc = _isLargeArc;
            _arcSegment.SweepDirection = _sweepDirection;
            LineCap = PenLineCap.Triangle;
            GeometryData = PathGeometry;
        }

        /// <summary>
        /// The centre marker geometry is updated every time but exposed only for a full circle.
        /// </summary>
        protected override void RefreshGeometryCentre()
        {
            CentreGeometry.Center = Center;
            CentreGeometry.RadiusX = CenterRadius;
            CentreGeometry.RadiusY = CenterRadius;
            GeometryCentre = null;
            if (Angle == 360)
            {
                GeometryCentre = CentreGeometry;
            }
        }
    }
}
