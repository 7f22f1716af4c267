/*
 * Returns an element's current ActualWidth or ActualHeight, chosen by the bound string, with the
 * element passed as the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SyriNex.WPF
{
    public class ParentSizeGetter : IValueConverter
    {
        /// <summary>
        /// The size is read only when the binding converts, so a later resize alone does not
        /// refresh it. Names other than "Width" and "Height" throw, and missing inputs give the int
        /// 0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string dimension && parameter is FrameworkElement element)
            {
                if (dimension == "Width")
                    return element.ActualWidth;
                if (dimension == "Height")
                    return element.ActualHeight;
                throw new NotSupportedException("'" + dimension + "' is not supported");
            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
