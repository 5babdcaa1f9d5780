/*
 * Wizard page that edits the socket and serial-port settings of one _252SubDeviceInfo record
 * belonging to a NetDevice. The static constructor reads two optional XML files from the Config
 * folder once per process. One lists model ids whose socket settings are hidden, and the other
 * gives the serial port types each model supports. The instance constructor and Init then use the
 * device's ModelId to choose option lists, labels, layout and visibilities. EnterPage copies the
 * record into the bound properties the first time it runs, and ExitPage validates the edited text
 * and writes everything back into that same record and into NetDevice.LanraBexEnabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;


namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// _252SubDeviceSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class _252SubDeviceSettingPage : BaseComSettingPage, IWizardContent
    {
        /// <summary>
        /// Defaults to Visible, and nothing in this file changes it.
        /// </summary>
        public static readonly DependencyProperty LanraBexParamVisibilityProperty =
            DependencyProperty.Register("LanraBexParamVisibility", typeof(Visibility), typeof(_252SubDeviceSettingPage), new PropertyMetadata(Visibility.Visible));

        public Visibility LanraBexParamVisibility
        {
            get { return (Visibility)GetValue(LanraBexParamVisibilityProperty); }
            set { SetValue(LanraBexParamVisibilityProperty, value); }
        }
        /// <summary>
        /// The caller's record, supplied at construction. EnterPage reads it and ExitPage
        /// overwrites its fields in place, so the caller sees the edits without receiving a new
        /// object.
        /// </summary>
        private _252SubDeviceInfo m_DeviceInfo;

        /// <summary>
        /// 已加载数据
        /// </summary>
        private bool m_IsLoadedData = false;

        /// <summary>
        /// 网络设备
        /// </summary>
        private NetDevice m_NetDevice;

        /// <summary>
        /// Model ids read from NotSetSocketDevice.xml. The list is static, so every page instance
        /// shares it and it is filled only once, by the static constructor.
        /// </summary>
        private static List<int> m_NotSetSocketDeviceList = new List<int>();

        /// <summary>
        /// 设备支持的串口类型
        /// Key=设备型号，Value=支持的串口类型
        /// </summary>
        private static Dictionary<int, List<KeyValuePair<int, string>>> m_DeviceComWorkType = new Dictionary<int, List<KeyValuePair<int, string>>>();

        /// <summary>
        /// Runs once before the first use of the type. Each file is optional and is skipped when
        /// absent. Only per-entry parsing sits inside try, so one bad entry is dropped while the
        /// rest still load; XElement.Load itself is outside the try.
        /// </summary>
        static _252SubDeviceSettingPage()
        {
            string file = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "NotSetSocketDevice.xml");
            if (System.IO.File.Exists(file))
            {
                System.Xml.Linq.XElement el = System.Xml.Linq.XElement.Load(file);
                foreach (System.Xml.Linq.XElement dev in el.Elements("Device"))
                {
                    try
                    {
                        // Lowercasing lets an upper-case "0X" prefix pass the hex check below as
                        // well.
                        string val = dev.Value.Trim().ToLower();
                        if (!string.IsNullOrWhiteSpace(val))
                        {
                            if (val.Contains("0x"))
                            {
                                // Convert.ToInt32 with base 16 accepts an optional 0x prefix, so
                                // "0x1a" yields 26, while a value without the prefix, such as
                                // "26", is parsed as decimal.
                                int id = Convert.ToInt32(val, 16);
                                m_NotSetSocketDeviceList.Add(id);
                            }
                            else
                            {
                                int id = Convert.ToInt32(val);
                                m_NotSetSocketDeviceList.Add(id);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            file = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "DeviceComWorkType.xml");
            if (System.IO.File.Exists(file))
            {
                System.Xml.Linq.XElement el = System.Xml.Linq.XElement.Load(file);
                foreach (System.Xml.Linq.XElement dev in el.Elements("Device"))
                {
                    try
                    {
                        // A Device element without an id attribute, or with an id that fails to
                        // parse, contributes nothing.
                        System.Xml.Linq.XAttribute ida = dev.Attribute("id");
                        if (ida != null)
                        {
                            string val = ida.Value.Trim().ToLower();
                            if (!string.IsNullOrWhiteSpace(val))
                            {
                                int id;
                                if (val.Contains("0x"))
                                {
                                    id = Convert.ToInt32(val, 16);
                                }
                                else
                                {
                                    id = Convert.ToInt32(val);
                                }
                                List<KeyValuePair<int, string>> idList = new List<KeyValuePair<int, string>>();
                                foreach (System.Xml.Linq.XElement item in dev.Elements())
                                {
                                    if (item != null)
                                    {
                                        string content = item.Value.Trim();
                                        int temp = 0;
                                        // Child text "232" maps to key 1, "485" to key 2 and "422"
                                        // to key 3, and the original text is kept as the display
                                        // label. Any other text gives 0 and is ignored.
                                        switch (content)
                                        {
                                            case "232":
                                                temp = 1;
                                                break;
                                            case "485":
                                                temp = 2;
                                                break;
                                            case "422":
                                                temp = 3;
                                                break;
                                        }
                                        if (temp != 0)
                                        {
                                            // Keeps the first occurrence of each port type, so
                                            // children 485, 232, 485 produce [(2,"485"),
                                            // (1,"232")] in document order.
                                            bool isHave = false;
                                            foreach (KeyValuePair<int, string> item1 in idList)
                                            {
                                                if (item1.Key == temp)
                                                {
                                                    isHave = true;
                                                    break;
                                                }
                                            }
                                            if (!isHave)
                                            {
                                                idList.Add(new KeyValuePair<int, string>(temp, content));
                                            }
                                        }
                                    }
                                }
                                // A device with no recognised port types is not stored, and when
                                // the same id appears twice the first Device element wins.
                                if (idList.Count > 0 && !m_DeviceComWorkType.ContainsKey(id))
                                {
                                    m_DeviceComWorkType.Add(id, idList);
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// The order matters here: ComTypeList must be assigned from the config before Init runs,
        /// because Init builds its default port-type list only when ComTypeList is still null.
        /// </summary>
        public _252SubDeviceSettingPage(NetDevice netDevice, _252SubDeviceInfo deviceInfo)
        {
            m_NetDevice = netDevice;
            m_DeviceInfo = deviceInfo;
            this.InitializeComponent();
            // ModelId drives nearly every choice below and in Init.
            ModelId = netDevice.ModelId;
            if (m_NotSetSocketDeviceList.Contains(netDevice.ModelId))
            {
                this.SocketSettingVisibility = Visibility.Collapsed;
            }
            if (m_DeviceComWorkType.ContainsKey(netDevice.ModelId))
            {
                // A list from DeviceComWorkType.xml takes precedence over the model-based defaults
                // in Init.
                this.ComTypeList = m_DeviceComWorkType[netDevice.ModelId];
            }
            // Key 0 is always the first work-type option, and the branches below add at most keys
            // 1 and 2.
            List<KeyValuePair<int, string>> workTypeList = new List<KeyValuePair<int, string>>();
            workTypeList.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType1")));
            if (netDevice.ModelId == 615 || netDevice.ModelId == 616)//RTU
            {//选择三种串口类型
                workTypeList.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType3")));
                workTypeList.Add(new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType4")));
                //队列对调
                Grid.SetRow(this.groupBoxSocket, 1);
                // Together with the line above, this swaps the two group boxes for models 615 and
                // 616 so that the serial group sits in row 0 above the socket group.
                Grid.SetRow(this.groupBoxCom, 0);
            }
            else if (netDevice.ModelId == 5131 || netDevice.ModelId == 5137)
            {
                workTypeList.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType3")));
                workTypeList.Add(new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("级联")));
            }
            else if (netDevice.ModelId > 640 && netDevice.ModelId <= 644 || (netDevice.ModelId == 658 || netDevice.ModelId == 784 || netDevice.ModelId == 785 || netDevice.ModelId == 786 || (netDevice.ModelId >= 5104 && netDevice.ModelId <= 5119)))
            {
                // Models 643 and 644 fall inside this branch but are excluded here, so they are
                // offered only option 0.
                if (netDevice.ModelId != 643 && netDevice.ModelId != 644)
                {
                    workTypeList.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")));
                }
            }
            else
            {
                // Every model not matched above gets exactly two options, 0 and 1.
                workTypeList.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType2")));
            }
            this.ComWorkTypeList = workTypeList;
            if (netDevice.ModelId == 615 || netDevice.ModelId == 616
                || netDevice.ModelId == 621 || netDevice.ModelId == 622
                || netDevice.ModelId == 640 || netDevice.ModelId == 641
                || netDevice.ModelId == 643 || netDevice.ModelId == 644
                || netDevice.ModelId == 658 || netDevice.ModelId == 784
                || netDevice.ModelId == 785 || netDevice.ModelId == 786
                || netDevice.ModelId == 5131 || netDevice.ModelId == 5137
                || (netDevice.ModelId >= 5104 && netDevice.ModelId <= 5119))
            {
                // Only this fixed set of models forces the work-type selector visible. For all
                // other models this code leaves the property as it is.
                this.ComWorkTypeVisibility = Visibility.Visible;
            }
            if (netDevice.ModelId == 621)
            {
                // Model 621 is the only model for which this code hides the mode control.
                this.ComModeVisibility = Visibility.Collapsed;
            }
            // Init is called last because it reads ComTypeList and m_NetDevice, both of which are
            // set above.
            Init();
            // The Click handler is attached on the first layout pass rather than here, and the
            // LayoutUpdated handler then detaches itself.
            this.LayoutUpdated += new EventHandler(DeviceComInfoSettingPage_LayoutUpdated);
        }

        void DeviceComInfoSettingPage_LayoutUpdated(object sender, EventArgs e)
        {
            btnLocalIP.Click += new RoutedEventHandler(btnLocalIP_Click);
            // A newly built delegate for the same instance method compares equal to the one that
            // was added, so this removal works. As a result, the handler runs once and btnLocalIP
            // gets exactly one Click subscription.
            this.LayoutUpdated -= new EventHandler(DeviceComInfoSettingPage_LayoutUpdated);
        }

        void btnLocalIP_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Takes the first IPv4 address of the local host as the server name and ignores
                // IPv6 entries. If no IPv4 address exists or the lookup throws, ServerName stays
                // unchanged.
                System.Net.IPAddress[] localIPs = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
                if (localIPs != null && localIPs.Length > 0)
                {
                    foreach (var item in localIPs)
                    {
                        if (item.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            ServerName = item.ToString();
                            break;
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Fills the socket, port-type and serial option lists. Several model ranges then edit the
        /// lists returned by SerialPortCommonManager in place.
        /// </summary>
        private void Init()
        {
            //IP型表格
            List<KeyValuePair<int, string>> socketTypeOptionList = new List<KeyValuePair<int, string>>();
            socketTypeOptionList.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Net.TcpClient")));
            socketTypeOptionList.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Net.TcpServer")));
            // Socket work types are 0 TCP client, 1 TCP server, 2 UDP Appointed and 3 UDP Normal.
            // EnterPage and ExitPage test these numeric keys directly.
            socketTypeOptionList.Add(new KeyValuePair<int, string>(2, "UDP Appointed")); socketTypeOptionList.Add(new KeyValuePair<int, string>(3, "UDP Normal"));
            this.SocketWorkTypeList = socketTypeOptionList;
            // Without a config entry, most models get only 485 (key 2). The listed models instead
            // get 232, 485 and 422.
            if (ComTypeList == null)
            {
                List<KeyValuePair<int, string>> comTypeList = new List<KeyValuePair<int, string>>();
                comTypeList.Add(new KeyValuePair<int, string>(2, "485"));
                if (m_NetDevice.ModelId == 784 || m_NetDevice.ModelId == 785 || m_NetDevice.ModelId == 786 || m_NetDevice.ModelId == 5131 || m_NetDevice.ModelId == 5137)
                {
                    // Inserting at index 0 keeps the order as 232, 485, 422.
                    comTypeList.Insert(0, new KeyValuePair<int, string>(1, "232"));
                    comTypeList.Add(new KeyValuePair<int, string>(3, "422"));
                }
                ComTypeList = comTypeList;
            }
            BaudrateList = SerialPortCommonManager.Single.GetBaudrateList();
            DatabitList = SerialPortCommonManager.Single.GetDatabitList();
            if (m_NetDevice.ModelId >= 5104 && m_NetDevice.ModelId <= 5119)
            {
                // Models 5104 to 5119 are limited to 8 data bits only.
                DatabitList.Clear();
                DatabitList.Add(new KeyValuePair<int, string>(8, "8"));
            }
            if (m_NetDevice.ModelId >= 656 && m_NetDevice.ModelId <= 659)
            {
                // For models 656 to 659, this removes whichever data-bit entry the manager lists
                // first.
                DatabitList.RemoveAt(0);
            }
            if (m_NetDevice != null)
            {
                // The listed models use the appointed parity list, and all other models use the
                // standard list.
                if ((m_NetDevice.ModelId >= 615 && m_NetDevice.ModelId <= 626)
                    || (m_NetDevice.ModelId == 640 || m_NetDevice.ModelId == 641 || m_NetDevice.ModelId == 643 || m_NetDevice.ModelId == 644 || m_NetDevice.ModelId == 658 || m_NetDevice.ModelId == 660 || m_NetDevice.ModelId == 661 || m_NetDevice.ModelId == 784 || m_NetDevice.ModelId == 785 || m_NetDevice.ModelId == 786 || m_NetDevice.ModelId == 848 || m_NetDevice.ModelId == 13312 || (m_NetDevice.ModelId >= 5104 && m_NetDevice.ModelId <= 5119)))
                {
                    ParityList = SerialPortCommonManager.Single.GetAppointParityList();
                }
                else
                {
                    ParityList = SerialPortCommonManager.Single.GetParityList();
                }
            }
            else
            {
                ParityList = SerialPortCommonManager.Single.GetParityList();
            }
            // This range starts at 617, whereas the parity check above starts at 615, so models
            // 615 and 616 get the appointed parity list but only the standard stop-bit list.
            if ((m_NetDevice.ModelId >= 617 && m_NetDevice.ModelId <= 626)
                    || (m_NetDevice.ModelId == 660 || m_NetDevice.ModelId == 661 || m_NetDevice.ModelId == 640 || m_NetDevice.ModelId == 641 || m_NetDevice.ModelId == 643 || m_NetDevice.ModelId == 644 || m_NetDevice.ModelId == 784 || m_NetDevice.ModelId == 785 || m_NetDevice.ModelId == 786 || m_NetDevice.ModelId == 848 || m_NetDevice.ModelId == 13312 || (m_NetDevice.ModelId >= 5104 && m_NetDevice.ModelId <= 5119)))
            {
                StopbitList = SerialPortCommonManager.Single.GetAllStopbitList();
            }
            else
            {
                StopbitList = SerialPortCommonManager.Single.GetStopbitList();
            }
            FlowControlList = SerialPortCommonManager.Single.GetFlowControlList();
            if (m_NetDevice.ModelId == 5131 || m_NetDevice.ModelId == 5137)
            {
                // Only models 5131 and 5137 get two extra flow-control options, keys 1 and 2.
                FlowControlList.Add(new KeyValuePair<int, string>(1, "DSR/DTR"));
                FlowControlList.Add(new KeyValuePair<int, string>(2, "Xon/Xoff"));
            }
        }

        #region IWizardContent 成员

        /// <summary>
        /// The record is copied into the bound properties only on the first entry, so edits made
        /// before going back and forth between pages are kept. The keep-alive check below runs on
        /// every entry.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            if (!m_IsLoadedData)
            {
                m_IsLoadedData = true;
                SocketWorkType = (int)m_DeviceInfo.SocWorkType;
                SocketLocalPort = m_DeviceInfo.SocLocalPort.ToString();
                ServerName = m_DeviceInfo.Server;
                ServerPort = m_DeviceInfo.ServerPort.ToString();

                IsUseLanraBex = m_DeviceInfo.IsUse;
                Baudrate = (int)m_DeviceInfo.ComBaudRate;
                Databit = (int)m_DeviceInfo.ComDataBits;
                Parity = (int)m_DeviceInfo.ComParity;
                Stopbit = (int)m_DeviceInfo.ComStopBits;
                FlowControl = (int)m_DeviceInfo.ComControlType;
                BytesIntervalTimeOut = m_DeviceInfo.ComTimeout.ToString();
                MaxFrameLength = m_DeviceInfo.ComMaxFrame.ToString();

                DataStartFrameIndexLength = (int)m_DeviceInfo.ComFrameStartLen;
                DataStartFrameIndex = (int)m_DeviceInfo.ComFrameStartByteOrder;
                DataEndFrameIndexLength = (int)m_DeviceInfo.ComFrameStopLen;
                DataEndFrameIndex = (int)m_DeviceInfo.ComFrameStopByteOrder;
                ComType = (int)m_DeviceInfo.ComType;
                ComWorkType = (int)m_DeviceInfo.ComWorkType;
                // Client mode is socket types 0 and 2, and TCP mode is types 0 and 1. For example,
                // type 3 (UDP Normal) sets both flags to false.
                if (SocketWorkType == 0 || SocketWorkType == 2)
                {
                    IsClientModel = true;
                }
                else
                {
                    IsClientModel = false;
                }
                if (SocketWorkType < 2)
                {
                    IsTcpModel = true;
                }
                else
                {
                    IsTcpModel = false;
                }
            }
            // While keep-alive is enabled, the LanraBex option is forced off and its panel is
            // disabled, so ExitPage then writes false to both the record and the device.
            if (m_NetDevice.KeepliveEnabled)
            {
                IsUseLanraBex = false;
                spLanraBex.IsEnabled = false;
            }
            else
            {
                spLanraBex.IsEnabled = true;
            }
            return true;
        }

        /// <summary>
        /// Returns false and shows a message on the first invalid field. The record is written only
        /// after every check has passed, so a failed check leaves it untouched.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            // If the page was never entered, the properties were never loaded from the record, so
            // nothing is written back and the record keeps its current values.
            if (!m_IsLoadedData)
            {
                return true;
            }
            int localPort = 0;
            int serverPort = 0; ;
            // When the socket section is hidden, the ports are parsed without any checks, and text
            // that cannot be parsed is stored as 0.
            if (SocketSettingVisibility == System.Windows.Visibility.Visible)
            {
                if (string.IsNullOrEmpty(SocketLocalPort.Trim()))
                {
                    LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.LocalPortCantNull"));
                    return false;
                }
                if (!int.TryParse(SocketLocalPort.Trim(), out localPort))
                {
                    localPort = 0;
                }
                // Text that is not a number has already become 0 above, so it also fails this
                // check, which requires 1 to 65535.
                if (localPort < 1 || localPort > 65535)
                {
                    LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.LocalPortInvalid"));
                    return false;
                }
                // In the server-side modes 1 and 3, the server port may not be left empty.
                if (SocketWorkType == 1 || SocketWorkType == 3)
                {
                    if (string.IsNullOrEmpty(ServerPort.Trim()))
                    {
                        LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ServerPortCantNull"));
                        return false;
                    }
                }
                if (!string.IsNullOrEmpty(ServerPort.Trim()))
                {
                    if (!int.TryParse(ServerPort.Trim(), out serverPort))
                    {
                        serverPort = 0;
                    }
                    if (serverPort < 1 || serverPort > 65535)
                    {
                        // In modes 1 and 3, an out-of-range port such as "70000" silently keeps
                        // the record's existing ServerPort. In modes 0 and 2 it is rejected with a
                        // message instead. An empty server port in modes 0 and 2 skips all of
                        // these checks and is stored as 0.
                        if (SocketWorkType == 1 || SocketWorkType == 3)
                        {
                            serverPort = (int)m_DeviceInfo.ServerPort;
                        }
                        else
                        {
                            LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ServerPortInvalid"));
                            return false;
                        }
                    }
                }
            }
            else
            {
                int.TryParse(SocketLocalPort.Trim(), out localPort);
                int.TryParse(ServerPort.Trim(), out serverPort);
            }
            uint byteIntervalTimeout = 0;
            if (string.IsNullOrEmpty(BytesIntervalTimeOut.Trim()))
            {
                LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ByteIntervalCantNull"));
                return false;
            }
            // Parsing as uint rejects negative input such as "-5" and values above uint.MaxValue.
            if (!uint.TryParse(BytesIntervalTimeOut.Trim(), out byteIntervalTimeout))
            {
                LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ByteIntervalInvalid"));
                return false;
            }
            int maxFarmeLength = 0;
            if (string.IsNullOrEmpty(MaxFrameLength.Trim()))
            {
                LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.MaxFrameLenCantNull"));
                return false;
            }
            // The value must lie between 0 and 1024.
            if (!int.TryParse(MaxFrameLength.Trim(), out maxFarmeLength) || maxFarmeLength < 0 || maxFarmeLength > 1024)
            {
                LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.MaxFrameLenInvalid"));
                return false;
            }
            // The combo-box selections are copied without any range checks. Only the port and text
            // fields were validated above.
            m_DeviceInfo.SocWorkType = (uint)SocketWorkType;
            m_DeviceInfo.SocLocalPort = (uint)localPort;
            m_DeviceInfo.Server = ServerName;
            m_DeviceInfo.ServerPort = (uint)serverPort;

            m_DeviceInfo.IsUse = IsUseLanraBex;
            m_DeviceInfo.ComBaudRate = (uint)Baudrate;
            m_DeviceInfo.ComDataBits = (uint)Databit;
            m_DeviceInfo.ComParity = (uint)Parity;
            m_DeviceInfo.ComStopBits = (uint)Stopbit;
            m_DeviceInfo.ComControlType = (uint)FlowControl;
            m_DeviceInfo.ComTimeout = byteIntervalTimeout;
            m_DeviceInfo.ComMaxFrame = (uint)maxFarmeLength;

            m_DeviceInfo.ComFrameStartLen = (uint)DataStartFrameIndexLength;
            m_DeviceInfo.ComFrameStartByteOrder = (uint)DataStartFrameIndex;
            m_DeviceInfo.ComFrameStopLen = (uint)DataEndFrameIndexLength;
            m_DeviceInfo.ComFrameStopByteOrder = (uint)DataEndFrameIndex;
            m_DeviceInfo.ComType = (ushort)ComType;
            m_DeviceInfo.ComWorkType = (ushort)ComWorkType;
            // Mirrors the enable flag onto the device object as well as the record.
            m_NetDevice.LanraBexEnabled = IsUseLanraBex;
            return true;
        }


        /// <summary>
        /// Nothing in this file assigns this title.
        /// </summary>
        public string WizardContentTitle { get; set; }

        #endregion
    }
}
