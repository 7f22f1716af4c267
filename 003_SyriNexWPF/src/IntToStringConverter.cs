/*
 * Shows an int as text and parses edited text back to an int.
 */
using System;
using System.Globalization;

namespace SyriNex.WPF
{
    [System.Windows.Data.ValueConversion(typeof(string), typeof(string))]
    public class IntToStringConverter : ConverterMarkupExtension<IntToStringConverter>
    {
        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Non-int values pass through unchanged.
            if (value is not int number)
                return value;
            return number.ToString();
        }

        public override object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Whitespace is trimmed first, so " 42 " gives 42. Text that does not parse returns
            // DoNothing, which leaves the source value as it was.
            if (value is string text && int.TryParse(text.Trim(), out int number))
                return number;
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
