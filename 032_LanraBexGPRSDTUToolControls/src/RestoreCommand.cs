/*
 * Implements the restore-factory-settings command for a selected GPRS DTU, over either a TCP
 * server handler or a serial port client. Both paths open a password page. When the page raises
 * PageFinished, the code sends a DTU frame with the entered old password and the first selected
 * device's serial number. The reply's first data value decides the outcome, with 0 meaning
 * success. On success the page ends with OK; on any other reply it stays open, and the caller's
 * action runs from the page's close callback. In the TCP path the DTU frame travels as bytes
 * inside a WSM_0x00000001 wrapper, and UI work from reply callbacks is posted to the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using WelneTro;
using WelneTro.BaseService;
using WelneTro.Communication;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.WSCommunication;

namespace LanraBex.GPRSDTUTool.Controls
{
    public class RestoreCommand : ICommand
    {
        /// <summary>
        /// 恢复出厂设置请求的DTU消息ID（原名DTUFunctionCode.RestoreFactoryData）。本仓库没有给出它的值，这里取消息体为8字节文本（旧密码）的0xFF85
        /// </summary>
        private const int RestoreMsgID = DTUMessageID.DTUM_0x0000FF85;

        #region ICommand 成员

        /// <summary>
        /// Calls action directly on null input or an empty selection; otherwise action is left to
        /// the password page's close callback. Every item in args must be a GPRSDTUDeviceInfo. Cast
        /// is lazy, so a wrong item throws at Count() or ElementAt, not at the Cast call.
        /// </summary>
        public void Execute(System.Collections.IList args, WelneTro.BaseService.TcpServerComHandler<WSMessageHead, WSMessageBag> tempHandler, System.Action action)
        {
            #region 参数判断

            //参数判断
            if (args == null || tempHandler == null)
            {
                if (action != null)
                {
                    action();
                }
                return;
            }

            //得到当前选择列表
            var selectedItems = args.Cast<GPRSDTUDeviceInfo>();
            //当前选择设备列表不为空，而且
            if (selectedItems != null && selectedItems.Count() > 0)
            {
                // The page is built and shown through the UI dispatcher, so Execute returns before
                // the user answers. The return below skips the trailing action call.
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        //发送恢复出厂设置命令
                        GPRS_DTU_PasswordPage passwordPage = new GPRS_DTU_PasswordPage();
                        passwordPage.Header = MultiLanguageHelper.GetMultiLanguage("GPRS_DTU_PortPage.RestoreCommand",typeof(GPRS_DTU_PasswordPage));
                        passwordPage.OldPasswordTitle = MultiLanguageHelper.GetMultiLanguage("GPRS_DTU_PortPage.OldPassword", typeof(GPRS_DTU_PasswordPage));
                        passwordPage.IsVerifyPassword = true;
                        // Each PageFinished builds and sends a new frame. Only the first selected
                        // device is addressed, and ElementAt runs here against args as it is when
                        // the handler fires.
                        passwordPage.PageFinished += (oj, oe) =>
                        {
                            GPRSDTUDeviceInfo deviceInfo = selectedItems.ElementAt(0);
                            // Wrapper layout puts the target serial number in item 0 and the
                            // serialized DTU frame in item 1. The reply is read with the same
                            // layout, its DTU frame at index 1.
                            WSMessageBag packetBag = new WSMessageBag((int)WSMessageID.WSM_0x00000001);
                            packetBag.MessageData.Add(deviceInfo.DeviceSerialNumber);
                            DTUMessageBag pBag = new DTUMessageBag(RestoreMsgID);
                            pBag.MessageBagHead.DeviceNumber = deviceInfo.DeviceSerialNumber;
                            pBag.MessageData.Add(passwordPage.OldPassword);
                            packetBag.MessageData.Add(pBag.ToBytes());
                            // The reply callback is registered with a 30000 timeout value, and
                            // each message box inside it is posted through the dispatcher.
                            tempHandler.Communicator.SendMessageBag(packetBag, (comm, rndmsg, sndMsg, isTimeout, userData) =>
                            {
                                //得到恢复出厂设置的回复消息
                                if (rndmsg != null &&
                                    rndmsg.MessageBagHead.IsSucceeded &&
                                    rndmsg.MessageData.Count > 1)
                                {
                                    // An empty or non-byte item 1 takes the no-response branch. A
                                    // null reply, a failed head or fewer than two items takes the
                                    // send-failed branch.
                                    byte[] mbd = rndmsg.MessageData[1] as byte[];
                                    if (mbd != null && mbd.Length > 0)
                                    {
                                        // A frame that cannot be parsed or holds no data shows no
                                        // message.
                                        DTUMessageBag messageBag = DTUMessageBag.ParseFromBytes(mbd);
                                        if (messageBag != null && messageBag.MessageData.Count > 0)
                                        {
                                            // The status goes through Convert.ToInt32: 0 counts as
                                            // success and any other number as failure.
                                            int isSucceeded = System.Convert.ToInt32(messageBag.MessageData[0]);
                                            //恢复出厂设置成功
                                            if (isSucceeded == 0)
                                            {
                                                System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                                                {
                                                    // Only this branch sets DialogResult, ending the
                                                    // page with OK. After a failure the page stays open
                                                    // for another attempt.
                                                    passwordPage.DialogResult = DialogResult.OK;
                                                    UiMessageBox.ShowDialog("恢复出厂设置成功");
                                                }));
                                            }
                                            //恢复出厂设置失败
                                            else
                                            {
                                                System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                                                {
                                                    UiMessageBox.ShowDialog("恢复出厂设置失败");
                                                }));
                                            }
                                        }
                                    }
                                    //没有响应
                                    else
                                    {
                                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                                        {
                                            UiMessageBox.ShowDialog("恢复出厂设置未响应");
                                        }));
                                    }
                                }
                                //发送信息失败
                                else
                                {
                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                                    {
                                        UiMessageBox.ShowDialog("发送恢复出厂设置命令失败");
                                    }));
                                }

                            }, 30000, null);
                        };
                        // The caller's action runs when the page closes, not after each reply.
                        passwordPage.ShowDialog((obj1, args1) =>
                        {
                            if (action != null)
                            {
                                action();
                            }
                        });
                    }));
                return;
            }

            // Reached only when the selection is empty; nothing is shown and action runs at once.
            if (action != null)
            {
                action();
            }

            #endregion
        }



        /// <summary>
        /// Serial variant of Execute: it uses the same password page and DTU frame, sent straight
        /// through the serial client with no wrapper, and it shows the page without a dispatcher
        /// hop.
        /// </summary>
        public void SerialExec(System.Collections.IList args, DTUSerialPortClient serialPortClient, object paras, Action action)
        {
            //参数判断
            if (args == null || serialPortClient == null)
            {
                if (action != null)
                {
                    action();
                }
                return;
            }
            //得到当前选择列表
            var selectedItems = args.Cast<GPRSDTUDeviceInfo>();
            //当前选择设备列表不为空，而且
            if (selectedItems != null && selectedItems.Count() > 0)
            {
                // The device is picked before the page opens, while Execute picks it when
                // PageFinished fires.
                GPRSDTUDeviceInfo deviceInfo = selectedItems.ElementAt(0);
                //发送恢复出厂设置命令
                GPRS_DTU_PasswordPage passwordPage = new GPRS_DTU_PasswordPage();
                passwordPage.Header = MultiLanguageHelper.GetMultiLanguage("GPRS_DTU_PortPage.RestoreCommand", typeof(GPRS_DTU_PasswordPage));
                passwordPage.OldPasswordTitle = MultiLanguageHelper.GetMultiLanguage("GPRS_DTU_PortPage.OldPassword", typeof(GPRS_DTU_PasswordPage));
                passwordPage.IsVerifyPassword = true;
                passwordPage.PageFinished += (oj, oe) =>
                {
                    DTUMessageBag pBag = new DTUMessageBag(RestoreMsgID);
                    pBag.MessageBagHead.DeviceNumber = deviceInfo.DeviceSerialNumber;
                    pBag.MessageData.Add(passwordPage.OldPassword);
                    // A null reply or an empty data list shows the no-response message. Otherwise
                    // status 0 closes the page with OK and other values show the failure message,
                    // all posted to the dispatcher.
                    serialPortClient.SendMessage(pBag, delegate(DTUMessageBag mesBag)
                    {
                        //得到恢复出厂的回复消息
                        if (mesBag != null &&
                            mesBag.MessageData.Count > 0)
                        {
                            int isSucceeded = System.Convert.ToInt32(mesBag.MessageData[0]);
                            //恢复出厂设置成功
                            if (isSucceeded == 0)
                            {
                                System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                                {
                                    passwordPage.DialogResult = DialogResult.OK;
                                    UiMessageBox.ShowDialog("恢复出厂设置成功");
                                }));
                            }
                            //恢复出厂设置失败
                            else
                            {
                                System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                                {
                                    UiMessageBox.ShowDialog("恢复出厂设置失败");
                                }));
                            }
                        }

                        //没有响应
                        else
                        {
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                UiMessageBox.ShowDialog("恢复出厂设置未响应");
                            }));
                        }
                    });
                };
                passwordPage.ShowDialog((obj1, args1) =>
                {
                    if (action != null)
                    {
                        action();
                    }
                });
                return;
            }

            // Empty selection: unlike Execute, a device-not-found message is shown before action
            // runs.
            UiMessageBox.ShowDialog("未找到设备");
            if (action != null)
            {
                action();
            }
        }
        #endregion
    }

}
