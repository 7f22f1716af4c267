/*
 * Gives a uniform margin of 8 when the bound window state is Maximized and 0 for any other state
 * or value. It is a plain IValueConverter, so it is used as a resource rather than inline.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SyriNex.WPF
{
    public class WindowStateToMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is WindowState state && state == WindowState.Maximized)
                return new Thickness(8);

            return new Thickness(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
