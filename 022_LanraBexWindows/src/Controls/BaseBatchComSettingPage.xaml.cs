using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// 批量设置的串口参数页（标准串口服务器）：所有设备的串口和Socket按本页的一组参数设置，
    /// 端口可选择按设备递增(见BaseBatchComSettingWindow.Finished)
    /// </summary>
    public partial class BaseBatchComSettingPage : UserControl, IWizardContent
    {
        #region 字段
        private int m_ModelId;
        private string m_WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.Title", typeof(BaseBatchComSettingPage));
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="modelId">设备型号</param>
        public BaseBatchComSettingPage(int modelId)
        {
            InitializeComponent();
            m_ModelId = modelId;
            Init();
        }

        #region 方法
        private void Init()
        {
            SocketWorkTypeList = new List<KeyValuePair<int, string>>() {
                    new KeyValuePair<int, string>(0, "TCP Client"),
                    new KeyValuePair<int, string>(1, "TCP Server"),
                    new KeyValuePair<int, string>(2, "UDP_Appointed"),
                    new KeyValuePair<int, string>(3, "UDP_Normal"),
                };
            // 批量设置的Socket参数不取自某个设备，由本页新建一组
            CurrentSocketInfo = new SocketParameters();
            BaudrateList = SerialPortCommonManager.Single.GetBaudrateList();
            DatabitList = SerialPortCommonManager.Single.GetDatabitList();
            ParityList = SerialPortCommonManager.Single.GetParityList();
            StopbitList = SerialPortCommonManager.Single.GetStopbitList();
            FlowCtrlList = SerialPortCommonManager.Single.GetFlowControlList();

            // 工作模式和流控是否显示由型号配置决定
            DeviceModelConfigInfo configInfo = DeviceModelManager.Singleton.GetModelConfig(m_ModelId);
            if (configInfo != null)
            {
                ComWorkModeVisibility = configInfo.WorkModeVisibility ? Visibility.Visible : Visibility.Collapsed;
                FlowCtrlVisibility = configInfo.FlowCtrlVisibility ? Visibility.Visible : Visibility.Collapsed;
                WorkModeList = configInfo.ComWorkModeList;
            }
        }
        #endregion

        #region 属性
        public List<KeyValuePair<int, string>> SocketWorkTypeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(SocketWorkTypeListProperty); }
            set { SetValue(SocketWorkTypeListProperty, value); }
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
        public List<KeyValuePair<int, string>> WorkModeList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(WorkModeListProperty); }
            set { SetValue(WorkModeListProperty, value); }
        }
        public List<KeyValuePair<int, string>> FlowCtrlList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(FlowCtrlListProperty); }
            set { SetValue(FlowCtrlListProperty, value); }
        }
        /// <summary>
        /// 批量设置写入所有设备所有串口的参数
        /// </summary>
        public ComParameters CurrentComInfo
        {
            get { return (ComParameters)GetValue(CurrentComInfoProperty); }
            set { SetValue(CurrentComInfoProperty, value); }
        }
        /// <summary>
        /// 批量设置写入所有设备所有Socket的参数
        /// </summary>
        public SocketParameters CurrentSocketInfo
        {
            get { return (SocketParameters)GetValue(CurrentSocketInfoProperty); }
            set { SetValue(CurrentSocketInfoProperty, value); }
        }
        /// <summary>
        /// 本地端口是否按Socket递增
        /// </summary>
        public bool IsLocalPortIncrease
        {
            get { return (bool)GetValue(IsLocalPortIncreaseProperty); }
            set { SetValue(IsLocalPortIncreaseProperty, value); }
        }
        /// <summary>
        /// 目标端口是否按Socket递增
        /// </summary>
        public bool IsPeerPortIncrease
        {
            get { return (bool)GetValue(IsPeerPortIncreaseProperty); }
            set { SetValue(IsPeerPortIncreaseProperty, value); }
        }
        public bool IsUseSocket
        {
            get { return (bool)GetValue(IsUseSocketProperty); }
            set { SetValue(IsUseSocketProperty, value); }
        }
        /// <summary>
        /// 工作方式为客户端(TCP Client、UDP指定目标)时目标地址和端口可用
        /// </summary>
        public bool IsUseClientWorkType
        {
            get { return (bool)GetValue(IsUseClientWorkTypeProperty); }
            set { SetValue(IsUseClientWorkTypeProperty, value); }
        }
        public Visibility ComWorkModeVisibility
        {
            get { return (Visibility)GetValue(ComWorkModeVisibilityProperty); }
            set { SetValue(ComWorkModeVisibilityProperty, value); }
        }
        public Visibility FlowCtrlVisibility
        {
            get { return (Visibility)GetValue(FlowCtrlVisibilityProperty); }
            set { SetValue(FlowCtrlVisibilityProperty, value); }
        }
        /// <summary>
        /// 串口编码是否可设置
        /// </summary>
        public Visibility ComCodeVisibility
        {
            get { return (Visibility)GetValue(ComCodeVisibilityProperty); }
            set { SetValue(ComCodeVisibilityProperty, value); }
        }

        public static readonly DependencyProperty SocketWorkTypeListProperty = DependencyProperty.Register("SocketWorkTypeList", typeof(List<KeyValuePair<int, string>>), typeof(BaseBatchComSettingPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty BaudrateListProperty = DependencyProperty.Register("BaudrateList", typeof(List<KeyValuePair<int, string>>), typeof(BaseBatchComSettingPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty DatabitListProperty = DependencyProperty.Register("DatabitList", typeof(List<KeyValuePair<int, string>>), typeof(BaseBatchComSettingPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty ParityListProperty = DependencyProperty.Register("ParityList", typeof(List<KeyValuePair<int, string>>), typeof(BaseBatchComSettingPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty StopbitListProperty = DependencyProperty.Register("StopbitList", typeof(List<KeyValuePair<int, string>>), typeof(BaseBatchComSettingPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty WorkModeListProperty = DependencyProperty.Register("WorkModeList", typeof(List<KeyValuePair<int, string>>), typeof(BaseBatchComSettingPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty FlowCtrlListProperty = DependencyProperty.Register("FlowCtrlList", typeof(List<KeyValuePair<int, string>>), typeof(BaseBatchComSettingPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CurrentComInfoProperty = DependencyProperty.Register("CurrentComInfo", typeof(ComParameters), typeof(BaseBatchComSettingPage), new UIPropertyMetadata(null));
        public static readonly DependencyProperty CurrentSocketInfoProperty = DependencyProperty.Register("CurrentSocketInfo", typeof(SocketParameters), typeof(BaseBatchComSettingPage), new UIPropertyMetadata(null, (obj, args) =>
            {
                BaseBatchComSettingPage page = obj as BaseBatchComSettingPage;
                SocketParameters socket = args.NewValue as SocketParameters;
                if (page != null && socket != null)
                {
                    page.UpdateClientWorkType(socket.WorkMode);
                }
            }));
        public static readonly DependencyProperty IsLocalPortIncreaseProperty = DependencyProperty.Register("IsLocalPortIncrease", typeof(bool), typeof(BaseBatchComSettingPage), new UIPropertyMetadata(true));
        public static readonly DependencyProperty IsPeerPortIncreaseProperty = DependencyProperty.Register("IsPeerPortIncrease", typeof(bool), typeof(BaseBatchComSettingPage), new UIPropertyMetadata(false));
        public static readonly DependencyProperty IsUseSocketProperty = DependencyProperty.Register("IsUseSocket", typeof(bool), typeof(BaseBatchComSettingPage), new UIPropertyMetadata(true));
        public static readonly DependencyProperty IsUseClientWorkTypeProperty = DependencyProperty.Register("IsUseClientWorkType", typeof(bool), typeof(BaseBatchComSettingPage), new UIPropertyMetadata(true));
        public static readonly DependencyProperty ComWorkModeVisibilityProperty = DependencyProperty.Register("ComWorkModeVisibility", typeof(Visibility), typeof(BaseBatchComSettingPage), new UIPropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty FlowCtrlVisibilityProperty = DependencyProperty.Register("FlowCtrlVisibility", typeof(Visibility), typeof(BaseBatchComSettingPage), new UIPropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty ComCodeVisibilityProperty = DependencyProperty.Register("ComCodeVisibility", typeof(Visibility), typeof(BaseBatchComSettingPage), new UIPropertyMetadata(Visibility.Collapsed));
        #endregion

        private void UpdateClientWorkType(int workMode)
        {
            IsUseClientWorkType = workMode == 0 || workMode == 2;
        }

        #region IWizardContent 成员

        public string WizardContentTitle
        {
            get { return m_WizardContentTitle; }
            set { m_WizardContentTitle = value; }
        }

        public bool EnterPage(object initiator)
        {
            return true;
        }

        public bool ExitPage(object dataAccepter)
        {
            if (this.CurrentComInfo != null)
            {
                if (txtIntervalTimeout.Value.Trim() == "")
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.InputIntervalTimeout", this));
                    return false;
                }
                if (this.CurrentComInfo.IntervalTimeout < 0 || this.CurrentComInfo.IntervalTimeout > 65535)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.IntervalTimeoutError", this));
                    return false;
                }
                if (txtMaxFrameLength.Value.Trim() == "")
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.InputMaxFrameLength", this));
                    return false;
                }
                if (this.CurrentComInfo.MaxFrameLength < 0 || this.CurrentComInfo.MaxFrameLength > 1024)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseBatchComSettingPage.MaxFrameLengthError", this));
                    return false;
                }
            }
            return true;
        }

        #endregion

        private void cmbSocketWorkType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbSocketWorkType.SelectedValue is int)
            {
                UpdateClientWorkType((int)cmbSocketWorkType.SelectedValue);
            }
        }

        private void btnLocalIP_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentSocketInfo != null)
            {
                IPAddress localIP = IPAddress.Parse("127.0.0.1");
                foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (!ip.IsIPv6LinkLocal && ip.ToString().Length < 16 && !ip.ToString().Contains(":"))
                    {
                        localIP = ip;
                        break;
                    }
                }
                CurrentSocketInfo.PeerName = localIP.ToString();
            }
        }
    }
}
