using System;

namespace WelneTro.Communication.Sockets.SAEA
{
    /// <summary>
    /// 数据缓冲区: 一块可增长的字节数组和其中有效数据的长度
    /// </summary>
    public class BufferManager
    {
        /// <summary>
        /// 缓冲区
        /// </summary>
        private byte[] m_buffer;
        /// <summary>
        /// 缓冲区中有效数据的长度
        /// </summary>
        private int m_dataCount;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="bufferSize">缓冲区的初始大小</param>
        public BufferManager(int bufferSize)
        {
            this.m_buffer = new byte[Math.Max(bufferSize, 0)];
            this.m_dataCount = 0;
        }

        /// <summary>
        /// 清空缓冲区中的数据(保留己分配的内存)
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                this.m_dataCount = 0;
            }
        }
    }
}
