using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LanraBex.Windows;
using LanraBex.Windows.Controls;
using LanraBex.Windows.Controls.Editor;
using LanraBex.DeviceAPI;
using WelneTro.Utility.MultiLanguage;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace WelneTro.DeviceManagerTool
{
	public class SerialPortParamSettingDialog : BasePopupDialog, IComponentConnector
	{
		public SerialPortParamSettingDialog()
		{
			this.InitializeComponent();
			this.Init();
		}

		private void Init()
		{
			List<KeyValuePair<int, string>> comList = new List<KeyValuePair<int, string>>();
			string[] portNames = SerialPort.GetPortNames();
			if (portNames != null && portNames.Length != 0)
			{
				foreach (string s in portNames)
				{
					try
					{
						int comNumber = Convert.ToInt32(s.ToUpper().Replace("COM", ""));
						comList.Add(new KeyValuePair<int, string>(comNumber, s));
					}
					catch (Exception ex)
					{
						TestHelper.OutputMsg(string.Format("转换串口号[{0}]出错:{1}", s, ex.Message), true);
					}
				}
			}
			this.cmbCom.ItemsSource = comList;
			List<KeyValuePair<int, string>> baudrateCodeList = SerialPortCommonManager.Single.GetBaudrateCodeList();
			this.cmbBaudrate.ItemsSource = baudrateCodeList;
			this.cmbBaudrate.SelectedIndex = 0;
			List<KeyValuePair<int, string>> databitList = SerialPortCommonManager.Single.GetDatabitList();
			this.cmbDataBit.ItemsSource = databitList;
			this.cmbDataBit.SelectedValue = 8;
			List<KeyValuePair<int, string>> parityList = SerialPortCommonManager.Single.GetParityList();
			this.cmbParity.ItemsSource = parityList;
			this.cmbParity.SelectedIndex = 0;
			List<KeyValuePair<int, string>> stopbitList = SerialPortCommonManager.Single.GetStopbitList();
			this.cmbStopBit.ItemsSource = stopbitList;
			this.cmbStopBit.SelectedIndex = 0;
			SerialPortSearchParam serialPortSearchParam = SearchParamManager.Single.GetSerialPortSearchParam();
			this.cmbCom.SelectedValue = serialPortSearchParam.Com;
			this.cmbBaudrate.SelectedValue = serialPortSearchParam.Baudrate;
			this.cmbDataBit.SelectedValue = serialPortSearchParam.DataBit;
			this.cmbParity.SelectedValue = serialPortSearchParam.Parity;
			this.cmbStopBit.SelectedValue = serialPortSearchParam.StopBit;
			this.txtStartAddress.Text = serialPortSearchParam.StartAddress.ToString();
			this.txtEndAddress.Text = serialPortSearchParam.EndAddress.ToString();
			this.txtTimeOut.Text = serialPortSearchParam.TimeOut.ToString();
			this.cbStopSearch.IsChecked = new bool?(serialPortSearchParam.StopSearchingWhenSearchOne);
			if (serialPortSearchParam.SearchProtocolTypeList == null || serialPortSearchParam.SearchProtocolTypeList.Count == 0 || serialPortSearchParam.SearchProtocolTypeList.Contains(0))
			{
				this.cbIO.IsChecked = new bool?(true);
			}
			if (serialPortSearchParam.SearchProtocolTypeList == null || serialPortSearchParam.SearchProtocolTypeList.Count == 0 || serialPortSearchParam.SearchProtocolTypeList.Contains(1))
			{
				this.cbLora.IsChecked = new bool?(true);
			}
			if (serialPortSearchParam.SearchProtocolTypeList == null || serialPortSearchParam.SearchProtocolTypeList.Count == 0 || serialPortSearchParam.SearchProtocolTypeList.Contains(2))
			{
				this.cbDTU.IsChecked = new bool?(true);
			}
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			int startAddress = 1;
			int endAddress = 10;
			if (this.cmbCom.SelectedIndex < 0)
			{
				MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.PleaseSelectCom"));
			}
			else
			{
				if (string.IsNullOrEmpty(this.txtStartAddress.Text) || string.IsNullOrEmpty(this.txtEndAddress.Text))
				{
					MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.PleaseInputAddressRange"));
				}
				else
				{
					if (!int.TryParse(this.txtStartAddress.Value, out startAddress) || !int.TryParse(this.txtEndAddress.Value, out endAddress))
					{
						MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.AddressRangeError"));
					}
					else
					{
						if (startAddress > endAddress)
						{
							MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.StartAddressError"));
						}
						else
						{
							if (startAddress < 0 || endAddress > 255)
							{
								MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.AddressRangeError"));
							}
							else
							{
								if (string.IsNullOrEmpty(this.txtTimeOut.Text))
								{
									MessageBox.Show(MultiLanguageHelper.GetMultiLanguage("Common.PleaseInputTimeout"));
								}
								else
								{
									try
									{
										SerialPortSearchParam serialPortSearchParam = new SerialPortSearchParam();
										serialPortSearchParam.Com = (int)this.cmbCom.SelectedValue;
										serialPortSearchParam.Baudrate = (int)this.cmbBaudrate.SelectedValue;
										serialPortSearchParam.Parity = (int)this.cmbParity.SelectedValue;
										serialPortSearchParam.DataBit = (int)this.cmbDataBit.SelectedValue;
										serialPortSearchParam.StopBit = (int)this.cmbStopBit.SelectedValue;
										serialPortSearchParam.StartAddress = startAddress;
										serialPortSearchParam.EndAddress = endAddress;
										serialPortSearchParam.TimeOut = Convert.ToInt32(this.txtTimeOut.Value);
										serialPortSearchParam.SearchProtocolTypeList = new List<int>();
										if (this.cbIO.IsChecked.Value)
										{
											serialPortSearchParam.SearchProtocolTypeList.Add(0);
										}
										if (this.cbLora.IsChecked.Value)
										{
											serialPortSearchParam.SearchProtocolTypeList.Add(1);
										}
										if (this.cbDTU.IsChecked.Value)
										{
											serialPortSearchParam.SearchProtocolTypeList.Add(2);
										}
										serialPortSearchParam.StopSearchingWhenSearchOne = this.cbStopSearch.IsChecked.Value;
										SearchParamManager.Single.SaveSerialPortSearchParam(serialPortSearchParam);
										base.DialogResult = DialogResult.OK;
									}
									catch (Exception ex)
									{
										TestHelper.OutputMsg("保存串口参数出错：" + ex.ToString(), true);
										UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.SaveFailed"), null);
									}
								}
							}
						}
					}
				}
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			base.Close();
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!this._contentLoaded)
			{
				this._contentLoaded = true;
				Uri resourceLocator = new Uri("/WelneTro.DeviceManagerTool;component/serialportparamsettingdialog.xaml", UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				this.cmbCom = (MXComboBox)target;
				break;
			case 2:
				this.cmbBaudrate = (MXComboBox)target;
				break;
			case 3:
				this.cmbParity = (MXComboBox)target;
				break;
			case 4:
				this.cmbDataBit = (MXComboBox)target;
				break;
			case 5:
				this.cmbStopBit = (MXComboBox)target;
				break;
			case 6:
				this.txtStartAddress = (ValueEditor)target;
				break;
			case 7:
				this.txtEndAddress = (ValueEditor)target;
				break;
			case 8:
				this.cbStopSearch = (CheckBox)target;
				break;
			case 9:
				this.txtTimeOut = (ValueEditor)target;
				break;
			case 10:
				this.cbIO = (CheckBox)target;
				break;
			case 11:
				this.cbLora = (CheckBox)target;
				break;
			case 12:
				this.cbDTU = (CheckBox)target;
				break;
			case 13:
				((Button)target).Click += this.btnCancel_Click;
				break;
			case 14:
				this.btnOK = (Button)target;
				this.btnOK.Click += this.btnOK_Click;
				break;
			default:
				this._contentLoaded = true;
				break;
			}
		}

		internal MXComboBox cmbCom;

		internal MXComboBox cmbBaudrate;

		internal MXComboBox cmbParity;

		internal MXComboBox cmbDataBit;

		internal MXComboBox cmbStopBit;

		internal ValueEditor txtStartAddress;

		internal ValueEditor txtEndAddress;

		internal CheckBox cbStopSearch;

		internal ValueEditor txtTimeOut;

		internal CheckBox cbIO;

		internal CheckBox cbLora;

		internal CheckBox cbDTU;

		internal Button btnOK;

		private bool _contentLoaded;
	}
}
