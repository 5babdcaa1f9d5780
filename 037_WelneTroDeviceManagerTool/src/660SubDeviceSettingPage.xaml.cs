/*
 * A wizard page edits one device's socket and serial-port settings, which are held in a
 * _660SubDeviceInfo block, and _660SubDeviceInfo converts that block to and from a fixed-layout
 * byte array. Two XML files in the Config folder are read once, when the type is first used, into
 * static tables keyed by device model ID. The constructor uses those tables to hide the socket
 * section and to choose which serial port types the page offers. EnterPage copies the block into
 * the bound properties on its first call only. ExitPage validates the edited text, writes every
 * value back to the block in one pass, and copies the IsUseLanraBex choice onto the NetDevice.
 */
using MAXControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using LanraBex.Windows;
using LanraBex.Entity;
using System.Linq.Expressions;
using System.Xml.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LanraBex.Windows.Controls;
using LanraBex.Message;
using System.Windows.Controls.Primitives;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 设备配置页面
    /// </summary>
    public partial class _660SubDeviceSettingPage : BaseComSettingPage, IWizardContent
    {
        #region 成员
        /// <summary>
        /// 设备配置信息
        /// </summary>
        private _660SubDeviceInfo m_DeviceInfo;

        /// <summary>
        /// ServerName2
        /// </summary>
        public static readonly DependencyProperty ServerName2Property = DependencyProperty.Register(
                    "ServerName2", typeof(string), typeof(_660SubDeviceSettingPage), new PropertyMetadata(""));

        /// <summary>
        /// 服务地址2
        /// </summary>
        public string ServerName2
        {
            // The second server's port is kept as text, not as a number, so the text box can hold
            // any input. ExitPage is the only place it is parsed and range-checked. The default of
            // "" means Trim in ExitPage has a string to work on before any value is loaded.
            get { return (string)GetValue(ServerName2Property); }
            set { SetValue(ServerName2Property, value); }
        }

        /// <summary>
        /// ServerPort2
        /// </summary>
        public static readonly DependencyProperty ServerPort2Property = DependencyProperty.Register(
                    "ServerPort2", typeof(string), typeof(_660SubDeviceSettingPage), new PropertyMetadata(""));

        /// <summary>
        /// 服务端口2
        /// </summary>
        public string ServerPort2
        {
            // Same as ServerPort2: the text is parsed only on exit, and an empty value leaves the
            // stored port at 0.
            get { return (string)GetValue(ServerPort2Property); }
            set { SetValue(ServerPort2Property, value); }
        }

        /// <summary>
        /// ServerName3
        /// </summary>
        public static readonly DependencyProperty ServerName3Property = DependencyProperty.Register(
                    "ServerName3", typeof(string), typeof(_660SubDeviceSettingPage), new PropertyMetadata(""));

        /// <summary>
        /// 服务地址3
        /// </summary>
        public string ServerName3
        {
            // The third server address is written back to the block as typed. Unlike the ports, it
            // is not trimmed or validated in ExitPage.
            get { return (string)GetValue(ServerName3Property); }
            set { SetValue(ServerName3Property, value); }
        }

        /// <summary>
        /// ServerPort3
        /// </summary>
        public static readonly DependencyProperty ServerPort3Property = DependencyProperty.Register(
                    "ServerPort3", typeof(string), typeof(_660SubDeviceSettingPage), new PropertyMetadata(""));

        /// <summary>
        /// 服务端口3
        /// </summary>
        public string ServerPort3
        {
            // Parsed on exit like the other ports. For UDP-style work types 1 and 3, an
            // out-of-range value falls back to the port already stored in the block.
            get { return (string)GetValue(ServerPort3Property); }
            set { SetValue(ServerPort3Property, value); }
        }

        /// <summary>
        /// 是否已加载数据
        /// </summary>
        private bool m_IsLoadedData = false;

        /// <summary>
        /// 设备
        /// </summary>
        private NetDevice m_NetDevice;

        /// <summary>
        /// 不需要设置Socket的设备
        /// </summary>
        private static List<int> m_NotSetSocketDeviceList = new List<int>();

        /// <summary>
        /// 设备串口工作方式
        /// </summary>
        private static Dictionary<int, List<KeyValuePair<int, string>>> m_DeviceComWorkType = new Dictionary<int, List<KeyValuePair<int, string>>>();
        #endregion


        #region 构造函数
        /// <summary>
        /// 静态构造函数
        /// </summary>
        static _660SubDeviceSettingPage()
        {
            // Runs once for the whole type, before the first page is built, so every page instance
            // shares the two tables filled here. A missing file simply leaves its table empty.
            string settingFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config\NotSetSocketDevice.xml");
            if (File.Exists(settingFile))
            {
                // Each Device element's text is one model ID. The IDs are compared with
                // NetDevice.ModelId in the constructor to decide whether the socket group box is
                // hidden.
                var eles = XElement.Load(settingFile).Elements("Device");
                foreach (var item in eles)
                {
                    try
                    {
                        // The ID is lower-cased so the "0x" check below also catches "0X".
                        // Convert.ToInt32 with base 16 accepts the prefix, so "0x10" and "16" both
                        // give 16. An entry that fails to parse is dropped by the empty catch, and
                        // the remaining entries are still read.
                        string id = item.Value.Trim().ToLower();
                        if (string.IsNullOrWhiteSpace(id))
                        {
                            continue;
                        }
                        if (id.Contains("0x"))
                        {
                            int iId = Convert.ToInt32(id, 16);
                            m_NotSetSocketDeviceList.Add(iId);
                        }
                        else
                        {
                            int iId2 = Convert.ToInt32(id);
                            m_NotSetSocketDeviceList.Add(iId2);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // The second file maps a model ID, taken from each Device element's id attribute, to
            // the serial port types that model supports.
            settingFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Config\DeviceComWorkType.xml");
            if (File.Exists(settingFile))
            {
                var eles = XElement.Load(settingFile).Elements("Device");
                foreach (var item in eles)
                {
                    try
                    {
                        var attr = item.Attribute("id");
                        if (attr == null)
                        {
                            continue;
                        }
                        string id = attr.Value.Trim().ToLower();
                        if (string.IsNullOrWhiteSpace(id))
                        {
                            continue;
                        }

                        // The key is parsed the same way as above: a "0x" prefix means
                        // hexadecimal, otherwise decimal.
                        int key;
                        if (id.Contains("0x"))
                        {
                            key = Convert.ToInt32(id, 16);
                        }
                        else
                        {
                            key = Convert.ToInt32(id);
                        }


                        // Every child element of a Device is read, whatever its name. Only its
                        // text decides the port type.
                        List<KeyValuePair<int, string>> values = new List<KeyValuePair<int, string>>();
                        var typeEles = item.Elements();
                        foreach (var typeItem in typeEles)
                        {
                            if (typeItem == null)
                            {
                                continue;
                            }
                            string strComType = typeItem.Value.Trim();
                            int iComType = 0;
                            // The text "232", "485" or "422" maps to code 1, 2 or 3, which is the
                            // same coding _660SubDeviceInfo.ComType uses. Any other text keeps
                            // code 0 and is skipped by the next check.
                            switch (strComType)
                            {
                                case "232":
                                    iComType = 1;
                                    break;
                                case "485":
                                    iComType = 2;
                                    break;
                                case "422":
                                    iComType = 3;
                                    break;
                            }
                            if (iComType == 0)
                            {
                                continue;
                            }

                            // A type listed twice for one device is kept once, in its first
                            // position. For example, children 485, 232, 485 give the list
                            // (2,"485"), (1,"232").
                            bool isOperat = true;
                            foreach (var value in values)
                            {
                                if (value.Key == iComType)
                                {
                                    isOperat = false;
                                    break;
                                }
                            }
                            if (isOperat)
                            {
                                values.Add(new KeyValuePair<int, string>(iComType, strComType));
                            }
                        }

                        // A device with no recognised types is not added, so the page's default
                        // list applies to it. If the same ID appears twice in the file, the first
                        // entry wins and later ones are ignored.
                        if ((values.Count > 0) && !m_DeviceComWorkType.ContainsKey(key))
                        {
                            m_DeviceComWorkType.Add(key, values);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public _660SubDeviceSettingPage(NetDevice netDevice, _660SubDeviceInfo deviceInfo)
        {
            // The two objects are kept rather than copied. EnterPage reads from m_DeviceInfo, and
            // ExitPage writes back into it and into m_NetDevice.
            m_NetDevice = netDevice;
            m_DeviceInfo = deviceInfo;
            InitializeComponent();

            // Models listed in NotSetSocketDevice.xml get the socket section collapsed. ExitPage
            // then skips all port validation, and it stores 0 for the local port and all three
            // server ports.
            if (m_NotSetSocketDeviceList.Contains(netDevice.ModelId))
            {
                this.SocketSettingVisibility = Visibility.Collapsed;
            }

            if (m_DeviceComWorkType.ContainsKey(netDevice.ModelId))
            {
                // The list from the static table is assigned directly, so pages for the same model
                // share one list instance. It must be set before Init runs, because Init fills in
                // a default only when ComTypeList is still null.
                this.ComTypeList = m_DeviceComWorkType[netDevice.ModelId];
            }

            // Work type 0 is always offered first. Models 615 and 616 get codes 1 and 2 with their
            // own labels, and every other model gets only code 1.
            List<KeyValuePair<int, string>> com_work_type = new List<KeyValuePair<int, string>>();
            com_work_type.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType1")));
            if (netDevice.ModelId == 615 || netDevice.ModelId == 616)
            {
                com_work_type.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType3")));
                com_work_type.Add(new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType4")));
                // For models 615 and 616 only, the serial group box is moved to the top row and
                // the socket group box to the second row.
                Grid.SetRow(groupBoxSocket, 1);
                Grid.SetRow(groupBoxCom, 0);
            }
            else
            {
                com_work_type.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")));
            }
            this.ComWorkTypeList = com_work_type;

            this.ComWorkTypeVisibility = Visibility.Visible;
            this.ComModeVisibility = Visibility.Collapsed;
            // Init sets the selection lists. It must run after the ComTypeList assignment above
            // and before EnterPage binds the saved values to these lists.
            Init();
            // The handler unsubscribes itself, so it runs only on the first layout pass. That pass
            // is when btnLocalIP gets its Click handler.
            this.LayoutUpdated += DeviceComInfoSettingPage_LayoutUpdated;
        }

        private void DeviceComInfoSettingPage_LayoutUpdated(object sender, EventArgs e)
        {
            // Click handlers for btnLocalIP2 and btnLocalIP3 are not attached here.
            btnLocalIP.Click += btnLocalIP_Click;
            this.LayoutUpdated -= DeviceComInfoSettingPage_LayoutUpdated;
        }


        private void btnLocalIP_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first IPv4 address of this computer, in the order DNS returns them, becomes
                // the server address. IPv6 entries are skipped. If there is no IPv4 address,
                // ServerName keeps its current text.
                IPAddress[] ipArr = Dns.GetHostAddresses(Dns.GetHostName());
                if (ipArr != null && ipArr.Length > 0)
                {
                    foreach (var item in ipArr)
                    {
                        if (item.AddressFamily == AddressFamily.InterNetwork)
                        {
                            this.ServerName = item.ToString();
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }
        private void btnLocalIP2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same lookup as btnLocalIP_Click, but the result goes to the second server
                // address.
                IPAddress[] ipArr = Dns.GetHostAddresses(Dns.GetHostName());
                if (ipArr != null && ipArr.Length > 0)
                {
                    foreach (var item in ipArr)
                    {
                        if (item.AddressFamily == AddressFamily.InterNetwork)
                        {
                            this.ServerName2 = item.ToString();
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }
        private void btnLocalIP3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same lookup again, filling the third server address.
                IPAddress[] ipArr = Dns.GetHostAddresses(Dns.GetHostName());
                if (ipArr != null && ipArr.Length > 0)
                {
                    foreach (var item in ipArr)
                    {
                        if (item.AddressFamily == AddressFamily.InterNetwork)
                        {
                            this.ServerName3 = item.ToString();
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Socket work types 0, 2 and 3 are offered here, with no entry for 1. ExitPage still
            // treats 1 like 3 when it validates ports.
            List<KeyValuePair<int, string>> worktype = new List<KeyValuePair<int, string>>();
            worktype.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Net.TcpClient")));
            worktype.Add(new KeyValuePair<int, string>(2, "UDP Appointed"));
            worktype.Add(new KeyValuePair<int, string>(3, "UDP Normal"));
            this.SocketWorkTypeList = worktype;

            // Used only when the constructor found no entry for this model in
            // DeviceComWorkType.xml. In that case RS-485 (code 2) is the only choice, which
            // matches the block's default ComType of 2.
            if (this.ComTypeList == null)
            {
                List<KeyValuePair<int, string>> comTypes = new List<KeyValuePair<int, string>>();
                comTypes.Add(new KeyValuePair<int, string>(2, "485"));
                this.ComTypeList = comTypes;
            }

            // The serial-port choice lists come from the shared SerialPortCommonManager.Single.
            // Baudrate, Databit and the other selected values set in EnterPage are expected to
            // match entries in these lists.
            this.BaudrateList = SerialPortCommonManager.Single.GetBaudrateList();
            this.DatabitList = SerialPortCommonManager.Single.GetDatabitList();
            this.ParityList = SerialPortCommonManager.Single.GetAppointParityList();
            this.StopbitList = SerialPortCommonManager.Single.GetAllStopbitList();
            this.FlowControlList = SerialPortCommonManager.Single.GetFlowControlList();
        }
        #endregion

        #region 进入页面
        /// <summary>
        /// 进入页面
        /// </summary>
        /// <param name="initiator"></param>
        /// <returns></returns>
        public bool EnterPage(object initiator)
        {
            // Values are copied from the block only on the first entry. When the user goes back
            // and forth in the wizard, later entries keep whatever was typed. ExitPage uses the
            // same flag to skip writing when the page was never shown.
            if (!m_IsLoadedData)
            {
                m_IsLoadedData = true;

                this.SocketWorkType = (int)m_DeviceInfo.SocWorkType;
                // The port numbers become text for the text boxes. ExitPage parses them back, so a
                // saved 7000 round-trips as "7000".
                this.SocketLocalPort = m_DeviceInfo.SocLocalPort.ToString();
                this.ServerName = m_DeviceInfo.Server;
                this.ServerPort = m_DeviceInfo.ServerPort.ToString();

                this.ServerName2 = m_DeviceInfo.Server2;
                this.ServerPort2 = m_DeviceInfo.ServerPort2.ToString();
                this.ServerName3 = m_DeviceInfo.Server3;
                this.ServerPort3 = m_DeviceInfo.ServerPort3.ToString();

                // IsUse has already been decoded by SetBytes, where a stored word of 0 means true.
                this.IsUseLanraBex = m_DeviceInfo.IsUse;

                this.Baudrate = (int)m_DeviceInfo.ComBaudRate;
                this.Databit = (int)m_DeviceInfo.ComDataBits;
                this.Parity = (int)m_DeviceInfo.ComParity;
                this.Stopbit = (int)m_DeviceInfo.ComStopBits;
                this.FlowControl = (int)m_DeviceInfo.ComControlType;
                this.BytesIntervalTimeOut = m_DeviceInfo.ComTimeout.ToString();
                this.MaxFrameLength = m_DeviceInfo.ComMaxFrame.ToString();
                this.DataStartFrameIndexLength = (int)m_DeviceInfo.ComFrameStartLen;
                this.DataStartFrameIndex = (int)m_DeviceInfo.ComFrameStartByteOrder;
                this.DataEndFrameIndexLength = (int)m_DeviceInfo.ComFrameStopLen;
                this.DataEndFrameIndex = (int)m_DeviceInfo.ComFrameStopByteOrder;
                this.ComType = (int)m_DeviceInfo.ComType;
                this.ComWorkType = (int)m_DeviceInfo.ComWorkType;

                // Work types 0 and 2 count as client mode. For example, 3 gives IsClientModel
                // false and IsTcpModel false.
                if (SocketWorkType == 0 || SocketWorkType == 2)
                {
                    IsClientModel = true;
                }
                else
                {
                    IsClientModel = false;
                }

                // Only work types below 2 count as TCP, so 0 does and 2 and 3 do not. Both flags
                // are worked out once here from the loaded value and are not recomputed on later
                // entries.
                if (SocketWorkType < 2)
                {
                    IsTcpModel = true;
                }
                else
                {
                    IsTcpModel = false;
                }
            }

            // This is checked on every entry, not only the first. With keep-alive enabled, LANRABEX is
            // forced off and its controls are disabled.
            if (m_NetDevice.KeepliveEnabled)
            {
                this.IsUseLanraBex = false;
                this.spLanraBex.IsEnabled = false;
            }
            else
            {
                this.spLanraBex.IsEnabled = true;
            }
            // The page can always be entered, so true is returned on every call.
            return true;
        }
        #endregion

        #region 退出页面
        /// <summary>
        /// 退出页面
        /// </summary>
        /// <param name="dataAccepter"></param>
        /// <returns></returns>
        public bool ExitPage(object dataAccepter)
        {
            // If EnterPage never ran, the bound properties were never filled from the block.
            // Returning true here leaves the block exactly as it was.
            if (!m_IsLoadedData)
            {
                return true;
            }

            // The port locals start at 0. When the socket section is hidden, or a server port box
            // is empty, that 0 is what gets written to the block below.
            int iSockInPort = 0;
            int iSockOutPort = 0;
            int iSockOutPort2 = 0;
            int iSockOutPort3 = 0;
            if (this.SocketSettingVisibility == Visibility.Visible)
            {
                // The local port is required in every work type. Text that does not parse falls
                // back to 0 so that the range check below rejects it: "abc" becomes 0, which is
                // below 1.
                if (string.IsNullOrEmpty(this.SocketLocalPort.Trim()))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.LocalPortCantNull"));
                    return false;
                }
                if (!int.TryParse(this.SocketLocalPort.Trim(), out iSockInPort))
                {
                    iSockInPort = 0;
                }
                if (iSockInPort < 1 || iSockInPort > 65535)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.LocalPortInvalid"));
                    return false;
                }

                // A server port is required only for work types 1 and 3. For the other types an
                // empty box is allowed and stores 0.
                if (this.SocketWorkType == 1 || this.SocketWorkType == 3)
                {
                    if (string.IsNullOrEmpty(this.ServerPort.Trim()))
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ServerPortCantNull"));
                        return false;
                    }
                }

                // A non-empty server port outside 1 to 65535 is handled differently by work type.
                // Types 1 and 3 quietly fall back to the port already stored in the block, for
                // example "70000" becomes the stored 8000. Other types show an error and stay on
                // the page.
                if (!string.IsNullOrEmpty(this.ServerPort.Trim()))
                {
                    if (!int.TryParse(this.ServerPort.Trim(), out iSockOutPort))
                    {
                        iSockOutPort = 0;
                    }
                    if (iSockOutPort < 1 || iSockOutPort > 65535)
                    {
                        if (SocketWorkType == 1 || SocketWorkType == 3)
                        {
                            iSockOutPort = (int)this.m_DeviceInfo.ServerPort;
                        }
                        else
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ServerPortInvalid"));
                            return false;
                        }
                    }
                }

                // Second server port, using the same rules as the first: empty stores 0, and out
                // of range falls back or shows an error depending on the work type.
                if (!string.IsNullOrEmpty(this.ServerPort2.Trim()))
                {
                    if (!int.TryParse(this.ServerPort2.Trim(), out iSockOutPort2))
                    {
                        iSockOutPort2 = 0;
                    }
                    if (iSockOutPort2 < 1 || iSockOutPort2 > 65535)
                    {
                        if (SocketWorkType == 1 || SocketWorkType == 3)
                        {
                            iSockOutPort2 = (int)this.m_DeviceInfo.ServerPort2;
                        }
                        else
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ServerPortInvalid"));
                            return false;
                        }
                    }
                }


                // Third server port, using the same rules. Every validation step runs before
                // anything is written, so a false return leaves the block unchanged.
                if (!string.IsNullOrEmpty(this.ServerPort3.Trim()))
                {
                    if (!int.TryParse(this.ServerPort3.Trim(), out iSockOutPort3))
                    {
                        iSockOutPort3 = 0;
                    }
                    if (iSockOutPort3 < 1 || iSockOutPort3 > 65535)
                    {
                        if (SocketWorkType == 1 || SocketWorkType == 3)
                        {
                            iSockOutPort3 = (int)this.m_DeviceInfo.ServerPort3;
                        }
                        else
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ServerPortInvalid"));
                            return false;
                        }
                    }
                }
            }

            // The byte interval timeout must be a non-negative integer that fits in a uint. For
            // example, "-5" and "1.5" both fail TryParse and show the invalid message.
            uint iBytesIntervalTimeOut = 0;
            if (string.IsNullOrEmpty(this.BytesIntervalTimeOut.Trim()))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ByteIntervalCantNull"));
                return false;
            }
            if (!uint.TryParse(this.BytesIntervalTimeOut.Trim(), out iBytesIntervalTimeOut))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ByteIntervalInvalid"));
                return false;
            }

            int iMaxFrameLength = 0;
            if (string.IsNullOrEmpty(this.MaxFrameLength.Trim()))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.MaxFrameLenCantNull"));
                return false;
            }
            // The frame length must lie between 0 and 1024.
            if (!int.TryParse(this.MaxFrameLength.Trim(), out iMaxFrameLength) || iMaxFrameLength < 0 || iMaxFrameLength > 1024)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.MaxFrameLenInvalid"));
                return false;
            }

            // This point is reached only after all checks have passed. The whole block is then
            // overwritten in one pass, including serial fields whose values came straight from the
            // selection lists without further checks.
            m_DeviceInfo.SocWorkType = (uint)this.SocketWorkType;
            m_DeviceInfo.SocLocalPort = (uint)iSockInPort;
            m_DeviceInfo.Server = this.ServerName;
            m_DeviceInfo.ServerPort = (uint)iSockOutPort;
            m_DeviceInfo.Server2 = this.ServerName2;
            m_DeviceInfo.ServerPort2 = (uint)iSockOutPort2;
            m_DeviceInfo.Server3 = this.ServerName3;
            m_DeviceInfo.ServerPort3 = (uint)iSockOutPort3;
            m_DeviceInfo.IsUse = this.IsUseLanraBex;


            m_DeviceInfo.ComBaudRate = (uint)this.Baudrate;
            m_DeviceInfo.ComDataBits = (uint)this.Databit;
            m_DeviceInfo.ComParity = (uint)this.Parity;
            m_DeviceInfo.ComStopBits = (uint)this.Stopbit;
            m_DeviceInfo.ComControlType = (uint)this.FlowControl;
            m_DeviceInfo.ComTimeout = iBytesIntervalTimeOut;
            m_DeviceInfo.ComMaxFrame = (uint)iMaxFrameLength;
            m_DeviceInfo.ComFrameStartLen = (uint)this.DataStartFrameIndexLength;
            m_DeviceInfo.ComFrameStartByteOrder = (uint)this.DataStartFrameIndex;
            m_DeviceInfo.ComFrameStopLen = (uint)this.DataEndFrameIndexLength;
            m_DeviceInfo.ComFrameStopByteOrder = (uint)this.DataEndFrameIndex;
            // ComType and ComWorkType are cast through ushort before being stored in uint
            // properties, so any value above 65535 would keep only its low 16 bits.
            m_DeviceInfo.ComType = (ushort)this.ComType;
            m_DeviceInfo.ComWorkType = (ushort)this.ComWorkType;
            // The LANRABEX choice is copied to the device as well as to the block.
            this.m_NetDevice.LanraBexEnabled = IsUseLanraBex;
            return true;
        }
        #endregion

        #region IWizardContent 成员

        /// <summary>
        /// 内容标题
        /// </summary>
        public string WizardContentTitle { get; set; }

        #endregion
    }

    /// <summary>
    /// 设备配置信息
    /// </summary>
    public class _660SubDeviceInfo : DeviceInfoBase
    {
        /// <summary>
        /// Socket工作模式 0：TCP Client模式 2：UDP Appointed模式 3：UDP Normal模式
        /// </summary>
        public uint SocWorkType { get; set; }

        /// <summary>
        /// 本地端口
        /// </summary>
        public uint SocLocalPort { get; set; }

        /// <summary>
        /// 远端域名
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// 远端端口
        /// </summary>
        public uint ServerPort { get; set; }

        /// <summary>
        /// 远端域名2
        /// </summary>
        public string Server2 { get; set; }

        /// <summary>
        /// 远端端口2
        /// </summary>
        public uint ServerPort2 { get; set; }

        /// <summary>
        /// 远端域名3
        /// </summary>
        public string Server3 { get; set; }

        /// <summary>
        /// 远端端口3
        /// </summary>
        public uint ServerPort3 { get; set; }

        /// <summary>
        /// 是否启用VCOM
        /// </summary>
        public bool IsUse { get; set; }

        /// <summary>
        /// 波特率
        /// </summary>
        public uint ComBaudRate { get; set; }

        /// <summary>
        /// 数据位
        /// </summary>
        public uint ComDataBits { get; set; }

        /// <summary>
        /// 校验位
        /// </summary>
        public uint ComParity { get; set; }

        /// <summary>
        /// 停止位
        /// </summary>
        public uint ComStopBits { get; set; }

        /// <summary>
        /// 控制流类型
        /// </summary>
        public uint ComControlType { get; set; }

        /// <summary>
        /// 字节间隔超时Ms
        /// </summary>
        public uint ComTimeout { get; set; }

        /// <summary>
        /// 一帧数据最大长度
        /// </summary>
        public uint ComMaxFrame { get; set; }

        /// <summary>
        /// FrameStart长度
        /// </summary>
        public uint ComFrameStartLen { get; set; }

        /// <summary>
        /// FrameStart字节序
        /// </summary>
        public uint ComFrameStartByteOrder { get; set; }

        /// <summary>
        /// FrameStop长度
        /// </summary>
        public uint ComFrameStopLen { get; set; }

        /// <summary>
        /// FrameStop字节序
        /// </summary>
        public uint ComFrameStopByteOrder { get; set; }

        /// <summary>
        /// 串口类型 1：232 2：485 3：422
        /// </summary>
        public uint ComType { get; set; }

        /// <summary>
        /// 串口数据输出方式
        /// </summary>
        public uint ComWorkType { get; set; }

        /// <summary>
        /// These network and access-point values have no controls on this page. They are read by
        /// SetBytes and written back by GetBytes unchanged, so a device's values pass through.
        /// </summary>
        public int NetWorkType = 0;
        public int APChannel = 0;
        public string APSSID;
        public string APPwd;
        public string STASSID;
        public string STAPwd;

        /// <summary>
        /// 构造函数
        /// </summary>
        public _660SubDeviceInfo()
            : base()
        {
            // The block size in bytes is 20 four-byte numbers, plus five 64-byte strings, plus two
            // 32-byte strings: 80 + 320 + 64 = 464. This matches the fields SetBytes reads. Adding
            // a field to the layout means updating this figure too.
            Lenth = 4 * 20 + 64 * 5 + 32 * 2;

            // These defaults stay in place when SetBytes is given too little data, because
            // SetBytes then returns without changing anything.
            SocWorkType = 0;
            SocLocalPort = 7000;
            Server = "10.1.1.1";
            ServerPort = 8000;
            Server2 = "10.1.1.1";
            ServerPort2 = 8001;
            Server3 = "10.1.1.1";
            ServerPort3 = 8002;
            ComBaudRate = 9600;
            ComDataBits = 8;
            ComParity = 1;
            ComStopBits = 1;
            ComControlType = 0;
            ComFrameStartLen = 0;
            ComFrameStartByteOrder = 0;
            ComFrameStopLen = 0;
            ComFrameStopByteOrder = 0;
            ComType = 2;
            ComWorkType = 0;
            NetWorkType = 0;
        }

        /// <summary>
        /// 设置设备信息值
        /// </summary>
        /// <param name="data">值数组</param>
        /// <param name="offset">偏移</param>
        public override void SetBytes(byte[] data, int offset)
        {
            // Data shorter than Lenth counting from offset is ignored as a whole, so a partial
            // read never leaves some fields new and others old. For example, 400 bytes at offset 0
            // is less than 464, so nothing changes.
            if (data == null || (data.Length - offset) < Lenth)
            {
                return;
            }

            // Each read advances the local offset past the field it reads, so the order of these
            // lines is the byte layout. Changing the order without changing GetBytes would put
            // values into the wrong fields. The caller's offset is not moved, because it is passed
            // by value.
            SocWorkType = DeviceDataParse.ReadUInt32(data, ref offset);
            SocLocalPort = DeviceDataParse.ReadUInt32(data, ref offset);
            Server = DeviceDataParse.ReadString(data, ref offset, 64);
            ServerPort = DeviceDataParse.ReadUInt32(data, ref offset);

            Server2 = DeviceDataParse.ReadString(data, ref offset, 64);
            ServerPort2 = DeviceDataParse.ReadUInt32(data, ref offset);

            Server3 = DeviceDataParse.ReadString(data, ref offset, 64);
            ServerPort3 = DeviceDataParse.ReadUInt32(data, ref offset);

            // The flag is stored inverted: a word of 0 means IsUse is true and any other value
            // means false. GetBytes writes 0 for true and 1 for false to match.
            IsUse = DeviceDataParse.ReadUInt32(data, ref offset) == 0 ? true : false;
            ComBaudRate = DeviceDataParse.ReadUInt32(data, ref offset);
            ComDataBits = DeviceDataParse.ReadUInt32(data, ref offset);
            ComParity = DeviceDataParse.ReadUInt32(data, ref offset);
            ComStopBits = DeviceDataParse.ReadUInt32(data, ref offset);
            ComControlType = DeviceDataParse.ReadUInt32(data, ref offset);
            ComTimeout = DeviceDataParse.ReadUInt32(data, ref offset);
            ComMaxFrame = DeviceDataParse.ReadUInt32(data, ref offset);
            ComFrameStartLen = DeviceDataParse.ReadUInt32(data, ref offset);
            ComFrameStartByteOrder = DeviceDataParse.ReadUInt32(data, ref offset);
            ComFrameStopLen = DeviceDataParse.ReadUInt32(data, ref offset);
            ComFrameStopByteOrder = DeviceDataParse.ReadUInt32(data, ref offset);
            ComType = DeviceDataParse.ReadUInt32(data, ref offset);
            // The network type, channel and the two SSID/password pairs form the tail of the
            // block, after ComType. They are read only to keep them for GetBytes.
            NetWorkType = DeviceDataParse.ReadInt32(data, ref offset);
            APChannel = DeviceDataParse.ReadInt32(data, ref offset);
            APSSID = DeviceDataParse.ReadString(data, ref offset, 32);
            APPwd = DeviceDataParse.ReadString(data, ref offset, 64);
            STASSID = DeviceDataParse.ReadString(data, ref offset, 32);
            STAPwd = DeviceDataParse.ReadString(data, ref offset, 64);
        }

        /// <summary>
        /// 获取设备信息值
        /// </summary>
        /// <returns></returns>
        public override byte[] GetBytes()
        {
            // The fields are written in the same order, with the same string widths, that SetBytes
            // reads them. Bytes produced here can therefore be read back by SetBytes at offset 0.
            List<byte> buffer = new List<byte>();

            buffer.AddRange(DeviceDataParse.ObjectToBytes(SocWorkType, FieldType.DWord));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(SocLocalPort, FieldType.DWord));
            buffer.AddRange(DeviceDataParse.StringToBytes(Server, 64));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(ServerPort, FieldType.DWord));

            buffer.AddRange(DeviceDataParse.StringToBytes(Server2, 64));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(ServerPort2, FieldType.DWord));

            buffer.AddRange(DeviceDataParse.StringToBytes(Server3, 64));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(ServerPort3, FieldType.DWord));

            // The boolean is inverted again, the reverse of SetBytes: true is sent as 0 and false
            // as 1.
            buffer.AddRange(DeviceDataParse.ObjectToBytes(IsUse ? 0 : 1, FieldType.DWord));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(ComBaudRate, FieldType.DWord));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(ComDataBits, FieldType.DWord));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(ComParity, FieldType.DWord));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(ComStopBits, FieldType.DWord));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(ComControlType, FieldType.DWord));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(ComTimeout, FieldType.DWord));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(ComMaxFrame, FieldType.DWord));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(ComFrameStartLen, FieldType.DWord));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(ComFrameStartByteOrder, FieldType.DWord));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(ComFrameStopLen, FieldType.DWord));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(ComFrameStopByteOrder, FieldType.DWord));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(ComType, FieldType.DWord));
            // These values are written back exactly as SetBytes last read them, or as the
            // constructor's defaults if nothing was read.
            buffer.AddRange(DeviceDataParse.ObjectToBytes(NetWorkType, FieldType.Int));
            buffer.AddRange(DeviceDataParse.ObjectToBytes(APChannel, FieldType.Int));
            buffer.AddRange(DeviceDataParse.StringToBytes(APSSID, 32));
            buffer.AddRange(DeviceDataParse.StringToBytes(APPwd, 64));
            buffer.AddRange(DeviceDataParse.StringToBytes(STASSID, 32));
            buffer.AddRange(DeviceDataParse.StringToBytes(STAPwd, 64));
            return buffer.ToArray();
        }
    }
}
