using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.Component.Tras
{
    /// <summary>
    /// Presentation source of a visual tree built on a second UI thread and shown through a
    /// HostVisual on the main one, so its animation keeps running while the main thread is busy.
    /// Create it on the second thread and run that thread's dispatcher.
    /// </summary>
    public class VisualTargetPresentationSource : PresentationSource
    {
        private readonly VisualTarget visualTarget;

        public VisualTargetPresentationSource(HostVisual hostVisual)
        {
            visualTarget = new VisualTarget(hostVisual);
        }

        /// <summary>
        /// A UIElement root is measured and arranged to its desired size when set, since no
        /// window lays it out.
        /// </summary>
        public override Visual RootVisual
        {
            get { return visualTarget.RootVisual; }
            set
            {
                Visual oldRoot = visualTarget.RootVisual;
                visualTarget.RootVisual = value;
                RootChanged(oldRoot, value);
                if (value is UIElement root)
                {
                    root.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    root.Arrange(new Rect(root.DesiredSize));
                }
            }
        }

        public override bool IsDisposed
        {
            get { return false; }
        }

        protected override CompositionTarget GetCompositionTargetCore()
        {
            return visualTarget;
        }
    }
}
