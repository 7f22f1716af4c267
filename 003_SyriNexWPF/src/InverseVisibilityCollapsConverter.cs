/*
 * Flips a visibility in both directions: Visible becomes Collapsed, and everything else becomes
 * Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SyriNex.WPF
{
    [System.Windows.Data.ValueConversion(typeof(Visibility), typeof(Visibility))]
    public class InverseVisibilityCollapsConverter : ConverterMarkupExtension<InverseVisibilityCollapsConverter>
    {
        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Hidden, Collapsed and non-Visibility values all give Visible. So Hidden does not
            // survive a round trip: it converts to Visible and back to Collapsed.
            if (value is Visibility visibility)
            {
                if (visibility == Visibility.Visible)
                    return Visibility.Collapsed;

            }

            return Visibility.Visible;
        }

        public override object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is Visibility visibility)
            {
                if (visibility == Visibility.Visible)
                    return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }
    }
}
