/*
 * Returns a thickness string for one menu item, given the bound int and the item's MenuType named
 * in the converter parameter. Two bit tests on the int decide whether the item sits at either end
 * of the group. The strings follow Thickness syntax: left,top,right,bottom for four values, or
 * horizontal,vertical for two.
 */
using Com.Zenvelin.WhiteBoard.Enums;
using System;
using System.Windows;
using System.Windows.Data;

namespace Com.Zenvelin.WhiteBoard.Enums
{
    /// <summary>
    /// 为了实现圆头在中间形成一个带形状的按钮，中间的需要无边框
    /// </summary>
    public class MenuBorderThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                int intValue = (int)value;
                if (parameter != null)
                {
                    Type t = typeof(MenuType);
                    // The parse ignores case, and it throws if the parameter names no MenuType.
                    MenuType type = (MenuType)Enum.Parse(t, parameter.ToString(), true);

                    string thickness = null;
                    // True when doubling the type's value exceeds the int. For type 4 with int 7,
                    // 8 > 7, so the right edge is dropped with "1,1,0,1".
                    if ((int)type << 1 > intValue)
                    {
                        thickness = "1,1,0,1";
                    }
                    // True when the int shares no bits with type minus 1. For type 1 with int 7, 0
                    // & 7 = 0, so the left edge is dropped. An item passing both tests keeps a
                    // full "1" border, and type 2 with int 7 passes neither and gets "0,1".
                    if (((((int)type) - 1) & intValue) == 0)
                    {
                        if (string.IsNullOrEmpty(thickness))
                        {
                            thickness = "0,1,1,1";
                        }
                        else
                        {
                            thickness = "1";
                        }
                    }
                    if (string.IsNullOrEmpty(thickness))
                        thickness = "0,1";
                    return thickness;

                }
            }
            return "0,1";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            return DependencyProperty.UnsetValue;
        }

    }
}
