/*
 * Bindable form of the MQTT settings: each setter stores its value and raises PropertyChanged.
 * ToMqttCfg and FromMqttCfg copy field by field to and from the fixed-layout MqttCfg struct.
 * Strings start as empty strings, not null.
 */
using System;
using System.ComponentModel;

namespace LanraBex.Entity
{
    /// <summary>
    /// MQTT设备配置信息
    /// </summary>
    public class MqttConfigInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Int32 here but a single byte in MqttCfg, so only values 0 to 255 survive a round trip.
        /// </summary>
        private Int32 m_Mode;
        public Int32 Mode
        {
            get { return m_Mode; }
            set
            {
                m_Mode = value;
                OnPropertyChanged("Mode");
            }
        }

        private string m_URL="";
        public string URL
        {
            get { return m_URL; }
            set
            {
                m_URL = value;
                OnPropertyChanged("URL");
            }
        }
        
        private String m_UserName="";
        public String UserName
        {
            get { return m_UserName; }
            set
            {
                m_UserName = value;
                OnPropertyChanged("UserName");
            }
        }

        private String m_Password = "";
        public String Password
        {
            get { return m_Password; }
            set
            {
                m_Password = value;
                OnPropertyChanged("Password");
            }
        }

        private String m_ClientId = "";
        public String ClientId
        {
            get { return m_ClientId; }
            set
            {
                m_ClientId = value;
                OnPropertyChanged("ClientId");
            }
        }

        private String m_TxTopic = "";
        public String TxTopic
        {
            get { return m_TxTopic; }
            set
            {
                m_TxTopic = value;
                OnPropertyChanged("TxTopic");
            }
        }

        private String m_RxTopic = "";
        public String RxTopic
        {
            get { return m_RxTopic; }
            set
            {
                m_RxTopic = value;
                OnPropertyChanged("RxTopic");
            }
        }

        /// <summary>
        /// Mode is cast to byte, which in an unchecked context turns 256 into 0 and 257 into 1.
        /// Reserve is left null, and strings are copied without any length check against the
        /// struct's 128- and 64-character buffers.
        /// </summary>
        public MqttCfg ToMqttCfg()
        {
            MqttCfg cfg = new MqttCfg();
            cfg.Mode = (Byte)this.Mode;
            cfg.URL = this.URL;
            cfg.UserName = this.UserName;
            cfg.Password = this.Password;
            cfg.ClientId = this.ClientId;
            cfg.TxTopic = this.TxTopic;
            cfg.RxTopic = this.RxTopic;
            return cfg;
        }

        /// <summary>
        /// Builds a fresh object whose setters fire PropertyChanged with no handlers attached, so
        /// nothing is notified. A default MqttCfg has null strings, which are copied as null and
        /// replace the empty-string defaults.
        /// </summary>
        public static MqttConfigInfo FromMqttCfg(MqttCfg mqtt)
        {
            MqttConfigInfo cfg = new MqttConfigInfo();
            cfg.Mode = mqtt.Mode;
            cfg.URL = mqtt.URL;
            cfg.UserName = mqtt.UserName;
            cfg.Password = mqtt.Password;
            cfg.ClientId = mqtt.ClientId;
            cfg.TxTopic = mqtt.TxTopic;
            cfg.RxTopic = mqtt.RxTopic;
            return cfg;
        }

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Nothing is raised when no handler is attached.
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
