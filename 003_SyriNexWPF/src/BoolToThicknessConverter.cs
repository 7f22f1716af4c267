/*
 * Turns a bool into a uniform thickness: zero when false, and the size given as the parameter when
 * true. It also turns a thickness back into a bool.
 */
using System;
using System.Globalization;
using System.Windows;

namespace SyriNex.WPF
{
    [System.Windows.Data.ValueConversion(typeof(bool), typeof(Thickness))]
    public class BoolToThicknessConverter : ConverterMarkupExtension<BoolToThicknessConverter>
    {
        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not bool condition)
                return System.Windows.Data.Binding.DoNothing;
            if (!condition)
                return new Thickness(0);
            // The parameter may be an int or a numeric string, so "2" gives Thickness(2). True
            // with no usable parameter returns DoNothing, and the target keeps its value.
            if (parameter is int intParameter)
                return new Thickness(intParameter);
            if (parameter is string stringParameter && int.TryParse(stringParameter, out int parsedParameter))
                return new Thickness(parsedParameter);
            return System.Windows.Data.Binding.DoNothing;
        }

        public override object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not Thickness thickness)
                return System.Windows.Data.Binding.DoNothing;

            // Only Top is compared, and a missing parameter means size 0. With parameter "2",
            // Thickness(1,2,1,1) converts back to true and Thickness(0) to false. An unparsable
            // string returns DoNothing.
            int size = 0;
            if (parameter is string stringParameter && !int.TryParse(stringParameter, out size))
                return System.Windows.Data.Binding.DoNothing;
            if (parameter is int intParameter)
                size = intParameter;
            return thickness.Top == size;
        }
    }
}
