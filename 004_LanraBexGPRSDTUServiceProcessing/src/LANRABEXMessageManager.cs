/*
 * Keeps the shared map from listening port to the virtual serial port client connected there, and
 * forwards DTU data to those clients. AddTcpClient, called by LANRABEXClientManager for each new
 * connection, looks up the DTU mapped to the port, sends it DTU_COM_On and stores the client,
 * closing any client already on that port. With no DTU online, it closes the new client instead.
 * DTU_COM_Trans bags from DTUClientHandler.ReceivedMessage are routed by device number to the
 * mapped port's client. Every access to the map is made under m_LANRABEXTcpClientListLock.
 */
using System;
using System.Collections.Generic;
using LanraBex.GPRSDTUService.DTUCommunication;
using WelneTro.Communication;
using LanraBex.GPRSDTUService.TorriTia;
using WelneTro;
using LanraBex.GPRSDTUService.WSCommunication;
using LanraBex.GPRSDTUService.Windows;

namespace LanraBex.GPRSDTUService.Processing
{
    public class LANRABEXMessageManager
    {
        #region 构造函数

        private static LANRABEXMessageManager s_Single;
        /// <summary>
        /// Created on first access. The constructor subscribes to DTU messages, so forwarding to
        /// serial clients starts only once Single has been read, for example by the first
        /// AddTcpClient.
        /// </summary>
        public static LANRABEXMessageManager Single
        {
            get
            {
                if (s_Single == null)
                {
                    s_Single = new LANRABEXMessageManager();
                }
                return s_Single;
            }
        }

        /// <summary>
        /// Listening port to connected client; the dictionary allows at most one client per port.
        /// </summary>
        Dictionary<int, LANRABEXTcpClient> m_LANRABEXTcpClientList = new Dictionary<int, LANRABEXTcpClient>();
        private readonly object m_LANRABEXTcpClientListLock = new object();

        private LANRABEXMessageManager()
        {
            //D3000通讯处理器收到消息通知
            DTUClientHandler.ReceivedMessage += new EventHandler<DTUMessageArgs>(DTUClientHandler_ReceivedMessage);
            
        }

        #endregion

        #region DTUTCP连接处理通知
               
        //处理DTU收到的消息到虚拟串口
        void DTUClientHandler_ReceivedMessage(object sender, DTUMessageArgs e)
        {
            if (e != null && e.MessageBag != null)
            {
                try
                {
                    // Only DTU_COM_Trans bags carry serial data; every other message ID is ignored
                    // here.
                    if (e.MessageBag.MessageBagHead.MsgID == (int)DTUMessageFuncCode.DTU_COM_Trans)
                    {
                        //Dtu发过来的数据到串口
                        TestHelper.OutputMsg("收到DTU发过来的数据!", true);

                        UInt64 devNumber = e.MessageBag.MessageBagHead.DeviceNumber;

                        //发给映射的虚拟串口
                        int mappingPort = DTUMappingConfig.Single.GetMappingPort(devNumber);
                        // A port of zero or less is treated as no mapping, and the data is
                        // dropped.
                        if (mappingPort > 0)
                        {
                            // The payload is the second data item. A bag with fewer than two items
                            // makes the indexer throw, and the catch below logs it.
                            byte[] data = e.MessageBag.MessageData[1] as byte[];
                            if (data != null && data.Length > 0)
                            {
                                // The client is looked up under the lock but sent to outside it,
                                // so a slow send does not block other port operations.
                                LANRABEXTcpClient client = null;
                                lock (m_LANRABEXTcpClientListLock)
                                {
                                    if (!m_LANRABEXTcpClientList.TryGetValue(mappingPort, out client))
                                    {
                                        client = null;
                                    }
                                }
                                if (client != null)
                                {
                                    TestHelper.OutputMsg("将DTU发过来的数据转发给虚拟串口", true);

                                    LANRABEXMessageBag bagToLANRABEX = new LANRABEXMessageBag(0);//没有功能码
                                    bagToLANRABEX.MessageData.Add(data);
                                    client.SendMessageBag(bagToLANRABEX);
                                }

                            }
                        }
                    }
                   
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg("转发DTU消息到虚拟串口出错，原因：" + ex.Message, true);
                }
            }
        }

        //启动VCOM监听
        public void AddTcpClient(int listenPort, LANRABEXTcpClient client)
        {
            // A null client or a port of zero or less is ignored, and the client is not closed.
            if (client != null && listenPort > 0)
            {
                // Reverse lookup from the listening port to the DTU serial number.
                UInt64 num = DTUMappingConfig.Single.GetMappingKey(listenPort);

                //通知终端开启该序列号下的虚拟串口监听
                var kv = DTUDeviceManager.Single.GetGPRSDTUDeviceInfo(num);
                if (kv.Key != null && kv.Value != null)
                {
                    TestHelper.OutputMsg(string.Format("发送启动转发命令，端口号：{0} 序列号：{1}",listenPort,num),true);
                    //发通知
                    DTUMessageBag bag = new DTUMessageBag(DTUMessageFuncCode.DTU_COM_On);
                    bag.MessageBagHead.DeviceNumber = num;
                    kv.Value.Communicator.SendMessageBag(bag);

                    // An existing client on the port is closed and removed first, because
                    // Dictionary.Add throws on a duplicate key.
                    lock (m_LANRABEXTcpClientListLock)
                    {
                        LANRABEXTcpClient oldClient = null;
                        if (m_LANRABEXTcpClientList.TryGetValue(listenPort, out oldClient))
                        {
                            TestHelper.OutputMsg(string.Format("虚拟串口旧连接已存在，关闭旧连接，IP：{0} 端口号：{1}",oldClient.IPAddress,oldClient.Port),true);

                            oldClient.Close();
                            oldClient = null;

                            m_LANRABEXTcpClientList.Remove(listenPort);
                        }

                        //保存监听列表
                        m_LANRABEXTcpClientList.Add(listenPort, client);
                    }
                }
                else
                {
                    //终端离线
                    client.Close();
                }
            }
        }

        /// <summary>
        /// Closes and removes the client on the port; a port with no entry is ignored.
        /// </summary>
        public void RemoveTcpClient(int port)
        {
            lock (m_LANRABEXTcpClientListLock)
            {
                //删除并且关闭该端口的连接
                if (m_LANRABEXTcpClientList.ContainsKey(port))
                {
                    m_LANRABEXTcpClientList[port].Close();
                    m_LANRABEXTcpClientList.Remove(port);
                }
            }
        }

        /// <summary>
        /// True while a client is stored for the port.
        /// </summary>
        public bool CheckLANRABEXConnectExists(int mappingPort)
        {
            bool res = false;
            lock (m_LANRABEXTcpClientListLock)
            {
                res = m_LANRABEXTcpClientList.ContainsKey(mappingPort);
            }

            return res;
        }

        #endregion

    }
}
