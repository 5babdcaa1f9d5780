/*
 * Accepts virtual serial port connections on a listening port and bridges them to the DTU mapped
 * to that port. Each new client is hooked for close and data events and registered with
 * LANRABEXMessageManager, which tells the DTU to start and refuses the client if the DTU is
 * offline. Data from the client is wrapped in a COM_DTU_Trans bag and sent to the mapped DTU;
 * LANRABEXMessageManager carries the reverse direction. registeredClient records which client this
 * manager put into the shared map, so that only that client's close removes the port entry.
 */
using System;
using WelneTro.BaseService;
using LanraBex.GPRSDTUService.TorriTia;
using WelneTro;
using LanraBex.GPRSDTUService.DTUCommunication;
using WelneTro.Communication;
using LanraBex.GPRSDTUService.WSCommunication;
using LanraBex.GPRSDTUService.Windows;

namespace LanraBex.GPRSDTUService.Processing
{
    //VCOM服务端
    public class LANRABEXClientManager : BaseClientManager<LANRABEXMessageHead,LANRABEXMessageBag,LANRABEXTcpClient>
    {
        /// <summary>
        /// registeredClient is read and written only under this lock, so registration and the close
        /// check cannot interleave.
        /// </summary>
        private readonly object registeredClientLock = new object();
        private LANRABEXTcpClient registeredClient;
        protected override TcpClientComHandler<LANRABEXMessageHead,LANRABEXMessageBag> NewTcpClientComHandler(LANRABEXTcpClient tcpClient)
        {
            tcpClient.Closed += new EventHandler<EventArgs>(tcpClient_Closed);
            tcpClient.MessageBagReceived += new EventHandler<MessageBagEventArgs<LANRABEXMessageHead, LANRABEXMessageBag>>(tcpClient_MessageBagReceived);

            //加入VCOM监听列表
            lock (registeredClientLock)
            {
                // A newer client on the same port replaces and closes the previous one inside
                // AddTcpClient.
                LANRABEXMessageManager.Single.AddTcpClient(this.ListenPort, tcpClient); 
                // A client refused because its DTU is offline is closed there and never joins the map.
                if (!tcpClient.IsManualClosed)
                {
                    registeredClient = tcpClient;
                }
            }

            TestHelper.OutputMsg(string.Format("收到虚拟串口连接，IP：{0} 端口号：{1}",tcpClient.IPAddress,tcpClient.Port), true);

            return new LANRABEXClientHandler(tcpClient);
        }

        private void tcpClient_MessageBagReceived(object sender, MessageBagEventArgs<LANRABEXMessageHead, LANRABEXMessageBag> e)
        {
            //收到虚拟串口发过来的数据
            if (e != null && e.MessageBag != null)
            {
                int msgID = e.MessageBag.MessageBagHead.MsgID; 
                if(e.MessageBag.MessageData.Count > 0)
                {
                    TestHelper.OutputMsg("收到虚拟串口发过来的数据!",true);

                    // Only the first data item is forwarded, and only when it is a non-empty byte
                    // array.
                    byte[] data = e.MessageBag.MessageData[0] as byte[];
                    if(data != null && data.Length > 0)
                    {
                        LANRABEXTcpClient client = sender as LANRABEXTcpClient;
                        if(client != null)
                        {
                            // The listening port is turned back into a DTU serial number; the data
                            // is dropped when the device manager has no entry for that DTU.
                            UInt64 devNum = DTUMappingConfig.Single.GetMappingKey(this.ListenPort);
                            var devInfoKV = DTUDeviceManager.Single.GetGPRSDTUDeviceInfo(devNum);
                            if (devInfoKV.Key != null && devInfoKV.Value != null)
                            {
                                TestHelper.OutputMsg("将虚拟串口发过来的数据转发给DTU",true);

                                // COM_DTU_Trans carries the raw serial bytes to the DTU named by
                                // DeviceNumber.
                                DTUMessageBag bagToDTU = new DTUMessageBag(DTUMessageFuncCode.COM_DTU_Trans);
                                bagToDTU.MessageBagHead.DeviceNumber = devNum;
                                bagToDTU.MessageData.Add(data);
                                devInfoKV.Value.Communicator.SendMessageBag(bagToDTU);
                            }
                        }
                    }
                }
            }
        }

        private void tcpClient_Closed(object sender, EventArgs e)
        {
            lock (registeredClientLock)
            {
                // Only the client currently registered removes the port entry. A replaced, older
                // client that closes later leaves its successor's entry in place.
                if (object.ReferenceEquals(sender, registeredClient))
                {
                    LANRABEXMessageManager.Single.RemoveTcpClient(this.ListenPort);
                    registeredClient = null;
                }
            }

            LANRABEXTcpClient client = sender as LANRABEXTcpClient;
            if(client != null)
            {
                // A new delegate for the same method and instance compares equal, so this removes
                // the handlers added in NewTcpClientComHandler.
                client.Closed -= new EventHandler<EventArgs>(tcpClient_Closed);
                client.MessageBagReceived -= new EventHandler<MessageBagEventArgs<LANRABEXMessageHead, LANRABEXMessageBag>>(tcpClient_MessageBagReceived);

                // Handlers are removed and the connection closed whether or not the client was the
                // registered one.
                client.Close();

                TestHelper.OutputMsg(string.Format("虚拟串口连接断开，IP：{0} 端口号：{1} 是否手动关闭：{2}",client.IPAddress,client.Port,client.IsManualClosed), true);
            }
        }
    }
}
