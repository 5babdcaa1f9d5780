/*
 * Provides a WPF wizard page for editing the serial settings of a sub-device held in a
 * _127SubDeviceInfo, through three dependency properties bound to option lists. The first time the
 * wizard enters the page, the stored values are copied into these properties. On exit they are
 * written back, but only if the page was entered. A static constructor reads two optional XML
 * files from the Config folder under the application base directory into static tables shared by
 * every instance: the device ids listed in NotSetSocketDevice.xml, and the serial interface types
 * each device id supports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using LanraBex.Windows.Common;
using System.Xml.Linq;
using System.IO;
using System.Windows.Controls.Primitives;
using WelneTro;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 通用设备串口子设备设置页面
    /// </summary>
    public partial class _127SubDeviceSettingPage : UserControl, LanraBex.Windows.IWizardContent
    {
        /// <summary>
        /// 设备连接参数依赖属性
        /// </summary>
        public static readonly DependencyProperty WorkModeProperty = DependencyProperty.Register("WorkMode", typeof(int), typeof(_127SubDeviceSettingPage), new PropertyMetadata(0));
        /// <summary>
        /// 设备连接参数依赖属性
        /// </summary>
        public static readonly DependencyProperty BaudrateProperty = DependencyProperty.Register("Baudrate", typeof(int), typeof(_127SubDeviceSettingPage), new UIPropertyMetadata(9600));
        /// <summary>
        /// 设备连接参数依赖属性
        /// </summary>
        public static readonly DependencyProperty ParityProperty = DependencyProperty.Register("Parity", typeof(int), typeof(_127SubDeviceSettingPage), new UIPropertyMetadata(0));
        /// <summary>
        /// 依赖属性
        /// </summary>
        public static readonly DependencyProperty BaudrateListProperty = DependencyProperty.Register("BaudrateList", typeof(List<KeyValuePair<int, string>>), typeof(_127SubDeviceSettingPage), new UIPropertyMetadata(null));
        /// <summary>
        /// 依赖属性
        /// </summary>
        public static readonly DependencyProperty ParityListProperty = DependencyProperty.Register("ParityList", typeof(List<KeyValuePair<int, string>>), typeof(_127SubDeviceSettingPage), new UIPropertyMetadata(null));
        /// <summary>
        /// 依赖属性
        /// </summary>
        public static readonly DependencyProperty WorkModeListProperty = DependencyProperty.Register("WorkModeList", typeof(List<KeyValuePair<int, string>>), typeof(_127SubDeviceSettingPage), new PropertyMetadata(null));

        #region Property
        /// <summary>
        /// 工作模式
        /// </summary>
        public int WorkMode
        {
            // Each property only wraps its dependency property, so XAML bindings and code read and
            // write the same value.
            get
            {
                return (int)this.GetValue(WorkModeProperty);
            }
            set
            {
                this.SetValue(WorkModeProperty, value);
            }
        }
        /// <summary>
        /// 波特率
        /// </summary>
        public int Baudrate
        {
            // Holds the baud-rate code copied from ComBaudRate, matched against the keys of the
            // list from GetBaudrateCodeList.
            get
            {
                return (int)GetValue(BaudrateProperty);
            }
            set
            {
                SetValue(BaudrateProperty, value);
            }
        }
        /// <summary>
        /// 校验位
        /// </summary>
        public int Parity
        {
            get
            {
                return (int)GetValue(ParityProperty);
            }
            set
            {
                SetValue(ParityProperty, value);
            }
        }
        /// <summary>
        /// 波特率列表
        /// </summary>
        public List<KeyValuePair<int, string>> BaudrateList
        {
            get
            {
                return (List<KeyValuePair<int, string>>)GetValue(BaudrateListProperty);
            }
            set
            {
                SetValue(BaudrateListProperty, value);
            }
        }
        /// <summary>
        /// 校验位列表
        /// </summary>
        public List<KeyValuePair<int, string>> ParityList
        {
            get
            {
                return (List<KeyValuePair<int, string>>)GetValue(ParityListProperty);
            }
            set
            {
                SetValue(ParityListProperty, value);
            }
        }

        /// <summary>
        /// 工作模式
        /// </summary>
        public List<KeyValuePair<int, string>> WorkModeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(WorkModeListProperty); }
            set { SetValue(WorkModeListProperty, value); }
        }

        #endregion

        #region 数据

        #region 连接设置

        /// <summary>
        /// Set by the first EnterPage. It keeps later entries from overwriting edits and makes
        /// ExitPage skip the write-back when the page was never entered.
        /// </summary>
        bool m_IsLoadedData = false;
        NetDevice m_NetDevice = null;
        #endregion

        /// <summary>
        /// This is the caller's own object, edited in place; ExitPage writes into it directly.
        /// </summary>
        private _127SubDeviceInfo m_DeviceInfo = null;

        /// <summary>
        /// Device ids read from NotSetSocketDevice.xml, filled once by the static constructor and
        /// shared across instances.
        /// </summary>
        private static List<int> m_NotSetSocketDeviceList = new List<int>();

        /// <summary>
        /// Maps a device id to its supported interface types. Each type is a pair of a code (1 for
        /// 232, 2 for 485, 3 for 422) and the original text.
        /// </summary>
        private static Dictionary<int, List<KeyValuePair<int, string>>> m_DeviceComWorkType = new Dictionary<int, List<KeyValuePair<int, string>>>();

        #endregion

        static _127SubDeviceSettingPage()
        {
            String configFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "NotSetSocketDevice.xml");
            // A missing file leaves the list empty. Each Device element's text is trimmed and
            // lowercased, then read as hex if it contains 0x and as decimal otherwise, so 0x10 and
            // 16 both give 16. An entry that fails to convert is skipped on its own.
            if (File.Exists(configFile))
            {
                XElement el = XElement.Load(configFile);
                XElement[] appEl = el.Elements("Device").ToArray();
                foreach (XElement e in appEl)
                {
                    try
                    {
                        string value = e.Value.Trim().ToLower();
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            if (value.Contains("0x"))
                            {
                                m_NotSetSocketDeviceList.Add(Convert.ToInt32(value, 16));
                            }
                            else
                            {
                                m_NotSetSocketDeviceList.Add(Convert.ToInt32(value));
                            }
                        }
                    }
                    catch { }
                }
            }


            configFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "DeviceComWorkType.xml");
            if (File.Exists(configFile))
            {
                XElement el = XElement.Load(configFile);
                XElement[] appEl = el.Elements("Device").ToArray();
                foreach (XElement e in appEl)
                {
                    try
                    {
                        // A Device with no id attribute or a blank id is skipped; otherwise the id
                        // is parsed like the entries above.
                        XAttribute attr = e.Attribute("id");
                        if (attr != null)
                        {
                            string id = attr.Value.Trim().ToLower();
                            if (!string.IsNullOrWhiteSpace(id))
                            {
                                int deviceId = 0;
                                if (id.Contains("0x"))
                                {
                                    deviceId = Convert.ToInt32(id, 16);
                                }
                                else
                                {
                                    deviceId = Convert.ToInt32(id);
                                }

                                List<KeyValuePair<int, string>> comTypes = new List<KeyValuePair<int,string>>();
                                foreach (XElement tp in e.Elements())
                                {
                                    if (tp != null)
                                    {
                                        string value = tp.Value.Trim();
                                        int ctype = 0;
                                        // Only the texts 232, 485 and 422 are recognised; any
                                        // other text gives 0 and is dropped.
                                        switch (value)
                                        {
                                            case "232":
                                                {
                                                    ctype = 1;
                                                }
                                                break;
                                            case "485":
                                                {
                                                    ctype = 2;
                                                }
                                                break;
                                            case "422":
                                                {
                                                    ctype = 3;
                                                }
                                                break;


                                        }
                                        if (ctype != 0)
                                        {
                                            // A repeated type is kept once, in first-seen order.
                                            // For example, the children 485, 232, 485 give [(2,
                                            // 485), (1, 232)].
                                            bool notListed = true;
                                            foreach (var p in comTypes)
                                            {
                                                if (p.Key == ctype)
                                                {
                                                    notListed = false;
                                                    break;
                                                }
                                            }

                                            if (notListed)
                                            {

                                                comTypes.Add(new KeyValuePair<int, string>(ctype, value));
                                            }
                                        }
                                    }
                                }
                                // A device is stored only if it has at least one recognised type.
                                // When several Device elements share an id, the first one wins.
                                if (comTypes.Count > 0 && !m_DeviceComWorkType.ContainsKey(deviceId))
                                {
                                    m_DeviceComWorkType.Add(deviceId, comTypes);
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Stores the device info to edit. deviceInfo must not be null by the time the wizard
        /// enters or leaves the page, because both methods use it directly.
        /// </summary>
        public _127SubDeviceSettingPage(NetDevice netDevice, _127SubDeviceInfo deviceInfo)
        {
            m_NetDevice = netDevice;
            m_DeviceInfo = deviceInfo;
            InitializeComponent();
            Init();         
        }

        private void Init()
        {
            // The option lists come from SerialPortCommonManager. Work modes are fixed to 0
            // (normal) and 1 (test), with labels looked up by key through MultiLanguageHelper.
            BaudrateList = SerialPortCommonManager.Single.GetBaudrateCodeList();
            ParityList = SerialPortCommonManager.Single.GetParityList();

            List<KeyValuePair<int, string>> workModeList = new List<KeyValuePair<int, string>>();
            workModeList.Add(new KeyValuePair<int, string>(0, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.NormalMode")));
            workModeList.Add(new KeyValuePair<int, string>(1, WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.TestMode")));
            WorkModeList = workModeList;
        }

        #region Wizard接口
        /// <summary>
        /// 进入页面
        /// </summary>
        /// <param name="initiator"></param>
        /// <returns></returns>
        public bool EnterPage(object initiator)
        {
            //页面数据处理
            if (!m_IsLoadedData)
            {
                // Runs only once, so returning to the page keeps the user's edits instead of
                // reloading the stored values.
                m_IsLoadedData = true;
                this.WorkMode = (int)m_DeviceInfo.ComWorkMode;
                this.Baudrate = (int)m_DeviceInfo.ComBaudRate;
                this.Parity = (int)m_DeviceInfo.ComParity;
            }
            return true;
        }
        /// <summary>
        /// 退出页面
        /// </summary>
        /// <param name="dataAccepter"></param>
        /// <returns></returns>
        public bool ExitPage(object dataAccepter)
        {
            // If the page was never entered, the device info stays exactly as it was passed in.
            if (!m_IsLoadedData)
            {
                return true;
            }

            // The values are cast back to uint and stored on the shared device info; nothing is
            // serialised at this point.
            m_DeviceInfo.ComWorkMode = (uint)WorkMode;
            m_DeviceInfo.ComBaudRate = (uint)this.Baudrate;
            m_DeviceInfo.ComParity = (uint)this.Parity;

            return true;
        }

        public string WizardContentTitle
        {
            get;
            set;
        }
        #endregion
    }
}
