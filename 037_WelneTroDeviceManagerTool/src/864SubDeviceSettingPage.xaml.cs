/*
 * Edits a sub-device's network and serial-port settings as one wizard step, reading them from an
 * _864SubDeviceInfo and writing them back into it. A static constructor reads two XML files under
 * Config, once per application domain, into static lookups keyed by model ID: one lists models
 * whose socket section is hidden, the other lists the serial interface types a model offers. The
 * instance constructor applies those lookups to the page and fills the option lists. EnterPage
 * copies the device values into bindable properties only on its first call, and ExitPage validates
 * them and writes them back. ExitPage returns true without touching anything until EnterPage has
 * loaded data.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Windows;
using LanraBex.Windows.Controls;
using System.Xml.Linq;

using Tool.Framework;
 using WelneTro.Utility.MultiLanguage;
namespace WelneTro.DeviceManagerTool
{
	/// <summary>
	/// 864子设备网络及串口参数的设置页面
	/// </summary>
	public partial class _864SubDeviceSettingPage : BaseComSettingPage, IWizardContent
	{
		#region 依赖属性
		/// <summary>
		/// 服务器名称_Temp2依赖属性
		/// </summary>
		public static readonly DependencyProperty ServerName2Property = DependencyProperty.Register("ServerName2", typeof(string), typeof(_864SubDeviceSettingPage), new PropertyMetadata(""));
		/// <summary>
		/// 服务器端口_Temp2依赖属性
		/// </summary>
		public static readonly DependencyProperty ServerPort2Property = DependencyProperty.Register("ServerPort2", typeof(int), typeof(_864SubDeviceSettingPage), new PropertyMetadata(0));
		/// <summary>
		/// 服务器名称_Temp3依赖属性
		/// </summary>
		public static readonly DependencyProperty ServerName3Property = DependencyProperty.Register("ServerName3", typeof(string), typeof(_864SubDeviceSettingPage), new PropertyMetadata(""));
		/// <summary>
		/// 服务器端口_Temp3依赖属性
		/// </summary>
		public static readonly DependencyProperty ServerPort3Property = DependencyProperty.Register("ServerPort3", typeof(int), typeof(_864SubDeviceSettingPage), new PropertyMetadata(0));
		/// <summary>
		/// 服务器名称_Temp4依赖属性
		/// </summary>
		public static readonly DependencyProperty ServerName4Property = DependencyProperty.Register("ServerName4", typeof(string), typeof(_864SubDeviceSettingPage), new PropertyMetadata(""));
		/// <summary>
		/// 服务器端口_Temp4依赖属性
		/// </summary>
		public static readonly DependencyProperty ServerPort4Property = DependencyProperty.Register("ServerPort4", typeof(int), typeof(_864SubDeviceSettingPage), new PropertyMetadata(0));
		/// <summary>
		/// 服务器名称_Temp5依赖属性
		/// </summary>
		public static readonly DependencyProperty ServerName5Property = DependencyProperty.Register("ServerName5", typeof(string), typeof(_864SubDeviceSettingPage), new PropertyMetadata(""));
		/// <summary>
		/// 服务器端口_Temp5依赖属性
		/// </summary>
		public static readonly DependencyProperty ServerPort5Property = DependencyProperty.Register("ServerPort5", typeof(int), typeof(_864SubDeviceSettingPage), new PropertyMetadata(0));
		/// <summary>
		/// 服务器名称_Temp6依赖属性
		/// </summary>
		public static readonly DependencyProperty ServerName6Property = DependencyProperty.Register("ServerName6", typeof(string), typeof(_864SubDeviceSettingPage), new PropertyMetadata(""));
		/// <summary>
		/// 服务器端口_Temp6依赖属性
		/// </summary>
		public static readonly DependencyProperty ServerPort6Property = DependencyProperty.Register("ServerPort6", typeof(int), typeof(_864SubDeviceSettingPage), new PropertyMetadata(0));
		#endregion

		#region 属性
		/// <summary>
		/// 服务器名称_Temp2
		/// </summary>
		public string ServerName2
		{
			// Server slots 2 to 6 are dependency properties so the XAML can bind to them, with
			// names defaulting to "" and ports to 0. A port left at 0 fails ExitPage's 1..65535
			// check, so in server modes it is replaced by the stored port, and in client modes it
			// blocks leaving the page.
			get { return (string)GetValue(ServerName2Property); }
			set { SetValue(ServerName2Property, value); }
		}
		/// <summary>
		/// 服务器端口_Temp2
		/// </summary>
		public int ServerPort2
		{
			get { return (int)GetValue(ServerPort2Property); }
			set { SetValue(ServerPort2Property, value); }
		}
		/// <summary>
		/// 服务器名称_Temp3
		/// </summary>
		public string ServerName3
		{
			get { return (string)GetValue(ServerName3Property); }
			set { SetValue(ServerName3Property, value); }
		}
		/// <summary>
		/// 服务器端口_Temp3
		/// </summary>
		public int ServerPort3
		{
			get { return (int)GetValue(ServerPort3Property); }
			set { SetValue(ServerPort3Property, value); }
		}
		/// <summary>
		/// 服务器名称_Temp4
		/// </summary>
		public string ServerName4
		{
			get { return (string)GetValue(ServerName4Property); }
			set { SetValue(ServerName4Property, value); }
		}
		/// <summary>
		/// 服务器端口_Temp4
		/// </summary>
		public int ServerPort4
		{
			get { return (int)GetValue(ServerPort4Property); }
			set { SetValue(ServerPort4Property, value); }
		}
		/// <summary>
		/// 服务器名称_Temp5
		/// </summary>
		public string ServerName5
		{
			get { return (string)GetValue(ServerName5Property); }
			set { SetValue(ServerName5Property, value); }
		}
		/// <summary>
		/// 服务器端口_Temp5
		/// </summary>
		public int ServerPort5
		{
			get { return (int)GetValue(ServerPort5Property); }
			set { SetValue(ServerPort5Property, value); }
		}
		/// <summary>
		/// 服务器名称_Temp6
		/// </summary>
		public string ServerName6
		{
			get { return (string)GetValue(ServerName6Property); }
			set { SetValue(ServerName6Property, value); }
		}
		/// <summary>
		/// 服务器端口_Temp6
		/// </summary>
		public int ServerPort6
		{
			get { return (int)GetValue(ServerPort6Property); }
			set { SetValue(ServerPort6Property, value); }
		}
		#endregion

		#region 字段
		/// <summary>
		/// Source of every value shown in EnterPage and target of every write in ExitPage.
		/// </summary>
		private _864SubDeviceInfo m_DeviceInfo;



		/// <summary>
		/// Set on the first EnterPage, so returning to the page keeps the user's edits instead of
		/// reloading them. ExitPage uses it to skip validation when nothing was ever loaded.
		/// </summary>
		private bool m_IsLoadedData = false;
		/// <summary>
		/// Provides ModelId for both config lookups and KeepliveEnabled for EnterPage, and receives
		/// LanraBexEnabled in ExitPage.
		/// </summary>
		private NetDevice m_NetDevice;

		/// <summary>
		/// Static, so it is filled once by the static constructor and shared by every page
		/// instance. A model ID found here collapses the socket section.
		/// </summary>
		private static List<int> m_NotSetSocketDeviceList = new List<int>();//不设置网络通信的设备列表
		/// <summary>
		/// Maps a model ID to its allowed interfaces as (key, label) pairs, using key 1 for "232",
		/// 2 for "485" and 3 for "422", in file order. Only IDs with at least one recognised type
		/// are stored.
		/// </summary>
		private static Dictionary<int, List<KeyValuePair<int, string>>> m_DeviceComWorkType = new Dictionary<int, List<KeyValuePair<int, string>>>();//串口通信方式
		#endregion

		#region 静态构造函数
		/// <summary>
		/// Runs once before the type is first used. When a file is missing, its lookup stays empty
		/// and every model gets the default behaviour. A Device entry that fails to parse is
		/// dropped by its empty catch, and the remaining entries are still read.
		/// </summary>
		static _864SubDeviceSettingPage()
		{

			#region 不设置网络的设备列表
			// The path is resolved against the application base directory, not the current working
			// directory.
			string notSetSocketDeviceFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "NotSetSocketDevice.xml");
			if (File.Exists(notSetSocketDeviceFile))
			{
				XElement root = XElement.Load(notSetSocketDeviceFile);
				foreach (var item in root.Elements("Device"))
				{
					try
					{
						// Lowercasing lets "0X1A" take the hex branch too, and Convert.ToInt32
						// with base 16 accepts the 0x prefix, so "0x1A" and "26" both add 26.
						// Duplicate IDs are kept, which does not matter because the list is only
						// queried with Contains.
						string value = item.Value.Trim().ToLower();
						if (!string.IsNullOrWhiteSpace(value))
						{
							if (value.Contains("0x"))//十六进制数
							{
								int hexValue = Convert.ToInt32(value, 16);
								m_NotSetSocketDeviceList.Add(hexValue);
							}
							else//十进制数
							{
								int decValue = Convert.ToInt32(value);
								m_NotSetSocketDeviceList.Add(decValue);
							}
						}
					}
					catch { }
				}
			}
			#endregion

			#region 串口工作模式
			string deviceComWorkTypeFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "DeviceComWorkType.xml");
			if (File.Exists(deviceComWorkTypeFile))
			{
				XElement root = XElement.Load(deviceComWorkTypeFile);
				foreach (var item in root.Elements("Device"))
				{
					try
					{
						// Elements without an id attribute, or with a blank one, are skipped
						// before any child is read.
						XAttribute attr = item.Attribute("id");
						if (attr == null)
						{
							continue;
						}
						string value = attr.Value.Trim().ToLower();
						if (string.IsNullOrWhiteSpace(value))
						{
							continue;
						}
						int id;
						if (value.Contains("0x"))//十六进制数
						{
							id = Convert.ToInt32(value, 16);
						}
						else//十进制数
						{
							id = Convert.ToInt32(value);
						}
						List<KeyValuePair<int, string>> comTypeList = new List<KeyValuePair<int, string>>();
						// Every child element is treated as an interface type regardless of its
						// element name, and only its trimmed text counts. For example, children
						// "485", "232", "485", "RS" produce [(2,"485"), (1,"232")]: unknown text
						// keeps key 0 and is skipped, and the repeated 485 is dropped.
						foreach (var comitem in item.Elements())
						{
							if (comitem == null)
							{
								continue;
							}
							string comTypeValue = comitem.Value.Trim();
							int comTypeKey = 0;
							switch (comTypeValue)
							{
								case "232":
									comTypeKey = 1;
									break;
								case "485":
									comTypeKey = 2;
									break;
								case "422":
									comTypeKey = 3;
									break;
							}
							if (comTypeKey == 0)
							{
								continue;
							}
							bool isKeyContains = false;
							// Linear duplicate check on the key; the lists hold at most three
							// entries.
							foreach (var k in comTypeList)
							{
								if (k.Key == comTypeKey)
								{
									isKeyContains = true;
									break;
								}
							}
							if (isKeyContains)
							{
								continue;
							}
							comTypeList.Add(new KeyValuePair<int, string>(comTypeKey, comTypeValue));
						}
						// The first Device element for an ID wins, and later ones with the same ID
						// are ignored. An element whose children yielded no known type is not
						// stored, so that model falls back to Init's default list of three types.
						if (comTypeList.Count > 0 && !m_DeviceComWorkType.ContainsKey(id))
						{
							m_DeviceComWorkType.Add(id, comTypeList);
						}
					}
					catch { }
				}
			}
			#endregion
		}
		#endregion


		#region 构造函数
		/// <summary>
		/// The order matters: ComTypeList must be assigned from the config lookup before Init runs,
		/// because Init only fills the default list while ComTypeList is still null.
		/// </summary>
		public _864SubDeviceSettingPage(NetDevice netDevice,_864SubDeviceInfo deviceInfo)
		{
			this.m_NetDevice = netDevice;
			this.m_DeviceInfo = deviceInfo;

			InitializeComponent();

			//如果ID属于不设置网络参数的设备
			if (m_NotSetSocketDeviceList.Contains(netDevice.ModelId))
			{
				// With the socket section collapsed, ExitPage skips every port check, and
				// localPort and ServerPort are saved as 0. Slots 2 to 6 are saved exactly as they
				// are bound.
				this.SocketSettingVisibility = Visibility.Collapsed;
			}
			//如果ID属于特殊的串口工作模式的设备
			if (m_DeviceComWorkType.ContainsKey(netDevice.ModelId))
			{
				// The list object from the static dictionary is assigned itself, so every page for
				// the same model holds the same instance.
				this.ComTypeList = m_DeviceComWorkType[netDevice.ModelId];
			}

			//串口通信工作模式
			List<KeyValuePair<int, string>> comWorkTypeList = new List<KeyValuePair<int, string>>();
			// Only two serial work modes are offered, keys 0 and 1, with localized labels. The
			// selected key is saved as ushort in ExitPage.
			comWorkTypeList.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType1")));
			comWorkTypeList.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")));
			this.ComWorkTypeList = comWorkTypeList;
			this.ComWorkTypeVisibility = Visibility.Visible;
			Init();


			// The click handler is attached on the first layout pass rather than directly here.
			// Removing a newly created delegate works because delegates compare equal by target
			// and method, so the hook runs once.
			this.LayoutUpdated += new EventHandler(DeviceComInfoSettingPage_LayoutUpdated);
		}

		private void DeviceComInfoSettingPage_LayoutUpdated(object sender, EventArgs e)
		{
			btnLocalIP.Click += new RoutedEventHandler(btnLocalIP_Click);
			this.LayoutUpdated -= new EventHandler(DeviceComInfoSettingPage_LayoutUpdated);
		}
		#endregion
		#region 获取本地主机的IP地址
		/// <summary>
		/// The button's Tag chooses which server name to fill: 2 to 6 select a slot, and a missing
		/// or non-numeric Tag leaves tabIndex at 0, which fills the main ServerName. For example,
		/// Tag "4" writes the host's first IPv4 address into ServerName4. DNS failures are
		/// swallowed and leave every field unchanged.
		/// </summary>
		private void btnLocalIP_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Button btn = sender as Button;
				if (btn == null)
				{
					return;
				}
				int tabIndex = 0;
				if (btn.Tag != null)
				{
					int.TryParse(btn.Tag.ToString(), out tabIndex);
				}
				IPAddress[] ipArray = Dns.GetHostAddresses(Dns.GetHostName());
				if (ipArray != null && ipArray.Length > 0)
				{
					foreach (IPAddress ip in ipArray)
					{
						// IPv6 addresses are skipped. If the host has no IPv4 address, nothing is
						// written.
						if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
						{
							if (tabIndex == 2)
							{
								this.ServerName2 = ip.ToString();
							}
							else if (tabIndex == 3)
							{
								this.ServerName3 = ip.ToString();
							}
							else if (tabIndex == 4)
							{
								this.ServerName4 = ip.ToString();
							}
							else if (tabIndex == 5)
							{
								this.ServerName5 = ip.ToString();
							}
							else if (tabIndex == 6)
							{
								this.ServerName6 = ip.ToString();
							}
							else
							{
								this.ServerName = ip.ToString();
							}
							// Stops at the first IPv4 address in the order DNS returned them.
							break;
						}
					}
				}
			}
			catch { }
		}
		#endregion

		#region 初始化
		/// <summary>
		/// Fills the choice lists the page binds to. The socket work-type keys 0 to 3 are what
		/// EnterPage and ExitPage compare against: 0 and 2 count as client modes, 1 and 3 as server
		/// modes, and keys below 2 as TCP. The two UDP labels are fixed strings and are not
		/// localized.
		/// </summary>
		private void Init()
		{
			List<KeyValuePair<int, string>> socketWorkTypeList = new List<KeyValuePair<int, string>>();
			socketWorkTypeList.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Net.TcpClient")));//TCP客户端
			socketWorkTypeList.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Net.TcpServer")));//TCP服务端
			socketWorkTypeList.Add(new KeyValuePair<int, string>(2, "UDP Appointed"));//UDP客户端
			socketWorkTypeList.Add(new KeyValuePair<int, string>(3, "UDP Normal"));//UDP服务端
			this.SocketWorkTypeList = socketWorkTypeList;


			// Only fills the default interface list when the constructor found no config entry for
			// this model.
			if (this.ComTypeList == null)
			{
				List<KeyValuePair<int, string>> comTypeList = new List<KeyValuePair<int, string>>();
				comTypeList.Add(new KeyValuePair<int, string>(1, "232"));
				comTypeList.Add(new KeyValuePair<int, string>(2, "485"));
				comTypeList.Add(new KeyValuePair<int, string>(3, "422"));
				this.ComTypeList = comTypeList;
			}

			// The baud rate, data bit, parity, stop bit and flow control choices come from the
			// shared SerialPortCommonManager.Single instance.
			this.BaudrateList = SerialPortCommonManager.Single.GetBaudrateList();
			this.DatabitList = SerialPortCommonManager.Single.GetDatabitList();
			this.ParityList = SerialPortCommonManager.Single.GetAppointParityList();
			this.StopbitList = SerialPortCommonManager.Single.GetAllStopbitList();
			this.FlowControlList = SerialPortCommonManager.Single.GetFlowControlList();
		}
		#endregion
	

		#region 状态切换
		/// <summary>
		/// Returns true in every case, so entering the page is never refused.
		/// </summary>
		public bool EnterPage(object initiator)
		{
			// Loads only once, so a user who comes back after ExitPage sees their own values
			// rather than the stored ones.
			if (!m_IsLoadedData)
			{
				m_IsLoadedData = true;
				
				this.SocketWorkType = (int)m_DeviceInfo.SocWorkType;
				this.SocketLocalPort = m_DeviceInfo.SocLocalPort.ToString();
				
				this.ServerName = m_DeviceInfo.Server;
				this.ServerPort = m_DeviceInfo.ServerPort.ToString();

				this.ServerName2 = m_DeviceInfo.Server2;
				this.ServerPort2 = (int)m_DeviceInfo.ServerPort2;

				this.ServerName3 = m_DeviceInfo.Server3;
				this.ServerPort3 = (int)m_DeviceInfo.ServerPort3;

				this.ServerName4 = m_DeviceInfo.Server4;
				this.ServerPort4 = (int)m_DeviceInfo.ServerPort4;

				this.ServerName5 = m_DeviceInfo.Server5;
				this.ServerPort5 = (int)m_DeviceInfo.ServerPort5;

				this.ServerName6 = m_DeviceInfo.Server6;
				this.ServerPort6 = (int)m_DeviceInfo.ServerPort6;

				this.IsUseLanraBex = m_DeviceInfo.IsUse;
				this.Baudrate = (int)m_DeviceInfo.ComBaudRate;
				this.Databit = (int)m_DeviceInfo.ComDataBits;
				this.Parity = (int)m_DeviceInfo.ComParity;
				this.Stopbit = (int)m_DeviceInfo.ComStopBits;
				this.FlowControl = (int)m_DeviceInfo.ComControlType;
				this.BytesIntervalTimeOut = m_DeviceInfo.ComTimeout.ToString();
				this.MaxFrameLength = m_DeviceInfo.ComMaxFrame.ToString() ;
				this.DataStartFrameIndexLength = (int)m_DeviceInfo.ComFrameStartLen; 
				this.DataStartFrameIndex = (int)m_DeviceInfo.ComFrameStartByteOrder;
				this.DataEndFrameIndexLength = (int)m_DeviceInfo.ComFrameStopLen;
				this.DataEndFrameIndex = (int)m_DeviceInfo.ComFrameStopByteOrder;
				this.ComType = (int)m_DeviceInfo.ComType;
				this.ComWorkType = (int)m_DeviceInfo.ComWorkType;
				// Derives the mode flags from the work type. For example, type 2 (UDP client)
				// gives IsClientModel true and IsTcpModel false, and type 1 gives false and true.
				if (this.SocketWorkType == 0 || this.SocketWorkType == 2)//TCP客户端 UDP客户端
				{
					this.IsClientModel = true;
				}
				else
				{
					this.IsClientModel = false;
				}
				if (SocketWorkType < 2)//tcp
				{
					IsTcpModel = true;
				}
				else
				{
					IsTcpModel = false;
				}
			}

			// Runs on every entry, not only the first. With keep-alive on, the switch is forced
			// off and its panel disabled, and because ExitPage copies IsUseLanraBex into both
			// IsUse and LanraBexEnabled, both are saved as false.
			if (this.m_NetDevice.KeepliveEnabled)
			{
				this.IsUseLanraBex = false;
				spLanraBex.IsEnabled = false;
			}
			else
			{
				spLanraBex.IsEnabled = true;
			}
			
			return true;
		}

		/// <summary>
		/// Returning false, after a message box, keeps the wizard on this page. All checks run
		/// before any write, so a failed check leaves m_DeviceInfo unchanged.
		/// </summary>
		public bool ExitPage(object dataAccepter)
		{
			if (!m_IsLoadedData)
			{
				return true;
			}

			// Stay 0 when the socket section is hidden, and those zeros are what get saved.
			int localPort = 0;
			int serverPort = 0;
			int serverPort2 = this.ServerPort2;
			int serverPort3 = this.ServerPort3;
			int serverPort4 = this.ServerPort4;
			int serverPort5 = this.ServerPort5;
			int serverPort6 = this.ServerPort6;

			if (this.SocketSettingVisibility == Visibility.Visible)
			{
				if (string.IsNullOrEmpty(this.SocketLocalPort.Trim()))
				{
					UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.LocalPortCantNull"));
					return false;
				}
				// Text that is not a number becomes 0 and then fails the range check, as "70000"
				// does.
				if (!int.TryParse(this.SocketLocalPort.Trim(), out localPort))
				{
					localPort = 0;
				}
				if (localPort < 1 || localPort > 65535)
				{
					UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.LocalPortInvalid"));
					return false;
				}


				//TCP服务端或者UDP服务端
				if (this.SocketWorkType == 1 || this.SocketWorkType == 3)
				{
					// Server modes, work types 1 and 3, require the server port text. In client
					// modes a blank field is allowed and saved as 0.
					if (string.IsNullOrEmpty(this.ServerPort.Trim()))
					{
						UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ServerPortCantNull"));
						return false;
					}
				}

				if (!string.IsNullOrEmpty(this.ServerPort.Trim()))
				{
					if (!int.TryParse(this.ServerPort.Trim(), out serverPort))
					{
						serverPort = 0;
					}
					// In server modes an out-of-range port quietly reverts to the stored value:
					// for example, type 3 with text "0" saves the old ServerPort. In client modes
					// it is an error instead. The restored value is not checked again.
					if (serverPort < 1 || serverPort > 65535)
					{
						//TCP服务端或者UDP服务端
						if (this.SocketWorkType == 1 || this.SocketWorkType == 3)
						{
							serverPort = (int)m_DeviceInfo.ServerPort;
						}
						else
						{
							UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ServerPortInvalid"));
							return false;
						}
					}
				}

				#region 服务器端口检测
				// Slots 2 to 6 follow the same rule, each with its own message key. The first
				// failing slot stops the exit.
				if (serverPort2 < 1 || serverPort2 > 65535)
				{
					//TCP服务端或者UDP服务端
					if (this.SocketWorkType == 1 || this.SocketWorkType == 3)
					{
						serverPort2 = (int)m_DeviceInfo.ServerPort2;
					}
					else
					{
						UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ServerPortInvalid2"));
						return false;
					}
				}
				if (serverPort3 < 1 || serverPort3 > 65535)
				{
					//TCP服务端或者UDP服务端
					if (this.SocketWorkType == 1 || this.SocketWorkType == 3)
					{
						serverPort3 = (int)m_DeviceInfo.ServerPort3;
					}
					else
					{
						UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ServerPortInvalid3"));
						return false;
					}
				}
				if (serverPort4 < 1 || serverPort4 > 65535)
				{
					//TCP服务端或者UDP服务端
					if (this.SocketWorkType == 1 || this.SocketWorkType == 3)
					{
						serverPort4 = (int)m_DeviceInfo.ServerPort4;
					}
					else
					{
						UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ServerPortInvalid4"));
						return false;
					}
				}
				if (serverPort5 < 1 || serverPort5 > 65535)
				{
					//TCP服务端或者UDP服务端
					if (this.SocketWorkType == 1 || this.SocketWorkType == 3)
					{
						serverPort5 = (int)m_DeviceInfo.ServerPort5;
					}
					else
					{
						UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ServerPortInvalid5"));
						return false;
					}
				}
				if (serverPort6 < 1 || serverPort6 > 65535)
				{
					//TCP服务端或者UDP服务端
					if (this.SocketWorkType == 1 || this.SocketWorkType == 3)
					{
						serverPort6 = (int)m_DeviceInfo.ServerPort6;
					}
					else
					{
						UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ServerPortInvalid6"));
						return false;
					}
				}
				#endregion
			}

			// Checked whether or not the socket section is visible. Parsing as uint rejects
			// negative and non-numeric text, and no upper bound is applied beyond the uint range.
			uint comTimeout = 0;
			if (string.IsNullOrEmpty(this.BytesIntervalTimeOut.Trim()))
			{
				UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ByteIntervalCantNull"));
				return false;
			}
			if (!uint.TryParse(this.BytesIntervalTimeOut.Trim(), out comTimeout))
			{
				UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.ByteIntervalInvalid"));
				return false;
			}
			// Zero passes the range check and is saved as 0.
			int maxFrameLength = 0;
			if (string.IsNullOrEmpty(this.MaxFrameLength.Trim()))
			{
				UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.MaxFrameLenCantNull"));
				return false;
			}
			// The value must lie between 0 and 1024.
			if (!int.TryParse(this.MaxFrameLength.Trim(), out maxFrameLength) || maxFrameLength < 0 || maxFrameLength > 1024)
			{
				UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.MaxFrameLenInvalid"));
				return false;
			}

			// Everything validated above is written only at this point. The int values are cast to
			// uint here.
			this.m_DeviceInfo.SocWorkType = (uint)this.SocketWorkType;
			this.m_DeviceInfo.SocLocalPort = (uint)localPort;
			
			this.m_DeviceInfo.Server = this.ServerName;
			this.m_DeviceInfo.ServerPort = (uint)serverPort;

			this.m_DeviceInfo.Server2 = this.ServerName2;
			this.m_DeviceInfo.ServerPort2 = (uint)serverPort2;

			this.m_DeviceInfo.Server3 = this.ServerName3;
			this.m_DeviceInfo.ServerPort3 = (uint)serverPort3;

			this.m_DeviceInfo.Server4 = this.ServerName4;
			this.m_DeviceInfo.ServerPort4 = (uint)serverPort4;

			this.m_DeviceInfo.Server5 = this.ServerName5;
			this.m_DeviceInfo.ServerPort5 = (uint)serverPort5;

			this.m_DeviceInfo.Server6 = this.ServerName6;
			this.m_DeviceInfo.ServerPort6 = (uint)serverPort6;

			this.m_DeviceInfo.IsUse = this.IsUseLanraBex;
			this.m_DeviceInfo.ComBaudRate = (uint)this.Baudrate;
			this.m_DeviceInfo.ComDataBits = (uint)this.Databit;
			this.m_DeviceInfo.ComParity = (uint)this.Parity;
			this.m_DeviceInfo.ComStopBits = (uint)this.Stopbit;
			this.m_DeviceInfo.ComControlType = (uint)this.FlowControl;
			this.m_DeviceInfo.ComTimeout = comTimeout;
			this.m_DeviceInfo.ComMaxFrame = (uint)maxFrameLength;
			this.m_DeviceInfo.ComFrameStartLen = (uint)this.DataStartFrameIndexLength;
			this.m_DeviceInfo.ComFrameStartByteOrder = (uint)this.DataStartFrameIndex;
			this.m_DeviceInfo.ComFrameStopLen = (uint)this.DataEndFrameIndexLength;
			this.m_DeviceInfo.ComFrameStopByteOrder = (uint)this.DataEndFrameIndex;
			// ComType and ComWorkType are narrowed to ushort, unlike the other fields.
			this.m_DeviceInfo.ComType = (ushort)this.ComType;
			this.m_DeviceInfo.ComWorkType = (ushort)this.ComWorkType;

			// Mirrors IsUse onto the network device, so the keep-alive override in EnterPage
			// reaches both.
			this.m_NetDevice.LanraBexEnabled = this.IsUseLanraBex;

			return true;
		}

		/// <summary>
		/// A plain auto-property that nothing in this class assigns.
		/// </summary>
		public string WizardContentTitle	{get; set;}
		#endregion

		#region 事件
		/// <summary>
		/// 显示或者隐藏多连接设置事件
		/// </summary>
		private void btnShowMulitConnectSetting_Click(object sender, RoutedEventArgs e)
		{
			// Checked shows the multi-connection parameter area and unchecked collapses it. It
			// changes visibility only, not any stored value.
			if (this.btnShowMulitConnectSetting.IsChecked.Value)
			{
				this.MultiConnectParamVisible = Visibility.Visible;
			}
			else
			{
				this.MultiConnectParamVisible = Visibility.Collapsed;
			}
		}
		#endregion
	}
}
