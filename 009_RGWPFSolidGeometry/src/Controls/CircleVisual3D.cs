/*
 * Shows a tube between Point1 and Point2 built with HelixToolkit's MeshBuilder. The tube is
 * re-meshed whenever Point1, Point2, Radius or ThetaDiv changes, and its material is rebuilt when
 * MainBrush changes.
 */
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Utils;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    public class CircleVisual3D : BaseVisual3D
    {
        /// <summary>
        /// Both points default to the origin, so the tube has zero length until they are set apart.
        /// </summary>
        private static readonly DependencyProperty Point1Property = DependencyPropertyEx.Register<Point3D, CircleVisual3D>("Point1", new Point3D(0, 0, 0), OnGeometryDataChanged);
        public static readonly DependencyProperty Point2Property = DependencyPropertyEx.Register<Point3D, CircleVisual3D>("Point2", new Point3D(0, 0, 0), OnGeometryDataChanged);
        public static readonly DependencyProperty RadiusProperty = DependencyPropertyEx.Register<double, CircleVisual3D>("Radius", 1, OnGeometryDataChanged);
        public static readonly DependencyProperty ThetaDivProperty = DependencyPropertyEx.Register<int, CircleVisual3D>("ThetaDiv", 8, OnGeometryDataChanged);

        public Point3D Point1
        {
            get => (Point3D)GetValue(Point1Property);
            set => SetValue(Point1Property, value);
        }
        public Point3D Point2
        {
            get => (Point3D)GetValue(Point2Property);
            set => SetValue(Point2Property, value);
        }

        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        public int ThetaDiv
        {
            get => (int)GetValue(ThetaDivProperty);
            set => SetValue(ThetaDivProperty, value);
        }
        public Operation Operation { get; set; }
        public Recode<Vector3D[]> Recode { get; set; }

        public CircleVisual3D()
        {
            BrushChanged();
            GeometryChanged();
            // MainBands becomes the element's model, so later replacements of its Geometry and
            // Material show without reassigning it.
            Visual3DModel = MainBands;
        }

        public override void BrushChanged()
        {
            MainBands.Material = MaterialHelper.CreateMaterial(MainBrush);
            // Back faces get a transparent material, so the inside of the tube is not painted.
            MainBands.BackMaterial = MaterialHelper.CreateMaterial(Brushes.Transparent);
        }

        public override void GeometryChanged()
        {
            var meshBuilder = new MeshBuilder();
            // Radius is passed as AddCylinder's diameter argument, and ThetaDiv sets the number of
            // sides of the cross-section, 8 by default. ToMesh(true) freezes the result.
            meshBuilder.AddCylinder(Point1, Point2, Radius, ThetaDiv);
            MainBands.Geometry = meshBuilder.ToMesh(true);
        }
    }
}
