/*
 * Packs multi-binding values into a new array, so the target holds its own array rather than the
 * one passed in. The copy is shallow, so the elements are the same references.
 */
using System.Globalization;

namespace SyriNex.WPF;

public class MultiBindingToObjectArray : MultiConverMarkupExtension<MultiBindingToObjectArray>
{
    public override object Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
    {
        object[] copied = new object[values.Length];
        Array.Copy(values, copied, values.Length);

        return copied;
    }

    public override object[] ConvertBack(object value, Type[] targetTypes, object? parameter, CultureInfo culture)
    {
        // An incoming array is handed back as it is; any other value becomes a one-element array.
        if (value is object[] val)
        {
            return val;
        }

        return [value];
    }
}
