/*
 * Base for multi-binding converters that can be written directly as a XAML markup extension.
 * ProvideValue hands out one lazily created T, shared by every use of that T, instead of a new
 * converter per binding. Subclasses supply Convert and ConvertBack.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace RG.WPF.PlainGeometry.Utils
{
    public abstract class BaseMultiValueConverter<T> : MarkupExtension, IMultiValueConverter
       where T : class, new()
    {
        #region IMultiValueConverter 成员

        public abstract object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture);

        public abstract object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture);

        #endregion

        private static T instance = null;

        public static T Instance
        {
            // Created with new T() on first access. The static field exists once per closed
            // generic type, so each T has its own instance.
            get { return instance ?? (instance = new T()); }
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Instance;
        }
    }
}
