/*
 * Holds the settings and the live socket for one device connection, and tells bound views about
 * changes through INotifyPropertyChanged. Most setters store the value and then raise
 * PropertyChanged with the property's name as a string. Setting ConnectionType also sets
 * SocketType, so one assignment raises two notifications. IsReceiveData and Sock are plain fields
 * behind properties and raise no notification, so bindings to them are not refreshed when they
 * change.
 */
using System.Net.Sockets;
using System.ComponentModel;

namespace LanraBex.DataTest
{
    /// <summary>
    /// 设备连接信息
    /// </summary>
    public class ConnectionInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as "TCP" so SocketType has a value before ConnectionType is ever assigned. The
        /// enum field's default does not run the ConnectionType setter, so views see this value
        /// until then.
        /// </summary>
        private string m_SocketType = "TCP";

        /// <summary>
        /// 连接ID
        /// </summary>
        private int m_ConnectionID;

        /// <summary>
        /// 连接ID属性
        /// </summary>
        public int ConnectionID
        {
            get { return m_ConnectionID; }
            set 
            {
                m_ConnectionID = value;
                // The string has to match the property name exactly. If it does not, bindings
                // listening for ConnectionID are not refreshed; the same holds for every
                // OnPropertyChanged call below.
                OnPropertyChanged("ConnectionID");
            }
        }

        /// <summary>
        /// MAC
        /// </summary>
        private string m_MAC;

        /// <summary>
        /// MAC属性
        /// </summary>
        public string MAC
        {
            get { return m_MAC; }
            set 
            {
                m_MAC = value;
                OnPropertyChanged("MAC");
            }
        }

        /// <summary>
        /// IP
        /// </summary>
        private string m_IP;

        /// <summary>
        /// IP属性
        /// </summary>
        public string IP
        {
            get { return m_IP; }
            set 
            {
                m_IP = value;
                OnPropertyChanged("IP");
            }
        }

        /// <summary>
        /// Port
        /// </summary>
        private int m_Port;

        /// <summary>
        /// Port属性
        /// </summary>
        public int Port
        {
            get { return m_Port; }
            set 
            {
                m_Port = value;
                OnPropertyChanged("Port");
            }
        }

        /// <summary>
        /// Com
        /// </summary>
        private int m_Com;

        /// <summary>
        /// Com属性
        /// </summary>
        public int Com
        {
            get { return m_Com; }
            set
            {
                m_Com = value;
                OnPropertyChanged("Com");
            }
        }

        /// <summary>
        /// DeviceModel
        /// </summary>
        private string m_DeviceModel;

        /// <summary>
        /// DeviceModel属性
        /// </summary>
        public string DeviceModel
        {
            get { return m_DeviceModel; }
            set
            {
                m_DeviceModel = value;
                OnPropertyChanged("DeviceModel");
            }
        }

        /// <summary>
        /// DeviceModelID
        /// </summary>
        private int m_DeviceModelID;

        /// <summary>
        /// DeviceModelID属性
        /// </summary>
        public int DeviceModelID
        {
            get { return m_DeviceModelID; }
            set
            {
                m_DeviceModelID = value;
                OnPropertyChanged("DeviceModelID");
            }
        }

        /// <summary>
        /// 监控类型
        /// </summary>
        private ConnectedType m_ConnectionType;

        /// <summary>
        /// 监控类型属性
        /// </summary>
        public ConnectedType ConnectionType
        {
            get { return m_ConnectionType; }
            set 
            {
                m_ConnectionType = value; 
                // The ConnectionType notification is raised before SocketType is updated. A
                // handler for this change that reads SocketType therefore still sees the previous
                // value.
                OnPropertyChanged("ConnectionType");
               
                // DLLAPI and Socket both map to "TCP", and every other ConnectedType value maps to
                // "UDP". For example, assigning Socket gives "TCP", while any value outside those
                // two gives "UDP".
                if (value == ConnectedType.DLLAPI)
                {
                    this.SocketType = "TCP";
                }
                else if (value == ConnectedType.Socket)
                {
                    this.SocketType = "TCP";
                }
                else
                {
                    this.SocketType = "UDP";
                }
            }
        }

        /// <summary>
        /// 连接方式
        /// </summary>
        public string SocketType
        {
            get { return m_SocketType; }
            set
            {
               
                    // Any string can be assigned here directly, and nothing ties it back to
                    // ConnectionType. The next ConnectionType assignment overwrites it.
                    m_SocketType = value;
                    OnPropertyChanged("SocketType");
                
            }
        }

        /// <summary>
        /// 是否接收数据（用于断链状态下并，但应用程序认为开着的状态下，将接收的数据退掉)
        /// </summary>
        private bool m_IsReceiveData = true;

        /// <summary>
        /// 是否接收数据属性
        /// </summary>
        public bool IsReceiveData
        {
            get { return m_IsReceiveData; }
            // Unlike the properties above, this setter raises no PropertyChanged.
            set { m_IsReceiveData = value; }
        }

        /// <summary>
        /// 通讯Socket
        /// </summary>
        private Socket m_Sock;

        /// <summary>
        /// 通讯属性
        /// </summary>
        public Socket Sock
        {
            get { return m_Sock; }
            // Only the reference is stored; nothing in this class opens, closes or reads from the
            // socket.
            set { m_Sock = value; }
        }

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Nothing is raised while no handler is subscribed.
            if (null != this.PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
