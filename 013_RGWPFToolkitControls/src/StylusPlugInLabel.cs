/*
 * Label that records itself as the shared InkConstants.StylusPlugInObject when a stylus goes down
 * on it. This happens only while Constants.IsPen or Constants.IsSplitView is true and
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
    public class StylusPlugInLabel : Label
    {
        public Action InvokeAction;
        // Using a DependencyProperty as the backing store for IsNormalWindow.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsNormalWindowProperty =
            DependencyProperty.Register("IsNormalWindow", typeof(bool), typeof(StylusPlugInLabel), new PropertyMetadata(false));

        public bool IsNormalWindow
        {
            get { return (bool)GetValue(IsNormalWindowProperty); }
            set { SetValue(IsNormalWindowProperty, value); }
        }

        public InkPassThroughProcess InkPassThrough = new InkPassThroughProcess();
        public StylusPlugInLabel()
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

            // Queued with BeginInvoke so the dependency property read and the static write happen
            // on the element's thread. Any other control writing the same static slot afterwards
            // replaces this label.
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
