/*
 * Lets the user turn batch virtual serial port mapping on or off and pick the COM port it uses,
 * then sends that choice to the server. The constructor stores the connection and calls Init,
 * which posts work to the dispatcher. That work asks for every virtual port, fills the combo box
 * and only then asks for the current mapping state to preselect. Pressing OK disables the button
 * and sends the setting. RespondCallFunction either closes the dialog with OK or shows the error
 * and enables the button again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using LanraBex.Message;
using LanraBex.Windows.Common;
using LanraBex.Windows;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.DeviceManager
{
    /// <summary>
    /// BatchMappingSettingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class BatchMappingSettingDialog : BasePopupDialog
    {
        /// <summary>
        /// Connection passed in by the caller and used both by Init and by btnOK_Click. When it is
        /// null, Init still builds the port manager but OK sends nothing.
        /// </summary>
        LanraBexServerTcpCommunication m_Communication;

        public BatchMappingSettingDialog(LanraBexServerTcpCommunication communication)
        {
            InitializeComponent();
            this.Header = MultiLanguageHelper.GetMultiLanguage("BatchMappingSettingDialog.Header", this);
            this.m_Communication = communication;
            Init();
        }

        private void Init()
        {
            VirtualSerialPortManager portManager = new VirtualSerialPortManager(m_Communication);
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The binding query sits inside the list callback, so the combo box already
                    // has its items when SelectedValue is applied.
                    portManager.GetAllVirtualSerialPort(portList =>
                        {
                            List<KeyValuePair<int, string>> comNameList = new List<KeyValuePair<int, string>>();
                            foreach (int port in portList)
                            {
                                // Each port number is paired with its display name, for example 5
                                // becomes (5, "COM5").
                                KeyValuePair<int, string> kv = new KeyValuePair<int, string>(port, "COM" + port.ToString());
                                comNameList.Add(kv);
                            }
                            this.cmbCom.ItemsSource = comNameList;
                            portManager.GetC2000BindingVirtualSerialPort((isMapping, lanrabex, result) =>
                                {
                                    this.cbMapping.IsChecked = isMapping;
                                    this.cmbCom.SelectedValue = lanrabex;
                                });
                        });
                }));
            
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (m_Communication != null)
            {
                // A message goes out when mapping is unchecked or a port is selected. Unchecked
                // with no selection sends [0, 0], while checked with no selection only shows a
                // prompt.
                if (this.cbMapping.IsChecked != true || this.cmbCom.SelectedItem != null)
                {
                    LanraBexMessageBag msgBag = new LanraBexMessageBag((int)MessageType.VSP_BulkSettingMessageType);
                    msgBag.MessageData.Add(this.cbMapping.IsChecked.Value ? 1 : 0);
                    int lanrabex = 0;
                    if (this.cmbCom.SelectedValue != null)
                    {
                        lanrabex = (int)this.cmbCom.SelectedValue;
                    }
                    msgBag.MessageData.Add(lanrabex);
                    m_Communication.SendMessageBag(msgBag, RespondCallFunction, 100000);
                    // Stays disabled until RespondCallFunction reports a failure, so repeated
                    // clicks cannot send the setting twice while a reply is pending.
                    this.btnOK.IsEnabled = false;
                }
                else if (this.cbMapping.IsChecked.Value)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BatchMappingSettingDialog.PlsSelectMappingLanraBex", this));
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }

        /// <summary>
        /// Reply handler for the bulk setting message. On success it closes the dialog with OK.
        /// Otherwise it appends the text for the error code to the localized failure message and
        /// enables OK again so the user can retry.
        /// </summary>
        void RespondCallFunction(LanraBexServerTcpCommunication comm, LanraBexMessageBag rndMsg, LanraBexMessageBag sndMsg)
        {
            if (rndMsg.Head.ErrorCode == ResponseResult.Success)
            {
                this.DialogResult = LanraBex.Windows.DialogResult.OK;
            }
            else
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("BatchMappingSettingDialog.SettingFailReason", this) + Services.GetText(rndMsg.Head.ErrorCode));
                this.btnOK.IsEnabled = true;
            }
        }
    }
}
