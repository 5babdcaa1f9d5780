/*
 * Turns a bound BatteryColumnValue into its Name for display; converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace LanraBex.Windows
{
    public class IndependentValueBindingConverter : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is cast with as, so it must be a BatteryColumnValue.
            var v = value as BatteryColumnValue;
            return v.Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
