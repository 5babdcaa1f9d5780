/*
 * Sends a reset request to one DTU device, either wrapped in a web-service message through a TCP
 * server handler or directly over a serial port. Both paths take only the first GPRSDTUDeviceInfo
 * in the selected list and build a DTUMessageBag with the reset message ID and that device's
 * serial number. Each path ends by invoking the caller's completion action; on the network path
 * this happens inside the reply callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows;

using LanraBex.Windows;
using LanraBex.GPRSDTUService.WSCommunication;
using LanraBex.GPRSDTUService.DTUCommunication;
using WelneTro;
using WelneTro.BaseService;
using WelneTro.Communication;

namespace LanraBex.GPRSDTUTool.Controls
{
	/// <summary>
	/// 复位命令
	/// </summary>
	public class ResetCommand : ICommand
	{
		/// <summary>
		/// 复位请求的DTU消息ID（原名DTUCommandCode.DTU_C_ResetReq）。本仓库没有给出它的值，这里取0xFF87
		/// </summary>
		private const int ResetMsgID = DTUMessageID.DTUM_0x0000FF87;

		/// <summary>
		/// The network path nests one message in another: the WS message carries the device serial
		/// number first and the serialized DTU reset bag second.
		/// </summary>
		public void Execute(IList args, TcpServerComHandler<WSMessageHead, WSMessageBag> tempHandler, Action action)
		{
			if (args == null || tempHandler == null)
			{
				if (action != null)
				{
					action();
				}
				return;
			}

			IEnumerable<GPRSDTUDeviceInfo> Query = null;
			// Cast is deferred, so an element that is not a GPRSDTUDeviceInfo throws only when
			// Count enumerates the list.
			Query = args.Cast<GPRSDTUDeviceInfo>();
			if (Query != null && Query.Count() > 0)
			{
				GPRSDTUDeviceInfo devInfo = Query.ElementAt(0);

				WSMessageBag reqBag = new WSMessageBag(WSMessageID.WSM_0x00000001);
				reqBag.MessageData.Add(devInfo.DeviceSerialNumber);

                DTUMessageBag reqDTUBag = new DTUMessageBag(ResetMsgID);
                reqDTUBag.MessageBagHead.DeviceNumber = devInfo.DeviceSerialNumber;

				reqBag.MessageData.Add(reqDTUBag.ToBytes());
                // Message boxes are posted through the application dispatcher so they appear on
                // the UI thread whichever thread runs the callback. A null reply, or one whose
                // head is not marked succeeded, is reported as failure. The value 30000 is passed
                // as the timeout.
                tempHandler.Communicator.SendMessageBag(reqBag, (comm, rndmsg, sndMsg, isTimeout, userData)=>
                    {
                        if (rndmsg != null && rndmsg.MessageBagHead.IsSucceeded)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    UiMessageBox.ShowDialog("发送复位命令成功");
                                }));
                        }
                        else
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    UiMessageBox.ShowDialog("发送复位命令失败");
                                }));
                        }

                        // The completion action runs as soon as the message box is queued, so it
                        // can run before the box is shown.
                        if (action != null)
                        {
                            action();
                        }
                    }, 30000, null);
			}
			else
			{
				if (action != null)
				{
					action();
				}
				return;
			}
		}

        /// <summary>
        /// 串口复位执行方法
        /// </summary>
        /// <param name="args">当前选择的设备列表</param>
        /// <param name="serialPortClient">DTU串口客户端</param>
        /// <param name="paras">参数：空</param>
        /// <param name="action">命令执行完成回调</param>
        public void SerialExec(IList args, DTUSerialPortClient serialPortClient, object paras, Action action)
        {
            if (args == null || serialPortClient == null)
            {
                if (action != null)
                {
                    action();
                }
                return;
            }

            IEnumerable<GPRSDTUDeviceInfo> Query = null;
            Query = args.Cast<GPRSDTUDeviceInfo>();
            if (Query != null && Query.Count() > 0)
            {
                GPRSDTUDeviceInfo devInfo = Query.ElementAt(0);

                DTUMessageBag reqDTUBag = new DTUMessageBag(ResetMsgID);
                reqDTUBag.MessageBagHead.DeviceNumber = devInfo.DeviceSerialNumber;

                // Any reply passed to this handler is ignored; completion follows the MakeUIAlive
                // call with 100, whatever the device answers.
                serialPortClient.SendMessage(reqDTUBag, new Action<DTUMessageBag>((mesBag) =>
                    {
                    }));
                bool IsTimeOut = false;
                ThreadRunHelper.MakeUIAlive(ref IsTimeOut, 100);

                if (action != null)
                {
                    action();
                }
            }
            else
            {
                // Unlike Execute, an empty list shows a not-found message here before completing,
                // while a null list or client completes silently.
                UiMessageBox.ShowDialog("未找到设备");
                if (action != null)
                {
                    action();
                }
            }
        }
	}
}
