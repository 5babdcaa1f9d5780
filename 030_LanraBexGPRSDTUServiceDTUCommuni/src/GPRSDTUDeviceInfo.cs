using System;

namespace WelneTro
{
    /// <summary>
    /// GPRS DTU 设备信息（注册、搜索应答及在线列表中的 96 字节设备信息）
    /// </summary>
    public class GPRSDTUDeviceInfo : BasePropertyChangedNotifier
    {
        private int m_MappingPort = 0;

        /// <summary>
        /// 设备类型
        /// </summary>
        public int DeviceType { get; set; }

        /// <summary>
        /// 版本
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// 设备序列号
        /// </summary>
        public UInt64 DeviceSerialNumber { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName { get; set; }

        public string IMEI { get; set; }

        public string ICCID { get; set; }

        public string IMSI { get; set; }

        /// <summary>
        /// 映射的虚拟串口端口（0 表示没有映射），列表显示后才由映射查询填入
        /// </summary>
        public int MappingPort
        {
            get { return m_MappingPort; }
            set
            {
                m_MappingPort = value;
                OnPropertyChanged("MappingPort");
            }
        }
    }
}
