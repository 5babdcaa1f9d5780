/*
 * Wraps a DTUTcpClient in the generic TCP server handler typed for DTU message heads and bags, and
 * subscribes tcpClient_Opened to the client's Opened event as soon as the handler is built.
 */
using System;
using WelneTro.BaseService;
using LanraBex.GPRSDTUService.TorriTia;
using LanraBex.GPRSDTUService.DTUCommunication;
using System.Net.Sockets;
using LanraBex.GPRSDTUService.Windows;
using WelneTro;

namespace LanraBex.GPRSDTUService.Processing
{
    public class DTUServerHandler : TcpServerComHandler<DTUMessageHead, DTUMessageBag>
    {
        public DTUServerHandler(DTUTcpClient tcpClient)
            : base(tcpClient)
        {
            tcpClient.Opened += new EventHandler<EventArgs>(tcpClient_Opened);
            bool isOpen = tcpClient.IsOpen;
        }

        void tcpClient_Opened(object sender, EventArgs e)
        {
            
        }

        protected override void RegisterMessageBagHandler()
        {
            
        }

        
    }
}
