/*
 * Turns a bool and an int from a multi-binding into a Visibility: the result is Visible only when
 * the bool is false and the int is not 1, and Collapsed otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Com.Zenvelin.WhiteBoard.Converters
{
    public class GridRightVisibilityMultiConverter : IMultiValueConverter
    {
        private static GridRightVisibilityMultiConverter instance;
        /// <summary>
        /// Shared instance, created on first access and reused after that.
        /// </summary>
        public static GridRightVisibilityMultiConverter Instance
        {
            get
            {
                return instance ?? (instance = new GridRightVisibilityMultiConverter());
            }
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values[0] must unbox as a bool and values[1] as an int, or the cast throws.
            bool boolValue = (bool)values[0];
            int intValue = (int)values[1];
            // For example, (false,1) and (true,5) both give Collapsed, while (false,0) gives
            // Visible.
            if (!boolValue && intValue == 1)
            {
                return Visibility.Collapsed;
            }
            if (boolValue == true)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
