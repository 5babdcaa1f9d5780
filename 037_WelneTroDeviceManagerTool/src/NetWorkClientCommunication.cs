/*
 * Connects to a device over TCP through a native device API, either directly as a network device
 * or as a serial device cascaded behind a parent network device. It polls the device's points with
 * synchronous Modbus commands, shows the decoded values on the UI thread, and writes single points
 * or raw blocks back. StartInit runs Init on a thread-pool thread; Init reuses an existing
 * connection handle or opens a new one whose open callback finishes the setup, and Init(IntPtr)
 * creates and binds the device handles. StartCollectData reads each command block, expands bit
 * reads to two bytes per bit, slices each point's bytes out of the blocks and parses them, caching
 * the register bytes of bit points so SetDevicePoint can change a single bit. m_ConnectHandleLock
 * guards the connection and device handles, which are shared with the close callback and Dispose,
 * and both of those clear them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using LanraBex.DeviceAPI;
using WelneTro.Communication;
using WelneTro.Utility.MultiLanguage;
using System.Threading;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// 网络设备客户端通讯类
    /// </summary>
    public class NetWorkClientCommunication : BaseDeviceCommunication
    {
        /// <summary>
        /// 存储所有的事件，防止GC错误
        /// </summary>
        private static List<Delegate> m_DelegateList = new List<Delegate>();

        /// <summary>
        /// 是否在关闭中...
        /// </summary>
        private bool m_IsDisposed = false;

        /// <summary>
        /// 看门狗
        /// </summary>
        private int m_CurrentIndex = 0;

        /// <summary>
        /// 从机地址偏移量
        /// </summary>
        private ushort m_SubAddressOffset = 0;

        /// <summary>
        /// TCP连接关闭的时候触发的事件
        /// </summary>
        private FN_lpOnTcpClose m_tcpClose;

        /// <summary>
        /// TCP打开事件
        /// </summary>
        private FN_lpOnTcpOpen m_TcpOnen;

        /// <summary>
        /// 设备配置信息
        /// </summary>
        private NetDevice m_NetDevice = null;

        /// <summary>
        /// 关系点配置信息
        /// </summary>
        private List<CommandBlockInfo> m_CommandBlockInfoList = new List<CommandBlockInfo>();

        /// <summary>
        /// 优化位地址读写时的数据与配置锁
        /// </summary>
        private readonly object m_DevicePointRelationInfoListLock = new object();

        /// <summary>
        /// 位地址的数据集合
        /// </summary>
        private Dictionary<int, byte[]> m_BitAddressData = new Dictionary<int, byte[]>();

        /// <summary>
        /// 位地址对象锁
        /// </summary>
        private readonly object m_BitAddressDataLock = new object();

        /// <summary>
        /// 连接句柄的互斥锁
        /// </summary>
        private readonly object m_ConnectHandleLock = new object();

        /// <summary>
        /// 主设备句柄，只用于设备绑定使用
        /// </summary>
        private IntPtr m_MainDeviceHandle = IntPtr.Zero;

        /// <summary>
        /// 当前设备句柄
        /// </summary>
        int m_DeviceId = 255;

        /// <summary>
        /// Takes the device's Id, which Init(IntPtr) and StartCollectData send as a device option
        /// for some models. It also takes the device's ServerHandle as the starting connection
        /// handle; when that handle is already valid, Init reuses it instead of opening a new TCP
        /// connection.
        /// </summary>
        public NetWorkClientCommunication(NetDevice device)
        {
            m_NetDevice = device;
            m_DeviceId = device.Id;
            m_ConnectHandle = device.ServerHandle;

            // The handlers are stored in fields before they are passed to native code, so the
            // delegate objects stay referenced for as long as this instance lives.
            m_tcpClose = OnTcpClose;
            m_KndTransferDataNotify = OnKndTransferDataNotify;

            // The list is static and is only ever added to in this class, so these delegates stay
            // reachable even after the instance itself is no longer referenced.
            m_DelegateList.Add(m_tcpClose);
            m_DelegateList.Add(m_KndTransferDataNotify);
        }

        /// <summary>
        /// Native callback that StartInit registers on the device handle. It turns each transferred
        /// frame into a hex log line, labelled as received when nTransferMode is 1 and as sent for
        /// any other mode.
        /// </summary>
        private void OnKndTransferDataNotify(IntPtr hEventDevice, IntPtr hEventConnect, int nTransferMode, int nTransferBytes, IntPtr pTransferData, IntPtr pParam)
        {
            if (LanraBex.DeviceAPI.KonNaDAPI.KanNaDHandleIsTrue(hEventConnect))
            {
                // Null pointers and empty transfers are ignored, so Marshal.Copy below never gets
                // a zero or negative length.
                if (pTransferData != IntPtr.Zero && nTransferBytes > 0)
                {
                    // Any exception from copying, looking up the localized label or writing the
                    // output is swallowed, so a logging failure never propagates back into the
                    // native caller.
                    try
                    {
                        // Copies the unmanaged bytes into a managed array so they can be formatted
                        // with BitConverter.
                        byte[] buff = new byte[nTransferBytes];
                        Marshal.Copy(pTransferData, buff, 0, nTransferBytes);
                        string content = "";
                        if (nTransferMode == 1)
                        {
                            content = MultiLanguageHelper.GetMultiLanguage("Common.ReceiveData");
                        }
                        else
                        {
                            content = MultiLanguageHelper.GetMultiLanguage("Common.SendData");
                        }

                        // BitConverter yields dash-separated hex pairs, and replacing the dashes
                        // gives spaces: bytes 0x01 0x03 0xFF become "01 03 FF", appended after the
                        // localized label.
                        content += BitConverter.ToString(buff, 0, buff.Length).Replace('-', ' ');

                        MainWindow.OutputMsg(content);
                    }
                    catch
                    { }
                }
            }
        }

        /// <summary>
        /// 初始化设备通讯
        /// </summary>
        /// <param name="action"></param>
        private void Init(Action<bool> action)
        {
            // The outcome goes to action rather than to a return value. It reports true when the
            // TCP open callback runs or an existing handle initializes. It reports false when no
            // connection handle is created, when Init(IntPtr) fails on an existing handle, or when
            // an exception occurs here.
            try
            {
                // Replaces the cached search result with a new, empty one; Init(IntPtr) may then
                // store a fresh one for a network device.
                m_CurrentNetworkDeviceInfo = new LanraBex.DeviceAPI.SearchNetworkDeviceInfo();

                string deviceIp = m_NetDevice.IPAddress;
                int devicePort = m_NetDevice.Port;
                // A serial-port device has no socket of its own: the TCP connection goes to its
                // parent network device. Its own IPAddress field holds a number, which is later
                // parsed with Convert.ToInt32 as its cascade address.
                if (m_NetDevice.DeviceType == DeviceTypeEnum.SerialPortDevice)
                {
                    deviceIp = m_NetDevice.ParentDevice.IPAddress;
                    devicePort = m_NetDevice.ParentDevice.Port;
                }

                // Host names are resolved here so the native connect call gets an address string;
                // if resolution fails, the input is passed on unchanged.
                string systemIp = GetIPAddressFromIPOrHost(deviceIp);

                #region 尝试创建连接对象

                // The handle is read under the lock because OnTcpClose and Dispose can clear it
                // from other threads.
                bool connectIsTrue = false;
                lock (m_ConnectHandleLock)
                {
                    connectIsTrue = KonNaDAPI.KanNaDHandleIsTrue(m_ConnectHandle);
                }

                // No usable handle, so a new TCP connection is opened. The lambda below runs
                // later, when the TCP open callback fires, and it receives the new connection
                // handle.
                if (!connectIsTrue)
                {
                    IntPtr connHandler = CreateConnectHandle(systemIp, devicePort, (connectHandle) =>
                    {
                        // Storing the handle from the open callback is what lets later reads,
                        // writes, the close handler and Dispose see this connection.
                        lock (m_ConnectHandleLock)
                        {
                            m_ConnectHandle = connectHandle;
                        }

                        // For a cascaded serial device, the serial device handle is created on the
                        // new connection and bound under m_MainDeviceHandle. Init(IntPtr) creates
                        // that handle for the parent device when this device is not a network
                        // device.
                        if (m_NetDevice.DeviceType == DeviceTypeEnum.SerialPortDevice)
                        {
                            TestHelper.OutputMsg("开始绑定级联设备，地址：" + m_NetDevice.IPAddress);

                            // The serial device handle replaces m_DeviceHandle, so polling and
                            // writes go to the cascaded device and not to the parent.
                            m_DeviceHandle = KonNaDAPI.CreateSerialPortDevice(m_NetDevice.ModelId, Convert.ToInt32(m_NetDevice.IPAddress), connectHandle);
                            int bindResult = KonNaDAPI.BindCascadeDevice(m_MainDeviceHandle, m_DeviceHandle, Convert.ToInt32(m_NetDevice.IPAddress));
                            TestHelper.OutputMsg("结束绑定级联设备，结果：" + bindResult);

                            // Builds the option string "S:9600,N,8,1" and applies it to the serial
                            // device handle.
                            string brr = string.Format("S:{0},{1},{2},{3}", 9600, "N", 8, 1);
                            KonNaDAPI.SetConnectOptW(m_DeviceHandle, brr);
                        }

                        // On this path, success is reported from the open callback and not from
                        // the result of Init(IntPtr) below.
                        if (action != null)
                        {
                            action(true);
                        }
                    });

                    // Init(IntPtr) runs as soon as the connect call returns, independently of when
                    // the open callback arrives; its bool result is not used on this path.
                    if (KonNaDAPI.KanNaDHandleIsTrue(connHandler))
                    {
                        Init(connHandler);
                    }
                    else if (action != null)
                    {
                        // A zero or invalid handle from CreateConnectHandle (a blank address, a
                        // port of 0 or less, or an invalid handle from the native call) ends the
                        // attempt with false.
                        action(false);
                    }
                }
                else
                {
                    // An existing connection, such as the ServerHandle from the constructor, is
                    // initialized synchronously while the lock is held, so the close handler
                    // cannot clear it midway.
                    bool callResult = false;
                    lock (m_ConnectHandleLock)
                    {
                        callResult = Init(m_ConnectHandle);
                    }

                    // The cascade binding mirrors the open-callback path, but here it runs only
                    // when Init(IntPtr) succeeded.
                    if (callResult && m_NetDevice.DeviceType == DeviceTypeEnum.SerialPortDevice)
                    {
                        TestHelper.OutputMsg("开始绑定级联设备，地址：" + m_NetDevice.IPAddress);

                        m_DeviceHandle = KonNaDAPI.CreateSerialPortDevice(m_NetDevice.ModelId, Convert.ToInt32(m_NetDevice.IPAddress), m_ConnectHandle);
                        int bindResult = KonNaDAPI.BindCascadeDevice(m_MainDeviceHandle, m_DeviceHandle, Convert.ToInt32(m_NetDevice.IPAddress));
                        TestHelper.OutputMsg("结束绑定级联设备，结果：" + bindResult);

                        string brr = string.Format("S:{0},{1},{2},{3}", 9600, "N", 8, 1);
                        KonNaDAPI.SetConnectOptW(m_DeviceHandle, brr);
                    }

                    // On this path, the reported result is the one returned by Init(IntPtr).
                    if (action != null)
                    {
                        action(callResult);
                    }
                }
                #endregion
            }
            catch (Exception)
            {
                // Any exception is reported as false, including the one Convert.ToInt32 throws for
                // a non-numeric IPAddress on the existing-connection path.
                if (action != null)
                {
                    action(false);
                }
            }
        }

        /// <summary>
        /// 初始化连接器
        /// </summary>
        /// <returns></returns>
        private bool Init(IntPtr connHandler)
        {
            // Returns false for an invalid handle without doing anything else. Otherwise it
            // installs OnTcpClose for the connection and then creates and binds the device
            // handles, choosing the branch by device type.
            if (LanraBex.DeviceAPI.KonNaDAPI.KanNaDHandleIsTrue(connHandler))
            {
                //获得当前线程
                int th = LanraBex.DeviceAPI.KonNaDAPI.KND_GetCurrentThread(-1);

                //为 TCP 连接设置一个连接关闭回调函数的事件
                LanraBex.DeviceAPI.KonNaDAPI.SetOnTcpSocketClose(connHandler, m_tcpClose, IntPtr.Zero, th);

                //绑定设备和连接器
                if (m_NetDevice.DeviceType == DeviceTypeEnum.NetWorkDevice)
                {
                    // A network device handle is created from the model id and MAC address on this
                    // connection. On failure, the handle value is logged and the method falls
                    // through to return false.
                    m_DeviceHandle = LanraBex.DeviceAPI.KonNaDAPI.CreateNetworkDeviceW(m_NetDevice.ModelId, connHandler, m_NetDevice.MACAddress);
                    if (LanraBex.DeviceAPI.KonNaDAPI.KanNaDHandleIsTrue(m_DeviceHandle))//判断是否正常
                    {
                        //绑定到设备
                        LanraBex.DeviceAPI.KonNaDAPI.BindDeviceAndConnect(m_DeviceHandle, connHandler, 1);

                        // Sets the connection option to "A:" followed by byte.MaxValue, which
                        // gives "A:255".
                        LanraBex.DeviceAPI.KonNaDAPI.SetConnectOptW(connHandler, "A:" + byte.MaxValue.ToString());
                        // Only for the model ids listed here does the device handle also get "A:"
                        // plus m_DeviceId. StartCollectData re-applies this for 4363 before every
                        // poll.
                        if (m_NetDevice.ModelId == 4363
                           || m_NetDevice.ModelId == 13075
                           || m_NetDevice.ModelId == 13077
                           || m_NetDevice.ModelId == 13091
                           || m_NetDevice.ModelId == 629
                           || m_NetDevice.ModelId == 630
                           || m_NetDevice.ModelId == 631
                           || m_NetDevice.ModelId == 4374
                            )
                        {
                            LanraBex.DeviceAPI.KonNaDAPI.SetConnectOptW(m_DeviceHandle, "A:" + m_DeviceId.ToString());
                        }

                        //获取网络设备的Mac地址
                        m_CurrentNetworkDeviceInfo = SearchNetworkDevice();

                        // The search result stored just above is what GetNetworkDeviceInfo later
                        // returns; an empty search result still leaves this method returning true.
                        return true;
                    }
                    else
                    {
                        TestHelper.OutputMsg(string.Format("创建设备句柄失败，MAC：{0} 结果码：{1}", m_NetDevice.MACAddress, m_DeviceHandle));
                    }
                }
                else
                {
                    // Cascade branch: creates a handle for the parent device with no connection,
                    // binds it to this connection, and keeps it in m_MainDeviceHandle for binding
                    // the serial device handle later.
                    m_MainDeviceHandle = CreateDeviceHandle(m_NetDevice.ParentDevice, IntPtr.Zero);//创建一个网络设备的句柄

                    //绑定到设备
                    LanraBex.DeviceAPI.KonNaDAPI.BindDeviceAndConnect(m_MainDeviceHandle, connHandler, 1);

                    // The connection option is "A:" followed by the serial device's IPAddress
                    // field, for example "A:3" when that field holds "3".
                    string operation = "A:" + m_NetDevice.IPAddress;
                    TestHelper.OutputMsg("设置级联设备通讯参数：" + operation);

                    LanraBex.DeviceAPI.KonNaDAPI.SetConnectOptW(connHandler, operation);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 启动网络设备的通讯初始化
        /// </summary>
        /// <param name="action"></param>
        public override void StartInit(Action<bool> action)
        {
            m_CurrentIndex++;//看门狗计数器加1

            // The retry loop runs on a thread-pool thread so the caller returns at once; action is
            // invoked from that thread or from the thread running Init's callback.
            ThreadPool.QueueUserWorkItem((obj) =>
            {
                // initIsReturn means no Init call is pending, so a new one may start. initResult
                // turns true once Init's callback has run, whatever result it reported, and that
                // ends the loop. initCount counts 500 ms waits for the pending call.
                bool initIsReturn = true;
                bool initResult = false;
                int initCount = 0;

                while (!initResult)
                {
                    // Dispose sets m_IsDisposed, which stops any further attempt before the next
                    // Init call.
                    if (m_IsDisposed)
                    {
                        break;
                    }

                    if (initIsReturn)
                    {
                        if (initResult)
                        {
                            break;
                        }

                        // Each new attempt restarts the budget of 10 waits.
                        initCount = 0;
                        initIsReturn = false;

                        // When the connection already exists, Init calls back synchronously before
                        // the sleep below; for a new connection, the callback arrives later from
                        // the TCP open callback.
                        Init((result) =>
                        {
                            initIsReturn = true;
                            initResult = true;

                            // The transfer notification is registered on m_DeviceHandle only after
                            // a successful init, routing traffic to OnKndTransferDataNotify.
                            if (result)
                            {
                                //获得当前线程
                                int th = LanraBex.DeviceAPI.KonNaDAPI.KND_GetCurrentThread(-1);

                                //绑定设置监听配置数据事件回调函数
                                LanraBex.DeviceAPI.KonNaDAPI.SetTransferDataNotify(m_DeviceHandle, m_KndTransferDataNotify, 3, IntPtr.Zero, th);
                            }

                            if (action != null)
                            {
                                // BeginInvoke runs the caller's handler asynchronously, so a slow
                                // handler does not hold up this callback.
                                action.BeginInvoke(result, null, null);
                            }
                        });
                    }

                    Thread.Sleep(500);
                    initCount++;
                    // After 10 waits of 500 ms (about 5 seconds) with no callback, the attempt is
                    // treated as timed out. With an action, false is reported and the worker
                    // exits; without one, initIsReturn is reset and the loop starts a new Init
                    // attempt.
                    if (initCount >= 10)
                    {
                        initCount = 0;
                        initIsReturn = true;

                        if (action != null)
                        {
                            action(false);
                            return;
                        }
                    }
                }
            });

        }

        /// <summary>
        /// 开始采集数据
        /// </summary>
        /// <returns></returns>
        public override bool StartCollectData(int rate)
        {
            bool result = false;
            m_CurrentIndex++;//看门狗计数器加1
            // Performs one polling pass: it reads every command block, decodes all points on the
            // UI thread, then sleeps for rate milliseconds. It returns true when at least one
            // block read succeeded.
            if (m_NetDevice != null)
            {
                //容呈开关量模块没有选择路数时，默认设置1路
                if (m_NetDevice.ModelId == 5893)
                {
                    LanraBex.DeviceAPI.KonNaDAPI.SetConnectOptW(m_DeviceHandle, "A:1");
                }

                // Applies the same option that Init(IntPtr) sets for this model, before each poll.
                if (m_NetDevice.ModelId == 4363)
                {
                    LanraBex.DeviceAPI.KonNaDAPI.SetConnectOptW(m_DeviceHandle, "A:" + m_DeviceId.ToString());
                }

                // Each block read waits up to 2000 ms.
                uint timeout = 2000;
                LanraBex.DeviceAPI.KonNaDAPI.KND_GetCurrentThread(-1);
                // The block list is rebuilt from the current point list on every pass, so changes
                // to DevicePointList take effect at the next poll.
                m_CommandBlockInfoList = GetCommandBlockInfoList(m_NetDevice.ModelId, m_NetDevice.DevicePointList, 0);

                // After Dispose, reading, decoding and the sleep are all skipped and false is
                // returned.
                if (!m_IsDisposed)
                {
                    if (m_CommandBlockInfoList != null && m_CommandBlockInfoList.Count() > 0)
                    {
                        try
                        {
                            #region 采集数据

                            // Collects each successfully read block with its bytes, already
                            // expanded to two bytes per address, for the decoding stage.
                            List<KeyValuePair<CommandBlockInfo, byte[]>> blockValueList = new List<KeyValuePair<CommandBlockInfo, byte[]>>();
                            foreach (CommandBlockInfo blockInfo in m_CommandBlockInfoList)
                            {
                                // Blocks with read command 0 are skipped.
                                if (blockInfo.ReadCommand != 0)
                                {
                                    int readCount = 0;
                                    int StartAddress = blockInfo.StartAddress;
                                    int AddressCount = blockInfo.AddressCount;
                                    // Addresses above 10000 are reduced modulo 10000 before they
                                    // are sent: 40005 becomes 5, while exactly 10000 is sent
                                    // unchanged. The block's stored StartAddress stays unreduced,
                                    // and points are matched against that value below.
                                    if (StartAddress > 10000)
                                    {
                                        StartAddress %= 10000;
                                    }

                                    // The buffer holds two bytes per address; readCount returns
                                    // how many bytes actually arrived.
                                    byte[] readBuffer = new byte[AddressCount * 2];
                                    int initResult = 0;
                                    // Reads share m_ConnectHandleLock with writes and the close
                                    // handler, so only one of them uses the handles at a time.
                                    lock (m_ConnectHandleLock)
                                    {
                                        initResult = LanraBex.DeviceAPI.KonNaDAPI.SyncModbusCmd(m_DeviceHandle, blockInfo.ReadCommand,
                                                                                      StartAddress,
                                                                                      AddressCount,
                                                                                      readBuffer, readBuffer.Length,
                                                                                      ref readCount, timeout);
                                    }

                                    // A zero return code means success. A failed block is only
                                    // logged, with its code in hex, and is left out, so its points
                                    // show gray unless another block covers them.
                                    if (initResult == 0)
                                    {
                                        result = true;
                                        // Modbus function codes 1 and 2 return packed bits in
                                        // fewer bytes than the buffer holds. Each bit is therefore
                                        // expanded into its own two-byte value, matching the
                                        // two-bytes-per-address layout the decoding stage expects.
                                        if (blockInfo.ReadCommand == 1 || blockInfo.ReadCommand == 2)
                                        {
                                            if (readCount < readBuffer.Length)
                                            {
                                                List<byte> readBufferList = new List<byte>();
                                                string bitString = "";

                                                // For LowHigh or HighLow blocks the received bytes
                                                // are reversed first, which changes which byte bit 0
                                                // is taken from.
                                                if (blockInfo.ConversionType == DataConversionType.LowHigh || blockInfo.ConversionType == DataConversionType.HighLow)
                                                {
                                                    Array.Reverse(readBuffer, 0, readCount);
                                                }
                                                // Each byte becomes eight characters, most
                                                // significant bit first. Bit i is then read from the
                                                // end of the string, so without reversal bit 0 is
                                                // the lowest bit of the last received byte.
                                                for (int i = 0; i < readCount; i++)
                                                {
                                                    bitString += Convert.ToString(readBuffer[i], 2).PadLeft(8, '0');
                                                }

                                                // Example: AddressCount 3 and one received byte 0x05
                                                // give "00000101". For i = 0, 1 and 2 the code reads
                                                // '1', '0' and '1', producing 00 01 00 00 00 01.
                                                // Addresses beyond the received bits become 0.
                                                for (int i = 0; i < AddressCount; i++)
                                                {
                                                    UInt16 value = 0;
                                                    if (bitString.Length > i)
                                                    {
                                                        value = Convert.ToUInt16(bitString[bitString.Length - 1 - i].ToString());
                                                    }

                                                    // Reversing the GetBytes result puts the high byte
                                                    // first on a little-endian system, so 1 becomes 00
                                                    // 01.
                                                    byte[] bitTemp = BitConverter.GetBytes(value);
                                                    Array.Reverse(bitTemp);
                                                    readBufferList.AddRange(bitTemp);
                                                }

                                                blockValueList.Add(new KeyValuePair<CommandBlockInfo, byte[]>(blockInfo, readBufferList.ToArray()));
                                            }
                                            else
                                            {
                                                // A reply that fills the buffer is kept as it is,
                                                // without bit expansion.
                                                blockValueList.Add(new KeyValuePair<CommandBlockInfo, byte[]>(blockInfo, readBuffer));
                                            }
                                        }
                                        else
                                        {
                                            // Register reads keep their raw bytes; byte order is
                                            // handled per point later.
                                            blockValueList.Add(new KeyValuePair<CommandBlockInfo, byte[]>(blockInfo, readBuffer));
                                        }
                                    }
                                    else
                                    {
                                        TestHelper.OutputMsg(string.Format("网络读取寄存器数据失败，错误码：{0} 命令：{1} 起始地址：{2} 地址个数：{3}", initResult.ToString("X"), blockInfo.ReadCommand, StartAddress, AddressCount));
                                    }
                                }
                            }
                            #endregion

                            #region 解析数据

                            // Decoding holds this lock while it walks DevicePointList and
                            // dispatches each point to the UI thread.
                            lock (m_DevicePointRelationInfoListLock)
                            {
                                // Per-pass cache of register bytes already sliced for bit points,
                                // so several bits of one register reuse the same bytes.
                                Dictionary<int, byte[]> bitRegisterAddressList = new Dictionary<int, byte[]>();

                                foreach (var pointInfo in m_NetDevice.DevicePointList)
                                {
                                    byte[] pointDataBuffer = null;

                                    // The first block with the same read command whose address
                                    // range fully contains the point is used; the break skips any
                                    // later matches.
                                    foreach (KeyValuePair<CommandBlockInfo, byte[]> blockInfo in blockValueList)
                                    {
                                        // Example: a block starting at 100 with 10 addresses
                                        // covers a point at 105 with 2 addresses (107 ≤ 110), but
                                        // not a point at 109 with 2 addresses (111 > 110).
                                        if (pointInfo.ReadCommand == blockInfo.Key.ReadCommand
                                            && pointInfo.Address >= blockInfo.Key.StartAddress
                                            && pointInfo.Address + pointInfo.AddressCount <= blockInfo.Key.StartAddress + blockInfo.Key.AddressCount)
                                        {
                                            // A bit point whose register was already sliced in
                                            // this pass gets its own copy of those bytes, so one
                                            // point's byte reversal below cannot affect another
                                            // point.
                                            if (pointInfo.Bit > 0
                                                && bitRegisterAddressList.ContainsKey(pointInfo.Address))
                                            {
                                                byte[] blockTempList = bitRegisterAddressList[pointInfo.Address];
                                                pointDataBuffer = new byte[blockTempList.Length];
                                                Array.Copy(blockTempList, pointDataBuffer, pointDataBuffer.Length);
                                            }
                                            else
                                            {
                                                // The offset is two bytes per address from the block
                                                // start: point 105 in a block starting at 100 begins
                                                // at byte 10 and takes AddressCount * 2 bytes.
                                                int index = (pointInfo.Address - blockInfo.Key.StartAddress) * 2;
                                                int length = pointInfo.AddressCount * 2;
                                                // When the block's bytes are shorter than needed,
                                                // the search stops and the point stays without data.
                                                if (blockInfo.Value.Length < (index + length))
                                                {
                                                    break;
                                                }

                                                pointDataBuffer = new byte[length];
                                                Array.Copy(blockInfo.Value, index, pointDataBuffer, 0, pointDataBuffer.Length);

                                                // For bit points, the unconverted register bytes are
                                                // cached both for this pass and in m_BitAddressData,
                                                // keyed by the raw Address. SetDevicePoint looks
                                                // them up there to change one bit.
                                                if (pointInfo.Bit > 0)
                                                {
                                                    byte[] blockTemp = new byte[pointDataBuffer.Length];
                                                    Array.Copy(pointDataBuffer, blockTemp, blockTemp.Length);
                                                    // This Add cannot collide: the branch is only
                                                    // reached by a bit point whose address is not yet in
                                                    // the per-pass cache.
                                                    bitRegisterAddressList.Add(pointInfo.Address, blockTemp);

                                                    lock (m_BitAddressDataLock)
                                                    {
                                                        // The shared cache is overwritten on every pass, so
                                                        // it holds the latest read.
                                                        if (m_BitAddressData.ContainsKey(pointInfo.Address))
                                                        {
                                                            m_BitAddressData[pointInfo.Address] = blockTemp;
                                                        }
                                                        else
                                                        {
                                                            m_BitAddressData.Add(pointInfo.Address, blockTemp);
                                                        }
                                                    }
                                                }
                                            }

                                            break;
                                        }
                                    }

                                    // Dispatcher.Invoke blocks until the UI thread has applied
                                    // this point's colour and value, so the points are updated one
                                    // by one in list order.
                                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        if (pointDataBuffer != null)//数据都不为空，则解析数据
                                        {
                                            // Dark gray (51,51,51) marks a point with data; the
                                            // Gray below marks a point without.
                                            pointInfo.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(51, 51, 51));
                                            // Byte order per point: LowHigh swaps the two bytes of
                                            // each register, HighLow reverses the whole value, and
                                            // ReverseSequence swaps within registers only for bit
                                            // points. For example, 12 34 56 78 becomes 34 12 78 56
                                            // with LowHigh and 78 56 34 12 with HighLow.
                                            if (pointInfo.ConversionType == DataConversionType.LowHigh)
                                            {
                                                for (int i = 0; i < pointInfo.AddressCount; i++)
                                                {
                                                    Array.Reverse(pointDataBuffer, i * 2, 2);
                                                }
                                            }
                                            else if (pointInfo.ConversionType == DataConversionType.HighLow)
                                            {
                                                Array.Reverse(pointDataBuffer, 0, pointInfo.AddressCount * 2);
                                            }
                                            else if (pointInfo.ConversionType == DataConversionType.ReverseSequence && pointInfo.Bit > 0)
                                            {
                                                for (int i = 0; i < pointInfo.AddressCount; i++)
                                                {
                                                    Array.Reverse(pointDataBuffer, i * 2, 2);
                                                }
                                            }

                                            int Index = 0;
                                            // The parser reads AddressCount * 2 bytes from offset
                                            // 0 as the point's field type, applying the point's
                                            // Ratio.
                                            object pointValue = DeviceDataParse.BytesToObject(pointDataBuffer, pointInfo.AddressCount * 2, ref Index, pointInfo.DevicePointType, false, pointInfo.Ratio);
                                            if (pointValue != null)
                                            {
                                                // For bit points, the value is written out as 32
                                                // binary digits, and Bit counts from 1 at the lowest
                                                // bit. Value 6 (…0110) gives '0' for Bit 1 and '1'
                                                // for Bit 2.
                                                if (pointInfo.Bit > 0)
                                                {
                                                    // A value that is not a whole number fitting in
                                                    // UInt32 throws in the conversion, and the displayed
                                                    // value is left unchanged.
                                                    try
                                                    {
                                                        string bitResult = Convert.ToString(Convert.ToUInt32(pointValue.ToString()), 2).PadLeft(32, '0');
                                                        // A Bit above 32 falls outside the 32-digit string
                                                        // and leaves the value unchanged.
                                                        if (bitResult.Length >= pointInfo.Bit)
                                                        {
                                                            pointInfo.DevicePointValue = Convert.ToInt32(bitResult[bitResult.Length - pointInfo.Bit].ToString()).ToString();
                                                        }
                                                    }
                                                    catch
                                                    { }
                                                }
                                                else
                                                {
                                                    // Only Real and Double points with a positive
                                                    // Accuracy get a fixed decimal format.
                                                    if (pointInfo.DevicePointType == FieldType.Real || pointInfo.DevicePointType == FieldType.Double)
                                                    {
                                                        if (pointInfo.Accuracy > 0)
                                                        {
                                                            // Accuracy sets the maximum number of decimals:
                                                            // Accuracy 2 gives the format "0.##", so 3.14159
                                                            // shows as "3.14" and 2.5 as "2.5".
                                                            string format = "0.".PadRight(pointInfo.Accuracy + 2, '#');

                                                            if (pointValue is float)
                                                            {
                                                                pointInfo.DevicePointValue = ((float)pointValue).ToString(format);
                                                            }
                                                            else if (pointValue is Double)
                                                            {
                                                                pointInfo.DevicePointValue = ((double)pointValue).ToString(format);
                                                            }
                                                            else
                                                            {
                                                                pointInfo.DevicePointValue = pointValue.ToString();
                                                            }

                                                            // This return leaves only the UI lambda, skipping
                                                            // the plain ToString below; the loop over the points
                                                            // continues.
                                                            return;
                                                        }
                                                    }

                                                    // Other types, and floating values with an Accuracy
                                                    // of 0 or less, use the default string form.
                                                    pointInfo.DevicePointValue = pointValue.ToString();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A point with no matching block, or with too few
                                            // bytes, keeps its last value and is shown in gray.
                                            pointInfo.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                                        }
                                    }));
                                }
                            }
                            #endregion
                        }
                        catch (Exception e)
                        {
                            // An exception during reading or decoding ends the pass with a log
                            // line; result keeps whatever the earlier block reads set.
                            TestHelper.OutputMsg("采集数据出错，原因：" + e.Message);
                        }
                    }

                    // The pause runs after every pass while the object is not disposed, including
                    // passes with no blocks, so rate paces repeated calls.
                    Thread.Sleep(rate);
                }
            }

            return result;
        }

        /// <summary>
        /// 动态更新设备点表
        /// 温湿度括试用程序，根据当前读取到的版本对采集参数进行过滤
        /// </summary>
        /// <param name="versionType">0：容呈，1：信润</param>
        private void UpdateDevicePointList(int versionType)
        {
            // Points to drop are collected first and removed after the loop, because changing a
            // collection while a foreach enumerates it throws. Model 5165 drops DevicePointIndex
            // 36–37 for versionType 0 and 25–26 otherwise. Models 5150 and 5151 drop 60–67 for
            // versionType 0 and 25–32 otherwise. Any other model keeps all its points.
            try
            {
                List<DevicePointModel> removePointList = new List<DevicePointModel>();
                foreach (var pointInfo in m_NetDevice.DevicePointList)
                {
                    if (m_NetDevice.ModelId == 5165)//网络温湿度
                    {
                        if (versionType == 0)
                        {
                            if (pointInfo.DevicePointIndex >= 36 && pointInfo.DevicePointIndex <= 37)
                            {
                                removePointList.Add(pointInfo);
                            }
                        }
                        else
                        {
                            if (pointInfo.DevicePointIndex >= 25 && pointInfo.DevicePointIndex <= 26)
                            {
                                removePointList.Add(pointInfo);
                            }
                        }
                    }
                    else if (m_NetDevice.ModelId == 5150 || m_NetDevice.ModelId == 5151)//网络智能照明控制柜
                    {
                        if (versionType == 0)
                        {
                            if (pointInfo.DevicePointIndex >= 60 && pointInfo.DevicePointIndex <= 67)
                            {
                                removePointList.Add(pointInfo);
                            }
                        }
                        else
                        {
                            if (pointInfo.DevicePointIndex >= 25 && pointInfo.DevicePointIndex <= 32)
                            {
                                removePointList.Add(pointInfo);
                            }
                        }
                    }
                }

                foreach (DevicePointModel pointInfo in removePointList)
                {
                    m_NetDevice.DevicePointList.Remove(pointInfo);
                }
            }
            catch (Exception e)
            {
                TestHelper.OutputMsg("动态更新设备点表出错：" + e.ToString());
            }
        }

        /// <summary>
        /// 创建通讯对象连接
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        private IntPtr CreateConnectHandle(string ip, int port, Action<IntPtr> action)
        {
            // Returns IntPtr.Zero without connecting when the address is blank or the port is 0 or
            // less.
            IntPtr result = IntPtr.Zero;
            if (!string.IsNullOrWhiteSpace(ip) && port > 0)
            {
                // The open callback is kept in m_TcpOnen so the delegate stays referenced while
                // native code may call it. It closes over result, so its log line shows the handle
                // that the connect call below returned.
                m_TcpOnen = (hAcceptConnect, hConnec, pParam) =>
                                                {
                                                    TestHelper.OutputMsg(string.Format("连接设备成功：{0} Port:{1} 句柄：{2}", ip, port, result));

                                                    if (action != null)
                                                    {
                                                        // The connection handle passed in by the open
                                                        // callback, not the one returned here, is handed to
                                                        // action, asynchronously through BeginInvoke.
                                                        action.BeginInvoke(hConnec, null, null);
                                                    }
                                                };

                // The current thread id is passed as the thread for both callbacks. No close
                // callback is given here because Init(IntPtr) installs OnTcpClose on the
                // connection.
                int th = LanraBex.DeviceAPI.KonNaDAPI.KND_GetCurrentThread(-1);//获得当前线程
                result = LanraBex.DeviceAPI.KonNaDAPI.CreateTcpConnectW(ip, port, 0, m_TcpOnen, IntPtr.Zero, th, (FN_lpOnTcpClose)null, IntPtr.Zero, th);//创建TCP连接
            }

            // This is logged even when no connection was attempted, in which case the handle is
            // zero.
            TestHelper.OutputMsg(string.Format("开始连接设备：{0} Port:{1} 句柄：{2}", ip, port, result));

            return result;
        }

        /// <summary>
        /// 得到IP地址或者主机名得IP地址
        /// </summary>
        /// <param name="ipOrHost"></param>
        /// <returns></returns>
        private string GetIPAddressFromIPOrHost(string ipOrHost)
        {
            // Falls back to the input unchanged when it is neither a parseable address nor a
            // resolvable host, or when the lookup throws.
            string result = ipOrHost;

            try
            {
                IPAddress pAddress;
                // A literal IPv4 or IPv6 address is returned in IPAddress's text form without a
                // DNS lookup.
                if (IPAddress.TryParse(ipOrHost, out pAddress))
                {
                    result = pAddress.ToString();
                }
                else
                {
                    IPHostEntry hostEntry = Dns.GetHostEntry(ipOrHost);
                    if (hostEntry != null && hostEntry.AddressList != null && hostEntry.AddressList.Length > 0)
                    {
                        foreach (IPAddress itemAddr in hostEntry.AddressList)
                        {
                            // The first resolved address that is not IPv6 link-local, multicast,
                            // site-local or Teredo is chosen. IPv4 addresses always pass, since
                            // these properties are false for them.
                            if (!itemAddr.IsIPv6LinkLocal && !itemAddr.IsIPv6Multicast && !itemAddr.IsIPv6SiteLocal && !itemAddr.IsIPv6Teredo)
                            {
                                result = itemAddr.ToString();
                                break;
                            }
                        }
                    }
                }
            }
            catch
            { }

            return result;
        }

        /// <summary>
        /// 创建设备句柄
        /// </summary>
        /// <param name="device"></param>
        /// <param name="connectHandle"></param>
        /// <returns></returns>
        private IntPtr CreateDeviceHandle(NetDevice device, IntPtr connectHandle)
        {
            // A null device yields IntPtr.Zero. A network device is created with its MAC address;
            // any other type is created as a serial device whose IPAddress text is parsed as an
            // integer, which throws for non-numeric text.
            IntPtr result = IntPtr.Zero;
            if (device != null)
            {
                if (device.DeviceType == DeviceTypeEnum.NetWorkDevice)
                {
                    result = LanraBex.DeviceAPI.KonNaDAPI.CreateNetworkDeviceW(device.ModelId, connectHandle, device.MACAddress);
                }
                else
                {
                    result = LanraBex.DeviceAPI.KonNaDAPI.CreateSerialPortDevice(device.ModelId, Convert.ToInt32(device.IPAddress), connectHandle);
                }
            }

            return result;
        }

        /// <summary>
        /// 网络设备连接断开通知
        /// </summary>
        /// <param name="hConnect"></param>
        /// <param name="pParam"></param>
        private void OnTcpClose(IntPtr hConnect, IntPtr pParam)
        {
            // Registered on each connection by Init(IntPtr). Under the lock, it closes and clears
            // both the stored connection handle and the device handle. Later reads and writes then
            // see invalid handles, and the next Init opens a new connection. The hConnect argument
            // is not compared with the stored handle.
            m_CurrentIndex++;
            lock (m_ConnectHandleLock)
            {
                if (KonNaDAPI.KanNaDHandleIsTrue(m_ConnectHandle))
                {
                    KonNaDAPI.CloseKndHandle(m_ConnectHandle);
                    m_ConnectHandle = IntPtr.Zero;
                }

                if (KonNaDAPI.KanNaDHandleIsTrue(m_DeviceHandle))
                {
                    KonNaDAPI.CloseKndHandle(m_DeviceHandle);
                    m_DeviceHandle = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public override void Dispose()
        {
            m_CurrentIndex++;//看门狗计数器加1

            // Setting this flag stops StartInit's retry loop and makes StartCollectData skip
            // reading, decoding and its sleep.
            m_IsDisposed = true;

            lock (m_ConnectHandleLock)
            {
                // The connection handle is closed only when it differs from the one
                // ServerCommunicationManager holds for this MAC address, or when there is no
                // device, so a connection held by that manager stays open. The device handle is
                // closed whenever it is valid.
                if (m_NetDevice == null || m_ConnectHandle != ServerCommunicationManager.Single.GetDeviceConnectHandle(m_NetDevice.MACAddress))
                {
                    if (KonNaDAPI.KanNaDHandleIsTrue(m_ConnectHandle))
                    {
                        KonNaDAPI.CloseKndHandle(m_ConnectHandle);
                        m_ConnectHandle = IntPtr.Zero;
                    }
                }

                if (KonNaDAPI.KanNaDHandleIsTrue(m_DeviceHandle))
                {
                    KonNaDAPI.CloseKndHandle(m_DeviceHandle);
                    m_DeviceHandle = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// 设置设备点
        /// </summary>
        /// <param name="info"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool SetDevicePoint(DevicePointModel info, object value)
        {
            // A null value fails at once. Otherwise the write needs a point with a nonzero write
            // command and a config entry for its model, and true is returned only when the device
            // accepts the final write.
            if (value == null)
            {
                return false;
            }

            bool result = false;
            if (info != null)
            {
                if (info.WriteMultipleCommand > 0 || info.WriteSingleCommand > 0)
                {
                    DevicePointConfigInfo pointConfigInfo = DevicePointConfigManager.Single.GetDevicePointConfigInfo(info.ModelId);
                    if (pointConfigInfo != null)
                    {
                        //开始处理数据

                        byte[] data = null;
                        int count = 0;
                        // Uses the same reduction as StartCollectData: addresses above 10000 are
                        // sent modulo 10000, while the bit cache stays keyed by the raw Address.
                        int StartAddress = info.Address;
                        if (StartAddress > 10000)
                        {
                            StartAddress %= 10000;
                        }

                        // Bit points use read-modify-write. The register bytes come from
                        // m_BitAddressData, which StartCollectData fills, or from a fresh read of
                        // AddressCount registers with a 1000 ms timeout; only the addressed bit is
                        // changed.
                        if (info.Bit > 0)
                        {
                            #region 位操作

                            try
                            {
                                byte[] bitData = null;
                                lock (m_BitAddressDataLock)
                                {
                                    if (!m_BitAddressData.TryGetValue(info.Address, out bitData))
                                    {
                                        bitData = new byte[info.AddressCount * 2];
                                        int bitResult = 0;
                                        if (LanraBex.DeviceAPI.KonNaDAPI.SyncModbusCmd(m_DeviceHandle, info.ReadCommand,
                                                                                    StartAddress,
                                                                                    info.AddressCount,
                                                                                    bitData, bitData.Length,
                                                                                    ref bitResult, 1000) != 0)
                                        {
                                            // A failed fresh read leaves bitData null, so nothing
                                            // is written and false is returned.
                                            bitData = null;
                                        }
                                    }
                                }

                                if (bitData != null)
                                {
                                    // Bit is 1-based here, as in decoding, so Bit - 1 is passed.
                                    // The value must be an integer string: "1" or any other
                                    // nonzero number sets the bit and "0" clears it. Text such as
                                    // "on" throws and is swallowed, giving false.
                                    data = SetBit(info.ConversionType, bitData, info.Bit - 1, Convert.ToBoolean(Convert.ToInt32(value.ToString())));
                                }
                            }
                            catch
                            { }
                            #endregion
                        }
                        else
                        {
                            // Non-bit values are encoded as the point's field type into
                            // AddressCount * 2 bytes, applying its Ratio.
                            data = DeviceDataParse.ObjectToBytes(value, info.DevicePointType, false, info.AddressCount * 2, info.Ratio);

                        }


                        if (data == null)
                        {
                            return result;
                        }

                        #region 转换数据

                        // Byte order is applied only to multi-byte non-bit data, mirroring
                        // decoding. LowHigh swaps each byte pair and leaves a final odd byte as it
                        // is; HighLow reverses the whole array. Bit data keeps the order returned
                        // by SetBit.
                        if (data.Length > 1 && info.Bit == 0)
                        {
                            if (info.ConversionType == DataConversionType.LowHigh)//低高位
                            {
                                for (int i = 0; i < data.Length; i += 2)
                                {
                                    if (data.Length > (i + 1))
                                    {
                                        Array.Reverse(data, i, 2);
                                    }
                                }
                            }
                            else if (info.ConversionType == DataConversionType.HighLow)
                            {
                                Array.Reverse(data);
                            }
                        }

                        // The write buffer is exactly AddressCount * 2 bytes: longer data is cut
                        // to that length, and shorter data is padded with zeros at the end.
                        byte[] writeNetBuffer = new byte[info.AddressCount * 2];
                        if (data.Length >= writeNetBuffer.Length)
                        {
                            Array.Copy(data, writeNetBuffer, writeNetBuffer.Length);
                        }
                        else
                        {
                            Array.Copy(data, writeNetBuffer, data.Length);

                            // For a short Int value, the chosen swap is applied again across the
                            // whole padded buffer: with LowHigh, 01 02 00 00 becomes 02 01 00 00.
                            if (info.DevicePointType == FieldType.Int && writeNetBuffer.Length > 1 && info.Bit == 0)
                            {
                                if (info.ConversionType == DataConversionType.LowHigh)//低高位
                                {
                                    for (int i = 0; i < writeNetBuffer.Length; i += 2)
                                    {
                                        if (writeNetBuffer.Length > (i + 1))
                                        {
                                            Array.Reverse(writeNetBuffer, i, 2);
                                        }
                                    }
                                }
                                else if (info.ConversionType == DataConversionType.HighLow)
                                {
                                    Array.Reverse(writeNetBuffer);
                                }
                            }
                        }
                        #endregion

                        // Writes use 1000 * 2 = 2000 ms timeouts.
                        UInt32 timeout = 1000;

                        TestHelper.OutputMsg("开始写寄存器!");
                        // The protection command, if any, and the point write both run under one
                        // lock, so no other command on the handles can come between them.
                        lock (m_ConnectHandleLock)
                        {
                            int writeResult = 0;
                            // When the point is write-protected and its model config defines a
                            // complete protection command, that command is sent first. It is sent
                            // with a copy of the configured data, so the config array itself is
                            // not handed to the native call.
                            if (info.IsWriteProtection
                                && pointConfigInfo.WriteProtectionAddress > 0
                                && pointConfigInfo.WriteProtectionAddressCount > 0
                                && pointConfigInfo.WriteProtectionCommand > 0
                                && pointConfigInfo.WriteProtectionData != null)
                            {
                                byte[] protectionData = new byte[pointConfigInfo.WriteProtectionData.Length];
                                Array.Copy(pointConfigInfo.WriteProtectionData, protectionData, protectionData.Length);

                                writeResult = KonNaDAPI.SyncModbusCmd(m_DeviceHandle,
                                    pointConfigInfo.WriteProtectionCommand,
                                    pointConfigInfo.WriteProtectionAddress,
                                    pointConfigInfo.WriteProtectionAddressCount,
                                    protectionData, protectionData.Length,
                                    ref count, timeout * 2);
                            }

                            // Coil writes (Modbus function 5 for a single coil, 15 for multiple
                            // coils) send one byte parsed from value; a value outside 0–255 sends
                            // no point write here.
                            if (info.WriteMultipleCommand == 15 || info.WriteSingleCommand == 5)
                            {
                                byte value1 = 0;
                                if (byte.TryParse(value.ToString(), out value1))
                                {
                                    // Function 5 sends the byte as given.
                                    if (info.WriteSingleCommand == 5)
                                    {
                                        writeNetBuffer = new byte[] { value1 };
                                        writeResult = KonNaDAPI.SyncModbusCmd(m_DeviceHandle, info.WriteSingleCommand, StartAddress, info.AddressCount, writeNetBuffer, writeNetBuffer.Length, ref count, timeout * 2);
                                    }
                                    else
                                    {
                                        // For function 15 the byte is negated modulo 256: 1
                                        // becomes 255 (0xFF), 0 stays 0, and 2 becomes 254.
                                        value1 = (byte)(0 - value1);
                                        writeNetBuffer = new byte[] { value1 };
                                        writeResult = KonNaDAPI.SyncModbusCmd(m_DeviceHandle, info.WriteMultipleCommand, StartAddress, info.AddressCount, writeNetBuffer, writeNetBuffer.Length, ref count, timeout * 2);
                                    }
                                }
                            }
                            else
                            {
                                // All other points are written with WriteMultipleCommand, using
                                // the prepared buffer of AddressCount * 2 bytes.
                                writeResult = KonNaDAPI.SyncModbusCmd(m_DeviceHandle, info.WriteMultipleCommand, StartAddress, info.AddressCount, writeNetBuffer, writeNetBuffer.Length, ref count, timeout * 2);
                            }
                            

                            TestHelper.OutputMsg("开始写寄存器结果：" + writeResult.ToString("X"));
                            // On success, the written value is shown immediately instead of
                            // waiting for the next poll.
                            if (writeResult == 0)
                            {
                                info.DevicePointValue = value.ToString();
                                result = true;
                            }
                            else
                            {
                                result = false;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 批量设备点值
        /// </summary>
        /// <param name="startAddress"></param>
        /// <param name="count"></param>
        /// <param name="cmd"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public override bool BatchSetDevicePoint(int startAddress, int count, int cmd, byte[] data)
        {
            // Sends one raw command with the caller's start address, count, command code and
            // bytes, all unchanged, under the handle lock with a 3000 ms timeout. data must not be
            // null because its Length is read, and true means a zero return code.
            bool result = false;
            int readCount = 0;
            int callResult = 0;

            lock (m_ConnectHandleLock)
            {
                callResult = LanraBex.DeviceAPI.KonNaDAPI.SyncModbusCmd(m_DeviceHandle, cmd, startAddress, count, data, data.Length, ref readCount, 3000);
            }

            if (callResult == 0)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// 得到从机设备地址的偏移量，如果为0表示和主机一致
        /// </summary>
        /// <returns></returns>
        public override ushort GetSubDeviceAddressOffset()
        {
            // m_SubAddressOffset is not assigned anywhere in this class, so this returns 0.
            return m_SubAddressOffset;
        }

        /// <summary>
        /// 得到网络设备信息
        /// </summary>
        /// <returns></returns>
        public bool GetNetworkDeviceInfo(ref LanraBex.DeviceAPI.SearchNetworkDeviceInfo deviceInfo)
        {
            // Copies the cached search result into deviceInfo and returns true only when it has a
            // MAC array and a nonzero model. Otherwise deviceInfo is left as passed and false is
            // returned. The cache is filled by Init(IntPtr) for network devices.
            bool result = false;
            try
            {
                if (m_CurrentNetworkDeviceInfo.byMac != null && m_CurrentNetworkDeviceInfo.dwModel != 0)
                {
                    deviceInfo = m_CurrentNetworkDeviceInfo;
                    result = true;
                }
            }
            catch
            { }

            return result;
        }

        /// <summary>
        /// 网络设备信息
        /// </summary>
        private LanraBex.DeviceAPI.SearchNetworkDeviceInfo m_CurrentNetworkDeviceInfo;

        /// <summary>
        /// 网络数据变化事件
        /// </summary>
        private FN_lpOnKndTransferDataNotify m_KndTransferDataNotify;

        /// <summary>
        /// 查询局域网内的网络设备信息
        /// </summary>
        /// <returns></returns>
        private LanraBex.DeviceAPI.SearchNetworkDeviceInfo SearchNetworkDevice()
        {
            LanraBex.DeviceAPI.SearchNetworkDeviceInfo result = new LanraBex.DeviceAPI.SearchNetworkDeviceInfo();
            try
            {
                int tcpLength = Marshal.SizeOf(typeof(LanraBex.DeviceAPI.TcpConnectW));

                // Fetches information about the current connection handle into a 300-byte buffer
                // and maps it onto the TcpConnectW structure to get the device's IP; a nonzero
                // return means success.
                byte[] tcpbytes = new byte[300];
                int tcpCallResult = LanraBex.DeviceAPI.KonNaDAPI.GetHandleInfoW(m_ConnectHandle, tcpbytes, 300, 1);
                if (tcpCallResult != 0)//成功
                {
                    LanraBex.DeviceAPI.TcpConnectW tcpinfo = (LanraBex.DeviceAPI.TcpConnectW)DeviceDataParse.BytesToStruct(tcpbytes, typeof(LanraBex.DeviceAPI.TcpConnectW));

                    // A second TCP connection without callbacks is opened to that IP on port
                    // 21678, only for the search, and it is closed right after.
                    IntPtr brdcastTcpHandle = LanraBex.DeviceAPI.KonNaDAPI.CreateTcpConnectW(tcpinfo.m_szIp, 21678, 0, (FN_lpOnTcpOpen)null, IntPtr.Zero, 0, (FN_lpOnTcpClose)null, IntPtr.Zero, 0);
                    if (LanraBex.DeviceAPI.KonNaDAPI.KanNaDHandleIsTrue(brdcastTcpHandle))//初始化是否成功
                    {
                        LanraBex.DeviceAPI.SearchNetworkDeviceInfo[] listDevices;
                        listDevices = new LanraBex.DeviceAPI.SearchNetworkDeviceInfo[1];
                        // Asks for at most one device and waits up to 1000 ms; len is the number
                        // of devices found.
                        int len = LanraBex.DeviceAPI.KonNaDAPI.C2000_SearchNetworkDevice(brdcastTcpHandle, listDevices, 1, 1000);

                        //删除TCP广播连接
                        LanraBex.DeviceAPI.KonNaDAPI.CloseKndHandle(brdcastTcpHandle);

                        // When no device is found, or on any exception, the new empty result is
                        // returned.
                        if (len > 0)
                        {
                            result = listDevices[0];
                        }
                    }
                }
            }
            catch
            {
            }

            return result;
        }
    }
}
