using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RG.WPF.PlainGeometry.Model;
using RG.WPF.PlainGeometry.Utils;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// Part of a shape (vertex, angle): lives in the shape's local space and follows its Scale.
    /// </summary>
    public abstract class PlainControl : NotifyControl
    {
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(PlainControl), new UIPropertyMetadata(1.0, (d, e) =>
        {
            (d as PlainControl)?.OnScaleChanged();
        }));

        protected Operation _operation;

        protected PlainControl(IPlainGeometryDataTool geometry)
        {
            GeometryDataTool = geometry;
        }

        public IPlainGeometryDataTool GeometryDataTool { get; }

        public PlainGeometryType Type { get { return GeometryDataTool.Type; } }

        public Canvas Canvas { get { return GeometryDataTool.Canvas; } }

        public Grid Grid { get { return GeometryDataTool.Grid; } }

        public bool IsRightAngle { get; set; }

        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        protected virtual void AddBinding()
        {
            SetBinding(ScaleProperty, new Binding("Scale") { Source = GeometryDataTool });
            // The callback runs only on a change, so the current scale is applied once here.
            OnScaleChanged();
        }

        protected virtual void OnScaleChanged()
        {
        }

        public Point LocalToScreen(Point localPoint)
        {
            return GeometryDataTool.LocalToScreen(localPoint);
        }

        public Point ScreenToWorld(Point screenPoint)
        {
            return GeometryDataTool.ScreenToWorld(screenPoint);
        }

        public Point WorldToLocal(Point worldPoint)
        {
            return GeometryDataTool.WorldToLocal(worldPoint);
        }
    }
}
