// Small working replacement for HelixToolkit.Wpf's SphereVisual3D (the library is not served): a sphere model
// built with MeshBuilder, hidden when Visible is false.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    public class SphereVisual3D : ModelVisual3D
    {
        public static readonly DependencyProperty CenterProperty = Register("Center", new Point3D());
        public static readonly DependencyProperty RadiusProperty = Register("Radius", 1.0);
        public static readonly DependencyProperty ThetaDivProperty = Register("ThetaDiv", 37);
        public static readonly DependencyProperty PhiDivProperty = Register("PhiDiv", 19);
        public static readonly DependencyProperty FillProperty = Register("Fill", (Brush)Brushes.Blue);
        public static readonly DependencyProperty VisibleProperty = Register("Visible", true);

        public SphereVisual3D()
        {
            Update();
        }

        public Point3D Center { get => (Point3D)GetValue(CenterProperty); set => SetValue(CenterProperty, value); }
        public double Radius { get => (double)GetValue(RadiusProperty); set => SetValue(RadiusProperty, value); }
        public int ThetaDiv { get => (int)GetValue(ThetaDivProperty); set => SetValue(ThetaDivProperty, value); }
        public int PhiDiv { get => (int)GetValue(PhiDivProperty); set => SetValue(PhiDivProperty, value); }
        public Brush Fill { get => (Brush)GetValue(FillProperty); set => SetValue(FillProperty, value); }
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }

        private static DependencyProperty Register<T>(string name, T defaultValue) =>
            DependencyProperty.Register(name, typeof(T), typeof(SphereVisual3D),
                new PropertyMetadata(defaultValue, (d, e) => ((SphereVisual3D)d).Update()));

        private void Update()
        {
            if (!Visible)
            {
                Content = null;
                return;
            }
            var builder = new MeshBuilder();
            builder.AddSphere(Center, Radius, ThetaDiv, PhiDiv);
            Material material = MaterialHelper.CreateMaterial(Fill);
            Content = new GeometryModel3D(builder.ToMesh(true), material) { BackMaterial = material };
        }
    }
}
