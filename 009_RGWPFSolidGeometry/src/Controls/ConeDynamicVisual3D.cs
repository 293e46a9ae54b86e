/*
 * Unrolls the side of a cone into a flat sector as Duration runs from 0 to 1. The cone has its
 * apex at height YHeight and a base of radius Radius at -YHeight. Rim and seam can be outlined
 * with tubes. Each update rebuilds the mesh from text lists of points and indices, which WPF's
 * collection converters parse.
 */
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Utils;
using System;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    class ConeDynamicVisual3D : IDynamicVisual3D
    {
        protected override void UpdateGeometry(bool animation = false)
        {
            var cone = new MeshGeometry3D();
            DrawCone(cone, out var line, animation);
            MainBands.Geometry = cone;
            LineBands.Geometry = line;
        }

        void DrawCone(MeshGeometry3D rectangle, out MeshGeometry3D line, bool animation = false)
        {
            var meshBuilder = new MeshBuilder();
            var y = YHeight;
            // The cone's full height is twice YHeight, from -YHeight to +YHeight.
            var h = YHeight * 2;
            var r = Radius;

            var atan = Math.Atan(h / r);

            // duration runs from 0 to atan as Duration goes from 0 to 1. L * cosDuration goes from
            // r, the base radius, up to L, the flat sector. sectorAngle keeps the rim length at 2*pi*r:
            // 2*pi at first, then 2*pi*3/5 = 1.2*pi for r = 3, L = 5.
            var duration = atan * Duration;
            var cosDuration = Math.Cos(atan - duration);
            var cosDurationR = Math.Cos(duration);
            var sinDurationR = Math.Sin(duration);
            var L = Math.Sqrt(r * r + h * h);
            var sectorAngle = 2 * Math.PI * r / (L * cosDuration);
            string points = "";
            string triangleIndices = "";

            // 90 steps sample the rim; with a full 2*pi sector, each step spans 4 degrees.
            var cycleCou = 90;
            var middleCou = cycleCou / 2;
            Point3D last = new Point3D(0, y, 0);
            for (int k = 0; k <= cycleCou; k++)
            {
                // rad falls from -pi/2 + sectorAngle/2 at k = 0 to -pi/2 at k = 45, then climbs back. The
                // dz sign flip mirrors the two halves.
                double rad = -Math.PI / 2 + sectorAngle * (Math.Abs(middleCou - k) / (double)cycleCou);
                var cosRad = Math.Cos(rad);
                var sinRad = Math.Sin(rad);
                var dz = L * cosDuration * cosRad * (k < middleCou ? -1 : 1);
                // At Duration 0, dy is 0 and dx = r*sinRad, so rim points lie on the base circle
                // at height -YHeight. At Duration 1 and k = 45, dx = -r and dy = 0, a point at
                // slant length L from the apex.
                var dy = L * cosDuration * sinDurationR * (1 + sinRad);
                var dx = L * cosDuration * cosDurationR * (1 + sinRad) - r;

                // Each step appends a rim vertex at index 2k and a copy of the apex at 2k+1.
                // Invariant culture keeps the decimal mark from clashing with the comma
                // separators.
                points += string.Format(CultureInfo.InvariantCulture, "{0},{1},{2} 0,{3},0 ", dz, dy - y, dx, y);

                if (k >= 1)
                {
                    var prd = k * 2;
                    // For k = 1 the triangles are 0,1,3 and 0,3,2, linking the previous rim
                    // vertex, the apex and the current rim vertex.
                    triangleIndices += $"{prd - 2},{prd - 1},{prd + 1} {prd - 2},{prd + 1},{prd} ";
                }
                if (ShowBorder)
                {
                    // Seam edges from the apex to the first and last rim points are drawn only
                    // once the surface has started to open; at Duration 0 the seam is closed.
                    if (duration != 0)
                    {
                        if (k == 0 || k == cycleCou)
                        {
                            meshBuilder.AddCylinder(new Point3D(0, y, 0), new Point3D(dz, dy - y, dx), Diameter, 8);
                        }

                    }
                    if (k > 0)
                    {
                        meshBuilder.AddCylinder(last, new Point3D(dz, dy - y, dx), Diameter, 8);
                    }
                    last = new Point3D(dz, dy - y, dx);
                }
            }

            line = meshBuilder.ToMesh(true);
            if (ShowInner || !BrushUtil.IsTransparent(MainBrush))
            {
                rectangle.Positions = new Point3DCollectionConverter().ConvertFromString(points.Trim()) as Point3DCollection;
                rectangle.TriangleIndices = new Int32CollectionConverter().ConvertFromString(triangleIndices.Trim()) as Int32Collection;
            }
        }
    }
}
