/*
 * Lets a converter be written inline in XAML as a markup extension. Each derived converter passes
 * itself as T. ProvideValue hands back one lazily created T that is shared by every binding using
 * it, not the instance XAML just parsed.
 */
using System.Windows.Data;
using System.Windows.Markup;

namespace SyriNex.WPF
{
    public abstract class ConverterMarkupExtension<T> : MarkupExtension, IValueConverter
        where T : class, new()
    {
        private static T? _converter = null;

        public abstract object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture);

        public abstract object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture);

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ??= new();
        }
    }
}
