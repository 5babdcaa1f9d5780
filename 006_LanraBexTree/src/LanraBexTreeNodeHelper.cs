/*
 * Extension helper that finds the TCP communication for a tree node's server through the shared
 * ServerCommunicationManager singleton and returns it as the caller's requested type.
 */
using WelneTro.TreeView.Tree;
using LanraBex.Entity;
using LanraBex.Message;

namespace LanraBex.Tree
{
    public static class LanraBexTreeNodeHelper
    {
        /// <summary>
        /// Returns null when no ServerInfo is found, when the manager has no communication for it,
        /// or when that communication is not a T.
        /// </summary>
        public static T GetMainCommunicator<T>( this UiTreeListNode treeDataNode ) where T : class
        {
            T communicator = null;
            // A set ServerNode takes precedence; the node's own Tag is used only when it has none
            // and is itself a server.
            if ( treeDataNode.ServerNode != null )
            {
                ServerInfo serverInfo = treeDataNode.ServerNode.Tag as ServerInfo;
                if ( serverInfo != null )
                {
                    LanraBexServerTcpCommunication serverCommunication = ServerCommunicationManager.Singleton.GetCommunication( serverInfo );
                    if ( serverCommunication != null )
                    {
                        communicator = serverCommunication as T;
                    }
                }
            }
            else if ( treeDataNode.TreeNodeType == ClassID.SERVER )
            {
                ServerInfo serverInfo = treeDataNode.Tag as ServerInfo;
                if ( serverInfo != null )
                {
                    LanraBexServerTcpCommunication serverCommunication = ServerCommunicationManager.Singleton.GetCommunication( serverInfo );
                    if ( serverCommunication != null )
                    {
                        communicator = serverCommunication as T;
                    }
                }
            }
            return communicator;
        }
    }
}
