/*
 * Reduces a file path string to its file name with extension, so C:\Data\report.txt becomes
 * report.txt. Values that are not strings pass through, and so does an empty string.
 */
using System.Globalization;
using System.IO;

namespace SyriNex.WPF;

public class FilePathToNameConverter : ConverterMarkupExtension<FilePathToNameConverter>
{
    public override object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if(value is string val && !string.IsNullOrEmpty(val))
        {
            return new FileInfo(val).Name;
        }

        return value;
    }

    public override object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException("Cannot convert only a name to a full path");
    }
}
