/*
 * Edits one linked sub-device in a popup dialog. It copies the device's model, address, name,
 * serial settings and timeouts into the controls when the dialog loads, and writes them back to
 * the same object only after every field passes validation. The caller passes the addresses
 * already used by other sub-devices, so a duplicate address is refused before anything is saved.
 * OK and Cancel only set DialogResult. The caller reads that result and then uses the edited
 * object it handed in, which SubDeviceInfo returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;


namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// _704SubDeviceInfoSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class _704SubDeviceInfoSettingPage : BasePopupDialog
    {        
        /// <summary>
        /// The object passed in by the caller. It is edited in place, so the caller sees the
        /// changes without copying anything back.
        /// </summary>
        private _704SubDeviceInfo m_SubDeviceInfo = null;
        /// <summary>
        /// Addresses held by the other sub-devices. btnOK_Click only checks membership, so the
        /// edited device's own address must be left out of this list for it to keep that address.
        /// </summary>
        private List<int> m_OccupiedAddress = null;
        private byte[] m_DeviceData;
        public byte[] DeviceData
        {
            get { return m_DeviceData; }
            set { m_DeviceData = value; }
        }
        public _704SubDeviceInfoSettingPage(_704SubDeviceInfo subDevice, List<int> occupiedAddress)
        {
            InitializeComponent();

            m_SubDeviceInfo = subDevice;
            m_OccupiedAddress = occupiedAddress;
            // The controls are filled on Loaded, after the XAML tree exists, rather than in the
            // constructor.
            this.Loaded += new RoutedEventHandler(EditSubDeviceDialog_Loaded);
        }

        void EditSubDeviceDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the fill run once, so a later Loaded event does not overwrite
            // values the user has already typed.
            this.Loaded -= EditSubDeviceDialog_Loaded;

            //1.Load Data
            this.cmbDeviceModel.ItemsSource = DeviceModelManager.Single.GetSubDeviceModelList();
            // All combo lists are filled before the selections are set below, so each
            // SelectedValue has items to match against.
            this.cmbBaudrate.ItemsSource = SerialPortCommonManager.Single.GetBaudrateList();
            this.cmbDatabit.ItemsSource = SerialPortCommonManager.Single.GetDatabitList();
            this.cmbParity.ItemsSource = SerialPortCommonManager.Single.GetParityList();
            this.cmbStopbit.ItemsSource = SerialPortCommonManager.Single.GetStopbitList();            

            //2.Displace Data
            this.cmbDeviceModel.SelectedValue = m_SubDeviceInfo.DeviceType;
            this.txtAddress.Value = m_SubDeviceInfo.Address.ToString();
            this.txtName.Text = m_SubDeviceInfo.DeviceName;

            this.cmbBaudrate.SelectedValue = m_SubDeviceInfo.BaudRate;
            this.cmbDatabit.SelectedValue = m_SubDeviceInfo.DataBits;
            this.cmbParity.SelectedValue = m_SubDeviceInfo.Pairty;
            this.cmbStopbit.SelectedValue = m_SubDeviceInfo.StopBits;
            this.txtHeaderTimeout.Value = m_SubDeviceInfo.HeadTimeOut.ToString();
            this.txtSpanTimeout.Value = m_SubDeviceInfo.IntervalTimeOut.ToString();
        }
        // 确认
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // A selected value of 0 is treated the same as no model being chosen.
            if (this.cmbDeviceModel.SelectedItem == null || Convert.ToUInt32(cmbDeviceModel.SelectedValue) == 0)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.PleaseSelectDevType"));
                return;
            }

#region 地址
            int deviceAddress;
            // The address must parse as an integer from 1 to 255. For example, "0", "256" and
            // "abc" are all rejected.
            if (!int.TryParse(txtAddress.Value, out deviceAddress) || !(deviceAddress >= 1 && deviceAddress <= 255))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.DevAddressInvild"));
                return;
            }
            // This rejects an address used by another sub-device. For example, with occupied {1,
            // 3}, entering 3 fails and entering 2 passes.
            if (m_OccupiedAddress.Contains(deviceAddress))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.DevAddressHasBeUsed"));
                return;
            }
#endregion

            if (string.IsNullOrEmpty(txtName.Text))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.PleaseInputDevName"));
                return;
            }

            int headerTimeout;
            // The header timeout only has to parse as an integer. Unlike the interval timeout, it
            // has no lower bound.
            if (!int.TryParse(txtHeaderTimeout.Value, out headerTimeout))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.HeadTimeoutInvalid"));
                return;
            }

            int intervalTimeout;
            // The interval timeout must be an integer of at least 20. For example, 19 is rejected
            // and 20 is accepted.
            if (!int.TryParse(txtSpanTimeout.Value, out intervalTimeout) || intervalTimeout < 20)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.IntervalTimeoutInvalid"));
                return;
            }

            // Every check returns early and leaves the dialog open, so the device object is
            // changed only from here on, once all fields are valid. A cancelled or failed dialog
            // leaves it as it was.
            m_SubDeviceInfo.DeviceType = Convert.ToUInt32(this.cmbDeviceModel.SelectedValue);
            m_SubDeviceInfo.Address = (uint)deviceAddress;
            m_SubDeviceInfo.DeviceName = this.txtName.Text;
            m_SubDeviceInfo.BaudRate = Convert.ToUInt32(this.cmbBaudrate.SelectedValue);
            m_SubDeviceInfo.DataBits = Convert.ToUInt32(this.cmbDatabit.SelectedValue);
            m_SubDeviceInfo.Pairty = Convert.ToUInt32(this.cmbParity.SelectedValue);
            m_SubDeviceInfo.StopBits = Convert.ToUInt32(this.cmbStopbit.SelectedValue);
            m_SubDeviceInfo.HeadTimeOut = (uint)headerTimeout;
            m_SubDeviceInfo.IntervalTimeOut = (uint)intervalTimeout;
            // Setting DialogResult to OK is what the caller tests in its ShowDialog callback
            // before it refreshes its list.
            DialogResult = LanraBex.Windows.DialogResult.OK;
        }

        /// <summary>
        /// Converts an IP string through DeviceDataParse and turns any exception into a null result
        /// instead of letting it propagate.
        /// </summary>
        private byte[] GetIPAddressBytes(string ip)
        {
            byte[] ipAddressBytes = null;
            try
            {
                ipAddressBytes = DeviceDataParse.IPStringToBytes(ip);
            }
            catch 
            {
                ipAddressBytes = null;
            }
            return ipAddressBytes;
        }
        // 取消
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }
        /// <summary>
        /// Returns the same instance that was passed to the constructor.
        /// </summary>
        public _704SubDeviceInfo SubDeviceInfo
        {
            get { return m_SubDeviceInfo; }
            private set { m_SubDeviceInfo = value; }
        }

        #region 隐藏参数

        private string m_ModelName = "";
        /// <summary>
        /// 设备型号
        /// </summary>
        public string ModelName
        {
            get { return m_ModelName; }
            set { m_ModelName = value; }
        }

        private string m_DeviceAddress = "";
        /// <summary>
        /// 设备地址
        /// </summary>
        public string DeviceAddress
        {
            get { return m_DeviceAddress; }
            set { m_DeviceAddress = value; }
        }

        private string m_DeviceName = "";
        /// <summary>
        /// 设备名称
        /// </summary>
        public string DeviceName
        {
            get { return m_DeviceName; }
            set { m_DeviceName = value; }
        }
        #endregion
    }
}
