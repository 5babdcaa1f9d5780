/*
 * Represents one COM channel of a networked device as a bindable entry whose property setters
 * raise PropertyChanged, and keeps its connection state and name current by listening to two
 * shared singletons. The constructor subscribes a private listener to the connection-status and
 * device-name events. The listener holds the entry only through a WeakReference, so the
 * singletons' handler lists do not keep the entry alive and the finalizer can later detach the
 * same handlers. A status event is applied only when its server object, MAC and channel index all
 * match this entry, and a name event only when its first argument equals the MAC.
 */
using System;
using LanraBex.Message;
using System.ComponentModel;
using LanraBex.Entity;
using LanraBex.Windows.Common;

namespace LanraBex.DeviceManager
{
    public class ComInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Compared by reference, not by value, when filtering status events, so an equal but
        /// distinct ServerInfo object never matches.
        /// </summary>
        private ServerInfo m_CurrentServerInfo;
        /// <summary>
        /// 网络设备对象
        /// </summary>
        private BaseDeviceObject m_DeviceInfo;
        /// <summary>
        /// Together with the MAC and the server object, this index decides which connection-status
        /// events belong to this entry.
        /// </summary>
        private Int32 m_ComIndex;
        private String m_MAC;
        private String m_IP;
        private Int32 m_Port;
        /// <summary>
        /// COM口
        /// </summary>
        private String m_C2000Com;
        /// <summary>
        /// 虚拟COM口
        /// </summary>
        private Int32 m_VirtualCom;
        /// <summary>
        /// 虚拟COM口名称
        /// </summary>
        private String m_VirtualComName;
        /// <summary>
        /// 模块型号
        /// </summary>
        private String m_Model;
        /// <summary>
        /// 模块名称
        /// </summary>
        private String m_Name;
        private Boolean m_IsConnected;
        private Int32 m_ConnectedId;
        /// <summary>
        /// Kept in a readonly field so the finalizer detaches handlers bound to the very same
        /// listener instance the constructor attached.
        /// </summary>
        private readonly ComInfoListener m_Listener;

        //初始化
        public ComInfo()
        {
            // Handlers are attached before any other field is set, so events arriving earlier are
            // compared against a null MAC and index 0.
            m_Listener = new ComInfoListener(this);
            C2000NetConnectionManager.Singleton.NetConnectionStatusChanged += new EventHandler<NetConnectionStatusArgs>(m_Listener.OnNetConnectionStatusChanged);
            DeviceSettingManager.Singleton.DeviceNameChanged += m_Listener.OnDeviceNameChanged;
        }
        //释放资源
        ~ComInfo()
        {
            // A new delegate over the same target and method compares equal to the one added, so
            // this removal detaches the original subscription; until it runs, the singletons still
            // hold the listener, which then just finds a dead target.
            C2000NetConnectionManager.Singleton.NetConnectionStatusChanged -= new EventHandler<NetConnectionStatusArgs>(m_Listener.OnNetConnectionStatusChanged);
            DeviceSettingManager.Singleton.DeviceNameChanged -= m_Listener.OnDeviceNameChanged;
        }

        /// <summary>
        /// Forwards shared events to the entry while holding it only weakly.
        /// </summary>
        private sealed class ComInfoListener
        {
            /// <summary>
            /// Weak so that the subscription alone cannot keep the entry from being collected and
            /// finalized.
            /// </summary>
            private readonly WeakReference m_Owner;

            public ComInfoListener(ComInfo owner)
            {
                m_Owner = new WeakReference(owner);
            }

            public void OnNetConnectionStatusChanged(object sender, NetConnectionStatusArgs e)
            {
                // Target becomes null once the entry has been collected, and the event is then
                // dropped.
                ComInfo owner = m_Owner.Target as ComInfo;
                if (owner != null)
                {
                    owner.Singleton_NetConnectionStatusChanged(sender, e);
                }
            }

            public void OnDeviceNameChanged(string arg1, string arg2, string arg3)
            {
                ComInfo owner = m_Owner.Target as ComInfo;
                if (owner != null)
                {
                    owner.Singleton_DeviceNameChanged(arg1, arg2, arg3);
                }
            }
        }

