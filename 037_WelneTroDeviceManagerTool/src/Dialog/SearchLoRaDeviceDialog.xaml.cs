/*
 * Looks for one LoRa sub-device behind a network device and, on success, makes it that device's
 * only child. A search asks LoRaDeviceHelper for a port, connects to the device's own IP address,
 * sends one search message addressed to SearchDeviceId or to the broadcast id, and builds a
 * NetDevice from the reply. The link is opened per search and closed once the reply or the failure
 * is handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelneTro.DeviceManagerTool.LoRa;
using WelneTro.DeviceManagerTool.LoRa.Message;
using LanraBex.Windows;

namespace WelneTro.DeviceManagerTool.Dialog
{
    /// <summary>
    /// LoRa设备搜索窗口
    /// </summary>
    public partial class SearchLoRaDeviceDialog : BasePopupDialog
    {
        /// <summary>
        /// The parent network device; its address is dialled and its Children list receives the
        /// result.
        /// </summary>
        private NetDevice m_Device;

        public SearchLoRaDeviceDialog(NetDevice device)
        {
            InitializeComponent();

            Init(device);
        }

        void Init(NetDevice device)
        {
            m_Device = device;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = LanraBex.Windows.DialogResult.Cancel;
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Disabled for the whole search; each failure or reply path below re-enables it on the
            // UI thread.
            btnSearch.IsEnabled = false;

            var id = SearchDeviceId;
            if (IsBroadcast)
            {
                // Broadcast replaces the typed id with UInt32.MaxValue, ignoring SearchDeviceId.
                id = UInt32.MaxValue;
            }

            LoRaDeviceHelper.Single.GetPortAsync(m_Device, (port) =>
                {
                    if (port != 0)
                    {
                        var comm = new LoRaCommunication(m_Device.IPAddress, port);
                        comm.Connect((result) =>
                        {
                            // On a failed connect the link is still closed, on the UI thread along
                            // with the message.
                            if (!result)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    btnSearch.IsEnabled = true;
                                    comm.Close();
                                    UiMessageBox.ShowDialog("连接设备失败!");
                                }));

                                return;
                            }

                            var message = new LoRaMessageAA();
                            message.Id = id;
                            message.Command = 0xaa;
                            message.MessageData.Add(0xffff);
                            message.MessageData.Add(0);
                            comm.SendMessage(message,
                                (ret, rspMsg) => {
                                  Dispatcher.BeginInvoke(new Action(() =>
                                      {
                                         btnSearch.IsEnabled = true;
                                         comm.Close();
                                         // Both a true result and a reply message are needed;
                                         // otherwise the same failure message is shown and the
                                         // existing children are kept.
                                         if (ret)
                                         {
                                             if (rspMsg != null)
                                             {
                                                 // Previous children are dropped only once a reply
                                                 // has arrived, so the parent ends up with exactly
                                                 // the one device found.
                                                 m_Device.Children.Clear();

                                                 var loraDevice = new NetDevice();
                                                 // The sub-device has no IP of its own: its reply id
                                                 // is stored as the address text and as Id, and its
                                                 // model id picks both the model string and the point
                                                 // list.
                                                 loraDevice.IPAddress = rspMsg.Id.ToString();
                                                 loraDevice.Id = (int)rspMsg.Id;
                                                 loraDevice.ModelId = (int)rspMsg.MessageData[0];
                                                 loraDevice.DeviceType = DeviceTypeEnum.SerialPortDevice;
                                                 loraDevice.Mode = DeviceModelManager.Single.GetSubDeviceModelString(loraDevice.ModelId);
                                                 loraDevice.ParentDevice = m_Device;
                                                 loraDevice.DevicePointList = DevicePointConfigManager.Single.GetDevicePointList(loraDevice.ModelId);

                                                 // The version word splits into high byte and low
                                                 // byte: 0x0102 gives "1.2".
                                                 var version = (int) rspMsg.MessageData[1];
                                                 loraDevice.MainVersion = string.Format("{0}.{1}", (byte) (version >> 8),
                                                     (byte) version);
                                                 loraDevice.Name = rspMsg.MessageData[2].ToString();

                                                 m_Device.Children.Add(loraDevice);

                                                 // Reported as OK only after Children has been
                                                 // updated.
                                                 DialogResult = LanraBex.Windows.DialogResult.OK;
                                             }
                                             else
                                             {
                                                 UiMessageBox.ShowDialog("搜索设备失败!");
                                             }
                                         }
                                         else
                                         {
                                             UiMessageBox.ShowDialog("搜索设备失败!");
                                         }
                                     }));
                                });
                        });
                    }
                    else
                    {
                        // A port of 0 means no port was found; the search fails without opening a
                        // link.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            btnSearch.IsEnabled = true;
                            UiMessageBox.ShowDialog("搜索设备失败!");
                        }));
                    }
                });
        }

        #region 依赖属性

        /// <summary>
        /// Target id for a directed search; defaults to 1 and is ignored when IsBroadcast is true.
        /// </summary>
        public UInt32 SearchDeviceId
        {
            get { return (UInt32)GetValue(SearchDeviceIdProperty); }
            set { SetValue(SearchDeviceIdProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SearchDeviceId.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SearchDeviceIdProperty =
            DependencyProperty.Register("SearchDeviceId", typeof(UInt32), typeof(SearchLoRaDeviceDialog), new PropertyMetadata((UInt32)1));

        /// <summary>
        /// When true the search is addressed to UInt32.MaxValue instead of SearchDeviceId; defaults
        /// to false.
        /// </summary>
        public bool IsBroadcast
        {
            get { return (bool)GetValue(IsBroadcastProperty); }
            set { SetValue(IsBroadcastProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsBroadcast.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsBroadcastProperty =
            DependencyProperty.Register("IsBroadcast", typeof(bool), typeof(SearchLoRaDeviceDialog), new PropertyMetadata(false));

        #endregion
    }
}
