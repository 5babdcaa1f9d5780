/*
 * Holds the display values of one numbered Zigbee slot as a grid row. Every setter stores its
 * value and then calls OnPropertyChanged with the property's name, so bindings can pick up each
 * assignment ZigbeeControl makes, even one that repeats the same value. Every value except Index
 * is text already formatted for display. Index starts at 1. Model, Version, both RSSI values and
 * LowVoltageAlarm start as empty strings, while FullName, Status, Temperature, Humidity, Voltage
 * and Interval stay null until assigned.
 */
using System;

namespace WelneTro.DeviceManagerTool.Zigbee
{
    /// <summary>
    /// zigbee设备点信息模型
    /// </summary>
    public class ZigbeeDevicePointInfo : BasePropertyChangedNotifier
    {
        /// <summary>
        /// 索引
        /// </summary>
        public int Index
        {
            get { return this.m_Index; }
            // The string passed must equal the property name exactly, because WPF bindings find
            // the changed property by that name; the same holds for every setter below.
            set { this.m_Index = value; OnPropertyChanged("Index"); }
        }
        /// <summary>
        /// 名字
        /// </summary>
        public string FullName
        {
            get { return this.m_FullName; }
            set { this.m_FullName = value; OnPropertyChanged("FullName"); }
        }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status
        {
            get { return this.m_Status; }
            set { this.m_Status = value; OnPropertyChanged("Status"); }
        }
        /// <summary>
        /// 温度
        /// </summary>
        public string Temperature
        {
            get { return this.m_Temperature; }
            set { this.m_Temperature = value; OnPropertyChanged("Temperature"); }
        }
        /// <summary>
        /// 湿度
        /// </summary>
        public string Humidity
        {
            get { return this.m_Humidity; }
            set { this.m_Humidity = value; OnPropertyChanged("Humidity"); }
        }
        /// <summary>
        /// 电池电压
        /// </summary>
        public string Voltage
        {
            get { return this.m_Voltage; }
            set { this.m_Voltage = value; OnPropertyChanged("Voltage"); }
        }
        /// <summary>
        /// 设备型号
        /// </summary>
        public string Model
        {
            get { return this.m_Model; }
            set { this.m_Model = value; OnPropertyChanged("Model"); }
        }
        /// <summary>
        /// 设备版本
        /// </summary>
        public string Version
        {
            get { return this.m_Version; }
            set { this.m_Version = value; OnPropertyChanged("Version"); }
        }
        /// <summary>
        /// 终端RSSI
        /// </summary>
        public string RssiEnd
        {
            get { return this.m_RssiEnd; }
            set { this.m_RssiEnd = value; OnPropertyChanged("RssiEnd"); }
        }
        /// <summary>
        /// 协调器RSSI
        /// </summary>
        public string RssiCo
        {
            get { return this.m_RssiCo; }
            set { this.m_RssiCo = value; OnPropertyChanged("RssiCo"); }
        }
        /// <summary>
        /// 低电压报警阈值
        /// </summary>
        public string LowVoltageAlarm
        {
            get { return this.m_LowVoltageAlarm; }
            set { this.m_LowVoltageAlarm = value; OnPropertyChanged("LowVoltageAlarm"); }
        }
        /// <summary>
        /// 上传间隔
        /// </summary>
        public string Interval
        {
            get { return this.m_Interval; }
            set { this.m_Interval = value; OnPropertyChanged("Interval"); }
        }

        /// <summary>
        /// ZigbeeControl overwrites this default with the slot number, 1 to 65, when it creates
        /// each row.
        /// </summary>
        private int m_Index = 1;
        private string m_FullName;
        private string m_Status;
        private string m_Temperature;
        private string m_Humidity;
        private string m_Voltage;
        private string m_Model = "";
        private string m_Version = "";
        private string m_RssiEnd = "";
        private string m_RssiCo = "";
        private string m_LowVoltageAlarm = "";
        private string m_Interval;
    }
}
