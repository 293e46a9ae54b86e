/*
 * Manages three handle controls around the selected geometry: a resize box, a rotate point and a
 * rotate handle. All three are created transparent and placed on an owner Canvas. Show, Hide and
 * the OnlyShow methods change only opacity, hit testing and mode flags. UpdateLayout recomputes
 * the handle positions from the target's location, bound size, Matrix and rotate center.
 * UpdateLayout reads Owner.Children, so Owner must be set before a target is laid out.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Com.Zenvelin.Utils;

namespace RG.WPF.PlainGeometry.Controls
{
    public class SizeGrip
    {
        private static SizeGrip _instance;
        private Canvas _owner;
        private BasePlainGeometry target;

        public static SizeGrip Instance
        {
            // Creates a shared instance on first access. The constructor is public, so separate
            // instances can also exist.
            get { return _instance ?? (_instance = new SizeGrip()); }
        }

        public SizeGripBound SizeGripBound { get; }
        public SizeGripRotateHandler SizeGripRotateHandler { get; }
        public SizeGripRotatePoint SizeGripRotatePoint { get; }
        public Point GeometryActualLocation { get; set; }

        public Canvas Owner
        {
            get { return _owner; }
            set
            {
                // Handles move only when the canvas changes: they are removed from the old canvas,
                // then added to the new one.
                if (_owner != value)
                {
                    DisattachFromOwner(_owner);
                    _owner = value;
                    AttachToOwner(_owner);
                }
            }
        }

        private void DisattachFromOwner(Canvas owner)
        {
            // When called from the Owner setter, Owner still holds the old canvas here. In
            // AttachToOwner it already holds the new one, so each guard tests the canvas being
            // changed.
            if(this.Owner == null)
            {
                return;
            }
            owner.Children.Remove(SizeGripBound);
            owner.Children.Remove(SizeGripRotateHandler);
            owner.Children.Remove(SizeGripRotatePoint);
        }

        private void AttachToOwner(Canvas owner)
        {
            if (this.Owner == null) 
            {
                LogUtil.Log.Debug("AttachToOwner 失败，因为Owner=null");
                return;
            }
            owner.Children.Add(SizeGripBound);
            owner.Children.Add(SizeGripRotateHandler);
            owner.Children.Add(SizeGripRotatePoint);
        }

        public BasePlainGeometry Target
        {
            get { return target; }
            set
            {
                if (target != value)
                {
                    target = value;
                    // Clearing the target hides every handle. Setting a new target does not show
                    // anything; Show must be called.
                    if (target == null)
                    {
                        Hide();
                    }
                }
            }
        }

        public bool IsLineSegment
        {
            get { return Target != null && Target.Type == Model.PlainGeometryType.Line;}
        }

        public Matrix Matrix { get; set; } = Matrix.Identity;

        public SizeGrip()
        {
            SizeGripBound = new SizeGripBound() { Opacity = 0 };
            SizeGripRotatePoint = new SizeGripRotatePoint() { Opacity = 0 };
            SizeGripRotateHandler = new SizeGripRotateHandler() { Opacity = 0 };
        }

        public void Show()
        {
            if (Target == null)
            {
                Hide();
            }
            else
            {
                // A line gets no resize box, which is transparent and not hit-testable, but it
                // keeps the rotate point and rotate handle.
                if (IsLineSegment)
                {
                    SizeGripBound.Opacity = 0;
                    SizeGripBound.IsHitTestVisible = false;
                }
                else
                {
                    SizeGripBound.Opacity = 1;
                    SizeGripBound.IsHitTestVisible = true;
                }
                SizeGripBound.IsHide = false;
                SizeGripBound.IsCenterPointShow = false;

                SizeGripRotatePoint.Opacity = 1;
                SizeGripRotatePoint.IsHitTestVisible = true;

                SizeGripRotateHandler.Opacity = 1;
                SizeGripRotateHandler.IsHitTestVisible = true;

                SizeGripRotatePoint.IsRotating = false;
            }
        }

        /// <summary>
        /// Only opacities change here; the hit-test flags keep their previous values.
        /// </summary>
        public void OnlyShowRotate()
        {
            SizeGripBound.Opacity = 0;
            SizeGripRotatePoint.Opacity = 1;
            SizeGripRotateHandler.Opacity = 0;
        }

        /// <summary>
        /// Rotating mode hides the box through IsHide and shows its center point, leaving the
        /// rotate point visible.
        /// </summary>
        public void OnlyShowRotatePoint()
        {
            SizeGripBound.IsHide = true;
            SizeGripBound.IsCenterPointShow = true;

            SizeGripRotatePoint.Opacity = 1;
            SizeGripRotateHandler.Opacity = 0;

            SizeGripRotatePoint.IsRotating = true;
        }

        public void OnlyShowBound()
        {
            SizeGripBound.Opacity = IsLineSegment ? 0 : 1;
            SizeGripRotatePoint.Opacity = 0;
            SizeGripRotateHandler.Opacity = 0;
        }

        public void Hide()
        {
            SizeGripBound.Opacity = 0;
            SizeGripRotatePoint.Opacity = 0;
            SizeGripRotateHandler.Opacity = 0;

            // Hit testing is turned off as well, so the transparent handles cannot catch input.
            SizeGripBound.IsHitTestVisible = false;
            SizeGripRotatePoint.IsHitTestVisible = false;
            SizeGripRotateHandler.IsHitTestVisible = false;

            SizeGripRotatePoint.IsRotating = false;
        }

        public void UpdateLayout()
        {
            if (Target == null) return;

            //确保当Owner变化时，我们的Canvas控件会出现在Owner中。
            if (Owner.Children.IndexOf(SizeGripBound) == -1)
            {
                LogUtil.Log.Debug("分辨率变化触发了UserControl.UnLoaded 事件，导致平面几何定界框没有添加到父控件上，重新附加到父控件上");
                //先detach,以免连续attach时已经attach了，导致没有attach成功
                DisattachFromOwner(Owner);
                AttachToOwner(Owner);
            }

            // The box is padded by 42 on each side. For example, a bound at (100,50) of size
            // 200×80 puts the box at (58,8) with size 284×164.
            Rect bound = new Rect(Target.Location, Target.Bound.Size);
            MatrixTransform transform = new MatrixTransform(Matrix);
            if (!Matrix.IsIdentity)
            {
                // TransformBounds returns the axis-aligned rectangle around the transformed bound.
                bound = transform.TransformBounds(bound);
            }

            GeometryActualLocation = bound.Location;

            SizeGripBound.Location = new Point(bound.Location.X - 42, bound.Location.Y - 42);
            SizeGripBound.Width = bound.Width + 84;
            SizeGripBound.Height = bound.Height + 84;

            // Unless the rotate point was moved, it is re-centred on every layout. The center is
            // computed from the untransformed location and is only passed through Matrix when the
            // rotate point is placed.
            if (!Target.IsRotatePointChanged)
            {
                Point rotateCenter = new Point(Target.Location.X + Target.Bound.Width / 2, Target.Location.Y + Target.Bound.Height / 2);
                Target.RotateCenter = rotateCenter;

                Target.LocalRotateCenter = new Point(Target.Bound.Width / 2, Target.Bound.Height / 2);
            }
            SizeGripRotatePoint.Location = transform.Transform(Target.RotateCenter);

            PlainLine line = Target as PlainLine;
            if (line != null)
            {
                double x = SizeGripBound.Location.X + SizeGripBound.Width / 2;
                double y = SizeGripBound.Location.Y + SizeGripBound.Height / 2;

                // For a line, the handle sits with its bottom edge at the box center and is
                // centred horizontally.
                SizeGripRotateHandler.Location = new Point(x - SizeGripRotateHandler.ActualWidth / 2, y - SizeGripRotateHandler.ActualHeight);

                Vector v = line.EndPoint - line.BgnPoint;
                // (v.Y,-v.X) is perpendicular to the line, and its signed angle from straight up,
                // in degrees, rotates the handle. A line along (100,0) gives (0,-100) and 0°. A
                // line along (0,100) gives (100,0) and 90°.
                Vector y1 = new Vector(v.Y, -v.X);
                double s = Vector.AngleBetween(new Vector(0, -1), y1);

                SizeGripRotateHandler.RenderTransform = new RotateTransform(s);
            }
            else
            {
                // For other shapes, the handle is centred horizontally just above the box's top
                // edge, with no rotation.
                SizeGripRotateHandler.Location = new Point(SizeGripBound.Location.X + SizeGripBound.Width / 2 - SizeGripRotateHandler.ActualWidth / 2, SizeGripBound.Location.Y - SizeGripRotateHandler.ActualHeight);

                SizeGripRotateHandler.RenderTransform = null;
            }
        }
    }
}
