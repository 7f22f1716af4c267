/*
 * Subtracts a fixed amount, given as the parameter, from a bound double and adds it back on the
 * way to the source. Both results are clamped at zero.
 */
using System.Globalization;

namespace SyriNex.WPF
{
    public class DoubleMalusConverter : ConverterMarkupExtension<DoubleMalusConverter>
    {
        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Non-double values pass through. The parameter may be a double, an int or a parseable
            // string: 100 with "30" gives 70, while 20 with 30 gives 0. Any other parameter,
            // including none, throws.
            if (value is not double number)
                return value;
            if (parameter is double doubleParameter)
                return Math.Max(0, number - doubleParameter);
            if (parameter is int intParameter)
                return Math.Max(0, number - intParameter);
            if (parameter is string stringParameter && double.TryParse(stringParameter, out double parsedParameter))
                return Math.Max(0, number - parsedParameter);
            throw new ArgumentException("Parameter has to be either double or int", nameof(parameter));
        }

        public override object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Because of the clamp, a round trip can lose the value: 20 with 30 becomes 0, which
            // converts back to 30.
            if (value is not double number)
                return value;
            if (parameter is double doubleParameter)
                return Math.Max(0, number + doubleParameter);
            if (parameter is int intParameter)
                return Math.Max(0, number + intParameter);
            if (parameter is string stringParameter && double.TryParse(stringParameter, out double parsedParameter))
                return Math.Max(0, number + parsedParameter);
            throw new ArgumentException("Parameter has to be either double or int", nameof(parameter));
        }
    }
}
