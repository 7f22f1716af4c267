/*
 * Splits a path string into segments on the platform separator. Converting back joins a string
 * array with backslashes, and any other value passes through either way.
 */
using System.Globalization;
using System.IO;

namespace SyriNex.WPF;

public class PathSplitterConverter : ConverterMarkupExtension<PathSplitterConverter>
{

    public override object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if(value is string found)
        {
            // Empty segments are dropped, so \server\share gives [server, share]. That joins back
            // as server\share, so a leading separator does not survive a round trip.
            return found.Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
        }

        return value;
        
    }

    public override object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if(value is string[] arrFound)
        {
            return string.Join("\\", arrFound);
        }

        return value;
    }
}
