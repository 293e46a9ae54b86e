using System.Windows;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// Popup that the owner closes when a press lands outside it, if LostFocusClose is set.
    /// Topmost comes from PopupEx.
    /// </summary>
    public class CustomPopup : PopupEx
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
