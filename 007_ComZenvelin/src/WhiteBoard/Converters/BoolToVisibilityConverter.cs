using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Com.Zenvelin.WhiteBoard.Converters
{
    /// <summary>
    /// true 为 Visible, 否则 Collapsed; 参数为 "invert" 时反过来
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool visible = value is bool b && b;
            if (string.Equals(parameter as string, "invert", StringComparison.OrdinalIgnoreCase))
            {
                visible = !visible;
            }
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
