/*
 * Server-side handler created for each WS connection. It passes the client to TcpServerComHandler
 * and registers no message-bag handlers of its own.
 */
using System;
using WelneTro.BaseService;
using LanraBex.GPRSDTUService.WSCommunication;
using WelneTro;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.Processing;
using WelneTro.Communication.Sockets;

namespace LanraBex.GPRSDTUService.Processing
{
    public class WSServerHandler : TcpServerComHandler<WSMessageHead, WSMessageBag>
    {
        public WSServerHandler(WSTcpClient tcpClient)
            : base(tcpClient)
        {
            tcpClient.Opened += new EventHandler<EventArgs>(tcpClient_Opened);

            bool IsOpen = tcpClient.IsOpen;

        }    

        private void tcpClient_Opened(object sender, EventArgs e)
        {
        }

        protected override void RegisterMessageBagHandler()
        {
        }


    }
}
