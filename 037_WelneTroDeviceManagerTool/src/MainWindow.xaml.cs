/*
 * Runs the main WPF window. It finds devices by a UDP broadcast search and by a serial-port
 * address sweep, lists them in _tree and dgvSerialPortDeviceList, shows the selected device's
 * points, and opens setting, status, import, export and restore actions. The static constructor
 * sets up the native KonNaDAPI library, the logo and the version before any instance exists.
 * Selection handlers keep m_CurrentSelectedDevice current, and the button-state, setting, refresh
 * and reset code all read it. Searches, cascade scans and auto-refresh run on pool threads and
 * come back through the Dispatcher; m_SearchSerialPortIndex and m_AutoRefreshGeneration let a
 * newer action stop an older background loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SyvoRo.NetAssistant;
using MAXControls;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tool.Framework;
using WelneTro.DeviceManagerTool.Common;
using WelneTro.DeviceManagerTool.DevicePointControl;
using WelneTro.DeviceManagerTool.Dialog;
using WelneTro.DeviceManagerTool.Zigbee;
using WelneTro.DumpHelper;
using WelneTro.LoraDeviceManager;
using LanraBex.DeviceAPI;
using LanraBex.Entity;
using LanraBex.Message;
using LanraBex.Windows;
using LanraBex.Windows.Common;
using LanraBex.Windows.Dialog;
using System.IO;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading;
using System.Xml.Linq;
using System.Collections.ObjectModel;
using LanraBex.GPRSDTUService.DTUCommunication;
using WelneTro.Utility.MultiLanguage;
using static WelneTro.Utility.MultiLanguage.Services;
using System.Net;
using System.Diagnostics;
using System.Data;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Maps a model value to its display text. LoadDeviceModel replaces the whole dictionary
        /// rather than clearing it, so code that kept a reference to an earlier instance still sees
        /// the old contents. Because the field is public and static, every MainWindow instance
        /// shares it.
        /// </summary>
        public static Dictionary<uint, string> s_DeviceModelList = new Dictionary<uint, string>();
        /// <summary>
        /// The device that the right-hand panels describe. The tree and serial-list selection
        /// handlers and both search-mode radio buttons set it. Setting, password, refresh, reset,
        /// auto-refresh and the point dialogs read it, and null makes EnableSetting disable every
        /// action button. The auto-refresh pool thread also reads it, so it can change while a loop
        /// is running.
        /// </summary>
        private Device m_CurrentSelectedDevice = null;
        /// <summary>
        /// Keeps the auto-refresh loop alive while true. Unchecking the box, starting a network or
        /// serial search, and EnableSetting all clear it. The pool-thread loop tests it once per
        /// cycle, so the loop stops after the cycle already in progress.
        /// </summary>
        private bool m_IsAutoRefresh = false;
        /// <summary>
        /// Incremented each time cbAutoRefresh is handled as checked. Each loop captures the value
        /// it started with and exits once the two differ. Example: a loop starts with 3; the user
        /// selects another device, the handler runs again and makes it 4; the old loop sees 3 != 4,
        /// disposes its communication and leaves the new loop alone. volatile makes the pool thread
        /// see the latest value.
        /// </summary>
        private volatile int m_AutoRefreshGeneration = 0;
        /// <summary>
        /// Loading animation placed in spLoading. It stays null if the GIF fails to load, and then
        /// StartShowLoading and StopShowLoading do nothing and gridLoading never appears.
        /// </summary>
        private GifImage m_LoadingGifImage = null;
        private bool m_PointTableIsMax = false;
        /// <summary>
        /// Remembers the output-window check mark, because WMButton_Click_3 builds a new More menu
        /// on every click and needs this value to restore IsChecked.
        /// </summary>
        private bool m_menuIsChecked = false;
        /// <summary>
        /// Acts as a cancel token for serial searches. Every click of the serial search button
        /// increments it, and each search captures the value it started with. Workers and result
        /// callbacks compare the two and drop their work once they differ, so one click both stops
        /// the current search and turns any later results from it into stale results.
        /// </summary>
        private int m_SearchSerialPortIndex = 0;
        /// <summary>
        /// True while a serial search runs. It switches btnSearchSerialPort between Search and Stop
        /// Search, and it makes btnRefresh_Click refuse to refresh a serial device.
        /// </summary>
        private bool m_IsSearchSerialPortDevice = false;
        private bool m_IsStartTimer = true;

        /// <summary>
        /// 当前版本号
        /// </summary>
        public static string s_Version = "V1.0.0.1";

        /// <summary>
        /// 公司logo图标
        /// </summary>
        public static BitmapImage S_Logo;
        /// <summary>
        /// Logo图标的高度
        /// </summary>
        static int s_LogoHeigth = 32;
        #region 依赖属性申明
        private static void LoadVersion()
        {
            // Replaces the default s_Version with the Version element of Config/Version.xml. With
            // no file the default stays. A malformed file or a missing Version element throws
            // inside this try, is only logged, and also leaves the default in place.
            try
            {
                string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "Version.xml");
                if (File.Exists(filePath))
                {
                    // Element returns null when there is no Version child, so reading Value then
                    // throws and ends up in the catch below.
                    s_Version = XElement.Load(filePath).Element("Version").Value;
                }
            }
            catch(Exception ex)
            {
                TestHelper.OutputMsg("加载版本号出错：" + ex.ToString(), true);
            }
        }
        /// <summary>
        /// 初始化公司logo图标
        /// </summary>
        private static void InitLogo(string languageKey)
        {
            // Chooses the logo path from the language key and loads it into S_Logo. zh-CN and any
            // key other than en-US or zh-TW use logo_cn.png. en-US uses logo_us.png, falls back to
            // logo_cn.png when that file is absent, and sets the height to 26. zh-TW uses
            // logo_tw.png with no fallback, so a missing file leaves S_Logo null. filePath is
            // declared before the try so the catch can log it.
            string filePath = "";
            try
            {
                filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "logo_cn.png");
                if (languageKey == "en-US")
                {
                    filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "logo_us.png");
                    if (!File.Exists(filePath))
                    {
                        filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "logo_cn.png");
                    }
                    // Only the English branch changes the height. No code in this class sets
                    // s_LogoHeigth back to 32 once this has run.
                    s_LogoHeigth = 26;
                }
                else if (languageKey == "zh-TW")
                {
                    filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "logo_tw.png");
                }
                if (File.Exists(filePath))
                {
                    // Loaded from an absolute file URI in the application folder rather than as a
                    // packed resource, so the image file must sit next to the executable.
                    S_Logo = new BitmapImage(new Uri(filePath, UriKind.Absolute));
                }
                else
                {
                    // A null logo leaves imgLogo empty when MainWindow_Loaded copies S_Logo into
                    // it.
                    S_Logo = null;
                }
            }
            catch(Exception ex)
            {
                // Logs the path of the file that failed, then the exception text.
                TestHelper.OutputMsg("加载文件失败：" + filePath, true);
                TestHelper.OutputMsg(ex.ToString(), true);
            }
        }

        /// <summary>
        /// 串口的搜索参数
        /// </summary>
        public static readonly DependencyProperty SerialPortParamProperty =
            DependencyProperty.Register("SerialPortParam", typeof(SerialPortSearchParam),
            typeof(MainWindow), new UIPropertyMetadata(new SerialPortSearchParam()));
        /// <summary>
        /// 串口的搜索参数
        /// </summary>
        public SerialPortSearchParam SerialPortParam
        {
            get { return (SerialPortSearchParam)GetValue(SerialPortParamProperty); }
            set { SetValue(SerialPortParamProperty, value); }
        }
        #endregion

        /// <summary>
        /// Runs once, before the first MainWindow is built or any static member is used. KND_Init
        /// therefore runs before every other KonNaDAPI call in this class. The zh-CN logo and the
        /// version loaded here are ready for the instance constructor; the constructor later
        /// replaces the logo once the configured language is known.
        /// </summary>
        static MainWindow()
        {
            //初始化动态库
            LanraBex.DeviceAPI.KonNaDAPI.KND_Init();
            InitLogo("zh-CN");
            LoadVersion();
        }

        /// <summary>
        /// Order matters here. The language provider is set up before any MultiLanguageHelper
        /// lookup, InitializeComponent creates the named controls before they are used, and model
        /// tables and search parameters load before the handlers that read them are attached.
        /// </summary>
        public MainWindow()
        {
            //加载国际化文本
            MultiLanguageProvider.Instance.Initialize(new DummyContextProvider());
            var pathService = new PathService(AppDomain.CurrentDomain.BaseDirectory);
            //异常捕获
            DumpHelper.DumpHelper.GetDumpInstance().RegisterApplication(Application.Current);

            StyleManager.LoadStyle("");
            // Subscribes to a static event, so every MainWindow that is created stays referenced
            // by the event, and each one receives every message passed to OutputMsg.
            OutputMsgArrivied += new DelegateOutputMsg(Output);

            InitializeComponent();

            // Lets the window size exceed the work area by up to 10 device-independent pixels in
            // each direction.
            this.MaxWidth = SystemParameters.WorkArea.Width + 10;
            this.MaxHeight = SystemParameters.WorkArea.Height + 10;
            //设置logo图片的高度
            imgLogo.Height = s_LogoHeigth;
            //界面标题
            txtTitle.Content = MultiLanguageHelper.GetMultiLanguage("Common.Title") + " " + s_Version;

            //加载菜单框样式
            this.Resources.MergedDictionaries.Add(Application.LoadComponent(new Uri("/WelneTro.DeviceManagerTool;component/Themes/Generic.xaml", UriKind.Relative)) as ResourceDictionary);
            //加载设备型号信息
            LoadDeviceModel();
            //初始化串口的搜索参数
            InitSerialPortParam();

            // MainWindow_Loaded removes itself on its first run, so its one-time setup does not
            // repeat if Loaded is raised again.
            Loaded += new RoutedEventHandler(MainWindow_Loaded);

            _tree.SelectionChanged += new SelectionChangedEventHandler(_tree_SelectionChanged);
            dgvSerialPortDeviceList.SelectionChanged += new SelectionChangedEventHandler(dgvSerialPortDeviceList_SelectionChanged);
            //如果是网络设备搜索则显示右键菜单
            _tree.PreviewMouseRightButtonDown += new MouseButtonEventHandler(_tree_PreviewMouseRightButtonDown);

            // Handles Ctrl+C on the tree; see _tree_PreviewKeyDown.
            _tree.PreviewKeyDown += _tree_PreviewKeyDown;
            //添加键盘事件
            this.PreviewKeyDown += new KeyEventHandler(MainWindow_PreviewKeyDown);

            //启动监听端口
            ServerCommunicationManager.Single.StartListenPorts(null);
            //初始化界面语言
            InitLogo(WelneTro.Utility.MultiLanguage.Services.Language.CurrentLanguage);
            // A different manager from the unqualified ServerCommunicationManager above. This one
            // is reached through Singleton and supplies, through GetCommunication, the server
            // communication objects used by the status and server-setting menus.
            LanraBex.Message.ServerCommunicationManager.Singleton.Init();

            #region 加载菊花效果
            try
            {
                // If loading.gif is missing or unreadable, the exception is logged and
                // m_LoadingGifImage stays null, which turns the loading overlay off. The window
                // icon is loaded inside the same try, so that step is skipped too.
                m_LoadingGifImage = new GifImage(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "loading.gif"));
                m_LoadingGifImage.Width = 50;
                m_LoadingGifImage.Height = 50;
                spLoading.Children.Add(m_LoadingGifImage);
                string iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "setup.ico");
                if(File.Exists(iconPath))
                {
                    Icon = new BitmapImage(new Uri(iconPath));
                }
            }
            catch(Exception ex)
            {
                TestHelper.OutputMsg(ex.ToString(), true);
            }
            #endregion

            // Larger screens get a fixed 1100 x 880 window; smaller ones keep the size from the
            // XAML. Both limits must be exceeded: a 1920 x 1040 work area qualifies, while 1366 x
            // 728 does not.
            if(SystemParameters.WorkArea.Width > 1100 && SystemParameters.WorkArea.Height > 900)
            {
                Width = 1100;
                Height = 880;
            }
        }

        private void _tree_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+C on a network device copies text. If the TextBlock under the mouse is bound to
            // the selected device, its text is copied; otherwise the device's MAC address is
            // copied. Nodes without a NetDevice tag copy nothing.
            if (((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control) && (e.Key == Key.C))
            {
                TreeNode node = _tree.SelectedItem as TreeNode;
                if (node == null) return;
                NetDevice device = node.Tag as NetDevice;
                if (device != null)
                {
                    Point point = Mouse.GetPosition(_tree);
                    // The hit test uses the pointer position, not keyboard focus. Pressing Ctrl+C
                    // while the mouse rests over another row, or outside any text, therefore
                    // copies the MAC.
                    TextBlock txtBlock = _tree.InputHitTest(point) as TextBlock;
                    // Equal hash codes are taken to mean the same device object. A TextBlock
                    // belonging to another row has a different DataContext and falls through to
                    // the MAC branch.
                    if (txtBlock != null && txtBlock.DataContext != null
                        && txtBlock.DataContext.GetHashCode() == device.GetHashCode())
                    {
                        //备份到剪切板
                        Clipboard.SetText(txtBlock.Text);
                    }
                    else
                    {
                        Clipboard.SetText(device.MACAddress);
                    }
                }
            }
        }

        /// <summary>
        /// 如果是网络设备搜索则显示右键菜单
        /// </summary>
        private void _tree_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Deferred through the dispatcher so the right-click's own processing finishes before
            // SelectedItem is read. A fresh ContextMenu is built on each right-click, so items
            // never accumulate between clicks.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                TreeNode node = _tree.SelectedItem as TreeNode;
                if (node == null) return;
                NetDevice device = node.Tag as NetDevice;
                if (device == null) return;
                ContextMenu contextMenu = new ContextMenu();
                #region 虚拟设备
                // Virtual devices (IsLanraBex) get status, batch setting, restore, filter and
                // preset items depending on model. IO devices get status, download and restore
                // items. Every NetDevice then gets export, import and batch import after the
                // separator.
                if (device.IsLanraBex())
                {
                    // Model 789 gets neither status item. Model 4372 gets the connection status
                    // item but not the LanraBex status item.
                    if (device.ModelId != 789)
                    {
                        MenuItem viewDeviceStatusItem = new MenuItem();
                        viewDeviceStatusItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.ConnectionStatus");
                        viewDeviceStatusItem.Click += viewDeviceStatusItem_Click;
                        // Each item carries the device in Tag. The click handlers read the device
                        // back from Tag, not from the current tree selection.
                        viewDeviceStatusItem.Tag = device;
                        contextMenu.Items.Add(viewDeviceStatusItem);
                        if (device.ModelId != 4372)
                        {
                            MenuItem lanraBexStatusItem = new MenuItem();
                            lanraBexStatusItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.LanraBexStatus");
                            lanraBexStatusItem.Click += lanraBexStatusItem_Click;
                            lanraBexStatusItem.Tag = device;
                            contextMenu.Items.Add(lanraBexStatusItem);
                        }
                    }
                    MenuItem batchSettingItem = new MenuItem();
                    batchSettingItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.BatchSetting");
                    batchSettingItem.Click += batchSettingItem_Click;
                    batchSettingItem.Tag = device;
                    contextMenu.Items.Add(batchSettingItem);
                    // The range test covers 4611, 4612 and 4613 inclusive. RestoreItem_Click acts
                    // only when DeviceClass is LANRABEX or IO; for other classes the item does
                    // nothing.
                    if (device.ModelId == 4360 || device.ModelId == 4374 || device.ModelId == 4377
                        || device.ModelId == 4378 || device.ModelId == 4375 || device.ModelId == 4376
                        || device.ModelId == 4379
                        || (device.ModelId >= 4611 && device.ModelId <= 4613))
                    {
                        MenuItem restoreItem = new MenuItem();
                        restoreItem.Header = MultiLanguageHelper.GetMultiLanguage("恢复出厂设置");
                        restoreItem.Click += RestoreItem_Click;
                        restoreItem.Tag = device;
                        contextMenu.Items.Add(restoreItem);
                    }
                    if (device.ModelId == 4372)
                    {
                        MenuItem filterParamItem = new MenuItem();
                        filterParamItem.Header = MultiLanguageHelper.GetMultiLanguage("滤波参数配置");
                        filterParamItem.Click += FilterParamItem_Click;
                        filterParamItem.Tag = device;
                        contextMenu.Items.Add(filterParamItem);
                    }
                    // PresetCommandItem_Click chooses between the two preset dialogs with its own
                    // model list. Models listed here but not there, such as 4681, 4688 or 4689,
                    // open PresetCommandDialog rather than PresetCommandDialogV2.
                    if (device.ModelId == 4098 || device.ModelId == 4099
                        || device.ModelId == 4100 || device.ModelId == 4681
                        || device.ModelId == 4688 || device.ModelId == 4689
                        || device.ModelId == 4377 || device.ModelId == 4611
                        || device.ModelId == 4612 || device.ModelId == 4378
                        || device.ModelId == 553 || device.ModelId == 554
                        || device.ModelId == 4375 || device.ModelId == 4376 || device.ModelId == 4379
                        || (device.ModelId >= 4354 && device.ModelId <= 4361))
                    {
                        if (device.ModelId == 4357)
                        {
                            // Model 4357 gets the item only when VersionCompare("4.1",
                            // MainVersion) returns true. Every other listed model gets it whatever
                            // its firmware version.
                            if (LanraBex.Windows.Common.DeviceSettingManager.Singleton.VersionCompare("4.1", device.MainVersion))
                            {
                                MenuItem presetCommandItem = new MenuItem();
                                presetCommandItem.Header = MultiLanguageHelper.GetMultiLanguage("预置命令配置");
                                presetCommandItem.Click += PresetCommandItem_Click;
                                presetCommandItem.Tag = device;
                                contextMenu.Items.Add(presetCommandItem);
                            }
                        }
                        else
                        {
                            MenuItem presetCommandItem = new MenuItem();
                            presetCommandItem.Header = MultiLanguageHelper.GetMultiLanguage("预置命令配置");
                            presetCommandItem.Click += PresetCommandItem_Click;
                            presetCommandItem.Tag = device;
                            contextMenu.Items.Add(presetCommandItem);
                        }
                    }
                }
                #endregion
                #region IO设备
                else if (device.DeviceClass == SyvoroClass.IO)
                {
                    // For IO devices, both status items appear when the model's settings block is
                    // 252 bytes or the model is 642. The IO branch of lanraBexStatusItem_Click
                    // reads that block as a _704DeviceInfo followed by a _252SubDeviceInfo. A
                    // model with no DeviceModelInfo gets no status items.
                    DeviceModelInfo model = DeviceModelManager.Single.GetDeviceModelInfo(device.ModelId);
                    if (model != null)
                    {
                        if (model.SetttingInfoByteCount == 252 || model.ModelId == 642)
                        {
                            MenuItem viewDeviceStatusItem = new MenuItem();
                            viewDeviceStatusItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.ConnectionStatus");
                            viewDeviceStatusItem.Click += viewDeviceStatusItem_Click;
                            viewDeviceStatusItem.Tag = device;
                            contextMenu.Items.Add(viewDeviceStatusItem);

                            MenuItem lanraBexStatusItem = new MenuItem();
                            lanraBexStatusItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.LanraBexStatus");
                            lanraBexStatusItem.Click += lanraBexStatusItem_Click;
                            lanraBexStatusItem.Tag = device;
                            contextMenu.Items.Add(lanraBexStatusItem);
                        }
                    }
                    // Models 601 and 769 get the parameter download item, and 769 also gets the
                    // SNMP download. Models 770 and 772-774 get converter type and child settings,
                    // and 5150 gets restore. These branches exclude each other.
                    if (device.ModelId == 601 || device.ModelId == 769)
                    {
                        MenuItem downloadItem = new MenuItem();
                        downloadItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.DownloadParams");
                        downloadItem.Click += downloadParamItem_Click;
                        downloadItem.Tag = device;
                        contextMenu.Items.Add(downloadItem);
                        if (device.ModelId == 769)
                        {
                            MenuItem downloadSNMPItem = new MenuItem();
                            downloadSNMPItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.DownloadSNMPConfig");
                            downloadSNMPItem.Click += downloadSNMPParamItem_Click;
                            downloadSNMPItem.Tag = device;
                            contextMenu.Items.Add(downloadSNMPItem);
                        }
                    }
                    else if (device.ModelId == 770 || (device.ModelId >= 772 && device.ModelId <= 774))
                    {
                        MenuItem downloadConverterParamItem = new MenuItem();
                        downloadConverterParamItem.Header = MultiLanguageHelper.GetMultiLanguage("设备类型配置");
                        downloadConverterParamItem.Click += DownloadConverterParamItem_Click;
                        downloadConverterParamItem.Tag = device;
                        contextMenu.Items.Add(downloadConverterParamItem);
                        MenuItem setChildParamItem = new MenuItem();
                        setChildParamItem.Header = MultiLanguageHelper.GetMultiLanguage("子设备配置");
                        setChildParamItem.Click += SetChildParamItem_Click;
                        setChildParamItem.Tag = device;
                        contextMenu.Items.Add(setChildParamItem);
                    }
                    else if(device.ModelId == 5150)
                    {
                        MenuItem restoreItem = new MenuItem();
                        restoreItem.Header = MultiLanguageHelper.GetMultiLanguage("恢复出厂设置");
                        restoreItem.Click += RestoreItem_Click;
                        restoreItem.Tag = device;
                        contextMenu.Items.Add(restoreItem);
                    }
                }
                #endregion

                // The separator appears only when model-specific items were added above. A device
                // with none shows just the three configuration items.
                if (contextMenu.Items.Count > 0)
                {
                    contextMenu.Items.Add(new Separator());
                }

                //导出配置
                var miExport = new MenuItem
                {
                    Header = "导出配置",
                    Tag = device
                };
                miExport.Click += ExportMenuItem_Click;

                //导入配置
                var miImport = new MenuItem
                {
                    Header = "导入配置",
                    Tag = device
                };
                miImport.Click += ImportMenuItem_Click;

                //批量导入配置
                var miBatchImport = new MenuItem
                {
                    Header = "批量导入配置",
                    Tag = device
                };
                miBatchImport.Click += BatchImportMenuItem_Click;

                // Export, import and batch import are offered for every NetDevice, whether virtual
                // or IO. The export and import handlers choose the file format from IsLanraBex.
                contextMenu.Items.Add(miExport);
                contextMenu.Items.Add(miImport);
                contextMenu.Items.Add(miBatchImport);
                
                // MousePoint placement with no PlacementTarget opens the menu at the cursor.
                // Setting IsOpen directly opens it without going through the tree's ContextMenu
                // property.
                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                contextMenu.IsOpen = true;
            }), null);
        }

        private void BatchImportMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Passes the tree's current model, so batch import sees every device the last search
            // listed. Owner ties the dialog to this window.
            var d = new WelneTro.DeviceManagerTool.Dialog.BatchImportDeviceDialog(_tree.Model as NetDeviceModel);
            d.Owner = this;
            d.ShowDialog(null, false, false);
        }

        private void ImportMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Applies a .kconfig file to the device on the clicked item. Virtual devices read it
            // as UTF-8 JSON for a BaseDeviceObject and send it asynchronously; all other devices
            // send the raw bytes synchronously through SetNetWorkDeviceData. Cancelling the file
            // dialog does nothing, and any exception is logged and shown.
            try
            {
                var mi = sender as MenuItem;
                if (mi == null) return;
                var device = mi.Tag as NetDevice;
                if (device == null) return;
                // The proposed file name is the device's model string plus .kconfig, the same name
                // ExportMenuItem_Click proposes.
                var dlg = new OpenFileDialog { Filter = "*.kconfig|*.kconfig", FileName = device.Mode + ".kconfig" };
                bool? res = dlg.ShowDialog();
                if (res.GetValueOrDefault())
                {
                    var bs = File.ReadAllBytes(dlg.FileName);
                    //虚拟设备设置
                    if (device.IsLanraBex())
                    {
                        // Newtonsoft returns null for an empty document, and that case is reported
                        // as failure; malformed JSON throws and ends in the catch below.
                        var deviceInfo = JsonConvert.DeserializeObject<BaseDeviceObject>(Encoding.UTF8.GetString(bs));
                        if (deviceInfo == null)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("导入配置失败!"));
                            return;
                        }
                        // The MAC stored in the file is replaced by the target device's MAC, so a
                        // file exported from one unit can be loaded into another. Colons become
                        // dots, e.g. AA:BB:CC:DD:EE:FF is sent as AA.BB.CC.DD.EE.FF, the form this
                        // class always gives the virtual-device API.
                        deviceInfo.MAC = device.MACAddress.Replace(':', '.');
                        // Whether to verify first is decided from the model id and the version
                        // stored in the file, not the version the device reports, and the password
                        // sent is 0. C2000API calls are made under s_C2000APILock, as in
                        // RestoreItem_Click.
                        if (LanraBex.Windows.Common.DeviceModelManager.Singleton.IsVerifyC2000Password(device.ModelId, deviceInfo.Version))
                        {
                            lock (C2000API.s_C2000APILock)
                            {
                                C2000API.VerifyC2000Password(deviceInfo.MAC, 0, 500);
                            }
                        }
                        // The result is passed through the dispatcher before a message box opens,
                        // whichever thread runs the callback.
                        LanraBex.Windows.Common.DeviceSettingManager.Singleton.SetDeviceDetailInfo(deviceInfo, result =>
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                if (result)
                                {
                                    UiMessageBox.ShowDialog("导入配置成功!");
                                }
                                else
                                {
                                    UiMessageBox.ShowDialog("导入配置失败!");
                                }
                            }), null)
                        );
                        // Virtual devices end here; the raw-bytes path below serves the other
                        // classes.
                        return;
                    }

                    //读取文件
                    if (DeviceSettingManager.Single.SetNetWorkDeviceData(device.ModelId, device.MACAddress, device.IPAddress, bs))
                    {
                        UiMessageBox.ShowDialog("导入配置成功!");
                        return;
                    }
                    UiMessageBox.ShowDialog("导入配置失败!");
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(ex.ToString(), true);
                UiMessageBox.ShowDialog("导入配置失败：" + ex.Message);
            }
        }

        private void ExportMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Reads the device's current settings and saves them in the format
            // ImportMenuItem_Click reads back: JSON for virtual devices, raw bytes for the rest.
            // Settings are read before the save dialog opens, so a read failure is reported
            // without asking for a file name.
            try
            {
                var mi = sender as MenuItem;
                if (mi == null) return;
                var device = mi.Tag as NetDevice;
                if (device == null) return;

                if (device.IsLanraBex())
                {
                    // Virtual devices are looked up by MAC with colons turned into dots.
                    var deviceInfo = LanraBex.Windows.Common.DeviceSettingManager.Singleton.GetDeviceDetailInfo(device.MACAddress.Replace(':', '.'));
                    if (deviceInfo == null)
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.GetDataFailed"));
                        return;
                    }
                    var content = JsonConvert.SerializeObject(deviceInfo);
                    var saveFileDialog = new SaveFileDialog { Filter = "*.kconfig|*.kconfig", FileName = device.Mode + ".kconfig" };
                    if (saveFileDialog.ShowDialog().GetValueOrDefault())
                    {
                        // FileMode.Create truncates an existing file, so a shorter export leaves
                        // no bytes from the old file.
                        using (var fs = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write))
                        {
                            var bs = Encoding.UTF8.GetBytes(content);
                            fs.Write(bs);
                        }
                        UiMessageBox.ShowDialog("导出配置成功!");
                    }
                }
                else
                {
                    var bs = DeviceSettingManager.Single.GetNetWorkDeviceSettingData(device.ModelId, device.MACAddress, device.IPAddress);
                    // Only null counts as a failed read; an empty array would still be written as
                    // an empty file.
                    if (bs == null)
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.GetDataFailed"));
                        return;
                    }
                    var saveFileDialog = new SaveFileDialog { Filter = "*.kconfig|*.kconfig", FileName = device.Mode + ".kconfig" };
                    if (saveFileDialog.ShowDialog().GetValueOrDefault())
                    {
                        using (var fs = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write))
                        {
                            fs.Write(bs);
                        }
                        UiMessageBox.ShowDialog("导出配置成功!");
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(ex.ToString(), true);
                UiMessageBox.ShowDialog("导出配置失败：" + ex.Message);
            }
        }

        private void PresetCommandItem_Click(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            if (mi == null) return;
            var device = mi.Tag as NetDevice;
            if (device == null) return;

            if (device.ModelId == 4377 || device.ModelId == 4611 || device.ModelId == 4612
                        || device.ModelId == 4378 || device.ModelId == 553 || device.ModelId == 554
                        || device.ModelId == 4375 || device.ModelId == 4376 || device.ModelId == 4379
                        || (device.ModelId >= 4098 && device.ModelId <= 4100)
                        || (device.ModelId >= 4354 && device.ModelId <= 4361))
            {
                if (device.ModelId == 4098)
                {
                    if (LanraBex.Windows.Common.DeviceSettingManager.Singleton.VersionCompare("4.3.0.0", device.MainVersion))
                    {
                        new WelneTro.DeviceManagerTool.Dialog.PresetCommandDialogV2(device).ShowDialog();
                    }
                    else
                    {
                        new WelneTro.DeviceManagerTool.Dialog.PresetCommandDialog(device).ShowDialog();
                    }
                }
                else
                {
                    new WelneTro.DeviceManagerTool.Dialog.PresetCommandDialogV2(device).ShowDialog();
                }
            }
            else
            {
                new WelneTro.DeviceManagerTool.Dialog.PresetCommandDialog(device).ShowDialog();
            }
        }

        private void FilterParamItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens the filter parameter dialog for the device in Tag; the menu offers it only for
            // model 4372.
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;
            NetDevice device = mi.Tag as NetDevice;
            if (device == null) return;
            new FilterParamSettingDialog(device).ShowDialog();
        }

        private void RestoreItem_Click(object sender, RoutedEventArgs e)
        {
            // Resets a device to fixed defaults by reading its settings, overwriting fields and
            // writing them back. LANRABEX devices go through the detail-object API and finish
            // asynchronously. IO devices go through a raw block that is rebuilt from its parsed
            // parts. Other device classes are ignored without a message.
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                if (mi.Tag != null)
                {
                    NetDevice device = mi.Tag as NetDevice;
                    if (device != null)
                    {
                        if (device.DeviceClass == SyvoroClass.LANRABEX)
                        {
                            var mac = device.MACAddress.Replace(':', '.');
                            var dataObj = LanraBex.Windows.Common.DeviceSettingManager.Singleton.GetDeviceDetailInfo(mac);
                            if (dataObj == null)
                            {
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.GetDataFailed"));
                                return;
                            }
                            // Only the first NetWorkList entry is reset. It is indexed with [0]
                            // directly, so the returned object must hold at least one network
                            // entry.
                            dataObj.Name = "";
                            dataObj.NetWorkList[0].IPAddr = "10.1.1.10";
                            dataObj.NetWorkList[0].IPNetMask = "255.0.0.0";
                            dataObj.NetWorkList[0].IPGateway = "10.1.1.1";
                            dataObj.NetWorkList[0].UseStaticIP = 1;
                            dataObj.NetWorkList[0].IPDnsServer = "8.8.8.8";
                            dataObj.NetWorkList[0].RegisterData = "";
                            dataObj.NetWorkList[0].RegisterSwitch = 0;
                            dataObj.NetWorkList[0].RegisterType = 0;
                            dataObj.NetWorkList[0].RegisterLength = 0;
                            dataObj.NetWorkList[0].KeeplivePack = "";
                            dataObj.NetWorkList[0].KeepliveSwitch = 0;
                            dataObj.NetWorkList[0].KeepPackType = 0;
                            dataObj.NetWorkList[0].KeepliveTime = 0;
                            dataObj.NetWorkList[0].KeepliveTime = 0;
                            dataObj.NetWorkList[0].SocketSwitch = 3;

                            // Connection count and serial work mode come from the model config.
                            // connCount is used only when ConnCount > 0, and workMode then takes
                            // the key of the first ComWorkModeList entry. Without a usable config
                            // both stay 1.
                            int connCount = 1;
                            int workMode = 1;
                            var configInfo = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig(device.ModelId);
                            if (configInfo != null && configInfo.ConnCount > 0)
                            {
                                connCount = configInfo.ConnCount;
                                if (configInfo.ComWorkModeList != null)
                                {
                                    if (configInfo.ComWorkModeList.Count > 0)
                                    {
                                        workMode = configInfo.ComWorkModeList[0].Key;
                                    }
                                }
                            }
                            foreach (var socketParams in dataObj.SocketList)
                            {
                                socketParams.ConnSwitch = true;
                                socketParams.WorkMode = 0;
                                // Local ports start at 7000 and advance by connCount per
                                // serial-port index. Example: connCount 2 gives ComIndex 0 port
                                // 7000 and ComIndex 1 port 7002. Every socket with the same
                                // ComIndex gets the same port.
                                socketParams.LocalPort = 7000 + socketParams.ComIndex * connCount;
                                socketParams.PeerPort = 8000;
                                socketParams.PeerName = "10.1.1.1";
                                socketParams.UseSocket = 0;
                            }
                            foreach (var comParams in dataObj.ComList)
                            {
                                // Every serial port goes back to 9600 baud, 8 data bits, parity 0,
                                // 1 stop bit, no flow control, interval timeout 20 and maximum
                                // frame 512, with registration off and the configured work mode.
                                comParams.Baudrate = 9600;
                                comParams.Databit = 8;
                                comParams.Parity = 0;
                                comParams.Stopbit = 1;
                                comParams.FlowCtrl = 0;
                                comParams.IntervalTimeout = 20;
                                comParams.MaxFrameLength = 512;
                                comParams.ComForwardingMode = 0;
                                comParams.WorkMode = workMode;
                                comParams.RegisterData = "";
                                comParams.RegisterSwitch = false;
                                comParams.RegisterLength = 0;
                                comParams.RegisterType = 0;
                            }

                            // Unlike import, this uses the VerifyPassword stored in the freshly
                            // read object, and takes the model id and version from that object
                            // too.
                            if (LanraBex.Windows.Common.DeviceModelManager.Singleton.IsVerifyC2000Password((int)dataObj.ModelId, dataObj.Version))
                            {
                                lock (C2000API.s_C2000APILock)
                                {
                                    C2000API.VerifyC2000Password(dataObj.MAC, (int)dataObj.VerifyPassword, 500);
                                }
                            }
                            // Sent asynchronously; the outcome message is shown on the UI thread.
                            LanraBex.Windows.Common.DeviceSettingManager.Singleton.SetDeviceDetailInfo(dataObj, result =>
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    if (result)
                                    {
                                        UiMessageBox.ShowDialog("恢复出厂设置成功!");
                                    }
                                    else
                                    {
                                        UiMessageBox.ShowDialog("恢复出厂设置失败!");
                                    }
                                }), null)
                            );
                        }
                        else if (device.DeviceClass == SyvoroClass.IO)
                        {
                            //读取配置
                            var bs = DeviceSettingManager.Single.GetNetWorkDeviceSettingData(device.ModelId, device.MACAddress, device.IPAddress);
                            // IO devices: the raw block is parsed according to its length, the
                            // network part is reset, and the whole block is serialized again. A
                            // null read is reported as failure.
                            if (bs != null)
                            {
                                DeviceInfo deviceinfo = new DeviceInfo();
                                int settingLength = bs.Length;
                                // A 264-byte block is a _704DeviceInfo head followed by a
                                // _264SubDeviceInfo. Both parts are put into DeviceInfoList before
                                // SetBytes(bs, 0), and GetBytes later serializes the same list, so
                                // the sub-device part keeps the values it was read with.
                                if (settingLength == 264)
                                {
                                    _704DeviceInfo _704DeviceInfo = new _704DeviceInfo();
                                    deviceinfo.DeviceInfoList.Add(_704DeviceInfo);
                                    _264SubDeviceInfo subDeviceInfos = new _264SubDeviceInfo();
                                    deviceinfo.DeviceInfoList.Add(subDeviceInfos);
                                    deviceinfo.SetBytes(bs, 0);
                                    _704DeviceInfo.IP = "10.1.1.10";
                                    _704DeviceInfo.Mask = "255.0.0.0";
                                    _704DeviceInfo.Gate = "0.0.0.0";
                                    _704DeviceInfo.DNS = "0.0.0.0";
                                    _704DeviceInfo.AutoIP = false;
                                    _704DeviceInfo.DeviceName = "";
                                    _704DeviceInfo.Port = 502;
                                    _704DeviceInfo.WorkMode = 0;
                                    _704DeviceInfo.DeviceID = 1;
                                    _704DeviceInfo.Server = "";
                                    _704DeviceInfo.ServerPort = 0;
                                    _704DeviceInfo.AutoUpload = false;
                                }
                                else if (settingLength == 704)
                                {
                                    _704DeviceInfo _704DeviceInfo = new _704DeviceInfo();
                                    deviceinfo.DeviceInfoList.Add(_704DeviceInfo);
                                    _704SubDeviceInfos subDeviceInfos = new _704SubDeviceInfos();
                                    deviceinfo.DeviceInfoList.Add(subDeviceInfos);
                                    deviceinfo.SetBytes(bs, 0);
                                    _704DeviceInfo.IP = "10.1.1.10";
                                    _704DeviceInfo.Mask = "255.0.0.0";
                                    _704DeviceInfo.Gate = "0.0.0.0";
                                    _704DeviceInfo.DNS = "0.0.0.0";
                                    _704DeviceInfo.AutoIP = false;
                                    _704DeviceInfo.DeviceName = "";
                                    _704DeviceInfo.Port = 502;
                                    _704DeviceInfo.WorkMode = 0;
                                    _704DeviceInfo.DeviceID = 1;
                                    _704DeviceInfo.Server = "";
                                    _704DeviceInfo.ServerPort = 0;
                                    _704DeviceInfo.AutoUpload = false;
                                    // The 704-byte layout also empties its sub-device list; the
                                    // 264-byte layout keeps its sub-device part as read.
                                    subDeviceInfos.SubDevices.Clear();
                                }
                                // The list is empty only for lengths other than 264 and 704. Such
                                // blocks are reported as failure and nothing is written.
                                if (deviceinfo.DeviceInfoList.Count == 0)
                                {
                                    UiMessageBox.ShowDialog("恢复出厂设置失败!");
                                    return;
                                }

                                // GetBytes rebuilds the full block from the modified parts. It is
                                // written back with the same model, MAC and IP that were used to
                                // read it.
                                bs = deviceinfo.GetBytes();
                                //设置配置
                                if (DeviceSettingManager.Single.SetNetWorkDeviceData(device.ModelId, device.MACAddress, device.IPAddress, bs))
                                {
                                    UiMessageBox.ShowDialog("恢复出厂设置成功!");
                                }
                                else
                                {
                                    UiMessageBox.ShowDialog("恢复出厂设置失败!");
                                }
                            }
                            else
                            {
                                UiMessageBox.ShowDialog("恢复出厂设置失败!");
                            }
                        }
                    }
                }
            }
        }
        private void SetChildParamItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens child-device settings for converter models 770 and 772-774.
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;
            NetDevice device = mi.Tag as NetDevice;
            if (device == null) return;
            new ConverterChildSettingDialog(device).ShowDialog();
        }

        private void DownloadConverterParamItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens converter device-type settings for the same converter models.
            MenuItem mi = sender as MenuItem;
            if (mi == null) return;
            NetDevice device = mi.Tag as NetDevice;
            if (device == null) return;
            new ConverterDeviceTypeSettingDialog(device).ShowDialog();
        }

        private void downloadSNMPParamItem_Click(object sender, RoutedEventArgs e)
        {
            // Downloads the SNMP configuration for model 769. The helper's message text is
            // ignored; only success or failure is shown, on the UI thread.
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                if (mi.Tag != null)
                {
                    NetDevice device = mi.Tag as NetDevice;
                    if (device != null)
                    {
                        DowloadSNMPConfigHelper.Single.Download(device, (result, msg) =>
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                UiMessageBox.ShowDialog(
                                      result ?
                                      MultiLanguageHelper.GetMultiLanguage("Common.DownloadSuccess") :
                                      MultiLanguageHelper.GetMultiLanguage("Common.DownloadFailed"));
                            }), null)
                        );
                    }
                }
            }
        }

        private void downloadParamItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens the parameter download dialog with model, MAC and IP for models 601 and 769.
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                if (mi.Tag != null)
                {
                    NetDevice device = mi.Tag as NetDevice;
                    if (device != null)
                    {
                        new ConverterDeviceDownloadDialog(device.ModelId, device.MACAddress, device.IPAddress).ShowDialog();
                    }
                }
            }
        }

        private void lanraBexStatusItem_Click(object sender, RoutedEventArgs e)
        {
            // Shows per-port connection status from the server. Both branches send message code
            // 131077 with the MAC in dashed form, wait up to 5000 ms, and read a dictionary keyed
            // by 1-based port number from the first reply item. Virtual devices get one row per
            // serial port; IO devices get one row for port 1.
            var mi = sender as MenuItem;
            if (mi != null)
            {
                if (mi.Tag != null)
                {
                    var device = mi.Tag as NetDevice;
                    if (device != null)
                    {
                        var mac = device.MACAddress.Replace(':', '.');
                        if (device.DeviceClass == SyvoroClass.LANRABEX)
                        {
                            var deviceObj = LanraBex.Windows.Common.DeviceSettingManager.Singleton.GetDeviceDetailInfo(mac);
                            if (deviceObj == null)
                            {
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.GetDataFailed"));
                                return;
                            }
                            LanraBex.Message.ServerCommunicationManager.Singleton.GetCommunication(communication =>
                            {
                                if (communication != null)
                                {
                                    // Colons became dots for the detail lookup, and dots become
                                    // dashes for the message: AA:BB:CC:DD:EE:FF is sent as
                                    // AA-BB-CC-DD-EE-FF.
                                    mac = mac.Replace('.', '-');
                                    var bag = new LanraBexMessageBag(131077);
                                    bag.MessageData.Add(mac);
                                    communication.SendMessageBag(bag, (comm, rndMsg, sndMsg) =>
                                    {
                                        try
                                        {
                                            if (rndMsg != null && rndMsg.Head.ErrorCode == ResponseResult.Success)
                                            {
                                                var status = rndMsg.MessageData[0] as Dictionary<int, LanraBexStatusInfo>;
                                                var collection = new ObservableCollection<LanraBexStatusInfo>();
                                                // Each row starts with the device's own name, MAC
                                                // and IP and the local port of SocketList[i]. A
                                                // reported entry for port i + 1 sets Status to 1 and
                                                // replaces the address, IP and port. Example: two
                                                // ports with only key 2 reported give Com1 with the
                                                // device's values and default status, and Com2 with
                                                // the reported ones.
                                                for (int i = 0; i < deviceObj.ComList.Length; i++)
                                                {
                                                    var info = new LanraBexStatusInfo();
                                                    info.DeviceName = deviceObj.Name;
                                                    info.MAC = deviceObj.MAC;
                                                    info.IP = deviceObj.IP;
                                                    info.Port = deviceObj.SocketList[i].LocalPort;
                                                    info.C2000Com = MultiLanguageHelper.GetMultiLanguage("Common.Com" + (i + 1));
                                                    LanraBexStatusInfo s = null;
                                                    if (status != null && status.TryGetValue(i + 1, out s))
                                                    {
                                                        info.Status = 1;
                                                        info.LanraBex = s.LanraBex;
                                                        info.IP = s.IP;
                                                        info.Port = s.Port;
                                                    }
                                                    collection.Add(info);
                                                }
                                                new LanraBexStatusDialog(collection).ShowDialog();
                                            }
                                            else
                                            {
                                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.GetDataFailed"));
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            TestHelper.OutputMsg("query lanrabex status failed:" + ex.ToString(), true);
                                        }
                                    }, 5000);
                                }
                                else
                                {
                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ConnectLanraBexServerFailed"));
                                }
                            });
                            return;
                        }
                        //使用actionCmdTag来获取状态
                        byte[] bs = null;
                        // IO devices: the settings block is read synchronously, and a null read
                        // shows nothing. The block is parsed as a _704DeviceInfo at offset 0
                        // followed by a _252SubDeviceInfo starting at deviceInfo.Lenth; the row's
                        // name and SocLocalPort come from these parts.
                        bs = DeviceSettingManager.Single.GetNetWorkDeviceSettingData(device.ModelId, device.MACAddress, device.IPAddress);
                        if (bs != null)
                        {
                            int index = 0;
                            _704DeviceInfo deviceInfo = new _704DeviceInfo();
                            _252SubDeviceInfo subDeviceInfo = new _252SubDeviceInfo();

                            deviceInfo.SetBytes(bs, index);
                            index = deviceInfo.Lenth;
                            subDeviceInfo.SetBytes(bs, index);

                            LanraBex.Message.ServerCommunicationManager.Singleton.GetCommunication(communication =>
                            {
                                if (communication != null)
                                {
                                    mac = mac.Replace('.', '-');
                                    var bag = new LanraBexMessageBag(131077);
                                    bag.MessageData.Add(mac);
                                    communication.SendMessageBag(bag, (comm, rndMsg, sndMsg) =>
                                    {
                                        try
                                        {
                                            if (rndMsg != null && rndMsg.Head.ErrorCode == ResponseResult.Success)
                                            {
                                                var status = rndMsg.MessageData[0] as Dictionary<int, LanraBexStatusInfo>;
                                                var collection = new ObservableCollection<LanraBexStatusInfo>();
                                                var info = new LanraBexStatusInfo();
                                                info.DeviceName = deviceInfo.DeviceName;
                                                info.MAC = device.MACAddress;
                                                info.IP = device.IPAddress;
                                                info.Port = (int)subDeviceInfo.SocLocalPort;
                                                info.C2000Com = MultiLanguageHelper.GetMultiLanguage("Common.Com1");
                                                LanraBexStatusInfo s = null;
                                                // Only key 1 is consulted, because IO devices are
                                                // shown as a single port.
                                                if (status != null && status.TryGetValue(1, out s))
                                                {
                                                    info.Status = 1;
                                                    info.LanraBex = s.LanraBex;
                                                    info.IP = s.IP;
                                                    info.Port = s.Port;
                                                }
                                                collection.Add(info);
                                                new LanraBexStatusDialog(collection).ShowDialog();
                                            }
                                            else
                                            {
                                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.GetDataFailed"));
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            TestHelper.OutputMsg("query lanrabex status failed:" + ex.ToString(), true);
                                        }
                                    }, 5000);
                                }
                                else
                                {
                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ConnectLanraBexServerFailed"));
                                }
                            });
                        }
                    }
                }
            }
        }

        private void batchSettingItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens batch settings for a virtual device with freshly read details; a failed read
            // shows a message instead.
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                if (mi.Tag != null)
                {
                    var device = mi.Tag as NetDevice;
                    if (device != null)
                    {
                        var mac = device.MACAddress.Replace(':', '.');
                        var dataObj = LanraBex.Windows.Common.DeviceSettingManager.Singleton.GetDeviceDetailInfo(mac);
                        if (dataObj == null)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.GetDataFailed"));
                            return;
                        }
                        new LanraBexDeviceBatchSettingWindow(dataObj).ShowDialog();
                    }
                }
            }
        }

        private void viewDeviceStatusItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens a setting window with the device's status object, passing true as the second
            // argument. Model 599 uses LanraBexM208SettingWindow; all other models use
            // LanraBexDeviceSettingWindow.
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                if (mi.Tag != null)
                {
                    var device = mi.Tag as NetDevice;
                    if (device != null)
                    {
                        var deviceObj = LanraBex.Windows.Common.DeviceStatusManager.Singleton.GetDeviceStatusInfo(device.MACAddress.Replace(':', '.'));
                        if (deviceObj == null)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.GetDataFailed"));
                            return;
                        }
                        if (device.DeviceClass == SyvoroClass.IO)
                        {
                            // IO devices have the status object's Version set from the tree, e.g.
                            // main 1.2 and sub 3.4 give "1.2/3.4", and Model set to the tree's
                            // model string.
                            deviceObj.Version = string.Format("{0}/{1}", device.MainVersion, device.SubVersion);
                            deviceObj.Model = device.Mode;
                        }
                        if (deviceObj.ModelId == 599)
                        {
                            new LanraBexM208SettingWindow(deviceObj, true).ShowDialog();
                        }
                        else
                        {
                            new LanraBexDeviceSettingWindow(deviceObj, true).ShowDialog();
                        }
                    }
                }
            }
        }

        private void MainWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Alt+P, with exactly these two modifiers, shows every point of the current
            // device, including DefaultHide points and those ShowDevicePoint would filter out. The
            // filtered view returns on the next selection change.
            if (e.KeyboardDevice.Modifiers == (ModifierKeys.Alt | ModifierKeys.Control) && e.Key == Key.P
                && m_CurrentSelectedDevice != null)
            {
                ShowDevicePoint(m_CurrentSelectedDevice.DevicePointList, true);
            }
        }

        private void dgvSerialPortDeviceList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Serial list selection updates the current device, the point list and the buttons. On
            // deselection it clears the points and the current device.
            SerialPortDevice device = dgvSerialPortDeviceList.SelectedItem as SerialPortDevice;
            if (device != null)
            {
                m_CurrentSelectedDevice = device;
                ShowDevicePoint(device.DevicePointList, false);
                EnableSetting();
                EnableReset();
            }
            else
            {
                dgvDevicePointList.ItemsSource = null;
                m_CurrentSelectedDevice = null;
                EnableSetting();
            }
        }

        private void _tree_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tree selection updates the current device, the point list and the buttons, then
            // shows exactly one of the point grid and four model-specific panels; only the panel
            // that is shown loads the device.
            TreeNode node = _tree.SelectedItem as TreeNode;
            if (node != null)
            {
                NetDevice device = node.Tag as NetDevice;
                if (device != null)
                {
                    m_CurrentSelectedDevice = device;
                    ShowDevicePoint(device.DevicePointList, false);
                    EnableSetting();
                    EnableReset();
                    // Model to panel: 13075 and 13077 use m_ZigbeeControl, 13091 m_LoraControl,
                    // 629 and 630 m_LoraTHControl, 631 m_LoraTH03Control, and any other model uses
                    // the point grid. rbSearchNetWorkDevice_Checked repeats this mapping, so both
                    // places need the same model numbers.
                    if (device.ModelId == 13075 || device.ModelId == 13077)
                    {
                        gridLineDevicePoint.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTHControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTH03Control.Visibility = System.Windows.Visibility.Collapsed;
                        m_ZigbeeControl.Visibility = System.Windows.Visibility.Visible;
                        m_ZigbeeControl.LoadDeviceInfo(device);
                    }
                    else if (device.ModelId == 13091)
                    {
                        gridLineDevicePoint.Visibility = System.Windows.Visibility.Collapsed;
                        m_ZigbeeControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTHControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTH03Control.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraControl.Visibility = System.Windows.Visibility.Visible;
                        m_LoraControl.LoadDeviceInfo(device);
                    }
                    else if (device.ModelId == 629 || device.ModelId == 630)
                    {
                        gridLineDevicePoint.Visibility = System.Windows.Visibility.Collapsed;
                        m_ZigbeeControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTH03Control.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTHControl.Visibility = System.Windows.Visibility.Visible;
                        m_LoraTHControl.LoadDeviceInfo(device);
                    }
                    else if (device.ModelId == 631)
                    {
                        gridLineDevicePoint.Visibility = System.Windows.Visibility.Collapsed;
                        m_ZigbeeControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTHControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTH03Control.Visibility = System.Windows.Visibility.Visible;
                        m_LoraTH03Control.LoadDeviceInfo(device);
                    }
                    else
                    {
                        gridLineDevicePoint.Visibility = System.Windows.Visibility.Visible;
                        m_ZigbeeControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTHControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTH03Control.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    // Re-running the auto-refresh handler starts a loop for the new device. Any
                    // loop already running stops when the new one starts.
                    if (cbAutoRefresh.IsChecked.Value)
                    {
                        cbAutoRefresh_Click(cbAutoRefresh, new RoutedEventArgs());
                    }
                }
                else
                {
                    // A selected node without a NetDevice tag resets the view the same way as
                    // having no selection.
                    dgvDevicePointList.ItemsSource = null;
                    m_CurrentSelectedDevice = null;
                    gridLineDevicePoint.Visibility = System.Windows.Visibility.Visible;
                    m_ZigbeeControl.Visibility = System.Windows.Visibility.Collapsed;
                    m_LoraControl.Visibility = System.Windows.Visibility.Collapsed;
                    m_LoraTHControl.Visibility = System.Windows.Visibility.Collapsed;
                    m_LoraTH03Control.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                dgvDevicePointList.ItemsSource = null;
                m_CurrentSelectedDevice = null;
                gridLineDevicePoint.Visibility = System.Windows.Visibility.Visible;
                m_ZigbeeControl.Visibility = System.Windows.Visibility.Collapsed;
                m_LoraControl.Visibility = System.Windows.Visibility.Collapsed;
                m_LoraTHControl.Visibility = System.Windows.Visibility.Collapsed;
                m_LoraTH03Control.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// 加载设备配置信息
        /// </summary>
        private static void LoadDeviceModel()
        {
            // Rebuilds s_DeviceModelList from the DeviceInfo elements of Config/DeviceInfo.xml. A
            // missing file leaves the new dictionary empty.
            var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "DeviceInfo.xml");
            s_DeviceModelList = new Dictionary<uint, string>();
            if (File.Exists(filePath))
            {
                // Any exception, such as a Value that does not parse, ends loading silently;
                // entries read before it stay in the dictionary.
                try
                {
                    var eles = XElement.Load(filePath).Elements("DeviceInfo");
                    foreach (var ele in eles)
                    {
                        // Elements without a Value attribute are skipped.
                        if (ele.Attribute("Value") != null)
                        {
                            uint value = 0;
                            string description = "";

                            var strValue = ele.Attribute("Value").Value;
                            // The test is case-sensitive: only a lowercase "0x" selects base 16,
                            // e.g. "0x1014" and "4116" both give 4116. A value with an uppercase
                            // prefix goes to the decimal parse.
                            if (strValue.Contains("0x"))
                            {
                                value = Convert.ToUInt32(strValue, 16);
                            }
                            else
                            {
                                value = Convert.ToUInt32(strValue);
                            }
                            if (ele.Attribute("Description") != null)
                            {
                                description = ele.Attribute("Description").Value;
                            }
                            // Description supplies the text, and Name is used when Description is
                            // missing or blank.
                            if (string.IsNullOrWhiteSpace(description))
                            {
                                if (ele.Attribute("Name") != null)
                                {
                                    description = ele.Attribute("Name").Value;
                                }
                            }
                            // The first entry for a value wins. With "0x1014" and then "4116", the
                            // second is ignored.
                            if (!s_DeviceModelList.ContainsKey(value))
                            {
                                s_DeviceModelList.Add(value, description);
                            }
                        }
                    }
                }
                catch
                { }
            }
        }
        /// <summary>
        /// 初始化串口的搜索参数
        /// </summary>
        private void InitSerialPortParam()
        {
            // Copies the saved search parameters into the SerialPortParam dependency property; the
            // serial search reads them from there.
            SerialPortParam = SearchParamManager.Single.GetSerialPortSearchParam();
        }
        /// <summary>
        /// 加载窗体时
        /// </summary>
        void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Removes itself so it runs once. The radio-button Checked handlers are attached only
            // here, so a checked state applied while the XAML loaded does not run them.
            Loaded -= new RoutedEventHandler(MainWindow_Loaded);
            imgLogo.Source = S_Logo;

            rbSearchNetWorkDevice.Checked += new RoutedEventHandler(rbSearchNetWorkDevice_Checked);
            rbSearchSerialPortDevice.Checked += new RoutedEventHandler(rbSearchSerialPortDevice_Checked);
            // Sets the first button states; with no device selected yet, setting, password,
            // refresh and reset all start disabled.
            EnableSetting();
            EnableReset();
        }
        /// <summary>
        /// 将字符串转换成byte
        /// </summary>
        byte[] GetBytes(string str)
        {
            // Turns space-separated hex text into bytes, e.g. "01 0A FF" gives 1, 10 and 255. Each
            // token must be hex of at most two digits, or Convert.ToByte throws.
            List<byte> bs = new List<byte>();
            foreach (var s in str.Split(' '))
            {
                bs.Add(Convert.ToByte(s.Trim(), 16));
            }
            return bs.ToArray();
        }

        private void window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove must run while the left button is held down; it then moves the window with
            // the mouse.
            this.DragMove();
        }

        private void WMButton_Click_4(object sender, RoutedEventArgs e)
        {
            // Close raises the normal window closing sequence.
            Close();
        }

        private void WMButton_Click_2(object sender, RoutedEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// 窗口放大与恢复正常
        /// </summary>
        private void btnMax_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Toggles between maximized and normal and swaps the button images to show the
                // opposite action: maximized shows the normal.png images and normal shows the
                // max.png images. If an image fails to load, the failure is logged after the
                // window state has already changed.
                if (WindowState == System.Windows.WindowState.Normal)
                {
                    WindowState = System.Windows.WindowState.Maximized;
                    btnMax.NormalImgae = new BitmapImage(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "Setting", "normal.png")));
                    btnMax.PressedImage = new BitmapImage(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "Setting", "normal_hi.png")));
                    btnMax.MouseOverImage = new BitmapImage(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "Setting", "normal_hi.png")));
                }
                else
                {
                    WindowState = System.Windows.WindowState.Normal;
                    btnMax.NormalImgae = new BitmapImage(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "Setting", "max.png")));
                    btnMax.PressedImage = new BitmapImage(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "Setting", "max_hi.png")));
                    btnMax.MouseOverImage = new BitmapImage(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images", "Setting", "max_hi.png")));
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(ex.ToString(), true);
            }
            // The grid lines of the three grids are redrawn after the dispatcher has processed the
            // resize. UpdateLayout first brings the actual sizes up to date for DrawGridLines.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.UpdateLayout();
                gridLineTree.DrawGridLines();
                gridLineSerialPort.DrawGridLines();
                gridLineDevicePoint.DrawGridLines();
            }), null);
        }
        /// <summary>
        /// 更多菜单
        /// </summary>
        private void WMButton_Click_3(object sender, RoutedEventArgs e)
        {
            // Builds the More menu anew on each click and opens it directly beside the button at
            // offset (15, 10). btn.ContextMenu is cleared, so the menu never comes from that
            // property.
            MXButton btn = sender as MXButton;
            if (btn != null)
            {
                btn.ContextMenu = null;
                ContextMenu cm = new ContextMenu();
                MenuItem isShowMsgBoxMenuItem = new MenuItem();
                isShowMsgBoxMenuItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.OutputWindow");
                isShowMsgBoxMenuItem.IsCheckable = true;
                // Restores the check mark from m_menuIsChecked, because this menu item is new on
                // every click.
                isShowMsgBoxMenuItem.IsChecked = m_menuIsChecked;
                isShowMsgBoxMenuItem.Click += new RoutedEventHandler(outputWindowMenu_Click);
                cm.Items.Add(isShowMsgBoxMenuItem);

                MenuItem exportItem = new MenuItem();
                exportItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.ExportLog");
                exportItem.Click += new RoutedEventHandler(exportMenuItem_Click);
                cm.Items.Add(exportItem);

                // This item has no click handler; it only holds the server submenu.
                MenuItem lanraBexSettingingItem = new MenuItem();
                lanraBexSettingingItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.LanraBexSetting");
                cm.Items.Add(lanraBexSettingingItem);

                MenuItem lanrabexServerSetting = new MenuItem();
                lanrabexServerSetting.Header = MultiLanguageHelper.GetMultiLanguage("Common.LANRABEXServerSetting");
                lanrabexServerSetting.Click += lanrabexServerSettingMenuItem_Click;
                lanraBexSettingingItem.Items.Add(lanrabexServerSetting);

                MenuItem managerServerDeviceItem = new MenuItem();
                managerServerDeviceItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.ManagerServerDevice");
                managerServerDeviceItem.Click += managerServerDeviceMenuItem_Click;
                lanraBexSettingingItem.Items.Add(managerServerDeviceItem);

                MenuItem delayParamSettingItem = new MenuItem();
                delayParamSettingItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.DelayCompensationSetting");
                delayParamSettingItem.Click += delaySettingMenuItem_Click;
                lanraBexSettingingItem.Items.Add(delayParamSettingItem);

                MenuItem networkTimeOutParamSettingItem = new MenuItem();
                networkTimeOutParamSettingItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.NetworkTimeOutSetting");
                networkTimeOutParamSettingItem.Click += networkTimeOutSettingMenuItem_Click;
                lanraBexSettingingItem.Items.Add(networkTimeOutParamSettingItem);

                MenuItem batchSettingComItem = new MenuItem();
                batchSettingComItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.BatchSetting");
                batchSettingComItem.Click += batchSettingComMenuItem_Click;
                lanraBexSettingingItem.Items.Add(batchSettingComItem);

                MenuItem lanraBexStatusItem = new MenuItem();
                lanraBexStatusItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.LanraBexStatus");
                lanraBexStatusItem.Click += lanrabexStatusMenuItem_Click;
                lanraBexSettingingItem.Items.Add(lanraBexStatusItem);

                MenuItem languageItem = new MenuItem();
                languageItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.Language");
                cm.Items.Add(languageItem);
                // The language submenu lists only the languages other than the current one;
                // running in en-US, for example, shows the two Chinese entries.
                if (WelneTro.Utility.MultiLanguage.Services.Language.CurrentLanguage != "zh-CN")
                {
                    MenuItem chineseItem = new MenuItem();
                    chineseItem.Header = MultiLanguageHelper.GetMultiLanguage("简体中文");
                    chineseItem.Tag = "zh-CN";
                    chineseItem.Click += new RoutedEventHandler(languageMenuItem_Click);
                    languageItem.Items.Add(chineseItem);
                }
                if (WelneTro.Utility.MultiLanguage.Services.Language.CurrentLanguage != "zh-TW")
                {
                    MenuItem chineseItem1 = new MenuItem();
                    chineseItem1.Header = MultiLanguageHelper.GetMultiLanguage("繁體中文");
                    chineseItem1.Tag = "zh-TW";
                    chineseItem1.Click += new RoutedEventHandler(languageMenuItem_Click);
                    languageItem.Items.Add(chineseItem1);
                }
                if (WelneTro.Utility.MultiLanguage.Services.Language.CurrentLanguage != "en-US")
                {
                    MenuItem englishItem = new MenuItem();
                    englishItem.Header = MultiLanguageHelper.GetMultiLanguage("English");
                    englishItem.Tag = "en-US";
                    englishItem.Click += new RoutedEventHandler(languageMenuItem_Click);
                    languageItem.Items.Add(englishItem);
                }

                MenuItem aboutItem = new MenuItem();
                aboutItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.About");
                aboutItem.Click += new RoutedEventHandler(aboutMenuItem_Click);
                cm.Items.Add(aboutItem);

                // The help item is optional, and the menu style depends on it: contextMenuSytle
                // with help, contextMenuSytle1 without.
                if (UIConfigHelper.Single.GetShowHelp())
                {
                    MenuItem helpItem = new MenuItem();
                    helpItem.Header = MultiLanguageHelper.GetMultiLanguage("Common.Help");
                    helpItem.Click += new RoutedEventHandler(helpMenuItem_Click);
                    cm.Items.Add(helpItem);

                    cm.Style = Resources["contextMenuSytle"] as Style;
                }
                else
                {
                    cm.Style = Resources["contextMenuSytle1"] as Style;
                }
                cm.Placement = System.Windows.Controls.Primitives.PlacementMode.RelativePoint;
                cm.PlacementTarget = btn;
                cm.VerticalOffset = 10;
                cm.HorizontalOffset = 15;
                cm.IsOpen = true;
            }
        }

        private void ExportNewModelMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Writes a JSON catalogue of device models. Entries from an optional existing
            // model.json come first, then IO models, sub-device models, virtual-device model
            // configs and finally models found by probing C2000API for ids 1 to 30000. dic maps
            // each id to the type already written and decides what later sources skip. The output
            // shape is {date, models}.
            var models = new List<object>();
            var dic = new Dictionary<int, int>();

            //选择已有模型
            var openFileDialog = new OpenFileDialog { Filter = "*.json|*.json", FileName = "model.json" };
            // Cancelling the open dialog simply starts from no existing entries.
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                var content = File.ReadAllText(openFileDialog.FileName, Encoding.UTF8);
                var jo = JsonConvert.DeserializeObject<JObject>(content);
                var ja = jo["models"] as JArray;
                foreach (var item in ja)
                {
                    var modelId = (int)item["id"];
                    // Old entries without "kind" get one from "type": 0 becomes 1, 1 becomes 2,
                    // and any other type becomes 3, matching the type and kind pairs written
                    // below.
                    if (item["kind"] == null)
                    {
                        var type = (int)item["type"];
                        if (type == 0)
                        {
                            item["kind"] = 1;
                        }
                        else if (type == 1)
                        {
                            item["kind"] = 2;
                        }
                        else
                        {
                            item["kind"] = 3;
                        }
                    }
                    models.Add(item);
                    // If the file repeats an id, the later entry's type replaces the earlier one
                    // in dic, while both entries stay in models.
                    dic[modelId] = Convert.ToInt32(item["type"].ToString());
                }
            }

            //不可搜索的设备
            var filterList = new List<int>();
            // Ids listed in NotSetSocketDevice.xml get canSearch false. The text is lowercased
            // first, so "0X10" and "0x10" are both parsed as hex, and an entry that fails to parse
            // is skipped on its own.
            var filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "NotSetSocketDevice.xml");
            if (File.Exists(filePath))
            {
                var eles = XElement.Load(filePath).Elements("Device");
                foreach (var ele in eles)
                {
                    try
                    {
                        var valStr = ele.Value.Trim().ToLower();
                        if (!string.IsNullOrWhiteSpace(valStr))
                        {
                            if (valStr.Contains("0x"))
                            {
                                var intVal = Convert.ToInt32(valStr, 16);
                                filterList.Add(intVal);
                            }
                            else
                            {
                                var intVal = Convert.ToInt32(valStr);
                                filterList.Add(intVal);
                            }
                        }
                    }
                    catch { }
                }
            }

            //IO设备
            foreach (var device in DeviceModelManager.Single.GetDeviceModelList())
            {
                //跳过控制器
                if (dic.ContainsKey(device.ModelId) || device.ModelId == 65536) continue;
                // IO models are written as type 0, kind 1. Id 65536 and ids already present are
                // skipped.
                dic[device.ModelId] = 0;
                var canSearch = !filterList.Contains(device.ModelId);
                var canUDP = true;
                var flg = device.Flag;
                // canUDP follows bit 6 of Flag: Flag 0x41 contains 0x40 and gives true, while Flag
                // 0x01 gives false.
                if ((flg & (1 << 6)) == 0)
                {
                    canUDP = false;
                }
                var m = new { id = device.ModelId, name = device.Name, type = 0, kind = 1, flag = device.Flag, size = device.SetttingInfoByteCount, ext = new { canSearch = canSearch, canUDP = canUDP } };
                models.Add(m);
            }
            foreach (var device in DeviceModelManager.Single.GetSubDeviceModelList())
            {
                // Sub-device models are written as type 1, kind 2 and are skipped only when the id
                // was already recorded as type 1. An id already present as an IO model is written
                // a second time as a sub-device, while dic keeps 0. Id 10000 is skipped.
                if (dic.ContainsKey(device.ModelId) && dic[device.ModelId] == 1) continue;

                //跳过控制器
                if (device.ModelId == 10000) continue;

                if (!dic.ContainsKey(device.ModelId)) dic[device.ModelId] = 1;
                var m = new { id = device.ModelId, name = device.Name, type = 1, kind = 2, flag = device.Flag, size = device.SetttingInfoByteCount };
                models.Add(m);
            }

            //虚拟设备
            foreach (var device in LanraBex.Windows.Common.DeviceModelManager.Singleton.GetAllModelConfig())
            {
                // Virtual models are written as type 2, kind 3 and are skipped when the id is
                // present in any form. canUDP is true when UDP is supported or ConnCount is at
                // most 1, so ConnCount 4 without UDP support gives false.
                if (dic.ContainsKey(device.ModelId)) continue;
                dic[device.ModelId] = 2;
                var canUDP = device.IsSupportUDP;
                if (!canUDP && device.ConnCount <= 1)
                {
                    canUDP = true;
                }
                var canSearch = !filterList.Contains(device.ModelId);
                var m = new
                {
                    id = device.ModelId,
                    name = device.DeviceModelName,
                    type = 2,
                    kind = 3,
                    flag = 0,
                    size = device.SettingDataLength,
                    ext = new
                    {
                        size = device.StatusDataLength,
                        version = device.CustomSettingVersion,
                        type = device.SettingType,
                        datebits = device.DataBitList,
                        ncom = device.ComCount,
                        workmode = device.ComWorkModeList,
                        wifitype = device.WIFIType,
                        nsocket = device.ConnCount,
                        name = device.AllowSettingName,
                        dns = device.AllowSettingDNS,
                        canSearch = canSearch,
                        canUDP = canUDP,
                        nCasts = device.IsSupportUDPMulticast,
                        workVis = device.WorkModeVisibility,
                        flowVis = device.FlowCtrlVisibility,
                        webpwd = device.WebPassword,
                        verify = device.IsVerifyPassword,
                        verver = device.VerifyPasswordVersion
                    }
                };
                models.Add(m);
            }

            //C2000模型
            for (var modelId = 1; modelId <= 30000; modelId++)
            {
                // Probes each id still free, synchronously inside this click handler. An id is
                // kept only when GetC2000ModelInfo returns more than 0 and a non-blank name
                // without "未知".
                if (dic.ContainsKey(modelId)) continue;
                var m2000 = new C2000MODEL[1];
                var ret = C2000API.GetC2000ModelInfo((uint)modelId, m2000);
                if (ret <= 0 || m2000[0].strModel.Contains("未知") || string.IsNullOrWhiteSpace(m2000[0].strModel)) continue;
                var model = m2000[0];
                dic[modelId] = 3;
                // Sockets per serial port come from integer division, raised to at least 1: 8
                // sockets over 4 ports give 2, and 3 over 4 give 0, which becomes 1. canUdp turns
                // false when the result is above 1.
                var nSock = (int)(model.dwSocketCount / model.dwComCount);
                if (nSock < 1) nSock = 1;

                var canUdp = true;
                if (nSock > 1)
                {
                    canUdp = false;
                }

                var canSearch = !filterList.Contains(modelId);
                var m = new
                {
                    id = modelId,
                    name = model.strModel,
                    type = 2,
                    kind = 3,
                    flag = 0,
                    size = 0,
                    ext = new
                    {
                        size = 0,
                        version = "",
                        type = 0,
                        ncom = (int)model.dwComCount,
                        nrate = 0,
                        nSock = nSock,
                        canUdp = true,
                        canPri = true,
                        canSearch = canSearch,
                        canName = canUdp,
                        nSetWrite = true,
                        nPwdWrite = true,
                        nPwdRead = true,
                        withPwd = true,
                        verify = true,
                        webpwd = ""
                    }
                };
                models.Add(m);
            }

            // The date uses local time in yyyyMMddHHmmss form, with no separators.
            var date = DateTime.Now.ToString("yyyyMMddHHmmss");
            var save = new { date = date, models = models };
            var keySave = new SaveFileDialog { Filter = "*.json|*.json" };
            if (keySave.ShowDialog().GetValueOrDefault())
            {
                var fileName = keySave.FileName;
                File.WriteAllText(fileName, JsonConvert.SerializeObject(save), Encoding.UTF8);
                UiMessageBox.ShowDialog("导出成功!");
            }
        }

        /// <summary>
        /// 恢复出厂设置
        /// </summary>
        private void RecoveryDeviceSettingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Builds a default virtual-device object from the MAC, model and version entered in
            // RecoveryDeviceSettingDialog, then opens the setting window with it; nothing is sent
            // from here. Only a Yes result with a known model config continues.
            RecoveryDeviceSettingDialog dialog = new RecoveryDeviceSettingDialog();
            dialog.ShowDialog(new EventHandler<UiWindowStateChangedEventArgs>((s, args) =>
            {
                if (dialog.DialogResult == LanraBex.Windows.DialogResult.Yes)
                {
                    var modelConfigInfo = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig(dialog.ModelId);
                    if (modelConfigInfo != null)
                    {
                        BaseDeviceObject baseDevice = new BaseDeviceObject();
                        baseDevice.MAC = dialog.MAC;
                        baseDevice.Model = modelConfigInfo.DeviceModelName;
                        baseDevice.ModelId = (uint)modelConfigInfo.ModelId;
                        baseDevice.Version = dialog.Version;
                        baseDevice.NetWorkList = new NetWorkParameters[] { new NetWorkParameters() };
                        // One network entry, ComCount serial ports and ComCount * ConnCount
                        // sockets are allocated, so all three arrays are filled before the
                        // defaults below are applied.
                        baseDevice.ComList = new ComParameters[modelConfigInfo.ComCount];
                        baseDevice.SocketList = new SocketParameters[modelConfigInfo.ComCount * modelConfigInfo.ConnCount];
                        for (int index = 0; index < modelConfigInfo.ComCount; index++)
                        {
                            baseDevice.ComList[index] = new ComParameters() { ComIndex = index };
                            for (int i = 0; i < modelConfigInfo.ConnCount; i++)
                            {
                                // Sockets are stored per serial port: index = port index *
                                // ConnCount + connection. Example: ComCount 2 and ConnCount 3 give
                                // sockets 0-2 with ComIndex 0 and sockets 3-5 with ComIndex 1.
                                baseDevice.SocketList[index * modelConfigInfo.ConnCount + i] = new SocketParameters() { ComIndex = index };
                            }
                        }
                        baseDevice.NetWorkList[0].IPAddr = "10.1.1.10";
                        baseDevice.NetWorkList[0].IPNetMask = "255.0.0.0";
                        baseDevice.NetWorkList[0].IPGateway = "0.0.0.0";
                        baseDevice.NetWorkList[0].IPDnsServer = "8.8.8.8";
                        baseDevice.NetWorkList[0].UseStaticIP = 1;
                        foreach (var socketParams in baseDevice.SocketList)
                        {
                            socketParams.WorkMode = 0;
                            // The local port is 7000 + ComIndex, with no connCount factor: with
                            // ConnCount 2, port index 1 gets 7001 here and 7002 in
                            // RestoreItem_Click.
                            socketParams.LocalPort = 7000 + socketParams.ComIndex;
                            socketParams.PeerPort = 8000;
                            socketParams.PeerName = "10.1.1.1";
                            socketParams.UseSocket = 0;
                        }
                        foreach (var comParams in baseDevice.ComList)
                        {
                            comParams.Baudrate = 9600;
                            comParams.Databit = 8;
                            comParams.Parity = 0;
                            comParams.Stopbit = 1;
                            comParams.FlowCtrl = 0;
                            comParams.IntervalTimeout = 40;//40ms
                            comParams.MaxFrameLength = 0;//0字节
                            comParams.ComForwardingMode = 0;
                            comParams.WorkMode = 0;

                            // Work mode defaults to 0 and is replaced by the first configured mode
                            // key when the model lists any.
                            if (modelConfigInfo.ComWorkModeList != null && modelConfigInfo.ComWorkModeList.Count > 0)
                            {
                                comParams.WorkMode = modelConfigInfo.ComWorkModeList[0].Key;
                            }
                        }
                        new LanraBexDeviceSettingWindow(baseDevice).ShowDialog();
                    }
                }
            }), false,false);
        }

        private void batchSettingComMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens BatchSettingDeviceDialog with no device passed in.
            new BatchSettingDeviceDialog().ShowDialog();
        }

        private void lanrabexStatusMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Opens the status dialog with null data and true as second argument.
            new LanraBexStatusDialog(null, true).ShowDialog();
        }

        private void networkTimeOutSettingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Each server-setting item first asks for a server communication. Its dialog opens
            // only when one is returned; null shows the connection-failed message.
            LanraBex.Message.ServerCommunicationManager.Singleton.GetCommunication(communication =>
            {
                if (communication != null)
                {
                    new SetNetRelayTimeoutDialog(communication).ShowDialog();
                }
                else
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ConnectLanraBexServerFailed"));
                }
            });
        }

        private void delaySettingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern for the delay compensation dialog.
            LanraBex.Message.ServerCommunicationManager.Singleton.GetCommunication(communication =>
            {
                if (communication != null)
                {
                    new SetDelayCompensationDialog(communication).ShowDialog();
                }
                else
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ConnectLanraBexServerFailed"));
                }
            });
        }

        private void lanrabexServerSettingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern for the server settings dialog.
            LanraBex.Message.ServerCommunicationManager.Singleton.GetCommunication(communication =>
            {
                if (communication != null)
                {
                    new LANRABEXServerSettingDialog(communication).ShowDialog();
                }
                else
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ConnectLanraBexServerFailed"));
                }
            });
        }

        private void managerServerDeviceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern for the dialog that manages devices on the server.
            LanraBex.Message.ServerCommunicationManager.Singleton.GetCommunication(communication =>
            {
                if (communication != null)
                {
                    new LanraBex.Windows.Dialog.SetC2000ServerDialog(communication).ShowDialog();
                }
                else
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ConnectLanraBexServerFailed"));
                }
            });
        }

        /// <summary>
        /// 帮助
        /// </summary>
        private void helpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            new HelpDialog().ShowDialog();
        }

        /// <summary>
        /// 切换语言
        /// </summary>
        private void languageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Stores the chosen language as the currentLangauge attribute of the languages element
            // in Language/LanguageConfig.xml and shows a tip. The running window's texts are not
            // reloaded here. A missing file changes nothing and shows nothing.
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                if (mi.Tag != null)
                {
                    try
                    {
                        string languageKey = mi.Tag.ToString();
                        string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language", "LanguageConfig.xml");
                        if (File.Exists(configFile))
                        {
                            XElement doc = XElement.Load(configFile);
                            doc.Element("languages").SetAttributeValue("currentLangauge", languageKey);
                            // The read-only attribute is cleared before Save so a read-only config
                            // file can still be overwritten.
                            File.SetAttributes(configFile, FileAttributes.Normal);
                            doc.Save(configFile);
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ChangeLanguageTip"));
                        }
                    }
                    catch (Exception ex)
                    {
                        TestHelper.OutputMsg("切换语言出错：" + ex.ToString(), true);
                    }
                }
            }
        }

        /// <summary>
        /// 是否显示输出窗口
        /// </summary>
        private void outputWindowMenu_Click(object sender, RoutedEventArgs e)
        {
            // Shows or hides gridOutput to match the check mark, and stores the state for the next
            // time the menu is built.
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                if (mi.IsChecked)
                {
                    gridOutput.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    gridOutput.Visibility = System.Windows.Visibility.Collapsed;
                }
                //记录状态
                m_menuIsChecked = mi.IsChecked;
            }
        }
        /// <summary>
        /// 保存日志
        /// </summary>
        private void exportMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Saves the output list as text, one line per item in list order. Because Output
            // inserts at the top, the file lists the newest message first.
            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            saveFile.Filter = MultiLanguageHelper.GetMultiLanguage("Common.TxtFile") + "(*.txt)|*.txt";
            saveFile.Title = MultiLanguageHelper.GetMultiLanguage("Common.SaveAs");
            saveFile.FileName = "log.txt";
            if (saveFile.ShowDialog().GetValueOrDefault())
            {
                // An empty log shows a message instead of creating a file.
                if (listBoxouput.Items.Count > 0)
                {
                    string fileName = saveFile.FileName.Trim();
                    if (!string.IsNullOrWhiteSpace(fileName))
                    {
                        StringBuilder content = new StringBuilder();
                        foreach (var item in listBoxouput.Items)
                        {
                            content.Append(item.ToString() + Environment.NewLine);
                        }
                        // Encoding.Default decides the bytes written.
                        byte[] bytes = System.Text.Encoding.Default.GetBytes(content.ToString());

                        // The old file is deleted first, so OpenOrCreate and Seek(0) start from an
                        // empty file and no tail of a longer earlier log remains.
                        if (File.Exists(fileName))
                        {
                            File.Delete(fileName);
                        }
                        using (FileStream fs = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write))
                        {
                            fs.Seek(0, SeekOrigin.Begin);
                            fs.Write(bytes, 0, bytes.Length);
                        }
                    }
                    else
                    {
                        MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.PleaseSelectFolder"));
                    }
                }
                else
                {
                    MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.NoLogExport"));
                }
            }
        }
        /// <summary>
        /// 关于软件
        /// </summary>
        private void aboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow w = new AboutWindow();
            w.ShowDialog();
        }

        private void MXTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void MXTabItemImageSettingCom_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // ShowDialog blocks until the configuration window closes; the search parameters are
            // then read again so changes made there apply to the next search.
            ComConfigWindow cw = new ComConfigWindow();
            cw.ShowDialog();
            SerialPortParam = SearchParamManager.Single.GetSerialPortSearchParam();
        }

        private void SearchController_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void SettingController_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            //搜索的是网络设备
            if (dgvNetWorkDeviceList.Visibility == System.Windows.Visibility.Visible)
            {
                NetDeviceSetting();
            }
            //搜索的是串口设备
            else
            {
                SerialDeviceSetting();
            }
        }

        private void RemoteSettingController_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            LanraBex.Windows.Dialog.RemoteSettingDialog rsDlg = new LanraBex.Windows.Dialog.RemoteSettingDialog();
            // On OK, the dialog's IP and port string go to the remote path of NetDeviceSetting. A
            // port string that is not a number makes Convert.ToInt32 throw.
            rsDlg.ShowDialog(new EventHandler<UiWindowStateChangedEventArgs>((s, args) =>
            {
                //确定转换串口服务器
                if (rsDlg.DialogResult == LanraBex.Windows.DialogResult.OK)
                {
                    // The dialog has already opened remote setting on this IP and port.
                    NetDeviceSetting(rsDlg.GetRemoteIP(), Convert.ToInt32(rsDlg.GetRemotePort()));
                }
            }), false, false);
        }

        private void NetDeviceSetting(string ip = "", int port = 0)
        {
            // With no IP, opens settings for the selected tree device. IO devices read their raw
            // block over UDP and pass it to the overload; virtual devices load their detail object
            // into a setting window, with model 599 using the M208 window. Exceptions are logged
            // only.
            if (string.IsNullOrEmpty(ip))
            {
                TestHelper.OutputMsg("UDP GetNetWorkDeviceSettingData", true);
                // Needs the network list to be visible and a tagged node selected; otherwise
                // nothing happens.
                if (dgvNetWorkDeviceList.Visibility == System.Windows.Visibility.Visible && _tree.SelectedNode!= null && _tree.SelectedNode.Tag != null)
                {
                    var netDevice = _tree.SelectedNode.Tag as NetDevice;
                    if (netDevice != null)
                    {
                        try
                        {
                            if (netDevice.DeviceClass == SyvoroClass.IO)
                            {
                                byte[] bs = null;
                                //读取配置
                                bs = DeviceSettingManager.Single.GetNetWorkDeviceSettingData(netDevice.ModelId, netDevice.MACAddress, netDevice.IPAddress);
                                // A null block still goes to the overload, which shows the
                                // read-failed message.
                                NetDeviceSetting(netDevice,bs,ip,port);
                            }else if (netDevice.DeviceClass == SyvoroClass.LANRABEX)
                            {
                                var mac = netDevice.MACAddress.Replace(':', '.');
                                var dataObj = LanraBex.Windows.Common.DeviceSettingManager.Singleton.GetDeviceDetailInfo(mac);
                                if (dataObj == null)
                                {
                                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.GetDataFailed"));
                                }
                                else if (dataObj.ModelId == 599)
                                {
                                    new LanraBexM208SettingWindow(dataObj).ShowDialog();
                                }
                                else
                                {
                                    new LanraBexDeviceSettingWindow(dataObj).ShowDialog();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            TestHelper.OutputMsg("获取网络设备设置参数出错：" + ex.ToString(), true);
                        }
                    }
                }
            }
            else
            {
                // With an IP, reads the settings over TCP from ip:port, then either opens the IO
                // setting dialog or opens remote setting on a serial server.
                TestHelper.OutputMsg("GetNetWorkDeviceSettingDataByTcp", true);
                // The loading overlay stays up until one of the branches below stops it.
                StartShowLoading();
                DeviceSettingManager.Single.GetNetWorkDeviceSettingDataByTcp(ip, port,
                    (info, data) =>
                    {
                        // Remote setting needs a virtual-device config with a model name. It calls
                        // OpenRemoteSetting(ip, port), reads the detail object with an empty MAC
                        // and true, and opens the setting window with RemoteIP, RemotePort and
                        // IsRemoteSetting set. CloseRemoteSetting runs when that window closes, or
                        // when the detail read fails. Without a usable config nothing opens, but
                        // loading still stops.
                        Action openRemoteSetting = () =>
                        {
                            var dModel = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig((int)info.dwModel);
                            if (dModel != null && !string.IsNullOrEmpty(dModel.DeviceModelName))
                            {
                                TestHelper.OutputMsg(string.Format("打开串口服务器远程设置IP：{0} 端口：{1}", ip, port), true);
                                if (LanraBex.Windows.Common.DeviceSettingManager.Singleton.OpenRemoteSetting(ip, port))
                                {
                                    // The network calls run on the callback's thread; only the UI
                                    // work goes through the dispatcher.
                                    var deviceInfo = LanraBex.Windows.Common.DeviceSettingManager.Singleton.GetDeviceDetailInfo("", true);
                                    Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        if (deviceInfo == null)
                                        {
                                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.GetDataFailed"));
                                            LanraBex.Windows.Common.DeviceSettingManager.Singleton.CloseRemoteSetting();
                                            return;
                                        }
                                        deviceInfo.RemoteIP = ip;
                                        deviceInfo.RemotePort = port;
                                        deviceInfo.IsRemoteSetting = true;
                                        if (deviceInfo.ModelId == 599)
                                        {
                                            new LanraBexM208SettingWindow(deviceInfo).ShowDialog(
                                                new EventHandler<UiWindowStateChangedEventArgs>((sender, args) =>
                                                {
                                                    LanraBex.Windows.Common.DeviceSettingManager.Singleton.CloseRemoteSetting();
                                                }),
                                                false,
                                                false);
                                        }
                                        else
                                        {
                                            new LanraBexDeviceSettingWindow(deviceInfo).ShowDialog(
                                                new EventHandler<UiWindowStateChangedEventArgs>((sender, args) =>
                                                {
                                                    LanraBex.Windows.Common.DeviceSettingManager.Singleton.CloseRemoteSetting();
                                                }),
                                                false,
                                                false);
                                        }
                                    }), null);
                                }
                                else
                                {
                                    Dispatcher.BeginInvoke(new Action(() =>
                                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.GetDataFailed"))), null);
                                }
                            }
                            Dispatcher.BeginInvoke(new Action(() => StopShowLoading()), null);
                        };
                        // A model whose IO model string is just its number is treated as not an IO
                        // model, and the remote-setting path is taken even though data arrived.
                        if (data != null)
                        {
                            var ret = DeviceModelManager.Single.GetDeviceModelString((int)info.dwModel);
                            //串口服务器转换模块
                            if (ret == info.dwModel.ToString())
                            {
                                openRemoteSetting();
                                return;
                            }
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // Builds a NetDevice from the reply on the UI thread. The name is
                                // decoded as GBK with every NUL removed, so a zero-padded name
                                // field yields just its text.
                                var netDevice = new NetDevice();
                                netDevice.Name = Encoding.GetEncoding("GBK").GetString(info.szName).Replace("\0", "");
                                netDevice.MACAddress = DeviceDataParse.BytesToMACString(info.byMac);
                                netDevice.IPAddress = DeviceDataParse.UIntToIPString(info.dwIP);
                                netDevice.MainVersion = DeviceDataParse.UShortToVersionString(info.wVersion1);
                                netDevice.SubVersion = DeviceDataParse.UShortToVersionString(info.wVersion2);
                                netDevice.ModelId = (int)info.dwModel;
                                netDevice.Mode = DeviceModelManager.Single.GetDeviceModelString((int)info.dwModel);
                                netDevice.DeviceType = DeviceTypeEnum.NetWorkDevice;
                                netDevice.DevicePointList = DevicePointConfigManager.Single.GetDevicePointList((int)info.dwModel);

                                NetDeviceSetting(netDevice,data,ip,port);
                                StopShowLoading();
                            }), null);
                            return;
                        }
                        // With no data, the serial-server path is tried as well.
                        openRemoteSetting();
                    });
            }
        }
        private void NetDeviceSetting(NetDevice netDevice, byte[] data,string ip,int port)
        {
            // Logs the length, then on the UI thread opens DeviceSettingDialog only for the listed
            // block lengths. It passes the device, the block, and the remote IP and port, which
            // are empty and 0 on the UDP path. Any other length, e.g. 700, does nothing and shows
            // nothing; a null block shows the read-failed message.
            TestHelper.OutputMsg(string.Format("IP：{0} 设置数据长度：{1}", ip, data == null ? 0 : data.Length), true);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (data != null)
                {
                    switch (data.Length)
                    {
                        case 127:
                        case 140:
                        case 192:
                        case 208:
                        case 252:
                        case 256:
                        case 264:
                        case 452:
                        case 468:
                        case 472:
                        case 476:
                        case 524:
                        case 528:
                        case 548:
                        case 660:
                        case 680:
                        case 684:
                        case 704:
                        case 768:
                        case 836:
                        case 840:
                        case 864:
                        case 1404:
                            {
                                DeviceSettingDialog dSettingDg = new DeviceSettingDialog();
                                //初始化默认值
                                dSettingDg.Init(netDevice, data);
                                dSettingDg.IP = ip;
                                dSettingDg.Port = port;
                                dSettingDg.ShowDialog();
                            }
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.GetDataFailed"));
                }
            }), null);
        }
        private void SerialDeviceSetting()
        {
            // Serial-mode settings. IO devices open the setting dialog with the point list
            // currently shown, which ShowDevicePoint binds as a List<DevicePointModel>; a missing
            // list opens nothing. DTU devices are written directly through DTUDeviceSearchHelper.
            if (m_CurrentSelectedDevice != null && m_CurrentSelectedDevice is SerialPortDevice)
            {
                if (m_CurrentSelectedDevice.DeviceClass == SyvoroClass.IO)
                {
                    if (dgvDevicePointList.ItemsSource != null)
                    {
                        var deviceList = (dgvDevicePointList.ItemsSource) as List<DevicePointModel>;
                        if (deviceList != null)
                        {
                            new WelneTro.DeviceManagerTool.Dialog.SerialPortDeviceSettingDialog(m_CurrentSelectedDevice as SerialPortDevice, deviceList).ShowDialog();
                        }
                    }
                }
                else if (m_CurrentSelectedDevice.DeviceClass == SyvoroClass.DTU)
                {
                    var device = m_CurrentSelectedDevice as SerialPortDevice;
                    DTUDeviceSearchHelper.Single.SetDTUDevice(device);
                }
            }
        }

        private void SettingPassword_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The password buttons act on network-type NetDevices in network mode and on DTU
            // devices in serial mode. Cascaded children (SerialPortDevice type) and other serial
            // devices are skipped, which matches what EnableSetting enables.
            if (rbSearchNetWorkDevice.IsChecked.Value)
            {
                TreeNode node = _tree.SelectedItem as TreeNode;
                if (node != null)
                {
                    NetDevice netDevice = node.Tag as NetDevice;
                    if (netDevice != null && netDevice.DeviceType == DeviceTypeEnum.NetWorkDevice)
                    {
                        new SettingDevicePasswordDialog(netDevice).ShowDialog();
                    }
                }
            }
            else
            {
                var device = dgvSerialPortDeviceList.SelectedItem as SerialPortDevice;
                if (device != null && device.DeviceClass == SyvoroClass.DTU)
                {
                    new SettingDevicePasswordDialog(device).ShowDialog();
                }
            }

        }

        private void ClearPassword_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same device rules as SettingPassword_PreviewMouseDown, opening the clear-password
            // dialog instead.
            if (rbSearchNetWorkDevice.IsChecked.Value)
            {
                TreeNode node = _tree.SelectedItem as TreeNode;
                if (node != null)
                {
                    NetDevice netDevice = node.Tag as NetDevice;
                    if (netDevice != null && netDevice.DeviceType == DeviceTypeEnum.NetWorkDevice)
                    {
                        new ClearDevicePasswordDialog(netDevice).ShowDialog();
                    }
                }
            }
            else
            {
                var device = dgvSerialPortDeviceList.SelectedItem as SerialPortDevice;
                if (device != null && device.DeviceClass == SyvoroClass.DTU)
                {
                    new ClearDevicePasswordDialog(device).ShowDialog();
                }
            }
        }

        private void ResetController_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Sends the model's restore commands to the selected serial device after confirmation.
            // It needs a point config with CanRestore, the same check EnableReset uses for the
            // button; otherwise it returns silently.
            var device = m_CurrentSelectedDevice as SerialPortDevice;
            if (device == null) return;
            var configInfo = DevicePointConfigManager.Single.GetDevicePointConfigInfo(device.ModelId);
            if (configInfo == null) return;
            if (!configInfo.CanRestore) return;
            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ConfirmResetDevice"), MultiLanguageHelper.GetMultiLanguage("Common.AppTitle"), UiMessageButtons.OKAndCanel,
                re =>
                {
                    if (re == LanraBex.Windows.DialogResult.OK)
                    {
                        // The connection comes from GetSerialPortConnectHandle at 9600 8N1 and is
                        // closed below on every path where it opened.
                        GetSerialPortConnectHandle(device.Com, serialPortConnectHandle =>
                        {
                            if (KonNaDAPI.KanNaDHandleIsTrue(serialPortConnectHandle))
                            {
                                // Reconfigures the connection to the device's own settings as
                                // "S:baud,P,data,stop", where P is the first letter of the parity
                                // string. Appending "N" first makes a null or empty parity string
                                // give N.
                                var ret = LanraBex.DeviceAPI.KonNaDAPI.SetConnectOptW(serialPortConnectHandle, string.Format("S:{0},{1},{2},{3}", device.Baudrate,
                                    (SerialPortCommonManager.Single.GetParityString(Convert.ToInt32(device.Parity)) + "N").Substring(0, 1), device.DataBit, device.StopBit));
                                if (ret == 0)
                                {
                                    // Creates a device handle for the model and RS-485 address and
                                    // binds it to the connection. The device handle is closed
                                    // after the commands.
                                    var serialPortDeviceHandle = KonNaDAPI.CreateSerialPortDevice(device.ModelId, device.Address485, serialPortConnectHandle);
                                    if (KonNaDAPI.KanNaDHandleIsTrue(serialPortDeviceHandle))
                                    {

                                        int ret1 = KonNaDAPI.BindDeviceAndConnect(serialPortDeviceHandle, serialPortConnectHandle, 1);
                                        if (ret1 == 0)
                                        {
                                            var item = new ItemData("Restore");
                                            item.DevicePointConfigInfo = configInfo;
                                            var content = MultiLanguageHelper.GetMultiLanguage("Common.ResetDevice");
                                            int p = 0;
                                            int val = 0;
                                            int successCount = 0;
                                            // Sends each buffer of the "Restore" item with its
                                            // command, address and count and a 1000 ms timeout. It
                                            // stops at the first non-zero return, shows a failure
                                            // message and writes the code to the output list.
                                            foreach (var bs in item.Buffers)
                                            {
                                                val = KonNaDAPI.SyncModbusCmd(serialPortDeviceHandle, item.Command, item.Address, item.AddressCount, bs, bs.Length, ref p, 1000);
                                                successCount++;
                                                if (val != 0)
                                                {
                                                    Dispatcher.BeginInvoke(new Action<string>(mess =>
                                                    {
                                                        UiMessageBox.ShowDialog(mess);
                                                    }), string.Format("{0}{1}", content, MultiLanguageHelper.GetMultiLanguage("Common.Failed")));
                                                    OutputMsg(MultiLanguageHelper.GetMultiLanguage("Common.WriteSafeguardRegisterResult") + val.ToString());
                                                    break;
                                                }
                                            }
                                            if (successCount == item.Buffers.Length)
                                            {
                                                Dispatcher.BeginInvoke(new Action<string>(mess =>
                                                {
                                                    UiMessageBox.ShowDialog(mess);
                                                }), string.Format("{0}{1}", content, MultiLanguageHelper.GetMultiLanguage("Common.Succeed")));
                                            }
                                        }
                                        else
                                        {
                                            OutputMsg(MultiLanguageHelper.GetMultiLanguage("Common.BindingSubDeviceFailed") + ret1.ToString());
                                        }
                                        KonNaDAPI.CloseKndHandle(serialPortDeviceHandle);
                                    }
                                    else
                                    {
                                        OutputMsg(MultiLanguageHelper.GetMultiLanguage("Common.CreateDeviceObjectFailed"));
                                    }
                                }
                                else
                                {
                                    OutputMsg(MultiLanguageHelper.GetMultiLanguage("Common.SettingConnectFailed") + ret.ToString());
                                }
                                // Closed on every path where the handle was valid, whether or not
                                // the restore commands ran.
                                LanraBex.DeviceAPI.KonNaDAPI.CloseKndHandle(serialPortConnectHandle);
                            }
                            else
                            {
                                // An invalid handle is only written to the output list; no message
                                // box appears.
                                OutputMsg(MultiLanguageHelper.GetMultiLanguage("Common.GetSerialPortConnectFailed") + serialPortConnectHandle.ToString());
                            }
                        });
                    }
                });

        }

        private void btnSearchDevice_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            //检查鼠标按下时是否处于按钮中
            Button btn = sender as Button;
            if (btn != null)
            {
                Point p = Mouse.GetPosition(btn);
                if (p.X < 0 || p.Y < 0 || p.X > btn.ActualWidth || p.Y > btn.ActualHeight) return;
            }
            if (cbAutoRefresh.IsChecked.Value)
            {
                // Starting a search stops auto-refresh by clearing m_IsAutoRefresh; the checkbox
                // itself stays checked.
                m_IsAutoRefresh = false;
                btnRefresh.IsEnabled = true;
            }
            //清空列表
            var model = new NetDeviceModel();
            _tree.Model = model;
            EnableSetting();

            // The button stays disabled until the last step of the chain below re-enables it.
            btnSearch.IsEnabled = false;
            int index = 1;
            Dictionary<string, NetDevice> macList = new Dictionary<string, NetDevice>();
            StartShowLoading();
            SearchNetWorkDevice((deviceInfo, port, id) =>
            {
                try
                {
                    var info = deviceInfo;
                    var ret = DeviceModelManager.Single.GetDeviceModelString((int)info.dwModel);
                    //串口服务器转换模块
                    var model1 = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig((int)info.dwModel);

                    TestHelper.OutputMsg(string.Format("搜索到IO设备，Model:{0} type:{1}", info.dwModel.ToString("X"), model1 == null ? 0 : model1.IOType), true);
                    // An IO result is added only if its model is in the IO catalogue and its
                    // virtual-device config, if any, is not IOType 1. IOType 1 models come in
                    // through the virtual-device search and get their points there.
                    if (ret != info.dwModel.ToString())
                    {
                        if (model1 == null || model1.IOType != 1)
                        {
                            var netDevice = new NetDevice();
                            netDevice.DeviceClass = SyvoroClass.IO;
                            netDevice.DeviceIndex = index;
                            netDevice.Name = Encoding.GetEncoding("GBK").GetString(info.szName).Replace("\0", "");
                            netDevice.MACAddress = DeviceDataParse.BytesToMACString(info.byMac);
                            netDevice.IPAddress = DeviceDataParse.UIntToIPString(info.dwIP);
                            netDevice.MainVersion = DeviceDataParse.UShortToVersionString(info.wVersion1);
                            netDevice.SubVersion = DeviceDataParse.UShortToVersionString(info.wVersion2);
                            netDevice.ModelId = (int)info.dwModel;
                            netDevice.Mode = ret;
                            netDevice.DeviceType = DeviceTypeEnum.NetWorkDevice;
                            netDevice.Port = port;
                            netDevice.Id = id;
                            //获取设备点对象
                            netDevice.DevicePointList = DevicePointConfigManager.Single.GetDevicePointList((int)info.dwModel);
                            model.Root.Children.Add(netDevice);
                            index++;
                            // Indexer assignment, so a repeated MAC replaces the earlier entry
                            // instead of throwing; SearchNetWorkDevice already drops repeated
                            // MACs.
                            macList[netDevice.MACAddress.ToLower()] = netDevice;
                            TestHelper.OutputMsg(string.Format("搜索到IO设备：{0} 数量：{1}", netDevice.MACAddress.ToLower(), macList.Count), true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    TestHelper.OutputMsg("处理IO设备搜索结果出错：" + ex.ToString(), true);
                }
            }, () =>
            {
                TestHelper.OutputMsg(string.Format("搜索到IO设备数量：{0}", macList.Count), true);
                TestHelper.OutputMsg("开始搜索串口服务器",true);
                //搜索虚拟串口设备
                LanraBexDeviceSearchHelper.Single.SearchDevice(lanrabexDeviceList =>
                {
                    try
                    {
                        TestHelper.OutputMsg(string.Format("搜索到串口服务器数量：{0}", lanrabexDeviceList == null ? 0 : lanrabexDeviceList.Count), true);
                        if (lanrabexDeviceList != null && lanrabexDeviceList.Count != 0)
                        {
                            foreach (var info in lanrabexDeviceList)
                            {
                                // Virtual-device MACs arrive with dots and are turned back into
                                // colon form so they match the IO entries in macList.
                                var mac = info.MAC.Replace('.', ':');
                                NetDevice netDevice = null;
                                // A virtual device whose MAC an IO device already used is logged
                                // and skipped. Devices added here get CanSearch false.
                                if (!macList.TryGetValue(mac.ToLower(), out netDevice))
                                {
                                    TestHelper.OutputMsg(string.Format("添加串口服务器设备，MAC：{0} IP：{1} 型号：{2}", mac,info.IP, info.ModelId), true);
                                    netDevice = new NetDevice();
                                    netDevice.DeviceClass = SyvoroClass.LANRABEX;
                                    netDevice.DeviceIndex = index;
                                    netDevice.Name = info.Name;
                                    netDevice.MACAddress = mac;
                                    netDevice.IPAddress = info.IP;
                                    netDevice.MainVersion = info.Version;
                                    netDevice.SubVersion = "";
                                    netDevice.ModelId = (int)info.ModelId;
                                    netDevice.Mode = info.Model;
                                    netDevice.DeviceType = DeviceTypeEnum.NetWorkDevice;
                                    netDevice.Port = info.RemotePort;
                                    netDevice.CanSearch = false;

                                    //自定义IO
                                    var ioModel = LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig((int)info.ModelId);
                                    // IOType 1 models also get a point list, so they can be
                                    // refreshed like IO devices.
                                    if (ioModel != null && ioModel.IOType == 1)
                                    {
                                        netDevice.DevicePointList = DevicePointConfigManager.Single.GetDevicePointList(netDevice.ModelId);
                                    }
                                    model.Root.Children.Add(netDevice);
                                    index++;
                                    macList.Add(mac.ToLower(), netDevice);
                                }
                                else
                                {
                                    TestHelper.OutputMsg(string.Format("搜索到重复的串口服务器，MAC：{0} IP：{1} 型号：{2}", mac, info.IP, info.ModelId), true);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TestHelper.OutputMsg("处理串口服务器搜索结果出错：" + ex.ToString(), true);
                    }
                    // A separate try, so a failure in the virtual-device step still lets
                    // registered client devices be added.
                    try
                    {
                        //搜索作为客户端连接主动注册到服务器的设备
                        var netDevices = ServerCommunicationManager.Single.SearchDevice();
                        if (netDevices != null && netDevices.Count != 0)
                        {
                            foreach (var item in netDevices)
                            {
                                // Registered devices already found by either search are skipped by
                                // lowercase MAC.
                                if (!macList.ContainsKey(item.MACAddress.ToLower()))
                                {
                                    item.DeviceIndex = index;
                                    model.Root.Children.Add(item);
                                    index++;
                                    macList.Add(item.MACAddress.ToLower(), item);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TestHelper.OutputMsg("搜索作为客户端的设备出错：" + ex.ToString(), true);
                    }

                    // The button and overlay are restored here, whatever the earlier steps did.
                    btnSearch.IsEnabled = true;
                    StopShowLoading();
                });
            });
        }

        private void SearchNetWorkDevice(Action<SearchNetworkDeviceInfo, int, int> action, Action finishedAction = null)
        {
            // Runs a UDP broadcast search on a pool thread with ports 21677 and 21678, option
            // string "T:1000,500" and 1000 ms, reading up to 255 results. Results for models
            // outside the IO catalogue, model 4370 and repeated MACs are skipped. Each kept result
            // goes to action on the UI thread with port 502 and id 255, and finishedAction then
            // runs on the UI thread on every path.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                var keyList = new List<string>();
                SearchNetworkDeviceInfo[] devices = new SearchNetworkDeviceInfo[255];
                int searchCount = 0;
                try
                {
                    var udpHandle = KonNaDAPI.CreateUdpConnectW(21677, 21678, null, null, 0);
                    if (KonNaDAPI.KanNaDHandleIsTrue(udpHandle))
                    {
                        int op = KonNaDAPI.SetConnectOptW(udpHandle, "T:1000,500");
                        if (op == 0)
                        {
                            searchCount = KonNaDAPI.C2000_SearchNetworkDevice(udpHandle, devices, devices.Length, 1000);
                        }
                        // The handle is closed before the results are processed; only the filled
                        // array is used afterwards.
                        KonNaDAPI.CloseKndHandle(udpHandle);
                        TestHelper.OutputMsg(string.Format("搜索到设备数量：{0} udp:{1} op:{2}", searchCount, udpHandle, op), true);
                        if (searchCount > 0)
                        {
                            for (int i = 0; i < searchCount; i++)
                            {
                                //获取搜索到的设备
                                var searchInfo = devices[i];
                                var isDevice = DeviceModelManager.Single.GetDeviceModelString((int)searchInfo.dwModel);
                                //串口服务器
                                if (isDevice == searchInfo.dwModel.ToString() || searchInfo.dwModel == 4370)
                                {
                                    continue;
                                }

                                var mac = DeviceDataParse.BytesToMACString(searchInfo.byMac);
                                var ip = DeviceDataParse.UIntToIPString(searchInfo.dwIP);
                                if (!keyList.Contains(mac))
                                {
                                    TestHelper.OutputMsg(string.Format("开始获取设置数据，MAC，型号：{0} MAC：{1} IP：{2}", searchInfo.dwModel, mac, ip), true);
                                    keyList.Add(mac);
                                    int port = 502;
                                    int id = 255;
                                    if (action != null)
                                    {
                                        TestHelper.OutputMsg(string.Format("添加搜索设备，型号：{0} MAC：{1}", searchInfo.dwModel, mac), true);
                                        // Dispatcher.Invoke blocks the worker until action
                                        // returns, so results reach the UI in search order and all
                                        // of them before finishedAction.
                                        Dispatcher.Invoke(new Action(() =>
                                        {
                                            action.Invoke(searchInfo, port, id);
                                        }), null);
                                    }
                                }
                                else
                                {
                                    TestHelper.OutputMsg(string.Format("搜索到重复的MAC，型号：{0} MAC：{1} IP：{2}", searchInfo.dwModel, mac, ip), true);
                                }
                            }
                        }
                    }
                    else
                    {
                        TestHelper.OutputMsg(string.Format("搜索到IO设备失败，创建UDP句柄失败：{0}", udpHandle), true);
                    }
                }
                catch (Exception ex)
                {
                    // Errors here go to the output list through OutputMsg; finishedAction still
                    // runs below.
                    OutputMsg(string.Format("{0}，{1}：{2}", MultiLanguageHelper.GetMultiLanguage("Common.SearchNetDeviceError"), MultiLanguageHelper.GetMultiLanguage("Common.Reason"), ex.Message));
                }
                if (finishedAction != null)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        finishedAction.Invoke();
                    }), null);
                }
            });
        }

        private void btnSearchSerialPort_Click(object sender, RoutedEventArgs e)
        {
            //检查鼠标按下时是否处于按钮中
            Button btn = sender as Button;
            if (btn != null)
            {
                Point p = Mouse.GetPosition(btn);
                if (p.X < 0 || p.Y < 0 || p.X > btn.ActualWidth || p.Y > btn.ActualHeight) return;
            }
            // Incremented before anything else, so even a stop click invalidates the running
            // search's nowIndex.
            m_SearchSerialPortIndex++;
            if (m_IsSearchSerialPortDevice)
            {
                m_IsSearchSerialPortDevice = false;
                btnSearchSerialPort.Content = MultiLanguageHelper.GetMultiLanguage("Common.Search");
                // Stopping also closes the DTU helper, which may be in the middle of a search.
                DTUDeviceSearchHelper.Single.Close();
                return;
            }
            // Port 0 is refused here, so a search started from this button always covers a single
            // port.
            if (SerialPortParam == null || SerialPortParam.Com == 0)
            {
                MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.PleaseSelectCom"));
                return;
            }
            var nowIndex = m_SearchSerialPortIndex;
            if (cbAutoRefresh.IsChecked.Value)
            {
                m_IsAutoRefresh = false;
                btnRefresh.IsEnabled = true;
            }
            var searchParam = SerialPortParam;
            string baudrateString = "";
            // Maps the chosen baud code to its text; an unknown code leaves "".
            foreach (var item in SerialPortCommonManager.Single.GetBaudrateCodeList())
            {
                if (item.Key == searchParam.Baudrate)
                {
                    baudrateString = item.Value;
                    break;
                }
            }
            string parityString = SerialPortCommonManager.Single.GetParityString(searchParam.Parity);
            // The list is cleared and buttons are updated before the worker starts; keyList drops
            // repeated "port-address" pairs, e.g. "3-1" for address 1 on COM3.
            dgvSerialPortDeviceList.Items.Clear();
            EnableSetting();
            int index = 1;
            TestHelper.OutputMsg("开始搜索串口IO设备.", true);
            List<string> keyList = new List<string>();
            btnSearchSerialPort.Content = MultiLanguageHelper.GetMultiLanguage("Common.StopSearch");
            m_IsSearchSerialPortDevice = true;
            int searchDeviceCount = 0;
            //搜索串口设备
            SearchSerialPortDevice(searchParam.Com, searchParam.Baudrate, baudrateString, searchParam.DataBit, searchParam.StopBit, parityString, searchParam.StartAddress, searchParam.EndAddress, (uint)searchParam.TimeOut, searchParam.SearchProtocolTypeList, searchParam.StopSearchingWhenSearchOne, (comIndex, devices, count) =>
            {
                // Results from an older search are dropped both before and during processing.
                if (nowIndex != m_SearchSerialPortIndex) return;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        if (count > 0 && devices != null)
                        {
                            int dataBit = searchParam.DataBit;
                            int stopBit = searchParam.StopBit;
                            var baudrateList = SerialPortCommonManager.Single.GetBaudrateCodeList();
                            for (int i = 0; i < count; i++)
                            {
                                if (nowIndex != m_SearchSerialPortIndex) return;
                                if (devices.Length > i)
                                {
                                    string key = string.Format("{0}-{1}", comIndex, devices[i].nAddress485);
                                    if (!keyList.Contains(key))
                                    {
                                        keyList.Add(key);
                                        var device = new SerialPortDevice();
                                        device.DeviceIndex = index++;
                                        device.Com = comIndex;
                                        device.Address485 = devices[i].nAddress485;
                                        // Model 5900 takes its baud rate from the search
                                        // parameters. Other models map their reported code, which
                                        // the worker replaced with the list key it searched at.
                                        // Find returns a default pair with a null Value when
                                        // nothing matches, and Convert.ToInt32(null) gives 0, so
                                        // an unknown code shows baud 0.
                                        if (devices[i].wModel == 5900)
                                        {
                                            var item = baudrateList.Find(tempItem =>
                                            {
                                                if (tempItem.Key == searchParam.Baudrate)
                                                {
                                                    return true;
                                                }
                                                return false;
                                            });
                                            device.Baudrate = Convert.ToInt32(item.Value == "" ? "0" : item.Value);
                                        }
                                        else
                                        {
                                            var item = baudrateList.Find(tempItem =>
                                            {
                                                if (tempItem.Key == devices[i].nBaudrate)
                                                {
                                                    return true;
                                                }
                                                return false;
                                            });
                                            device.Baudrate = Convert.ToInt32(item.Value == "" ? "0" : item.Value);
                                        }
                                        // Parity, data bits and stop bits always come from the
                                        // search parameters, not from the device.
                                        device.Parity = searchParam.Parity.ToString();
                                        device.DataBit = dataBit;
                                        device.StopBit = stopBit;
                                        // The sub-device model string is used first; if it is only
                                        // the number, the IO model string is used instead.
                                        device.ModelString = DeviceModelManager.Single.GetSubDeviceModelString((int)devices[i].wModel);
                                        if (device.ModelString == devices[i].wModel.ToString())
                                        {
                                            device.ModelString = DeviceModelManager.Single.GetDeviceModelString((int)devices[i].wModel);
                                        }
                                        device.ModelId = devices[i].wModel;
                                        device.Name = devices[i].szName;
                                        device.Version = DeviceDataParse.UShortToVersionString(devices[i].wVersion);
                                        //获取设备点列表
                                        device.DevicePointList = DevicePointConfigManager.Single.GetDevicePointList((int)devices[i].wModel);
                                        searchDeviceCount++;
                                        dgvSerialPortDeviceList.Items.Add(device);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TestHelper.OutputMsg(ex.ToString(), true);
                    }
                }), null);
            }, () =>
            {
                TestHelper.OutputMsg("搜索串口IO设备完成.", true);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // On completion, a search with stop-on-first set that found something ends
                    // here. Otherwise, when the baud text is numeric, one follow-up search runs:
                    // DTU when the protocol list is null, empty or contains 2, else Lora when it
                    // contains 1. Example: list {0, 1} skips DTU and searches Lora, while list {1,
                    // 2} searches DTU only.
                    if (nowIndex != m_SearchSerialPortIndex) return;
                    //搜索到一个则退出
                    if (searchDeviceCount > 0 && searchParam.StopSearchingWhenSearchOne)
                    {
                        m_IsSearchSerialPortDevice = false;
                        btnSearchSerialPort.Content = MultiLanguageHelper.GetMultiLanguage("Common.Search");
                    }
                    else
                    {
                        //开始Dtu搜索
                        int baudrate = 0;
                        if (int.TryParse(baudrateString, out baudrate))
                        {
                            //搜索DTU
                            if (searchParam.SearchProtocolTypeList == null || searchParam.SearchProtocolTypeList.Count == 0 || searchParam.SearchProtocolTypeList.Contains(2))
                            {
                                DTUDeviceSearchHelper.Single.SearchDevice(searchParam.Com, baudrate, searchParam.DataBit, searchParam.StopBit, searchParam.Parity, device =>
                                {
                                    Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        if (nowIndex != m_SearchSerialPortIndex) return;
                                        if (device != null)
                                        {
                                            device.DeviceIndex = index++;
                                            dgvSerialPortDeviceList.Items.Add(device);
                                        }
                                        // The DTU callback ends the search whether or not a device
                                        // was returned.
                                        m_IsSearchSerialPortDevice = false;
                                        btnSearchSerialPort.Content = MultiLanguageHelper.GetMultiLanguage("Common.Search");
                                    }), null);
                                });
                            }
                            //搜索Lora
                            else if (searchParam.SearchProtocolTypeList == null || searchParam.SearchProtocolTypeList.Count == 0 || searchParam.SearchProtocolTypeList.Contains(1))
                            {
                                DeviceHelper.Instance.SearchDevice("COM" + searchParam.Com.ToString(), baudrate, searchParam.DataBit, searchParam.StopBit, searchParam.Parity, searchParam.StartAddress, searchParam.EndAddress,
                                (result, list) =>
                                {
                                    // The Lora callback updates the button and list directly,
                                    // without going through the dispatcher.
                                    m_IsSearchSerialPortDevice = false;
                                    btnSearchSerialPort.Content = MultiLanguageHelper.GetMultiLanguage("Common.Search");
                                    if (result && list != null)
                                    {
                                        foreach (var info in list)
                                        {
                                            SerialPortDevice device = new SerialPortDevice();
                                            device.DeviceIndex = index++;
                                            device.DeviceClass = SyvoroClass.Lora;
                                            device.Com = searchParam.Com;
                                            device.Address485 = (ushort)info.Address;
                                            device.Baudrate = baudrate;
                                            device.Parity = searchParam.Parity.ToString();
                                            device.DataBit = searchParam.DataBit;
                                            device.StopBit = searchParam.StopBit;
                                            device.ModelString = DeviceModelManager.Single.GetSubDeviceModelString(info.ModelId);
                                            device.ModelId = info.ModelId;
                                            device.LoraType = info.DeviceType;
                                            device.Name = "";
                                            device.Version = "";
                                            //获取设备点列表
                                            device.DevicePointList = DevicePointConfigManager.Single.GetDevicePointList(info.ModelId);

                                            // Point index 5 carries the Lora type. Removing the
                                            // handler before adding it leaves one subscription
                                            // even when the same point object was handled before.
                                            var devicePoint = device.DevicePointList.Find(point =>
                                            {
                                                if (point.DevicePointIndex == 5)
                                                {
                                                    return true;
                                                }
                                                return false;
                                            });
                                            if (devicePoint != null)
                                            {
                                                devicePoint.PropertyChanged -= LoraTypeDevicePoint_PropertyChanged;
                                                devicePoint.PropertyChanged += LoraTypeDevicePoint_PropertyChanged;
                                            }
                                            dgvSerialPortDeviceList.Items.Add(device);

                                        }
                                    }
                                });
                            }
                            else
                            {
                                // Neither DTU nor Lora is selected, so the search ends here.
                                m_IsSearchSerialPortDevice = false;
                                btnSearchSerialPort.Content = MultiLanguageHelper.GetMultiLanguage("Common.Search");
                            }
                        }
                        else
                        {
                            m_IsSearchSerialPortDevice = false;
                            btnSearchSerialPort.Content = MultiLanguageHelper.GetMultiLanguage("Common.Search");
                        }
                    }
                }), null);
            }, nowIndex);
        }
        private void SearchSerialPortDevice(int com, int baudRateKey, string baudRateValue, int dataBit, int stopBit,
            string parityString, int startAddress, int endAddress, uint timeOut, List<int> searchProtocolTypeList,
            bool stopSearch, Action<int, SearchSerialPortDeviceInfo[], int> action, Action searchFinished
            , int currentSearchIndex)
        {
            // Takes the first letter of the parity text as the option letter, using "N" when the
            // text is blank, and runs the sweep on a pool thread. An exception is reported and
            // searchFinished is still called.
            string parity = "N";
            if (!string.IsNullOrWhiteSpace(parityString))
            {
                parity = parityString.Substring(0, 1);
            }
            ThreadPool.QueueUserWorkItem(obj =>
            {
                try
                {
                    int startCom = com;
                    int endCom = com;
                    // Port 0 widens the sweep to ports 1 through 255.
                    if (com == 0)
                    {
                        startCom = 1;
                        endCom = 255;
                    }
                    SearchSerialPortDeviceFon(startCom, endCom, baudRateKey, baudRateValue, parity, dataBit, stopBit,
                        timeOut, startAddress, endAddress, searchProtocolTypeList, stopSearch, action, searchFinished, currentSearchIndex);
                }
                catch (Exception ex)
                {
                    OutputMsg(MultiLanguageHelper.GetMultiLanguage("Common.SearchSerialPortError") + ex.Message);
                    if (searchFinished != null)
                    {
                        searchFinished.Invoke();
                    }
                }
            });
        }

        private void SearchSerialPortDeviceFon(int com, int endCom, int baudRateKey, string baudRateValue, string parity, int dataBit, int stopBit,
            uint timeOut, int startAddress, int endAddress, List<int> searchProtocolTypeList, bool stopSearch,
            Action<int, SearchSerialPortDeviceInfo[], int> action, Action searchFinished, int currentSearchIndex)
        {
            // Searches one COM port, then calls itself for the next. The connection opens at 9600
            // 8N1 and is reconfigured for each baud rate in turn: every list entry when
            // baudRateKey is -1, skipping entries whose key is -1. Each address from startAddress
            // to endAddress is probed for IO devices and then Lora devices, and found devices go
            // to action asynchronously.
            if (com > endCom)
            {
                //完成搜索
                if (searchFinished != null)
                {
                    // Past the last port, completion is raised asynchronously.
                    searchFinished.BeginInvoke(null, null);
                }
                return;
            }

            // A cancelled search returns here without calling searchFinished.
            if (m_SearchSerialPortIndex != currentSearchIndex) return;
            TestHelper.OutputMsg("开始打开串口：" + com.ToString(), true);
            GetSerialPortConnectHandle(com, serialPortConnectHandle =>
            {
                int searchDeviceCount = 0;
                TestHelper.OutputMsg("打开串口：" + com.ToString() + ",结果：" + serialPortConnectHandle.ToString(), true);
                // Searching happens only when the port opened and the search is still current; the
                // handle is closed below either way.
                if (KonNaDAPI.KanNaDHandleIsTrue(serialPortConnectHandle) && currentSearchIndex == m_SearchSerialPortIndex)
                {
                    try
                    {
                        var searchBaudrateList = new List<KeyValuePair<int, string>>();
                        if (baudRateKey == -1)
                        {
                            searchBaudrateList = SerialPortCommonManager.Single.GetBaudrateCodeList();
                        }
                        else
                        {
                            searchBaudrateList.Add(new KeyValuePair<int, string>(baudRateKey, baudRateValue));
                        }
                        foreach (var baudrateItem in searchBaudrateList)
                        {
                            // Stop-on-first example: a hit at address 3 on COM2 ends the address
                            // loop, skips Lora, breaks out of this baud loop and raises completion
                            // without opening COM3.
                            if (m_SearchSerialPortIndex != currentSearchIndex || (searchDeviceCount > 0 & stopSearch)) break;

                            if (baudrateItem.Key != -1)
                            {
                                int baudrate = Convert.ToInt32(baudrateItem.Value);
                                TestHelper.OutputMsg("开始搜索串口设备，波特率：" + baudrate.ToString(), true);
                                #region 搜索IO设备
                                // A failed reconfiguration is reported and only that baud rate is
                                // skipped.
                                int ret = KonNaDAPI.SetConnectOptW(serialPortConnectHandle, string.Format("S:{0},{1},{2},{3}", baudrate, parity, dataBit, stopBit));
                                if (ret == 0)
                                {
                                    #region IO
                                    if (searchProtocolTypeList == null || searchProtocolTypeList.Count == 0 || searchProtocolTypeList.Contains(0))
                                    {
                                        for (int i = startAddress; i <= endAddress; i++)
                                        {
                                            if (m_SearchSerialPortIndex != currentSearchIndex) break;
                                            //1.先搜索自定义和C2000设备
                                            for (int temp = 1; temp >= 0; temp--)
                                            {
                                                if (m_SearchSerialPortIndex != currentSearchIndex) break;
                                                var devices = new SearchSerialPortDeviceInfo[255];
                                                // Each address tries search mode 1 first and then
                                                // mode 0, stopping at the first call that finds
                                                // devices.
                                                int count = KonNaDAPI.SearchSerialPortDevice(serialPortConnectHandle, devices, devices.Length, i, i, baudrate, temp, timeOut);
                                                if (count > 0)
                                                {
                                                    searchDeviceCount += count;
                                                    //开始连接搜索到的设备
                                                    for (int foreachIndex = 0; foreachIndex < count; foreachIndex++)
                                                    {
                                                        TestHelper.OutputMsg(string.Format("搜索到设备，型号：{0} 名称：{1} 波特率：{2}", devices[foreachIndex].wModel,
                                                            devices[foreachIndex].szName, devices[foreachIndex].nBaudrate), true);
                                                        // nBaudrate is overwritten with the baud list key so
                                                        // the UI can map it back to a rate.
                                                        devices[foreachIndex].nBaudrate = (ushort)baudrateItem.Key;
                                                    }
                                                    if (action == null) break;
                                                    action.BeginInvoke(com, devices, count, null, null);
                                                    break;
                                                }
                                            }
                                            if (searchDeviceCount > 0 & stopSearch)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    #endregion
                                    #region Lora
                                    if (searchProtocolTypeList == null || searchProtocolTypeList.Count == 0 || searchProtocolTypeList.Contains(1))
                                    {
                                        // Lora probes use at least 2000 ms, e.g. a timeout of 500
                                        // becomes 2000, and each address is tried up to 3 times.
                                        uint tempTimeOut = timeOut;
                                        if (tempTimeOut < 2000)
                                        {
                                            tempTimeOut = 2000;
                                        }
                                        for (int i = startAddress; i <= endAddress; i++)
                                        {
                                            if ((searchDeviceCount > 0 & stopSearch) || m_SearchSerialPortIndex != currentSearchIndex)
                                            {
                                                break;
                                            }
                                            int count = 0;
                                            for (int temp = 0; temp < 3; temp++)
                                            {
                                                if (m_SearchSerialPortIndex != currentSearchIndex) break;

                                                var devices = new SearchSerialPortDeviceInfo[255];
                                                count = KonNaDAPI.SearchSerialPortLoraDevice(serialPortConnectHandle, devices, devices.Length, i, i, baudrate, 1, tempTimeOut);
                                                if (count > 0)
                                                {
                                                    searchDeviceCount += count;
                                                    //开始连接搜索到的设备
                                                    for (int foreachIndex = 0; foreachIndex < count; foreachIndex++)
                                                    {
                                                        TestHelper.OutputMsg(string.Format("搜索到设备，型号：{0} 名称：{1} 波特率：{2}", devices[foreachIndex].wModel,
                                                            devices[foreachIndex].szName, devices[foreachIndex].nBaudrate), true);
                                                        devices[foreachIndex].nBaudrate = (ushort)baudrateItem.Key;
                                                    }
                                                    if (action == null) break;
                                                    action.BeginInvoke(com, devices, count, null, null);
                                                    break;
                                                }
                                            }
                                            if (count > 0 & stopSearch)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    #endregion
                                }
                                else
                                {
                                    OutputMsg(string.Format("SetConnectOptW{0}，{1}：{2}", MultiLanguageHelper.GetMultiLanguage("Common.Failed"), MultiLanguageHelper.GetMultiLanguage("Common.ErrorCode"), ret));
                                }
                                #endregion
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        TestHelper.OutputMsg("处理串口设备搜索结果出错：" + ex.ToString(), true);
                    }
                }
                // Runs for every port, including when the callback received IntPtr.Zero.
                KonNaDAPI.CloseKndHandle(serialPortConnectHandle);
                com++;
                if (searchDeviceCount > 0 & stopSearch)
                {
                    //完成搜索
                    if (searchFinished != null)
                    {
                        searchFinished.BeginInvoke(null, null);
                    }
                    return;
                }
                // GetSerialPortConnectHandle calls back synchronously, so each port adds a nested
                // call; a sweep over ports 1-255 can nest 255 deep.
                SearchSerialPortDeviceFon(com, endCom, baudRateKey, baudRateValue, parity, dataBit, stopBit, timeOut, startAddress, endAddress,
                    searchProtocolTypeList, stopSearch, action, searchFinished, currentSearchIndex);
            });
        }
        private void GetSerialPortConnectHandle(int com, Action<IntPtr> action)
        {
            // Opens a serial connection for the port number (passing 10 through) and sets it to
            // 9600 baud, no parity, 8 data bits, 1 stop bit. On success, action owns the handle
            // and must close it. On failure or exception the handle is closed and action receives
            // IntPtr.Zero. action runs synchronously on the caller's thread.
            try
            {
                bool isSetSerialPortSucceed = false;
                var serialPortConnectHandle = LanraBex.DeviceAPI.KonNaDAPI.CreateSerialPortConnect(com, 10);
                if (LanraBex.DeviceAPI.KonNaDAPI.KanNaDHandleIsTrue(serialPortConnectHandle))
                {
                    //设置串口参数
                    int ret = LanraBex.DeviceAPI.KonNaDAPI.SetConnectOptW(serialPortConnectHandle, "S:9600,N,8,1");
                    if (ret == 0)
                        isSetSerialPortSucceed = true;
                }
                if (isSetSerialPortSucceed)
                {
                    if (action != null)
                        action(serialPortConnectHandle);
                }
                else
                {
                    LanraBex.DeviceAPI.KonNaDAPI.CloseKndHandle(serialPortConnectHandle);
                    if (action != null)
                        action(IntPtr.Zero);
                }
            }
            catch (Exception)
            {
                TestHelper.OutputMsg(string.Format("打开串口{0}失败!", com), true);
                if (action != null)
                    action(IntPtr.Zero);
            }
        }
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Cascade search for the selected network device. It clears the device's children,
            // keeps CanSearch false until the result arrives, and adds each child found under the
            // node, waiting up to 40000 ms.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var node = _tree.SelectedNode;
                if (node != null && node.Tag != null)
                {
                    var device = node.Tag as NetDevice;
                    if (device != null)
                    {
                        device.Children.Clear();
                        device.CanSearch = false;
                        SearchCascadeDevice(node, device.ModelId, device.MACAddress, 40000, (treeNode, cascadeDeviceInfo, count) =>
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                device.CanSearch = true;
                                if (treeNode != null)
                                {
                                    var netDevice = treeNode.Tag as NetDevice;
                                    if (netDevice != null)
                                    {
                                        if (count > 0)
                                        {
                                            for (int index = 0; index < count; index++)
                                            {
                                                var deviceInfo = cascadeDeviceInfo.CascadeDevice[index];
                                                NetDevice childDevice = new NetDevice();
                                                // Children store the RS-485 address in IPAddress,
                                                // are marked SerialPortDevice type and link to their
                                                // parent. CreateCollectCommunication uses
                                                // ParentDevice to reach them through the parent's
                                                // connection.
                                                childDevice.IPAddress = deviceInfo.nAddress485.ToString();
                                                childDevice.ModelId = deviceInfo.dwModel;
                                                childDevice.DeviceType = DeviceTypeEnum.SerialPortDevice;
                                                childDevice.Mode = DeviceModelManager.Single.GetSubDeviceModelString((int)deviceInfo.dwModel);
                                                childDevice.ParentDevice = netDevice;
                                                childDevice.DevicePointList = DevicePointConfigManager.Single.GetDevicePointList((int)deviceInfo.dwModel);
                                                netDevice.Children.Add(childDevice);
                                                // The node is expanded only when at least one child
                                                // was added.
                                                treeNode.IsExpanded = true;
                                            }
                                        }
                                    }
                                }
                            }), null);
                        });
                        
                    }
                }
            }), null);
        }

        private void SearchCascadeDevice(TreeNode treeNode, int mainDeviceType, string mainDeviceMACAddress, uint timeOut, Action<TreeNode, SearchCascadeDeviceInfo, int> action)
        {
            // Tries each local IP in turn on a pool thread. For each it creates a handle for the
            // parent model and MAC and a UDP connection bound to that IP, searches up to 255
            // children, and closes both handles. It stops at the first IP that finds any. action
            // always runs, with count 0 when nothing is found or there is no local IP.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                SearchCascadeDeviceInfo cascadeDeviceInfo = new SearchCascadeDeviceInfo();
                int searchCount = 0;
                IntPtr nvrTcpHandle = IntPtr.Zero;
                IntPtr udpHandle = IntPtr.Zero;
                var localIPList = DeviceSettingManager.Single.GetLocalIPList();
                if (localIPList.Count > 0)
                {
                    foreach (var localIP in localIPList)
                    {
                        try
                        {
                            nvrTcpHandle = KonNaDAPI.CreateNetworkDeviceW((int)mainDeviceType, IntPtr.Zero, mainDeviceMACAddress);
                            if (KonNaDAPI.KanNaDHandleIsTrue(nvrTcpHandle))
                            {
                                udpHandle = KonNaDAPI.CreateUdpConnectW(21677, 21678, localIP, null, 0);
                                if (KonNaDAPI.KanNaDHandleIsTrue(udpHandle))
                                {
                                    searchCount = KonNaDAPI.C2000_SearchCascadeDevice(udpHandle, nvrTcpHandle, ref cascadeDeviceInfo, 255, timeOut);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            OutputMsg(MultiLanguageHelper.GetMultiLanguage("Common.SearchSubDeviceError") + ex.Message);
                            searchCount = 0;
                        }
                        try
                        {
                            if (KonNaDAPI.KanNaDHandleIsTrue(nvrTcpHandle))
                            {
                                KonNaDAPI.CloseKndHandle(nvrTcpHandle);
                            }
                            if (KonNaDAPI.KanNaDHandleIsTrue(udpHandle))
                            {
                                KonNaDAPI.CloseKndHandle(udpHandle);
                            }
                        }
                        catch { }
                        if (searchCount > 0)
                        {
                            break;
                        }
                    }
                }
                if (action != null)
                {
                    action(treeNode, cascadeDeviceInfo, searchCount);
                }
            });
        }

        private void MXTabItemImage_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clears the output log.
            listBoxouput.Items.Clear();
        }
        void rbSearchSerialPortDevice_Checked(object sender, RoutedEventArgs e)
        {
            // Switches to serial mode: shows the serial list and port info, restores the current
            // device from the serial list's selection, updates the buttons and hides the
            // model-specific panels.
            dgvSerialPortDeviceList.Visibility = System.Windows.Visibility.Visible;
            dgvNetWorkDeviceList.Visibility = System.Windows.Visibility.Collapsed;
            spComInfo.Visibility = System.Windows.Visibility.Visible;

            SerialPortDevice device = dgvSerialPortDeviceList.SelectedItem as SerialPortDevice;
            if (device != null)
            {
                m_CurrentSelectedDevice = device;
                ShowDevicePoint(device.DevicePointList, false);
            }
            else
            {
                dgvDevicePointList.ItemsSource = null;
                m_CurrentSelectedDevice = null;
            }
            EnableSetting();
            EnableReset();

            // The bottom margin of gridSearch is 35 when m_Dialog is at most 1024 wide, and 0
            // otherwise.
            if (m_Dialog.Width <= 1024)
            {
                gridSearch.Margin = new Thickness(10, 0, 0, 35);
            }
            else
            {
                gridSearch.Margin = new Thickness(10, 0, 0, 0);
            }
            gridLineDevicePoint.Visibility = System.Windows.Visibility.Visible;
            m_ZigbeeControl.Visibility = System.Windows.Visibility.Collapsed;
            m_LoraControl.Visibility = System.Windows.Visibility.Collapsed;
            m_LoraTHControl.Visibility = System.Windows.Visibility.Collapsed;
            m_LoraTH03Control.Visibility = System.Windows.Visibility.Collapsed;
        }

        void rbSearchNetWorkDevice_Checked(object sender, RoutedEventArgs e)
        {
            // Switches to network mode and restores the current device from the tree. The panels
            // follow the same model mapping as _tree_SelectionChanged, but LoadDeviceInfo is not
            // called, so a panel shows whatever it loaded last.
            dgvSerialPortDeviceList.Visibility = System.Windows.Visibility.Collapsed;
            dgvNetWorkDeviceList.Visibility = System.Windows.Visibility.Visible;
            spComInfo.Visibility = System.Windows.Visibility.Collapsed;

            TreeNode node = _tree.SelectedItem as TreeNode;
            if (node != null)
            {
                NetDevice device = node.Tag as NetDevice;
                if (device != null)
                {
                    m_CurrentSelectedDevice = device;
                    ShowDevicePoint(device.DevicePointList, false);

                    if (device.ModelId == 13075 || device.ModelId == 13077)
                    {
                        gridLineDevicePoint.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTHControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTH03Control.Visibility = System.Windows.Visibility.Collapsed;
                        m_ZigbeeControl.Visibility = System.Windows.Visibility.Visible;
                    }
                    else if (device.ModelId == 13091)
                    {
                        gridLineDevicePoint.Visibility = System.Windows.Visibility.Collapsed;
                        m_ZigbeeControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTHControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTH03Control.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraControl.Visibility = System.Windows.Visibility.Visible;
                    }
                    else if (device.ModelId == 629 || device.ModelId == 630)
                    {
                        gridLineDevicePoint.Visibility = System.Windows.Visibility.Collapsed;
                        m_ZigbeeControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTH03Control.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTHControl.Visibility = System.Windows.Visibility.Visible;
                    }
                    else if (device.ModelId == 631)
                    {
                        gridLineDevicePoint.Visibility = System.Windows.Visibility.Collapsed;
                        m_ZigbeeControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTHControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTH03Control.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        gridLineDevicePoint.Visibility = System.Windows.Visibility.Visible;
                        m_ZigbeeControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTHControl.Visibility = System.Windows.Visibility.Collapsed;
                        m_LoraTH03Control.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    dgvDevicePointList.ItemsSource = null;
                    m_CurrentSelectedDevice = null;
                    gridLineDevicePoint.Visibility = System.Windows.Visibility.Visible;
                    m_ZigbeeControl.Visibility = System.Windows.Visibility.Collapsed;
                    m_LoraControl.Visibility = System.Windows.Visibility.Collapsed;
                    m_LoraTHControl.Visibility = System.Windows.Visibility.Collapsed;
                    m_LoraTH03Control.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                dgvDevicePointList.ItemsSource = null;
                m_CurrentSelectedDevice = null;
                gridLineDevicePoint.Visibility = System.Windows.Visibility.Visible;
                m_ZigbeeControl.Visibility = System.Windows.Visibility.Collapsed;
                m_LoraControl.Visibility = System.Windows.Visibility.Collapsed;
                m_LoraTHControl.Visibility = System.Windows.Visibility.Collapsed;
                m_LoraTH03Control.Visibility = System.Windows.Visibility.Collapsed;
            }
            EnableSetting();
            EnableReset();
            // Network mode always uses a zero margin, whatever the window width.
            gridSearch.Margin = new Thickness(10, 0, 0, 0);
        }
        /// <summary>
        /// 启用按钮
        /// </summary>
        void EnableSetting()
        {
            // Button rules. No device disables everything. In network mode, a cascaded child
            // (SerialPortDevice type) disables the setting and password buttons. In serial mode,
            // only DTU devices enable the password buttons. Refresh and auto-refresh are off for
            // DTU devices and for LANRABEX devices with no points.
            if (m_CurrentSelectedDevice != null)
            {
                btnSetting.IsEnabled = true;
                if (rbSearchNetWorkDevice.IsChecked == true)
                {
                    var device = m_CurrentSelectedDevice as NetDevice;
                    if (device != null && device.DeviceType == DeviceTypeEnum.SerialPortDevice)
                    {
                        btnSettingPassword.IsEnabled = false;
                        btnClearPassword.IsEnabled = false;
                        btnSetting.IsEnabled = false;
                    }
                    else
                    {
                        btnSettingPassword.IsEnabled = true;
                        btnClearPassword.IsEnabled = true;
                    }
                }
                else
                {
                    if (m_CurrentSelectedDevice.DeviceClass == SyvoroClass.DTU)
                    {
                        btnSettingPassword.IsEnabled = true;
                        btnClearPassword.IsEnabled = true;
                    }
                    else
                    {
                        btnSettingPassword.IsEnabled = false;
                        btnClearPassword.IsEnabled = false;
                    }
                }
                if (m_CurrentSelectedDevice.DeviceClass == SyvoroClass.DTU || (m_CurrentSelectedDevice.DeviceClass == SyvoroClass.LANRABEX && m_CurrentSelectedDevice.DevicePointList.Count == 0))
                {
                    btnRefresh.IsEnabled = false;
                    // Setting IsChecked from code does not raise Click, so m_IsAutoRefresh is
                    // cleared directly; a running loop stops at its next check.
                    cbAutoRefresh.IsChecked = false;
                    m_IsAutoRefresh = false;
                    cbAutoRefresh.IsEnabled = false;
                }
                else
                {
                    btnRefresh.IsEnabled = true;
                    cbAutoRefresh.IsEnabled = true;
                }
            }
            else
            {
                btnSetting.IsEnabled = false;
                btnSettingPassword.IsEnabled = false;
                btnClearPassword.IsEnabled = false;
                btnRefresh.IsEnabled = false;
                cbAutoRefresh.IsChecked = false;
                m_IsAutoRefresh = false;
                cbAutoRefresh.IsEnabled = false;
            }
        }
        /// <summary>
        /// 启用复位按钮
        /// </summary>
        void EnableReset()
        {
            // Reset is enabled only in serial mode, for a serial device whose point config allows
            // restore.
            btnReset.IsEnabled = false;
            if (rbSearchSerialPortDevice.IsChecked == true)
            {
                var device = m_CurrentSelectedDevice as SerialPortDevice;
                if (device != null)
                {
                    var configInfo = DevicePointConfigManager.Single.GetDevicePointConfigInfo(device.ModelId);
                    if (configInfo != null && configInfo.CanRestore)
                    {
                        btnReset.IsEnabled = true;
                    }
                }
            }
        }
        /// <summary>
        /// 刷新设备数据
        /// </summary>
        void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            //检查鼠标按下时是否处于按钮中
            Button btn = sender as Button;
            // Same pointer-inside-button check as btnSearch_Click.
            if (btn != null)
            {
                Point p = Mouse.GetPosition(btn);
                if (p.X < 0 || p.Y < 0 || p.X > btn.ActualWidth || p.Y > btn.ActualHeight) return;
            }
            if (m_CurrentSelectedDevice != null)
            {
                // One-shot refresh. A serial device cannot be refreshed while a serial search
                // holds the port, and the user is told to stop it first.
                if (m_CurrentSelectedDevice is SerialPortDevice && m_IsSearchSerialPortDevice)
                {
                    UiMessageBox.ShowDialog("搜索正在进行中，请点击右上方“停止搜索”和去掉右下方“自动刷新”勾选项！", "提示", null);
                    return;
                }
                // Refresh rate from txtRefreshRate: blank text keeps 1000, text that fails to
                // parse also gives 1000, and "250" gives 250.
                int rate = 1000;
                if (!string.IsNullOrWhiteSpace(txtRefreshRate.Text) && !int.TryParse(txtRefreshRate.Text.Trim(), out rate))
                {
                    rate = 1000;
                }
                btnRefresh.IsEnabled = false;
                cbAutoRefresh.IsEnabled = false;
                // Both controls stay disabled until collection finishes; they are re-enabled even
                // when no communication was created.
                CreateCollectCommunication(m_CurrentSelectedDevice, communication =>
                {
                    try
                    {
                        if (communication != null)
                        {
                            //刷新设备点值
                            communication.StartCollectData(rate);
                            // Each manual refresh opens a new connection and disposes it after one
                            // collection.
                            communication.Dispose();
                        }
                        Dispatcher.Invoke(new Action(() =>
                        {
                            btnRefresh.IsEnabled = true;
                            cbAutoRefresh.IsEnabled = true;
                        }));
                    }
                    catch (Exception ex)
                    {
                        TestHelper.OutputMsg(ex.ToString(), true);
                    }
                });
            }
        }
        /// <summary>
        /// 自动刷新
        /// </summary>
        void cbAutoRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Checked: starts a new loop generation and, if a device is selected, connects to it
            // and runs collection on a pool thread. Unchecked: the else branch clears
            // m_IsAutoRefresh so the running loop ends.
            if (cbAutoRefresh.IsChecked.GetValueOrDefault())
            {
                m_IsAutoRefresh = true;
                int generation = ++m_AutoRefreshGeneration;
                if (m_CurrentSelectedDevice != null)
                {
                    int rate = 1000;
                    if (!string.IsNullOrWhiteSpace(txtRefreshRate.Text) && !int.TryParse(txtRefreshRate.Text.Trim(), out rate))
                    {
                        rate = 1000;
                    }
                    // The hash code marks the device the loop is connected to; after a selection
                    // change the loop sees a different hash and reconnects.
                    int nvrHashCode = m_CurrentSelectedDevice.GetHashCode();
                    CreateCollectCommunication(m_CurrentSelectedDevice, communication =>
                    {
                        if (communication != null)
                        {
                            ThreadPool.QueueUserWorkItem(obj =>
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    btnRefresh.IsEnabled = false;
                                }));
                                // This loop runs on a pool thread until the checkbox clears
                                // m_IsAutoRefresh or a newer loop starts. The sleep uses the same
                                // rate as the collection, so each cycle takes about 2 x rate.
                                while (m_IsAutoRefresh && generation == m_AutoRefreshGeneration)
                                {
                                    if (m_CurrentSelectedDevice != null)
                                    {
                                        // Reconnects when the communication was lost or the
                                        // selected device changed, polling every 10 ms until the
                                        // callback of CreateCollectCommunication has run.
                                        if (communication == null || m_CurrentSelectedDevice.GetHashCode() != nvrHashCode)
                                        {
                                            if (communication != null)
                                            {
                                                communication.Dispose();
                                                communication = null;
                                            }
                                            bool isReturn = false;
                                            TestHelper.OutputMsg("开始自动连接设备..", true);
                                            nvrHashCode = m_CurrentSelectedDevice.GetHashCode();
                                            CreateCollectCommunication(m_CurrentSelectedDevice, communication1 =>
                                            {
                                                if (communication1 != null)
                                                {
                                                    communication = communication1;
                                                }
                                                isReturn = true;
                                            });
                                            while (!isReturn)
                                            {
                                                Thread.Sleep(10);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With no device selected, the loop keeps running without
                                        // a connection until it is stopped or a device appears.
                                        if (communication != null)
                                        {
                                            communication.Dispose();
                                            communication = null;
                                        }
                                    }
                                    if (communication != null)
                                    {
                                        TestHelper.OutputMsg("开始自动刷新点值...", true);
                                        //启动时单线程刷新设备点值
                                        if (!communication.StartCollectData(rate))
                                        {
                                            communication.Dispose();
                                            communication = null;
                                        }
                                        TestHelper.OutputMsg("结束自动刷新点值...", true);
                                    }
                                    Thread.Sleep(rate);
                                }
                                if (communication != null)
                                {
                                    communication.Dispose();
                                    communication = null;
                                }
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    // Only the newest loop re-enables btnRefresh, and only while
                                    // the checkbox can be used.
                                    if (generation == m_AutoRefreshGeneration && cbAutoRefresh.IsEnabled)
                                        btnRefresh.IsEnabled = true;
                                }));
                            });
                        }
                    });
                }
            }
            else
            {
                m_IsAutoRefresh = false;
                btnRefresh.IsEnabled = true;
            }
        }

        /// <summary>
        /// 创建收集数据通讯
        /// </summary>
        private void CreateCollectCommunication(Device device, Action<BaseDeviceCommunication> action)
        {
            // Creates the data-collection communication for m_CurrentSelectedDevice as it is at
            // call time; the device argument is not read. Top-level network devices get a
            // NetWorkClientCommunication with the listener's handle for their MAC, cascaded
            // children use their parent's handle, and serial devices get a
            // SerialPortCommunication. Initialization is tried twice, and action then receives the
            // communication or null.
            BaseDeviceCommunication communication = null;
            if (m_CurrentSelectedDevice is NetDevice)
            {
                var netDevice = m_CurrentSelectedDevice as NetDevice;
                if (netDevice.DeviceClass == SyvoroClass.IO || netDevice.DeviceClass == SyvoroClass.LANRABEX)
                {
                    if (netDevice.DeviceType == DeviceTypeEnum.NetWorkDevice)
                    {
                        // Port and id are fetched once per device: IO devices through
                        // GetNetWorkDeviceInfo, virtual devices from their first network entry,
                        // where ModbusPort 0 means 502. A failed virtual read uses 502 and 255 and
                        // leaves IsGetData false, so the next call tries again.
                        if (!netDevice.IsGetData)
                        {
                            //读取配置获取端口号和Id
                            if (netDevice.DeviceClass == SyvoroClass.IO)
                            {
                                DeviceSettingManager.Single.GetNetWorkDeviceInfo(netDevice);
                            }
                            else
                            {
                                var dataObj = LanraBex.Windows.Common.DeviceSettingManager.Singleton.GetDeviceDetailInfo(netDevice.MACAddress.Replace(':', '.'));
                                if (dataObj != null && dataObj.NetWorkList != null && dataObj.NetWorkList.Length > 0)
                                {
                                    //获取串口服务器的端口号必须用户修改自己
                                    netDevice.Port = dataObj.NetWorkList[0].ModbusPort;
                                    if (dataObj.NetWorkList[0].ModbusPort == 0)
                                    {
                                        netDevice.Port = 502;
                                    }
                                    netDevice.Id = dataObj.NetWorkList[0].ModbusID;
                                    netDevice.IsGetData = true;
                                }
                                else
                                {
                                    //获取串口服务器的端口号必须用户修改自己
                                    netDevice.Port = 502;
                                    netDevice.Id = 255;
                                }
                            }
                        }
                        // The handle comes from the listener by MAC and is set even when the
                        // device did not register as a client.
                        netDevice.ServerHandle = ServerCommunicationManager.Single.GetDeviceConnectHandle(netDevice.MACAddress);
                        communication = new NetWorkClientCommunication(netDevice);
                        TestHelper.OutputMsg("获取到客户端连接句柄：" + netDevice.ServerHandle.ToString(), true);
                    }
                    //从设备
                    else
                    {
                        TestHelper.OutputMsg("获取级联设备通讯句柄", true);
                        if (netDevice.ParentDevice != null)
                        {
                            netDevice.ServerHandle = ServerCommunicationManager.Single.GetDeviceConnectHandle(netDevice.ParentDevice.MACAddress);
                            TestHelper.OutputMsg("获取级联设备父对象通讯句柄：" + netDevice.ServerHandle.ToString(), true);
                            communication = new NetWorkClientCommunication(netDevice);
                            TestHelper.OutputMsg("获取到客户端连接句柄：" + netDevice.ServerHandle.ToString(), true);
                        }
                        else
                        {
                            TestHelper.OutputMsg("获取级联设备通讯句柄失败，父对象为空", true);
                        }
                    }
                }
            }
            else
            {
                communication = new SerialPortCommunication(m_CurrentSelectedDevice as SerialPortDevice);
            }
            if (communication != null)
            {
                // A failed first StartInit is retried once. A second failure is logged, and the
                // communication is disposed and passed on as null.
                communication.StartInit(result =>
                {
                    if (!result)
                    {
                        communication.StartInit(result1 =>
                        {
                            if (!result1)
                            {
                                OutputMsg(MultiLanguageHelper.GetMultiLanguage("Common.ConnectDeviceFailed"));
                                communication.Dispose();
                                communication = null;
                            }
                            if (action != null)
                                action(communication);
                        });
                    }
                    else
                    {
                        if (action != null)
                            action(communication);
                    }
                });
            }
            else
            {
                // Network devices of other classes, and cascaded children without a parent, get
                // null straight away.
                if (action != null)
                {
                    action(communication);
                }
            }
        }
        private void Image_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the control for the selected point. A point with display format 5 instead asks
            // for confirmation, writes the value 85 through SetDevicePointValue and reports the
            // result on the UI thread.
            if (m_CurrentSelectedDevice != null)
            {
                if (dgvDevicePointList.SelectedItem != null)
                {
                    DevicePointModel devicePoint = dgvDevicePointList.SelectedItem as DevicePointModel;
                    if (devicePoint != null)
                    {
                        #region 虚拟设备点
                        if (devicePoint.DevicePointDisplayFormat == 5)
                        {
                            UiMessageBox.ShowDialog("是否恢复参数配置?", "提示", UiMessageButtons.OKAndCanel, dialogResult =>
                            {
                                if (dialogResult == LanraBex.Windows.DialogResult.OK)
                                {
                                    DevicePointControlManager.Single.SetDevicePointValue(null, m_CurrentSelectedDevice, devicePoint, 85, result =>
                                    {
                                        Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            if (result)
                                            {
                                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("恢复参数配置成功!"));
                                            }
                                            else
                                            {
                                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("恢复参数配置失败!"));
                                            }
                                        }), null);
                                    });
                                }
                            });
                        }
                        #endregion
                        else
                        {
                            //显示点控件
                            DevicePointControlManager.Single.ShowDevicePointControlDialog(m_CurrentSelectedDevice, devicePoint);
                        }
                    }
                }
            }
        }

        public delegate void DelegateOutputMsg(string msg);
        /// <summary>
        /// Any thread may call OutputMsg; subscribers such as Output must switch to the UI thread
        /// themselves.
        /// </summary>
        public static event DelegateOutputMsg OutputMsgArrivied;
        /// <summary>
        /// 输出文本
        /// </summary>
        public static void OutputMsg(string msg)
        {
            // With no subscriber the message is dropped.
            if (OutputMsgArrivied != null)
            {
                OutputMsgArrivied(msg);
            }
        }
        private void Output(string msg)
        {
            // Adds a millisecond timestamp and inserts at the top, so the list reads newest first.
            // Dispatcher.Invoke makes the calling thread wait until the line is added.
            Dispatcher.Invoke(new Action(() =>
                {
                    string content = string.Format("{0}: {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), msg);
                    listBoxouput.Items.Insert(0, content);
                }), null);
        }
        /// <summary>
        /// desc:改变设备点搜索方式
        /// </summary>
        private void ShowDevicePoint(List<DevicePointModel> devicePointList, bool isShowAll)
        {
            // Binds the point list. With isShowAll, every point is shown. Otherwise Lora devices
            // are filtered by LoraType, and other devices drop DefaultHide points and, when
            // IsSupportHideText is set, BOOL points named for demarcation or calibration. Null or
            // empty input binds an empty list.
            try
            {
                if (isShowAll)
                {
                    dgvDevicePointList.ItemsSource = devicePointList;
                }
                else
                {
                    var canSearch = false;

                    if (m_CurrentSelectedDevice != null && m_CurrentSelectedDevice.DeviceClass == SyvoroClass.Lora)
                    {
                        canSearch = true;
                    }
                    var list = new List<DevicePointModel>();
                    if (devicePointList != null && devicePointList.Count > 0)
                    {
                        foreach (var point in devicePointList)
                        {
                            if (canSearch)
                            {
                                // Type 0 shows indices 1-7 and 14-46; any other type shows 1-5,
                                // 8-13 and 47 upward. Example: index 6 appears for type 0 but not
                                // for type 1, and index 50 appears only for non-zero types.
                                if (m_CurrentSelectedDevice.LoraType == 0)
                                {
                                    if ((point.DevicePointIndex >= 1 && point.DevicePointIndex <= 7) || (point.DevicePointIndex >= 14 && point.DevicePointIndex <= 46))
                                    {
                                        list.Add(point);
                                    }
                                }
                                else
                                {
                                    if ((point.DevicePointIndex >= 1 && point.DevicePointIndex <= 5) || (point.DevicePointIndex >= 8 && point.DevicePointIndex <= 13) || point.DevicePointIndex >= 47)
                                    {
                                        list.Add(point);
                                    }
                                }
                            }
                            else if (!point.DefaultHide)
                            {
                                //如果允许隐藏
                                if (point.IsSupportHideText)
                                {
                                    // Name matching ignores case and uses localized texts: the
                                    // name contains the Common.Demarcate text or ends with the
                                    // Common.Calibration text.
                                    if (point.DevicePointName.ToLower().Contains(MultiLanguageHelper.GetMultiLanguage("Common.Demarcate").ToLower())
                                    || point.DevicePointName.ToLower().EndsWith(MultiLanguageHelper.GetMultiLanguage("Common.Calibration").ToLower()))
                                    {
                                        //如果功能点类型不等于开关型
                                        if (point.DevicePointType != FieldType.BOOL)
                                            list.Add(point);
                                    }
                                    else
                                    {
                                        list.Add(point);
                                    }
                                }
                                else
                                {
                                    list.Add(point);
                                }

                            }
                        }
                    }
                    // A new list is bound each time, so the grid never shares a list with the
                    // device's DevicePointList.
                    dgvDevicePointList.ItemsSource = list;
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("显示设备点出错：" + ex.ToString(), true);
            }
        }
        private void LoraTypeDevicePoint_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts to any property change of the Lora type point. When the value differs from
            // the last value and parses as an integer different from LoraType, the type is stored
            // on m_CurrentSelectedDevice and the list is filtered again. Example: value "1" while
            // LoraType is 0 switches the list to the type-1 indices.
            if (m_CurrentSelectedDevice != null && m_CurrentSelectedDevice.DeviceClass == SyvoroClass.Lora)
            {
                DevicePointModel devicePoint = sender as DevicePointModel;
                if (devicePoint != null)
                {
                    if (devicePoint.DevicePointValue != devicePoint.LastDevicePointValue)
                    {
                        int loraType = 0;
                        if (int.TryParse(devicePoint.DevicePointValue, out loraType))
                        {
                            if (m_CurrentSelectedDevice.LoraType != loraType)
                            {
                                m_CurrentSelectedDevice.LoraType = loraType;
                                //更新点集合
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    // Marshalled through the dispatcher, so the list is rebound on
                                    // the UI thread whatever thread raised the change.
                                    ShowDevicePoint(m_CurrentSelectedDevice.DevicePointList, false);
                                }), null);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 打开监听设置窗口
        /// </summary>
        private void btnListenSetting_Click(object sender, RoutedEventArgs e)
        {
            new ListenSettingDialog().ShowDialog();
        }
        /// <summary>
        /// 设置自动刷新间隔
        /// </summary>
        private void txtRefreshRate_TextInput(object sender, TextCompositionEventArgs e)
        {
            // Accepts typed text only when it parses as a non-negative integer: "7" passes, while
            // "-" and "a" are rejected.
            uint rate = 0;
            if (uint.TryParse(e.Text, out rate))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// 设置串口搜索参数
        /// </summary>
        private void btnSettingSerialPortParam_Click(object sender, RoutedEventArgs e)
        {
            //检查鼠标按下时是否处于按钮中
            Button btn = sender as Button;
            if (btn != null)
            {
                Point p = Mouse.GetPosition(btn);
                if (p.X < 0 || p.Y < 0 || p.X > btn.ActualWidth || p.Y > btn.ActualHeight) return;
            }
            // Same pointer check as the search buttons. Parameters are read again when the
            // dialog's DialogResult equals the enum's default value.
            SerialPortParamSettingDialog dialog = new SerialPortParamSettingDialog();
            dialog.ShowDialog(new EventHandler<UiWindowStateChangedEventArgs>((obj, args) =>
            {
                if (dialog.DialogResult == default(LanraBex.Windows.DialogResult))
                {
                    SerialPortParam = SearchParamManager.Single.GetSerialPortSearchParam();
                }
            }), false, false);
        }

        private void AssistantItemImage_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Builds a separate network and serial assistant window. The network and serial
            // controls are wired to their transceivers and to each other before the window shows
            // the network control.
            var assistantWindow = new FrameworkWindow();

            var networkCtrl = new TransceiverSettingAndRecordConrol(assistantWindow);
            var networkAssistant = new NetAssistantControl(networkCtrl);
            networkCtrl.Transceiver = networkAssistant;

            var serialPortCtrl = new SerialPortTransceiverConrol(assistantWindow);
            var serialPortAssistant = new SerialAssistant.SerialAssistantControl(assistantWindow, serialPortCtrl);
            serialPortCtrl.Transceiver = serialPortAssistant;

            networkCtrl.SerialPortDebugCtrl = serialPortCtrl;

            assistantWindow.SetContent(networkCtrl);
            assistantWindow.Header = MultiLanguageHelper.GetMultiLanguage("Common.AssistantTitle");
            assistantWindow.Title = assistantWindow.Header;
            assistantWindow.ShowInTaskbar = true;
            assistantWindow.Topmost = true;
            assistantWindow.MinHeight = 750;
            assistantWindow.MinWidth = 900;
            assistantWindow.MinimizeButtonVisibility = Visibility.Visible;
            assistantWindow.Show();
            // Topmost is set for the first show and cleared once the dispatcher has processed it,
            // so the window opens in front without staying above other windows.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                assistantWindow.Topmost = false;
            }), null);
        }

        // 双击左侧树形控件或者右侧点列表触发设置
        private void OnListViewItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reuses the setting handler with btnSetting as sender, so a double-click follows the
            // same network or serial path.
            SettingController_PreviewMouseDown(btnSetting, e);
        }

        private void StartShowLoading()
        {
            // Both overlay methods do nothing when the GIF failed to load.
            if (m_LoadingGifImage != null)
            {
                gridLoading.Visibility = System.Windows.Visibility.Visible;
                m_LoadingGifImage.StartAnimate();
            }
        }

        public void StopShowLoading()
        {
            if (m_LoadingGifImage != null)
            {
                gridLoading.Visibility = System.Windows.Visibility.Collapsed;
                m_LoadingGifImage.StopAnimate();
            }
        }

        private void dgvSerialPortDeviceList_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Chooses the right-click menu for the serial list. A hit test finds the ListViewItem
            // under the pointer by walking up the visual tree and takes its Device. Only model
            // 5384 gets a menu, which starts the LoraConfig_F8L10.exe tool from
            // OtherTool/LoraConfig. Any other row, or empty space, sets ContextMenu to null, so no
            // menu opens.
            Device deviceHited = null;

            VisualTreeHelper.HitTest(dgvSerialPortDeviceList, d => HitTestFilterBehavior.Continue, d =>
            {
                if (d.VisualHit != null)
                {
                    DependencyObject obj = d.VisualHit;
                    while (obj != null && (!(obj is ListViewItem)))
                    {
                        obj = VisualTreeHelper.GetParent(obj);
                    }
                    if (obj is ListViewItem)
                    {
                        var item = (ListViewItem)obj;
                        deviceHited = item.DataContext as Device;
                        if (deviceHited != null)
                        {
                            dgvDevicePointList.SelectedItem = deviceHited;
                            dgvDevicePointList.Focus();
                        }
                    }
                }
                // The hit test stops at the first item that has a Device.
                if (deviceHited != null) return HitTestResultBehavior.Stop;
                return HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(e.GetPosition(dgvSerialPortDeviceList)));

            ContextMenu mContextMenu = null;
            if (deviceHited != null)
            {
                if (deviceHited.ModelId == 5384)
                {
                    mContextMenu = new ContextMenu();
                    var miConfigureLora = new MenuItem()
                    {
                        Header = MultiLanguageHelper.GetMultiLanguage("Common.ConfigLora")
                    };
                    miConfigureLora.Click += (senderX, eX) =>
                    {
                        var loraConfigurePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OtherTool", "LoraConfig", "LoraConfig_F8L10.exe");
                        // A missing tool is logged and reported instead of being started.
                        if (!File.Exists(loraConfigurePath))
                        {
                            TestHelper.OutputLog(string.Format("Lora配置工具不存在, fileName: {0}", loraConfigurePath));
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.LoraConfigToolNotExists"));
                            return;
                        }

                        Process.Start(loraConfigurePath);
                    };
                    mContextMenu.Items.Add(miConfigureLora);
                }
            }

            // Assigned during the preview event, so the menu chosen here is the one this
            // right-click opens.
            dgvSerialPortDeviceList.ContextMenu = mContextMenu;
        }
    }
}
