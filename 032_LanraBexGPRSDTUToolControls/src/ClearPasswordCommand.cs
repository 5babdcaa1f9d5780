/*
 * Clears the password on one device, either through the network handler (Execute) or through the
 * serial port client (SerialExec). Both paths take the first selected device and show a
 * clear-password page. When the page raises PageFinished, they build a DTU message holding the
 * device serial number and the page's ClearPassword. The network path also wraps that message's
 * bytes inside a WS message. In the reply, a first data item of 0 counts as success: the page's
 * result is set to OK and a success box is shown; any other outcome only shows a message box. All
 * dialog work is posted to the application dispatcher. The caller's action runs from the page's
 * ShowDialog callback, or at once when there is nothing to do.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WelneTro.BaseService;
using WelneTro.Communication;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.WSCommunication;
using System;
using System.Windows;
using System.Windows.Threading;
using LanraBex.Windows;

namespace LanraBex.GPRSDTUTool.Controls
{
    public class ClearPasswordCommand : ICommand
    {
        /// <summary>
        /// Nothing is sent when Execute is called. The request is built and sent only when the page
        /// raises PageFinished, so one page can send several requests if the event fires more than
        /// once.
        /// </summary>
        public void Execute(IList args, TcpServerComHandler<WSMessageHead, WSMessageBag> tempHandler, Action action)
        {
            // Each early exit still invokes the completion callback, so the caller gets it whether
            // or not any work is done.
            if (args == null || tempHandler == null)
            {
                if (action != null)
                    action();
                return;
            }

            IEnumerable<WelneTro.GPRSDTUDeviceInfo> selectedItems = null;
            // Cast is lazy and throws InvalidCastException for an element that is not a
            // GPRSDTUDeviceInfo. Count() below enumerates every element, so such an element makes
            // it throw there.
            selectedItems = args.Cast<WelneTro.GPRSDTUDeviceInfo>();

            // With an empty selection, the callback runs and no message is shown; SerialExec shows
            // a "not found" box in the same case.
            if (selectedItems != null && selectedItems.Count() > 0)
            {
                // The page is created and shown through BeginInvoke, so Execute returns before the
                // dialog appears and can be called off the UI thread.
                Application.Current.Dispatcher.BeginInvoke(
                    (Action)(() =>
                    {
                        GPRS_DTU_ClearPasswordPage dtupage = new GPRS_DTU_ClearPasswordPage();
                        // The handler picks the device by re-enumerating args at the moment the
                        // page finishes, not when Execute was called.
                        dtupage.PageFinished += delegate(object oj, EventArgs oe)
                        {
                            //清除网站登录密码
                            //指定操作设备
                            WelneTro.GPRSDTUDeviceInfo deviceInfo = selectedItems.ElementAt(0);
                            //组网站下发报文
                            WSMessageBag msgBag = new WSMessageBag(1);
                            // The WS payload layout is item 0 = serial number and item 1 =
                            // serialized DTU message; the reply is read back from index 1 in the
                            // same way.
                            msgBag.MessageData.Add(deviceInfo.DeviceSerialNumber);
                            //组DTU下发报文
                            DTUMessageBag sndDTUmsgBag = new DTUMessageBag(0xFF8B);
                            sndDTUmsgBag.MessageBagHead.DeviceNumber = deviceInfo.DeviceSerialNumber;
                            // The DTU message's only data item is the password text entered on the
                            // page; its header carries the same serial number as the WS message.
                            sndDTUmsgBag.MessageData.Add(dtupage.ClearPassword);
                            msgBag.MessageData.Add(sndDTUmsgBag.ToBytes());

                            tempHandler.Communicator.SendMessageBag(msgBag, delegate(Communicator<WSMessageHead, WSMessageBag> comm, WSMessageBag rndmsg, WSMessageBag sndMsg, bool isTimeout, object userData)
                            {
                                // The reply must exist, report success in its header and carry at
                                // least two items; otherwise a "send failed" box is shown. Item 1
                                // that is missing as a byte array or is empty gives a "no
                                // response" box instead.
                                if (rndmsg != null && rndmsg.MessageBagHead.IsSucceeded && rndmsg.MessageData.Count > 1)
                                {
                                    //判断回复网站报文是否合法
                                    if ((rndmsg.MessageData[1] as byte[]) != null && (rndmsg.MessageData[1] as byte[]).Length > 0)
                                    {
                                        // If parsing returns null or a message with no data items,
                                        // none of the branches below runs and no box is shown.
                                        DTUMessageBag recDTUMsgBag = DTUMessageBag.ParseFromBytes((rndmsg.MessageData[1] as byte[]));
                                        //判断下发的报文是否合法
                                        if (recDTUMsgBag != null && recDTUMsgBag.MessageData.Count > 0)
                                        {
                                            // The device's result code is the first data item. For
                                            // example, data [0] means success and [3] means
                                            // failure; the page's result is changed only on
                                            // success.
                                            Int32 resTag = Convert.ToInt32(recDTUMsgBag.MessageData[0]);

                                            if (resTag == 0)
                                            {
                                                Application.Current.Dispatcher.BeginInvoke(
                                                    (Action)(() =>
                                                    {
                                                        dtupage.DialogResult = Windows.DialogResult.OK;
                                                        UiMessageBox.ShowDialog("清除密码成功");
                                                    }));
                                            }
                                            else
                                                Application.Current.Dispatcher.BeginInvoke(
                                                (Action)(() =>
                                                {
                                                    UiMessageBox.ShowDialog("清除密码失败");
                                                }));
                                        }
                                    }
                                    else
                                        Application.Current.Dispatcher.BeginInvoke(
                                                (Action)(() =>
                                                {
                                                    UiMessageBox.ShowDialog("清除密码未响应");
                                                }));
                                }
                                else
                                    Application.Current.Dispatcher.BeginInvoke(
                                         (Action)(() =>
                                         {
                                             UiMessageBox.ShowDialog("发送清除密码命令失败");
                                         }));
                            }, 30000, null);

                        };
                        // The completion action is tied to the dialog's state-change callback, not
                        // to the reply, so it can run before or after a reply arrives.
                        dtupage.ShowDialog(delegate(Object obj1, UiWindowStateChangedEventArgs args1)
                        {
                            if (action != null)
                                action();
                        }, false, false);
                    }));
            }
            else
            {
                if (action != null)
                    action();
            }
        }

        //serial port
        /// <summary>
        /// 发送串口消息的方法
        /// </summary>
        /// <param name="args"></param>
        /// <param name="serialPortClient"></param>
        /// <param name="action"></param>
        public void SerialExec(IList args, DTUSerialPortClient serialPortClient, Object paras, Action action)
        {
            if (args == null || serialPortClient == null)
            {
                if (action != null)
                    action();
                return;
            }

            IEnumerable<WelneTro.GPRSDTUDeviceInfo> selectedItems = null;
            selectedItems = args.Cast<WelneTro.GPRSDTUDeviceInfo>();

            if (selectedItems != null && selectedItems.Count() > 0)
            {
                // Unlike Execute, the device is fixed here, before the page is shown, so later
                // changes to args do not affect which device is addressed.
                WelneTro.GPRSDTUDeviceInfo deviceInfo = selectedItems.ElementAt(0);
                
                GPRS_DTU_ClearPasswordPage dtupage = new GPRS_DTU_ClearPasswordPage();
                dtupage.PageFinished += delegate(object oj, EventArgs oe)
                {
                    //清除网站登录密码
                    //指定操作设备
                    //组串口下发报文
                    DTUMessageBag sndDTUmsgBag = new DTUMessageBag(0xFF8B);
                    sndDTUmsgBag.MessageBagHead.DeviceNumber = deviceInfo.DeviceSerialNumber;
                    sndDTUmsgBag.MessageData.Add(dtupage.ClearPassword);

                    // Over serial, the bare DTU message is sent and the reply arrives as a DTU
                    // message. A null reply or one with no data items gives the "no response" box.
                    serialPortClient.SendMessage(sndDTUmsgBag, delegate(DTUMessageBag mesBag)
                    {
                        if (mesBag != null && mesBag.MessageData.Count > 0)
                        {
                            // The result rule is the same as the network path: 0 sets the page to
                            // OK and shows success, and any other code shows failure.
                            Int32 resTag = Convert.ToInt32(mesBag.MessageData[0]);
                            if (resTag == 0)
                            {
                                Application.Current.Dispatcher.BeginInvoke(
                                    (Action)(() =>
                                    {
                                        dtupage.DialogResult = Windows.DialogResult.OK;
                                        UiMessageBox.ShowDialog("清除密码成功");
                                    }));
                            }
                            else
                                Application.Current.Dispatcher.BeginInvoke(
                                                (Action)(() =>
                                                    {
                                                        UiMessageBox.ShowDialog("清除密码失败");
                                                    }));
                        }
                        else
                            Application.Current.Dispatcher.BeginInvoke(
                                    (Action)(() =>
                                    {
                                        UiMessageBox.ShowDialog("清除密码未响应");
                                    }));
                    });


                };
                dtupage.ShowDialog(delegate(Object obj1, UiWindowStateChangedEventArgs args1)
                {
                    if (action != null)
                        action();
                }, false, false);

            }
            else
            {
                // This box is called directly, not through the dispatcher, so it runs on the
                // caller's thread before the completion action.
                UiMessageBox.ShowDialog("未找到设备");
                if (action != null)
                    action();
            }

        }
    }
}
