/*
 * Serves one WS client connection as a bridge to the DTU devices. Once registration runs, requests
 * on the connection are dispatched by message ID. They either forward DTU commands or answer
 * queries on online devices, port mappings, logs and upgrade files, and each reply carries the
 * request's OrderID with IsResponseMsg set. Every DTU message raised by the shared
 * DTUMessageManager is also pushed to this client as a notify message. On close the handler drops
 * all three subscriptions, so the shared manager stops calling it.
 */
using System;
using System.Collections.Generic;
using WelneTro.BaseService;
using LanraBex.GPRSDTUService.WSCommunication;
using WelneTro.Communication;
using WelneTro;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.Windows;
using System.IO;

namespace LanraBex.GPRSDTUService.Processing
{
	public class WSClientHandler : TcpClientComHandler<WSMessageHead, WSMessageBag>
	{
		public WSClientHandler(WSTcpClient tcpClient)
			: base(tcpClient)
		{
		}

		/// <summary>
		/// 基类在开始接收数据前调用，事件在此订阅，连接后马上发来的请求也能收到
		/// </summary>
		protected override void RegisterMessageBagHandler()
		{
			// If the communicator is not a WSTcpClient, nothing is subscribed, and the handler
			// neither answers requests nor forwards DTU messages.
			WSTcpClient tcpClient = this.Communicator as WSTcpClient;
			if (tcpClient != null)
			{
				tcpClient.Closed += new EventHandler<EventArgs>(tcpClient_Closed);
				tcpClient.MessageBagReceived += new EventHandler<MessageBagEventArgs<WSMessageHead, WSMessageBag>>(tcpClient_MessageBagReceived);
				// This subscription is to a shared singleton, so every connected WS handler
				// receives each DTU message; tcpClient_Closed removes it again.
				DTUMessageManager.Single.ReceivedMessage += new EventHandler<ReceivedDTUMessageEventArgs>(Single_ReceivedMessage);
			}

		}

		private void Single_ReceivedMessage(object sender, ReceivedDTUMessageEventArgs e)
		{
			if (e != null && e.MessageBag != null)
			{
				// Unsolicited DTU traffic goes out as a notify-flagged DTU_DATA_RES without an
				// OrderID copied in, carrying the device number and then the raw DTU bag bytes.
				WSMessageBag msg = new WSMessageBag((uint)WS_MSG_ID.DTU_DATA_RES);
				msg.IsNotifyMsg = true;
				msg.MessageData.Add(e.MessageBag.MessageBagHead.DeviceNumber);
				msg.MessageData.Add(e.MessageBag.ToBytes());
				// Every send in this class passes the same 30000 value and null for the other
				// arguments.
				base.Communicator.SendMessageBag(msg, null, 30000, null);

			}
		}


