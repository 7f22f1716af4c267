/*
 * Shows how many items a bound sequence holds, as a string.
 */
using System.Collections;
using System.Globalization;
using System.Linq;

namespace SyriNex.WPF
{
    [System.Windows.Data.ValueConversion(typeof(IEnumerable), typeof(string))]
    public class IEnumerableCountToStringConverter : ConverterMarkupExtension<IEnumerableCountToStringConverter>
    {
        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // The items are counted through LINQ on each conversion. A string is itself an
            // IEnumerable, so "abc" shows as 3. A null or non-sequence value returns DoNothing,
            // and the target keeps its text.
            if (value is IEnumerable enumerable)
            {
                int count = enumerable.Cast<object>().Count();
                return count.ToString();
            }

            if (value is Array array)
            {
                int count = array.Length;
                return count.ToString();
            }

            return System.Windows.Data.Binding.DoNothing;
        }

        public override object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back from count to the original IEnumerable collection");
        }
    }
}
