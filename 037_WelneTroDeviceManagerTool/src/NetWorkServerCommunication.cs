/*
 * Runs a TCP listener through the native device API and keeps a table of devices that connect to
 * it on their own initiative. For each incoming connection, it reads the MAC, model, version and
 * name over Modbus holding registers. It then builds a NetDevice on the WPF dispatcher thread and
 * stores it keyed by MAC. The close callback drops the entry whose handle matches, and Dispose
 * stops the listener and closes every stored handle. GetCommunication and SearchDevice read the
 * same dictionary under the same lock the callbacks use, so Init must have started the listener
 * for the table to fill.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using System.Text;
using System.Windows;
using System.Net;
using System.Net.Sockets;

namespace WelneTro.DeviceManagerTool
{
    public class NetWorkServerCommunication
    {
        #region 基础变量

        /// <summary>
        /// 服务端监听句柄
        /// </summary>
        IntPtr m_CurrentHandle = IntPtr.Zero;

        /// <summary>
        /// 成功连接的设备列表
        /// </summary>
        Dictionary<string, NetDevice> m_ConnectedDeviceList = new Dictionary<string, NetDevice>();

        /// <summary>
        /// 已连接设备列表锁
        /// </summary>
        readonly object m_ConnectedDeviceListLock = new object();

        /// <summary>
        /// These delegates are passed to native code in Init. Holding them in fields keeps them
        /// reachable while this instance lives, because a delegate referenced only by native code
        /// can be garbage-collected while callbacks still arrive.
        /// </summary>
        LanraBex.DeviceAPI.FN_lpOnTcpOpen m_tcpOpen;
        LanraBex.DeviceAPI.FN_lpOnTcpClose m_tcpClose;

        #endregion

        #region 回调委托

        public NetWorkServerCommunication()
        {
            // The delegates must exist before Init, which hands them to CreateTcpListenW.
            m_tcpOpen = new LanraBex.DeviceAPI.FN_lpOnTcpOpen(OnTcpOpen);
            m_tcpClose = new LanraBex.DeviceAPI.FN_lpOnTcpClose(OnTcpClose);
        }
        #endregion

        #region 创建及释放端口
        /// <summary>
        /// 初始化服务
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool Init(int port)
        {
            // The same thread id is passed to all four thread arguments of CreateTcpListenW.
            int threadId = LanraBex.DeviceAPI.KonNaDAPI.KND_GetCurrentThread(-1);
            // Only the open and close callbacks are supplied; every other callback slot is null or
            // IntPtr.Zero.
            m_CurrentHandle = LanraBex.DeviceAPI.KonNaDAPI.CreateTcpListenW(port, null, IntPtr.Zero, null, IntPtr.Zero, m_tcpOpen, IntPtr.Zero, m_tcpClose, IntPtr.Zero, "", threadId, threadId, threadId, threadId);
            if (!LanraBex.DeviceAPI.KonNaDAPI.KanNaDHandleIsTrue(m_CurrentHandle))
            {
                TestHelper.OutputMsg("TCP端口监听失败，端口号：" + port.ToString(), true);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 监听到主动连接信息
        /// </summary>
        /// <param name="hListenConnect"></param>
        /// <param name="hConnec"></param>
        /// <param name="pParam"></param>
        void OnTcpOpen(IntPtr hListenConnect, IntPtr hConnec, IntPtr pParam)
        {
            LanraBex.DeviceAPI.SearchNetworkDeviceInfo resultInfo;
            string modelString;
            try
            {
                // A callback with a zero listener handle is ignored without closing hConnec.
                if (hListenConnect != IntPtr.Zero)
                {
                    TestHelper.OutputMsg(string.Format("收到设备连接，通讯句柄：{0}", hConnec.ToInt32()), true);
                    int structLength = Marshal.SizeOf(typeof(LanraBex.DeviceAPI.TcpConnectW));
                    // GetHandleInfoW fills up to 300 bytes for info kind 1, and BytesToStruct maps
                    // them onto TcpConnectW to obtain the peer IP, which GetDeviceParam stores as
                    // the device address.
                    byte[] recvAddrBytes = new byte[300];
                    LanraBex.DeviceAPI.KonNaDAPI.GetHandleInfoW(hConnec, recvAddrBytes, 300, 1);
                    LanraBex.DeviceAPI.TcpConnectW clientAddrInfo = (LanraBex.DeviceAPI.TcpConnectW)DeviceDataParse.BytesToStruct(recvAddrBytes, typeof(LanraBex.DeviceAPI.TcpConnectW));
                    // GetDeviceParam leaves byMac null when the device handle cannot be created or
                    // the first register read fails, and that null is the failure test on the next
                    // line.
                    LanraBex.DeviceAPI.SearchNetworkDeviceInfo deviceInfo = GetDeviceParam(clientAddrInfo.m_szIp, hConnec);
                    if (deviceInfo.byMac != null)
                    {
                        resultInfo = deviceInfo;
                        // The model string is resolved on the callback thread; only the NetDevice
                        // construction and table update run inside the dispatcher call.
                        modelString = DeviceModelManager.Single.GetDeviceModelString((int)resultInfo.dwModel);
                        // Invoke is synchronous, so the native callback thread blocks until the UI
                        // thread has built and stored the device. This requires
                        // Application.Current to exist.
                        Application.Current.Dispatcher.Invoke((Action)delegate
                        {
                            try
                            {
                                NetDevice device = new NetDevice();
                                device.DeviceClass = SyvoroClass.IO;
                                // Name bytes are decoded as GBK and embedded NUL characters
                                // stripped; a null name becomes an empty string.
                                device.Name = resultInfo.szName == null ? "" : Encoding.GetEncoding("GBK").GetString(resultInfo.szName).Replace("\0", "");
                                device.MACAddress = DeviceDataParse.BytesToMACString(resultInfo.byMac);
                                device.IPAddress = DeviceDataParse.UIntToIPString(resultInfo.dwIP);
                                device.MainVersion = DeviceDataParse.UShortToVersionString(resultInfo.wVersion1);
                                device.SubVersion = "-";
                                device.ModelId = resultInfo.dwModel;
                                device.Mode = modelString;
                                device.DeviceType = DeviceTypeEnum.NetWorkDevice;
                                // ServerHandle is the accepted connection handle. OnTcpClose and
                                // GetCommunication find the device by this value.
                                device.ServerHandle = hConnec;
                                // Fixed at 502, the standard Modbus TCP port, since the device was
                                // not reached through a port of its own choosing.
                                device.Port = 502;
                                TestHelper.OutputMsg(string.Format("获取到主动连接的设备，MAC：{0} 型号：{1} 名称：{2}", device.MACAddress, device.Mode, device.Name), true);
                                device.DevicePointList = DevicePointConfigManager.Single.GetDevicePointList((int)resultInfo.dwModel);
                                lock (m_ConnectedDeviceListLock)
                                {
                                    NetDevice testDevice;
                                    // Duplicate MAC: the old entry is removed and its handle
                                    // closed if still valid, then the new one is added. For
                                    // example, device AA reconnects on handle 7 while entry AA
                                    // still holds handle 5: handle 5 is closed and AA now maps to
                                    // 7.
                                    if (m_ConnectedDeviceList.TryGetValue(device.MACAddress, out testDevice))
                                    {
                                        m_ConnectedDeviceList.Remove(device.MACAddress);
                                        if (testDevice != null && LanraBex.DeviceAPI.KonNaDAPI.KanNaDHandleIsTrue(testDevice.ServerHandle))
                                        {
                                            LanraBex.DeviceAPI.KonNaDAPI.CloseKndHandle(testDevice.ServerHandle);
                                        }
                                    }
                                    m_ConnectedDeviceList.Add(device.MACAddress, device);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure while building or storing the device closes the new
                                // connection, so no half-registered device keeps an open handle.
                                LanraBex.DeviceAPI.KonNaDAPI.CloseKndHandle(hConnec);
                                TestHelper.OutputMsg("处理主动连接的设备出错：" + ex.ToString(), true);
                            }
                        });
                    }
                    else
                    {
                        // A connection whose parameters cannot be read is closed at once and never
                        // enters the table.
                        LanraBex.DeviceAPI.KonNaDAPI.CloseKndHandle(hConnec);
                        TestHelper.OutputMsg("获取不到主动连接设备的参数，将关闭连接!", true);
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg("处理OnTcpOpen事件出错，原因:" + ex.Message, true);
                // Exceptions thrown before the dispatcher call also close the connection.
                LanraBex.DeviceAPI.KonNaDAPI.CloseKndHandle(hConnec);
            }
        }

        /// <summary>
        /// 通过TCP协议搜索设备
        /// </summary>
        /// <param name="deviceIPAddress"></param>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        bool TCPSearchDevice(string deviceIPAddress, out LanraBex.DeviceAPI.SearchNetworkDeviceInfo deviceInfo)
        {
            bool result = false;
            deviceInfo = new LanraBex.DeviceAPI.SearchNetworkDeviceInfo();
            IntPtr deviceHandle = IntPtr.Zero;
            try
            {
                // Connects to the device on TCP port 21678 and asks for at most one search entry
                // with a 1000 timeout. Any exception is swallowed and the method reports false.
                deviceHandle = LanraBex.DeviceAPI.KonNaDAPI.CreateTcpConnectW(deviceIPAddress, 21678, 0, null, IntPtr.Zero, 0, null, IntPtr.Zero, 0);
                if (LanraBex.DeviceAPI.KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                {
                    LanraBex.DeviceAPI.SearchNetworkDeviceInfo[] searchList = new LanraBex.DeviceAPI.SearchNetworkDeviceInfo[1];
                    int deviceCount = LanraBex.DeviceAPI.KonNaDAPI.C2000_SearchNetworkDevice(deviceHandle, searchList, searchList.Length, 1000);
                    if (deviceCount > 0)
                    {
                        deviceInfo = searchList[0];
                        result = true;
                    }
                }
            }
            catch { }
            finally
            {
                // The finally block closes the connection whether the search succeeded, found
                // nothing or threw.
                if (LanraBex.DeviceAPI.KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                {
                    LanraBex.DeviceAPI.KonNaDAPI.CloseKndHandle(deviceHandle);
                }

            }
            return result;
        }

        /// <summary>
        /// 通过UDP协议搜索设备
        /// </summary>
        /// <param name="deviceIPAddress"></param>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        bool UDPSearchDevice(string deviceIPAddress, out LanraBex.DeviceAPI.SearchNetworkDeviceInfo deviceInfo)
        {
            bool result = false;
            deviceInfo = new LanraBex.DeviceAPI.SearchNetworkDeviceInfo();
            // Each local IPv4 address is tried in turn; with no addresses the method returns false
            // and a default struct.
            List<string> allIpAddress = GetAllIPAddress();
            if (allIpAddress.Count > 0)
            {
                foreach (string ipAddress in allIpAddress)
                {
                    // Up to 255 search results are accepted per interface.
                    LanraBex.DeviceAPI.SearchNetworkDeviceInfo[] searchList = new LanraBex.DeviceAPI.SearchNetworkDeviceInfo[255];
                    int deviceCount = 0;
                    IntPtr deviceHandle = IntPtr.Zero;
                    try
                    {
                        // A UDP connection from local port 21677 to port 21678 is opened on the
                        // current interface address.
                        deviceHandle = LanraBex.DeviceAPI.KonNaDAPI.CreateUdpConnectW(21677, 21678, ipAddress, null, 0);
                        if (deviceHandle != IntPtr.Zero)
                        {
                            // The search runs only when SetConnectOptW accepts the option string,
                            // signalled by a return of 0; otherwise deviceCount stays 0 for this
                            // interface.
                            if (LanraBex.DeviceAPI.KonNaDAPI.SetConnectOptW(deviceHandle, "T:1000,100") == 0)
                            {
                                deviceCount = LanraBex.DeviceAPI.KonNaDAPI.C2000_SearchNetworkDevice(deviceHandle, searchList, searchList.Length, 200);
                            }
                            LanraBex.DeviceAPI.KonNaDAPI.CloseKndHandle(deviceHandle);
                        }
                    }
                    catch (Exception ex)
                    {
                        TestHelper.OutputMsg(string.Format("搜索网络设备出错，网卡IP：{0}，原因：{1}", ipAddress, ex.Message), true);
                        if (LanraBex.DeviceAPI.KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
                        {
                            LanraBex.DeviceAPI.KonNaDAPI.CloseKndHandle(deviceHandle);
                        }
                    }
                    // A result matches when its dwIP, converted back to dotted text, equals
                    // deviceIPAddress. The first match ends both the inner and outer loops.
                    if (deviceCount > 0)
                    {
                        for (int i = 0; i < deviceCount; i++)
                        {
                            if (searchList.Length > i && DeviceDataParse.UIntToIPString(searchList[i].dwIP) == deviceIPAddress)
                            {
                                deviceInfo = searchList[i];
                                result = true;
                                break;
                            }
                        }
                    }
                    if (result) break;
                }
            }
            return result;
        }

        /// <summary>
        /// 获取设备MAC地址
        /// </summary>
        /// <param name="deviceIPAddress"></param>
        /// <param name="hConnect"></param>
        /// <returns></returns>
        byte[] GetDeviceMACAddress(string deviceIPAddress, IntPtr hConnect)
        {
            byte[] macAddress = null;
            byte[] recvBuffer = new byte[6];
            int recvLen = 0;
            // A temporary device handle is bound to the accepted connection with 1 and unbound
            // with -1 before it is closed, leaving hConnect itself open.
            IntPtr deviceHandle = LanraBex.DeviceAPI.KonNaDAPI.CreateNetworkDeviceW(65536, IntPtr.Zero, null);
            if (LanraBex.DeviceAPI.KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
            {
                LanraBex.DeviceAPI.KonNaDAPI.BindDeviceAndConnect(deviceHandle, hConnect, 1);
                LanraBex.DeviceAPI.KonNaDAPI.SetConnectOptW(deviceHandle, "A:255");
                // Function 3 reads 3 registers from address 100, which is 6 bytes. Unit id 255 is
                // tried first and id 1 only when that read fails; null is returned when both fail.
                if (LanraBex.DeviceAPI.KonNaDAPI.SyncModbusCmd(deviceHandle, 0x3, 100, 3, recvBuffer, recvBuffer.Length, ref recvLen, 2000) == 0)
                {
                    macAddress = recvBuffer;
                }
                else
                {
                    LanraBex.DeviceAPI.KonNaDAPI.SetConnectOptW(deviceHandle, "A:1");
                    if (LanraBex.DeviceAPI.KonNaDAPI.SyncModbusCmd(deviceHandle, 0x3, 100, 3, recvBuffer, recvBuffer.Length, ref recvLen, 2000) == 0)
                    {
                        macAddress = recvBuffer;
                    }
                }
                LanraBex.DeviceAPI.KonNaDAPI.BindDeviceAndConnect(deviceHandle, hConnect, -1);
                LanraBex.DeviceAPI.KonNaDAPI.CloseKndHandle(deviceHandle);
            }
            return macAddress;
        }

        /// <summary>
        /// 获取设备参数
        /// </summary>
        /// <param name="deviceIPAddress"></param>
        /// <param name="hConnect"></param>
        /// <returns></returns>
        LanraBex.DeviceAPI.SearchNetworkDeviceInfo GetDeviceParam(string deviceIPAddress, IntPtr hConnect)
        {
            var resultInfo = new LanraBex.DeviceAPI.SearchNetworkDeviceInfo();
            // Same bind, read, unbind and close sequence as GetDeviceMACAddress, but the reads go
            // through ReadRegediter.
            IntPtr deviceHandle = LanraBex.DeviceAPI.KonNaDAPI.CreateNetworkDeviceW(65536, IntPtr.Zero, null);
            if (LanraBex.DeviceAPI.KonNaDAPI.KanNaDHandleIsTrue(deviceHandle))
            {
                LanraBex.DeviceAPI.KonNaDAPI.BindDeviceAndConnect(deviceHandle, hConnect, 1);
                //读取mac地址 型号 版本号
                byte[] recvBuffer = ReadRegediter(0x3, 100, 5, deviceHandle);
                // Five registers give 10 bytes: MAC in bytes 0–5, model in 6–7, version in 8–9.
                // Any null result leaves byMac null, which OnTcpOpen treats as failure.
                if (recvBuffer != null && recvBuffer.Length >= 10)
                {
                    resultInfo.byMac = recvBuffer.ToList().GetRange(0, 6).ToArray();
                    // Offset starts past the MAC and is passed by reference to both reads, so
                    // model and version come from consecutive 2-byte fields as BytesToObject moves
                    // it.
                    int offset = 6;
                    resultInfo.dwModel = (ushort)DeviceDataParse.BytesToObject(recvBuffer, 2, ref offset, FieldType.Ushort, true, 1d);
                    resultInfo.wVersion1 = (ushort)DeviceDataParse.BytesToObject(recvBuffer, 2, ref offset, FieldType.Ushort, true, 1d);
                    //读取设备名称
                    byte[] nameBytes = ReadRegediter(0x3, 155, 10, deviceHandle);
                    if (nameBytes != null)
                    {
                        List<byte> nameList = nameBytes.ToList();
                        // Each 2-byte register has its bytes swapped in place, e.g. {0x41, 0x42}
                        // becomes {0x42, 0x41}. The length is always even here, so Reverse(i, 2)
                        // never runs past the end.
                        for (int i = 0; i < nameList.Count; i += 2)
                        {
                            nameList.Reverse(i, 2);
                        }
                        resultInfo.szName = nameList.ToArray();
                    }
                    // The IP comes from the connection's peer address, not from a device register.
                    resultInfo.dwIP = (uint)DeviceDataParse.IPStringToInt(deviceIPAddress, true);
                }
                // Unbinding precedes closing the temporary handle so the accepted connection stays
                // usable for the stored device.
                LanraBex.DeviceAPI.KonNaDAPI.BindDeviceAndConnect(deviceHandle, hConnect, -1);
                LanraBex.DeviceAPI.KonNaDAPI.CloseKndHandle(deviceHandle);
            }
            else
            {
                TestHelper.OutputMsg("创建主动连接设备句柄失败，通讯句柄：" + hConnect.ToString(), true);
            }
            return resultInfo;
        }

        /// <summary>
        /// 读取设备寄存器
        /// </summary>
        /// <param name="startAddress"></param>
        /// <param name="count"></param>
        /// <param name="deviceHandle"></param>
        /// <returns></returns>
        byte[] ReadRegediter(int cmd, int startAddress, int count, IntPtr deviceHandle)
        {
            // Each register is 2 bytes, so count 5 needs a 10-byte buffer. The read always uses
            // function code 0x3.
            byte[] buffer = new byte[count * 2];
            int recvLen = 0;
            // Unit id 255 is tried first; only its result is logged.
            LanraBex.DeviceAPI.KonNaDAPI.SetConnectOptW(deviceHandle, "A:255");
            int result = LanraBex.DeviceAPI.KonNaDAPI.SyncModbusCmd(deviceHandle, 0x3, startAddress, count, buffer, buffer.Length, ref recvLen, 2000);
            TestHelper.OutputMsg(string.Format("获取主动连接设备参数，开始寄存器：{0} 个数：{1} 结果：{2}", startAddress, count, result), true);
            if (result == 0)
            {
                return buffer;
            }
            //再使用ID == 1
            LanraBex.DeviceAPI.KonNaDAPI.SetConnectOptW(deviceHandle, "A:1");
            result = LanraBex.DeviceAPI.KonNaDAPI.SyncModbusCmd(deviceHandle, 0x3, startAddress, count, buffer, buffer.Length, ref recvLen, 2000);
            if (result == 0)
            {
                return buffer;
            }
            // When both ids fail, null is returned and any bytes already written to the buffer are
            // discarded.
            return null;
        }

        /// <summary>
        /// 获取本地所有IP4地址
        /// </summary>
        /// <returns></returns>
        private List<string> GetAllIPAddress()
        {
            List<string> list = new List<string>();
            try
            {
                // Interfaces are not filtered by status or type, so addresses of down or loopback
                // interfaces are included too.
                foreach (var networkInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    foreach (var unicastIpAddressInformation in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (unicastIpAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            list.Add(unicastIpAddressInformation.Address.ToString());
                        }
                    }
                }
            }
            catch { }
            return list;
        }
        #endregion

        /// <summary>
        /// 通信关闭
        /// </summary>
        /// <param name="hConnect"></param>
        /// <param name="pParam"></param>
        void OnTcpClose(IntPtr hConnect, IntPtr pParam)
        {
            // Linear search by handle, since the table is keyed by MAC; the lock keeps it
            // consistent with OnTcpOpen's replace step.
            lock (m_ConnectedDeviceListLock)
            {
                string macAddress = "";
                foreach (var d in m_ConnectedDeviceList)
                {
                    if (d.Value.ServerHandle == hConnect)
                    {
                        macAddress = d.Key;
                        break;
                    }
                }
                // Only a handle belonging to a stored device is closed and removed; an unknown
                // handle is left untouched.
                if (!string.IsNullOrWhiteSpace(macAddress))
                {
                    LanraBex.DeviceAPI.KonNaDAPI.CloseKndHandle(hConnect);
                    m_ConnectedDeviceList.Remove(macAddress);
                }
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The listener is stopped before stored connections are closed, so no new device
                // can be added while the table is being emptied.
                if (m_CurrentHandle != IntPtr.Zero)
                {
                    LanraBex.DeviceAPI.KonNaDAPI.StopTcpListen(m_CurrentHandle);
                    m_CurrentHandle = IntPtr.Zero;
                    lock (m_ConnectedDeviceListLock)
                    {
                        foreach (var d in m_ConnectedDeviceList)
                        {
                            LanraBex.DeviceAPI.KonNaDAPI.CloseKndHandle(d.Value.ServerHandle);
                        }
                        m_ConnectedDeviceList.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                TestHelper.OutputMsg(ex.ToString(), true);
            }
        }

        /// <summary>
        /// 获取设备通讯句柄
        /// </summary>
        /// <returns></returns>
        public IntPtr GetCommunication(string mac)
        {
            IntPtr handle = IntPtr.Zero;
            // A blank MAC or one not in the table yields IntPtr.Zero, which callers can use as the
            // not-connected value.
            if (!string.IsNullOrWhiteSpace(mac))
            {
                lock (m_ConnectedDeviceListLock)
                {
                    NetDevice device = null;
                    if (m_ConnectedDeviceList.TryGetValue(mac, out device))
                    {
                        handle = device.ServerHandle;
                    }
                }
            }
            return handle;
        }

        /// <summary>
        /// 搜索设备
        /// </summary>
        /// <returns></returns>
        public List<NetDevice> SearchDevice()
        {
            var result = new List<NetDevice>();
            lock (m_ConnectedDeviceListLock)
            {
                // Returns a new list copied under the lock, empty when no device is connected. It
                // only reports devices that already connected and does not probe the network.
                if (m_ConnectedDeviceList.Count > 0)
                {
                    result = m_ConnectedDeviceList.Values.ToList<NetDevice>();
                }
            }
            return result;
        }
    }
}
