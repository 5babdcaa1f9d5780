/*
 * Edits the serial-port and destination-host settings of one sub-device inside a wizard, moving
 * values between the sub-device's DeviceStruct and the page's dependency properties. The
 * constructor stores the network device, device and sub-device objects, then Init fills option
 * lists chosen by the network device's model and may hide the host group. EnterPage narrows the
 * master/slave choice by the device's work mode and, on its first call only, copies the stored
 * settings and host entries into the page; ExitPage checks host ID ranges and writes everything
 * back. The add, edit and delete handlers change DestinationHostInfoList between those calls. A
 * static constructor fills two static caches from XML files under the Config folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using LanraBex.Windows;
using LanraBex.Windows.Controls;
using LanraBex.Windows.Controls.Editor;
using WelneTro.Utility.MultiLanguage;


namespace WelneTro.DeviceManagerTool {
    /// <summary>
    /// 264网关子项配置页面
    /// </summary>
    public partial class _264SubDeviceSettingPage : UserControl, IWizardContent {


        #region [一般]Private Fields

        /// <summary>
        /// Network device whose ModelId picks the option lists in Init and decides whether the host
        /// group is hidden.
        /// </summary>
        private NetDevice m_NetDeviceInfo;

        /// <summary>
        /// Device whose WorkMode drives the master/slave choice in EnterPage and whose DeviceID is
        /// checked against host ID ranges in ExitPage.
        /// </summary>
        private _704DeviceInfo m_DeviceInfo;

        /// <summary>
        /// Sub-device holding DeviceStruct; it is read on the first EnterPage and replaced with the
        /// edited copy in ExitPage.
        /// </summary>
        private _264SubDeviceInfo m_SubDeviceInfo;

        /// <summary>
        /// 目标主机最大数量
        /// </summary>
        private const int DestinationHostMaxCount = 10;

        #endregion


        #region [依赖]属性定义

        /// <summary>
        /// The change callback is an empty lambda, so setting this property has no side effect
        /// beyond storing the value.
        /// </summary>
        public static readonly DependencyProperty ComMasterSlaveTypeProperty = DependencyProperty.Register("ComMasterSlaveType", typeof(int), typeof(_264SubDeviceSettingPage), new UIPropertyMetadata(0, (obj, args) => { }));

        /// <summary>
        /// 485主从方式
        /// </summary>
        public int ComMasterSlaveType {

            get { return (int)GetValue(ComMasterSlaveTypeProperty); }
            set { SetValue(ComMasterSlaveTypeProperty, value); }
        }

        /// <summary>
        /// Replaced in Init with both modes, then in EnterPage with a single mode matching the work
        /// mode.
        /// </summary>
        public static readonly DependencyProperty ComMasterSlaveTypeListProperty = DependencyProperty.Register("ComMasterSlaveTypeList", typeof(List<KeyValuePair<int, string>>), typeof(_264SubDeviceSettingPage), new UIPropertyMetadata(null));

        /// <summary>
        /// 485主从方式列表
        /// </summary>
        public List<KeyValuePair<int, string>> ComMasterSlaveTypeList {

            get { return (List<KeyValuePair<int, string>>)GetValue(ComMasterSlaveTypeListProperty); }
            set { SetValue(ComMasterSlaveTypeListProperty, value); }
        }

        public static readonly DependencyProperty ComModbusTypeProperty = DependencyProperty.Register("ComModbusType", typeof(int), typeof(_264SubDeviceSettingPage), new UIPropertyMetadata(0));

        /// <summary>
        /// 485modbus类型
        /// </summary>
        public int ComModbusType {

            get { return (int)GetValue(ComModbusTypeProperty); }
            set { SetValue(ComModbusTypeProperty, value); }
        }

        public static readonly DependencyProperty ComModbusTypeListProperty = DependencyProperty.Register("ComModbusTypeList", typeof(List<KeyValuePair<int, string>>), typeof(_264SubDeviceSettingPage), new UIPropertyMetadata(null));

        /// <summary>
        /// 485modbus类型列表
        /// </summary>
        public List<KeyValuePair<int, string>> ComModbusTypeList {

            get { return (List<KeyValuePair<int, string>>)GetValue(ComModbusTypeListProperty); }
            set { SetValue(ComModbusTypeListProperty, value); }
        }

        /// <summary>
        /// The default of 9600 only shows until the first EnterPage loads the stored baud rate.
        /// </summary>
        public static readonly DependencyProperty BaudrateProperty = DependencyProperty.Register("Baudrate", typeof(int), typeof(_264SubDeviceSettingPage), new UIPropertyMetadata(9600));

        /// <summary>
        /// 485波特率
        /// </summary>
        public int Baudrate {
            get { return (int)GetValue(BaudrateProperty); }
            set { SetValue(BaudrateProperty, value); }
        }

        public static readonly DependencyProperty DatabitProperty = DependencyProperty.Register("Databit", typeof(int), typeof(_264SubDeviceSettingPage), new UIPropertyMetadata(8));

        /// <summary>
        /// 485数据位
        /// </summary>
        public int Databit {
            get { return (int)GetValue(DatabitProperty); }
            set { SetValue(DatabitProperty, value); }
        }

        public static readonly DependencyProperty ParityProperty = DependencyProperty.Register("Parity", typeof(int), typeof(_264SubDeviceSettingPage), new UIPropertyMetadata(0));

        /// <summary>
        /// 485校验位
        /// </summary>
        public int Parity {
            get { return (int)GetValue(ParityProperty); }
            set { SetValue(ParityProperty, value); }
        }

        /// <summary>
        /// Holds a key from StopbitList rather than a bit count; for the H384G_2 list key 1 is
        /// labelled "1.5", so the meaning of the default 1 depends on which list Init picked.
        /// </summary>
        public static readonly DependencyProperty StopbitProperty = DependencyProperty.Register("Stopbit", typeof(int), typeof(_264SubDeviceSettingPage), new UIPropertyMetadata(1));

        /// <summary>
        /// 485停止位
        /// </summary>
        public int Stopbit {
            get { return (int)GetValue(StopbitProperty); }
            set { SetValue(StopbitProperty, value); }
        }

        /// <summary>
        /// Copied from and to DeviceStruct as a ushort, so values above 65535 are cut to their low
        /// 16 bits on save.
        /// </summary>
        public static readonly DependencyProperty HeaderTimeoutProperty = DependencyProperty.Register("HeaderTimeout", typeof(int), typeof(_264SubDeviceSettingPage), new UIPropertyMetadata(0));

        /// <summary>
        /// 485接收报文头超时时间
        /// </summary>
        public int HeaderTimeout {
            get { return (int)GetValue(HeaderTimeoutProperty); }
            set { SetValue(HeaderTimeoutProperty, value); }
        }

        public static readonly DependencyProperty SpanTimeoutProperty = DependencyProperty.Register("SpanTimeout", typeof(int), typeof(_264SubDeviceSettingPage), new UIPropertyMetadata(0));

        /// <summary>
        /// 485接收报文两字节间超时时间
        /// </summary>
        public int SpanTimeout {
            get { return (int)GetValue(SpanTimeoutProperty); }
            set { SetValue(SpanTimeoutProperty, value); }
        }

        public static readonly DependencyProperty BaudrateListProperty = DependencyProperty.Register("BaudrateList", typeof(List<KeyValuePair<int, string>>), typeof(_264SubDeviceSettingPage), new UIPropertyMetadata(null));

        /// <summary>
        /// 串口波特率可选列表
        /// </summary>
        public List<KeyValuePair<int, string>> BaudrateList {
            get { return (List<KeyValuePair<int, string>>)GetValue(BaudrateListProperty); }
            set { SetValue(BaudrateListProperty, value); }
        }

        public static readonly DependencyProperty DatabitListProperty = DependencyProperty.Register("DatabitList", typeof(List<KeyValuePair<int, string>>), typeof(_264SubDeviceSettingPage), new UIPropertyMetadata(null));
        
        /// <summary>
        /// 串口数据位可选列表
        /// </summary>
        public List<KeyValuePair<int, string>> DatabitList {
            get { return (List<KeyValuePair<int, string>>)GetValue(DatabitListProperty); }
            set { SetValue(DatabitListProperty, value); }
        }

        public static readonly DependencyProperty ParityListProperty = DependencyProperty.Register("ParityList", typeof(List<KeyValuePair<int, string>>), typeof(_264SubDeviceSettingPage), new UIPropertyMetadata(null));
        
        /// <summary>
        /// 串口校验位可选列表
        /// </summary>
        public List<KeyValuePair<int, string>> ParityList {
            get { return (List<KeyValuePair<int, string>>)GetValue(ParityListProperty); }
            set { SetValue(ParityListProperty, value); }
        }

        public static readonly DependencyProperty StopbitListProperty = DependencyProperty.Register("StopbitList", typeof(List<KeyValuePair<int, string>>), typeof(_264SubDeviceSettingPage), new UIPropertyMetadata(null));
        
        /// <summary>
        /// 串口停止位可选列表
        /// </summary>
        public List<KeyValuePair<int, string>> StopbitList {
            get { return (List<KeyValuePair<int, string>>)GetValue(StopbitListProperty); }
            set { SetValue(StopbitListProperty, value); }
        }

        /// <summary>
        /// Set to a fresh empty collection in Init; EnterPage and the button handlers only change
        /// its contents, never the instance.
        /// </summary>
        public static readonly DependencyProperty DestinationHostInfoListProperty = DependencyProperty.Register("DestinationHostInfoList", typeof(ObservableCollection<DestinationHostInfo>), typeof(_264SubDeviceSettingPage), new UIPropertyMetadata(null));

        /// <summary>
        /// 目标设备信息列表
        /// </summary>
        public ObservableCollection<DestinationHostInfo> DestinationHostInfoList {

            get { return (ObservableCollection<DestinationHostInfo>)GetValue(DestinationHostInfoListProperty); }
            set { SetValue(DestinationHostInfoListProperty, value); }
        }
        #endregion

        #region [一般]Init

        /// <summary>
        /// Becomes true on the first EnterPage; it stops later entries from reloading DeviceStruct
        /// over user edits and lets ExitPage skip writing back when the page was never entered.
        /// </summary>
        private bool m_IsLoadedData = false;
        /// <summary>
        /// Work mode captured on each EnterPage; 0 selects slave-only, any other value master-only.
        /// </summary>
        private int m_WorkType;

        /// <summary>
        /// 初始化静态类
        /// </summary>
        static _264SubDeviceSettingPage() {
            // The list is built from the text of each Device element; lowercasing turns "0X1F"
            // into "0x1f" so the "0x" test matches, and Convert.ToInt32 with base 16 accepts that
            // prefix, giving 31.
            string filePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "NotSetSocketDevice.xml");
            if (File.Exists(filePath)) {

                var doc = XElement.Load(filePath);
                var ids = doc.Elements("Device");
                foreach (var id in ids) {

                    // The try covers one element, so a value that fails to parse is dropped and
                    // the loop moves on; errors from loading the file itself are not caught and
                    // leave the type initializer.
                    try {

                        string value = id.Value.Trim().ToLower();
                        if (!string.IsNullOrWhiteSpace(value)) {

                            if (value.Contains("0x")) {

                                int num = Convert.ToInt32(value, 16);
                                m_NotSetSocketDeviceList.Add(num);
                            }
                            else {

                                int num = Convert.ToInt32(value);
                                m_NotSetSocketDeviceList.Add(num);
                            }
                        }
                    }
                    catch {
                       
                    }
                }
            }

            // The second file maps a device id, read from the id attribute in the same
            // hex-or-decimal way, to the serial work types named by its child elements.
            filePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "DeviceComWorkType.xml");
            if (File.Exists(filePath)) {

                var doc = XElement.Load(filePath);
                var ids = doc.Elements("Device");
                foreach (var id in ids) {

                    try {

                        if (id.Attribute("id") != null) {

                            string value = id.Attribute("id").Value.Trim().ToLower();
                            if (!string.IsNullOrWhiteSpace(value)) {

                                int devId = 0;

                                if (value.Contains("0x")) {

                                    devId = Convert.ToInt32(value, 16);
                                }
                                else {

                                    devId = Convert.ToInt32(value);
                                }

                                var workTypes = new List<KeyValuePair<int, string>>();
                                // Each child's text is mapped "232" to 1, "485" to 2 and "422" to
                                // 3; any other text gives 0 and is ignored.
                                foreach (var item in id.Elements()) {

                                    if (item != null) {

                                        string strWorkType = item.Value.Trim();
                                        int workType = 0;
                                        switch (strWorkType) {

                                            case "232":

                                                workType = 1;
                                                break;

                                            case "485":

                                                workType = 2;
                                                break;

                                            case "422":

                                                workType = 3;
                                                break;

                                            default:

                                                break;
                                        }

                                        if (workType != 0) {

                                            // A linear scan keeps each work type once, so children
                                            // "485","485","232" yield the pairs (2,"485") and
                                            // (1,"232") in first-seen order.
                                            bool isfind = false;
                                            foreach (var workItem in workTypes) {

                                                if (workItem.Key == workType) {

                                                    isfind = true;
                                                    break;
                                                }
                                            }
                                            if (!isfind) {

                                                workTypes.Add(new KeyValuePair<int, string>(workType, strWorkType));
                                            }
                                        }
                                    }
                                }

                                // Devices with no recognized work type are not stored, and for a
                                // repeated id the first entry in the file wins.
                                if (workTypes.Count > 0 && !m_DeviceComWorkType.ContainsKey(devId)) {

                                    m_DeviceComWorkType.Add(devId, workTypes);
                                }
                            }
                        }
                    }
                    catch { 
                    }
                }
            }
        }

        /// <summary>
        /// Fields must be assigned before Init runs, because Init reads m_NetDeviceInfo.ModelId and
        /// InitializeComponent must run first so groupHostConfig exists.
        /// </summary>
        public _264SubDeviceSettingPage(NetDevice netDevice,_264SubDeviceInfo subDeviceInfo, _704DeviceInfo deviceInfo) {

            m_NetDeviceInfo = netDevice;
            m_SubDeviceInfo = subDeviceInfo;
            m_DeviceInfo = deviceInfo;
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init() {

            //填充波特率
            BaudrateList = SerialPortCommonManager.Single.GetBaudrateList();

            // H384G_2 gets a stop-bit list built here with keys 0, 1 and 2 labelled "1", "1.5" and
            // "2"; Treater is limited to 8 data bits; every other model uses the common lists.
            if(m_NetDeviceInfo.ModelId == (int)D2000_DeviceType.H384G_2) {

                DatabitList = SerialPortCommonManager.Single.GetDatabitList();

                ParityList = SerialPortCommonManager.Single.GetAppointParityList();

                var stoplist = new List<KeyValuePair<int, string>>();
                stoplist.Add(new KeyValuePair<int, string>(0, "1"));
                stoplist.Add(new KeyValuePair<int, string>(1, "1.5"));
                stoplist.Add(new KeyValuePair<int, string>(2, "2"));
                StopbitList = stoplist;
            }
            else if (m_NetDeviceInfo.ModelId == (int)D2000_DeviceType.Treater) {

                var databitList = new List<KeyValuePair<int, string>>();
                databitList.Add(new KeyValuePair<int, string>(8, "8"));
                DatabitList = databitList;

                ParityList = SerialPortCommonManager.Single.GetAppointParityList();

                StopbitList = SerialPortCommonManager.Single.GetStopbitList();
            }
            else {

                DatabitList = SerialPortCommonManager.Single.GetDatabitList();

                ParityList = SerialPortCommonManager.Single.GetParityList();

                StopbitList = SerialPortCommonManager.Single.GetStopbitList();
            }

            // Both modes are offered at construction; EnterPage replaces this list with a single
            // mode once the work mode is known.
            var masterslavetypelist = new List<KeyValuePair<int, string>>();
            masterslavetypelist.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.MasterMode")));
            masterslavetypelist.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.SlaveMode")));
            ComMasterSlaveTypeList = masterslavetypelist;
            ComMasterSlaveType = 0;

            var modbustypelist = new List<KeyValuePair<int, string>>();
            modbustypelist.Add(new KeyValuePair<int, string>(0, "Modbus RTU"));
            modbustypelist.Add(new KeyValuePair<int, string>(1, "Modbus ASCII"));
            ComModbusTypeList = modbustypelist;
            ComModbusType = 0;

            DestinationHostInfoList = new ObservableCollection<DestinationHostInfo>();

            if (m_NetDeviceInfo != null) {

                // Models from H264G_1 through H264G_3 inclusive hide the destination-host group;
                // ExitPage skips the ID-range check while it is hidden.
                if(m_NetDeviceInfo.ModelId >= (int)D2000_DeviceType.H264G_1 && m_NetDeviceInfo.ModelId <= (int)D2000_DeviceType.H264G_3) {

                    groupHostConfig.Visibility = Visibility.Collapsed;
                }

                // Also collapsed when ModelId is at or above Encoder, or at or below
                // InputDeviceMax; either comparison alone is enough.
                if (m_NetDeviceInfo.ModelId >= (int)D2000_DeviceType.Encoder || m_NetDeviceInfo.ModelId <= (int)D2000_DeviceType.InputDeviceMax) {

                    groupHostConfig.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion


        #region [必要]IWizardContent Members

        public bool EnterPage(object initiator) {

            // The mode is re-read on every entry, so the master/slave list and group header follow
            // the device's current WorkMode each time.
            m_WorkType = (int)m_DeviceInfo.WorkMode;

            // Work mode 0 allows only slave mode and labels the host group as a white list; any
            // other mode allows only master mode and labels it as target hosts.
            if (m_WorkType == 0) {

                var masterslavetypelist = new List<KeyValuePair<int, string>>();
                masterslavetypelist.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.SlaveMode")));
                ComMasterSlaveTypeList = masterslavetypelist;
                ComMasterSlaveType = 0;

                groupHostConfig.Header = MultiLanguageHelper.GetMultiLanguage("Common.WhiteListConfig");
            }
            else {

                var masterslavetypelist = new List<KeyValuePair<int, string>>();
                masterslavetypelist.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.MasterMode")));
                ComMasterSlaveTypeList = masterslavetypelist;
                ComMasterSlaveType = 1;

                groupHostConfig.Header = MultiLanguageHelper.GetMultiLanguage("Common.TargetHostConfig");
            }

            // On the first entry the stored ComMasterSlaveType overrides the mode-derived value
            // just set; on later entries the mode-derived 0 or 1 replaces whatever was shown.
            if (!m_IsLoadedData) {

                m_IsLoadedData = true;

                ComMasterSlaveType = m_SubDeviceInfo.DeviceStruct.ComMasterSlaveType;
                ComModbusType = m_SubDeviceInfo.DeviceStruct.ComModbusType;
                Baudrate = (int)m_SubDeviceInfo.DeviceStruct.Baudrate;
                Databit = m_SubDeviceInfo.DeviceStruct.Databit;
                Parity = m_SubDeviceInfo.DeviceStruct.Parity;
                Stopbit = m_SubDeviceInfo.DeviceStruct.Stopbit;
                HeaderTimeout = m_SubDeviceInfo.DeviceStruct.HeaderTimeout;
                SpanTimeout = m_SubDeviceInfo.DeviceStruct.SpanTimeout;

                DestinationHostInfoList.Clear();
                // Expects DestinationHost to hold at least ConnectCount entries, since each index
                // below ConnectCount is read.
                if (m_SubDeviceInfo.DeviceStruct.ConnectCount > 0) {

                    for (int i = 0; i < m_SubDeviceInfo.DeviceStruct.ConnectCount; i++) {

                        var deal = new DestinationHostInfo();

                        // The offset passed by ref is reset to 0 for each host because every host
                        // has its own IP byte array.
                        int index = 0;
                        deal.DestinationHostIPAddr = DeviceDataParse.BytesToIPString(m_SubDeviceInfo.DeviceStruct.DestinationHost[i].DestinationHostIPAddr, ref index);
                        deal.DestinationHostPort = m_SubDeviceInfo.DeviceStruct.DestinationHost[i].DestinationHostPort;
                        deal.DestinationHostMinId = m_SubDeviceInfo.DeviceStruct.DestinationHost[i].DestinationHostMinId;
                        deal.DestinationHostMaxId = m_SubDeviceInfo.DeviceStruct.DestinationHost[i].DestinationHostMaxId;
                        deal.DestinationHostIdOffSet = m_SubDeviceInfo.DeviceStruct.DestinationHost[i].DestinationHostIdOffSet;

                        DestinationHostInfoList.Add(deal);
                    }
                }
            }

            return true;
        }

        public bool ExitPage(object dataAccepter) {

            // A page that was never entered has nothing loaded, so returning true here leaves
            // DeviceStruct untouched.
            if (!m_IsLoadedData) {

                return true;
            }

            #region 检测值的合理性

            // Rejects the page when the current device ID falls inside any host's inclusive range;
            // for DeviceID 5, a range 1..10 fails while 6..20 passes.
            if (groupHostConfig.Visibility == Visibility.Visible) {

                foreach (var item in DestinationHostInfoList) {

                    if (m_DeviceInfo.DeviceID >= item.DestinationHostMinId && m_DeviceInfo.DeviceID <= item.DestinationHostMaxId) {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.TargetHostCantIncludeCurrentDevID"), null);
                        return false;
                    }
                }
            }



            #endregion

            #region 设置值

            // Edits go into a local copy of DeviceStruct, which is stored back in one assignment
            // at the end; returning false above leaves it unchanged.
            var devInfo = m_SubDeviceInfo.DeviceStruct;

            // Narrowing casts keep only the low bits in an unchecked context, so a port of 70000
            // is stored as 4464 and an ID of 300 as 44.
            devInfo.ComMasterSlaveType = (ushort)ComMasterSlaveType;
            devInfo.ComModbusType = (ushort)ComModbusType;
            devInfo.Baudrate = (uint)Baudrate;
            devInfo.Databit = (byte)Databit;
            devInfo.Parity = (byte)Parity;
            devInfo.Stopbit = (byte)Stopbit;
            devInfo.HeaderTimeout = (ushort)HeaderTimeout;
            devInfo.SpanTimeout = (ushort)SpanTimeout;

            devInfo.ConnectCount = DestinationHostInfoList.Count;
            // A new array of DestinationHostMaxCount (10) entries is always written, so slots past
            // ConnectCount hold default values instead of earlier hosts.
            devInfo.DestinationHost = new DestinationHostStruct[DestinationHostMaxCount];

            for (int i = 0; i < DestinationHostInfoList.Count; i++) {

                // Hosts past the tenth are not written even though ConnectCount counts them;
                // btnAdd_Click keeps the list at 10 or fewer.
                if (devInfo.DestinationHost.Length > i) {
                    devInfo.DestinationHost[i].DestinationHostIPAddr = DeviceDataParse.IPStringToBytes(DestinationHostInfoList[i].DestinationHostIPAddr);
                    devInfo.DestinationHost[i].DestinationHostPort = (ushort)DestinationHostInfoList[i].DestinationHostPort;
                    devInfo.DestinationHost[i].DestinationHostMinId = (byte)DestinationHostInfoList[i].DestinationHostMinId;
                    devInfo.DestinationHost[i].DestinationHostMaxId = (byte)DestinationHostInfoList[i].DestinationHostMaxId;
                    devInfo.DestinationHost[i].DestinationHostIdOffSet = (byte)DestinationHostInfoList[i].DestinationHostIdOffSet;
                }
            }

            m_SubDeviceInfo.DeviceStruct = devInfo;

            #endregion

            return true;
        }

        public string WizardContentTitle { get; set; }

        #endregion


        private void btnAdd_Click(object sender, RoutedEventArgs e) {

            // The limit is checked before the dialog opens, so with 10 hosts no dialog is shown.
            if (DestinationHostInfoList.Count >= DestinationHostMaxCount) {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.32TargetHostIsMax"), null);
                return;
            }

            // Passing null opens the dialog for a new entry; the host is added in the close
            // callback only when the result is Yes.
            var dlg = new EditDestinationHostDialog(null);
            dlg.ShowDialog((obj, args) => {

                if (dlg.DialogResult == DialogResult.Yes) {

                    var deal = new DestinationHostInfo();
                    deal.DestinationHostIPAddr = dlg.DestinationHostIPAddr;
                    deal.DestinationHostPort = dlg.DestinationHostPort;
                    deal.DestinationHostMinId = dlg.DestinationHostMinId;
                    deal.DestinationHostMaxId = dlg.DestinationHostMaxId;
                    deal.DestinationHostIdOffSet = dlg.DestinationHostIdOffSet;

                    DestinationHostInfoList.Add(deal);
                }
            }, false, false);
        }

        /// <summary>
        /// Edits the first selected row in place, copying the dialog's values into the same object
        /// only when the result is Yes.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e) {

            if (dgvDestinationHost.SelectedItems.Count > 0) {

                var deal = dgvDestinationHost.SelectedItems[0] as DestinationHostInfo;
                if (deal != null) {

                    var dlg = new EditDestinationHostDialog(deal);
                    dlg.ShowDialog((obj, args) => {

                        if (dlg.DialogResult == DialogResult.Yes) {

                            deal.DestinationHostIPAddr = dlg.DestinationHostIPAddr;
                            deal.DestinationHostPort = dlg.DestinationHostPort;
                            deal.DestinationHostMinId = dlg.DestinationHostMinId;
                            deal.DestinationHostMaxId = dlg.DestinationHostMaxId;
                            deal.DestinationHostIdOffSet = dlg.DestinationHostIdOffSet;
                        }
                    }, false, false);
                }
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e) {

            // The selection is copied first because removing rows changes SelectedItems, which the
            // loop would still be enumerating.
            var needremovelist = new List<DestinationHostInfo>();
            foreach (var item in dgvDestinationHost.SelectedItems) {

                var deal = item as DestinationHostInfo;
                if (deal != null) {

                    needremovelist.Add(deal);
                }
            }

            foreach (var item in needremovelist) {

                DestinationHostInfoList.Remove(item);
            }
        }

        /// <summary>
        /// Delete is enabled for one or more selected rows and Edit only for exactly one; with
        /// several rows selected Edit keeps its previous state, and its handler uses the first
        /// selected row.
        /// </summary>
        private void dgvDestinationHost_SelectionChanged(object sender, SelectionChangedEventArgs e) {

            if (dgvDestinationHost.SelectedItems.Count > 0) {

                btnDelete.IsEnabled = true;

                if (dgvDestinationHost.SelectedItems.Count == 1) {

                    btnEdit.IsEnabled = true;
                    return;
                }
            }
            else {

                btnDelete.IsEnabled = false;
                btnEdit.IsEnabled = false;
            }
        }



        #region 设备配置缓存

        /// <summary>
        /// Static field initializers run before the static constructor body, so both collections
        /// already exist when it adds to them.
        /// </summary>
        private static List<int> m_NotSetSocketDeviceList = new List<int>();
        /// <summary>
        /// Keys are device ids; values are distinct (work type code, text) pairs in file order,
        /// such as (2,"485").
        /// </summary>
        private static Dictionary<int,List<KeyValuePair<int, string>>> m_DeviceComWorkType = new Dictionary<int, List<KeyValuePair<int, string>>>();

        #endregion
    }
}
