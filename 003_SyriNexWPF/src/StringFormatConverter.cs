/*
 * Turns a double into text for one-way WPF bindings, prefixing the converter parameter.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;

namespace SyriNex.WPF
{
	[ValueConversion(typeof(double), typeof(string))]
	public class StringFormatConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Example: the parameter "Avg: " and the value 3.14159 give "Avg: 3.14"; a non-double
			// value makes the cast throw.
			return (string)parameter + ((double)value).ToString("0.00");
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Trace.TraceError("StringFormatConverter: does not support TwoWay or OneWayToSource bindings.");
			// UnsetValue tells the binding that no value was produced.
			return DependencyProperty.UnsetValue;
		}
	}
}
