/*
 * Opens the right value dialog for a point and carries out writes to a device through a
 * communicator. GetCommunication is the shared step: it either hands back the caller's
 * communicator or builds and initialises one for the device, and tells the callback whether it is
 * new. The write methods dispose only new communicators after use. SetDevicePointValue reports a
 * single result on the UI dispatcher; BatchSetDevicePointValue writes a list of values and reports
 * the outcome of the last write.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LanraBex.DeviceAPI;

namespace WelneTro.DeviceManagerTool.DevicePointControl
{
    /// <summary>
    /// 测点控制管理类
    /// </summary>
    public class DevicePointControlManager
    {
        /// <summary>
        /// Created on the first read of Single and never replaced afterwards.
        /// </summary>
        private static DevicePointControlManager s_Single = null;
        /// <summary>
        /// 单一实例
        /// </summary>
        public static DevicePointControlManager Single
        {
            get
            {
                if (s_Single == null)
                {
                    s_Single = new DevicePointControlManager();
                }
                return s_Single;
            }
        }

        /// <summary>
        /// 显示测点值设置对话框
        /// </summary>
        public void ShowDevicePointControlDialog(Device device, DevicePointModel devicePoint, BaseDeviceCommunication communication = null)
        {
            // Digital points get the toggle dialog. Every other class gets the generic dialog with
            // no item list and ratio 1, so that dialog picks its editor from the point itself.
            if (devicePoint.DevicePointClassId == (int)ControlType.Digital)
            {
                new DigitalDevicePointDialog(device, devicePoint, communication).ShowDialog(null, false, false);
            }
            else
            {
                new DevicePointControlDialog(device, devicePoint, communication).ShowDialog(null, false, false);
            }
        }

        /// <summary>
        /// 设置测点值
        /// </summary>
        /// <param name="communication"></param>
        /// <param name="device"></param>
        /// <param name="devicePoint"></param>
        /// <param name="devicePointValue"></param>
        public void SetDevicePointValue(BaseDeviceCommunication communication, Device device, DevicePointModel devicePoint, object devicePointValue, Action<bool> action)
        {
            this.GetCommunication(communication, device, (comm, isNewCommunicator) =>
            {
                bool result = false;
                if (comm != null)
                {
                    // ModelId is copied from the device onto the passed point model before the
                    // write, so the model changes even if the write fails.
                    devicePoint.ModelId = device.ModelId;
                    result = comm.SetDevicePoint(devicePoint, devicePointValue);
                    // Only communicators built by GetCommunication are disposed; a caller's
                    // communicator stays open for reuse.
                    if (isNewCommunicator)
                    {
                        comm.Dispose();
                        comm = null;
                    }
                }
                // A missing communicator still reports false, and the callback is posted to the
                // application dispatcher so it runs on the UI thread.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (action != null)
                    {
                        action(result);
                    }
                }));
            });
        }

        /// <summary>
        /// 批量设置测点值
        /// </summary>
        /// <param name="communication"></param>
        /// <param name="device"></param>
        /// <param name="devicePoint"></param>
        /// <param name="devicePointValueList"></param>
        public void BatchSetDevicePointValue(BaseDeviceCommunication communication, Device device, DevicePointModel devicePoint, List<object> devicePointValueList, Action<bool> action)
        {
            this.GetCommunication(communication, device, (comm, isNewCommunicator) =>
            {
                if (comm != null)
                {
                    bool result = false;
                    devicePoint.ModelId = device.ModelId;
                    // Every value goes to the same point in list order. result is overwritten on
                    // each pass, so only the last write's outcome is reported, and an empty list
                    // reports false.
                    foreach (object devicePointValue in devicePointValueList)
                    {
                        result = comm.SetDevicePoint(devicePoint, devicePointValue);
                    }
                    if (isNewCommunicator)
                    {
                        comm.Dispose();
                        comm = null;
                    }
                    // Unlike in SetDevicePointValue, this callback is invoked directly on
                    // whichever thread ran the communicator callback.
                    if (action != null)
                    {
                        action(result);
                    }
                }
                else
                {
                    if (action != null)
                    {
                        action(false);
                    }
                }
            });
        }

        /// <summary>
        /// 获取通讯器
        /// </summary>
        public void GetCommunication(BaseDeviceCommunication communication, Device device, Action<BaseDeviceCommunication, bool> action)
        {
            BaseDeviceCommunication comm = null;
            if (communication == null)
            {
                if (device is NetDevice)
                {
                    NetDevice netDevice = device as NetDevice;
                    // A device of type NetWorkDevice looks up its server connection handle by its
                    // own MAC address; any other network device uses its parent's.
                    if (netDevice.DeviceType == DeviceTypeEnum.NetWorkDevice)
                    {
                        netDevice.ServerHandle = ServerCommunicationManager.Single.GetDeviceConnectHandle(netDevice.MACAddress);
                        comm = new NetWorkClientCommunication(netDevice);                        
                    }
                    else
                    {
                        netDevice.ServerHandle = ServerCommunicationManager.Single.GetDeviceConnectHandle(netDevice.ParentDevice.MACAddress);
                        comm = new NetWorkClientCommunication(netDevice);
                    }
                }
                else
                {
                    comm = new SerialPortCommunication(device as SerialPortDevice);
                }
                if (comm == null)
                {
                    if (action != null)
                    {
                        action(null, false);
                    }
                    return;
                }
                // Initialisation completes through a callback. On failure the callback receives
                // null but still true for isNew, and both write methods test for null before
                // disposing.
                comm.StartInit((result) =>
                {
                    // 初始化失败设置为空
                    if (!result)
                    {
                        comm = null;
                    }
                    if (action != null)
                    {
                        action(comm, true);
                    }
                });
            }
            else
            {
                // A caller's communicator is passed through synchronously, without initialisation
                // and with isNew false.
                comm = communication;
                if (action != null)
                {
                    action(comm, false);
                }
            }
        }
    }
}
