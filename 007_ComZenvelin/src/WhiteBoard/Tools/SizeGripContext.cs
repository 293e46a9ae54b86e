using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using RG.WPF.PlainGeometry.Controls;
using Polygon = System.Windows.Shapes.Polygon;

namespace Com.Zenvelin.WhiteBoard.Tools
{
    /// <summary>
    /// 选中框: 平面几何卡片用共用的 SizeGrip 框 (由卡片自己设置); 其它图元由这里在 ToolCanvas 上画选中框和操作点
    /// (ControlIdentifier: 0 旋转, 1-9 缩放, 5 为拖动图元本身), 拖动时改图元, 松开时记一次 update (撤销与同步)
    /// </summary>
    public class SizeGripContext
    {
        private const double GripSize = 16;
        private const double RotateDistance = 30;
        private const double MinSize = 10;

        private WhiteBoardCanvas ownerCanvas;
        private readonly Polygon frame = new Polygon { Stroke = Brushes.DodgerBlue, StrokeThickness = 1, StrokeDashArray = new DoubleCollection { 4, 2 }, IsHitTestVisible = false };
        private readonly Dictionary<ControlIdentifier, Grip> grips = new Dictionary<ControlIdentifier, Grip>();

        private IAtom target;
        private int dragIndex = -1;
        private bool moved;
        private Point lastPoint;
        private Point startLocal;
        private Point startPoint;
        private Point startCenter;
        private Rect startBound;
        private double startRotate;

        public WhiteBoardCanvas OwnerCanvas
        {
            get { return ownerCanvas; }
            set
            {
                if (ownerCanvas == value)
                {
                    return;
                }
                if (ownerCanvas != null)
                {
                    ClearSizeGrip();
                    ownerCanvas.RemoveHandler(UIElement.MouseMoveEvent, new MouseEventHandler(Canvas_MouseMove));
                    ownerCanvas.RemoveHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(Canvas_MouseUp));
                    ownerCanvas.LostMouseCapture -= Canvas_LostMouseCapture;
                    ownerCanvas.PropertyChanged -= Canvas_PropertyChanged;
                }
                ownerCanvas = value;
                if (ownerCanvas != null)
                {
                    // 图元和工具也会处理这些事件, 拖动图元本身时仍要收到
                    ownerCanvas.AddHandler(UIElement.MouseMoveEvent, new MouseEventHandler(Canvas_MouseMove), true);
                    ownerCanvas.AddHandler(UIElement.MouseUpEvent, new MouseButtonEventHandler(Canvas_MouseUp), true);
                    ownerCanvas.LostMouseCapture += Canvas_LostMouseCapture;
                    ownerCanvas.PropertyChanged += Canvas_PropertyChanged;
                }
            }
        }

        public SizeGripContext()
        {
            foreach (ControlIdentifier id in Enum.GetValues(typeof(ControlIdentifier)))
            {
                if (id != ControlIdentifier.Center)
                {
                    grips[id] = new Grip(this, id);
                }
            }
        }

