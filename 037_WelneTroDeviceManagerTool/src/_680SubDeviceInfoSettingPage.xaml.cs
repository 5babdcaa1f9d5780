/*
 * Modal dialog that edits one _680SubDeviceInfo in place. When loaded it shows the record's model,
 * address and name. On OK it validates the input and writes it into the same object the caller
 * passed in. The caller supplies the addresses already taken by other sub-devices. The object is
 * changed only after every check passes, so Cancel or a rejected OK leaves it as it was.
 * DialogResult is set to Yes or No for the caller's callback to read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// SubDeviceInfoSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class _680SubDeviceInfoSettingPage : BasePopupDialog
    {
        public static readonly DependencyProperty DeviceModelListProperty =
            DependencyProperty.Register("DeviceModelList", typeof(List<DeviceModelInfo>), typeof(_680SubDeviceInfoSettingPage),
            new UIPropertyMetadata(null));

        public List<DeviceModelInfo> DeviceModelList
        {
            get { return (List<DeviceModelInfo>)GetValue(DeviceModelListProperty); }
            set { SetValue(DeviceModelListProperty, value); }
        }

        private _680SubDeviceInfo m_SubDeviceInfo;
        public _680SubDeviceInfo SubDeviceInfo
        {
            get { return m_SubDeviceInfo; }
            private set { m_SubDeviceInfo = value; }
        }

        private List<int> m_OccupiedAddress;
        private string m_ModelName = "";
        private string m_DeviceAddress = "";
        private string m_DeviceName = "";
        private byte[] m_DeviceData;

        public string ModelName
        {
            get { return m_ModelName; }
            set { m_ModelName = value; }
        }

        public string DeviceAddress
        {
            get { return m_DeviceAddress; }
            set { m_DeviceAddress = value; }
        }

        public string DeviceName
        {
            get { return m_DeviceName; }
            set { m_DeviceName = value; }
        }

        public byte[] DeviceData
        {
            get { return m_DeviceData; }
            set { m_DeviceData = value; }
        }


        public _680SubDeviceInfoSettingPage(_680SubDeviceInfo subDevice, List<int> occupiedAddress)
        {
            InitializeComponent();
            this.Width = 360;
            this.Height = 200;

            m_SubDeviceInfo = subDevice;
            m_OccupiedAddress = occupiedAddress;
            this.Loaded += EditSubDeviceDialog_Loaded;
        }

        void EditSubDeviceDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first makes the controls fill only once, even if Loaded fires again.
            this.Loaded -= EditSubDeviceDialog_Loaded;

            cmbDeviceModel.ItemsSource = DeviceModelManager.Single.GetSubDeviceModelList();
            // A freshly created record arrives here with ModelID 65535, the marker set by its
            // constructor.
            cmbDeviceModel.SelectedValue = m_SubDeviceInfo.ModelID;
            txtAddress.Value = m_SubDeviceInfo.Address.ToString();
            txtName.Text = m_SubDeviceInfo.Name;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // A selected model whose value is 0 is rejected the same way as no selection.
            if (cmbDeviceModel.SelectedItem == null || Convert.ToUInt32(cmbDeviceModel.SelectedValue) == 0)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.PleaseSelectDevType"));
                return;
            }

            int address;
            // The 1–255 range keeps the later byte cast lossless; for example "0" or "300" is
            // refused, while "12" passes and is stored as byte 12.
            if (int.TryParse(txtAddress.Value, out address) == false || address < 1 || address > 255)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.DevAddressInvild"));
                return;
            }

            // When the dialog is opened from _680SubDeviceSettingPage, this list omits the record
            // being edited, so keeping its own address passes while any other sub-device's address
            // is refused.
            if (m_OccupiedAddress.Contains(address))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.DevAddressHasBeUsed"));
                return;
            }

            if (String.IsNullOrEmpty(txtName.Text))
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("Common.PleaseInputDevName"));
                return;
            }

            // All fields are assigned only here, after every check, directly on the caller's
            // object.
            m_SubDeviceInfo.ModelID = Convert.ToUInt16(cmbDeviceModel.SelectedValue);
            m_SubDeviceInfo.Address = (byte)address;
            m_SubDeviceInfo.Name = txtName.Text;
            this.DialogResult = DialogResult.Yes;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.No;
        }
    }
}
