/*
 * Declares a ToolType attached property whose change handler slides the element horizontally to a
 * position tied to the selected tool. The element's RenderTransform must be a TranslateTransform,
 * whose X is animated over 280 ms with spline easing. While the WhiteBoardCanvas of the enclosing
 * WhiteBoardControl reports IsRomingKeydown, changes are ignored and the element stays where it
 * is.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Com.Zenvelin.Internal.Utils;

namespace Com.Zenvelin.WhiteBoard.Enums
{
    /// <summary>
    /// 工具类型枚举
    /// </summary>
    public static class ToolTypeAttachedProperty
    {
        public static DependencyProperty ToolTypeProperty =
            DependencyProperty.RegisterAttached("ToolType", typeof(ToolType),
                typeof(ToolTypeAttachedProperty),
                new FrameworkPropertyMetadata(OnToolTypeChanged));

        public static ToolType GetToolType(DependencyObject obj)
        {
            return (ToolType)obj.GetValue(ToolTypeProperty);
        }

        public static void SetToolType(DependencyObject obj, ToolType value)
        {
            obj.SetValue(ToolTypeProperty, value);

        }

        /// <summary>
        /// The roaming check runs before the transform check, so in that mode even an element
        /// without a TranslateTransform does not throw.
        /// </summary>
        private static void OnToolTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;

            if (element != null)
            {
                TranslateTransform transform = element.RenderTransform as TranslateTransform;
                //检查是否为漫游模式
                var wbControl = TreeHelper.TryFindParent<WhiteBoardControl>(element);
                // If there is no WhiteBoardControl ancestor, or its DataContext is not a
                // WhiteBoardCanvas, the animation runs as usual.
                if (wbControl != null)
                {
                    var wbCanvas = wbControl.DataContext as WhiteBoardCanvas;
                    if (wbCanvas != null)
                    {
                        if (wbCanvas.IsRomingKeydown)
                        {
                            return;
                        }
                    }
                }
                if (transform == null)
                {
                    throw new Exception("RenderTransform Must be TranslateTransform");
                }
                int value = 0;
                // Targets step by 72 per tool: Pointer (and None, which equals it) 0, Pen 72,
                // Eraser 144 and Lasso 216. Any other value also animates to 0.
                switch ((ToolType)e.NewValue)
                {
                    case ToolType.Pointer:
                        value = 0;
                        break;

                    case ToolType.Pen:
                        value = 72;
                        break;

                    case ToolType.Eraser:
                        value = 144;
                        break;

                    case ToolType.Lasso:
                        value = 216;
                        break;

                    default:
                        break;
                }

                // KeyTime at 100% places the single frame at the end of the duration, so the
                // spline shapes the whole 280 ms move from the current X.
                SplineDoubleKeyFrame keyFrame = new SplineDoubleKeyFrame()
                {
                    KeySpline = new KeySpline()
                    {
                        ControlPoint1 = new Point(0.4, 0),
                        ControlPoint2 = new Point(0.2, 1)
                    },

                    KeyTime = KeyTime.FromPercent(1),
                    Value = value
                };
              

                DoubleAnimationUsingKeyFrames ani =
                    new DoubleAnimationUsingKeyFrames()
                    {
                        Duration = TimeSpan.FromMilliseconds(280)
                    };
                ani.KeyFrames.Add(keyFrame);

                // BeginAnimation replaces any X animation still running, so a quick second change
                // starts from wherever the first one had reached.
                transform.BeginAnimation(TranslateTransform.XProperty, ani);
            }
        }
    }
}
