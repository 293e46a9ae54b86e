/*
 * Border that hands pen input to a draggable thumb. Its stylus plug-in reports down and move
 * packets. Each handler maps the first stylus point into window coordinates on the dispatcher. It
 * then captures the stylus to the Thumb held in Tag or, failing that, to the Thumb of a Track
 * child. All mode checks read static state on Constants.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Input.StylusPlugIns;
using Com.Zenvelin;
using Com.Zenvelin.Constant;

namespace RG.WPF.Toolkit.Controls
{
    public class StylusPlugInBorder : Border
    {
        // Using a DependencyProperty as the backing store for IsNormalWindow.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsNormalWindowProperty =
            DependencyProperty.Register("IsNormalWindow", typeof(bool), typeof(StylusPlugInBorder), new PropertyMetadata(false));

        /// <summary>
        /// When true, both stylus handlers return inside the queued action without capturing. The
        /// default of false allows capture.
        /// </summary>
        public bool IsNormalWindow
        {
            get { return (bool)GetValue(IsNormalWindowProperty); }
            set { SetValue(IsNormalWindowProperty, value); }
        }

        /// <summary>
        /// Added to StylusPlugIns in the constructor. Its down and move callbacks are the only way
        /// into the capture logic below.
        /// </summary>
        public InkPassThroughProcess InkPassThrough = new InkPassThroughProcess();
        public StylusPlugInBorder()
        {
            StylusPlugIns.Add(InkPassThrough);
            InkPassThrough.StylusDownHandle += InkPassThrough_StylusDownHandle;
            InkPassThrough.StylusMoveHandle += InkPassThrough_StylusMoveHandle;
        }

        void InkPassThrough_StylusMoveHandle(RawStylusInput rawStylusInput)
        {
            if (!Constants.IsPen && !Constants.IsSplitView)
            {
                return;
            }
            // Tag, Child, dependency properties and the visual tree belong to the element's
            // thread, so the rest is queued with BeginInvoke. IsNormalWindow is therefore read
            // when the action runs, not when the packet arrived.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsNormalWindow)
                {
                    return;
                }
                var rawStylusPoints = rawStylusInput.GetStylusPoints();
                var window = Window.GetWindow(this);
                // Only the first point of the packet is used. Translating it to window coordinates
                // makes it comparable with the split rectangles tested in CanCapture.
                var point = this.TranslatePoint(rawStylusPoints[0].ToPoint(), window);
                var editMode = Tag as Thumb;
                if (editMode != null && CanCapture(point))
                {
                    Stylus.Capture(editMode);
                    return;
                }
                // As in the down handler, a Thumb held in Tag takes precedence over the Track
                // child's thumb.
                var track = Child as Track;
                if (track != null)
                {
                    if (CanCapture(point))
                    {
                        Stylus.Capture(track.Thumb);
                    }
                }
            }));
        }

        void InkPassThrough_StylusDownHandle(RawStylusInput rawStylusInput)
        {
            if (!Constants.IsPen && !Constants.IsSplitView)
            {
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsNormalWindow)
                {
                    return;
                }
                var rawStylusPoints = rawStylusInput.GetStylusPoints();
                var window = Window.GetWindow(this);
                var point = this.TranslatePoint(rawStylusPoints[0].ToPoint(), window);
                var editMode = Tag as Thumb;
                if (editMode != null && CanCapture(point))
                {
                    Stylus.Capture(editMode);
                    return;
                }

                var track = Child as Track;
                if (track != null && CanCapture(point))
                {
                    Stylus.Capture(track.Thumb);
                    return;
                }
            }));
        }

        /// <summary>
        /// Returns false only in split view with both split controls set, when the point lies in a
        /// pane that is erasing or has a touch over its control. Example: the point is inside
        /// SplitViewRect1, IsSplitInEraser1 is false and SplitControl1 has no touches, so the first
        /// test fails; with the point outside SplitViewRect2, the result is true.
        /// </summary>
        private bool CanCapture(Point point)
        {
            if (!Constants.IsSplitView)
            {
                return true;
            }

            if (Constants.SplitControl1 == null || Constants.SplitControl2 == null)
            {
                return true;
            }

            if ((Constants.SplitViewRect1.Contains(point) && Constants.IsSplitInEraser1) || (Constants.SplitViewRect1.Contains(point) && !Constants.IsSplitInEraser1 && Constants.SplitControl1.TouchesOver.Count() > 0))
            {
                return false;
            }

            if ((Constants.SplitViewRect2.Contains(point) && Constants.IsSplitInEraser2) || (Constants.SplitViewRect2.Contains(point) && !Constants.IsSplitInEraser2 && Constants.SplitControl2.TouchesOver.Count() > 0))
            {
                return false;
            }

            return true;
        }
    }
}
