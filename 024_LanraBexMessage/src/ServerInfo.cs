/*
 * Holds a server's name, IP and port for binding; each setter stores the value, then raises
 * PropertyChanged with that property's name, even if unchanged.
 */
using System.ComponentModel;

namespace LanraBex.Message
{
    public class ServerInfo : INotifyPropertyChanged
    {
        private string m_ServerName;
        public string ServerName
        {
            get { return m_ServerName; }
            set { m_ServerName = value; OnPropertyChanged("ServerName"); }
        }

        private string m_ServerIP;
        public string ServerIP
        {
            get { return m_ServerIP; }
            set { m_ServerIP = value; OnPropertyChanged("ServerIP"); }
        }

        /// <summary>
        /// A new instance reports port 9786 until Port is set.
        /// </summary>
        private int m_Port=9786;
        public int Port
        {
            get { return m_Port; }
            set { m_Port = value; OnPropertyChanged("Port"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so raising it would throw.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }
    }
}
