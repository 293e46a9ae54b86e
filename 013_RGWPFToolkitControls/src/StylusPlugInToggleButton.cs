using System;
using System.Windows;
using System.Windows.Input.StylusPlugIns;
using Com.Zenvelin.Constant;
using InkConstants = Com.Zenvelin.InkConstants;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// Toggle button that records itself in InkConstants.StylusPlugInObject when a pen goes down on
    /// it.
    /// </summary>
    public class StylusPlugInToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public Action InvokeAction;

        public static readonly DependencyProperty IsNormalWindowProperty =
            DependencyProperty.Register("IsNormalWindow", typeof(bool), typeof(StylusPlugInToggleButton), new PropertyMetadata(false));

        public bool IsNormalWindow
        {
            get { return (bool)GetValue(IsNormalWindowProperty); }
            set { SetValue(IsNormalWindowProperty, value); }
        }

        public InkPassThroughProcess InkPassThrough = new InkPassThroughProcess();
        public StylusPlugInToggleButton()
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
