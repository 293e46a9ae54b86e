/*
 * Maps a menu item's MenuType, given as the converter parameter, and the bound int to a string of
 * 16s and 0s. It uses the same two bit tests as MenuBorderThicknessConverter: "16, 0, 0, 16" when
 * the doubled type exceeds the int, "0,16,16,0" when the int has no bits below the type, "16" when
 * both hold, and "0" otherwise.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Com.Zenvelin.WhiteBoard.Enums
{
    public class MenuThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                int intValue = (int)value;
                if (parameter != null)
                {
                    Type t = typeof(MenuType);
                    MenuType type = (MenuType)Enum.Parse(t, parameter.ToString(), true);
                    string thickness = null;
                    // For type 4 with int 4, 8 > 4 and 3 & 4 = 0, so both tests pass and the
                    // result is "16".
                    if ((int)type << 1 > intValue)
                    {
                        thickness = "16, 0, 0, 16";
                    }

                    if (((((int)type) - 1) & intValue) == 0)
                    {
                        if (string.IsNullOrEmpty(thickness))
                        {
                            thickness = "0,16,16,0";
                        }
                        else
                        {
                            thickness = "16";
                        }
                    }
                    if (string.IsNullOrEmpty(thickness))
                        thickness = "0";
                    return thickness;
                }
            }

            // A null value or a null parameter gives "0".
            return "0";
        }

        /// <summary>
        /// Ignores its input and always returns MenuType.CanNone.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return MenuType.CanNone;
        }

    }
}
