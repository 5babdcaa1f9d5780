/*
 * Wizard page that edits a sub-device's serial settings, connection medium, packet interval,
 * offline timeout and up to sixteen cascade addresses. Each setting is a dependency property for
 * binding. The option lists come from SerialPortCommonManager in Init, where models 772 to 774
 * also hide the serial and cascade sections. EnterPage copies values from the shared config into
 * the properties and builds sixteen editable address rows, but only on the first visit. ExitPage
 * writes the properties back and turns the rows into a compact address list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LanraBex.Entity;


namespace WelneTro.DeviceManagerTool
{
    public partial class _224SubDeviceSettingPage : UserControl, LanraBex.Windows.IWizardContent
    {

        /// <summary>
        /// Shared with the caller: EnterPage reads from it and ExitPage writes back into the same
        /// object and the same CascadeList instance.
        /// </summary>
        private _224SubDeviceInfo m_DeviceConfigInfo;
        private NetDevice m_NetDevice;
        /// <summary>
        /// Becomes true after the first EnterPage, so the sixteen rows are built only once and
        /// later visits keep the user's edits.
        /// </summary>
        private bool m_IsLoadData = false;

        //依赖属性：波特率下拉框数据源
        public static readonly DependencyProperty BaudrateListProperty =
        DependencyProperty.Register("BaudrateList", typeof(List<KeyValuePair<int, string>>), typeof(_224SubDeviceSettingPage), new UIPropertyMetadata());
        /// <summary>
        /// Each list property holds options as key/label pairs. The matching int property, for
        /// example Baudrate, holds the selected key.
        /// </summary>
        public List<KeyValuePair<int, string>> BaudrateList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(BaudrateListProperty); }
            set { SetValue(BaudrateListProperty, value); }
        }

        //依赖属性：波特率选择项
        public static readonly DependencyProperty BaudrateProperty =
        DependencyProperty.Register("Baudrate", typeof(int), typeof(_224SubDeviceSettingPage), new UIPropertyMetadata(9600));
        public int Baudrate
        {
            get { return (int)GetValue(BaudrateProperty); }
            set { SetValue(BaudrateProperty, value); }
        }

        //依赖属性：数据位下拉框数据源
        public static readonly DependencyProperty DataBitListProperty =
        DependencyProperty.Register("DataBitList", typeof(List<KeyValuePair<int, string>>), typeof(_224SubDeviceSettingPage), new UIPropertyMetadata());
        public List<KeyValuePair<int, string>> DataBitList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(DataBitListProperty); }
            set { SetValue(DataBitListProperty, value); }
        }

        //依赖属性：数据位选择项
        public static readonly DependencyProperty DataBitProperty =
        DependencyProperty.Register("DataBit", typeof(int), typeof(_224SubDeviceSettingPage), new UIPropertyMetadata(8));
        public int DataBit
        {
            get { return (int)GetValue(DataBitProperty); }
            set { SetValue(DataBitProperty, value); }
        }

        //依赖属性：校验位下拉框数据源
        public static readonly DependencyProperty ParityListProperty =
        DependencyProperty.Register("ParityList", typeof(List<KeyValuePair<int, string>>), typeof(_224SubDeviceSettingPage), new UIPropertyMetadata());
        public List<KeyValuePair<int, string>> ParityList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(ParityListProperty); }
            set { SetValue(ParityListProperty, value); }
        }

        //依赖属性：校验位选择项
        public static readonly DependencyProperty ParityProperty =
        DependencyProperty.Register("Parity", typeof(int), typeof(_224SubDeviceSettingPage), new UIPropertyMetadata(0));
        public int Parity
        {
            get { return (int)GetValue(ParityProperty); }
            set { SetValue(ParityProperty, value); }
        }

        //依赖属性：停止位下拉框数据源
        public static readonly DependencyProperty StopBitListProperty =
        DependencyProperty.Register("StopBitList", typeof(List<KeyValuePair<int, string>>), typeof(_224SubDeviceSettingPage), new UIPropertyMetadata());
        public List<KeyValuePair<int, string>> StopBitList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(StopBitListProperty); }
            set { SetValue(StopBitListProperty, value); }
        }

        //依赖属性：停止位选择项
        public static readonly DependencyProperty StopBitProperty =
        DependencyProperty.Register("StopBit", typeof(int), typeof(_224SubDeviceSettingPage), new UIPropertyMetadata(1));
        public int StopBit
        {
            get { return (int)GetValue(StopBitProperty); }
            set { SetValue(StopBitProperty, value); }
        }

        //依赖属性：流量控制下拉框数据源
        public static readonly DependencyProperty FlowControlTypeListProperty =
        DependencyProperty.Register("FlowControlTypeList", typeof(List<KeyValuePair<int, string>>), typeof(_224SubDeviceSettingPage), new UIPropertyMetadata());
        public List<KeyValuePair<int, string>> FlowControlTypeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(FlowControlTypeListProperty); }
            set { SetValue(FlowControlTypeListProperty, value); }
        }

        //依赖属性：流量控制选择项
        public static readonly DependencyProperty FlowControlTypeProperty =
        DependencyProperty.Register("FlowControlType", typeof(int), typeof(_224SubDeviceSettingPage), new UIPropertyMetadata(0));
        public int FlowControlType
        {
            get { return (int)GetValue(FlowControlTypeProperty); }
            set { SetValue(FlowControlTypeProperty, value); }
        }

        //依赖属性：组包间隔
        public static readonly DependencyProperty IntervalTimeOutProperty =
        DependencyProperty.Register("IntervalTimeOut", typeof(int), typeof(_224SubDeviceSettingPage), new UIPropertyMetadata(5));
        public int IntervalTimeOut
        {
            get { return (int)GetValue(IntervalTimeOutProperty); }
            set { SetValue(IntervalTimeOutProperty, value); }
        }

        //依赖属性：连接介质类型列表
        public static readonly DependencyProperty WorkTypeListProperty =
        DependencyProperty.Register("WorkTypeList", typeof(List<KeyValuePair<int, string>>), typeof(_224SubDeviceSettingPage), new UIPropertyMetadata());
        public List<KeyValuePair<int, string>> WorkTypeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(WorkTypeListProperty); }
            set { SetValue(WorkTypeListProperty, value); }
        }

        //依赖属性：连接介质类型
        public static readonly DependencyProperty WorkTypeProperty =
        DependencyProperty.Register("WorkType", typeof(int), typeof(_224SubDeviceSettingPage), new UIPropertyMetadata(2));
        public int WorkType
        {
            get { return (int)GetValue(WorkTypeProperty); }
            set { SetValue(WorkTypeProperty, value); }
        }

        //依赖属性：离线判定时间
        public static readonly DependencyProperty OfflineTimeOutProperty =
        DependencyProperty.Register("OfflineTimeOut", typeof(int), typeof(_224SubDeviceSettingPage), new UIPropertyMetadata(5));
        public int OfflineTimeOut
        {
            get { return (int)GetValue(OfflineTimeOutProperty); }
            set { SetValue(OfflineTimeOutProperty, value); }
        }

        //依赖属性：串口通信参数是否可见
        public static readonly DependencyProperty SerialPortParamVisibleProperty =
        DependencyProperty.Register("SerialPortParamVisible", typeof(Visibility), typeof(_224SubDeviceSettingPage), new PropertyMetadata(Visibility.Visible));
        public Visibility SerialPortParamVisible
        {
            get { return (Visibility)GetValue(SerialPortParamVisibleProperty); }
            set { SetValue(SerialPortParamVisibleProperty, value); }
        }

        //依赖属性：子设备级联参数是否可见
        public static readonly DependencyProperty CascadeParamVisibleProperty =
        DependencyProperty.Register("CascadeParamVisible", typeof(Visibility), typeof(_224SubDeviceSettingPage), new PropertyMetadata(Visibility.Visible));
        public Visibility CascadeParamVisible
        {
            get { return (Visibility)GetValue(CascadeParamVisibleProperty); }
            set { SetValue(CascadeParamVisibleProperty, value); }
        }

        /// <summary>
        /// Backs the cascade grid. Because it is observable, rows added in EnterPage after binding
        /// still appear; edits change the CascadeInfo objects in place.
        /// </summary>
        private ObservableCollection<CascadeInfo> m_CascadeInfoList = new ObservableCollection<CascadeInfo>();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="netDevice">网关</param>
        /// <param name="deviceInfo">子设备结构</param>
        public _224SubDeviceSettingPage(NetDevice netDevice, _224SubDeviceInfo deviceInfo)
        {
            InitializeComponent();
            m_NetDevice = netDevice;
            m_DeviceConfigInfo = deviceInfo;
            Init();
        }

        /// <summary>
        /// 窗体初始化
        /// </summary>
        private void Init()
        {
            // All five option lists come from the shared SerialPortCommonManager instance; this
            // page does not filter them.
            BaudrateList = SerialPortCommonManager.Single.GetBaudrateList();
            DataBitList = SerialPortCommonManager.Single.GetDatabitList();
            ParityList = SerialPortCommonManager.Single.GetParityList();
            StopBitList = SerialPortCommonManager.Single.GetStopbitList();
            FlowControlTypeList = SerialPortCommonManager.Single.GetFlowControlList();

            List<KeyValuePair<int, string>> workTypeList = new List<KeyValuePair<int, string>>();
            workTypeList.Add(new KeyValuePair<int, string>(1, "232"));
            workTypeList.Add(new KeyValuePair<int, string>(2, "485"));
            workTypeList.Add(new KeyValuePair<int, string>(3, "422"));

            // The range is inclusive: 772, 773 and 774 all hide the serial and cascade sections,
            // and only 774 also narrows the medium list.
            if (m_NetDevice.ModelId >= 772 && m_NetDevice.ModelId <= 774)
            {
                SerialPortParamVisible = Visibility.Collapsed;
                CascadeParamVisible = Visibility.Collapsed;
                if (m_NetDevice.ModelId == 774)
                {
                    workTypeList.Clear();
                    workTypeList.Add(new KeyValuePair<int, string>(2, "485"));
                }
            }

            WorkTypeList = workTypeList;
            // The grid is bound while the collection is still empty; EnterPage fills it later.
            dgvCascadeInfoList.ItemsSource = m_CascadeInfoList;
        }

        #region IWizardContent Members

        public string WizardContentTitle
        {
            get;
            set;
        }

        public bool EnterPage(object initiator)
        {
            if (!m_IsLoadData)
            {
                // With no config, nothing is loaded and the grid stays empty, but the flag below
                // is still set.
                if (m_DeviceConfigInfo != null)
                {
                    Baudrate = m_DeviceConfigInfo.Baudrate;
                    DataBit = m_DeviceConfigInfo.DataBit;
                    Parity = m_DeviceConfigInfo.Parity;
                    StopBit = m_DeviceConfigInfo.StopBit;
                    FlowControlType = m_DeviceConfigInfo.FlowControlType;
                    IntervalTimeOut = m_DeviceConfigInfo.IntervalTimeOut;
                    WorkType = m_DeviceConfigInfo.WorkType;
                    OfflineTimeOut = m_DeviceConfigInfo.OfflineTimeOut;
                    // Always builds exactly sixteen rows. For example, CascadeList [3, 7] gives
                    // rows 3 and 7 followed by fourteen rows of -1. Entries past the sixteenth are
                    // never shown, so ExitPage drops them.
                    for (int i = 0; i < 16; i++)
                    {
                        CascadeInfo cascadeInfo = new CascadeInfo();
                        if (m_DeviceConfigInfo.CascadeList.Count > i)
                        {
                            cascadeInfo.Address = m_DeviceConfigInfo.CascadeList[i];
                        }
                        m_CascadeInfoList.Add(cascadeInfo);
                    }
                }
                m_IsLoadData = true;
            }
            return true;
        }

        public bool ExitPage(object dataAccepter)
        {
            // With no config there is nothing to write back, and leaving the page is still
            // allowed.
            if (m_DeviceConfigInfo == null)
            {
                return true;
            }
            m_DeviceConfigInfo.Baudrate = Baudrate;
            m_DeviceConfigInfo.DataBit = DataBit;
            m_DeviceConfigInfo.Parity = Parity;
            m_DeviceConfigInfo.StopBit = StopBit;
            m_DeviceConfigInfo.FlowControlType = FlowControlType;
            m_DeviceConfigInfo.IntervalTimeOut = IntervalTimeOut;
            m_DeviceConfigInfo.WorkType = WorkType;
            // Cleared in place rather than replaced, so anyone holding this list sees the new
            // addresses.
            m_DeviceConfigInfo.CascadeList.Clear();
            foreach (CascadeInfo cInfo in m_CascadeInfoList)
            {
                // -1 marks an unused row and is skipped, which compacts the list. For example,
                // rows [3, -1, 7] store [3, 7], and on the next load 7 appears in the second row.
                // The remaining values are 0 to 255, so the ushort cast keeps them intact.
                if (cInfo.Address > -1)
                {
                    m_DeviceConfigInfo.CascadeList.Add((ushort)cInfo.Address);
                }
            }
            m_DeviceConfigInfo.OfflineTimeOut = OfflineTimeOut;
            return true;
        }

        #endregion
    }

    /// <summary>
    /// One editable cascade row: the selected Address plus the full range of values it may take.
    /// </summary>
    class CascadeInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds -1 through 255, 257 values, and each row builds its own copy in the constructor.
        /// </summary>
        private List<int> m_AddressList = new List<int>();
        public List<int> AddressList
        {
            get { return m_AddressList; }
            set { m_AddressList = value; }
        }
        /// <summary>
        /// -1 means no address; ExitPage omits such rows.
        /// </summary>
        private int m_Address = -1;
        public int Address
        {
            get { return m_Address; }
            set
            {
                // Raises the change notification on every assignment, even when the value is
                // unchanged, so bindings always refresh.
                m_Address = value;
                OnPropertyChanged("Address");
            }
        }
        public CascadeInfo()
        {
            for (int i = -1; i < 256; i++)
            {
                m_AddressList.Add(i);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // No notification is sent when nothing has subscribed yet.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
