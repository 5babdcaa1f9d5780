/*
 * Shows and sets a delay value for each of the server's virtual COM ports. The dialog first gets
 * the port list and builds one row per port with delay 0. It then fetches the stored delays and
 * binds the rows to the grid. OK sends one setting request per row on a background thread, waiting
 * for each reply before sending the next, and records each row's result. The text box handlers let
 * only digits be typed or pasted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LanraBex.Message;
using LanraBex.Windows.Common;
using LanraBex.Windows.Controls;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// SetNetRelayTimeoutDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SetNetRelayTimeoutDialog : BasePopupDialog
    {
        private LanraBexServerTcpCommunication m_Communication = null;
        /// <summary>
        /// Rows keyed by port number; the grid shows these same DelayCompensationInfo instances, so
        /// edits made there change what OK sends.
        /// </summary>
        private Dictionary<int, DelayCompensationInfo> m_NetRelayTimeoutInfoList = new Dictionary<int, DelayCompensationInfo>();

        public SetNetRelayTimeoutDialog(LanraBexServerTcpCommunication communication)
        {
            InitializeComponent();
            this.Header = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("SetNetRelayTimeoutDialog.Header", this);
            m_Communication = communication;
            // Loading is asynchronous: the grid is filled only after both the port list and the
            // fetch reply have arrived.
            LoadNetRelayTimeoutInfo(communication);
        }

        private void LoadNetRelayTimeoutInfo(LanraBexServerTcpCommunication communication)
        {
            if (communication != null)
            {
                VirtualSerialPortManager manager = new VirtualSerialPortManager(communication);
                manager.GetAllVirtualSerialPort((List<int> lst) => 
                {
                    // A null or empty port list leaves the dictionary empty, so OK then sends
                    // nothing and still reports success.
                    if (lst != null && lst.Count > 0)
                    {
                        m_NetRelayTimeoutInfoList = new Dictionary<int, DelayCompensationInfo>();
                        foreach (int comid in lst)
                        {
                            if (!m_NetRelayTimeoutInfoList.ContainsKey(comid))
                            {
                                DelayCompensationInfo Info = new DelayCompensationInfo();
                                Info.ComId = comid;
                                // For example, port 3 becomes the row named COM3; its delay stays
                                // 0 until the fetch reply supplies one.
                                Info.ComName = "COM" + comid;
                                Info.DelayTime = 0;
                                m_NetRelayTimeoutInfoList.Add(comid, Info);
                            }
                        }

                        LanraBexMessageBag msgInfo = new LanraBexMessageBag((int)LanraBex.Message.MessageType.FetchNetRelayTimeout);
                        communication.SendMessageBag(msgInfo, (LanraBexServerTcpCommunication comm, LanraBexMessageBag rndMsg, LanraBexMessageBag sndMsg) =>
                            {
                                if (rndMsg.Head.ErrorCode == ResponseResult.SUCCESS)
                                {
                                    foreach (var value in rndMsg.MessageData as List<object>)
                                    {
                                        // Each reply item is read as a pair, with the port number
                                        // as key and the stored delay as value.
                                        KeyValuePair<int, int> keyValue = (KeyValuePair<int, int>)value;
                                        // Delays for ports that are not in the virtual port list
                                        // are ignored.
                                        if (m_NetRelayTimeoutInfoList.ContainsKey(keyValue.Key))
                                        {
                                            m_NetRelayTimeoutInfoList[keyValue.Key].DelayTime = keyValue.Value;
                                        }
                                    }
                                }
                                else
                                {
                                    UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("SetNetRelayTimeoutDialog.GetNetRelayTimeoutFail", this) + WelneTro.Utility.MultiLanguage.Services.GetText(rndMsg.Head.ErrorCode));
                                }
                                // This runs after both success and failure, so after a failed
                                // fetch the rows show delay 0.
                                dgvComList.ItemsSource = m_NetRelayTimeoutInfoList.Values.ToList<DelayCompensationInfo>();
                            }, 100000);
                    }
                });
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until the dispatched action in finally re-enables it, so
            // only one send run happens at a time.
            btnOK.IsEnabled = false;
            // The wait loop sleeps between polls, so it runs here rather than on the UI thread.
            Thread thread = new Thread(new ThreadStart(() =>
            {
                Exception error = null;
                try
                {
                    List<int> NetRelayTimeoutKeys = m_NetRelayTimeoutInfoList.Keys.ToList();
                    // i advances only in the reply callback, and end holds the index already sent.
                    // Trace: with i=0 and end=-1, row 0 is sent and end becomes 0. The loop then
                    // sleeps while i equals end, until the reply sets i to 1, and row 1 is sent.
                    // Requests therefore go out one at a time, in key order.
                    for (int i = 0, end = -1; i < NetRelayTimeoutKeys.Count; )
                    {
                        if (i != end)
                        {
                            end = i;
                            DelayCompensationInfo info = m_NetRelayTimeoutInfoList[NetRelayTimeoutKeys[i]];
                            LanraBexMessageBag msgInfo = new LanraBexMessageBag((int)LanraBex.Message.MessageType.SettingNetRalyTimeout);
                            (msgInfo.MessageData as List<object>).Add(info.ComId);
                            (msgInfo.MessageData as List<object>).Add(info.DelayTime);

                            m_Communication.SendMessageBag(msgInfo, (LanraBexServerTcpCommunication comm, LanraBexMessageBag rndMsg, LanraBexMessageBag sndMsg) =>
                            {
                                // A NoChange reply is shown as success, the same as SUCCESS.
                                if (rndMsg.Head.ErrorCode == ResponseResult.SUCCESS || rndMsg.Head.ErrorCode == ResponseResult.NoChange)
                                {
                                    info.OperationResult = WelneTro.Utility.MultiLanguage.Services.GetText(ResponseResult.SUCCESS);
                                }
                                else
                                {
                                    info.OperationResult = WelneTro.Utility.MultiLanguage.Services.GetText(rndMsg.Head.ErrorCode);
                                }
                                i++;
                            }, 100000);
                        }
                        Thread.Sleep(10);
                    }
                }
                catch (Exception ex)
                {
                    // This stops the remaining sends; rows not yet sent keep their previous result
                    // text.
                    error = ex;
                }
                finally
                {
                    // This runs on the UI thread and shows the success message, or the error
                    // message when the loop threw.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (error != null)
                        {
                            UiMessageBox.ShowDialog(error.Message);
                        }
                        else
                        {
                            // This message is shown even when some ports failed; each port's
                            // outcome appears only in its row's OperationResult.
                            UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("SetNetRelayTimeoutDialog.SettingSuccess", this));
                        }
                        btnOK.IsEnabled = true;
                    }));
                }
            }));
            thread.IsBackground = true;
            thread.Start();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // This is needed because WPF raises no PreviewTextInput for the space key, so
            // TextBox_PreviewTextInput cannot block it.
            if (e.Key == Key.Space) //禁用空格键
            {
                e.Handled = true;
            }
        }

        private void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                string str = (String)e.DataObject.GetData(typeof(String));
                // The whole pasted string is checked: for example, "120" passes, while "12a" or "1
                // 2" cancels the paste.
                if (!isNumberic(str))
                {
                    e.CancelCommand();//粘贴的内容含有非数字 则取消粘贴
                }
            }
            else
            {
                e.CancelCommand();//取消粘贴
            }
        }

        private bool isNumberic(string _string)
        {
            // Null or empty text counts as non-numeric, so an empty paste is cancelled.
            if (string.IsNullOrEmpty(_string))
            {
                return false;
            }

            foreach (char c in _string)
            {
                // Char.IsDigit accepts any Unicode decimal digit, not only 0-9; a minus sign or a
                // decimal point fails.
                if (!Char.IsDigit(c))
                    return false;
            }
            return true;
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed text, so only digit input reaches the box.
            e.Handled = !isNumberic(e.Text);
        }
    }
}
