/*
 * A resize handle for a control placed on a Canvas, possibly rotated. DragStarted takes the
 * control from the thumb's DataContext and caches its RenderTransformOrigin and rotation angle.
 * Each DragDelta then uses the cached values, with the thumb's own alignment choosing which edge
 * moves, to change Width or Height and shift Canvas.Left and Canvas.Top.
 */
using System;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.Toolkit.Controls
{
    public class ResizeThumb : Thumb
    {
        private double angle;
        private Point transformOrigin;

        private Control contentControl;

        public ResizeThumb()
        {
            this.DragStarted += new DragStartedEventHandler(this.ResizeThumb_DragStarted);
            this.DragDelta += new DragDeltaEventHandler(this.ResizeThumb_DragDelta);
        }

        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (contentControl != null)
            {
                double deltaY, deltaX;

                // Only the Top and Bottom alignments resize vertically, and Center or Stretch
                // leaves the height alone; the same holds for width below.
                switch (this.VerticalAlignment)
                {
                    case VerticalAlignment.Bottom:
                        // For the bottom edge, dragging down gives a negative deltaY, so Height
                        // grows. Min caps shrinking at MinHeight: with ActualHeight 100 and
                        // MinHeight 30, dragging up by 90 gives min(90, 70) = 70, and Height ends
                        // at 30.
                        deltaY = Math.Min(-e.VerticalChange, contentControl.ActualHeight - contentControl.MinHeight);
                        // At angle 0 both offsets are 0 and the position stays put; under rotation
                        // they shift the control by amounts scaled by transformOrigin.Y.
                        Canvas.SetTop(contentControl, Canvas.GetTop(contentControl) + (transformOrigin.Y * deltaY * (1 - Math.Cos(-angle))));
                        Canvas.SetLeft(contentControl, Canvas.GetLeft(contentControl) - deltaY * transformOrigin.Y * Math.Sin(-angle));
                        contentControl.Height -= deltaY;
                        break;
                    case VerticalAlignment.Top:
                        // For the top edge, dragging down by 10 gives deltaY = 10. Height shrinks
                        // by 10 and, at angle 0, Top moves down 10, so the bottom edge stays where
                        // it was.
                        deltaY = Math.Min(e.VerticalChange, contentControl.ActualHeight - contentControl.MinHeight);
                        Canvas.SetTop(contentControl, Canvas.GetTop(contentControl) + (deltaY * Math.Cos(-angle) + transformOrigin.Y * deltaY * (1 - Math.Cos(-angle))));
                        Canvas.SetLeft(contentControl, Canvas.GetLeft(contentControl) + (deltaY * Math.Sin(-angle)) - deltaY * transformOrigin.Y * Math.Sin(-angle));
                        contentControl.Height -= deltaY;
                        break;
                }

                switch (this.HorizontalAlignment)
                {
                    case HorizontalAlignment.Left:
                        // The left edge mirrors the top edge using HorizontalChange; the
                        // horizontal cases use +angle where the vertical ones use -angle.
                        deltaX = Math.Min(e.HorizontalChange, contentControl.ActualWidth - contentControl.MinWidth);
                        Canvas.SetTop(contentControl, Canvas.GetTop(contentControl) + (deltaX * Math.Sin(angle)) - transformOrigin.X * deltaX * Math.Sin(angle));
                        Canvas.SetLeft(contentControl, Canvas.GetLeft(contentControl) + (deltaX * Math.Cos(angle)) + transformOrigin.X * deltaX * (1 - Math.Cos(angle)));
                        contentControl.Width -= deltaX;
                        break;
                    case HorizontalAlignment.Right:
                        // For the right edge, dragging right gives a negative deltaX and widens
                        // the control; at angle 0, Left and Top stay unchanged.
                        deltaX = Math.Min(-e.HorizontalChange, contentControl.ActualWidth - contentControl.MinWidth);
                        Canvas.SetTop(contentControl, Canvas.GetTop(contentControl) - transformOrigin.X * deltaX * Math.Sin(angle));
                        Canvas.SetLeft(contentControl, Canvas.GetLeft(contentControl) + (deltaX * transformOrigin.X * (1 - Math.Cos(angle))));
                        contentControl.Width -= deltaX;
                        break;
                }
            }
            // Handled is set even when no control was found, so the drag is never passed on.
            e.Handled = true;
        }

        private void ResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // If DataContext is not a Control, contentControl becomes null and later deltas change
            // nothing.
            contentControl = this.DataContext as Control;

            if (contentControl != null)
            {
                transformOrigin = contentControl.RenderTransformOrigin;
                RotateTransform rotateTransform = contentControl.RenderTransform as RotateTransform;

                if (rotateTransform != null)
                {
                    // The rotation is converted from degrees to radians, so 90 becomes π/2; any
                    // RenderTransform other than a RotateTransform counts as 0.
                    angle = rotateTransform.Angle * Math.PI / 180.0;
                }
                else
                {
                    angle = 0;
                }
            }
        }
    }
}
