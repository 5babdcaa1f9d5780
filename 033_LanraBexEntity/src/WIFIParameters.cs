/*
 * Holds WiFi settings: the network type, the AP channel, and SSID and password pairs for the
 * hotspot and for the station link. Each value sits behind a property whose setter stores it and
 * then raises PropertyChanged with that property's name. The notifier is private here, so only
 * this class can raise the event.
 */
using System.ComponentModel;

namespace LanraBex.Entity
{
    /// <summary>
    /// WiFi信息
    /// </summary>
    public class WIFIParameters : INotifyPropertyChanged
    {
        /// <summary>
        /// The encodings in these two comments are not enforced, so both setters store any int.
        /// </summary>
        int m_NetWorkType;           //网络类型，0：AP，1：STA，2：AP+STA
        int m_APChannel;       //无线信道，0：Auto，1~13
        /// <summary>
        /// The strings start empty, so the getters return "" rather than null until a caller
        /// assigns null.
        /// </summary>
        private string m_APSSID = "";         //WIFI热点名称
        private string m_APPwd = "";         //WIFI热点密码
        private string m_STASSID = "";        //连接AP热点名称
        private string m_STAPwd = "";           //连接AP热点密码

        public int NetWorkType
        {
            get
            {
                return m_NetWorkType;
            }
            set
            {
                // Every setter here writes before it raises the event, so handlers read the new
                // value.
                m_NetWorkType = value;
                OnPropertyChanged("NetWorkType");
            }
        }

        public int APChannel
        {
            get
            {
                return m_APChannel;
            }
            set
            {
                m_APChannel = value;
                OnPropertyChanged("APChannel");
            }
        }

        public string APSSID
        {
            get
            {
                return m_APSSID;
            }
            set
            {
                m_APSSID = value;
                OnPropertyChanged("APSSID");
            }
        }

        public string APPwd
        {
            get
            {
                return m_APPwd;
            }
            set
            {
                m_APPwd = value;
                OnPropertyChanged("APPwd");
            }
        }

        public string STASSID
        {
            get
            {
                return m_STASSID;
            }
            set
            {
                m_STASSID = value;
                OnPropertyChanged("STASSID");
            }
        }

        public string STAPwd
        {
            get
            {
                return m_STAPwd;
            }
            set
            {
                m_STAPwd = value;
                OnPropertyChanged("STAPwd");
            }
        }

        #region 属性改变后通知相关绑定控件更新
        //订阅检测属性变化事件
        public event PropertyChangedEventHandler PropertyChanged;
        //属性改变事件激活时，相关的绑定控件立自动更新数据
        private void OnPropertyChanged(string propertyName)
        {
            // With no handler attached, nothing happens, so the settings can be filled in before
            // binding.
            if (this.PropertyChanged != null)
            {
                // The event carries the property's name, and that name must match the property for
                // a binding to refresh.
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
