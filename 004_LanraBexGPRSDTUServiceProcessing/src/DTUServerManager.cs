/*
 * Connects DTU-protocol connections to the shared server base: each accepted DTUTcpClient gets its
 * own DTUServerHandler, and keep-alive is turned on for these connections.
 */
using WelneTro.BaseService;
using LanraBex.GPRSDTUService.DTUCommunication;

namespace LanraBex.GPRSDTUService.Processing
{
    /// <summary>
    /// DTU服务管理，用于处理DTU协议
    /// </summary>
    public class DTUServerManager : BaseServerManager<DTUMessageHead, DTUMessageBag, DTUTcpClient>
    {
        protected override TcpServerComHandler<DTUMessageHead, DTUMessageBag> NewTcpServerComHandler(DTUTcpClient tcpClient)
        {
            return new DTUServerHandler(tcpClient);
        }

        protected override bool ShouldDoKeepAlive { get { return true; } }
    }
}
