using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.UserControls
{
    /// <summary>
    /// Places one visual in the element tree, e.g. a HostVisual whose content another UI thread
    /// draws.
    /// </summary>
    public class VisualWrapper : FrameworkElement
    {
        private Visual child;

        public Visual Child
        {
            get { return child; }
            set
            {
                if (child != null)
                    RemoveVisualChild(child);
                child = value;
                if (child != null)
                    AddVisualChild(child);
            }
        }

        protected override int VisualChildrenCount
        {
            get { return child == null ? 0 : 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return child;
        }
    }
}
