/*
 * Drives a device-management tab: selecting a node in m_treeView fills m_dgvMain with every device
 * below a group node, or fills m_dgvMain1 with one row per serial port (ComInfo) of a selected
 * device. Port rows are built asynchronously from three sources: the server's virtual serial port
 * bindings, device detail info fetched on a worker thread, and connection status from
 * C2000NetConnectionManager. The rows are then marshalled back through the Dispatcher and dropped
 * if the tree selection has moved on. Right-click menus on both grids pass the selected objects
 * through MenuItem.Tag to click handlers. These open setting windows (single, batch, or after a
 * remote-setting dialog), start data forwarding and bind virtual ports, or open monitoring, test
 * and status views. The static registry s_MonitoringComList is shared by all instances and keeps
 * one monitoring tab per MAC and port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanraBex.Windows.Controls;
using System.Windows.Controls.Primitives;
using LanraBex.Tree;
using WelneTro.TreeView;
using WelneTro.TreeView.Tree;
using LanraBex.Entity;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows.Dialog;
using LanraBex.Message;
using LanraBex.Windows.Common;
using System.Threading;
using LanraBex.Windows;
using System.Windows.Threading;
using static LanraBex.Windows.FrameworkWindowHolder;
using LanraBex.Helper;

namespace LanraBex.DeviceManager
{
    /// <summary>
    /// DeviceManagerTabWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceManagerTabWindow : BaseTabWindow
    {
        /// <summary>
        /// Model id compared against ModelId in three places: it routes a device to
        /// BaseM208SettingWindow instead of BaseComSettingWindow, it skips port loading when such a
        /// device is selected in the tree, and it hides batch setting in the port menu.
        /// </summary>
        private const uint M208ModelId = 599;

        /// <summary>
        /// Subscribes every handler once per instance; the tree's SelectionChanged drives both
        /// grids, and LostConnected from the shared communication manager clears them. WindowTitle
        /// is looked up by language key with this window passed along.
        /// </summary>
        public DeviceManagerTabWindow()
        {
            InitializeComponent();
            m_treeView.UiTreeView.SelectionChanged += new SelectionChangedEventHandler(UiTreeView_SelectionChanged);
            // The manager is a singleton, so every open instance of this tab reacts to a lost
            // connection on any server.
            ServerCommunicationManager.Singleton.LostConnected += new Action<ServerInfo, LanraBexServerTcpCommunication>(Singleton_LostConnected);
            m_dgvMain1.PreviewMouseRightButtonUp += new MouseButtonEventHandler(m_dgvMain1_PreviewMouseRightButtonUp);
            m_dgvMain.PreviewMouseRightButtonUp += new MouseButtonEventHandler(m_dgvMain_PreviewMouseRightButtonUp);
            m_dgvMain.PreviewMouseDoubleClick += new MouseButtonEventHandler(m_dgvMain_PreviewMouseDoubleClick);
            WindowTitle = MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.Title", this);
        }

        /// <summary>
        /// Visibility of the search-device area; it starts Collapsed through the metadata below,
        /// and within this class only btnSearch_Click changes it.
        /// </summary>
        public Visibility SearchDeviceVisibility
        {
            get { return (Visibility)GetValue(SearchDeviceVisibilityProperty); }
            set { SetValue(SearchDeviceVisibilityProperty, value); }
        }

        public static readonly DependencyProperty SearchDeviceVisibilityProperty =
            DependencyProperty.Register("SearchDeviceVisibility", typeof(Visibility), typeof(DeviceManagerTabWindow), new UIPropertyMetadata(Visibility.Collapsed));


        /// <summary>
        /// Port choices as pairs of port number and display name, the same
        /// KeyValuePair&lt;int,string&gt; shape that cmbVirtualSerialPort_SelectionChanged reads
        /// from a combo's SelectedItem. It is null until a device's port list arrives.
        /// </summary>
        public List<KeyValuePair<int, string>> VirtualSerialPortList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(VirtualSerialPortListProperty); }
            set { SetValue(VirtualSerialPortListProperty, value); }
        }

        public static readonly DependencyProperty VirtualSerialPortListProperty =
            DependencyProperty.Register("VirtualSerialPortList", typeof(List<KeyValuePair<int, string>>), typeof(DeviceManagerTabWindow), new UIPropertyMetadata(null));

        /// <summary>
        /// Builds a new BitmapImage on every read from a siteoforigin pack URI, so the file is
        /// resolved relative to the application's launch location rather than from embedded
        /// resources. The setter ignores assignments, so the icon cannot be replaced.
        /// </summary>
        public override System.Windows.Media.Imaging.BitmapImage ItemImage
        {
            get { return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://siteoforigin:,,,/Image/DeviceTabItem.png")); }
            set { }
        }

        /// <summary>
        /// Both arguments are ignored, so losing any server empties both grids. The clearing is
        /// queued on the Dispatcher because WPF controls may only be touched on their UI thread and
        /// this event is not guaranteed to arrive there.
        /// </summary>
        void Singleton_LostConnected(ServerInfo arg1, LanraBexServerTcpCommunication arg2)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                m_dgvMain.ItemsSource = null;
                m_dgvMain1.ItemsSource = null;
            }));
        }

        /// <summary>
        /// Double-clicking a device row selects the matching tree node. The search starts at
        /// RootNode, matches on ObjectClassID and Key, and writes the hit into target through ref.
        /// If nothing matches, target stays null and nothing happens.
        /// </summary>
        void m_dgvMain_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DataGridRow dataGridRow = m_dgvMain.RowFromMousePos();
            if (dataGridRow != null && dataGridRow.Item != null && m_dgvMain.SelectedItems.Count > 0)
            {
                BaseDeviceObject deviceObject = dataGridRow.Item as BaseDeviceObject;
                if (deviceObject != null)
                {
                    UiTreeListNode target = null;
                    m_treeView.UiTreeView.GetTreeListNode(m_treeView.RootNode, deviceObject.ObjectClassID, deviceObject.Key, ref target);
                    if (target != null)
                    {//设置树控件节点选中
                        UiTreeListNode parent = target.ParentListNode;
                        // Ancestors are expanded all the way up to the root so the node is visible
                        // when it is activated.
                        while (parent != null)
                        {
                            parent.IsExpanded = true;
                            parent = parent.ParentListNode;
                        }
                        target.IsActive = true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the device grid's context menu. The work is queued on the Dispatcher so it runs
        /// after this preview event returns. The surrounding try/catch only covers the queuing
        /// itself, because exceptions inside the queued lambda are raised later on the dispatcher.
        /// </summary>
        void m_dgvMain_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    DataGridRow dataGridRow = m_dgvMain.RowFromMousePos();
                    // A menu appears only when the pointer is over a real row and at least one row
                    // is selected; right-clicking empty grid space shows nothing.
                    if (dataGridRow != null && dataGridRow.Item != null && m_dgvMain.SelectedItems.Count > 0)
                    {
                        List<BaseDeviceObject> selectDevices = new List<BaseDeviceObject>();
                        bool canBatchSetting = true;
                        // The first selected item's model is the reference, and batch setting
                        // stays enabled only if every selected device shares it. For models 12,
                        // 12, 30 the third differs, so canBatchSetting becomes false.
                        uint referModel = (m_dgvMain.SelectedItems[0] as BaseDeviceObject).ModelId;
                        BaseDeviceObject selectInfo;
                        foreach (object item in m_dgvMain.SelectedItems)
                        {
                            selectInfo = item as BaseDeviceObject;
                            if (selectInfo != null)
                            {
                                if (selectInfo.ModelId != referModel)
                                {
                                    canBatchSetting = false;
                                }
                                selectDevices.Add(selectInfo);
                            }
                        }

                        ContextMenu menu = new ContextMenu();

                        MenuItem settingItem = new MenuItem();
                        settingItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.Setting");
                        settingItem.Click += new RoutedEventHandler(settingMenuItem_Click);
                        // Setting needs exactly one device, carried in Tag. With zero or several
                        // devices selected, the item is shown disabled and gets no Tag.
                        if (selectDevices.Count != 1)
                        {
                            settingItem.IsEnabled = false;
                        }
                        else
                        {
                            settingItem.Tag = selectDevices[0];
                        }
                        menu.Items.Add(settingItem);

                        MenuItem batchSettingItem = new MenuItem();
                        batchSettingItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.BatchSetting");
                        // The whole selection list travels in Tag to batchSettingMenuItem_Click,
                        // even when the item ends up disabled.
                        batchSettingItem.Tag = selectDevices;
                        batchSettingItem.Click += new RoutedEventHandler(batchSettingMenuItem_Click);
                        if (!canBatchSetting)
                        {
                            batchSettingItem.IsEnabled = false;
                        }
                        menu.Items.Add(batchSettingItem);

                        // MousePoint placement opens the menu at the cursor, and PlacementTarget
                        // links it to m_dgvMain.
                        menu.Placement = PlacementMode.MousePoint;
                        menu.PlacementTarget = m_dgvMain;
                        menu.IsOpen = true;
                    }
                }));
            }
            catch { }
        }

        /// <summary>
        /// Resolves detail info for every device in Tag. When a lookup fails and remote setting is
        /// enabled, it asks for a remote connection for that device. It then opens one
        /// BaseBatchComSettingWindow for all resolved devices.
        /// </summary>
        void batchSettingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem batchItem = sender as MenuItem;
            if (batchItem != null && batchItem.Tag != null)
            {
                List<BaseDeviceObject> items = batchItem.Tag as List<BaseDeviceObject>;
                if (items != null && items.Count > 0)
                {
                    List<BaseDeviceObject> devices = new List<BaseDeviceObject>();
                    int index = 0;
                    int tempIndex = -1;
                    bool isOK = true;
                    // index advances only when a device is settled, either directly or inside the
                    // remote dialog's callback. tempIndex remembers which index has already been
                    // started, so while a dialog is pending the body is skipped and DoEvents keeps
                    // pumping until the callback moves index on. Example with three devices where
                    // only the second needs the dialog: index 0 is added and advances, index 1
                    // opens the dialog and the loop spins, the callback moves to 2, and index 2 is
                    // added.
                    while (index < items.Count)
                    {
                        if (index != tempIndex)
                        {
                            tempIndex = index;
                            BaseDeviceObject obj = items[index];
                            BaseDeviceObject device = DeviceSettingManager.Singleton.GetDeviceDetailInfo(obj.MAC);
                            // No local detail info. With remote setting off, the device is
                            // silently skipped; with it on, the user is asked for a remote
                            // address.
                            if (device == null)
                            {
                                if (SystemSettingDialog.s_IsOpenRemoteSetting)
                                {
                                    RemoteSettingDialog dialog = new RemoteSettingDialog();
                                    string headerInfo = MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.RemoteSetting", this);
                                    // The dialog header is prefixed with the device name in
                                    // brackets, such as "[Dev1]" before the localized title. The
                                    // MAC is used instead when the name is null or empty.
                                    if (!string.IsNullOrEmpty(obj.Name))
                                    {
                                        headerInfo = "[" + obj.Name + "]" + headerInfo;
                                    }
                                    else
                                    {
                                        headerInfo = "[" + obj.MAC + "]" + headerInfo;
                                    }
                                    dialog.Header = headerInfo;
                                    dialog.ShowDialog((sender1, args) =>
                                    {
                                        // After OK, the detail lookup is retried. If it now
                                        // succeeds, the device is flagged IsRemoteSetting and gets
                                        // the IP and port from the dialog. CloseRemoteSetting runs
                                        // after every OK, whether or not the retry found the
                                        // device.
                                        if (dialog.DialogResult == DialogResult.OK)
                                        {
                                            device = DeviceSettingManager.Singleton.GetDeviceDetailInfo(obj.MAC);
                                            if (device != null)
                                            {
                                                device.IsRemoteSetting = true;
                                                device.RemoteIP = dialog.GetRemoteIP();
                                                device.RemotePort = dialog.GetRemotePort();
                                                devices.Add(device);
                                            }
                                            DeviceSettingManager.Singleton.CloseRemoteSetting();
                                        }
                                        else
                                        {
                                            // Cancelling any one dialog sets isOK to false. The
                                            // remaining devices are still processed, but no batch
                                            // window and no message are shown at the end.
                                            isOK = false;
                                        }
                                        index++;
                                    });
                                }
                                else
                                {
                                    index++;
                                }
                            }
                            else
                            {
                                devices.Add(device);
                                index++;
                            }
                        }
                        // Pumps pending UI messages on each pass so the dialogs opened above can
                        // be handled while this loop holds the UI thread.
                        WelneTro.UiApplication.DoEvents();
                    }
                    // Reached only after every item has been processed. If none resolved, the
                    // UnableGetDevice message is shown instead of an empty batch window.
                    if (isOK)
                    {
                        if (devices.Count > 0)
                        {
                            BaseBatchComSettingWindow window = new BaseBatchComSettingWindow(devices);
                            window.ShowDialog(null);
                        }
                        else
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.UnableGetDevice", this));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the setting window for the single device in Tag. Detail info is re-fetched by MAC
        /// on each click, so a Tag holding only a MAC, as the port grid's menu builds, is enough.
        /// M208ModelId selects BaseM208SettingWindow; any other model gets BaseComSettingWindow.
        /// </summary>
        void settingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                BaseDeviceObject obj = menuItem.Tag as BaseDeviceObject;
                if (obj != null)
                {
                    BaseDeviceObject device = DeviceSettingManager.Singleton.GetDeviceDetailInfo(obj.MAC);
                    if (device != null)
                    {
                        if (device.ModelId == M208ModelId)
                        {
                            BaseM208SettingWindow window = new BaseM208SettingWindow(device);
                            window.ShowDialog(null);
                        }
                        else
                        {
                            BaseComSettingWindow window = new BaseComSettingWindow(device);
                            window.ShowDialog(null);
                        }
                    }
                    else
                    {
                        // Without local detail info, the remote-setting dialog is offered when
                        // enabled. After OK the lookup is retried, and CloseRemoteSetting is
                        // called before the result is checked, so it runs even when the retry
                        // fails. Cancelling the dialog does nothing further.
                        if (SystemSettingDialog.s_IsOpenRemoteSetting)
                        {
                            RemoteSettingDialog dialog = new RemoteSettingDialog();
                            dialog.ShowDialog((sender1, args) =>
                            {
                                if (dialog.DialogResult == DialogResult.OK)
                                {
                                    device = DeviceSettingManager.Singleton.GetDeviceDetailInfo(obj.MAC);
                                    DeviceSettingManager.Singleton.CloseRemoteSetting();
                                    if (device != null)
                                    {
                                        // The device is marked remote with the dialog's IP and
                                        // port before its window opens, and the same model split
                                        // as above chooses the window.
                                        device.IsRemoteSetting = true;
                                        device.RemoteIP = dialog.GetRemoteIP();
                                        device.RemotePort = dialog.GetRemotePort();
                                        if (device.ModelId == M208ModelId)
                                        {
                                            BaseM208SettingWindow window = new BaseM208SettingWindow(device);
                                            window.ShowDialog(null);
                                        }
                                        else
                                        {
                                            BaseComSettingWindow window = new BaseComSettingWindow(device);
                                            window.ShowDialog(null);
                                        }
                                    }
                                    else
                                    {
                                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.UnableGetDevice", this));
                                    }
                                }
                            });
                        }
                        else
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.UnableGetDevice", this));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the port grid's context menu from the selected ComInfo rows, queued on the
        /// Dispatcher like the device grid's menu. Setting, data test and status act on the first
        /// selected row only; forward and monitoring act on all of them.
        /// </summary>
        void m_dgvMain1_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    DataGridRow dataGridRow = m_dgvMain1.RowFromMousePos();
                    if (dataGridRow != null && dataGridRow.Item != null && m_dgvMain1.SelectedItems.Count > 0)
                    {
                        List<ComInfo> infoList = new List<ComInfo>();
                        foreach (object item in m_dgvMain1.SelectedItems)
                        {
                            ComInfo info = item as ComInfo;
                            if (info != null)
                            {
                                infoList.Add(info);
                            }
                        }
                        if (infoList.Count > 0)
                        {
                            ContextMenu menu = new ContextMenu();

                            MenuItem settingItem = new MenuItem();
                            settingItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.Setting");
                            // A stub BaseDeviceObject carrying only the first row's MAC is used,
                            // because settingMenuItem_Click and batchSettingMenuItem_Click look up
                            // full detail info by MAC.
                            BaseDeviceObject device = new BaseDeviceObject();
                            device.MAC = infoList[0].MAC;
                            settingItem.Tag = device;
                            settingItem.Click += new RoutedEventHandler(settingMenuItem_Click);
                            menu.Items.Add(settingItem);

                            MenuItem batchSettingItem = new MenuItem();
                            batchSettingItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.BatchSetting");
                            List<BaseDeviceObject> devices = new List<BaseDeviceObject>();
                            devices.Add(device);
                            batchSettingItem.Tag = devices;
                            batchSettingItem.Click += new RoutedEventHandler(batchSettingMenuItem_Click);
                            menu.Items.Add(batchSettingItem);
                            if (device.ModelId == M208ModelId)
                            {
                                batchSettingItem.Visibility = Visibility.Collapsed;
                            }
                            menu.Items.Add(new Separator());

                            MenuItem forwardItem = new MenuItem();
                            forwardItem.Header = MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.Forward", this);
                            forwardItem.Tag = infoList;
                            forwardItem.Click += new RoutedEventHandler(forwardItem_Click);
                            menu.Items.Add(forwardItem);
                            // Forward starts enabled, and its state is corrected asynchronously
                            // once the server reports forwarding status, which may be after the
                            // menu has opened. The first row's server stands for the whole
                            // selection.
                            LanraBexServerTcpCommunication communication = ServerCommunicationManager.Singleton.GetCommunication(infoList[0].CurrentServerInfo);
                            DataForwardManager.Singleton.GetDataForwardStatus(communication, (status) =>
                            {
                                // With forwarding running, forward is disabled only if the
                                // selected ports are already covered by the current bindings. Any
                                // other status leaves it enabled.
                                if (status == 1)
                                {//已经在转发
                                    VirtualSerialPortManager serialPortManager = new VirtualSerialPortManager(communication);
                                    serialPortManager.GetC2000BindingVirtualSerialPort((isMappingSameLanraBex, lanrabex, result) =>
                                    {
                                        // A shared mapping (isMappingSameLanraBex) counts as
                                        // covering everything. Otherwise every selected MAC must
                                        // appear in result, compared case-insensitively, and each
                                        // selected ComIndex must be a key in that MAC's map.
                                        // Example: selecting ports 1 and 2 of a MAC whose map
                                        // holds only {1: 5} clears isSameMACandIndex, so forward
                                        // stays enabled.
                                        bool isSameMACandIndex = true;
                                        if (!isMappingSameLanraBex)
                                        {
                                            if (infoList.Any(info => !result.Keys.Any(mac => mac.ToLower() == info.MAC.ToLower())))
                                            {
                                                isSameMACandIndex = false;
                                            }
                                            foreach (string mac in result.Keys)
                                            {
                                                foreach (ComInfo info in infoList)
                                                {
                                                    if (info.MAC.ToLower() == mac.ToLower())
                                                    {
                                                        if (!result[mac].ContainsKey(info.ComIndex))
                                                        {
                                                            isSameMACandIndex = false;
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        if (isSameMACandIndex)
                                        {//如果当前虚拟串口连接包含了所有
                                            forwardItem.IsEnabled = false;
                                        }
                                    });
                                }
                                else
                                {//没有启动
                                    forwardItem.IsEnabled = true;
                                }
                            });

                            // Monitoring gets all selected rows; monitoringItem_Click opens a tab
                            // only for rows not already registered.
                            MenuItem monitoringItem = new MenuItem();
                            monitoringItem.Header = MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.Monitoring", this);
                            monitoringItem.Tag = infoList;
                            monitoringItem.Click += new RoutedEventHandler(monitoringItem_Click);
                            menu.Items.Add(monitoringItem);

                            MenuItem dataTestItem = new MenuItem();
                            dataTestItem.Header = MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.ComDataTest", this);
                            // Data test and the status item below both use only the first selected
                            // row.
                            dataTestItem.Tag = infoList[0];
                            dataTestItem.Click += new RoutedEventHandler(dataTestItem_Click);
                            menu.Items.Add(dataTestItem);

                            MenuItem virtualComStatusItem = new MenuItem();
                            virtualComStatusItem.Header = MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.LanraBexStatus", this);
                            virtualComStatusItem.Tag = infoList[0];
                            virtualComStatusItem.Click += new RoutedEventHandler(virtualComStatusItem_Click);
                            menu.Items.Add(virtualComStatusItem);

                            menu.Placement = PlacementMode.MousePoint;
                            menu.PlacementTarget = m_dgvMain1;
                            menu.IsOpen = true;
                        }
                    }
                }));
            }
            catch { }
        }

        /// <summary>
        /// Binds every selected port to its row's current VirtualCom on the first row's server.
        /// Forwarding is started first when the server reports it stopped. Nothing happens if no
        /// communication exists for that server.
        /// </summary>
        void forwardItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                List<ComInfo> comInfoList = menuItem.Tag as List<ComInfo>;
                if (comInfoList != null && comInfoList.Count > 0)
                {
                    LanraBexServerTcpCommunication communication = ServerCommunicationManager.Singleton.GetCommunication(comInfoList[0].CurrentServerInfo);
                    if (communication != null)
                    {
                        DataForwardManager.Singleton.GetDataForwardStatus(communication, (int isForward) =>
                        {
                            // Each entry is (virtual port, (MAC, port index)); a row with
                            // VirtualCom 4, MAC X and ComIndex 2 becomes (4, (X, 2)).
                            List<KeyValuePair<int, KeyValuePair<string, int>>> setList = new List<KeyValuePair<int, KeyValuePair<string, int>>>();
                            foreach (ComInfo info in comInfoList)
                            {
                                setList.Add(new KeyValuePair<int, KeyValuePair<string, int>>(info.VirtualCom, new KeyValuePair<string, int>(info.MAC, info.ComIndex)));
                            }

                            VirtualSerialPortManager serialPortManager = new VirtualSerialPortManager(communication);
                            // Only status 0 calls StartOrStopDataForward with 1 before binding.
                            // Binding waits for that call to succeed; a failure shows its error
                            // text and skips binding. Any non-zero status binds directly.
                            if (isForward == 0)
                            {//没有启动转发
                                DataForwardManager.Singleton.StartOrStopDataForward(communication, 1, (forwardErrorCode) =>
                                {
                                    if (forwardErrorCode == ResponseResult.Sucessful)
                                    {
                                        serialPortManager.SetC2000BindingVirtualSerialPort(setList, (result, errorCode, statusId) =>
                                        {
                                            if (errorCode == ResponseResult.Sucessful)
                                            {
                                                // Bit 0x8000 of statusId picks the SuccessReset text
                                                // over the plain success text. For example, statusId
                                                // 0x8001 masks to 0x8000, which is non-zero.
                                                if ((statusId & 0x8000) != 0)
                                                {//需要重启M208才生效
                                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.StartForwardSuccessReset", this));
                                                }
                                                else
                                                {//成功
                                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.StartForwardSuccess", this));
                                                }
                                            }
                                            else
                                            {//失败
                                                // The localized failure prefix is followed by the
                                                // text Services.GetText returns for the error code.
                                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.StartForwardFailReason", this) + WelneTro.Utility.MultiLanguage.Services.GetText(errorCode));
                                            }
                                        });
                                    }
                                    else
                                    {
                                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.StartForwardFailReason", this) + WelneTro.Utility.MultiLanguage.Services.GetText(forwardErrorCode));
                                    }
                                });
                            }
                            else
                            {//直接重连
                                // Same result handling as the start-first branch above, without
                                // touching forwarding state.
                                serialPortManager.SetC2000BindingVirtualSerialPort(setList, (result, errorCode, statusId) =>
                                {
                                    if (errorCode == ResponseResult.Sucessful)
                                    {
                                        if ((statusId & 0x8000) != 0)
                                        {//需要重启M208才生效
                                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.StartForwardSuccessReset", this));
                                        }
                                        else
                                        {//成功
                                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.StartForwardSuccess", this));
                                        }
                                    }
                                    else
                                    {//失败
                                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.StartForwardFailReason", this) + WelneTro.Utility.MultiLanguage.Services.GetText(errorCode));
                                    }
                                });
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Shows VirtualComStatusDialog for the row's virtual port. A VirtualCom of 0 or less
        /// counts as unbound and shows the NoBindingLanraBex message. A missing communication for
        /// the row's server does nothing.
        /// </summary>
        void virtualComStatusItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                ComInfo info = menuItem.Tag as ComInfo;
                if (info != null)
                {
                    if (info.VirtualCom > 0)
                    {
                        LanraBexServerTcpCommunication communication = ServerCommunicationManager.Singleton.GetCommunication(info.CurrentServerInfo);
                        if (communication != null)
                        {
                            VirtualComStatusDialog dialog = new VirtualComStatusDialog(communication, info.VirtualCom);
                            dialog.ShowDialog(null);
                        }
                    }
                    else
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.NoBindingLanraBex", this));
                    }
                }
            }
        }


        /// <summary>
        /// Opens a SerialPortTestTabWindow for the row's virtual port name through the framework
        /// window. Rows without a bound port name get the PlsBindingLanraBex prompt instead.
        /// </summary>
        void dataTestItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                ComInfo info = menuItem.Tag as ComInfo;
                if (info != null)
                {
                    if (info.VirtualComName != "")
                    {
                        FrameworkWindow.AddTabWindow(new SerialPortTestTabWindow(info.VirtualComName), Visibility.Visible);
                    }
                    else
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.PlsBindingLanraBex", this));
                    }
                }
            }
        }

        /// <summary>
        /// Registry shared by all instances that maps a MAC to the port indexes for which
        /// monitoringItem_Click has opened a MonitoringTabWindow. Keys are the MAC strings as
        /// given, so lookups are case-sensitive. In this class, access is guarded by locking the
        /// dictionary itself.
        /// </summary>
        public static Dictionary<string,List<int>> s_MonitoringComList = new Dictionary<string,List<int>>();
        void monitoringItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                List<ComInfo> infoList = menuItem.Tag as List<ComInfo>;
                if (infoList != null && infoList.Count > 0)
                {
                    // Rows whose server has no communication are skipped without opening a tab or
                    // touching the registry.
                    foreach (ComInfo info in infoList)
                    {
                        LanraBexServerTcpCommunication communication = ServerCommunicationManager.Singleton.GetCommunication(info.CurrentServerInfo);
                        if (communication != null)
                        {
                            bool gotLock = false;
                            try
                            {
                                // The check, the tab creation and the registration happen under
                                // one lock, so two callers cannot both open a tab for the same MAC
                                // and port. Example: with {A: [1]} registered, selecting ports 1
                                // and 2 of A skips port 1 and opens only port 2, leaving [1, 2].
                                Monitor.Enter(s_MonitoringComList, ref gotLock);
                                if (s_MonitoringComList.ContainsKey(info.MAC))
                                {
                                    if (s_MonitoringComList[info.MAC].Contains(info.ComIndex))
                                    {
                                        // continue still passes through finally, so the lock is
                                        // released before the next row.
                                        continue;
                                    }
                                }
                                else
                                {
                                    s_MonitoringComList.Add(info.MAC, new List<int>());
                                }
                                FrameworkWindow.AddTabWindow(new MonitoringTabWindow(info, communication), Visibility.Visible);
                                s_MonitoringComList[info.MAC].Add(info.ComIndex);
                            }
                            finally
                            {
                                if (gotLock) Monitor.Exit(s_MonitoringComList);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Switches between the two grids by node type. A device node shows m_dgvMain1 and loads
        /// its port rows asynchronously. Any other node shows m_dgvMain with all devices beneath
        /// it, gathered synchronously.
        /// </summary>
        void UiTreeView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UiTreeViewWithSearch treeView = sender as UiTreeViewWithSearch;
            if (treeView != null)
            {
                UiTreeListNode selectNode = treeView.SelectedItem as UiTreeListNode;
                if (selectNode != null)
                {
                    if (selectNode.TreeNodeType.IsObjectFrom(ClassID.device))
                    {
                        // Both ItemsSource values are cleared first so rows from the previous
                        // selection are not shown while new data loads.
                        m_dgvMain1.Visibility = Visibility.Visible;
                        m_dgvMain1.ItemsSource = null;
                        m_dgvMain.Visibility = Visibility.Collapsed;
                        m_dgvMain.ItemsSource = null;
                        BaseDeviceObject device = selectNode.Data as BaseDeviceObject;
                        if (device != null)
                        {
                            // Devices with M208ModelId get no port rows: the method returns with
                            // the port grid visible and empty.
                            if (device.ModelId == M208ModelId)
                            {
                                return;
                            }
                            // The node's main communicator is shared by the port lookup, the
                            // binding manager and each ComInfo's server info.
                            LanraBexServerTcpCommunication communication = LanraBexTreeNodeHelper.GetMainCommunicator<LanraBexServerTcpCommunication>(selectNode);
                            VirtualSerialPortManager serialPortManager = new VirtualSerialPortManager(communication);

                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // GetDeviceComInfo calls back on the worker thread started in
                                // GetDeviceComInfoFon, so the result is marshalled back to the
                                // Dispatcher before any control is touched.
                                GetDeviceComInfo(device.MAC, device, communication, serialPortManager, (currentMac, result) =>
                                {
                                    Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        // Stale-result guard: the tree selection is read again,
                                        // and rows are applied only if the selected device still
                                        // has the MAC this lookup started for. Selecting device A
                                        // and then quickly device B drops A's late result.
                                        UiTreeListNode tempNode = treeView.SelectedItem as UiTreeListNode;
                                        if (tempNode != null && tempNode.Data != null)
                                        {
                                            BaseDeviceObject tempDevice = tempNode.Data as BaseDeviceObject;
                                            if (tempDevice != null && tempDevice.MAC == currentMac)
                                            {
                                                serialPortManager.GetAllVirtualSerialPort((portList) =>
                                                {
                                                    // The property is replaced with a new list, which is
                                                    // then filled. Each reported port n becomes (n,
                                                    // "COMn"), so 5 gives (5, "COM5").
                                                    VirtualSerialPortList = new List<KeyValuePair<int, string>>();
                                                    KeyValuePair<int, string> info;
                                                    foreach (int port in portList)
                                                    {
                                                        info = new KeyValuePair<int, string>(port, "C" + "OM" + port);
                                                        VirtualSerialPortList.Add(info);
                                                    }
                                                });
                                                if (result != null)
                                                {
                                                    m_dgvMain1.ItemsSource = result;
                                                }
                                                // The node is marked online when every row is
                                                // connected; it is never set offline here. An empty
                                                // row list leaves isAllOnline true, so the node is
                                                // marked online in that case as well.
                                                bool isAllOnline = true;
                                                foreach (ComInfo item in result)
                                                {
                                                    if (!item.IsConnected)
                                                    {
                                                        isAllOnline = false;
                                                        break;
                                                    }
                                                }
                                                if (isAllOnline)
                                                {
                                                    if (!tempNode.IsOnline)
                                                    {
                                                        tempNode.IsOnline = true;
                                                    }
                                                }
                                            }
                                        }
                                    }));
                                });
                            }));
                        }
                    }
                    else
                    {
                        // A fresh m_DisplayDeviceList is created before the walk, so it only holds
                        // devices under the newly selected node.
                        m_dgvMain.Visibility = Visibility.Visible;
                        m_dgvMain.ItemsSource = null;
                        m_dgvMain1.Visibility = Visibility.Collapsed;
                        m_dgvMain1.ItemsSource = null;
                        List<BaseDeviceObject> deviceList = new List<BaseDeviceObject>();
                        m_DisplayDeviceList = new Dictionary<BaseDeviceObject, LanraBexServerTcpCommunication>();
                        GetChildDevice(selectNode, ref deviceList);
                        m_dgvMain.ItemsSource = deviceList;
                    }
                }
            }
        }

        /// <summary>
        /// Maps each device listed in m_dgvMain to the main communicator of its tree node; it is
        /// rebuilt on each non-device selection.
        /// </summary>
        private Dictionary<BaseDeviceObject, LanraBexServerTcpCommunication> m_DisplayDeviceList = new Dictionary<BaseDeviceObject, LanraBexServerTcpCommunication>();
        /// <summary>
        /// Depth-first walk over every descendant of parentNode that adds device-type nodes in tree
        /// order. Recursion also continues below device nodes, so devices nested under devices are
        /// included. An object reached twice is listed twice but mapped once, since ContainsKey
        /// keeps the first entry.
        /// </summary>
        private void GetChildDevice(UiTreeListNode parentNode, ref List<BaseDeviceObject> deviceList)
        {
            BaseDeviceObject obj;
            foreach (UiTreeListNode node in parentNode.Nodes)
            {
                if (node.Data != null && node.TreeNodeType.IsObjectFrom(ClassID.device))
                {
                    obj = node.Data as BaseDeviceObject;
                    if (obj != null)
                    {
                        deviceList.Add(obj);
                        if (!m_DisplayDeviceList.ContainsKey(obj))
                        {
                            m_DisplayDeviceList.Add(obj, LanraBexTreeNodeHelper.GetMainCommunicator<LanraBexServerTcpCommunication>(node));
                        }
                    }
                }
                GetChildDevice(node, ref deviceList);
            }
        }

        /// <summary>
        /// 获取设备串口信息
        /// </summary>
        private void GetDeviceComInfo(string mac, BaseDeviceObject device, LanraBexServerTcpCommunication communication, VirtualSerialPortManager serialPortManager, Action<string, List<ComInfo>> action)
        {
            // First fetches the server's virtual port bindings, then device detail info on a
            // worker thread, and builds one ComInfo per entry of the device's ComList. The
            // callback receives mac as it was passed in, which the caller compares to discard
            // stale results. A shared mapping also makes the virtual port column read-only.
            serialPortManager.GetC2000BindingVirtualSerialPort((isMappingSameLanraBex,lanrabex,result) =>
            {
                virtualSerialPortColumn.IsReadOnly = isMappingSameLanraBex;

                // device.MAC and device.IP are passed here rather than the mac parameter, and the
                // continuation runs on the thread started by GetDeviceComInfoFon.
                GetDeviceComInfoFon(device.MAC, device.IP, (obj) =>
                {
                    // When live detail info is unavailable, DeviceSettingManager.GetDeviceComInfo
                    // supplies the port data, and the name, IP and version are copied from the
                    // tree's device object.
                    if (obj == null)
                    {
                        obj = DeviceSettingManager.Singleton.GetDeviceComInfo(device.MAC, device.ModelId);
                        obj.Name = device.Name;
                        obj.IP = device.IP;
                        obj.Version = device.Version;
                    }
                    List<ComInfo> infoList = new List<ComInfo>();
                    if (obj != null && obj.ComList != null && obj.ComList.Length > 0)
                    {
                        // Per-port bindings for this MAC, looked up by exact key. It stays null
                        // when the server returned no map, or none for this MAC.
                        Dictionary<int, int> comIndex2LanraBex = null;
                        if (result != null)
                        {
                            result.TryGetValue(device.MAC, out comIndex2LanraBex);
                        }
                        DeviceModelConfigInfo modelConfigInfo = DeviceModelManager.Singleton.GetModelConfig((int)obj.ModelId);
                        for (int i = 0; i < obj.ComList.Length; i++)
                        {
                            if (obj.ComList.Length > i)
                            {
                                ComInfo info = new ComInfo();
                                info.CurrentServerInfo = communication.ServerInfo;
                                // ComIndex is 1-based by list position: a ComList of three entries
                                // yields rows 1, 2 and 3. They are labelled from the Common.Com1
                                // to Common.Com3 language keys unless the model config's
                                // ComTextList has text for that index.
                                info.ComIndex = i + 1;
                                info.MAC = obj.MAC;
                                info.IP = obj.IP;
                                info.Model = obj.Model;
                                info.C2000Com = MultiLanguageHelper.GetMultiLanguage("Common.Com" + Convert.ToString(i + 1));
                                if (modelConfigInfo != null && modelConfigInfo.ComTextList != null && modelConfigInfo.ComTextList.Count > 0 && modelConfigInfo.ComTextList.ContainsKey(i + 1))
                                {
                                    info.C2000Com = modelConfigInfo.ComTextList[i + 1];
                                }
                                if (obj.SocketList != null && obj.SocketList.Length > 0)
                                {
                                    // The local port comes from the first SocketList entry whose
                                    // ComIndex equals the ComList entry's own ComIndex, which need
                                    // not be i + 1. Port stays 0 if nothing matches.
                                    foreach (SocketParameters socluetInfo in obj.SocketList)
                                    {
                                        if (socluetInfo.ComIndex == obj.ComList[i].ComIndex)
                                        {
                                            info.Port = socluetInfo.LocalPort;
                                            break;
                                        }
                                    }
                                }
                                // A shared mapping wins: every row gets the same lanrabex port, so
                                // 6 gives VirtualCom 6 and the name COM6. Otherwise only ports
                                // found in this MAC's map get a virtual port.
                                if (isMappingSameLanraBex)
                                {
                                    info.VirtualCom = lanrabex;
                                    info.VirtualComName = "COM" + lanrabex;
                                }
                                else if (comIndex2LanraBex != null && comIndex2LanraBex.Count > 0 && comIndex2LanraBex.ContainsKey(info.ComIndex))
                                {
                                    info.VirtualCom = comIndex2LanraBex[info.ComIndex];
                                    info.VirtualComName = "COM" + comIndex2LanraBex[info.ComIndex];
                                }
                                info.Name = obj.Name;

                                int connectedId = 0;
                                // Connection status and id come from the connection manager, keyed
                                // by server, MAC and 1-based port index. A port with no local
                                // socket falls back to the connection's C2000Port when a
                                // connection is known.
                                info.IsConnected = C2000NetConnectionManager.Singleton.GetComConnectionStatus(communication.ServerInfo, info.MAC, info.ComIndex, out connectedId);
                                if (info.Port == 0)
                                {
                                    ComConnectedInfo connectedInfo = C2000NetConnectionManager.Singleton.GetConnectedInfo(communication.ServerInfo, info.MAC, info.ComIndex);
                                    if (connectedInfo != null)
                                    {
                                        info.Port = connectedInfo.C2000Port;
                                    }
                                }
                                info.ConnectedId = connectedId;
                                infoList.Add(info);
                            }
                        }
                    }
                    // The list is delivered even when empty, for example when no ComList was
                    // obtained.
                    if (action != null)
                    {
                        action(mac, infoList);
                    }
                });
            });
        }

        /// <summary>
        /// Runs the blocking detail lookup on a new background thread so the UI thread keeps
        /// responding; IsBackground lets the application exit without waiting for it. The action is
        /// invoked on that worker thread, not the UI thread, including when the result is null.
        /// </summary>
        private void GetDeviceComInfoFon(string mac, string ip, Action<BaseDeviceObject> action)
        {
            new Thread(() =>
                {
                    BaseDeviceObject device = DeviceSettingManager.Singleton.GetDeviceDetailInfo(mac);
                    if (action != null)
                    {
                        action(device);
                    }
                }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Toggles the search area. On collapse, the first row of deviceGrid is reset to Auto so it
        /// sizes to its content again.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (SearchDeviceVisibility == Visibility.Collapsed)
            {
                SearchDeviceVisibility = Visibility.Visible;
            }
            else
            {
                SearchDeviceVisibility = Visibility.Collapsed;
                deviceGrid.RowDefinitions[0].Height = GridLength.Auto;
            }
        }

        /// <summary>
        /// Rebinds one port to the virtual port chosen in its row's combo, whose Tag holds the
        /// row's ComInfo. A tree selection is required because the communication is taken from the
        /// selected node.
        /// </summary>
        private void cmbVirtualSerialPort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == null || m_treeView == null || m_treeView.SelectedViewItem == null || m_treeView.SelectedViewItem.Node == null)
            {
                return;
            }
            try
            {
                ComboBox comboBox = sender as ComboBox;
                if (comboBox != null && comboBox.Tag != null && comboBox.SelectedItem != null)
                {
                    ComInfo info = comboBox.Tag as ComInfo;
                    if (info != null)
                    {
                        KeyValuePair<int, string> selectedInfo = (KeyValuePair<int, string>)comboBox.SelectedItem;
                        // Selections with a key of 0 or less, or equal to the current VirtualCom,
                        // are ignored, so re-selecting the current value sends nothing. The row's
                        // VirtualCom and name are updated before the server replies.
                        if(selectedInfo.Key>0&&selectedInfo.Key!=info.VirtualCom)
                        {
                            info.VirtualComName = selectedInfo.Value;
                            info.VirtualCom = selectedInfo.Key;
                            LanraBexServerTcpCommunication communication = LanraBexTreeNodeHelper.GetMainCommunicator<LanraBexServerTcpCommunication>(m_treeView.SelectedViewItem.Node);
                            if (communication != null)
                            {
                                VirtualSerialPortManager serialPortManager = new VirtualSerialPortManager(communication);
                                List<KeyValuePair<int, KeyValuePair<string, int>>> setList = new List<KeyValuePair<int, KeyValuePair<string, int>>>();
                                setList.Add(new KeyValuePair<int, KeyValuePair<string, int>>(selectedInfo.Key, new KeyValuePair<string, int>(info.MAC, info.ComIndex)));
                                serialPortManager.SetC2000BindingVirtualSerialPort(setList, (result, errorCode, statusId) =>
                                {
                                    // The pending grid edit is committed when the reply arrives,
                                    // whatever its outcome.
                                    m_dgvMain1.CommitEdit();
                                    if (errorCode == ResponseResult.Sucessful)
                                    {//成功
                                        if (result != null && result.Count > 0)
                                        {
                                            // A successful reply is accepted only if its first
                                            // entry echoes the request: choosing COM7 for port 2
                                            // of MAC X expects (7, (X, 2)). A match shows a
                                            // message only when bit 0x8000 of statusId is set, and
                                            // a mismatch shows SettingFailForDataError. An empty
                                            // result shows nothing.
                                            if (result[0].Key == selectedInfo.Key && result[0].Value.Key == info.MAC && result[0].Value.Value == info.ComIndex)
                                            {
                                                if ((statusId & 0x8000) != 0)
                                                {//需要重启M208才生效
                                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.SettingSuccessReset", this));
                                                }
                                            }
                                            else
                                            {
                                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.SettingFailForDataError", this));
                                            }
                                        }
                                    }
                                    else
                                    {//失败
                                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("DeviceManagerTabWindow.SettingFail", this) + WelneTro.Utility.MultiLanguage.Services.GetText(errorCode));
                                    }
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ep)
            {
                // Exceptions anywhere in this handler are written to the log through TestHelper
                // and are not shown to the user.
                TestHelper.WriteLog("设置绑定虚拟串口出错，原因：" + ep.ToString());
            }
        }

        /// <summary>
        /// Collapsing the search control lets its grid row shrink to Auto and disables the gsSearch
        /// splitter so it cannot be dragged.
        /// </summary>
        private void m_SearchDeviceCtrl_Collapsed(object sender, RoutedEventArgs e)
        {
            grSearch.Height = new GridLength(0, GridUnitType.Auto);
            gsSearch.IsEnabled = false;
        }

        /// <summary>
        /// Expanding re-enables the splitter but leaves the row height as it is.
        /// </summary>
        private void m_SearchDeviceCtrl_Expanded(object sender, RoutedEventArgs e)
        {
            gsSearch.IsEnabled = true;
        }
    }
}
