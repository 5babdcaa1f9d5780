using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WelneTro;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 搜索到的设备（网络设备与串口设备的公共部分），列表与树按属性名绑定显示
    /// </summary>
    public class Device : BasePropertyChangedNotifier
    {
        private SyvoroClass m_DeviceClass = SyvoroClass.IO;
        private int m_ModelId;
        private string m_Name = "";
        private int m_DeviceIndex;
        private int m_LoraType;
        private List<DevicePointModel> m_DevicePointList = new List<DevicePointModel>();

        /// <summary>
        /// 设备大类（IO、串口服务器、DTU、LoRa…）
        /// </summary>
        public SyvoroClass DeviceClass
        {
            get { return m_DeviceClass; }
            set { m_DeviceClass = value; OnPropertyChanged("DeviceClass"); }
        }

        /// <summary>
        /// 型号ID
        /// </summary>
        public int ModelId
        {
            get { return m_ModelId; }
            set { m_ModelId = value; OnPropertyChanged("ModelId"); }
        }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// 列表中的序号
        /// </summary>
        public int DeviceIndex
        {
            get { return m_DeviceIndex; }
            set { m_DeviceIndex = value; OnPropertyChanged("DeviceIndex"); }
        }

        /// <summary>
        /// LoRa设备类型（由类型点读出，0为未知）
        /// </summary>
        public int LoraType
        {
            get { return m_LoraType; }
            set { m_LoraType = value; OnPropertyChanged("LoraType"); }
        }

        /// <summary>
        /// 设备点列表
        /// </summary>
        public List<DevicePointModel> DevicePointList
        {
            get { return m_DevicePointList; }
            set { m_DevicePointList = value; }
        }
    }

    /// <summary>
    /// 网络设备：UDP搜索到的IO设备与串口服务器、主动注册的客户端设备，以及挂在网关下的级联/LoRa子设备
    /// （子设备 DeviceType 为 SerialPortDevice，IPAddress 存485地址或节点ID）
    /// </summary>
    public class NetDevice : Device
    {
        private string m_MACAddress = "";
        private string m_IPAddress = "";
        private int m_Port = 502;
        private string m_Mode = "";
        private string m_MainVersion = "";
        private string m_SubVersion = "";
        private bool m_CanSearch = true;
        private ObservableCollection<NetDevice> m_Children = new ObservableCollection<NetDevice>();

        public string MACAddress
        {
            get { return m_MACAddress; }
            set { m_MACAddress = value; OnPropertyChanged("MACAddress"); }
        }

        public string IPAddress
        {
            get { return m_IPAddress; }
            set { m_IPAddress = value; OnPropertyChanged("IPAddress"); }
        }

        /// <summary>
        /// Modbus TCP 端口
        /// </summary>
        public int Port
        {
            get { return m_Port; }
            set { m_Port = value; OnPropertyChanged("Port"); }
        }

        /// <summary>
        /// Modbus 站号（未读到配置时为255）
        /// </summary>
        public int Id { get; set; } = 255;

        /// <summary>
        /// 设备作为客户端连到本机监听端口时的连接句柄
        /// </summary>
        public IntPtr ServerHandle { get; set; } = IntPtr.Zero;

        /// <summary>
        /// 级联子设备所属的网关
        /// </summary>
        public NetDevice ParentDevice { get; set; }

        /// <summary>
        /// 级联子设备（树的下一级）
        /// </summary>
        public ObservableCollection<NetDevice> Children
        {
            get { return m_Children; }
        }

        public DeviceTypeEnum DeviceType { get; set; } = DeviceTypeEnum.NetWorkDevice;

        /// <summary>
        /// 型号名称
        /// </summary>
        public string Mode
        {
            get { return m_Mode; }
            set { m_Mode = value; OnPropertyChanged("Mode"); }
        }

        public string MainVersion
        {
            get { return m_MainVersion; }
            set { m_MainVersion = value; OnPropertyChanged("MainVersion"); }
        }

        public string SubVersion
        {
            get { return m_SubVersion; }
            set { m_SubVersion = value; OnPropertyChanged("SubVersion"); }
        }

        /// <summary>
        /// 是否已从设备配置中读到端口与站号
        /// </summary>
        public bool IsGetData { get; set; }

        /// <summary>
        /// 是否可搜索级联子设备（搜索进行中为false）
        /// </summary>
        public bool CanSearch
        {
            get { return m_CanSearch; }
            set { m_CanSearch = value; OnPropertyChanged("CanSearch"); }
        }

        /// <summary>
        /// 设置页上的LanraBex（虚拟串口）开关
        /// </summary>
        public bool LanraBexEnabled { get; set; }

        /// <summary>
        /// 设置页上的保活开关
        /// </summary>
        public bool KeepliveEnabled { get; set; }

        /// <summary>
        /// 是否为串口服务器（虚拟设备）
        /// </summary>
        public bool IsLanraBex()
        {
            return DeviceClass == SyvoroClass.LANRABEX;
        }
    }

    /// <summary>
    /// 串口搜索到的设备（IO、LoRa、DTU）
    /// </summary>
    public class SerialPortDevice : Device
    {
        /// <summary>
        /// 串口号
        /// </summary>
        public int Com { get; set; }

        /// <summary>
        /// 485地址
        /// </summary>
        public ushort Address485 { get; set; }

        /// <summary>
        /// 波特率（如9600）
        /// </summary>
        public int Baudrate { get; set; }

        /// <summary>
        /// 校验位代码的文本（"0"=None …）
        /// </summary>
        public string Parity { get; set; } = "0";

        public int DataBit { get; set; }

        public int StopBit { get; set; }

        /// <summary>
        /// DTU序列号
        /// </summary>
        public ulong SerialNumber { get; set; }

        /// <summary>
        /// 型号名称
        /// </summary>
        public string ModelString { get; set; } = "";

        public string Version { get; set; } = "";

        /// <summary>
        /// 设备自身的信息对象（DTU为GPRSDTUDeviceInfo）
        /// </summary>
        public object DeviceObject { get; set; }
    }
}
