using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// 拖拽装饰器：把被装饰的元素画在指针处(以指针为中心)，用于拖拽预览和橡皮擦光标
    /// </summary>
    public class DragDropAdorner : Adorner
    {
        private readonly Rect? _bound;
        private readonly UIElement _boundElement;

        /// <summary>
        /// With boundElement the drawing is clipped to that element's area; otherwise a bound is
        /// taken in the adorned element's coordinates. Without either nothing is clipped.
        /// </summary>
        public DragDropAdorner(UIElement adornedElement, Rect? bound = null, UIElement boundElement = null) : base(adornedElement)
        {
            _bound = bound;
            _boundElement = boundElement;
            IsHitTestVisible = false;
        }

        /// <summary>
        /// 跟随的输入设备；不是触笔时按鼠标的屏幕位置跟随(拖放期间 WPF 不更新鼠标位置)
        /// </summary>
        public InputDevice InputDevice { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var element = AdornedElement;
            if (!TryGetPosition(element, out Point point))
                return;
            var size = element.RenderSize;
            Rect? clip = _bound;
            if (_boundElement != null && PresentationSource.FromVisual(_boundElement) != null)
            {
                clip = _boundElement.TransformToVisual(element).TransformBounds(new Rect(_boundElement.RenderSize));
            }
            if (clip.HasValue)
                drawingContext.PushClip(new RectangleGeometry(clip.Value));
            drawingContext.DrawRectangle(new VisualBrush(element), null,
                new Rect(new Point(point.X - size.Width / 2, point.Y - size.Height / 2), size));
            if (clip.HasValue)
                drawingContext.Pop();
        }

        private bool TryGetPosition(UIElement element, out Point point)
        {
            point = new Point();
            if (PresentationSource.FromVisual(element) == null)
                return false;
            if (InputDevice is StylusDevice stylus)
            {
                point = stylus.GetPosition(element);
                return true;
            }
            var pos = new POINT();
            if (!NativeMethods.GetCursorPos(ref pos))
                return false;
            point = element.PointFromScreen(new Point(pos.X, pos.Y));
            return true;
        }
    }
}
