/*
 * Maps a bool to Visible or Collapsed, and back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SyriNex.WPF
{
    [System.Windows.Data.ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToCollapsVisibilityConverter : ConverterMarkupExtension<BoolToCollapsVisibilityConverter>
    {
        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Only false collapses the element; true, null and non-bool values all show it.
            if (value is bool condition)
            {
                if (!condition)
                    return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public override object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Visible maps back to true, while both Hidden and Collapsed map to false. A
            // non-Visibility value gives true.
            if (value is Visibility visibility)
            {
                if (visibility == Visibility.Visible)
                    return true;
                return false;
            }

            return true;
        }
    }
}
