using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Utils;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// Point1到Point2的线段（圆管，粗细为Radius）；Dotted时画成虚线
    /// </summary>
    public class LineVisual3D : BaseVisual3D
    {
        public static readonly DependencyProperty Point1Property = DependencyPropertyEx.Register<Point3D, LineVisual3D>("Point1", new Point3D(), OnGeometryDataChanged);
        public static readonly DependencyProperty Point2Property = DependencyPropertyEx.Register<Point3D, LineVisual3D>("Point2", new Point3D(), OnGeometryDataChanged);
        public static readonly DependencyProperty RadiusProperty = DependencyPropertyEx.Register<double, LineVisual3D>("Radius", 0.02, OnGeometryDataChanged);
        public static readonly DependencyProperty DottedProperty = DependencyPropertyEx.Register<bool, LineVisual3D>("Dotted", false, OnGeometryDataChanged);

        /// <summary>
        /// 虚线每段的长度
        /// </summary>
        private const double DashLength = 0.08;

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

        public bool Dotted
        {
            get => (bool)GetValue(DottedProperty);
            set => SetValue(DottedProperty, value);
        }

        /// <summary>
        /// 是否处于拖动操作中（加粗显示）
        /// </summary>
        public bool InOperating { get; set; }

        public LineVisual3D()
        {
            BrushChanged();
            GeometryChanged();
            Visual3DModel = MainBands;
        }

        public override void BrushChanged()
        {
            MainBands.Material = MaterialHelper.CreateMaterial(MainBrush);
            MainBands.BackMaterial = MainBands.Material;
        }

        public override void GeometryChanged()
        {
            var builder = new MeshBuilder();
            Vector3D line = Point2 - Point1;
            if (!Dotted)
            {
                builder.AddCylinder(Point1, Point2, Radius, 8);
            }
            else
            {
                // 实段与空段等长交替
                int count = (int)(line.Length / DashLength);
                for (int i = 0; i < count; i += 2)
                {
                    builder.AddCylinder(Point1 + line * (i / (double)count), Point1 + line * ((i + 1) / (double)count), Radius, 8);
                }
            }
            MainBands.Geometry = builder.ToMesh(true);
        }
    }
}
