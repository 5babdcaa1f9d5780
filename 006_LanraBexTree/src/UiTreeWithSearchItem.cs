/*
 * Tree item that keeps a device node's online flag, IP and name in step with two application-wide
 * managers, and opens a device context menu on right-click. The constructor subscribes to
 * connection-status and device-name events on both singletons. Each of those handlers acts only
 * when the node is a device whose data is a BaseDeviceObject with a matching MAC. Online state is
 * read when the item first loads and again on each status change, in both cases by asking the
 * connection manager. RemoveEvents must be called when the item is discarded, because the
 * singletons otherwise keep it referenced and keep calling its handlers.
 */
using System;
using System.Windows;
using WelneTro.TreeView.Tree;
using System.Windows.Input;

using LanraBex.Windows.Common;
using LanraBex.Message;
namespace LanraBex.Tree
{
    public class UiTreeWithSearchItem : UiTreeListItem
    {
        /// <summary>
        /// Subscribing to singleton events ties this item's lifetime to theirs until RemoveEvents
        /// runs; Loaded needs no matching removal since its handler detaches itself.
        /// </summary>
        public UiTreeWithSearchItem()
        {
            this.PreviewMouseRightButtonUp += new MouseButtonEventHandler(UiTreeWithSearchItem_PreviewMouseRightButtonUp);
            C2000NetConnectionManager.Singleton.NetConnectionStatusChanged += new EventHandler<NetConnectionStatusArgs>(Singleton_NetConnectionStatusChanged);
            this.Loaded += new RoutedEventHandler(UiTreeWithSearchItem_Loaded);
            DeviceSettingManager.Singleton.DeviceNameChanged += new Action<string, string,string>(Singleton_DeviceNameChanged);
        }

        /// <summary>
        /// arg1 is matched against the device MAC, arg2 becomes its IP and arg3 its name. For
        /// example, a call carrying this node's MAC copies the new IP and name onto the data
        /// object, then asks the owning UiTreeViewWithSearch to refresh the node. Calls for other
        /// MACs are ignored, so each item can safely receive every change.
        /// </summary>
        void Singleton_DeviceNameChanged(string arg1, string arg2,string arg3)
        {
            // Node is checked for null here, as in the other handlers.
            if (this.Node != null && this.Node.TreeNodeType == Entity.ClassID.Device && this.Node.Data != null)
            {
                Entity.BaseDeviceObject bdo = this.Node.Data as Entity.BaseDeviceObject;
                if (bdo != null && bdo.MAC == arg1)
                {
                    bdo.IP = arg2;
                    bdo.Name = arg3;
                   LanraBex.Tree.UiTreeViewWithSearch treeView=this.Node.TreeListView as LanraBex.Tree.UiTreeViewWithSearch;
                    if (treeView != null)
                    {
                        treeView.UpdateTreeNode(this.Node,bdo);
                    }
                }
            }
        }
        void UiTreeWithSearchItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching first means the initial status check runs only on the first load, not each
            // time the item is loaded again into the visual tree.
            this.Loaded -= new RoutedEventHandler(UiTreeWithSearchItem_Loaded);
            if (this.Node != null && this.Node.TreeNodeType == Entity.ClassID.Device && this.Node.Data != null)
            {
                // ServerNode.Tag supplies the ServerInfo the manager needs to look the device up;
                // without it the online flag is left as it was.
                if (this.Node.ServerNode != null && this.Node.ServerNode.Tag != null)
                {
                    Entity.BaseDeviceObject device = this.Node.Data as Entity.BaseDeviceObject;
                    if (device != null)
                    {
                        bool isOnline = C2000NetConnectionManager.Singleton.GetDeviceConnectionStatus(this.Node.ServerNode.Tag as ServerInfo, device.ModelId, device.MAC, true);
                        if (isOnline)
                        {
                            this.Node.IsOnline = true;
                        }
                        else
                        {
                            this.Node.IsOnline = false;
                        }
                    }
                }
            }
        }
        void Singleton_NetConnectionStatusChanged(object sender, NetConnectionStatusArgs e)
        {
            if (this.Node != null && this.Node.TreeNodeType == Entity.ClassID.Device && this.Node.Data != null && this.Node.ServerNode != null && this.Node.ServerNode.Tag!=null)
            {
                Entity.BaseDeviceObject device = this.Node.Data as Entity.BaseDeviceObject;
                if (device != null && device.MAC == e.MAC)
                {
                    // The status carried by the event is not read; the manager is queried again
                    // using this node's server, model id and MAC.
                    bool isOnline = C2000NetConnectionManager.Singleton.GetDeviceConnectionStatus(this.Node.ServerNode.Tag as ServerInfo, device.ModelId, device.MAC, true);
                    if (isOnline)
                    {
                        // The node and device updates are queued onto the item's dispatcher, so
                        // they run on its UI thread after this handler returns. An IP already set
                        // on the device is kept, and the event's IP only fills an empty one.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.Node.IsOnline = true;
                          
                            if (String.IsNullOrEmpty(device.IP))
                            {
                                device.IP = e.IP;
                            }
                            
                        }));
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.Node.IsOnline = false;
                         
                            if (String.IsNullOrEmpty(device.IP))
                            {
                                device.IP = e.IP;
                            }
                         
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a menu for every node except channels. The tab window chosen (index 1 when help
        /// is shown, otherwise 0) only supplies the assembly from which DeviceMenuHandler is
        /// created by its full type name.
        /// </summary>
        void UiTreeWithSearchItem_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.Node.Data != null)
            {
                Entity.BaseNameObject obj = this.Node.Data as Entity.BaseNameObject;
                if (obj != null)
                {
                    if (obj.ObjectClassID != Entity.ClassID.Channel)
                    {
                        Windows.ITabWindow tabWindow = null;
                        if (Windows.Dialog.SystemSettingDialog.s_IsShowHelp)
                        {
                            tabWindow = Windows.FrameworkWindowHolder.FrameworkWindow.GetTabWindow(1);
                        }
                        else
                        {
                            tabWindow = Windows.FrameworkWindowHolder.FrameworkWindow.GetTabWindow(0);
                        }
                        if (tabWindow != null)
                        {
                            System.Reflection.Assembly asem = System.Reflection.Assembly.GetAssembly(tabWindow.GetType());
                            Windows.BaseMenuHandler handler = asem.CreateInstance("LanraBex.DeviceManager.DeviceMenuHandler") as Windows.BaseMenuHandler;
                            System.Windows.Controls.ContextMenu menu = handler.CreateMenu(this.Node);
                            if (menu != null)
                            {
                                // Mouse-point placement with this item as target opens the menu
                                // where the right-click happened.
                                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                                menu.PlacementTarget = this;
                                menu.IsOpen = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removing freshly built delegates works because delegate equality compares target and
        /// method, so each line detaches the handler the constructor added.
        /// </summary>
        public void RemoveEvents()
        {
            this.PreviewMouseRightButtonUp -= new MouseButtonEventHandler(UiTreeWithSearchItem_PreviewMouseRightButtonUp);

            C2000NetConnectionManager.Singleton.NetConnectionStatusChanged -= new EventHandler<NetConnectionStatusArgs>(Singleton_NetConnectionStatusChanged);
            DeviceSettingManager.Singleton.DeviceNameChanged -= new Action<string, string, string>(Singleton_DeviceNameChanged);
        }
    }
}
