/*
 * Supplies an image Uri with a fallback: a value that is not a Uri, and an .svg Uri unless one is
 * allowed, resolves to the packaged Empty.png. Any other Uri passes through.
 */
using System.Windows.Data;
using System.Globalization;

namespace SyriNex.WPF;

[ValueConversion(typeof(string), typeof(string))]
public class ImageSourceToDefaultConverter : ConverterMarkupExtension<ImageSourceToDefaultConverter>
{
    private readonly Uri _defaultPath = new Uri("/SyriNex.WPF;component/Images/Empty.png", UriKind.RelativeOrAbsolute);

    public override object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is Uri val && val != null)
        {
            // The suffix check is case-sensitive, so a path ending in .SVG is treated like any
            // raster image and passed through.
            if(val.OriginalString.EndsWith(".svg"))
            {
                // Only a boxed bool true lets an .svg through. A XAML parameter written as True
                // arrives as a string, not a bool, so it still yields the fallback.
                if(parameter is bool b && b == true)
                {
                    return value;
                }
                else
                {
                    return _defaultPath;
                }
            }
            return value;
        }

        return _defaultPath;
    }

    public override object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
