/*
 * A ScrollViewer with its own default style key. It marks every left-button mouse-down as handled
 * without calling the base handler, so ordinary handlers further up do not receive it; the preview
 * event still goes through the base.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RG.WPF.SolidGeometry.Controls
{
    public class ScrollViewEx : ScrollViewer
    {
        static ScrollViewEx()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ScrollViewEx), new FrameworkPropertyMetadata(typeof(ScrollViewEx)));
        }

        public ScrollViewEx() : base()
        {
        }

        /// <inheritdoc />
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
        }

        /// <inheritdoc />
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
