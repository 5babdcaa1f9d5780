/*
 * Builds the right-click context menus for server, device-group and device nodes of the tree, and
 * handles the clicks on their items. CreateMenu picks a builder from the ObjectClassID of the
 * node's data entity. Each builder stores the tree node in every item's Tag; the forwarding items
 * instead store the node's own Tag, which their handlers read as a ServerInfo. The click handlers
 * read that Tag back from the sender. They then open dialogs or windows, or call singleton
 * managers whose callbacks report success or failure in a message box. Each call builds a new
 * menu, and the menus share no state beyond those singletons.
 */
using System;
using System.Collections.Generic;
using WelneTro.TreeView.Tree;
using LanraBex.Entity;
using LanraBex.Windows;
using System.Windows.Controls;
using LanraBex.Windows.Common;
using LanraBex.Message;
using WelneTro.Utility.MultiLanguage;
using System.Windows;
using LanraBex.Windows.Dialog;
using LanraBex.Windows.Controls;
using LanraBex.Tree;

namespace LanraBex.DeviceManager
{
    /// <summary>
    /// 设备节点菜单创建处理
    /// </summary>
    public class DeviceMenuHandler:BaseMenuHandler
    {
      

        /// <summary>
        /// Returns null when obj is not a UiTreeListNode, when its Data is not a BaseNameObject, or
        /// when the class ID is not Server, DeviceGroup or Device, so other node kinds get no menu.
        /// For example, a node whose entity has ClassID.Device is routed to CreateDeviceMenu.
        /// </summary>
        public override System.Windows.Controls.ContextMenu CreateMenu(object obj)
        {
            ContextMenu menu = null;
            // The "as" cast yields null for a wrong type instead of throwing, so this null check
            // guards every later use of node.
            UiTreeListNode node = obj as UiTreeListNode;
            if (node != null)
            {
                BaseNameObject entity = node.Data as BaseNameObject;
                if (entity != null)
                {
                    if (entity.ObjectClassID == ClassID.Server)
                    {
                        menu = CreateServerMenu(node);
                    }
                    else if (entity.ObjectClassID == ClassID.DeviceGroup)
                    {
                        menu = CreateDeviceGroupMenu(node);
                    }
                    else if (entity.ObjectClassID == ClassID.Device)
                    {
                        menu = CreateDeviceMenu(node);
                    }
                }
            }
            return menu;
        }
        /// <summary>
        /// 创建服务器菜单
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private System.Windows.Controls.ContextMenu CreateServerMenu(UiTreeListNode node)
        {
            // The server menu holds, in display order: add device group, a separator, start
            // forwarding, stop forwarding, synchronous setting and batch same-name mapping. The
            // group, sync and mapping items carry the node itself in Tag.
            ContextMenu menu = new ContextMenu();

            MenuItem addDeviceGroupItem = new MenuItem();
            addDeviceGroupItem.Tag = node;
            addDeviceGroupItem.Click += new RoutedEventHandler(addDeviceGroup_Click);
            addDeviceGroupItem.Header = MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.AddDeviceGroup", this);//添加设备组

            MenuItem startForwardItem = new MenuItem();
            // The forwarding handlers cast Tag to ServerInfo and look up the communicator from it,
            // so these two items need node.Tag rather than the node.
            startForwardItem.Tag = node.Tag;
            startForwardItem.Click += new RoutedEventHandler(startForwardItem_Click);
            startForwardItem.Header = MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.StartForward", this);// "开启转发";

            MenuItem stopForwardItem = new MenuItem();
            stopForwardItem.Tag = node.Tag;
            stopForwardItem.Click += new RoutedEventHandler(stopForwardItem_Click);
            stopForwardItem.Header = MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.StopForward",this);// "关闭转发";

            MenuItem MappingSameItem = new MenuItem();
            MappingSameItem.Click += new RoutedEventHandler(mappingLanraBexItem_Click);
            MappingSameItem.Tag = node;
            MappingSameItem.Header = MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.MappingSameLanraBex", this);//"批量映射同名端口";
            // Asks for the current forwarding state and, in the callback, enables only the item
            // that switches to the opposite state. A status of IsDataForward enables Stop and
            // disables Start. Any other value enables Start and disables Stop. If the callback
            // comes after the menu opens, both items keep the MenuItem default of enabled until
            // then.
            DataForwardManager.Singleton.GetDataForwardStatus(ServerCommunicationManager.Singleton.GetCommunication(node.Tag as ServerInfo), delegate(int status)
            {
                if (status == (int)ServerTransferStatus.IsDataForward)
                {
                    stopForwardItem.IsEnabled = true;
                    startForwardItem.IsEnabled = false;
                }
                else
                {
                    stopForwardItem.IsEnabled = false;
                    startForwardItem.IsEnabled = true;
                }
            }
            );
            MenuItem syncItem = new MenuItem();
            syncItem.Tag = node;
            syncItem.Click += new RoutedEventHandler(virtualComSynchronousItem_Click);
            syncItem.Header = MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.SettingLanraBexSynchronous", this);//"设置虚拟串口同步";
            // Items appear in the menu in the order they are added here.
            menu.Items.Add(addDeviceGroupItem);
            menu.Items.Add(new Separator());
            menu.Items.Add(startForwardItem);
            menu.Items.Add(stopForwardItem);
            menu.Items.Add(syncItem);
            menu.Items.Add(MappingSameItem);
            return menu;
        }

