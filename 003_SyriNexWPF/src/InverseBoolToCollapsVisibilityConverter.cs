/*
 * Reverses the bool-to-visibility mapping: false shows the element, and anything else collapses
 * it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SyriNex.WPF
{
    [System.Windows.Data.ValueConversion(typeof(bool), typeof(Visibility))]
    public class InverseBoolToCollapsVisibilityConverter : ConverterMarkupExtension<InverseBoolToCollapsVisibilityConverter>
    {
        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // True, null and non-bool values all give Collapsed.
            if (value is bool condition)
            {
                if (!condition)
                    return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public override object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Visible maps back to false, and Hidden and Collapsed map to true. A non-Visibility
            // value gives false.
            if (value is Visibility visibility)
            {
                if (visibility == Visibility.Visible)
                    return false;
                return true;
            }

            return false;
        }
    }
}
