/*
 * Event data for DTUClientHandler.ReceivedMessage: the message bag the handler did not process
 * itself, and the DTUTcpClient it arrived on.
 */
using System;
using LanraBex.GPRSDTUService.DTUCommunication;

namespace LanraBex.GPRSDTUService.Processing
{
    public class DTUMessageArgs:EventArgs
    {
        /// <summary>
        /// 数据包
        /// </summary>
        private DTUMessageBag m_MessageBag;

        /// <summary>
        /// 数据包
        /// </summary>
        public DTUMessageBag MessageBag
        {
            get { return m_MessageBag; }
            set { m_MessageBag = value; }
        }

        /// <summary>
        /// TCP客户端
        /// </summary>
        private DTUTcpClient m_TcpClient;

        /// <summary>
        /// TCP客户端
        /// </summary>
        public DTUTcpClient TcpClient
        {
            get { return m_TcpClient; }
            set { m_TcpClient = value; }
        }

        public DTUMessageArgs()
        {
        }

        /// <summary>
        /// Used by the handler's default case. The parameterless constructor leaves both properties
        /// null until they are set.
        /// </summary>
        public DTUMessageArgs(DTUMessageBag bag, DTUTcpClient client)
        {
            this.m_MessageBag = bag;
            this.m_TcpClient = client;
        }
    }
}
