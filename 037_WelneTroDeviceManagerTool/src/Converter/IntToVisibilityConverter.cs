/*
 * WPF converter that shows an element only when value and ConverterParameter render the same
 * string, e.g. 3 with "3" gives Visible; a mismatch or a null on either side gives Collapsed, and
 * converting back returns null.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace WelneTro.DeviceManagerTool.Converter
{
    public class IntToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var ret = Visibility.Collapsed;
            if (value != null && parameter != null && value.ToString() == parameter.ToString())
            {
                ret = Visibility.Visible;
            }

            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
