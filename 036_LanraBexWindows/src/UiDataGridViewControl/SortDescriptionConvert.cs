/*
 * A WPF value converter that makes an element visible only when the bound ListSortDirection
 * matches the converter parameter text "Ascending" or "Descending". Every other combination
 * collapses it.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LanraBex.Windows.UiDataGridViewControl
{
    public class SortDescriptionConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a ListSortDirection and the parameter non-null, or the cast or
            // ToString throws.
            ListSortDirection ls = (ListSortDirection)value;
            if ((ls == ListSortDirection.Ascending && parameter.ToString() == "Ascending") || (ls == ListSortDirection.Descending && parameter.ToString() == "Descending"))
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the exact text 升序 gives Ascending; any other text gives Descending.
            return value.ToString() == "升序" ? ListSortDirection.Ascending : ListSortDirection.Descending;
        }
    }
}
