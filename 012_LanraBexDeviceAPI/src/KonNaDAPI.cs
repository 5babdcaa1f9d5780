/*
 * Exposes the device communication library through static methods that each forward their
 * arguments to the matching DeviceAPI function inside try/catch and turn any exception into a
 * fixed fallback result. Handles returned by the Create methods are what the bind, search, Modbus
 * and setting methods take as input, and a static constructor calls KND_Init before the first
 * member is used. The fallback differs per method (IntPtr.Zero, 0, 1, 2, 3, -1 or false), and the
 * void methods give no sign that a call failed, so each caller checks against that method's own
 * failure value. None of the wrappers keeps a reference to the delegates it receives.
 */
using System;
using System.Collections.Generic;
using System.Text;

//
//数据通讯库
//
namespace LanraBex.DeviceAPI
{
    public static class KonNaDAPI
    {
        /// <summary>
        /// KanNaDHandleIsTrue rejects IntPtr.Zero and every value up to and including 65535.
        /// </summary>
        const Int32 KND_HANDLE_ERROR_MAX = 65535;

        /// <summary>
        /// Runs once, before the first access to any member of this class, so library
        /// initialisation happens before any wrapper forwards a call; an explicit KND_Init
        /// afterwards calls DeviceAPI.KND_Init a second time.
        /// </summary>
        static KonNaDAPI()
        {
            KonNaDAPI.KND_Init();
        }

