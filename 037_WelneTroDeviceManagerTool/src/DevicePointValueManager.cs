/*
 * Lazily shares one DevicePointValueManager and, for network devices of class LANRABEX, opens an
 * asynchronous TCP connection whose completion callback creates a device handle for the device's
 * model and MAC, binds it to the connection and sets a connection option. CollectDevicePointValue
 * drives the flow and relies on the private CreateConnectHandle to hand it the connection handle
 * through a callback, whether that handle is valid or not. The caller's action runs on the failure
 * paths and for unrecognised device kinds; when the handles are created and bound, it is not run.
 * Two helpers convert between DateTime values and whole seconds since the Unix epoch.
 */
using System;
using LanraBex.Entity;
using SyvoRo = LanraBex.DeviceAPI;
namespace WelneTro.DeviceManagerTool
{
    public class DevicePointValueManager
    {
        /// <summary>
        /// Backing field for Single; it is created on the first read of Single and reused
        /// afterwards.
        /// </summary>
        private static DevicePointValueManager s_Single;
        public static DevicePointValueManager Single
        {
            get
            {
                if (s_Single == null)
                {
                    s_Single = new DevicePointValueManager();
                }

                return s_Single;
            }
        }

        /// <summary>
        /// For LANRABEX devices the work finishes inside the CreateConnectHandle callback, so this
        /// method can return before any handle exists and action may run later, from within that
        /// callback.
        /// </summary>
        public void CollectDevicePointValue(Device device, Action action)
        {
            if (device is NetDevice)
            {
                NetDevice netDevice = (NetDevice)device;
                if (netDevice.DeviceClass == SyvoroClass.LANRABEX)
                {
                    this.CreateConnectHandle(netDevice.IPAddress, netDevice.Port,
                        (connectHandle) =>
                        {
                            // A failed connection also reaches this point, because
                            // CreateConnectHandle forwards an invalid handle straight to this
                            // callback.
                            if (LanraBex.DeviceAPI.KonNaDAPI.KanNaDHandleIsTrue(connectHandle))
                            {
                                IntPtr deviceHandle = LanraBex.DeviceAPI.KonNaDAPI.CreateNetworkDeviceW(netDevice.ModelId, connectHandle, netDevice.MACAddress);
                                if (LanraBex.DeviceAPI.KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                                {
                                    LanraBex.DeviceAPI.KonNaDAPI.BindDeviceAndConnect(deviceHandle, connectHandle);
                                    LanraBex.DeviceAPI.KonNaDAPI.SetConnectOptW(connectHandle, "A:255");
                                }
                                else
                                {
                                    // Only the connection handle exists on this path, so it is
                                    // closed before failure is reported through action.
                                    LanraBex.DeviceAPI.KonNaDAPI.CloseKndHandle(connectHandle);
                                    if (action != null)
                                        action();
                                }
                            }
                            else
                            {
                                if (action != null)
                                    action();
                            }
                        });
                }
                else
                {
                    // A non-LANRABEX device that has a parent gets no callback at all.
                    if (netDevice.ParentDevice == null)
                    {
                        if (action != null)
                            action();
                    }
                }
            }
            else if (device is SerialPortDevice)
            {
                SerialPortDevice serialDevice = (SerialPortDevice)device;
            }
            else
            {
                if (action != null)
                    action();
            }
        }
        private void CreateConnectHandle(string ip, int port, Action<IntPtr> action)
        {
            // The handle stays zero when ip is blank or port is not positive, so no connection is
            // attempted and the zero handle goes straight to the check below.
            IntPtr handle = IntPtr.Zero;
            if (!string.IsNullOrWhiteSpace(ip) && port > 0)
            {
                // The loop id returned by KND_GetCurrentThread(-1) is passed in both loop-id
                // positions of CreateTcpConnectW.
                int loopId = LanraBex.DeviceAPI.KonNaDAPI.KND_GetCurrentThread(-1);
                handle = LanraBex.DeviceAPI.KonNaDAPI.CreateTcpConnectW(ip, port, 0,
                            (connection_handle, tcp_handle, param_ptr) =>
                            {
                                // Forwards the library's tcp_handle argument to the caller's
                                // action, not the handle returned by CreateTcpConnectW.
                                if (action != null)
                                {
                                    action(tcp_handle);
                                }
                            }, IntPtr.Zero, loopId, null, IntPtr.Zero, loopId);

            }

            // When the returned handle fails KanNaDHandleIsTrue, action is called here
            // synchronously with that handle; a valid handle is delivered later through the
            // callback above instead.
            if (!LanraBex.DeviceAPI.KonNaDAPI.KanNaDHandleIsTrue(handle))
            {
                if (action != null)
                    action(handle);
            }
        }
        /// <summary>
        /// 本地时间转Unix时间戳
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public int DateTimeToTimeStamp(DateTime dateTime)
        {
            DateTime startTime = new DateTime(1970, 1, 1, 0, 0, 0); ;
            // ToUniversalTime converts a local value, or an unspecified one treated as local, to
            // UTC before the epoch is subtracted, and the cast drops fractional seconds: a time
            // 100.9 seconds after the epoch in UTC gives 100.
            return (int)(dateTime.ToUniversalTime() - startTime).TotalSeconds;
        }
        /// <summary>
        /// 时间戳转本地时间
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public DateTime TimeStampToDateTime(int timestamp)
        {
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0);
            // The epoch value has unspecified kind, so ToLocalTime treats the sum as UTC. A
            // timestamp of 3600 gives one hour after the epoch, shifted into the machine's time
            // zone, and negative values land before the epoch.
            dateTime = dateTime.AddSeconds(timestamp);
            return dateTime.ToLocalTime();
        }
    }
}
