using System.Windows;
using WelneTro;

namespace LanraBex.Windows
{
    /// <summary>
    /// One cell of a battery group in BatteryControl's charts: its values, the device points they
    /// come from, whether an alarm outlines each value and whether each value column is shown.
    /// </summary>
    public class BatteryColumnValue : BasePropertyChangedNotifier
    {
        private string m_name = "";
        private double m_voltage;
        private double m_temperature;
        private double m_internalResistance;
        private int m_voltagePointID;
        private int m_voltagePointIndex;
        private int m_temperaturePointID;
        private int m_temperaturePointIndex;
        private int m_internalResistancePointID;
        private int m_internalResistancePointIndex;
        private Visibility m_volBorderDisplayState = Visibility.Collapsed;
        private Visibility m_temBorderDisplayState = Visibility.Collapsed;
        private Visibility m_resBorderDisplayState = Visibility.Collapsed;
        private Visibility m_volColumnVisibility = Visibility.Visible;
        private Visibility m_temColumnVisibility = Visibility.Visible;
        private Visibility m_internalResColumnVisibility = Visibility.Visible;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; OnPropertyChanged("Name"); }
        }

        public double Voltage
        {
            get { return m_voltage; }
            set { m_voltage = value; OnPropertyChanged("Voltage"); }
        }

        public double Temperature
        {
            get { return m_temperature; }
            set { m_temperature = value; OnPropertyChanged("Temperature"); }
        }

        public double InternalResistance
        {
            get { return m_internalResistance; }
            set { m_internalResistance = value; OnPropertyChanged("InternalResistance"); }
        }

        public int VoltagePointID
        {
            get { return m_voltagePointID; }
            set { m_voltagePointID = value; OnPropertyChanged("VoltagePointID"); }
        }

        public int VoltagePointIndex
        {
            get { return m_voltagePointIndex; }
            set { m_voltagePointIndex = value; OnPropertyChanged("VoltagePointIndex"); }
        }

        public int TemperaturePointID
        {
            get { return m_temperaturePointID; }
            set { m_temperaturePointID = value; OnPropertyChanged("TemperaturePointID"); }
        }

        public int TemperaturePointIndex
        {
            get { return m_temperaturePointIndex; }
            set { m_temperaturePointIndex = value; OnPropertyChanged("TemperaturePointIndex"); }
        }

        public int InternalResistancePointID
        {
            get { return m_internalResistancePointID; }
            set { m_internalResistancePointID = value; OnPropertyChanged("InternalResistancePointID"); }
        }

        public int InternalResistancePointIndex
        {
            get { return m_internalResistancePointIndex; }
            set { m_internalResistancePointIndex = value; OnPropertyChanged("InternalResistancePointIndex"); }
        }

        public Visibility VolBorderDisplayState
        {
            get { return m_volBorderDisplayState; }
            set { m_volBorderDisplayState = value; OnPropertyChanged("VolBorderDisplayState"); }
        }

        public Visibility TemBorderDisplayState
        {
            get { return m_temBorderDisplayState; }
            set { m_temBorderDisplayState = value; OnPropertyChanged("TemBorderDisplayState"); }
        }

        public Visibility ResBorderDisplayState
        {
            get { return m_resBorderDisplayState; }
            set { m_resBorderDisplayState = value; OnPropertyChanged("ResBorderDisplayState"); }
        }

        public Visibility VolColumnVisibility
        {
            get { return m_volColumnVisibility; }
            set { m_volColumnVisibility = value; OnPropertyChanged("VolColumnVisibility"); }
        }

        public Visibility TemColumnVisibility
        {
            get { return m_temColumnVisibility; }
            set { m_temColumnVisibility = value; OnPropertyChanged("TemColumnVisibility"); }
        }

        public Visibility InternalResColumnVisibility
        {
            get { return m_internalResColumnVisibility; }
            set { m_internalResColumnVisibility = value; OnPropertyChanged("InternalResColumnVisibility"); }
        }
    }
}
