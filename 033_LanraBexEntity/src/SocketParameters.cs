/*
 * Configuration of one socket channel tied to a COM port index and a socket index. It holds the
 * work mode, local and peer endpoints, port auto-increment flags, bus use, the UDP multicast
 * address, the E210 UDP port range, connection-loss monitoring switches and frame conversion
 * options. Most setters raise PropertyChanged after storing the value. ComIndex, SocketIndex, both
 * increase flags and ConnectionStatus store silently. By default both ports are 8000 and only the
 * local port auto-increments. Strings start empty, except E210UDPIpAddr, which starts null.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace LanraBex.Entity
{
    /// <summary>
    /// Socket配置参数
    /// （V2000系列）
    /// </summary>
    public class SocketParameters : INotifyPropertyChanged
    {
        /// <summary>
        /// COM口索引
        /// </summary>
        private Int32 m_ComIndex;

        /// <summary>
        /// The index values are set silently, so a change made after the object is bound is not
        /// announced.
        /// </summary>
        public Int32 ComIndex
        {
            get { return m_ComIndex; }
            set { m_ComIndex = value; }
        }

        /// <summary>
        /// Socket口索引
        /// </summary>
        private Int32 m_SocketIndex;

        public Int32 SocketIndex
        {
            get { return m_SocketIndex; }
            set { m_SocketIndex = value; }
        }

        /// <summary>
        /// 工作模式
        /// </summary>
        private Int32 m_WorkMode;

        public Int32 WorkMode
        {
            get { return m_WorkMode; }
            set { m_WorkMode = value; OnPropertyChanged("WorkMode"); }
        }

        /// <summary>
        /// 本地端口号
        /// </summary>
        private Int32 m_LocalPort = 8000;

        /// <summary>
        /// Local and peer ports both default to 8000 and accept any Int32, including values outside
        /// 0 to 65535.
        /// </summary>
        public Int32 LocalPort
        {
            get { return m_LocalPort; }
            set { m_LocalPort = value; OnPropertyChanged("LocalPort"); }
        }

        /// <summary>
        /// 目的主机名称
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        private String m_PeerName = "";

        /// <summary>
        /// The MarshalAs attribute on the field describes a 64-character buffer, but the setter
        /// stores strings of any length.
        /// </summary>
        public String PeerName
        {
            get { return m_PeerName; }
            set { m_PeerName = value; OnPropertyChanged("PeerName"); }
        }

        /// <summary>
        /// 目的主机端口号
        /// </summary>
        private Int32 m_PeerPort = 8000;

        public Int32 PeerPort
        {
            get { return m_PeerPort; }
            set { m_PeerPort = value; OnPropertyChanged("PeerPort"); }
        }

        /// <summary>
        /// 本地端口号是否自增
        /// </summary>
        private Boolean m_LocalPortIncrease = true;

        /// <summary>
        /// Defaults to true, while PeerPortIncrease defaults to false; neither setter raises a
        /// notification.
        /// </summary>
        public Boolean LocalPortIncrease
        {
            get { return m_LocalPortIncrease; }
            set { m_LocalPortIncrease = value; }
        }

        /// <summary>
        /// 目的主机端口号是否自增
        /// </summary>
        private Boolean m_PeerPortIncrease;

        public Boolean PeerPortIncrease
        {
            get { return m_PeerPortIncrease; }
            set { m_PeerPortIncrease = value; }
        }

        /// <summary>
        /// 总线使用方式
        /// </summary>
        private Int32 m_UseSocket;

        /// <summary>
        /// Stored as a plain integer code with no check against allowed values.
        /// </summary>
        public Int32 UseSocket
        {
            get { return m_UseSocket; }
            set { m_UseSocket = value; OnPropertyChanged("UseSocket"); }
        }

        /// <summary>
        /// UDP多播组地址
        /// </summary>
        private String m_UDPMulticastIP = "";

        public String UDPMulticastIP
        {
            get { return m_UDPMulticastIP; }
            set { m_UDPMulticastIP = value; OnPropertyChanged("UDPMulticastIP"); }
        }

        /// <summary>
        /// 对于防止遗失连接的网络断开监测时间是否允许设置
        /// </summary>
        private Boolean m_CanSetConnSwitch;

        /// <summary>
        /// CanSetConnSwitch and ConnSwitch are independent flags; nothing here forces ConnSwitch to
        /// false when setting it is not allowed.
        /// </summary>
        public Boolean CanSetConnSwitch
        {
            get { return m_CanSetConnSwitch; }
            set { m_CanSetConnSwitch = value; OnPropertyChanged("CanSetConnSwitch"); }
        }

        /// <summary>
        /// 对于防止遗失连接的网络断开监测功能是否允许的开关状态
        /// </summary>
        private Boolean m_ConnSwitch;

        public Boolean ConnSwitch
        {
            get { return m_ConnSwitch; }
            set { m_ConnSwitch = value; OnPropertyChanged("ConnSwitch"); }
        }

        /// <summary>
        /// 转换模式
        /// </summary>
        private uint m_ConversionMode;

        /// <summary>
        /// ConversionMode, FrameType and the E2000 frame values are uint codes stored without range
        /// checks.
        /// </summary>
        public uint ConversionMode
        {
            get { return m_ConversionMode; }
            set { m_ConversionMode = value; OnPropertyChanged("ConversionMode"); }
        }

        /// <summary>
        /// 帧类型
        /// </summary>
        private uint m_FrameType;

        public uint FrameType
        {
            get { return m_FrameType; }
            set { m_FrameType = value; OnPropertyChanged("FrameType"); }
        }

        /// <summary>
        /// E2000 以太网帧中额外附带串口时间
        /// </summary>
        private uint m_EnableFrameInfoToNet;

        /// <summary>
        /// Stored as uint rather than Boolean, so values other than 0 and 1 are kept as given.
        /// </summary>
        public uint EnableFrameInfoToNet
        {
            get { return m_EnableFrameInfoToNet; }
            set { m_EnableFrameInfoToNet = value; OnPropertyChanged("EnableFrameInfoToNet"); }
        }

        /// <summary>
        /// E2000 以太网帧 ID 附带在帧内
        /// </summary>
        private uint m_EnableFrameIdToNet;

        public uint EnableFrameIdToNet
        {
            get { return m_EnableFrameIdToNet; }
            set { m_EnableFrameIdToNet = value; OnPropertyChanged("EnableFrameIdToNet"); }
        }

        /// <summary>
        /// E2000 以太网帧 ID 数值
        /// </summary>
        private uint m_FrameID;

        public uint FrameID
        {
            get { return m_FrameID; }
            set { m_FrameID = value; OnPropertyChanged("FrameID"); }
        }

        /// <summary>
        /// 连接状态
        /// </summary>
        private String m_ConnectionStatus="";

        /// <summary>
        /// Starts empty and changes silently, so updates made after binding are not announced.
        /// </summary>
        public String ConnectionStatus
        {
            get { return m_ConnectionStatus; }
            set { m_ConnectionStatus = value; }
        }


        /// <summary>
        /// E210UDPIpAddr
        /// </summary>
        private String m_E210UDPIpAddr;

        /// <summary>
        /// Starts null, unlike the other string members, which start empty.
        /// </summary>
        public String E210UDPIpAddr
        {
            get { return m_E210UDPIpAddr; }
            set { m_E210UDPIpAddr = value; OnPropertyChanged("E210UDPIpAddr"); }
        }

        /// <summary>
        /// NE210UDPStartPort
        /// </summary>
        private Int32 m_nE210UDPStartPort;

        /// <summary>
        /// Start port and port count are independent Int32 values; nothing checks that start plus
        /// count stays within the port range.
        /// </summary>
        public Int32 NE210UDPStartPort
        {
            get { return m_nE210UDPStartPort; }
            set { m_nE210UDPStartPort = value; OnPropertyChanged("NE210UDPStartPort"); }
        }

        /// <summary>
        /// NE210UDPPortCount
        /// </summary>
        private Int32 m_nE210UDPPortCount;

        public Int32 NE210UDPPortCount
        {
            get { return m_nE210UDPPortCount; }
            set { m_nE210UDPPortCount = value; OnPropertyChanged("NE210UDPPortCount"); }
        }
        
        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; otherwise the event field is
        /// null and nothing happens.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
