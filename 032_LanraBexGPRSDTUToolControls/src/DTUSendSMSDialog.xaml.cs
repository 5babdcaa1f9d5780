/*
 * Popup dialog that sends an SMS through a GPRS DTU device and shows SMS messages the device
 * reports back. Each constructor picks one transport: a TCP server handler that wraps DTU packets
 * inside WS message bags, or a direct serial port client. The field for the other transport stays
 * null. Each constructor subscribes to its transport's receive event, and the Closing handler
 * removes that subscription. Incoming SMS lists are prepended to txtReceived on the UI thread.
 * btnSend builds one 0xFF17 DTU packet, sends it over the TCP handler when present and otherwise
 * over the serial client, and reports success or failure in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using WelneTro;
using WelneTro.Communication;
using System.Windows.Threading;
using WelneTro.BaseService;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.Windows;
using LanraBex.GPRSDTUService.WSCommunication;

namespace LanraBex.GPRSDTUTool.Controls
{
    /// <summary>
    /// DTUSendSMSDialog.xaml 的交互逻辑
    /// </summary>
    public partial class DTUSendSMSDialog : BasePopupDialog
    {
        /// <summary>
        /// Set only by the TCP constructor; when it is non-null, btnSend sends through it and never
        /// reaches the serial client.
        /// </summary>
        private TcpServerComHandler<WSMessageHead, WSMessageBag> m_TcpCommunication = null;
        /// <summary>
        /// Set only by the serial constructor; btnSend uses it only when no TCP handler was given.
        /// </summary>
        private DTUSerialPortClient m_SerialPortClient = null;
        /// <summary>
        /// Its DeviceSerialNumber addresses every outgoing packet, so it must be non-null before
        /// Send is clicked.
        /// </summary>
        private GPRSDTUDeviceInfo m_CurrentDeviceInfo;

        public DTUSendSMSDialog(GPRSDTUDeviceInfo deviceInfo,TcpServerComHandler<WSMessageHead,WSMessageBag> tempHandler)
        {
            InitializeComponent();
            this.Header = "发送短信";
            this.Width = 500;
            this.Height = 400;
            m_CurrentDeviceInfo = deviceInfo;
            m_TcpCommunication = tempHandler;
            // With a null handler nothing is subscribed, and the serial field is also null on this
            // path, so Send builds a packet but sends nothing.
            if (m_TcpCommunication != null)
            {
                m_TcpCommunication.Communicator.MessageBagReceived += new EventHandler<MessageBagEventArgs<WSMessageHead, WSMessageBag>>(Communicator_MessageBagReceived);
            }
            // The subscriptions are dropped when the dialog closes; otherwise the communicator
            // would keep a reference to this dialog and keep writing into its text box.
            this.Closing += new System.ComponentModel.CancelEventHandler(DTUSendSMSDialog_Closing);
        }
        public DTUSendSMSDialog(GPRSDTUDeviceInfo deviceInfo,DTUSerialPortClient client)
        {
            InitializeComponent();
            this.Header = "发送短信";
            this.Width = 600;
            this.Height = 550;

            m_CurrentDeviceInfo = deviceInfo;
            m_SerialPortClient = client;
            if (m_SerialPortClient != null)
            {
                m_SerialPortClient.ReceivedMessage += new EventHandler<ReceivedDTUMessageEventArgs>(m_SerialPortClient_ReceivedMessage);
            }

            this.Closing += new System.ComponentModel.CancelEventHandler(DTUSendSMSDialog_Closing);
        }

        private void DTUSendSMSDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removing a freshly created delegate still works because delegate equality compares
            // target and method, so it matches the one added in the constructor.
            this.Closing -= new System.ComponentModel.CancelEventHandler(DTUSendSMSDialog_Closing);
            if (m_TcpCommunication != null)
            {
                m_TcpCommunication.Communicator.MessageBagReceived -= new EventHandler<MessageBagEventArgs<WSMessageHead, WSMessageBag>>(Communicator_MessageBagReceived);
            }

            if (m_SerialPortClient != null)
            {
                m_SerialPortClient.ReceivedMessage -= new EventHandler<ReceivedDTUMessageEventArgs>(m_SerialPortClient_ReceivedMessage);
            }
        }

        private void m_SerialPortClient_ReceivedMessage(object sender, ReceivedDTUMessageEventArgs e)
        {
            // Only packets with message id 0xFF19 whose first data item holds the SMS list are
            // shown; anything else is ignored without feedback.
            if (e != null && e.MessageBag != null && e.MessageBag.MessageBagHead.MsgID == 0xFF19 && e.MessageBag.MessageData.Count > 0)
            {
                List<KeyValuePair<string, string>> smsList = e.MessageBag.MessageData[0] as List<KeyValuePair<string, string>>;
                if (smsList != null)
                {
                    // BeginInvoke queues the text box update on the dialog's UI thread, whichever
                    // thread raised the receive event.
                    this.Dispatcher.BeginInvoke(new Action(() => {
                    string smsString = string.Empty;
                        foreach (KeyValuePair<string, string> item in smsList)
                        {
                            smsString = string.Format("号码：{0}\r\n内容：{1}\r\n\r\n",item.Key,item.Value);
                            // Each entry is inserted at position 0, so the newest text ends up on
                            // top: a list [A, B] shows B's block above A's.
                            this.txtReceived.Text = this.txtReceived.Text.Insert(0, smsString);
                        }
                    }));
                }
            }
        }

        private void Communicator_MessageBagReceived(object sender, MessageBagEventArgs<WSMessageHead, WSMessageBag> e)
        {
            // Accepts a WS bag with id 0x10001 that reports success; its second data item carries
            // the raw DTU packet bytes.
            if (e != null && e.MessageBag != null && e.MessageBag.MessageBagHead.MsgID == 0x10001 && e.MessageBag.MessageData.Count > 1 && e.MessageBag.MessageBagHead.IsSucceeded && e.MessageBag.MessageData.Count > 1)
            {
                byte[] msg = e.MessageBag.MessageData[1] as byte[];
                if (msg != null && msg.Length > 0)
                {
                    DTUMessageBag bag = DTUMessageBag.ParseFromBytes(msg);
                    // 65305 equals 0xFF19, the same id the serial handler accepts, so both
                    // transports feed the same SMS list format.
                    if (bag != null && bag.MessageBagHead.MsgID == 65305 && bag.MessageData.Count > 0)
                    {
                        List<KeyValuePair<string, string>> smsList = bag.MessageData[0] as List<KeyValuePair<string, string>>;
                        if (smsList != null)
                        {
                            this.Dispatcher.BeginInvoke(new Action(() => {
                                string smsString  = string.Empty;
                                foreach (KeyValuePair<string, string> item in smsList)
                                {
                                    smsString  = string.Format("号码：{0}\r\n内容：{1}\r\n\r\n", item.Key, item.Value);
                                    this.txtReceived.Text = this.txtReceived.Text.Insert(0, smsString );
                                }
                            }));
                        }
                    }
                }
            }
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(this.txtPhoneNumber.Text))
            {
                UiMessageBox.ShowDialog("号码不能为空!");
                return;
            }

            if (string.IsNullOrWhiteSpace(this.txtSend.Text))
            {
                UiMessageBox.ShowDialog("短信内容不能为空!");
                return;
            }

            // One DTU packet with id 0xFF17, carrying the trimmed phone number and text, is built
            // for both transports. The TCP path wraps its bytes, and the serial path sends it as
            // is.
            DTUMessageBag rBag = new DTUMessageBag(0xFF17);
            rBag.MessageBagHead.DeviceNumber = this.m_CurrentDeviceInfo.DeviceSerialNumber;
            rBag.MessageData.Add(this.txtPhoneNumber.Text.Trim());
            rBag.MessageData.Add(this.txtSend.Text.Trim());
            if (m_TcpCommunication != null)
            {
                // WS bag id 1 carries the target device serial number first and the DTU packet
                // bytes second, mirroring the layout read back from replies.
                WSMessageBag tempbag = new WSMessageBag(1);
                tempbag.MessageData.Add(this.m_CurrentDeviceInfo.DeviceSerialNumber);
                tempbag.MessageData.Add(rBag.ToBytes());
                // The callback receives the reply bag or a timeout flag; 30000 is passed as the
                // timeout argument and null as user data.
                m_TcpCommunication.Communicator.SendMessageBag(tempbag, (comm, rndMsg, sndMsg, isTimeOut, userData) =>
                {
                    bool isOK = false;
                    if (rndMsg != null && rndMsg.MessageBagHead.IsSucceeded && rndMsg.MessageData.Count > 1)
                    {
                        byte[] newData = rndMsg.MessageData[1] as byte[];
                        if (newData != null && newData.Length > 0)
                        {
                            DTUMessageBag bag = DTUMessageBag.ParseFromBytes(newData);
                            if (bag != null && bag.MessageData.Count > 0)
                            {
                                // The first data item of the reply must be a boxed byte, or the
                                // cast throws. 0 means sent; any other value, a missing reply or a
                                // timeout counts as failure.
                                byte result = (byte)bag.MessageData[0];
                                if (result == 0)
                                {
                                    isOK = true;
                                }
                            }
                        }
                    }
                    if (isOK)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            LanraBex.Windows.UiMessageBox.ShowDialog("发送成功!");
                        }));
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            LanraBex.Windows.UiMessageBox.ShowDialog("发送失败!");
                        }));
                    }
                }, 30000, null);
                // Returning here means the serial client is never used when a TCP handler exists.
                return;
            }

            if (m_SerialPortClient != null)
            {
                m_SerialPortClient .SendMessage(rBag, (rndBag) =>
                {
                    bool isOK = false;
                    if (rndBag != null && rndBag.MessageData.Count > 0)
                    {
                        // Same result rule as the TCP reply: a boxed byte of 0 means sent,
                        // anything else shows failure.
                        byte result = (byte)rndBag.MessageData[0];
                        if (result == 0)
                        {
                            isOK = true;
                        }
                    }
                    if(isOK)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            LanraBex.Windows.UiMessageBox.ShowDialog("发送成功!");
                        }));
                    }
                    else
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            LanraBex.Windows.UiMessageBox.ShowDialog("发送失败!");
                        }));
                    }
                });
            }
        
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = LanraBex.Windows.DialogResult .Close ;
        }


    }
}
