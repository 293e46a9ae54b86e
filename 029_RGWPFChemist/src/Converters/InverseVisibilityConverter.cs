/*
 * Converts Visible to Collapsed, and Hidden or Collapsed to Visible. ConvertBack is unsupported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RG.WPF.Chemist.Converters
{
    /// <summary>
    ///     反转可见性转换器
    /// </summary>
    public class InverseVisibilityConverter : IValueConverter
    {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            if (value is Visibility vis)
                return vis == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            // Any non-Visibility value, including null, gives Collapsed.
            return Visibility.Collapsed;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
