/*
 * Finds a DTU on a serial port, then reads its settings into a settings window or changes or
 * clears its password over that port. Each operation opens its own DTUSerialPortClient through
 * GetDTUSerialPortClient, sends one DTUMessageBag, and disposes the client when the reply callback
 * runs. SearchDevice builds a SerialPortDevice from the reply. The other methods take that device
 * back, reuse its port settings and address their bag with its SerialNumber. If the port cannot be
 * opened, SearchDevice and the password methods report null or false at once, and SetDTUDevice
 * does nothing. Only the search client is kept in a field, so Close can release it; the other
 * clients live only in their callbacks.
 */
using System;
using System.Linq;
using System.Text;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUTool.Controls;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// DTU设备搜索类
    /// </summary>
    public class DTUDeviceSearchHelper
    {
        /// <summary>
        /// Lazily created shared instance. The constructor is private, so Single is the only way to
        /// get one.
        /// </summary>
        private static DTUDeviceSearchHelper s_Single;


        /// <summary>
        /// 实例
        /// </summary>
        public static DTUDeviceSearchHelper Single
        {
            get
            {
                if (s_Single == null)
                {
                    s_Single = new DTUDeviceSearchHelper();
                }
                return s_Single;
            }
        }

        /// <summary>
        /// Client of the most recent SearchDevice call. Close disposes it, and the next search
        /// replaces it.
        /// </summary>
        private DTUSerialPortClient m_SearchClient = null;

        private DTUDeviceSearchHelper()
        {
        }

        /// <summary>
        /// 搜索设备
        /// </summary>
        /// <param name="com"></param>
        /// <param name="baudrate"></param>
        /// <param name="databits"></param>
        /// <param name="stopbits"></param>
        /// <param name="parity"></param>
        public void SearchDevice(int com, int baudrate, int databits, int stopbits, int parity,Action<SerialPortDevice> action)
        {
            if (action == null)
            {
                return;
            }
            // Disposes the client from any earlier search before the port is opened again, so only
            // one search client is held at a time.
            Close();
            m_SearchClient = GetDTUSerialPortClient(com,baudrate, databits, stopbits,parity);
            if (m_SearchClient != null)
            {
                DTUMessageBag namesBag = new DTUMessageBag(0xff01);
                // The callback disposes this local copy rather than the field. If a later search
                // has already replaced m_SearchClient, the newer client is left open.
                DTUSerialPortClient searchClient = m_SearchClient;
                m_SearchClient.SendMessage(namesBag, (rndBag) =>
                {
                    searchClient.Dispose();
                    // The device is built and action is called through the WPF application
                    // dispatcher, so the caller's handler runs on the UI thread.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {

                        // device stays null when there is no reply, the reply has no data, or its
                        // first item is not a GPRSDTUDeviceInfo; action then receives null.
                        SerialPortDevice device = null;
                        if (rndBag != null && rndBag.MessageData.Count > 0)
                        {
                            GPRSDTUDeviceInfo deviceInfo = rndBag.MessageData[0] as GPRSDTUDeviceInfo;
                            if (deviceInfo != null)
                            {
                                TestHelper.OutputMsg("搜索到DTU设备，序号号：" + deviceInfo.DeviceSerialNumber.ToString(), true);
                                device = new SerialPortDevice();
                                device.Com =com;
                                // The 485 address is fixed at 1 for every device found this way.
                                device.Address485 = 1;
                                device.SerialNumber = deviceInfo.DeviceSerialNumber;
                                device.DeviceObject = deviceInfo;
                                device.Name = deviceInfo.DeviceName;
                                device.DeviceClass = SyvoroClass.DTU;
                                device.Baudrate = baudrate;
                                device.DataBit = databits;
                                device.StopBit = stopbits;
                                // Parity is stored as the integer's text. The other three public
                                // methods turn it back with Convert.ToInt32, so it must stay a
                                // decimal integer string.
                                device.Parity = parity.ToString();
                                device.ModelId = deviceInfo.DeviceType;

                                // The model text is the configured model name when DeviceType has
                                // an entry in the model table, otherwise DeviceType's own text.
                                GPRSDTUDeviceConfig categoryConfig = GPRSDTUDeviceConfigHelper.Single.GetGPRSDTUDeviceConfig(deviceInfo.DeviceType);
                                if (categoryConfig != null)
                                {
                                    device.ModelString = categoryConfig.DeviceModelName;
                                }
                                else
                                {
                                    device.ModelString = deviceInfo.DeviceType.ToString();
                                }
                                // The bytes are reversed so the most significant byte prints
                                // first. On a little-endian machine a Version of 0x01020304 gives
                                // bytes 04 03 02 01, which reverse to 01 02 03 04 and show as
                                // 1.2.3.4.
                                byte[] b = Enumerable.Reverse(BitConverter.GetBytes(deviceInfo.Version)).ToArray();
                                var version = string.Format("{0}.{1}.{2}.{3}", b[0].ToString(), b[1].ToString(),
                                    b[2].ToString(), b[3].ToString());
                                device.Version = version;
                            }
                        }
                        action(device);
                    }));
                });
            }
            else
            {
                // Opening the port failed, so action is called at once on the caller's thread
                // rather than through the dispatcher.
                action(null);
            }
        }

        /// <summary>
        /// Releases the current search client. Exceptions from Dispose are swallowed, so Close can
        /// be called whether or not a search ran.
        /// </summary>
        public void Close()
        {
            try
            {
                if (m_SearchClient != null)
                {
                    m_SearchClient.Dispose();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens the given COM number with the given line settings (com 3 becomes "COM3") and
        /// returns the open client or null. A client that fails to open is disposed before null is
        /// returned. An exception while creating or opening is logged, and null is returned.
        /// </summary>
        private DTUSerialPortClient GetDTUSerialPortClient(int com, int baudrate, int databits, int stopbits, int parity)
        {
            try
            {
                DTUSerialPortClient client = new DTUSerialPortClient();
                client.Com = string.Format("COM{0}", com);
                client.Baudrate = baudrate;
                client.DataBit = databits;
                client.StopBit = stopbits;
                client.Pairty = parity;

                if (client.Open())
                {
                    return client;
                }
                else
                {
                    client.Dispose();
                }
            }
            catch (Exception)
            {
                TestHelper.OutputMsg(string.Format("打开串口：{0} 失败",com), true);
            }
            return null;
        }

        /// <summary>
        /// 打开配置设备界面
        /// </summary>
        /// <param name="device"></param>
        public void SetDTUDevice(SerialPortDevice device)
        {
            if (device == null)
            {
                return;
            }
            // Reopens the port with the settings stored on the device. Parity must parse as an
            // integer, or Convert.ToInt32 throws here before any message is sent.
            var client = GetDTUSerialPortClient(device.Com, device.Baudrate, device.DataBit, device.StopBit,Convert.ToInt32(device.Parity));
            if (client != null)
            {
                DTUMessageBag namesBag = new DTUMessageBag(0xff0b);
                // The bag is addressed to the device through the serial number in its header.
                namesBag.MessageBagHead.DeviceNumber = device.SerialNumber;

                client.SendMessage(namesBag, (mesBag) =>
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // At least three data items are needed: index 0 is read as base
                            // parameters, 1 as network parameters and 2 as serial-port parameters.
                            // An item of another type leaves that property null.
                            if (mesBag != null && mesBag.MessageData.Count > 2)
                            {
                                BaseGPRS_DTU_Info deviceInfo = new BaseGPRS_DTU_Info();
                                deviceInfo.BaseInfo = mesBag.MessageData[0] as GPRSDTUBasePara;

                                deviceInfo.NetworkPara = mesBag.MessageData[1] as GPRSDTUNetworkPara;
                                deviceInfo.ComPara = mesBag.MessageData[2] as GPRSDTUComPara;
                                deviceInfo.DeviceObject = device.DeviceObject as GPRSDTUDeviceInfo;
                                // This block already runs on the dispatcher, so Invoke on the same
                                // dispatcher runs the window code directly. ShowDialog then blocks
                                // until the settings window closes.
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    // The settings window opens the port itself when it writes,
                                    // so this client lets the port go first.
                                    client.Dispose();
                                    BaseGPRS_DTUSettingWindow window = new BaseGPRS_DTUSettingWindow(deviceInfo);
                                    window.IsSerialPort = true;
                                    window.SelectedCom = string.Format("COM{0}", device.Com);
                                    window.SelectedBaudrate = device.Baudrate;
                                    window.SelectedDataBit = device.DataBit;
                                    window.SelectedStopBit = device.StopBit;
                                    window.SelectedParity = Convert.ToInt32(device.Parity);
                                    window.ShowDialog();
                                }));
                            }
                            else
                            {
                                // On a short or missing reply the user sees the read-failed
                                // message, and the client is still disposed, as on every path
                                // here.
                                LanraBex.Windows.UiMessageBox.ShowDialog(Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.GetDataFailed"));
                                client.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception while reading the reply or building the window is
                            // logged and shown to the user, and the client is disposed.
                            TestHelper.OutputMsg("解析串口搜索返回数据出错，原因：" + ex.Message, true);
                            LanraBex.Windows.UiMessageBox.ShowDialog(Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.GetDataFailed"));
                            client.Dispose();
                        }
                    }));
                });
            }
        }

        /// <summary>
        /// 设置密码
        /// </summary>
        /// <param name="device"></param>
        /// <param name="oldPassword"></param>
        /// <param name="newPassword"></param>
        public void SetDTUPassword(SerialPortDevice device, string oldPassword, string newPassword, Action<bool> action)
        {
            TestHelper.OutputMsg("开始设置DTU密码，设备序列号："+device.SerialNumber.ToString(), true);
            var client = GetDTUSerialPortClient(device.Com, device.Baudrate, device.DataBit, device.StopBit, Convert.ToInt32(device.Parity));
            if (client != null)
            {
                // The old password and then the new password are added as the bag's data items, in
                // that order.
                DTUMessageBag namesBag = new DTUMessageBag(0xff81);
                namesBag.MessageBagHead.DeviceNumber = device.SerialNumber;
                namesBag.MessageData.Add(oldPassword);
                namesBag.MessageData.Add(newPassword);

                client.SendMessage(namesBag, (mesBag) =>
                {
                    // The client is disposed before the reply is read, so the port is released
                    // even if action throws.
                    client.Dispose();
                    bool success = false;
                    // A null or empty reply counts as failure. Otherwise the first item, converted
                    // to an int, must be 0 for success, and that value is logged either way.
                    if (mesBag != null && mesBag.MessageData.Count > 0)
                    {
                        int result = Convert.ToInt32(mesBag.MessageData[0]);
                        if (result == 0)
                        {
                            success = true;
                        }
                        TestHelper.OutputMsg("设置DTU密码结果："+ result.ToString(), true);
                    }
                    else
                    {
                        TestHelper.OutputMsg("设置DTU密码失败，原因：响应超时", true);
                    }
                    // action is called directly from the SendMessage callback, not through the
                    // dispatcher as in SearchDevice. It runs on whichever thread delivers that
                    // callback.
                    if (action != null)
                    {
                        action(success);
                    }
                });
            }
            else
            {
                // Failure to open the port is reported synchronously with false.
                TestHelper.OutputMsg("设置DTU密码失败，原因：打开串口失败", true);
                if (action != null)
                {
                    action(false);
                }
            }
        }

        /// <summary>
        /// 清除密码
        /// </summary>
        /// <param name="device"></param>
        /// <param name="clearPassword"></param>
        public void ClearDTUPassword(SerialPortDevice device, int clearPassword, Action<bool> action)
        {
            // Same flow as SetDTUPassword but without logging. The single data item is
            // clearPassword, and a first reply item of 0 means success.
            var client = GetDTUSerialPortClient(device.Com, device.Baudrate, device.DataBit, device.StopBit, Convert.ToInt32(device.Parity));
            if (client != null)
            {
                DTUMessageBag namesBag = new DTUMessageBag(0xff8b);
                namesBag.MessageBagHead.DeviceNumber = device.SerialNumber;
                namesBag.MessageData.Add(clearPassword);

                client.SendMessage(namesBag, (mesBag) =>
                {
                    client.Dispose();
                    bool success = false;
                    if (mesBag != null && mesBag.MessageData.Count > 0)
                    {
                        int result = Convert.ToInt32(mesBag.MessageData[0]);
                        if (result == 0)
                        {
                            success = true;
                        }
                    }
                    if (action != null)
                    {
                        action(success);
                    }
                });
            }
            else
            {
                if (action != null)
                {
                    action(false);
                }
            }
        }
    }
}
