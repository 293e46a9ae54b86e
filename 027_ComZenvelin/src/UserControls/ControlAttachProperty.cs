using System.Windows;

namespace Com.Zenvelin.UserControls
{
    /// <summary>
    /// 控件附加属性
    /// </summary>
    public static class ControlAttachProperty
    {
        /// <summary>
        /// A password box's text mirrored where its style can see it (a PasswordBox's Password
        /// cannot be bound), e.g. to show the placeholder only while it is empty.
        /// </summary>
        public static readonly DependencyProperty PasswordTextProperty = DependencyProperty.RegisterAttached(
            "PasswordText", typeof(string), typeof(ControlAttachProperty), new FrameworkPropertyMetadata(string.Empty));

        public static string GetPasswordText(DependencyObject d)
        {
            return (string)d.GetValue(PasswordTextProperty);
        }

        public static void SetPasswordText(DependencyObject d, string value)
        {
            d.SetValue(PasswordTextProperty, value);
        }
    }
}
