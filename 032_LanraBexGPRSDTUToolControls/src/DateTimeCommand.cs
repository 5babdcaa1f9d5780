/*
 * Two device commands, one setting a remote unit's clock and one sending it an AT instruction,
 * each run over two transports: Execute goes through the TCP server handler and SerialExec through
 * a serial port client. Each path casts the argument list to device records, opens a dialog page,
 * and builds and sends a DTU message for the first record only when the page raises PageFinished.
 * Replies arrive on a callback and are checked by a leading status flag, where 0 means success.
 * Results are reported in message boxes posted to the UI dispatcher. The caller's completion
 * action runs on every early exit, after the TCP reply callback, or as the serial dialog's
 * callback.
 */
namespace LanraBex.GPRSDTUTool.Controls
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using WelneTro;
    using WelneTro.BaseService;
    using LanraBex.GPRSDTUService.DTUCommunication;
    using LanraBex.GPRSDTUService.WSCommunication;
    using LanraBex.Windows;

   /// <summary>
   /// Set-time command: the page supplies NowTime, which becomes the only data item of a DTU
   /// message with ID DTUM_0x0000FF83, addressed by the device serial number.
   /// </summary>
   public class DateTimeCommand:ICommand
    {
        #region ICommand 成员
        /// <summary>
        /// 执行命令-交给Server执行
        /// </summary>
        /// <param name="args"></param>
        /// <param name="tempHandler"></param>
        /// <param name="action"></param>
        public void Execute(IList args, TcpServerComHandler<WSMessageHead, WSMessageBag> tempHandler, System.Action action)
        {
            // Null arguments or no handler end the command at once, but the completion action is
            // still invoked so the caller's follow-up logic runs.
            if (args == null || tempHandler == null)
            {
                if (action != null)
                {
                    action();
                }
                return;
            }

            // Cast is deferred, so an element that is not a GPRSDTUDeviceInfo throws when Count()
            // first enumerates the sequence, not at this line.
            IEnumerable<GPRSDTUDeviceInfo> selectedItems = null;
            //对象转换
            selectedItems = args.Cast<GPRSDTUDeviceInfo>();

            //如果输入不为空而且数量大于0
            if (selectedItems != null && selectedItems.Count() > 0)
            {
                // Nothing is sent when the page opens; the send is built inside the PageFinished
                // handler, which captures both the selection and the page so it can read NowTime
                // and set DialogResult later.
                GPRS_DTU_DateTimePage dateTimePage = new GPRS_DTU_DateTimePage();
                // With several devices selected, ElementAt(0) picks the first and the rest are
                // ignored; with three selected, only the first receives the time.
                dateTimePage.PageFinished += (oj, oe) =>
                {
                    //只有一个设备的时候才可以设置远程设备的本地时间
                    GPRSDTUDeviceInfo deviceInfo = selectedItems.ElementAt(0);
                    // The outer WS message carries two data items in order: index 0 is the device
                    // serial number and index 1 the serialized DTU message.
                    WSMessageBag msgBag = new WSMessageBag((int)WSMessageID.WSM_0x00000001);
                    msgBag.MessageData.Add(deviceInfo.DeviceSerialNumber);

                    //将原消息封装到双向服务消息的正文相应区
                    DTUMessageBag dtuMsgBag = new DTUMessageBag((int)DTUMessageID.DTUM_0x0000FF83);
                    // The serial number goes both into the DTU header and into the outer message,
                    // so the device address appears at both layers.
                    dtuMsgBag.MessageBagHead.DeviceNumber = deviceInfo.DeviceSerialNumber;
                    //将要设置的时间添加进消息体
                    dtuMsgBag.MessageData.Add(dateTimePage.NowTime);
                    // The DTU message is turned into bytes only after its time item has been
                    // added, since these bytes are what the outer message carries.
                    msgBag.MessageData.Add(dtuMsgBag.ToBytes());
                    //发送消息并接收返回消息
                    tempHandler.Communicator.SendMessageBag(msgBag, (comm, rndmsg, sndMsg, isTimeout, userData) =>
                    {
                        // A reply is accepted only if it exists, its head reports success and it
                        // has at least two data items; anything else, including a null reply,
                        // shows the send-failure message.
                        if (rndmsg != null && rndmsg.MessageBagHead.IsSucceeded && rndmsg.MessageData.Count > 1)
                        {
                            // Index 1 of the reply is expected to hold the device's own DTU reply
                            // as bytes; the as-cast yields null for any other type, which leads to
                            // the no-response message.
                            byte[] senMsg = rndmsg.MessageData[1] as byte[];
                            if (senMsg != null && senMsg.Length > 0)
                            {
                                // If parsing returns null or a message without data, no message
                                // box is shown, but the completion action below still runs.
                                DTUMessageBag mesBag = DTUMessageBag.ParseFromBytes(senMsg);
                                if (mesBag != null && mesBag.MessageData.Count > 0)
                                {
                                    // Flag 0 means the device accepted the time; any other value,
                                    // for example 1, shows the failure message. Convert.ToInt32
                                    // throws if the item cannot be converted.
                                    int flag = Convert.ToInt32(mesBag.MessageData[0]);
                                    if (flag == 0)
                                    {
                                        // The callback may run off the UI thread, so the page and
                                        // the message box are touched only through the dispatcher;
                                        // DialogResult is set to OK only on success.
                                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            dateTimePage.DialogResult = DialogResult.OK;
                                            UiMessageBox.ShowDialog("设置时间成功");
                                        }));
                                    }
                                    else
                                    {
                                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            UiMessageBox.ShowDialog("设置时间失败");
                                        }));
                                    }
                                }
                            }
                            else
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    UiMessageBox.ShowDialog("设置时间未响应");
                                }));
                            }
                        }
                        else
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                UiMessageBox.ShowDialog("发送设置时间命令失败");
                            }));
                        }
                        // BeginInvoke only queues the UI work, so the completion action runs right
                        // away on the callback thread, not after the user dismisses the message
                        // box.
                        if (action != null)
                        {
                            action();
                        }
                    }, 30000, null);
                };

                // No close callback is passed here; in this path the completion action runs from
                // the reply callback instead.
                dateTimePage.ShowDialog(null, false, false);
            }
            else
            {
                //为空直接返回不执行命令
                if (action != null)
                {
                    action();
                }
            }
        }
        #endregion

        /// <summary>
        /// 新增设置时间命令，可处理上位机命令
        /// </summary>
        /// <param name="args"></param>
        /// <param name="serialPortClient"></param>
        /// <param name="paras"></param>
        /// <param name="action"></param>
        public  void SerialExec(IList args, DTUSerialPortClient serialPortClient, object paras, System.Action action)
        {
            // Serial variant: the same early exit as Execute, but the DTU message goes straight to
            // the port with no WS wrapper around it.
            if (args == null||serialPortClient==null)
            {
                if (action != null)
                {
                    action();
                }
                return;
            }

            IEnumerable<GPRSDTUDeviceInfo> selectedItems = null;
            //对象转换
            selectedItems = args.Cast<GPRSDTUDeviceInfo>();

            //如果输入不为空而且数量大于0
            if (selectedItems != null && selectedItems.Count() > 0)
            {
                //只有一个设备的时候才可以设置远程设备的本地时间
                GPRSDTUDeviceInfo deviceInfo = selectedItems.ElementAt(0);
                // Here the device is picked before the page opens, so the handler captures
                // deviceInfo rather than the sequence.
                GPRS_DTU_DateTimePage dateTimePage = new GPRS_DTU_DateTimePage();
                dateTimePage.PageFinished += (oj, oe) =>
                {
                    DTUMessageBag dtuMsgBag = new DTUMessageBag((int)DTUMessageID.DTUM_0x0000FF83);
                    dtuMsgBag.MessageBagHead.DeviceNumber = deviceInfo.DeviceSerialNumber;
                    //将要设置的时间添加进消息体
                    dtuMsgBag.MessageData.Add(dateTimePage.NowTime);
                    //发送回调
                    serialPortClient.SendMessage(dtuMsgBag, (mesBag) =>
                    {
                        // The serial callback receives the parsed DTU reply directly, so there is
                        // no success head or byte unwrapping; a null or empty reply shows the
                        // no-response message.
                        if (mesBag != null && mesBag.MessageData.Count > 0)
                        {
                            int flag = Convert.ToInt32(mesBag.MessageData[0]);
                            if (flag == 0)
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    dateTimePage.DialogResult = DialogResult.OK;
                                    UiMessageBox.ShowDialog("设置时间成功");
                                }));
                            }
                            else
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    UiMessageBox.ShowDialog("设置时间失败");
                                }));
                            }
                        }
                        else
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                UiMessageBox.ShowDialog("设置时间未响应");
                            }));
                        }
                    });
                };
                // In this path the completion action is passed to ShowDialog as its callback
                // rather than run from the reply handler.
                dateTimePage.ShowDialog((obj1, args1) => {
                   if (action != null)
                   {
                       action();
                   }
                }, false, false);
               
            }
            else
            {
                // Unlike Execute, an empty selection here also shows a device-not-found box before
                // the completion action runs.
                UiMessageBox.ShowDialog("未找到设备");
                //为空直接返回不执行命令
                if (action != null)
                {
                    action();
                }
            }
        }
    }

    /// <summary>
    /// AT command: the same flow as the set-time command, but the page supplies ATCode, the DTU
    /// message ID is DTUM_0x0000FF11, and a successful reply may carry the device's text answer at
    /// data index 2.
    /// </summary>
    public class ATCommand:ICommand
    {
        /// <summary>
        /// 执行命令-交给Server执行
        /// </summary>
        /// <param name="args"></param>
        /// <param name="tempHandler"></param>
        /// <param name="action"></param>
        public void Execute(IList args, TcpServerComHandler<WSMessageHead, WSMessageBag> tempHandler, System.Action action)
        {
            if (args == null || tempHandler == null)
            {
                if (action != null)
                {
                    action();
                }
                return;
            }

            IEnumerable<GPRSDTUDeviceInfo> selectedItems = null;
            //对象转换
            selectedItems = args.Cast<GPRSDTUDeviceInfo>();

            //如果输入不为空而且数量大于0
            if (selectedItems != null && selectedItems.Count() > 0)
            {
                GPRS_DTU_ATPage atPage = new GPRS_DTU_ATPage();
                atPage.PageFinished += (oj, oe) =>
                {
                    // Only the first selected device is addressed, chosen when the page finishes
                    // rather than when it opens.
                    GPRSDTUDeviceInfo deviceInfo = selectedItems.ElementAt(0);
                    WSMessageBag msgBag = new WSMessageBag((int)WSMessageID.WSM_0x00000001);
                    msgBag.MessageData.Add(deviceInfo.DeviceSerialNumber);

                    //将原消息封装到双向服务消息的正文相应区
                    DTUMessageBag dtuMsgBag = new DTUMessageBag((int)DTUMessageID.DTUM_0x0000FF11);
                    dtuMsgBag.MessageBagHead.DeviceNumber = deviceInfo.DeviceSerialNumber;
                    //将AT指令添加进消息体
                    dtuMsgBag.MessageData.Add(atPage.ATCode);
                    msgBag.MessageData.Add(dtuMsgBag.ToBytes());
                    //发送消息并接收返回消息
                    tempHandler.Communicator.SendMessageBag(msgBag, (comm, rndmsg, sndMsg, isTimeout, userData) =>
                    {
                        if (rndmsg != null && rndmsg.MessageBagHead.IsSucceeded && rndmsg.MessageData.Count > 1)
                        {
                            byte[] senMsg = rndmsg.MessageData[1] as byte[];
                            if (senMsg != null && senMsg.Length > 0)
                            {
                                DTUMessageBag mesBag = DTUMessageBag.ParseFromBytes(senMsg);
                                if (mesBag != null && mesBag.MessageData.Count > 0)
                                {
                                    int flag = Convert.ToInt32(mesBag.MessageData[0]);
                                    if (flag == 0)
                                    {
                                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            string msg = "";
                                            // Index 2, when present, holds the device's answer
                                            // text; with only two items the generic success text
                                            // is shown. A blank or whitespace-only answer also
                                            // falls back to the generic text.
                                            if (mesBag.MessageData.Count > 2)
                                            {
                                                msg = mesBag.MessageData[2].ToString();
                                            }
                                            atPage.DialogResult = DialogResult.OK;
                                            if (string.IsNullOrWhiteSpace(msg))
                                            {
                                                UiMessageBox.ShowDialog("发送AT指令成功");
                                            }
                                            else
                                            {
                                                UiMessageBox.ShowDialog(msg);
                                            }
                                        }));
                                    }
                                    else
                                    {
                                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            UiMessageBox.ShowDialog("发送AT指令失败");
                                        }));
                                    }
                                }
                            }
                            else
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    UiMessageBox.ShowDialog("发送AT指令未响应");
                                }));
                            }
                        }
                        else
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                UiMessageBox.ShowDialog("发送AT指令消息失败");
                            }));
                        }
                        // As in the set-time command, the completion action follows every reply
                        // outcome, without waiting for the queued message box.
                        if (action != null)
                        {
                            action();
                        }
                    }, 30000, null);
                };

                atPage.ShowDialog(null, false, false);
            }
            else
            {
                //为空直接返回不执行命令
                if (action != null)
                {
                    action();
                }
            }
        }

        public void SerialExec(IList args, DTUSerialPortClient serialPortClient, object paras, System.Action action)
        {
            if (args == null || serialPortClient==null)
            {
                if (action != null)
                {
                    action();
                }
                return;
            }

            IEnumerable<GPRSDTUDeviceInfo> selectedItems = null;
            //对象转换
            selectedItems = args.Cast<GPRSDTUDeviceInfo>();

            //如果输入不为空而且数量大于0
            if (selectedItems != null && selectedItems.Count() > 0)
            {
                // The device is fixed before the page opens, so the handler sends to the same
                // record however long the page stays open.
                GPRSDTUDeviceInfo deviceInfo = selectedItems.ElementAt(0);
                GPRS_DTU_ATPage atPage = new GPRS_DTU_ATPage();
                atPage.PageFinished += (oj, oe) =>
                {
                    DTUMessageBag dtuMsgBag = new DTUMessageBag((int)DTUMessageID.DTUM_0x0000FF11);
                    dtuMsgBag.MessageBagHead.DeviceNumber = deviceInfo.DeviceSerialNumber;
                    //将AT指令添加进消息体
                    dtuMsgBag.MessageData.Add(atPage.ATCode);
                    serialPortClient.SendMessage(dtuMsgBag, (mesBag) =>
                    {
                        if (mesBag != null && mesBag.MessageData.Count > 0)
                        {
                            int flag = Convert.ToInt32(mesBag.MessageData[0]);
                            if (flag == 0)
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    // Unlike the TCP path, the serial path shows index 2 as it is,
                                    // even when blank, and does not set the page's DialogResult on
                                    // success.
                                    if (mesBag.MessageData.Count > 2)
                                    {
                                        UiMessageBox.ShowDialog(mesBag.MessageData[2].ToString());
                                    }
                                    else
                                    {
                                        UiMessageBox.ShowDialog("发送AT指令成功");
                                    }
                                }));
                            }
                            else
                            {
                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    UiMessageBox.ShowDialog("发送AT指令失败");
                                }));
                            }
                        }
                        else
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                UiMessageBox.ShowDialog("发送AT指令未响应");
                            }));
                        }
                    });
                };

                // The completion action is tied to the dialog callback here, not to the serial
                // reply.
                atPage.ShowDialog((obj1, args1) =>
                {
                    if (action != null)
                    {
                        action();
                    }
                }, false, false);
            }
            else
            {
                // An empty selection reports device-not-found before the completion action runs,
                // as in the serial set-time command.
                UiMessageBox.ShowDialog("未找到设备");
                //为空直接返回不执行命令
                if (action != null)
                {
                    action();
                }
            }
        }
    }
}
