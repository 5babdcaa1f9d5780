/*
 * Network parameters of a device module: DHCP flags, an IP address kept as text with a default
 * value, and gateway, mask and DNS as UInt32 values. The base setters shown here store values
 * silently. M208NetWorkParameters adds port, password, name, server and work-mode settings, and
 * each of its setters raises OnPropertyChanged. Its DwIP hides the base property but reads and
 * writes the base field, so both views share one address.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace LanraBex.Entity
{
    /// <summary>
    /// 网络模块参数
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public partial class NetWorkParameters
    {
		/// <summary>
		/// The flag bytes have no range check; any value from 0 to 255 is stored.
		/// </summary>
		private byte m_bDHCPClient;

		public byte BDHCPClient
		{
			get { return m_bDHCPClient; }
			set
			{
                m_bDHCPClient = value;
			}
		}

		private byte m_bDHCPEnable;
        public byte BDHCPEnable
        {
            get { return m_bDHCPEnable; }
            set
            {
                m_bDHCPEnable = value;
            }
        }

        private byte m_bReserved;

        public byte BReserved
        {
            get { return m_bReserved; }
            set { m_bReserved = value; }
        }

        /// <summary>
        /// Protected, so the subclass can reach it; the subclass's DwIP goes through the base
        /// property instead.
        /// </summary>
        protected String m_dwIP = "10.1.1.11";

        public String DwIP
        {
            get { return m_dwIP; }
            set
            {
                m_dwIP = value;
            }
        }
        /// <summary>
        /// Gateway, mask and DNS are raw UInt32 values; this class does no conversion between them
        /// and dotted text, unlike DwIP, which is already text.
        /// </summary>
        private UInt32 m_dwGateWay;

        public UInt32 DwGateWay
        {
            get { return m_dwGateWay; }
            set { m_dwGateWay = value; }

        }

        private UInt32 m_dwMask;

        public UInt32 DwMask
        {
            get { return m_dwMask; }
            set { m_dwMask = value; }

        }
        
        private UInt32 m_dwDNS;

        public UInt32 DwDNS
        {
            get { return m_dwDNS; }
            set
            {
                m_dwDNS = value;
            }
        }

        private UInt32 m_dwReserved;

        public UInt32 DwReserved
        {
            get { return m_dwReserved; }
            set { m_dwReserved = value; }

        }
    }

    /// <summary>
    /// 型号2000系列网络模块参数
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public class M208NetWorkParameters : NetWorkParameters
    {
        private UInt32 m_dwPassword;

        public UInt32 DwPassword
        {
            get { return m_dwPassword; }
            set { m_dwPassword = value; OnPropertyChanged("DwPassword"); }
        }

        /// <summary>
        /// Not read: DwIP keeps the address in the base m_dwIP, so a base-typed reference sees it too.
        /// </summary>
        private new String m_dwIP = "10.1.1.11";

        /// <summary>
        /// Which DwIP runs depends on the reference type. Through a NetWorkParameters reference,
        /// the base setter stores the value without a notification. Through an
        /// M208NetWorkParameters reference, this setter stores it in the same base field and then
        /// raises DwIP.
        /// </summary>
        public new String DwIP
        {
            get { return base.DwIP; }
            set
            {
               base.DwIP = value; 
               OnPropertyChanged("DwIP");
            }
        }
        
        private UInt32 m_dwPort;

        /// <summary>
        /// Port values are UInt32 with no range check, so numbers above 65535 are stored as given.
        /// </summary>
        public UInt32 DwPort
        {
            get { return m_dwPort; }
            set { m_dwPort = value; OnPropertyChanged("DwPort"); }
        }

        private string m_StrName = "";
        public string StrName
        {
            get { return m_StrName; }
            set { m_StrName = value; OnPropertyChanged("StrName"); }
        }

        /// <summary>
        /// Null until assigned, unlike StrName, which starts empty.
        /// </summary>
        private String m_cServerName;
        public String CServerName
        {
            get { return m_cServerName; }
            set { m_cServerName = value; OnPropertyChanged("CServerName"); }
        }

        private UInt32 m_dwServerPort;

        public UInt32 DwServerPort
        {
            get { return m_dwServerPort; }
            set { m_dwServerPort = value; OnPropertyChanged("DwServerPort"); }
        }

        private UInt32 m_dwWorkMode;
        /// <summary>
        /// 工作模式
        /// 1--客户端模式 2--服务器模式
        /// </summary>
        public UInt32 DwWorkMode
        {
            get { return m_dwWorkMode; }
            set { m_dwWorkMode = value; OnPropertyChanged("DwWorkMode"); }
        }

        private UInt32 m_bAutoSend;

        public UInt32 BAutoSend
        {
            get { return m_bAutoSend; }
            set { m_bAutoSend = value; OnPropertyChanged("BAutoSend"); }
        }

        private UInt32 m_nSubDeviceCount;
        public UInt32 NSubDeviceCount
        {
            get { return m_nSubDeviceCount; }
            set { m_nSubDeviceCount = value; OnPropertyChanged("NSubDeviceCount"); }
        }
        

        // Changes are raised through the base class's PropertyChanged, the event that
        // INotifyPropertyChanged maps to, so bindings see these members and the inherited ones.
    }
}
