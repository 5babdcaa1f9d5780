using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LanraBex.Windows;
using LanraBex.DeviceAPI;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace WelneTro.DeviceManagerTool
{
	public class _768SubDeviceSettingPage : UserControl, IWizardContent, IComponentConnector
	{
		public int Baudrate
		{
			get
			{
				return (int)base.GetValue(_768SubDeviceSettingPage.BaudrateProperty);
			}
			set
			{
				base.SetValue(_768SubDeviceSettingPage.BaudrateProperty, value);
			}
		}

		public int Parity
		{
			get
			{
				return (int)base.GetValue(_768SubDeviceSettingPage.ParityProperty);
			}
			set
			{
				base.SetValue(_768SubDeviceSettingPage.ParityProperty, value);
			}
		}

		public List<KeyValuePair<int, string>> BaudrateList
		{
			get
			{
				return (List<KeyValuePair<int, string>>)base.GetValue(_768SubDeviceSettingPage.BaudrateListProperty);
			}
			set
			{
				base.SetValue(_768SubDeviceSettingPage.BaudrateListProperty, value);
			}
		}

		public List<KeyValuePair<int, string>> ParityList
		{
			get
			{
				return (List<KeyValuePair<int, string>>)base.GetValue(_768SubDeviceSettingPage.ParityListProperty);
			}
			set
			{
				base.SetValue(_768SubDeviceSettingPage.ParityListProperty, value);
			}
		}

		public bool IsTestMode
		{
			get
			{
				return (bool)base.GetValue(_768SubDeviceSettingPage.IsTestModeProperty);
			}
			set
			{
				base.SetValue(_768SubDeviceSettingPage.IsTestModeProperty, value);
			}
		}

		public _768SubDeviceSettingPage(NetDevice netDevice, _768SubDeviceInfo deviceInfo)
		{
			this.m_DeviceInfo = deviceInfo;
			this.InitializeComponent();
			this.Init();
		}

		private void Init()
		{
			List<KeyValuePair<int, string>> baudrateList = new List<KeyValuePair<int, string>>();
			baudrateList.Add(new KeyValuePair<int, string>(2, "4800"));
			baudrateList.Add(new KeyValuePair<int, string>(3, "9600"));
			baudrateList.Add(new KeyValuePair<int, string>(4, "19200"));
			baudrateList.Add(new KeyValuePair<int, string>(5, "38400"));
			baudrateList.Add(new KeyValuePair<int, string>(6, "57600"));
			baudrateList.Add(new KeyValuePair<int, string>(7, "115200"));
			this.BaudrateList = baudrateList;
			this.ParityList = SerialPortCommonManager.Single.GetParityList();
		}

		public bool EnterPage(object initiator)
		{
			if (!this.m_IsLoadedData)
			{
				this.m_IsLoadedData = true;
				this.Baudrate = (int)this.m_DeviceInfo.BaudRate;
				this.Parity = (int)this.m_DeviceInfo.Parity;
				this.IsTestMode = Convert.ToBoolean(this.m_DeviceInfo.TestMode);
			}
			return true;
		}

		public bool ExitPage(object dataAccepter)
		{
			bool result;
			if (!this.m_IsLoadedData)
			{
				result = true;
			}
			else
			{
				this.m_DeviceInfo.BaudRate = (uint)this.Baudrate;
				this.m_DeviceInfo.Parity = (uint)this.Parity;
				this.m_DeviceInfo.TestMode = Convert.ToUInt32(this.IsTestMode);
				result = true;
			}
			return result;
		}

		public string WizardContentTitle { get; set; }

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!this._contentLoaded)
			{
				this._contentLoaded = true;
				Uri resourceLocator = new Uri("/WelneTro.DeviceManagerTool;component/zigbee/768subdevicesettingpage.xaml", UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			if (connectionId == 1)
			{
				this.page = (_768SubDeviceSettingPage)target;
			}
			else
			{
				this._contentLoaded = true;
			}
		}

		public static readonly DependencyProperty BaudrateProperty = DependencyProperty.Register("Baudrate", typeof(int), typeof(_768SubDeviceSettingPage), new UIPropertyMetadata(3));

		public static readonly DependencyProperty ParityProperty = DependencyProperty.Register("Parity", typeof(int), typeof(_768SubDeviceSettingPage), new UIPropertyMetadata(0));

		public static readonly DependencyProperty BaudrateListProperty = DependencyProperty.Register("BaudrateList", typeof(List<KeyValuePair<int, string>>), typeof(_768SubDeviceSettingPage), new UIPropertyMetadata(null));

		public static readonly DependencyProperty ParityListProperty = DependencyProperty.Register("ParityList", typeof(List<KeyValuePair<int, string>>), typeof(_768SubDeviceSettingPage), new UIPropertyMetadata(null));

		public static readonly DependencyProperty IsTestModeProperty = DependencyProperty.Register("IsTestMode", typeof(bool), typeof(_768SubDeviceSettingPage), new PropertyMetadata(false));

		private _768SubDeviceInfo m_DeviceInfo;

		private bool m_IsLoadedData = false;

		internal _768SubDeviceSettingPage page;

		private bool _contentLoaded;
	}
}
