/*
 * Shows the virtual serial ports a device reports and lets the user read and write a network relay
 * timeout for each one. Construction first queries the port list, then fetches the current
 * timeouts into a dictionary keyed by port number, and binds the dictionary's values to the grid.
 * OK sends one set request per port on a background thread, waiting for each reply before sending
 * the next. Each reply's result is written back onto that port's item. The text box handlers keep
 * input to digits only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using LanraBex.Message;
using LanraBex.Windows;
using LanraBex.Windows.UiDataGridViewControl;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// SetNetRelayTimeoutDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SetNetRelayTimeoutDialog : BasePopupDialog
    {
        /// <summary>
        /// One entry per port number. The grid is bound to a copy of the values, so edits in the
        /// grid change these same objects, and OK reads them from here.
        /// </summary>
        private Dictionary<int, DelayCompensationInfo> m_NetRelayTimeoutInfoList = new Dictionary<int, DelayCompensationInfo>();

        /// <summary>
        /// Used for every query and set request; when it is null, nothing is loaded and the dialog
        /// stays empty.
        /// </summary>
        private LanraBexServerTcpCommunication m_Communication;

        /// <summary>
        /// Loading starts here, and results arrive later through callbacks. Until the timeout reply
        /// comes back, the grid has no items.
        /// </summary>
        public SetNetRelayTimeoutDialog(LanraBexServerTcpCommunication communication)
        {
            InitializeComponent();
            //设置标题
            this.Header = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("SetNetRelayTimeoutDialog.Header", this);
            this.m_Communication = communication;
            LoadNetRelayTimeoutInfo(communication); 
        }

        /// <summary>
        /// 加载设置项
        /// </summary>
        /// <param name="communication"></param>
        private void LoadNetRelayTimeoutInfo(LanraBexServerTcpCommunication communication)
        {
            if (communication != null)
            {
                //获取所有虚拟串口
                GetAllVirtualSerialPort((lst) =>
                {
                    if (lst != null && lst.Count > 0)
                    {
                        // The dictionary is replaced rather than cleared, so a port that is no
                        // longer reported does not keep an old entry.
                        this.m_NetRelayTimeoutInfoList = new Dictionary<int, DelayCompensationInfo>();
                        foreach (int comId in lst)
                        {
                            // Duplicate port numbers in the reply are skipped, so each port gets
                            // one item. Every item starts with a delay of 0.
                            if (!this.m_NetRelayTimeoutInfoList.ContainsKey(comId))
                            {
                                DelayCompensationInfo o = new DelayCompensationInfo();
                                o.ComId = comId;
                                o.ComName = "COM" + comId.ToString();
                                o.DelayTime = 0;
                                this.m_NetRelayTimeoutInfoList.Add(comId, o);
                            }
                        }
                        //获取虚拟串口的网络中继超时时间
                        LanraBexMessageBag msg = new LanraBexMessageBag(12);
                        // The reply is read as a list of key/value pairs. Pairs whose port is not
                        // in the dictionary are ignored, and ports missing from the reply keep 0.
                        // The grid is bound whether or not the request succeeds.
                        communication.SendMessageBag(msg, (comm, rndMsg, sndMsg) =>
                        {
                            if (rndMsg.Head.ErrorCode == LanraBex.Message.ResponseResult.Success)
                            {
                                foreach (KeyValuePair<int, int> info in (List<object>)rndMsg.MessageData)
                                {
                                    if (this.m_NetRelayTimeoutInfoList.ContainsKey(info.Key))
                                    {
                                        this.m_NetRelayTimeoutInfoList[info.Key].DelayTime = info.Value;
                                    }
                                }
                            }
                            else
                            {
                                // On failure the values are left at their defaults and the error
                                // text is shown. The grid is still filled afterwards.
                                UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("SetNetRelayTimeoutDialog.GetNetRelayTimeoutFail", this) + EnumHelper.GetText(rndMsg.Head.ErrorCode));
                            }
                            //显示
                            this.dgvComList.ItemsSource = this.m_NetRelayTimeoutInfoList.Values.ToList();
                        }, 100 * 1000);
                    }
                });
             }
        }

        #region 获取本机网口的虚拟串口

        /// <summary>
        /// 获取所有虚拟串口
        /// </summary>
        /// <param name="action"></param>
        private void GetAllVirtualSerialPort(Action<List<int>> action)
        {
            if (this.m_Communication != null)
            {
                // The callback always hands the action a list. On an error reply the list is
                // empty, and the caller then skips loading entirely.
                LanraBexMessageBag msg = new LanraBexMessageBag((int)LanraBex.Message.MessageId.QueryDeviceVirtualCOM_4);
                this.m_Communication.SendMessageBag(msg, (comm, rndMsg, sndMsg) =>
                {
                    List<int> lstCom = new List<int>();
                    if (rndMsg.Head.ErrorCode == LanraBex.Message.ResponseResult.Success)
                    {
                        //设置内容
                        foreach (KeyValuePair<int, int> msgData in (List<object>)rndMsg.MessageData)
                        {
                            // Entries whose value is 255 are left out. Only the keys of the other
                            // entries are returned, for example {1:0, 2:255, 3:1} gives [1, 3].
                            if (msgData.Value != 255)
                            {
                                lstCom.Add(msgData.Key);
                            }
                        }

                    }
                    if (action != null)
                    {
                        action(lstCom);
                    }
                }, 100 * 1000);
            }
        }
        #endregion

        #region 按钮事件
        /// <summary>
        /// 确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Disabled for the whole run so a second click cannot start another send loop. It is
            // re-enabled in the finally block.
            btnOK.IsEnabled = false;
            //设置网络中继超时时间
            Thread th = new Thread(new ThreadStart(() =>
            {
                Exception error = null;
                try
                {
                    // The port list is fixed once here, and each item is looked up by its key as
                    // the loop reaches it.
                    List<int> lstComId = this.m_NetRelayTimeoutInfoList.Keys.ToList();
                    // lastIndex starts at -1 so the first port is sent on the first pass. After
                    // that, a send happens only when the callback has moved index past lastIndex.
                    int index = 0, lastIndex = -1;
                    while (index < lstComId.Count)
                    {
                        if (index != lastIndex)
                        {
                            lastIndex = index;
                            // The closure captures this item, so each reply's result is written to
                            // the port that was sent, even though the loop variable changes.
                            DelayCompensationInfo info = this.m_NetRelayTimeoutInfoList[lstComId[index]];
                            LanraBexMessageBag msg = new LanraBexMessageBag((int)LanraBex.Message.MessageId.SetNetRelayTimeout_11);
                            ((List<object>)msg.MessageData).Add(info.ComId);
                            ((List<object>)msg.MessageData).Add(info.DelayTime);
                            m_Communication.SendMessageBag(msg, (comm, rndMsg, sndMsg) =>
                            {
                                //判断操作结果
                                if (rndMsg.Head.ErrorCode == LanraBex.Message.ResponseResult.Success || rndMsg.Head.ErrorCode == LanraBex.Message.ResponseResult.NoChange)
                                {
                                    // NoChange counts as success, so a port whose value was
                                    // already set shows the same text as one that was changed.
                                    info.OperationResult = EnumHelper.GetText(LanraBex.Message.ResponseResult.Success);
                                }
                                else
                                {
                                    info.OperationResult = EnumHelper.GetText(rndMsg.Head.ErrorCode);
                                }
                                // Moving index here releases the loop for the next port. Ports are
                                // therefore set strictly one at a time, in key order.
                                index++;
                            }, 100 * 1000);

                        }
                        // The loop polls every 10 ms while waiting for the reply that moves index
                        // forward.
                        Thread.Sleep(10);
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    // The result is shown on the UI thread through the dialog's dispatcher. The
                    // success message appears whenever no exception was thrown, even if some ports
                    // failed. Those failures show only in each item's OperationResult.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (error != null)
                        {
                            UiMessageBox.ShowDialog(error.Message);
                        }
                        else
                        {
                            UiMessageBox.ShowDialog(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("SetNetRelayTimeoutDialog.SettingSuccess", this));
                        }
                        btnOK.IsEnabled = true;
                    }));
                }
            }));
            // As a background thread it does not keep the process alive after the windows close.
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }
        #endregion

        #region 数值输入限制
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is rejected here on key down, separately from the digit check on text input.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 文本框输出验证
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {

            // A paste is kept only when it carries string data made entirely of digits. For
            // example, "300" passes, while "30 0" or "-5" is cancelled.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!isNumberic(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// 判断是否是数字
        /// </summary>
        /// <param name="_string"></param>
        /// <returns></returns>
        private bool isNumberic(string _string)
        {
            // Empty or null text counts as not numeric. Otherwise every character must pass
            // Char.IsDigit, which accepts Unicode decimal digits and not only 0–9.
            if (string.IsNullOrEmpty(_string))
            {
                return false;
            }
            foreach (Char c in _string)
            {
                if (!Char.IsDigit(c))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 数值输出验证
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops any typed text that is not all digits.
            e.Handled = !isNumberic(e.Text);
        }
        #endregion
    }
}
