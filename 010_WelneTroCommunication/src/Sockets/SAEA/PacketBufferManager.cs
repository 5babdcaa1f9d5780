using System;
using System.Collections.Generic;

namespace WelneTro.Communication.Sockets.SAEA
{
    /// <summary>
    /// 发送包缓冲区: 按写入顺序保存待发送的数据包; 取出的第一个包复制到一块重复使用的发送缓冲区中,
    /// 这样发送参数(SocketAsyncEventArgs)多数时候只需重设偏移和长度
    /// </summary>
    public class PacketBufferManager
    {
        /// <summary>
        /// 待发送的数据包
        /// </summary>
        private Queue<byte[]> m_packets;
        /// <summary>
        /// 发送缓冲区(不够大时重新分配)
        /// </summary>
        private byte[] m_sendBuffer;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="bufferSize">发送缓冲区的初始大小</param>
        public PacketBufferManager(int bufferSize)
        {
            this.m_packets = new Queue<byte[]>();
            this.m_sendBuffer = new byte[Math.Max(bufferSize, 0)];
        }

        /// <summary>
        /// 待发送的数据包数量
        /// </summary>
        public int PacketCount
        {
            get
            {
                lock (this.m_packets)
                {
                    return this.m_packets.Count;
                }
            }
        }

        /// <summary>
        /// 写入一个数据包(空包不写入)
        /// </summary>
        /// <param name="data">数据</param>
        public void WritePacket(byte[] data)
        {
            if (data != null && data.Length > 0)
            {
                lock (this.m_packets)
                {
                    this.m_packets.Enqueue(data);
                }
            }
        }

        /// <summary>
        /// 取得第一个数据包(不移除)
        /// </summary>
        /// <param name="packetLength">数据包的长度</param>
        /// <returns>装有数据包的发送缓冲区, 有效数据从0开始; 没有数据包时返回null</returns>
        public byte[] GetFistPacket(out int packetLength)
        {
            packetLength = 0;
            lock (this.m_packets)
            {
                if (this.m_packets.Count <= 0)
                {
                    return null;
                }

                byte[] packet = this.m_packets.Peek();
                if (this.m_sendBuffer.Length < packet.Length)
                {
                    this.m_sendBuffer = new byte[packet.Length];
                }
                Buffer.BlockCopy(packet, 0, this.m_sendBuffer, 0, packet.Length);
                packetLength = packet.Length;
                return this.m_sendBuffer;
            }
        }

        /// <summary>
        /// 移除第一个数据包(发送完成后)
        /// </summary>
        public void RemoveFirstPacket()
        {
            lock (this.m_packets)
            {
                if (this.m_packets.Count > 0)
                {
                    this.m_packets.Dequeue();
                }
            }
        }

        /// <summary>
        /// 清空所有待发送的数据包
        /// </summary>
        public void Clear()
        {
            lock (this.m_packets)
            {
                this.m_packets.Clear();
            }
        }
    }
}
