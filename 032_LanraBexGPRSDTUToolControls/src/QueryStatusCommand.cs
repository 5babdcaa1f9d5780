/*
 * Queries one device's status, either through the network handler (Execute) or the serial port
 * client (SerialExec). Each path sends a DTU message carrying only the first selected device's
 * serial number in its header. A reply that parses is shown in DTUStatusDialog; otherwise a
 * failure box appears. The network path wraps the DTU bytes as item 1 of a WS message whose item 0
 * is the serial number, and reads the reply from item 1. Dialogs are posted to the dispatcher, and
 * the completion action runs from the reply callback on every outcome.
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
using LanraBex.Windows;
using System.Windows.Threading;
namespace LanraBex.GPRSDTUTool.Controls
{
    public class QueryStatusCommand : ICommand
    {
        /// <summary>
        /// 执行查询状态的命令
        /// </summary>
        /// <param name="args"></param>
        /// <param name="tempHandler"></param>
        /// <param name="action"></param>
        public void Execute(IList args, TcpServerComHandler<WSMessageHead, WSMessageBag> tempHandler, Action action)
        {
            // Each early exit still invokes the completion callback.
            if (args == null || tempHandler == null)
            {
                if (action != null)
                    action();
                return;
            }

            IEnumerable<WelneTro.GPRSDTUDeviceInfo> selectedItems = null;
            selectedItems = args.Cast<WelneTro.GPRSDTUDeviceInfo>();

            // Count() enumerates the lazy Cast, so a non-device element throws here; only the
            // first device is queried.
            if (selectedItems != null && selectedItems.Count() > 0)
            {
                //指定操作设备
                WelneTro.GPRSDTUDeviceInfo deviceInfo = selectedItems.ElementAt(0);
                //网站
                WSMessageBag msgBag = new WSMessageBag(1);
                msgBag.MessageData.Add(deviceInfo.DeviceSerialNumber);
                //DTU
                DTUMessageBag sndDTUmsgBag = new DTUMessageBag(0xFF09);
                sndDTUmsgBag.MessageBagHead.DeviceNumber = deviceInfo.DeviceSerialNumber;
                // The DTU message has no data items; the device is identified only by the header's
                // device number.
                msgBag.MessageData.Add(sndDTUmsgBag.ToBytes());
                //发送命令
                tempHandler.Communicator.SendMessageBag(msgBag, delegate(Communicator<WSMessageHead, WSMessageBag> comm, WSMessageBag rndmsg, WSMessageBag sndMsg, bool isTimeout, object userData)
                {
                    //执行UI操作
                    if (rndmsg != null && rndmsg.MessageBagHead.IsSucceeded && rndmsg.MessageData.Count > 1)
                    {
                        // The reply must exist, report success and have at least two items, and
                        // item 1 must be a non-empty byte array. Every failed check shows the same
                        // failure box.
                        byte[] resData = rndmsg.MessageData[1] as byte[];
                        if (resData != null && resData.Length > 0)
                        {
                            // Any message that parses is handed to the dialog as it is; no result
                            // code is checked, unlike the clear-password command.
                            DTUMessageBag mesBag = DTUMessageBag.ParseFromBytes(resData);
                            if (mesBag != null)
                            {
                                Application.Current.Dispatcher.BeginInvoke(
                                    (Action)(() =>
                                    {
                                        //查询设备状态成功
                                        DTUStatusDialog dlg = new DTUStatusDialog(mesBag);
                                        // With a null callback, nothing runs when the status
                                        // dialog closes.
                                        dlg.ShowDialog(null, false, false);
                                    }));
                            }
                            else
                            {
                                Application.Current.Dispatcher.BeginInvoke(
                                    (Action)(() =>
                                    {
                                        //查询设备状态失败
                                        UiMessageBox.ShowDialog("查询设备状态失败!");
                                    }));
                            }
                        }
                        else
                        {
                            Application.Current.Dispatcher.BeginInvoke(
                                (Action)(() =>
                                {
                                    //查询设备状态失败
                                    UiMessageBox.ShowDialog("查询设备状态失败!");
                                }));
                        }
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                //查询设备状态失败
                                UiMessageBox.ShowDialog("查询设备状态失败!");
                            }));
                    }

                    // This runs on the reply callback's thread, right after BeginInvoke posts the
                    // UI work, so the action can finish before the dialog or box appears.
                    if (action != null)
                        action();
                }, 30000, null);

            }
            else
            {
                if(action != null)
                    action();
            }
        }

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
                //指定操作设备
                WelneTro.GPRSDTUDeviceInfo deviceInfo = selectedItems.ElementAt(0);
                //组串口下发报文
                DTUMessageBag sndDTUmsgBag = new DTUMessageBag(0xFF09);
                // Over serial, the same message code and header device number are sent without any
                // WS wrapping.
                sndDTUmsgBag.MessageBagHead.DeviceNumber = deviceInfo.DeviceSerialNumber;
                
                //发送命令
                serialPortClient.SendMessage(sndDTUmsgBag, delegate(DTUMessageBag mesBag)
                {
                    //执行UI操作
                    if (mesBag != null)
                    {
                        // Only null is checked, so a reply with no data items still opens the
                        // status dialog.
                        Application.Current.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                //查询设备状态成功
                                DTUStatusDialog dlg = new DTUStatusDialog(mesBag);
                                dlg.ShowDialog(null, false, false);
                            }));
                    }
                    else
                    {
                        Application.Current.Dispatcher.BeginInvoke(
                            (Action)(() =>
                            {
                                //查询设备状态失败
                                UiMessageBox.ShowDialog("查询设备状态失败!");
                            }));
                    }

                    // As in Execute, the action runs on every reply outcome, possibly before the
                    // posted dialog is shown.
                    if (action != null)
                        action();
                });

            }
            else
            {
                // This box is shown directly, not through the dispatcher, so the caller must be on
                // the UI thread; the action runs only after it returns.
                UiMessageBox.ShowDialog("未找到设备");
                if (action != null)
                    action();
            }

        }

    }
}
