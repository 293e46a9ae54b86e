/*
 * Grid that, on a stylus down in pen mode or split view, publishes the ListBoxItem held in its Tag
 * as InkConstants.StylusPlugInObject. Nothing is published while IsNormalWindow is set.
 */
using Com.Zenvelin;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input.StylusPlugIns;
using Com.Zenvelin.Constant;

namespace RG.WPF.Toolkit.Controls
{
    public class StylusPlugInGrid : Grid
    {
        // Using a DependencyProperty as the backing store for IsNormalWindow.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsNormalWindowProperty =
            DependencyProperty.Register("IsNormalWindow", typeof(bool), typeof(StylusPlugInGrid), new PropertyMetadata(false));

        public bool IsNormalWindow
        {
            get { return (bool)GetValue(IsNormalWindowProperty); }
            set { SetValue(IsNormalWindowProperty, value); }
        }

        public InkPassThroughProcess InkPassThrough = new InkPassThroughProcess();
        public StylusPlugInGrid()
        {
            StylusPlugIns.Add(InkPassThrough);
            InkPassThrough.StylusDownHandle += InkPassThrough_StylusDownHandle;
        }

        void InkPassThrough_StylusDownHandle(RawStylusInput rawStylusInput)
        {
            if (!Constants.IsPen && !Constants.IsSplitView)
            {
                return;
            }
            // Queued on the dispatcher so Tag and IsNormalWindow are read on the element's thread,
            // at the moment the action runs rather than when the packet arrived.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsNormalWindow)
                {
                    return;
                }
                // Unlike the label, checkbox and text block variants, the grid never publishes
                // itself. If Tag is null or not a ListBoxItem, the shared object keeps its
                // previous value.
                var item = Tag as ListBoxItem;
                if (item != null)
                {
                    Com.Zenvelin.InkConstants.StylusPlugInObject = item;
                }
            }));
        }
    }
}
