/*
 * Edits per-serial-port delay compensation on the device. At construction it asks for all serial
 * ports and keeps those whose status is not Free, giving each a row with delay 0. It then asks for
 * the stored delays, fills in matching rows and binds the grid. OK sends one SetDelayCompensation
 * request per row, strictly one after another, on a background thread, and records each reply in
 * that row's OperationResult. Text box handlers limit the delay input to digits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using LanraBex.Windows;
using LanraBex.Message;
using LanraBex.Entity;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using WelneTro.Utility.MultiLanguage;
namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// SetDelayCompensationDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SetDelayCompensationDialog : BasePopupDialog
    {
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public SetDelayCompensationDialog(LanraBexServerTcpCommunication communication)
        {
            InitializeComponent();
            this.Header = MultiLanguageHelper.GetMultiLanguage("SetDelayCompensationDialog.Header", this);
            // The field must be set before loading because GetAllVirtualSerialPort uses it, while
            // LoadDelayCompensation checks only the parameter.
            m_Communication = communication;
            LoadDelayCompensation(communication);
        }
        #endregion
        #region 成员变量
        /// <summary>
        /// Keyed by port number; OK walks this dictionary, so it must hold the same rows the grid
        /// shows.
        /// </summary>
        private Dictionary<int, DelayCompensationInfo> m_DelayCompensationInfoList = new Dictionary<int, DelayCompensationInfo>();
        private LanraBexServerTcpCommunication m_Communication = null;
        #endregion
        #region 函数
        #region LoadDelayCompensation
        /// <summary>
        /// 加载延迟补偿数据
        /// </summary>
        private void LoadDelayCompensation(LanraBexServerTcpCommunication communication)
        {
            if (communication != null)
            {
                GetAllVirtualSerialPort((lst) =>
                    {
                        // With no non-free ports the grid is never bound and the dictionary stays
                        // empty; OK then sends nothing and reports success.
                        if (lst != null && lst.Count > 0)
                        {
                            m_DelayCompensationInfoList = new Dictionary<int, DelayCompensationInfo>();
                            foreach (var com in lst)
                            {
                                if (!m_DelayCompensationInfoList.ContainsKey(com))
                                {
                                    DelayCompensationInfo info = new DelayCompensationInfo();
                                    info.ComId = com;
                                    info.ComName = "COM" + com;
                                    info.DelayTime = 0;
                                    m_DelayCompensationInfoList.Add(com, info);
                                }
                            }
                            var bag = new LanraBexMessageBag(MessageId.GetDelayCompensation);
                            communication.SendMessageBag(bag, (comm, rndMsg, sndMsg) =>
                                {
                                    if (rndMsg.Head.ErrorCode == ResponseResult.Success)
                                    {
                                        foreach (KeyValuePair<int, int> item in rndMsg.MessageData)
                                        {
                                            // Delays reported for ports not in the list are
                                            // ignored.
                                            if (m_DelayCompensationInfoList.ContainsKey(item.Key))
                                            {
                                                m_DelayCompensationInfoList[item.Key].DelayTime = item.Value;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetDelayCompensationDialog.DelayCompensationFail", this) + EnumHelper.GetText(rndMsg.Head.ErrorCode));
                                    }
                                    // The grid is bound on failure too, in which case every row
                                    // shows delay 0.
                                    dgvComList.ItemsSource = m_DelayCompensationInfoList.Values.ToList();
                                });
                        }
                    });
            }
        }
        #endregion

        #region GetAllVirtualSerialPort
        /// <summary>
        /// 获取所有虚拟串口信息
        /// </summary>
        private void GetAllVirtualSerialPort(Action<List<int>> action)
        {
            if (m_Communication != null)
            {
                var bag = new LanraBexMessageBag(MessageId.GetAllSerialPort);
                m_Communication.SendMessageBag(bag, (comm, rndMsg, sndMsg) =>
                    {
                        List<int> lst = new List<int>();
                        // A failed reply yields an empty list, which LoadDelayCompensation treats
                        // as no ports.
                        if (rndMsg.Head.ErrorCode == ResponseResult.Success)
                        {
                            foreach (KeyValuePair<int, int> item in rndMsg.MessageData)
                            {
                                if (item.Value != (int)LanraBex.Entity.SerialPortStatus.Free)
                                {
                                    lst.Add(item.Key);
                                }
                            }
                        }
                        if (action != null)
                            action(lst);
                    });
            }
        }
        #endregion
        #endregion
        #region 事件
        #region btnOK_Clicked
        /// <summary>
        /// OK按钮被单击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until the finally block re-enables it on the UI thread, so
            // a second click cannot start an overlapping run.
            this.btnOK.IsEnabled = false;
            new Thread(() => 
            {
                Exception error = null;
                try
                {
                    var keys = m_DelayCompensationInfoList.Keys.ToList();
                    int i = 0;
                    int cindex = -1;
                    // i advances only inside the reply callback, and cindex records which index
                    // has already been sent, so each port is sent once and the next waits for the
                    // previous reply. With three ports: keys[0] is sent and the loop polls until
                    // the callback sets i to 1, then keys[1] is sent, and the loop ends when i
                    // reaches 3. If no reply comes, it keeps polling.
                    while (i < keys.Count)
                    {
                        if (i != cindex)
                        {
                            cindex = i;
                            // delay is declared inside the loop, so each callback updates its own
                            // row.
                            var delay = m_DelayCompensationInfoList[keys[i]];
                            var bag = new LanraBexMessageBag(MessageId.SetDelayCompensation);
                            bag.MessageData.Add(delay.ComId);
                            bag.MessageData.Add(delay.DelayTime);
                            m_Communication.SendMessageBag(bag, (comm, rndMsg, sndMsg) =>
                                {
                                    // NotAllow is shown as Success in the row.
                                    if (rndMsg.Head.ErrorCode == ResponseResult.Success || rndMsg.Head.ErrorCode == ResponseResult.NotAllow)
                                    {
                                        delay.OperationResult = EnumHelper.GetText(ResponseResult.Success);
                                    }
                                    else
                                    {
                                        delay.OperationResult = EnumHelper.GetText(rndMsg.Head.ErrorCode);
                                    }
                                    i++;
                                });//end m_Communication.SendMessageBag();
                        }
                        Thread.Sleep(10);
                    }
                }
                catch (Exception ex)
                {
                    // Only exceptions thrown here reach the message; per-port errors appear only
                    // in OperationResult, so the success message can show even when some rows
                    // failed.
                    error = ex;
                }
                finally
                {
                    // Message boxes and the button must be touched on the UI thread, hence the
                    // dispatcher.
                    this.Dispatcher.BeginInvoke(new Action(() => 
                    {
                        if (error != null)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetDelayCompensationDialog.DelayCompensationFail", this) + error.Message);
                        }
                        else
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetDelayCompensationDialog.SettingSuccess", this));
                        }
                        this.btnOK.IsEnabled = true;
                    }));
                }
            }) { IsBackground = true }.Start();
        }
        #endregion

        #region btnCancel_Clicked
        /// <summary>
        /// 取消按钮被单击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        } 
        #endregion
        #region 输入框验证
        /// <summary>
        /// 输入框预览空格按键
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Space does not raise PreviewTextInput, so it is blocked here instead.
                e.Handled = true;
            }
        }

        /// <summary>
        /// 拿到截取粘贴数据，验证是否能粘贴
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string tmp = (string)e.DataObject.GetData(typeof(string));
                if (!isNumberic(tmp))
                {
                    // Non-text or non-digit pastes are cancelled, so a pasted value cannot carry a
                    // sign or spaces.
                    e.CancelCommand();
                }
            }
            else
                e.CancelCommand();
        }

        /// <summary>
        /// 判断字符串是否是整型数字
        /// </summary>
        /// <param name="_string"></param>
        /// <returns></returns>
        private bool isNumberic(string _string)
        {
            // Empty text counts as not numeric. Char.IsDigit also accepts decimal digits from
            // other scripts.
            if (string.IsNullOrEmpty(_string))
            {
                return false;
            }
            foreach (Char c in _string)
            {
                if (!Char.IsDigit(c))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 输入框中输入数字以外的任意字符时，阻止输入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Each typed piece of text must be all digits, which rules out negative values.
            e.Handled = !isNumberic(e.Text);
        }
        #endregion
        #endregion
    }
}
