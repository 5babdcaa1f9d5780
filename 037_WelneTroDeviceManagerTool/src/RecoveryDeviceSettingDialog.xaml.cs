/*
 * Collects a device model, MAC address and version for device recovery in a popup dialog. The
 * constructor builds the XAML tree first and only then fills the model combo box, because Init
 * writes to cmbModel, which exists only after InitializeComponent. OK runs three checks in order:
 * a model is chosen, the MAC text box accepts its value, and the MAC property splits on dots into
 * at least six parts. Only after all three pass does it set DialogResult to Yes, while Cancel
 * always sets No.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Entity;
using LanraBex.Windows;
using LanraBex.Windows.Common;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// RecoveryDeviceSettingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class RecoveryDeviceSettingDialog : LanraBex.Windows.BasePopupDialog
    {
        public RecoveryDeviceSettingDialog()
        {
            InitializeComponent();

            Init();
        }

        /// <summary>
        /// ModelId, MAC and Version are dependency properties, so they can take part in WPF
        /// binding; their defaults are 0 and empty strings.
        /// </summary>
        public static readonly DependencyProperty ModelIdProperty = DependencyProperty.Register("ModelId", typeof(int), typeof(RecoveryDeviceSettingDialog), new PropertyMetadata(0));
        public int ModelId
        {
            get { return (int)GetValue(ModelIdProperty); }
            set { SetValue(ModelIdProperty, value); }
        }

        public static readonly DependencyProperty MACProperty = DependencyProperty.Register("MAC", typeof(string), typeof(RecoveryDeviceSettingDialog), new PropertyMetadata(""));
        public string MAC
        {
            get { return (string)GetValue(MACProperty); }
            set { SetValue(MACProperty, value); }
        }

        public static readonly DependencyProperty VersionProperty = DependencyProperty.Register("Version", typeof(string), typeof(RecoveryDeviceSettingDialog), new PropertyMetadata(""));
        public string Version
        {
            get { return (string)GetValue(VersionProperty); }
            set { SetValue(VersionProperty, value); }
        }



        private void Init()
        {
            // Each item pairs a model id with its display name, so the combo box can show the name
            // while the id stays with the item.
            List<KeyValuePair< int, string>> listItem=new List<KeyValuePair<int,string>>();

            foreach (var config in LanraBex.Windows.Common.DeviceModelManager.Singleton.GetAllModelConfig())
            {
                listItem.Add(new KeyValuePair<int, string>(config.ModelId, config.DeviceModelName));
            }

            cmbModel.ItemsSource = listItem;
        }


        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (cmbModel.SelectedIndex < 0)
            {
                LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("RecoveryDeviceSettingDialo.PlsSelectModel", this));
                return;
            }

            //验证MAC是否正确
            if (!txtMAC.Verify(txtMAC.Value))
            {
                LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("RecoveryDeviceSettingDialo.MACError", this));
                return;
            }

            // A second check on the MAC property itself: it must have six or more non-empty
            // dot-separated parts. "00.1A.2B.3C.4D.5E" gives six and passes, "00.1A.2B" gives
            // three and fails, and doubled dots add no parts because empty entries are dropped.
            if (MAC.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Length < 6)
            {
                LanraBex.Windows.UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("RecoveryDeviceSettingDialo.MACError", this));
                return;
            }

            this.DialogResult = LanraBex.Windows.DialogResult.Yes;
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = LanraBex.Windows.DialogResult.No;
        }
    }
}
