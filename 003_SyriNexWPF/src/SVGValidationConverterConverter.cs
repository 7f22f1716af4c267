/*
 * Lets a bound Uri through only when its original string ends in .svg. Raster Uris, plain strings
 * and null all return Binding.DoNothing, so the target keeps its last value. Converting back is
 * not supported.
 */
using System.Windows.Data;
using System.Globalization;

namespace SyriNex.WPF;

[ValueConversion(typeof(string), typeof(string))]
public class SVGValidationConverterConverter : ConverterMarkupExtension<SVGValidationConverterConverter>
{
    public override object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is Uri val && val != null)
        {
            if(val.OriginalString.EndsWith(".svg"))
            {
                return value;
            }
        }

        return Binding.DoNothing;
    }

    public override object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
