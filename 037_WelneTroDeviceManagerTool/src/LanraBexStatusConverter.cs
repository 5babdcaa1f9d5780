/*
 * Maps a connection status value to the full path of an image in the application's Images folder.
 * ConvertBack returns null, so only the source-to-target direction converts.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WelneTro.DeviceManagerTool
{
    public class LanraBexStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string filePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "Disconnected.png");
            // The value is compared through its string form, so the int 1 and the string "1" both
            // pick Connected.png. Null, 0, 2 or text such as "abc" keep Disconnected.png.
            if (value != null)
            {
                int i = 0;
                if (int.TryParse(value.ToString(), out i) && i == 1)
                {
                    filePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "Connected.png");
                }
            }
            return filePath;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
