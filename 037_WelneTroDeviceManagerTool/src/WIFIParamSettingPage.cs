namespace WelneTro.DeviceManagerTool
{
    using System.Collections.Generic;
    using System.Net;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using LanraBex.Entity;
    using LanraBex.Windows;
    using WelneTro.Utility.MultiLanguage;

    /// <summary>
    /// 串口服务器WIFI参数页：网络类型、AP信道/名称/密码、STA名称/密码及STA的IP参数，
    /// 读写设备第一个网络参数（NetWorkParameters）中的WIFI字段
    /// </summary>
    public class WIFIParamSettingPage : UserControl, IWizardContent
    {
        private string m_Title = MultiLanguageHelper.GetMultiLanguage("WIFIParamSettingPage.Title", typeof(WIFIParamSettingPage));
        private ComboBox cmbNetWorkType = new ComboBox();
        private ComboBox cmbAPChannel = new ComboBox();
        private TextBox txtAPSSID = new TextBox();
        private TextBox txtAPPwd = new TextBox();
        private TextBox txtSTASSID = new TextBox();
        private TextBox txtSTAPwd = new TextBox();
        private CheckBox cbWIFIDHCP = new CheckBox();
        private TextBox txtWIFIIP = new TextBox();
        private TextBox txtWIFIMask = new TextBox();
        private TextBox txtWIFIGate = new TextBox();
        private StackPanel spSTAExtParam = new StackPanel();

        public WIFIParamSettingPage(BaseDeviceObject obj)
        {
            // 网络类型：0=AP，1=STA，2=AP+STA；信道：0=自动，1~13
            List<KeyValuePair<int, string>> netWorkTypeList = new List<KeyValuePair<int, string>>();
            netWorkTypeList.Add(new KeyValuePair<int, string>(0, "AP"));
            netWorkTypeList.Add(new KeyValuePair<int, string>(1, "STA"));
            netWorkTypeList.Add(new KeyValuePair<int, string>(2, "AP+STA"));
            cmbNetWorkType.ItemsSource = netWorkTypeList;
            cmbNetWorkType.DisplayMemberPath = "Value";
            cmbNetWorkType.SelectedValuePath = "Key";

            List<KeyValuePair<int, string>> channelList = new List<KeyValuePair<int, string>>();
            channelList.Add(new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("WIFIParamSettingPage.AutoChannel", this)));
            for (int i = 1; i <= 13; i++)
            {
                channelList.Add(new KeyValuePair<int, string>(i, i.ToString()));
            }
            cmbAPChannel.ItemsSource = channelList;
            cmbAPChannel.DisplayMemberPath = "Value";
            cmbAPChannel.SelectedValuePath = "Key";

            cbWIFIDHCP.Content = MultiLanguageHelper.GetMultiLanguage("WIFIParamSettingPage.DHCP", this);
            cbWIFIDHCP.Margin = new Thickness(0, 5, 0, 5);
            cbWIFIDHCP.Checked += (sender, e) => SetSTAIPEnabled();
            cbWIFIDHCP.Unchecked += (sender, e) => SetSTAIPEnabled();

            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(10);
            panel.Children.Add(CreateRow("WIFIParamSettingPage.NetWorkType", cmbNetWorkType));
            panel.Children.Add(CreateRow("WIFIParamSettingPage.APChannel", cmbAPChannel));
            panel.Children.Add(CreateRow("WIFIParamSettingPage.APSSID", txtAPSSID));
            panel.Children.Add(CreateRow("WIFIParamSettingPage.APPwd", txtAPPwd));
            panel.Children.Add(CreateRow("WIFIParamSettingPage.STASSID", txtSTASSID));
            panel.Children.Add(CreateRow("WIFIParamSettingPage.STAPwd", txtSTAPwd));
            spSTAExtParam.Children.Add(cbWIFIDHCP);
            spSTAExtParam.Children.Add(CreateRow("WIFIParamSettingPage.IP", txtWIFIIP));
            spSTAExtParam.Children.Add(CreateRow("WIFIParamSettingPage.Mask", txtWIFIMask));
            spSTAExtParam.Children.Add(CreateRow("WIFIParamSettingPage.Gateway", txtWIFIGate));
            spSTAExtParam.Visibility = Visibility.Collapsed;
            panel.Children.Add(spSTAExtParam);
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

        private void SetSTAIPEnabled()
        {
            bool isStatic = cbWIFIDHCP.IsChecked != true;
            txtWIFIIP.IsEnabled = isStatic;
            txtWIFIMask.IsEnabled = isStatic;
            txtWIFIGate.IsEnabled = isStatic;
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
                cmbNetWorkType.SelectedValue = netParam.NetWorkType;
                cmbAPChannel.SelectedValue = netParam.APChannel;
                txtAPSSID.Text = netParam.APSSID ?? "";
                txtAPPwd.Text = netParam.APPwd ?? "";
                txtAPPwd.IsEnabled = netParam.CanSetAPPwd;
                txtSTASSID.Text = netParam.STASSID ?? "";
                txtSTAPwd.Text = netParam.STAPwd ?? "";
                // STA的IP参数只在设备支持时显示
                spSTAExtParam.Visibility = netParam.CanSetSTAExtParam ? Visibility.Visible : Visibility.Collapsed;
                cbWIFIDHCP.IsChecked = netParam.WIFIDHCP == 1;
                txtWIFIIP.Text = netParam.WIFIIP ?? "";
                txtWIFIMask.Text = netParam.WIFIMask ?? "";
                txtWIFIGate.Text = netParam.WIFIGate ?? "";
                SetSTAIPEnabled();
            }
            return true;
        }

        public bool ExitPage(object dataAccepter)
        {
            if (cmbNetWorkType.SelectedValue == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("WIFIParamSettingPage.PlsSelectNetWorkType", this), null);
                return false;
            }
            // 名称最长32字节，密码最长64字节（设备参数区的长度）
            if (Encoding.UTF8.GetByteCount(txtAPSSID.Text) > 32 || Encoding.UTF8.GetByteCount(txtSTASSID.Text) > 32)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("WIFIParamSettingPage.SSIDTooLong", this), null);
                return false;
            }
            if (Encoding.Default.GetByteCount(txtAPPwd.Text) > 64 || Encoding.Default.GetByteCount(txtSTAPwd.Text) > 64)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("WIFIParamSettingPage.PwdTooLong", this), null);
                return false;
            }
            bool isStaticIP = spSTAExtParam.Visibility == Visibility.Visible && cbWIFIDHCP.IsChecked != true;
            IPAddress address;
            if (isStaticIP
                && (!IPAddress.TryParse(txtWIFIIP.Text.Trim(), out address)
                    || !IPAddress.TryParse(txtWIFIMask.Text.Trim(), out address)
                    || !IPAddress.TryParse(txtWIFIGate.Text.Trim(), out address)))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("WIFIParamSettingPage.IPError", this), null);
                return false;
            }

            NetWorkParameters netParam = dataAccepter as NetWorkParameters;
            if (netParam != null)
            {
                netParam.NetWorkType = (int)cmbNetWorkType.SelectedValue;
                if (cmbAPChannel.SelectedValue != null)
                {
                    netParam.APChannel = (int)cmbAPChannel.SelectedValue;
                }
                netParam.APSSID = txtAPSSID.Text;
                if (netParam.CanSetAPPwd)
                {
                    netParam.APPwd = txtAPPwd.Text;
                }
                netParam.STASSID = txtSTASSID.Text;
                netParam.STAPwd = txtSTAPwd.Text;
                if (spSTAExtParam.Visibility == Visibility.Visible)
                {
                    netParam.WIFIDHCP = cbWIFIDHCP.IsChecked == true ? 1u : 0u;
                    if (isStaticIP)
                    {
                        netParam.WIFIIP = txtWIFIIP.Text.Trim();
                        netParam.WIFIMask = txtWIFIMask.Text.Trim();
                        netParam.WIFIGate = txtWIFIGate.Text.Trim();
                    }
                }
            }
            return true;
        }
        #endregion
    }
}
