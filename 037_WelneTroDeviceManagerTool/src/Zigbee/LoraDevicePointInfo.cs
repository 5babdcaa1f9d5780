/*
 * Holds the readings and settings of one point behind a Lora converter as bindable properties:
 * identity (index, name, device ID, model, version), measurements (temperature, humidity,
 * voltage), link quality, thresholds and timing. Every setter stores the value and raises
 * PropertyChanged through BasePropertyChangedNotifier with that property's name, so bound views
 * refresh whenever a field is written. Every value except Index is a string, so parsing and
 * formatting take place outside this class.
 */
using System;

namespace WelneTro.DeviceManagerTool.Zigbee
{
    /// <summary>
    /// Lora转换器的数据点对象
    /// </summary>
    public class LoraDevicePointInfo : BasePropertyChangedNotifier
    {
        /// <summary>
        /// Starts at 1, the same default as PointIndex on the point-setting controls.
        /// </summary>
        int m_Index = 1;

        /// <summary>
        /// 索引
        /// </summary>
        public int Index
        {
            get { return m_Index; }
            // The notification is raised even when the new value equals the old one, because no
            // equality check is made.
            set
            {
                m_Index = value;
                // The string passed must match the property name exactly, otherwise bindings to
                // Index are not refreshed. The same holds for every setter below.
                OnPropertyChanged("Index");
            }
        }

        /// <summary>
        /// FullName, Status, Temperature, Humidity, Voltage and Interval start as null, while the
        /// other string fields start empty. Bindings show both as blank, but code that reads them
        /// must allow for null.
        /// </summary>
        string m_FullName;
        /// <summary>
        /// 点名
        /// </summary>
        public string FullName
        {
            get { return m_FullName; }
            set
            {
                m_FullName = value;
                OnPropertyChanged("FullName");
            }
        }

        string m_Status;
        /// <summary>
        /// 状态
        /// </summary>
        public string Status
        {
            get { return m_Status; }
            set
            {
                m_Status = value;
                OnPropertyChanged("Status");
            }
        }

        /// <summary>
        /// Temperature, humidity and voltage are kept as display text, not numbers, so unit and
        /// precision are whatever the writer supplied; nothing here validates them.
        /// </summary>
        string m_Temperature;
        /// <summary>
        /// 温度
        /// </summary>
        public string Temperature
        {
            get { return m_Temperature; }
            set
            {
                m_Temperature = value;
                OnPropertyChanged("Temperature");
            }
        }

        string m_Humidity;
        /// <summary>
        /// 湿度
        /// </summary>
        public string Humidity
        {
            get { return m_Humidity; }
            set
            {
                m_Humidity = value;
                OnPropertyChanged("Humidity");
            }
        }

        string m_Voltage;
        /// <summary>
        /// 电压
        /// </summary>
        public string Voltage
        {
            get { return m_Voltage; }
            set
            {
                m_Voltage = value;
                OnPropertyChanged("Voltage");
            }
        }

        string m_Model = "";
        /// <summary>
        /// 型号
        /// </summary>
        public string Model
        {
            get { return m_Model; }
            set
            {
                m_Model = value;
                OnPropertyChanged("Model");
            }
        }

        string m_Version = "";
        /// <summary>
        /// 版本号
        /// </summary>
        public string Version
        {
            get { return m_Version; }
            set
            {
                m_Version = value;
                OnPropertyChanged("Version");
            }
        }

        /// <summary>
        /// The signal strengths and LossRate further down are also plain strings; their range and
        /// format are not checked in this class.
        /// </summary>
        string m_RssiEnd = "";
        /// <summary>
        /// 终端心跳信号强度
        /// </summary>
        public string RssiEnd
        {
            get { return m_RssiEnd; }
            set
            {
                m_RssiEnd = value;
                OnPropertyChanged("RssiEnd");
            }
        }

