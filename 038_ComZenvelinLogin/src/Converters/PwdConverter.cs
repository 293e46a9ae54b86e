using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Com.Zenvelin.Converters
{
    /// <summary>
    /// 密码强度：不足6位为0；否则为含有的字符种类数(数字、字母、其它字符)，1弱 2中 3强
    /// </summary>
    public class PwdConverter : IValueConverter
    {
        public static int PasswordStrength(string password)
        {
            if (string.IsNullOrEmpty(password) || password.Length < 6)
            {
                return 0;
            }
            int strength = 0;
            if (password.Any(char.IsDigit)) strength++;
            if (password.Any(c => c < 128 && char.IsLetter(c))) strength++;
            if (password.Any(c => !char.IsDigit(c) && !(c < 128 && char.IsLetter(c)))) strength++;
            return strength;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return PasswordStrength(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
