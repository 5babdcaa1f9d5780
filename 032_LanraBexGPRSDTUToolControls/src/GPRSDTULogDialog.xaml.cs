/*
 * Provides a popup that fetches a DTU device's log records over either a TCP server connection or
 * a serial port and lists them in a grid. It also provides a converter that turns an integer log
 * type into display text, and a lazily created registry of device models read from an XML file.
 * Each dialog constructor supplies one transport. The query click builds the same DTU request for
 * both transports, and the reply handling is marshalled to the dispatcher before it fills the
 * shared observable list and re-enables the button. The registry loads its file once, on first
 * access to Single, and afterwards only answers lookups by model number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Shapes;
using WelneTro;
using System.Collections.ObjectModel;
using WelneTro.Communication;
using LanraBex.GPRSDTUService.WSCommunication;
using LanraBex.Windows;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.Processing;
using WelneTro.BaseService;

namespace LanraBex.GPRSDTUTool.Controls
{
    /// <summary>
    /// GPRSDTULogDialog.xaml 的交互逻辑
    /// </summary>
    public partial class GPRSDTULogDialog : BasePopupDialog
    {
        /// <summary>
        /// Set only by the TCP constructor; when non-null the query goes through this handler and
        /// the serial client is not consulted.
        /// </summary>
        TcpServerComHandler<WSMessageHead, WSMessageBag> m_TcpCommunication = null;
        /// <summary>
        /// Set only by the serial constructor; the query uses it only when no TCP handler is
        /// present.
        /// </summary>
        DTUSerialPortClient m_SerialPortClient = null;

        /// <summary>
        /// 开始时间
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(DateTime), typeof(GPRSDTULogDialog), new UIPropertyMetadata(DateTime.Now));
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime StartTime
        {
            // The metadata default DateTime.Now is taken once, when the class registers the
            // property, so Init overwrites it each time a dialog is built.
            get
            {
                return (DateTime)this.GetValue(GPRSDTULogDialog.StartTimeProperty);
            }
            set
            {
                this.SetValue(GPRSDTULogDialog.StartTimeProperty, value);
            }
        }
        /// <summary>
        /// 结束时间
        /// </summary>
        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register("EndTime", typeof(DateTime), typeof(GPRSDTULogDialog), new UIPropertyMetadata(DateTime.Now));
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndTime
        {
            get
            {
                return (DateTime)this.GetValue(GPRSDTULogDialog.EndTimeProperty);
            }
            set
            {
                this.SetValue(GPRSDTULogDialog.EndTimeProperty, value);
            }
        }

        /// <summary>
        /// Bound to the grid in Init and cleared at every query; it is filled only inside
        /// dispatcher callbacks, because WPF requires a bound collection to change on the UI
        /// thread.
        /// </summary>
        ObservableCollection<GPRSDTULog> m_LogList = new ObservableCollection<GPRSDTULog>();
        /// <summary>
        /// 当前设置信息
        /// </summary>
        GPRSDTUDeviceInfo m_CurrentDeviceInfo;

        public GPRSDTULogDialog(GPRSDTUDeviceInfo deviceInfo, TcpServerComHandler<WSMessageHead, WSMessageBag> tempHandler)
        {
            // InitializeComponent must run before Init, which reaches dgvLog, the grid created
            // from the XAML.
            this.InitializeComponent();
            this.m_CurrentDeviceInfo = deviceInfo;
            this.m_TcpCommunication = tempHandler;
            Init();
        }

        public GPRSDTULogDialog(GPRSDTUDeviceInfo deviceInfo, DTUSerialPortClient client)
        {
            this.InitializeComponent();
            this.m_CurrentDeviceInfo = deviceInfo;
            this.m_SerialPortClient = client;
            Init();
        }


        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            this.Width = 800;
            this.Height = 600;
            this.Header = "查询日志";
            // The default range runs from today's midnight to now, e.g. a dialog opened at 14:30
            // gives 00:00 to 14:30.
            this.StartTime = DateTime.Now.Date;
            this.EndTime = DateTime.Now;
            this.dgvLog.ItemsSource = this.m_LogList;
        }
        /// <summary>
        /// 查询事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnQuery_Click(object sender, RoutedEventArgs e)
        {
            // The list is cleared even when neither transport is set; in that case the grid stays
            // empty and nothing is sent.
            this.m_LogList.Clear();
            if (this.m_TcpCommunication != null)
            {
                // The button stays disabled until the reply is handled, so a second request can't
                // start while one is pending; the callback turns it back on in every branch.
                this.btnQuery.IsEnabled = false;

                // The DTU request is built first and then serialized as the second item of a WS
                // message that carries the device serial number first; the reply is unpacked in
                // the same shape.
                DTUMessageBag msg = new DTUMessageBag((ushort)0xFF13);
                msg.MessageBagHead.DeviceNumber = this.m_CurrentDeviceInfo.DeviceSerialNumber;
                msg.MessageData.Add((UInt16)1);//类型
                msg.MessageData.Add((UInt16)65535);//数量,不限制

                WSMessageBag tempMsg = new WSMessageBag(1);
                tempMsg.MessageData.Add(this.m_CurrentDeviceInfo.DeviceSerialNumber);
                tempMsg.MessageData.Add(msg.ToBytes());
                // The callback hands its work to the dispatcher before touching the list or the
                // button. If rndmsg is null or not succeeded, nothing is shown and only the button
                // is re-enabled.
                this.m_TcpCommunication.Communicator.SendMessageBag(tempMsg, new MessageBagResponseCallback<WSMessageHead, WSMessageBag>(delegate(Communicator<WSMessageHead, WSMessageBag> comm, WSMessageBag rndmsg, WSMessageBag sndMsg, Boolean isTimeout, Object userData)
                {
                    this.Dispatcher.BeginInvoke(new System.Action(delegate()
                    {
                        if (rndmsg != null && rndmsg.MessageBagHead.IsSucceeded)
                        {
                            if (rndmsg.MessageData.Count > 1)
                            {
                                // The DTU reply sits at index 1 as raw bytes; a missing or empty
                                // array ends silently, with no message box.
                                byte[] rndData = rndmsg.MessageData[1] as byte[];
                                if (rndData != null && rndData.Length > 0)
                                {
                                    DTUMessageBag dtuMsg = DTUMessageBag.ParseFromBytes(rndData);
                                    if (dtuMsg != null && dtuMsg.MessageData.Count > 1)
                                    {
                                        // Index 0 must be a boxed Int16 for this unboxing cast to
                                        // work. A value of 0 means success; any other value shows
                                        // the failure box.
                                        int resultFlag = (short)dtuMsg.MessageData[0];
                                        if (resultFlag == 0)
                                        {
                                            // If the item at index 1 is not a log list, the grid
                                            // stays empty and no error is shown.
                                            List<GPRSDTULog> logList = dtuMsg.MessageData[1] as List<GPRSDTULog>;
                                            if (logList != null)
                                            {
                                                foreach (GPRSDTULog log in logList)
                                                {
                                                    this.m_LogList.Add(log);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            UiMessageBox.ShowDialog("查询日志失败!");
                                        }
                                    }
                                    else
                                    {
                                        // Reached when the bytes don't parse or the parsed reply
                                        // has fewer than two items.
                                        UiMessageBox.ShowDialog("查询日志失败!");
                                    }
                                }
                            }
                        }

                        this.btnQuery.IsEnabled = true;
                    }));
                }), 30 * 1000, null);
            }
            else if (this.m_SerialPortClient != null)
            {
                this.btnQuery.IsEnabled = false;

                DTUMessageBag msg = new DTUMessageBag((ushort)0xFF13);
                msg.MessageBagHead.DeviceNumber = this.m_CurrentDeviceInfo.DeviceSerialNumber;
                msg.MessageData.Add((UInt16)1);//类型
                msg.MessageData.Add((UInt16)65535);//数量,不限制

                // The serial client takes the DTU message directly, with no WS wrapper, no timeout
                // argument and no result-flag check. A list found at index 1 is shown as it is.
                this.m_SerialPortClient.SendMessage(msg, new Action<DTUMessageBag>(delegate(DTUMessageBag rndMsg)
                {
                    this.Dispatcher.BeginInvoke(new System.Action(delegate()
                    {
                        if (rndMsg != null)
                        {
                            if (rndMsg.MessageData.Count > 1)
                            {
                                List<GPRSDTULog> logList = rndMsg.MessageData[1] as List<GPRSDTULog>;
                                if (logList != null)
                                {
                                    foreach (GPRSDTULog log in logList)
                                    {
                                        this.m_LogList.Add(log);
                                    }
                                }
                            }
                        }

                        this.btnQuery.IsEnabled = true;
                    }
                    ));
                }));
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Reports Cancel as the dialog result; a query still pending is not stopped by this.
            this.DialogResult = Windows.DialogResult.Cancel;
        }
    }

    public class LogTypeConverter : IValueConverter
    {
        #region IValueConverter 成员

        /// <summary>
        /// Returns the description for an Int32 log type. Null or any other type, e.g. a boxed
        /// long, gives an empty string, so the cell shows blank text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string desc = "";
            if (value != null && value is Int32)
            {
                desc = LogType.GetLogTypeDesc((Int32)value);
            }
            return desc;
        }

        /// <summary>
        /// Always returns null; no value is converted back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }




    public class GPRSDTUDeviceConfigHelper
    {

        private static GPRSDTUDeviceConfigHelper s_Helper = null;

        /// <summary>
        /// 单件静态实例
        /// </summary>
        public static GPRSDTUDeviceConfigHelper Single
        {
            get
            {
                // The instance is created on first read, which also loads the XML file; later
                // reads return the same instance.
                if (s_Helper == null)
                {
                    s_Helper = new GPRSDTUDeviceConfigHelper();
                }
                return s_Helper;
            }
        }




        /// <summary>
        /// 设备配置列表对象锁
        /// </summary>
        private readonly object m_GPRSDTUDeviceConfigListLock = new object();
        /// <summary>
        /// 设备配置列表
        /// </summary>
        private Dictionary<int, GPRSDTUDeviceConfig> m_GPRSDTUDeviceConfigList = new Dictionary<int, GPRSDTUDeviceConfig>();

        private GPRSDTUDeviceConfigHelper()
        {
            // Loading happens once per instance, so changes made to the file after first use are
            // not picked up.
            LoadGPRSDTUDeviceConfig();
        }


        /// <summary>
        /// 加载设备配置
        /// </summary>
        private void LoadGPRSDTUDeviceConfig()
        {
            try
            {
                // The file is Config/GPRSDTUDeviceConfig.xml under the application base folder. If
                // it is absent, the registry stays empty and every lookup returns null.
                string fileName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "GPRSDTUDeviceConfig.xml");
                if (System.IO.File.Exists(fileName))
                {
                    System.Xml.Linq.XElement rootXmlElement = System.Xml.Linq.XElement.Load(fileName);
                    foreach (System.Xml.Linq.XElement element in rootXmlElement.Elements("Device"))
                    {
                        // Model is lowercased so a 0X prefix is also recognised. A missing Model
                        // or Name attribute throws, and the exception is caught below.
                        string model = element.Attribute("Model").Value.Trim().ToLower();
                        string name = element.Attribute("Name").Value.Trim();
                        int modelID = 0;
                        // Any text containing 0x is parsed as hex. For example, "0x1A" gives 26,
                        // since Convert.ToInt32 with base 16 accepts the prefix; "26" parsed as
                        // decimal also gives 26.
                        if (model.Contains("0x"))
                        {
                            modelID = Convert.ToInt32(model, 16);
                        }
                        else
                        {
                            modelID = Convert.ToInt32(model);
                        }
                        // A result of zero, from "0" or "0x0", is skipped, so model 0 is never
                        // registered.
                        if (modelID != 0)
                        {
                            lock (this.m_GPRSDTUDeviceConfigListLock)
                            {
                                // When model numbers repeat, the first Device element wins and
                                // later ones are ignored.
                                if (!this.m_GPRSDTUDeviceConfigList.ContainsKey(modelID))
                                {
                                    GPRSDTUDeviceConfig config = new GPRSDTUDeviceConfig();
                                    config.DeviceModelId = modelID;
                                    config.DeviceModelName = name;
                                    this.m_GPRSDTUDeviceConfigList.Add(modelID, config);
                                }
                            }

                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception ends the loop at the failing element; entries added before it
                // remain available.
                TestHelper.OutputMsg("加载GPRS DTU设备配置出错，原因：" + ex.Message, true);
            }
        }

        /// <summary>
        /// Returns null for an unknown model number. The lock guards the dictionary that loading
        /// also writes.
        /// </summary>
        public GPRSDTUDeviceConfig GetGPRSDTUDeviceConfig(int deviceModelId)
        {
            GPRSDTUDeviceConfig config = null;
            lock (this.m_GPRSDTUDeviceConfigListLock)
            {
                m_GPRSDTUDeviceConfigList.TryGetValue(deviceModelId, out config);
            }
            return config;
        }



    }

    /// <summary>
    /// Plain holder for one model number and its display name; the defaults are 0 and an empty
    /// string.
    /// </summary>
    public class GPRSDTUDeviceConfig
    {
        private int m_DeviceModelId = 0;

        public int DeviceModelId
        {
            get { return m_DeviceModelId; }
            set { m_DeviceModelId = value; }
        }
        private string m_DeviceModelName = "";

        public string DeviceModelName
        {
            get { return m_DeviceModelName; }
            set { m_DeviceModelName = value; }
        }



    }
}
