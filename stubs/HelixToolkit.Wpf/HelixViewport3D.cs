// Plain stand-in for HelixToolkit.Wpf's HelixViewport3D and CameraController (the library is not served): a
// Viewport3D with a white ambient light, a Camera property, an Items collection and a CameraChanged event. It has
// no camera gestures of its own (no mouse rotate, pan or zoom); the callers turn the camera themselves.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]

namespace HelixToolkit.Wpf
{
    [ContentProperty("Items")]
    public class HelixViewport3D : Decorator
    {
        public static readonly DependencyProperty CameraProperty = DependencyProperty.Register(
            "Camera", typeof(ProjectionCamera), typeof(HelixViewport3D),
            new PropertyMetadata(null, (d, e) => ((HelixViewport3D)d).OnCameraChanged(e)));

        public HelixViewport3D()
        {
            Viewport = new Viewport3D();
            // Flat colours: a white ambient light shows each diffuse brush as it is.
            Viewport.Children.Add(new ModelVisual3D { Content = new AmbientLight(Colors.White) });
            CameraController = new CameraController(Viewport);
            Child = CameraController;
        }

        public Viewport3D Viewport { get; }

        public CameraController CameraController { get; }

        /// <summary>The 3D children of the viewport.</summary>
        public Visual3DCollection Items => Viewport.Children;

        public Visual3DCollection Children => Viewport.Children;

        public ProjectionCamera Camera
        {
            get => (ProjectionCamera)GetValue(CameraProperty);
            set => SetValue(CameraProperty, value);
        }

        /// <summary>Raised whenever the camera or one of its properties changes.</summary>
        public event RoutedEventHandler CameraChanged;

        /// <summary>
        /// Size taken where nothing limits it (for example inside a Viewbox): 200 pixels, so that WPF's default
        /// orthographic camera width of 2 shows 100 pixels per unit.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);
            if (double.IsInfinity(constraint.Width) && size.Width == 0)
                size.Width = 200;
            if (double.IsInfinity(constraint.Height) && size.Height == 0)
                size.Height = 200;
            return size;
        }

        private void OnCameraChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ProjectionCamera old)
                old.Changed -= Camera_Changed;
            var camera = e.NewValue as ProjectionCamera;
            if (camera != null && !camera.IsFrozen)
                camera.Changed += Camera_Changed;
            Viewport.Camera = camera;
            Camera_Changed(camera, EventArgs.Empty);
        }

        private void Camera_Changed(object sender, EventArgs e)
        {
            CameraChanged?.Invoke(this, new RoutedEventArgs());
        }
    }

    /// <summary>
    /// Stand-in for Helix's camera controller: the element around the Viewport3D that gets its mouse events.
    /// It does not move the camera by itself.
    /// </summary>
    public class CameraController : Decorator
    {
        public CameraController(Viewport3D viewport)
        {
            Viewport = viewport;
            Child = viewport;
        }

        public Viewport3D Viewport { get; }

        public ProjectionCamera Camera => Viewport.Camera as ProjectionCamera;
    }

    /// <summary>The attached Name that tells visuals apart in hit tests.</summary>
    public static class AttachedProperties
    {
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.RegisterAttached("Name", typeof(string), typeof(AttachedProperties), new PropertyMetadata(null));

        public static string GetName(DependencyObject obj) => (string)obj.GetValue(NameProperty);

        public static void SetName(DependencyObject obj, string value) => obj.SetValue(NameProperty, value);
    }
}
