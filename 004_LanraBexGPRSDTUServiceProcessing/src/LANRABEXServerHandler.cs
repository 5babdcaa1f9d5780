/*
 * Counterpart of the DTU server handler for LANRABEX heads and bags: wraps a LANRABEXTcpClient and
 * subscribes to its Opened event on construction.
 */
using System;
using WelneTro.BaseService;
using LanraBex.GPRSDTUService.TorriTia;
using WelneTro;

namespace LanraBex.GPRSDTUService.Processing
{
	public class LANRABEXServerHandler : TcpServerComHandler<LANRABEXMessageHead, LANRABEXMessageBag>
	{
		public LANRABEXServerHandler(LANRABEXTcpClient tcpClient)
			: base(tcpClient)
		{
			tcpClient.Opened += new EventHandler<EventArgs>(tcpClient_Opened);
			bool isOpen = tcpClient.IsOpen;
		}

		void tcpClient_Opened(object sender, EventArgs e)
		{

		}
        
        
	}
}
