/*
 * A WPF wizard page that edits a sub-device's serial settings (baud rate, data bits, parity and
 * stop bits) through dependency properties, each paired with a list of allowed options. The static
 * constructor runs once per process and reads two XML files under Config into static fields: a
 * list of device IDs, and per-device work-type lists. Each instance takes a NetDevice and a
 * _140SubDeviceInfo, and Init fills the option lists, choosing the data-bit list by the device's
 * model ID. EnterPage copies the info's Com values into the properties on its first call only, and
 * ExitPage writes them back only if that load happened.
 */
using LanraBex.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml.Linq;
using System.IO;
using LanraBex.Entity;
using WelneTro;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    public partial class _140SubDeviceSettingPage : System.Windows.Controls.UserControl, IWizardContent
    {
        /// <summary>
        /// The object whose Com fields EnterPage reads and ExitPage writes; it is passed in by the
        /// constructor.
        /// </summary>
        _140SubDeviceInfo m_DeviceInfo = null;

        /// <summary>
        /// The defaults (9600, 8, 0, 1) hold only until EnterPage loads the device's real values.
        /// </summary>
        public static readonly DependencyProperty BaudrateProperty;
        public static readonly DependencyProperty DatabitProperty;
        public static readonly DependencyProperty ParityProperty;
        public static readonly DependencyProperty StopbitProperty;

        /// <summary>
        /// The option lists stay null until Init assigns them during construction.
        /// </summary>
        public static readonly DependencyProperty BaudrateListProperty;
        public static readonly DependencyProperty DatabitListProperty;
        public static readonly DependencyProperty ParityListProperty;
        public static readonly DependencyProperty StopbitListProperty;

        static _140SubDeviceSettingPage()
        {
            BaudrateProperty = DependencyProperty.Register("Baudrate", typeof(int), typeof(_140SubDeviceSettingPage),
                new UIPropertyMetadata((int)9600));
            DatabitProperty = DependencyProperty.Register("Databit", typeof(int), typeof(_140SubDeviceSettingPage),
                new UIPropertyMetadata((int)8));
            ParityProperty = DependencyProperty.Register("Parity", typeof(int), typeof(_140SubDeviceSettingPage),
                new UIPropertyMetadata((int)0));
            StopbitProperty = DependencyProperty.Register("Stopbit", typeof(int), typeof(_140SubDeviceSettingPage),
                new UIPropertyMetadata((int)1));

            BaudrateListProperty = DependencyProperty.Register("BaudrateList", typeof(List<KeyValuePair<int, string>>), typeof(_140SubDeviceSettingPage),
                new UIPropertyMetadata(null));
            DatabitListProperty = DependencyProperty.Register("DatabitList", typeof(List<KeyValuePair<int, string>>), typeof(_140SubDeviceSettingPage),
                new UIPropertyMetadata(null));
            ParityListProperty = DependencyProperty.Register("ParityList", typeof(List<KeyValuePair<int, string>>), typeof(_140SubDeviceSettingPage),
                new UIPropertyMetadata(null));
            StopbitListProperty = DependencyProperty.Register("StopbitList", typeof(List<KeyValuePair<int, string>>), typeof(_140SubDeviceSettingPage),
                new UIPropertyMetadata(null));


            // A static constructor runs once for the type, so these files are read once and shared
            // by every page instance.
            m_NotSetSocketDeviceList = new List<int>();
            m_DeviceComWorkType = new Dictionary<int, List<KeyValuePair<int, string>>>();
            // The path is built from the application base directory, and a missing file simply
            // leaves the list empty.
            string filePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "NotSetSocketDevice.xml");
            if (File.Exists(filePath))
            {
                // Only the parsing of each entry is guarded below; an exception thrown by Load
                // itself is not caught here.
                XElement root = XElement.Load(filePath);
                foreach (XElement element in root.Elements("Device"))
                {
                    try
                    {
                        // Lowercasing lets an "0X" prefix match the check below. For example,
                        // "0x1F" becomes "0x1f" and parses in base 16 as 31, while "200" parses as
                        // decimal 200; text that fails to parse is skipped by the catch.
                        string value = element.Value.Trim().ToLower();
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            if (value.Contains("0x"))
                            {
                                int deviceID = Convert.ToInt32(value, 16);
                                m_NotSetSocketDeviceList.Add(deviceID);
                            }
                            else
                            {
                                int deviceID = Convert.ToInt32(value);
                                m_NotSetSocketDeviceList.Add(deviceID);
                            }
                        }
                    }
                    catch { continue; }
                }
            }

            filePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "DeviceComWorkType.xml");
            if (File.Exists(filePath))
            {
                XElement root = XElement.Load(filePath);
                foreach (XElement element in root.Elements("Device"))
                {
                    try
                    {
                        // Device elements without an id attribute are ignored.
                        XAttribute attrDeviceID = element.Attribute("id");
                        if (attrDeviceID != null)
                        {
                            string value = attrDeviceID.Value.Trim().ToLower();
                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                int deviceID;
                                if (value.Contains("0x"))
                                {
                                    deviceID = Convert.ToInt32(value, 16);
                                }
                                else
                                {
                                    deviceID = Convert.ToInt32(value);
                                }

                                List<KeyValuePair<int, string>> comWorkTypeList = new List<KeyValuePair<int, string>>();
                                // Every child element is read, whatever its name; only its text
                                // matters.
                                foreach (XElement ele in element.Elements())
                                {
                                    if (ele != null)
                                    {
                                        string str = ele.Value.Trim();
                                        int type = 0;
                                        // The text maps to a type code: "232" gives 1, "485" gives
                                        // 2 and "422" gives 3. Any other text leaves 0, and that
                                        // child is dropped.
                                        switch (str)
                                        {
                                            case "232":
                                                type = 1;
                                                break;
                                            case "485":
                                                type = 2;
                                                break;
                                            case "422":
                                                type = 3;
                                                break;
                                        }
                                        if (type != 0)
                                        {
                                            // A type that is already in the list is skipped, so
                                            // the first text is kept. For example, children 485,
                                            // 232, 485 yield [(2,"485"), (1,"232")].
                                            bool isAdd = true;
                                            foreach (KeyValuePair<int, string> item in comWorkTypeList)
                                            {
                                                if (item.Key == type)
                                                {
                                                    isAdd = false;
                                                    break;
                                                }
                                            }

                                            if (isAdd)
                                            {
                                                comWorkTypeList.Add(new KeyValuePair<int, string>(type, str));
                                            }
                                        }
                                    }
                                }

                                // The first entry with a non-empty list claims its device ID. An
                                // entry with no recognised children adds nothing, so a later entry
                                // for the same ID can still be added.
                                if (comWorkTypeList.Count > 0 && !m_DeviceComWorkType.ContainsKey(deviceID))
                                {
                                    m_DeviceComWorkType.Add(deviceID, comWorkTypeList);
                                }
                            }
                        }
                    }
                    catch { continue; }
                }
            }
        }

        /// <summary>
        /// Both fields are set before Init, because Init reads m_NetDevice.ModelId.
        /// </summary>
        public _140SubDeviceSettingPage(NetDevice netDevice, _140SubDeviceInfo deviceInfo)
        {
            m_NetDevice = netDevice;
            m_DeviceInfo = deviceInfo;
            this.InitializeComponent();
            Init();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        void Init()
        {
            // Every option list comes from the shared SerialPortCommonManager.Single instance.
            BaudrateList = SerialPortCommonManager.Single.GetBaudrateList();
            // For these three model IDs the data-bit choices shrink to the single entry 8; every
            // other model gets the shared list.
            if (m_NetDevice.ModelId == 4967 ||
                m_NetDevice.ModelId == 4968 ||
                m_NetDevice.ModelId == 4971)
            {
                List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
                list.Add(new KeyValuePair<int, string>(8, "8"));
                DatabitList = list;
            }
            else
            {
                DatabitList = SerialPortCommonManager.Single.GetDatabitList();
            }
            ParityList = SerialPortCommonManager.Single.GetAppointParityList();
            StopbitList = SerialPortCommonManager.Single.GetStopbitList();
        }

        public int Baudrate
        {
            get { return (int)GetValue(BaudrateProperty); }
            set { SetValue(BaudrateProperty, value); }
        }

        public int Databit
        {
            get { return (int)GetValue(DatabitProperty); }
            set { SetValue(DatabitProperty, value); }
        }

        public int Parity
        {
            get { return (int)GetValue(ParityProperty); }
            set { SetValue(ParityProperty, value); }
        }

        public int Stopbit
        {
            get { return (int)GetValue(StopbitProperty); }
            set { SetValue(StopbitProperty, value); }
        }


        public List<KeyValuePair<int, string>> BaudrateList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(BaudrateListProperty); }
            set { SetValue(BaudrateListProperty, value); }
        }

        public List<KeyValuePair<int, string>> DatabitList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(DatabitListProperty); }
            set { SetValue(DatabitListProperty, value); }
        }

        public List<KeyValuePair<int, string>> ParityList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(ParityListProperty); }
            set { SetValue(ParityListProperty, value); }
        }

        public List<KeyValuePair<int, string>> StopbitList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(StopbitListProperty); }
            set { SetValue(StopbitListProperty, value); }
        }

        /// <summary>
        /// The flag keeps EnterPage from reloading, so the user's edits survive leaving and
        /// re-entering the page. It also tells ExitPage whether there is anything to write back.
        /// </summary>
        bool m_IsLoadedData = false;
        public bool EnterPage(object initiator)
        {
            if (!m_IsLoadedData)
            {
                m_IsLoadedData = true;

                // The uint fields are cast to int for the properties.
                Baudrate = (int)m_DeviceInfo.ComBaudRate;
                Databit = (int)m_DeviceInfo.ComDataBits;
                Parity = (int)m_DeviceInfo.ComParity;
                Stopbit = (int)m_DeviceInfo.ComStopBits;
            }
            // Always returns true, so this page never blocks entry.
            return true;
        }

        public bool ExitPage(object dataAccepter)
        {
            // If the page was never entered, the properties still hold the registration defaults,
            // and writing them back would overwrite the device's settings with 9600/8/0/1.
            if (!m_IsLoadedData)
            {
                return true;
            }

            // The edited values are cast back to uint. The method returns true on both paths.
            m_DeviceInfo.ComBaudRate = (uint)Baudrate;
            m_DeviceInfo.ComDataBits = (uint)Databit;
            m_DeviceInfo.ComParity = (uint)Parity;
            m_DeviceInfo.ComStopBits = (uint)Stopbit;
            return true;
        }

        public string WizardContentTitle
        {
            get;
            set;
        }
        private NetDevice m_NetDevice = null;

        /// <summary>
        /// Filled only by the static constructor with the IDs from NotSetSocketDevice.xml, in file
        /// order; duplicates are not filtered.
        /// </summary>
        private static List<int> m_NotSetSocketDeviceList;

        /// <summary>
        /// Filled only by the static constructor. It maps a device ID to its list of (type code,
        /// text) pairs, and no list stored here is empty.
        /// </summary>
        private static Dictionary<int, List<KeyValuePair<int, string>>> m_DeviceComWorkType;
    }
}
