/*
 * Provides a wizard page that edits one sub-device's serial settings and its list of destination
 * hosts. The constructor stores the sub-device and device info. On the first entry, EnterPage
 * copies the sub-device's DeviceStruct into dependency properties and into a collection of
 * DestinationHostInfo rows. The grid buttons then add, edit and delete rows in that collection,
 * and ExitPage checks the host ID ranges and writes everything back into DeviceStruct. A static
 * constructor fills two static device ID tables, shared by every instance, from optional XML files
 * under Config, and DestinationHostInfo raises change notifications so the grid shows edits made
 * in place.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.IO;
using LanraBex.Windows;
using LanraBex.Windows.UiDataGridViewControl;
using System.Collections;
using System.Xml.Linq;
using Microsoft.Win32;
using System.Windows.Ink;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Markup;
using WelneTro.Utility.MultiLanguage;
#endregion

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// Interaction logic for 528SubDeviceSettingPage.xaml
    /// </summary>
    public partial class _528SubDeviceSettingPage : UserControl, IWizardContent
    {
        #region Variables
        /// <summary>
        /// Parent device; EnterPage reads its WorkMode, and ExitPage compares its DeviceID with
        /// each host's ID range.
        /// </summary>
        private _704DeviceInfo m_DeviceInfo;
        /// <summary>
        /// Sub-device whose DeviceStruct is read on the first EnterPage and assigned again in
        /// ExitPage.
        /// </summary>
        private _528SubDeviceInfo m_SubDeviceInfo;
        #endregion

        #region ControlProperty
        /// <summary>
        /// 主从模式属性
        /// </summary>
        public static readonly DependencyProperty ComMasterSlaveTypeProperty =
            DependencyProperty.Register("ComMasterSlaveType", typeof(int), typeof(_528SubDeviceSettingPage),
              new UIPropertyMetadata(0, (obj, args) =>
              {
                  // The callback is static, so the page is recovered from the sender; WPF runs it
                  // only when the value actually changes, so setting 0 while the value is still
                  // the default 0 does not run it.
                  _528SubDeviceSettingPage page = obj as _528SubDeviceSettingPage;
                  if (page != null)
                  {
                      // Init lists 0 as the slave entry and 1 as master; 0 picks the white-list
                      // header and any other value the target-host header. groupHostConfig exists
                      // only after InitializeComponent, so the value must not change before that.
                      if (page.ComMasterSlaveType == 0)
                      {
                          page.groupHostConfig.Header = MultiLanguageHelper.GetMultiLanguage("Common.WhiteListConfig");
                      }
                      else
                      {
                          page.groupHostConfig.Header = MultiLanguageHelper.GetMultiLanguage("Common.TargetHostConfig");
                      }
                  }
              }));

        /// <summary>
        /// 主从模式源属性
        /// </summary>
        public static readonly DependencyProperty ComMasterSlaveTypeListProperty =
            DependencyProperty.Register("ComMasterSlaveTypeList", typeof(List<KeyValuePair<int, string>>), typeof(_528SubDeviceSettingPage),
              new UIPropertyMetadata(null));

        /// <summary>
        /// Modbus协议属性
        /// </summary>
        public static readonly DependencyProperty ComModbusTypeProperty =
            DependencyProperty.Register("ComModbusType", typeof(int), typeof(_528SubDeviceSettingPage),
              new UIPropertyMetadata(0));

        /// <summary>
        /// Modbus协议源属性
        /// </summary>
        public static readonly DependencyProperty ComModbusTypeListProperty =
            DependencyProperty.Register("ComModbusTypeList", typeof(List<KeyValuePair<int, string>>), typeof(_528SubDeviceSettingPage),
              new UIPropertyMetadata(null));

        /// <summary>
        /// 纯Com波特率属性
        /// </summary>
        public static readonly DependencyProperty BaudrateProperty =
            DependencyProperty.Register("Baudrate", typeof(int), typeof(_528SubDeviceSettingPage),
              new UIPropertyMetadata(9600));

        /// <summary>
        /// 纯Com数据位属性
        /// </summary>
        public static readonly DependencyProperty DatabitProperty =
            DependencyProperty.Register("Databit", typeof(int), typeof(_528SubDeviceSettingPage),
              new UIPropertyMetadata(8));

        /// <summary>
        /// 纯Com校验方式属性
        /// </summary>
        public static readonly DependencyProperty ParityProperty =
            DependencyProperty.Register("Parity", typeof(int), typeof(_528SubDeviceSettingPage),
              new UIPropertyMetadata(0));

        /// <summary>
        /// 纯Com停止位属性
        /// </summary>
        public static readonly DependencyProperty StopbitProperty =
            DependencyProperty.Register("Stopbit", typeof(int), typeof(_528SubDeviceSettingPage),
              new UIPropertyMetadata(1));

        /// <summary>
        /// 数据包帧头超时
        /// </summary>
        public static readonly DependencyProperty HeaderTimeoutProperty =
            DependencyProperty.Register("HeaderTimeout", typeof(int), typeof(_528SubDeviceSettingPage),
              new UIPropertyMetadata(0));

        /// <summary>
        /// 字节报文间隔超时
        /// </summary>
        public static readonly DependencyProperty SpanTimeoutProperty =
            DependencyProperty.Register("SpanTimeout", typeof(int), typeof(_528SubDeviceSettingPage),
              new UIPropertyMetadata(0));

        /// <summary>
        /// 纯Com波特率源属性
        /// </summary>
        public static readonly DependencyProperty BaudrateListProperty =
            DependencyProperty.Register("BaudrateList", typeof(List<KeyValuePair<int, string>>), typeof(_528SubDeviceSettingPage),
              new UIPropertyMetadata(null));

        /// <summary>
        /// 纯Com数据位源属性
        /// </summary>
        public static readonly DependencyProperty DatabitListProperty =
            DependencyProperty.Register("DatabitList", typeof(List<KeyValuePair<int, string>>), typeof(_528SubDeviceSettingPage),
              new UIPropertyMetadata(null));

        /// <summary>
        /// 纯Com校验方式属性
        /// </summary>
        public static readonly DependencyProperty ParityListProperty =
            DependencyProperty.Register("ParityList", typeof(List<KeyValuePair<int, string>>), typeof(_528SubDeviceSettingPage),
              new UIPropertyMetadata(null));

        /// <summary>
        /// 纯Com停止位属性
        /// </summary>
        public static readonly DependencyProperty StopbitListProperty =
            DependencyProperty.Register("StopbitList", typeof(List<KeyValuePair<int, string>>), typeof(_528SubDeviceSettingPage),
              new UIPropertyMetadata(null));

        /// <summary>
        /// 目标主机列表属性
        /// </summary>
        public static readonly DependencyProperty DestinationHostInfoListProperty =
            DependencyProperty.Register("DestinationHostInfoList", typeof(ObservableCollection<DestinationHostInfo>), typeof(_528SubDeviceSettingPage),
              new UIPropertyMetadata(null));

        /// <summary>
        /// 主从模式
        /// </summary>
        public int ComMasterSlaveType
        {
            get { return (int)GetValue(ComMasterSlaveTypeProperty); }
            set { SetValue(ComMasterSlaveTypeProperty, value); }
        }

        /// <summary>
        /// 主从模式源
        /// </summary>
        public List<KeyValuePair<int, string>> ComMasterSlaveTypeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(ComMasterSlaveTypeListProperty); }
            set { SetValue(ComMasterSlaveTypeListProperty, value); }
        }

        /// <summary>
        /// modbus类型
        /// </summary>
        public int ComModbusType
        {
            get { return (int)GetValue(ComModbusTypeProperty); }
            set { SetValue(ComModbusTypeProperty, value); }
        }

        /// <summary>
        /// modbus类型源
        /// </summary>
        public List<KeyValuePair<int, string>> ComModbusTypeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(ComModbusTypeListProperty); }
            set { SetValue(ComModbusTypeListProperty, value); }
        }

        /// <summary>
        /// 纯Com波特率
        /// </summary>
        public int Baudrate
        {
            get { return (int)GetValue(BaudrateProperty); }
            set { SetValue(BaudrateProperty, value); }
        }

        /// <summary>
        /// 纯Com数据位
        /// </summary>
        public int Databit
        {
            get { return (int)GetValue(DatabitProperty); }
            set { SetValue(DatabitProperty, value); }
        }

        /// <summary>
        /// 纯Com校验方式
        /// </summary>
        public int Parity
        {
            get { return (int)GetValue(ParityProperty); }
            set { SetValue(ParityProperty, value); }
        }

        /// <summary>
        /// 纯Com停止位
        /// </summary>
        public int Stopbit
        {
            get { return (int)GetValue(StopbitProperty); }
            set { SetValue(StopbitProperty, value); }
        }

        /// <summary>
        /// 数据包帧头超时
        /// </summary>
        public int HeaderTimeout
        {
            get { return (int)GetValue(HeaderTimeoutProperty); }
            set { SetValue(HeaderTimeoutProperty, value); }
        }

        /// <summary>
        /// 字节报文间隔超时
        /// </summary>
        public int SpanTimeout
        {
            get { return (int)GetValue(SpanTimeoutProperty); }
            set { SetValue(SpanTimeoutProperty, value); }
        }

        /// <summary>
        /// 纯com波特率源
        /// </summary>
        public List<KeyValuePair<int, string>> BaudrateList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(BaudrateListProperty); }
            set { SetValue(BaudrateListProperty, value); }
        }

        /// <summary>
        /// 纯com数据位源
        /// </summary>
        public List<KeyValuePair<int, string>> DatabitList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(DatabitListProperty); }
            set { SetValue(DatabitListProperty, value); }
        }

        /// <summary>
        /// 纯com校验源
        /// </summary>
        public List<KeyValuePair<int, string>> ParityList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(ParityListProperty); }
            set { SetValue(ParityListProperty, value); }
        }

        /// <summary>
        /// 纯com停止位源
        /// </summary>
        public List<KeyValuePair<int, string>> StopbitList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(StopbitListProperty); }
            set { SetValue(StopbitListProperty, value); }
        }

        /// <summary>
        /// 目标主机列表属性
        /// </summary>
        public ObservableCollection<DestinationHostInfo> DestinationHostInfoList
        {
            get { return (ObservableCollection<DestinationHostInfo>)GetValue(DestinationHostInfoListProperty); }
            set { SetValue(DestinationHostInfoListProperty, value); }
        }
        #endregion

        #region 配置变量
        /// <summary>
        /// Set on the first EnterPage so later entries keep the user's edits instead of reloading
        /// DeviceStruct; ExitPage also uses it to skip saving when the page was never entered.
        /// </summary>
        private bool m_IsLoadedData = false;
        /// <summary>
        /// Refreshed from the device's WorkMode on every EnterPage.
        /// </summary>
        private int m_WorkType;
        /// <summary>
        /// 不需要设置主从模式设备列表
        /// </summary>
        private static List<int> m_NotSetSocketDeviceList = new List<int>();
        /// <summary>
        /// 只有特定工作模式的设备列表
        /// </summary>
        private static Dictionary<int, List<KeyValuePair<int, string>>> m_DeviceComWorkType = new Dictionary<int, List<KeyValuePair<int, string>>>();
        #endregion

        /// <summary>
        /// Runs once, before the type is first used, and fills both static tables from optional XML
        /// files; a missing file leaves its table empty. Each Device entry is parsed inside its own
        /// try, so an entry that fails is skipped and the rest still load, while an error from
        /// XElement.Load itself is not caught here.
        /// </summary>
        static _528SubDeviceSettingPage()
        {
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "NotSetSocketDevice.xml");
            if (File.Exists(filePath))
            {
                XElement xelle = XElement.Load(filePath);
                IEnumerable<XElement> deviceList = xelle.Elements("Device");
                foreach (XElement deviceNode in deviceList)
                {
                    try
                    {
                        // Lowercasing lets an uppercase "0X" pass the hex test too; blank entries
                        // are skipped.
                        string str = deviceNode.Value.Trim().ToLower();
                        if (!string.IsNullOrWhiteSpace(str))
                        {
                            // Base-16 Convert.ToInt32 accepts a leading 0x, so "0x1A" and "26"
                            // both give 26; "1a" without the prefix goes to the decimal branch,
                            // throws, and is dropped by the catch.
                            if (str.Contains("0x"))
                            {
                                int id = Convert.ToInt32(str, 16);
                                m_NotSetSocketDeviceList.Add(id);
                            }
                            else
                            {
                                int id = Convert.ToInt32(str);
                                m_NotSetSocketDeviceList.Add(id);
                            }
                        }
                    }
                    catch { }
                }
            }
            filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "DeviceComWorkType.xml");
            if (File.Exists(filePath))
            {
                XElement xelle = XElement.Load(filePath);
                IEnumerable<XElement> deviceList = xelle.Elements("Device");
                foreach (XElement deviceNode in deviceList)
                {
                    try
                    {
                        // Entries without an id attribute are ignored; the id is read as hex or
                        // decimal by the same prefix rule as the first file.
                        XAttribute xattr = deviceNode.Attribute("id");
                        if (null != xattr)
                        {
                            string str = xattr.Value.Trim().ToLower();
                            if (!string.IsNullOrWhiteSpace(str))
                            {
                                int id;
                                if (str.Contains("0x"))
                                {
                                    id = Convert.ToInt32(str, 16);
                                }
                                else
                                {
                                    id = Convert.ToInt32(str);
                                }

                                // Each child element's text names one COM work type, and that text
                                // is kept as the display string of the pair.
                                List<KeyValuePair<int, string>> workTypeList = new List<KeyValuePair<int, string>>();
                                foreach (XElement node in deviceNode.Elements())
                                {
                                    if (null != node)
                                    {
                                        string text = node.Value.Trim();
                                        int workType = 0;
                                        // Unrecognized text leaves workType at 0, which the check
                                        // below discards.
                                        switch (text)
                                        {
                                            case "232":
                                                workType = (int)ComWorkType_e.RS232;
                                                break;
                                            case "485":
                                                workType = (int)ComWorkType_e.RS485;
                                                break;
                                            case "422":
                                                workType = (int)ComWorkType_e.RS422;
                                                break;
                                            default:
                                                break;
                                        }
                                        if (0 != workType)
                                        {
                                            // A work type already in the list is skipped, so the
                                            // first one wins. Example: children 485, 485 and 232
                                            // give two pairs, RS485 with "485", then RS232 with
                                            // "232".
                                            bool hasFound = false;
                                            foreach (KeyValuePair<int, string> item in workTypeList)
                                            {
                                                if (workType == item.Key)
                                                {
                                                    hasFound = true;
                                                    break;
                                                }
                                            }
                                            if (!hasFound)
                                            {
                                                workTypeList.Add(new KeyValuePair<int, string>(workType, text));
                                            }
                                        }
                                    }
                                }

                                // A device with no recognized work type is not stored, and a
                                // repeated id keeps the list from its first entry.
                                if (workTypeList.Count > 0 && !m_DeviceComWorkType.ContainsKey(id))
                                {
                                    m_DeviceComWorkType.Add(id, workTypeList);
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Only stores the two infos and builds the UI; the settings are not read from DeviceStruct
        /// until EnterPage.
        /// </summary>
        public _528SubDeviceSettingPage(NetDevice netDevice, _528SubDeviceInfo subDeviceInfo, _704DeviceInfo deviceInfo)
        {
            this.m_SubDeviceInfo = subDeviceInfo;
            this.m_DeviceInfo = deviceInfo;

            // InitializeComponent must run before Init because property changes made there can
            // reach named controls such as groupHostConfig.
            this.InitializeComponent();
            this.Init();
        }

        private void Init()
        {
            // Option lists for the serial combo boxes come from the shared
            // SerialPortCommonManager.
            BaudrateList = SerialPortCommonManager.Single.GetBaudrateList();
            DatabitList = SerialPortCommonManager.Single.GetDatabitList();
            ParityList = SerialPortCommonManager.Single.GetParityList();
            StopbitList = SerialPortCommonManager.Single.GetStopbitList();

            // Each key is the value stored in ComMasterSlaveType and each text is localized;
            // master is 1 and slave is 0.
            List<KeyValuePair<int, string>> comMasterList = new List<KeyValuePair<int, string>>();
            comMasterList.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.MasterMode")));
            comMasterList.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.SlaveMode")));
            ComMasterSlaveTypeList = comMasterList;
            // 0 equals the registered default, so this assignment does not raise the header
            // callback.
            ComMasterSlaveType = 0;

            // Keys 0 and 1 are the values that ExitPage writes to ComModbusType.
            List<KeyValuePair<int, string>> comList = new List<KeyValuePair<int, string>>();
            comList.Add(new KeyValuePair<int, string>(0, "Modbus RTU"));
            comList.Add(new KeyValuePair<int, string>(1, "Modbus ASCII"));
            ComModbusTypeList = comList;
            ComModbusType = 0;

            // A single collection per page; EnterPage and the buttons only change its contents and
            // never replace it, so bindings to it stay attached.
            DestinationHostInfoList = new ObservableCollection<DestinationHostInfo>();
        }
        

        #region IWizardPage
        /// <summary>
        /// Loads DeviceStruct into the page on the first call only and always returns true;
        /// m_WorkType is refreshed on every call.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            this.m_WorkType = (int)m_DeviceInfo.WorkMode;
            if (!m_IsLoadedData)
            {
                this.m_IsLoadedData = true;
                ComMasterSlaveType = m_SubDeviceInfo.DeviceStruct.ComMasterSlaveType;
                ComModbusType = m_SubDeviceInfo.DeviceStruct.ComModbusType;
                // The struct's fields are cast into the int dependency properties here, and
                // ExitPage casts them back.
                Baudrate = (int)m_SubDeviceInfo.DeviceStruct.Baudrate;
                Databit = m_SubDeviceInfo.DeviceStruct.Databit;
                Parity = m_SubDeviceInfo.DeviceStruct.Parity;
                Stopbit = m_SubDeviceInfo.DeviceStruct.Stopbit;
                HeaderTimeout = m_SubDeviceInfo.DeviceStruct.HeaderTimeout;
                SpanTimeout = m_SubDeviceInfo.DeviceStruct.SpanTimeout;

                // Empties the collection before loading ConnectCount hosts from the
                // DestinationHost array.
                DestinationHostInfoList.Clear();
                
                if (m_SubDeviceInfo.DeviceStruct.ConnectCount > 0)
                {
                    for (int k = 0; k < m_SubDeviceInfo.DeviceStruct.ConnectCount; k++)
                    {
                        DestinationHostInfo info = new DestinationHostInfo();
                        // tmpIndex starts at 0 for each host, so the address is read from the
                        // start of that host's own byte field.
                        int tmpIndex = 0;
                        info.DestinationHostIPAddr = DeviceDataParse.BytesToIPString(m_SubDeviceInfo.DeviceStruct.DestinationHost[k].DestinationHostIPAddr, ref tmpIndex);
                        info.DestinationHostPort = m_SubDeviceInfo.DeviceStruct.DestinationHost[k].DestinationHostPort;
                        info.DestinationHostMinId = m_SubDeviceInfo.DeviceStruct.DestinationHost[k].DestinationHostMinId;
                        info.DestinationHostMaxId = m_SubDeviceInfo.DeviceStruct.DestinationHost[k].DestinationHostMaxId;
                        info.DestinationHostIdOffSet = m_SubDeviceInfo.DeviceStruct.DestinationHost[k].DestinationHostIdOffSet;
                        DestinationHostInfoList.Add(info);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Validates and saves the page; when the page was never entered, it returns true and
        /// leaves DeviceStruct untouched.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            if (!m_IsLoadedData)
            {
                return true;
            }
            // Refuses to leave when any host's ID range, inclusive at both ends, contains the
            // current device ID. Example: DeviceID 5 fails with range 1 to 10 and passes with 6 to
            // 10; DeviceStruct is not written when false is returned.
            foreach (DestinationHostInfo info in DestinationHostInfoList)
            {
                if (this.m_DeviceInfo.DeviceID >= info.DestinationHostMinId && this.m_DeviceInfo.DeviceID <= info.DestinationHostMaxId)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.TargetHostCantIncludeCurrentDevID"));
                    return false;
                }
            }

            // Fields are set through this local, and the result is assigned back to DeviceStruct
            // as the last step.
            ModbusGatewaySubSettingStruct tmpStruct = m_SubDeviceInfo.DeviceStruct;

            // Narrowing casts run unchecked by default, so out-of-range values wrap instead of
            // failing: a Databit of 264 would be stored as 8.
            tmpStruct.ComMasterSlaveType = (ushort)ComMasterSlaveType;
            tmpStruct.ComModbusType = (ushort)ComModbusType;
            tmpStruct.Baudrate = (uint)Baudrate;
            tmpStruct.Databit = (byte)Databit;
            tmpStruct.Parity = (byte)Parity;
            tmpStruct.Stopbit = (byte)Stopbit;
            tmpStruct.HeaderTimeout = (ushort)HeaderTimeout;
            tmpStruct.SpanTimeout = (ushort)SpanTimeout;

            // ConnectCount takes the full size of the list, which the add button keeps at no more
            // than 32 entries.
            tmpStruct.ConnectCount = DestinationHostInfoList.Count;
            for (int i = 0; i < DestinationHostInfoList.Count; i++)
            {
                // Only indices inside the existing DestinationHost array are written; slots past
                // the list's count keep their earlier contents.
                if (tmpStruct.DestinationHost.Length > i)
                {
                    tmpStruct.DestinationHost[i].DestinationHostIPAddr = DeviceDataParse.IPStringToBytes(DestinationHostInfoList[i].DestinationHostIPAddr);
                    tmpStruct.DestinationHost[i].DestinationHostPort = (ushort)DestinationHostInfoList[i].DestinationHostPort;
                    // Min, max and offset IDs are stored as bytes, so values above 255 wrap; for
                    // example, 300 becomes 44.
                    tmpStruct.DestinationHost[i].DestinationHostMinId = (byte)DestinationHostInfoList[i].DestinationHostMinId;
                    tmpStruct.DestinationHost[i].DestinationHostMaxId = (byte)DestinationHostInfoList[i].DestinationHostMaxId;
                    tmpStruct.DestinationHost[i].DestinationHostIdOffSet = (byte)DestinationHostInfoList[i].DestinationHostIdOffSet;
                }
            }
            m_SubDeviceInfo.DeviceStruct = tmpStruct;

            return true;
        }

        /// <summary>
        /// Plain auto-property; nothing in this page assigns it.
        /// </summary>
        public string WizardContentTitle
        {
            get;
            set;
        }
        #endregion

        #region DestinationHost
        /// <summary>
        /// Blocks a 33rd host: at 32 entries a message is shown and no dialog opens.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (DestinationHostInfoList.Count >= 32)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.32TargetHostIsMax"));
                return;
            }
            // A null argument opens the dialog empty for a new host; the callback runs when the
            // dialog's window state changes and adds a row only if the dialog result is OK.
            var editdlg = new EditDestinationHostDialog(null);
            editdlg.ShowDialog(
                (object obj, UiWindowStateChangedEventArgs args) =>
                {
                    if (DialogResult.OK == editdlg.DialogResult)
                    {
                        DestinationHostInfo info = new DestinationHostInfo();
                        info.DestinationHostIPAddr = editdlg.DestinationHostIPAddr;
                        info.DestinationHostPort = editdlg.DestinationHostPort;
                        info.DestinationHostMinId = editdlg.DestinationHostMinId;
                        info.DestinationHostMaxId = editdlg.DestinationHostMaxId;
                        info.DestinationHostIdOffSet = editdlg.DestinationHostIdOffSet;
                        DestinationHostInfoList.Add(info);
                    }
                }
            );
        }

        /// <summary>
        /// Edits the first selected row in place. DestinationHostInfo raises PropertyChanged in
        /// each setter, so the grid updates without the item being added again; nothing changes
        /// unless the dialog result is OK.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if(dgvDestinationHost.SelectedItems.Count>0)
            {
                DestinationHostInfo info = dgvDestinationHost.SelectedItems[0] as DestinationHostInfo;
                if(null!=info)
                {     
                    var editdlg = new EditDestinationHostDialog(info);
                    editdlg.ShowDialog(
                    (object obj, UiWindowStateChangedEventArgs args) =>
                    {
                        if (DialogResult.OK == editdlg.DialogResult)
                        {
                            info.DestinationHostIPAddr = editdlg.DestinationHostIPAddr;
                            info.DestinationHostPort = editdlg.DestinationHostPort;
                            info.DestinationHostMinId = editdlg.DestinationHostMinId;
                            info.DestinationHostMaxId = editdlg.DestinationHostMaxId;
                            info.DestinationHostIdOffSet = editdlg.DestinationHostIdOffSet;
                        }
                    }
                    );
                }
            }
        }

        /// <summary>
        /// Gathers the selected hosts first and removes them afterwards, because removing an item
        /// from the bound collection also changes SelectedItems, which would disturb a loop over
        /// it.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            List<DestinationHostInfo> deleteList = new List<DestinationHostInfo>();
            foreach (object obj in dgvDestinationHost.SelectedItems)
            {
                DestinationHostInfo info = obj as DestinationHostInfo;
                if(null!=info)
                {
                    deleteList.Add(info);
                }
            }
            foreach(DestinationHostInfo item in deleteList)
            {
                DestinationHostInfoList.Remove(item);
            }
        }

        /// <summary>
        /// Delete is enabled for any non-empty selection, and Edit is set enabled here only when
        /// exactly one row is selected; with no selection, both are disabled.
        /// </summary>
        private void dgvDestinationHost_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(dgvDestinationHost.SelectedItems.Count>0)
            {
                btnDelete.IsEnabled = true;
                if (dgvDestinationHost.SelectedItems.Count == 1)
                {
                    btnEdit.IsEnabled = true;
                }
            }
            else
            {
                btnDelete.IsEnabled = false;
                btnEdit.IsEnabled = false;
            }
        }
        #endregion
    }

    /// <summary>
    /// 目标主机信息
    /// </summary>
    public class DestinationHostInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts as an empty string rather than null, so a new row always holds an address string.
        /// </summary>
        private string m_DestinationHostIPAddr = "";
        /// <summary>
        /// 目标主机IP地址
        /// </summary>
        public string DestinationHostIPAddr
        {
            get { return m_DestinationHostIPAddr; }
            // Each setter raises PropertyChanged on every assignment, even when the value is the
            // same.
            set { m_DestinationHostIPAddr = value; OnPropertyChanged("DestinationHostIPAddr"); }
        }

        private int m_DestinationHostPort;
        /// <summary>
        /// 目标主机端口
        /// </summary>
        public int DestinationHostPort
        {
            get { return m_DestinationHostPort; }
            set { m_DestinationHostPort = value; OnPropertyChanged("DestinationHostPort"); }
        }

        /// <summary>
        /// MinId and MaxId form the inclusive range that ExitPage checks against the device ID and
        /// stores as bytes.
        /// </summary>
        private int m_DestinationHostMinId;
        /// <summary>
        /// 目标主机最小ID
        /// </summary>
        public int DestinationHostMinId
        {
            get { return m_DestinationHostMinId; }
            set { m_DestinationHostMinId = value; OnPropertyChanged("DestinationHostMinId"); }
        }

        private int m_DestinationHostMaxId;
        /// <summary>
        /// 目标主机最大ID
        /// </summary>
        public int DestinationHostMaxId
        {
            get { return m_DestinationHostMaxId; }
            set { m_DestinationHostMaxId = value; OnPropertyChanged("DestinationHostMaxId"); }
        }

        private int m_DestinationHostIdOffSet;
        /// <summary>
        /// 目标主机ID映射偏移量
        /// </summary>
        public int DestinationHostIdOffSet
        {
            get { return m_DestinationHostIdOffSet; }
            set { m_DestinationHostIdOffSet = value; OnPropertyChanged("DestinationHostIdOffSet"); }
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// Raised by every property setter, so bound views pick up edits made to an existing row.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Checks for null first because the event has no handlers until something subscribes.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
