// Stand-in for WelneTro.Tree, the object tree of the WelneTro workstation server's client
// platform: the tree data the servers send (UiTreeData, UiTreeDataNode), its views built on the
// list tree of WelneTro.TreeView.Tree (011: UiTreeView, UiTreeNode, TreeDataView,
// TreeDataViewNode), the searchable tree control, and the tree icon and image services
// (WelneTro.Services). The assembly is not available; only the members 022 LanraBex.Windows
// calls. No server fills the tree here: the tree data stays empty and there are no tree icons.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WelneTro.TreeView.Tree;
using WelneTro.UiMessage;
using WelneTro.UiObject;

namespace WelneTro.Tree
{
    /// <summary>
    /// A node of the server tree data: an object, its server connection and its place among its
    /// parent's children.
    /// </summary>
    public class UiTreeDataNode
    {
        public UiTreeData Tree { get; set; }
        public ItemDisplayer ObjectInfo { get; set; }
        public UiServerTcpCommunication Communicator { get; set; }
        public UiTreeDataNode ParentNode { get; set; }
        public UiTreeDataNode FirstChildNode { get; set; }
        public UiTreeDataNode NextNode { get; set; }
        public UiTreeDataNode ServerNode { get; set; }
        public bool IsVirtual { get; set; }
        public string FullPath { get; set; }

        public string DisplayText { get { return ObjectInfo == null ? string.Empty : ObjectInfo.FullName; } }
        public string NameObjectPath { get { return FullPath; } }
        public UiServerNO ServerNO { get { return ObjectInfo == null ? UiServerNO.Empty : ObjectInfo.ServerNO; } }
        public UiServerNO TopLevelServerNO { get { return Communicator == null ? UiServerNO.Empty : Communicator.TopLevelServerNO; } }
        public int TopLevelServerNodeID { get { return Communicator == null ? 0 : Communicator.TopLevelServerNodeID; } }

        public T GetMainCommunicator<T>() where T : class { return Communicator as T; }

        public bool IsParentOf(UiTreeDataNode node) { return node != null && node.ParentNode == this; }

        public bool IsAncestorOf(UiTreeDataNode node)
        {
            for (UiTreeDataNode parent = node == null ? null : node.ParentNode; parent != null; parent = parent.ParentNode)
            {
                if (parent == this) return true;
            }
            return false;
        }

        /// <summary>
        /// The ancestor at the given level below the root (0 is the top), or this node when it is
        /// not that deep.
        /// </summary>
        public UiTreeDataNode GetLevelParentNode(int level)
        {
            List<UiTreeDataNode> path = new List<UiTreeDataNode>();
            for (UiTreeDataNode node = this; node != null && node.ParentNode != null; node = node.ParentNode)
            {
                path.Insert(0, node);
            }
            return level < path.Count ? path[level] : this;
        }

        /// <summary>
        /// Runs the action on every node below this one.
        /// </summary>
        public void ForEachChildren(Action<UiTreeDataNode> action)
        {
            for (UiTreeDataNode child = FirstChildNode; child != null; child = child.NextNode)
            {
                action(child);
                child.ForEachChildren(action);
            }
        }
    }

    /// <summary>
    /// The node of a server.
    /// </summary>
    public class UiTreeServerDataNode : UiTreeDataNode
    {
        public UiServer UiServer { get { return ObjectInfo == null ? null : ObjectInfo.NameObject as UiServer; } }
    }

    /// <summary>
    /// The tree data of all servers under one root. No server fills it: the root has no child and
    /// a lookup finds nothing.
    /// </summary>
    public class UiTreeData
    {
        private readonly UiTreeDataNode m_rootNode = new UiTreeDataNode();

        public UiTreeDataNode RootNode { get { return m_rootNode; } }

        public UiTreeDataNode GetNode(int topLevelServerNodeID, UiClassID classId, int id) { return null; }

        public UiTreeServerDataNode GetServerNode(int topLevelServerNodeID, UiServerNO serverNO) { return null; }

        public UiTreeServerDataNode GetServerNodeByCommunication(UiServerTcpCommunication communication) { return null; }

        public UiTreeDataNode GetDeviceNode(int topLevelServerNodeID, int deviceId) { return null; }
    }

    /// <summary>
    /// Which leaf classes a tree view shows.
    /// </summary>
    public class FilterItem
    {
        public int ClassaID { get; set; }
        public bool IsControlSubs { get; set; }
    }

