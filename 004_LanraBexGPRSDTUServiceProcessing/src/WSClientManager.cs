/*
 * Gives the base client manager a WSClientHandler for each WSTcpClient, so every such connection
 * is served by that handler type.
 */
using LanraBex.GPRSDTUService.WSCommunication;
using WelneTro.BaseService;

namespace LanraBex.GPRSDTUService.Processing
{
    public class WSClientManager:BaseClientManager<WSMessageHead,WSMessageBag,WSTcpClient>
    {
        protected override TcpClientComHandler<WSMessageHead, WSMessageBag> NewTcpClientComHandler(WSTcpClient tcpClient)
        {
            return new WSClientHandler(tcpClient);
        }
    }
}
