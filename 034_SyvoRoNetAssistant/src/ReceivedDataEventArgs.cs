/*
 * Event arguments that carry received bytes and the ConnectInfo they came from. Either value can
 * be left unset, so handlers such as Connect_ReceivedData check both for null.
 */
using System;

namespace SyvoRo.NetAssistant
{
    public class ReceivedDataEventArgs : EventArgs
    {
        private ConnectInfo m_Connect;
        public ConnectInfo Connect
        {
            get { return m_Connect; }
            set { m_Connect = value; }
        }

        private byte[] m_Data;
        public byte[] Data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }

        public ReceivedDataEventArgs() { }

        public ReceivedDataEventArgs(ConnectInfo info, byte[] data)
        {
            m_Connect = info;
            m_Data = data;
        }
    }
}
