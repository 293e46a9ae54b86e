/*
 * Helpers for HelixToolkit viewports. One group projects 3D points into 2D viewport coordinates
 * and grows a four-slot bounds array, ordered min X, max X, min Y, max Y, in which NaN marks a
 * slot that is still unset. Another binds each inner Viewport3D's size to its HelixViewport3D so
 * both can be resized together. The camera helpers act only when the viewport has an orthographic
 * camera.
 */
using HelixToolkit.Wpf;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Media3D;
using System.Windows;

namespace RG.WPF.SolidGeometry.Utils
{
    public static class Viewport3DUtil
    {
        /// 更新元素的范围
        public static void UpdateRectSize(Viewport3D viewport, double[] range, Rect3D rect)
        {
            // All eight corners of the box are projected, since the screen-space extent of a box
            // is reached at its corners.
            var points = new List<Point3D>()
            { new Point3D(rect.X, rect.Y, rect.Z)};
            points.Add(new Point3D(rect.X + rect.Size.X, rect.Y, rect.Z));
            points.Add(new Point3D(rect.X, rect.Y + rect.Size.Y, rect.Z));
            points.Add(new Point3D(rect.X, rect.Y, rect.Z + rect.Size.Z));
            points.Add(new Point3D(rect.X + rect.Size.X, rect.Y + rect.SizeY, rect.Z));
            points.Add(new Point3D(rect.X + rect.Size.X, rect.Y, rect.Z + rect.Size.Z));
            points.Add(new Point3D(rect.X, rect.Y + rect.Size.Y, rect.Z + rect.Size.Z));
            points.Add(new Point3D(rect.X + rect.Size.X, rect.Y + rect.Size.Y, rect.Z + rect.Size.Z));
            UpdateRangeWithPoints(viewport, range, points);
        }

        /// 通过点的位置更新range的最大最小边界
        public static void UpdateRangeWithPoints(Viewport3D viewport, double[] range, IEnumerable<Point3D> points)
        {
            foreach (var item in points)
            {
                CompareLocationRange(viewport, range, item);
            }
        }

        /// 确定边界范围大小
        public static void CompareLocationRange(Viewport3D viewport, double[] range, Point3D point)
        {
            // Each point can only widen the bounds. For example, range {NaN,NaN,NaN,NaN} with a
            // point projecting to (40, 25) becomes {40, 40, 25, 25}, and a second point at (10,
            // 60) then gives {10, 40, 25, 60}.
            var p2 = Viewport3DHelper.Point3DtoPoint2D(viewport, point);
            if (double.IsNaN(range[1]) || p2.X > range[1])
            {
                range[1] = p2.X;
            }
            if (double.IsNaN(range[0]) || p2.X < range[0])
            {
                range[0] = p2.X;
            }

            if (double.IsNaN(range[3]) || p2.Y > range[3])
            {
                range[3] = p2.Y;
            }
            if (double.IsNaN(range[2]) || p2.Y < range[2])
            {
                range[2] = p2.Y;
            }
        }

        /// 三个视图视图绑定
        public static void ViewportBinding(params HelixViewport3D[] helixs)
        {
            if (helixs == null) { return; }
            foreach (var helix in helixs)
            {
                // After these bindings, setting the HelixViewport3D's Width or Height, as
                // RefreshViewportSize does, also resizes its inner Viewport3D.
                helix.Viewport.SetBinding(Viewport3D.WidthProperty, new Binding("Width") { Source = helix });
                helix.Viewport.SetBinding(Viewport3D.HeightProperty, new Binding("Height") { Source = helix });
            }
        }

        /// 刷新视图大小
        public static void RefreshViewportSize(double width, double height, params HelixViewport3D[] helixs)
        {
            foreach (var helix in helixs)
            {
                helix.Width = width;
                helix.Height = height;

            }
        }

        /// 是否能获取到OrthographicCamera
        public static bool TryGetOrthographicCamera(this Viewport3D viewport, out OrthographicCamera camera)
        {
            // A null viewport or a non-orthographic camera yields false and a null camera, so
            // SetCameraInfo and ResetCamera then do nothing.
            if (viewport != null && viewport.Camera is OrthographicCamera ortho)
            {
                camera = ortho;
                return true;
            }
            camera = null;
            return false;
        }

        public static void SetCameraInfo(this Viewport3D viewport, Vector3D up, Vector3D look)
        {
            if (viewport.TryGetOrthographicCamera(out var orthographic))
            {
                CameraUtil.Update(orthographic, up, look);
            }
        }

        /// 获取摄像头的位置
        public static Point3D GetCameraPosition(this Viewport3D viewport)
        {
            if (viewport.TryGetOrthographicCamera(out var orthographic))
            {
                return orthographic.Position;
            }
            // Without an orthographic camera the origin (0,0,0) is returned, which callers cannot
            // tell apart from a camera that is really at the origin.
            return new Point3D();
        }

        /// 恢复到初始摄像头位置
        public static void ResetCamera(this Viewport3D viewport, double lookLength, double width)
        {
            if (viewport.TryGetOrthographicCamera(out var orthographic))
            {
                CameraUtil.Reset(orthographic, lookLength, width);
            }
        }
    }
}