        /// <summary>
        /// 设备名称编号
        /// </summary>
        void Singleton_DeviceNameChanged(string arg1, string arg2, string arg3)
        {
            // The first argument is matched against the MAC, the second is taken as the new IP and
            // the third as the new name; a null MAC matches a null first argument.
            if (m_MAC == arg1)
            {
                // IP is set before Name, so bindings see two PropertyChanged notifications in that
                // order.
                IP = arg2;
                Name = arg3;
            }
        }

        void Singleton_NetConnectionStatusChanged(object sender, NetConnectionStatusArgs e)
        {
            // All three keys must match; for example, a status for the same MAC but ComIndex 2 is
            // ignored by an entry with ComIndex 1.
            if (ReferenceEquals(e.CurrentServerInfo, m_CurrentServerInfo) && e.MAC == m_MAC && e.ComIndex==m_ComIndex)
            {
                // IsConnected is raised before ConnectedId changes, so a handler reacting to
                // IsConnected still reads the previous id.
                IsConnected = e.IsConnected;
                ConnectedId = e.ConnectedId;
            }

        }

        /// <summary>
        /// 得到或设置当前服务信息
        /// </summary>
        public ServerInfo CurrentServerInfo
        {
            set
            {
                m_CurrentServerInfo = value;
            }
            get
            {
                return m_CurrentServerInfo;
            }
        }
        /// <summary>
        /// 获取或设置NetDevice
        /// </summary>
        public BaseDeviceObject DeviceInfo
        {
            set
            {
                m_DeviceInfo = value;
            }
            get
            {
                return m_DeviceInfo;
            }
        }
        /// <summary>
        /// 获取或设置ComIndex
        /// </summary>
        public Int32 ComIndex
        {
            // Unlike most setters here, this one, like those of CurrentServerInfo and DeviceInfo,
            // raises no PropertyChanged, so bound views do not refresh when the index changes.
            set
            {
                m_ComIndex = value;
            }
            get
            {
                return m_ComIndex;
            }
        }
        /// <summary>
        /// 获取或设置MAC
        /// </summary>
        public String MAC
        {
            set
            {
                m_MAC = value;
                // The notifying setters raise on every assignment, even when the value is
                // unchanged.
                OnPropertyChanged("MAC");
            }
            get
            {
                return m_MAC;
            }
        }
        /// <summary>
        /// 获取或设置IP
        /// </summary>
        public String IP
        {
            set
            {
                m_IP = value;
                OnPropertyChanged("IP");
            }
            get
            {

                return m_IP;
            }
        }
        /// <summary>
        /// 获取或设置Port
        /// </summary>
        public Int32 Port
        {
            set
            {
                m_Port = value;
                OnPropertyChanged("Port");
            }
            get
            {
                return m_Port;
            }
        }
        /// <summary>
        /// 获取或设置COM口
        /// </summary>
        public String C2000Com
        {
            set
            {
                m_C2000Com = value;
                OnPropertyChanged("C2000Com");
            }
            get
            {
                return m_C2000Com;
            }
        }
        /// <summary>
        /// 获取或设置VirtualCom
        /// </summary>
        public Int32 VirtualCom
        {
            set
            {
                m_VirtualCom = value;
                OnPropertyChanged("VirtualCom");
            }
            get
            {
                return m_VirtualCom;
            }
        }

        /// <summary>
        /// 获取或设置VirtualComName
        /// </summary>
        public String VirtualComName
        {
            set
            {
                m_VirtualComName = value;
                OnPropertyChanged("VirtualComName");
            }
            get
            {
                return m_VirtualComName;
            }
        }


        /// <summary>
        /// 获取或设置Model
        /// </summary>
        public String Model
        {
            set
            {
                m_Model = value;
                OnPropertyChanged("Model");
            }
            get
            {
                return m_Model;
            }
        }
        /// <summary>
        /// 获取或设置Name
        /// </summary>
        public String Name
        {
            set
            {
                m_Name = value;
                OnPropertyChanged("Name");
            }
            get
            {
                return m_Name;
            }
        }
        /// <summary>
        /// 获取或设置IsConnected
        /// </summary>
        public Boolean IsConnected
        {
            set
            {
                m_IsConnected = value;
                OnPropertyChanged("IsConnected");
            }
            get
            {
                return m_IsConnected;
            }
        }
        /// <summary>
        /// 获取或设置ConnectedId
        /// </summary>
        public Int32 ConnectedId
        {
            set
            {
                m_ConnectedId = value;
                OnPropertyChanged("ConnectedId");
            }
            get
            {
                return m_ConnectedId;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
