/*
 * Picks a corner radius for a bound image by its shape. A BitmapImage taller than it is wide gets
 * square corners. A landscape or square image, or any value that is not a BitmapImage (null
 * included), gets a radius of 8.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Altimeter.Converters
{
    public class ImageOrientationToCornerRadiusConverter : IValueConverter
    {
        private CornerRadius hThickness;
        private CornerRadius vThickness;

        public ImageOrientationToCornerRadiusConverter()
        {
            this.hThickness = new CornerRadius(8);
            this.vThickness = new CornerRadius(0);
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            BitmapImage thumbImageData = value as BitmapImage;
            if (thumbImageData != null)
            {
                // Equal sides fall to the else branch, so a 100x100 image gets the radius of 8.
                if (thumbImageData.Height > thumbImageData.Width)
                {
                    return vThickness;
                }
                else
                {
                    return hThickness;
                }
            }
            else
            {
                return hThickness;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Works one way only; a binding that writes back gets NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
