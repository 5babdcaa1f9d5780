/*
 * Holds one device's editable settings for a batch-settings dialog: network addressing, work mode,
 * server target and serial-port parameters, plus a selection flag and a result text. Each setter
 * stores its value and raises change notifications through a single helper. The helper also
 * forwards changes to a static event, but only while the row is selected, so one listener can
 * react to edits on any selected row. The IP-style and port setters reject bad input and keep the
 * last valid value. The option lists bound by each row are built once in the static constructor
 * and shared by every instance.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Text.RegularExpressions;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Entity;
namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// Bindable row model; the shared static lists and the static change event tie all instances
    /// together.
    /// </summary>
    public class BatchSettingDeviceInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Baud-rate choices keyed by the numeric rate; the static constructor fills this and the
        /// lists below, and every instance points at them.
        /// </summary>
        private static ObservableCollection<KeyValuePair<int, string>> s_BaudrateList = new ObservableCollection<KeyValuePair<int, string>>();
        private static ObservableCollection<KeyValuePair<int, string>> s_DataBitList = new ObservableCollection<KeyValuePair<int, string>>();
        private static ObservableCollection<KeyValuePair<int, string>> s_StopBitList = new ObservableCollection<KeyValuePair<int, string>>();
        private static ObservableCollection<KeyValuePair<int, string>> s_ParityBitList = new ObservableCollection<KeyValuePair<int, string>>();
        private static ObservableCollection<KeyValuePair<int, string>> s_WorkTypeList = new ObservableCollection<KeyValuePair<int, string>>();
        /// <summary>
        /// Underlying device for this row; its setter raises no change notification.
        /// </summary>
        private BaseDeviceObject m_DeviceObject;
        public BaseDeviceObject DeviceObject
        {
            get { return m_DeviceObject; }
            set { m_DeviceObject = value; }
        }
        private bool m_IsSelected;
        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                m_IsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        private string m_DeviceName = "";
        public string DeviceName
        {
            get { return m_DeviceName; }
            set
            {
                m_DeviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }
        /// <summary>
        /// Last accepted address; starts empty, so it fails validation until a valid address is
        /// stored.
        /// </summary>
        private string m_IP = "";
        public string IP
        {
            get { return m_IP; }
            set
            {
                // A valid value is stored and announced. An invalid one is dropped; if the stored
                // value is valid, it is reassigned through the property so a notification carrying
                // the kept value goes out. That inner call takes the valid branch, so the
                // recursion goes only one level deep. If nothing valid is stored yet, nothing is
                // set or raised.
                if (IsValidIP(value))
                {
                    m_IP = value;
                    OnPropertyChanged("IP");
                }
                else
                {
                    if (IsValidIP(m_IP))
                    {
                        IP = m_IP;
                    }
                }
            }
        }
        private string m_SubnetMask = "";
        public string SubnetMask
        {
            get { return m_SubnetMask; }
            set
            {
                // Same keep-last-valid rule as IP, applied to the mask string; it checks only
                // dotted-quad form, not whether the bits form a real mask.
                if (IsValidIP(value))
                {
                    m_SubnetMask = value;
                    OnPropertyChanged("SubnetMask");
                }
                else
                {
                    if (IsValidIP(m_SubnetMask))
                    {
                        SubnetMask = m_SubnetMask;
                    }
                }
            }
        }
        private string m_Gateway = "";
        public string Gateway
        {
            get { return m_Gateway; }
            set
            {
                // Same keep-last-valid rule as IP.
                if (IsValidIP(value))
                {
                    m_Gateway = value;
                    OnPropertyChanged("Gateway");
                }
                else
                {
                    if (IsValidIP(m_Gateway))
                    {
                        Gateway = m_Gateway;
                    }
                }
            }
        }
        /// <summary>
        /// 验证Ip
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        private static bool IsValidIP(string ip)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(ip, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        }
        /// <summary>
        /// Replaced by the shared static work-type list in the instance constructor.
        /// </summary>
        private ObservableCollection<KeyValuePair<int, string>> m_WorkTypeList = new ObservableCollection<KeyValuePair<int, string>>();
        public ObservableCollection<KeyValuePair<int, string>> WorkTypeList
        {
            get { return m_WorkTypeList; }
            set
            {
                m_WorkTypeList = value;
                OnPropertyChanged("WorkTypeList");
            }
        }
        private int m_WorkType;
        /// <summary>
        /// 0: TCP Client 1: TCP Server 2:UDP_Appointed 3:UDP_Normal
        /// </summary>
        public int WorkType
        {
            get { return m_WorkType; }
            set
            {
                m_WorkType = value;
                OnPropertyChanged("WorkType");
                // Modes 1 and 3 disable the server fields and modes 0 and 2 enable them; any other
                // number also enables them. WorkType is announced before ServerIsEnabled.
                if (value == 1 || value == 3)
                {
                    ServerIsEnabled = false;
                }
                else
                {
                    ServerIsEnabled = true;
                }
            }
        }
        /// <summary>
        /// Flag that WorkType drives; a view can use it to enable or disable the server address and
        /// port inputs.
        /// </summary>
        private bool m_ServerIsEnabled = true;
        public bool ServerIsEnabled
        {
            get { return m_ServerIsEnabled; }
            set
            {
                m_ServerIsEnabled = value;
                OnPropertyChanged("ServerIsEnabled");
            }
        }
        private int m_C2000Port;
        public int C2000Port
        {
            get { return m_C2000Port; }
            set
            {
                // Accepts only 1–65535. For example, 0 or 70000 is rejected, and a previously
                // stored in-range port is reassigned so its notification goes out again. The
                // initial 0 is out of range, so an invalid value set before any valid one is
                // silently ignored.
                if (value < 1 || value > 65535)
                {
                    if (m_C2000Port >= 1 && m_C2000Port <= 65535)
                    {
                        C2000Port = m_C2000Port;
                    }
                }
                else
                {
                    m_C2000Port = value;
                    OnPropertyChanged("C2000Port");
                }
            }
        }
        private string m_ServerAddress = "";
        public string ServerAddress
        {
            get { return m_ServerAddress; }
            set
            {
                // Unlike IP, the server address is stored without any format check.
                m_ServerAddress = value;
                OnPropertyChanged("ServerAddress");
            }
        }
        private int m_ServerPort;
        public int ServerPort
        {
            get { return m_ServerPort; }
            set
            {
                // Same 1–65535 keep-last-valid rule as C2000Port.
                if (value < 1 || value > 65535)
                {
                    if (m_ServerPort >= 1 && m_ServerPort <= 65535)
                    {
                        ServerPort = m_ServerPort;
                    }
                }
                else
                {
                    m_ServerPort = value;
                    OnPropertyChanged("ServerPort");
                }
            }
        }
        private bool m_IsUseLanraBex;
        public bool IsUseLanraBex
        {
            get { return m_IsUseLanraBex; }
            set
            {
                m_IsUseLanraBex = value;
                OnPropertyChanged("IsUseLanraBex");
            }
        }
        /// <summary>
        /// No initializer; the instance constructor always sets it to the shared baud list.
        /// </summary>
        private ObservableCollection<KeyValuePair<int, string>> m_BaudrateList;
        public ObservableCollection<KeyValuePair<int, string>> BaudrateList
        {
            get { return m_BaudrateList; }
            set
            {
                m_BaudrateList = value;
                OnPropertyChanged("BaudrateList");
            }
        }
        /// <summary>
        /// Defaults to 9600, which is one of the listed rates. The setter does not check membership
        /// in the list.
        /// </summary>
        private int m_Baudrate = 9600;
        public int Baudrate
        {
            get { return m_Baudrate; }
            set
            {
                m_Baudrate = value;
                OnPropertyChanged("Baudrate");
            }
        }
        private ObservableCollection<KeyValuePair<int, string>> m_DataBitList = new ObservableCollection<KeyValuePair<int, string>>();
        public ObservableCollection<KeyValuePair<int, string>> DataBitList
        {
            get { return m_DataBitList; }
            set
            {
                m_DataBitList = value;
                OnPropertyChanged("DataBitList");
            }
        }
        /// <summary>
        /// Defaults to 8 data bits and is unchecked against DataBitList.
        /// </summary>
        private int m_DataBit = 8;
        public int DataBit
        {
            get { return m_DataBit; }
            set
            {
                m_DataBit = value;
                OnPropertyChanged("DataBit");
            }
        }
        private ObservableCollection<KeyValuePair<int, string>> m_StopBitList = new ObservableCollection<KeyValuePair<int, string>>();
        public ObservableCollection<KeyValuePair<int, string>> StopBitList
        {
            get { return m_StopBitList; }
            set
            {
                m_StopBitList = value;
                OnPropertyChanged("StopBitList");
            }
        }
        /// <summary>
        /// Defaults to 1 stop bit and is unchecked against StopBitList.
        /// </summary>
        private int m_StopBit = 1;
        public int StopBit
        {
            get { return m_StopBit; }
            set
            {
                m_StopBit = value;
                OnPropertyChanged("StopBit");
            }
        }
        private ObservableCollection<KeyValuePair<int, string>> m_ParityBitList = new ObservableCollection<KeyValuePair<int, string>>();
        public ObservableCollection<KeyValuePair<int, string>> ParityBitList
        {
            get { return m_ParityBitList; }
            set
            {
                m_ParityBitList = value;
                OnPropertyChanged("ParityBitList");
            }
        }
        /// <summary>
        /// Defaults to 0, the first parity entry in the list.
        /// </summary>
        private int m_ParityBit;
        public int ParityBit
        {
            get { return m_ParityBit; }
            set
            {
                m_ParityBit = value;
                OnPropertyChanged("ParityBit");
            }
        }
        /// <summary>
        /// Unsigned, with a default of 50; there is no range check beyond what uint allows.
        /// </summary>
        private uint m_IntervalTimeout = 50;
        public uint IntervalTimeout
        {
            get { return m_IntervalTimeout; }
            set
            {
                m_IntervalTimeout = value;
                OnPropertyChanged("IntervalTimeout");
            }
        }
        private uint m_MaxFrameLength;
        public uint MaxFrameLength
        {
            get { return m_MaxFrameLength; }
            set
            {
                m_MaxFrameLength = value;
                OnPropertyChanged("MaxFrameLength");
            }
        }
        /// <summary>
        /// Status text for the row; the only property never forwarded to the static event.
        /// </summary>
        private string m_OperationResult = "";
        public string OperationResult
        {
            get { return m_OperationResult; }
            set
            {
                m_OperationResult = value;
                OnPropertyChanged("OperationResult");
            }
        }
        /// <summary>
        /// Runs once per type, before first use. List order here is display order. Parity labels
        /// are looked up through MultiLanguageHelper at that moment, so they stay in the language
        /// active when the type was first used.
        /// </summary>
        static BatchSettingDeviceInfo()
        {
            s_BaudrateList.Add(new KeyValuePair<int, string>(300, "300"));
            s_BaudrateList.Add(new KeyValuePair<int, string>(600, "600"));
            s_BaudrateList.Add(new KeyValuePair<int, string>(1200, "1200"));
            s_BaudrateList.Add(new KeyValuePair<int, string>(2400, "2400"));
            s_BaudrateList.Add(new KeyValuePair<int, string>(4800, "4800"));
            s_BaudrateList.Add(new KeyValuePair<int, string>(9600, "9600"));
            s_BaudrateList.Add(new KeyValuePair<int, string>(19200, "19200"));
            s_BaudrateList.Add(new KeyValuePair<int, string>(28800, "28800"));
            s_BaudrateList.Add(new KeyValuePair<int, string>(38400, "38400"));
            s_BaudrateList.Add(new KeyValuePair<int, string>(57600, "57600"));
            s_BaudrateList.Add(new KeyValuePair<int, string>(115200, "115200"));

            s_DataBitList.Add(new KeyValuePair<int, string>(6, "6"));
            s_DataBitList.Add(new KeyValuePair<int, string>(7, "7"));
            s_DataBitList.Add(new KeyValuePair<int, string>(8, "8"));

            s_StopBitList.Add(new KeyValuePair<int, string>(1, "1"));
            s_StopBitList.Add(new KeyValuePair<int, string>(2, "2"));

            // Parity keys 0–4 are the values ParityBit stores; the text is only the display label.
            s_ParityBitList.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.No")));
            s_ParityBitList.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")));
            s_ParityBitList.Add(new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck")));
            s_ParityBitList.Add(new KeyValuePair<int, string>(3, MultiLanguageHelper.GetMultiLanguage("Common.Mark")));
            s_ParityBitList.Add(new KeyValuePair<int, string>(4, MultiLanguageHelper.GetMultiLanguage("Common.Spaces")));

            // Work-type keys 0–3 match the values the WorkType setter tests (1 and 3 disable
            // server fields).
            s_WorkTypeList.Add(new KeyValuePair<int, string>(0, "TCP Client"));
            s_WorkTypeList.Add(new KeyValuePair<int, string>(1, "TCP Server"));
            s_WorkTypeList.Add(new KeyValuePair<int, string>(2, "UDP_Appointed"));
            s_WorkTypeList.Add(new KeyValuePair<int, string>(3, "UDP_Normal"));
        }

        /// <summary>
        /// Each row references the same static collections rather than copies, so adding to or
        /// removing from one list changes it for every row. The field-initialized collections are
        /// replaced here.
        /// </summary>
        public BatchSettingDeviceInfo()
        {
            BaudrateList = s_BaudrateList;
            DataBitList = s_DataBitList;
            StopBitList = s_StopBitList;
            ParityBitList = s_ParityBitList;
            WorkTypeList = s_WorkTypeList;
        }

        #region INotifyPropertyChanged 成员

        /// <summary>
        /// Per-instance notification used by bindings on this row.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Class-wide notification; the sender is the row instance, so a subscriber can tell which
        /// selected row changed and which property.
        /// </summary>
        public static event PropertyChangedEventHandler s_PropertyChanged;
        /// <summary>
        /// 属性通知
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged(string propertyName)
        {
            // The instance event always fires first, whatever the selection state.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            // Forwarded only for selected rows and never for OperationResult. Because IsSelected
            // stores its field before notifying, setting it to true forwards "IsSelected" but
            // setting it to false does not.
            if (s_PropertyChanged != null
                && propertyName != "OperationResult"
                && IsSelected)
            {
                s_PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
