using System;

namespace SyvoRo.NetAssistant
{
    /// <summary>
    /// Carries the connection that was established or closed.
    /// </summary>
    public class ConnectEventArgs : EventArgs
    {
        private ConnectInfo m_Connect;
        public ConnectInfo Connect
        {
            get { return m_Connect; }
            set { m_Connect = value; }
        }

        public ConnectEventArgs(ConnectInfo info)
        {
            m_Connect = info;
        }
    }
}
