/*
 * Picks a brush for a bound device key: black when the key's string form is in
 * SearchDeviceControl's shared s_DeviceObjectList, red when it is not. ConvertBack always returns
 * null.
 */
using System;
using System.Windows.Data;
using LanraBex.Windows.Controls;
namespace LanraBex.Windows.Converter
{
    public class DeviceColorConverter : IValueConverter
    {

        #region 接口实现

        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            System.Windows.Media.Brush brush = System.Windows.Media.Brushes.Black;
            // The value is converted with ToString() before the lookup, so a null value throws
            // here instead of giving a brush.
            if (!SearchDeviceControl.s_DeviceObjectList.ContainsKey(value.ToString()))
            {
                brush = System.Windows.Media.Brushes.Red;
            }

            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion

        #endregion
    }
}
