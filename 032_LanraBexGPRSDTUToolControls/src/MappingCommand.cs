/*
 * Maps one or more DTU devices to TCP ports. It shows the port page, and when the user confirms,
 * it sends a request carrying a dictionary from device serial number to port through the handler's
 * communicator, then reports the outcome on the UI thread. With several devices the entered value
 * is a start port and the devices get consecutive ports. With one device the page is pre-filled
 * with that device's current port, which is updated on success. The completion action is called
 * after the reply is handled, or immediately when there is nothing to map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WelneTro;
using WelneTro.BaseService;
using WelneTro.Communication;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.WSCommunication;
using LanraBex.Windows;

namespace LanraBex.GPRSDTUTool.Controls
{
    public class MappingCommand : ICommand
    {
        public void Execute(IList args, TcpServerComHandler<WSMessageHead, WSMessageBag> tempHandler, Action action)
        {
            // Missing input maps nothing but still runs the completion action.
            if (args == null || tempHandler == null)
            {
                if (action != null)
                    action();
                return;
            }

            IEnumerable<GPRSDTUDeviceInfo> selectedItems = null;
            // Cast throws InvalidCastException if any item is not a GPRSDTUDeviceInfo. The result
            // is lazy, so each Count() and ElementAtOrDefault call enumerates args again.
            selectedItems = args.Cast<GPRSDTUDeviceInfo>();
            if (selectedItems != null && selectedItems.Count() > 1)
            {
                var portPage = new GPRS_DTU_PortPage();
                portPage.TotalDeviceCount = selectedItems.Count();
                portPage.PortTitle = WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("GPRS_DTU_PortPage.StartPort", typeof(GPRS_DTU_PortPage));
                portPage.PageFinished += delegate (object oj, EventArgs oe)
                {
                    var bag = new WSMessageBag(4);
                    var data = new Dictionary<ulong, int>();
                    int tempPort = portPage.Port;
                    // Ports are assigned in selection order: start port 5000 with three devices
                    // gives 5000, 5001, 5002. A null item is skipped without consuming a port, and
                    // a repeated serial number keeps the last port assigned to it.
                    for (int i = 0; i < selectedItems.Count(); i++)
                    {
                        var item = selectedItems.ElementAtOrDefault(i);
                        if (item != null)
                            data[item.DeviceSerialNumber] = tempPort++;
                    }
                    bag.MessageData.Add(data);
                    tempHandler.Communicator.SendMessageBag(bag, delegate (Communicator<WSMessageHead, WSMessageBag> comm, WSMessageBag rndmsg, WSMessageBag sndMsg, bool isTimeout, object userData)
                    {
                        Action tempAction = null;
                        // A null reply, or one whose head does not report success, is treated as
                        // failure; all dialog and message-box work is posted to the application
                        // dispatcher.
                        if (rndmsg != null && rndmsg.MessageBagHead.IsSucceeded)
                        {
                            Application.Current.Dispatcher.BeginInvoke(tempAction = new Action(() =>
                            {
                                portPage.DialogResult = LanraBex.Windows.DialogResult.Yes;
                                UiMessageBox.ShowDialog("映射成功!");
                            }));
                        }else
                        Application.Current.Dispatcher.BeginInvoke(new Action(()=>
                        {
                            UiMessageBox.ShowDialog("映射失败!");
                        }));

                        // Runs on the communicator callback right after the UI work is posted, not
                        // after that work finishes.
                        if (action != null)
                            action();
                    });
                };
                portPage.ShowDialog();
            }
            else if (selectedItems != null && selectedItems.Count() == 1)
            {
                var deviceInfo = selectedItems.ElementAt(0);
                var portPage = new GPRS_DTU_PortPage();
                // Pre-filling shows the current mapping for editing. TotalDeviceCount stays 0
                // here, so only the 1..65535 check applies.
                portPage.Port = deviceInfo.MappingPort;
                portPage.PageFinished += delegate (object oj, EventArgs oe)
                {
                    var bag = new WSMessageBag(4);
                    var data = new Dictionary<ulong, int>();
                    data[deviceInfo.DeviceSerialNumber] = portPage.Port;
                    bag.MessageData.Add(data);
                    tempHandler.Communicator.SendMessageBag(bag, delegate (Communicator<WSMessageHead, WSMessageBag> comm, WSMessageBag rndmsg, WSMessageBag sndMsg, bool isTimeout, object userData)
                    {
                        Action tempAction = null;
                        if (rndmsg != null && rndmsg.MessageBagHead.IsSucceeded)
                        {
                            Application.Current.Dispatcher.BeginInvoke(tempAction = new Action(() =>
                            {
                                portPage.DialogResult = LanraBex.Windows.DialogResult.Yes;
                                // The device's stored port changes only once the server reports
                                // success.
                                deviceInfo.MappingPort = portPage.Port;
                                UiMessageBox.ShowDialog("映射成功!");
                            }));
                        }
                        else
                        Application.Current.Dispatcher.BeginInvoke(new Action(()=>
                        {
                            UiMessageBox.ShowDialog("映射失败!");
                        }));

                        if (action != null)
                            action();
                    });
                };
                portPage.ShowDialog();
            }
            else
            {
                if (action != null)
                    action();
            }
        }
        public void SerialExec(IList args, DTUSerialPortClient serialPortClient, object paras, Action action)
        {
        }
    }
}
