/*
 * Returns true only when the bound value and the converter parameter are both non-null and their
 * string forms are equal, so a control can follow one chosen value; converting back always gives
 * false.
 */
using System;
using System.Windows.Data;

namespace WelneTro.DeviceManagerTool.Dialog
{
    public class CommandTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool showBtn = false;
            if (value != null
                && parameter != null
                && value.ToString()==parameter.ToString())
            {
                showBtn = true;
            }
            return showBtn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return false;
        }
    }
}