        private void tcpClient_MessageBagReceived(object sender, MessageBagEventArgs<WSMessageHead, WSMessageBag> e)
		{
			if (e!= null && e.MessageBag!=null)
			{
				
				// Message IDs not listed below get no reply.
				switch ((uint)e.MessageBag.MessageBagHead.MsgID)
				{
					case (uint)WS_MSG_ID.DTU_DATA_REQ:
                        {
                            // The first data item must be a boxed ulong serial number; any other
                            // type makes this unboxing cast throw.
                            ulong deviceSerialNumber = (ulong)e.MessageBag.MessageData[0];
                            var devInfo = DTUDeviceManager.Single.GetGPRSDTUDeviceInfo(deviceSerialNumber);
                            // Both the key and the value of the looked-up pair must be present;
                            // otherwise the reply is NotFoundDTUOnline.
                            if (devInfo.Key != null && devInfo.Value != null)
                            {
                                bool isValid = false;
                                // The second item must be a byte array that parses as a
                                // DTUMessageBag; a missing or unparseable payload leaves isValid
                                // false and gets a WriteDTUMappingError reply below.
                                byte[] msgBytes = e.MessageBag.MessageData[1] as byte[];
                                if (msgBytes != null)
                                {
                                    DTUMessageBag dtuBag = DTUMessageBag.ParseFromBytes(msgBytes);
                                    if (dtuBag != null)
                                    {
                                        isValid = true;

                                        // A firmware update request is sent without a reply
                                        // callback and answered with Success at once, so the WS
                                        // client does not wait on the device's reply.
                                        if (dtuBag.MessageBagHead.MsgID == (uint)DTU_MSG_ID.MSG_DTU_FIRM_UPDATE_REQ)
                                        {
                                            DTUMessageManager.Single.SendMessage(dtuBag, devInfo.Value, null);

                                            WSMessageBag resMsg = new WSMessageBag((uint)WS_MSG_ID.DTU_DATA_RES);
                                            // Copying the request's OrderID lets the WS client
                                            // match this reply to its request.
                                            resMsg.OrderID = e.MessageBag.OrderID;
                                            resMsg.IsResponseMsg = true;
                                            resMsg.MessageBagHead.ResultCode = WSResultCode.Success;
                                            resMsg.MessageData.Add(deviceSerialNumber);
                                            // Every DTU_DATA_RES reply keeps the same two items,
                                            // serial number then bytes, with an empty array when
                                            // there is no device payload.
                                            resMsg.MessageData.Add(new byte[0]);
                                            base.Communicator.SendMessageBag(resMsg, null, 30000, null);
                                        }
                                        else
                                        {
                                            TestHelper.OutputMsg(string.Format("开始转发DTU命令，命令号：{0} 序列号：{1}", dtuBag.MessageBagHead.MsgID, dtuBag.MessageBagHead.DeviceNumber), true);
                                            // The callback captures the request event and dtuBag,
                                            // so the reply built inside it still carries the
                                            // original OrderID whenever the device answer arrives.
                                            DTUMessageManager.Single.SendMessage(dtuBag, devInfo.Value, (rndBag) =>
                                            {
                                                WSMessageBag msg = new WSMessageBag((uint)WS_MSG_ID.DTU_DATA_RES);
                                                msg.OrderID = e.MessageBag.OrderID;
                                                msg.IsResponseMsg = true;
                                                // A null reply bag is treated as a failed forward
                                                // and reported as WriteDTUMessageError; otherwise
                                                // the device's reply bytes are returned with
                                                // Success.
                                                if (rndBag == null)
                                                {
                                                    TestHelper.OutputMsg(string.Format("转发DTU命令失败，命令号：{0} 序列号：{1}",
                                                        dtuBag.MessageBagHead.MsgID, dtuBag.MessageBagHead.DeviceNumber), true);
                                                    msg.MessageBagHead.ResultCode = WSResultCode.WriteDTUMessageError;
                                                    msg.MessageData.Add(deviceSerialNumber);
                                                    msg.MessageData.Add(new byte[0]);
                                                }
                                                else
                                                {
                                                    TestHelper.OutputMsg(string.Format("转发DTU命令成功，命令号：{0} 序列号：{1}",
                                                        dtuBag.MessageBagHead.MsgID, dtuBag.MessageBagHead.DeviceNumber), true);
                                                    msg.MessageBagHead.ResultCode = WSResultCode.Success;

                                                    msg.MessageData.Add(deviceSerialNumber);
                                                    msg.MessageData.Add(rndBag.ToBytes());

                                                }
                                                this.Communicator.SendMessageBag(msg, null, 30000, null);
                                            });


                                        }
                                        
                                    }

                                }

                                if(isValid == false)
                                {
                                    WSMessageBag resMsg = new WSMessageBag((uint)WS_MSG_ID.DTU_DATA_RES);
                                    resMsg.OrderID = e.MessageBag.OrderID;
                                    resMsg.IsResponseMsg = true;
                                    resMsg.MessageBagHead.ResultCode = WSResultCode.WriteDTUMappingError;
                                    resMsg.MessageData.Add(deviceSerialNumber);
                                    resMsg.MessageData.Add(new byte[0]);
                                    base.Communicator.SendMessageBag(resMsg, null, 30000, null);
                                }

                            }
                            else
                            {
                                WSMessageBag msg = new WSMessageBag((uint)WS_MSG_ID.DTU_DATA_RES);
                                msg.OrderID = e.MessageBag.OrderID;
                                msg.IsResponseMsg = true;
                                msg.MessageBagHead.ResultCode = WSResultCode.NotFoundDTUOnline;
                                msg.MessageData.Add(deviceSerialNumber);
                                msg.MessageData.Add(new byte[0]);
                                base.Communicator.SendMessageBag(msg, null, 30000, null);
                            }
      
                        }
						break;
					case (uint)WS_MSG_ID.DTU_ONLINE_REQ:
						{
							List<GPRSDTUDeviceInfo> devInfos = DTUDeviceManager.Single.GetAllGPRSDTUDeviceInfo();
							WSMessageBag msg = new WSMessageBag((uint)WS_MSG_ID.DTU_ONLINE_RES);
							msg.OrderID = e.MessageBag.OrderID;
							msg.IsResponseMsg = true;
							msg.MessageBagHead.ResultCode = WSResultCode.Success;
							// AddRange puts each device info in as its own data item rather than
							// one list, so an empty device list yields a reply with no data items.
							msg.MessageData.AddRange(devInfos);
							base.Communicator.SendMessageBag(msg, null, 30000, null);

						}
						break;
					case (uint)WS_MSG_ID.DTU_MAPPING_REQ:
						{
							Dictionary<ulong, int>  mappingInfo = DTUMappingConfig.Single.GetMappingConfig();
							WSMessageBag msg = new WSMessageBag((uint)WS_MSG_ID.DTU_MAPPING_RES);
							msg.OrderID = e.MessageBag.OrderID;
							msg.IsResponseMsg = true;
							msg.MessageBagHead.ResultCode = WSResultCode.Success;

							// The whole serial-number-to-port dictionary goes back as a single
							// data item.
							msg.MessageData.Add(mappingInfo);
							base.Communicator.SendMessageBag(msg, null, 30000, null);

						}
						break;
                    case (uint)WS_MSG_ID.DTU_SET_MAPPING_REQ:
						{
                            // The result starts as an error and becomes Success only when the
                            // first item is a non-empty Dictionary<ulong, int> and Save reports
                            // success; the reply carries no data items.
                            WSResultCode resCode = WSResultCode.WriteDTUMappingError;
							if (e.MessageBag.MessageData.Count>0)
							{
                                Dictionary<ulong, int> mappingInfo = e.MessageBag.MessageData[0] as Dictionary<ulong, int>;
                                if (mappingInfo != null && mappingInfo.Count > 0)
                                {
                                    // After a successful save, the mapped port values go to
                                    // StartListen, which opens only ports that are not already
                                    // listening.
                                    bool isOK = DTUMappingConfig.Single.Save(mappingInfo);
                                    if (isOK)
                                    {
                                        resCode = WSResultCode.Success;
                                        //新映射的端口不用重启服务就能连接
                                        LANRABEXProtocolHandler.StartListen(mappingInfo.Values);
                                    }
                                }
							}
                            
                            WSMessageBag msg = new WSMessageBag((uint)WS_MSG_ID.DTU_SET_MAPPING_RES);
                            msg.OrderID = e.MessageBag.OrderID;
                            msg.IsResponseMsg = true;
                            msg.MessageBagHead.ResultCode = resCode;
                            base.Communicator.SendMessageBag(msg, null, 30000, null);

						}
						break;

                    case (uint)WS_MSG_ID.DTU_LOG_REQ:
                        {
                            List<GPRSDTULog> logs = new List<GPRSDTULog>();
                            // With fewer than three items the reply is Success with an empty log
                            // list; with three or more, the first three must be a boxed ulong and
                            // two DateTime values, or the casts throw.
                            if (e.MessageBag.MessageData.Count > 2)
                            {
                                ulong devSN = (ulong)e.MessageBag.MessageData[0];
                                DateTime startTime = (DateTime)e.MessageBag.MessageData[1];
                                DateTime endTime = (DateTime)e.MessageBag.MessageData[2];

                                logs = DeviceLogManager.Single.GetLog(devSN, startTime, endTime);
                            }

                            WSMessageBag msg = new WSMessageBag((uint)WS_MSG_ID.DTU_LOG_RES);
                            msg.OrderID = e.MessageBag.OrderID;
                            msg.IsResponseMsg = true;
                            msg.MessageBagHead.ResultCode = WSResultCode.Success;
                            msg.MessageData.Add(logs);
                            base.Communicator.SendMessageBag(msg, null, 30000, null);
                        }
                        break;
                    case (uint)WS_MSG_ID.UPGRADE_DTU_FILES_REQ:
                        {

                            // Only bare file names matching the .bin pattern are returned, not
                            // full paths; missing settings or a blank or nonexistent
                            // UpgradeFilePath give an empty list.
                            List<string> fileNameList = new List<string>();
                            SettingInfo settingInfo = SettingManager.Single.GetSettingInfo();
                            if (settingInfo != null)
                            {
                                try
                                {
                                    if (!string.IsNullOrWhiteSpace(settingInfo.UpgradeFilePath) && System.IO.Directory.Exists(settingInfo.UpgradeFilePath))
                                    {
                                        string[] fileNames = System.IO.Directory.GetFiles(settingInfo.UpgradeFilePath, "*.bin");
                                        if (fileNames != null && fileNames.Length > 0)
                                        {
                                            foreach (string fileName in fileNames)
                                            {
                                                FileInfo fileInfo = new FileInfo(fileName);
                                                fileNameList.Add(fileInfo.Name);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure while reading the directory is only logged; the
                                    // reply still reports Success with whatever names were
                                    // gathered before the error.
                                    TestHelper.OutputMsg("获取升级文件名失败，原因：" + ex.Message, true);

                                }
                            }
    
                            WSMessageBag msg = new WSMessageBag((uint)WS_MSG_ID.UPGRADE_DTU_FILES_RES);
                            msg.OrderID = e.MessageBag.OrderID;
                            msg.IsResponseMsg = true;
                            msg.MessageBagHead.ResultCode = WSResultCode.Success;
                            msg.MessageData.Add(fileNameList);
                            base.Communicator.SendMessageBag(msg, null, 30000, null);
                        }
                        break;
				}

			}
		}

		private void tcpClient_Closed(object sender, EventArgs e)
		{
			// The singleton subscription is removed first, so no further DTU notifications are
			// sent on this connection; removing a new delegate works because delegates compare
			// equal by target and method.
			DTUMessageManager.Single.ReceivedMessage -= new EventHandler<ReceivedDTUMessageEventArgs>(Single_ReceivedMessage);

			
			WSTcpClient tcpClient = sender as WSTcpClient;
			if (tcpClient != null )
			{
				// The client is closed, then this handler's Closed and MessageBagReceived
				// subscriptions on it are removed, mirroring RegisterMessageBagHandler.
				tcpClient.Close();
				tcpClient.Closed -= new EventHandler<EventArgs>(tcpClient_Closed);
				tcpClient.MessageBagReceived -= new EventHandler<MessageBagEventArgs<WSMessageHead, WSMessageBag>>(tcpClient_MessageBagReceived);
			}
		}

        
	}
}
