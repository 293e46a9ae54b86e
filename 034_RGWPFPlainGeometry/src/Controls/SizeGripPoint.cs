/*
 * Turns a pointer drag on one corner handle of a size-grip frame into a uniform scale, or a flip,
 * of the frame's current target geometry. A mouse press or the first stylus press runs Down, which
 * fixes the corner opposite the handle as the anchor, hides the other handles, captures the mouse
 * and opens an Operation that logs the target's control points. Each throttled move runs Move,
 * which calls the corner calculator chosen by LocationType. Release, or a lost stylus capture,
 * runs Up, which restores the handles and records the operation. The calculators share per-drag
 * state that Down resets: the latest and press-time pointer positions, a fixed mirror point and
 * mirror reference, the current MirrorType and two accumulators. Crossing the anchor on an axis
 * flips the frame's render transform and the target's matrix instead of scaling on that move.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using RG.WPF.PlainGeometry.Model;
using RG.WPF.PlainGeometry.Utils;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// Each instance is one corner handle. LocationType decides which corner it drags and which
    /// corner stays fixed, DingPoint is marked for the length of a drag, and OtherPoints are hidden
    /// while it runs.
    /// </summary>
    public class SizeGripPoint : BaseSizeGripControl
    {
        /// <summary>
        /// Registered without metadata, so it reads as the enum's zero value until it is set. Down
        /// and Up switch DingPoint between Ding and Default through it.
        /// </summary>
        public static DependencyProperty PointTypeProperty = DependencyProperty.Register("PointType", typeof(SizeGripPointType), typeof(SizeGripPoint));

        public SizeGripPointType PointType
        {
            get
            {
                return (SizeGripPointType)GetValue(PointTypeProperty);
            }
            set
            {
                SetValue(PointTypeProperty, value);
            }
        }

        /// <summary>
        /// Cursor shown while the mouse hovers over the handle. OnMouseEnter applies it, and
        /// OnMouseLeave replaces it with Cursors.No.
        /// </summary>
        public static DependencyProperty OperatingCursorProperty = DependencyProperty.Register("OperatingCursor", typeof(Cursor), typeof(SizeGripPoint));

        public Cursor OperatingCursor
        {
            get
            {
                return (Cursor)GetValue(OperatingCursorProperty);
            }
            set
            {
                SetValue(OperatingCursorProperty, value);
            }
        }

        /// <summary>
        /// The metadata default is LeftTop, but _calcScaleDel is assigned only in the CLR setter
        /// below. The corner must therefore be set through LocationType, not through SetValue
        /// directly, before the first Move.
        /// </summary>
        public static readonly DependencyProperty LocationTypeProperty = DependencyProperty.Register("LocationType", typeof(SizeGripPointLocationType), typeof(SizeGripPoint), new PropertyMetadata(SizeGripPointLocationType.LeftTop));

        /// <summary>
        /// Signature shared by the four corner calculators. They receive the pointer in Owner
        /// coordinates and either replace the matrix with a flip or set the two scale factors,
        /// which start at 1 in Move.
        /// </summary>
        private delegate void CalcScaleDelegate(Point point, ref Matrix matrix, ref double scaleW, ref double scaleH);
        private CalcScaleDelegate _calcScaleDel;

        public SizeGripPointLocationType LocationType
        {
            get
            {
                return (SizeGripPointLocationType)GetValue(LocationTypeProperty);
            }
            set
            {
                SetValue(LocationTypeProperty, value);
                // Picks the calculator for the corner. Any value other than the first three,
                // RightBottom included, uses CalcScale_RightBottom.
                switch (value)
                {
                    case SizeGripPointLocationType.LeftTop:
                        _calcScaleDel = CalcScale_LeftTop;
                        break;
                    case SizeGripPointLocationType.LeftBottom:
                        _calcScaleDel = CalcScale_LeftBottom;
                        break;
                    case SizeGripPointLocationType.RightTop:
                        _calcScaleDel = CalcScale_RightTop;
                        break;
                    case SizeGripPointLocationType.RightBottom:
                    default:
                        _calcScaleDel = CalcScale_RightBottom;
                        break;
                }
            }
        }

        public SizeGripPoint()
        {
        }

        /// <summary>
        /// Down marks it Ding and Up resets it to Default. Both dereference it, so it must be set
        /// before a drag starts.
        /// </summary>
        public SizeGripPoint DingPoint { get; set; }

        /// <summary>
        /// Id of the stylus that started the current drag, or -1 when no stylus drag is running.
        /// The stylus handlers use it to filter out other styluses.
        /// </summary>
        private int _stylusId = -1;

        /// <summary>
        /// The frame this handle belongs to. Its Bound supplies the corners the calculators measure
        /// from, and a drag rewrites its Location, Width, Height and RenderTransform.
        /// </summary>
        public SizeGripBound SizeGripBound { get; set; }

        /// <summary>
        /// Handles collapsed in Down and made visible again in Up.
        /// </summary>
        public List<SizeGripPoint> OtherPoints = new List<SizeGripPoint>();

        /// <summary>
        /// Lower limit applied to the pointer-to-anchor distances before they turn into a scale
        /// factor. For example, a distance of 40 is raised to 87.
        /// </summary>
        private const int MinSize = 87;

        /// <summary>
        /// Timestamp, in milliseconds, of the last press or move that was handled. Moves that
        /// arrive less than 2 after it are dropped.
        /// </summary>
        private int _timestamp = 0;

        /// <summary>
        /// Despite the name, this holds the latest processed pointer position in Owner coordinates.
        /// It is set on press and overwritten by every Move that changes position.
        /// </summary>
        private Point _downPoint;

        /// <summary>
        /// Set alongside _downPoint on press.
        /// </summary>
        private Point lastPoint;

        /// <summary>
        /// Pointer position at press time, kept fixed for the whole drag so CaculateSizeChanged can
        /// measure total travel from it.
        /// </summary>
        private Point _actualDownPoint;

        /// <summary>
        /// Set in MaskMirrorReference to the anchor corner pushed one more frame width and height
        /// away from the handle. Flipped axes measure their travel against it.
        /// </summary>
        Point mirrorReference = GlobalConstants.NaNPoint;

        /// <summary>
        /// Down and Up reset this field directly, so those resets do not raise OnMirrorTypeChanged.
        /// </summary>
        private MirrorType _mirrorType = MirrorType.None;

        /// <summary>
        /// Current flip state of the drag: None, Horizontal, Vertical, or Diagonal for both axes.
        /// Assigning a different value notifies the target; assigning the same value does nothing.
        /// </summary>
        private MirrorType MirrorType
        {
            set
            {
                if (_mirrorType != value)
                {
                    _mirrorType = value;
                    OnMirrorTypeChanged();
                }
            }
            get
            {
                return _mirrorType;
            }
        }

        /// <summary>
        /// Only a target that is a PlainPie is told. Any other target, or a null Target, turns this
        /// into a no-op through the as cast and the null-conditional call.
        /// </summary>
        private void OnMirrorTypeChanged()
        {
            (SizeGrip.Instance.Target as PlainPie)?.OnMirrorTypeChanged();
        }

        /// <summary>
        /// The anchor corner as it was at press time, set by MaskMirrorReference. Flipped axes test
        /// whether the pointer has crossed back over it.
        /// </summary>
        Point mirrorPoint = GlobalConstants.NaNPoint;
        /// <summary>
        /// Cleared to 0 before each processed move and set to 100 by the mirror helpers.
        /// </summary>
        private int _timestampChanged = 0;

        /// <summary>
        /// Anchor corner in the frame's own coordinates, used as the flip center for its
        /// RenderTransform. For LeftTop with a 200 by 100 bound it is (200, 100), the bottom-right
        /// corner. A vertical flip then maps local y to 200 - y, so the frame reappears below the
        /// anchor. Unknown location types return the NaN point.
        /// </summary>
        private Point BoundMirrorCenter {
            get
            {
                switch (LocationType)
                {
                    case SizeGripPointLocationType.LeftTop:
                        return new Point(SizeGripBound.Bound.Width, SizeGripBound.Bound.Height);
                    case SizeGripPointLocationType.RightTop:
                        return new Point(0, SizeGripBound.Bound.Height);
                    case SizeGripPointLocationType.LeftBottom:
                        return new Point(SizeGripBound.Bound.Width, 0);
                    case SizeGripPointLocationType.RightBottom:
                        return new Point(0, 0);
                    default:
                        return GlobalConstants.NaNPoint;
                }
                
            }
        }

        /// <summary>
        /// Running total of frame width changes made while flipped. Several calculators subtract
        /// twice this total from Location.X when a flip is undone, then clear it.
        /// </summary>
        private double mirrorWidthChanged;
        /// <summary>
        /// Running total of frame height changes made while flipped. It is subtracted twice from
        /// Location.Y on an unflip in the calculators that track it, then cleared.
        /// </summary>
        private double mirrorHeightChanged;
        /// <summary>
        /// Points the default style key at this type so the control uses its own theme style rather
        /// than the base class's.
        /// </summary>
        static SizeGripPoint()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SizeGripPoint), new FrameworkPropertyMetadata(typeof(SizeGripPoint)));
        }

        /// <summary>
        /// MouseEnter事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // A stylus over the handle hides the cursor and skips the hover cursor.
            if (IsStylusOver)
            {
                Cursor = Cursors.None;
                return;
            }
            base.OnMouseEnter(e);
            // Without a stylus over the handle, the cursor becomes OperatingCursor, which is null
            // until it is set.
            Cursor = OperatingCursor;

        }

        /// <summary>
        /// MouseLeave事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Leaving the handle switches the cursor to Cursors.No rather than clearing it.
            Cursor = Cursors.No;
        }

        /// <summary>
        /// OnPreviewMouseDown
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // A stylus also raises promoted mouse events. While a stylus is over the handle, the
            // stylus handlers run the drag, so the mouse path stays out of it.
            if (IsStylusOver)
            {
                return;
            }
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Marked handled so the press does not reach elements beneath. The position is
                // taken in Owner coordinates, the same space Move and the calculators work in.
                e.Handled = true;
                _downPoint = e.GetPosition(SizeGrip.Instance.Owner);
                lastPoint = _downPoint;
                _timestamp = e.Timestamp;
                Down();
            }

        }

        /// <summary>
        /// OnPreviewStylusDown
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewStylusDown(StylusDownEventArgs e)
        {
            // While another stylus already drives a drag, a second stylus landing inside the
            // frame's bound is swallowed so it cannot start a competing drag. One landing outside
            // passes through untouched.
            if (SizeGrip.Instance.Target.Mode == PlainGeometryMode.DragSizeGrip && _stylusId != -1 && _stylusId != e.StylusDevice.Id)
            {
                var point = e.GetPosition(SizeGripBound.Parent as FrameworkElement);
                // Edges count as inside: only coordinates strictly beyond Right, Left, Bottom or
                // Top are outside.
                if (point.X > SizeGripBound.Bound.Right || point.X < SizeGripBound.Bound.Left || point.Y > SizeGripBound.Bound.Bottom || point.Y < SizeGripBound.Bound.Top)
                {
                    return;
                }
                else
                {
                    e.Handled = true;
                    return;
                }
            }
            // Otherwise this stylus becomes the drag owner, and the press follows the same steps
            // as a mouse press.
            _stylusId = e.StylusDevice.Id;
            _downPoint = e.GetPosition(SizeGrip.Instance.Owner);
            lastPoint = _downPoint;
            _timestamp = e.Timestamp;
            Down();
        }


        /// <summary>
        /// OnLostStylusCapture
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLostStylusCapture(StylusEventArgs e)
        {
            // If capture is lost while the first stylus button is not Up, the drag ends as if it
            // had been released.
            if (e.StylusDevice.StylusButtons[0].StylusButtonState != StylusButtonState.Up)
            {
                _stylusId = -1;
                Up();
            }
            base.OnLostStylusCapture(e);
        }

        /// <summary>
        /// OnPreviewMouseUp
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            if (IsStylusOver)
            {
                return;
            }
            // A mouse-up with no capture held was not preceded by Down here, so Up is not run for
            // it.
            if (!IsMouseCaptured)
            {
                return;
            }
            Up();
        }

        /// <summary>
        /// OnPreviewStylusUp
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewStylusUp(StylusEventArgs e)
        {
            // Lifting any stylus other than the one that owns the drag is swallowed and does not
            // end the drag.
            if (e.StylusDevice.Id != _stylusId)
            {
                e.Handled = true;
                return;
            }
            // The owner id is cleared before Up so that the next press by any stylus is accepted.
            _stylusId = -1;
            Up();
        }

        /// <summary>
        /// OnPreviewMouseMove
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            if (IsStylusOver)
            {
                return;
            }
            if (e.LeftButton == MouseButtonState.Pressed && IsMouseCaptured)
            {
                e.Handled = true;
                // Moves closer than 2 ms to the last handled one are dropped but still marked
                // handled. With a last timestamp of 1000, an event at 1001 is skipped and one at
                // 1002 is processed.
                if (e.Timestamp - _timestamp < 2)
                {
                    return;
                }
                _timestampChanged = 0;
                _timestamp = e.Timestamp;
                Point point = e.GetPosition(SizeGrip.Instance.Owner);
                Move(point);
            }
        }

        /// <summary>
        /// OnPreviewStylusMove
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewStylusMove(StylusEventArgs e)
        {
            // Moves from a stylus that does not own the drag are swallowed inside the bound and
            // ignored outside it, the same rule as for a second stylus press.
            if(_stylusId != e.StylusDevice.Id)
            {
                var point = e.GetPosition(SizeGripBound.Parent as FrameworkElement);
                if (point.X > SizeGripBound.Bound.Right || point.X < SizeGripBound.Bound.Left || point.Y > SizeGripBound.Bound.Bottom || point.Y < SizeGripBound.Bound.Top)
                {
                    return;
                }
                else
                {
                    e.Handled = true;
                    return;
                }
            }
            // The drag is tracked through the mouse capture Down takes, so a stylus move scales
            // only while that capture holds.
            if (IsMouseCaptured)
            {
                e.Handled = true;
                if (e.Timestamp - _timestamp <2)
                {
                    return;
                }
                _timestampChanged = 0;
                _timestamp = e.Timestamp;
                Point point = e.GetPosition(SizeGrip.Instance.Owner);
                Move(point);
            }
        }

        /// <summary>
        /// 设置SizeGrid的可见性
        /// </summary>
        /// <param name="visibility"></param>
        private void SetOtherPointsVisibility(Visibility visibility)
        {
            foreach (var item in OtherPoints)
            {
                item.Visibility = visibility;
            }
        }

        /// <summary>
        /// Starts a drag. The caller must already have stored the press position in _downPoint,
        /// because it is copied into _actualDownPoint here.
        /// </summary>
        private void Down()
        {
            // Resets the flip state through the field, so the target is not notified, and starts
            // both accumulators at zero.
            _mirrorType = MirrorType.None;
            _actualDownPoint = _downPoint;
            mirrorHeightChanged = 0;
            mirrorWidthChanged = 0;
            // Marks DingPoint for the length of the drag; Up sets it back to Default.
            DingPoint.PointType = SizeGripPointType.Ding;
            SetOtherPointsVisibility(Visibility.Collapsed);
            // Capturing here keeps moves outside the handle reaching it. Both move handlers and
            // the mouse-up handler require this capture.
            Mouse.Capture(this);
            // Fixes mirrorPoint and mirrorReference from the frame's bound as it is now, before
            // any scaling moves the bound.
            MaskMirrorReference();
            // DragSizeGrip is the mode the stylus-down handler checks when it turns away a second
            // stylus.
            SizeGrip.Instance.Target.Mode = PlainGeometryMode.DragSizeGrip;
            SizeGrip.Instance.Target.IsOperating = true;
            Vector vector;
            Vector newOrigin1, newOrigin2, newOrigin3;
            // Offset for the three extra origins, scaled with the target: at Scale 1.5 it is 126.
            var newOriginDis = 84 * SizeGrip.Instance.Target.Scale;
            // vector is the target bound's corner opposite this handle. The three new origins lie
            // beyond it, away from the handle, along X, along Y and diagonally. For LeftTop with
            // BottomRight at (300, 200) and Scale 1, they are (384, 200), (300, 284) and (384,
            // 284).
            switch (LocationType)
            {
                case SizeGripPointLocationType.LeftTop:
                    vector = (Vector)SizeGrip.Instance.Target.Bound.BottomRight;
                    newOrigin1 = vector + new Vector(newOriginDis, 0);
                    newOrigin2 = vector + new Vector(0, newOriginDis);
                    newOrigin3 = vector + new Vector(newOriginDis, newOriginDis);
                    break;
                case SizeGripPointLocationType.LeftBottom:
                    vector = (Vector)SizeGrip.Instance.Target.Bound.TopRight;
                    newOrigin1 = vector + new Vector(newOriginDis, 0);
                    newOrigin2 = vector + new Vector(0, -newOriginDis);
                    newOrigin3 = vector + new Vector(newOriginDis, -newOriginDis);
                    break;
                case SizeGripPointLocationType.RightTop:
                    vector = (Vector)SizeGrip.Instance.Target.Bound.BottomLeft;
                    newOrigin1 = vector + new Vector(-newOriginDis, 0);
                    newOrigin2 = vector + new Vector(0, newOriginDis);
                    newOrigin3 = vector + new Vector(-newOriginDis, newOriginDis);
                    break;
                default:
                    vector = (Vector)SizeGrip.Instance.Target.Bound.TopLeft;
                    newOrigin1 = vector + new Vector(-newOriginDis, 0);
                    newOrigin2 = vector + new Vector(0, -newOriginDis);
                    newOrigin3 = vector + new Vector(-newOriginDis, -newOriginDis);
                    break;
            }
            // Whatever the start hook returns is stored with the operation's old control points.
            // It is null when no hook is set.
            object hookKey = SizeGrip.Instance.Target.OnScaleStart?.Invoke(vector, newOrigin1, newOrigin2, newOrigin3);
            // The operation opened here stays open through every Move and is completed and
            // recorded in Up.
            operation = new Operation(OperationType.ScaleGeometry);
            SizeGrip.Instance.Target.LogControlPoints(operation.ChangeControlPoints.Old);
                operation.ChangeControlPoints.Old.AddinObject = hookKey;
        }

        /// <summary>
        /// Ends a drag: undoes the visual changes Down made, lets the target finish its move and
        /// records the operation with the new control points.
        /// </summary>
        private void Up()
        {
            // The flip state is reset through the field and the frame's flip transform is dropped.
            // The target keeps whatever flips the drag applied to it.
            _mirrorType = MirrorType.None;
            SizeGripBound.RenderTransform = null;
            DingPoint.PointType = SizeGripPointType.Default;
            SetOtherPointsVisibility(Visibility.Visible);
            ReleaseMouseCapture();
            // These target calls run before the new control points are logged below, so the logged
            // points reflect them.
            SizeGrip.Instance.Target.MoveToMouseUp();
            SizeGrip.Instance.UpdateLayout();
            SizeGrip.Instance.Target.ResetLocalRotateCenter();
            SizeGrip.Instance.Target.IsOperating = false;
           
                // This relies on Down having created operation.
                SizeGrip.Instance.Target.LogControlPoints(operation.ChangeControlPoints.New);
                // The end hook's result is paired with the start hook's result stored on the old
                // side.
                operation.ChangeControlPoints.New.AddinObject = SizeGrip.Instance.Target.OnScaleEnd();
            SizeGrip.Instance.Target.RecordOperation(operation);
        }

        /// <summary>
        /// Applies one pointer step. It compares the position with the last processed one, lets the
        /// corner calculator build a flip matrix or scale factors, then hands the combined matrix
        /// to the target.
        /// </summary>
        private void Move(Point point)
        {
            // A position equal to the last one is a no-op, so repeated events at the same spot
            // neither scale nor flip.
            var vector = point - _downPoint;
            if (vector.X == 0 && vector.Y == 0)
            {
                return;
            }
            try
            {
                // Stored before calculating, because CaculateSizeChanged reads _downPoint as the
                // current pointer position.
                _downPoint = point;
                double scaleW = 1, scaleH = 1;
                // Starts as identity. A flip step replaces it with a mirror about the anchor and
                // leaves both factors at 1.
                Matrix matrix = new Matrix();
                _calcScaleDel(point, ref matrix, ref scaleW, ref scaleH);

                // Appends the uniform scale about the target's origin. After a flip step this is
                // ScaleAt(1, 1) and changes nothing.
                matrix.ScaleAt(scaleW, scaleH, 0, 0);
                SizeGrip.Instance.Target.ScaleTo(matrix);
                SizeGrip.Instance.Target.OnScaling(scaleW, scaleH);
            }
            catch (Exception ex)
            {
                // Any failure in this step is logged and the move is dropped; the drag itself
                // stays active.
                Com.Zenvelin.Utils.LogUtil.Log.Error(ex);
            }
        }

        #region Calc
        /// <summary>
        /// Handle at the top-left, anchored at the bound's bottom-right. A step only flips when a
        /// distance to the anchor turns negative on an unflipped axis, or when the pointer crosses
        /// back over mirrorPoint on a flipped axis. Otherwise it clamps the distances, scales the
        /// frame and moves its Location and the target; in the unflipped case the anchor stays
        /// where it was.
        /// </summary>
        private void CalcScale_LeftTop(Point point, ref Matrix matrix, ref double scaleW, ref double scaleH)
        {
            Point scaleCenter = SizeGripBound.Bound.BottomRight;
            // Unflipped, width is anchor X minus pointer X. With the anchor at (300, 200) and the
            // pointer at (100, 50), the distances are 200 and 150. When flipped horizontally,
            // width is measured from the press-time mirrorPoint instead.
            double actualWidthChanged = MirrorType == MirrorType.Horizontal ? point.X - mirrorPoint.X : SizeGripBound.Bound.BottomRight.X - point.X;
            double actualHeightChanged = MirrorType == MirrorType.Vertical ? point.Y - mirrorPoint.Y : SizeGripBound.Bound.BottomRight.Y - point.Y;

            // Diagonal overrides both distances with its own formulas against mirrorPoint.
            actualWidthChanged = MirrorType == MirrorType.Diagonal ? point.X - mirrorPoint.X : actualWidthChanged;
            actualHeightChanged = MirrorType == MirrorType.Diagonal ? mirrorPoint.Y - point.Y : actualHeightChanged;

            // Dragging below the anchor while not yet flipped vertically: flip vertically, shift
            // the frame back by twice the accumulators and end the step with no scaling.
            if (actualHeightChanged < 0 && (MirrorType == MirrorType.None || MirrorType == MirrorType.Horizontal))
            {
                matrix = VerticalMirror(matrix, scaleCenter);
                SizeGripBound.Location = new Point(SizeGripBound.Location.X - mirrorWidthChanged * 2, SizeGripBound.Location.Y - mirrorHeightChanged * 2);
                mirrorWidthChanged = 0;
                mirrorHeightChanged = 0;
                return;
            }
            else if ((MirrorType == MirrorType.Vertical || MirrorType == MirrorType.Diagonal) && point.Y - mirrorPoint.Y < 0)//horizontal diagonal
            {
                Point p = SizeGrip.Instance.Owner.TranslatePoint(new Point(scaleCenter.X, scaleCenter.Y - mirrorHeightChanged * 2), SizeGrip.Instance.Target);
                matrix.ScaleAt(1, -1, p.X, p.Y);
                ReverseSizeGridMirror(MirrorType.Vertical);
                SizeGrip.Instance.Target.OnMirrorTypeChanged?.Invoke(MirrorType, 1, -1, p);
                SizeGripBound.Location = new Point(SizeGripBound.Location.X - mirrorWidthChanged * 2, SizeGripBound.Location.Y - mirrorHeightChanged * 2);
                mirrorWidthChanged = 0;
                mirrorHeightChanged = 0;
                return;
            }
            else if ((MirrorType == MirrorType.None || MirrorType == MirrorType.Vertical) && actualWidthChanged < 0 && actualHeightChanged > 0)
            {
                matrix = HorizontalMirror(matrix, scaleCenter);
                SizeGripBound.Location = new Point(SizeGripBound.Location.X - mirrorWidthChanged * 2, SizeGripBound.Location.Y - mirrorHeightChanged * 2);
                mirrorWidthChanged = 0;
                mirrorHeightChanged = 0;
                return;
            }
            else if ((MirrorType == MirrorType.Horizontal || MirrorType == MirrorType.Diagonal) && point.X - mirrorPoint.X < 0)//vertical diagonal
            {
                Point p = SizeGrip.Instance.Owner.TranslatePoint(new Point(scaleCenter.X - mirrorWidthChanged * 2, scaleCenter.Y), SizeGrip.Instance.Target);
                matrix.ScaleAt(-1, 1, p.X, p.Y);
                ReverseSizeGridMirror(MirrorType.Horizontal);
                SizeGrip.Instance.Target.OnMirrorTypeChanged?.Invoke(MirrorType, -1, 1, p);
                SizeGripBound.Location = new Point(SizeGripBound.Location.X - mirrorWidthChanged * 2, SizeGripBound.Location.Y - mirrorHeightChanged * 2);
                mirrorWidthChanged = 0;
                mirrorHeightChanged = 0;
                return;
            }

            // The absolute distances, raised to MinSize, go to CaculateScale, which resizes the
            // frame and returns the actual width and height change.
            double newHeight = (actualHeightChanged >= 0 ? actualHeightChanged : -actualHeightChanged);
            double newWidth = (actualWidthChanged >= 0 ? actualWidthChanged : -actualWidthChanged);

            newHeight = newHeight < MinSize ? MinSize : newHeight;
            newWidth = newWidth < MinSize ? MinSize : newWidth;
            CaculateScale(out scaleW, out scaleH, out double heightChanged, out double widthChanged, newHeight, newWidth);
            // Unflipped, Location moves up and left by the growth so the bottom-right stays at the
            // anchor. The target moves by that growth times its Scale, while the callback gets the
            // unscaled vector. Growth of 60 by 40 at Scale 2 moves Location by (-60, -40) and the
            // target by (-120, -80). Flipped axes add to the accumulators instead.
            switch (_mirrorType)
            {
                case MirrorType.Vertical:
                    SizeGripBound.Location = new Point(SizeGripBound.Location.X - widthChanged, SizeGripBound.Location.Y + heightChanged);
                    mirrorHeightChanged += heightChanged;
                    SizeGrip.Instance.Target.AdjustLocation(new Vector(-widthChanged * SizeGrip.Instance.Target.Scale, 0), false);
                    SizeGrip.Instance.Target.OnMirrorChangedForAdjustLocation?.Invoke(new Vector(-widthChanged,0));
                    break;
                case MirrorType.Horizontal:
                    SizeGripBound.Location = new Point(SizeGripBound.Location.X + widthChanged, SizeGripBound.Location.Y - heightChanged);
                    SizeGrip.Instance.Target.AdjustLocation(new Vector(0, -heightChanged * SizeGrip.Instance.Target.Scale), false);
                    SizeGrip.Instance.Target.OnMirrorChangedForAdjustLocation?.Invoke(new Vector(0,-heightChanged));
                    mirrorWidthChanged += widthChanged;
                    break;
                case MirrorType.Diagonal:
                    SizeGripBound.Location = new Point(SizeGripBound.Location.X + widthChanged, SizeGripBound.Location.Y + heightChanged);
                    mirrorHeightChanged += heightChanged;
                    mirrorWidthChanged += widthChanged;
                    break;
                case MirrorType.None:
                    SizeGripBound.Location = new Point(SizeGripBound.Location.X - widthChanged, SizeGripBound.Location.Y - heightChanged);
                    SizeGrip.Instance.Target.AdjustLocation(new Vector(-widthChanged * SizeGrip.Instance.Target.Scale, -heightChanged * SizeGrip.Instance.Target.Scale), false);
                    SizeGrip.Instance.Target.OnMirrorChangedForAdjustLocation?.Invoke(new Vector(-widthChanged, -heightChanged));
                    break;
            }
        }

        /// <summary>
        /// Handle at the top-right, anchored at the bottom-left. It follows the same flip-or-scale
        /// structure as the LeftTop calculator, but horizontal growth leaves Location.X alone, so
        /// only Y is shifted.
        /// </summary>
        private void CalcScale_RightTop(Point point, ref Matrix matrix, ref double scaleW, ref double scaleH)
        {
            Point scaleCenter = SizeGripBound.Bound.BottomLeft;
            // Unflipped, width is pointer X minus anchor X, so it stays positive while the handle
            // is right of the anchor.
            double actualWidthChanged = MirrorType == MirrorType.Horizontal ? mirrorPoint.X - point.X : point.X - SizeGripBound.Bound.BottomLeft.X;
            double actualHeightChanged = MirrorType == MirrorType.Vertical ? point.Y - mirrorPoint.Y : SizeGripBound.Bound.BottomLeft.Y - point.Y;

            actualWidthChanged = MirrorType == MirrorType.Diagonal ? point.X - mirrorPoint.X : actualWidthChanged;
            actualHeightChanged = MirrorType == MirrorType.Diagonal ? mirrorPoint.Y - point.Y : actualHeightChanged;

            // A fresh vertical flip here only flips the matrix; Location and the accumulators are
            // left as they are.
            if (actualHeightChanged < 0 && (MirrorType == MirrorType.None || MirrorType == MirrorType.Horizontal))
            {
                matrix = VerticalMirror(matrix, scaleCenter);
                return;
            }
            else if ((MirrorType == MirrorType.Vertical || MirrorType == MirrorType.Diagonal) && point.Y - mirrorPoint.Y < 0)//horizontal diagonal
            {
                Point p = SizeGrip.Instance.Owner.TranslatePoint(new Point(scaleCenter.X, scaleCenter.Y - mirrorHeightChanged * 2), SizeGrip.Instance.Target);
                matrix.ScaleAt(1, -1, p.X, p.Y);
                ReverseSizeGridMirror(MirrorType.Vertical);
                SizeGrip.Instance.Target.OnMirrorTypeChanged?.Invoke(MirrorType, 1, -1, p);
                SizeGripBound.Location = new Point(SizeGripBound.Location.X, SizeGripBound.Location.Y - mirrorHeightChanged * 2);
                mirrorHeightChanged = 0;
                return;
            }
            else if ((MirrorType == MirrorType.None || MirrorType == MirrorType.Vertical) && actualWidthChanged < 0 && actualHeightChanged > 0)
            {
                matrix = HorizontalMirror(matrix, scaleCenter);
                SizeGripBound.Location = new Point(SizeGripBound.Location.X, SizeGripBound.Location.Y - mirrorHeightChanged * 2);
                mirrorHeightChanged = 0;
                return;
            }
            else if ((MirrorType == MirrorType.Horizontal || MirrorType == MirrorType.Diagonal) && mirrorPoint.X - point.X < 0)//vertical diagonal
            {
                // Undoing a horizontal flip mirrors about the frame bound's Location, translated
                // into target coordinates, and clears both accumulators.
                Point p = SizeGrip.Instance.Owner.TranslatePoint(SizeGripBound.Bound.Location, SizeGrip.Instance.Target);
                matrix.ScaleAt(-1, 1, p.X, p.Y);
                ReverseSizeGridMirror(MirrorType.Horizontal);
                SizeGrip.Instance.Target.OnMirrorTypeChanged?.Invoke(MirrorType, -1, 1, p);
                SizeGripBound.Location = new Point(SizeGripBound.Location.X, SizeGripBound.Location.Y - mirrorHeightChanged * 2);
                mirrorHeightChanged = 0;
                mirrorWidthChanged = 0;
                return;
            }

            // The same absolute-then-floor step as in LeftTop: a distance of -30 becomes 30 and
            // then 87.
            actualWidthChanged = actualWidthChanged < 0 ? -actualWidthChanged : actualWidthChanged;
            actualHeightChanged = actualHeightChanged < 0 ? -actualHeightChanged : actualHeightChanged;

            actualWidthChanged = actualWidthChanged < MinSize ? MinSize : actualWidthChanged;
            actualHeightChanged = actualHeightChanged < MinSize ? MinSize : actualHeightChanged;
            CaculateScale(out scaleW, out scaleH, out double heightChanged, out double widthChanged, actualHeightChanged, actualWidthChanged);
            // Unflipped, only Y moves, upward by the height growth, because the frame grows
            // rightward from a fixed left edge. The target moves up by that growth times its
            // Scale.
            switch (_mirrorType)
            {
                case MirrorType.Vertical:
                    SizeGripBound.Location = new Point(SizeGripBound.Location.X, SizeGripBound.Location.Y + heightChanged);
                    mirrorHeightChanged += heightChanged;
                    break;
                case MirrorType.Horizontal:
                    SizeGripBound.Location = new Point(SizeGripBound.Location.X, SizeGripBound.Location.Y - heightChanged);
                    SizeGrip.Instance.Target.AdjustLocation(new Vector(-widthChanged * SizeGrip.Instance.Target.Scale, -heightChanged * SizeGrip.Instance.Target.Scale), false);
                    SizeGrip.Instance.Target.OnMirrorChangedForAdjustLocation?.Invoke(new Vector(-widthChanged, -heightChanged));
                    break;
                case MirrorType.Diagonal:
                    SizeGripBound.Location = new Point(SizeGripBound.Location.X, SizeGripBound.Location.Y + heightChanged);
                    SizeGrip.Instance.Target.AdjustLocation(new Vector(-widthChanged * SizeGrip.Instance.Target.Scale, 0), false);
                    SizeGrip.Instance.Target.OnMirrorChangedForAdjustLocation?.Invoke(new Vector(-widthChanged, 0));
                    mirrorHeightChanged += heightChanged;
                    break;
                case MirrorType.None:
                    SizeGripBound.Location = new Point(SizeGripBound.Location.X, SizeGripBound.Location.Y - heightChanged);
                    SizeGrip.Instance.Target.AdjustLocation(new Vector(0, -heightChanged * SizeGrip.Instance.Target.Scale), false);
                    SizeGrip.Instance.Target.OnMirrorChangedForAdjustLocation?.Invoke(new Vector(0, -heightChanged));
                    break;
            }
        }

        /// <summary>
        /// Handle at the bottom-left, anchored at the top-right. It mirrors the RightTop calculator
        /// and shifts only Location.X.
        /// </summary>
        private void CalcScale_LeftBottom(Point point, ref Matrix matrix, ref double scaleW, ref double scaleH)
        {
            Point scaleCenter = SizeGripBound.Bound.TopRight;
            double actualWidthChanged = MirrorType == MirrorType.Horizontal ? point.X - mirrorPoint.X : SizeGripBound.Bound.TopRight.X - point.X;
            // Unflipped, height is pointer Y minus anchor Y, positive while the handle is below
            // the anchor.
            double actualHeightChanged = MirrorType == MirrorType.Vertical ? mirrorPoint.Y - point.Y : point.Y - SizeGripBound.Bound.TopRight.Y;

            actualWidthChanged = MirrorType == MirrorType.Diagonal ? point.X - mirrorPoint.X : actualWidthChanged;
            actualHeightChanged = MirrorType == MirrorType.Diagonal ? mirrorPoint.Y - point.Y : actualHeightChanged;

            // A fresh vertical flip pulls Location.X back by twice any accumulated width and
            // clears that total, but only when the total is nonzero.
            if (actualHeightChanged < 0 && (MirrorType == MirrorType.None || MirrorType == MirrorType.Horizontal))
            {
                matrix = VerticalMirror(matrix, scaleCenter);
                if (mirrorWidthChanged != 0)
                {
                    SizeGripBound.Location = new Point(SizeGripBound.Location.X - mirrorWidthChanged * 2, SizeGripBound.Location.Y);
                    mirrorWidthChanged = 0;
                }
                return;
            }
            else if ((MirrorType == MirrorType.Vertical || MirrorType == MirrorType.Diagonal) && mirrorPoint.Y - point.Y < 0)//horizontal diagonal
            {
                Point p = SizeGrip.Instance.Owner.TranslatePoint(scaleCenter, SizeGrip.Instance.Target);
                matrix.ScaleAt(1, -1, p.X, p.Y);
                ReverseSizeGridMirror(MirrorType.Vertical);
                SizeGrip.Instance.Target.OnMirrorTypeChanged?.Invoke(MirrorType, 1, -1, p);
                SizeGripBound.Location = new Point(SizeGripBound.Location.X - mirrorWidthChanged * 2, SizeGripBound.Location.Y);
                mirrorWidthChanged = 0;
                return;
            }
            else if ((MirrorType == MirrorType.None || MirrorType == MirrorType.Vertical) && actualWidthChanged < 0 && actualHeightChanged > 0)
            {
                // A fresh horizontal flip only flips; nothing is shifted.
                matrix = HorizontalMirror(matrix, scaleCenter);
                return;
            }
            else if ((MirrorType == MirrorType.Horizontal || MirrorType == MirrorType.Diagonal) && point.X - mirrorPoint.X < 0)//vertical diagonal
            {
                Point p = SizeGrip.Instance.Owner.TranslatePoint(new Point(scaleCenter.X - mirrorWidthChanged * 2, scaleCenter.Y), SizeGrip.Instance.Target);
                matrix.ScaleAt(-1, 1, p.X, p.Y);
                ReverseSizeGridMirror(MirrorType.Horizontal);
                SizeGrip.Instance.Target.OnMirrorTypeChanged?.Invoke(MirrorType, -1, 1, p);
                SizeGripBound.Location = new Point(SizeGripBound.Location.X - mirrorWidthChanged * 2, SizeGripBound.Location.Y);
                mirrorWidthChanged = 0;
                return;
            }

            actualWidthChanged = actualWidthChanged < 0 ? -actualWidthChanged : actualWidthChanged;
            actualHeightChanged = actualHeightChanged < 0 ? -actualHeightChanged : actualHeightChanged;

            actualWidthChanged = actualWidthChanged < MinSize ? MinSize : actualWidthChanged;
            actualHeightChanged = actualHeightChanged < MinSize ? MinSize : actualHeightChanged;
            CaculateScale(out scaleW, out scaleH, out double heightChanged, out double widthChanged, actualHeightChanged, actualWidthChanged);
            // Unflipped, only X moves, leftward by the width growth, and the target follows at its
            // Scale.
            switch (_mirrorType)
            {
                case MirrorType.Vertical:
                    SizeGripBound.Location = new Point(SizeGripBound.Location.X - widthChanged, SizeGripBound.Location.Y);
                    SizeGrip.Instance.Target.AdjustLocation(new Vector(-widthChanged * SizeGrip.Instance.Target.Scale, -heightChanged * SizeGrip.Instance.Target.Scale), false);
                    SizeGrip.Instance.Target.OnMirrorChangedForAdjustLocation?.Invoke(new Vector(-widthChanged, -heightChanged));
                    break;
                case MirrorType.Horizontal:
                    SizeGripBound.Location = new Point(SizeGripBound.Location.X + widthChanged, SizeGripBound.Location.Y);
                    mirrorWidthChanged += widthChanged;
                    break;
                case MirrorType.Diagonal:
                    SizeGripBound.Location = new Point(SizeGripBound.Location.X + widthChanged, SizeGripBound.Location.Y);
                    SizeGrip.Instance.Target.AdjustLocation(new Vector(0, -heightChanged * SizeGrip.Instance.Target.Scale), false);
                    SizeGrip.Instance.Target.OnMirrorChangedForAdjustLocation?.Invoke(new Vector(0, -heightChanged));
                    mirrorWidthChanged += widthChanged;
                    break;
                case MirrorType.None:
                    SizeGripBound.Location = new Point(SizeGripBound.Location.X - widthChanged, SizeGripBound.Location.Y);
                    SizeGrip.Instance.Target.AdjustLocation(new Vector(-widthChanged * SizeGrip.Instance.Target.Scale, 0), false);
                    SizeGrip.Instance.Target.OnMirrorChangedForAdjustLocation?.Invoke(new Vector(-widthChanged, 0));
                    break;
            }
        }

        /// <summary>
        /// Handle at the bottom-right, anchored at the top-left, where growth needs no Location
        /// change. There is no Diagonal distance override here, and flip steps return without
        /// touching Location or the accumulators.
        /// </summary>
        private void CalcScale_RightBottom(Point point, ref Matrix matrix, ref double scaleW, ref double scaleH)
        {
            Point scaleCenter = SizeGripBound.Bound.TopLeft;
            double actualWidthChanged = MirrorType == MirrorType.Horizontal ? mirrorPoint.X - point.X : point.X - SizeGripBound.Bound.TopLeft.X;
            // Unflipped, both distances are pointer minus top-left: a pointer at (350, 260) with
            // the top-left at (100, 50) gives 250 and 210.
            double actualHeightChanged = MirrorType == MirrorType.Vertical ? mirrorPoint.Y - point.Y : point.Y - SizeGripBound.Bound.TopLeft.Y;

            if (actualHeightChanged < 0 && (MirrorType == MirrorType.None || MirrorType == MirrorType.Horizontal))
            {
                matrix = VerticalMirror(matrix, scaleCenter);
                return;
            }
            else if ((MirrorType == MirrorType.Vertical || MirrorType == MirrorType.Diagonal) && point.Y - mirrorPoint.Y > 0)//horizontal diagonal
            {
                Point p = SizeGrip.Instance.Owner.TranslatePoint(scaleCenter, SizeGrip.Instance.Target);
                matrix.ScaleAt(1, -1, p.X, p.Y);
                ReverseSizeGridMirror(MirrorType.Vertical);
                SizeGrip.Instance.Target.OnMirrorTypeChanged(MirrorType, 1, -1, p);
                return;
            }
            else if ((MirrorType == MirrorType.None || MirrorType == MirrorType.Vertical) && actualWidthChanged < 0 && actualHeightChanged > 0)
            {
                matrix = HorizontalMirror(matrix, scaleCenter);
                return;
            }
            else if ((MirrorType == MirrorType.Horizontal || MirrorType == MirrorType.Diagonal) && point.X - mirrorPoint.X > 0)//vertical diagonal
            {
                Point p = SizeGrip.Instance.Owner.TranslatePoint(scaleCenter, SizeGrip.Instance.Target);
                matrix.ScaleAt(-1, 1, p.X, p.Y);
                ReverseSizeGridMirror(MirrorType.Horizontal);
                SizeGrip.Instance.Target.OnMirrorTypeChanged(MirrorType, -1, 1, p);
                return;
            }

            actualWidthChanged = actualWidthChanged < 0 ? -actualWidthChanged : actualWidthChanged;
            actualHeightChanged = actualHeightChanged < 0 ? -actualHeightChanged : actualHeightChanged;

            actualWidthChanged = actualWidthChanged < MinSize ? MinSize : actualWidthChanged;
            actualHeightChanged = actualHeightChanged < MinSize ? MinSize : actualHeightChanged;
            CaculateScale(out scaleW, out scaleH, out double heightChanged, out double widthChanged, actualHeightChanged, actualWidthChanged);

            // Unflipped, nothing else moves. On flipped axes the target is shifted back by the
            // growth times its Scale.
            switch (_mirrorType)
            {
                case MirrorType.Vertical:
                    SizeGrip.Instance.Target.AdjustLocation(new Vector(0, -heightChanged * SizeGrip.Instance.Target.Scale), false);
                    SizeGrip.Instance.Target.OnMirrorChangedForAdjustLocation(new Vector(0, -heightChanged));
                    break;
                case MirrorType.Horizontal:
                    SizeGrip.Instance.Target.AdjustLocation(new Vector(-widthChanged * SizeGrip.Instance.Target.Scale, 0), false);
                    SizeGrip.Instance.Target.OnMirrorChangedForAdjustLocation(new Vector(-widthChanged, 0));
                    break;
                case MirrorType.Diagonal:
                    SizeGrip.Instance.Target.AdjustLocation(new Vector(-widthChanged * SizeGrip.Instance.Target.Scale, -heightChanged * SizeGrip.Instance.Target.Scale), false);
                    SizeGrip.Instance.Target.OnMirrorChangedForAdjustLocation(new Vector(-widthChanged, -heightChanged));
                    break;
                case MirrorType.None:
                    break;
            }
        }
        #endregion

        #region mirror

        /// <summary>
        /// Flips the target's matrix across the anchor's vertical line, using the anchor translated
        /// from Owner to target coordinates. The flip state becomes Horizontal from None and
        /// Diagonal from any other state; the frame's flip is then redrawn and the target is
        /// notified.
        /// </summary>
        private Matrix HorizontalMirror(Matrix matrix, Point scaleCenter)
        {
            Point p = SizeGrip.Instance.Owner.TranslatePoint(scaleCenter, SizeGrip.Instance.Target);
            matrix.ScaleAt(-1, 1, p.X, p.Y);
            MirrorType = MirrorType == MirrorType.None ? MirrorType.Horizontal : MirrorType.Diagonal;
            UpdateSizeGridMirror();
            SizeGrip.Instance.Target.OnMirrorTypeChanged(MirrorType, -1, 1, p);
            // A new horizontal flip starts its width accumulator at zero.
            mirrorWidthChanged = 0;
            _timestampChanged = 100;
            return matrix;
        }

        /// <summary>
        /// Flips the target's matrix across the anchor's horizontal line. The flip state becomes
        /// Vertical from None and Diagonal otherwise; the target is notified and the frame's flip
        /// is redrawn.
        /// </summary>
        private Matrix VerticalMirror(Matrix matrix, Point scaleCenter)
        {
            Point p = SizeGrip.Instance.Owner.TranslatePoint(scaleCenter, SizeGrip.Instance.Target);
            matrix.ScaleAt(1, -1, p.X, p.Y);
            MirrorType = MirrorType == MirrorType.None ? MirrorType.Vertical : MirrorType.Diagonal;
            SizeGrip.Instance.Target.OnMirrorTypeChanged(MirrorType, 1, -1, p);
            UpdateSizeGridMirror();
            mirrorHeightChanged = 0;
            _timestampChanged = 100;
            return matrix;
        }

        /// <summary>
        /// Flips both axes at once about the anchor, sets Diagonal directly and clears both
        /// accumulators. The target's mirror callback is not invoked here.
        /// </summary>
        private Matrix DiagonalMirror(Matrix matrix, Point scaleCenter)
        {
            Point p = SizeGrip.Instance.Owner.TranslatePoint(scaleCenter, SizeGrip.Instance.Target);
            matrix.ScaleAt(-1, -1, p.X, p.Y);
            MirrorType = MirrorType.Diagonal;
            UpdateSizeGridMirror();
            mirrorHeightChanged = 0;
            mirrorWidthChanged = 0;
            _timestampChanged = 100;
            return matrix;
        }

        /// <summary>
        /// Rebuilds the frame's RenderTransform from the current flip state alone, always about
        /// BoundMirrorCenter, so flips never stack. None gives an identity transform.
        /// </summary>
        private void UpdateSizeGridMirror()
        {
            Matrix m = new Matrix();
            switch (MirrorType)
            {
                case MirrorType.Vertical:
                    m.ScaleAt(1, -1, BoundMirrorCenter.X, BoundMirrorCenter.Y);
                    break;
                case MirrorType.Horizontal:
                    m.ScaleAt(-1, 1, BoundMirrorCenter.X, BoundMirrorCenter.Y);
                    break;
                case MirrorType.Diagonal:
                    m.ScaleAt(-1, -1, BoundMirrorCenter.X, BoundMirrorCenter.Y);
                    break;
                case MirrorType.None:
                    m.ScaleAt(1, 1, BoundMirrorCenter.X, BoundMirrorCenter.Y);
                    break;
            }
            MatrixTransform le = new MatrixTransform(m);
            SizeGripBound.RenderTransform = le;
        }

        /// <summary>
        /// Removes one axis from the flip state. A single flip returns to None; Diagonal loses the
        /// named axis, so reversing Vertical leaves Horizontal; None stays None. The frame's
        /// transform is then rebuilt.
        /// </summary>
        private void ReverseSizeGridMirror(MirrorType reverseType)
        {
            switch (MirrorType)
            {
                case MirrorType.Vertical:
                    MirrorType = MirrorType.None;
                    break;
                case MirrorType.Horizontal:
                    MirrorType = MirrorType.None;
                    break;
                case MirrorType.Diagonal:
                    if (reverseType == MirrorType.Vertical)
                    {
                        MirrorType = MirrorType.Horizontal;
                    }
                    else if (reverseType == MirrorType.Horizontal)
                    {
                        MirrorType = MirrorType.Vertical;
                    }
                    else if (reverseType == MirrorType.Diagonal)
                    {
                        MirrorType = MirrorType.None;
                    }
                    break;
                case MirrorType.None:
                    break;
            }
            _timestampChanged = 100;
            UpdateSizeGridMirror();
        }

        /// <summary>
        /// Snapshots two points from the frame's bound at press time: mirrorPoint is the anchor
        /// corner, and mirrorReference is that corner pushed one full width and height further from
        /// the handle. For LeftTop with a bound at (100, 50) sized 200 by 150, mirrorPoint is (300,
        /// 200) and mirrorReference is (500, 350). Other location types leave both unchanged.
        /// </summary>
        private void MaskMirrorReference()
        {
            switch (LocationType)
            {
                case SizeGripPointLocationType.LeftTop:
                    mirrorReference = new Point(SizeGripBound.Bound.BottomRight.X + SizeGripBound.Bound.Width, SizeGripBound.Bound.BottomRight.Y + SizeGripBound.Bound.Height);
                    mirrorPoint = new Point(SizeGripBound.Bound.BottomRight.X, SizeGripBound.Bound.BottomRight.Y);
                    break;
                case SizeGripPointLocationType.RightTop:
                    mirrorReference = new Point(SizeGripBound.Bound.BottomLeft.X - SizeGripBound.Bound.Width, SizeGripBound.Bound.BottomLeft.Y + SizeGripBound.Bound.Height);
                    mirrorPoint = new Point(SizeGripBound.Bound.BottomLeft.X, SizeGripBound.Bound.BottomLeft.Y);
                    break;
                case SizeGripPointLocationType.LeftBottom:
                    mirrorReference = new Point(SizeGripBound.Bound.TopRight.X + SizeGripBound.Bound.Width, SizeGripBound.Bound.TopRight.Y - SizeGripBound.Bound.Height);
                    mirrorPoint = new Point(SizeGripBound.Bound.TopRight.X, SizeGripBound.Bound.TopRight.Y);
                    break;
                case SizeGripPointLocationType.RightBottom:
                    mirrorReference = new Point(SizeGripBound.Bound.TopLeft.X - SizeGripBound.Bound.Width, SizeGripBound.Bound.TopLeft.Y - SizeGripBound.Bound.Height);
                    mirrorPoint = new Point(SizeGripBound.Bound.TopLeft.X, SizeGripBound.Bound.TopLeft.Y);
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// 计算缩放量
        /// </summary>
        /// <param name="scaleW"></param>
        /// <param name="scaleH"></param>
        /// <param name="heightChanged"></param>
        /// <param name="widthChanged"></param>
        /// <param name="newHeight"></param>
        /// <param name="newWidth"></param>
        private void CaculateScale(out double scaleW, out double scaleH, out double heightChanged, out double widthChanged, double newHeight, double newWidth)
        {
            // Captures the frame size before resizing, because the new size and the returned
            // changes are both computed from it.
            double origionWidth = SizeGripBound.Width;
            double origionHeight = SizeGripBound.Height;
            // Pointer travel since the press decides which axis drives the factor; the distances
            // passed in decide its size.
            CaculateSizeChanged(out double actualWidthChanged, out double actualHeightChanged);
            scaleW = scaleH = 1;
            ChangeSize(ref scaleW, ref scaleH, newHeight, newWidth, origionWidth, origionHeight, actualWidthChanged, actualHeightChanged);

            // The factor scales only the part of the size above 84, and 84 is added back. Take
            // width 284 and height 184 with a driving distance of 384 on width: the factor is (384
            // - 84) / (284 - 84) = 1.5, so width becomes 384, height becomes 234, and the returned
            // changes are 100 and 50.
            SizeGripBound.Width = (origionWidth - 84) * scaleW + 84;
            SizeGripBound.Height = (origionHeight - 84) * scaleH + 84;
            widthChanged = SizeGripBound.Width - origionWidth;
            heightChanged = SizeGripBound.Height - origionHeight;
        }


        /// <summary>
        /// Produces one uniform factor for both axes. Height drives it only when its travel
        /// magnitude exceeds the width's and is positive; every other case, including equal travel
        /// or shrinking height, uses width. The frame's width or height minus 84 is the divisor, so
        /// it must be nonzero.
        /// </summary>
        private void ChangeSize(ref double scaleW, ref double scaleH, double newHeight, double newWidth, double width, double height, double actualWidthChanged, double actualHeightChanged)
        {
            if (Math.Abs(actualWidthChanged) > Math.Abs(actualHeightChanged) && actualWidthChanged > 0)
            {
                scaleW = scaleH = (newWidth - 84) / (width - 84);
            }
            else if (Math.Abs(actualWidthChanged) > Math.Abs(actualHeightChanged) && actualWidthChanged < 0)
            {
                scaleW = scaleH = (newWidth - 84) / (width - 84);
            }
            else if (Math.Abs(actualWidthChanged) < Math.Abs(actualHeightChanged) && actualHeightChanged > 0)
            {
                // Travel of 10 across and -30 down uses width, because the height travel is not
                // positive. Travel of 10 across and 30 down uses height.
                scaleW = scaleH = (newHeight - 84) / (height - 84);
            }
            else
            {
                scaleW = scaleH = (newWidth - 84) / (width - 84);
            }
        }

        /// <summary>
        /// 计算Point改变的宽高
        /// </summary>
        /// <param name="actualWidthChanged"></param>
        /// <param name="actualHeightChanged"></param>
        private void CaculateSizeChanged(out double actualWidthChanged, out double actualHeightChanged)
        {
            // Returns pointer travel for the drag, signed so that moving the handle away from its
            // anchor is positive. Unflipped axes measure from the press position _actualDownPoint
            // to the latest position _downPoint, and flipped axes measure from mirrorReference.
            // For LeftTop, a press at (100, 50) and a latest point of (80, 60) give width travel
            // 20 and height travel -10.
            switch (LocationType)
            {
                case SizeGripPointLocationType.LeftTop:
                    actualWidthChanged = MirrorType == MirrorType.Horizontal ? _downPoint.X - mirrorReference.X : _actualDownPoint.X - _downPoint.X;
                    actualHeightChanged = MirrorType == MirrorType.Vertical ? _downPoint.Y - mirrorReference.Y : _actualDownPoint.Y - _downPoint.Y;
                    actualWidthChanged = MirrorType == MirrorType.Diagonal ? _downPoint.X - mirrorReference.X : actualWidthChanged;
                    actualHeightChanged = MirrorType == MirrorType.Diagonal ? _downPoint.Y - mirrorReference.Y : actualHeightChanged;
                    break;
                case SizeGripPointLocationType.RightTop:
                    actualWidthChanged = MirrorType == MirrorType.Horizontal ? mirrorReference.X - _downPoint.X : _downPoint.X - _actualDownPoint.X;
                    actualHeightChanged = MirrorType == MirrorType.Vertical ? _downPoint.Y - mirrorReference.Y : _actualDownPoint.Y - _downPoint.Y;
                    actualWidthChanged = MirrorType == MirrorType.Diagonal ? mirrorReference.X - _downPoint.X : actualWidthChanged;
                    actualHeightChanged = MirrorType == MirrorType.Diagonal ? _downPoint.Y - mirrorReference.Y : actualHeightChanged;
                    break;
                case SizeGripPointLocationType.LeftBottom:
                    actualWidthChanged = MirrorType == MirrorType.Horizontal ? _downPoint.X - mirrorReference.X : _actualDownPoint.X - _downPoint.X;
                    actualHeightChanged = MirrorType == MirrorType.Vertical ? mirrorReference.Y - _downPoint.Y : _downPoint.Y - _actualDownPoint.Y;
                    actualWidthChanged = MirrorType == MirrorType.Diagonal ? _downPoint.X - mirrorReference.X : actualWidthChanged;
                    actualHeightChanged = MirrorType == MirrorType.Diagonal ? mirrorReference.Y - _downPoint.Y : actualHeightChanged;
                    break;
                case SizeGripPointLocationType.RightBottom:
                    actualWidthChanged = MirrorType == MirrorType.Horizontal ? mirrorReference.X - _downPoint.X : _downPoint.X - _actualDownPoint.X;
                    actualHeightChanged = MirrorType == MirrorType.Vertical ? mirrorReference.Y - _downPoint.Y : _downPoint.Y - _actualDownPoint.Y;
                    actualWidthChanged = MirrorType == MirrorType.Diagonal ? mirrorReference.X - _downPoint.X : actualWidthChanged;
                    actualHeightChanged = MirrorType == MirrorType.Diagonal ? mirrorReference.Y - _downPoint.Y : actualHeightChanged;
                    break;
                // An unknown location type reports no travel, which sends ChangeSize to its width
                // branch.
                default:
                    actualWidthChanged = 0;
                    actualHeightChanged = 0;
                    break;
            }
        }
    }
}
