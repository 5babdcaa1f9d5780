using WelneTro.BaseService;
using LanraBex.GPRSDTUService.TorriTia;
using System.Net.Sockets;
using LanraBex.GPRSDTUService.Windows;
using WelneTro;

namespace LanraBex.GPRSDTUService.Processing
{
	public class LANRABEXProtocolHandler : ProtocolHandler<LANRABEXMessageHead, LANRABEXMessageBag, LANRABEXTcpClient>
	{
		public LANRABEXProtocolHandler()
			: base(new LANRABEXServerManager(), new LANRABEXClientManager())
		{

		}

	    
	}
}
