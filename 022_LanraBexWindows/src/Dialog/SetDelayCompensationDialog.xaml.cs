/*
 * Shows the virtual serial ports of a server with a delay compensation value for each, loads those
 * values and writes them back one port at a time. Loading first asks VirtualSerialPortManager for
 * the port IDs and creates a row with delay 0 for each ID. It then requests the stored values,
 * fills in those it knows and binds the rows to the grid. Saving runs on a background thread that
 * sends one set request per port and waits for each reply before sending the next. Each port's
 * outcome is written into that row's OperationResult, and a summary is shown on the UI thread. The
 * text box handlers allow only digits to be typed or pasted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading;
using LanraBex.Windows.Common;
using LanraBex.Message;
using LanraBex.Entity;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Dialog
{
    /// <summary>
    /// SetDelayCompensationDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SetDelayCompensationDialog : BasePopupDialog
    {
        private LanraBexServerTcpCommunication m_Communication;
        /// <summary>
        /// Rows keyed by port ID; loading replaces the whole dictionary and saving walks its keys,
        /// so the grid and the save loop share the same row objects.
        /// </summary>
        private Dictionary<int, DelayCompensationInfo> m_DelayCompensationInfoList = new Dictionary<int, DelayCompensationInfo>();
        public SetDelayCompensationDialog(LanraBexServerTcpCommunication communication)
        {
            InitializeComponent();
          
            Header = MultiLanguageHelper.GetMultiLanguage("SetDelayCompensationDialog.Header", this);
            m_Communication = communication;
            LoadDelayCompensation(communication);
        }

        private void LoadDelayCompensation(LanraBexServerTcpCommunication communication)
        {
            if (communication != null)
            {
                VirtualSerialPortManager vpm = new VirtualSerialPortManager(communication);
                vpm.GetAllVirtualSerialPort(lst =>
                {
                    // If the server reports no ports, no delay request is sent and the grid is
                    // never given an ItemsSource.
                    if (lst != null && lst.Count > 0)
                    {
                        // Duplicate IDs are skipped, so a port list of 3, 3, 5 yields two rows,
                        // COM3 and COM5, each starting at delay 0.
                        m_DelayCompensationInfoList = new Dictionary<int, DelayCompensationInfo>();
                        foreach (int comId in lst)
                        {
                            if (!m_DelayCompensationInfoList.ContainsKey(comId))
                            {
                                DelayCompensationInfo info = new DelayCompensationInfo();
                                info.ComId = comId;
                                info.ComName = "COM" + comId;
                                info.DelayTime = 0;  //初始为0
                                m_DelayCompensationInfoList.Add(comId, info);
                            }
                        }

                        LanraBexMessageBag rcvBag = new LanraBexMessageBag((int)MessageType.GetDelayCompensation);
                        communication.SendMessageBag(rcvBag, (comm, rndMsg, sndMsg) =>
                        {
                            if (rndMsg.Head.ErrorCode == ResponseResult.Success)
                            {
                                foreach(object obj in rndMsg.MessageData)
                                {
                                    // Each reply item is read as a pair of port ID and delay.
                                    // Pairs for unknown IDs are ignored, and ports missing from
                                    // the reply keep delay 0.
                                    KeyValuePair<int, int> kp = (KeyValuePair<int, int>)obj;
                                    if (m_DelayCompensationInfoList.ContainsKey(kp.Key))
                                    {
                                        m_DelayCompensationInfoList[kp.Key].DelayTime = kp.Value;
                                    }
                                }
                            }
                            else
                            {
                                UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetDelayCompensationDialog.DelayCompensationFail", this) + WelneTro.Utility.MultiLanguage.Services.GetText(rndMsg.Head.ErrorCode));
                            }

                            // The grid is bound even after an error reply, so the ports still
                            // appear with their default delay of 0.
                            this.dgvComList.ItemsSource = m_DelayCompensationInfoList.Values.ToList();
                        }, 100000);
                    }
                });
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Disabled until the save thread's finally block re-enables it on the UI thread, so a
            // second save cannot start while one is running.
            btnOK.IsEnabled = false;
            Thread thd = new Thread(new ThreadStart(() =>
            {
                Exception error = null;
                try
                {
                    List<int> comIds = m_DelayCompensationInfoList.Keys.ToList();
                    int index = 0;
                    // previous remembers the last index sent, so each port is sent once. The loop
                    // then polls every 10 ms until the reply callback advances index. With three
                    // ports it sends index 0, waits for index to become 1, sends index 1, and so
                    // on.
                    int previous = -1;
                    while (index < comIds.Count)
                    {
                        if (index != previous)
                        {
                            previous = index;
                            DelayCompensationInfo info = m_DelayCompensationInfoList[comIds[index]];
                            LanraBexMessageBag rcvBag = new LanraBexMessageBag((int)MessageType.SetDelayCompensation);
                            rcvBag.MessageData.Add(info.ComId);
                            rcvBag.MessageData.Add(info.DelayTime);
                            m_Communication.SendMessageBag(rcvBag, (comm, rndMsg, sndMsg) =>
                            {
                                // A COM_INUTILIZABLE reply is shown in the row as the success
                                // text, the same as Success.
                                if (rndMsg.Head.ErrorCode == ResponseResult.Success || rndMsg.Head.ErrorCode == ResponseResult.COM_INUTILIZABLE)
                                {
                                    info.OperationResult = WelneTro.Utility.MultiLanguage.Services.GetText(ResponseResult.Success);
                                }
                                else
                                {
                                    info.OperationResult = WelneTro.Utility.MultiLanguage.Services.GetText(rndMsg.Head.ErrorCode);
                                }
                                index++;
                            }, 100000);
                        }

                        Thread.Sleep(10);
                    }
                }
                catch (Exception ex)
                {
                    // An exception stops the loop, so ports after the failing one are not sent.
                    error = ex;
                }
                finally
                {
                    // The outcome is marshalled through the Dispatcher because the message box and
                    // the button belong to the UI thread. The success message appears whenever no
                    // exception occurred, even if some rows show an error code in OperationResult.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (error != null)
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetDelayCompensationDialog.DelayCompensationFail", this) + error.Message);
                        }
                        else
                        {
                            UiMessageBox.ShowDialog(MultiLanguageHelper.GetMultiLanguage("SetDelayCompensationDialog.SettingSuccess", this));
                        }
                        btnOK.IsEnabled = true;
                    }));
                }
            }));
            // A background thread does not keep the process alive if the application exits
            // mid-save.
            thd.IsBackground = true;
            thd.Start();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is rejected at key-down, alongside the text-input and paste filters that keep
            // the field to digits.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // A paste goes through only if it carries string data made entirely of digits; any
            // other data format is cancelled.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (String)e.DataObject.GetData(typeof(string));
                if (!this.isNumberic(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private bool isNumberic(string _string)
        {
            // Null or empty text counts as non-numeric, and a single non-digit rejects the whole
            // string, so "12a" fails. char.IsDigit also accepts non-ASCII decimal digits.
            if (string.IsNullOrEmpty(_string))
            {
                return false;
            }
            foreach (char c in _string)
            {
                if (char.IsDigit(c) == false)
                {
                    return false;
                }
            }
            return true;
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Minus signs and decimal points are rejected, so typing can produce only non-negative
            // whole numbers.
            e.Handled = !this.isNumberic(e.Text);
        }
    }

    /// <summary>
    /// Grid row for one port. ComName, DelayTime and OperationResult raise PropertyChanged, so
    /// changes made in the load and save callbacks reach the grid; ComId does not.
    /// </summary>
    public class DelayCompensationInfo : INotifyPropertyChanged
    {
        private int m_ComId;
        public int ComId
        {
            get { return this.m_ComId; }
            set { this.m_ComId = value; }
        }

        private string m_ComName;
        public string ComName
        {
            get { return this.m_ComName; }
            set
            {
                this.m_ComName = value;
                this.OnPropertyChanged("ComName");
            }
        }

        private int m_DelayTime;
        public int DelayTime
        {
            get { return this.m_DelayTime; }
            set
            {
                this.m_DelayTime = value;
                this.OnPropertyChanged("DelayTime");
            }
        }

        private string m_OperationResult;
        public string OperationResult
        {
            get { return this.m_OperationResult; }
            set
            {
                this.m_OperationResult = value;
                this.OnPropertyChanged("OperationResult");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
