/*
 * Shows a LoRa device's points in a grid and keeps their values current over LoRa connections to
 * the parent device's IP address, on a port looked up for each device. Each read is a chain of
 * three requests, and the replies are decoded into the point list: 64 single-bit points, then 17
 * and then 7 sixteen-bit points. A one-shot refresh opens and closes its own connection. Auto
 * refresh holds one connection, stores it as the shared connection, and loops until the generation
 * counter moves on. Clicking a point's image opens a dialog, and its writes reuse that shared
 * connection when one exists.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WelneTro.DeviceManagerTool.LoRa.Message;
using LanraBex.Windows.UiDataGridViewControl;

namespace WelneTro.DeviceManagerTool.LoRa
{
    /// <summary>
    /// LoRaAirRemoteControl.xaml 的交互逻辑
    /// </summary>
    public partial class LoRaAirRemoteControl : UserControl
    {
        /// <summary>
        /// Set by InitData; every refresh and write dereferences it, so InitData must run first.
        /// </summary>
        NetDevice m_Device;
        /// <summary>
        /// Only the auto refresh loop stores a connection here; Close and StopAutoRefreshData close
        /// and clear it, and writes borrow it instead of opening their own.
        /// </summary>
        LoRaCommunication m_Communication;
        /// <summary>
        /// Generation counter: each loop captures its value and stops once the field no longer
        /// matches, so any increment cancels every earlier auto refresh; e.g. a loop started at 3
        /// exits after Close sets 4.
        /// </summary>
        int m_AutoRefreshDataIndex;

        public LoRaAirRemoteControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 初始化配置
        /// </summary>
        public void InitData(NetDevice device)
        {
            // Closing first cancels any auto refresh tied to the previous device before the new
            // device replaces it.
            Close();
            m_Device = device;
            // The grid binds to the device's own list, and the decoders below write into this same
            // list by position.
            dgvDevicePoint.ItemsSource = device.DevicePointList;
        }

        /// <summary>
        /// 关闭当前
        /// </summary>
        public void Close()
        {
            // Bumping the generation before closing makes a running loop treat the resulting
            // Closed event as stale instead of reconnecting.
            m_AutoRefreshDataIndex++;

            if (m_Communication != null)
            {
                m_Communication.Close();
                m_Communication = null;
            }
        }

        /// <summary>
        /// 刷新数据
        /// </summary>
        public void RefreshData(Action action)
        {
            LoRaDeviceHelper.Single.GetPortAsync(m_Device, port =>
            {
                // A port of 0 means no port was found; the callback still runs so the caller is
                // not left waiting.
                if (port == 0)
                {
                    if (action != null)
                    {
                        action();
                    }
                    return;
                }
                RefreshDevicePointValue(m_Device.ParentDevice.IPAddress, port, action);
            });
        }

        /// <summary>
        /// 自动刷新数据
        /// </summary>
        public void StartAutoRefreshData(int rate)
        {
            // Incrementing here retires any loop already running, and the captured copy identifies
            // this new one.
            m_AutoRefreshDataIndex++;
            int refreshIndex = m_AutoRefreshDataIndex;
            LoRaDeviceHelper.Single.GetPortAsync(m_Device, port =>
            {
                if (port == 0)
                {
                    // There is no caller to notify here, so auto refresh silently does not start.
                    return;
                }
                OnAutoRefreshData(refreshIndex, rate, m_Device.ParentDevice.IPAddress, port);
            });
        }

        /// <summary>
        /// 自动刷新数据
        /// </summary>
        void OnAutoRefreshData(int refreshIndex, int rate, string host, int port)
        {
            var comm = new LoRaCommunication(host, port);
            bool isClosed = false;

            // On a drop, a loop that is still current closes this connection and starts a fresh
            // one with the same generation, rate, host and port; setting isClosed also makes the
            // polling loops below exit.
            comm.Closed += (sender, args) =>
            {
                isClosed = true;
                if (m_AutoRefreshDataIndex != refreshIndex)
                {
                    return;
                }

                comm.Close();
                OnAutoRefreshData(refreshIndex, rate, host, port);
            };

            comm.Connect(result =>
            {
                // A failed connect ends this attempt without a retry.
                if (!result)
                {
                    comm.Close();
                    return;
                }

                if (m_AutoRefreshDataIndex != refreshIndex)
                {
                    comm.Close();
                    return;
                }

                // Publishing the connection lets writes from the point dialog share it.
                this.m_Communication = comm;

                // This loop runs on the thread that invoked the Connect callback and occupies it
                // until the generation changes or the connection closes.
                while (true)
                {
                    if (m_AutoRefreshDataIndex != refreshIndex || isClosed)
                    {
                        comm.Close();
                        return;
                    }

                    bool isReturn = false;
                    OnRefreshDevicePointValue(comm, () =>
                    {
                        isReturn = true;
                    });

                    // Waits for the three-request chain to finish and checks for cancellation
                    // every 50 ms, so a cancelled loop closes the connection even while a read is
                    // still in flight.
                    while (true)
                    {
                        if (m_AutoRefreshDataIndex != refreshIndex || isClosed)
                        {
                            comm.Close();
                            return;
                        }

                        if (isReturn)
                        {
                            break;
                        }
                        System.Threading.Thread.Sleep(50);
                    }

                    // rate is the pause in milliseconds between the end of one read and the start
                    // of the next, so a full cycle takes rate plus the read time.
                    System.Threading.Thread.Sleep(rate);
                }
            });
        }

        /// <summary>
        /// 停止自动刷新数据
        /// </summary>
        public void StopAutoRefreshData()
        {
            // Same steps as Close: the bump stops the loop and its Closed handler, and the shared
            // connection is dropped.
            m_AutoRefreshDataIndex++;
            if (m_Communication != null)
            {
                m_Communication.Close();
                m_Communication = null;
            }
        }

        /// <summary>
        /// 刷新点位值
        /// </summary>
        void RefreshDevicePointValue(string host, int port, Action action)
        {
            // A one-shot refresh always uses its own connection and closes it when done, then
            // calls action whether or not the connect succeeded.
            LoRaCommunication comm = new LoRaCommunication(host, port);
            comm.Connect(result =>
            {
                if (result)
                {
                    OnRefreshDevicePointValue(comm, () =>
                    {
                        comm.Close();
                        if (action != null)
                        {
                            action();
                        }
                    });
                    return;
                }
                comm.Close();
                if (action != null)
                {
                    action();
                }
            });
        }

        /// <summary>
        /// 刷新设备数据
        /// </summary>
        private void OnRefreshDevicePointValue(LoRaCommunication communication, Action action)
        {
            // The three requests are chained through their callbacks, so they go out one after
            // another on the same connection. Each stage runs even if the previous one failed, and
            // action is invoked only after the third reply arrives.
            var sendMsg = new LoRaMessage02();
            sendMsg.Id = (uint)m_Device.Id;
            sendMsg.Command = 2;
            // The second value equals the 64 bits decoded from the reply.
            sendMsg.MessageData.Add(200);
            sendMsg.MessageData.Add(64);
            communication.SendMessage(sendMsg, (ret, rspMsg) =>
            {
                if (ret && rspMsg != null)
                {
                    var buff = rspMsg.MessageData[0] as byte[];
                    // Point i takes bit i % 8 of byte i / 8; e.g. i = 10 reads bit 2 of byte 1, so
                    // a byte value of 4 there gives 1. Points beyond the buffer or the list keep
                    // their old values.
                    for (int i = 0; i < 64; i++)
                    {
                        int index = i / 8;
                        if (buff.Length <= index)
                        {
                            continue;
                        }

                        if (m_Device.DevicePointList.Count <= i)
                        {
                            continue;
                        }

                        int value = buff[index] & (1 << (i % 8));

                        var devicePoint = m_Device.DevicePointList[i];
                        devicePoint.DevicePointValue = value > 0 ? "1" : "0";
                        devicePoint.LastUpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }

                // Points 64 to 80 come from 17 sixteen-bit values read in sequence, with
                // ReadUInt16 advancing index through the buffer.
                var firstMsg = new LoRaMessage03();
                firstMsg.Id = (uint)m_Device.Id;
                firstMsg.Command = 3;
                firstMsg.MessageData.Add(300);
                firstMsg.MessageData.Add(17);
                communication.SendMessage(firstMsg, (ret1, rspMsg1) =>
                {
                    if (ret1 && rspMsg1 != null)
                    {
                        var buff = rspMsg1.MessageData[0] as byte[];
                        int index = 0;
                        for (int i = 0; i < 17; i++)
                        {
                            int pointIndex = 64 + i;
                            if (m_Device.DevicePointList.Count <= pointIndex)
                            {
                                continue;
                            }

                            ushort value = DeviceDataParse.ReadUInt16(buff, ref index, true);

                            var devicePoint = m_Device.DevicePointList[pointIndex];
                            devicePoint.DevicePointValue = value.ToString();
                            devicePoint.LastUpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        }
                    }

                    // Points 81 to 87 follow on from the previous block and are read the same way
                    // from 7 values.
                    var secondMsg = new LoRaMessage03();
                    secondMsg.Id = (uint)m_Device.Id;
                    secondMsg.Command = 3;
                    secondMsg.MessageData.Add(400);
                    secondMsg.MessageData.Add(7);
                    communication.SendMessage(secondMsg, (ret2, rspMsg2) =>
                    {
                        if (ret2 && rspMsg2 != null)
                        {
                            var buff = rspMsg2.MessageData[0] as byte[];
                            int index = 0;
                            for (int i = 0; i < 7; i++)
                            {
                                int pointIndex = 81 + i;
                                if (m_Device.DevicePointList.Count <= pointIndex)
                                {
                                    continue;
                                }

                                ushort value = DeviceDataParse.ReadUInt16(buff, ref index, true);

                                var devicePoint = m_Device.DevicePointList[pointIndex];
                                devicePoint.DevicePointValue = value.ToString();
                                devicePoint.LastUpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            }
                        }

                        // Called whatever the three outcomes were; this is what releases the
                        // polling loop or closes a one-shot connection.
                        action();
                    });
                });
            });
        }

        /// <summary>
        /// 数据点位控制
        /// </summary>
        private void Image_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var image = sender as Image;
            if (image == null)
            {
                return;
            }

            var devicePoint = image.DataContext as DevicePointModel;
            if (devicePoint == null)
            {
                return;
            }

            // Points of class 20 open a dialog without a write callback; every other point gets a
            // dialog whose writes go through SetPointValue.
            if (devicePoint.DevicePointClassId == 20)
            {
                var dialog = new DeviceManagerTool.DevicePointControl.DigitalDevicePointDialog(m_Device, devicePoint, null);
                dialog.ShowDialog(null, false, false);
                return;
            }

            var dialogControl = new DeviceManagerTool.DevicePointControl.DevicePointControlDialog(m_Device, devicePoint, null, null, 1d);
            dialogControl.SetPointValue = (value, action) =>
            {
                SetPointValue(devicePoint, value, action);
            };
            dialogControl.ShowDialog(null, false, false);
        }

        private void SetPointValue(DevicePointModel devicePoint, object value, Action<bool> action)
        {
            LoRaDeviceHelper.Single.GetPortAsync(m_Device, port =>
            {
                // Without a port the write reports failure.
                if (port == 0)
                {
                    if (action != null)
                    {
                        action(false);
                    }
                    return;
                }
                OnSetPointValue(m_Device.ParentDevice.IPAddress, port, devicePoint, value, action);
            });
        }

        void OnSetPointValue(string host, int port, DevicePointModel devicePoint, object value, Action<bool> action)
        {
            GetLoRaCommunication(host, port, (isNew, comm) =>
            {
                // A null connection means a new connect failed.
                if (comm == null)
                {
                    if (action != null)
                    {
                        action(false);
                    }
                    return;
                }

                // The message carries the address modulo 10000; e.g. address 40012 is sent as 12.
                int index = devicePoint.Address % 10000;
                var sendMsg = LoRaMessage.GetMessage(6);
                sendMsg.Id = (uint)m_Device.Id;
                sendMsg.MessageData.Add(index);
                // Convert.ToInt32 throws if value cannot be converted, before anything is sent.
                sendMsg.MessageData.Add(Convert.ToInt32(value));
                comm.SendMessage(sendMsg, (ret, rspMsg) =>
                {
                    // Only a connection opened for this write is closed; a borrowed auto refresh
                    // connection stays open for the loop.
                    if (isNew)
                    {
                        comm.Close();
                    }

                    if (ret && rspMsg != null)
                    {
                        // On success the point shows the written value directly rather than
                        // waiting for the next read.
                        devicePoint.DevicePointValue = value.ToString();
                        devicePoint.LastUpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        if (action != null)
                        {
                            action(true);
                        }
                        return;
                    }

                    if (action != null)
                    {
                        action(false);
                    }
                });
            });
        }

        /// <summary>
        /// The callback's first argument tells the caller whether the connection was newly opened,
        /// and so whether it owns it and must close it; an existing shared connection is returned
        /// at once with false.
        /// </summary>
        void GetLoRaCommunication(string host, int port, Action<bool, LoRaCommunication> action)
        {
            if (m_Communication != null)
            {
                if (action != null)
                {
                    action(false, m_Communication);
                }
                return;
            }

            LoRaCommunication comm = new LoRaCommunication(host, port);
            comm.Connect(result =>
            {
                if (result)
                {
                    if (action != null)
                    {
                        action(true, comm);
                    }
                    return;
                }
                // A failed connect yields false and null.
                comm.Close();
                if (action != null)
                {
                    action(false, null);
                }
            });
        }
    }
}
