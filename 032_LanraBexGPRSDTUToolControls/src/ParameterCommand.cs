/*
 * Reads a DTU device's base, network and serial-port parameters and opens the settings window on
 * them, over one of two paths. Execute wraps a DTU request for the first selected device inside a
 * network message, sends it through the TCP handler's communicator, and unpacks the DTU reply from
 * the second item of the response. SerialExec sends the same DTU request straight over a serial
 * port client and passes the chosen port settings on to the window. Both use only the first device
 * of the selection and call the completion action after the reply is handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using WelneTro;
using WelneTro.BaseService;
using WelneTro.Communication;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.WSCommunication;
using LanraBex.Windows;

namespace LanraBex.GPRSDTUTool.Controls
{
    public class ParameterCommand : ICommand
    {
        public void Execute(IList args, TcpServerComHandler<WSMessageHead, WSMessageBag> tempHandler, Action action)
        {
            if (args != null && tempHandler != null)
            {
                GPRSDTUDeviceInfo deviceInfo = null;
                // Only the first selected device is used and the rest are ignored; Cast throws if
                // an item is not a GPRSDTUDeviceInfo.
                var sender = args.Cast<GPRSDTUDeviceInfo>();
                if (sender != null && sender.Count() > 0)
                    deviceInfo = sender.ElementAt(0);
                if (deviceInfo != null)
                {
                    // The outer message holds the serial number first and the encoded DTU request
                    // second, and the DTU head is addressed to the same serial number.
                    var bag = new WSMessageBag(1);
                    bag.MessageData.Add(deviceInfo.DeviceSerialNumber);
                    var message = new DTUMessageBag(65291);
                    message.MessageBagHead.DeviceNumber = deviceInfo.DeviceSerialNumber;
                    bag.MessageData.Add(message.ToBytes());
                    tempHandler.Communicator.SendMessageBag(bag, (comm, rndmsg, sndMsg, isTimeout, userData) =>
                    {
                        if (rndmsg != null)
                        {
                            // The reply must succeed and carry at least two items, the second
                            // being the encoded DTU reply. A second item that is not a byte array,
                            // or is empty, opens no window and shows no error.
                            if (rndmsg.MessageBagHead.IsSucceeded && rndmsg.MessageData.Count > 1)
                            {
                                if (rndmsg.MessageData[1] is byte[] bytes && bytes.Length > 0)
                                {
                                    DTUMessageBag rMsg = DTUMessageBag.ParseFromBytes(bytes);
                                    if (rMsg != null)
                                    {
                                        var info = new BaseGPRS_DTU_Info();
                                        // The as casts leave a parameter null instead of throwing
                                        // when a reply item has another type.
                                        info.BaseInfo = rMsg.MessageData[0] as GPRSDTUBasePara;
                                        info.NetworkPara = rMsg.MessageData[1] as GPRSDTUNetworkPara;
                                        info.ComPara = rMsg.MessageData[2] as GPRSDTUComPara;
                                        info.DeviceObject = deviceInfo;
                                        // Invoke runs the window on the UI thread and returns only
                                        // once that delegate has completed.
                                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            var settingWindow = new BaseGPRS_DTUSettingWindow(info);
                                            settingWindow.IsSerialPort = false;
                                            settingWindow.ShowDialog();
                                        }));
                                    }
                                }
                            }
                            else
                            {
                                // Shown when the reply failed or has fewer than two items; a null
                                // reply skips both branches and only runs the completion action.
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                  {
                                      UiMessageBox.ShowDialog("获取设备信息失败");
                                  }));
                            }
                        }
                        if (action != null)
                            action();
                    });
                }
                else
                {
                    // With no selected device, the message box is shown on the calling thread and
                    // the action runs at once.
                    UiMessageBox.ShowDialog("未找到设备");
                    if (action != null)
                        action();
                }
            }
            else
            {
                if (action != null)
                    action();
            }
        }


        public void SerialExec(IList args, DTUSerialPortClient serialPortClient, object paras, Action action)
        {
            // All three inputs are required and paras must be a List<object>; otherwise nothing is
            // sent and only the action runs.
            if ((args != null && serialPortClient != null && paras != null) == false)
            {
                if (action != null)
                    action();
                return;
            }
            var serialParas = paras as List<object>;
            if ((serialParas != null) == false)
            {
                if (action != null)
                    action();
                return;
            }

            IEnumerable<GPRSDTUDeviceInfo> sender = null;
            sender = args.Cast<GPRSDTUDeviceInfo>();
            if (sender != null && sender.Count() > 0)
            {
                var deviceInfo = sender.ElementAt(0);
                // This is the same DTU request as in Execute, but it is sent directly, without the
                // outer network message.
                var bag = new DTUMessageBag(65291);
                bag.MessageBagHead.DeviceNumber = deviceInfo.DeviceSerialNumber;

                serialPortClient.SendMessage(bag, mesBag =>
                {
                    // The serial reply is handled on the UI dispatcher, so the completion action
                    // below also runs there.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // Three parameter items are required; a null or shorter reply opens
                            // nothing, without a message.
                            if (mesBag != null && mesBag.MessageData.Count > 2)
                            {
                                var info = new BaseGPRS_DTU_Info();
                                info.BaseInfo = mesBag.MessageData[0] as GPRSDTUBasePara;
                                info.NetworkPara = mesBag.MessageData[1] as GPRSDTUNetworkPara;
                                info.ComPara = mesBag.MessageData[2] as GPRSDTUComPara;
                                info.DeviceObject = deviceInfo;
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    var settingWindow = new BaseGPRS_DTUSettingWindow(info);
                                    settingWindow.IsSerialPort = true;
                                    // serialParas is read by position: port name, baud rate, data
                                    // bits, stop bits, parity. The last four go through
                                    // Convert.ToInt32, so "9600" and 9600 both give 9600, while a
                                    // non-numeric value throws and lands in the catch below.
                                    settingWindow.SelectedCom = serialParas[0].ToString();
                                    settingWindow.SelectedBaudrate = Convert.ToInt32(serialParas[1]);
                                    settingWindow.SelectedDataBit = Convert.ToInt32(serialParas[2]);
                                    settingWindow.SelectedStopBit = Convert.ToInt32(serialParas[3]);
                                    settingWindow.SelectedParity = Convert.ToInt32(serialParas[4]);
                                    settingWindow.ShowDialog();
                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure while unpacking the reply or opening the window is
                            // logged rather than shown, and the action still runs afterwards.
                            TestHelper.OutputMsg($"解析串口搜索返回数据出错，原因：{ex.Message}", true);
                        }
                        if (action != null)
                            action();
                    }));
                });
            }
            else
            {
                UiMessageBox.ShowDialog("未找到设备");
                if (action != null)
                    action();
            }
        }
    }
}
