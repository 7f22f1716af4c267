/*
 * Answers true only for a Uri whose original string ends in .svg, compared case-sensitively. It
 * answers false for everything else, including null and plain path strings, so the result is
 * always a bool and converting back always throws.
 */
using System.Windows.Data;
using System.Globalization;

namespace SyriNex.WPF;

[ValueConversion(typeof(string), typeof(string))]
public class IsSVGImageSourceConverter : ConverterMarkupExtension<IsSVGImageSourceConverter>
{

    public override object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is Uri val && val != null && val.OriginalString.EndsWith(".svg"))
        {
            return true;
        }

        return false;
    }

    public override object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException("Cannot convert back to uri path based on a bool");
    }
}
