using System;
using System.Linq;
using System.Windows.Data;

namespace LanraBex.GPRSDTUTool.Controls
{
    public class VersionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string retu = "";
            if (value != null && value is Int32)
            {
                var tempItem=BitConverter.GetBytes((Int32)value).Reverse().ToArray();
                retu = $"{tempItem[0].ToString()}.{tempItem[1].ToString()}.{tempItem[2].ToString()}.{tempItem[3].ToString()}";
            }
            return retu;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
