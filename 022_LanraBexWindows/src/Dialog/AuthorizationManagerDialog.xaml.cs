/*
 * Shows the license the server currently holds and lets the user load a license file, preview it,
 * send it to the server, or save the current license to disk. The constructor requests the current
 * license info. Each reply arrives in a callback that fills the lists and text boxes and then
 * decides which controls are visible. Importing sends the file bytes to the server only to be
 * parsed, and keeps them in m_NewAuthorizationData so Update can send the same bytes with the
 * refresh command. A sync-modify message about the license object triggers a reload, and the
 * subscription to it is removed on Closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using WelneTro.UiMessage;
using WelneTro.UiObject;
using WelneTro.MessageCommonStruct;
using System.Windows.Forms;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// AuthorizationManagerDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AuthorizationManagerDialog : BasePopupDialog
    {
        /// <summary>
        /// Supplied by the caller and used for every request; the dialog subscribes to its
        /// MessageBagReceived event and must unsubscribe when closing.
        /// </summary>
        private WelneTro.UiMessage.UiServerTcpCommunication m_Communication;
        /// <summary>
        /// Raw license bytes from item 5 of the last successful read reply; stays null until such a
        /// reply arrives, and export writes it unchanged.
        /// </summary>
        private byte[] m_CurrentAuthorizationData;
        /// <summary>
        /// Bytes of an imported file that the server parsed successfully; a non-null value is what
        /// lets Update send anything.
        /// </summary>
        private byte[] m_NewAuthorizationData;

        public AuthorizationManagerDialog(WelneTro.UiMessage.UiServerTcpCommunication communication)
        {
            InitializeComponent();

            Header = MultiLanguageHelper.GetMultiLanguage("AuthorizationManagerDialog.AuthorizationManager", this);

            m_Communication = communication;
            // The reply to this first request comes through the send callback, not through
            // MessageBagReceived, so its order relative to the subscription below does not matter.
            GetCurrentAuthorizationInfo();
            communication.MessageBagReceived += Communicator_MessageBagReceived;
            Closing += AuthorizationManagerDialog_Closing;
        }

        /// <summary>
        /// Removes both handlers; otherwise the communication object keeps a reference to the
        /// closed dialog and keeps calling its handler.
        /// </summary>
        private void AuthorizationManagerDialog_Closing(object sender, CancelEventArgs e)
        {
            Closing -= AuthorizationManagerDialog_Closing;
            m_Communication.MessageBagReceived -= Communicator_MessageBagReceived;
        }

        private void Communicator_MessageBagReceived(object sender, MessageBagEventArgs e)
        {
            switch (e.MessageBag.CmdID)
            {
                case (int)MCType.SyncModify:
                    // In a sync-modify message, item 0 is the save mode and item 2 is the changed
                    // object.
                    UiObjectSaveMode mode = (UiObjectSaveMode)e.MessageBag.MessageData[0];
                    // Passes only when every bit set in mode is also set in Update, so a mode
                    // carrying any other bit is ignored.
                    if ((mode | UiObjectSaveMode.Update) == UiObjectSaveMode.Update)
                    {
                        UiNameObject obj = e.MessageBag.MessageData[2] as UiNameObject;
                        // The as cast gives null for any other item type; only the license module
                        // object causes a reload.
                        if (obj != null && obj.ObjectClassId == UiClassID.WelneTro && obj.Id == SingleObjectID.Module_AuthorizationLicense)
                        {
                            GetCurrentAuthorizationInfo();
                        }
                    }
                    break;
            }
        }


        /// <summary>
        /// Called after every successful read. A non-official license hides the dates and buttons,
        /// makes the lists taller (110 instead of 80), drops any pending imported license and
        /// narrows the dialog to 370.
        /// </summary>
        private void SetControlVisibility(bool isOfficialVersion)
        {
            var visb = isOfficialVersion ? Visibility.Visible : Visibility.Collapsed;
            spStartTime.Visibility = visb;
            spEndTime.Visibility = visb;
            btnExport.Visibility = visb;
            btnImport.Visibility = visb;
            btnUpdate.Visibility = visb;
            if (isOfficialVersion)
            {
                lvCurrWorkStationInfo.Height = 80;
                lvCurrObjectInfo.Height = 80;
            }
            else
            {
                lvCurrWorkStationInfo.Height = 110;
                lvCurrObjectInfo.Height = 110;
                // Clearing this makes btnUpdate_Click return early even if the hidden button were
                // clicked.
                m_NewAuthorizationData = null;
                btnUpdate.IsEnabled = false;
                newDataGroup.Visibility = Visibility.Collapsed;
                Width = 370;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = Windows.DialogResult.Cancel;
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (m_NewAuthorizationData == null)
            {
                return;
            }
            // Disabled while the request is in flight so it cannot be sent twice; the callback
            // re-enables it whatever the outcome.
            btnUpdate.IsEnabled = false;
            UiMessageBag sbag = new UiMessageBag((int)MCType.RefreshAuthorizationLicense, m_Communication.TopLevelServerNO);
            sbag.MessageData.Add(m_NewAuthorizationData);
            m_Communication.SendMessageBag(sbag, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag sndMsg)
            {
                btnUpdate.IsEnabled = true;
                // A null reply gets the generic failure text, while an error reply also shows the
                // text for its error code.
                if (rndMsg != null)
                {
                    if (WelneTro.MessageCommonStruct.ResultCodeEnumJudgeHelper.IsSucceeded(rndMsg.Head.ErrorCode))
                    {
                        // Re-reads the license so the current-license panel reflects what the
                        // server now holds.
                        GetCurrentAuthorizationInfo();
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("AuthorizationManagerDialog.RefreshLicSuccess", this), null);
                    }
                    else
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("AuthorizationManagerDialog.RefreshLicFailedReason", this) + Services.GetText(rndMsg.Head.ErrorCode), null);
                    }
                }
                else
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("AuthorizationManagerDialog.RefreshLicFailed", this), null);
                }
            });
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            // Import and export share the same localized file filter.
            dialog.Filter = MultiLanguageHelper.GetMultiLanguage("AuthorizationManagerDialog.LicFormat", this);
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // The bytes are not checked here; the server parses them, and
                    // GetSpecifyAuthorizationInfo reports whether that worked.
                    var data = System.IO.File.ReadAllBytes(dialog.FileName);
                    GetSpecifyAuthorizationInfo(data);
                }
                catch { }
            }
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            // Export works only after a successful read has stored the raw license bytes.
            if (m_CurrentAuthorizationData == null)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("AuthorizationManagerDialog.CannotGetLicInfo", this), null);
                return;
            }

            SaveFileDialog dialog = new SaveFileDialog();
            // Default name is License followed by today's date as eight digits, yyyyMMdd.
            dialog.FileName = $"License{DateTime.Now.ToString("yyyyMMdd")}";
            dialog.Filter = MultiLanguageHelper.GetMultiLanguage("AuthorizationManagerDialog.LicFormat", this);
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // FileMode.Create overwrites an existing file of the same name.
                    using (var fs = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write))
                    {
                        using (var bw = new BinaryWriter(fs))
                        {
                            // BinaryWriter.Write(byte[]) writes the bytes as they are, with no
                            // length prefix, so the file holds exactly the license data.
                            bw.Write(m_CurrentAuthorizationData);
                        }
                    }
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("AuthorizationManagerDialog.ExportLicSuccess", this), null);
                }
                catch (Exception ex)
                {
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("AuthorizationManagerDialog.ExportLicFailedReason", this) + ex.Message, null);
                }
            }
        }

        #region Get Info

        /// <summary>
        /// Reply layout used here: item 1 start date, item 2 end date, item 3 workstation limits,
        /// item 4 per-class object limits, item 5 raw bytes. The check Count &gt; 5 requires at
        /// least six items. A failed or short reply leaves the display as it was, without a
        /// message.
        /// </summary>
        private void GetCurrentAuthorizationInfo()
        {
            UiMessageBag sbag = new UiMessageBag((int)MCType.ReadAuthorizationLicenseInformation, m_Communication.TopLevelServerNO);
            m_Communication.SendMessageBag(sbag, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag sndMsg)
            {
                if (rndMsg != null && WelneTro.MessageCommonStruct.ResultCodeEnumJudgeHelper.IsSucceeded(rndMsg.Head.ErrorCode) && rndMsg.MessageData.Count > 5)
                {
                    lvCurrWorkStationInfo.Items.Clear();
                    lvCurrObjectInfo.Items.Clear();
                    var dt1 = (DateTime)rndMsg.MessageData[1];
                    var dt2 = (DateTime)rndMsg.MessageData[2];
                    txtCurrStartTime.Text = dt1.ToString("yyyy-MM-dd");
                    txtCurrEndTime.Text = dt2.ToString("yyyy-MM-dd");
                    foreach (var temp in (Dictionary<int, int>)rndMsg.MessageData[3])
                    {
                        // Every workstation entry gets the same label; a limit of -1 is shown as
                        // the no-limit text.
                        lvCurrWorkStationInfo.Items.Add(new KeyValuePair<string, string>(MultiLanguageHelper.GetMultiLanguage("AuthorizationManagerDialog.MonitorWorkstation", this), temp.Value == -1 ? MultiLanguageHelper.GetMultiLanguage("AuthorizationManagerDialog.NoLimit", this) : temp.Value.ToString()));
                    }
                    foreach (var temp in (Dictionary<int, int>)rndMsg.MessageData[4])
                    {
                        UiClassID classID = (UiClassID)temp.Key;
                        // Keys are class IDs, turned into display names; -1 again means no limit.
                        lvCurrObjectInfo.Items.Add(new KeyValuePair<string, string>(Services.GetText(classID), temp.Value == -1 ? MultiLanguageHelper.GetMultiLanguage("AuthorizationManagerDialog.NoLimit", this) : temp.Value.ToString()));
                    }
                    m_CurrentAuthorizationData = (byte[])rndMsg.MessageData[5];
                    bool isOfficialVersion = false;
                    // ToOADate returns 0 for DateTime.MinValue and for 1899-12-30, so an end date
                    // of either counts as not official.
                    if (dt2.Date.ToOADate() != 0)
                    {
                        isOfficialVersion = true;
                    }
                    SetControlVisibility(isOfficialVersion);
                }
            });
        }

        /// <summary>
        /// This reply is shifted by one compared with the read reply: items 0 to 3 hold the dates
        /// and the two limit maps, and Count &gt; 3 requires at least four. The bytes kept for
        /// Update are the caller's own data, not anything returned by the server.
        /// </summary>
        private void GetSpecifyAuthorizationInfo(byte[] data)
        {
            UiMessageBag sbag = new UiMessageBag((int)MCType.GetSpecifyAuthorizationLicenseInformation, m_Communication.TopLevelServerNO);
            sbag.MessageData.Add(data);
            m_Communication.SendMessageBag(sbag, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag sndMsg)
            {
                if (rndMsg != null && WelneTro.MessageCommonStruct.ResultCodeEnumJudgeHelper.IsSucceeded(rndMsg.Head.ErrorCode) && rndMsg.MessageData.Count > 3)
                {
                    lvNewWorkStationInfo.Items.Clear();
                    lvNewObjectInfo.Items.Clear();
                    txtNewStartTime.Text = ((DateTime)rndMsg.MessageData[0]).ToString("yyyy-MM-dd");
                    txtNewEndTime.Text = ((DateTime)rndMsg.MessageData[1]).ToString("yyyy-MM-dd");
                    foreach (var temp in (Dictionary<int, int>)rndMsg.MessageData[2])
                    {
                        lvNewWorkStationInfo.Items.Add(new KeyValuePair<string, string>(MultiLanguageHelper.GetMultiLanguage("AuthorizationManagerDialog.MonitorWorkstation", this), temp.Value == -1 ? MultiLanguageHelper.GetMultiLanguage("AuthorizationManagerDialog.NoLimit", this) : temp.Value.ToString()));
                    }
                    foreach (var temp in (Dictionary<int, int>)rndMsg.MessageData[3])
                    {
                        UiClassID classID = (UiClassID)temp.Key;
                        lvNewObjectInfo.Items.Add(new KeyValuePair<string, string>(Services.GetText(classID), temp.Value == -1 ? MultiLanguageHelper.GetMultiLanguage("AuthorizationManagerDialog.NoLimit", this) : temp.Value.ToString()));
                    }
                    // Stored only after the server has parsed the file, so Update can only send a
                    // license that parsed.
                    m_NewAuthorizationData = data;
                    btnUpdate.IsEnabled = true;
                    newDataGroup.Visibility = Visibility.Visible;
                    // Widened to 705 so the new-license group shows beside the current one;
                    // SetControlVisibility narrows it to 370.
                    Width = 705;
                }
                else
                {
                    // A null reply, an error code and a short reply all lead to this same message,
                    // and the earlier preview stays as it was.
                    UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("AuthorizationManagerDialog.GetLicFailed", this), null);
                }
            });
        }

        #endregion
    }
}
