/*
 * Converter that ignores its input: Convert always yields false, and ConvertBack yields
 * DependencyProperty.UnsetValue, which a binding treats as no value and does not write back.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Tool.Framework
{
	public class ValueConverter : IValueConverter
	{
		#region IValueConverter 成员

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return false; 
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}

		#endregion
	}
}
