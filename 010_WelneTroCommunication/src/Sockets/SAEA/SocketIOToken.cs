/*
 * Bundles the per-connection IO state that the listener's token pool hands out. It holds one
 * SocketAsyncEventArgs for sending with a packet buffer manager, and one for receiving with its
 * own byte buffer and a buffer manager. Reset clears both buffer managers so another connection
 * can reuse the token.
 */
using System.Net.Sockets;

namespace WelneTro.Communication.Sockets.SAEA
{
    /// <summary>
    /// Socket的IO令牌
    /// </summary>
    public class SocketIOToken
    {
        /// <summary>
        /// 发送数据的默认缓冲区大小（字节）
        /// </summary>
        private const int SEND_BUFFER_SIZE = 1024;

        /// <summary>
        /// 接收数据的默认缓冲区大小（字节）
        /// </summary>
        private const int RECEIVE_BUFFER_SIZE = 1024;

        /// <summary>
        /// 接收异步Socket
        /// </summary>
        private SocketAsyncEventArgs m_receiveAsyncEventArgs;
        private BufferManager m_receiveBufferManager;

        private SocketAsyncEventArgs m_sendAsyncEventArgs;
        private PacketBufferManager m_sendBufferManager;

        /// <summary>
        /// 发送异步Socket
        /// </summary>
        public SocketAsyncEventArgs SendAsyncEventArgs
        {
            get { return this.m_sendAsyncEventArgs; }
            private set { this.m_sendAsyncEventArgs = value; }
        }

        public PacketBufferManager SendBufferManager
        {
            get { return this.m_sendBufferManager; }
            private set { this.m_sendBufferManager = value; }
        }

        /// <summary>
        /// 接收异步Socket
        /// </summary>
        public SocketAsyncEventArgs ReceiveAsyncEventArgs
        {
            get { return this.m_receiveAsyncEventArgs; }
            private set { this.m_receiveAsyncEventArgs = value; }
        }

        /// <summary>
        /// 读取数据缓冲区的附属类
        /// </summary>
        public BufferManager ReceiveBufferManager
        {
            get { return this.m_receiveBufferManager; }
            private set { this.m_receiveBufferManager = value; }
        }

        public SocketIOToken()
        {
            // Both size constants are 1024 bytes. This array becomes the receive args' buffer
            // below, while the send args get no buffer here.
            byte[] da123 = new byte[SEND_BUFFER_SIZE];

            this.SendAsyncEventArgs = new SocketAsyncEventArgs();
            this.SendBufferManager = new PacketBufferManager(SEND_BUFFER_SIZE);

            this.ReceiveAsyncEventArgs = new SocketAsyncEventArgs();
            // Setting the whole array as the buffer lets each receive read up to 1024 bytes
            // without a new allocation.
            this.ReceiveAsyncEventArgs.SetBuffer(da123, 0, da123.Length);
            this.ReceiveBufferManager = new BufferManager(RECEIVE_BUFFER_SIZE);
        }

        /// <summary>
        /// Clears only the two buffer managers, and keeps the SocketAsyncEventArgs objects and the
        /// receive buffer.
        /// </summary>
        public void Reset()
        {
            this.ReceiveBufferManager.Clear();
            this.SendBufferManager.Clear();
        }
    }
}
