/*
 * Does the same for multi-value converters as the single-value base. Each derived class passes
 * itself as T, and ProvideValue returns one lazily created shared instance of T to every
 * MultiBinding that names it, instead of the parsed object.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace SyriNex.WPF
{
    public abstract class MultiConverMarkupExtension<T> : MarkupExtension, IMultiValueConverter
        where T : class, new()
    {
        private static T? _converter = null;

        public abstract object? Convert(object[] values, Type targetType, object? parameter, System.Globalization.CultureInfo culture);

        public abstract object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, System.Globalization.CultureInfo culture);

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ??= new();
        }
    }
}
