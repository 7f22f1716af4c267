/*
 * Fills a template given as the parameter, replacing every occurrence of the word "replace" with
 * the value's text.
 */
using System;
using System.Globalization;

namespace SyriNex.WPF
{
    [System.Windows.Data.ValueConversion(typeof(string), typeof(string))]
    public class StringAppendConverter : ConverterMarkupExtension<StringAppendConverter>
    {
        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Example: template "Count: replace" and value 5 give "Count: 5". A null value removes
            // the word, and a blank or non-string parameter passes the value through untouched.
            if (parameter is not string format || string.IsNullOrWhiteSpace(format))
                return value;
            if (value is string text)
                return format.Replace("replace", text);
            return format.Replace("replace", value?.ToString());
        }

        public override object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
