/*
 * Implements the device upgrade command. Over the TCP handler it first asks the server for the
 * upgrade file list with WSM_0x00000006, then shows a page to pick a file. It then sends the first
 * selected device a DTUM_0x0000FF89 frame wrapped in WSM_0x00000001, holding the saved upgrade
 * server address and port, the chosen file name and upgrade type 1. A reply status of 0 ends the
 * page with OK and reports that the upgrade started; other outcomes show a message and keep the
 * page open.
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
    public class UpgradeCommand : ICommand
    {
        #region ICommand 成员

        /// <summary>
        /// Calls action directly on null input or an empty selection. Otherwise it returns at once,
        /// and action runs later from the file-list failure path or the page's close callback.
        /// Items in args must be GPRSDTUDeviceInfo.
        /// </summary>
        public void Execute(System.Collections.IList args, WelneTro.BaseService.TcpServerComHandler<WSMessageHead, WSMessageBag> tempHandler, Action action)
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
                //请求升级文件
                WSMessageBag reqBg = new WSMessageBag((int)WSMessageID.WSM_0x00000006);
                // The file-list request carries no data, and its reply callback posts all further
                // work to the dispatcher.
                tempHandler.Communicator.SendMessageBag(reqBg, (comm, rndmsg, sndMsg, isTimeout, userData) =>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        //得到请求升级文件的消息
                        List<string> fileNames = null;
                        if (rndmsg != null &&
                            rndmsg.MessageBagHead.IsSucceeded &&
                            rndmsg.MessageData.Count > 0)
                        {
                            // The list must arrive as a List<string> in item 0. Any other type, a
                            // null reply or a failed head leaves fileNames null.
                            fileNames = rndmsg.MessageData[0] as List<string>;
                        }

                        //升级文件无效
                        if (fileNames == null || fileNames.Count == 0)
                        {
                            // action runs before the message box, and no page is opened.
                            if (action != null)
                            {
                                action();
                            }

                            UiMessageBox.ShowDialog("获取不到升级文件!");
                            return;
                        }

                        //界面显示设置升级文件
                        GPRS_DTU_UpgradePage dialog = new GPRS_DTU_UpgradePage(fileNames);
                        // Fires when the page reports a chosen file. The target is the first
                        // selected device, read at this point.
                        dialog.PageFinished += (obj, e) =>
                        {
                            GPRSDTUDeviceInfo deviceInfo = selectedItems.ElementAt(0);
                            WSMessageBag packetBag = new WSMessageBag((int)WSMessageID.WSM_0x00000001);
                            packetBag.MessageData.Add(deviceInfo.DeviceSerialNumber);

                            // Settings are read from SettingHelper.Single when the command is
                            // sent, not when the page opened.
                            SettingInfo settingInfo = SettingHelper.Single.GetSettingInfo();
                            DTUMessageBag pBag = new DTUMessageBag((int)DTUMessageID.DTUM_0x0000FF89);
                            pBag.MessageBagHead.DeviceNumber = deviceInfo.DeviceSerialNumber;
                            // Field order in the frame is address, then port, then file name, then
                            // type 1.
                            pBag.MessageData.Add(settingInfo.UpgradeServerIP);
                            pBag.MessageData.Add(settingInfo.UpgradePort);
                            pBag.MessageData.Add(dialog.SelectedFileName);
                            pBag.MessageData.Add(1);//升级类型
                            packetBag.MessageData.Add(pBag.ToBytes());
                            tempHandler.Communicator.SendMessageBag(packetBag, (comm1, rndmsg1, sndMsg1, isTimeout1, userData1) =>
                            {
                                //得到升级的回复消息
                                if (rndmsg1 != null &&
                                    rndmsg1.MessageBagHead.IsSucceeded &&
                                    rndmsg1.MessageData.Count > 1)
                                {
                                    // The reply uses the same layout as the request, with the DTU
                                    // reply frame in item 1. An empty or non-byte item 1 shows the
                                    // no-response message. A null reply, a failed head or fewer
                                    // than two items shows the send-failed message, and an
                                    // unparseable or empty frame shows nothing.
                                    byte[] mbd = rndmsg1.MessageData[1] as byte[];
                                    if (mbd != null && mbd.Length > 0)
                                    {
                                        DTUMessageBag messageBag = DTUMessageBag.ParseFromBytes(mbd);
                                        if (messageBag != null && messageBag.MessageData.Count > 0)
                                        {
                                            int isSucceeded = Convert.ToInt32(messageBag.MessageData[0]);
                                            //升级成功
                                            if (isSucceeded == 0)
                                            {
                                                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                    // Only success sets DialogResult, ending the page.
                                                    // After a failure the user can pick a file and send
                                                    // again.
                                                    dialog.DialogResult = DialogResult.OK;
                                                    UiMessageBox.ShowDialog("升级设备启动成功");
                                                }));
                                            }
                                            //升级失败
                                            else
                                            {
                                                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                    UiMessageBox.ShowDialog("升级设备失败");
                                                }));
                                            }
                                        }
                                    }
                                    //没有响应
                                    else
                                    {
                                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            UiMessageBox.ShowDialog("升级设备未响应");
                                        }));
                                    }
                                }
                                //发送信息失败
                                else
                                {
                                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        UiMessageBox.ShowDialog("发送升级设备命令失败");
                                    }));
                                }
                            }, 30000, null);
                        };
                        // Once a file list has been received, this close callback is where action
                        // runs.
                        dialog.ShowDialog((obj1, args1) =>
                        {
                            if (action != null)
                            {
                                action();
                            }
                        });
                    }));
                }, 30000, null);
                return;
            }

            if (action != null)
            {
                action();
            }

            #endregion
        }


        /// <summary>
        /// When args or the client is null, action is called and the method returns.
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
        }
        #endregion
    }
}
