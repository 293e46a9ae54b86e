/*
 * Declares an IsChecked attached property of type bool? that any DependencyObject can hold. Its
 * default is false and it has no change callback, so it only has an effect through code or
 * bindings that read it.
 */
using System.Windows;

namespace RG.WPF.Toolkit.Controls.Helper
{
    public static class PasswordBoxHelper
    {
        /// <summary>
        /// 注册IsChecked附加属性
        /// </summary>
        public static DependencyProperty IsCheckedProperty = 
            DependencyProperty.RegisterAttached("IsChecked", typeof(bool?), typeof(PasswordBoxHelper),new FrameworkPropertyMetadata(false));

        public static bool? GetIsChecked(DependencyObject d)
        {
            return (bool?)d.GetValue(IsCheckedProperty);
        }

        public static void SetIsChecked(DependencyObject d, bool? value)
        {
            d.SetValue(IsCheckedProperty, value);
        }
    }
}
