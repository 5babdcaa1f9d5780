/*
 * Provides a WPF wizard page for editing the serial settings of a sub-device, exposing every value
 * as a dependency property for XAML binding. The constructor loads the markup and then fills the
 * option lists (baud rate, data bits, stop bits, parity, device model); each option pairs an int
 * key, used as the selected value, with its display text. The device models come from an XML file
 * under the application's Config folder, and any problem reading that file gives an empty or
 * partial list. EnterPage copies fields from a M208SubDeviceParameters initiator into the
 * selected-value properties, and ExitPage returns true without writing anything back.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;

using LanraBex.Entity;

namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// M208子设备配置Page
    /// </summary>
    public partial class M208SubDeviceSettingPage : UserControl, IWizardContent
    {
        #region Constructors

        public M208SubDeviceSettingPage()
        {
            // The XAML is loaded first so its bindings exist before Init assigns the lists;
            // setting the dependency properties afterwards still reaches those bindings through
            // property change notification.
            InitializeComponent();

            Init();
        }

        private void Init()
        {
            // Each list is built once per page instance, and its keys line up with the defaults
            // below: BaudRate 9600, DataBit 6, StopBit 1 and Parity 0 each match an entry.
            BaudRateList = InitBaudrateList();
            DataBitList = InitDatabitList();
            StopBitList = InitStopbitList();
            ParityList = InitParityList();
            DeviceModelList=InitDeviceModelList();
        }

        /// <summary>
        /// The keys are the numeric baud rates themselves, so a selected key can be stored directly
        /// in BaudRate; for example, picking "115200" sets BaudRate to 115200.
        /// </summary>
        private List<KeyValuePair<int, string>> InitBaudrateList()
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(300, "300"), new KeyValuePair<int, string>(600, "600"),
                new KeyValuePair<int, string>(1200, "1200"), new KeyValuePair<int, string>(2400, "2400"),
                new KeyValuePair<int, string>(4800, "4800"), new KeyValuePair<int, string>(9600, "9600"),
                new KeyValuePair<int, string>(19200, "19200"), new KeyValuePair<int, string>(28800, "28800"),
                new KeyValuePair<int, string>(38400, "38400"), new KeyValuePair<int, string>(57600, "57600"),
                new KeyValuePair<int, string>(115200, "115200")
            };

            return list;
        }

        /// <summary>
        /// Only 6, 7 and 8 data bits are offered; the DataBit default of 6 is the first entry.
        /// </summary>
        private List<KeyValuePair<int, string>> InitDatabitList()
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(6, "6"), new KeyValuePair<int, string>(7, "7"), new KeyValuePair<int, string>(8, "8")
            };

            return list;
        }

        /// <summary>
        /// Parity keys run from 0 to 4 in the order none, odd, even, mark, space, and Parity holds
        /// that key. The labels are looked up through MultiLanguageHelper when the page is built,
        /// so they use the language active at that moment.
        /// </summary>
        private List<KeyValuePair<int, string>> InitParityList()
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(0, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.No")),
                new KeyValuePair<int, string>(1, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                new KeyValuePair<int, string>(2, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck")),
                new KeyValuePair<int, string>(3, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.Mark")),
                new KeyValuePair<int, string>(4, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.Spaces"))
            };
            return list;
        }

        private List<KeyValuePair<int, string>> InitStopbitList()
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(1, "1"), new KeyValuePair<int, string>(2, "2")
            };

            return list;
        }

        /// <summary>
        /// Builds the model options from Device elements, pairing each Id attribute (the key) with
        /// its Name attribute (the display text). It returns an empty list when the file does not
        /// exist.
        /// </summary>
        private List<KeyValuePair<int, string>> InitDeviceModelList()
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            // For example, with a base directory of C:\App\ this resolves to
            // C:\App\Config\M208SubDevice.xml.
            string strFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "M208SubDevice.xml");
            if (System.IO.File.Exists(strFile))
            {
                // The empty catch swallows every error. A missing Id or Name attribute throws on
                // .Value, and a non-numeric Id makes Convert.ToInt32 throw. Devices added before
                // the failing element stay in the list, so a bad third element still leaves the
                // first two.
                try
                {
                    XElement xeXml = XElement.Load(strFile);
                    if (xeXml != null)
                    {
                        // Only direct children of the root named Device are read, in document
                        // order. Duplicate Ids are not filtered, so both entries appear.
                        foreach (var device in xeXml.Elements("Device"))
                        {
                            int id = Convert.ToInt32(device.Attribute("Id").Value);
                            string name = device.Attribute("Name").Value;
                            list.Add(new KeyValuePair<int, string>(id, name));
                        }
                    }
                }
                catch { }
            }

            return list;
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Registered with a null default; Init replaces it with the loaded list, which can be
        /// empty.
        /// </summary>
        public static readonly DependencyProperty DeviceModelListProperty = DependencyProperty.Register("DeviceModelList", typeof(List<KeyValuePair<int, string>>), typeof(M208SubDeviceSettingPage), new UIPropertyMetadata(null));
        public List<KeyValuePair<int, string>> DeviceModelList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(DeviceModelListProperty); }
            set { SetValue(DeviceModelListProperty, value); }
        }

        /// <summary>
        /// The default of 1 is a key in DeviceModelList only if the XML file contains a Device with
        /// Id 1.
        /// </summary>
        public static readonly DependencyProperty DeviceModelProperty = DependencyProperty.Register("DeviceModel", typeof(int), typeof(M208SubDeviceSettingPage), new UIPropertyMetadata(1));
        public int DeviceModel
        {
            get { return (int)GetValue(DeviceModelProperty); }
            set { SetValue(DeviceModelProperty, value); }
        }

        /// <summary>
        /// The address is a plain int with default 1; no range is enforced here.
        /// </summary>
        public static readonly DependencyProperty DeviceAddressProperty = DependencyProperty.Register("DeviceAddress", typeof(int), typeof(M208SubDeviceSettingPage), new UIPropertyMetadata(1));
        public int DeviceAddress
        {
            get { return (int)GetValue(DeviceAddressProperty); }
            set { SetValue(DeviceAddressProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string rather than null, so bound text boxes start blank.
        /// </summary>
        public static readonly DependencyProperty DeviceNameProperty = DependencyProperty.Register("DeviceName", typeof(string), typeof(M208SubDeviceSettingPage), new UIPropertyMetadata(""));
        public string DeviceName
        {
            get { return (string)GetValue(DeviceNameProperty); }
            set { SetValue(DeviceNameProperty, value); }
        }

        public static readonly DependencyProperty BaudRateListProperty = DependencyProperty.Register("BaudRateList", typeof(List<KeyValuePair<int, string>>), typeof(M208SubDeviceSettingPage), new UIPropertyMetadata(null));
        public List<KeyValuePair<int, string>> BaudRateList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(BaudRateListProperty); }
            set { SetValue(BaudRateListProperty, value); }
        }

        /// <summary>
        /// The default of 9600 matches an entry in BaudRateList.
        /// </summary>
        public static readonly DependencyProperty BaudRateProperty = DependencyProperty.Register("BaudRate", typeof(int), typeof(M208SubDeviceSettingPage), new UIPropertyMetadata(9600));
        public int BaudRate
        {
            get { return (int)GetValue(BaudRateProperty); }
            set { SetValue(BaudRateProperty, value); }
        }

        public static readonly DependencyProperty DataBitListProperty = DependencyProperty.Register("DataBitList", typeof(List<KeyValuePair<int, string>>), typeof(M208SubDeviceSettingPage), new UIPropertyMetadata(null));
        public List<KeyValuePair<int, string>> DataBitList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(DataBitListProperty); }
            set { SetValue(DataBitListProperty, value); }
        }

        public static readonly DependencyProperty DataBitProperty = DependencyProperty.Register("DataBit", typeof(int), typeof(M208SubDeviceSettingPage), new UIPropertyMetadata(6));
        public int DataBit
        {
            get { return (int)GetValue(DataBitProperty); }
            set { SetValue(DataBitProperty, value); }
        }

        public static readonly DependencyProperty ParityListProperty = DependencyProperty.Register("ParityList", typeof(List<KeyValuePair<int, string>>), typeof(M208SubDeviceSettingPage), new UIPropertyMetadata(null));
        public List<KeyValuePair<int, string>> ParityList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(ParityListProperty); }
            set { SetValue(ParityListProperty, value); }
        }

        /// <summary>
        /// Holds a key from ParityList (0 to 4), not the display text.
        /// </summary>
        public static readonly DependencyProperty ParityProperty = DependencyProperty.Register("Parity", typeof(int), typeof(M208SubDeviceSettingPage), new UIPropertyMetadata(0));
        public int Parity
        {
            get { return (int)GetValue(ParityProperty); }
            set { SetValue(ParityProperty, value); }
        }

        public static readonly DependencyProperty StopBitListProperty = DependencyProperty.Register("StopBitList", typeof(List<KeyValuePair<int, string>>), typeof(M208SubDeviceSettingPage), new UIPropertyMetadata(null));
        public List<KeyValuePair<int, string>> StopBitList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(StopBitListProperty); }
            set { SetValue(StopBitListProperty, value); }
        }

        public static readonly DependencyProperty StopBitProperty = DependencyProperty.Register("StopBit", typeof(int), typeof(M208SubDeviceSettingPage), new UIPropertyMetadata(1));
        public int StopBit
        {
            get { return (int)GetValue(StopBitProperty); }
            set { SetValue(StopBitProperty, value); }
        }

        /// <summary>
        /// Both timeouts default to 0 and are copied unchanged from the parameters object in
        /// EnterPage; this page does not convert or validate them.
        /// </summary>
        public static readonly DependencyProperty DeviceHeadTimeoutProperty = DependencyProperty.Register("DeviceHeadTimeout", typeof(int), typeof(M208SubDeviceSettingPage), new UIPropertyMetadata(0));
        public int DeviceHeadTimeout
        {
            get { return (int)GetValue(DeviceHeadTimeoutProperty); }
            set { SetValue(DeviceHeadTimeoutProperty, value); }
        }

        public static readonly DependencyProperty DeviceTimeoutProperty = DependencyProperty.Register("DeviceTimeout", typeof(int), typeof(M208SubDeviceSettingPage), new UIPropertyMetadata(0));
        public int DeviceTimeout
        {
            get { return (int)GetValue(DeviceTimeoutProperty); }
            set { SetValue(DeviceTimeoutProperty, value); }
        }
        #endregion

        #region IWizardContent Members

        /// <summary>
        /// This is an ordinary auto-property, not a dependency property, so changing it after
        /// binding does not notify the UI.
        /// </summary>
        public string WizardContentTitle { get; set; }

        /// <summary>
        /// Loads the page from an initiator. If the initiator is null or not a
        /// M208SubDeviceParameters, every property keeps its current value, and the method always
        /// returns true, so entering the page is never refused.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            if (initiator != null)
            {
                M208SubDeviceParameters m208Sub = initiator as M208SubDeviceParameters;
                if (m208Sub != null)
                {
                    // The assignments copy values one-to-one. Values missing from the option
                    // lists, such as a baud rate of 14400, are still stored.
                    DeviceModel = m208Sub.SubDeviceModel;
                    DeviceAddress = m208Sub.SubDeviceAddress;
                    DeviceName = m208Sub.SubDeviceName;
                    BaudRate = m208Sub.Baudrate;
                    DataBit = m208Sub.Databit;
                    Parity = m208Sub.Parity;
                    StopBit = m208Sub.Stopbit;
                    DeviceHeadTimeout = m208Sub.SubDeviceHeadTimeout;
                    DeviceTimeout = m208Sub.SubDeviceTimeout;
                }
            }
            return true;
        }

        /// <summary>
        /// Always allows leaving the page and ignores dataAccepter. The edited values stay only in
        /// this page's dependency properties, where other code must read them.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            return true;
        }
        #endregion
    }
}
