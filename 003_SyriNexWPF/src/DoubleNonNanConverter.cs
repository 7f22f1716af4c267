/*
 * Replaces NaN with 0.0 in both binding directions, so a NaN on one side never reaches the other.
 * Any value that is not a double leaves the other side unchanged through Binding.DoNothing.
 */
using System.Windows.Data;
using System.Globalization;

namespace SyriNex.WPF;

public class DoubleNonNaNConverter : ConverterMarkupExtension<DoubleNonNaNConverter>
{
    public override object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        double val;
        if (value is double dblVal)
        {
            val = dblVal;
        }
        else
        {
            return Binding.DoNothing;
        }

        // For example, NaN becomes 0.0, while 12.5 and infinities pass through as they are.
        if (double.IsNaN(val))
        {
            return 0.0;
        }
        return val;
    }

    public override object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        double val;
        if (value is double dblVal)
        {
            val = dblVal;
        }
        else
        {
            return Binding.DoNothing;
        }

        if (double.IsNaN(val))
        {
            return 0.0;
        }
        return val;
    }
}
