/*
 * Wires the WS protocol together. WSServerManager creates a WSServerHandler for each client and
 * turns keep-alive on, and WSProtocolHandler gives the base ProtocolHandler a new WSServerManager
 * and WSClientManager.
 */
using WelneTro.BaseService;
using LanraBex.GPRSDTUService.WSCommunication;
using System.Timers;

namespace LanraBex.GPRSDTUService.Processing
{
    //服务端连接管理类
    public class WSServerManager : BaseServerManager<WSMessageHead, WSMessageBag, WSTcpClient>
    {
        protected override TcpServerComHandler<WSMessageHead,WSMessageBag> NewTcpServerComHandler(WSTcpClient tcpClient)
        {  
            return new WSServerHandler(tcpClient);
        }

        /// <summary>
        /// 是否启用心跳机制
        /// </summary>
        protected override bool ShouldDoKeepAlive
        {
            //测试联机
           get { return true; }
        }

    }

    //消息处理器
    public class WSProtocolHandler : ProtocolHandler<WSMessageHead, WSMessageBag, WSTcpClient>
    {
        public WSProtocolHandler()
            : base(new WSServerManager(),new WSClientManager())
        {
        }
    }
}