        /// <summary>
        /// Resolves the main communicator for the server node through the tree helper and opens the
        /// batch mapping dialog with it. When no communicator is found, the click does nothing. The
        /// success box is shown only when the dialog closes with OK; cancelling shows nothing.
        /// </summary>
        void mappingLanraBexItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null && item.Tag != null)
            {
                UiTreeListNode node = item.Tag as UiTreeListNode;
                // Null when the node has no main communicator of the requested type, which the
                // next check turns into a silent no-op.
                LanraBexServerTcpCommunication communicator = LanraBex.Tree.LanraBexTreeNodeHelper.GetMainCommunicator<LanraBexServerTcpCommunication>(node);
                if (communicator != null)
                {
                    BatchMappingSettingDialog dialog = new BatchMappingSettingDialog(communicator);
                    // The callback captures dialog so it can read the DialogResult after the
                    // window state changes.
                    dialog.ShowDialog(
                        delegate(object obj, UiWindowStateChangedEventArgs args)
                        {
                            if (dialog.DialogResult == DialogResult.OK)
                            {
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.SettingSuccess", this));
                            }
                        }
                    );
                }
            }
        }

        /// <summary>
        /// Uses the same lookup as the mapping handler: node from Tag, then main communicator, then
        /// the synchronous-setting dialog. It does not inspect the dialog result.
        /// </summary>
        private void virtualComSynchronousItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                UiTreeListNode node = menuItem.Tag as UiTreeListNode;
                if (node != null)
                {
                    LanraBexServerTcpCommunication communicator =  LanraBex.Tree.LanraBexTreeNodeHelper.GetMainCommunicator<LanraBexServerTcpCommunication>(node);
                    if (communicator != null)
                    {
                        SetIsOpenSynchronousDialog isOpenSynchronousDialog = new SetIsOpenSynchronousDialog(communicator);
                        isOpenSynchronousDialog.ShowDialog();
                    }
                }
            }
        }
        /// <summary>
        /// Here Tag holds a ServerInfo (copied from node.Tag when the menu was built), not a tree
        /// node. Stopping calls the same manager method as starting, with NotDataForward as the
        /// requested state.
        /// </summary>
        private void stopForwardItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null && item.Tag != null)
            {
                ServerInfo info = item.Tag as ServerInfo;
                if (info != null)
                {
                    LanraBexServerTcpCommunication communicator = ServerCommunicationManager.Singleton.GetCommunication(info);
                    if (communicator != null)
                    {
                        // On success shows the stop-success text. Otherwise shows the failure text
                        // with the text for the ResponseResult from Services.GetText appended
                        // directly after it.
                        DataForwardManager.Singleton.StartOrStopDataForward(communicator, (int)ServerTransferStatus.NotDataForward, delegate(ResponseResult result)
                            {
                                if (result == ResponseResult.Success)
                                {
                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.StopForwardSuccess", this));
                                }
                                else
                                {
                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.StopForwardFail", this) + Services.GetText(result));
                                }
                            }
                        );
                    }
                }

            }
        }

        /// <summary>
        /// Mirrors the stop handler: the same ServerInfo lookup, with IsDataForward passed as the
        /// requested state.
        /// </summary>
        private void startForwardItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            if (item != null && item.Tag != null)
            {

                ServerInfo info = item.Tag as ServerInfo;
                if (info != null)
                {
                    LanraBexServerTcpCommunication communicator = ServerCommunicationManager.Singleton.GetCommunication(info);
                    if (communicator != null)
                    {
                        // Any ResponseResult other than Success shows the fail-reason text
                        // followed by the text for that code.
                        DataForwardManager.Singleton.StartOrStopDataForward(communicator, (int)ServerTransferStatus.IsDataForward, delegate(ResponseResult errorCode)
                            {
                                if (errorCode == ResponseResult.Success)
                                {
                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.StartForwardSuccess", this));
                                }
                                else
                                {
                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.StartForwardFailReason", this) + Services.GetText(errorCode));
                                }
                            }
                        );
                    }
                }
            }
        }

        /// <summary>
        /// 创建设备组菜单
        /// </summary>
        /// <param name="node"></param>
        private System.Windows.Controls.ContextMenu CreateDeviceGroupMenu(UiTreeListNode node)
        {
            // The device-group menu holds Setting, an Add submenu containing DeviceGroup and
            // Device, and Delete. These headers use the Common keys without the handler as
            // context.
            ContextMenu menu = new ContextMenu();
            MenuItem settingItem = new MenuItem();
            settingItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.Setting");
            settingItem.Tag = node;
            settingItem.Click += new RoutedEventHandler(deviceGroupSetting_Click);

            MenuItem addItem = new MenuItem();
            // This item has no Tag or Click handler; it only acts as the parent of the two
            // sub-items added below.
            addItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.Add");

            MenuItem addDeviceGroup = new MenuItem();
            // Uses the same handler as the server menu's add-group item; here the group node
            // becomes the node the new group is created under.
            addDeviceGroup.Click += new RoutedEventHandler(addDeviceGroup_Click);
            addDeviceGroup.Header = MultiLanguageHelper.GetMultiLanguage("Common.DeviceGroup");
            addDeviceGroup.Tag = node;

            MenuItem addDeviceItem = new MenuItem();
            addDeviceItem.Click += new RoutedEventHandler(addDevice_Click);
            addDeviceItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.Device");
            addDeviceItem.Tag = node;

            MenuItem deleteItem = new MenuItem();
            deleteItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.Delete");
            deleteItem.Tag = node;
            deleteItem.Click += new RoutedEventHandler(deleteDeviceGroup_Click);


            // Adding to addItem.Items, not to menu.Items, places these two entries in a submenu
            // under Add.
            addItem.Items.Add(addDeviceGroup);
            addItem.Items.Add(addDeviceItem);

            menu.Items.Add(settingItem);
            menu.Items.Add(addItem);
            menu.Items.Add(deleteItem);

            return menu;
        }



        /// <summary>
        /// 创建设备右键菜单
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private System.Windows.Controls.ContextMenu CreateDeviceMenu(UiTreeListNode node)
        {
            // Builds the device menu item by item, then hides or disables some items by model.
            // Collapsed items stay in the menu's collection but take no space; disabled items stay
            // visible but cannot be clicked.
            ContextMenu menu = new ContextMenu();

            MenuItem settingItem = new MenuItem();
            settingItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.Setting");
            settingItem.Tag = node;
            settingItem.Click += new RoutedEventHandler(deviceSetting_Click);
            menu.Items.Add(settingItem);

            MenuItem BatchSettingItem = new MenuItem();
            BatchSettingItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.BatchSetting");
            BatchSettingItem.Tag = node;
            BatchSettingItem.Click += new RoutedEventHandler(deviceBatchSetting_Click);
            menu.Items.Add(BatchSettingItem);
            // Batch setting is collapsed for devices whose ModelId equals C2000_M208. Every other
            // model, and any node whose data is not a BaseDeviceObject, keeps it visible.
            if (node != null && node.Data != null)
            {
                BaseDeviceObject data = node.Data as BaseDeviceObject;
                if (data != null && data.ModelId == (uint)DeviceModelName.C2000_M208)
                {
                    BatchSettingItem.Visibility = Visibility.Collapsed;
                }
            }

            MenuItem defaultSettingItem = new MenuItem();
            defaultSettingItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.DefaultSetting");
            defaultSettingItem.Tag = node;
            defaultSettingItem.Click += new RoutedEventHandler(defaultSetting_Click);
            menu.Items.Add(defaultSettingItem);

            // The WEB login item starts collapsed and is shown only when a model config exists for
            // the device and its WebPassword flag is set. Models with no config keep it hidden.
            MenuItem webpasswordItem = new MenuItem();
            webpasswordItem.Header = MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.SettingWEBLogin", this);
            webpasswordItem.Tag = node;
            webpasswordItem.Click += new RoutedEventHandler(webPasswordSetting_Click);
            menu.Items.Add(webpasswordItem);
            webpasswordItem.Visibility = Visibility.Collapsed;
            BaseDeviceObject webDevice;
            DeviceModelConfigInfo webConfig = null;
            if (node != null && node.Data != null)
            {
                webDevice = node.Data as BaseDeviceObject;
                if (webDevice != null)
                {
                    // ModelId is a uint and is cast to int for the config lookup.
                    webConfig = DeviceModelManager.Singleton.GetModelConfig((int)webDevice.ModelId);
                    if (webConfig != null && webConfig.WebPassword)
                    {
                        webpasswordItem.Visibility = Visibility.Visible;
                    }
                }

            }

            // The set-password and clear-password items are added only when the node has data.
            // Without data they are absent from the menu rather than hidden.
            if (node != null && node.Data != null)
            {                
                MenuItem settingPasswordItem = new MenuItem();
                settingPasswordItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.SettingPassword");
                settingPasswordItem.Tag = node;
                settingPasswordItem.Click += new RoutedEventHandler(passwordSetting_Click);
                menu.Items.Add(settingPasswordItem);

                MenuItem clearPasswordItem = new MenuItem();
                clearPasswordItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.ClearPassword");
                clearPasswordItem.Tag = node;
                clearPasswordItem.Click += new RoutedEventHandler(clearPasswrodItem_Click);
                menu.Items.Add(clearPasswordItem);
            }
            // Delete is offered only when the device sits under a parent other than the AllDevices
            // node. A device listed directly under AllDevices, or a node with no parent, gets no
            // delete item.
            if (node.ParentListNode != null && node.ParentListNode.TreeNodeType != ClassID.AllDevices)
            {
                MenuItem deleteItem = new MenuItem();
                deleteItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.Delete");
                deleteItem.Tag = node;
                deleteItem.Click += new RoutedEventHandler(deleteDevice_Click);
                menu.Items.Add(deleteItem);
            }

            // The status item is shown enabled by default. The checks below disable it for models
            // whose SettingType is ComAndPort_NoStatus and collapse it for C2000_M208.
            MenuItem statusItem = new MenuItem();
            statusItem.Header = MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.ViewStatus", this);
            statusItem.Tag = node;
            statusItem.Click += new RoutedEventHandler(statusItem_Click);
            menu.Items.Add(statusItem);

            
            if (node != null && node.Data != null)
            {
                BaseDeviceObject device = node.Data as BaseDeviceObject;
                if (device != null)
                {
                    DeviceModelConfigInfo modelInfo = DeviceModelManager.Singleton.GetModelConfig((int)device.ModelId);
                    if (modelInfo != null)
                    {
                        int setting = modelInfo.SettingType;
                        // Compares the config's int SettingType with the enum value cast to int.
                        if ((int)DeviceSettingType.ComAndPort_NoStatus == setting)
                        {
                            statusItem.IsEnabled = false;
                        }
                    }
                    if (device.ModelId == (uint)DeviceModelName.C2000_M208)
                    {
                        statusItem.Visibility = Visibility.Collapsed;
                    }
                }

            }

            return menu;
        }

        /// <summary>
        /// Opens the clear-password dialog for the device's MAC. Any null in the chain of sender,
        /// Tag, node, Data or device ends the click silently.
        /// </summary>
        private void clearPasswrodItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                UiTreeListNode node = menuItem.Tag as UiTreeListNode;
                if (node != null && node.Data != null)
                {
                    BaseDeviceObject device = node.Data as BaseDeviceObject;
                    if (device != null)
                    {
                        ClearPasswrodDialog dialog = new ClearPasswrodDialog(device.MAC);
                        dialog.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Asks DefaultSettingManager to apply the default setting to the device by MAC. The
        /// callback shows success, or the failed-reason text followed by errorMsg.
        /// </summary>
        private void defaultSetting_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                UiTreeListNode node = menuItem.Tag as UiTreeListNode;
                if (node != null && node.Data != null)
                {
                    BaseDeviceObject device = node.Data as BaseDeviceObject;
                    if (device != null)
                    {
                        LanraBex.Windows.Common.DefaultSettingManager.Single.DeviceDefaultSetting(device.MAC, delegate(bool result, string errorMsg)
                        {
                            if (result)
                            {
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.SettingSuccess", this));
                            }
                            else
                            {
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.SettingFailedReason", this) + errorMsg);
                            }
                        }
                        );
                    }
                }
            }
        }

        /// <summary>
        /// 密码设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void passwordSetting_Click(object sender, RoutedEventArgs e)
        {
            // Opens the password dialog keyed by the device's MAC address.
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                UiTreeListNode node = menuItem.Tag as UiTreeListNode;
                if (node != null && node.Data != null)
                {
                    BaseDeviceObject device = node.Data as BaseDeviceObject;
                    if (device != null)
                    {
                        SettingC2000PasswordDialog dialog = new SettingC2000PasswordDialog(device.MAC);
                        dialog.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the other password dialogs, the WEB password dialog receives the whole device
        /// object rather than its MAC.
        /// </summary>
        private void webPasswordSetting_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                UiTreeListNode node = menuItem.Tag as UiTreeListNode;
                if (node != null && node.Data != null)
                {
                    BaseDeviceObject device = node.Data as BaseDeviceObject;
                    if (device != null)
                    {
                        WebPasswordSettingDialog dialog = new WebPasswordSettingDialog(device);
                        dialog.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// 设备状态查看
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void statusItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens a status window from a freshly fetched status object rather than from
            // node.Data. The window gets one page per entry in its ComList. When no status is
            // available, a cannot-get-status message is shown instead.
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                UiTreeListNode node = menuItem.Tag as UiTreeListNode;
                if (node != null && node.Data != null)
                {
                    BaseDeviceObject device = node.Data as BaseDeviceObject;
                    if (device != null)
                    {
                        // The lookup is by MAC; a null result takes the else branch below.
                        BaseDeviceObject deviceStatus = DeviceStatusManager.Singleton.GetDeviceStatusInfo(device.MAC);
                        if (deviceStatus != null)
                        {
                            BaseStatusWindow window = new BaseStatusWindow(deviceStatus);
                            DeviceModelConfigInfo info = DeviceModelManager.Singleton.GetModelConfig((int)deviceStatus.ModelId);
                            // Whether the COM code field is shown depends on the model ID and the
                            // Version of the status object, and applies to every page alike.
                            bool isSettingComCode = DeviceModelManager.Singleton.IsSettingComCode((int)deviceStatus.ModelId,deviceStatus.Version);
                            foreach (LanraBex.Entity.ComParameters param in deviceStatus.ComList)
                            {
                                // ComIndex is zero-based while labels are one-based. For example,
                                // ComIndex 0 reads key "Common.Com1", and a model config whose
                                // ComTextList has key 1 replaces that label with its own name.
                                string comName = MultiLanguageHelper.GetMultiLanguage("Common.Com" + Convert.ToString(param.ComIndex + 1));
                                if (info != null && info.ComTextList != null && info.ComTextList.Count > 0 && info.ComTextList.ContainsKey(param.ComIndex + 1))
                                {
                                    comName = info.ComTextList[param.ComIndex + 1];
                                }
                                // The localized "Status" text is appended, so each page title
                                // reads as that port's name plus Status.
                                comName = comName + MultiLanguageHelper.GetMultiLanguage("Common.Status");
                                GeneralDeviceComInfoPage page = new GeneralDeviceComInfoPage(deviceStatus, true,false) { WizardContentTitle = comName };
                                if(isSettingComCode)
                                {
                                    page.ComCodeVisibility = Visibility.Visible;
                                }
                                // Pages are added in ComList order. With an empty ComList the
                                // window opens with no pages.
                                window.AddContentControl(page);
                            }
                            window.ShowDialog();
                        }
                        else
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.CannotGetDeviceStatus", this));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 删除设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deleteDevice_Click(object sender, RoutedEventArgs e)
        {
            // Asks for confirmation before removing a device node from the tree. The actual
            // removal happens in the OK/Cancel callback, not in this method.
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                UiMessageBox.OKAndCanelEvenTreatment intreated = null;
                UiTreeListNode node = menuItem.Tag as UiTreeListNode;
                if (node != null)
                {

                    string text = MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.IsDeleteDevice", this);
                    string caption = MultiLanguageHelper.GetMultiLanguage("Common.AppTitle");
                    LanraBex.Windows.UiMessageButtons buttons = LanraBex.Windows.UiMessageButtons.OKCancel;
                    if (intreated == null)
                    {
                        intreated = new UiMessageBox.OKAndCanelEvenTreatment(
                            delegate(DialogResult result)
                            {
                                // The node is only deleted when the user confirms with OK. Any other
                                // result leaves the tree untouched.
                                if (result == DialogResult.OK)
                                {
                                    // Removal goes through the tree view only when it is a
                                    // UiTreeViewWithSearch. With any other view the node stays in
                                    // place.
                                    UiTreeViewWithSearch treeView = node.TreeListView as UiTreeViewWithSearch;
                                    if (treeView != null)
                                    {
                                        treeView.DeleteTreeNode(node);
                                        // After removal, an online device is added back under its
                                        // server's AllDevices child, so taking it out of a group
                                        // keeps it listed among all devices. The loop stops at the
                                        // first AllDevices child. If there is none, or the device
                                        // is offline, the node is simply gone.
                                        if (node.IsOnline)
                                        {
                                            foreach (UiTreeListNode item in node.ServerNode.Nodes)
                                            {
                                                if (item.TreeNodeType == ClassID.AllDevices)
                                                {
                                                    item.Nodes.Add(node);
                                                    break;
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        );
                    }

                    // Shows the OK/Cancel box. The callback built above decides whether anything
                    // is deleted.
                    UiMessageBox.ShowDialog(text, caption, buttons, intreated);
                }
            }
        }

        /// <summary>
        /// 删除设备组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deleteDeviceGroup_Click(object sender, RoutedEventArgs e)
        {
            // Uses the same confirm-then-delete pattern as device deletion. It does not re-add any
            // online devices from the removed group under AllDevices.
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                UiMessageBox.OKAndCanelEvenTreatment intreated = null;
                UiTreeListNode node = menuItem.Tag as UiTreeListNode;
                if (node != null)
                {

                    string text = MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.IsDeleteAll", this);// "确定要删除所选组及组下的所有设备吗？";
                    string caption = MultiLanguageHelper.GetMultiLanguage("Common.AppTitle");
                    LanraBex.Windows.UiMessageButtons buttons = LanraBex.Windows.UiMessageButtons.OKCancel;
                    if (intreated == null)
                    {
                        intreated = new UiMessageBox.OKAndCanelEvenTreatment(
                            delegate(DialogResult result)
                            {
                                // The node is only deleted when the user confirms with OK. Removing
                                // the group node takes every node under it along, as the
                                // confirmation text warns.
                                if (result == DialogResult.OK)
                                {
                                    UiTreeViewWithSearch treeView = node.TreeListView as UiTreeViewWithSearch;
                                    if (treeView != null)
                                    {
                                        treeView.DeleteTreeNode(node);
                                    }
                                }
                            }
                        );
                    }
                    UiMessageBox.ShowDialog(text, caption, buttons, intreated);
                }
            }
        }


        /// <summary>
        /// 添加设备组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void addDeviceGroup_Click(object sender, RoutedEventArgs e)
        {
            // Shared by the server menu and the device-group menu; the clicked node is handed to
            // the group dialog. It requires node.Data to be set. The one-argument constructor is
            // paired with the add-group header, while the settings handler below passes the group
            // entity as well.
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                UiTreeListNode node = menuItem.Tag as UiTreeListNode;
                if (node != null && node.Data != null)
                {
                    DeviceGroupManagerDialog dialog = new DeviceGroupManagerDialog(node) { Header = MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.AddDeviceGroup", this) };
                    dialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// 设备组重命名
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deviceGroupSetting_Click(object sender, RoutedEventArgs e)
        {
            // Opens the same group dialog with the node and its entity as a BaseNameObject, under
            // the setting header.
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                UiTreeListNode node = menuItem.Tag as UiTreeListNode;
                if (node != null && node.Data != null)
                {

                    DeviceGroupManagerDialog dialog = new DeviceGroupManagerDialog(node, node.Data as BaseNameObject) { Header = MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.SettingDeviceGroup", this) };
                    dialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// 添加设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void addDevice_Click(object sender, RoutedEventArgs e)
        {
            // Unlike most handlers, this only requires a tree node, not its Data, before opening
            // the add-device dialog.
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                UiTreeListNode node = menuItem.Tag as UiTreeListNode;
                if (node != null)
                {
                    AddDeviceDialog dialog = new AddDeviceDialog(node);
                    dialog.ShowDialog();
                }
            }
        }

        /// <summary>
        /// 批量设备设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deviceBatchSetting_Click(object sender, RoutedEventArgs e)
        {
            // Requires both a device and a main communicator for the node. The communicator is
            // only checked here and not passed on. The detailed device info, fetched by MAC, is
            // wrapped in a one-element list for the batch window. When it cannot be fetched, the
            // remote-setting path below is tried if the system setting flag allows it.
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                UiTreeListNode node = menuItem.Tag as UiTreeListNode;
                if (node != null && node.Data != null)
                {
                    LanraBexServerTcpCommunication communicator = LanraBex.Tree.LanraBexTreeNodeHelper.GetMainCommunicator<LanraBexServerTcpCommunication>(node);
                    BaseDeviceObject device = node.Data as BaseDeviceObject;
                    if (device != null && communicator != null)
                    {
                        // The MAC is kept in a local because device is reassigned next and may
                        // become null; the remote callback still needs the MAC.
                        string mac = device.MAC;
                        // From here on device refers to the detailed object from the setting
                        // manager, not the tree node's data.
                        device = DeviceSettingManager.Singleton.GetDeviceDetailInfo(mac);
                        if (device != null)
                        {
                            List<BaseDeviceObject> deviceList = new List<BaseDeviceObject>();
                            deviceList.Add(device);
                            BaseBatchComSettingWindow window = new BaseBatchComSettingWindow(deviceList);
                            window.ShowDialog();
                        }
                        else
                        {
                            // The static remote-setting flag on SystemSettingDialog decides
                            // whether a device without detailed info can be reached remotely. When
                            // it is off, a cannot-get-parameters message is shown.
                            if (LanraBex.Windows.Dialog.SystemSettingDialog.s_IsOpenRemoteSetting)
                            {
                                if (LanraBex.Windows.Dialog.SystemSettingDialog.s_IsOpenRemoteSetting)
                                {
                                    RemoteSettingDialog dialog = new RemoteSettingDialog();
                                    dialog.ShowDialog(
                                        delegate(object sender1, UiWindowStateChangedEventArgs args)
                                        {
                                            if (dialog.DialogResult == DialogResult.OK)
                                            {
                                                // After OK, the fetch is retried. CloseRemoteSetting
                                                // is called whether or not the retry returned a
                                                // device.
                                                device = DeviceSettingManager.Singleton.GetDeviceDetailInfo(mac);
                                                DeviceSettingManager.Singleton.CloseRemoteSetting();
                                                if (device != null)
                                                {
                                                    // The fetched object is marked remote and given the
                                                    // dialog's IP and port before it is handed to the
                                                    // batch window.
                                                    device.IsRemoteSetting = true;
                                                    device.RemoteIP = dialog.GetRemoteIP();
                                                    device.RemotePort = dialog.GetRemotePort();
                                                    List<BaseDeviceObject> deviceList = new List<BaseDeviceObject>();
                                                    deviceList.Add(device);
                                                    BaseBatchComSettingWindow window = new BaseBatchComSettingWindow(deviceList);
                                                    window.ShowDialog();
                                                }
                                                else
                                                {
                                                    // Reached when even the retry after the remote
                                                    // dialog returns no device.
                                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.CannotGetDeviceParameters", this));
                                                }
                                            }
                                        },
                                        false, false
                                    );
                                }
                                else
                                {
                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.CannotGetDeviceParameters", this));
                                }
                            }
                            else
                            {
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.CannotGetDeviceParameters", this));
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// 单个设备设置(弹出设置页面）
        /// 保险208B设备返回 BaseM208SettingWindow
        /// 其他设备返回 BaseComSettingWindow
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deviceSetting_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as batch setting, but it does not require a communicator and opens a
            // single-device window. C2000_M208 devices get BaseM208SettingWindow and every other
            // model gets BaseComSettingWindow, on both the direct and the remote path.
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                UiTreeListNode node = menuItem.Tag as UiTreeListNode;
                if (node != null && node.Data != null)
                {
                    BaseDeviceObject device = node.Data as BaseDeviceObject;
                    if (device != null)
                    {
                        // Detailed info is fetched by MAC; null sends the click to the
                        // remote-setting fallback.
                        BaseDeviceObject deviceInfo = DeviceSettingManager.Singleton.GetDeviceDetailInfo(device.MAC);
                        if (deviceInfo != null)
                        {

                            //保险208B设备
                            if (deviceInfo.ModelId == (uint)DeviceModelName.C2000_M208)
                            {
                                BaseM208SettingWindow settingWindow = new BaseM208SettingWindow(deviceInfo);
                                settingWindow.ShowDialog();
                            }
                            else
                            {
                                BaseComSettingWindow window = new BaseComSettingWindow(deviceInfo);
                                window.ShowDialog();
                            }
                        }
                        else
                        {
                            // Remote fallback runs only when the static flag is set; otherwise the
                            // cannot-get-parameters message is shown.
                            if (LanraBex.Windows.Dialog.SystemSettingDialog.s_IsOpenRemoteSetting)
                            {
                                RemoteSettingDialog dialog = new RemoteSettingDialog();
                                dialog.ShowDialog(
                                    delegate(object sender1, UiWindowStateChangedEventArgs args)
                                    {
                                        if (dialog.DialogResult == DialogResult.OK)
                                        {
                                            // Inside the callback, device still refers to the tree
                                            // node's data, so its MAC is used to fetch again and
                                            // overwrite the captured deviceInfo.
                                            deviceInfo = DeviceSettingManager.Singleton.GetDeviceDetailInfo(device.MAC);
                                            DeviceSettingManager.Singleton.CloseRemoteSetting();
                                            if (deviceInfo != null)
                                            {
                                                // The remote flag, IP and port are set before the
                                                // window is chosen, so either window type receives
                                                // the remote address.
                                                deviceInfo.IsRemoteSetting = true;
                                                deviceInfo.RemoteIP = dialog.GetRemoteIP();
                                                deviceInfo.RemotePort = dialog.GetRemotePort();

                                                //保险208B设备
                                                if (deviceInfo.ModelId == (uint)DeviceModelName.C2000_M208)
                                                {
                                                    BaseM208SettingWindow settingWindow = new BaseM208SettingWindow(deviceInfo);
                                                    settingWindow.ShowDialog();
                                                }
                                                else
                                                {
                                                    BaseComSettingWindow window = new BaseComSettingWindow(deviceInfo);
                                                    window.ShowDialog();
                                                }
                                            }
                                            else
                                            {
                                                // Shown when the fetch after the remote dialog still
                                                // returns no device.
                                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.CannotGetDeviceParameters", this));
                                            }
                                        }
                                    },
                                    false, false
                                );
                            }
                            else
                            {
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceMenuHandler.CannotGetDeviceParameters", this));
                            }
                        }
                    }
                }
            }
        }
    }
}
