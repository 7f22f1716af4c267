/*
 * Its ValueConversion attribute declares a mapping from Enum to string. Converting back throws
 * NotSupportedException, so any binding that writes to its source through this converter fails.
 */
using System.Globalization;

namespace SyriNex.WPF
{
    [System.Windows.Data.ValueConversion(typeof(Enum), typeof(string))]
    public partial class EnumDescriptionToStringConverter : ConverterMarkupExtension<EnumDescriptionToStringConverter>
    {
        public override object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back from description to the original enum value");
        }
    }
}
