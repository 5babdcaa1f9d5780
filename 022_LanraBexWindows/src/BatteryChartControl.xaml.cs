using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace LanraBex.Windows
{
    /// <summary>
    /// One row of BatteryControl's cells: per cell its voltage, internal resistance and
    /// temperature (each shown while its column is), outlined in red while an alarm stands on it,
    /// and the cell's name below.
    /// </summary>
    public partial class BatteryChartControl : UserControl
    {
        public static readonly DependencyProperty DataItemsProperty =
            DependencyProperty.Register("DataItems", typeof(ObservableCollection<BatteryColumnValue>), typeof(BatteryChartControl), new UIPropertyMetadata(null));

        /// <summary>
        /// A visible alarm state gives a 2-pixel outline, any other none.
        /// </summary>
        public static readonly IValueConverter AlarmBorderConverter = new BorderConverter();

        public BatteryChartControl()
        {
            InitializeComponent();
        }

        public ObservableCollection<BatteryColumnValue> DataItems
        {
            get { return (ObservableCollection<BatteryColumnValue>)GetValue(DataItemsProperty); }
            set { SetValue(DataItemsProperty, value); }
        }

        private class BorderConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return new Thickness(value is Visibility && (Visibility)value == Visibility.Visible ? 2 : 0);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
