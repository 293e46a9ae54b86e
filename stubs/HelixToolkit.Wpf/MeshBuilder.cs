// Small working replacement for HelixToolkit.Wpf's mesh building (the library is not served): tubes and spheres as
// triangle meshes with outward-facing triangles and normals, written from what 009's visuals call.
using System;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class MeshBuilder
    {
        private readonly Point3DCollection positions = new Point3DCollection();
        private readonly Vector3DCollection normals = new Vector3DCollection();
        private readonly Int32Collection triangleIndices = new Int32Collection();

        public Point3DCollection Positions => positions;

        public Int32Collection TriangleIndices => triangleIndices;

        /// <summary>
        /// A closed tube from p1 to p2 with the given diameter and thetaDiv sides; a zero-length tube adds nothing.
        /// </summary>
        public void AddCylinder(Point3D p1, Point3D p2, double diameter, int thetaDiv)
        {
            Vector3D n = p2 - p1;
            if (n.Length < 1e-12 || thetaDiv < 3)
                return;
            n.Normalize();
            // u and v span the plane across the axis; v = n x u keeps the side triangles facing out.
            Vector3D u = Vector3D.CrossProduct(n, Math.Abs(n.Y) < 0.9 ? new Vector3D(0, 1, 0) : new Vector3D(1, 0, 0));
            u.Normalize();
            Vector3D v = Vector3D.CrossProduct(n, u);
            double r = diameter / 2;

            int side = positions.Count;
            for (int i = 0; i < thetaDiv; i++)
            {
                double a = 2 * Math.PI * i / thetaDiv;
                Vector3D d = u * Math.Cos(a) + v * Math.Sin(a);
                AddVertex(p1 + d * r, d);
                AddVertex(p2 + d * r, d);
            }
            for (int i = 0; i < thetaDiv; i++)
            {
                int b0 = side + 2 * i, t0 = b0 + 1;
                int b1 = side + 2 * ((i + 1) % thetaDiv), t1 = b1 + 1;
                AddTriangle(b0, b1, t0);
                AddTriangle(b1, t1, t0);
            }
            AddCap(p1, -n, u, v, r, thetaDiv, true);
            AddCap(p2, n, u, v, r, thetaDiv, false);
        }

        /// <summary>
        /// A sphere as a latitude-longitude grid: thetaDiv steps around, phiDiv steps from top to bottom.
        /// </summary>
        public void AddSphere(Point3D center, double radius, int thetaDiv, int phiDiv)
        {
            int start = positions.Count;
            for (int j = 0; j <= phiDiv; j++)
            {
                double phi = Math.PI * j / phiDiv;
                for (int i = 0; i <= thetaDiv; i++)
                {
                    double theta = 2 * Math.PI * i / thetaDiv;
                    var d = new Vector3D(Math.Sin(phi) * Math.Cos(theta), Math.Cos(phi), Math.Sin(phi) * Math.Sin(theta));
                    AddVertex(center + d * radius, d);
                }
            }
            int row = thetaDiv + 1;
            for (int j = 0; j < phiDiv; j++)
            {
                for (int i = 0; i < thetaDiv; i++)
                {
                    int a = start + j * row + i, c = a + 1, b = a + row, d = b + 1;
                    AddTriangle(a, c, b);
                    AddTriangle(c, d, b);
                }
            }
        }

        public MeshGeometry3D ToMesh(bool freeze = false)
        {
            var mesh = new MeshGeometry3D
            {
                Positions = positions.Clone(),
                Normals = normals.Clone(),
                TriangleIndices = triangleIndices.Clone()
            };
            if (freeze)
                mesh.Freeze();
            return mesh;
        }

        private void AddCap(Point3D center, Vector3D normal, Vector3D u, Vector3D v, double r, int thetaDiv, bool reverse)
        {
            int c = positions.Count;
            AddVertex(center, normal);
            for (int i = 0; i < thetaDiv; i++)
            {
                double a = 2 * Math.PI * i / thetaDiv;
                AddVertex(center + (u * Math.Cos(a) + v * Math.Sin(a)) * r, normal);
            }
            for (int i = 0; i < thetaDiv; i++)
            {
                int p = c + 1 + i, q = c + 1 + (i + 1) % thetaDiv;
                if (reverse)
                    AddTriangle(c, q, p);
                else
                    AddTriangle(c, p, q);
            }
        }

        private void AddVertex(Point3D p, Vector3D normal)
        {
            positions.Add(p);
            normals.Add(normal);
        }

        private void AddTriangle(int a, int b, int c)
        {
            triangleIndices.Add(a);
            triangleIndices.Add(b);
            triangleIndices.Add(c);
        }
    }

    /// <summary>A line through Origin along Direction.</summary>
    public class Ray3D
    {
        public Ray3D(Point3D origin, Vector3D direction)
        {
            Origin = origin;
            Direction = direction;
        }

        public Point3D Origin { get; set; }

        public Vector3D Direction { get; set; }

        /// <summary>The point of the line nearest to p (the origin when the direction is zero).</summary>
        public Point3D GetNearest(Point3D p)
        {
            double l2 = Direction.LengthSquared;
            if (l2 == 0)
                return Origin;
            return Origin + Direction * (Vector3D.DotProduct(p - Origin, Direction) / l2);
        }
    }

    public static class Point3DExtensions
    {
        public static Vector3D ToVector3D(this Point3D p) => new Vector3D(p.X, p.Y, p.Z);
    }

    public static class Vector3DExtensions
    {
        public static Point3D ToPoint3D(this Vector3D v) => new Point3D(v.X, v.Y, v.Z);
    }
}
