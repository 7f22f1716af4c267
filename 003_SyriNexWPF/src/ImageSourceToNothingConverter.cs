/*
 * Passes a bound Uri through unchanged. Every other value, including a plain path string, returns
 * Binding.DoNothing, so the target keeps its previous value. Converting back is not supported.
 */
using System.Windows.Data;
using System.Globalization;

namespace SyriNex.WPF;

[ValueConversion(typeof(string), typeof(string))]
public class ImageSourceToNothingConverter : ConverterMarkupExtension<ImageSourceToNothingConverter>
{
    public override object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is Uri val && val != null)
        {
            return value;
        }

        return Binding.DoNothing;
    }

    public override object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
