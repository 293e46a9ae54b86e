/*
 * Mouse and layering helpers for the solid's 3D parts. MoveAction handles hover: it tints a
 * BaseVisual3D whose DownFunc accepts it, and for a transparent brush it moves the visual to the
 * end of the visual collection, keeping its old index in TempIndex; the non-move call restores
 * both. UpAction commits a fill and records it as an Operation in the geometry's Steps, and its
 * overload also moves transparent fills last. The remaining methods convert points between a
 * visual's local and world space and toggle visibility.
 */
using RG.WPF.SolidGeometry.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;

namespace RG.WPF.SolidGeometry.Utils
{
    public static class Visual3DUtil
    {
        public static void UpdateVisible(this IEnumerable<Visual3D> collection, Visibility visibility)
        {
            foreach (var visual in collection)
            {
                // Only UIElement3D items carry Visibility; other visuals are left unchanged.
                if (visual is UIElement3D uIElement3D)
                {
                    uIElement3D.Visibility = visibility;
                }
            }
        }

        /// 鼠标移动动作
        public static bool MoveAction(object obj, Brush brush, bool move, IList<Visual3D> collection, out Brush newBrush)
        {
            if (obj is BaseVisual3D visual3D && visual3D.DownFunc?.Invoke(obj) == true)
            {
                // Hovering shows the brush at 0.9 opacity, or unchanged if it is transparent;
                // leaving restores DefaultFill.
                newBrush = move ? (BrushUtil.IsTransparent(brush) ? brush : brush.GetBrushInOpacity(0.9F)) : visual3D.DefaultFill;
                if (collection != null)
                {
                    if (move)
                    {
                        // The index is saved only on the first hover with a transparent brush.
                        // After that, MainBrush already equals newBrush, so this check blocks
                        // repeated moves.
                        if (BrushUtil.IsTransparent(brush) && visual3D.MainBrush != newBrush)
                        {
                            visual3D.TempIndex = collection.IndexOf(visual3D);
                            visual3D.AdjustVisualLocation(brush, collection);
                        }
                    }
                    else if (visual3D.TempIndex != -1)
                    {
                        // Leaving puts the visual back at its saved position, then -1 marks that
                        // nothing is pending.
                        visual3D.AdjustVisualLocation(collection, visual3D.TempIndex);
                        visual3D.TempIndex = -1;
                    }
                }
                visual3D.MainBrush = newBrush;
                return true;
            }
            newBrush = null;
            return false;
        }

        /// 鼠标左键单击动作
        public static bool UpAction(object obj, Brush brush, Action<Brush, Brush> onBrushChanged, bool isExpand, IBaseGeometry geometry)
        {
            if (obj is BaseVisual3D visual3D && visual3D.DownFunc?.Invoke(obj) == true)
            {
                var oldBrush = visual3D.DefaultFill;
                var newBrush = brush;
                var operationModel = new Operation()
                {
                    Type = OperationType.Fill,
                    Fill = new Recode<Brush>() { Name = visual3D.Name, Old = oldBrush, New = newBrush }
                };
                if (isExpand)
                {
                    // In the unfolded view the current unfold state is stored as both the old and
                    // the new info of the step.
                    operationModel.OldInfo = operationModel.NewInfo = geometry.GetViewPortUnfold();
                }
                // The callback runs before DefaultFill is replaced, so it receives the previous
                // fill and the new brush.
                onBrushChanged?.Invoke(visual3D.DefaultFill, brush);
                geometry.Steps.Add(operationModel);
                visual3D.DefaultFill = visual3D.MainBrush = brush;
                return true;
            }
            return false;
        }

        public static bool UpAction(object obj,
            Brush brush,
            Action<Brush, Brush> onBrushChanged,
            bool isExpand,
            IBaseGeometry geometry,
            System.Collections.ObjectModel.ObservableCollection<Visual3D> collection)
        {
            // After a successful fill, TempIndex is cleared so a later mouse-leave does not
            // restore the hover position. A transparent fill also moves the visual to the end of
            // the collection.
            if (UpAction(obj, brush, onBrushChanged, isExpand, geometry))
            {
                (obj as BaseVisual3D).TempIndex = -1;
                (obj as Visual3D).AdjustVisualLocation(brush, collection);
                return true;
            }
            return false;
        }

        /// 从Local的值转化到World的值
        /// <param name="visual3D">3维模型</param>
        /// <param name="point">需要换算的值</param>
        public static Point3D ToWorld(this Visual3D visual3D, Point3D point)
        {
            // The matrix is whatever HelixToolkit's Visual3DHelper.GetTransform returns for the
            // visual, applied unchanged.
            var local = new MatrixTransform3D(Visual3DHelper.GetTransform(visual3D));
            return local.Transform(point);
        }

        /// 从Local的值转化到World的值
        /// <param name="visual3D">3维模型</param>
        /// <param name="vector">需要换算的值</param>
        public static Vector3D ToWorld(this Visual3D visual3D, Vector3D vector)
        {
            // Transforming a Vector3D applies rotation and scale but not the matrix's translation.
            var local = new MatrixTransform3D(Visual3DHelper.GetTransform(visual3D));
            return local.Transform(vector);
        }

        /// 从世界值转化到local的值
        /// <param name="visual3D">3维模型</param>
        /// <param name="worldPoint">需要换算的值</param>
        public static Point3D ToLocal(this Visual3D visual3D, Point3D worldPoint)
        {
            var matrix = Visual3DHelper.GetTransform(visual3D);
            // Matrix3D.Invert throws InvalidOperationException when the transform is singular, for
            // example with a zero scale.
            matrix.Invert();
            var matrixTransform3D = new MatrixTransform3D(matrix);
            return matrixTransform3D.Transform(worldPoint);
        }

        /// 调整组件在ModelVisuals3D的里的位置
        public static void AdjustVisualLocation(this Visual3D visual, Brush brush, IList<Visual3D> collection)
        {
            if (visual == null || collection == null) { return; }
            if (BrushUtil.IsTransparent(brush))
            {
                visual.AdjustVisualLocation(collection);
            }
        }

        /// 调整组件在ModelVisuals3D的里的位置
        public static void AdjustVisualLocation(this Visual3D visual, IList<Visual3D> collection, int index = -1)
        {
            if (visual == null || collection == null) { return; }
            // Removal comes first, so index is checked against the shorter list. With five items,
            // index 4 equals the new count of four and the visual is appended, just as with any
            // negative index.
            collection.Remove(visual);
            if (index < 0 || index >= collection.Count)
            {
                collection.Add(visual);
            }
            else
            {
                collection.Insert(index, visual);
            }
        }
    }
}
