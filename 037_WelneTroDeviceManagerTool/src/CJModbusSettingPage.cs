namespace WelneTro.DeviceManagerTool
{
    using System.Collections.Generic;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using LanraBex.Entity;
    using LanraBex.Windows;
    using WelneTro.Utility.MultiLanguage;

    /// <summary>
    /// 数据采集器（E_Model.CJ_MODBUS_3）的Modbus参数页：工作模式、设备ID、Modbus端口、
    /// 服务器IP（或域名）和端口、自动上传报表，读写设备第一个网络参数（NetWorkParameters）
    /// </summary>
    public class CJModbusSettingPage : UserControl, IWizardContent
    {
        private string m_Title = MultiLanguageHelper.GetMultiLanguage("CJModbusSettingPage.Title", typeof(CJModbusSettingPage));
        private bool m_IsStatusView = false;
        private ComboBox cmbModbusMode = new ComboBox();
        private TextBox txtModbusID = new TextBox();
        private TextBox txtModbusPort = new TextBox();
        private TextBox txtServerIP = new TextBox();
        private TextBox txtServerPort = new TextBox();
        private CheckBox cbAutoUpload = new CheckBox();

        public CJModbusSettingPage(uint modelId, bool isStatusView = false)
        {
            m_IsStatusView = isStatusView;
            // 工作模式：0=TCP客户端，1=TCP服务器（同ModbusSettingPage）
            List<KeyValuePair<int, string>> modbusModeList = new List<KeyValuePair<int, string>>();
            modbusModeList.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("ModbusSettingPage.TcpClient", typeof(LanraBex.Windows.Controls.ModbusSettingPage))));
            modbusModeList.Add(new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("ModbusSettingPage.TcpServer", typeof(LanraBex.Windows.Controls.ModbusSettingPage))));
            cmbModbusMode.ItemsSource = modbusModeList;
            cmbModbusMode.DisplayMemberPath = "Value";
            cmbModbusMode.SelectedValuePath = "Key";
            cmbModbusMode.SelectionChanged += (sender, e) => SetServerEnabled();

            cbAutoUpload.Content = MultiLanguageHelper.GetMultiLanguage("CJModbusSettingPage.AutoUpload", this);
            cbAutoUpload.Margin = new Thickness(0, 5, 0, 5);

            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(10);
            panel.Children.Add(CreateRow("CJModbusSettingPage.ModbusMode", cmbModbusMode));
            panel.Children.Add(CreateRow("CJModbusSettingPage.ModbusID", txtModbusID));
            panel.Children.Add(CreateRow("CJModbusSettingPage.ModbusPort", txtModbusPort));
            panel.Children.Add(CreateRow("CJModbusSettingPage.ServerIP", txtServerIP));
            panel.Children.Add(CreateRow("CJModbusSettingPage.ServerPort", txtServerPort));
            panel.Children.Add(cbAutoUpload);
            panel.IsEnabled = !isStatusView;
            this.Content = panel;
        }

        private StackPanel CreateRow(string key, Control editor)
        {
            StackPanel row = new StackPanel();
            row.Orientation = Orientation.Horizontal;
            row.Margin = new Thickness(0, 5, 0, 5);
            TextBlock text = new TextBlock();
            text.Width = 130;
            text.VerticalAlignment = VerticalAlignment.Center;
            text.Text = MultiLanguageHelper.GetMultiLanguage(key, this);
            row.Children.Add(text);
            editor.Width = 180;
            row.Children.Add(editor);
            return row;
        }

        /// <summary>
        /// 服务器IP和端口只在客户端模式下使用
        /// </summary>
        private void SetServerEnabled()
        {
            bool isClient = cmbModbusMode.SelectedIndex == 0;
            txtServerIP.IsEnabled = isClient;
            txtServerPort.IsEnabled = isClient;
        }

        #region IWizardContent 成员
        public string WizardContentTitle
        {
            get { return m_Title; }
            set { m_Title = value; }
        }

        public bool EnterPage(object initiator)
        {
            NetWorkParameters netParam = initiator as NetWorkParameters;
            if (netParam != null)
            {
                cmbModbusMode.SelectedValue = netParam.ModbusMode;
                if (cmbModbusMode.SelectedIndex < 0)
                {
                    cmbModbusMode.SelectedIndex = 0;
                }
                txtModbusID.Text = netParam.ModbusID.ToString();
                txtModbusPort.Text = netParam.ModbusPort.ToString();
                txtServerIP.Text = netParam.ServerIP ?? "";
                txtServerPort.Text = netParam.ServerPort.ToString();
                cbAutoUpload.IsChecked = netParam.IsAutoUpload;
                SetServerEnabled();
            }
            return true;
        }

        public bool ExitPage(object dataAccepter)
        {
            // 状态查看只显示，不校验也不写回
            if (m_IsStatusView)
            {
                return true;
            }
            int modbusID;
            if (!int.TryParse(txtModbusID.Text.Trim(), out modbusID) || modbusID < 0 || modbusID > 255)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("CJModbusSettingPage.ModbusIDError", this), null);
                return false;
            }
            int modbusPort;
            if (!int.TryParse(txtModbusPort.Text.Trim(), out modbusPort) || modbusPort < 1 || modbusPort > 65535)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("CJModbusSettingPage.ModbusPortError", this), null);
                return false;
            }
            bool isClient = cmbModbusMode.SelectedIndex == 0;
            int serverPort = 0;
            string serverIP = txtServerIP.Text.Trim();
            if (isClient)
            {
                // 服务器地址为IP或域名，最长64字节
                if (string.IsNullOrEmpty(serverIP) || serverIP.Length > 64)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("CJModbusSettingPage.ServerIPError", this), null);
                    return false;
                }
                if (!int.TryParse(txtServerPort.Text.Trim(), out serverPort) || serverPort < 1 || serverPort > 65535)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("CJModbusSettingPage.ServerPortError", this), null);
                    return false;
                }
            }

            NetWorkParameters netParam = dataAccepter as NetWorkParameters;
            if (netParam != null)
            {
                netParam.ModbusMode = cmbModbusMode.SelectedValue != null ? (int)cmbModbusMode.SelectedValue : 0;
                netParam.ModbusID = modbusID;
                netParam.ModbusPort = modbusPort;
                if (isClient)
                {
                    IPAddress address;
                    netParam.ServerIP = serverIP;
                    netParam.ServerPort = serverPort;
                    netParam.IsPeerIP = IPAddress.TryParse(serverIP, out address);
                }
                netParam.IsAutoUpload = cbAutoUpload.IsChecked == true;
            }
            return true;
        }
        #endregion
    }
}
