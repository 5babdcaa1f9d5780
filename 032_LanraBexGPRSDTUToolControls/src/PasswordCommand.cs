/*
 * Changes the password of one selected GPRS DTU device, either through a server connection or
 * directly over a serial port. Each entry point takes the selected items, opens a password page
 * for the first one, and sends a 0xFF81 DTU message with the old and new password when the page
 * reports it is finished. The device's reply status picks a message box, and only status 0 marks
 * the page as successful. The caller's action runs when the page's window state changes, or at
 * once when there is nothing to do, so the caller learns when the command is over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using WelneTro;
using WelneTro.BaseService;
using WelneTro.Communication;

using LanraBex.Windows;

using LanraBex.GPRSDTUService.Processing;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.WSCommunication;

namespace LanraBex.GPRSDTUTool.Controls
{
    /// <summary>
    /// 密码修改接口
    /// </summary>
    public class PasswordCommand : ICommand
    {
        /// <summary>
        /// 通过TB服务进行控制
        /// </summary>
        /// <param name="args">GPRSDTUDeviceInfo的集合</param>
        public void Execute(IList args, TcpServerComHandler<WSMessageHead, WSMessageBag> tempHandler, Action action)
        {
            // With no items or no server handler, nothing is sent. The action still runs so that
            // the caller is not left waiting.
            if (args == null || tempHandler == null)
            {
                if (action != null)
                {
                    action();
                }
                return;
            }
            IEnumerable<GPRSDTUDeviceInfo> selectedItems = null;
            // args must hold only GPRSDTUDeviceInfo items. Cast is lazy, so a mismatched item
            // throws InvalidCastException when Count() enumerates the list.
            selectedItems = args.Cast<GPRSDTUDeviceInfo>();
            if (selectedItems != null && selectedItems.Count() > 0)
            {
                // The page is built and shown through BeginInvoke, so Execute returns before the
                // dialog appears.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    GPRS_DTU_PasswordPage passwordPage = new GPRS_DTU_PasswordPage();
                    // The send happens in PageFinished, not after ShowDialog. The user can
                    // therefore retry from the same page after a failed attempt.
                    passwordPage.PageFinished += new EventHandler<EventArgs>((oj, oe) =>
                    {
                        // Only the first selected device is changed, even when more are selected.
                        GPRSDTUDeviceInfo deviceInfo = selectedItems.ElementAt(0);
                        // The WS message holds the device serial number at index 0 and the DTU
                        // bytes at index 1, which is where the reply's DTU bytes are read from.
                        WSMessageBag msg = new WSMessageBag(1);
                        msg.MessageData.Add(deviceInfo.DeviceSerialNumber);
                        DTUMessageBag dtuBag = new DTUMessageBag(0xFF81);
                        dtuBag.MessageBagHead.DeviceNumber = deviceInfo.DeviceSerialNumber;
                        dtuBag.MessageData.Add(passwordPage.OldPassword);
                        dtuBag.MessageData.Add(passwordPage.NewPassword);
                        msg.MessageData.Add(dtuBag.ToBytes());
                        // The callback gets no thread guarantee here, so every UI action inside it
                        // is queued through the application dispatcher. The reply timeout is 30000
                        // ms.
                        tempHandler.Communicator.SendMessageBag(msg, new MessageBagResponseCallback<WSMessageHead, WSMessageBag>((comm, rndmsg, sndMsg, isTimeout, userData) =>
                        {
                            // A missing reply, a failed flag or fewer than two items all show the
                            // "send failed" message.
                            if (rndmsg != null && rndmsg.MessageBagHead.IsSucceeded && rndmsg.MessageData.Count > 1)
                            {
                                byte[] bs = rndmsg.MessageData[1] as byte[];
                                if (bs != null && bs.Length > 0)
                                {
                                    DTUMessageBag response = DTUMessageBag.ParseFromBytes(bs);
                                    // A reply that parses to null or carries no data items shows
                                    // no message at all.
                                    if (response != null && response.MessageData.Count > 0)
                                    {
                                        Int32 sta = Convert.ToInt32(response.MessageData[0]);
                                        // Status 0 marks the page's DialogResult as Success and
                                        // reports the change. Any other status only shows the
                                        // failure message.
                                        if (sta == 0)
                                        {
                                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                passwordPage.DialogResult = DialogResult.Success;
                                                UiMessageBox.ShowDialog("修改密码成功");

                                            }));
                                        }
                                        else
                                        {
                                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                            {
                                                UiMessageBox.ShowDialog("修改密码失败");
                                            }));
                                        }
                                    }
                                }
                                else
                                {
                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        UiMessageBox.ShowDialog("修改密码未响应");
                                    }));
                                }
                            }
                            else
                            {
                                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    UiMessageBox.ShowDialog("发送修改密码命令失败");
                                }));
                            }
                        }), 30000, null);
                    });
                    // The action passed to ShowDialog runs when the page's window state changes,
                    // not when the reply arrives. It can therefore run before or after the
                    // password result is shown.
                    passwordPage.ShowDialog(new EventHandler<UiWindowStateChangedEventArgs>((obj1, args1) =>
                    {
                        if (action != null)
                        {
                            action();
                        }
                    }), false, false);
                }));
            }
            else
            {
                if (action != null)
                {
                    action();
                }
            }
        }

        /// <summary>
        /// This is the serial-port form of Execute, and it sends the same 0xFF81 message without a
        /// WS wrapper. The paras argument is not read. Unlike Execute, the page is created and
        /// shown directly in this call, not through the dispatcher.
        /// </summary>
        public void SerialExec(IList args, DTUSerialPortClient serialPortClient, object paras, Action action)
        {
            // A null item list or client ends the command at once, and the action still runs.
            if (args == null || serialPortClient == null)
            {
                if (action != null)
                {
                    action();
                }
                return;
            }
            IEnumerable<GPRSDTUDeviceInfo> selectedItems = null;
            selectedItems = args.Cast<GPRSDTUDeviceInfo>();
            if (selectedItems != null && selectedItems.Count() > 0)
            {
                // The device is chosen before the page opens, so the first selected item is fixed
                // for all attempts made from this page.
                GPRSDTUDeviceInfo deviceInfo = selectedItems.ElementAt(0);
                GPRS_DTU_PasswordPage passwordPage = new GPRS_DTU_PasswordPage();
                passwordPage.PageFinished += new EventHandler<EventArgs>((oj, oe) =>
                {
                    DTUMessageBag msg = new DTUMessageBag(0xFF81);
                    msg.MessageBagHead.DeviceNumber = deviceInfo.DeviceSerialNumber;
                    msg.MessageData.Add(passwordPage.OldPassword);
                    msg.MessageData.Add(passwordPage.NewPassword);
                    // Over serial, the reply is already a DTU message, so its first data item is
                    // the status and no unwrapping is needed.
                    serialPortClient.SendMessage(msg, new Action<DTUMessageBag>((mesBag) =>
                    {
                        // A null reply or one without data items shows the "no response" message.
                        if (mesBag != null && mesBag.MessageData.Count > 0)
                        {
                            Int32 tempV = Convert.ToInt32(mesBag.MessageData[0]);
                            if (tempV == 0)
                            {
                                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    passwordPage.DialogResult = DialogResult.Success;
                                    UiMessageBox.ShowDialog("修改密码成功");

                                }));
                            }
                            else
                            {
                                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    UiMessageBox.ShowDialog("修改密码失败");
                                }));
                            }
                        }
                        else
                        {
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                UiMessageBox.ShowDialog("修改密码未响应");
                            }));
                        }
                    }));
                });
                // As in Execute, the caller's action is tied to the page's window state and not to
                // the serial reply.
                passwordPage.ShowDialog(new EventHandler<UiWindowStateChangedEventArgs>((obj1, args1) =>
                {
                    if (action != null)
                    {
                        action();
                    }
                }), false, false);
            }
            else
            {
                // An empty selection is reported to the user here. Execute, in the same case,
                // returns without a message.
                UiMessageBox.ShowDialog("未找到设备");
                if (action != null)
                {
                    action();
                }
            }
        }
    }
}
