/*
 * Draws a disk of radius Radius at height -YHeight, plus an optional tubed rim. The disk swings
 * about its edge line at z = -Radius by an angle that follows Duration up to a full value derived
 * from YHeight and Radius. The fan mesh and rim tubes are built as for the Angle-driven disk; only
 * the hinge height and the source of the angle differ.
 */
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Utils;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    class CircleDynamicVisual3D : IDynamicVisual3D
    {
        protected override void UpdateGeometry(bool animation = false)
        {
            // yAngle is atan(YHeight / Radius) in degrees minus 180. For example, YHeight equal to
            // Radius gives 45 - 180 = -135, so at Duration 1 the points turn by +135 degrees,
            // because the rotation uses -delta.
            var yAngle = (Math.Atan(YHeight / Radius) / Math.PI - 1) * 180;
            var delta = yAngle * Duration;
            var circle = new MeshGeometry3D();
            DrawCircle(circle, out var line, delta, animation);
            MainBands.Geometry = circle;
            LineBands.Geometry = line;
        }

        void DrawCircle(MeshGeometry3D circle, out MeshGeometry3D line, double delta, bool animation = false)
        {
            var meshBuilder = new MeshBuilder();

            const double circleStep = 1;

            var height = YHeight;
            var cx = 0;
            var cy = 0;
            // The hinge sits at (y = -YHeight, z = -Radius). Since -height - centerY is zero, only
            // the in-plane y term is rotated.
            var centerY = -height;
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
                if (radius == 0)
                {
                    points.Add(new Point3D(cx, centerY + (-height - centerY) * cosDelta - (cy - centerX) * sinDelta, centerX + (-height - centerY) * sinDelta + (cy - centerX) * cosDelta));
                }
                var point = new Point3D(x, centerY + (-height - centerY) * cosDelta - (y - centerX) * sinDelta, centerX + (-height - centerY) * sinDelta + (y - centerX) * cosDelta);

                points.Add(point);
                // The fan runs from centre vertex 0 to rim vertices 1 to 361, with the degree
                // counter doubling as the vertex index.
                triangleIndices += $"0,{radius},{radius + 1} ";
                if (ShowBorder)
                {
                    if (radius > 0)
                    {
                        meshBuilder.AddCylinder(lastPoint, point, Diameter, 8);
                    }
                    lastPoint = point;
                }
            }

            line = meshBuilder.ToMesh(true);
            // When neither ShowInner nor a visible MainBrush applies, the disk mesh stays empty
            // and only the rim is shown.
            if (ShowInner || !BrushUtil.IsTransparent(MainBrush))
            {
                circle.Positions = points;
                circle.TriangleIndices = new Int32CollectionConverter().ConvertFromString(triangleIndices.Trim()) as Int32Collection;
            }
        }
    }
}
