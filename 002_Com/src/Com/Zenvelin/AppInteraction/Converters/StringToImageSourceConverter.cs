/*
 * Turns a non-empty absolute path or URI string into a BitmapImage for binding, returning null for
 * null or empty input; converting back always yields null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Com.Zenvelin.AppInteraction.Converters
{
	public class StringToImageSourceConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string imagePath = (string)value;
			if (!String.IsNullOrEmpty(imagePath))
			{
				// A relative path throws UriFormatException, because UriKind.Absolute is required.
				return new BitmapImage(new Uri(imagePath, UriKind.Absolute));
			}
			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
