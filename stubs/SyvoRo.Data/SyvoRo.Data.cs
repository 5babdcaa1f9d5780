// Stand-in for SyvoRo.Data, the data layer of the WelneTro workstation server's client platform:
// the global server manager holding the open server connections and the object tree they fill.
// The assembly is not available; only the members 022 LanraBex.Windows calls. No server is ever
// connected here, so the manager holds no connection and an empty tree.
using System;
using System.Collections.Generic;
using WelneTro.Tree;
using WelneTro.UiMessage;

namespace SyvoRo.Data
{
    public class ServerManager
    {
        private static readonly ServerManager s_globalServerManager = new ServerManager();

        public static ServerManager GlobalServerManager { get { return s_globalServerManager; } }

        public ServerManager()
        {
            Communications = new List<UiServerTcpCommunication>();
            TreeData = new UiTreeData();
        }

        public event EventHandler<CommunicationEventArgs> CommunicationCreated;
        public event EventHandler<CommunicationEventArgs> CommunicationRemoved;

        public List<UiServerTcpCommunication> Communications { get; private set; }

        public UiTreeData TreeData { get; private set; }
    }
}