        /// <summary>
        /// 收起选中框 (平面几何的共用框和这里的操作点)
        /// </summary>
        public void ClearSizeGrip()
        {
            SizeGrip.Instance.Target = null;
            target = null;
            frame.Visibility = Visibility.Collapsed;
            foreach (var grip in grips.Values)
            {
                grip.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 选中变化后刷新选中框; captureMouse 且按着时, 接下来的拖动移动选中的图元
        /// </summary>
        public void OnSelectionChanged(bool captureMouse)
        {
            if (dragIndex >= 0)
            {
                UpdateLayout();
                return;
            }
            ClearSizeGrip();
            var atom = OwnerCanvas?.SelectAtom;
            if (atom == null)
            {
                return;
            }
            atom.IsSelected = true;
            atom.InvalidateVisual();
            target = atom;
            UpdateLayout();
            // 只有选择工具按下图元时才拖动它 (文字编辑时的拖动是选文字)
            bool pressed = Mouse.LeftButton == MouseButtonState.Pressed || (Stylus.CurrentStylusDevice != null && !Stylus.CurrentStylusDevice.InAir);
            if (captureMouse && pressed && OwnerCanvas.ToolManager?.ActiveTool is PointerTool)
            {
                OwnerCanvas.CaptureMouse();
                BeginDrag((int)ControlIdentifier.Center, Mouse.GetPosition(OwnerCanvas));
            }
        }

        #region 选中框

        private bool IsMulti => target is MultiAtoms;

        /// <summary>
        /// 图元框 (页坐标, 未旋转) 到画布坐标: 绕中心旋转, 再按页的缩放平移; 多选框本身已是画布坐标
        /// </summary>
        private Matrix LocalToCanvas
        {
            get
            {
                var m = Matrix.Identity;
                if (!IsMulti)
                {
                    var center = target.Bound.Center();
                    m.RotateAt(target.Rotate, center.X, center.Y);
                    m.Append(PageMatrix);
                }
                return m;
            }
        }

        private Matrix PageMatrix => OwnerCanvas?.CurPage?.PagePara?.Matrix ?? Matrix.Identity;

        /// <summary>
        /// 等比的图元只有右下角一个缩放点, 可自由调大小的有八个; 笔迹的旋转要写进点里, 只移动和缩放
        /// </summary>
        private bool ShowGrip(ControlIdentifier id)
        {
            if (IsMulti)
            {
                return false;
            }
            if (id == ControlIdentifier.Rotate)
            {
                return target.CanRotate && !(target.Shape is LineShape);
            }
            if (target.KeepScale)
            {
                return id == ControlIdentifier.RightBottom;
            }
            return target.Resizable;
        }

        private void UpdateLayout()
        {
            if (target == null || OwnerCanvas == null)
            {
                return;
            }
            var tool = OwnerCanvas.ToolCanvas;
            if (frame.Parent == null)
            {
                tool.Children.Add(frame);
            }
            var bound = target.Bound;
            if (bound.IsEmpty)
            {
                return;
            }
            var m = LocalToCanvas;
            frame.Points = new PointCollection
            {
                m.Transform(bound.TopLeft), m.Transform(bound.TopRight), m.Transform(bound.BottomRight), m.Transform(bound.BottomLeft)
            };
            frame.Visibility = Visibility.Visible;
            var up = m.Transform(new Vector(0, -1));
            if (up.Length > 0)
            {
                up.Normalize();
            }
            foreach (var pair in grips)
            {
                var grip = pair.Value;
                if (grip.Parent == null)
                {
                    tool.Children.Add(grip);
                }
                if (!ShowGrip(pair.Key))
                {
                    grip.Visibility = Visibility.Collapsed;
                    continue;
                }
                Point at;
                if (pair.Key == ControlIdentifier.Rotate)
                {
                    at = m.Transform(new Point(bound.Left + bound.Width / 2, bound.Top)) + up * RotateDistance;
                }
                else
                {
                    int i = (int)pair.Key - 1;
                    at = m.Transform(new Point(bound.Left + bound.Width * (i % 3) / 2, bound.Top + bound.Height * (i / 3) / 2));
                }
                grip.Location = new Point(at.X - GripSize / 2, at.Y - GripSize / 2);
                grip.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region 拖动

        private void BeginDrag(int index, Point point)
        {
            if (target == null)
            {
                return;
            }
            dragIndex = index;
            moved = false;
            lastPoint = point;
            startBound = target.Bound;
            startRotate = target.Rotate;
            var inverse = LocalToCanvas;
            inverse.Invert();
            startLocal = inverse.Transform(point);
            startPoint = point;
            startCenter = LocalToCanvas.Transform(startBound.Center());
            // 操作前的状态 (多选时为 AtomCollection), 松开时作为撤销记录的操作前状态
            OwnerCanvas.UpdateCurAtomClone(target);
        }

        private void DragTo(Point point)
        {
            if (target == null || dragIndex < 0 || point == lastPoint)
            {
                return;
            }
            if (dragIndex == (int)ControlIdentifier.Center)
            {
                var inverse = PageMatrix;
                inverse.Invert();
                var offset = inverse.Transform(point - lastPoint);
                foreach (var atom in IsMulti ? (target as MultiAtoms).MultiAtom : new List<IAtom> { target })
                {
                    atom.MoveTo(new Rect(atom.Location + offset, atom.Bound.Size), (int)ControlIdentifier.Center);
                    Refresh(atom);
                }
            }
            else if (dragIndex == (int)ControlIdentifier.Rotate)
            {
                target.Rotate = startRotate + Vector.AngleBetween(startPoint - startCenter, point - startCenter);
                OwnerCanvas.RotateAtomUnionAtoms(target);
                Refresh(target);
            }
            else
            {
                target.MoveTo(ResizedBound(point), dragIndex);
                Refresh(target);
            }
            lastPoint = point;
            moved = true;
            UpdateLayout();
        }

        /// <summary>
        /// 在图元自己的 (未旋转) 坐标里, 把拖动的边或角移到指针处, 对边不动; 等比时按宽度的比例
        /// </summary>
        private Rect ResizedBound(Point point)
        {
            var m = Matrix.Identity;
            m.RotateAt(startRotate, startBound.Center().X, startBound.Center().Y);
            m.Append(PageMatrix);
            m.Invert();
            var delta = m.Transform(point) - startLocal;
            int i = dragIndex - 1;
            double left = startBound.Left, top = startBound.Top, right = startBound.Right, bottom = startBound.Bottom;
            if (i % 3 == 0) left = Math.Min(left + delta.X, right - MinSize);
            if (i % 3 == 2) right = Math.Max(right + delta.X, left + MinSize);
            if (i / 3 == 0) top = Math.Min(top + delta.Y, bottom - MinSize);
            if (i / 3 == 2) bottom = Math.Max(bottom + delta.Y, top + MinSize);
            if (target.KeepScale && startBound.Width > 0)
            {
                bottom = top + (right - left) * startBound.Height / startBound.Width;
            }
            return new Rect(new Point(left, top), new Point(right, bottom));
        }

        private void Refresh(IAtom atom)
        {
            // 旋转矩阵按旋转中心缓存, 图元移动或旋转后重新计算 (同 RotateAtom)
            if (atom.Rotate != 0 || dragIndex == (int)ControlIdentifier.Rotate)
            {
                atom.ScaleMatrix = Matrix.Identity;
            }
            atom.Dirty = true;
            atom.InvalidateVisual();
        }

        private void EndDrag()
        {
            if (dragIndex < 0)
            {
                return;
            }
            dragIndex = -1;
            if (!moved || target == null)
            {
                return;
            }
            moved = false;
            foreach (var atom in IsMulti ? (target as MultiAtoms).MultiAtom : new List<IAtom> { target })
            {
                atom.RefleshOpera();
            }
            OwnerCanvas.OperaAtomOrAtoms(target, ActionType.update);
            OwnerCanvas.UpdateCanvas();
            UpdateLayout();
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragIndex != (int)ControlIdentifier.Center)
            {
                return;
            }
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                EndDrag();
                return;
            }
            DragTo(e.GetPosition(OwnerCanvas));
        }

        private void Canvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (dragIndex == (int)ControlIdentifier.Center)
            {
                EndDrag();
            }
        }

        private void Canvas_LostMouseCapture(object sender, MouseEventArgs e)
        {
            // 子元素 (如操作点) 失去捕获也会冒泡到画布, 只管画布自己的
            if (e.OriginalSource == sender)
            {
                Canvas_MouseUp(sender, null);
            }
        }

        /// <summary>
        /// 选中的图元换了 (SelectAtom 赋值时通知 MenuType) 而没有刷新选中框时, 收起旧的操作点
        /// </summary>
        private void Canvas_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MenuType" && target != null && dragIndex < 0 && OwnerCanvas.SelectAtom != target)
            {
                ClearSizeGrip();
            }
        }

