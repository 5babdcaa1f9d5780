/*
 * Binds the DTU protocol to its two sides: the constructor gives the base ProtocolHandler a new
 * DTUServerManager and a new DTUClientManager.
 */
using WelneTro.BaseService;
using LanraBex.GPRSDTUService.DTUCommunication;
using WelneTro;
using LanraBex.GPRSDTUService.TorriTia;
using LanraBex.GPRSDTUService.Windows;

namespace LanraBex.GPRSDTUService.Processing
{
    //DTU消息处理器
    public class DTUProtocolHandler : ProtocolHandler<DTUMessageHead, DTUMessageBag, DTUTcpClient>
    {      
        public DTUProtocolHandler()
            : base(new DTUServerManager(), new DTUClientManager())
        {           
        }
    }
}
