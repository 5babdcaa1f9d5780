/*
 * Keeps one LANRABEXProtocolHandler per listening port in a static map, each built with new server
 * and client managers. Ports can be opened at startup or after mapping changes without any port
 * being opened twice.
 */
using System.Collections.Generic;
using WelneTro.BaseService;
using LanraBex.GPRSDTUService.TorriTia;
using System.Net.Sockets;
using LanraBex.GPRSDTUService.Windows;
using WelneTro;

namespace LanraBex.GPRSDTUService.Processing
{
	public class LANRABEXProtocolHandler : ProtocolHandler<LANRABEXMessageHead, LANRABEXMessageBag, LANRABEXTcpClient>
	{
		/// <summary>
		/// 已打开的虚拟串口监听（端口 -> 处理器）
		/// </summary>
		private static readonly Dictionary<int, LANRABEXProtocolHandler> s_Listeners = new Dictionary<int, LANRABEXProtocolHandler>();

		public LANRABEXProtocolHandler()
			: base(new LANRABEXServerManager(), new LANRABEXClientManager())
		{

		}

	    
		/// <summary>
		/// 为映射的端口打开虚拟串口监听（服务启动时和保存映射后），已打开的端口不再打开
		/// </summary>
		public static void StartListen(IEnumerable<int> ports)
		{
			string listenIP = SettingManager.Single.GetSettingInfo().ListenIP;
			lock (s_Listeners)
			{
				foreach (int port in ports)
				{
					// Ports of zero or below are skipped; a port whose StartListen fails is not
					// recorded, so a later call tries it again.
					if (port > 0 && !s_Listeners.ContainsKey(port))
					{
						LANRABEXProtocolHandler handler = new LANRABEXProtocolHandler();
						if (handler.ClientManager.StartListen(listenIP, port))
						{
							s_Listeners.Add(port, handler);
						}
					}
				}
			}
		}
	}
}
