// Small working replacement for HelixToolkit.Wpf's Viewport3DHelper, Visual3DHelper and MaterialHelper (the
// library is not served): projection between the 3D scene and the viewport's 2D surface for orthographic cameras,
// hit tests, bounds and transforms of visuals, and plain diffuse materials.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public static class Viewport3DHelper
    {
        public class HitResult
        {
            public double Distance { get; set; }
            public MeshGeometry3D Mesh { get; set; }
            public Model3D Model { get; set; }
            public Visual3D Visual { get; set; }
            public Point3D Position { get; set; }
        }

        /// <summary>
        /// Screen position (in the viewport's own coordinates) of a world point. Only orthographic cameras are
        /// handled; for others, or before layout, the result is (NaN, NaN).
        /// </summary>
        public static Point Point3DtoPoint2D(Viewport3D viewport, Point3D point)
        {
            if (!TryGetFrame(viewport, out var camera, out var right, out var up, out double scale))
                return new Point(double.NaN, double.NaN);
            Vector3D d = point - camera.Position;
            return new Point(viewport.ActualWidth / 2 + Vector3D.DotProduct(d, right) * scale,
                             viewport.ActualHeight / 2 - Vector3D.DotProduct(d, up) * scale);
        }

        /// <summary>
        /// Where the view ray through a screen position meets the plane (origin, normal); null when it runs
        /// parallel to the plane or the camera is not orthographic.
        /// </summary>
        public static Point3D? UnProject(Viewport3D viewport, Point p, Point3D position, Vector3D normal)
        {
            if (!TryGetFrame(viewport, out var camera, out var right, out var up, out double scale))
                return null;
            Point3D origin = camera.Position
                + right * ((p.X - viewport.ActualWidth / 2) / scale)
                + up * ((viewport.ActualHeight / 2 - p.Y) / scale);
            Vector3D direction = camera.LookDirection;
            double denominator = Vector3D.DotProduct(direction, normal);
            if (Math.Abs(denominator) < 1e-12)
                return null;
            double t = Vector3D.DotProduct(position - origin, normal) / denominator;
            return origin + direction * t;
        }

        /// <summary>All mesh hits under a screen position, nearest first.</summary>
        public static IList<HitResult> FindHits(Viewport3D viewport, Point position)
        {
            var hits = new List<HitResult>();
            VisualTreeHelper.HitTest(viewport, null, result =>
            {
                if (result is RayMeshGeometry3DHitTestResult r)
                {
                    hits.Add(new HitResult
                    {
                        Distance = r.DistanceToRayOrigin,
                        Mesh = r.MeshHit,
                        Model = r.ModelHit,
                        Visual = r.VisualHit,
                        Position = r.PointHit
                    });
                }
                return HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(position));
            return hits.OrderBy(h => h.Distance).ToList();
        }

        /// <summary>
        /// Camera frame of an orthographic camera: right and up unit vectors and pixels per world unit.
        /// </summary>
        private static bool TryGetFrame(Viewport3D viewport, out OrthographicCamera camera, out Vector3D right, out Vector3D up, out double scale)
        {
            camera = viewport?.Camera as OrthographicCamera;
            right = up = default;
            scale = 0;
            if (camera == null || camera.Width <= 0 || viewport.ActualWidth <= 0)
                return false;
            Vector3D look = camera.LookDirection;
            right = Vector3D.CrossProduct(look, camera.UpDirection);
            if (right.Length < 1e-12)
                return false;
            right.Normalize();
            up = Vector3D.CrossProduct(right, look);
            up.Normalize();
            scale = viewport.ActualWidth / camera.Width;
            return true;
        }
    }

    public static class Visual3DHelper
    {
        /// <summary>The Viewport3D that holds the visual, or null when it is not in one.</summary>
        public static Viewport3D GetViewport3D(Visual3D visual)
        {
            DependencyObject obj = visual;
            while (obj != null && !(obj is Viewport3D))
                obj = VisualTreeHelper.GetParent(obj);
            return obj as Viewport3D;
        }

        public static Viewport3D GetViewport(Visual3D visual) => GetViewport3D(visual);

        /// <summary>The total transform from the visual's own space to the scene: its transform, then its parents'.</summary>
        public static Matrix3D GetTransform(Visual3D visual)
        {
            Matrix3D matrix = Matrix3D.Identity;
            for (DependencyObject obj = visual; obj is Visual3D v; obj = VisualTreeHelper.GetParent(obj))
            {
                if (v.Transform != null)
                    matrix.Append(v.Transform.Value);
            }
            return matrix;
        }

        /// <summary>Union of the bounds of the shown visuals (with their descendants), in the collection's space.</summary>
        public static Rect3D FindBounds(this Visual3DCollection children)
        {
            Rect3D bounds = Rect3D.Empty;
            foreach (Visual3D visual in children)
            {
                if (visual is UIElement3D element && element.Visibility != Visibility.Visible)
                    continue;
                Rect3D b = VisualTreeHelper.GetDescendantBounds(visual);
                if (b.IsEmpty)
                    continue;
                if (visual.Transform != null)
                    b = visual.Transform.TransformBounds(b);
                bounds.Union(b);
            }
            return bounds;
        }
    }

    public static class MaterialHelper
    {
        public static Material CreateMaterial(Brush brush)
        {
            var material = new DiffuseMaterial(brush);
            if (material.CanFreeze)
                material.Freeze();
            return material;
        }

        public static Material CreateMaterial(Color color, double opacity)
        {
            return CreateMaterial(new SolidColorBrush(color) { Opacity = opacity });
        }

        /// <summary>
        /// Diffuse material of a brush, with an emissive and a specular part when those brushes are given.
        /// </summary>
        public static Material CreateMaterial(Brush diffuse, Brush emissive, Brush specular = null, double opacity = 1, double specularPower = 85, bool freeze = true)
        {
            var group = new MaterialGroup();
            if (diffuse != null && opacity != 1)
            {
                diffuse = diffuse.Clone();
                diffuse.Opacity *= opacity;
            }
            group.Children.Add(new DiffuseMaterial(diffuse));
            if (emissive != null)
                group.Children.Add(new EmissiveMaterial(emissive));
            if (specular != null && specularPower > 0)
                group.Children.Add(new SpecularMaterial(specular, specularPower));
            if (freeze && group.CanFreeze)
                group.Freeze();
            return group;
        }
    }
}
