/*
 * Connects upper-computer connections to the shared server base. Each accepted LANRABEXTcpClient
 * is handled by a new LANRABEXServerHandler, and keep-alive is turned on for these connections.
 */
using LanraBex.GPRSDTUService.TorriTia;
using LanraBex.GPRSDTUService.DTUCommunication;
using WelneTro.BaseService;
using System.Net.Sockets;
using LanraBex.GPRSDTUService.WSCommunication;
using WelneTro.Communication;

namespace LanraBex.GPRSDTUService.Processing
{
    /// <summary>
    /// 上位机服务器管理
    /// </summary>
    public class LANRABEXServerManager : BaseServerManager<LANRABEXMessageHead,
        LANRABEXMessageBag, LANRABEXTcpClient>
    {
        /// <summary>
        /// One handler is created for each client, so per-connection state stays separate.
        /// </summary>
        protected override TcpServerComHandler<LANRABEXMessageHead, LANRABEXMessageBag> NewTcpServerComHandler(LANRABEXTcpClient tcpClient)
        {
            return new LANRABEXServerHandler(tcpClient);
        }

        protected override bool ShouldDoKeepAlive
        {
            get
            {
                return true;
            }
        }
    }
}
