/*
 * A StackPanel whose arrangement can run its children from last to first. Measuring stays with
 * StackPanel, and ArrangeOverride places the children back to back along Orientation, each at its
 * desired length.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RG.WPF.Toolkit.Controls
{
    public class ReversibleStackPanel : System.Windows.Controls.StackPanel
    {
        public static readonly DependencyProperty ReverseOrderProperty = DependencyProperty.Register("ReverseOrder", typeof(bool), typeof(ReversibleStackPanel), new PropertyMetadata(false));

        public bool ReverseOrder
        {
            get { return (bool)this.GetValue(ReverseOrderProperty); }
            set { this.SetValue(ReverseOrderProperty, value); }
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            double x = 0;
            double y = 0;

            // With ReverseOrder the last child is placed first. For example, horizontal widths of
            // 30 and 50 put the second child at x = 0 and the first at x = 50.
            foreach (UIElement element in this.ReverseOrder ? InternalChildren.Cast<UIElement>().Reverse() : InternalChildren.Cast<UIElement>())
            {
                if (this.Orientation == Orientation.Horizontal)
                {
                    // Across the stack, a child gets the panel's height or its own desired height,
                    // whichever is larger.
                    var rect = new Size(element.DesiredSize.Width, Math.Max(arrangeSize.Height, element.DesiredSize.Height));
                    element.Arrange(new Rect(new Point(x, y), rect));
                    x += rect.Width;
                }
                else
                {
                    Size size = new Size(Math.Max(arrangeSize.Width, element.DesiredSize.Width), element.DesiredSize.Height);
                    element.Arrange(new Rect(new Point(x, y), size));
                    y += size.Height;
                }
            }

            // The returned size is the summed length along the stack (80 in the example above) and
            // the full given size across it.
            return this.Orientation == Orientation.Vertical ? new Size(arrangeSize.Width, y) : new Size(x, arrangeSize.Height);
        }
    }
}
