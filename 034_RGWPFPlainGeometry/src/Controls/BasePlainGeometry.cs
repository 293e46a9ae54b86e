/*
 * Abstract WPF control for one plane-geometry shape placed in a Panel container. Press and move
 * events drag the whole shape: Start captures input and opens a DragGeometry Operation, Move turns
 * the pointer offset into a location change or a snap onto nearby shapes listed by
 * UpdateOrderGeometries, and End records the Operation for undo only if the location changed.
 * Points (local control points) and PlainPoints (point controls on the template canvas) share
 * indices, and AdjustPoints keeps their bound at origin 0,0 by moving Location instead. Undo and
 * Redo replay recorded Operations with recording paused, and GetSaveInfo/SetSaveInfo copy the
 * shape's state to and from BasePlainSaveInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using RG.WPF.PlainGeometry.Model;
using RG.WPF.PlainGeometry.Utils;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// Subclasses supply the snap tests for linear, arc-centre, circle and pie targets and
    /// RefreshGeometry, which redraws from Points; the constructor takes the shape type from the
    /// subclass name.
    /// </summary>
    public abstract class BasePlainGeometry : NotifyControl, IPlainGeometryDataTool, IBasePlainGeometry, IUndoRedo
    {
        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check; the
        /// IsOperating setter raises OnOperating and OnOperated.
        /// </summary>
        public event EventHandler OnOperating = (sender, e) => { };
        public event EventHandler OnOperated = (sender, e) => { };
        /// <summary>
        /// Raised, with null event args, when a second stylus goes down outside Bound while another
        /// stylus is dragging the shape.
        /// </summary>
        public event EventHandler OnRelease = (sender, e) => { };

        /// <summary>
        /// Other shapes this one may snap to while dragged; rebuilt by UpdateOrderGeometries at the
        /// start of each drag and searched in list order by HitGeometry.
        /// </summary>
        protected List<IPlainGeometryDataTool> _orderGeometries;

        public List<IPlainGeometryDataTool> OrderGeometries
        {
            get { return _orderGeometries ?? (_orderGeometries = new List<IPlainGeometryDataTool>()); }
        }

        /// <summary>
        /// One PlainPoint per entry of Points, with the same index; created in CreatePlainPoints
        /// and added to the template canvas in LoadPlainPoints.
        /// </summary>
        public List<PlainPoint> PlainPoints { get; private set; } = new List<PlainPoint>();

        /// <summary>
        /// Where each vertex would sit in container coordinates if the current drag offset were
        /// applied; rebuilt on every Move and compared with other shapes' HitPoints in HitPoint.
        /// </summary>
        protected List<System.Windows.Point> WorldPoints { get; set; } = new List<System.Windows.Point>();

        /// <summary>
        /// Snapshot of this shape's vertex positions in container coordinates, which a shape being
        /// dragged snaps to; refreshed by UpdateHitPoints only, so it goes stale when this shape
        /// moves.
        /// </summary>
        public List<System.Windows.Point> HitPoints { get; protected set; } = new List<System.Windows.Point>();

        #region 坑点

        /// <summary>
        /// Drag anchor in container coordinates; Move measures its offset from here and
        /// AdjustLocation advances it by each applied offset, so every offset is relative to the
        /// last applied position. Example: anchor (10,10), pointer (13,14) gives offset (3,4) and,
        /// if nothing snaps, the new anchor is (13,14).
        /// </summary>
        private Point _lastPoint;
        /// <summary>
        /// Position of the previous move event; Move returns early when the pointer has not moved
        /// from here or from the anchor.
        /// </summary>
        private Point _lastMovePoint;
        /// <summary>
        /// Offset of the current Move from the anchor; HitPoint adds it back so the snap correction
        /// is applied on top of the pending drag.
        /// </summary>
        protected Vector _dragGeometryOffset;
        protected Vector _lastMoveOffset;
        /// <summary>
        /// Snap state: the shape, line and point last snapped to. _hitedPointTarget holds
        /// GlobalConstants.NaNPoint when there is no point target, and HitGeometry clears all of
        /// these when nothing is hit.
        /// </summary>
        protected bool _isHited;
        protected PlainLineSegment _hitedPlainLineTarget;
        protected IPlainGeometryDataTool _hitedGeometry;
        protected Point _hitedPointTarget = GlobalConstants.NaNPoint;

        /// <summary>
        /// Set when a second stylus releases the drag by touching outside Bound; the next
        /// OnStylusUp then skips End and clears it.
        /// </summary>
        private bool isDowns = false;
        #endregion


        #region 坑点

        /// <summary>
        /// WorldBound enlarged by 20 units on each side, used as the rough test for which shapes
        /// are close enough to snap to. Example: world rect (100,100)-(200,150) becomes
        /// (80,80)-(220,170). The same RectangleGeometry instance is updated and returned on every
        /// read.
        /// </summary>
        protected System.Windows.Media.RectangleGeometry HitBound
        {
            get
            {
                var worldBoundRect = WorldBound;
                Point start = new Point(worldBoundRect.Rect.TopLeft.X - 20, worldBoundRect.Rect.TopLeft.Y - 20);
                Point end = new Point(worldBoundRect.Rect.BottomRight.X + 20, worldBoundRect.Rect.BottomRight.Y + 20);
                _hitBound.Rect = new Rect(start, end);
                return _hitBound;
            }
        }

        /// <summary>
        /// Local Bound converted to container coordinates through screen coordinates, so it needs
        /// the control to be in a displayed visual tree. A zero width or height is widened to 1, so
        /// a horizontal or vertical line still gives a non-empty rect for intersection tests. The
        /// same instance is reused on every read.
        /// </summary>
        public System.Windows.Media.RectangleGeometry WorldBound
        {
            get
            {
                Point start = LocalToWorld(Bound.TopLeft);
                Point end = LocalToWorld(Bound.BottomRight);
                if (start.Y == end.Y)
                {
                    end.Y += 1;
                }
                if (start.X == end.X)
                {
                    end.X += 1;
                }
                _worldBound.Rect = new Rect(start, end);
                return _worldBound;
            }
        }

        #endregion

        /// <summary>
        /// Names of the template parts that OnApplyTemplate requires; a template without either of
        /// them throws.
        /// </summary>
        private const string PartGrid = "PART_Grid";
        private const string PartCanvas = "PART_Canvas";

        private readonly RectangleGeometry _hitBound = new RectangleGeometry();
        private readonly RectangleGeometry _worldBound = new RectangleGeometry();

        /// <summary>
        /// Id of the stylus that owns the current drag, -1 when none; End resets it and
        /// OnStylusMove and OnStylusUp only react to this id.
        /// </summary>
        private int _stylusId = -1;
        /// <summary>
        /// Guards the check-and-set of _stylusId in the PlainControl branch of OnStylusDown, which
        /// is checked again inside the lock.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Ends a stylus drag whose capture was lost while the first stylus button is still down.
        /// Setting Selected first makes this control the SizeGrip target, so the None case of
        /// OnModeChanged then clears that target and hides the points before OnStylusUp calls End.
        /// </summary>
        private void OnLostStylusCapture(object sender, StylusEventArgs e)
        {
            if (_stylusId != -1)
            {
                if (Mode != PlainGeometryMode.None)
                {
                    if (e.StylusDevice.StylusButtons[0].StylusButtonState != StylusButtonState.Up)
                    {
                        LogUtil.Log.Debug($"OnLostStyluesCapture - {IsMouseCaptured} - {_stylusId}");
                        Mode = PlainGeometryMode.Selected;
                        Mode = PlainGeometryMode.None;
                        OnStylusUp(e);
                    }
                }
            }
        }

        /// <summary>
        /// Ignores presses the host excludes (CanHit), in split view, with Shift held, or while a
        /// point is dragged or several shapes are selected. A press on a PlainControl only claims
        /// the stylus and sets the anchor without starting a drag. During a drag a second stylus
        /// either releases it (outside Bound) or is swallowed (inside). Any other press starts a
        /// drag with stylus capture.
        /// </summary>
        protected override void OnStylusDown(StylusDownEventArgs e)
        {
            if (!CanHit(e.GetPosition(Container)))
            {
                return;
            }

            if (Constants.IsSplitView)
            {
                return;
            }

            if (Keyboard.Modifiers == (ModifierKeys.Shift))
                return;

            LogUtil.Log.Debug($"PlainGeometry - StylusDown {e.StylusDevice.Id} {_stylusId}");
            if (Mode == PlainGeometryMode.DragPoint || Mode == PlainGeometryMode.MultiSelected)
            {
                return;
            }

            if (e.OriginalSource is PlainControl)
            {
                LogUtil.Log.Debug("BasePlainGeomtry - OnStylusDown - OriginalSource is PlainControl");
                // The id is checked again inside the lock, so two styluses pressing at the same
                // time cannot both claim the drag.
                if (_stylusId == -1)
                {
                    lock (_lock)
                    {
                        if (_stylusId == -1)
                        {
                            _stylusId = e.StylusDevice.Id;
                            LogUtil.Log.Debug($"{_stylusId}");
                            _lastMovePoint = _lastPoint = e.GetPosition(Container);
                        }
                    }
                }
                else
                {
                    LogUtil.Log.Debug($"{_stylusId} 不为-1");
                    e.Handled = true;
                }
                return;
            }

            if (Mode == PlainGeometryMode.DragGeometry && _stylusId != -1 && _stylusId != e.StylusDevice.Id)
            {
                // Position relative to this control, which is compared with the local Bound, whose
                // origin AdjustPoints keeps at 0,0.
                System.Windows.Point point = e.GetPosition(this);

                if (point.X > Bound.Right || point.X < Bound.Left || point.Y > Bound.Bottom || point.Y < Bound.Top)
                {
                    isDowns = true;
                    // The backing field is set directly, so OnOperated is not raised; OnRelease is
                    // raised instead.
                    _isOperating = false;
                    OnRelease(this, null);
                }
                else
                {
                    e.Handled = true;
                }
            }
            else
            {
                Console.WriteLine("PlainGeometry - StylusDown StylusDevice");
                _stylusId = e.StylusDevice.Id;
                Stylus.Capture(this);
                Start(e.GetPosition(Container));
            }
        }

        /// <summary>
        /// Only the stylus that started the drag moves the shape; other styluses and non-drag modes
        /// are passed on.
        /// </summary>
        protected override void OnStylusMove(StylusEventArgs e)
        {
            if (!CanHit(e.GetPosition(Container)))
            {
                return;
            }

            LogUtil.Log.Debug($"PlainGeometry - StylusMove {Mode} {e.StylusDevice.Id} {_stylusId}");
            if (Mode == PlainGeometryMode.DragGeometry && e.StylusDevice.Id == _stylusId)
            {
                Move(e.GetPosition(Container));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ends the drag only for the owning stylus, unless a second stylus already released it;
        /// the release flag is cleared on every stylus up.
        /// </summary>
        protected override void OnStylusUp(StylusEventArgs e)
        {
            LogUtil.Log.Debug($"PlainGeometry - StylusUp {e.StylusDevice.Id} {_stylusId} {e.StylusDevice.StylusButtons[0].StylusButtonState}");
            Console.WriteLine($"PlainGeometry - StylusUp {e.StylusDevice.Id} {_stylusId}");
            if (e.StylusDevice.Id == _stylusId && !isDowns)
            {
                Console.WriteLine("PlainGeometry - StylusUp");
                End();
            }
            isDowns = false;
        }

        /// <summary>
        /// Mouse counterpart of OnStylusDown. It returns while a stylus is over the control,
        /// because WPF also raises mouse events promoted from stylus input, and a stylus-driven
        /// drag must not be started twice. Here the Shift check applies only to presses that would
        /// start a drag.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (!CanHit(e.GetPosition(Container)))
            {
                return;
            }

            if (IsStylusOver)
            {
                return;
            }

            if (Mode == PlainGeometryMode.DragPoint || Mode == PlainGeometryMode.MultiSelected)
            {
                return;
            }

            if (e.OriginalSource is PlainControl)
            {
                _lastMovePoint = _lastPoint = e.GetPosition(Container);
                e.Handled = true;
            }
            else
            {
                if (Keyboard.Modifiers == (ModifierKeys.Shift))
                    return;
                Start(e.GetPosition(Container));
                Mouse.Capture(this);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Moves the shape only while the left button is held and a drag is in progress;
        /// stylus-promoted moves are ignored.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!CanHit(e.GetPosition(Container)))
            {
                return;
            }

            if (IsStylusOver)
            {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            if (Mode == PlainGeometryMode.DragGeometry)
            {
                Move(e.GetPosition(Container));
                e.Handled = true;
            }
        }

        /// <summary>
        /// No CanHit test here, so a mouse release ends a drag even over an area the host excludes.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (IsStylusOver)
            {
                return;
            }

            if (Mode == PlainGeometryMode.DragGeometry)
            {
                End();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Entering DragGeometry mode hides points, angles and the SizeGrip through OnModeChanged.
        /// The Operation keeps the pre-drag location and rotate centre for End and Undo, and the
        /// snap candidates are collected once here, not on every move.
        /// </summary>
        private void Start(Point point)
        {
            Mode = PlainGeometryMode.DragGeometry;

            _lastMovePoint = _lastPoint = point;
            LogUtil.Log.Debug($@"LastPoint:{point}");
            IsOperating = true;

            _operation = new Operation(OperationType.DragGeometry);
            _operation.DragGeometry.Old.Location = Location;
            _operation.DragGeometry.Old.RotateCenter = RotateCenter;

            var now = DateTime.Now;
            UpdateOrderGeometries();

            LogUtil.Log.Debug($@"Cost Time: {(DateTime.Now - now).TotalSeconds} s");
        }

        /// <summary>
        /// Turns a pointer position into movement. If no drag is running (for example after a press
        /// on a PlainControl, which only sets the anchor), it enters drag mode here, captures the
        /// device in use and opens an Operation. It then rebuilds WorldPoints for the offset and
        /// tries to snap; only when nothing snaps does it move by the raw offset.
        /// </summary>
        private void Move(Point point)
        {
            LogUtil.Log.Debug($"LastPoint:{_lastPoint} CurPoint:{point}");
            if (point == _lastPoint || point == _lastMovePoint)
            {
                return;
            }

            if (!IsOperating)
            {
                Mode = PlainGeometryMode.DragGeometry;

                IsOperating = true;

                // The handler is detached while capture is taken, so a capture change during this
                // step does not run OnLostStylusCapture and end the drag it is starting.
                LostStylusCapture -= OnLostStylusCapture;
                //第二次拖动  的stylus和mouse上下文不一样
                if (IsStylusOver)
                {
                    Stylus.Capture(this);
                }
                else
                {
                    Mouse.Capture(this);
                }
                LostStylusCapture += OnLostStylusCapture;

                _operation = new Operation(OperationType.DragGeometry);
                _operation.DragGeometry.Old.Location = Location;
                _operation.DragGeometry.Old.RotateCenter = RotateCenter;

                UpdateOrderGeometries();
            }

            Console.WriteLine($"IsHited:{_isHited} LastPoint:{_lastPoint} LastMovePoint:{ _lastMovePoint } CurPoint:{point}");
            _lastMoveOffset = point - _lastMovePoint;
            _lastMovePoint = point;

            var offset = point - _lastPoint;

            UpdateDragGeometryOffset(offset);
            Console.WriteLine("BasePlainGeometry Move:"+point.ToString()+":"+offset.ToString());

            // A successful snap has already positioned the shape, so applying the raw offset as
            // well would move it past the target.
            if (OrderGeometries.Count > 0 && HitGeometry())
            {
                return;
            }

            AdjustLocation(offset);
        }

        /// <summary>
        /// A press and release without movement leaves Location unchanged, so no undo step is
        /// recorded; the Operation is dropped in both cases. Mode is not changed here.
        /// </summary>
        private void End()
        {
            IsOperating = false;

            if (_operation != null)
            {
                if (_operation.DragGeometry != null)
                {
                    if (_operation.DragGeometry.Old.Location != Location)
                    {
                        _operation.DragGeometry.New.RotateCenter = RotateCenter;
                        _operation.DragGeometry.New.Location = Location;

                        RecordOperation(_operation);
                    }

                    _operation = null;
                }
            }

            _stylusId = -1;
            Mouse.Capture(null);
        }

        /// <summary>
        /// 更新吸附点
        /// </summary>
        public void UpdateHitPoints()
        {
            // Called on each snap candidate by UpdateOrderGeometries, so candidates offer their
            // positions as of the start of a drag.
            HitPoints.Clear();

            foreach (var point in PlainPoints)
            {
                HitPoints.Add(point.WorldPoint);
            }
        }

        /// <summary>
        /// Collects every other shape in the container whose screen bounds overlap the container's
        /// screen bounds. Ordering: a shape with an Index below the lowest seen so far is appended,
        /// any other shape goes to the front. Example: indices met as 5, 3, 7 give [7, 5, 3]; met
        /// as 3, 5 they give [5, 3]. With fewer than two container children the list stays empty
        /// and Move never tries to snap.
        /// </summary>
        public void UpdateOrderGeometries()
        {
            OrderGeometries.Clear();

            var geometries = Container.Children.OfType<IPlainGeometryContainer>();
            if (geometries.Count() <= 1)
            {
                return;
            }

            var containerRect = VisualUtil.GetPixelBounds(Container);
            if (containerRect.Rect == default(Rect))
            {
                LogUtil.Log.Debug("获取 ContainerRect 异常");
                return;
            }

            int minIndex = int.MaxValue;
            foreach (var item in geometries)
            {
                // Children whose Geometry is not an IPlainGeometryDataTool, this shape itself, and
                // shapes without pixel bounds are skipped.
                if (!(item.Geometry is IPlainGeometryDataTool tool))
                {
                    continue;
                }

                if (tool == this)
                {
                    continue;
                }

                var screenGeometryRect = VisualUtil.GetPixelBounds(tool as FrameworkElement);
                if (screenGeometryRect.Rect == default(Rect))
                {
                    LogUtil.Log.Debug($"获取 geometry 的 ScreenBound 异常 - {tool.Type} - {tool.Id}");
                    continue;
                }

                if (containerRect.FillContainsWithDetail(screenGeometryRect) != IntersectionDetail.Empty)
                {
                    tool.UpdateHitPoints();
                    if (tool.Index < minIndex)
                    {
                        minIndex = tool.Index;
                        OrderGeometries.Add(tool);
                    }
                    else
                    {
                        OrderGeometries.Insert(0, tool);
                    }
                }
            }
        }

        /// <summary>
        /// Subclasses may override to track more than the vertices; the base version only shifts
        /// each vertex's world position by the offset.
        /// </summary>
        protected virtual void UpdateDragGeometryOffset(Vector offset)
        {
            _dragGeometryOffset = offset;

            WorldPoints.Clear();
            foreach (var point in PlainPoints)
            {
                WorldPoints.Add(point.WorldPoint + offset);
            }
        }

        /// <summary>
        /// Identity comparison; a null argument or no current target gives false.
        /// </summary>
        public bool IsHited(IPlainGeometryDataTool geometry)
        {
            if (_hitedGeometry == null || geometry == null)
            {
                return false;
            }

            return ReferenceEquals(_hitedGeometry, geometry);
        }

        public bool IsHited(PlainLineSegment line)
        {
            if (_hitedPlainLineTarget == null || line == null)
            {
                return false;
            }

            return ReferenceEquals(_hitedPlainLineTarget, line);
        }

        public bool IsHited(Point point)
        {
            return point.IsEqual(_hitedPointTarget);
        }

        /// <summary>
        /// Sets the line and point snap targets without changing _hitedGeometry or _isHited.
        /// </summary>
        public void UpdateHitedObjects(PlainLineSegment line, Point point)
        {
            _hitedPlainLineTarget = line;
            _hitedPointTarget = point;
        }

        /// <summary>
        /// Returns true on the first candidate, in OrderGeometries order, whose world bound meets
        /// this shape's enlarged HitBound and whose type-specific test snaps. The type-specific
        /// test is responsible for any repositioning. If no candidate snaps, every snap target is
        /// cleared, so the next Move starts with no target.
        /// </summary>
        protected virtual bool HitGeometry()
        {
            foreach (var geometry in OrderGeometries)
            {
                if (geometry != null && geometry.HitArea(HitBound) && HitGeometry(geometry))
                {
                    _isHited = true;
                    _hitedGeometry = geometry;
                    return true;
                }
            }

            _isHited = false;
            _hitedPointTarget = GlobalConstants.NaNPoint;
            _hitedPlainLineTarget = null;
            _hitedGeometry = null;
            return false;
        }

        /// <summary>
        /// Only arc and linear shapes can be snapped to; any other type returns false.
        /// </summary>
        private bool HitGeometry(IPlainGeometryDataTool geometry)
        {
            switch (geometry)
            {
                case PlainArcGeometry arc:
                    return HitArcGemetry(arc);
                case PlainLinearGeometry linear:
                    return HitLinearGeometry(linear);
            }

            return false;
        }

        /// <summary>
        /// The centre test runs first; circles and pies then get their own tests, and other arc
        /// kinds can only snap by their centre.
        /// </summary>
        protected bool HitArcGemetry(PlainArcGeometry arcGeometry)
        {
            if (arcGeometry == null)
            {
                return false;
            }

            if (HitArcGeometryByCentre(arcGeometry))
            {
                return true;
            }

            switch (arcGeometry)
            {
                case PlainCircle circle:
                    return HitCircle(circle);
                case PlainPie pie:
                    return HitPie(pie);
            }

            return false;
        }

        /// <summary>
        /// Implementations return true when a snap happened; Move then skips its own
        /// AdjustLocation, so a true result must leave the shape where it should be.
        /// </summary>
        protected abstract bool HitLinearGeometry(PlainLinearGeometry linearGeometry);

        protected abstract bool HitArcGeometryByCentre(PlainArcGeometry arcGeometry);

        protected abstract bool HitCircle(PlainCircle circle);
        protected abstract bool HitPie(PlainPie pie);

        /// <summary>
        /// Finds the closest pair of this shape's prospective vertex (WorldPoints) and a candidate
        /// HitPoint within GlobalConstants.SmallHitGap; the strict comparison keeps the first pair
        /// on a tie. It moves the shape by that gap plus the pending drag offset, so the vertex
        /// lands exactly on the target. Example: drag offset (3,4), prospective vertex (53,54),
        /// target (55,55): gap (2,1), shape moves by (5,5).
        /// </summary>
        protected bool HitPoint(IPlainGeometryDataTool geometry)
        {
            var minHitLength = Double.MaxValue;
            var isHit = false;
            var offset = new Vector();
            var hitPoint = new Point();

            foreach (var point in WorldPoints)
            {
                foreach (var hitPoint2 in geometry.HitPoints)
                {
                    var v = hitPoint2 - point;
                    var len = v.Length;
                    if (len <= GlobalConstants.SmallHitGap && minHitLength > len)
                    {
                        isHit = true;
                        minHitLength = len;
                        hitPoint = hitPoint2;
                        offset = v;
                    }
                }
            }

            if (isHit)
            {
                // Already snapped to this point of this shape: true is returned without moving, so
                // the shape stays on the target while the pointer moves within the gap.
                if (ReferenceEquals(_hitedGeometry, geometry) && _hitedPointTarget == hitPoint)
                {
                    return true;
                }
                _hitedPointTarget = hitPoint;
                offset = offset + _dragGeometryOffset;
                AdjustLocation(offset);
                Console.WriteLine("吸附端点");
                return true;
            }

            return false;
        }

        #region 记忆功能

        /// <summary>
        /// Set by MoveTo and restored and saved with the save info.
        /// </summary>
        public bool IsRotatePointChanged { get; set; } = false;

        /// <summary>
        /// Created on first use with this control as its owner; holds the recorded Operations for
        /// Undo and Redo.
        /// </summary>
        private OperationSteps _steps;
        protected Operation _operation;

        private OperationSteps Steps
        {
            get { return _steps ?? ( _steps = new OperationSteps(this)); }
        }
        
        /// <summary>
        /// Both overloads taking an action pass it to OperationSteps, which decides which Operation
        /// is replayed.
        /// </summary>
        public void Undo(Action<Operation> action)
        {
            Steps.Undo(action);
        }

        public void Redo(Action<Operation> action)
        {
            Steps.Redo(action);
        }

        /// <summary>
        /// Recording is paused so that property setters used here (LineBrush, LineStyle) do not
        /// push new Operations while a step is being undone. For drags and scale/rotate steps, the
        /// rotate centre is restored first and AdjustLocation is told not to shift it again. A
        /// DragPoint step is undone by applying its offset negated.
        /// </summary>
        public virtual void Undo(Operation operation)
        {
            StopRecord();

            switch (operation.Type)
            {
                case OperationType.ChangeColor:
                    LineBrush = operation.ChangeLineColor.Old;
                    break;

                case OperationType.ChangeLineStyle:
                    LineStyle = operation.ChangeLineStyle.Old;
                    break;

                case OperationType.ChangeAngleVisible:
                    PlainPoints[operation.PointIndex].SwitchAngleVisible(operation.ChangedAnlgeVisible.Old);
                    break;

                case OperationType.DragGeometry:
                    RotateCenter = operation.DragGeometry.Old.RotateCenter;
                    AdjustLocation(operation.DragGeometry.Old.Location - Location, false);
                    break;

                case OperationType.DragPoint:
                    UndoRedoDragPoint(-operation.DragOffset, operation.PointIndex, operation.DragPoint.Old);
                    break;

                case OperationType.ScaleGeometry:
                case OperationType.RotateGeometry:
                    UndoRedoControlPoints(operation.ChangeControlPoints.Old.ControlPoints);
                    RotateCenter = operation.ChangeControlPoints.Old.RotateCenter;
                    ResetLocalRotateCenter();
                    AdjustLocation(operation.ChangeControlPoints.Old.Location - Location, false);
                    break;

                case OperationType.RotatePoint:
                    RotateCenter = operation.RotateAtPoint.Old;
                    ResetLocalRotateCenter();
                    break;
            }

            ResumeRecord();
        }

        /// <summary>
        /// Mirror of Undo using the New values. For RotatePoint the local rotate centre is
        /// recomputed from the restored world centre here.
        /// </summary>
        public virtual void Redo(Operation operation)
        {
            StopRecord();

            switch (operation.Type)
            {
                case OperationType.ChangeColor:
                    LineBrush = operation.ChangeLineColor.New;
                    break;

                case OperationType.ChangeLineStyle:
                    LineStyle = operation.ChangeLineStyle.New;
                    break;

                case OperationType.ChangeAngleVisible:
                    PlainPoints[operation.PointIndex].SwitchAngleVisible(operation.ChangedAnlgeVisible.New);
                    break;

                case OperationType.DragGeometry:
                    RotateCenter = operation.DragGeometry.New.RotateCenter;
                    AdjustLocation(operation.DragGeometry.New.Location - Location, false);
                    break;

                case OperationType.DragPoint:
                    UndoRedoDragPoint(operation.DragOffset, operation.PointIndex, operation.DragPoint.New);
                    break;

                case OperationType.ScaleGeometry:
                case OperationType.RotateGeometry:
                    UndoRedoControlPoints(operation.ChangeControlPoints.New.ControlPoints);
                    RotateCenter = operation.ChangeControlPoints.New.RotateCenter;
                    LocalRotateCenter = new Point(double.NaN, double.NaN);
                    AdjustLocation(operation.ChangeControlPoints.New.Location - Location, false);
                    break;

                case OperationType.RotatePoint:
                    RotateCenter = operation.RotateAtPoint.New;
                    LocalRotateCenter = WorldToLocal(RotateCenter);
                    break;
            }

            ResumeRecord();
        }

        /// <summary>
        /// A null list or one whose count differs from Points is ignored. The points are copied
        /// into the existing Points collection, then PlainPoints and angles are synced and the
        /// bound origin is normalized again.
        /// </summary>
        protected virtual void UndoRedoControlPoints(IList<Point> points)
        {
            if (points == null || points.Count != Points.Count)
            {
                return;
            }

            Points.Clear();
            foreach (var point in points)
            {
                Points.Add(point);
            }
            UpdatePoints();
            AdjustPoints();
        }

        /// <summary>
        /// The whole shape is shifted first and then the dragged point is overwritten with its
        /// recorded position, so that position belongs to the shifted frame. Bound, angles and the
        /// local rotate centre are then recomputed.
        /// </summary>
        private void UndoRedoDragPoint(Vector offset, int index, Point point)
        {
            AdjustPoints(offset);
            PlainPoints[index].Point = point;
            Points[index] = point;
            RefreshGeometry();
            UpdateBound();
            UpdateAngles();
            ResetLocalRotateCenter();
        }

        /// <summary>
        /// Public, and does not check the record flag itself; only the LineStyle and LineBrush
        /// change handlers consult it before calling.
        /// </summary>
        public void RecordOperation(Operation step)
        {
            Steps.Add(step);
            OnModified?.Invoke(step);
        }

        /// <summary>
        /// Cleared by StopRecord during Undo, Redo, SetDefaultBrush and SetSaveInfo, so brush and
        /// style changes made there leave no undo step.
        /// </summary>
        private bool _keepRecord = true;

        protected void StopRecord()
        {
            _keepRecord = false;
        }

        protected void ResumeRecord()
        {
            _keepRecord = true;
        }

        #endregion

        protected static readonly Brush DefaultOutlineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#7F7F7F"));
        /// <summary>
        /// The default thickness is later scaled by OnScaleChanged.
        /// </summary>
        public static readonly DependencyProperty OutlineThicknessProperty = DependencyProperty.Register("OutlineThickness", typeof(double), typeof(BasePlainGeometry), new UIPropertyMetadata(GlobalConstants.DefaultOutlineThickness));

        public double OutlineThickness
        {
            get
            {
                return (double)GetValue(OutlineThicknessProperty);
            }
            set
            {
                SetValue(OutlineThicknessProperty, value);
            }
        }

        public static readonly DependencyProperty OutlineBrushProperty = DependencyProperty.Register("OutlineBrush", typeof(Brush), typeof(BasePlainGeometry), new UIPropertyMetadata(DefaultOutlineBrush));

        public Brush OutlineBrush
        {
            get
            {
                return GetValue(OutlineBrushProperty) as Brush;
            }
            set
            {
                SetValue(OutlineBrushProperty, value);
            }
        }

        public IEnumerable<System.Windows.Media.Geometry> Outlines
        {
            get
            {
                return GetOutlines();
            }
        }

        /// <summary>
        /// The base shape has no outlines and returns null, so readers of Outlines must handle
        /// null.
        /// </summary>
        protected virtual IEnumerable<System.Windows.Media.Geometry> GetOutlines()
        {
            return null;
        }

        private Panel _container;

        /// <summary>
        /// Found on first read as the nearest Panel ancestor; if none is found the field stays null
        /// and the search runs again on the next read. The setter also decides how Index is found:
        /// directly parented to the container means no host search, any other parent means the host
        /// is searched.
        /// </summary>
        public Panel Container
        {
            get
            {
                if (_container == null)
                {
                    var result = VisualUtil.TryFindParent<Panel>(this, out _container);
                    LogUtil.Log.Debug($"BasePlainGeometry TryFindParent Result: {result}");
                }

                return _container;
            }
            set
            {
                _container = value;
                if (this.Parent == _container)
                {
                    _hasHost = false;
                }
                else
                {
                    _hasHost = true;
                }
            }
        }

        private Point _location;
        /// <summary>
        /// Writes Canvas.Left and Canvas.Top as well, which only position the control when its
        /// layout parent is a Canvas.
        /// </summary>
        public Point Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
                SetValue(Canvas.LeftProperty, _location.X);
                SetValue(Canvas.TopProperty, _location.Y);
            }
        }

        public static DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(BasePlainGeometry), new UIPropertyMetadata(false, (d, e) =>
        {
            (d as BasePlainGeometry)?.OnIsSelectedChanged();
        }));

        public bool LineStyle
        {
            get { return (bool)GetValue(LineStyleProperty); }
            set { SetValue(LineStyleProperty, value); }
        }

        public Brush LineBrush
        {
            get { return GetValue(LineBrushProperty) as Brush; }
            set { SetValue(LineBrushProperty, value); }
        }

        /// <summary>
        /// The old brush is passed to the handler so it can record it as the Old value of a
        /// ChangeColor step.
        /// </summary>
        public static DependencyProperty LineBrushProperty = DependencyProperty.Register("LineBrush", typeof(Brush), typeof(BasePlainGeometry), new UIPropertyMetadata(Brushes.Black, (d, e) =>
        {
            (d as BasePlainGeometry)?.OnLineBrushChanged(e.OldValue as Brush);
        }));

        /// <summary>
        /// The handler records Old as the negation of the new value, since a change to a bool
        /// property is always a flip.
        /// </summary>
        public static readonly DependencyProperty LineStyleProperty = DependencyProperty.Register("LineStyle", typeof(bool), typeof(BasePlainGeometry), new UIPropertyMetadata(false, (d, e) =>
        {
            (d as BasePlainGeometry)?.OnLineStyleChanged();
        }));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private bool _isMultiSelected = false;
        /// <summary>
        /// Changing it re-runs the selection logic, so toggling it while IsSelected is true
        /// switches Mode between Selected and MultiSelected.
        /// </summary>
        public bool IsMultiSelected
        {
            get { return _isMultiSelected; }
            set
            {
                if (_isMultiSelected != value)
                {
                    _isMultiSelected = value;
                    OnIsSelectedChanged();
                }
            }
        }

        private bool _isOperating = false;
        /// <summary>
        /// Every assignment raises OnOperating or OnOperated, even when the value is unchanged.
        /// </summary>
        public bool IsOperating
        {
            get
            {
                return _isOperating;
            }
            set
            {
                _isOperating = value;
                if (value)
                {
                    OnOperating(this, null);
                }
                else
                {
                    OnOperated(this, null);
                }
            }
        }

        public double LineWidth
        {
            get { return (double)GetValue(LineWidthProperty); }
            set { SetValue(LineWidthProperty, value); }
        }

        public double BackLineWidth
        {
            get { return (double)GetValue(BackLineWidthProperty); }
            set { SetValue(BackLineWidthProperty, value); }
        }

        public Brush BackLineBrush
        {
            get { return GetValue(BackLineBrushProperty) as Brush; }
            set { SetValue(BackLineBrushProperty, value); }
        }

        private double _scale = 1.0;

        /// <summary>
        /// A new value rescales line widths, outline and margin through OnScaleChanged, then raises
        /// PropertyChanged; assigning the same value does nothing.
        /// </summary>
        public double Scale
        {
            get { return _scale; }
            set
            {
                if (_scale != value)
                {
                    _scale = value;
                    OnScaleChanged();
                    OnPropertyChanged("Scale");
                }
            }
        }

        public static readonly DependencyProperty LineWidthProperty = DependencyProperty.Register("LineWidth", typeof(double), typeof(BasePlainGeometry), new UIPropertyMetadata(GlobalConstants.DefaultLineWidth));
        public static readonly DependencyProperty BackLineWidthProperty = DependencyProperty.Register("BackLineWidth", typeof(double), typeof(BasePlainGeometry), new UIPropertyMetadata(GlobalConstants.DefaultBackLineWidth));
        protected static readonly Brush DefaultBackLineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#01000000"));
        public static readonly DependencyProperty BackLineBrushProperty = DependencyProperty.Register("BackLineBrush", typeof(Brush), typeof(BasePlainGeometry), new UIPropertyMetadata(DefaultBackLineBrush));

        /// <summary>
        /// A new GUID string per instance, replaced by the saved Id in SetSaveInfo.
        /// </summary>
        public string Id { get; set; }

        private bool _isDeepColorMode;

        /// <summary>
        /// Swaps black and white only when LineBrush is the very Brushes.Black or Brushes.White
        /// object, because a brush's Equals compares references; other brushes are left as they
        /// are. The swap goes through the LineBrush setter without StopRecord, so with recording on
        /// it is recorded as a ChangeColor step.
        /// </summary>
        public bool IsDeepColorMode
        {
            get
            {
                return _isDeepColorMode;
            }

            set
            {
                _isDeepColorMode = value;
                if (value)
                {
                    if (LineBrush.Equals(Brushes.Black))
                    {
                        LineBrush = Brushes.White;
                    }
                }
                else
                {
                    if (LineBrush.Equals(Brushes.White))
                    {
                        LineBrush = Brushes.Black;
                    }
                }
            }
        }

        /// <summary>
        /// The change callback applies the mode's visibility and SizeGrip rules; Loaded applies
        /// them once more for the initial value.
        /// </summary>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(PlainGeometryMode), typeof(BasePlainGeometry), new UIPropertyMetadata(PlainGeometryMode.None, (d, e) =>
        {
            (d as BasePlainGeometry)?.OnModeChanged();
        }));

        /// <summary>
        /// Rect around Points in local coordinates; after AdjustPoints its origin is 0,0.
        /// </summary>
        public virtual Rect Bound { get; protected set; }

        /// <summary>
        /// Centre of Bound's size, used as the pivot in RotateTo(double); assignments are ignored.
        /// </summary>
        public virtual Point Center
        {
            get
            {
                return new Point(Bound.Width / 2, Bound.Height / 2);
            }

            set
            {
                // Ignore
            }
        }

        public PlainGeometryMode Mode
        {
            get { return (PlainGeometryMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        public PlainGeometryType Type { get; protected set; }

        /// <summary>
        /// Called with an offset cast to Point whenever AdjustLocation or AdjustPoints(Vector)
        /// moves the control.
        /// </summary>
        public Action<Point> AdjustLocationAction { get; set; }

        public Action<Utils.Operation> OnModified { get; set; }

        public Func<Vector, Vector, Vector, Vector, object> OnScaleStart { get; set; }
        public Func<object> OnScaleEnd { get; set; }
        public Action<double, double> OnScaling { get; set; }

        public Action<MirrorType, double, double, System.Windows.Point> OnMirrorTypeChanged { get; set; }
        public Action<Vector> OnMirrorChangedForAdjustLocation { get; set; }

        public Action<double> OnRotating { get; set; }
        public Func<Point, object> OnRotateStart { get; set; }
        public Func<object> OnRotateEnd { get; set; }

        private IPlainGeometryContainer _host;

        /// <summary>
        /// Searched once: walks the logical Parent chain from this control up to Container and
        /// keeps the first IPlainGeometryContainer. A null result is also kept, because _isSearched
        /// stops any later search.
        /// </summary>
        private IPlainGeometryContainer Host
        {
            get
            {
                if (_hasHost && !_isSearched && _host == null)
                {
                    _isSearched = true;
                    var temp = this.Parent;
                    while (temp != Container && temp != null)
                    {
                        if (temp is IPlainGeometryContainer container)
                        {
                            _host = container;
                            break;
                        }
                        else if (temp is FrameworkElement ele)
                        {
                            temp = ele.Parent;
                        }
                    }

                }

                return _host;
            }
        }

        private bool _hasHost = true;

        private bool _isSearched = false;

        /// <summary>
        /// Without a host this control's position among Container.Children is used, otherwise the
        /// host's Index; UpdateOrderGeometries orders snap candidates by it.
        /// </summary>
        public int Index
        {
            get
            {
                if (!_hasHost)
                {
                    return Container.Children.IndexOf(this);
                }
                else
                {
                    return Host.Index;
                }
            }
        }

        public IInputElement InputElement { get { return this; } }

        /// <summary>
        /// Control points in local coordinates, index-aligned with PlainPoints.
        /// </summary>
        public virtual PointCollection Points { get; set; }
        /// <summary>
        /// Taken from save info in SetSaveInfo for subclasses to use when they build angle labels.
        /// </summary>
        protected IList<bool> _angleVisibles;
        protected IList<double> _angles;

        public List<PlainLineSegment> PlainLines { get; protected set; }

        private Canvas _canvas;
        public Canvas Canvas { get { return _canvas; } }

        private Grid _grid;
        public Grid Grid { get { return _grid; } }

        /// <summary>
        /// GlobalConstants.NaNPoint means not known; ScaleTo then takes it from the SizeGrip rotate
        /// point.
        /// </summary>
        public Point LocalRotateCenter { get; set; } = GlobalConstants.NaNPoint;

        /// <summary>
        /// ScaleTo sets it by mapping the local rotate centre into SizeGrip owner coordinates and
        /// through the inverse of SizeGrip.Instance.Matrix.
        /// </summary>
        public Point RotateCenter { get; set; }

        public Point ScreenCeneter { get { return LocalToScreen(LocalCenter); } }

        public Point LocalCenter { get { return new Point(Bound.Width / 2, Bound.Height / 2); } }

        public Thickness BorderMargin
        {
            get { return (Thickness)GetValue(BorderMarginProperty); }
            set { SetValue(BorderMarginProperty, value); }
        }

        public static readonly DependencyProperty BorderMarginProperty = DependencyProperty.Register("BorderMargin", typeof(Thickness), typeof(BasePlainGeometry), new UIPropertyMetadata(new Thickness(GlobalConstants.DefaultBorderMargin)));

        /// <summary>
        /// The type comes from the class name with "Plain" removed, so a class named PlainCircle
        /// yields PlainGeometryType.Circle; a subclass whose name does not parse throws.
        /// Press-and-hold is turned off so a held stylus does not start WPF's press-and-hold
        /// gesture during a drag.
        /// </summary>
        public BasePlainGeometry()
        {
            Id = Guid.NewGuid().ToString();

            if (Enum.TryParse(GetType().Name.Replace("Plain", ""), out PlainGeometryType type))
            {
                Type = type;
            }
            else
            {
                throw new Exception("平面几何 非法类型");
            }
            SetValue(Stylus.IsPressAndHoldEnabledProperty, false);

            LostStylusCapture += OnLostStylusCapture;
            Loaded += BasePlainGeometry_Loaded;
        }

        private void BasePlainGeometry_Loaded(object sender, RoutedEventArgs e)
        {
            OnModeChanged();
        }

        /// <summary>
        /// Order matters: the parts must exist first, then PlainPoints are built from Points, added
        /// to the canvas with Bound computed, normalized to origin 0,0, and given angle labels by
        /// the subclass hook. The save info kept by SetSaveInfo is available to these steps and is
        /// dropped afterwards.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_canvas == null)
            {
                _canvas = Template.FindName(PartCanvas, this) as Canvas;
            }

            if (Grid == null)
            {
                _grid = Template.FindName(PartGrid, this) as Grid;
                _grid.SetValue(FrameworkElement.NameProperty, "PlainGeometryGrid");
            }

            if (_canvas == null || Grid == null)
            {
                throw new Exception("BasePlainGeometry 不能没有 Part_Canvas 或者 Part_Grid");
            }

            InitGeometryData();
            LoadGeometryData();
            AdjustInitPoints();
            CreatePlainPointsAngle();

            _info = null;
        }

        /// <summary>
        /// Sets the brush without leaving an undo step.
        /// </summary>
        public void SetDefaultBrush(Brush brush)
        {
            StopRecord();
            LineBrush = brush;
            ResumeRecord();
        }

        protected BasePlainSaveInfo _info;

        /// <summary>
        /// Built on the control's dispatcher thread through a synchronous Invoke, so it can be
        /// called from another thread. The JSON round trip returns a copy that shares no objects
        /// with the live control. Lines, circles, pies and ellipses save no angle data; other types
        /// save one entry per PlainPoint that has a PlainAngle, so the angle lists skip points
        /// without one.
        /// </summary>
        public virtual BasePlainSaveInfo GetSaveInfo()
        {
            var saveInifoJsonData = this.Dispatcher.Invoke<string>(() =>
            {
                var info = new BasePlainSaveInfo
                {
                    Id = Id,
                    Type = Type,
                    LineBrush = LineBrush.ToString(),
                    LineStyle = LineStyle,
                    RotateCenter = RotateCenter,
                    IsRotatePointChanged = IsRotatePointChanged,
                };

                if (Points != null)
                {
                    info.Points = Points.Clone();
                }

                switch (Type)
                {
                    case PlainGeometryType.Line:
                    case PlainGeometryType.Circle:
                    case PlainGeometryType.Pie:
                    case PlainGeometryType.Ellipse:
                        break;

                    default:
                        info.AngleVisibles = new List<bool>();

                        foreach (var item in PlainPoints)
                        {
                            if (item.AngleValue is PlainAngle angle)
                            {
                                info.AngleVisibles.Add(angle.AngleVisibility == Visibility.Visible);
                            }
                        }
                        info.Angles = new List<double>();
                        foreach (var item in PlainPoints)
                        {
                            if (item.AngleValue is PlainAngle angle)
                            {
                                info.Angles.Add(angle.Angle);
                            }
                        }
                        break;
                }

                return JsonConvert.SerializeObject(info);
            });

            Console.WriteLine(saveInifoJsonData);
            return JsonConvert.DeserializeObject<BasePlainSaveInfo>(saveInifoJsonData);
        }

        /// <summary>
        /// Null is ignored and an empty Id gets a new GUID. The rotate centre is only restored when
        /// both coordinates are numbers. The brush is rebuilt as a SolidColorBrush from the string
        /// GetSaveInfo stored, with recording paused so restoring adds no undo step. Points is
        /// replaced, synced into any existing PlainPoints and normalized, and the info is kept for
        /// OnApplyTemplate.
        /// </summary>
        public virtual void SetSaveInfo(BasePlainSaveInfo info)
        {
            if (info == null)
            {
                return;
            }

            Id = string.IsNullOrEmpty(info.Id) ? Guid.NewGuid().ToString() : info.Id;

            if (!double.IsNaN(info.RotateCenter.X) && !double.IsNaN(info.RotateCenter.Y))
            {
                RotateCenter = info.RotateCenter;
                IsRotatePointChanged = info.IsRotatePointChanged;
            }

            LocalRotateCenter = GlobalConstants.NaNPoint;

            StopRecord();
            LineBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info.LineBrush));
            LineStyle = info.LineStyle;
            ResumeRecord();

            Points = info.Points;
            _angleVisibles = info.AngleVisibles;
            _angles = info.Angles;

            UpdatePoints();
            AdjustPoints();

            _info = info;
        }

        public void ShowPoints()
        {
            UpdatePointsVisibility(Visibility.Visible);
        }

        public void HidePoints()
        {
            UpdatePointsVisibility(Visibility.Collapsed);
        }

        public void ResetLocalRotateCenter()
        {
            LocalRotateCenter = GlobalConstants.NaNPoint;
        }

        /// <summary>
        /// Wraps any index onto the point list, including negative ones. Example with 4 points: -1
        /// becomes -1 % 4 = -1, then 3, then 3; 5 becomes 1, then 5, then 1. An empty list gives
        /// false and a null point.
        /// </summary>
        public virtual bool TryGetPlainPoint(int index, out PlainPoint point)
        {
            point = null;
            if (PlainPoints.Count == 0)
            {
                return false;
            }

            index = index % PlainPoints.Count;
            index = index + PlainPoints.Count;
            index = index % PlainPoints.Count;
            point = PlainPoints[index];
            return true;
        }

        /// <summary>
        /// Appends to step.ControlPoints, so the step is expected to start with an empty list;
        /// these snapshots become the Old and New values of scale and rotate steps.
        /// </summary>
        public virtual void LogControlPoints(ControlPointsStep step)
        {
            if (step == null)
            {
                return;
            }

            step.Location = Location;
            step.RotateCenter = RotateCenter;

            foreach (var item in Points)
            {
                step.ControlPoints.Add(item);
            }
        }

        public virtual bool IsInRegion(Point point)
        {
            return IsInRegion(PlainPoints, point);
        }

        /// <summary>
        /// Builds a polygon from the points' local positions and tests whether the point lies in
        /// its fill with zero tolerance; the list needs at least one entry, since the first is read
        /// unconditionally.
        /// </summary>
        public bool IsInRegion(IList<PlainPoint> points, Point point)
        {
            var geo = new PathGeometry();
            var newOutSie = new PathFigure();
            geo.Figures.Add(newOutSie);
            newOutSie.StartPoint = points[0].Point;
            for (int i = 1; i < points.Count; i++)
            {
                newOutSie.Segments.Add(new LineSegment(points[i].Point, true));
            }

            return geo.FillContains(point, 0, ToleranceType.Absolute);
        }

        /// <summary>
        /// Tests whether a vertex lies inside the polygon formed by the other vertices, for example
        /// the inward corner of a concave shape.
        /// </summary>
        public bool IsHollowPoint(PlainPoint plainPoint)
        {
            var points = PlainPoints.Except(new[] { plainPoint });
            if (points == null)
            {
                return false;
            }

            return IsInRegion(points.ToList(), plainPoint.Point);
        }

        /// <summary>
        /// Writes one moved point back to Points and redraws; Bound is not recomputed here.
        /// </summary>
        public virtual void UpdateGeometryData(PlainPoint point)
        {
            Points[point.Index] = point.Point;
            RefreshGeometry();
        }

        protected abstract void RefreshGeometry();

        public virtual Rect UpdateBound()
        {
            return Bound = Points.GetBound();
        }

        /// <summary>
        /// Moves every vertex by -offset and the control by +offset, so the shape keeps its place
        /// in the container while its local bound moves to origin 0,0. Example: Bound at (5,-3)
        /// size 10x10: vertices shift by (-5,3), Location moves by (5,-3), Bound becomes
        /// (0,0,10,10). A zero offset does nothing. The drag anchor and RotateCenter are not
        /// touched.
        /// </summary>
        public void AdjustPoints(Vector offset)
        {
            if (offset.X == 0 && offset.Y == 0)
            {
                return;
            }

            foreach (var point in PlainPoints)
            {
                point.Point = point - offset;
                Points[point.Index] = point.Point;
            }
            foreach (var point in PlainPoints)
            {
                point.AngleValue?.UpdateLocation();
            }
            RefreshGeometry();
            Location = new Point(Location.X + offset.X, Location.Y + offset.Y);
            AdjustLocationAction?.Invoke((Point)offset);
            Bound = new Rect(new Point(0, 0), Bound.Size);
        }

        /// <summary>
        /// True when this shape's WorldBound intersects or contains the given geometry, that is,
        /// when the intersection is not empty.
        /// </summary>
        public bool HitArea(RectangleGeometry geometry)
        {
            return !(WorldBound.FillContainsWithDetail(geometry) == IntersectionDetail.Empty);
        }

        /// <summary>
        /// Input is accepted when the host has no target bound, when this shape is selected, or
        /// when the point lies outside that bound.
        /// </summary>
        public bool CanHit(Point point)
        {
            var hostBound = Host.TargetBound;

            var result = hostBound == default(Rect) || IsSelected || !hostBound.Contains(point);

            LogUtil.Log.Debug($"PlainGeometry - CanHit: {result}");

            return result;
        }

        /// <summary>
        /// Local means this control's coordinates, world means Container's, and each conversion
        /// between them passes through screen coordinates.
        /// </summary>
        public Point ScreenToLocal(Point screenPoint)
        {
            return PointFromScreen(screenPoint);
        }

        public Point ScreenToWorld(Point screenPoint)
        {
            return Container.PointFromScreen(screenPoint);
        }

        public Point LocalToScreen(Point localPoint)
        {
            return this.PointToScreen(localPoint);
        }

        public Point LocalToWorld(Point localPoint)
        {
            return ScreenToWorld(LocalToScreen(localPoint));
        }

        public Point WorldToScreen(Point worldPoint)
        {
            return Container.PointToScreen(worldPoint);
        }

        public Point WorldToLocal(Point worldPoint)
        {
            return ScreenToLocal(WorldToScreen(worldPoint));
        }

        /// <summary>
        /// Moves the control and the drag anchor by the offset. The rotate centre moves by the
        /// offset times Scale: at Scale 2 an offset of (3,4) moves it by (6,8). Undo and Redo pass
        /// false because they set RotateCenter themselves.
        /// </summary>
        public void AdjustLocation(Vector offset, bool updateRotateCenter = true)
        {
            _lastPoint += offset;
            Location += offset;
            if (updateRotateCenter)
            {
                RotateCenter += new Vector(offset.X * Scale, offset.Y * Scale);
            }
            AdjustLocationAction?.Invoke((Point)offset);
        }

        /// <summary>
        /// All points are transformed before Points and angles are updated, so each angle is
        /// computed once every point has its new position; an identity matrix does nothing. The
        /// result is normalized to origin 0,0 and redrawn.
        /// </summary>
        protected internal virtual void RotateTo(Matrix matrix)
        {
            if (matrix.IsIdentity)
            {
                return;
            }

            foreach (var point in PlainPoints)
            {
                var nPoint = matrix.Transform(point.Point);
                point.UpdatePoint(nPoint, false);
            }

            foreach (var point in PlainPoints)
            {
                Points[point.Index] = point.Point;
                point.UpdateAngle(false);
            }

            AdjustPoints();
            RefreshGeometry();
        }

        /// <summary>
        /// Scales about the local origin; a scale of 1 yields the identity matrix and does nothing.
        /// </summary>
        public void ScaleTo(double scale)
        {
            Matrix matrix = new Matrix();
            matrix.ScaleAt(scale, scale, 0, 0);
            if (matrix.IsIdentity)
            {
                return;
            }

            ScaleTo(matrix);
        }

        /// <summary>
        /// Moves only the rotate centre and marks it as changed; the shape itself stays in place.
        /// </summary>
        public void MoveTo(Vector offset)
        {
            IsRotatePointChanged = true;
            RotateCenter += offset;
        }

        protected bool _needOffsetLocalRotateCenter = false;
        /// <summary>
        /// Rotates by the angle in degrees about Center and clears the local rotate centre so it is
        /// derived again when next needed.
        /// </summary>
        public void RotateTo(double angle)
        {
            var matrix = new Matrix();
            matrix.RotateAt(angle, Center.X, Center.Y);
            RotateTo(matrix);
            LocalRotateCenter = GlobalConstants.NaNPoint;
        }

        /// <summary>
        /// Scales the vertices and scales the local rotate centre with them, taking it from the
        /// SizeGrip rotate point when unknown. The flag makes AdjustPoints shift that centre by the
        /// same normalization offset as the vertices, so it stays fixed relative to the shape. The
        /// centre is then mapped through screen and SizeGrip owner coordinates and the inverse
        /// SizeGrip matrix back into RotateCenter.
        /// </summary>
        protected internal virtual void ScaleTo(Matrix matrix)
        {
            if (matrix.IsIdentity)
            {
                return;
            }

            foreach (var point in PlainPoints)
            {
                var nPoint = matrix.Transform(point.Point);
                point.UpdatePoint(nPoint, false);
            }

            var oldLocalRotateCenter = LocalRotateCenter;
            if (LocalRotateCenter.IsNaNPoint())
            {
                var inWordPoint = SizeGrip.Instance.Owner.PointToScreen(SizeGrip.Instance.SizeGripRotatePoint.Location);
                oldLocalRotateCenter = ScreenToLocal(inWordPoint);
            }

            LocalRotateCenter = matrix.Transform(oldLocalRotateCenter);

            foreach (var point in PlainPoints)
            {
                Points[point.Index] = point.Point;
                point.UpdateAngle(false);
            }

            _needOffsetLocalRotateCenter = true;
            AdjustPoints();

            var transform = new MatrixTransform(SizeGrip.Instance.Matrix);
            var newPoint = LocalToScreen(LocalRotateCenter);
            var localPoint = SizeGrip.Instance.Owner.PointFromScreen(newPoint);
            RotateCenter = transform.Inverse.Transform(localPoint);
            _needOffsetLocalRotateCenter = false;

            RefreshGeometry();
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        protected internal virtual void MoveToMouseUp()
        {
        }

        /// <summary>
        /// Widths, outline and margin are set to their defaults multiplied by Scale. The three
        /// widening pens are shared objects in GlobalConstants, so their thickness follows the
        /// shape whose scale changed last.
        /// </summary>
        protected virtual void OnScaleChanged()
        {
            LineWidth = GlobalConstants.DefaultLineWidth * Scale;
            BackLineWidth = GlobalConstants.DefaultBackLineWidth * Scale;
            OutlineThickness = GlobalConstants.DefaultOutlineThickness * Scale;
            GlobalConstants.WiddenPenForLine.Thickness = OutlineThickness;
            GlobalConstants.WiddenPenForCircle.Thickness = OutlineThickness;
            GlobalConstants.WiddenPenForPolygon.Thickness = OutlineThickness;
            BorderMargin = new Thickness(GlobalConstants.DefaultBorderMargin * Scale);
        }

        protected void ShowAngles()
        {
            UpdateAnglesVisibility(Visibility.Visible);
        }

        protected void HideAngles()
        {
            UpdateAnglesVisibility(Visibility.Collapsed);
        }

        protected virtual void UpdatePointsVisibility(Visibility visibility)
        {
            foreach (var point in PlainPoints)
            {
                // Points at a right angle stay collapsed whatever visibility is requested.
                var v = point.IsRightAngle ? Visibility.Collapsed : visibility;
                point.Visibility = v;
            }
        }

        protected virtual void UpdateAnglesVisibility(Visibility visibility)
        {
            foreach (var point in PlainPoints)
            {
                if (point.AngleValue is PlainAngle angle)
                {
                    angle.Visibility = visibility;
                }
            }
        }

        protected virtual void InitGeometryData()
        {
            CreatePlainPoints();
        }

        /// <summary>
        /// Adds one PlainPoint per entry of Points with the same index; nothing is added when
        /// Points is null, and existing entries are kept.
        /// </summary>
        protected virtual void CreatePlainPoints()
        {
            if (Points == null)
            {
                return;
            }

            for (int i = 0; i < Points.Count; i++)
            {
                var p = Points[i];
                var newPlainPoint = new PlainPoint(this, i, p);
                PlainPoints.Add(newPlainPoint);
            }
        }

        protected virtual void CreatePlainPointsAngle()
        {

        }

        /// <summary>
        /// Default normalization of the initial points to origin 0,0; subclasses may replace it.
        /// </summary>
        protected virtual void AdjustInitPoints()
        {
            AdjustPoints();
        }

        /// <summary>
        /// Replaces Points with the given points and normalizes them; a null or empty argument
        /// leaves Points unchanged.
        /// </summary>
        protected void AddPoints(params Point[] points)
        {
            if (points == null || points.Length == 0)
            {
                return;
            }

            var pc = new PointCollection();
            foreach (var item in points)
            {
                pc.Add(item);
            }
            Points = pc;

            AdjustPoints();
        }

        /// <summary>
        /// Fills Points with count default points and does not normalize; a count of zero or less
        /// gives an empty collection.
        /// </summary>
        protected void AddPoints(int count)
        {
            Points = new PointCollection();
            for (int i = 0; i < count; i++)
            {
                Points.Add(default(Point));
            }
        }

        /// <summary>
        /// Deselecting only resets Mode when it is Selected, so a shape in MultiSelected or a drag
        /// mode keeps that mode.
        /// </summary>
        private void OnIsSelectedChanged()
        {
            if (IsSelected)
            {
                Mode = IsMultiSelected ? PlainGeometryMode.MultiSelected : PlainGeometryMode.Selected;
            }
            else if (Mode == PlainGeometryMode.Selected)
            {
                Mode = PlainGeometryMode.None;
            }
        }

        private void OnLineStyleChanged()
        {
            if (_keepRecord)
            {
                _operation = new Operation(OperationType.ChangeLineStyle);

                _operation.ChangeLineStyle.Old = !LineStyle;
                _operation.ChangeLineStyle.New = LineStyle;

                RecordOperation(_operation);
            }
        }

        /// <summary>
        /// Records the previous and new brush as a ChangeColor step unless recording is paused.
        /// </summary>
        private void OnLineBrushChanged(Brush oldBrush)
        {
            if (_keepRecord)
            {
                _operation = new Operation(OperationType.ChangeColor);

                _operation.ChangeLineColor.Old = oldBrush;
                _operation.ChangeLineColor.New = LineBrush;

                RecordOperation(_operation);
            }
        }

        /// <summary>
        /// Coordinates the shared SizeGrip with this shape's mode. In None the grip is released
        /// only if this control is its target, since another shape may own it; Selected takes the
        /// grip and shows points and angles; drag and multi-select hide them; the grip-drag and
        /// rotate modes show only the matching grip part.
        /// </summary>
        private void OnModeChanged()
        {
            switch (Mode)
            {
                case PlainGeometryMode.None:

                    if (Equals(SizeGrip.Instance.Target))
                    {
                        SizeGrip.Instance.Target = null;
                    }
                    HidePoints();

                    break;

                case PlainGeometryMode.Selected:

                    SizeGrip.Instance.Target = this;
                    SizeGrip.Instance.UpdateLayout();
                    SizeGrip.Instance.Show();

                    ShowPoints();
                    ShowAngles();

                    break;

                case PlainGeometryMode.DragPoint:

                    SizeGrip.Instance.Hide();

                    break;

                case PlainGeometryMode.DragGeometry:
                case PlainGeometryMode.MultiSelected:

                    HidePoints();
                    HideAngles();
                    SizeGrip.Instance.Hide();

                    break;

                case PlainGeometryMode.DragSizeGrip:

                    HidePoints();
                    HideAngles();
                    SizeGrip.Instance.OnlyShowBound();

                    break;

                case PlainGeometryMode.RotatePoint:

                    HidePoints();

                    SizeGrip.Instance.OnlyShowRotatePoint();

                    break;

                case PlainGeometryMode.RotateHandler:
                    HidePoints();
                    HideAngles();
                    SizeGrip.Instance.OnlyShowRotate();

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Copies Points into PlainPoints by index, so Points must have an entry for each
        /// PlainPoint; with no PlainPoints nothing happens, not even a redraw.
        /// </summary>
        private void UpdatePoints()
        {
            if (PlainPoints.Count > 0)
            {
                for (int i = 0; i < PlainPoints.Count; i++)
                {
                    PlainPoints[i].Point = Points[i];
                }
                foreach (var point in PlainPoints)
                {
                    point.AngleValue?.UpdateAngle();
                }
                RefreshGeometry();
            }
        }

        private void UpdateAngles()
        {
            foreach (var point in PlainPoints)
            {
                point.UpdateAngle();
            }
        }

        /// <summary>
        /// Recomputes Bound and, if its origin is not 0,0, shifts the vertices by that origin; the
        /// local rotate centre shifts with them only during ScaleTo.
        /// </summary>
        public void AdjustPoints()
        {
            UpdateBound();
            if (Bound.Left != 0 || Bound.Top != 0)
            {
                var offset = (Vector)Bound.Location;
                AdjustPoints(offset);
                if (_needOffsetLocalRotateCenter)
                {
                    LocalRotateCenter = LocalRotateCenter - offset;
                }
            }
        }

        /// <summary>
        /// Adds the point controls to the canvas before the first Bound is computed from Points.
        /// </summary>
        private void LoadGeometryData()
        {
            LoadPlainPoints();
            UpdateBound();
        }

        private void LoadPlainPoints()
        {
            foreach (var point in PlainPoints)
            {
                Canvas.Children.Add(point);
            }
        }
    }
}
