/*
 * Wizard page for a device's Modbus network settings. The constructor fills the work-mode list
 * with two entries, keys 0 and 1, and locks the inputs when the page is only a status view.
 * EnterPage copies a NetWorkParameters object into the controls, and ExitPage validates the inputs
 * and writes them back into one. The device model's ModbusType decides whether the device ID and
 * auto-send fields are shown and the peer-port panel is hidden. That visibility then decides which
 * fields EnterPage fills and which ExitPage checks and writes. Changing the work mode enables the
 * peer address fields only for index 0 and relabels the port caption.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows.Controls.Editor;

namespace LanraBex.Windows.Controls
{
    public partial class ModbusSettingPage : UserControl, IWizardContent
    {
        /// <summary>
        /// Title the wizard shows; it is localized once per instance and can be replaced through
        /// WizardContentTitle.
        /// </summary>
        private string m_Title = MultiLanguageHelper.GetMultiLanguage("ModbusSettingPage.Title", typeof(ModbusSettingPage));
        /// <summary>
        /// When true, ExitPage accepts without validating or writing anything, and the selection
        /// handler never re-enables the peer inputs.
        /// </summary>
        private bool m_IsStatusView = false;

        public static readonly DependencyProperty ModbusModeSelectedIndexProperty
            = DependencyProperty.Register("ModbusModeSelectedIndex", typeof(int), typeof(ModbusSettingPage),
                new UIPropertyMetadata(0));

        /// <summary>
        /// Holds (mode key, localized text) pairs; the default is null until the constructor
        /// assigns a list.
        /// </summary>
        public static readonly DependencyProperty ModbusModeListProperty
            = DependencyProperty.Register("ModbusModeList", typeof(List<KeyValuePair<int, string>>), typeof(ModbusSettingPage),
                new UIPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Collapsed by default; the constructor makes it Visible for models whose ModbusType is 1,
        /// and the other methods compare it with Visible to decide whether DeviceID and
        /// AutosendPack are handled.
        /// </summary>
        public static readonly DependencyProperty M232ModbusParamVisibilityProperty
            = DependencyProperty.Register("M232ModbusParamVisibility", typeof(Visibility), typeof(ModbusSettingPage),
                new UIPropertyMetadata(Visibility.Collapsed));

        public ModbusSettingPage(uint modelId, bool isStatusView = false)
        {
            this.InitializeComponent();
            // Keys are the values stored in NetWorkParameters.ModbusMode, and the list position is
            // what the combo box index refers to, so EnterPage has to map a key to an index by
            // searching.
            ModbusModeList = new List<KeyValuePair<int, string>>();
            ModbusModeList.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("ModbusSettingPage.TcpClient", this)));
            ModbusModeList.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("ModbusSettingPage.TcpServer", this)));
            cmbModbusWorkType.ItemsSource = ModbusModeList;

            m_IsStatusView = isStatusView;
            // In a status view all four inputs become read-only.
            if (isStatusView)
            {
                cmbModbusWorkType.IsEnabled = false;
                txtIP.IsEnabled = false;
                txtC2000Port.IsEnabled = false;
                txtLocalPort.IsEnabled = false;
            }
            // Looks up the model configuration; modelId is cast to int for the lookup.
            DeviceModelConfigInfo modelConfig = DeviceModelManager.Singleton.GetModelConfig((int)modelId);
            // ModbusType 1 shows the extra parameters and hides the peer-port panel, and hiding
            // that panel also turns off the peer-port check in ExitPage.
            if (modelConfig.ModbusType == 1)
            {
                M232ModbusParamVisibility = Visibility.Visible;
                this.spModbusPeerPort.Visibility = Visibility.Collapsed;
            }
        }

        public int ModbusModeSelectedIndex
        {
            get
            {
                return (int)GetValue(ModbusModeSelectedIndexProperty);
            }
            set
            {
                SetValue(ModbusModeSelectedIndexProperty, value);
            }
        }

        public List<KeyValuePair<int, string>> ModbusModeList
        {
            get
            {
                return (List<KeyValuePair<int, string>>)GetValue(ModbusModeListProperty);
            }
            set
            {
                SetValue(ModbusModeListProperty, value);
            }
        }

        public Visibility M232ModbusParamVisibility
        {
            get
            {
                return (Visibility)GetValue(M232ModbusParamVisibilityProperty);
            }
            set
            {
                SetValue(M232ModbusParamVisibilityProperty, value);
            }
        }

        #region IWizardContent 成员
        
        public string WizardContentTitle
        {
            get
            {
                return m_Title;
            }
            set
            {
                m_Title = value;
            }
        }

        /// <summary>
        /// 进入页面
        /// </summary>
        /// <param name="initiator">页面切换时的调度者</param>
        /// <returns>是否允许切换页面</returns>
        public bool EnterPage(object initiator)
        {
            if (initiator != null)
            {
                NetWorkParameters netParam = initiator as NetWorkParameters;
                if (netParam != null)
                {
                    // Linear search for the entry whose key equals netParam.ModbusMode; with this
                    // list, mode 1 gives index 1, and a key that matches nothing leaves index 0,
                    // the first entry.
                    int i = 0;
                    int selectedIndex = 0;
                    for (i = 0; i < ModbusModeList.Count; i++)
                    {
                        if (ModbusModeList[i].Key == netParam.ModbusMode)
                        {
                            selectedIndex = i;
                            break;
                        }
                    }
                    ModbusModeSelectedIndex = selectedIndex;

                    txtIP.Text = netParam.ModbusPeerName;
                    // Port numbers go into the masked inputs as text.
                    txtLocalPort.Value = netParam.ModbusPort.ToString();
                    txtC2000Port.Value = netParam.ModbusPeerPort.ToString();

                    // DeviceID and AutosendPack are loaded only when the extra parameters are
                    // visible.
                    if (this.M232ModbusParamVisibility == Visibility.Visible)
                    {
                        txtDeviceID.Value = netParam.DeviceID.ToString();
                        cbAutosendPack.IsChecked = netParam.AutosendPack;
                    }
                        
                }
            }

            // Switching is always allowed, even when initiator is null or is not a
            // NetWorkParameters.
            return true;
        }

        /// <summary>
        /// 退出页面
        /// </summary>
        /// <returns>是否允许切换页面</returns>
        /// <param name="dataAccepter">接收页面数据的对象</param>
        public bool ExitPage(object dataAccepter)
        {
            // A status view neither validates nor writes back.
            if (m_IsStatusView)
            {
                return true;
            }

            if (this.ModbusModeSelectedIndex < 0)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ModbusSettingPage.PlsSelectModbusWorkMode", this), null);
                return false;
            }

            int modbusPortVal = 0;
            // GetMaskValue returns false when the local port cannot be read as a number; the error
            // message is then built from the current port caption.
            if (!txtLocalPort.GetMaskValue(out modbusPortVal))
            {
                string desc = MultiLanguageHelper.GetMultiLanguage("ModbusSettingPage.ModbusPortError", this);
                // Trailing ASCII and full-width colons are trimmed from the caption before it goes
                // into the message, so "Port：" becomes "Port".
                string modbusPortDesc = txtModbusPortText.Text.TrimEnd(':');
                UiMessageBox.ShowDialog(string.Format(desc, modbusPortDesc.TrimEnd('：')), null);
                return false;
            }

            int modbusPeerPort = 0;
            // The peer port is required only when its panel is visible and index 0 or no mode is
            // selected; in every other case modbusPeerPort stays 0.
            if ((this.spModbusPeerPort.Visibility == Visibility.Visible) && (cmbModbusWorkType.SelectedIndex < 1) && !txtC2000Port.GetMaskValue(out modbusPeerPort))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ModbusSettingPage.ModbusPeerPortError", this), null);
                return false;
            }

            UInt32 deviceID = 0;
            // The device ID is checked only in the extra-parameter layout and only when its text
            // parses as an unsigned number, and values above 65536 are rejected; empty or
            // unparseable text skips the check and leaves deviceID at 0, which is the value
            // written.
            if ((this.M232ModbusParamVisibility == Visibility.Visible)
                && !string.IsNullOrEmpty(txtDeviceID.Text)
                && UInt32.TryParse(txtDeviceID.Text, out deviceID))
            {
                if (deviceID < 0 || deviceID > 65536)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("ModbusSettingPage.DeviceIDError", this), null); 
                    return false;
                }
            }
            if (dataAccepter != null)
            {
                NetWorkParameters netParam = dataAccepter as NetWorkParameters;
                if (netParam != null)
                {
                    // The mode comes from the selected item's key, not its index; with no
                    // selection the existing ModbusMode is kept.
                    if (cmbModbusWorkType.SelectedItem != null)
                    {
                        KeyValuePair<int, string> modbusMode = (KeyValuePair<int, string>)cmbModbusWorkType.SelectedItem;
                        netParam.ModbusMode = modbusMode.Key;
                    }

                    netParam.ModbusPort = modbusPortVal;

                    // Peer name and peer port are written only for index 0 or no selection; other
                    // modes leave the values already in netParam.
                    if (cmbModbusWorkType.SelectedIndex < 1)
                    {
                        netParam.ModbusPeerName = txtIP.Text.Trim();
                        netParam.ModbusPeerPort = modbusPeerPort;
                    }
                    
                    // DeviceID and AutosendPack are written together, and only in the
                    // extra-parameter layout.
                    if (this.M232ModbusParamVisibility == Visibility.Visible)
                    {
                        netParam.DeviceID = deviceID;
                        netParam.AutosendPack = (bool)cbAutosendPack.IsChecked;
                    }
                }
            }

            return true;
        }
        #endregion
        /// <summary>
        /// Index 0 labels the caption as the peer port and enables the peer address and peer port
        /// inputs, unless this is a status view; any other index disables them and labels the
        /// caption as the local Modbus port.
        /// </summary>
        private void cmbModbusWorkType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbModbusWorkType.SelectedIndex == 0)
            {
                txtModbusPortText.Text = MultiLanguageHelper.GetMultiLanguage("ModbusSettingPage.ModbusPeerPort", this);

                if (!m_IsStatusView)
                {
                    txtIP.IsEnabled = true;
                    txtC2000Port.IsEnabled = true;
                }
            }
            else
            {
                txtIP.IsEnabled = false;
                txtC2000Port.IsEnabled = false;
                txtModbusPortText.Text = MultiLanguageHelper.GetMultiLanguage("ModbusSettingPage.ModbusPort", this);
            }
        }
    }
}
