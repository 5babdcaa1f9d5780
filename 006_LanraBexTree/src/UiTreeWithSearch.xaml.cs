/*
 * Builds and maintains a device tree in a searchable tree control. The tree has a fixed root node,
 * one child node for each server being logged into, and, under each server, the groups and devices
 * read from an XML file that the server sends back. Server events drive it: StartLogin adds a
 * server node and starts a login, Logined deletes the local data.xml and requests a new one, and
 * the reply handler saves the file, rebuilds that server's subtree and registers for
 * forwarding-status notifications. Device connection changes add or remove nodes under the single
 * node held in m_ConnectedNoCreateNode, which is overwritten each time a server's subtree is
 * built. Icon size and sort mode are stored in Config\TreeStatusConfig.xml; they are loaded in the
 * constructor and saved whenever either one changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using WelneTro.TreeView.Tree;
using WelneTro.Utility.MultiLanguage;
using static WelneTro.Utility.MultiLanguage.Services;
using LanraBex.DeviceAPI;
using LanraBex.Entity;
using LanraBex.Helper;
using LanraBex.Message;
using LanraBex.Windows;
using LanraBex.Windows.Common;

namespace LanraBex.Tree
{
    /// <summary>
    /// UiTreeWithSearch.xaml 的交互逻辑
    /// </summary>
    public partial class UiTreeWithSearch : UserControl
    {
        /// <summary>
        /// 树图标大小依赖属性
        /// </summary>
        public static readonly DependencyProperty IconSizeProperty = DependencyProperty.Register("IconSize", typeof(int), typeof(UiTreeWithSearch), new UIPropertyMetadata(24, (obj, args) =>
        {
            // The metadata default is 24. WPF calls this callback only when the effective value
            // really changes, so loading a saved size of 24 triggers nothing. Any other value
            // pushes the size to every node and rewrites the settings file through
            // IconSizeChanged. The as-cast skips objects of other types.
            UiTreeWithSearch treeWithSearch = obj as UiTreeWithSearch;
            if (treeWithSearch != null)
            {
                //更新树图标大小
                treeWithSearch.IconSizeChanged(treeWithSearch.IconSize);
            }
        }));
        /// <summary>
        /// 最上级的节点
        /// </summary>
        private UiTreeListNode m_RootNode = null;
        /// <summary>
        /// 最上级的节点
        /// </summary>
        public UiTreeListNode RootNode
        {
            // Assigned once in the constructor and read-only from outside; every server node is
            // added directly beneath it.
            get { return m_RootNode; }
        }

        /// <summary>
        /// 未创建节点项
        /// </summary>
        private UiTreeListNode m_ConnectedNoCreateNode = null;
        /// <summary>
        /// 未创建节点项
        /// </summary>
        public UiTreeListNode ConnectedNoCreateNode
        {
            // Holds whatever node the latest AddConnectedNoCreateNode call created, or a value set
            // from outside. While it is null, Singleton_NetConnectionStatusChanged ignores every
            // event.
            get { return m_ConnectedNoCreateNode; }
            set { m_ConnectedNoCreateNode = value; }
        }

        /// <summary>
        /// 树控件的选择索引项
        /// </summary>
        private UiTreeListItem m_SelectedViewItem = null;
        /// <summary>
        /// 树控件的选择索引项
        /// </summary>
        public UiTreeListItem SelectedViewItem
        {
            get
            {
                // ContainerFromItem maps the selected data item to its generated container and
                // returns null when no container exists yet. With no selection, the previously
                // cached or externally set value is returned unchanged.
                if (m_treeListView.SelectedItem != null)
                {
                    m_SelectedViewItem = m_treeListView.ItemContainerGenerator.ContainerFromItem(m_treeListView.SelectedItem) as UiTreeListItem;
                }
                return m_SelectedViewItem;
            }
            set
            {
                // A value set here lasts only until the getter is next read while the tree has a
                // selection, because the getter then overwrites it.
                m_SelectedViewItem = value;
            }
        }

        /// <summary>
        /// 树形列表控件
        /// </summary>
        public UiTreeViewWithSearch UiTreeView
        {
            get { return this.m_treeListView; }
        }

        /// <summary>
        /// 树控件依赖属性，用于控制图标大小
        /// </summary>
        public int IconSize
        {
            get { return (int)GetValue(IconSizeProperty); }
            set { SetValue(IconSizeProperty, value); }
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        public UiTreeWithSearch()
        {
            InitializeComponent();
            // Runs before the root node is created, so UiTreeListNode.s_IconSize already holds the
            // saved size when CreateTreeNode builds the first node.
            LoadTreeStatus();
            //初始化根节点项
            BaseNameObject nodeInfo = new BaseNameObject();
            // Server nodes also use key "0", so the code tells nodes apart by TreeNodeType and Tag
            // rather than by key.
            nodeInfo.Key = "0";
            nodeInfo.Name = MultiLanguageHelper.GetMultiLanguage("UiTreeWithSearch.C2000DeviceManager", this);
            nodeInfo.ObjectClassID = ClassID.RootNode;
            m_RootNode = this.m_treeListView.CreateTreeNode(nodeInfo);
            this.m_treeListView.Nodes.Add(m_RootNode);
            //注册服务器连接通知事件
            ServerCommunicationManager.Singleton.StartLogin += Singleton_StartLogin;
            ServerCommunicationManager.Singleton.Logined += Singleton_Logined;
            ServerCommunicationManager.Singleton.LostConnected += Singleton_LostConnected;
            C2000NetConnectionManager.Singleton.NetConnectionStatusChanged += Singleton_NetConnectionStatusChanged;
        }

        /// <summary>
        /// 服务器相应的设备连接变化通知
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Singleton_NetConnectionStatusChanged(object sender, NetConnectionStatusArgs e)
        {
            // Events that arrive before any server's tree has been built are dropped, because
            // there is no node yet to hold unassigned devices.
            if (m_ConnectedNoCreateNode != null)
            {
                if (e.IsConnected)
                {
                    C2000NetConnectionManager.Singleton.GetDeviceConnectedCount(e.CurrentServerInfo,e.MAC);
                    // Only a device that this check reports as connected is added; false is passed
                    // as the last argument here, while EnumLoadNodes passes true. Device details
                    // come first from the event's own DeviceInfos list through
                    // GetConnectedDeviceObject.
                    if (C2000NetConnectionManager.Singleton.GetDeviceConnectionStatus(e.CurrentServerInfo,(uint)e.ModelId, e.MAC, false))
                    {
                        //设备已连接，则添加至树中
                        BaseDeviceObject deviceInfo = GetConnectedDeviceObject(e);
                        //添加至未创建节点中
                        Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            //判断节点是否已经存在
                            UiTreeListNode targetNode = null;
                            // The search starts at the root and covers every server. If a Device
                            // node with this MAC already exists anywhere, it is only marked online
                            // and no second node is created.
                            this.m_treeListView.GetTreeListNode(this.m_RootNode, ClassID.Device, e.MAC, ref targetNode);
                            if (targetNode == null)
                            {
                                if (deviceInfo != null)
                                {
                                    // A device without a usable name shows its model text instead.
                                    // For example, a blank name with Model set to the configured
                                    // model name displays that model name in the tree.
                                    if (string.IsNullOrWhiteSpace(deviceInfo.Name))
                                    {
                                        deviceInfo.Name = deviceInfo.Model;
                                    }
                                    // The new node is marked online right away, because the status
                                    // check above has just confirmed the connection.
                                    UiTreeListNode newNode = this.m_treeListView.AddTreeNode(m_ConnectedNoCreateNode, deviceInfo, false);
                                    if (newNode != null)
                                    {
                                        newNode.IsOnline = true;
                                    }
                                }
                                else
                                {
                                    // The device was not found in the event's DeviceInfos list, so
                                    // its name is fetched from the server. The callback may run on
                                    // another thread, so it adds the node through the dispatcher.
                                    string mac = e.MAC;
                                    // If the server lookup returns null, nothing is added, and the
                                    // device stays out of the tree until a later connection event.
                                    Action<BaseDeviceObject> getDeviceInfo = (BaseDeviceObject tempObj) =>
                                    {
                                        if (tempObj != null)
                                        {
                                            deviceInfo = tempObj;
                                            if (string.IsNullOrWhiteSpace(deviceInfo.Name))
                                            {
                                                deviceInfo.Name = deviceInfo.Model;
                                            }
                                            // This uses the control's own Dispatcher with
                                            // BeginInvoke, so the node is added asynchronously
                                            // after the callback returns.
                                            this.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                UiTreeListNode newNode = this.m_treeListView.AddTreeNode(m_ConnectedNoCreateNode, tempObj, false);
                                                if (newNode != null)
                                                {
                                                    newNode.IsOnline = true;
                                                }
                                            }));
                                        }
                                    };
                                    GetDeviceInfoFromServer(mac, getDeviceInfo);
                                }
                            }
                            else
                            {
                                targetNode.IsOnline = true;
                            }
                        }));
                    }
                }
                else
                {
                    // Disconnection is handled asynchronously, and only the direct children of
                    // m_ConnectedNoCreateNode are examined. A disconnected device that sits in a
                    // configured group keeps its node and is not handled here.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        //判断节点是否已经存在
                        foreach (UiTreeListNode node in this.m_ConnectedNoCreateNode.Nodes)
                        {
                            if (node.TreeNodeType == ClassID.Device&&node.Data!=null)
                            {
                                BaseDeviceObject obj = node.Data as BaseDeviceObject;
                                if (obj != null && obj.MAC == e.MAC)
                                {
                                    // The loop breaks right after Remove, so the foreach never
                                    // continues over the collection it has just changed. At most
                                    // one node is removed per event.
                                    m_ConnectedNoCreateNode.Nodes.Remove(node);
                                    if (node.Control != null)
                                    {
                                        // Cleanup runs only when the node's control is a
                                        // UiTreeWithSearchItem.
                                        UiTreeWithSearchItem item = node.Control as UiTreeWithSearchItem;
                                        if (item != null)
                                        {
                                            item.RemoveEvents();
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// 获取设备信息
        /// </summary>
        /// <param name="args">连接信息</param>
        /// <returns></returns>
        private BaseDeviceObject GetConnectedDeviceObject(NetConnectionStatusArgs args)
        {
            // Returns null unless the event's DeviceInfos list contains an entry whose strMAC
            // equals args.MAC. The first match supplies the name, which may be empty.
            BaseDeviceObject deviceInfo = null;
            // If an exception occurs, the method still returns: null if it failed before the
            // object was created, otherwise the partly filled object.
            try
            {
                string name = "";
                bool nameExist = false;
                if (args.DeviceInfos!=null)
                {
                    foreach (DEVICEINFO info in args.DeviceInfos)
                    {
                        if (info.strMAC == args.MAC)
                        {
                            name = info.strName;
                            nameExist = true;
                            break;
                        }
                    }
                }
                if (nameExist)
                {
                    deviceInfo = new BaseDeviceObject();
                    deviceInfo.Key = args.MAC;
                    deviceInfo.ObjectClassID = ClassID.Device;
                    deviceInfo.Name = name;
                    deviceInfo.MAC = args.MAC;
                    deviceInfo.IP = args.IP;
                    deviceInfo.ModelId = (uint)args.ModelId;
                    // The model name comes from the model configuration first. If that has no
                    // name, the native GetModelString fills a 256-character buffer while holding
                    // s_C2000APILock, the same lock used around the other call in
                    // GetDeviceInfoFromServer.
                    DeviceModelConfigInfo modelInfo = (DeviceModelManager.Singleton as DeviceModelManager).GetModelConfig(args.ModelId);
                    if (modelInfo != null && !string.IsNullOrEmpty(modelInfo.DeviceModelName))
                    {
                        deviceInfo.Model = modelInfo.DeviceModelName;
                    }
                    else
                    {
                        StringBuilder strBuilder = new StringBuilder(256);
                        lock (C2000API.s_C2000APILock)
                        {
                            C2000API.GetModelString(deviceInfo.ModelId, strBuilder, 256);
                        }
                        deviceInfo.Model = strBuilder.ToString();
                    }
                    // When both sources give blank text, the localized Common.UnknownModel text is
                    // used instead.
                    if (string.IsNullOrWhiteSpace(deviceInfo.Model))
                    {
                        deviceInfo.Model = Text.GetText("Common.UnknownModel");
                    }
                }
            }
            catch
            { }
            return deviceInfo;
        }

        /// <summary>
        /// 开始连接服务器，添加服务器节点项
        /// </summary>
        /// <param name="arg1">服务器信息</param>
        /// <param name="arg2">登录信息</param>
        private void Singleton_StartLogin(ServerInfo arg1, KeyValuePair<string, string> arg2)
        {
            BaseNameObject nodeInfo = new BaseNameObject();
            // The server node starts offline, and its name carries the LoginInfo suffix.
            // obj_MessageBagReceived later changes it to the plain server name once the tree file
            // reply arrives.
            nodeInfo.Key = "0";
            nodeInfo.Name = arg1.ServerName + MultiLanguageHelper.GetMultiLanguage("UiTreeWithSearch.LoginInfo", this);
            nodeInfo.ObjectClassID = ClassID.Server;
            UiTreeListNode serverNode = this.m_treeListView.CreateTreeNode(nodeInfo);
            // The node is its own ServerNode. The ServerInfo in Tag is what GetServerNode and
            // RemoveServerNode compare with ==, so later events must pass a ServerInfo that
            // compares equal to this one.
            serverNode.ServerNode = serverNode;
            serverNode.Tag = arg1;
            serverNode.IsOnline = false;
            this.m_RootNode.Nodes.Add(serverNode);
            // The root is expanded so the new server node is visible at once.
            m_RootNode.IsExpanded = true;
            //登录服务器
            LoginServerFon(arg1, arg2);
        }

        /// <summary>
        /// 登录服务器
        /// </summary>
        /// <param name="info">服务器信息</param>
        private void LoginServerFon(ServerInfo info, KeyValuePair<string, string> loginInfo)
        {
            // The callback handles three outcomes. If result is true with an error code, it shows
            // the reason and removes the server node. If result is false, it waits 2 seconds and
            // logs in again. If result is true with Sucess, it does nothing here, and the Logined
            // event continues the setup.
            ServerCommunicationManager.Singleton.LoginServer(info, loginInfo.Key, loginInfo.Value, (result, errorCode) =>
            {
                if (result && errorCode != ResponseResult.Sucess)
                {
                    // The message is the localized LoginFailReason prefix followed by the text for
                    // errorCode.
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("UiTreeWithSearch.LoginFailReason", this) + Text.GetText(errorCode), null);
                    RemoveServerNode(info);
                }
                else if (result == false)
                {
                    // Retries repeat every 2 seconds with no limit on their number. They continue
                    // only while the server still appears in GetLoginedServer.
                    Thread.Sleep(2000);
                    if (ServerCommunicationManager.Singleton.GetLoginedServer().Contains(info))
                    {
                        LoginServerFon(info, loginInfo);
                    }
                }
            });
        }

        /// <summary>
        /// 丢失与服务器的连接，清楚相应服务器节点下的所有子节点
        /// </summary>
        /// <param name="serverInfo">服务器信息</param>
        /// <param name="obj">通信对象</param>
        private void Singleton_LostConnected(ServerInfo serverInfo, LanraBexServerTcpCommunication obj)
        {
            // All of the handling runs on the control's dispatcher because it edits tree nodes. A
            // null communication object or an explicit logout removes the server node. Any other
            // loss empties the node and starts a new login.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (obj != null)
                {
                    //如果主动退出服务器，则直接删除服务器节点项名称
                    if (obj.IsLogOut)
                    {
                        //删除服务器节点项
                        this.RemoveServerNode(serverInfo);
                    }
                    else
                    {
                        UiTreeListNode serverNode = this.GetServerNode(serverInfo);
                        if (serverNode != null)
                        {
                            //删除所有子节点
                            while (serverNode.Nodes.Count > 0)
                            {
                                // Removing the first child again and again empties the collection
                                // without enumerating it while it changes.
                                serverNode.Nodes.Remove(serverNode.Nodes[0]);
                            }
                            //更新服务器节点名称
                            serverNode.NodeName = serverInfo.ServerName + MultiLanguageHelper.GetMultiLanguage("UiTreeWithSearch.LoginInfo", this);
                            //重新获取登录信息
                            LoginServerFon(serverInfo, obj.LoginInfo);
                        }
                    }
                }
                else
                {
                    //有可能已登录，删除节点项名称
                    this.RemoveServerNode(serverInfo);
                }
            }));
        }

        /// <summary>
        /// 服务器登录成功通知
        /// </summary>
        /// <param name="obj"></param>
        private void Singleton_Logined(LanraBexServerTcpCommunication obj)
        {
            // Any local data.xml in the application folder is deleted before the request. The
            // reply handler writes a new one only when the server returns data for it.
            if (obj != null)
            {
                //删除配置文件
                if (File.Exists((AppDomain.CurrentDomain.BaseDirectory + "data.xml")))
                {
                    File.Delete((AppDomain.CurrentDomain.BaseDirectory + "data.xml"));
                }
                //获取树结构
                obj.MessageBagReceived += obj_MessageBagReceived;
                // The handler is attached before the request is sent, so the reply with command
                // 327682 reaches obj_MessageBagReceived. The file name is the only payload item,
                // and 100000 is the timeout value used for every request in this class.
                LanraBexMessageBag bag = new LanraBexMessageBag(327682);
                bag.MessageData.Add("data.xml");
                obj.SendMessageBag(bag, null, 100000);
            }
        }

        /// <summary>
        /// 消息通知
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void obj_MessageBagReceived(object sender, MessageBagEventArgs e)
        {
            if (e.MessageBag != null)
            {
                // Only commands 327682 and 126977 are handled; every other command ID is ignored.
                switch (e.MessageBag.CmdID)
                {
                    case 327682:
                        // MessageData[0] must echo the requested file name. Replies for any other
                        // name are ignored completely, including the RegisterNotify call.
                        if (e.MessageBag.MessageData[0].ToString() == "data.xml")
                        {
                            // Sucess means the server sent tree data. CSDnoexist is accepted too
                            // and leads to the default layout built in the else branch. Any other
                            // error skips the tree update but still registers for notifications
                            // below.
                            if (e.MessageBag.Head.ErrorCode == ResponseResult.Sucess || e.MessageBag.Head.ErrorCode == ResponseResult.CSDnoexist)
                            {
                                UiTreeListNode serverNode = GetServerNode(e.Communication.ServerInfo);
                                if (serverNode != null)
                                {
                                    // Removes the LoginInfo suffix added in Singleton_StartLogin,
                                    // both from the displayed name and from the node's data
                                    // object.
                                    serverNode.NodeName = e.Communication.ServerInfo.ServerName;
                                    BaseNameObject nodeInfo = serverNode.Data as BaseNameObject;
                                    if (nodeInfo != null)
                                    {
                                        nodeInfo.Name = e.Communication.ServerInfo.ServerName;
                                    }
                                    // The server's forwarding status sets the initial online flag:
                                    // 0 marks it offline, and any other value marks it online.
                                    // Later 126977 notifications change the same flag.
                                    DataForwardManager.Singleton.GetDataForwardStatus(ServerCommunicationManager.Singleton.GetCommunication(e.Communication.ServerInfo), (status) =>
                                    {
                                        if (status == 0)
                                        {
                                            serverNode.IsOnline = false;
                                        }
                                        else
                                        {
                                            serverNode.IsOnline = true;
                                        }
                                    });
                                    if (e.MessageBag.Head.ErrorCode == ResponseResult.Sucess)
                                    {
                                        // The file is saved next to the executable under the
                                        // echoed name. MessageData is read as [0] the name, [1] an
                                        // int that must be positive, and [2] the file bytes. With
                                        // fewer than three items, or a value of 0 or less, no file
                                        // is written, any existing copy is deleted, and the
                                        // server's children stay as they were.
                                        string path = AppDomain.CurrentDomain.BaseDirectory + e.MessageBag.MessageData[0].ToString();
                                        //存储配置文件
                                        if (e.MessageBag.MessageData.Count > 2 && (int)e.MessageBag.MessageData[1] > 0)
                                        {
                                            using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                                            {
                                                // Closing the BinaryWriter also closes the
                                                // FileStream, so the file is complete before
                                                // LoadNodeConfig opens it.
                                                BinaryWriter writer = new BinaryWriter(fs);
                                                writer.Write((byte[])e.MessageBag.MessageData[2]);
                                                writer.Close();
                                            }
                                            LoadNodeConfig(serverNode, path);
                                        }
                                        else if (File.Exists(path))
                                        {
                                            File.Delete(path);
                                        }
                                    }
                                    else
                                    {
                                        // With no tree file on the server, the server gets the
                                        // unassigned-devices node and one default group with key
                                        // "1". That group is the only node in this class added
                                        // with true as AddTreeNode's last argument.
                                        AddConnectedNoCreateNode(serverNode);
                                        BaseNameObject notHaveGroup = new BaseNameObject();
                                        notHaveGroup.Key = "1";
                                        notHaveGroup.Name = MultiLanguageHelper.GetMultiLanguage("UiTreeWithSearch.DefaultDeviceGroup", this);
                                        notHaveGroup.ObjectClassID = ClassID.DeviceGroup;
                                        m_treeListView.AddTreeNode(serverNode, notHaveGroup, true);
                                    }
                                }
                            }
                            RegisterNotify(e.Communication);
                        }
                        break;
                    case 126977:
                        if (e.MessageBag.MessageData != null && e.MessageBag.MessageData.Count > 0)
                        {
                            //转发状态通知
                            int status = (int)e.MessageBag.MessageData[0];
                            // Status 0 clears the server's online flag and status 1 sets it; any
                            // other value leaves it unchanged. The flag is written only when it
                            // would actually change.
                            UiTreeListNode serverNode = GetServerNode(e.Communication.ServerInfo);
                            if (serverNode != null)
                            {
                                if (status == 0)
                                {
                                    if (serverNode.IsOnline)
                                    {
                                        serverNode.IsOnline = false;
                                    }
                                }
                                else if (status == 1)
                                {
                                    if (serverNode.IsOnline == false)
                                    {
                                        serverNode.IsOnline = true;
                                    }
                                }
                            }
                            //数据转发状态改变提示
                            if ((e.MessageBag.Head.StatusID & 32768) != 0)
                            {
                                // The dialog appears only when the header's StatusID has the bit
                                // with value 32768 set. For example, a StatusID of 32769 shows it,
                                // but 1 does not.
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("UiTreeWithSearch.DataForwardStatusChanged", this), null);
                            }
                        }
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// 添加未创建节点
        /// </summary>
        /// <param name="serverNode">服务器节点项</param>
        private void AddConnectedNoCreateNode(UiTreeListNode serverNode)
        {
            // Creates the unassigned-devices node, with key "-1", under the given server and
            // stores it in the shared field. This overwrites any node kept for a server handled
            // earlier, so later connection events add devices under this server's node.
            BaseNameObject nodeInfo = new BaseNameObject();
            nodeInfo.Name = MultiLanguageHelper.GetMultiLanguage("UiTreeWithSearch.ConnectedNoCreateDevice", this);
            nodeInfo.Key = "-1";
            nodeInfo.ObjectClassID = ClassID.Device_C2000_Transparent;
            m_ConnectedNoCreateNode = m_treeListView.AddTreeNode(serverNode, nodeInfo, false);
        }

        /// <summary>
        /// 加载未分组设备节点内容
        /// </summary>
        /// <param name="serverNode">服务器节点项</param>
        private void LoadUnConnectedDevide(UiTreeListNode serverNode)
        {
            // Runs only when the connection manager reports IsLoaded and an unassigned node
            // exists. Each device listed as connected to this server that has no Device node
            // anywhere in the tree is looked up on a background thread and then added.
            if (m_ConnectedNoCreateNode != null && C2000NetConnectionManager.Singleton.IsLoaded)
            {
                //获取集控交互服务连接的设备信息
                ServerInfo serverInfo = serverNode.Tag as ServerInfo;
                if (serverInfo != null)
                {
                    List<KeyValuePair<string, string>> connectedDevices = C2000NetConnectionManager.Singleton.GetAllConnectedDevices(serverInfo, false);
                    foreach (KeyValuePair<string, string> deviceMAC in connectedDevices)
                    {
                        //判断节点是否已经存在
                        UiTreeListNode targetNode = null;
                        this.m_treeListView.GetTreeListNode(m_RootNode, ClassID.Device, deviceMAC.Key, ref targetNode);
                        if (targetNode == null)
                        {
                            //添加设备项
                            string mac = deviceMAC.Key;
                            Action<BaseDeviceObject> getDeviceInfo = (BaseDeviceObject obj) =>
                            {
                                if (obj != null)
                                {
                                    //判断是否有设置设备名称信息
                                    if (obj.Name == "")
                                    {
                                        // Only an exactly empty name is replaced by the model. A
                                        // null or all-space name is kept as it is.
                                        obj.Name = obj.Model;
                                    }
                                    // The node is added through the dispatcher because this
                                    // callback runs either on the background thread started in
                                    // GetDeviceComInfoFon or inside a server reply callback.
                                    this.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        m_treeListView.AddTreeNode(m_ConnectedNoCreateNode, obj, false);
                                    }));
                                }
                            };
                            this.GetDeviceComInfoFon(mac, getDeviceInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取设备相关信息
        /// </summary>
        private void GetDeviceComInfoFon(string mac, Action<BaseDeviceObject> action)
        {
            // A background thread first asks DeviceSettingManager for details it already knows.
            // Only when that returns null does it fall back to GetDeviceInfoFromServer, whose
            // reply calls action later. action may receive null.
            Thread getInfoThread = new Thread(new ThreadStart(() =>
            {
                BaseDeviceObject deviceInfo = (DeviceSettingManager.Singleton as DeviceSettingManager).GetDeviceDetailInfo(mac);
                if (deviceInfo == null)
                {
                    string tempMac = mac;
                    Action<BaseDeviceObject> getDeviceInfo = (BaseDeviceObject tempObj) =>
                    {
                        deviceInfo = tempObj;
                        if (action != null)
                        {
                            action(deviceInfo);
                        }
                    };
                    GetDeviceInfoFromServer(tempMac, getDeviceInfo);
                }
                else
                {
                    if (action != null)
                    {
                        action(deviceInfo);
                    }
                }
            }));
            // Making it a background thread lets the process exit without waiting for a lookup
            // that is still pending.
            getInfoThread.IsBackground = true;
            getInfoThread.Start();
        }

        /// <summary>
        /// 从服务器获取设备信息
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="action"></param>
        private void GetDeviceInfoFromServer(string mac, Action<BaseDeviceObject> action)
        {
            // Builds the device object from two sources: the name from the server reply, and the
            // IP and model ID from the connection manager's record for the first logined server.
            // If the name request fails, no server is logined, or no record exists, action
            // receives null.
            this.GetC2000NameFromServer(mac, (result, c2000Name) =>
                {
                    BaseDeviceObject deviceInfo = null;
                    if (result)
                    {
                        List<ServerInfo> loginedServers = ServerCommunicationManager.Singleton.GetLoginedServer();
                        if (loginedServers.Count > 0)
                        {
                            // Only loginedServers[0] is consulted, even when several servers are
                            // logined.
                            ComConnectedInfo comInfo = C2000NetConnectionManager.Singleton.GetConnectedInfo(loginedServers[0], mac, -1);
                            if (comInfo != null)
                            {
                                deviceInfo = new BaseDeviceObject();
                                deviceInfo.Key = mac;
                                deviceInfo.ObjectClassID = ClassID.Device;
                                // c2000Name can be empty even on success; the callers then replace
                                // a blank name with the model.
                                deviceInfo.Name = c2000Name;
                                deviceInfo.MAC = mac;
                                deviceInfo.IP = comInfo.C2000IP;
                                deviceInfo.ModelId = (uint)comInfo.C2000ModelID;
                                DeviceModelConfigInfo modelInfo = (DeviceModelManager.Singleton as DeviceModelManager).GetModelConfig(comInfo.C2000ModelID);
                                if (modelInfo != null && !string.IsNullOrEmpty(modelInfo.DeviceModelName))
                                {
                                    deviceInfo.Model = modelInfo.DeviceModelName;
                                }
                                else
                                {
                                    StringBuilder strBuilder = new StringBuilder(256);
                                    lock (C2000API.s_C2000APILock)
                                    {
                                        C2000API.GetModelString(deviceInfo.ModelId, strBuilder, 256);
                                    }
                                    deviceInfo.Model = strBuilder.ToString();
                                }
                                if (string.IsNullOrWhiteSpace(deviceInfo.Model))
                                {
                                    deviceInfo.Model = Text.GetText("Common.UnknownModel");
                                }
                            }
                        }
                    }
                    if (action != null)
                    {
                        action(deviceInfo);
                    }
                });
        }

        /// <summary>
        /// 从服务器获取集控名称
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="action"></param>
        private void GetC2000NameFromServer(string mac, Action<bool, string> action)
        {
            // Uses only the first communication object. It sends two requests carrying the MAC:
            // 196610, whose reply holds the name as the Value of a KeyValuePair in MessageData[0],
            // and 196609, whose reply this class does not process. With no communications, action
            // is called at once with false and an empty name.
            if (ServerCommunicationManager.Singleton.GetServerCommunitions().Count > 0)
            {
                LanraBexServerTcpCommunication comm = ServerCommunicationManager.Singleton.GetServerCommunitions()[0];
                LanraBexMessageBag messageBag = new LanraBexMessageBag(196610);
                messageBag.MessageData.Add(mac);
                comm.SendMessageBag(messageBag, (comm1, msg1, smsg) =>
                    {
                        bool getValue = false;
                        string getName = "";
                        // A reply counts as a success only when its error code is Sucess and it
                        // has at least one data item. action is invoked once for each reply
                        // callback.
                        if (msg1.Head.ErrorCode == ResponseResult.Sucess && msg1.MessageData.Count > 0)
                        {
                            getValue = true;
                            getName = ((KeyValuePair<string, string>)msg1.MessageData[0]).Value;
                        }
                        if (action != null)
                        {
                            action(getValue, getName);
                        }
                    }, 100000);
                //请求设备信息：包括转发方式、从采集分机ID、设备名称
                LanraBexMessageBag equipMsg = new LanraBexMessageBag(196609);
                equipMsg.MessageData.Add(mac);
                comm.SendMessageBag(equipMsg, (comm1, msg1, smsg) =>
                {
                }, 100000);
            }
            else
            {
                if (action != null)
                {
                    action(false, "");
                }
            }
        }

        /// <summary>
        /// 删除服务节点项
        /// </summary>
        /// <param name="serverInfo">服务器信息</param>
        private void RemoveServerNode(ServerInfo serverInfo)
        {
            // Removes the first server node whose Tag equals serverInfo under == and then sets the
            // selection to index 0. Breaking right away ends the enumeration after Remove. If no
            // node matches, nothing changes.
            foreach (UiTreeListNode node in this.m_RootNode.Nodes)
            {
                if (node.TreeNodeType == ClassID.Server && node.Tag != null)
                {
                    ServerInfo curServerInfo = node.Tag as ServerInfo;
                    if (curServerInfo != null && serverInfo == curServerInfo)
                    {
                        this.m_RootNode.Nodes.Remove(node);
                        this.m_treeListView.SelectedIndex = 0;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 获取服务器节点
        /// </summary>
        /// <param name="serverInfo"></param>
        /// <returns></returns>
        private UiTreeListNode GetServerNode(ServerInfo serverInfo)
        {
            // Returns null when no server node's Tag matches; every caller in this class checks
            // for null before using the result.
            UiTreeListNode serverNode = null;
            foreach (UiTreeListNode node in this.m_RootNode.Nodes)
            {
                if (node.TreeNodeType == ClassID.Server && node.Tag != null)
                {
                    ServerInfo curServerInfo = node.Tag as ServerInfo;
                    if (curServerInfo != null && serverInfo == curServerInfo)
                    {
                        serverNode = node;
                        break;
                    }
                }
            }
            return serverNode;
        }

        /// <summary>
        /// 加载分组设备
        /// </summary>
        /// <param name="serverNode">服务器节点</param>
        /// <param name="path">配置文件路径</param>
        private void LoadNodeConfig(UiTreeListNode serverNode, string path)
        {
            // The rebuild order matters. The children are cleared, the unassigned node is
            // recreated, and the XML tree is added. Only then are connected devices looked up, so
            // devices already named in the file are found by GetTreeListNode and not added again.
            if (File.Exists(path))
            {
                //删除所有子节点
                while (serverNode.Nodes.Count > 0)
                {
                    serverNode.Nodes.Remove(serverNode.Nodes[0]);
                }
                this.AddConnectedNoCreateNode(serverNode);
                //加载设备
                XDocument doc = XDocument.Load(path);
                // The children of doc.Root become the server's children. If the file is missing,
                // the whole rebuild is skipped and the existing children remain.
                EnumLoadNodes(doc.Root, serverNode, serverNode.Tag as ServerInfo);
                this.LoadUnConnectedDevide(serverNode);
            }
        }

        /// <summary>
        /// 枚举添加节点项
        /// </summary>
        /// <param name="elem">当前xml元素项</param>
        /// <param name="node">parent节点项</param>
        /// <param name="serverInfo">服务器信息</param>
        private void EnumLoadNodes(XElement elem, UiTreeListNode node, ServerInfo serverInfo)
        {
            // Each element needs a ClassID attribute holding an integer. Classes for which
            // IsObjectFrom reports Device become BaseDeviceObject nodes; all other classes become
            // plain named nodes. The recursion follows the XML nesting.
            foreach (XElement element in elem.Elements())
            {
                // The try covers one element. A missing required attribute or a bad number logs
                // the error and skips that element together with all its descendants, while its
                // siblings still load.
                try
                {
                    ClassID classId = (ClassID)Convert.ToInt32(element.Attribute("ClassID").Value);
                    UiTreeListNode curNode = null;
                    if (BaseNameObject.IsObjectFrom(classId, ClassID.Device))
                    {
                        BaseDeviceObject deviceInfo = new BaseDeviceObject();
                        deviceInfo.Key = element.Attribute("Key").Value;
                        deviceInfo.MAC = element.Attribute("Key").Value;
                        // The Key attribute supplies both Key and MAC and must be present. Missing
                        // optional attributes become empty text, and a missing ModelID becomes 0.
                        deviceInfo.Name = element.Attribute("Name") == null ? "" : element.Attribute("Name").Value;
                        deviceInfo.IP = element.Attribute("IP") == null ? "" : element.Attribute("IP").Value;
                        deviceInfo.Version = element.Attribute("Version") == null ? "" : element.Attribute("Version").Value;
                        deviceInfo.ModelId = element.Attribute("ModelID") == null ? 0 : Convert.ToUInt32(element.Attribute("ModelID").Value);
                        deviceInfo.Model = element.Attribute("ModelName") == null ? "" : element.Attribute("ModelName").Value;
                        deviceInfo.ObjectClassID = classId;
                        curNode = m_treeListView.AddTreeNode(node, deviceInfo, false);
                        // The initial online state comes from the connection manager, with true as
                        // the last argument.
                        curNode.IsOnline = C2000NetConnectionManager.Singleton.GetDeviceConnectionStatus(serverInfo, deviceInfo.ModelId, deviceInfo.MAC, true);
                    }
                    else
                    {
                        BaseNameObject nodeInfo = new BaseNameObject();
                        nodeInfo.Key = element.Attribute("Key").Value;
                        // Non-device elements must have both a Key and a Name attribute.
                        nodeInfo.Name = element.Attribute("Name").Value;
                        nodeInfo.ObjectClassID = classId;
                        curNode = m_treeListView.AddTreeNode(node, nodeInfo, false);
                    }
                    if (curNode != null)
                    {
                        this.EnumLoadNodes(element, curNode, serverInfo);
                    }
                }
                catch (Exception ex)
                {
                    TestHelper.WriteLog("加载配置文件出错，原因:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 注册设备转发状态通知
        /// </summary>
        /// <param name="communication"></param>
        private void RegisterNotify(LanraBexServerTcpCommunication communication)
        {
            // Sends command 262149 with the value 1. Whatever the reply, the connection manager's
            // RegEvent is then called for this communication; a non-success code is only logged.
            LanraBexMessageBag messageBag = new LanraBexMessageBag(262149);
            messageBag.MessageData.Add(1);
            communication.SendMessageBag(messageBag, (comm, rndMsg, sndMsg) =>
                {
                    C2000NetConnectionManager.Singleton.RegEvent(communication);
                    if (rndMsg.Head.ErrorCode != ResponseResult.Sucess)
                    {
                        TestHelper.WriteLog("注册通知出错：" + Text.GetText(rndMsg.Head.ErrorCode));
                    }
                }, 100000);
        }

        /// <summary>
        /// 重新计算树图标
        /// </summary>
        /// <param name="iconSize"></param>
        private void IconSizeChanged(int iconSize)
        {
            // Walks every node under each top-level node and then rewrites the settings file with
            // the new size.
            foreach (UiTreeListNode node in m_treeListView.Nodes)
            {
                SetIconSize(node, iconSize);
            }
            SaveTreeStatus();
        }

        /// <summary>
        /// 递归调用，设置图标大小
        /// </summary>
        /// <param name="node">树节点</param>
        /// <param name="iconSize">图标大小</param>
        private void SetIconSize(UiTreeListNode node, int iconSize)
        {
            // Depth-first: the node itself first, then each child's subtree in order.
            node.IconSizeChanged(iconSize);
            foreach (UiTreeListNode childNode in node.Nodes)
            {
                SetIconSize(childNode, iconSize);
            }
        }

        /// <summary>
        /// 搜索
        /// </summary>
        private void SearchArea_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SearchArea.SelectedItem != null)
            {
                // The search result becomes the tree's selected item and its active node.
                m_treeListView.SelectedItem = SearchArea.SelectedItem;
                UiTreeListNode netNode = SearchArea.SelectedItem as UiTreeListNode;
                if (netNode != null)
                {
                    //设置激活子节点
                    m_treeListView.ActiveNode = netNode;
                    //展开父级节点，直至根节点
                    UiTreeListNode parentNode = netNode.ParentListNode;
                    // Every ancestor up to the top is expanded so the node can be shown before
                    // ScrollIntoView runs.
                    while (parentNode != null)
                    {
                        parentNode.IsExpanded = true;
                        parentNode = parentNode.ParentListNode;
                    }
                    m_treeListView.ScrollIntoView(netNode);
                }
            }
        }

        /// <summary>
        /// 搜索
        /// </summary>
        private void SearchArea_DropDownClosed(object sender, EventArgs e)
        {
            // Clearing the text and the list after the drop-down closes makes each search start
            // fresh.
            SearchArea.Text = "";
            SearchArea.ItemsSource = null;
        }

        /// <summary>
        /// 搜索内容改变
        /// </summary>
        private void SearchArea_KeyUp(object sender, KeyEventArgs e)
        {
            // Arrow keys return early so moving through the drop-down does not rebuild its list.
            // Enter toggles the drop-down. Any other key rebuilds the whole result list from the
            // current text.
            if (e.Key == Key.Left || e.Key == Key.Up || e.Key == Key.Right || e.Key == Key.Down)
            {
                return;
            }
            if (e.Key == Key.Return)
            {
                SearchArea.IsDropDownOpen = !SearchArea.IsDropDownOpen;
                return;
            }
            List<UiTreeListNode> tempNodeList = new List<UiTreeListNode>();
            foreach (UiTreeListNode root in m_treeListView.Nodes)
            {
                GetSearchNodes(root, tempNodeList);
            }
            SearchArea.ItemsSource = tempNodeList;
        }

        /// <summary>
        /// 获取搜索子节点
        /// </summary>
        /// <param name="node">搜索起始节点</param>
        /// <param name="nodeList">搜索结果列表</param>
        private void GetSearchNodes(UiTreeListNode node, List<UiTreeListNode> nodeList)
        {
            // string.Contains is ordinal and case-sensitive, and the text is trimmed first. For
            // example, "ab " matches "Lab1" but not "AB". Empty or all-space text matches every
            // node.
            if (node.NodeName.Contains(SearchArea.Text.Trim()))
            {
                nodeList.Add(node);
            }
            foreach (UiTreeListNode subNode in node.Nodes)
            {
                GetSearchNodes(subNode, nodeList);
            }
        }

        /// <summary>
        /// 树节点排序
        /// </summary>
        private void btnTreeSort_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sort flag is static, so it is shared by every UiTreeViewWithSearch. It is
                // toggled and saved before Sort runs, and any exception is discarded.
                UiTreeViewWithSearch.s_IsSort = !UiTreeViewWithSearch.s_IsSort;
                //保存状态
                SaveTreeStatus();
                m_treeListView.Sort();
            }
            catch { }
        }

        /// <summary>
        /// 保存树形状态，当前配置包括图标大小和是否排序
        /// </summary>
        private void SaveTreeStatus()
        {
            try
            {
                // The path is relative to the application folder. If the Config directory does not
                // exist, Save throws and the failure is only logged.
                string path = AppDomain.CurrentDomain.BaseDirectory + "Config\\TreeStatusConfig.xml";
                //创建XML文档
                XDocument doc = new XDocument();
                doc.Declaration = new XDeclaration("1.0", "utf-8", "yes");
                XElement root = new XElement("Config");
                doc.Add(root);
                //写入图标大小
                XElement treeIconSize = new XElement("IconSize");
                treeIconSize.Value = IconSize.ToString();
                root.Add(treeIconSize);
                //写入排序方式
                XElement isSort = new XElement("IsSort");
                isSort.Value = UiTreeViewWithSearch.s_IsSort.ToString();
                root.Add(isSort);
                //删除原始配置文件
                if (File.Exists(path))
                {
                    // Resetting the attributes first allows a read-only file to be deleted and
                    // rewritten.
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
                //保存文件
                doc.Save(path);
            }
            catch (Exception ex)
            {
                TestHelper.WriteLog("保存树状态失败，原因：" + ex.Message);
            }
        }

        /// <summary>
        /// 加载树配置文件
        /// </summary>
        private void LoadTreeStatus()
        {
            try
            {
                // If the file is missing, the default size of 24 and the current sort flag are
                // kept. Each element is optional; an unreadable value throws and stops further
                // reading, so an IconSize read before a bad IsSort still applies.
                string path = AppDomain.CurrentDomain.BaseDirectory + "Config\\TreeStatusConfig.xml";
                if (File.Exists(path))
                {
                    XElement root = XElement.Load(path);
                    if (root != null)
                    {
                        XElement iconSizeEle = root.Element("IconSize");
                        if (iconSizeEle != null)
                        {
                            // Setting IconSize fires the change callback, which rewrites this
                            // file. The IsSort value read below comes from the copy already loaded
                            // in root, so the rewrite does not affect it.
                            IconSize = Convert.ToInt32(iconSizeEle.Value);
                            //这个静态属性要设置，否则初始化节点时没有初始化父节点之前不会知道大小
                            UiTreeListNode.s_IconSize = IconSize;
                        }
                        XElement isSortEle = root.Element("IsSort");
                        if (isSortEle != null)
                        {
                            // Restores the static flag before any sort runs and shows it on the
                            // toggle button.
                            UiTreeViewWithSearch.s_IsSort = Convert.ToBoolean(isSortEle.Value);
                            btnTreeSort.IsChecked = UiTreeViewWithSearch.s_IsSort;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.WriteLog("加载树状态配置文件失败，原因：" + ex.Message);
            }
        }
    }
}
