/*
 * Picks between a given brush and Transparent based on a bool, for a MultiBinding whose first
 * value is the bool and whose second is the brush.
 */
using System.Globalization;

namespace SyriNex.WPF
{
    public class BoolToTransparentMultiConverter : MultiConverMarkupExtension<BoolToTransparentMultiConverter>
    {
        public override object? Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
        {
            // Any other count or order of types returns DoNothing, so the target keeps its brush.
            // For example, (true, Red) gives Red and (false, Red) gives Transparent.
            if (values.Length != 2 || values[0] is not bool condition || values[1] is not System.Windows.Media.Brush brush)
                return System.Windows.Data.Binding.DoNothing;

            return condition ? brush : System.Windows.Media.Brushes.Transparent;
        }

        public override object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back from Brush to the original multi binding");
        }
    }
}