        /// <summary>
        /// 判断句柄是否有效
        /// </summary>
        /// <param name="handle">句柄</param>
        /// <returns>验证结果，True为有效，False为无效</returns>
        public static bool KanNaDHandleIsTrue(IntPtr handle)
        {
            // ToInt64 widens the handle in both 32-bit and 64-bit processes before the comparison:
            // IntPtr.Zero and 65535 give false, 65536 gives true.
            if (handle.ToInt64() > KND_HANDLE_ERROR_MAX)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        ///初始化数据通讯库
        /// </summary>
        public static void KND_Init()
        {
            // An exception here is discarded, so a failed initialisation is not visible to
            // callers, including the static constructor.
            try
            {
                DeviceAPI.KND_Init();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 清理数据通讯库
        /// </summary>
        public static void KND_Clear()
        {
            // The static constructor never runs again, so any re-initialisation after this call
            // has to come from an explicit KND_Init.
            try
            {
                DeviceAPI.KND_Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 注册定时Modbus主动发送Function 3的函数
        /// </summary>
        /// <param name="hDevice"></param>
        /// <param name="lpfn"></param>
        /// <param name="pParam"></param>
        /// <param name="hRunThreadHandle"></param>
        /// <param name="hTcpConnec"></param>
        /// <returns></returns>
        public static int SetOnAutoSendRegisterValue(IntPtr hDevice, FN_lpOnAutoSendRegValue lpfn, IntPtr pParam, int hRunThreadHandle, IntPtr hTcpConnec)
        {
            // Returns 0 when DeviceAPI throws; lpfn is not stored here, so the caller holds the
            // delegate for as long as auto-send callbacks can arrive.
            try
            {
                return DeviceAPI.SetOnAutoSendRegisterValue(hDevice, lpfn, pParam, hRunThreadHandle, hTcpConnec);
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// 注册网络侦听关闭后的回调函数
        /// </summary>
        /// <param name="hConnect">网络侦听的句柄</param>
        /// <param name="lpfn_OnTcpClose">发生TCP连接断开后，通知软件已上层的回调函数</param>
        /// <param name="pParam">用户为回调函数提供的自已定义的数据</param>
        /// <param name="hRunThreadHandle">指定线程句柄</param>
        public static void SetOnTcpSocketClose(IntPtr hConnect, FN_lpOnTcpClose lpfn_OnTcpClose, IntPtr pParam, Int32 hRunThreadHandle = 0)
        {
            // Void wrapper: an exception is discarded and the caller gets no indication that
            // registration failed; the caller also keeps lpfn_OnTcpClose referenced itself.
            try
            {
                DeviceAPI.SetOnTcpSocketClose(hConnect, lpfn_OnTcpClose, pParam, hRunThreadHandle);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 创建Tcp服务器侦听
        /// 当需要用到设备主动上传功能时使用
        /// </summary>
        /// <param name="nLocalPort">本地侦听端口</param>
        /// <param name="lpfn_OnListenOpen">设备主动连接到服务器时的回调函数</param>
        /// <param name="pParam_OnListenOpen">回调函数lpfn_OnListenOpen指定用户数据</param>
        /// <param name="lpfn_OnListenClose">侦听关闭后的回调函数</param>
        /// <param name="pParam_OnListenClose">回调函数lpfn_OnListenClose指定用户数据</param>
        /// <param name="lpfn_OnTcpOpen">设备主动连接到服务器后分配的客户端通道的打开后的回调函数</param>
        /// <param name="pParam_OnTcpOpen">回调函数lpfn_OnTcpOpen指定用户数据</param>
        /// <param name="lpfn_OnTcpClose">一个设备主动连接到服务器的通道关闭后的回调函数</param>
        /// <param name="pParam_OnTcpClose">回调函数lpfn_OnTcpClose指定用户数据</param>
        /// <param name="swLocalIp">侦听绑定指定网卡</param>
        /// <param name="hRunThreadHandle_OnListenOpen">指定线程句柄</param>
        /// <param name="hRunThreadHandle_OnListenClose">指定线程句柄</param>
        /// <param name="hRunThreadHandle_OnTcpOpen">指定线程句柄</param>
        /// <param name="hRunThreadHandle_OnTcpClose">指定线程句柄</param>
        /// <returns>如果函数执行失败返回IntPtr==0,否则函数执行成功，返回侦听对象句柄，在Windows平台句柄变量实际对应LISTEN_WIN_OBJECT * 的一个指针</returns>
        public static IntPtr CreateTcpListenW(
            Int32 nLocalPort,
            FN_lpOnTcpOpen lpfn_OnListenOpen, IntPtr pParam_OnListenOpen,
            FN_lpOnTcpClose lpfn_OnListenClose, IntPtr pParam_OnListenClose,
            FN_lpOnTcpOpen lpfn_OnTcpOpen, IntPtr pParam_OnTcpOpen,
            FN_lpOnTcpClose lpfn_OnTcpClose, IntPtr pParam_OnTcpClose,
            string swLocalIp = null,
            Int32 hRunThreadHandle_OnListenOpen = 0,
            Int32 hRunThreadHandle_OnListenClose = 0,
            Int32 hRunThreadHandle_OnTcpOpen = 0,
            Int32 hRunThreadHandle_OnTcpClose = 0)
        {
            // All four callbacks and their user data are forwarded in one call, each with its own
            // thread handle, and a null swLocalIp is passed through unchanged. An exception yields
            // IntPtr.Zero, the same value the documentation gives for failure, so one check
            // against IntPtr.Zero covers both cases.
            try
            {
                return DeviceAPI.CreateTcpListenW(nLocalPort,
                lpfn_OnListenOpen, pParam_OnListenOpen,
                lpfn_OnListenClose, pParam_OnListenClose,
                lpfn_OnTcpOpen, pParam_OnTcpOpen,
                lpfn_OnTcpClose, pParam_OnTcpClose,
                swLocalIp,
                hRunThreadHandle_OnListenOpen,
                hRunThreadHandle_OnListenClose,
                hRunThreadHandle_OnTcpOpen,
                hRunThreadHandle_OnTcpClose);
            }
            catch
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// 启动由CreateTcpListenW建立的侦听
        /// </summary>
        /// <param name="hListenConnect">用CreateTcpListenA创建的侦听句柄</param>
        public static void StartTcpListen(IntPtr hListenConnect)
        {
            // The handle comes from CreateTcpListenW, and per the summary this call is what starts
            // that listener; exceptions are discarded.
            try
            {
                DeviceAPI.StartTcpListen(hListenConnect);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 停止TCP侦听
        /// 主要用于动侦听Socket可能被占用的情况下，停止了侦听后，已有连接不受影响
        /// </summary>
        /// <param name="hListenConnect">侦听句柄</param>
        public static void StopTcpListen(IntPtr hListenConnect)
        {
            try
            {
                // Exceptions are discarded, so whether the listener stopped cannot be read from
                // this call.
                DeviceAPI.StopTcpListen(hListenConnect);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 创建TCP设备通讯通道
        /// </summary>
        /// <param name="swIp"></param>
        /// <param name="nPort"></param>
        /// <param name="dwModbusIntervalTime"></param>
        /// <param name="lpfn_OnTcpOpen"></param>
        /// <param name="pParam_OnTcpOpen"></param>
        /// <param name="hRunThreadHandle_OnTcpOpen"></param>
        /// <param name="lpfn_OnTcpClose"></param>
        /// <param name="pParam_OnTcpClose"></param>
        /// <param name="hRunThreadHandle_OnTcpClose"></param>
        /// <returns></returns>
        public static IntPtr CreateTcpConnectW(string swIp, Int32 nPort,
                                       Int32 dwModbusIntervalTime = 0,
                                       FN_lpOnTcpOpen lpfn_OnTcpOpen = null, IntPtr pParam_OnTcpOpen = default(IntPtr), Int32 hRunThreadHandle_OnTcpOpen = 0,
                                       FN_lpOnTcpClose lpfn_OnTcpClose = null, IntPtr pParam_OnTcpClose = default(IntPtr), Int32 hRunThreadHandle_OnTcpClose = 0)
        {
            // Every callback argument is optional: null delegates, IntPtr.Zero user data and
            // thread handle 0 are forwarded as given. IntPtr.Zero is returned when DeviceAPI
            // throws.
            try
            {
                return DeviceAPI.CreateTcpConnectW(swIp, nPort, dwModbusIntervalTime, lpfn_OnTcpOpen, pParam_OnTcpOpen, hRunThreadHandle_OnTcpOpen, lpfn_OnTcpClose, pParam_OnTcpClose, hRunThreadHandle_OnTcpClose);
            }
            catch
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// 创建UDP通讯通道
        /// </summary>
        /// <param name="nLocalPort">本地Udp端口，默认值21677</param>
        /// <param name="nRemotePort">远程Udp端口，默认值21678</param>
        /// <param name="swLocalIp">绑定指定的本地网卡</param>
        /// <param name="swRemoteHost">通讯远程主机</param>
        /// <param name="dwModbusIntervalTime">Modbus协议中的段与段的间隔延时</param>
        /// <returns></returns>
        public static IntPtr CreateUdpConnectW(Int32 nLocalPort = 21677, Int32 nRemotePort = 21678, string swLocalIp = null, string swRemoteHost = null, Int32 dwModbusIntervalTime = 0)
        {
            // Defaults forward local port 21677, remote port 21678, null local and remote hosts
            // and a zero interval; an exception returns IntPtr.Zero.
            try
            {
                return DeviceAPI.CreateUdpConnectW(nLocalPort, nRemotePort, swLocalIp, swRemoteHost, dwModbusIntervalTime);
            }
            catch
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// 创建串口通讯通道
        /// </summary>
        /// <param name="nCOM">本机串口号</param>
        /// <param name="dwModbusIntervalTime">Modbus协议中的段与段的间隔延时</param>
        /// <returns></returns>
        public static IntPtr CreateSerialPortConnect(int nCOM, int dwModbusIntervalTime = 5)
        {
            // The default Modbus interval is 5 here, while the TCP and UDP creators default to 0.
            // Returns IntPtr.Zero on exception.
            try
            {
                return DeviceAPI.CreateSerialPortConnect(nCOM, dwModbusIntervalTime);
            }
            catch
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// 为通讯通道设置参数
        /// </summary>
        /// <param name="hConnect">通讯通道句柄</param>
        /// <param name="szOption">参数说明，参数说明中使用 /符号开头，通过指定参数指定各种参数设置。
        /// 使用TryConnect修改会立即使用新的Option参数建立连接，如果直接使用Connect，则需要主动断开连接，然后重新连接才可以使用新的Option参数
        /// 如:客户端aa bb cc dd / port 8886 nodelay on,没有配置的命令行参数使用默认值
        /// port 后面带的数值是用来指定要连接的端口号，如果不指定使用默认端口号
        /// nodelay 带on和no两个参数，使用on打开Nagle‘s Sub-optimal packet sending algorithm算法
        /// kalive指定Keep alive参数，设置KeepAlive,使用1000开启，0禁用
        /// sendtimeout指定发送超时
        /// recvtimeout指定接收超时
        /// timeout指定发送和接收超时，优先级比sendtimeout和recvtimeout高
        /// expires指定本次连接失败后，多长时间后尝试重新连接，重连间隔时间，单位秒
        /// oobinline指定OOB接收方式
        /// hostname指定通讯主机名称，类似操作系统所指的计算机名称
        /// chanameXXX指定通讯通道的名称
        /// 普通TCP客户端示例命令行：192.168.3.121 /port 8885 nodelay on kalive 1000 sendtimeout 500 recvtimeout 100 expires 5 oobinline on hostname Client1 chaname Client1
        /// 普通TCP服务器示例命令行：/port 8885 nodelay on hostname Server1 chaname listen
        /// LanraBex8000服务器示例命令行：/port 8887 socketv2 on hostname Server1-8887 chaname v2listen
        /// 普通TCP客户端示例命令行：192.168.3.121 /port 8886 nodelay on socketv2 on kalive 1000 sendtimeout 500 recvtimeout 100 expires 5 oobinline on hostname Client1-V2 chaname Client1V2
        /// 特别注意：
        /// 对于VCom8000这样有通讯协议类型的设备SOCKET通讯接口，必GetSocketBufferV2协议接收方式才可以正常工作。
        /// </param>
        /// <returns>设置结果</returns>
        public static Int32 SetConnectOptW(IntPtr hConnect, string szOption)
        {
            // Returns 2 when DeviceAPI throws; the option string is forwarded unparsed, so its
            // syntax is checked only inside DeviceAPI.
            try
            {
                return DeviceAPI.SetConnectOptW(hConnect, szOption);
            }
            catch
            {
                return 2;
            }
        }

        /// <summary>
        /// 搜索VCom8000的网络接口设备以一个网络接口连接的所有设备
        /// </summary>
        /// <param name="hUdpConnect">UDP通讯通道句柄</param>
        /// <param name="pDeviceHandleBuffer">承载搜索到的设备的缓冲区</param>
        /// <param name="nDeviceCount">最多可以搜索到的设备数量，由pDeviceHandleBuffer的内存区域确定</param>
        /// <param name="dwTimeout">搜索超时时长，单位毫秒</param>
        /// <returns>返回实际搜索到的设备的数量</returns>
        public static Int32 C2000_SearchNetworkDevice(IntPtr hUdpConnect, SearchNetworkDeviceInfo[] pDeviceHandleBuffer, Int32 nDeviceCount, UInt32 dwTimeout = 1000)
        {
            // nDeviceCount should not exceed pDeviceHandleBuffer.Length, since it tells DeviceAPI
            // how many entries it may fill. An exception returns 0, which reads the same as
            // finding no device.
            try
            {
                return DeviceAPI.C2000_SearchNetworkDevice(hUdpConnect, pDeviceHandleBuffer, nDeviceCount, dwTimeout);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 搜索设备信息
        /// </summary>
        /// <param name="hConnect">UDP通讯通道句柄</param>
        /// <param name="hNetworkDevice">设备的句柄</param>
        /// <param name="dwTimeout">搜索设备超时时长，单位毫秒</param>
        /// <returns>返回SearchResultType中定义的一个错误码</returns>
        public static Int32 C2000_SearchNetworkDeviceInfo(IntPtr hConnect, IntPtr hNetworkDevice, UInt32 dwTimeout = 1000)
        {
            // Returns 1 on exception; the documented result codes belong to SearchResultType.
            try
            {
                return DeviceAPI.C2000_SearchNetworkDeviceInfo(hConnect, hNetworkDevice, dwTimeout);
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// 搜索串口级联设备
        /// </summary>
        /// <param name="hConnect">通讯通道句柄，可以是UDP通道，TCP通道，串口通道</param>
        /// <param name="pDeviceHandleBuffer">承载设备信息的缓冲区</param>
        /// <param name="nDeviceCount">最大设备个数</param>
        /// <param name="nStartAddr">开始搜索的485地址</param>
        /// <param name="nEndAddr">结束搜索的485地址</param>
        /// <param name="nBaudrate">波特率,如果网关支持自动适应波特率，此参数也可以为6(自动适应)</param>
        /// <param name="nRegOffset">注册信息偏移量，偏移量与设备型号确定,可以系统通过设置预定义的常规参数，确定设备在不同系统安装的情况下的偏移量信息
        /// 可以用定第4字节为0和8开始，因为前4个字节保留给预定义设备型号使用，使用DeviceType.SetValue设置
        /// </param>
        /// <param name="dwTimeout">超时等待时间，单位毫秒，最少不能低于1000，一般串口载波至少需要3000</param>
        /// <returns>返回实际搜索到的设备数量</returns>
        public static Int32 SearchSerialPortDevice(IntPtr hConnect, SearchSerialPortDeviceInfo[] pDeviceHandleBuffer, int nDeviceCount, Int32 nStartAddr, int nEndAddr, int nBaudrate, int nRegOffset, UInt32 dwTimeout = 1000)
        {
            // The 1000 ms default is the minimum the parameter documentation allows, and serial
            // carrier links are documented as needing at least 3000. Returns 0, the same as an
            // empty search, when DeviceAPI throws.
            try
            {
                return DeviceAPI.SearchSerialPortDevice(hConnect, pDeviceHandleBuffer, nDeviceCount, nStartAddr, nEndAddr, nBaudrate, nRegOffset, dwTimeout);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 搜索Lora级联设备
        /// </summary>
        /// <param name="hConnect">网关的句柄</param>
        /// <param name="pDeviceHandleBuffer">承载Lora的信息缓冲区，并返回搜索到的设备</param>
        /// <param name="nDeviceCount">最大设备数量</param>
        /// <param name="nStartAddr">起始地址</param>
        /// <param name="nEndAddr">结束地址</param>
        /// <param name="nBaudrate">Lora使用的网关波特率</param>
        /// <param name="nRegOffset">Lora的开始寄存器</param>
        /// <param name="dwTimeout">超时事件</param>
        /// <returns>搜索到的设备数量</returns>
        public static Int32 SearchSerialPortLoraDevice(IntPtr hConnect, SearchSerialPortDeviceInfo[] pDeviceHandleBuffer, int nDeviceCount, Int32 nStartAddr, int nEndAddr, int nBaudrate, int nRegOffset, uint dwTimeout = 1000)
        {
            // Same argument list and exception result (0) as SearchSerialPortDevice, forwarded to
            // the Lora search instead.
            try
            {
                return DeviceAPI.SearchSerialPortLoraDevice(hConnect, pDeviceHandleBuffer, nDeviceCount, nStartAddr, nEndAddr, nBaudrate, nRegOffset, dwTimeout);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 建立网络接口设备实例句柄
        /// </summary>
        /// <param name="nDeviceType">DeviceType中需要处理的设备类型</param>
        /// <param name="hConnect">与设备通讯的通道句柄</param>
        /// <param name="szMac">设备的MAC地址</param>
        /// <returns></returns>
        public static IntPtr CreateNetworkDeviceW(System.Int32 nDeviceType, IntPtr hConnect, string szMac = null)
        {
            // szMac defaults to null and is forwarded as is; IntPtr.Zero is returned on exception.
            try
            {
                return DeviceAPI.CreateNetworkDeviceW(nDeviceType, hConnect, szMac);
            }
            catch
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// 建立串口设备句柄
        /// </summary>
        /// <param name="nDeviceType">设备类型</param>
        /// <param name="Addr485">485地址</param>
        /// <param name="hConnect">串口通讯通道句柄</param>
        /// <returns></returns>
        public static IntPtr CreateSerialPortDevice(Int32 nDeviceType, Int32 Addr485,
                                             IntPtr hConnect)
        {
            // Returns IntPtr.Zero on exception, which KanNaDHandleIsTrue reports as invalid.
            try
            {
                return DeviceAPI.CreateSerialPortDevice(nDeviceType, Addr485, hConnect);
            }
            catch
            {
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// 搜索网关的二级级联设备
        /// </summary>
        /// <param name="hUdpConnect">通讯通道句柄，可以是UDP通道，TCP通道，串口通道</param>
        /// <param name="hNetworkDevice">LanraBex3000网关的句柄</param>
        /// <param name="pDeviceHandleBuffer">一个用户定义的数据结构体，lpBuffer中存储搜索到的设备数量和设备型号+485地址</param>
        /// <param name="nDeviceCount">最大级联设备数量</param>
        /// <param name="dwTimeout">超时等待时间，单位毫秒</param>
        /// <returns>返回实际搜索到的 设备数量</returns>
        public static Int32 C2000_SearchCascadeDevice(IntPtr hUdpConnect, IntPtr hNetworkDevice, ref SearchCascadeDeviceInfo pDeviceHandleBuffer, Int32 nDeviceCount, UInt32 dwTimeout = 1000)
        {
            // pDeviceHandleBuffer is passed by ref so the result can be written back to the
            // caller's struct; 0 is returned on exception.
            try
            {
                return DeviceAPI.C2000_SearchCascadeDevice(hUdpConnect, hNetworkDevice, ref pDeviceHandleBuffer, nDeviceCount, dwTimeout);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 绑定网络设备和通讯通道
        /// </summary>
        /// <param name="hDevice">设备句柄</param>
        /// <param name="hConnect">通讯通道句柄</param>
        /// <param name="nComChannel">指定设备绑定到通讯设备上的串口通道</param>
        /// <returns></returns>
        public static Int32 BindDeviceAndConnect(IntPtr hDevice, IntPtr hConnect, int nComChannel = 1)
        {
            // nComChannel defaults to 1; 0 is returned on exception.
            try
            {
                return DeviceAPI.BindDeviceAndConnect(hDevice, hConnect, nComChannel);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 绑定级联设备
        /// </summary>
        /// <param name="hNetworkDevice">网络级联设备，如：网关</param>
        /// <param name="hSerialPortDevice">被级联的串口设备</param>
        /// <param name="nDeviceChannel">CASCADE_DEVICE中枚举的通道</param>
        /// <returns></returns>
        public static Int32 BindCascadeDevice(IntPtr hNetworkDevice, IntPtr hSerialPortDevice, Int32 nDeviceChannel)
        {
            // Like BindDeviceAndConnect, returns 0 when DeviceAPI throws.
            try
            {
                return DeviceAPI.BindCascadeDevice(hNetworkDevice, hSerialPortDevice, nDeviceChannel);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 关闭句柄
        /// </summary>
        /// <param name="hHandle"></param>
        /// <returns></returns>
        public static Int32 CloseKndHandle(IntPtr hHandle)
        {
            try
            {
                return DeviceAPI.CloseKndHandle(hHandle);
            }
            catch
            {
                return 2;//看似不合理，但防止函数抛出异常，另外hHandle==0 这个值本来就是2.超时关闭句柄
            }
        }

        /// <summary>
        /// 检查句柄类型
        /// </summary>
        /// <param name="hHandle"></param>
        /// <returns>KND_HANDLE_TYPE中的一种数据类型，0表示句柄无效</returns>
        public static Int32 CheckHandleType(IntPtr hHandle)
        {
            // 0 is already the documented result for an invalid handle, so an exception and an
            // invalid handle look the same to callers.
            try
            {
                return DeviceAPI.CheckHandleType(hHandle);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 获取句柄类型
        /// </summary>
        /// <param name="hHandle">句柄</param>
        /// <param name="lpBuffer">用来存储返回值的缓冲区</param>
        /// <param name="nBufferSize">存储返回值的缓冲区大小</param>
        /// <param name="ver">返回值结构版本标识ver = 1返回KndHandleType 
        ///                   ver = 2返回DeviceInfoBase </param>
        /// <returns></returns>
        public static Int32 GetHandleInfoW(IntPtr hHandle, byte[] lpBuffer, Int32 nBufferSize, Int32 ver = 1)
        {
            // nBufferSize should match lpBuffer.Length; with ver = 1 the result has the 6-byte
            // KndHandleType shape, so a buffer of at least 6 bytes is needed. Returns 0 on
            // exception.
            try
            {
                return DeviceAPI.GetHandleInfoW(hHandle, lpBuffer, nBufferSize, ver);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 同步发送Modbus命令,在命令执行期间，一直占用线程
        /// </summary>
        /// <param name="hDevice">设备的句柄</param>
        /// <param name="nCmd">Modbus命令字,在ModbusCommand中定义的Modbus命令参数(Function)</param>
        /// <param name="nRegStart">起始的设备寄存器地址</param>
        /// <param name="nRegCount">读取的寄存器数</param>
        /// <param name="lpBuffer">收发数据的缓冲区</param>
        /// <param name="nBufferCount">由lpBuffer指定的数据缓冲区的数据个数</param>
        /// <param name="pnGetDataBytes">返回参数，函数实际处理的字节数</param>
        /// <param name="dwTimeout">收发命令等待时间，单位：毫秒</param>
        /// <returns>返回一个预定义的结果代码，如果执行成功，返回0x00000000</returns>
        public static Int32 SyncModbusCmd(IntPtr hDevice, Int32 nCmd, Int32 nRegStart, Int32 nRegCount, byte[] lpBuffer, Int32 nBufferCount, ref Int32 pnGetDataBytes, UInt32 dwTimeout = 3600000)
        {
            // The default timeout of 3600000 ms is one hour, and the calling thread is blocked for
            // up to that long. An exception returns 1, which is not the documented success value
            // 0.
            try
            {
                return DeviceAPI.SyncModbusCmd(hDevice, nCmd, nRegStart, nRegCount, lpBuffer, nBufferCount, ref pnGetDataBytes, dwTimeout);
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// 异步发送Modbus命令
        /// </summary>
        /// <param name="hDevice">设备的句柄</param>
        /// <param name="nCmd">Modbus命令字,在MODBUS_COMMAND中定义的Modbus命令参数(Function)</param>
        /// <param name="dwStart">起始的设备寄存器地址</param>
        /// <param name="dwCount">读取的寄存器数</param>
        /// <param name="lpBuffer">收发数据的缓冲区</param>
        /// <param name="nBufferCount">由lpBuffer指定的数据缓冲区的数据个数</param>
        /// <param name="lpfn">Modbus命令执行完毕后执行的回调函数</param>
        /// <param name="pParam">用户为lpfn回调函数提供的自已定义的数据</param>
        /// <param name="hRunThreadHandle">由TaskThread模块创建的线程句柄，如果为0，表示不通过TaskThread模块执行这个Modbus命令</param>
        /// <param name="dwTimeout">收发命令等待时间，单位：毫秒</param>
        /// <returns>如果函数执行成功返回1，否则返回零</returns>
        public static Int32 AsynModbusCmd(IntPtr hDevice, Int32 nCmd, Int32 dwStart, Int32 dwCount, byte[] lpBuffer, Int32 nBufferCount, FN_lpGetRegisterValue lpfn, IntPtr pParam, Int32 hRunThreadHandle = 0, UInt32 dwTimeout = 3600000)
        {
            // Returns 0 on exception, the same value the documentation gives for failure. Per the
            // parameter documentation, hRunThreadHandle = 0 runs the command outside the
            // TaskThread module; lpfn is not kept by this wrapper.
            try
            {
                return DeviceAPI.AsynModbusCmd(hDevice, nCmd, dwStart, dwCount, lpBuffer, nBufferCount, lpfn, pParam, hRunThreadHandle, dwTimeout);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// IP地址转整型
        /// </summary>
        /// <param name="szIpName"></param>
        /// <returns></returns>
        public static Int32 KND_GetIpValueW(string szIpName)
        {
            // Returns 0 when DeviceAPI throws.
            try
            {
                return DeviceAPI.KND_GetIpValueW(szIpName);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 整型转IP地址
        /// </summary>
        /// <param name="nIP"></param>
        /// <param name="szIpName"></param>
        /// <param name="nCharCount"></param>
        /// <returns></returns>
        public static Int32 KND_GetIpStringW(Int32 nIP, StringBuilder szIpName, Int32 nCharCount)
        {
            // The StringBuilder needs a capacity of at least nCharCount, since that count is what
            // tells DeviceAPI how much it may write; 0 is returned on exception.
            try
            {
                return DeviceAPI.KND_GetIpStringW(nIP, szIpName, nCharCount);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 设置UPS在线协议的设置
        /// </summary>
        /// <param name="hUdpConnect">UDP通道的句柄，UDP探测设备和在线设置的网关所使用的通讯通道</param>
        /// <param name="hNetworkDevice">要设置的设备的句柄</param>
        /// <param name="pData">要设置的参数信息</param>
        /// <param name="nDataLength">要设置的参数信息的字节数</param>
        /// <returns>错误代码，-1超时无响应，0设置成功，1参数错误</returns>
        public static Int32 C2000_SetSetting(IntPtr hUdpConnect, IntPtr hNetworkDevice, byte[] pData, int nDataLength)
        {
            // nDataLength should give the number of bytes in pData meant to be sent. The fallback
            // 3 lies outside the documented codes -1, 0 and 1, so callers can tell a caught
            // exception from a device reply.
            try
            {
                return DeviceAPI.C2000_SetSetting(hUdpConnect, hNetworkDevice, pData, nDataLength);
            }
            catch
            {
                return 3;
            }
        }

        /// <summary>
        /// 获取设备的设置信息
        /// </summary>
        /// <param name="hUdpConnect">UDP通道的句柄，UDP探测设备和在线设置的网关所使用的通讯通道</param>
        /// <param name="hNetworkDevice">要设置的设备的句柄</param>
        /// <param name="pData">在线最多存5000字节</param>
        /// <param name="nDataLength">对于网关，可以直接获取，但离线的(主要指的绑定到通讯通道上的设备)设备则不能。调用者值DataSource字段为PROTOCOL_GET_SETTING,
        /// 但离线ProtocolParseGetSetting函数不能执行任何要求本设备必须在线的操作，但可以通过已经探测到的设备信息执行添加，删除，修改等操作。
        /// 最后，通过KnDSetSetting设置到目标设备，在UDP协议中pData指向</param>
        /// <returns></returns>
        public static Int32 C2000_GetSetting(IntPtr hUdpConnect, IntPtr hNetworkDevice, byte[] pData, ref Int32 nDataLength)
        {
            // nDataLength is passed by ref, so its value after the call can differ from the one
            // passed in; pData is documented as holding up to 5000 bytes when online. Returns 3 on
            // exception.
            try
            {
                return DeviceAPI.C2000_GetSetting(hUdpConnect, hNetworkDevice, pData, ref nDataLength);
            }
            catch
            {
                return 3;
            }
        }

        /// <summary>
        /// 设置UPS在线协议的设置，带超时时长
        /// </summary>
        /// <param name="hUdpConnect">UDP通道的句柄，UDP探测设备和在线设置的网关所使用的通讯通道</param>
        /// <param name="hNetworkDevice">要设置的设备的句柄</param>
        /// <param name="pData"></param>
        /// <param name="nDataLength">要设置的参数信息的字节数</param>
        /// <param name="nTimeout">超时等待时间</param>
        /// <returns>错误代码，-1超时无响应，0设置成功，1参数错误</returns>
        public static Int32 C2000_SetSetting2(IntPtr hUdpConnect, IntPtr hNetworkDevice, byte[] pData, Int32 nDataLength, Int32 nTimeout)
        {
            // Same as C2000_SetSetting with an explicit timeout; 3 again marks a caught exception.
            try
            {
                return DeviceAPI.C2000_SetSetting2(hUdpConnect, hNetworkDevice, pData, nDataLength, nTimeout);
            }
            catch
            {
                return 3;
            }
        }

        /// <summary>
        /// 获取设备的设置，带超时时间
        /// </summary>
        /// <param name="hUdpConnect">UDP通道的句柄，UDP探测设备和在线设置的网关所使用的通讯通道</param>
        /// <param name="hNetworkDevice">要设置的设备的句柄</param>
        /// <param name="pData">在线最多存5000字节</param>
        /// <param name="nDataLength">对于网关，可以直接获取，但离线的(主要指的绑定到通讯通道上的设备)设备则不能。调用者值DataSource字段为PROTOCOL_GET_SETTING,
        /// 但离线ProtocolParseGetSetting函数不能执行任何要求本设备必须在线的操作，但可以通过已经探测到的设备信息执行添加，删除，修改等操作。
        /// 最后，通过KnDSetSetting设置到目标设备，在UDP协议中pData指向</param>
        /// <param name="nTimeout">超时等待时间</param>
        /// <returns></returns>
        public static Int32 C2000_GetSetting2(IntPtr hUdpConnect, IntPtr hNetworkDevice, byte[] pData, ref Int32 nDataLength, Int32 nTimeout)
        {
            // Timed variant of C2000_GetSetting with the same by-ref length handling and the same
            // fallback of 3.
            try
            {
                return DeviceAPI.C2000_GetSetting2(hUdpConnect, hNetworkDevice, pData, ref nDataLength, nTimeout);
            }
            catch
            {
                return 3;
            }
        }

        /// <summary>
        /// 当遇到投产较远，无法到达现场的时候，要求设备厂商提供简易的服务命令，比如复位网关，更换网关端口。让用户可以先行软件，
        /// 然后再现场实时调整设备的端口，这样比较简洁，然后也可以保证最大限度的安全性。这样软件也容易做
        /// 
        /// XCOM支持第208条命令格式，也只有支持此命令的设备才能实现通过软件复位设备的功能，否则只能返回设备不支持此命令格式的错误代码
        /// </summary>
        /// <param name="hUdpConnect">UDP通道句柄</param>
        /// <param name="hNetworkDevice">要操作的设备服务</param>
        /// <returns></returns>
        public static Int32 C2000_ResetDevice(IntPtr hUdpConnect, IntPtr hNetworkDevice)
        {
            // Returns 1 on exception; devices without the reset command are documented to return
            // an unsupported-command error instead.
            try
            {
                return DeviceAPI.C2000_ResetDevice(hUdpConnect, hNetworkDevice);
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// 更改设备密码
        /// </summary>
        /// <param name="hUdpConnect">UDP通道的句柄，UDP探测设备和在线设置的网关所使用的通讯通道</param>
        /// <param name="hNetworkDevice">要操作的设备服务</param>
        /// <param name="OldPassword">原密码</param>
        /// <param name="NewPassword">新密码</param>
        /// <returns></returns>
        public static Int32 C2000_SetDevicePassword(IntPtr hUdpConnect, IntPtr hNetworkDevice, UInt32 OldPassword, UInt32 NewPassword)
        {
            // Takes UInt32 passwords, while the 16-byte variant below takes byte arrays. Returns 1
            // on exception.
            try
            {
                return DeviceAPI.C2000_SetDevicePassword(hUdpConnect, hNetworkDevice, OldPassword, NewPassword);
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// 更改设备密码
        /// </summary>
        /// <param name="hUdpConnect">UDP通道的句柄，UDP探测设备和在线设置的网关所使用的通讯通道</param>
        /// <param name="hNetworkDevice">要操作的设备句柄</param>
        /// <param name="OldPassword">原密码</param>
        /// <param name="NewPassword">新密码</param>
        /// <returns>返回一个错误代码，0表示执行成功</returns>
        public static Int32 C2000_SetDevicePassword16(IntPtr hUdpConnect, IntPtr hNetworkDevice, byte[] OldPassword, byte[] NewPassword)
        {
            try
            {
                // Old and new passwords are sent as one array, old bytes first: two 16-byte arrays
                // give a 32-byte buffer and a length of 32. A null argument makes AddRange throw,
                // which lands in the catch and returns 1.
                List<byte> ArrayParam = new List<byte>();
                ArrayParam.AddRange(OldPassword);
                ArrayParam.AddRange(NewPassword);
                // The timeout is fixed at 2000 ms here and cannot be changed by the caller.
                return DeviceAPI.C2000_SetDevicePassword16(hUdpConnect, hNetworkDevice, ArrayParam.ToArray(), ArrayParam.Count, 2000);
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// 恢复设备出厂密码
        /// </summary>
        /// <param name="hUdpConnect">UDP通道的句柄，UDP探测设备和在线设置的网关所使用的通讯通道</param>
        /// <param name="hNetworkDevice">要操作的设备句柄</param>
        /// <param name="DeviceCode_Password">密码系数，必须使用Knd_CreateLocalID(unsigned char * lpIdIn, int cbIdSize, unsigned char * DeviceCode_Password);来生成</param>
        /// <returns></returns>
        public static Int32 C2000_ClearDevicePassword(IntPtr hUdpConnect, IntPtr hNetworkDevice, UInt32 DeviceCode_Password)
        {
            try
            {
                // DeviceCode_Password is documented as produced by Knd_CreateLocalID; 1 is
                // returned on exception.
                return DeviceAPI.C2000_ClearDevicePassword(hUdpConnect, hNetworkDevice, DeviceCode_Password);
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// Forwards lpbyMac and szMac to DeviceAPI; szMac's capacity should cover nCharCount, and
        /// false is returned on exception.
        /// </summary>
        public static Boolean KND_GetMacStringW(byte[] lpbyMac, StringBuilder szMac, Int32 nCharCount)
        {
            try
            {
                return DeviceAPI.KND_GetMacStringW(lpbyMac, szMac, nCharCount);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取内部预定义设备的配置信息
        /// </summary>
        /// <param name="dwDeviceModel">设备型号</param>
        /// <param name="pBuffer">用来存储返回信息的缓冲区</param>
        /// <param name="nBufferSize">用来存储返回信息的缓冲区大小</param>
        /// <returns>函数返回计算需要的缓冲区，体系统分匹配，然后网关同步。网关也知道缓冲区不足可以轻易发现内存操作错误</returns>
        public static Int32 KND_GetDeviceConfigInfo(Int32 dwDeviceModel, byte[] pBuffer, Int32 nBufferSize)
        {
            // -1 is returned on exception; it cannot be a buffer size, so it marks failure apart
            // from any size result.
            try
            {
                return DeviceAPI.KND_GetDeviceConfigInfo(dwDeviceModel, pBuffer, nBufferSize);
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// 获取当前线程句柄
        /// </summary>
        /// <param name="nType">0:获取KonNaDAPI中多线程的线程句柄，以后将实现更多的线程模式</param>
        /// <returns></returns>
        public static Int32 KND_GetCurrentThread(Int32 nType = 0)
        {
            try
            {
                // 0 is returned on exception, which AsynModbusCmd documents as the thread handle
                // for not using the TaskThread module.
                return DeviceAPI.KND_GetCurrentThread(nType);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 重新建立TCP连接
        /// </summary>
        /// <param name="hTcpHandle">TCP通道句柄</param>
        /// <returns></returns>
        public static Int32 ReConnectTCP(IntPtr hTcpHandle)
        {
            try
            {
                // 1 is returned when DeviceAPI throws.
                return DeviceAPI.ReConnectTCP(hTcpHandle);
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// Forwards the TCP channel, nReadTimeout, lpfn and pParam unchanged; 1 is returned on
        /// exception and lpfn is not kept by this wrapper.
        /// </summary>
        public static Int32 SetEventNotify_TcpReadTimeout(IntPtr hTcpConnect, Int32 nReadTimeout, FN_lpOnKndEventNotify lpfn, IntPtr pParam, Int32 hRunThreadHandle = 0)
        {
            try
            {
                return DeviceAPI.SetEventNotify_TcpReadTimeout(hTcpConnect, nReadTimeout, lpfn, pParam, hRunThreadHandle);
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// 当连接句柄即将关闭的时通过回调通知
        /// </summary>
        /// <param name="lpfn_OnKndHandleClosing"></param>
        /// <param name="pParam">回调函数自定义数据</param>
        /// <param name="hRunThreadHandle">线程句柄</param>
        /// <returns>错误代码</returns>
        public static Int32 SetOnKndHandleClosing(FN_lpOnKndHandleClosing lpfn_OnKndHandleClosing, IntPtr pParam, Int32 hRunThreadHandle = 0)
        {
            try
            {
                // Takes no handle, only the callback, its data and a thread handle; 1 is returned
                // on exception.
                return DeviceAPI.SetOnKndHandleClosing(lpfn_OnKndHandleClosing, pParam, hRunThreadHandle);
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// 当数据通讯通道收到数据的时候执行注册此通知的回调函数，这样做的目的，是让用户方便的实现特定要求的数据过滤功能处理。
        /// 如：实现过滤Modbus数据包中过滤固定字节数的时间地址数据，实现过滤网络侦听监控功能
        /// </summary>
        /// <param name="hEventObject">注册收到数据通讯的句柄</param>
        /// <param name="lpfn">发生读写操作以后需要通知的回调函数</param>
        /// <param name="nTransferMode">指定数据交互方式</param>
        /// <param name="pParam">回调函数自定义数据</param>
        /// <param name="hRunThreadHandle">线程句柄</param>
        /// <returns></returns>
        public static Int32 SetTransferDataNotify(IntPtr hEventObject, FN_lpOnKndTransferDataNotify lpfn, Int32 nTransferMode, IntPtr pParam, Int32 hRunThreadHandle = 0)
        {
            try
            {
                // nTransferMode, documented as choosing the kind of transfer to report, is
                // forwarded unchanged; 0 is returned on exception.
                return DeviceAPI.SetTransferDataNotify(hEventObject, lpfn, nTransferMode, pParam, hRunThreadHandle);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 根据两个半精度浮点数创建单精度浮点数
        /// </summary>
        /// <param name="Reg1">高半字</param>
        /// <param name="RetValue">最终结果</param>
        /// <returns>返回一个固定值0000，其它的都是错误值</returns>
        public static Int32 KND_MakeHalfFloat(Int16 Reg1, ref float RetValue)
        {
            try
            {
                // RetValue is passed by ref so the result can be written back; 3 is returned on
                // exception, and the documentation gives 0 as the only success value.
                return DeviceAPI.KND_MakeHalfFloat(Reg1, ref RetValue);
            }
            catch
            {
                return 3;
            }
        }

        /// <summary>
        /// 将单精度浮点数转换成两个版精度浮点数
        /// </summary>
        /// <param name="Reg1">高半字</param>
        /// <param name="RetValue">要分割成半精度浮点数的单精度浮点数</param>
        /// <returns>固定值0000，其它的都是错误值</returns>
        public static Int32 KND_DismantleHalfFloat(ref Int16 Reg1, float RetValue)
        {
            try
            {
                // 0 means success. 3 is returned on exception, and Reg1 is left unchanged.
                return DeviceAPI.KND_DismantleHalfFloat(ref Reg1, RetValue);
            }
            catch
            {
                return 3;
            }
        }

        /// <summary>
        /// Forwards a send command, its data, a read command and a receive buffer to
        /// DeviceAPI.DoC2000ProtocolFunction, repeating the call once when the first result is -1.
        /// </summary>
        public static Int32 DoC2000ProtocolFunction(
            IntPtr hUdpConnect,
            IntPtr hNetworkDevice,
            Int32 nSendCmd,
            Byte[] pSendData,
            Int32 nSendDataLength,
            Int32 nReadCmd,
            Byte[] pRecvBuffer,
            ref Int32 pnRecvBufferLength,
            Int32 nTimeout)
        {
            try
            {
                Int32 RetCode = DeviceAPI.DoC2000ProtocolFunction(
                    hUdpConnect,
                    hNetworkDevice,
                    nSendCmd,
                    pSendData,
                    nSendDataLength,
                    nReadCmd,
                    pRecvBuffer,
                    ref pnRecvBufferLength,
                    nTimeout);
                if(RetCode==-1)//发送命令的时候收到上一次处理的结果，第二次发送的时候就可以读到准确结果了。
                {
                    // The retry passes the same arguments, except that pnRecvBufferLength is by
                    // ref and holds whatever the first call left in it, not necessarily the
                    // caller's original value. Only one retry is made; a second -1 is returned as
                    // is.
                    RetCode = DeviceAPI.DoC2000ProtocolFunction(
                    hUdpConnect,
                    hNetworkDevice,
                    nSendCmd,
                    pSendData,
                    nSendDataLength,
                    nReadCmd,
                    pRecvBuffer,
                    ref pnRecvBufferLength,
                    nTimeout);
                }
                // After a retry, RetCode is the second call's result.
                return RetCode;
            }
            catch
            {
                // An exception also returns -1, the same value as a failed retry, so the two
                // cannot be told apart.
                return -1;
            }
        }

        /// <summary>
        /// 根据二进制XML数据构造配置数据
        /// </summary>
        /// <param name="pXml"></param>
        /// <param name="dwXmlSize"></param>
        /// <param name="nConfigVersion"></param>
        /// <param name="pCovtConfigData"></param>
        /// <returns></returns>
        public static bool MakeCovtConfigDataFromXml_Version(byte[] pXml, Int32 dwXmlSize, Int32 nConfigVersion, ref CovtConfigData pCovtConfigData)
        {
            try
            {
                // Forwards to DeviceAPI.MakeCovt3ConfigDataFromXml_Version with the arguments
                // reordered: pCovtConfigData moves ahead of a constant 2, and nConfigVersion goes
                // last. false is returned on exception.
                return DeviceAPI.MakeCovt3ConfigDataFromXml_Version(pXml, dwXmlSize, ref pCovtConfigData, 2, nConfigVersion);
            }
            catch
            {
                return false;
            }
        }
    }
}
