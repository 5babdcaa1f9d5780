using System;
using System.Text;

//
//串口服务器(C2000系列)接口
//
namespace LanraBex.DeviceAPI
{
    /// <summary>
    /// Static facade over the SDK's C2000 entries, which address a device by its MAC string. Like
    /// KonNaDAPI, every member forwards to the native DeviceAPI binding and swallows any exception,
    /// so a missing library shows up only as the member's fallback value: 0 for the int members
    /// (whose callers read non-zero as success or as a count) and false for the bool members.
    /// The SDK keeps one communication socket, so callers hold s_C2000APILock around each call.
    /// </summary>
    public static class C2000API
    {
        /// <summary>
        /// 调用C2000API时使用的锁
        /// </summary>
        public static readonly object s_C2000APILock = new object();

        /// <summary>
        /// 搜索串口服务器
        /// </summary>
        /// <param name="pDeviceInfo">承载搜索到的设备的缓冲区</param>
        /// <param name="nDeviceCount">缓冲区可容纳的设备数量</param>
        /// <param name="nTimeout">搜索超时时长，单位毫秒</param>
        /// <returns>搜索到的设备数量</returns>
        public static Int32 SearchDevice(DEVICEINFO[] pDeviceInfo, Int32 nDeviceCount, Int32 nTimeout)
        {
            try
            {
                return DeviceAPI.SearchDevice(pDeviceInfo, nDeviceCount, nTimeout);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 获取设备信息
        /// </summary>
        /// <param name="lpszMac">设备MAC地址</param>
        /// <param name="pDeviceInfo">返回的设备信息</param>
        /// <param name="nTimeout">超时时长，单位毫秒</param>
        /// <returns>非0表示设备应答</returns>
        public static Int32 GetDeviceInfo(string lpszMac, ref DEVICEINFO pDeviceInfo, Int32 nTimeout)
        {
            try
            {
                return DeviceAPI.GetDeviceInfo(lpszMac, ref pDeviceInfo, nTimeout);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 获取所有型号ID
        /// </summary>
        /// <param name="pModelID">承载型号ID的缓冲区</param>
        /// <param name="nCount">缓冲区大小</param>
        /// <returns>型号个数</returns>
        public static Int32 GetAllModelID(UInt32[] pModelID, Int32 nCount)
        {
            try
            {
                return DeviceAPI.GetAllModelID(pModelID, nCount);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 获取型号信息
        /// </summary>
        /// <param name="dwModel">型号ID</param>
        /// <param name="pModel">承载型号信息的缓冲区(一个元素)</param>
        /// <returns>0表示没有该型号</returns>
        public static Int32 GetC2000ModelInfo(UInt32 dwModel, C2000MODEL[] pModel)
        {
            try
            {
                return DeviceAPI.GetC2000ModelInfo(dwModel, pModel);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 获取型号名称
        /// </summary>
        /// <param name="dwModel">型号ID</param>
        /// <param name="lpszModel">承载型号名称的缓冲区</param>
        /// <param name="nCount">缓冲区字符数</param>
        /// <returns></returns>
        public static Int32 GetModelString(UInt32 dwModel, StringBuilder lpszModel, Int32 nCount)
        {
            try
            {
                // On failure the buffer is left as the caller gave it, so an empty builder reads
                // as an unknown model.
                return DeviceAPI.GetModelString(dwModel, lpszModel, nCount);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 读取C2000格式的设置，各计数传入数组容量，返回实际个数
        /// </summary>
        /// <returns>非0表示成功</returns>
        public static Int32 GetC2000Setting(string lpszMac, C2000NETSETTING[] pNS, ref Int32 nNetCount, C2000SOCKETSETTING[] pSS, ref Int32 nSocketCount, C2000COMSETTING[] pCS, ref Int32 nComCount, UInt32 dwTimeout)
        {
            try
            {
                return DeviceAPI.GetC2000Setting(lpszMac, pNS, ref nNetCount, pSS, ref nSocketCount, pCS, ref nComCount, dwTimeout);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 读取mini2000格式的设置，各计数传入数组容量，返回实际个数
        /// </summary>
        /// <returns>非0表示成功</returns>
        public static Int32 GetC2000Setting(string lpszMac, M208_V1_7[] pNS, ref Int32 nNetCount, C2000SOCKETSETTING[] pSS, ref Int32 nSocketCount, M208_V1_7_SubDevice[] pCS, ref Int32 nComCount, UInt32 dwTimeout)
        {
            try
            {
                return DeviceAPI.GetC2000Setting(lpszMac, pNS, ref nNetCount, pSS, ref nSocketCount, pCS, ref nComCount, dwTimeout);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 写入C2000格式的设置，写入后需ApplySetting才生效
        /// </summary>
        /// <returns>非0表示成功</returns>
        public static Int32 SetC2000Setting(string lpszMac, C2000NETSETTING[] pNS, Int32 nNetCount, C2000SOCKETSETTING[] pSS, Int32 nSocketCount, C2000COMSETTING[] pCS, Int32 nComCount, UInt32 dwTimeout)
        {
            try
            {
                // Every pbUnused array must have the length its field declares, or marshalling
                // throws and the fallback 0 is returned.
                return DeviceAPI.SetC2000Setting(lpszMac, pNS, nNetCount, pSS, nSocketCount, pCS, nComCount, dwTimeout);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 写入mini2000格式的设置，写入后需ApplySetting才生效
        /// </summary>
        /// <returns>非0表示成功</returns>
        public static Int32 SetC2000Setting(string lpszMac, M208_V1_7[] pNS, Int32 nNetCount, C2000SOCKETSETTING[] pSS, Int32 nSocketCount, M208_V1_7_SubDevice[] pCS, Int32 nComCount, UInt32 dwTimeout)
        {
            try
            {
                return DeviceAPI.SetC2000Setting(lpszMac, pNS, nNetCount, pSS, nSocketCount, pCS, nComCount, dwTimeout);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 使写入的设置生效
        /// </summary>
        /// <returns>非0表示成功</returns>
        public static Int32 ApplySetting(string lpszMac, UInt32 dwTimeout)
        {
            try
            {
                return DeviceAPI.ApplySetting(lpszMac, dwTimeout);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 读取设备的运行状态，各计数传入数组容量，返回实际个数
        /// </summary>
        /// <returns>非0表示成功</returns>
        public static Int32 GetC2000Status(string lpszMac, C2000NETSTATUS[] pNS, ref Int32 nNetCount, C2000SOCKETSTATUS[] pSS, ref Int32 nSocketCount, C2000COMSTATUS[] pCS, ref Int32 nComCount, UInt32 dwTimeout)
        {
            try
            {
                return DeviceAPI.GetC2000Status(lpszMac, pNS, ref nNetCount, pSS, ref nSocketCount, pCS, ref nComCount, dwTimeout);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 自定义格式读取设置
        /// </summary>
        /// <param name="lpszMac">设备MAC地址</param>
        /// <param name="pParam">读取参数</param>
        /// <param name="nParamLength">读取参数长度</param>
        /// <param name="pData">承载设置数据的缓冲区</param>
        /// <param name="nDataLength">传入缓冲区大小，返回实际长度</param>
        /// <param name="nTimeout">超时时长，单位毫秒</param>
        /// <returns></returns>
        public static Boolean GetC2000SettingV2(string lpszMac, byte[] pParam, Int32 nParamLength, byte[] pData, ref Int32 nDataLength, Int32 nTimeout)
        {
            try
            {
                return DeviceAPI.GetC2000SettingV2(lpszMac, pParam, nParamLength, pData, ref nDataLength, nTimeout);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 自定义格式写入设置
        /// </summary>
        /// <param name="lpszMac">设备MAC地址</param>
        /// <param name="pData">设置数据</param>
        /// <param name="nDataLength">设置数据长度</param>
        /// <param name="pErrInfo">设备返回的错误信息</param>
        /// <param name="nErrInfoLength">错误信息缓冲区大小</param>
        /// <param name="nTimeout">超时时长，单位毫秒</param>
        /// <returns></returns>
        public static Boolean SetC2000SettingV2(string lpszMac, byte[] pData, Int32 nDataLength, byte[] pErrInfo, Int32 nErrInfoLength, Int32 nTimeout)
        {
            try
            {
                return DeviceAPI.SetC2000SettingV2(lpszMac, pData, nDataLength, pErrInfo, nErrInfoLength, nTimeout);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取与设备通讯使用的字节序
        /// </summary>
        /// <param name="lpszMac">设备MAC地址</param>
        /// <param name="nLittleEndian">0大端，1小端</param>
        /// <returns></returns>
        public static Boolean GetC2000LittleEndian(string lpszMac, ref Int32 nLittleEndian)
        {
            try
            {
                return DeviceAPI.GetC2000LittleEndian(lpszMac, ref nLittleEndian);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 设置与设备通讯使用的字节序
        /// </summary>
        /// <param name="lpszMac">设备MAC地址</param>
        /// <param name="nLittleEndian">0大端，1小端</param>
        /// <returns></returns>
        public static Boolean SetC2000LittleEndian(string lpszMac, Int32 nLittleEndian)
        {
            try
            {
                return DeviceAPI.SetC2000LittleEndian(lpszMac, nLittleEndian);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 校验设备密码
        /// </summary>
        public static Boolean VerifyC2000Password(string lpszMac, Int32 nPassword, Int32 nTimeout)
        {
            try
            {
                return DeviceAPI.VerifyC2000Password(lpszMac, nPassword, nTimeout);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 修改设备密码
        /// </summary>
        public static Boolean SetC2000Password(string lpszMac, Int32 nOldPassword, Int32 nNewPassword, Int32 nTimeout)
        {
            try
            {
                return DeviceAPI.SetC2000Password(lpszMac, nOldPassword, nNewPassword, nTimeout);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 修改设备密码(字符串密码)
        /// </summary>
        public static Boolean SetC2000PasswordV2(string lpszMac, byte[] pOldPassword, Int32 nOldLength, byte[] pNewPassword, Int32 nNewLength, Int32 nTimeout)
        {
            try
            {
                return DeviceAPI.SetC2000PasswordV2(lpszMac, pOldPassword, nOldLength, pNewPassword, nNewLength, nTimeout);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 恢复设备出厂密码
        /// </summary>
        /// <param name="lpszMac">设备MAC地址</param>
        /// <param name="dwDevicePassword">密码系数</param>
        /// <param name="nTimeout">超时时长，单位毫秒</param>
        /// <returns></returns>
        public static Boolean ResetC2000Password(string lpszMac, UInt32 dwDevicePassword, Int32 nTimeout)
        {
            try
            {
                return DeviceAPI.ResetC2000Password(lpszMac, dwDevicePassword, nTimeout);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 读取网页登录密码
        /// </summary>
        /// <returns>非0表示成功</returns>
        public static Int32 GetWebPassword(string lpszMac, StringBuilder lpszPassword, Int32 nCount, Int32 nTimeout)
        {
            try
            {
                return DeviceAPI.GetWebPassword(lpszMac, lpszPassword, nCount, nTimeout);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 修改网页登录密码
        /// </summary>
        /// <returns>非0表示成功</returns>
        public static Int32 SetWebPassword(string lpszMac, StringBuilder lpszOldPassword, StringBuilder lpszNewPassword, Int32 nTimeout)
        {
            try
            {
                return DeviceAPI.SetWebPassword(lpszMac, lpszOldPassword, lpszNewPassword, nTimeout);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 修改设备名称
        /// </summary>
        /// <returns>非0表示成功</returns>
        public static Int32 SetC2000Name(string lpszMac, StringBuilder lpszName, Int32 nTimeout)
        {
            try
            {
                return DeviceAPI.SetC2000Name(lpszMac, lpszName, nTimeout);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 读取串口编号
        /// </summary>
        /// <param name="lpszMac">设备MAC地址</param>
        /// <param name="pIdent">承载编号的内存，每个串口24字节</param>
        /// <param name="nComCount">串口个数</param>
        /// <param name="nTimeout">超时时长，单位毫秒</param>
        /// <returns></returns>
        public static Boolean GetC2000Ident(string lpszMac, IntPtr pIdent, Int32 nComCount, Int32 nTimeout)
        {
            try
            {
                return DeviceAPI.GetC2000Ident(lpszMac, pIdent, nComCount, nTimeout);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 写入串口编号
        /// </summary>
        /// <param name="lpszMac">设备MAC地址</param>
        /// <param name="pIdent">编号数据，每个串口24字节</param>
        /// <param name="nComCount">串口个数</param>
        /// <param name="nTimeout">超时时长，单位毫秒</param>
        /// <returns></returns>
        public static Boolean SetC2000Ident(string lpszMac, IntPtr pIdent, Int32 nComCount, Int32 nTimeout)
        {
            try
            {
                return DeviceAPI.SetC2000Ident(lpszMac, pIdent, nComCount, nTimeout);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 重建与设备通讯的Socket
        /// 远程设置时使用TCP(6)连接指定IP和端口，关闭远程设置时恢复UDP(17)广播
        /// </summary>
        /// <param name="nProtocol">6:TCP 17:UDP</param>
        /// <param name="dwIP">IP地址，高字节为第一段</param>
        /// <param name="wPort">端口</param>
        /// <param name="nTimeout">超时时长，单位毫秒</param>
        /// <returns></returns>
        public static Boolean CreateSocket(Int32 nProtocol, UInt32 dwIP, UInt16 wPort, Int32 nTimeout)
        {
            try
            {
                return DeviceAPI.CreateSocket(nProtocol, dwIP, wPort, nTimeout);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 向设备发送命令并读取应答
        /// </summary>
        /// <param name="lpszMac">设备MAC地址</param>
        /// <param name="nCmd">命令字</param>
        /// <param name="pSendData">发送的数据</param>
        /// <param name="nSendLength">发送数据长度</param>
        /// <param name="pRecvData">承载应答的缓冲区</param>
        /// <param name="nRecvLength">传入缓冲区大小，返回应答长度</param>
        /// <param name="nTimeout">超时时长，单位毫秒</param>
        /// <returns></returns>
        public static Boolean SendDataToC2000(string lpszMac, Int32 nCmd, byte[] pSendData, Int32 nSendLength, byte[] pRecvData, ref Int32 nRecvLength, Int32 nTimeout = 1000)
        {
            try
            {
                return DeviceAPI.SendDataToC2000(lpszMac, nCmd, pSendData, nSendLength, pRecvData, ref nRecvLength, nTimeout);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取上一次设置操作的错误码
        /// </summary>
        /// <returns>0表示失败，1表示成功，其它为具体的错误原因</returns>
        public static Int32 GetLastSettingError()
        {
            try
            {
                return DeviceAPI.GetLastSettingError();
            }
            catch
            {
                return 0;
            }
        }
    }
}
