/*
 * Declares P/Invoke bindings for three native libraries. Modbus_SDK32.dll handles connections,
 * device search, Modbus commands, device settings and passwords, and small IP, MAC and half-float
 * helpers. VCom.DeviceAPI.dll works with serial servers addressed by a MAC string.
 * Covt3MakeBuffer.dll turns a C3000 XML configuration into a binary buffer. Connections and
 * devices come back as IntPtr handles that later calls take as arguments, so all session state
 * lives inside the native libraries. A Modbus session creates a connection, obtains device handles
 * by search or creation, binds devices to connections, issues commands, then closes its handles.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace LanraBex.DeviceAPI
{
    /// <summary>
    /// Every member is a static extern declaration except one constant, so the type holds no data
    /// and is used only through its name; with no access modifier it is internal to its assembly.
    /// The runtime loads each DLL on the first call into it, so a missing library surfaces as
    /// DllNotFoundException at that call rather than when the class is first referenced. Arrays
    /// marked [In, Out] and StringBuilder arguments are written by native code, so the caller
    /// allocates them and passes their capacity in the matching count argument. A delegate handed
    /// to any registration call must stay referenced by the caller while native code may still
    /// invoke it, or the garbage collector can reclaim it.
    /// </summary>
    class DeviceAPI
    {
        /// <summary>最大等待时间</summary>
        public const int MAX_TIMEOUT = 0x36EE80;
        #region 初始化

        /// <summary>初始化动态库环境</summary>
        //调用SDK的其他函数之前，须先调用此函数初始化Modbus动态库
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern void KND_Init();
        /// <summary>动态库环境还原KND_Init()的操作</summary>
        //应用程序退出等需要Modbus动态库资源释放的时候进行调用
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern void KND_Clear();
        #endregion

        #region TCP Connect回调函数设置
        /// <summary>设置TCP自动发包事件通知回调函数（自动发包时，每个寄存器时间回调一次，可返回true,false,数据缓冲区的值可进行更改，更改后会向设备发送）</summary>
        //自动发包事件触发的一个回调函数，须先指定此回调函数，再设置发包参数
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetOnAutoSendRegisterValue(IntPtr hDevice, FN_lpOnAutoSendRegValue lpfn, IntPtr pParam, int hRunThreadHandle, IntPtr hTcpConnec);
        /// <summary>设置TCP握手成功后,Socket连接关闭的事件通知(配合SetOnAutoSendRegisterValue使用.当连接关闭时.关闭自动发包线程)</summary>
        //触发时机:当TCP连接无法握手或者读取数据超时的时候发生
        //外部函数调用时机:已经开启的TCP自动发包线程,客户端必须要设置该回调函数来对自动发包线程做出处理
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern void SetOnTcpSocketClose(IntPtr hConnect, FN_lpOnTcpClose lpfn_OnTcpClose, IntPtr pParam, int hRunThreadHandle = 0);
        #endregion

        #region TCP Listen 创建

        /// <summary>先创建工具TCP服务程序等待连接</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr CreateTcpListenW(int nLocalPort
            , FN_lpOnTcpOpen lpfn_OnListenOpen, IntPtr pParam_OnListenOpen
            , FN_lpOnTcpClose lpfn_OnListenClose, IntPtr pParam_OnListenClose
            , FN_lpOnTcpOpen lpfn_OnTcpOpen, IntPtr pParam_OnTcpOpen
            , FN_lpOnTcpClose lpfn_OnTcpClose, IntPtr pParam_OnTcpClose
            , string swLocalIp = null
            , int hRunThreadHandle_OnListenOpen = 0, int hRunThreadHandle_OnListenClose = 0
            , int hRunThreadHandle_OnTcpOpen = 0, int hRunThreadHandle_OnTcpClose = 0);

        /// <summary>启动TCP连接监听工具</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern void StartTcpListen(IntPtr hListenConnect);

        /// <summary>停止TCP连接监听工具</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern void StopTcpListen(IntPtr hListenConnect);
        #endregion

        #region TCP/UDP Connect 创建
        /// <summary>TCP模式:创建指定IP及Port的连接对象</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern IntPtr CreateTcpConnectW(
            string swIp
            , int nPort, int dwModbusIntervalTime, FN_lpOnTcpOpen lpfn_OnTcpOpen, IntPtr pParam_OnTcpOpen, int hRunThreadHandle_OnTcpOpen
            , FN_lpOnTcpClose lpfn_OnTcpClose, IntPtr pParam_OnTcpClose, int hRunThreadHandle_OnTcpClose);

        /// <summary>UDP模式:创建Local&Remote的IP和Port组合</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern IntPtr CreateUdpConnectW(int nLocalPort = 21677, int nRemotePort = 21678
            , string swLocalIp = null, string swRemoteHost = null
            , int dwModbusIntervalTime = 0);

        /// <summary>485模式下的连接对象</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern IntPtr CreateSerialPortConnect(int nCOM, int dwModbusIntervalTime = 5);

        /// <summary>配置扩展参数的设置--TCP时为远端IP地址</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int SetConnectOptW(IntPtr hConnect, string szOption);
        #endregion

        #region Search 无论在485/TCP任何模式下都需要使用
        /// <summary>搜索网络模式下设备有特殊的方式,故此时调用该函数(使用UDP创建的Connect Handle)</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int C2000_SearchNetworkDevice(IntPtr hUdpConnect,
              [In, Out] SearchNetworkDeviceInfo[] pDeviceHandleBuffer, int nDeviceCount, uint dwTimeout = 1000);

        /// <summary>用于网络设备搜索:获取设备Info(UDP)</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int C2000_SearchNetworkDeviceInfo(IntPtr hConnect, IntPtr hNetworkDevice, uint dwTimeout = 1000);

        /// <summary>搜索串口模式下所有的设备句柄</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int SearchSerialPortDevice(IntPtr hConnect,
            [In, Out] SearchSerialPortDeviceInfo[] pDeviceHandleBuffer, int nDeviceCount, int nStartAddr, int nEndAddr, int nBaudrate, int nRegOffset, uint dwTimeout = 1000);

        /// <summary>
        /// 搜索插Lora终端的网关下的所有485设备
        /// </summary>
        /// <param name="hConnect">连接句柄</param>
        /// <param name="pDeviceHandleBuffer">存储数组句柄</param>
        /// <param name="nDeviceCount">阵列的大小</param>
        /// <param name="nStartAddr">起始地址</param>
        /// <param name="nEndAddr">结束地址</param>
        /// <param name="nBaudrate">波特率</param>
        /// <param name="nRegOffset">寄存器偏移</param>
        /// <param name="dwTimeout">超时时间</param>
        /// <returns>搜索到到设备数量</returns>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int SearchSerialPortLoraDevice(IntPtr hConnect,
        [In, Out] SearchSerialPortDeviceInfo[] pDeviceHandleBuffer, int nDeviceCount, int nStartAddr, int nEndAddr, int nBaudrate, int nRegOffset, uint dwTimeout = 1000);

        /// <summary>创建网络设备(TCP/UDP)的句柄</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern IntPtr CreateNetworkDeviceW(int nDeviceType, IntPtr hConnect, string szMac = null);
        #endregion

        #region 485模式下 才使用的函数
        /// <summary>创建串口设备的句柄(485模式下使用)</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern IntPtr CreateSerialPortDevice(int nDeviceType, int Addr485, IntPtr hConnect);
        #endregion

        #region 串口转网络功能      
        //搜索指定地址的TCP设备下的所有485设备
        [DllImport("Modbus_SDK32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int C2000_SearchCascadeDevice(IntPtr hUdpConnect, IntPtr hNetworkDevice, ref SearchCascadeDeviceInfo pDeviceHandleBuffer, int nDeviceCount, uint dwTimeout = 1000);

        //绑定设备和连接
        //nComChannel为级联设备端口号,默认为1
        [DllImport("Modbus_SDK32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int BindDeviceAndConnect(IntPtr hDevice, IntPtr hConnect, int nComChannel = 1);


        //级联串口模式中的绑定函数
        //hNetworkDevice    - 网络设备句柄
        //hSerialPortDevice - 串口设备句柄
        //nDeviceChannel    - 设备通道编号(级联设备有一个串口,多个设备接入.nDeviceChannel就是多个设备接入编号)
        [DllImport("Modbus_SDK32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int BindCascadeDevice(IntPtr hNetworkDevice, IntPtr hSerialPortDevice, int nDeviceChannel);
        #endregion

        #region KndHandle函数
        /// <summary>关闭KndHandle 每个Handles需调用CloseKndHandle关闭</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int CloseKndHandle(IntPtr hHandle);

        /// <summary>检查判断句柄类型</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int CheckHandleType(IntPtr hHandle);
        #endregion

        #region Get
        /// <summary>获取Handle的信息</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetHandleInfoW(IntPtr hHandle, byte[] lpBuffer, int nBufferSize, int ver = 1);

        /// <summary>
        /// This is the counterpart of AsynModbusCmd that takes no callback: results come back only
        /// through lpBuffer and the ref count pnGetDataBytes, which the caller reads after the call
        /// returns. Because byte[] is blittable, the runtime pins the array and passes a pointer to
        /// its data, so bytes the library writes appear in lpBuffer even without an [Out]
        /// attribute. nBufferCount should equal lpBuffer.Length, because the native side sees only
        /// the pointer. C# requires pnGetDataBytes to be assigned before it is passed by ref, for
        /// example initialised to 0. When dwTimeout is omitted, the call uses MAX_TIMEOUT, which is
        /// 0x36EE80 or 3,600,000.
        /// </summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int SyncModbusCmd(IntPtr hDevice, int nCmd, int nRegStart, int nRegCount, byte[] lpBuffer, int nBufferCount, ref int pnGetDataBytes, uint dwTimeout = MAX_TIMEOUT);

        /// <summary>异步Modbus命令接口</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int AsynModbusCmd(IntPtr hDevice, int nCmd, int dwStart, int dwCount,
            byte[] lpBuffer, int nBufferCount,
            FN_lpGetRegisterValue lpfn, IntPtr pParam, int hRunThreadHandle = 0, uint dwTimeout = MAX_TIMEOUT);
        #endregion


        #region Ip 相关
        /// <summary>将IP字符串转换为整型值</summary>
        /// <param name="szIpName">IP 地址,用点分割的字符串，如"127.0.0.1"</param>
        /// <returns>IP 地址，用长整型表示</returns>
        /// 备注：
        /// 转换 Internet 上用点分割的字符串到一个长整型的 32-位的 IP 地址。IP 地址的长整型格式以网络字符顺序排列。
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int KND_GetIpValueW(
            string szIpName);
        /// <summary>获取IP字符串</summary>
        /// nCharCount为字符个数
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int KND_GetIpStringW(int nIP,
            [In, Out] StringBuilder szIpName, int nCharCount); 
        #endregion

        #region 设备相关

        /// <summary>
        /// The six C2000_ setting, reset and password functions below all take the same pair of
        /// handles: a connection named hUdpConnect and a network device handle. The search region's
        /// comments point to a connection made by CreateUdpConnectW, and device handles come from
        /// CreateNetworkDeviceW. The CharSet value here and on the neighbouring declarations has no
        /// effect, because none of these parameters is a string or char. nDataLength is passed by
        /// value alongside the pinned pData array, so it must not exceed pData.Length. The native
        /// side receives only a pointer and cannot see where the managed array ends.
        /// </summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int C2000_SetSetting(IntPtr hUdpConnect, IntPtr hNetworkDevice, byte[] pData,
                         int nDataLength);
        /// <summary>
        /// Unlike C2000_SetSetting, the length is passed by ref, so the library can write a value
        /// back into the caller's variable. The caller should therefore read that variable after
        /// the call, not assume it still holds what was passed in. pData is a pinned byte[], so any
        /// bytes the library stores in it are visible in the managed array once the call returns.
        /// Because the variable is passed by ref, C# requires it to hold a value before the call.
        /// Passing pData.Length there is the natural choice, since native code cannot learn the
        /// array's size in any other way.
        /// </summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int C2000_GetSetting(IntPtr hUdpConnect, IntPtr hNetworkDevice, byte[] pData,
                         ref int nDataLength);   
        /// <summary>
        /// This matches C2000_SetSetting except for the trailing nTimeout. That argument has no
        /// default, so every call site must supply it explicitly. It is a signed int, unlike the
        /// uint dwTimeout defaults used by the search and Modbus command declarations above. A
        /// value such as MAX_TIMEOUT fits in either type. The same length rule applies here:
        /// nDataLength goes by value alongside the pinned pData array, so it must not be larger
        /// than pData.Length.
        /// </summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int C2000_SetSetting2(IntPtr hUdpConnect, IntPtr hNetworkDevice, byte[] pData,
                         int nDataLength, int nTimeout);
        /// <summary>
        /// This is C2000_GetSetting with an explicit int nTimeout added, and that argument has no
        /// default. As with the first version, nDataLength is passed by ref, so the caller
        /// initialises it before the call and reads it afterwards to learn the value the library
        /// left there. Read that value before using the contents of pData. The Ansi CharSet differs
        /// from the Unicode one on C2000_SetSetting2, but it changes nothing, because only handles,
        /// a byte array and integers cross the boundary.
        /// </summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int C2000_GetSetting2(IntPtr hUdpConnect, IntPtr hNetworkDevice, byte[] pData,
                         ref int nDataLength, int nTimeout);
        /// <summary>
        /// This takes only the connection and device handles: no payload and no timeout argument.
        /// Any waiting is therefore governed inside the library, and a caller cannot shorten it
        /// through this declaration. The int result is the only signal of the outcome, so callers
        /// should check it before assuming the device accepted the reset. Use the same handle pair
        /// that the setting calls above accept. A handle closed earlier with CloseKndHandle cannot
        /// be passed here.
        /// </summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int C2000_ResetDevice(IntPtr hUdpConnect, IntPtr hNetworkDevice);
        /// <summary>
        /// This is the numeric form of the password change. The old and new values are uint passed
        /// by value, so nothing is marshaled beyond two 32-bit integers. The byte-array form,
        /// C2000_SetDevicePassword16, passes an explicit length and timeout instead. Because uint
        /// is unsigned, any value written as a negative int must be cast in an unchecked context
        /// before it can be passed here. There is no timeout parameter, so the wait is left to the
        /// library.
        /// </summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int C2000_SetDevicePassword(IntPtr hUdpConnect, IntPtr hNetworkDevice,
                         uint OldPassword, uint NewPassword);
        /// <summary>
        /// The password data travels as a pinned byte[] with its length in nLength, so nLength must
        /// not exceed passowrdInfo.Length. How the old and new passwords are arranged inside that
        /// array is not described by this declaration. The caller has to build the array in
        /// whatever layout the library expects, because only the raw bytes cross the boundary. The
        /// int timeout has no default and must always be given.
        /// </summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int C2000_SetDevicePassword16(IntPtr hUdpConnect, IntPtr hNetworkDevice, byte[] passowrdInfo,
                         int nLength,
                         int timeout);
        /// <summary>
        /// This takes a single uint, DeviceCode_Password, in place of an old and a new password,
        /// along with the usual connection and device handles. It has no timeout parameter, just
        /// like C2000_SetDevicePassword and C2000_ResetDevice. Callers therefore cannot bound how
        /// long it waits. The int return value is the only result available to check.
        /// </summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int C2000_ClearDevicePassword(IntPtr hUdpConnect, IntPtr hNetworkDevice, uint DeviceCode_Password);

        //获取格式化的Mac信息字符串
        //[out,retval] buffer [12]:用于存储返回的16进制mac物理地址组成的字符串，调用时比Device.Mac[12]多一个字符空间用于存储结尾字符串
        //[in] nCharCount固定为13
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern bool KND_GetMacStringW(byte[] lpbyMac,
                     [In, Out] StringBuilder szMac, int nCharCount);

        /// <summary>取得设备型号的信息(读取设备型号配置信息)</summary>
        /// <param name="dwDeviceModel">DeviceModel</param>
        /// <param name="pBuffer">ConfigInfo</param>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int KND_GetDeviceConfigInfo(int dwDeviceModel, byte[] pBuffer,
            int nBufferSize);

        #endregion

        #region 设备线程方面的
        /// <summary>获取当前线程(0:用于同步命令，非0为线程句柄，用于异步命令)</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int KND_GetCurrentThread(int nType = 0);

        /// <summary>进行TCP传输的通讯连接异常后再次连接</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int ReConnectTCP(IntPtr hTcpHandle);

        /// <summary>Socket的读超时时间 Set (应用层需要根据自己的通信协议来实现)</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetEventNotify_TcpReadTimeout(IntPtr hTcpConnect//TCP连接句柄
                                       , int nReadTimeout//读超时时间
                                       , FN_lpOnKndEventNotify lpfn//事件通知处理函数
                                       , IntPtr pParam//用户数据
                                       , int hRunThreadHandle = 0//线程句柄
                        );

        /// <summary>设置Knd句柄关闭时执行的回调函数</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetOnKndHandleClosing(FN_lpOnKndHandleClosing lpfn_OnKndHandleClosing, IntPtr pParam, int hRunThreadHandle = 0);

        /// <summary>动态库有数据传输时执行的 Set </summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetTransferDataNotify(
            IntPtr hEventObject,//传输连接句柄
            FN_lpOnKndTransferDataNotify lpfn,//传输事件处理函数
            int nTransferMode,//传输模式
            IntPtr pParam,//用户自定义参数
            int hRunThreadHandle = 0//线程句柄
            );
        #endregion

        #region 16位半精度浮点数与float类型相互转换

        /// <summary>将16位半精度浮点数转换为float</summary>
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int KND_MakeHalfFloat(short Reg1, ref float RetValue);

        //将float转换为16位半浮点数表示
        [DllImport("Modbus_SDK32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int KND_DismantleHalfFloat(ref short Reg1, float RetValue);

        #endregion

        #region C2000通讯接口
        /// <summary>
        /// The attribute names no CharSet, so C# applies CharSet.Ansi by default. That does not
        /// matter here, because no argument is a string. The caller chooses both the command code
        /// to send (nSendCmd) and the command code expected back (nReadCmd). This makes the
        /// function a general request and reply path over the same handle pair as the C2000_
        /// functions above. pnRecvBufferLength goes by ref and should start at pRecvBuffer.Length.
        /// SendDataToC2000 in VCom.DeviceAPI.dll plays a similar role but addresses the device by
        /// MAC string and takes one command code.
        /// </summary>
        [DllImport("Modbus_SDK32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int DoC2000ProtocolFunction(IntPtr hUdpConnect, IntPtr hNetworkDevice, int nSendCmd, byte[] pSendData, int nSendDataLength, int nReadCmd, byte[] pRecvBuffer, ref int pnRecvBufferLength, int nTimeout);
        #endregion

        #region C2000API 串口服务器接口(以MAC地址寻址)
        //C2000API的各个成员调用的SDK入口(VCom.DeviceAPI.dll,见LanraBexDeviceSearchHelper);设备由MAC地址字符串指定,结构体数组由调用者按容量分配,
        //计数参数传入容量,返回实际填写的个数

        /// <summary>UDP广播搜索串口服务器,返回搜索到的设备数量</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int SearchDevice([In, Out] DEVICEINFO[] pDeviceInfo, int nDeviceCount, int nTimeout);

        /// <summary>按MAC地址获取设备信息,非0表示成功</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetDeviceInfo(string lpszMac, ref DEVICEINFO pDeviceInfo, int nTimeout);

        /// <summary>获取SDK内置的全部型号ID,返回型号个数</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetAllModelID([In, Out] uint[] pModelID, int nCount);

        /// <summary>获取型号的网口/Socket/串口数量,0表示SDK中没有该型号</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetC2000ModelInfo(uint dwModel, [In, Out] C2000MODEL[] pModel);

        /// <summary>获取型号名称,nCount为lpszModel的字符容量</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetModelString(uint dwModel, StringBuilder lpszModel, int nCount);

        /// <summary>读取C2000格式的设置(网口,Socket,串口),非0表示成功</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetC2000Setting(string lpszMac, [In, Out] C2000NETSETTING[] pNS, ref int nNetCount,
            [In, Out] C2000SOCKETSETTING[] pSS, ref int nSocketCount, [In, Out] C2000COMSETTING[] pCS, ref int nComCount, uint dwTimeout);

        /// <summary>读取mini2000(M208 V1.7)格式的设置,非0表示成功</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetC2000Setting(string lpszMac, [In, Out] M208_V1_7[] pNS, ref int nNetCount,
            [In, Out] C2000SOCKETSETTING[] pSS, ref int nSocketCount, [In, Out] M208_V1_7_SubDevice[] pCS, ref int nComCount, uint dwTimeout);

        /// <summary>写入C2000格式的设置,非0表示成功(需ApplySetting后生效)</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetC2000Setting(string lpszMac, C2000NETSETTING[] pNS, int nNetCount,
            C2000SOCKETSETTING[] pSS, int nSocketCount, C2000COMSETTING[] pCS, int nComCount, uint dwTimeout);

        /// <summary>写入mini2000(M208 V1.7)格式的设置,非0表示成功</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetC2000Setting(string lpszMac, M208_V1_7[] pNS, int nNetCount,
            C2000SOCKETSETTING[] pSS, int nSocketCount, M208_V1_7_SubDevice[] pCS, int nComCount, uint dwTimeout);

        /// <summary>使写入的设置生效,非0表示成功</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int ApplySetting(string lpszMac, uint dwTimeout);

        /// <summary>读取设备运行状态(网口,Socket,串口),非0表示成功</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetC2000Status(string lpszMac, [In, Out] C2000NETSTATUS[] pNS, ref int nNetCount,
            [In, Out] C2000SOCKETSTATUS[] pSS, ref int nSocketCount, [In, Out] C2000COMSTATUS[] pCS, ref int nComCount, uint dwTimeout);

        /// <summary>自定义格式读取设置:发送pParam,设置数据写入pData,nDataLength传入容量返回实际长度</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool GetC2000SettingV2(string lpszMac, byte[] pParam, int nParamLength, byte[] pData, ref int nDataLength, int nTimeout);

        /// <summary>自定义格式写入设置,设备返回的错误信息写入pErrInfo</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool SetC2000SettingV2(string lpszMac, byte[] pData, int nDataLength, byte[] pErrInfo, int nErrInfoLength, int nTimeout);

        /// <summary>读取SDK对该设备使用的字节序(0大端,1小端)</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool GetC2000LittleEndian(string lpszMac, ref int nLittleEndian);

        /// <summary>设置SDK对该设备使用的字节序(0大端,1小端)</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool SetC2000LittleEndian(string lpszMac, int nLittleEndian);

        /// <summary>校验设备密码</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool VerifyC2000Password(string lpszMac, int nPassword, int nTimeout);

        /// <summary>修改设备数字密码</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool SetC2000Password(string lpszMac, int nOldPassword, int nNewPassword, int nTimeout);

        /// <summary>修改设备字符串密码(字节数组)</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool SetC2000PasswordV2(string lpszMac, byte[] pOldPassword, int nOldLength, byte[] pNewPassword, int nNewLength, int nTimeout);

        /// <summary>恢复设备出厂密码,dwDevicePassword为设备密码系数</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool ResetC2000Password(string lpszMac, uint dwDevicePassword, int nTimeout);

        /// <summary>读取网页登录密码</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetWebPassword(string lpszMac, StringBuilder lpszPassword, int nCount, int nTimeout);

        /// <summary>修改网页登录密码</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetWebPassword(string lpszMac, StringBuilder lpszOldPassword, StringBuilder lpszNewPassword, int nTimeout);

        /// <summary>修改设备名称</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int SetC2000Name(string lpszMac, StringBuilder lpszName, int nTimeout);

        /// <summary>读取串口编号,每个串口24字节(4字节自动上传标志+20字节编号)</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool GetC2000Ident(string lpszMac, IntPtr pIdent, int nComCount, int nTimeout);

        /// <summary>写入串口编号,每个串口24字节(4字节自动上传标志+20字节编号)</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool SetC2000Ident(string lpszMac, IntPtr pIdent, int nComCount, int nTimeout);

        /// <summary>重建SDK与设备通讯的Socket(nProtocol:6 TCP,17 UDP;dwIP高字节为第一段)</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool CreateSocket(int nProtocol, uint dwIP, ushort wPort, int nTimeout);

        /// <summary>向设备发送nCmd命令及数据,应答写入pRecvData,nRecvLength传入容量返回实际长度</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool SendDataToC2000(string lpszMac, int nCmd, byte[] pSendData, int nSendLength, byte[] pRecvData, ref int nRecvLength, int nTimeout);

        /// <summary>上一次设置操作的错误码</summary>
        [DllImport("VCom.DeviceAPI.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetLastSettingError();
        #endregion

        #region C3000通讯接口

        //该函数在Covt3MakeBuffer.dll动态库中,
        //该函数用于将XML转换为二进制文件(C3000配置文件为XML格式)
        [DllImport("Covt3MakeBuffer.dll")]
        public static extern Boolean MakeCovt3ConfigDataFromXml_Version(
            byte[] pXml//[in] 配置XML字符串
                            , int dwXmlSize//[in] pXml的数据长度
                            , ref CovtConfigData pCovtConfigData//[out] 转换成功后的配置缓冲区，应用程序必须在调用成功后自行释放此空间
                            , int enMakeCovtConfigType//[in] 数据生成类型
                            , int nConfigVersion//[in] 版本号，如果要兼容之前的版本，使用 enmakeCovtConfigFromWEB 或 enmakeCovtConfigFromSDK
                            );
        #endregion

    }
}
