/*
 * Colours log entries by status: errors are orange-red, warnings orange, and everything else
 * white. It also maps colours back to statuses.
 */
using System;
using System.Globalization;
using System.Windows.Media;

namespace SyriNex.WPF
{
    [System.Windows.Data.ValueConversion(typeof(ELogStatus), typeof(SolidColorBrush))]
    public class LogItemStatusToForegroundConverter : ConverterMarkupExtension<LogItemStatusToForegroundConverter>
    {
        /// <summary>
        /// The shared system brushes are reused for every item instead of allocating a new brush
        /// per conversion.
        /// </summary>
        private static readonly SolidColorBrush _errorBrush = Brushes.OrangeRed;
        private static readonly SolidColorBrush _warningBrush = Brushes.Orange;
        private static readonly SolidColorBrush _defaultBrush = Brushes.White;

        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // A value that is not an ELogStatus, including null, gets white, as does any status
            // other than ERROR or WARNING.
            if (value is not ELogStatus status)
                return Brushes.White;

            switch (status)
            {
                case ELogStatus.ERROR:
                    return _errorBrush;
                case ELogStatus.WARNING:
                    return _warningBrush;
                case ELogStatus.DEFAULT:
                default:
                    return _defaultBrush;
            }
        }

        public override object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Matching is by colour, not by brush instance, so any SolidColorBrush of the same
            // colour maps back. A non-brush value maps to ERROR, and an unmatched colour leaves
            // the source unchanged.
            if (value is not SolidColorBrush brush)
                return ELogStatus.ERROR;
            if (brush.Color == _errorBrush.Color)
                return ELogStatus.ERROR;
            if (brush.Color == _warningBrush.Color)
                return ELogStatus.WARNING;
            if (brush.Color == _defaultBrush.Color)
                return ELogStatus.DEFAULT;
            return System.Windows.Data.Binding.DoNothing;
        }
    }
}
