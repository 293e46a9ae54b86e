using System.Windows;
using System.Windows.Controls.Primitives;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// Popup that the owner closes when a press lands outside it, if LostFocusClose is set.
    /// </summary>
    public class CustomPopup : Popup
    {
        public static readonly DependencyProperty LostFocusCloseProperty =
            DependencyProperty.Register("LostFocusClose", typeof(bool), typeof(CustomPopup), new PropertyMetadata(true));

        public bool LostFocusClose
        {
            get { return (bool)GetValue(LostFocusCloseProperty); }
            set { SetValue(LostFocusCloseProperty, value); }
        }
    }
}
