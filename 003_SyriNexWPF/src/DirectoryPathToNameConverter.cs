/*
 * Shows only the last segment of a directory path string, so C:\Data\Logs becomes Logs. Values
 * that are not strings pass through unchanged, and an empty string makes the DirectoryInfo
 * constructor throw.
 */
using System.Globalization;
using System.IO;

namespace SyriNex.WPF;

public class DirectoryPathToNameConverter : ConverterMarkupExtension<DirectoryPathToNameConverter>
{
    public override object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if(value is string val && !string.IsNullOrEmpty(val))
        {
            return new DirectoryInfo(val).Name;
        }

        return value;
    }

    public override object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException("Cannot convert only a name to a full path");
    }
}
