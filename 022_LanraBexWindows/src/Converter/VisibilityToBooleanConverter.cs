using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LanraBex.Windows.Converter
{
    /// <summary>
    /// Visible 为 true，其它为 false；反向时 true 为 Visible，false 为 Collapsed
    /// </summary>
    public class VisibilityToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
