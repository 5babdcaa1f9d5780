/*
 * WPF converter that yields true only when value and ConverterParameter render the same string,
 * e.g. value 2 with parameter "2" gives true; a null on either side gives false, and converting
 * back returns null.
 */
using System;
using System.Windows.Data;

namespace WelneTro.DeviceManagerTool.Converter
{
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var ret = false;
            if (value != null && parameter != null && value.ToString() == parameter.ToString())
            {
                ret = true;
            }

            return ret;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
