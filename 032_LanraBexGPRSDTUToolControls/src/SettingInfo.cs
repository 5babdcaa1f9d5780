/*
 * A bindable settings record for the server and upgrade-server addresses and ports. Each setter
 * stores the value and raises PropertyChanged with the property's name, even when the value has
 * not changed.
 */
namespace LanraBex.GPRSDTUTool.Controls
{
    using System.ComponentModel;

    public class SettingInfo : INotifyPropertyChanged
    {
        #region 变量字段
        /// <summary>
        /// Defaults: loopback server address, ports 30350 and 30352, and an empty upgrade address.
        /// SettingHelper keeps them when no file or element overrides them.
        /// </summary>
        private string m_ServerIP = "127.0.0.1";
        private int m_ServerPort = 30350;
        private int m_UpgradePort = 30352;
        private string m_UpgradeServerIP = "";
        #endregion

        #region 属性
        /// <summary>
        /// 服务器IP
        /// </summary>  
        public string ServerIP
        {
            get { return m_ServerIP; }
            set
            {
                m_ServerIP = value;
                OnPropertyChanged("ServerIP");
            }
        }
        /// <summary>
        /// 服务器双向服务端口
        /// </summary>
        public int ServerPort
        {
            get { return m_ServerPort; }
            set
            {
                m_ServerPort = value;
                OnPropertyChanged("ServerPort");
            }
        }
        /// <summary>
        /// 升级服务端口
        /// </summary>
        public int UpgradePort
        {
            get { return m_UpgradePort; }
            set
            {
                m_UpgradePort = value;
                OnPropertyChanged("UpgradePort");
            }
        }
        /// <summary>
        /// 升级服务器IP
        /// </summary>
        public string UpgradeServerIP
        {
            get { return m_UpgradeServerIP; }
            set
            {
                m_UpgradeServerIP = value;
                OnPropertyChanged("UpgradeServerIP");
            }
        }
        #endregion

        #region 属性值变化事件
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached; the name passed must match the
        /// property name exactly for bound views to refresh.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
