/*
 * Handles one DTU TCP connection. It subscribes to the client's message and close events and
 * answers registration, heartbeat and log packets itself. Every other packet goes to the static
 * ReceivedMessage event, which all handlers share. A successful registration records the device in
 * DTUDeviceManager, whose background loop reads ActiveLastTime to close idle links. On close, the
 * handler releases the device entry and the mapped virtual COM client only while it is still the
 * device's current handler. It then unsubscribes from the client and closes it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LanraBex.GPRSDTUService.DTUCommunication;
using WelneTro.Communication;
using WelneTro.Communication.Sockets;
using LanraBex.GPRSDTUService.TorriTia;
using WelneTro;
using System.Net.Sockets;
using LanraBex.GPRSDTUService.Windows;
using WelneTro.BaseService;
namespace LanraBex.GPRSDTUService.Processing
{
    /// <summary>
    /// DTU数据客户端对象
    /// </summary>
    public class DTUClientHandler : TcpClientComHandler<DTUMessageHead, DTUMessageBag>
    {
        /// <summary>
        /// DTU设备信息
        /// </summary>
        private GPRSDTUDeviceInfo m_GPRSDTUDeviceInfo;
        /// <summary>
        /// Static, so one lock is shared by every handler instance: ReceivedMessage subscribers are
        /// invoked for one connection at a time.
        /// </summary>
        private static readonly object s_ReceivedMessageLock = new object();
        /// <summary>
        /// 接收到数据事件
        /// </summary>
        internal static event EventHandler<DTUMessageArgs> ReceivedMessage;

        /// <summary>
        /// 最后活动时间
        /// </summary>
        internal int ActiveLastTime = 0;
        /// <summary>
        /// The base handler is built even when tcpClient is null; only the connection log line is
        /// skipped.
        /// </summary>
        public DTUClientHandler(DTUTcpClient tcpClient)
            :base(tcpClient)
        {
            if (tcpClient != null)
            {
                TestHelper.OutputMsg(string.Format("DTU设备打开连接，IP：{0} 端口：{1}", tcpClient.IPAddress, tcpClient.Port),true);
            }
        }

        /// <summary>
        /// 基类在开始接收数据前调用，事件在此订阅，连接后马上发来的注册包也能收到
        /// </summary>
        protected override void RegisterMessageBagHandler()
        {
            // If Communicator is not a DTUTcpClient, nothing is subscribed, so packets go
            // unanswered and the close cleanup never runs for this handler.
            DTUTcpClient tcpClient = this.Communicator as DTUTcpClient;
            if (tcpClient != null)
            {
                tcpClient.Closed += new EventHandler<EventArgs>(tcpClient_Closed);
                tcpClient.MessageBagReceived += new EventHandler<MessageBagEventArgs<DTUMessageHead, DTUMessageBag>>(tcpClient_MessageBagReceived);
            }
        }

        /// <summary>
        /// 数据包接收事件
        /// </summary>
        private void tcpClient_MessageBagReceived(object sender, MessageBagEventArgs<DTUMessageHead, DTUMessageBag> e)
        {
            if (e != null && e.MessageBag != null)
            {
                switch (e.MessageBag.MessageBagHead.MsgID)
                {
                    //DTU设备注册
                    case 0xff03:
                        {
                            // A registration with an empty payload gets no reply and does not
                            // refresh ActiveLastTime.
                            if (e.MessageBag.MessageData.Count > 0)
                            {
                                // Environment.TickCount milliseconds. The manager's loop closes
                                // the link once this is more than 60000 ms old.
                                ActiveLastTime = Environment.TickCount;
                                //设备信息
                                GPRSDTUDeviceInfo deviceInfo = e.MessageBag.MessageData[0] as GPRSDTUDeviceInfo;
                                if (deviceInfo != null)
                                {
                                    // Lets the close handler know which device entry this
                                    // connection owns; it stays null until a registration carries
                                    // device info.
                                    this.m_GPRSDTUDeviceInfo = deviceInfo;

                                    // If the serial number is already registered, the manager
                                    // stores this link first, then closes the older connection.
                                    DTUDeviceManager.Single.AddDTUDevice(deviceInfo, this);
                                    //应答
                                    DTUMessageBag bag = new DTUMessageBag(0xff04);
                                    // The reply echoes the request head's device number. Payload
                                    // byte 0x00 follows a registration that carried device info,
                                    // and 0x01 one that did not.
                                    bag.MessageBagHead.DeviceNumber = e.MessageBag.MessageBagHead.DeviceNumber;
                                    bag.MessageData.Add((byte)0x00);
                                    this.Communicator.SendMessageBag(bag);
                                }
                                else
                                {
                                    //应答
                                    DTUMessageBag bag = new DTUMessageBag(0xff04);
                                    bag.MessageBagHead.DeviceNumber = e.MessageBag.MessageBagHead.DeviceNumber;
                                    bag.MessageData.Add((byte)0x01);
                                    this.Communicator.SendMessageBag(bag);
                                }

                                TestHelper.OutputMsg("收到DTU注册命令：" + ConvertMac(e.MessageBag.MessageBagHead.DeviceNumber),true);
                                //启动
                                int port = DTUMappingConfig.Single.GetMappingPort(e.MessageBag.MessageBagHead.DeviceNumber);
                                if (port > 0 && LANRABEXMessageManager.Single.CheckLANRABEXConnectExists(port))
                                {
                                    //应答
                                    DTUMessageBag bag = new DTUMessageBag(0xff07);
                                    bag.MessageBagHead.DeviceNumber = e.MessageBag.MessageBagHead.DeviceNumber;
                                    this.Communicator.SendMessageBag(bag);

                                    TestHelper.OutputMsg("DTU注册发送启动命令，序列号：" + ConvertMac(e.MessageBag.MessageBagHead.DeviceNumber), true);
                                }
                            }
                        }
                        break;
                    //DTU心跳包
                    case 0xff05:
                        {
                            // Each heartbeat refreshes the idle timer and is answered with a
                            // payload-less 0xff06 packet carrying the same device number.
                            ActiveLastTime = Environment.TickCount;
                            //应答
                            DTUMessageBag bag = new DTUMessageBag(0xff06);
                            bag.MessageBagHead.DeviceNumber = e.MessageBag.MessageBagHead.DeviceNumber;
                            this.Communicator.SendMessageBag(bag);

                            TestHelper.OutputMsg("收到DTU心跳包命令：" + ConvertMac(e.MessageBag.MessageBagHead.DeviceNumber),true);
                        }
                        break;
                    //DTU日志
                    case 0xff15:
                        {
                            if (e.MessageBag.MessageData.Count > 0)
                            {
                                ActiveLastTime = Environment.TickCount;
                                //日志数量
                                int logCount = 0;
                                //日志
                                List<GPRSDTULog> logList = e.MessageBag.MessageData[0] as List<GPRSDTULog>;
                                if (logList != null)
                                {
                                    // logCount stays 0 when the first payload item is not a log
                                    // list, so the 0xff16 reply then reports zero entries and
                                    // nothing is saved.
                                    logCount = logList.Count;

                                    DeviceLogManager.Single.Save(e.MessageBag.MessageBagHead.DeviceNumber, logList);
                                }
                                //应答
                                DTUMessageBag bag = new DTUMessageBag(0xff16);
                                bag.MessageBagHead.DeviceNumber = e.MessageBag.MessageBagHead.DeviceNumber;
                                bag.MessageData.Add((ushort)logCount);
                                this.Communicator.SendMessageBag(bag);
                            }
                        }
                        break;
                    default:
                        {
                            // Any other message ID also counts as activity. It then goes to
                            // ReceivedMessage subscribers with this handler as sender and the bag
                            // and client in DTUMessageArgs.
                            ActiveLastTime = Environment.TickCount;
                            DTUTcpClient c = sender as DTUTcpClient;
                            if (c != null)
                            {

                                // Because the lock is static, delivery is serialized across all
                                // DTU connections, and a slow subscriber delays messages from
                                // every other device.
                                lock (s_ReceivedMessageLock)
                                {
                                    if (DTUClientHandler.ReceivedMessage != null)
                                    {
                                        DTUClientHandler.ReceivedMessage(this, new DTUMessageArgs(e.MessageBag, c));
                                    }
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// 关闭事件
        /// </summary>
        private void tcpClient_Closed(object sender, EventArgs e)
        {
            // Only a registered connection has device state to release, and only while it is the
            // device's current link: a DTU that reconnected keeps its virtual COM client.
            if (this.m_GPRSDTUDeviceInfo != null && DTUDeviceManager.Single.GetGPRSDTUDeviceInfo(m_GPRSDTUDeviceInfo.DeviceSerialNumber).Value == this)
            {
                //移除设备
                DTUDeviceManager.Single.RemoveDTUDevice(m_GPRSDTUDeviceInfo.DeviceSerialNumber, this.GetHashCode());

                // The mapped port selects the virtual COM client tied to this device; 0 or less
                // means none is mapped and nothing more is released.
                int port = DTUMappingConfig.Single.GetMappingPort(this.m_GPRSDTUDeviceInfo.DeviceSerialNumber);
                if (port > 0)
                {
                    TestHelper.OutputMsg(string.Format("DTU设备断开连接，关闭对应的虚拟串口， 端口：{0}", port),true);
                    LANRABEXMessageManager.Single.RemoveTcpClient(port);
                }
            }

            // Runs on every close, registered or not, so each connection drops both subscriptions.
            DTUTcpClient client = sender as DTUTcpClient;
            if (client != null)
            {
                // A new delegate instance still removes the earlier subscription, because delegate
                // equality compares target and method.
                client.Closed -= new EventHandler<EventArgs>(tcpClient_Closed);
                client.MessageBagReceived -= new EventHandler<MessageBagEventArgs<DTUMessageHead, DTUMessageBag>>(tcpClient_MessageBagReceived);

                TestHelper.OutputMsg(string.Format("DTU设备断开连接，IP：{0} 端口：{1} 是否手动关闭：{2}", client.IPAddress, client.Port, client.IsManualClosed),true);

                client.Close();
            }
        }

        /// <summary>
        /// Formats the serial's eight bytes as dot-separated hex pairs in BitConverter order, which
        /// is least significant first on little-endian machines: 0x0102030405060708 becomes
        /// 08.07.06.05.04.03.02.01.
        /// </summary>
        private string ConvertMac(ulong deviceSerialNumber)
        {
            //0x2008151433013004
            string result = "";

            byte[] bytes = System.BitConverter.GetBytes(deviceSerialNumber);
            result = string.Format("{0}.{1}.{2}.{3}.{4}.{5}.{6}.{7}", bytes[0].ToString("X2"), bytes[1].ToString("X2"), bytes[2].ToString("X2"), bytes[3].ToString("X2"), bytes[4].ToString("X2"), bytes[5].ToString("X2"), bytes[6].ToString("X2"), bytes[7].ToString("X2"));

            return result;
        }
    }
}
