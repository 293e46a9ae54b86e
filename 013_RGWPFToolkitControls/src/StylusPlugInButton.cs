using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input.StylusPlugIns;
using Com.Zenvelin.Constant;
using InkConstants = Com.Zenvelin.InkConstants;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// Button that records itself in InkConstants.StylusPlugInObject when a pen goes down on it.
    /// </summary>
    public class StylusPlugInButton : Button
    {
        public Action InvokeAction;

        public static readonly DependencyProperty IsNormalWindowProperty =
            DependencyProperty.Register("IsNormalWindow", typeof(bool), typeof(StylusPlugInButton), new PropertyMetadata(false));

        public bool IsNormalWindow
        {
            get { return (bool)GetValue(IsNormalWindowProperty); }
            set { SetValue(IsNormalWindowProperty, value); }
        }

        public InkPassThroughProcess InkPassThrough = new InkPassThroughProcess();
        public StylusPlugInButton()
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
