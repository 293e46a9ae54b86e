/*
 * Represents a pen stroke as a list of stylus points, and moves, scales and rotates it by
 * rewriting those points. MoveTo(Rect) is the entry point for edits. It chooses between a pure
 * translation and a scale-plus-rotation through Scale, which feeds TransPoints. LineMatrix
 * collects the same transforms so that OnRender can apply them while Moving is set. RefleshOpera
 * ends an edit by clearing LineMatrix, Moving and the cached geometries, then reads position and
 * size from the rebuilt Geometry. Angle state lives in CurrentAngle and BaseAngle, which
 * RefleshOpera and MoveTo reset together, with 999 as BaseAngle's reset value.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 笔迹图形
    /// </summary>
    public class LineShape : Shape
    {
        /// <summary>
        /// Set by MoveTo(Rect) after a plain translation, and consumed by the IsMove getter.
        /// </summary>
        private bool _isMove = false;
        public virtual StylusPointCollection StylusPoints { get; set; }
        public virtual List<EraserShape> Erasers { get; set; }
        public virtual List<Point> Points { get; set; }
        /// <summary>
        /// Reading this is one-shot: a true result clears the flag, so a second read returns false
        /// until the next translation.
        /// </summary>
        public bool IsMove
        {
            get
            {
                if (_isMove)
                {
                    _isMove = false;
                    return true;
                }
                return false;
            }
            private set
            {
                _isMove = value;
            }
        }

        /// <summary>
        /// 上次改变的角度
        /// </summary>
        public double CurrentAngle { get; set; }

        /// <summary>
        /// Only ever reset to 0 here, by Scale.
        /// </summary>
        public double AngleChanged { get; set; }

        public LineShape() { }

        /// <summary>
        /// Resizing keeps the aspect ratio: MoveTo(Rect) derives a single factor from the width and
        /// uses it for both axes.
        /// </summary>
        public override bool KeepScale => true;
        public override bool Resizable => false;
        public override MenuType MenuType => MenuType.CanEditColor |
            MenuType.CanEditSize |
            MenuType.CanDelete |
            MenuType.CanCopy |
            MenuType.CanCut;

        /// <summary>
        /// 清理执行操作void
        /// </summary>
        public Action DisposedAction { get; set; }

        /// <summary>
        /// Outermost transform pushed in OnRender; set by AddMatrix when isAdd is false.
        /// </summary>
        public Matrix CurMatrix { get; set; }

        private Geometry clickGeometry;
        /// <summary>
        /// Built lazily: a null value, for example after RefleshOpera clears it, makes the next
        /// read call UpdateClickGeometry.
        /// </summary>
        public Geometry ClickGeometry
        {
            get
            {
                if (clickGeometry == null)
                {
                    UpdateClickGeometry();
                }
                return clickGeometry;
            }
            set
            {
                clickGeometry = value;
            }
        }
        private List<Geometry> clickGeometryList;
        /// <summary>
        /// Same lazy pattern, but UpdateClickGeometry is empty in this class, so the list is only
        /// filled by a derived type or through the setter. Both HasMultisSelect overloads iterate
        /// it.
        /// </summary>
        public List<Geometry> ClickGeometryList
        {
            get
            {
                if (clickGeometryList == null)
                {
                    UpdateClickGeometry();
                }
                return clickGeometryList;
            }
            set
            {
                clickGeometryList = value;
            }
        }

        public override double Width
        {
            // Width and Height in the base class start at -1. Until a size is stored, these fall
            // back to the geometry bounds, provided the geometry field is already built.
            get => (base.Width <= 0 && geometry != null) ? Bound.Width : base.Width;
            set => base.Width = value;
        }

        public override double Height
        {
            get => (base.Height <= 0 && geometry != null) ? Bound.Height : base.Height;
            set => base.Height = value;
        }

        public bool Moving { get; set; }

        /// <summary>
        /// 999 is the reset value. MoveTo(Rect) subtracts it from Rotate, and Scale maps the
        /// resulting -999 degree to 0. Example: Rotate 0, BaseAngle 999 and CurrentAngle 0 give
        /// angle -999 and degree -999, so no rotation is applied.
        /// </summary>
        public double BaseAngle { get; set; } = 999;

        /// <summary>
        /// Collects every translation and scale appended while the stroke is edited. It is pushed
        /// in OnRender only while Moving is true, and reset to identity by RefleshOpera and Clone.
        /// </summary>
        public Matrix LineMatrix = Matrix.Identity;

        public virtual void MoveTo(double offsetX, double offsetY)
        {
            // A zero offset leaves both the points and LineMatrix untouched.
            if (offsetX == 0 && offsetY == 0)
            {
                return;
            }
            if (StylusPoints == null)
            {
                return;
            }
            var transform = Matrix.Identity;
            // The same offset is recorded in LineMatrix so the rendered transform stays in step
            // with the shifted points.
            transform.Translate(offsetX, offsetY);
            LineMatrix.Append(transform);
            var stylusPointCollection = new StylusPointCollection();
            // A new collection is built and each point keeps its pressure. Points is not changed,
            // so TransPoints, which starts from Points, does not see this offset.
            foreach (var stylusPoint in StylusPoints)
            {
                var point = new StylusPoint(stylusPoint.X + offsetX, stylusPoint.Y + offsetY, stylusPoint.PressureFactor);
                stylusPointCollection.Add(point);
            }

            StylusPoints = stylusPointCollection;
            return;
        }

        public override void RefleshOpera()
        {
            try
            {
                // Drops all editing state so the stroke is treated as freshly placed.
                LineMatrix = Matrix.Identity;
                ClickGeometry = null;
                Moving = false;
                Geometry = null;
                Dirty = true;
                // Geometry was just set to null and Moving is false, so UpdateGeometry here
                // returns early. The Geometry read below is what rebuilds the geometry, through
                // the virtual UpdateGeometry.
                UpdateGeometry();
                if (string.IsNullOrEmpty(ParentId))
                {
                    CurrentAngle = 0;
                    BaseAngle = 999;
                }
                else
                {
                    // A stroke attached to a rotated parent takes the parent's rotation as its
                    // current angle, with a base of 0. Otherwise the angle state returns to its
                    // reset values.
                    var iAtom = this.Owner.CurPage.Atoms.Where(a => a.Id == ParentId).FirstOrDefault();
                    if (iAtom != null && iAtom.Rotate != 0)
                    {
                        CurrentAngle = iAtom.Rotate;
                        BaseAngle = 0;
                    }
                    else
                    {
                        CurrentAngle = 0;
                        BaseAngle = 999;
                    }
                }

                // The shape's own rotation and ScaleMatrix are cleared, and its box is taken from
                // the new geometry bounds.
                Rotate = 0d;

                Location = Geometry.Bounds.Location;
                Width = Geometry.Bounds.Width;
                Height = Geometry.Bounds.Height;
                ScaleMatrix = Matrix.Identity;
            }
            catch (Exception e)
            {
                // Failures are logged and not rethrown.
                LogUtil.Log.Error($"LineShape RefleshOpera: {e}");
            }
        }

        public override void MoveTo(Rect newRect, int index = 0)
        {
            // Only on the first MoveTo of an edit (Moving false): if the angle state is not at its
            // reset values and the parent is rotated, the state is reset. Once Moving is true,
            // later calls keep the angle state gathered during this edit.
            if (!string.IsNullOrEmpty(ParentId))
            {
                if (!Moving) // 若是重新编辑之前移动过的，那么之前的角度信息不要还原
                {
                    if (CurrentAngle != 0 || BaseAngle != 999)
                    {
                        var iAtom = this.Owner.CurPage.Atoms.Where(a => a.Id == ParentId).FirstOrDefault();
                        if (iAtom != null && iAtom.Rotate != 0)
                        {
                            CurrentAngle = 0;
                            BaseAngle = 999;
                        }
                    }
                }
            }
            // Set before any geometry work, so UpdateGeometry stops rewriting Location from the
            // bounds while the edit runs.
            Moving = true;
            // The translation is measured from the old Location, and the old Location is also the
            // scale center.
            Vector vector = newRect.Location - Location;

            var pivot = newRect.Center();
            Point originRotateCenter = Location;

            // Guards the division below: an unset width is replaced by the target width, which
            // gives a factor of 1.
            if (Width <= 0)
            {
                Width = newRect.Size.Width;
            }
            // One factor for both axes, taken from the width. Example: Width 100 and a new width
            // of 150 give 1.5.
            double scaleX = newRect.Size.Width / Width;
            Location = newRect.Location;
            // Setting Location does not clear a LineShape's geometry, so Bound here is still the
            // pre-move box. Differences of 0.1 or less count as the same size, and the factor is
            // then forced to 1.
            bool notSameSizeWidth = Math.Abs(newRect.Size.Width - Bound.Size.Width) > 0.1;
            bool notSameSizeHeight = Math.Abs(newRect.Size.Height - Bound.Size.Height) > 0.1;

            if ((notSameSizeWidth || notSameSizeHeight) && newRect.Height != 0 && newRect.Width != 0)
            {
                Width = Math.Round(newRect.Width, 3);
                Height = Math.Round(newRect.Height, 3);
            }
            else
            {
                scaleX = 1;
            }

            // Example: Rotate 30 with BaseAngle 0 gives 30; Scale then rotates by 30 minus
            // CurrentAngle.
            var angle = Math.Round((Rotate - BaseAngle), 5);

            switch (index)
            {
                // Resize from the bottom-right and Move go through Scale, which also translates
                // and rotates. Every other index only shifts the points and raises the one-shot
                // IsMove flag.
                case ShapeChangedType.ResizeBottomRight:
                case ShapeChangedType.Move:
                    Scale(scaleX, scaleX, originRotateCenter, pivot, vector, angle);
                    break;
                default:
                    MoveTo(vector.X, vector.Y);
                    _isMove = true;
                    break;
            }

            // Moving is now true, so UpdateGeometry returns at once and Location keeps the value
            // set above.
            Dirty = true;
            UpdateGeometry();
        }

        public virtual void Scale(double scaleX, double scaleY, Point scaleCenter, Point rotateCenter, Vector vector = new Vector(), double angle = 0, bool canRoate = true)
        {
            // Only the change since the last call is applied, because CurrentAngle is set to angle
            // afterwards. Example: CurrentAngle 10 and angle 25 give a 15 degree rotation.
            var degree = Math.Round(angle - CurrentAngle, 5);
            if (degree == -999)
            {
                degree = 0;
            }
            // Order matters: scale about scaleCenter, then translate by vector, then rotate about
            // rotateCenter.
            var matrix = Matrix.Identity;
            matrix.ScaleAt(scaleX, scaleY, scaleCenter.X, scaleCenter.Y);
            matrix.Translate(vector.X, vector.Y);
            if (Math.Abs(degree) > 0 && canRoate)
            {
                matrix.RotateAt(degree, rotateCenter.X, rotateCenter.Y);
            }

            // Kept in LineMatrix so OnRender's transform matches the rewritten points.
            LineMatrix.Append(matrix);

            CurrentAngle = angle;

            // The absolute factor is passed, so a negative (mirrored) scale still multiplies the
            // line width by a positive amount.
            TransPoints(Math.Abs(scaleX), matrix);
            AngleChanged = 0;
        }

        public virtual void AddAngleScall(double scaleX, double scaleY, Point scaleCenter, Point rotateCenter, Vector vector = new Vector(), double angle = 0, bool canRoate = true)
        {
            // Adding CurrentAngle makes Scale's degree equal to the angle passed in, so this
            // rotates by a relative amount. Example: CurrentAngle 40 and angle 10 give angle 50
            // and degree 10.
            Scale(scaleX, scaleY, scaleCenter, rotateCenter, vector, angle + CurrentAngle, canRoate);
        }

        public virtual void TranslatePoints(Matrix matrix, double scaleX)
        {
            TransPoints(scaleX, matrix);
        }

        /// <summary>
        /// Rebuilds StylusPoints by sending every entry of Points through matrix. Each transformed
        /// point is paired with the pressure of the stylus point at the same index. Points itself
        /// is left unchanged.
        /// </summary>
        private void TransPoints(double scaleX, Matrix matrix)
        {
            var stylusPointCollection = new StylusPointCollection();
            int i = 0;
            // The stored line width is multiplied on each call, so repeated scales compound.
            // Example: width 4 scaled by 1.5 twice becomes 9.
            var width = AtomAttr.Line.Width * scaleX;
            AtomAttr.Line.Width = width;
            foreach (var point in Points)
            {
                try
                {
                    Point point1 = matrix.Transform(point);
                    var stylusPoint = new StylusPoint(point1.X, point1.Y, StylusPoints[i].PressureFactor);
                    // i only advances after a successful point. If a point fails, for instance
                    // because StylusPoints has fewer entries than Points, the error is logged and
                    // that point is dropped.
                    i++;
                    stylusPointCollection.Add(stylusPoint);
                }
                catch (Exception e)
                {
                    LogUtil.Log.Error(e);
                }
            }

            StylusPoints = stylusPointCollection;
        }

        public virtual void AddMatrix(Matrix matrix, bool isAdd = false)
        {
            // With isAdd, the matrix is applied to the points. The line-width factor is the width
            // of the transformed bounds of a unit square; a uniform scale of 2 gives a factor of
            // 2.
            if (isAdd)
            {
                var rect = new Rect(new Size(1, 1));
                rect = new MatrixTransform(matrix).TransformBounds(rect);
                TransPoints(rect.Width, matrix);
                return;
            }
            // Otherwise the matrix is only stored, and applied at render time as the outermost
            // transform.
            CurMatrix = matrix;
        }

        public override void OnRender(DrawingContext drawingContext)
        {
            // Dirty is cleared before drawing, so later calls draw nothing until something sets
            // Dirty again.
            if (!Dirty)
            {
                return;
            }
            Dirty = false;
            var attrs = AtomAttr.Clone();

            if (ParentDrawingAttr != null)
            {
                attrs = AtomAttribute.OverrideAttribute(ParentDrawingAttr, attrs);
            }
            var pen = attrs.GetPen();
            var transform = attrs.GetTransform();
            // A zero thickness is replaced by 5 and written back to AtomAttr, so the change
            // persists.
            if (pen.Thickness == 0)
            {
                pen.Thickness = 5;
                AtomAttr.Line.Width = 5;
            }
            // Up to four transforms are pushed here. The Pop calls below must match, including the
            // second Moving check, so Moving must not change in between.
            drawingContext.PushTransform(new MatrixTransform(CurMatrix));
            drawingContext.PushTransform(PageTransform);
            drawingContext.PushTransform(transform);
            if (Moving)
            {
                MatrixTransform matrixTransform = new MatrixTransform(LineMatrix);
                drawingContext.PushTransform(matrixTransform);
            }
            // A fixed highlight brush, with a separate brush for HighLightPenWritingShape.
            Brush brush = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#FFC933")));
            if (this is HighLightPenWritingShape)
            {
                brush = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#60FFC933")));
            }
            // The highlight is drawn first so the stroke lies on top of it.
            if (IsHighlight)
            {
                drawingContext.DrawGeometry(brush, null, ClickGeometry);
            }
            // The geometry is filled with the pen's brush and drawn with no pen, so the stroke's
            // visible shape comes entirely from Geometry's fill.
            drawingContext.DrawGeometry(pen.Brush, null, Geometry);
            drawingContext.Pop();
            drawingContext.Pop();
            drawingContext.Pop();
            if (Moving)
            {
                drawingContext.Pop();
            }
        }

        public override void Dispose()
        {
            // The callback runs before the base Dispose and before the collections are cleared, so
            // it can still read the stroke data.
            if (DisposedAction != null)
            {
                DisposedAction();
            }

            // Base Dispose removes union atoms. The clearing that follows is guarded, so an error
            // there is only logged.
            base.Dispose();
            try
            {
                StylusPoints?.Clear();
                Erasers?.Clear();
                Points?.Clear();
                Geometry = null;
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("LineShape Dispose", ex);
            }
        }

        public override bool HasMultisSelect(Rect rect)
        {
            // Selection hits when any split piece in ClickGeometryList touches the rectangle, not
            // when the whole stroke's bounds does.
            var selectGeometry = new RectangleGeometry(rect);

            var has = false;
            // 遍历所有拆分后的小 geometry
            foreach (Geometry geometry1 in ClickGeometryList)
            {
                if (selectGeometry.FillContainsWithDetail(geometry1) != IntersectionDetail.Empty)
                {
                    has = true;
                    break;
                }
            }

            return has;
        }

        public override bool HasMultisSelect(Geometry geometry, bool isFill = false)
        {
            var has = false;
            // With isFill, each piece is tested against the area of the given geometry. Otherwise
            // each piece is tested against that geometry's stroke with a default Pen, at relative
            // tolerance 100.
            if (isFill)
            {
                foreach (var geometry1 in ClickGeometryList)
                {
                    if (geometry.FillContainsWithDetail(geometry1) != IntersectionDetail.Empty)
                    {
                        has = true;
                        break;
                    }
                }
            }
            else
            {
                foreach (var geometry1 in ClickGeometryList)
                {
                    if (geometry.StrokeContainsWithDetail(new Pen(), geometry1, 100, ToleranceType.Relative) != IntersectionDetail.Empty)
                    {
                        has = true;
                        break;
                    }
                }
            }


            return has;
        }

        /// <summary>
        /// 更新Geometry
        /// </summary>
        public override void UpdateGeometry()
        {
            // While Moving, Location is frozen so the edit's reference point does not drift as the
            // points change.
            if (Moving)
                return;
            if (geometry == null) return;
            // Writes the field directly, skipping the Location setter.
            location = Geometry.Bounds.Location;
        }

        public virtual void UpdateClickGeometry() { }

        public override Shape Clone()
        {
            // TryParse maps Name to its registered type, so a derived stroke type clones as that
            // same type.
            var shape = Shape.TryParse(Name);
            shape.AtomAttr = AtomAttr.Clone();
            shape.Height = Height;
            // This resets the source stroke's LineMatrix, not the clone's.
            this.LineMatrix = Matrix.Identity;
            shape.Width = Width;
            shape.Rotate = Rotate;
            shape.Location = Location;
            shape.LineColor = LineColor;
            shape.LineSize = LineSize;
            shape.ParentId = ParentId;
            var line = shape as LineShape;
            // Unlike Shape.Clone, Owner, PagePara and UnionAtoms are not copied here. BaseAngle is
            // not copied either, so the clone starts at 999.
            if (line != null)
            {
                line.Points = Points.Clone();
                line.StylusPoints = StylusPoints.Clone();
                line.CurrentAngle = this.CurrentAngle;
            }
            return shape;
        }

    }
}
