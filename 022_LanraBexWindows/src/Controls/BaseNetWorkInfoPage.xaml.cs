/*
 * Backs a wizard page that edits or displays a device's network settings: IP addressing, a
 * lower-device COM choice, register and keep-alive packets, server/client I/O parameters and MQTT
 * parameters. Every value is a dependency property for the XAML to bind, and several
 * property-changed callbacks toggle dependent state such as IP box enablement, HEX/ASCII input
 * modes, server-field editability and MQTT control enablement. The constructor fills the option
 * lists and decides from the device object which sections are visible. EnterPage then copies a
 * NetWorkParameters object into the properties, and ExitPage validates the visible sections before
 * copying values back. In status-view mode the IP boxes are disabled and ExitPage accepts without
 * validating or writing anything.
 */
namespace LanraBex.Windows.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Windows;
	using System.Windows.Controls;
	using WelneTro.Utility.MultiLanguage;
	using LanraBex.Entity;
	using LanraBex.Message;
	using LanraBex.Windows.Common;
    using System.Net;
    using System.Net.Sockets;

	/// <summary>
	/// NetWorkSettingPage.xaml 的交互逻辑
	/// </summary>
	public partial class BaseNetWorkInfoPage : UserControl, IWizardContent
	{
		/// <summary>
		/// 是否是状态查看界面
		/// </summary>
		private bool m_IsStatusView = false;

        /// <summary>
        /// Device passed to the constructor; the local-IP button compares host addresses against
        /// its IP and checks it for null first.
        /// </summary>
        private BaseDeviceObject m_CurrentDeviceObject;
	
		/// <summary>
		/// 向导界面操作标题
		/// </summary>
		private string m_WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("BaseNetWorkInfoPage.Title",typeof(BaseNetWorkInfoPage));
	
		#region 连接相关

		/// <summary>
		/// The changed callback keeps IPIsEnabled as the inverse of this flag, so true disables the
		/// IP input boxes and false enables them. ExitPage likewise checks address and mask only
		/// while this is false. The default false matches IPIsEnabled's default true without the
		/// callback having to run.
		/// </summary>
		public static readonly DependencyProperty UseStaticIPProperty = DependencyProperty.Register(
			"UseStaticIP", typeof(bool), typeof(BaseNetWorkInfoPage), new UIPropertyMetadata(false, 
            (obj, args) =>
			{
				// The callback receives the owning object; the null and type checks make it do
				// nothing for anything that is not this page.
				if (null != obj)
				{
					BaseNetWorkInfoPage Page = obj as BaseNetWorkInfoPage;
					if (null != Page)
					{
						Page.IPIsEnabled = !Page.UseStaticIP;
					}
				}
			}));

		/// <summary>
		/// 是否使用静态IP地址
		/// </summary>
		public bool UseStaticIP
		{
			get { return (bool)GetValue(UseStaticIPProperty); }
			set { SetValue(UseStaticIPProperty, value); }
		}

		/// <summary>
		/// The IP string fields default to an empty string; ExitPage does not parse them here but
		/// passes each one to the matching text box's Verify method.
		/// </summary>
		public static readonly DependencyProperty IPAddrProperty = DependencyProperty.Register(
			"IPAddr", typeof(string), typeof(BaseNetWorkInfoPage), new UIPropertyMetadata(""));

		/// <summary>
		/// IP地址
		/// </summary>
		public string IPAddr
		{
			get { return (string)GetValue(IPAddrProperty); }
			set { SetValue(IPAddrProperty, value); }
		}

        public static readonly DependencyProperty IPNetMaskProperty = DependencyProperty.Register(
            "IPNetMask", typeof(string), typeof(BaseNetWorkInfoPage), new UIPropertyMetadata(""));

        /// <summary>
		/// IP子网掩码
		/// </summary>
		public string IPNetMask
        {
            get { return (string)GetValue(IPNetMaskProperty); }
            set { SetValue(IPNetMaskProperty, value); }
        }

		public static readonly DependencyProperty IPGatewayProperty = DependencyProperty.Register(
			"IPGateway", typeof(string), typeof(BaseNetWorkInfoPage), new UIPropertyMetadata(""));

		/// <summary>
		/// IP网关
		/// </summary>
		public string IPGateway
		{
			get { return (string)GetValue(IPGatewayProperty); }
			set { SetValue(IPGatewayProperty, value); }
		}

		public static readonly DependencyProperty IPDnsServerProperty = DependencyProperty.Register(
			"IPDnsServer", typeof(string), typeof(BaseNetWorkInfoPage), new UIPropertyMetadata(""));

		/// <summary>
		/// Dns主机IP
		/// </summary>
		public string IPDnsServer
		{
			get { return (string)GetValue(IPDnsServerProperty); }
			set { SetValue(IPDnsServerProperty, value); }
		}

		/// <summary>
		/// Set only by the UseStaticIP callback in this code rather than by the page's own logic.
		/// </summary>
		public static readonly DependencyProperty IPIsEnabledProperty = DependencyProperty.Register(
			"IPIsEnabled", typeof(bool), typeof(BaseNetWorkInfoPage), new UIPropertyMetadata(true));

		/// <summary>
		/// IP的输入框是否能写入数据
		/// </summary>
		public bool IPIsEnabled
		{
			get { return (bool)GetValue(IPIsEnabledProperty); }
			set { SetValue(IPIsEnabledProperty, value); }
		}

        /// <summary>
        /// Zero-based COM choice. EnterPage uses it directly as an index into LowerDeviceComList,
        /// whose entries Init adds with keys 0 and 1 in that order, so index and key agree (value 1
        /// selects the second entry).
        /// </summary>
        public static readonly DependencyProperty LowerDeviceComProperty = DependencyProperty.Register(
            "LowerDeviceCom", typeof(int), typeof(BaseNetWorkInfoPage), new UIPropertyMetadata(0));

        public int LowerDeviceCom
        {
            get { return (int)GetValue(LowerDeviceComProperty); }
            set { SetValue(LowerDeviceComProperty, value); }
        }

        public static readonly DependencyProperty LowerDeviceSettingVisibilityProperty = DependencyProperty.Register(
            "LowerDeviceSettingVisibility", typeof(Visibility), typeof(BaseNetWorkInfoPage), new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// 透传下级设备参数可见性
        /// </summary>
        public Visibility LowerDeviceSettingVisibility
        {
            get { return (Visibility)GetValue(LowerDeviceSettingVisibilityProperty); }
            set { SetValue(LowerDeviceSettingVisibilityProperty, value); }
        }

        public static readonly DependencyProperty LowerDeviceComListProperty = DependencyProperty.Register(
            "LowerDeviceComList", typeof(List<KeyValuePair<int, string>>), typeof(BaseNetWorkInfoPage), new UIPropertyMetadata(null));

        /// <summary>
        /// 工作模式列表
        /// </summary>
        public List<KeyValuePair<int, string>> LowerDeviceComList
        {
            get { return (List<KeyValuePair<int, string>>)GetValue(LowerDeviceComListProperty); }
            set { SetValue(LowerDeviceComListProperty, value); }
        }

        /// <summary>
        /// Typed as object because it receives the chosen KeyValuePair from LowerDeviceComList.
        /// EnterPage sets it only when the stored COM index is inside the list; otherwise it keeps
        /// its prior value, null by default.
        /// </summary>
        public static readonly DependencyProperty LowerDeviceComSelectedItemProperty = DependencyProperty.Register(
		"LowerDeviceComSelectedItem", typeof(object), typeof(BaseNetWorkInfoPage), new UIPropertyMetadata(null));

        /// <summary>
        /// 选中的 LowerDeviceComList 项
        /// </summary>
        public object LowerDeviceComSelectedItem
        {
            get { return GetValue(LowerDeviceComSelectedItemProperty); }
            set { SetValue(LowerDeviceComSelectedItemProperty, value); }
        }

        public static readonly DependencyProperty IsShowDNSSettingProperty = DependencyProperty.Register(
            "IsShowDNSSetting", typeof(Visibility), typeof(BaseNetWorkInfoPage), new UIPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// 是否显示DNS设置
        /// </summary>
        public Visibility IsShowDNSSetting
        {
            get { return (Visibility)GetValue(IsShowDNSSettingProperty); }
            set { SetValue(IsShowDNSSettingProperty, value); }
        }

        /// <summary>
        /// Gates register validation in ExitPage; only the constructor changes it.
        /// </summary>
        public static readonly DependencyProperty RegisterParamVisibleProperty =
            DependencyProperty.Register("RegisterParamVisible", typeof(Visibility), typeof(BaseNetWorkInfoPage),
                                        new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// 注册包参数可见性
        /// </summary>
        public Visibility RegisterParamVisible
        {
            get { return (Visibility)GetValue(RegisterParamVisibleProperty); }
            set { SetValue(RegisterParamVisibleProperty, value); }
        }

        /// <summary>
        /// Besides showing the HEX/ASCII selector, this picks the register length limit in
        /// ExitPage: 40 bytes while Visible, 20 while Collapsed.
        /// </summary>
        public static readonly DependencyProperty RegisterPackTypeVisibleProperty =
            DependencyProperty.Register("RegisterPackTypeVisible", typeof(Visibility), typeof(BaseNetWorkInfoPage),
                                        new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// 注册包类型可见性
        /// </summary>
        public Visibility RegisterPackTypeVisible
        {
            get { return (Visibility)GetValue(RegisterPackTypeVisibleProperty); }
            set { SetValue(RegisterPackTypeVisibleProperty, value); }
        }

        /// <summary>
        /// The callback maps the packet type to the register text box's input mode: 0 sets IsHex
        /// and clears IsASCII, and any other value does the reverse, matching keys 0 = HEX and 1 =
        /// ASCII in RegisterPackTypeList. WPF runs it only when the value actually changes, so
        /// assigning 0 while the value is still the default 0 leaves the box's flags as they are.
        /// </summary>
        public static readonly DependencyProperty RegisterPackTypeProperty = DependencyProperty.Register(
            "RegisterPackType", typeof(int), typeof(BaseNetWorkInfoPage), new PropertyMetadata(0,
            (obj, args) =>
            {
                BaseNetWorkInfoPage Page = obj as BaseNetWorkInfoPage;
                if (null != Page)
                {
                    if (Page.RegisterPackType == 0)
                    {
                        Page.txtRegister.IsHex = true;
                        Page.txtRegister.IsASCII = false;
                    }
                    else
                    {
                        Page.txtRegister.IsHex = false;
                        Page.txtRegister.IsASCII = true;
                    }
                }
            }));

        /// <summary>
        /// 注册包类型
        /// </summary>
        public int RegisterPackType
        {
            get { return (int)GetValue(RegisterPackTypeProperty); }
            set { SetValue(RegisterPackTypeProperty, value); }
        }

        public static readonly DependencyProperty RegisterPackTypeListProperty = DependencyProperty.Register(
            "RegisterPackTypeList", typeof(ObservableCollection<KeyValuePair<int, string>>), typeof(BaseNetWorkInfoPage), new PropertyMetadata(null));

        /// <summary>
        /// 注册包类型列表
        /// </summary>
        public ObservableCollection<KeyValuePair<int, string>> RegisterPackTypeList
        {
            get { return (ObservableCollection<KeyValuePair<int, string>>)GetValue(RegisterPackTypeListProperty); }
            set { SetValue(RegisterPackTypeListProperty, value); }
        }

        /// <summary>
        /// Raw register packet text. ExitPage converts it with BaseDeviceObject.RegisterToBytes
        /// according to RegisterPackType and treats a null result as invalid input.
        /// </summary>
        public static readonly DependencyProperty RegisterDataProperty = DependencyProperty.Register(
            "RegisterData", typeof(string), typeof(BaseNetWorkInfoPage), new PropertyMetadata(""));

        /// <summary>
        /// 注册包
        /// </summary>
        public string RegisterData
        {
            get { return (string)GetValue(RegisterDataProperty); }
            set { SetValue(RegisterDataProperty, value); }
        }

        /// <summary>
        /// Gates keep-alive validation in ExitPage; only the constructor changes it.
        /// </summary>
        public static readonly DependencyProperty KeepliveParamVisibleProperty =
            DependencyProperty.Register("KeepliveParamVisible", typeof(Visibility), typeof(BaseNetWorkInfoPage),
                                        new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// 心跳包参数可见性
        /// </summary>
        public Visibility KeepliveParamVisible
        {
            get { return (Visibility)GetValue(KeepliveParamVisibleProperty); }
            set { SetValue(KeepliveParamVisibleProperty, value); }
        }

        /// <summary>
        /// Keep-alive switch. ExitPage requires a non-blank KeeplivePack only while this is true,
        /// and stores it back as 1 or 0 through Convert.ToUInt16.
        /// </summary>
        public static readonly DependencyProperty EnableKeepleveProperty = DependencyProperty.Register(
            "EnableKeepleve", typeof(bool), typeof(BaseNetWorkInfoPage), new PropertyMetadata(false));

        /// <summary>
        /// 是否发送心跳包
        /// </summary>
        public bool EnableKeepleve
        {
            get { return (bool)GetValue(EnableKeepleveProperty); }
            set { SetValue(EnableKeepleveProperty, value); }
        }

        /// <summary>
        /// Same mapping as RegisterPackType but for the keep-alive box: 0 puts txtKeeplivePack in
        /// HEX mode and other values put it in ASCII mode, again only on an actual value change.
        /// </summary>
        public static readonly DependencyProperty KeeplivePackTypeProperty = DependencyProperty.Register(
            "KeeplivePackType", typeof(int), typeof(BaseNetWorkInfoPage), new PropertyMetadata(0,
            (obj, args) =>
            {
                BaseNetWorkInfoPage Page = obj as BaseNetWorkInfoPage;
                if (null != Page)
                {
                    if (Page.KeeplivePackType == 0)
                    {
                        Page.txtKeeplivePack.IsHex = true;
                        Page.txtKeeplivePack.IsASCII = false;
                    }
                    else
                    {
                        Page.txtKeeplivePack.IsHex = false;
                        Page.txtKeeplivePack.IsASCII = true;
                    }
                }
            }));

        /// <summary>
        /// 心跳包类型
        /// </summary>
        public int KeeplivePackType
        {
            get { return (int)GetValue(KeeplivePackTypeProperty); }
            set { SetValue(KeeplivePackTypeProperty, value); }
        }

        public static readonly DependencyProperty KeeplivePackTypeListProperty = DependencyProperty.Register(
            "KeeplivePackTypeList", typeof(ObservableCollection<KeyValuePair<int, string>>), typeof(BaseNetWorkInfoPage), new PropertyMetadata(null));

        /// <summary>
        /// 心跳包类型列表
        /// </summary>
        public ObservableCollection<KeyValuePair<int, string>> KeeplivePackTypeList
        {
            get { return (ObservableCollection<KeyValuePair<int, string>>)GetValue(KeeplivePackTypeListProperty); }
            set { SetValue(KeeplivePackTypeListProperty, value); }
        }

        /// <summary>
        /// Keep-alive interval. When leaving the page, the text box's own text is parsed first and
        /// this bound value serves only as the fallback.
        /// </summary>
        public static readonly DependencyProperty KeepliveTimeProperty = DependencyProperty.Register(
            "KeepliveTime", typeof(int), typeof(BaseNetWorkInfoPage), new PropertyMetadata(0));

        /// <summary>
        /// 心跳包发送时间
        /// </summary>
        public int KeepliveTime
        {
            get { return (int)GetValue(KeepliveTimeProperty); }
            set { SetValue(KeepliveTimeProperty, value); }
        }

        public static readonly DependencyProperty KeeplivePackProperty = DependencyProperty.Register(
            "KeeplivePack", typeof(string), typeof(BaseNetWorkInfoPage), new PropertyMetadata(""));

        /// <summary>
        /// 心跳包
        /// </summary>
        public string KeeplivePack
        {
            get { return (string)GetValue(KeeplivePackProperty); }
            set { SetValue(KeeplivePackProperty, value); }
        }

        /// <summary>
        /// Register switch, written back through Convert.ToInt32 as 1 for true and 0 for false.
        /// </summary>
        public static readonly DependencyProperty EnableRegisterProperty = DependencyProperty.Register(
            "EnableRegister", typeof(bool), typeof(BaseNetWorkInfoPage), new PropertyMetadata(false));

        /// <summary>
        /// 是否发送注册包
        /// </summary>
        public bool EnableRegister
        {
            get { return (bool)GetValue(EnableRegisterProperty); }
            set { SetValue(EnableRegisterProperty, value); }
        }

        /// <summary>
        /// Only the constructor sets this, from the first network entry's CanSetRegisterSwitch. It
        /// does not affect validation, and EnableRegister is written back whether or not the switch
        /// is shown.
        /// </summary>
        public static readonly DependencyProperty RegisterSwitchVisibleProperty =
            DependencyProperty.Register("RegisterSwitchVisible", typeof(Visibility), typeof(BaseNetWorkInfoPage),
                                        new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// 注册开关可见性
        /// </summary>
        public Visibility RegisterSwitchVisible
        {
            get { return (Visibility)GetValue(RegisterSwitchVisibleProperty); }
            set { SetValue(RegisterSwitchVisibleProperty, value); }
        }

		/// <summary>
		/// Gates the server/client section. ExitPage validates ports and device ID, and writes
		/// AutoUpload, LocalPort, DeviceID, WorkMode, ServerIP and ServerPort back, only while this
		/// is Visible. The constructor sets it from the first NetWorkList entry's CanSetIOParam.
		/// </summary>
		public static readonly DependencyProperty IOParamVisibilityProperty = DependencyProperty.Register(
			"IOParamVisibility", typeof(Visibility), typeof(BaseNetWorkInfoPage), new PropertyMetadata(Visibility.Collapsed));

		/// <summary>
		/// 输入输出参数界面可见性
		/// </summary>
		public Visibility IOParamVisibility
		{
			get { return (Visibility)GetValue(IOParamVisibilityProperty); }
			set { SetValue(IOParamVisibilityProperty, value); }
		}

		#region 工作模式和基础通讯参数

		/// <summary>
		/// Work mode 0 clears CanSetServer and any other value sets it, so server IP and port
		/// become editable for mode 1, the client entry in WorkTypeList. The defaults, 0 here and
		/// false for CanSetServer, already agree before any change.
		/// </summary>
		public static readonly DependencyProperty WorkTypeProperty = DependencyProperty.Register(
			"WorkType", typeof(int), typeof(BaseNetWorkInfoPage), new PropertyMetadata(0,
			(obj, args) =>
			{
				BaseNetWorkInfoPage Page = obj as BaseNetWorkInfoPage;
				if (null != Page)
				{
					if (Page.WorkType == 0)
					{
						Page.CanSetServer = false;
					}
					else
					{
						Page.CanSetServer = true;
					}
				}
			}));

		/// <summary>
		/// 工作方式（0：Server，1：Client）
		/// </summary>
		public int WorkType
		{
			get { return (int)GetValue(WorkTypeProperty); }
			set { SetValue(WorkTypeProperty, value); }
		}


        /// <summary>
        /// Keyed 0 and 1 by Init; WorkType holds the key, and ExitPage writes it to WorkMode as
        /// uint.
        /// </summary>
        public static readonly DependencyProperty WorkTypeListProperty = DependencyProperty.Register(
            "WorkTypeList", typeof(List<KeyValuePair<int, string>>), typeof(BaseNetWorkInfoPage), new PropertyMetadata(null));

		/// <summary>
		/// 工作模式列表
		/// </summary>
        public List<KeyValuePair<int, string>> WorkTypeList
		{
            get { return (List<KeyValuePair<int, string>>)GetValue(WorkTypeListProperty); }
            set { SetValue(WorkTypeListProperty, value); }
		}
	

		/// <summary>
		/// ExitPage accepts only 1 to 65535 here, so 0 (the default) or 70000 blocks leaving while
		/// the I/O section is visible.
		/// </summary>
		public static readonly DependencyProperty ListenPortProperty = DependencyProperty.Register(
			"ListenPort", typeof(int), typeof(BaseNetWorkInfoPage), new PropertyMetadata(0));

		/// <summary>
		/// 端口
		/// </summary>
		public int ListenPort
		{
			get { return (int)GetValue(ListenPortProperty); }
			set { SetValue(ListenPortProperty, value); }
		}
	
		/// <summary>
		/// Also decides whether ExitPage range-checks ServerPort: with WorkType 0 this is false, so
		/// a server port of 0 passes validation.
		/// </summary>
		public static readonly DependencyProperty CanSetServerProperty = DependencyProperty.Register(
			"CanSetServer", typeof(bool), typeof(BaseNetWorkInfoPage), new PropertyMetadata(false));

		/// <summary>
		/// 服务器参数是否可设置
		/// </summary>
		public bool CanSetServer
		{
			get { return (bool)GetValue(CanSetServerProperty); }
			set { SetValue(CanSetServerProperty, value); }
		}

        public static readonly DependencyProperty ServerIPProperty = DependencyProperty.Register(
            "ServerIP", typeof(string), typeof(BaseNetWorkInfoPage), new PropertyMetadata(""));

		/// <summary>
		/// 服务器IP
		/// </summary>
		public string ServerIP
		{
			get { return (string)GetValue(ServerIPProperty); }
			set { SetValue(ServerIPProperty, value); }
		}

		public static readonly DependencyProperty ServerPortProperty = DependencyProperty.Register(
			"ServerPort", typeof(int), typeof(BaseNetWorkInfoPage), new PropertyMetadata(0));

		/// <summary>
		/// 服务器端口
		/// </summary>
		public int ServerPort
		{
			get { return (int)GetValue(ServerPortProperty); }
			set { SetValue(ServerPortProperty, value); }
		}

		/// <summary>
		/// Device ID. ExitPage rejects a blank txtDeviceID on its text before applying the 0 to 255
		/// range check to this int.
		/// </summary>
		public static readonly DependencyProperty IDProperty = DependencyProperty.Register(
            "ID", typeof(int), typeof(BaseNetWorkInfoPage), new PropertyMetadata(0));

		/// <summary>
		/// 设备ID
		/// </summary>
		public int ID
		{
			get { return (int)GetValue(IDProperty); }
			set { SetValue(IDProperty, value); }
		}

		/// <summary>
		/// 数据主动上传
		/// </summary>
		public static readonly DependencyProperty AutoUploadProperty = DependencyProperty.Register(
			"AutoUpload", typeof(bool), typeof(BaseNetWorkInfoPage), new PropertyMetadata(false));

		/// <summary>
		/// 数据主动上传
		/// </summary>
		public bool AutoUpload
		{
			get { return (bool)GetValue(AutoUploadProperty); }
			set { SetValue(AutoUploadProperty, value); }
		}

		#endregion

		#region MQTT相关

		/// <summary>
		/// Set to Visible by EnterPage only when the incoming parameters report CanSetMQTTParam,
		/// and nothing in this code collapses it again. ExitPage copies the MQTT fields back only
		/// while it is Visible.
		/// </summary>
		public static readonly DependencyProperty MQTTParamVisibleProperty = DependencyProperty.Register(
			"MQTTParamVisible", typeof(Visibility), typeof(BaseNetWorkInfoPage), new PropertyMetadata(Visibility.Collapsed));

		/// <summary>
		/// MQTT参数界面可见性
		/// </summary>
		public Visibility MQTTParamVisible
		{
			get { return (Visibility)GetValue(MQTTParamVisibleProperty); }
			set { SetValue(MQTTParamVisibleProperty, value); }
		}

		/// <summary>
		/// Selected key from SocketSwitchList, which Init fills with four entries keyed 0 to 3.
		/// </summary>
		public static readonly DependencyProperty SocketSwitchProperty = DependencyProperty.Register(
			"SocketSwitch", typeof(int), typeof(BaseNetWorkInfoPage), new PropertyMetadata(0));

		/// <summary>
		/// 套接口开关
		/// </summary>
		public int SocketSwitch
		{
			get { return (int)GetValue(SocketSwitchProperty); }
			set { SetValue(SocketSwitchProperty, value); }
		}

        public static readonly DependencyProperty SocketSwitchListProperty = DependencyProperty.Register(
            "SocketSwitchList", typeof(List<KeyValuePair<int, string>>), typeof(BaseNetWorkInfoPage), new PropertyMetadata(null));

		/// <summary>
		/// 套接口开关列表
		/// </summary>
        public List<KeyValuePair<int, string>> SocketSwitchList
		{
            get { return (List<KeyValuePair<int, string>>)GetValue(SocketSwitchListProperty); }
            set { SetValue(SocketSwitchListProperty, value); }
		}

		/// <summary>
		/// MQTT type 0 disables the URL box, the client ID box and the generate button, and any
		/// other value enables all three. The callback fires only on a change, so with the default
		/// 0 these controls keep their XAML state until a different type is assigned.
		/// </summary>
		public static readonly DependencyProperty MQTTTypeProperty = DependencyProperty.Register(
			"MQTTType", typeof(int), typeof(BaseNetWorkInfoPage), new PropertyMetadata(0,
			(obj, args) =>
			{
				BaseNetWorkInfoPage Page = obj as BaseNetWorkInfoPage;
				if (null != Page)
				{
					if (Page.MQTTType == 0)
					{
						Page.txtMQTTURL.IsEnabled = false;
						Page.txtMQTTClientID.IsEnabled = false;
                        Page.btnGenerateMQTTClientID.IsEnabled = false;
					}
					else
					{
						Page.txtMQTTURL.IsEnabled = true;
						Page.txtMQTTClientID.IsEnabled = true;
                        Page.btnGenerateMQTTClientID.IsEnabled = true;
					}
				}
			}));

		/// <summary>
		/// MQTT类型（0：厂商平台，1：通用物联网平台）
		/// </summary>
		public int MQTTType
		{
			get { return (int)GetValue(MQTTTypeProperty); }
			set { SetValue(MQTTTypeProperty, value); }
		}

        public static readonly DependencyProperty MQTTTypeListProperty = DependencyProperty.Register(
            "MQTTTypeList", typeof(List<KeyValuePair<int, string>>), typeof(BaseNetWorkInfoPage), new PropertyMetadata(null));

		/// <summary>
		/// 平台类型列表
		/// </summary>
        public List<KeyValuePair<int, string>> MQTTTypeList
		{
			get { return (List<KeyValuePair<int, string>>)GetValue(MQTTTypeListProperty); }
			set { SetValue(MQTTTypeListProperty, value); }
		}

		/// <summary>
		/// Unlike the other text properties, this defaults to null rather than an empty string.
		/// </summary>
		public static readonly DependencyProperty MQTTURLProperty = DependencyProperty.Register(
			"MQTTURL", typeof(string), typeof(BaseNetWorkInfoPage), new PropertyMetadata(null));

		/// <summary>
		/// MQTT服务器地址
		/// </summary>
		public string MQTTURL
		{
			get { return (string)GetValue(MQTTURLProperty); }
			set { SetValue(MQTTURLProperty, value); }
		}

		/// <summary>
		/// User name and password pass through EnterPage and ExitPage as plain strings with no
		/// validation.
		/// </summary>
		public static readonly DependencyProperty MQTTUserNameProperty = DependencyProperty.Register(
			"MQTTUserName", typeof(string), typeof(BaseNetWorkInfoPage), new PropertyMetadata(""));

		/// <summary>
		/// MQTT用户名
		/// </summary>
		public string MQTTUserName
		{
			get { return (string)GetValue(MQTTUserNameProperty); }
			set { SetValue(MQTTUserNameProperty, value); }
		}

		public static readonly DependencyProperty MQTTPasswordProperty = DependencyProperty.Register(
			"MQTTPassword", typeof(string), typeof(BaseNetWorkInfoPage), new PropertyMetadata(""));

		/// <summary>
		/// MQTT密码
		/// </summary>
		public string MQTTPassword
		{
			get { return (string)GetValue(MQTTPasswordProperty); }
			set { SetValue(MQTTPasswordProperty, value); }
		}

		/// <summary>
		/// Filled from the parameters, typed by the user, or replaced by a fresh GUID from the
		/// generate button.
		/// </summary>
		public static readonly DependencyProperty MQTTClientIDProperty = DependencyProperty.Register(
			"MQTTClientID", typeof(string), typeof(BaseNetWorkInfoPage), new PropertyMetadata(""));

		/// <summary>
		/// MQTT客户端ID
		/// </summary>
		public string MQTTClientID
		{
			get { return (string)GetValue(MQTTClientIDProperty); }
			set { SetValue(MQTTClientIDProperty, value); }
		}

		#endregion

		#endregion

        #region IWizardContent成员

        /// <summary>
        /// Title for the wizard host. It starts as the localized page title, and the constructor
        /// replaces it with the network-status title in status-view mode.
        /// </summary>
        public string WizardContentTitle
        {
            get
            {
                return m_WizardContentTitle;
            }

            set
            {
                m_WizardContentTitle = value;
            }
        }

        /// <summary>
        /// 进入本工作页面
        /// </summary>
        public bool EnterPage(object initiator)
        {
            // A null or non-NetWorkParameters initiator leaves every property at its current
            // value, and entry still succeeds because the method returns true on every path.
            if (null != initiator)
            {
                NetWorkParameters param = initiator as NetWorkParameters;
                if (null != param)
                {
                    // A stored 0 means static IP here, and ExitPage writes 0 back for true, so the
                    // mapping round-trips. Any other stored value reads as false and is written
                    // back as 1.
                    UseStaticIP = param.UseStaticIP == 0 ? true : false;
                    IPAddr = param.IPAddr;
                    IPNetMask = param.IPNetMask;
                    IPGateway = param.IPGateway;
                    IPDnsServer = param.IPDnsServer;

                    LowerDeviceCom = param.LowerDeviceCom;
                    // Guards the list lookup: Init gives LowerDeviceComList two entries, so a
                    // stored COM of 2 or more leaves the selection untouched.
                    if (LowerDeviceComList.Count > LowerDeviceCom)
                    {
                        LowerDeviceComSelectedItem = LowerDeviceComList[LowerDeviceCom];
                    }

                    EnableRegister = Convert.ToBoolean(param.RegisterSwitch);
                    RegisterPackType = param.RegisterType;
                    RegisterData = param.RegisterData;

                    EnableKeepleve = Convert.ToBoolean(param.KeepliveSwitch);
                    KeeplivePackType = param.KeepPackType;
                    // Numeric parameters are cast to the page's int properties here, and ExitPage
                    // casts KeepliveTime, DeviceID and WorkMode back to uint.
                    KeepliveTime = (int)param.KeepliveTime;
                    KeeplivePack = param.KeeplivePack;

                    ID = (int)param.DeviceID;
                    WorkType = (int)param.WorkMode;
                    AutoUpload = param.AutoUpload;
                    ListenPort = param.LocalPort;
                    ServerIP = param.ServerIP;
                    ServerPort = param.ServerPort;

                    // MQTT values are loaded only for devices that report support. Otherwise the
                    // MQTT properties keep their current values and the section stays hidden,
                    // unless an earlier call made it visible.
                    if (param.CanSetMQTTParam)
                    {
                        MQTTParamVisible = Visibility.Visible;

                        SocketSwitch = param.SocketSwitch;
                        MQTTType = param.MQTTType;
                        MQTTURL = param.MQTTURL;
                        MQTTUserName = param.MQTTUserName;
                        MQTTPassword = param.MQTTPassword;
                        MQTTClientID = param.MQTTClientID;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 退出本工作页面
        /// </summary>
        /// <param name="dataAccepter"></param>
        public bool ExitPage(object dataAccepter)
        {
            // Status view is read-only, so leaving it skips every check and never writes into
            // dataAccepter.
            if (m_IsStatusView)
            {
                return true;
            }

            // Address and mask are checked only while UseStaticIP is false, which is when
            // IPIsEnabled leaves those boxes editable; gateway and DNS are checked in every mode.
            // Each failure shows a localized message and returns false before anything is written,
            // because copying happens only after all checks pass.
            if (!UseStaticIP)
            {
                if (!txtIPAddr.Verify(IPAddr))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseNetWorkInfoPage.IPAddressError", this));
                    return false;
                }
                if (!txtIPNetMask.Verify(IPNetMask))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseNetWorkInfoPage.IPNetMaskError", this));
                    return false;
                }
            }

            if (!txtIPGateway.Verify(IPGateway))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseNetWorkInfoPage.IPGatewayError", this));
                return false;
            }
            if (!txtIPDnsServer.Verify(IPDnsServer))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BaseNetWorkInfoPage.DNSServerError", this));
                return false;
            }

            // Ports must be 1 to 65535, and the server port is checked only when CanSetServer is
            // true, that is, when WorkType is not 0.
            if (IOParamVisibility == Visibility.Visible)
            {
                if (ListenPort < 1 || ListenPort > 65535)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("监听端口输入不正确!", this));
                    return false;
                }
                if (CanSetServer)
                {
                    if (ServerPort < 1 || ServerPort > 65535)
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("服务器端口输入不正确!", this));
                        return false;
                    }
                }
                if (String.IsNullOrWhiteSpace(txtDeviceID.Text))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("请输入设备ID!", this));
                    return false;
                }
                if (ID < 0 || ID > 255)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("设备ID输入不正确!", this));
                    return false;
                }
            }

            if (RegisterParamVisible == Visibility.Visible)
            {
                // Converts the text according to its HEX/ASCII type; a null result means the text
                // could not be converted. The limit then depends on the selector's visibility, so
                // for example a 30-byte packet passes when RegisterPackTypeVisible is Visible
                // (limit 40) and fails when it is Collapsed (limit 20).
                byte[] regData = BaseDeviceObject.RegisterToBytes(RegisterPackType, RegisterData);
                if (null == regData)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.RegisterPackError"));
                    return false;
                }

                if (RegisterPackTypeVisible == Visibility.Visible)
                {
                    if (regData.Length > 40)
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.RegisterTooLong"));
                        return false;
                    }
                }
                else
                {
                    if (regData.Length > 20)
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.RegisterTooLong2"));
                        return false;
                    }
                }
            }

            if (KeepliveParamVisible == Visibility.Visible)
            {
                // A blank packet is rejected only while keep-alive is enabled, but the conversion
                // and the 40-byte limit run even when it is disabled, so leftover invalid text
                // still blocks leaving the page.
                if (EnableKeepleve && String.IsNullOrWhiteSpace(KeeplivePack))
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.PleaseInputKeeplive"));
                    return false;
                }
                byte[] keepliveData = BaseDeviceObject.KeepliveToBytes(KeeplivePackType, KeeplivePack);
                if (null == keepliveData)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.KeeplivePackError"));
                    return false;
                }
                if (keepliveData.Length > 40)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.KeepliveTooLong"));
                    return false;
                }
            }

            // All checks passed. Values are copied only into a NetWorkParameters accepter; a null
            // or other-typed accepter still yields true with nothing stored.
            if (null != dataAccepter)
            {
                NetWorkParameters param = dataAccepter as NetWorkParameters;
                if (null != param)
                {
                    // IP, COM, register and keep-alive values are written regardless of their
                    // sections' visibility; only the I/O and MQTT groups below are conditional.
                    param.UseStaticIP = UseStaticIP ? 0 : 1;
                    param.IPAddr = IPAddr;
                    param.IPNetMask = IPNetMask;
                    param.IPGateway = IPGateway;
                    param.IPDnsServer = IPDnsServer;

                    param.LowerDeviceCom = LowerDeviceCom;

                    param.RegisterSwitch = Convert.ToInt32(EnableRegister);
                    param.RegisterType = RegisterPackType;
                    param.RegisterData = RegisterData;

                    param.KeepliveSwitch = Convert.ToUInt16(EnableKeepleve);
                    // The interval comes from the text box when its text parses as an int, so "30"
                    // gives 30. When it does not, as with "abc", the bound KeepliveTime is used
                    // instead, and the result is then cast to uint.
                    int interval = KeepliveTime;
                    if (!int.TryParse(txtKeepliveTime.Text, out interval))
                    {
                        interval = KeepliveTime;
                    }
                    param.KeepliveTime = (uint)interval;
                    param.KeepPackType = (ushort)KeeplivePackType;
                    param.KeeplivePack = KeeplivePack;

                    if (IOParamVisibility == Visibility.Visible)
                    {
                        param.AutoUpload = AutoUpload;
                        param.LocalPort = ListenPort;
                        param.DeviceID = (uint)ID;
                        param.WorkMode = (uint)WorkType;
                        param.ServerIP = ServerIP;
                        param.ServerPort = ServerPort;
                    }

                    if (MQTTParamVisible == Visibility.Visible)
                    {
                        param.SocketSwitch = SocketSwitch;
                        param.MQTTType = MQTTType;
                        param.MQTTURL = MQTTURL;
                        param.MQTTUserName = MQTTUserName;
                        param.MQTTPassword = MQTTPassword;
                        param.MQTTClientID = MQTTClientID;
                    }
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Init runs right after InitializeComponent, so the option lists exist before EnterPage
        /// indexes LowerDeviceComList. In status view the static-IP checkbox is hidden and the four
        /// IP boxes are disabled; otherwise section visibility is worked out from the device's
        /// model, setting type and capability lists.
        /// </summary>
        public BaseNetWorkInfoPage(BaseDeviceObject obj, bool isStatusView = false)
        {
            InitializeComponent();

            Init();

            m_CurrentDeviceObject = obj;
            m_IsStatusView = isStatusView;
            if (isStatusView)
            {
                cbStaticIP.Visibility = Visibility.Collapsed;
                txtIPAddr.IsEnabled = false;
                txtIPNetMask.IsEnabled = false;
                txtIPGateway.IsEnabled = false;
                txtIPDnsServer.IsEnabled = false;
                m_WizardContentTitle = MultiLanguageHelper.GetMultiLanguage("BaseNetWorkInfoPage.NetStatus", this);
            }
            else
            {
                bool canShowIORegister = true;
                // Sections are chosen by setting type only when the model has no config, or when
                // VersionCompare between the model's CustomSettingVersion and the device version
                // returns true.
                DeviceModelConfigInfo info = DeviceModelManager.Singleton.GetModelConfig((int)obj.ModelId);
                if (null != info)
                {
                    if (!DeviceSettingManager.Singleton.VersionCompare(info.CustomSettingVersion, obj.Version))//收发设置新版本，新版本兼容旧版本
                    {
                        canShowIORegister = false;
                    }
                }

                if (canShowIORegister)
                {
                    // Mapping by setting type: K161 and K161_RX show register and keep-alive, and
                    // K161_RX also shows the packet-type selector. U161, D161, RX530 and
                    // MX531_OWND show only keep-alive, while Q161_RX shows only register, without
                    // the type selector. Other types leave these sections at their default
                    // Collapsed.
                    if (obj.SettingType == (int)CommonCommandType.SETTING_K161
                        || obj.SettingType == (int)SetTingCommandType.SETTING_K161_RX)
                    {
                        RegisterParamVisible = Visibility.Visible;
                        KeepliveParamVisible = Visibility.Visible;
                        if (obj.SettingType == (int)SetTingCommandType.SETTING_K161_RX)
                        {
                            RegisterPackTypeVisible = Visibility.Visible;
                        }
                    }
                    else if ((obj.SettingType == (int)CommonCommandType.SETTING_U161
                            || obj.SettingType == (int)CommonCommandType.SETTING_D161
                            || obj.SettingType == (int)CommonCommandType.SETTING_RX530
                            || obj.SettingType == (int)CommonCommandType.SETTING_MX531_OWND))
                    {
                        RegisterParamVisible = Visibility.Collapsed;
                        RegisterPackTypeVisible = Visibility.Collapsed;
                        KeepliveParamVisible = Visibility.Visible;
                    }
                    else if (obj.SettingType == (int)CommonCommandType.SETTING_Q161_RX)
                    {
                        RegisterParamVisible = Visibility.Visible;
                        RegisterPackTypeVisible = Visibility.Collapsed;
                        KeepliveParamVisible = Visibility.Collapsed;
                    }
                }
                // Capabilities of the first NetWorkList entry are applied after the type mapping
                // and can only make sections Visible. They therefore override a Collapsed result
                // from above, including when the version check skipped the mapping.
                if (null != obj.NetWorkList && obj.NetWorkList.Length > 0)
                {
                    if (obj.NetWorkList[0].CanSetRegisterSwitch)
                    {
                        RegisterSwitchVisible = Visibility.Visible;
                    }
                    if (obj.NetWorkList[0].CanSetRegisterType)
                    {
                        RegisterPackTypeVisible = Visibility.Visible;
                        RegisterParamVisible = Visibility.Visible;
                    }
                    if (obj.NetWorkList[0].CanSetKeeplive)
                    {
                        KeepliveParamVisible = Visibility.Visible;
                    }
                    if (obj.NetWorkList[0].CanSetIOParam)
                    {
                        IOParamVisibility = Visibility.Visible;
                    }
                }

                // Runs last, so when the first COM entry reports CanSetRegister, the register data
                // and type selector are collapsed even if earlier steps showed them. The register
                // switch and keep-alive sections are not affected.
                if (null != obj.ComList && obj.ComList.Length > 0&&obj.ComList[0].CanSetRegister)
                {
                    RegisterPackTypeVisible = Visibility.Collapsed;
                    RegisterParamVisible = Visibility.Collapsed;

                }

            }
        }

        #region 初始化

        /// <summary>
        /// Builds every selector list, and the keys are what the bound properties hold. The COM
        /// keys 0 and 1 double as list indexes in EnterPage, the HEX = 0 and ASCII = 1 keys match
        /// the pack-type callbacks, and work type 0 (server) is the value that clears CanSetServer.
        /// </summary>
        private void Init()
        {
            LowerDeviceComList = new List<KeyValuePair<int, string>>();
            LowerDeviceComList.Add(new KeyValuePair<int, string>(0,MultiLanguageHelper.GetMultiLanguage("Common.Com")+"1"));
            LowerDeviceComList.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.Com") + "2")); 

            KeeplivePackTypeList = new ObservableCollection<KeyValuePair<int, string>>();
            KeeplivePackTypeList.Add(new KeyValuePair<int, string>(0, "HEX"));
            KeeplivePackTypeList.Add(new KeyValuePair<int, string>(1, "ASCII"));

            RegisterPackTypeList = new ObservableCollection<KeyValuePair<int, string>>();
            RegisterPackTypeList.Add(new KeyValuePair<int, string>(0, "HEX"));
            RegisterPackTypeList.Add(new KeyValuePair<int, string>(1, "ASCII"));

            List<KeyValuePair<int, string>> workTypeList = new List<KeyValuePair<int, string>>();
            workTypeList.Add(new KeyValuePair<int, string>(0,
                                                           MultiLanguageHelper.GetMultiLanguage(
                                                               "Common.ServerMode")));
            workTypeList.Add(new KeyValuePair<int, string>(1,
                                                           MultiLanguageHelper.GetMultiLanguage(
                                                               "Common.ClientMode")));
            WorkTypeList = workTypeList;

            // SocketSwitch stores the key (0 to 3), not the label, and ExitPage copies that key
            // into the parameters.
            List<KeyValuePair<int, string>> socketSwitchList = new List<KeyValuePair<int, string>>();
            socketSwitchList.Add(new KeyValuePair<int, string>(0, "关闭网页和TCP调试日志套接口"));
            socketSwitchList.Add(new KeyValuePair<int, string>(1, "仅启动网页套接口"));
            socketSwitchList.Add(new KeyValuePair<int, string>(2, "仅启动TCP调试日志套接口"));
            socketSwitchList.Add(new KeyValuePair<int, string>(3, "启动网页套接口和TCP调试日志套接口"));
            SocketSwitchList = socketSwitchList;

            // MQTT type 0 is the entry for which the MQTTType callback disables the URL and client
            // ID inputs; 1 enables them.
            List<KeyValuePair<int, string>> mqttTypeList = new List<KeyValuePair<int, string>>();
            mqttTypeList.Add(new KeyValuePair<int, string>(0, "星河平台"));
            mqttTypeList.Add(new KeyValuePair<int, string>(1, "通用物联网"));
            MQTTTypeList = mqttTypeList;
        }

        #endregion

        /// <summary>
        /// Fills ServerIP with a local IPv4 address of this host, preferring one whose first two
        /// octets match the device's IP.
        /// </summary>
        private void btnLocalIP_Click(object sender, RoutedEventArgs e)
        {
            string ipAddr = "";

            try
            {
                // Resolves this machine's own addresses through its host name. Any exception from
                // the lookup or from the splitting below is swallowed, which leaves ServerIP
                // unchanged.
                IPAddress[] localIps = Dns.GetHostAddresses(Dns.GetHostName());
                if (null != localIps && localIps.Length > 0)
                {
                    foreach (var ip in localIps)
                    {
                        if (ip.AddressFamily == AddressFamily.InterNetwork) // only ipv4 address)
                        {
                            // The first IPv4 address is kept as a fallback. A later address
                            // replaces it only on a first-two-octet match with the device IP, and
                            // the first such match ends the loop.
                            if (String.IsNullOrWhiteSpace(ipAddr))
                            {
                                ipAddr = ip.ToString();//默认使用第一个
                            }
                            else if (null != m_CurrentDeviceObject)
                            {
                                string[] devs = m_CurrentDeviceObject.IP.Split('.');
                                string[] locs = ip.ToString().Split('.');
                                if (devs.Length >= 2 && devs.Length == locs.Length && devs[0] == locs[0] && devs[1] == locs[1])
                                {
                                    ipAddr = ip.ToString();
                                    break;
                                }
                            }

                        }
                    }
                }
            }
            catch
            {
            }

            // An empty result, caused by no IPv4 address or a failed lookup, keeps the current
            // ServerIP.
            if (!String.IsNullOrWhiteSpace(ipAddr))
            {
                ServerIP = ipAddr;
            }
        }

        private void btnGenerateMQTTClientID_Click(object sender, RoutedEventArgs e)
        {
            // Guid.ToString() gives the 36-character hyphenated form of 32 hex digits in groups of
            // 8-4-4-4-12. It replaces any existing client ID without asking.
            MQTTClientID = Guid.NewGuid().ToString();
        }
	}
}
