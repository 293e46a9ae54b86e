/*
 * Converts a Visibility to a corner radius: Hidden or Collapsed gives rounded bottom corners of
 * 16, while Visible or any non-Visibility value gives square corners. ConvertBack is unsupported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace RG.WPF.Chemist.Converters
{
    public class InputRegionCornerRadiusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Visibility visiable)
            {
                if (visiable != Visibility.Visible)
                {
                    return new CornerRadius(0, 0, 16, 16);
                }
            }

            return new CornerRadius(0);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
