/*
 * Holds the socket and receive buffer that one chain of asynchronous receives reuses. Each buffer
 * is sized from the static BufferSize, 1024 bytes, when its instance is created.
 */
using System.Net.Sockets;

namespace WelneTro.DeviceManagerTool.LoRa
{
    public class StateObject
    {
        public static int BufferSize = 1024;

        private Socket m_Socket;

        private byte[] m_buffer = new byte[BufferSize];

        public StateObject()
        {

        }

        public byte[] buffer
        {
            get { return m_buffer; }
            set { m_buffer = value; }
        }
              
        public Socket Socket
        {
            get { return m_Socket; }
            set { m_Socket = value; }
        }
    }
}
