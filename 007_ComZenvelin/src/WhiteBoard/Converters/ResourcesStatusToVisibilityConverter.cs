/*
 * Despite its name, this converter maps a ResourcesStatus to an icon string rather than to a
 * Visibility. NeedDownloaded gives the icon_downloading resource and NeedUpdate gives icon_update.
 * Downloaded, any other state and any value that is not a ResourcesStatus all give an empty
 * string. Both icon strings are read once, from application resources, when the converter is
 * built.
 */
using Com.Zenvelin.WhiteBoard.Enums;
using System;
using System.Windows;
using System.Windows.Data;

namespace Com.Zenvelin.WhiteBoard.Converters
{
    public class ResourcesStatusToVisibilityConverter : IValueConverter
    {
        public String Icon_downloading;
        public String Icon_update;
        /// <summary>
        /// Runs at construction, so Application.Current must exist and hold both keys; a missing
        /// key yields null, and the ToString call then throws.
        /// </summary>
        public ResourcesStatusToVisibilityConverter()
        {
            Icon_downloading = Application.Current.Resources["icon_downloading"].ToString();
            Icon_update = Application.Current.Resources["icon_update"].ToString();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ResourcesStatus)
            {
                ResourcesStatus status = (ResourcesStatus)value;
                switch (status)
                {
                    case ResourcesStatus.NeedDownloaded:
                        return Icon_downloading;

                    case ResourcesStatus.Downloaded:
                        return string.Empty;

                    case ResourcesStatus.NeedUpdate:
                        return Icon_update;

                    default:
                        break;
                }

            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
