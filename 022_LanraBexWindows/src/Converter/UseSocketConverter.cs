/*
 * Converts an integer flag to a bool for WPF binding, reading 0 as true, and converts a bool back
 * the same way.
 */
using System;
using System.Windows.Data;

namespace LanraBex.Windows.Converter
{
    public class UseSocketConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // "0" gives true, while "1" or non-integer text such as "abc" gives false.
            int iVal = 1;
            if (Int32.TryParse((value.ToString()), out iVal))
            { 
                if(iVal==0)
                {
                    return true;
                }
                return false;
            }
            return false;   
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // true gives 0, and false or text that is not a bool gives 1.
            bool isVal = false;
            if (bool.TryParse(value.ToString(), out isVal))
            {
                if (isVal)
                {
                    return 0;
                }
                return 1;
            }
            return 1;
        }
    }
}
