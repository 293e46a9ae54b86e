/*
 * Unrolls the side of a cylinder of radius Radius, between heights -YHeight and YHeight, into a
 * flat rectangle as Duration grows from 0 to 1. Tubes can outline its edges. The sheet stays
 * touching the plane z = -Radius along x = 0 while its curvature shrinks. The mesh is built from
 * text lists of points and indices that WPF's converters parse.
 */
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Utils;
using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    class CylinderDynamicVisual3D : IDynamicVisual3D
    {
        protected override void UpdateGeometry(bool animation = false)
        {
            var cylinder = new MeshGeometry3D();
            DrawCylinder(cylinder, out var line, Duration, animation);
            MainBands.Geometry = cylinder;
            LineBands.Geometry = line;
        }

        void DrawCylinder(MeshGeometry3D cylinder, out MeshGeometry3D line, double delta, bool animation = false)
        {
            var meshBuilder = new MeshBuilder();
            string points = "";
            string triangleIndices = "";
            // At 1 or more the sheet is the flat 2*pi*Radius by 2*YHeight rectangle in the plane z
            // = -Radius. This branch also keeps 1 - delta, a divisor below, away from zero.
            if (delta >= 1)
            {
                points += FormattableString.Invariant($"{Math.PI * Radius},{-YHeight},{-Radius} {-Math.PI * Radius},{-YHeight},{-Radius} ");
                points += FormattableString.Invariant($"{-Math.PI * Radius},{YHeight},{-Radius} {Math.PI * Radius},{YHeight},{-Radius}");
                triangleIndices += $"0,1,2 2,3,0";

                meshBuilder.AddCylinder(new Point3D(Math.PI * Radius, -YHeight, -Radius), new Point3D(-Math.PI * Radius, -YHeight, -Radius), Diameter, 8);
                meshBuilder.AddCylinder(new Point3D(-Math.PI * Radius, -YHeight, -Radius), new Point3D(-Math.PI * Radius, YHeight, -Radius), Diameter, 8);
                meshBuilder.AddCylinder(new Point3D(-Math.PI * Radius, YHeight, -Radius), new Point3D(Math.PI * Radius, YHeight, -Radius), Diameter, 8);
                meshBuilder.AddCylinder(new Point3D(Math.PI * Radius, YHeight, -Radius), new Point3D(Math.PI * Radius, -YHeight, -Radius), Diameter, 8);
            }
            else
            {
                var lastX = 0d;
                var lastZ = 0d;
                for (int i = 0; i <= 360; i++)
                {
                    var radian = (i - 180) / 180d * Math.PI;
                    // The arc radius grows to Radius / (1 - delta) while its angle shrinks by the
                    // same factor, so the arc length stays 2*pi*Radius, and i = 180 stays at x =
                    // 0, z = -Radius. Example: delta 0.5 gives an arc radius of 2*Radius over
                    // -pi/2..pi/2, so the ends land at x = ±2*Radius, z = Radius.
                    var dz = -(Radius * (1 / (1 - delta)) * (-1 + Math.Cos(radian * (1 - delta))) + Radius);
                    var dx = Radius * (1 / (1 - delta)) * (Math.Sin(radian * (1 - delta)));
                    // Each angle adds a top vertex at index 2i and a bottom one at 2i+1; the two
                    // triangles fill the strip back to the previous column.
                    points += FormattableString.Invariant($"{dx},{YHeight},{dz} ");
                    points += FormattableString.Invariant($"{dx},{-YHeight},{dz} ");
                    if (i >= 1)
                    {
                        var prd = i * 2;
                        triangleIndices += $"{prd - 2},{prd - 1},{prd } {prd - 1},{prd + 1},{prd } ";
                    }
                    if (ShowBorder)
                    {
                        // At delta 0 both seam ends meet, so the vertical seam edges are drawn
                        // only once the sheet has opened.
                        if (delta != 0)
                        {
                            if (i == 0 || i == 360)
                            {
                                meshBuilder.AddCylinder(new Point3D(dx, YHeight, dz), new Point3D(dx, -YHeight, dz), Diameter, 8);
                            }
                        }

                        if (i >= 1)
                        {
                            // The top and bottom edges follow the arc in 360 tube segments each.
                            meshBuilder.AddCylinder(new Point3D(lastX, YHeight, lastZ), new Point3D(dx, YHeight, dz), Diameter, 8);
                            meshBuilder.AddCylinder(new Point3D(lastX, -YHeight, lastZ), new Point3D(dx, -YHeight, dz), Diameter, 8);

                        }

                        lastX = dx;
                        lastZ = dz;
                    }
                }
            }
            line = meshBuilder.ToMesh(true);
            // Without ShowInner or a visible MainBrush, the sheet mesh stays empty and only the
            // edge tubes show.
            if (ShowInner || !BrushUtil.IsTransparent(MainBrush))
            {
                cylinder.Positions = new Point3DCollectionConverter().ConvertFromString(points.Trim()) as Point3DCollection;
                cylinder.TriangleIndices = new Int32CollectionConverter().ConvertFromString(triangleIndices.Trim()) as Int32Collection;
            }
        }
    }
}
