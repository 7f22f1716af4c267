/*
 * Joins multi-binding values with backslashes, and converting back splits a string into one value
 * per segment.
 */
using System.Globalization;
using System.IO;
using System.Linq;

namespace SyriNex.WPF;

public class MultiPathSplitterConverter : MultiConverMarkupExtension<MultiPathSplitterConverter>
{

    public override object Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
    {
        // The join runs only when every value passed in is a string; any other array is
        // returned as it is.
        if(values.All(v => v is string))
        {
            return string.Join("\\", values);
        }

        return values;
        
    }

    public override object[] ConvertBack(object value, Type[] targetTypes, object? parameter, CultureInfo culture)
    {
        if(value is string strFound)
        {
            // Empty segments are kept here, so a trailing separator adds an empty last value.
            var rtn = strFound.Split(Path.DirectorySeparatorChar, StringSplitOptions.None) as object[];
            return rtn;
        }

        return [value];
    }
}
