/*
 * Works as a lazily created singleton that finds a device's port and opens a communication object
 * for it. GetPort reads device point 44 from the device, or from its parent if there is one.
 * GetPortAsync treats 0 as unknown: it opens a collection connection, runs one collect pass,
 * disposes the connection and reads the point again. CreateCollectCommunication chooses network or
 * serial communication from the device kind, fills in connection details once, and retries
 * StartInit once before handing back null.
 */
using System;
using LanraBex.Entity;
using System.Windows;
using LanraBex.Windows.Common;

namespace WelneTro.DeviceManagerTool.LoRa
{
    /// <summary>
    /// LoRa设备帮助类
    /// </summary>
    public class LoRaDeviceHelper 
    {
        private static LoRaDeviceHelper s_Single;
        public static LoRaDeviceHelper Single
        {
            get
            {
                // The instance is created on first access, and the private constructor makes this
                // property the only way to get one.
                if (s_Single == null)
                {
                    s_Single = new LoRaDeviceHelper();
                }
                return s_Single;
            }
        }

        private LoRaDeviceHelper()
        { }

        /// <summary>
        /// 获取端口号
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public int GetPort(NetDevice device)
        {
            NetDevice loraDevice = device;
            if (loraDevice == null)
            { return 0; }

            // A cascaded device reads the point list of its parent instead of its own.
            if (loraDevice.ParentDevice != null)
            {
                loraDevice = device.ParentDevice;
            }

            var loRaDevicepoint = loraDevice.DevicePointList.Find(p => { if (p.DevicePointIndex == 44) { return true; } return false; });
            int port = 0;
            // Returns 0 for a null device, a missing point, a null value or a value that cannot be
            // parsed; for example, "8001" gives 8001 and "abc" gives 0.
            if (loRaDevicepoint != null && loRaDevicepoint.DevicePointValue != null && !int.TryParse(loRaDevicepoint.DevicePointValue, out port))
            {
                port = 0;
            }

            return port;
        }

        /// <summary>
        /// 获取端口号
        /// </summary>
        /// <param name="device"></param>
        /// <param name="action"></param>
        public void GetPortAsync(NetDevice device, Action<int> action)
        {
            int port = GetPort(device);
            if (port == 0)
            {
                // The collect pass is expected to fill the point list, which is why GetPort runs
                // again afterwards. If the connection fails or collecting throws, 0 can still
                // reach action.
                CreateCollectCommunication(device, (communication) =>
                {
                    try
                    {
                        if (communication != null)
                        {
                            communication.StartCollectData(1000);
                            communication.Dispose();
                        }
                    }
                    catch (Exception ex)
                    {
                        WelneTro.TestHelper.OutputMsg(ex.ToString(), true);
                    }

                    port = GetPort(device);
                    if (action != null)
                    {
                        action(port);
                    }
                });
            }
            else
            {
                if (action != null)
                {
                    action(port);
                }
            }
        }

        /// <summary>
        /// 创建设备采集通讯对象
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public void CreateCollectCommunication(Device device, Action<BaseDeviceCommunication> action)
        {
            BaseDeviceCommunication communication = null;

            if (device is NetDevice)
            {
                NetDevice nd = device as NetDevice;
                // Any other class of NetDevice leaves communication null, and action receives
                // null.
                if (nd.DeviceClass == SyvoroClass.GPRS || nd.DeviceClass == SyvoroClass.LANRABEX)
                {
                    if (nd.DeviceType == DeviceTypeEnum.NetWorkDevice)
                    {
                        // Details are fetched only until IsGetData becomes true.
                        if (!nd.IsGetData)
                        {
                            if (nd.DeviceClass == SyvoroClass.GPRS)
                            {
                                //GPRS设备
                                DeviceSettingManager.Single.GetNetWorkDeviceInfo(nd);
                            }
                            else
                            {
                                BaseDeviceObject baseDevice = LanraBex.Windows.Common.DeviceSettingManager.Singleton.GetDeviceDetailInfo(nd.MACAddress, false);
                                if (baseDevice != null && baseDevice.NetWorkList != null && baseDevice.NetWorkList.Length > 0)
                                {
                                    // The first network entry supplies the port and ID, and a port
                                    // of 0 becomes 502. IsGetData is set only on this success
                                    // path.
                                    nd.Port = baseDevice.NetWorkList[0].ModbusPort;
                                    if (baseDevice.NetWorkList[0].ModbusPort == 0)
                                    {
                                        nd.Port = 502;
                                    }
                                    nd.Id = baseDevice.NetWorkList[0].ModbusID;
                                    nd.IsGetData = true;
                                }
                                else
                                {
                                    // Defaults of 502 and ID 255 are used without setting
                                    // IsGetData, so the next call fetches the details again.
                                    nd.Port = 502;
                                    nd.Id = 255;
                                }
                            }
                        }

                        //vcom服务器设备
                        nd.ServerHandle = ServerCommunicationManager.Single.GetDeviceConnectHandle(nd.MACAddress);
                        communication = new NetWorkClientCommunication(nd);
                        WelneTro.TestHelper.OutputMsg("获取到客户端连接句柄：" + nd.ServerHandle.ToString(), true);
                    }
                    else
                    {
                        WelneTro.TestHelper.OutputMsg("获取级联设备通讯句柄", true);
                        // A cascaded device connects through the handle of its parent's MAC
                        // address. Without a parent, communication stays null.
                        if (nd.ParentDevice != null)
                        {
                            nd.ServerHandle = ServerCommunicationManager.Single.GetDeviceConnectHandle(nd.ParentDevice.MACAddress);
                            WelneTro.TestHelper.OutputMsg("获取级联设备父对象通讯句柄：" + nd.ServerHandle.ToString(), true);

                            communication = new NetWorkClientCommunication(nd);
                            WelneTro.TestHelper.OutputMsg("获取到客户端连接句柄：" + nd.ServerHandle.ToString(), true);
                        }
                        else
                        {
                            WelneTro.TestHelper.OutputMsg("获取级联设备通讯句柄失败，父对象为空", true);
                        }
                    }
                }
            }
            else
            {
                // Any non-network device is treated as a serial port device.
                communication = new SerialPortCommunication(device as SerialPortDevice);
            }

            if (communication != null)
            {
                communication.StartInit((result) =>
                {
                    if (!result)
                    {
                        // The first failure gets a single retry. A second failure logs a message,
                        // disposes the object and passes null to action.
                        communication.StartInit((result1) =>
                        {
                            if (!result1)
                            {
                                MainWindow.OutputMsg(WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.ConnectDeviceFailed"));
                                communication.Dispose();
                                communication = null;
                            }

                            if (action != null)
                            {
                                action(communication);
                            }
                        });
                    }
                    else
                    {
                        if (action != null)
                        {
                            action(communication);
                        }
                    }
                });
            }
            else
            {
                if (action != null)
                {
                    action(communication);
                }
            }
        }
    }
}
