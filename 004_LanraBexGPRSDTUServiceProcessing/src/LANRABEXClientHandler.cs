/*
 * Per-connection handler for LANRABEX TCP clients. It adds nothing to TcpClientComHandler and only
 * passes the client on.
 */
using WelneTro.BaseService;
using LanraBex.GPRSDTUService.TorriTia;
using WelneTro;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.Processing;

namespace LanraBex.GPRSDTUService.Processing
{
    public class LANRABEXClientHandler : TcpClientComHandler<LANRABEXMessageHead, LANRABEXMessageBag>
    {
        public LANRABEXClientHandler(LANRABEXTcpClient tcpClient)
            : base(tcpClient)
        {
        }
    }
}