        string m_RssiCo = "";
        /// <summary>
        /// 协调器心跳信号强度
        /// </summary>
        public string RssiCo
        {
            get { return m_RssiCo; }
            set
            {
                m_RssiCo = value;
                OnPropertyChanged("RssiCo");
            }
        }

        /// <summary>
        /// Holds the alarm state as text, separate from LowVoltageThreshold further down, which
        /// holds the limit.
        /// </summary>
        string m_LowVoltageAlarm = "";
        /// <summary>
        /// 低电压告警
        /// </summary>
        public string LowVoltageAlarm
        {
            get { return m_LowVoltageAlarm; }
            set
            {
                m_LowVoltageAlarm = value;
                OnPropertyChanged("LowVoltageAlarm");
            }
        }

        /// <summary>
        /// Interval is stored as text, and no unit or minimum is enforced here.
        /// </summary>
        string m_Interval;
        /// <summary>
        /// 采集间隔
        /// </summary>
        public string Interval
        {
            get { return m_Interval; }
            set
            {
                m_Interval = value;
                OnPropertyChanged("Interval");
            }
        }

        /// <summary>
        /// UpdateTime and Times are free-form text; neither is parsed as a date in this class.
        /// </summary>
        string m_UpdateTime = "";
        /// <summary>
        /// 最后更新时间
        /// </summary>
        public string UpdateTime
        {
            get { return m_UpdateTime; }
            set
            {
                m_UpdateTime = value;
                OnPropertyChanged("UpdateTime");
            }
        }

        string m_Times = "";
        /// <summary>
        /// 时间
        /// </summary>
        public string Times
        {
            get { return m_Times; }
            set
            {
                m_Times = value;
                OnPropertyChanged("Times");
            }
        }

        string m_LossRate = "";
        /// <summary>
        /// 丢包率
        /// </summary>
        public string LossRate
        {
            get { return m_LossRate; }
            set
            {
                m_LossRate = value;
                OnPropertyChanged("LossRate");
            }
        }

        string m_DeviceID = "";
        /// <summary>
        /// 设备ID
        /// </summary>
        public string DeviceID
        {
            get { return m_DeviceID; }
            set
            {
                m_DeviceID = value;
                OnPropertyChanged("DeviceID");
            }
        }

        /// <summary>
        /// Threshold fields are only stored; this class never compares readings against them.
        /// </summary>
        string m_TemperatureThreshold = "";
        /// <summary>
        /// 温度阈值
        /// </summary>
        public string TemperatureThreshold
        {
            get { return m_TemperatureThreshold; }
            set
            {
                m_TemperatureThreshold = value;
                OnPropertyChanged("TemperatureThreshold");
            }
        }

        string m_HumidityThreshold = "";
        /// <summary>
        /// 湿度阈值
        /// </summary>
        public string HumidityThreshold
        {
            get { return m_HumidityThreshold; }
            set
            {
                m_HumidityThreshold = value;
                OnPropertyChanged("HumidityThreshold");
            }
        }

        string m_LowVoltageThreshold = "";
        /// <summary>
        /// 低电压阈值
        /// </summary>
        public string LowVoltageThreshold
        {
            get { return m_LowVoltageThreshold; }
            set
            {
                m_LowVoltageThreshold = value;
                OnPropertyChanged("LowVoltageThreshold");
            }
        }

        /// <summary>
        /// TransmitPower and NetworkStatus, like the other fields, raise a notification on every
        /// write.
        /// </summary>
        string m_TransmitPower="";
        /// <summary>
        /// 发射功率
        /// </summary>
        public string TransmitPower
        {
            get { return m_TransmitPower; }
            set
            {
                m_TransmitPower = value;
                OnPropertyChanged("TransmitPower");
            }
        }

        string m_NetworkStatus="";
        /// <summary>
        /// 网络状态
        /// </summary>
        public string NetworkStatus
        {
            get { return m_NetworkStatus; }
            set
            {
                m_NetworkStatus = value;
                OnPropertyChanged("NetworkStatus");
            }
        }

    }
}