        #endregion

        /// <summary>
        /// 一个操作点: 画布在笔按下 BaseSizeGripControl 时把操作交给它
        /// </summary>
        private class Grip : BaseSizeGripControl
        {
            private readonly SizeGripContext context;
            private readonly ControlIdentifier id;

            public Grip(SizeGripContext context, ControlIdentifier id)
            {
                this.context = context;
                this.id = id;
                Width = GripSize;
                Height = GripSize;
                Visibility = Visibility.Collapsed;
                switch (id)
                {
                    case ControlIdentifier.Rotate:
                        Cursor = Cursors.Hand;
                        break;
                    case ControlIdentifier.Top:
                    case ControlIdentifier.Bottom:
                        Cursor = Cursors.SizeNS;
                        break;
                    case ControlIdentifier.Left:
                    case ControlIdentifier.Right:
                        Cursor = Cursors.SizeWE;
                        break;
                    case ControlIdentifier.RightTop:
                    case ControlIdentifier.LeftBottom:
                        Cursor = Cursors.SizeNESW;
                        break;
                    default:
                        Cursor = Cursors.SizeNWSE;
                        break;
                }
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                drawingContext.DrawEllipse(Brushes.White, new Pen(Brushes.DodgerBlue, 2), new Point(GripSize / 2, GripSize / 2), GripSize / 2 - 1, GripSize / 2 - 1);
            }

            protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
            {
                e.Handled = true;
                if (CaptureMouse())
                {
                    context.BeginDrag((int)id, e.GetPosition(context.OwnerCanvas));
                }
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                if (IsMouseCaptured)
                {
                    e.Handled = true;
                    context.DragTo(e.GetPosition(context.OwnerCanvas));
                }
            }

            protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
            {
                if (IsMouseCaptured)
                {
                    ReleaseMouseCapture();
                }
            }

            protected override void OnLostMouseCapture(MouseEventArgs e)
            {
                base.OnLostMouseCapture(e);
                context.EndDrag();
            }
        }
    }
}
