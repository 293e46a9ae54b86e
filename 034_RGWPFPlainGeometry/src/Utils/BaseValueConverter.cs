/*
 * Base for single-value converters that can be used directly as a XAML markup extension.
 * ProvideValue returns one lazily created T that is shared by every binding using it, rather than
 * building a converter per use. Subclasses implement Convert and ConvertBack.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace RG.WPF.PlainGeometry.Utils
{
    public abstract class BaseValueConverter<T> : MarkupExtension, IValueConverter
     where T : class, new()
    {

        #region IValueConverter Members

        public abstract object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);

        public abstract object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);

        #endregion

        #region MarkupExtension Members
        private static T instance = null;
        public static T Instance
        {
            // Built on first access. Because the field is static in a generic class, each T keeps
            // its own separate instance.
            get { return instance ?? (instance = new T()); }
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Instance;
        }
        #endregion
    }
}
