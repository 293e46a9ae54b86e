/*
 * Draws a flat disk of radius Radius at height YHeight, plus an optional tubed rim. The disk
 * swings about the line through its edge at z = -Radius, parallel to the x axis, by Angle times
 * Duration degrees. Changing Angle rebuilds the mesh at once, and the fill is built only when
 * ShowInner is set or MainBrush is not transparent.
 */
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Utils;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    class CircleDynamic2Visual3D : IDynamicVisual3D
    {
        public static readonly DependencyProperty AngleProperty = DependencyPropertyEx.Register<double, CircleDynamic2Visual3D>("Angle", 0, (CircleDynamic2Visual3D s, DependencyPropertyChangedEventArgs e) =>
        {
            s.UpdateGeometry(true);
        });

        public double Angle
        {
            get => (double)GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }

        protected override void UpdateGeometry(bool animation = false)
        {
            // Example: Angle 90 and Duration 0.5 give a delta of 45, tilting the disk 45 degrees
            // about its hinge edge.
            var delta = (Angle * Duration);
            var circle = new MeshGeometry3D();
            DrawCircle(circle, out var line, delta, animation);
            MainBands.Geometry = circle;
            LineBands.Geometry = line;
        }

        void DrawCircle(MeshGeometry3D circle, out MeshGeometry3D line, double delta, bool animation = false)
        {
            var meshBuilder = new MeshBuilder();

            const double circleStep = 1;

            var cx = 0;
            var cy = 0;
            var centerY = YHeight;
            var centerX = -Radius;
            var cosDelta = Math.Cos(-delta * Math.PI / 180);
            var sinDelta = Math.Sin(-delta * Math.PI / 180);
            string triangleIndices = "";
            Point3D lastPoint = new Point3D();
            var points = new Point3DCollection();
            for (double radius = 0; radius <= 360; radius += circleStep)
            {
                var x = cx + Radius * (Math.Cos(radius * Math.PI / 180));
                var y = cy + Radius * (Math.Sin(radius * Math.PI / 180));
                // Each in-plane point (y = YHeight, z = y) is rotated by -delta about (YHeight,
                // -Radius) in the y–z plane; at delta 0 a point stays at (x, YHeight, y). The
                // extra first vertex is the disk centre, index 0 of the fan.
                if (radius == 0)
                {
                    points.Add(new Point3D(cx, centerY + (YHeight - centerY) * cosDelta - (cy - centerX) * sinDelta, centerX + (YHeight - centerY) * sinDelta + (cy - centerX) * cosDelta));
                }
                var point = new Point3D(x, centerY + (YHeight - centerY) * cosDelta - (y - centerX) * sinDelta, centerX + (YHeight - centerY) * sinDelta + (y - centerX) * cosDelta);
                points.Add(point);
                // The loop counter runs in degrees from 0 to 360, giving 361 rim vertices at
                // indices 1 to 361. The last one repeats the first, so the fan closes.
                triangleIndices += $"0,{radius},{radius + 1} ";
                if (ShowBorder)
                {
                    if (radius > 0)
                    {
                        // Rim tubes join consecutive rim points as MeshBuilder cylinders of width
                        // Diameter with 8 sides.
                        meshBuilder.AddCylinder(lastPoint, point, Diameter, 8);
                    }
                    lastPoint = point;
                }
            }

            line = meshBuilder.ToMesh(true);

            if (ShowInner || !BrushUtil.IsTransparent(MainBrush))
            {
                circle.Positions = points;
                circle.TriangleIndices = new Int32CollectionConverter().ConvertFromString(triangleIndices.Trim()) as Int32Collection;
            }
        }
    }
}
