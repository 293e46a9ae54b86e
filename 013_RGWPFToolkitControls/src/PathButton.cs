/*
 * A Button that exposes an icon geometry, brushes for the normal, hover and pressed states, an
 * icon size and a caption as dependency properties. It has no drawing or state logic of its own. A
 * style or template has to bind to these values to show them, and because each one is a dependency
 * property it can be styled, bound or animated.
 */
using System.Windows;
using System.Windows.Media;

namespace RG.WPF.Toolkit.Controls
{
    public class PathButton : System.Windows.Controls.Button
    {
        /// <summary>
        /// The default PathGeometry is one empty instance stored in the metadata, so every
        /// PathButton that never sets PathData shares it.
        /// </summary>
        public static readonly DependencyProperty PathDataProperty =
            DependencyProperty.Register("PathData", typeof(Geometry), typeof(PathButton),
                new PropertyMetadata(new PathGeometry()));

        public static readonly DependencyProperty PathBrushProperty =
                    DependencyProperty.Register("PathBrush", typeof(Brush), typeof(PathButton),
                        new PropertyMetadata(Brushes.Black));


        /// <summary>
        /// The hover and pressed brushes default to black like PathBrush, so by default all three
        /// brushes are equal.
        /// </summary>
        public static readonly DependencyProperty PathHoverBrushProperty =
            DependencyProperty.Register("PathHoverBrush", typeof(Brush), typeof(PathButton),
                new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty PathPressedBrushProperty =
            DependencyProperty.Register("PathPressedBrush", typeof(Brush), typeof(PathButton),
                new PropertyMetadata(Brushes.Black));

        /// <summary>
        /// The default must be the double literal 24.0, because registering an int 24 for a double
        /// property fails the default-value type check.
        /// </summary>
        public static readonly DependencyProperty PathWidthProperty =
            DependencyProperty.Register("PathWidth", typeof(double), typeof(PathButton),
                new PropertyMetadata(24.0));

        public static readonly DependencyProperty PathHeightProperty =
            DependencyProperty.Register("PathHeight", typeof(double), typeof(PathButton),
                new PropertyMetadata(24.0));

        /// <summary>
        /// The default is an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(PathButton),
                new PropertyMetadata(string.Empty));

        public Geometry PathData
        {
            get { return (Geometry)GetValue(PathDataProperty); }
            set { SetValue(PathDataProperty, value); }
        }
        public Brush PathBrush
        {
            get { return (Brush)GetValue(PathBrushProperty); }
            set { SetValue(PathBrushProperty, value); }
        }

        public Brush PathHoverBrush
        {
            get { return (Brush)GetValue(PathHoverBrushProperty); }
            set { SetValue(PathHoverBrushProperty, value); }
        }

        public Brush PathPressedBrush
        {
            get { return (Brush)GetValue(PathPressedBrushProperty); }
            set { SetValue(PathPressedBrushProperty, value); }
        }

        public double PathWidth
        {
            get { return (double)GetValue(PathWidthProperty); }
            set { SetValue(PathWidthProperty, value); }
        }

        public double PathHeight
        {
            get { return (double)GetValue(PathHeightProperty); }
            set { SetValue(PathHeightProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }       
    }
}
