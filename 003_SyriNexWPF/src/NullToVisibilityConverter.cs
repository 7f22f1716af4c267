/*
 * Maps a bound value to visibility: null collapses the element so it takes no layout space, and
 * anything else shows it, including an empty string or 0. Converting back always throws.
 */
using System.Windows;
using System.Globalization;

namespace SyriNex.WPF;

public class NullToVisibilityConverter : ConverterMarkupExtension<NullToVisibilityConverter>
{
    public override object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return Visibility.Collapsed;
        }
        else
        {
            return Visibility.Visible;
        }
    }

    public override object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException("Cannot convert visibility back to object");
    }
}
