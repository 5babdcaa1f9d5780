/*
 * Reads and sets two listen ports on a server: Port1 through the C2000 message types and Port2
 * through the workstation ones. The constructor sends both read requests, and successful replies
 * overwrite the dependency property defaults that the bindings display. OK checks the input, sends
 * the C2000 port, and sends the workstation port only after the first is accepted. After the user
 * acknowledges the success message the dialog closes with OK. Every request method does nothing
 * when no communication object was supplied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LanraBex.Message;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// SetServerListenPortDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SetServerListenPortDialog : BasePopupDialog
    {
        /// <summary>
        /// Port1 shows the default 8000 until a successful read reply replaces it, and keeps it if
        /// the read fails.
        /// </summary>
        public readonly static DependencyProperty Port1Property =
            DependencyProperty.Register("Port1", typeof(int), typeof(SetServerListenPortDialog),
            new UIPropertyMetadata((int)8000));
        public int Port1
        {
            get { return (int)GetValue(Port1Property); }
            set { SetValue(Port1Property, value); }
        }

        /// <summary>
        /// Port2 likewise shows 9786 until the workstation read reply replaces it.
        /// </summary>
        public readonly static DependencyProperty Port2Property =
            DependencyProperty.Register("Port2", typeof(int), typeof(SetServerListenPortDialog),
            new UIPropertyMetadata((int)9786));
        public int Port2
        {
            get { return (int)GetValue(Port2Property); }
            set { SetValue(Port2Property, value); }
        }

        /// <summary>
        /// When this is null no request is sent, so OK with valid input neither shows a message nor
        /// closes the dialog, because the set callbacks never run.
        /// </summary>
        private LanraBexServerTcpCommunication m_Communication;
        public SetServerListenPortDialog(LanraBexServerTcpCommunication comm)
        {
            InitializeComponent();

            Header = MultiLanguageHelper.GetMultiLanguage("SetServerListenPortDialog.Header", this);
            m_Communication = comm;
            // The two reads are sent independently, and their replies may arrive in either order.
            GetListenC2000Port();
            GetListenWorkstationPort();
        }

        private void GetListenC2000Port()
        {
            if (m_Communication != null)
            {
                LanraBexMessageBag rcvBag = new LanraBexMessageBag((int)MessageType.GetListenC2000Port);
                m_Communication.SendMessageBag(rcvBag, (comm, rndMsg, sndMsg) =>
                {
                    // An error reply or an empty payload leaves the shown port unchanged, and no
                    // message is shown.
                    if (rndMsg.Head.ErrorCode == ResponseResult.Success && rndMsg.MessageData.Count > 0)
                    {
                        this.Port1 = (int)rndMsg.MessageData[0];
                    }
                }, 100000);
            }
        }

        private void GetListenWorkstationPort()
        {
            if (m_Communication != null)
            {
                LanraBexMessageBag rcvBag = new LanraBexMessageBag((int)MessageType.GetListenWorkstationPort);
                m_Communication.SendMessageBag(rcvBag, (comm, rndMsg, sndMsg) =>
                {
                    if (rndMsg.Head.ErrorCode == ResponseResult.Success && rndMsg.MessageData.Count > 0)
                    {
                        this.Port2 = (int)rndMsg.MessageData[0];
                    }
                }, 100000);
            }
        }

        private void SetListenC2000Port(Action<ResponseResult> action)
        {
            if (m_Communication != null)
            {
                LanraBexMessageBag rcvBag = new LanraBexMessageBag((int)MessageType.SetListenC2000Port);
                // Port1 is read when the request is built, so the value sent is the one bound at
                // the moment OK passed validation.
                rcvBag.MessageData.Add(Port1);
                m_Communication.SendMessageBag(rcvBag, (comm, rndMsg, sndMsg) =>
                {
                    // The callback passes the raw result code on and leaves judging success to the
                    // caller; a null action simply discards it.
                    if (action != null)
                    {
                        action(rndMsg.Head.ErrorCode);
                    }
                }, 100000);
            }
        }

        private void SetListenWorkstationPort(Action<ResponseResult> action)
        {
            if (m_Communication != null)
            {
                LanraBexMessageBag rcvBag = new LanraBexMessageBag((int)MessageType.SetListenWorkstationPort);
                rcvBag.MessageData.Add(Port2);
                m_Communication.SendMessageBag(rcvBag, (comm, rndMsg, sndMsg) =>
                {
                    if (action != null)
                    {
                        action(rndMsg.Head.ErrorCode);
                    }
                }, 100000);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order and report only the first problem: empty C2000 box, empty
            // client box, then each port at zero or below.
            if (txtPort1.Value == "")
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetServerListenPortDialog.PlsInputC2000Port", this));
            }
            else if (txtPort2.Value == "")
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetServerListenPortDialog.PlsInputClientPort", this));
            }
            else if (this.Port1 <= 0)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetServerListenPortDialog.ListenC2000PortError", this));
            }
            else if (this.Port2 <= 0)
            {
                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetServerListenPortDialog.ListenClientPortError", this));
            }
            else
            {
                // The workstation port is sent only if the C2000 port is accepted. If the second
                // request fails, this code does not undo the C2000 change already sent.
                SetListenC2000Port(success =>
                {
                    if (success == ResponseResult.Success)
                    {
                        SetListenWorkstationPort(success1 =>
                        {
                            if (success1 == ResponseResult.Success)
                            {
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetServerListenPortDialog.SettingSuccess", this), result =>
                                {
                                    // The dialog closes only from the message box callback, after
                                    // the user dismisses the success message.
                                    this.DialogResult = DialogResult.OK;
                                });
                            }
                            else
                            {
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetServerListenPortDialog.SettingClientPortFail", this) + WelneTro.Utility.MultiLanguage.Services.GetText(success1));
                            }
                        });
                    }
                    else
                    {
                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetServerListenPortDialog.SettingC2000PortFail", this) + WelneTro.Utility.MultiLanguage.Services.GetText(success));
                    }
                });
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without sending anything to the server.
            DialogResult = DialogResult.Cancel;
        }
    }
}
