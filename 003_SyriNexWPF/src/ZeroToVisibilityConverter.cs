/*
 * Shows an element only when a bound number is greater than zero.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace SyriNex.WPF
{
    [System.Windows.Data.ValueConversion(typeof(int), typeof(Visibility))]
    public class ZeroToVisibilityConverter : ConverterMarkupExtension<ZeroToVisibilityConverter>
    {
        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Only int, long, double, float and decimal are checked. Zero, negatives, NaN and
            // other types such as short, byte or a numeric string all give Collapsed.
            if ((value is int number && number > 0)
                || (value is long number2 && number2 > 0)
                || (value is double number3 && number3 > 0)
                || (value is float number4 && number4 > 0)
                || (value is decimal number5 && number5 > 0))
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public override object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back from visibility to the original number");
        }
    }
}
