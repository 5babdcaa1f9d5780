/*
 * Shows a LoRa sub-device's points, polls their values over a LoRa link and sends learn and
 * control commands for single points. On load it asks LoRaDeviceHelper for a port and starts
 * AutoRefreshData against the parent device's address. The polling loop stores its connected link
 * in m_Communication, which the learn and control buttons then reuse. m_IsClosed, set when the
 * dialog closes, is the shared stop signal for polling and reconnects.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WelneTro.DeviceManagerTool.LoRa;
using WelneTro.DeviceManagerTool.LoRa.Message;
using LanraBex.Windows;

namespace WelneTro.DeviceManagerTool.Dialog
{
    /// <summary>
    /// LoRa设备学习界面
    /// </summary>
    public partial class LoRaLearnDialog : BasePopupDialog
    {
        /// <summary>
        /// The sub-device being shown; its Id addresses every message and its DevicePointList
        /// receives polled values.
        /// </summary>
        private NetDevice m_Device;

        /// <summary>
        /// Grid source: only points with DevicePointIndex up to 64, holding the same point objects
        /// that the poll updates.
        /// </summary>
        private ObservableCollection<DevicePointModel> m_DevicePointList = new ObservableCollection<DevicePointModel>();

        public LoRaLearnDialog(NetDevice device)
        {
            InitializeComponent();

            Init(device);

            Closed += LoRaLearnDialog_Closed;
            Loaded += LoRaLearnDialog_Loaded;
        }

        void LoRaLearnDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaches itself so polling starts only on the first Loaded.
            Loaded -= LoRaLearnDialog_Loaded;

            LoRaDeviceHelper.Single.GetPortAsync(m_Device, (port) =>
                {
                    // A port of 0 means none was found and nothing is polled; the link goes
                    // through the parent device's IP address, not the sub-device's.
                    if (port != 0)
                    {
                        AutoRefreshData(m_Device.ParentDevice.IPAddress, port);
                    }
                });
        }

        void LoRaLearnDialog_Closed(object sender, EventArgs e)
        {
            Closed -= LoRaLearnDialog_Closed;

            // The flag is set before closing the link so that, if closing raises the link's Closed
            // event, its handler sees the dialog is gone and does not reconnect.
            m_IsClosed = true;
            if (m_Communication != null)
            {
                m_Communication.Close();
            }
        }

        void Init(NetDevice device)
        {
            m_Device = device;

            foreach (var point in device.DevicePointList)
            {
                if (point.DevicePointIndex <= 64)
                {
                    m_DevicePointList.Add(point);
                }
            }

            dgvPoints.ItemsSource = m_DevicePointList;
        }

        /// <summary>
        /// Last connected link, set by the polling loop and used by the buttons; null until the
        /// first connection succeeds.
        /// </summary>
        LoRaCommunication m_Communication;
        bool m_IsClosed;
        /// <summary>
        /// Opens a connection and polls once a second until the dialog closes or the link drops. If the link drops
        /// while the dialog is open, the Closed handler opens a fresh connection, so this method
        /// can re-enter many times.
        /// </summary>
        void AutoRefreshData(string host, int port)
        {
            // Each call owns its own link and its own isLinkClosed flag, so a loop left over from
            // an earlier link stops on its own flag without affecting the new one.
            var comm = new LoRaCommunication(host, port);
            var isLinkClosed = false;

            comm.Closed += (sender, args) =>
            {
                // Set before reconnecting so the loop on this link, still waiting in its sleeps,
                // exits at its next check instead of polling a dropped link.
                isLinkClosed = true;
                if (!m_IsClosed)
                {
                    comm.Close();
                    AutoRefreshData(host, port);
                }
            };

            comm.Connect((result) =>
            {
                if (result)
                {
                    // The dialog may have closed while connecting; the new link is then closed
                    // instead of published.
                    if (m_IsClosed)
                    {
                        comm.Close();
                        return;
                    }

                    m_Communication = comm;

                    // This loop blocks the thread running the Connect callback until a stop
                    // condition is seen; each round sends one batch of three reads, waits for it,
                    // then sleeps 1000 ms.
                    while (true)
                    {
                        if (m_IsClosed || isLinkClosed)
                        {
                            comm.Close();
                            return;
                        }

                        var isReturn = false;

                        // The callback only sets a flag; the inner loop polls it every 50 ms and
                        // also checks both stop flags, so a batch whose reply never comes is
                        // abandoned once the dialog closes or the link drops.
                        OnRefreshDevicePointValue(comm, () => { isReturn = true; });

                        while (true)
                        {
                            if (m_IsClosed || isLinkClosed)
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

                        System.Threading.Thread.Sleep(1000);
                    }
                }

                // Reached only when the connection attempt fails: the link is closed and no new
                // attempt is started from here.
                comm.Close();
            });
        }

        /// <summary>
        /// Reads point values in three chained requests, each sent from the previous reply's
        /// callback so they do not overlap on the link: 64 bits for list positions 0 to 63, then 17
        /// 16-bit values for positions 64 to 80, then 7 for positions 81 to 87. A failed or empty
        /// reply skips only its own step.
        /// </summary>
        void OnRefreshDevicePointValue(LoRaCommunication communication, Action action)
        {
            var message02 = new LoRaMessage02();
            message02.Id = (uint)m_Device.Id;
            message02.Command = 0x02;
            message02.MessageData.Add(0xc8);
            message02.MessageData.Add(0x40);
            communication.SendMessage(message02,
                (ret, rspMsg) =>
                {
                    if (ret && rspMsg != null)
                    {
                        var data = rspMsg.MessageData[0] as byte[];
                        // Bit i lives in byte i/8 at bit i%8: for i = 10, byte 1 is tested with
                        // mask 4, so data[1] = 0x04 sets list position 10 to "1". Positions follow
                        // list order, not DevicePointIndex; positions past the reply's bytes or
                        // the list's length stay unchanged.
                        for (int i = 0; i < 64; i++)
                        {
                            int idx = i / 8;
                            if (data.Length > idx)
                            {
                                var val = data[idx] & (1 << (i % 8));
                                if (m_Device.DevicePointList.Count > i)
                                {
                                    var point = m_Device.DevicePointList[i];
                                    point.DevicePointValue = val > 0 ? "1" : "0";
                                    point.LastUpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                }
                            }
                        }
                    }

                    var message03 = new LoRaMessage03();
                    message03.Id = (uint)m_Device.Id;
                    message03.Command = 0x03;
                    message03.MessageData.Add(300);
                    message03.MessageData.Add(17);
                    communication.SendMessage(message03,
                        (ret1, rspMsg1) =>
                        {
                            if (ret1 && rspMsg1 != null)
                            {
                                var data = rspMsg1.MessageData[0] as byte[];
                                int offset = 0;
                                for (int i = 0; i < 17; i++)
                                {
                                    int idx = 64 + i;
                                    if (m_Device.DevicePointList.Count > idx)
                                    {
                                        // The i-th 16-bit value goes to list position 64 + i, e.g.
                                        // the third to position 66; offset is shared by reference
                                        // across reads, and the value is stored as its decimal
                                        // string.
                                        UInt16 val = DeviceDataParse.ReadUInt16(data, ref offset, true);
                                        var point = m_Device.DevicePointList[idx];
                                        point.DevicePointValue = val.ToString();
                                        point.LastUpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                }
                            }

                            message03 = new LoRaMessage03();
                            message03.Id = (uint)m_Device.Id;
                            message03.Command = 0x03;
                            message03.MessageData.Add(400);
                            message03.MessageData.Add(7);
                            communication.SendMessage(message03,
                                (ret2, rspMsg2) =>
                                {
                                    if (ret2 && rspMsg2 != null)
                                    {
                                        var data = rspMsg2.MessageData[0] as byte[];
                                        int offset = 0;
                                        for (int i = 0; i < 7; i++)
                                        {
                                            // Same layout as the previous step, continuing at list
                                            // position 81, so the two word reads fill positions 64
                                            // to 87 without gaps.
                                            int idx = 81 + i;
                                            if (m_Device.DevicePointList.Count > idx)
                                            {
                                                UInt16 val = DeviceDataParse.ReadUInt16(data, ref offset, true);
                                                var point = m_Device.DevicePointList[idx];
                                                point.DevicePointValue = val.ToString();
                                                point.LastUpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                            }
                                        }
                                    }

                                    // Runs whether or not the replies succeeded, so a failed read
                                    // does not stall the polling loop.
                                    action();
                                });
                        });
                });
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }

        private void btnLearn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null)
            {
                return;
            }

            var point = btn.Tag as DevicePointModel;
            if (point == null)
            {
                return;
            }

            // The buttons need the link opened by the polling loop; before the first successful
            // connection they only show a not-connected message.
            if (m_Communication == null)
            {
                UiMessageBox.ShowDialog("设备未连接!");
                return;
            }

            // Disabled until the outcome is known; every reply path below re-enables it on the UI
            // thread.
            btn.IsEnabled = false;
            #region 学习
            var msg = new LoRaMessage06();
            msg.Command = 0x06;
            msg.Id = (UInt32)m_Device.Id;
            msg.MessageData.Add(0x195);
            msg.MessageData.Add(point.DevicePointIndex);
            m_Communication.SendMessage(msg, (ret, rspMsg) =>
            {
                if (ret && rspMsg != null)
                {
                    #region 发送确认
                    // The same message object is reused for the confirmation step: its data is
                    // cleared and refilled, while Command and Id carry over.
                    msg.MessageData.Clear();
                    msg.MessageData.Add(0x196);
                    msg.MessageData.Add(1);
                    m_Communication.SendMessage(msg, (ret1, rspMsg1) =>
                        {
                            // Replies may arrive off the UI thread, so button and message box work
                            // goes through the Dispatcher.
                            Dispatcher.BeginInvoke(new Action(() =>
                            {
                                btn.IsEnabled = true;
                                if (ret1 && rspMsg1 != null)
                                {
                                    UiMessageBox.ShowDialog("学习指令发送成功!");
                                }
                                else
                                {
                                    UiMessageBox.ShowDialog("学习指令发送失败!");
                                }
                            }));
                        });
                    #endregion
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        btn.IsEnabled = true;
                        UiMessageBox.ShowDialog("学习指令发送失败!");
                    }));
                }
            });
            #endregion
        }

        private void btnControl_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null)
            {
                return;
            }

            var point = btn.Tag as DevicePointModel;
            if (point == null)
            {
                return;
            }

            if (m_Communication == null)
            {
                UiMessageBox.ShowDialog("设备未连接!");
                return;
            }

            btn.IsEnabled = false;
            #region 控制
            var msg = new LoRaMessage06();
            msg.Command = 0x06;
            msg.Id = (UInt32)m_Device.Id;
            msg.MessageData.Add(0x13c);
            msg.MessageData.Add(point.DevicePointIndex);
            // Control is a single request; success needs both a true result and a reply message.
            m_Communication.SendMessage(msg, (ret, rspMsg) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    btn.IsEnabled = true;
                    if (ret && rspMsg != null)
                    {
                        UiMessageBox.ShowDialog("控制成功!");
                    }
                    else
                    {
                        UiMessageBox.ShowDialog("控制失败!");
                    }
                }));
            });
            #endregion
        }
    }

    /// <summary>
    /// 学习状态转换器
    /// </summary>
    public class LoRaLearnStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var status = "未学习";
            // Null or a value whose text is "0" shows not learned (未学习); any other value shows
            // learned (已学习).
            if (value != null &&
                value.ToString() != "0")
            {
                status = "已学习";
            }

            return status;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
