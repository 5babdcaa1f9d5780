/*
 * Reads and writes the raw setting block of network and serial devices through KonNaDAPI
 * connection and device handles, and finds network devices by MAC or IP. The UDP-based methods
 * repeat their work once for each local IPv4 address from GetLocalIPList, opening and closing
 * their handles on each pass and stopping at the first success. The TCP-based methods use one
 * connection to the given IP and port. Read buffers are sized from the model's
 * SetttingInfoByteCount, looked up through DeviceModelManager, with a floor of 1000 bytes, and the
 * result is trimmed to the length the library reports. GetNetWorkDeviceInfo builds on the UDP read
 * to fill a NetDevice's port and ID, and the class keeps no fields besides the shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using LanraBex.Entity;
namespace WelneTro.DeviceManagerTool
{
    using SyvoRo = LanraBex.DeviceAPI;
    public class DeviceSettingManager
    {
        private static DeviceSettingManager s_Manager;
        public static DeviceSettingManager Single
        {
            get
            {
                if (s_Manager == null)
                {
                    s_Manager = new DeviceSettingManager();
                }

                return s_Manager;
            }
        }
        /// <summary>
        /// The private constructor means instances come only from Single.
        /// </summary>
        private DeviceSettingManager()
        {
        }
        /// <summary>
        /// 获取指定MAC的设置数据
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool GetNetWorkDeviceData(string mac, ref SyvoRo.SearchNetworkDeviceInfo info)
        {
            // On each pass, a UDP handle on the current local address searches for up to 500
            // devices. The first entry whose MAC, formatted by BytesToMACString, equals mac by
            // exact string comparison is copied into info. If nothing matches, info is left
            // untouched, and any exception is swallowed, so the method returns false unless a
            // match was already recorded.
            bool isGetData = false;
            try
            {
                foreach (string strLocalIP in this.GetLocalIPList())
                {
                    IntPtr handle = SyvoRo.KonNaDAPI.CreateUdpConnectW(21677, 21678, strLocalIP, null, 0);
                    if (SyvoRo.KonNaDAPI.KanNaDHandleIsTrue(handle))
                    {
                        SyvoRo.SearchNetworkDeviceInfo[] asDeviceInfos = new SyvoRo.SearchNetworkDeviceInfo[500];
                        int count = SyvoRo.KonNaDAPI.C2000_SearchNetworkDevice(handle, asDeviceInfos, asDeviceInfos.Length, 1000);
                        if (count > 0)
                        {
                            for (int i = 0; i < count; i++)
                            {
                                // Guards against the library reporting more devices than the
                                // 500-slot array holds.
                                if (asDeviceInfos.Length > i)
                                {
                                    if (DeviceDataParse.BytesToMACString(asDeviceInfos[i].byMac) == mac)
                                    {
                                        info = asDeviceInfos[i];
                                        isGetData = true;
                                        break;
                                    }
                                }
                            }
                        }
                        SyvoRo.KonNaDAPI.CloseKndHandle(handle);
                    }
                    // The break inside the for loop only leaves that loop; this second break stops
                    // the scan of the remaining local addresses.
                    if (isGetData)
                    {
                        break;
                    }
                }
            }
            catch
            {
            }
            return isGetData;
        }
        public bool GetNetWorkDeviceData(string ip, ref SyvoRo.SearchNetworkDeviceInfo info, int port = 21678)
        {
            // A call with only a string and info binds to the MAC overload above, because C#
            // prefers the candidate that needs no default argument. The port must be passed to
            // reach this TCP search, as GetNetWorkDeviceSettingDataByTcp does.
            bool isGetData = false;
            IntPtr connectHandle = SyvoRo.KonNaDAPI.CreateTcpConnectW(ip, port);
            SyvoRo.SearchNetworkDeviceInfo[] asDeviceInfos = new SyvoRo.SearchNetworkDeviceInfo[100];
            if (SyvoRo.KonNaDAPI.KanNaDHandleIsTrue(connectHandle))
            {
                int count = SyvoRo.KonNaDAPI.C2000_SearchNetworkDevice(connectHandle, asDeviceInfos, asDeviceInfos.Length, 1000);
                if (count > 0)
                {
                    // Only the first device that answers on this connection is used; info stays
                    // unchanged when none answers.
                    info = asDeviceInfos[0];
                    isGetData = true;
                }
                SyvoRo.KonNaDAPI.CloseKndHandle(connectHandle);
            }
            return isGetData;
        }
        /// <summary>
        /// 根据MAC和型号获取设备的设置数据
        /// </summary>
        /// <param name="modelId"></param>
        /// <param name="mac"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public byte[] GetNetWorkDeviceSettingData(int modelId, string mac, string ip)
        {
            // Each pass creates a device handle from modelId and mac with no connection attached,
            // then reads the setting through a UDP handle on the current local address. The method
            // returns null if every pass fails or an exception is thrown.
            byte[] data = null;
            try
            {
                bool isGetData = false;
                foreach (string strLocalIP in this.GetLocalIPList())
                {
                    IntPtr deviceHandle = SyvoRo.KonNaDAPI.CreateNetworkDeviceW(modelId, IntPtr.Zero, mac);
                    if (SyvoRo.KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                    {
                        IntPtr handle = SyvoRo.KonNaDAPI.CreateUdpConnectW(21677, 21678, strLocalIP, null, 0);
                        if (SyvoRo.KonNaDAPI.KanNaDHandleIsTrue(handle))
                        {
                            //获取配置信息接口
                            DeviceModelInfo model = DeviceModelManager.Single.GetDeviceModelInfo(modelId);
                            if (model != null)
                            {
                                int byteCount = model.SetttingInfoByteCount;
                                // Example: if SetttingInfoByteCount is 468, the buffer is 1000
                                // bytes, and if C2000_GetSetting sets byteCount to 468, data
                                // becomes the first 468 bytes of it.
                                if (byteCount < 1000)
                                {
                                    byteCount = 1000;
                                }
                                byte[] arrSetting = new byte[byteCount];
                                int result = SyvoRo.KonNaDAPI.C2000_GetSetting(handle, deviceHandle, arrSetting, ref byteCount);
                                if (result == 0)
                                {
                                    // The log shows the model's expected length next to the length
                                    // the call reported, since the two can differ.
                                    TestHelper.OutputMsg($"C2000_GetSetting成功，配置长度：{model.SetttingInfoByteCount} 实际长度：{byteCount}", true);
                                    data = new byte[byteCount];
                                    Array.Copy(arrSetting, data, byteCount);
                                    SyvoRo.KonNaDAPI.CloseKndHandle(handle);
                                    isGetData = true;
                                }
                                else
                                {
                                    TestHelper.OutputMsg("UDP方式C2000_GetSetting失败，错误码：" + result.ToString(), true);
                                    SyvoRo.KonNaDAPI.CloseKndHandle(handle);
                                }

                            }
                            else
                            {
                                TestHelper.OutputMsg($"C2000_GetSetting失败，获取不到型号配置：{modelId}", true);
                                SyvoRo.KonNaDAPI.CloseKndHandle(handle);
                            }
                        }
                        else
                        {
                            TestHelper.OutputMsg($"C2000_GetSetting失败，CreateUdpConnectW failed：{modelId} localIP:{strLocalIP}", true);
                        }

                        // The device handle is closed on every pass that created it, whether or
                        // not the read worked.
                        SyvoRo.KonNaDAPI.CloseKndHandle(deviceHandle);
                    }
                    else
                    {
                        TestHelper.OutputMsg($"C2000_GetSetting失败，CreateNetworkDeviceW failed：{modelId}", true);
                    }
                    if (isGetData)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg($"C2000_GetSetting失败:{ex.ToString()}", true);
                //error
            }
            return data;
        }
        /// <summary>
        /// 根据MAC和型号获取设备的设置数据
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public byte[] GetNetWorkDeviceSettingDataByTcp(string ip, int port = 21678)
        {
            byte[] result = null;
            SyvoRo.SearchNetworkDeviceInfo searchNetworkDeviceInfo = new SyvoRo.SearchNetworkDeviceInfo();
            // The port is passed explicitly so the TCP search overload is chosen. The model and
            // MAC it finds then feed the UDP-based read, so the setting itself is fetched over UDP
            // from the local addresses, not over this TCP connection.
            if (this.GetNetWorkDeviceData(ip, ref searchNetworkDeviceInfo, port))
            {
                result = GetNetWorkDeviceSettingData((int)searchNetworkDeviceInfo.dwModel, DeviceDataParse.BytesToMACString(searchNetworkDeviceInfo.byMac), ip);
            }
            return result;
        }

        /// <summary>
        /// This version passes no completion callback and calls action immediately with the
        /// returned handle, valid or not. When ip is blank or port is not positive, action is never
        /// called and zero is returned.
        /// </summary>
        private IntPtr CreateConnectHandle(string ip, int port, Action<IntPtr> action)
        {
            IntPtr handle = IntPtr.Zero;
            if (!string.IsNullOrWhiteSpace(ip) && port > 0)
            {
                int loopId = SyvoRo.KonNaDAPI.KND_GetCurrentThread(-1);
                handle = SyvoRo.KonNaDAPI.CreateTcpConnectW(ip, port, 0, null, IntPtr.Zero, loopId, null, IntPtr.Zero, loopId);
                if (action != null)
                {
                    action(handle);
                }
            }
            return handle;
        }
        public void GetNetWorkDeviceSettingDataByTcp(string ip, int port = 21678, Action<SyvoRo.SearchNetworkDeviceInfo, byte[]> callBack = null)
        {
            // The whole exchange runs on a thread-pool thread, so the method returns at once and
            // callBack runs on that worker. callBack receives the first device found (a default
            // struct if none) and either the setting bytes or null. It is not called when ip is
            // blank or port is not positive, because the lambda below never runs in that case.
            ThreadPool.QueueUserWorkItem(obj =>
            {
                byte[] result = null;
                IntPtr deviceHandle = IntPtr.Zero;
                this.CreateConnectHandle(ip, port,
                (handle) =>
                {
                    SyvoRo.SearchNetworkDeviceInfo searchNetworkDeviceInfo = new SyvoRo.SearchNetworkDeviceInfo();
                    try
                    {
                        SyvoRo.SearchNetworkDeviceInfo[] asDeviceInfos = new SyvoRo.SearchNetworkDeviceInfo[10];
                        // Unlike the UDP read, both the search and C2000_GetSetting go over this
                        // single TCP handle; the search is capped at 10 entries and only the first
                        // is used.
                        if (SyvoRo.KonNaDAPI.KanNaDHandleIsTrue(handle) && SyvoRo.KonNaDAPI.C2000_SearchNetworkDevice(handle, asDeviceInfos, asDeviceInfos.Length, 1000) > 0)
                        {
                            searchNetworkDeviceInfo = asDeviceInfos[0];
                            deviceHandle = SyvoRo.KonNaDAPI.CreateNetworkDeviceW((int)asDeviceInfos[0].dwModel, IntPtr.Zero, DeviceDataParse.BytesToMACString(asDeviceInfos[0].byMac));
                            if (SyvoRo.KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                            {
                                DeviceModelInfo model = DeviceModelManager.Single.GetDeviceModelInfo((int)asDeviceInfos[0].dwModel);
                                if (model != null)
                                {
                                    int byteCount = model.SetttingInfoByteCount;
                                    // The same 1000-byte floor as the UDP read applies, and the
                                    // result is trimmed to the byteCount the call reports.
                                    if (byteCount < 1000)
                                    {
                                        byteCount = 1000;
                                    }
                                    byte[] buff = new byte[byteCount];
                                    if (SyvoRo.KonNaDAPI.C2000_GetSetting(handle, deviceHandle, buff, ref byteCount) == 0)
                                    {
                                        result = new byte[byteCount];
                                        Array.Copy(buff, result, byteCount);
                                    }
                                }
                                // These handles are closed here and reset to zero, so the finally
                                // block only closes handles left open by an exception.
                                SyvoRo.KonNaDAPI.CloseKndHandle(deviceHandle);
                                deviceHandle = IntPtr.Zero;
                            }
                        }
                        SyvoRo.KonNaDAPI.CloseKndHandle(handle);
                        handle = IntPtr.Zero;
                    }
                    catch (Exception ex)
                    {
                        TestHelper.OutputMsg(ex.ToString(), true);
                    }
                    finally
                    {
                        if (SyvoRo.KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                        {
                            SyvoRo.KonNaDAPI.CloseKndHandle(deviceHandle);
                        }
                        if (SyvoRo.KonNaDAPI.KanNaDHandleIsTrue(handle))
                        {
                            SyvoRo.KonNaDAPI.CloseKndHandle(handle);
                        }
                    }
                    // callBack runs after cleanup, also after a logged exception, with whatever
                    // searchNetworkDeviceInfo and result held at that point.
                    if (callBack != null)
                    {
                        callBack(searchNetworkDeviceInfo, result);
                    }
                });
            });
        }
        /// <summary>
        /// 根据MAC和型号获取设备的设置数据
        /// </summary>
        /// <param name="modelId"></param>
        /// <param name="mac"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public bool SetNetWorkDeviceData(int modelId, string mac, string ip, byte[] data)
        {
            // Each pass first sends through a UDP handle aimed at ip from the current local
            // address. If C2000_SetSetting returns nonzero, the handle is reopened without a
            // remote address and the send is tried once more. A null data throws at data.Length
            // inside the try; the exception is swallowed and false is returned.
            bool result = false;
            try
            {
                foreach (string strLocalIP in this.GetLocalIPList())
                {
                    IntPtr deviceHandle = SyvoRo.KonNaDAPI.CreateNetworkDeviceW(modelId, IntPtr.Zero, mac);
                    if (SyvoRo.KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                    {
                        IntPtr handle = SyvoRo.KonNaDAPI.CreateUdpConnectW(21677, 21678, strLocalIP, ip, 0);
                        if (SyvoRo.KonNaDAPI.KanNaDHandleIsTrue(handle))
                        {
                            TestHelper.OutputMsg("开始设置设备数据，长度：" + data.Length.ToString(), true);
                            if (SyvoRo.KonNaDAPI.C2000_SetSetting(handle, deviceHandle, data, data.Length) == 0)
                            {
                                result = true;
                                SyvoRo.KonNaDAPI.CloseKndHandle(handle);
                            }
                            else
                            {
                                SyvoRo.KonNaDAPI.CloseKndHandle(handle);
                                // The retry passes null in place of ip, the same form the read
                                // methods use.
                                handle = SyvoRo.KonNaDAPI.CreateUdpConnectW(21677, 21678, strLocalIP, null, 0);
                                if (SyvoRo.KonNaDAPI.KanNaDHandleIsTrue(handle))
                                {
                                    if (SyvoRo.KonNaDAPI.C2000_SetSetting(handle, deviceHandle, data, data.Length) == 0)
                                    {
                                        result = true;
                                        SyvoRo.KonNaDAPI.CloseKndHandle(handle);
                                    }
                                    else
                                    {
                                        TestHelper.OutputMsg($"UDP方式C2000_SetSetting失败，错误码：{result.ToString()} 数据长度:{data.Length} MAC:{mac}", true);
                                        SyvoRo.KonNaDAPI.CloseKndHandle(handle);
                                    }
                                }
                            }
                        }
                        SyvoRo.KonNaDAPI.CloseKndHandle(deviceHandle);
                    }

                    // The first successful send ends the scan of local addresses.
                    if (result)
                    {
                        break;
                    }
                }
            }
            catch
            {
                //error
            }
            return result;
        }


        public bool SetNetWorkDeviceData(int modelId, string ip, string mac, byte[] data, int port = 21678)
        {
            // A call with exactly modelId, two strings and data binds to the UDP overload above,
            // which expects mac before ip, because it needs no default argument. The port must be
            // given to reach this method, which takes ip before mac.
            bool result = false;
            IntPtr connectHandle =SyvoRo.KonNaDAPI.CreateTcpConnectW(ip, port);
            if (SyvoRo.KonNaDAPI.KanNaDHandleIsTrue(connectHandle))
            {
                IntPtr deviceHandle = SyvoRo.KonNaDAPI.CreateNetworkDeviceW(modelId, IntPtr.Zero, mac);
                if (SyvoRo.KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                {
                    TestHelper.OutputMsg("开始设置设备数据，长度：" + data.Length.ToString(), true);
                    // This is a single attempt over TCP with no retry; only a result code of 0
                    // counts as success, and both handles are closed before the method returns.
                    int resultCode = SyvoRo.KonNaDAPI.C2000_SetSetting(connectHandle, deviceHandle, data, data.Length);
                    TestHelper.OutputMsg("设置设备数据完成，结果：" + resultCode.ToString(), true);
                    if (resultCode == 0)
                    {
                        result = true;
                    }
                    SyvoRo.KonNaDAPI.CloseKndHandle(deviceHandle);
                }
                SyvoRo.KonNaDAPI.CloseKndHandle(connectHandle);
            }
            return result;
        }
        /// <param name="com"></param>
        /// <param name="modelId"></param>
        /// <param name="addr485"></param>
        /// <returns></returns>
        public byte[] GetSerialPortDeviceSettingData(int com, int modelId, int addr485, int baudrate)
        {
            byte[] data = null;
            // Serial models are looked up with GetSubDeviceModelInfo rather than
            // GetDeviceModelInfo; an unknown model returns null without opening the port.
            DeviceModelInfo model = DeviceModelManager.Single.GetSubDeviceModelInfo(modelId);
            if (model != null)
            {
                try
                {
                    IntPtr connectHandle = SyvoRo.KonNaDAPI.CreateSerialPortConnect(com, 10);
                    if (SyvoRo.KonNaDAPI.KanNaDHandleIsTrue(connectHandle))
                    {
                        // The baud rate is formatted into the option string, so 9600 gives
                        // "S:9600,n,8,1". If setting the option returns nonzero, no device handle
                        // is created and only the connection is closed.
                        if (SyvoRo.KonNaDAPI.SetConnectOptW(connectHandle, $"S:{baudrate},n,8,1") == 0)
                        {
                            IntPtr deviceHandle = SyvoRo.KonNaDAPI.CreateSerialPortDevice(modelId, addr485, connectHandle);
                            if (SyvoRo.KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                            {
                                // The same 1000-byte floor applies, and the data is trimmed to the
                                // byteCount the read reports.
                                int byteCount = model.SetttingInfoByteCount;
                                if (byteCount < 1000)
                                {
                                    byteCount = 1000;
                                }
                                byte[] buff = new byte[byteCount];
                                if (SyvoRo.KonNaDAPI.C2000_GetSetting(connectHandle, deviceHandle, buff, ref byteCount) == 0)
                                {
                                    data = new byte[byteCount];
                                    Array.Copy(buff, data, byteCount);
                                }
                            }
                            SyvoRo.KonNaDAPI.CloseKndHandle(deviceHandle);
                        }
                        SyvoRo.KonNaDAPI.CloseKndHandle(connectHandle);
                    }
                }
                catch
                {
                    //error
                }
            }
            return data;
        }
        public void GetNetWorkDeviceInfo(NetDevice netDevice)
        {
            // Reads through the UDP path using the device's stored model, MAC and IP; when that
            // returns null, netDevice is left unchanged apart from the log line.
            byte[] data = this.GetNetWorkDeviceSettingData(netDevice.ModelId, netDevice.MACAddress, netDevice.IPAddress);
            if (data != null)
            {
                // These defaults are kept when the data length matches none of the cases below,
                // and IsGetData is still set to true with them.
                int hostPort = 502;
                int id = 255;

                TestHelper.OutputMsg(string.Format("获取设置数据成功，MAC，型号：{0} MAC：{1} IP：{2} 数据长度：{3}", netDevice.ModelId, netDevice.MACAddress, netDevice.IPAddress, data.Length), true);

                // The length of the returned block selects the parser: each listed length is
                // decoded as _704DeviceInfo, and 208 as _224DeviceInfo built with the MAC. Both
                // parse from offset 0 and supply Port and DeviceID.
                switch (data.Length)
                {
                    case 127:
                    case 140:
                    case 192:
                    case 252:
                    case 256:
                    case 264:
                    case 452:
                    case 468:
                    case 472:
                    case 476:
                    case 524:
                    case 528:
                    case 548:
                    case 660:
                    case 684:
                    case 704:
                    case 768:
                    case 836:
                    case 840:
                    case 864:
                    case 1404:
                        _704DeviceInfo info = new _704DeviceInfo();
                        info.SetBytes(data, 0);
                        hostPort = (int)info.Port;
                        id = (int)info.DeviceID;
                        break;
                    case 208:
                        _224DeviceInfo info224 = new _224DeviceInfo(netDevice.MACAddress);
                        info224.SetBytes(data, 0);
                        hostPort = (int)info224.Port;
                        id = (int)info224.DeviceID;
                        break;
                    default:
                        break;
                }
                netDevice.Port = hostPort;
                netDevice.Id = id;
                netDevice.IsGetData = true;
                TestHelper.OutputMsg($"获取到设备：{netDevice.IPAddress} 端口号：{hostPort} 设备ID：{id}", true);
            }
            else
            {
                TestHelper.OutputMsg($"获取设置数据失败，MAC，型号：{netDevice.ModelId} MAC：{netDevice.MACAddress} IP：{netDevice.IPAddress}", true);
            }
        }

        /// <summary>
        /// 获取本地所有的IP地址
        /// </summary>
        /// <returns></returns>
        public List<string> GetLocalIPList()
        {
            // Collects IPv4 addresses from two sources, WMI adapter configurations first and then
            // NetworkInterface unicast addresses, skipping duplicates and 0.0.0.0. A failure in
            // either source is logged and the other source still runs.
            List<string> list = new List<string>();
            try
            {
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    if (Convert.ToBoolean(mo["ipEnabled"]))
                    {
                        // Only the first address of each IP-enabled adapter is taken; if that
                        // entry is not IPv4, the filter below drops it even when the adapter also
                        // has an IPv4 address.
                        string ip = (mo["IPAddress"] as String[])[0].ToString();
                        System.Net.IPAddress temp = System.Net.IPAddress.Any;
                        //排除0.0.0.0
                        if (!list.Contains(ip) && ip.Trim() != "0.0.0.0" && System.Net.IPAddress.TryParse(ip, out temp) && temp.AddressFamily == AddressFamily.InterNetwork)
                        {
                            list.Add(ip.Trim());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("获取本机IP地址出错：" + ex.Message, true);
            }
            //获取完以后，继续获取一次IP地址。
            //如果两次的IP地址都有，合并一下，去掉重复的。如果只有一个，则返回这个。
            //如果两次IP地址都没有，则返回一个空地址，表示使用本机地址发送。
            try
            {
                foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (UnicastIPAddressInformation addrInf in netInterface.GetIPProperties().UnicastAddresses)
                    {
                        if ((addrInf.Address.AddressFamily == AddressFamily.InterNetwork) && (addrInf.Address.ToString() != "0.0.0.0") && (!list.Contains(addrInf.Address.ToString())))
                        {
                            list.Add(addrInf.Address.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("获取本机IP地址出错：" + ex.Message, true);
            }
            if (list.Count == 0)
            {
                // Callers loop over this list, so this single empty entry still gives them one
                // pass, with an empty local address passed to CreateUdpConnectW.
                list.Add("");
            }
            return list;
        }
    }
}