    /// <summary>
    /// A node of a tree view, showing one tree data node.
    /// </summary>
    public class UiTreeNode : UiTreeListNode
    {
        public UiTreeNode(UiTreeDataNode dataNode)
        {
            DataNode = dataNode;
            NodeName = dataNode == null ? string.Empty : dataNode.DisplayText;
        }

        public UiTreeDataNode DataNode { get; private set; }
        public bool IsSelected { get; set; }
        public UiTreeView TreeView { get { return TreeListView as UiTreeView; } }

        public T GetMainCommunicator<T>() where T : class { return DataNode == null ? null : DataNode.GetMainCommunicator<T>(); }

        /// <summary>
        /// The first node, this one or below, that the match accepts.
        /// </summary>
        public UiTreeNode Find(Predicate<UiTreeNode> match)
        {
            if (match(this)) return this;
            foreach (UiTreeListNode child in Nodes)
            {
                UiTreeNode node = child is UiTreeNode ? ((UiTreeNode)child).Find(match) : null;
                if (node != null) return node;
            }
            return null;
        }

        /// <summary>
        /// Runs the action on this node and every node below.
        /// </summary>
        public void ForEach(Action<UiTreeNode> action)
        {
            action(this);
            foreach (UiTreeListNode child in Nodes)
            {
                if (child is UiTreeNode) ((UiTreeNode)child).ForEach(action);
            }
        }
    }

    public class TreeDataViewNode : UiTreeNode
    {
        public TreeDataViewNode(UiTreeDataNode dataNode) : base(dataNode) { }
    }

    /// <summary>
    /// A tree view over tree data.
    /// </summary>
    public class UiTreeView : UiTreeListView
    {
        public UiTreeView()
        {
            LeafNodeFiterItems = new List<FilterItem>();
        }

        public List<FilterItem> LeafNodeFiterItems { get; private set; }

        public UiTreeNode FocusedNode { get { return ActiveNode as UiTreeNode; } }

        public UiTreeNode GetTreeNodeFromPosition(Point position)
        {
            DependencyObject hit = InputHitTest(position) as DependencyObject;
            while (hit != null && !(hit is UiTreeListItem))
            {
                hit = VisualTreeHelper.GetParent(hit);
            }
            return hit == null ? null : ((UiTreeListItem)hit).Node as UiTreeNode;
        }

        /// <summary>
        /// Shows the branch under the node, down to the filter's leaf classes.
        /// </summary>
        public void LoadDataByLeafNodeFilter(UiTreeData treeData, UiTreeDataNode topNode)
        {
            Nodes.Clear();
            if (topNode != null)
            {
                Nodes.Add(CreateNode(topNode));
            }
        }

        private UiTreeNode CreateNode(UiTreeDataNode dataNode)
        {
            UiTreeNode node = new TreeDataViewNode(dataNode);
            node.TreeListView = this;
            for (UiTreeDataNode child = dataNode.FirstChildNode; child != null; child = child.NextNode)
            {
                node.Nodes.Add(CreateNode(child));
            }
            return node;
        }
    }

    public class TreeDataView : UiTreeView
    {
        public UiTreeData TreeData { get; set; }
    }

    /// <summary>
    /// The searchable tree control: a search box over a tree view.
    /// </summary>
    public class UiTreeWithSearch : UserControl
    {
        public UiTreeWithSearch()
        {
            TreeView = new UiTreeView();
            Content = TreeView;
        }

        public UiTreeView TreeView { get; private set; }
    }
}

namespace WelneTro.Services
{
    using WelneTro.Tree;

    public class TreeIconInfo
    {
        public enum IconSize { Small, Middle, BigIcons }
    }

    /// <summary>
    /// Makes an icon of the image file at the address, the given pixels wide and high.
    /// </summary>
    public static class ImageService
    {
        public static Image MakeIconByUri(Uri uri, int size)
        {
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = uri;
            bitmap.DecodePixelWidth = size;
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            return new Image { Source = bitmap, Width = size, Height = size };
        }
    }

    /// <summary>
    /// Icons of the tree by class id. The icon files are not shipped: there is no icon.
    /// </summary>
    public static class TreeIconsConfigService
    {
        public static BitmapSource GetBitMapImage(int classId, UiNameObjectStatusIndex status, TreeIconInfo.IconSize size) { return null; }

        public static void Register(UiTreeView treeView) { }
    }
}
