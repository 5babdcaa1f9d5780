/*
 * Holds one row of temperature-and-humidity device readings and settings for display. Each
 * property setter stores its value in a private backing field and then calls the inherited
 * OnPropertyChanged with that property's name. Every value except Index is kept as a string, so
 * any parsing, unit handling or validation is left to the code that assigns it. Setters raise the
 * notification on every assignment, even when the new value equals the old one. No property
 * depends on another, so they can be set in any order.
 */
using System;

namespace WelneTro.DeviceManagerTool.Zigbee
{
    /// <summary>
    /// TH界面的数据类
    /// </summary>
    public class LoraTHDevicePointInfo : BasePropertyChangedNotifier
    {
        /// <summary>
        /// 序号
        /// </summary>
        public int Index { get { return m_Index; } set { m_Index = value; OnPropertyChanged("Index"); } }
        /// <summary>
        /// Index starts at 1 rather than 0, so a newly created row reads as the first entry until a
        /// caller assigns its position.
        /// </summary>
        private int m_Index = 1;
        /// <summary>
        /// FullName has no initializer, so it reads as null until assigned, unlike the many fields
        /// below that start as an empty string.
        /// </summary>
        private string m_FullName;/// <summary>
        /// 名称
        /// </summary>
        public string FullName { get { return m_FullName; } set { m_FullName = value; OnPropertyChanged("FullName"); } }
        /// <summary>
        /// Status, Temperature, Humidity and Voltage also start as null, so code reading them
        /// before the first update must handle null rather than "".
        /// </summary>
        private string m_Status;/// <summary>
        /// 状态
        /// </summary>
        public string Status { get { return m_Status; } set { m_Status = value; OnPropertyChanged("Status"); } }
        private string m_Temperature;/// <summary>
        /// 温度
        /// </summary>
        public string Temperature { get { return m_Temperature; } set { m_Temperature = value; OnPropertyChanged("Temperature"); } }
        private string m_Humidity;/// <summary>
        /// 湿度
        /// </summary>
        public string Humidity { get { return m_Humidity; } set { m_Humidity = value; OnPropertyChanged("Humidity"); } }
        private string m_Voltage;/// <summary>
        /// 电压
        /// </summary>
        public string Voltage { get { return m_Voltage; } set { m_Voltage = value; OnPropertyChanged("Voltage"); } }/// <summary>
        /// 型号
        /// </summary>
        public string Model { get { return m_Model; } set { m_Model = value; OnPropertyChanged("Model"); } }
        /// <summary>
        /// Model starts as an empty string, so a check for a missing value must test for "" here
        /// but for null on FullName or Status.
        /// </summary>
        private string m_Model = "";/// <summary>
        /// 版本
        /// </summary>
        public string Version { get { return m_Version; } set { m_Version = value; OnPropertyChanged("Version"); } }
        private string m_Version = "";/// <summary>
        /// 源信号强度 
        /// </summary>
        public string RssiEnd { get { return m_RssiEnd; } set { m_RssiEnd = value; OnPropertyChanged("RssiEnd"); } }
        /// <summary>
        /// RssiEnd and RssiCo hold the two signal strengths as text exactly as assigned; no sign,
        /// unit or conversion is applied here.
        /// </summary>
        private string m_RssiEnd = "";/// <summary>
        /// 网关信号强度
        /// </summary>
        public string RssiCo { get { return m_RssiCo; } set { m_RssiCo = value; OnPropertyChanged("RssiCo"); } }
        private string m_RssiCo = "";/// <summary>
        /// 低压报警
        /// </summary>
        public string LowVoltageAlarm { get { return m_LowVoltageAlarm; } set { m_LowVoltageAlarm = value; OnPropertyChanged("LowVoltageAlarm"); } }
        private string m_LowVoltageAlarm = "";
        /// <summary>
        /// Interval has no initializer and stays null until set, unlike its neighbours
        /// LowVoltageAlarm and UpdateTime.
        /// </summary>
        private string m_Interval;/// <summary>
        /// 上报间隔
        /// </summary>
        public string Interval { get { return m_Interval; } set { m_Interval = value; OnPropertyChanged("Interval"); } }
        /// <summary>
        /// UpdateTime is stored as a string, so any date or time format comes from the assigning
        /// code and is not checked here.
        /// </summary>
        private string m_UpdateTime = "";/// <summary>
        /// 更新时间
        /// </summary>
        public string UpdateTime { get { return m_UpdateTime; } set { m_UpdateTime = value; OnPropertyChanged("UpdateTime"); } }/// <summary>
        /// /上报总次数
        /// </summary>
        public string Times { get { return m_Times; } set { m_Times = value; OnPropertyChanged("Times"); } }
        /// <summary>
        /// Times and LossRate are independent strings; this class does not derive the loss rate
        /// from the count, so both must be assigned separately.
        /// </summary>
        private string m_Times = "";/// <summary>
        /// 丢包率
        /// </summary>
        public string LossRate { get { return m_LossRate; } set { m_LossRate = value; OnPropertyChanged("LossRate"); } }
        private string m_LossRate = "";/// <summary>
        /// 设备ID
        /// </summary>
        public string DeviceID { get { return m_DeviceID; } set { m_DeviceID = value; OnPropertyChanged("DeviceID"); } }
        private string m_DeviceID = "";/// <summary>
        /// 温度阈值
        /// </summary>
        public string TemperatureThreshold { get { return m_TemperatureThreshold; } set { m_TemperatureThreshold = value; OnPropertyChanged("TemperatureThreshold"); } }
        /// <summary>
        /// The threshold values are plain text, and this class never compares them with
        /// Temperature, Humidity or Voltage.
        /// </summary>
        private string m_TemperatureThreshold = "";/// <summary>
        /// 湿度阈值
        /// </summary>
        public string HumidityThreshold { get { return m_HumidityThreshold; } set { m_HumidityThreshold = value; OnPropertyChanged("HumidityThreshold"); } }
        private string m_HumidityThreshold = "";/// <summary>
        /// 电压阈值
        /// </summary>
        public string LowVoltageThreshold { get { return m_LowVoltageThreshold; } set { m_LowVoltageThreshold = value; OnPropertyChanged("LowVoltageThreshold"); } }
        private string m_LowVoltageThreshold = "";/// <summary>
        /// 发射功率
        /// </summary>
        public string TransmitPower { get { return m_TransmitPower; } set { m_TransmitPower = value; OnPropertyChanged("TransmitPower"); } }
        private string m_TransmitPower = "";/// <summary>
        /// 网络状态
        /// </summary>
        public string NetworkStatus { get { return m_NetworkStatus; } set { m_NetworkStatus = value; OnPropertyChanged("NetworkStatus"); } }
        private string m_NetworkStatus = "";/// <summary>
        /// 上报索引
        /// </summary>
        public string UploadIndex { get { return m_UploadIndex; } set { m_UploadIndex = value; OnPropertyChanged("UploadIndex"); } }
        private string m_UploadIndex = "";/// <summary>
        /// 型号Id
        /// </summary>
        public string ModelId { get { return m_ModelId; } set { m_ModelId = value; OnPropertyChanged("ModelId"); } }
        private string m_ModelId = "";/// <summary>
        /// 温度补偿
        /// </summary>
        public string TemperatureCompensation { get { return m_TemperatureCompensation; } set { m_TemperatureCompensation = value; OnPropertyChanged("TemperatureCompensation"); } }
        private string m_TemperatureCompensation = "";/// <summary>
        /// 湿度补偿
        /// </summary>
        public string HumidityCompensation { get { return m_HumidityCompensation; } set { m_HumidityCompensation = value; OnPropertyChanged("HumidityCompensation"); } }
        /// <summary>
        /// Each string passed to OnPropertyChanged must match its property's name exactly, so
        /// renaming a property without also changing its literal leaves the notification naming the
        /// old property.
        /// </summary>
        private string m_HumidityCompensation = "";
    }
}
