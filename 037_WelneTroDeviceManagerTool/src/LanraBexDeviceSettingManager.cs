/*
 * Reads and writes the settings of devices through the KonNaDAPI library over UDP, TCP or a serial
 * port, and lists this machine's IPv4 addresses. Callers reach one lazily created instance through
 * Single. Each operation opens a connection handle, and where needed a device handle built from a
 * model number and MAC. It then calls a C2000 search, read or write routine, where a return of 0
 * counts as success, and closes its handles before returning. The UDP paths try each local address
 * in turn and stop at the first success, while the TCP and serial paths use a single connection.
 * Failures come back as false or null, and some paths swallow or log exceptions through
 * TestHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Management;
using LanraBex.DeviceAPI;
using WelneTro;
using LanraBex.Windows.Common;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// Holds no per-instance state; the only field is the static reference to the shared instance.
    /// </summary>
    public class LanraBexDeviceSettingManager
    {
        /// <summary>
        /// 静态管理类
        /// </summary>
        static LanraBexDeviceSettingManager s_Manager = null;

        /// <summary>
        /// 设备模型配置管理类单实例
        /// </summary>
        public static LanraBexDeviceSettingManager Single
        {
            get
            {
                // The instance is created on the first access and reused after that. The private
                // constructor leaves Single as the only way to get one.
                if(s_Manager == null)
                {
                    s_Manager = new LanraBexDeviceSettingManager();
                }
                return s_Manager;
            }
        }

        private LanraBexDeviceSettingManager()
        {
        }

        /// <summary>
        /// 通过UDP方式获取设备的通用设置
        /// </summary>
        /// <param name="mac"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool GetNetWorkDeviceData(string mac,ref SearchNetworkDeviceInfo info)
        {
            // A UDP search is made from each local address of DeviceSettingManager in turn, until
            // one finds a device whose MAC matches mac.
            bool flag = false;

            try
            {
                List<string> ipList = DeviceSettingManager.Single.GetLocalIPList();
                foreach (string ip in ipList)
                {
                    // Opens a UDP connection bound to this local address, with the fixed port pair
                    // 21677/21678 and no remote address.
                    IntPtr handle = KonNaDAPI.CreateUdpConnectW(21677, 21678, ip, null);
                    if (KonNaDAPI.KanNaDHandleIsTrue(handle))
                    {
                        // At most 500 answers are accepted per address, and 1000 is passed as the
                        // search timeout argument.
                        SearchNetworkDeviceInfo[] ls = new SearchNetworkDeviceInfo[500];
                        int count = KonNaDAPI.C2000_SearchNetworkDevice(handle, ls, ls.Length, 1000);
                        if (count > 0)
                        {
                            for (int i = 0; i < count; i++)
                            {
                                // Guards against a returned count larger than the 500-entry array.
                                if (ls.Length > i)
                                {
                                    // Devices are matched on the MAC text produced by
                                    // BytesToMACString, so mac must be written in that same
                                    // format.
                                    if (DeviceDataParse.BytesToMACString(ls[i].byMac) == mac)
                                    {
                                        info = ls[i];
                                        flag = true;
                                        break;
                                    }
                                }
                            }
                        }
                        // The handle is closed whether or not a match was found, before the check
                        // below leaves the address loop.
                        KonNaDAPI.CloseKndHandle(handle);
                    }
                    if (flag == true)
                    {
                        break;
                    }
                }
            }
            catch { }
            // Returns false when no address found the device or an exception occurred; in that
            // case info keeps the value it was passed with.
            return flag;
        }

        /// <summary>
        /// 通过TCP方式获取设备的通用设置
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool GetNetWorkDeviceData(string ip, ref SearchNetworkDeviceInfo info, int port = 21678)
        {
            bool flag = false;
            // Connects straight to the device address. The first search answer is taken as the
            // device, and the array of 100 only bounds how many answers are accepted.
            IntPtr handle = KonNaDAPI.CreateTcpConnectW(ip, port);
            SearchNetworkDeviceInfo[] ls = new SearchNetworkDeviceInfo[100];
            if (KonNaDAPI.KanNaDHandleIsTrue(handle))
            {
                int count = KonNaDAPI.C2000_SearchNetworkDevice(handle, ls, ls.Length, 1000);
                if (count > 0)
                {
                    info = ls[0];
                    flag = true;
                }
                KonNaDAPI.CloseKndHandle(handle);
            }
            // Returns false when the connection fails or the search returns nothing; info then
            // stays unchanged.
            return flag;
        }

        /// <summary>
        /// 获取网络设备的具体设置
        /// </summary>
        /// <param name="modelId"></param>
        /// <param name="mac"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public byte[] GetNetWorkDeviceSettingData(int modelId, string mac, string ip)
        {
            byte[] data = null;
            try
            {
                // Only a model known to DeviceModelManager.Singleton is read; for any other model,
                // null is returned without contacting the device.
                if (LanraBex.Windows.Common.DeviceModelManager.Singleton.GetModelConfig(modelId) != null)
                {
                    int length = 100;
                    data = new byte[length];
                    // Reads by MAC through C2000API into a 100-byte buffer, passing a one-byte
                    // array, 0 and a timeout of 3000. On success the full 100-byte buffer is
                    // returned as allocated.
                    if (C2000API.GetC2000SettingV2(mac,new byte[1],0, data, ref length, 3000) != true)
                    {
                        data = null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and data is returned as it stands at that point.
                TestHelper.OutputMsg(string.Format("C2000_GetSetting失败:{0}", ex.ToString()), true);
            }
            return data;
        }

        /// <summary>
        /// 获取TCP设备数据
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public byte[] GetNetWorkDeviceSettingDataByTcp(string ip, int port = 21678)
        {
            byte[] data = null;
            SearchNetworkDeviceInfo info = new SearchNetworkDeviceInfo();
            // Works in two steps. A TCP search at ip supplies the model number and MAC, which are
            // then fed to the MAC-based read above. Returns null when the search finds nothing.
            if (GetNetWorkDeviceData(ip, ref info, port))
            {
                data = GetNetWorkDeviceSettingData((int)info.dwModel, DeviceDataParse.BytesToMACString(info.byMac), ip);
            }
            return data;
        }

        /// <summary>
        /// Opens a TCP connection tied to the thread id from KND_GetCurrentThread and hands the
        /// handle to action synchronously before returning it. For a blank ip or a port of 0 or
        /// less, nothing is opened, action is not called, and IntPtr.Zero is returned. Ownership
        /// passes to action; the caller here closes the handle inside it.
        /// </summary>
        private IntPtr CreateConnectHandle(string ip, int port, Action<IntPtr> action)
        {
            IntPtr handle = IntPtr.Zero;
            if (!string.IsNullOrWhiteSpace(ip) && port > 0)
            {
                int threadId = KonNaDAPI.KND_GetCurrentThread(-1);
                handle = KonNaDAPI.CreateTcpConnectW(ip, port,0,null,IntPtr.Zero,threadId,null,IntPtr.Zero,threadId);
                if(action != null)
                {
                    action(handle);
                }
            }
            return handle;
        }



        /// <summary>
        /// 通过TCP方式获取设备配置
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="callBack"></param>
        /// <returns></returns>
        public void GetNetWorkDeviceSettingDataByTcp(string ip, int port = 21678,Action<SearchNetworkDeviceInfo,byte[]> callBack = null)
        {
            // Returns at once and does all its work on a thread-pool thread. callBack runs on that
            // thread with the found info and the settings bytes, which are null when any step
            // fails. For a blank ip or a non-positive port, CreateConnectHandle skips the lambda
            // and callBack never runs.
            ThreadPool.QueueUserWorkItem((obj) => 
            {
                byte[] data = null;
                IntPtr deviceHandle = IntPtr.Zero;
                CreateConnectHandle(ip, port, (IntPtr handle) => 
                {
                    SearchNetworkDeviceInfo info = new SearchNetworkDeviceInfo();
                    try
                    {
                        
                        SearchNetworkDeviceInfo[] ls = new SearchNetworkDeviceInfo[10];
                        if (KonNaDAPI.KanNaDHandleIsTrue(handle))
                        {
                            // Only the first search answer is used, and its model and MAC build
                            // the device handle for the read.
                            int count = KonNaDAPI.C2000_SearchNetworkDevice(handle, ls, ls.Length, 1000);
                            if (count > 0)
                            {
                                info = ls[0];
                                deviceHandle = KonNaDAPI.CreateNetworkDeviceW((int)ls[0].dwModel,IntPtr.Zero, DeviceDataParse.BytesToMACString(ls[0].byMac));
                                if (KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                                {
                                    DeviceModelInfo modelInfo = DeviceModelManager.Single.GetDeviceModelInfo((int)ls[0].dwModel);
                                    if(modelInfo != null)
                                    {
                                        // The buffer is the model's settings size, but at least
                                        // 1000 bytes. For example, a size of 256 gives a 1000-byte
                                        // buffer; if the read then reports a length of 300,
                                        // exactly 300 bytes are copied into data.
                                        int length = modelInfo.SetttingInfoByteCount;
                                        if (length < 1000)
                                        {
                                            length = 1000;
                                        }
                                        byte[] setBuffer = new byte[length];
                                        if (KonNaDAPI.C2000_GetSetting(handle, deviceHandle, setBuffer, ref length) == 0)
                                        {
                                            data = new byte[length];
                                            Array.Copy(setBuffer, data, length);
                                        }
                                    }
                                    KonNaDAPI.CloseKndHandle(deviceHandle);
                                    // The variable is reset after closing because the finally
                                    // block re-checks it, and this keeps the success path from
                                    // closing the handle twice.
                                    deviceHandle = IntPtr.Zero;
                                }
                            }
                        }
                        KonNaDAPI.CloseKndHandle(handle);
                        // The connection handle is cleared for the same reason as the device
                        // handle above.
                        handle = IntPtr.Zero;
                    }
                    catch(Exception ex)
                    {
                        // Errors are only logged, and callBack still runs afterwards with whatever
                        // was gathered.
                        TestHelper.OutputMsg(ex.ToString(), true);
                    }
                    finally
                    {
                        if (KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                        {
                            KonNaDAPI.CloseKndHandle(deviceHandle);
                        }
                        if (KonNaDAPI.KanNaDHandleIsTrue(handle))
                        {
                            KonNaDAPI.CloseKndHandle(handle);
                        }
                    }

                    if (callBack != null)
                    {
                        callBack(info, data);
                    }
                });               
            });          
        }

        /// <summary>
        /// 设置网络设备设置
        /// </summary>
        /// <param name="modelId"></param>
        /// <param name="mac"></param>
        /// <param name="ip"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool SetNetWorkDeviceData(int modelId,string mac, string ip, byte[] data)
        {
            // Tries each local address from DeviceSettingManager, making a fresh device handle
            // from modelId and mac each time. The write goes first over UDP aimed at the device ip
            // and, if that fails, over a UDP connection with no remote address. The first success
            // ends the loop.
            bool flag = false;

            try
            {
                List<string> ipList = DeviceSettingManager.Single.GetLocalIPList();
                foreach (string localip in ipList)
                {
                    IntPtr deviceHandle = KonNaDAPI.CreateNetworkDeviceW(modelId, IntPtr.Zero,mac);
                    if (KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                    {

                        IntPtr handle = KonNaDAPI.CreateUdpConnectW(21677, 21678, localip, ip);
                        if (KonNaDAPI.KanNaDHandleIsTrue(handle))
                        {
                            // A null data throws here, and the outer catch turns that into a false
                            // result.
                            TestHelper.OutputMsg("开始设置设备数据，长度：" + data.Length.ToString(), true);
                            if (KonNaDAPI.C2000_SetSetting(handle, deviceHandle, data, data.Length) == 0)
                            {
                                flag = true;
                                KonNaDAPI.CloseKndHandle(handle);
                            }
                            else
                            {
                                KonNaDAPI.CloseKndHandle(handle);
                                handle = KonNaDAPI.CreateUdpConnectW(21677, 21678, localip, null);
                                if (KonNaDAPI.KanNaDHandleIsTrue(handle))
                                {
                                    if (KonNaDAPI.C2000_SetSetting(handle, deviceHandle, data, data.Length) == 0)
                                    {
                                        flag = true;
                                        KonNaDAPI.CloseKndHandle(handle);
                                    }
                                    else
                                    {
                                        TestHelper.OutputMsg(string.Format("UDP方式C2000_SetSetting失败，错误码：{0} 数据长度:{1} MAC:{2}", flag.ToString(), data.Length, mac), true);
                                        KonNaDAPI.CloseKndHandle(handle);
                                    }
                                }
                            }
                        }
                        // The device handle is closed after every attempt, so each local address
                        // gets its own.
                        KonNaDAPI.CloseKndHandle(deviceHandle);
                    }
                    if (flag == true)
                    {
                        break;
                    }
                }
            }
            catch { }
            return flag;
        }

        /// <summary>
        /// 设置TCP网络设备数据
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="mac"></param>
        /// <param name="data"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool SetNetWorkDeviceData(int modelId, string ip, string mac, byte[] data, int port = 21678)
        {
            // Unlike the UDP overload, this uses one TCP connection to ip and port with no retry.
            // The device handle is created only after that connection opens. Note that ip comes
            // before mac here, the reverse of the UDP overload.
            bool flag = false;

            IntPtr handle = KonNaDAPI.CreateTcpConnectW(ip, port);
            if (KonNaDAPI.KanNaDHandleIsTrue(handle))
            {
                IntPtr deviceHandle = KonNaDAPI.CreateNetworkDeviceW(modelId, IntPtr.Zero, mac);
                if (KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                {
                    TestHelper.OutputMsg("开始设置设备数据，长度：" + data.Length.ToString(), true);
                    int result = KonNaDAPI.C2000_SetSetting(handle, deviceHandle, data, data.Length);
                    TestHelper.OutputMsg("设置设备数据完成，结果：" + result.ToString(), true);
                    if (result == 0)
                    {
                        flag = true;
                    }
                    KonNaDAPI.CloseKndHandle(deviceHandle);
                }
                // Both handles are closed before returning. The result is true only when
                // C2000_SetSetting returns 0.
                KonNaDAPI.CloseKndHandle(handle);
            }
            return flag;
        }

        /// <summary>
        /// 获取串口设备设置
        /// </summary>
        /// <param name="com"></param>
        /// <param name="modelId"></param>
        /// <param name="addr485"></param>
        /// <param name="baudrate"></param>
        /// <returns></returns>
        public byte[] GetSerialPortDeviceSettingData(int com,int modelId, int addr485, int baudrate)
        {
            byte[] data = null;
            // The model must be known as a sub-device model; otherwise null is returned without
            // opening the port.
            DeviceModelInfo modelConfig = DeviceModelManager.Single.GetSubDeviceModelInfo(modelId);
            if (modelConfig != null)
            {
                try
                {
                    IntPtr serialHandle = KonNaDAPI.CreateSerialPortConnect(com, 10);
                    if (KonNaDAPI.KanNaDHandleIsTrue(serialHandle))
                    {
                        // Sets the line format after opening port com. For example, a baudrate of
                        // 9600 gives the option string S:9600,n,8,1, which means no parity, 8 data
                        // bits and 1 stop bit.
                        if (KonNaDAPI.SetConnectOptW(serialHandle, string.Format("S:{0},n,8,1", baudrate)) == 0)
                        {
                            // The device is addressed on this port by modelId and addr485.
                            IntPtr deviceHandle = KonNaDAPI.CreateSerialPortDevice(modelId, addr485, serialHandle);
                            if (KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                            {
                                int length = modelConfig.SetttingInfoByteCount;
                                //试探性处理
                                if (length < 1000)
                                {
                                    length = 1000;
                                }

                                // As in the TCP read, the buffer holds at least 1000 bytes and is
                                // trimmed to the length the read reports.
                                byte[] setBuffer = new byte[length];
                                if (KonNaDAPI.C2000_GetSetting(serialHandle, deviceHandle, setBuffer, ref length) == 0)
                                {
                                    data = new byte[length];
                                    Array.Copy(setBuffer, data, length);
                                }
                            }
                            KonNaDAPI.CloseKndHandle(deviceHandle);
                        }
                        KonNaDAPI.CloseKndHandle(serialHandle);
                    }
                }
                catch { }
            }
            // Returns null when any step fails or throws.
            return data;
        }



        /// <summary>
        /// 获取本机的ip
        /// </summary>
        /// <returns></returns>
        public List<string> GetLocalIPList()
        {
            List<string> ipList = new List<string>();
            try
            {
                //获取本机IP地址
                ManagementClass managementClass = new ManagementClass("Win32_NetworkAdapterConfiguration");
                foreach (ManagementObject mo in managementClass.GetInstances())
                {
                    if (Convert.ToBoolean(mo["ipEnabled"]))
                    {
                        // Only the first entry of the adapter's IPAddress array is considered, so
                        // an adapter whose first address is IPv6 adds nothing.
                        string ip = ((string[])(mo["IPAddress"]))[0].ToString();
                        System.Net.IPAddress ipAdr = null;
                        if (!ipList.Contains(ip) && ip.Trim() != "0.0.0.0" && System.Net.IPAddress.TryParse(ip, out ipAdr) && ipAdr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            ipList.Add(ip.Trim());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("获取本机IP地址出错：" + ex.Message, true);
            }

            // When nothing was found or the query threw, a single empty string is returned, so the
            // list is never empty.
            if (ipList.Count == 0)
            {
                ipList.Add("");
            }
            return ipList;
        }


    }
}
