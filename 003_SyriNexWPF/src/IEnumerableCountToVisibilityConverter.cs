/*
 * Shows an element only while a bound sequence has at least one item.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace SyriNex.WPF
{
    [System.Windows.Data.ValueConversion(typeof(IEnumerable), typeof(Visibility))]
    public class IEnumerableCountToVisibilityConverter : ConverterMarkupExtension<IEnumerableCountToVisibilityConverter>
    {
        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // The count is taken by enumerating through LINQ, so each conversion walks the
            // sequence. Null, non-sequence values and empty sequences give Collapsed, and a
            // non-empty string counts as a sequence.
            if (value is IEnumerable enumerable && enumerable.Cast<object>().Count() > 0)
                return Visibility.Visible;

            if (value is Array array && array.Length > 0)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public override object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back from visibility to the original IEnumerable collection");
        }
    }
}
