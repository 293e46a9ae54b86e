/*
 * A ScrollViewer that gives up left-button and touch presses when it has nothing to scroll
 * vertically, so an ancestor can still receive them.
 */
using System.Windows;

namespace RG.WPF.Toolkit.Controls
{
    public class NoLeftDownScrollViewer : System.Windows.Controls.ScrollViewer
    {
        static NoLeftDownScrollViewer()
        {
            // This makes WPF resolve the default style by this type instead of ScrollViewer's, so
            // the template comes from a style keyed to NoLeftDownScrollViewer.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RG.WPF.Toolkit.Controls.NoLeftDownScrollViewer), new System.Windows.FrameworkPropertyMetadata(typeof(RG.WPF.Toolkit.Controls.NoLeftDownScrollViewer)));
        }

        public NoLeftDownScrollViewer()
            : base()
        {

        }

        protected override void OnPreviewMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // The base ScrollViewer handler marks the press handled. When ScrollableHeight is 0
            // and the content fits vertically, the flag is cleared so the bubbling event reaches
            // ancestors. Horizontal scroll range is not checked.
            if (this.ScrollableHeight == 0)
            {
                e.Handled = false;
            }
        }

        protected override void OnPreviewStylusDown(System.Windows.Input.StylusDownEventArgs e)
        {
            base.OnPreviewStylusDown(e);
        }
        protected override void OnTouchMove(System.Windows.Input.TouchEventArgs e)
        {
            base.OnTouchMove(e);
        }

        protected override void OnTouchDown(System.Windows.Input.TouchEventArgs e)
        {
            base.OnTouchDown(e);
            // The same rule applies to touch: with no vertical range, the touch-down stays
            // unhandled.
            if (this.ScrollableHeight == 0)
            {
                e.Handled = false;
            }
        }
    }
}
