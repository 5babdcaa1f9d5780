/*
 * Turns a tree level number into a left margin, indenting nested items by 15 units per level; the
 * conversion is one-way only.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace WelneTro.DeviceManagerTool.Converter
{
    public class LevelToMarginConverter : IValueConverter
    {
        const double c_IndentSize = 15.0;

        #region IValueConverter Members

        public object Convert(object o, Type type, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int; level 2 gives a left margin of 30.
            return new Thickness((int)o * c_IndentSize, 0, 0, 0);
        }


        public object ConvertBack(object o, Type type, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
