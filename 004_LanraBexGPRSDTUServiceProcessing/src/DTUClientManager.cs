/*
 * Plugs DTU connections into the shared client manager. Each DTUTcpClient handed to the factory
 * override gets its own DTUClientHandler.
 */
using WelneTro.BaseService;
using LanraBex.GPRSDTUService.DTUCommunication;

namespace LanraBex.GPRSDTUService.Processing
{
    /// <summary>
    /// D3000连接管理器
    /// </summary>
    public class DTUClientManager : BaseClientManager<DTUMessageHead,DTUMessageBag,DTUTcpClient>
    {
        protected override TcpClientComHandler<DTUMessageHead,DTUMessageBag> NewTcpClientComHandler(DTUTcpClient tcpClient)
        {
            return new DTUClientHandler(tcpClient);
        }
    }
}
