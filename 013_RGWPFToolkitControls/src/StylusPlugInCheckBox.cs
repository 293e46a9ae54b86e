/*
 * CheckBox that records itself as the shared InkConstants.StylusPlugInObject when a stylus goes
 * down on it. This happens only when Constants.IsPen or Constants.IsSplitView is set and
 * IsNormalWindow is false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input.StylusPlugIns;
using Com.Zenvelin;
using Com.Zenvelin.Constant;
using InkConstants = Com.Zenvelin.InkConstants;

namespace RG.WPF.Toolkit.Controls
{
    public class StylusPlugInCheckBox : CheckBox
    {
        public Action InvokeAction;
        // Using a DependencyProperty as the backing store for IsNormalWindow.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsNormalWindowProperty =
            DependencyProperty.Register("IsNormalWindow", typeof(bool), typeof(StylusPlugInCheckBox), new PropertyMetadata(false));

        public bool IsNormalWindow
        {
            get { return (bool)GetValue(IsNormalWindowProperty); }
            set { SetValue(IsNormalWindowProperty, value); }
        }

        public InkPassThroughProcess InkPassThrough = new InkPassThroughProcess();
        public StylusPlugInCheckBox()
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

            // The assignment is queued on the dispatcher so it runs on the element's thread.
            // IsNormalWindow is checked at that later time. Because the target is a single static
            // slot, a later down on another such control replaces this value.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsNormalWindow)
                {
                    return;
                }
                InkConstants.StylusPlugInObject = this;
            }));
        }
    }
}
