using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LanraBex.DeviceAPI;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows
{
    /// <summary>
    /// 自定义格式(型号配置SettingType>=1000)串口服务器参数读写的基类。
    /// 每个型号一个子类(Setting/*Handler.cs)，在无参构造函数中给出ModelId、SettingDataLength、StatusDataLength，
    /// 并重写GetParam/SetParam/GetStatusParam。DeviceSettingManager和DeviceStatusManager通过GetSettingHandler(型号)取得处理对象。
    /// 与设备的通讯都经过C2000API，调用时持有C2000API.s_C2000APILock。
    /// </summary>
    public class BaseSettingHandler
    {
        #region 命令
        /// <summary>
        /// C2000数据报ID
        /// </summary>
        public enum C2000SendCmd : ushort
        {
            /// <summary>
            /// 读写全部参数(C2000_CMD_GET_PARAM_V2，配置数据报ID 2000)
            /// </summary>
            RW_ALL_PARAM = 2000,
            /// <summary>
            /// 读取状态数据
            /// </summary>
            GET_STATUS = 2001,
            /// <summary>
            /// 读写MQTT配置
            /// </summary>
            RW_MQTT_PARAM = 2002,
        }
        #endregion

        #region 常量
        /// <summary>
        /// 读取长度不定的数据块时接收缓冲区的大小
        /// </summary>
        private const int MAX_DATA_LENGTH = 4096;
        /// <summary>
        /// 设备写入应答(错误信息)中表示成功的值
        /// </summary>
        private const int SETTING_SUCCESS = 1;
        /// <summary>
        /// 注册包、心跳包内容区的固定长度
        /// </summary>
        private const int PACK_LENGTH = 40;
        #endregion

        #region 属性
        /// <summary>
        /// 处理的设备型号ID
        /// </summary>
        public uint ModelId { get; set; }

        /// <summary>
        /// 设置数据长度(包括密码)
        /// </summary>
        public int SettingDataLength { get; set; }

        /// <summary>
        /// 状态数据长度
        /// </summary>
        public int StatusDataLength { get; set; }
        #endregion

        #region 处理对象查找
        /// <summary>
        /// 型号ID到处理类型的对应表，第一次查找时从本程序集中建立
        /// </summary>
        private static Dictionary<uint, Type> s_HandlerTypes;
        private static readonly object s_HandlerTypesLock = new object();

        /// <summary>
        /// 根据型号获取参数处理对象，每次返回新的实例；没有处理该型号的类时返回null
        /// </summary>
        /// <param name="modelId">设备型号ID</param>
        public static BaseSettingHandler GetSettingHandler(int modelId)
        {
            lock (s_HandlerTypesLock)
            {
                if (s_HandlerTypes == null)
                {
                    s_HandlerTypes = LoadHandlerTypes();
                }
            }
            Type handlerType;
            if (s_HandlerTypes.TryGetValue((uint)modelId, out handlerType))
            {
                return (BaseSettingHandler)Activator.CreateInstance(handlerType);
            }
            return null;
        }

        /// <summary>
        /// 本程序集中每个可实例化的BaseSettingHandler子类创建一次，按构造函数给出的ModelId登记。
        /// ModelId为0的(如MultipleSerialConnectHandler这类公共基类)不登记；同一型号以先找到的为准。
        /// </summary>
        private static Dictionary<uint, Type> LoadHandlerTypes()
        {
            Dictionary<uint, Type> handlerTypes = new Dictionary<uint, Type>();
            Type[] types;
            try
            {
                types = typeof(BaseSettingHandler).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // 界面类引用的程序集缺失时，其余类型照常使用
                types = ex.Types.Where(t => t != null).ToArray();
            }
            foreach (Type type in types.OrderBy(t => t.FullName))
            {
                if (!type.IsSubclassOf(typeof(BaseSettingHandler)) || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
                {
                    continue;
                }
                try
                {
                    BaseSettingHandler handler = (BaseSettingHandler)Activator.CreateInstance(type);
                    if (handler.ModelId != 0 && !handlerTypes.ContainsKey(handler.ModelId))
                    {
                        handlerTypes.Add(handler.ModelId, type);
                    }
                }
                catch (Exception ex)
                {
                    LanraBex.Helper.TestHelper.WriteLog("创建参数处理对象" + type.FullName + "出错，原因：" + ex.Message);
                }
            }
            return handlerTypes;
        }
        #endregion

        #region 参数读写(子类重写)
        /// <summary>
        /// 读取设备参数到obj，默认按1000格式
        /// </summary>
        public virtual bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            byte[] data = GetC2000SettingV2(obj.MAC);
            if (data == null)
            {
                return false;
            }
            obj.DataLength = data.Length;
            SettingFromBytes1000(data, obj);
            return true;
        }

        /// <summary>
        /// 将obj的参数写入设备，默认按1000格式
        /// </summary>
        public virtual bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            return SetC2000SettingV2(obj.MAC, SettingToBytes1000(obj));
        }

        /// <summary>
        /// 读取状态。状态数据以IP、掩码、网关、DNS(16字节)开头，后面每个串口一段，串口段有两种格式，按收到的长度区分：
        /// 每个Socket完整信息的格式(见GetStatusParamV3)和每个Socket只有连接状态的简要格式(见ComStatusFromBytes)。
        /// </summary>
        public virtual bool GetStatusParam(BaseDeviceObject obj)
        {
            if (obj == null || obj.ComList == null || obj.ComList.Length == 0)
            {
                return false;
            }
            byte[] data = GetC2000StatusData(obj.MAC, StatusDataLength);
            if (data == null || data.Length != StatusDataLength)
            {
                return false;
            }
            int index = 0;
            if (data.Length == 16 + obj.ComList.Length * ComStatusLength(obj, false))
            {
                StatusFromBytes(data, ref index, obj, false);
            }
            else
            {
                StatusFromBytes(data, ref index, obj, true);
            }
            return true;
        }

        /// <summary>
        /// 读取带WIFI的状态：GetStatusParam的内容后接WIFI参数(200字节)，数据更长时再接STA的DHCP、IP、掩码、网关(16字节)
        /// </summary>
        public virtual bool GetStatusParamV2(BaseDeviceObject obj)
        {
            if (obj == null || obj.ComList == null || obj.ComList.Length == 0)
            {
                return false;
            }
            byte[] data = GetC2000StatusData(obj.MAC, StatusDataLength);
            if (data == null || data.Length != StatusDataLength)
            {
                return false;
            }
            int index = 0;
            StatusFromBytes(data, ref index, obj, true);
            WifiFromBytes(data, ref index, obj.NetWorkList[0]);
            if (data.Length - index >= 16)
            {
                StaExtFromBytes(data, ref index, obj.NetWorkList[0]);
            }
            return true;
        }

        /// <summary>
        /// 通用方式读取状态：每个Socket为工作模式、本地端口、目标地址(64)、目标端口、使能、连接状态、对端IP、对端端口，
        /// 后接串口的波特率、数据位、校验位、停止位、流控、流控状态、组包时间、组包长度、工作模式，一个串口一个Socket时每个串口128字节。
        /// </summary>
        public virtual bool GetStatusParamV3(BaseDeviceObject obj)
        {
            if (obj == null || obj.ComList == null || obj.ComList.Length == 0)
            {
                return false;
            }
            byte[] data = GetC2000StatusData(obj.MAC, StatusDataLength);
            if (data == null || data.Length != StatusDataLength)
            {
                return false;
            }
            int index = 0;
            StatusFromBytes(data, ref index, obj, false);
            return true;
        }

        /// <summary>
        /// 读取带串口转发模式的状态：简要格式的每个串口段在串口参数后多一个转发模式(4字节)
        /// </summary>
        public virtual bool GetStatusParamV4(BaseDeviceObject obj)
        {
            if (obj == null || obj.ComList == null || obj.ComList.Length == 0)
            {
                return false;
            }
            byte[] data = GetC2000StatusData(obj.MAC, StatusDataLength);
            if (data == null || data.Length != StatusDataLength)
            {
                return false;
            }
            int index = 0;
            NetStatusFromBytes(data, ref index, obj);
            if (obj.SocketList == null || obj.SocketList.Length < obj.ComList.Length)
            {
                obj.SocketList = new SocketParameters[obj.ComList.Length];
            }
            int socketCountPerCom = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                ComStatusFromBytes(data, ref index, obj, i, socketCountPerCom, true);
            }
            return true;
        }
        #endregion

        #region 状态数据解析
        /// <summary>
        /// 一个串口段的长度：完整格式每个Socket 92字节加串口36字节；简要格式串口36字节、Socket工作模式和使能8字节，每个Socket 12字节
        /// </summary>
        private static int ComStatusLength(BaseDeviceObject obj, bool brief)
        {
            int socketCountPerCom = 1;
            if (obj.SocketList != null && obj.SocketList.Length >= obj.ComList.Length)
            {
                socketCountPerCom = obj.SocketList.Length / obj.ComList.Length;
            }
            return brief ? 44 + 12 * socketCountPerCom : 36 + 92 * socketCountPerCom;
        }

        private void StatusFromBytes(byte[] data, ref int index, BaseDeviceObject obj, bool brief)
        {
            NetStatusFromBytes(data, ref index, obj);
            if (obj.SocketList == null || obj.SocketList.Length < obj.ComList.Length)
            {
                obj.SocketList = new SocketParameters[obj.ComList.Length];
            }
            int socketCountPerCom = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                if (brief)
                {
                    ComStatusFromBytes(data, ref index, obj, i, socketCountPerCom, false);
                }
                else
                {
                    for (int j = 0; j < socketCountPerCom; j++)
                    {
                        SocketParameters socket = new SocketParameters();
                        socket.ComIndex = i;
                        socket.WorkMode = DeviceDataParse.ReadInt32(data, ref index);
                        socket.LocalPort = DeviceDataParse.ReadInt32(data, ref index);
                        // 目标地址之后是实际连接的对端IP和端口，以后者为准
                        DeviceDataParse.ReadString(data, ref index, 64);
                        DeviceDataParse.ReadInt32(data, ref index);
                        socket.UseSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index)));
                        socket.ConnectionStatus = GetConnectionStatusText(DeviceDataParse.ReadInt32(data, ref index));
                        socket.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
                        socket.PeerPort = DeviceDataParse.ReadInt32(data, ref index);
                        obj.SocketList[i * socketCountPerCom + j] = socket;
                    }
                    ComParameters com = new ComParameters();
                    com.ComIndex = i;
                    ComStatusSerialFromBytes(data, ref index, com);
                    obj.ComList[i] = com;
                }
            }
        }

        /// <summary>
        /// IP、掩码、网关、DNS
        /// </summary>
        private void NetStatusFromBytes(byte[] data, ref int index, BaseDeviceObject obj)
        {
            NetWorkParameters net = new NetWorkParameters();
            net.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            net.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            net.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            net.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            obj.NetWorkList[0] = net;
        }

        /// <summary>
        /// 简要格式的串口段：串口参数[、转发模式]、Socket工作模式、使能，然后每个Socket的连接状态、对端IP、对端端口
        /// </summary>
        private void ComStatusFromBytes(byte[] data, ref int index, BaseDeviceObject obj, int comIndex, int socketCountPerCom, bool withForwardingMode)
        {
            ComParameters com = new ComParameters();
            com.ComIndex = comIndex;
            ComStatusSerialFromBytes(data, ref index, com);
            if (withForwardingMode)
            {
                com.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref index);
            }
            obj.ComList[comIndex] = com;
            int workMode = DeviceDataParse.ReadInt32(data, ref index);
            int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index)));
            for (int j = 0; j < socketCountPerCom; j++)
            {
                SocketParameters socket = new SocketParameters();
                socket.ComIndex = comIndex;
                socket.WorkMode = workMode;
                socket.UseSocket = useSocket;
                socket.ConnectionStatus = GetConnectionStatusText(DeviceDataParse.ReadInt32(data, ref index));
                socket.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
                socket.PeerPort = DeviceDataParse.ReadInt32(data, ref index);
                obj.SocketList[comIndex * socketCountPerCom + j] = socket;
            }
        }

        /// <summary>
        /// 串口的波特率、数据位、校验位、停止位、流控、流控状态、组包时间、组包长度、工作模式(36字节)
        /// </summary>
        private void ComStatusSerialFromBytes(byte[] data, ref int index, ComParameters com)
        {
            com.Baudrate = DeviceDataParse.ReadInt32(data, ref index);
            com.Databit = DeviceDataParse.ReadInt32(data, ref index);
            com.Parity = DeviceDataParse.ReadInt32(data, ref index);
            com.Stopbit = DeviceDataParse.ReadInt32(data, ref index);
            com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref index);
            com.FlowCtrlStatus = DeviceDataParse.ReadInt32(data, ref index);
            com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref index);
            com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref index);
            com.WorkMode = DeviceDataParse.ReadInt32(data, ref index);
        }

        /// <summary>
        /// 只有1表示已连接
        /// </summary>
        private string GetConnectionStatusText(int status)
        {
            return status == 1 ? MultiLanguageHelper.GetMultiLanguage("Common.Connected") : MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");
        }
        #endregion

        #region 设置数据格式
        // 各格式共用的部分(所有数值小端)：
        //  网络：密码4、IP4、本地端口4、掩码4、网关4、DHCP4(设备上0表示静态IP)、服务器地址64、服务器端口4、DNS4、工作模式4、自动上传2、模块地址2、名称20，共124字节
        //  串口(每个)：Socket工作模式4、本地端口4、每个Socket(目标地址64、目标端口4)、Socket使能4(设备上0表示使能)、
        //              波特率4、数据位4、校验位4、停止位4、流控4、组包时间4、组包长度4、保留16、工作模式2、转发模式2，共60+68×Socket数
        //  WIFI：网络类型4、AP信道4、AP SSID32、AP密码64、STA SSID32、STA密码64，共200字节
        //  STA扩展：DHCP4、IP4、掩码4、网关4
        //  注册包：20字节字符串
        //  心跳包：开关2、类型2、时间4、长度4、内容40
        // 1000：网络+串口(一个串口一个Socket时252字节)
        // 1001：1000+WIFI+[STA扩展，WIFI之后的数据长于注册包加心跳包时]+注册包+心跳包(一个串口一个Socket时524字节)
        // 1002：1000+WIFI+STA扩展+Socket开关4+MQTT类型4+注册包+心跳包(548字节)
        // 1004：1000+注册包(类型4、长度4、内容40)+心跳包
        // 1005：1000+WIFI+注册包(472字节)

        /// <summary>
        /// 1000格式解析
        /// </summary>
        public void SettingFromBytes1000(byte[] data, BaseDeviceObject obj)
        {
            int index = 0;
            NetComFromBytes(data, ref index, obj);
        }

        /// <summary>
        /// 1001格式解析
        /// </summary>
        public void SettingFromBytes1001(byte[] data, BaseDeviceObject obj)
        {
            int index = 0;
            NetWorkParameters net = NetComFromBytes(data, ref index, obj);
            WifiFromBytes(data, ref index, net);
            net.CanSetSTAExtParam = data.Length - index > 20 + 52;
            if (net.CanSetSTAExtParam)
            {
                StaExtFromBytes(data, ref index, net);
            }
            net.RegisterData = DeviceDataParse.ReadString(data, ref index, 20);
            KeepliveFromBytes(data, ref index, net);
        }

        /// <summary>
        /// 1002格式解析
        /// </summary>
        public void SettingFromBytes1002(byte[] data, BaseDeviceObject obj)
        {
            int index = 0;
            NetWorkParameters net = NetComFromBytes(data, ref index, obj);
            WifiFromBytes(data, ref index, net);
            net.CanSetSTAExtParam = true;
            StaExtFromBytes(data, ref index, net);
            net.SocketSwitch = DeviceDataParse.ReadInt32(data, ref index);
            net.MQTTType = DeviceDataParse.ReadInt32(data, ref index);
            net.RegisterData = DeviceDataParse.ReadString(data, ref index, 20);
            KeepliveFromBytes(data, ref index, net);
        }

        /// <summary>
        /// 1004格式解析
        /// </summary>
        public void SettingFromBytes1004(byte[] data, BaseDeviceObject obj)
        {
            int index = 0;
            NetWorkParameters net = NetComFromBytes(data, ref index, obj);
            net.CanSetRegisterType = true;
            net.RegisterType = DeviceDataParse.ReadInt32(data, ref index);
            net.RegisterLength = DeviceDataParse.ReadInt32(data, ref index);
            net.RegisterData = PackFromBytes(data, ref index, net.RegisterType, net.RegisterLength);
            KeepliveFromBytes(data, ref index, net);
        }

        /// <summary>
        /// 1005格式解析
        /// </summary>
        public void SettingFromBytes1005(byte[] data, BaseDeviceObject obj)
        {
            int index = 0;
            NetWorkParameters net = NetComFromBytes(data, ref index, obj);
            WifiFromBytes(data, ref index, net);
            net.RegisterData = DeviceDataParse.ReadString(data, ref index, 20);
        }

        /// <summary>
        /// 1000格式数据
        /// </summary>
        public byte[] SettingToBytes1000(BaseDeviceObject obj)
        {
            List<byte> data = new List<byte>();
            NetComToBytes(data, obj, false);
            return data.ToArray();
        }

        /// <summary>
        /// 1001格式数据
        /// </summary>
        /// <param name="passwordBigEndian">密码是否按大端写入</param>
        public byte[] SettingToBytes1001(BaseDeviceObject obj, bool passwordBigEndian = false)
        {
            List<byte> data = new List<byte>();
            NetWorkParameters net = NetComToBytes(data, obj, passwordBigEndian);
            WifiToBytes(data, net);
            if (net.CanSetSTAExtParam)
            {
                StaExtToBytes(data, net);
            }
            data.AddRange(DeviceDataParse.StringToBytes(net.RegisterData, 20));
            KeepliveToBytes(data, net);
            return data.ToArray();
        }

        /// <summary>
        /// 1002格式数据
        /// </summary>
        /// <param name="passwordBigEndian">密码是否按大端写入</param>
        public byte[] SettingToBytes1002(BaseDeviceObject obj, bool passwordBigEndian = false)
        {
            List<byte> data = new List<byte>();
            NetWorkParameters net = NetComToBytes(data, obj, passwordBigEndian);
            WifiToBytes(data, net);
            StaExtToBytes(data, net);
            data.AddRange(DeviceDataParse.ObjectToBytes(net.SocketSwitch, FieldType.Int));
            data.AddRange(DeviceDataParse.ObjectToBytes(net.MQTTType, FieldType.Int));
            data.AddRange(DeviceDataParse.StringToBytes(net.RegisterData, 20));
            KeepliveToBytes(data, net);
            return data.ToArray();
        }

        /// <summary>
        /// 1004格式数据
        /// </summary>
        public byte[] SettingToBytes1004(BaseDeviceObject obj)
        {
            List<byte> data = new List<byte>();
            NetWorkParameters net = NetComToBytes(data, obj, false);
            data.AddRange(DeviceDataParse.ObjectToBytes(net.RegisterType, FieldType.Int));
            PackToBytes(data, net.RegisterType, net.RegisterData);
            KeepliveToBytes(data, net);
            return data.ToArray();
        }

        /// <summary>
        /// 1005格式数据
        /// </summary>
        /// <param name="passwordBigEndian">密码是否按大端写入</param>
        public byte[] SettingToBytes1005(BaseDeviceObject obj, bool passwordBigEndian = false)
        {
            List<byte> data = new List<byte>();
            NetWorkParameters net = NetComToBytes(data, obj, passwordBigEndian);
            WifiToBytes(data, net);
            data.AddRange(DeviceDataParse.StringToBytes(net.RegisterData, 20));
            return data.ToArray();
        }

        /// <summary>
        /// 网络和串口部分解析，跳过开头的密码。Socket按串口平均分配，obj.SocketList长度应为串口数的整数倍。
        /// </summary>
        private NetWorkParameters NetComFromBytes(byte[] data, ref int index, BaseDeviceObject obj)
        {
            index += 4;
            NetWorkParameters net = new NetWorkParameters();
            net.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            net.LocalPort = DeviceDataParse.ReadInt32(data, ref index);
            net.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            net.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            net.UseStaticIP = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index)));
            net.ServerIP = DeviceDataParse.ReadString(data, ref index, 64);
            net.ServerPort = DeviceDataParse.ReadInt32(data, ref index);
            net.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            net.WorkMode = DeviceDataParse.ReadUInt32(data, ref index);
            net.AutoUpload = DeviceDataParse.ReadInt16(data, ref index) == 1;
            net.DeviceID = DeviceDataParse.ReadUInt16(data, ref index);
            obj.Name = DeviceDataParse.ReadString(data, ref index, 20);
            obj.NetWorkList[0] = net;

            if (obj.SocketList == null || obj.SocketList.Length < obj.ComList.Length)
            {
                obj.SocketList = new SocketParameters[obj.ComList.Length];
            }
            int socketCountPerCom = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                int workMode = DeviceDataParse.ReadInt32(data, ref index);
                int localPort = DeviceDataParse.ReadInt32(data, ref index);
                for (int j = 0; j < socketCountPerCom; j++)
                {
                    SocketParameters socket = new SocketParameters();
                    socket.ComIndex = i;
                    socket.WorkMode = workMode;
                    socket.LocalPort = localPort;
                    socket.PeerName = DeviceDataParse.ReadString(data, ref index, 64);
                    socket.PeerPort = DeviceDataParse.ReadInt32(data, ref index);
                    obj.SocketList[i * socketCountPerCom + j] = socket;
                }
                int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index)));
                for (int j = 0; j < socketCountPerCom; j++)
                {
                    obj.SocketList[i * socketCountPerCom + j].UseSocket = useSocket;
                }

                ComParameters com = new ComParameters();
                com.ComIndex = i;
                com.Baudrate = DeviceDataParse.ReadInt32(data, ref index);
                com.Databit = DeviceDataParse.ReadInt32(data, ref index);
                com.Parity = DeviceDataParse.ReadInt32(data, ref index);
                com.Stopbit = DeviceDataParse.ReadInt32(data, ref index);
                com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref index);
                com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref index);
                com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref index);
                index += 16;
                com.WorkMode = DeviceDataParse.ReadInt16(data, ref index);
                com.ComForwardingMode = DeviceDataParse.ReadInt16(data, ref index);
                obj.ComList[i] = com;
            }
            return net;
        }

        /// <summary>
        /// 网络和串口部分，顺序与NetComFromBytes相同；每个串口的工作模式、本地端口、使能取该串口第一个Socket的值
        /// </summary>
        private NetWorkParameters NetComToBytes(List<byte> data, BaseDeviceObject obj, bool passwordBigEndian)
        {
            NetWorkParameters net = obj.NetWorkList[0];
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.VerifyPassword, FieldType.UInt, passwordBigEndian));
            data.AddRange(DeviceDataParse.IPStringToBytes(net.IPAddr));
            data.AddRange(DeviceDataParse.ObjectToBytes(net.LocalPort, FieldType.Int));
            data.AddRange(DeviceDataParse.IPStringToBytes(net.IPNetMask));
            data.AddRange(DeviceDataParse.IPStringToBytes(net.IPGateway));
            data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(net.UseStaticIP)), FieldType.Int));
            data.AddRange(DeviceDataParse.StringToBytes(net.ServerIP, 64));
            data.AddRange(DeviceDataParse.ObjectToBytes(net.ServerPort, FieldType.Int));
            data.AddRange(DeviceDataParse.IPStringToBytes(net.IPDnsServer));
            data.AddRange(DeviceDataParse.ObjectToBytes(net.WorkMode, FieldType.UInt));
            data.AddRange(DeviceDataParse.ObjectToBytes(net.AutoUpload ? 1 : 0, FieldType.Short));
            data.AddRange(DeviceDataParse.ObjectToBytes(net.DeviceID, FieldType.UShort));
            data.AddRange(DeviceDataParse.StringToBytes(obj.Name, 20));

            int socketCountPerCom = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                SocketParameters first = obj.SocketList[i * socketCountPerCom];
                data.AddRange(DeviceDataParse.ObjectToBytes(first.WorkMode, FieldType.Int));
                data.AddRange(DeviceDataParse.ObjectToBytes(first.LocalPort, FieldType.Int));
                for (int j = 0; j < socketCountPerCom; j++)
                {
                    SocketParameters socket = obj.SocketList[i * socketCountPerCom + j];
                    data.AddRange(DeviceDataParse.StringToBytes(socket.PeerName, 64));
                    data.AddRange(DeviceDataParse.ObjectToBytes(socket.PeerPort, FieldType.Int));
                }
                data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(first.UseSocket)), FieldType.Int));

                ComParameters com = obj.ComList[i];
                data.AddRange(DeviceDataParse.ObjectToBytes(com.Baudrate, FieldType.Int));
                data.AddRange(DeviceDataParse.ObjectToBytes(com.Databit, FieldType.Int));
                data.AddRange(DeviceDataParse.ObjectToBytes(com.Parity, FieldType.Int));
                data.AddRange(DeviceDataParse.ObjectToBytes(com.Stopbit, FieldType.Int));
                data.AddRange(DeviceDataParse.ObjectToBytes(com.FlowCtrl, FieldType.Int));
                data.AddRange(DeviceDataParse.ObjectToBytes(com.IntervalTimeout, FieldType.UInt));
                data.AddRange(DeviceDataParse.ObjectToBytes(com.MaxFrameLength, FieldType.UInt));
                data.AddRange(new byte[16]);
                data.AddRange(DeviceDataParse.ObjectToBytes(com.WorkMode, FieldType.Short));
                data.AddRange(DeviceDataParse.ObjectToBytes(com.ComForwardingMode, FieldType.Short));
            }
            return net;
        }

        private void WifiFromBytes(byte[] data, ref int index, NetWorkParameters net)
        {
            net.NetWorkType = DeviceDataParse.ReadInt32(data, ref index);
            net.APChannel = DeviceDataParse.ReadInt32(data, ref index);
            net.APSSID = DeviceDataParse.ReadString(data, ref index, 32);
            net.APPwd = DeviceDataParse.ReadString(data, ref index, 64);
            net.STASSID = DeviceDataParse.ReadString(data, ref index, 32);
            net.STAPwd = DeviceDataParse.ReadString(data, ref index, 64);
        }

        private void WifiToBytes(List<byte> data, NetWorkParameters net)
        {
            data.AddRange(DeviceDataParse.ObjectToBytes(net.NetWorkType, FieldType.Int));
            data.AddRange(DeviceDataParse.ObjectToBytes(net.APChannel, FieldType.Int));
            data.AddRange(DeviceDataParse.StringToBytes(net.APSSID, 32));
            data.AddRange(DeviceDataParse.StringToBytes(net.APPwd, 64));
            data.AddRange(DeviceDataParse.StringToBytes(net.STASSID, 32));
            data.AddRange(DeviceDataParse.StringToBytes(net.STAPwd, 64));
        }

        private void StaExtFromBytes(byte[] data, ref int index, NetWorkParameters net)
        {
            net.WIFIDHCP = DeviceDataParse.ReadUInt32(data, ref index);
            net.WIFIIP = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            net.WIFIMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
            net.WIFIGate = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index));
        }

        private void StaExtToBytes(List<byte> data, NetWorkParameters net)
        {
            data.AddRange(DeviceDataParse.ObjectToBytes(net.WIFIDHCP, FieldType.UInt));
            data.AddRange(DeviceDataParse.IPStringToBytes(net.WIFIIP));
            data.AddRange(DeviceDataParse.IPStringToBytes(net.WIFIMask));
            data.AddRange(DeviceDataParse.IPStringToBytes(net.WIFIGate));
        }

        /// <summary>
        /// 心跳包：开关、类型、时间、长度，内容区40字节只取长度所示的部分
        /// </summary>
        private void KeepliveFromBytes(byte[] data, ref int index, NetWorkParameters net)
        {
            net.CanSetKeeplive = true;
            net.KeepliveSwitch = DeviceDataParse.ReadUInt16(data, ref index);
            net.KeepPackType = DeviceDataParse.ReadUInt16(data, ref index);
            net.KeepliveTime = DeviceDataParse.ReadUInt32(data, ref index);
            net.KeepPackLen = DeviceDataParse.ReadUInt32(data, ref index);
            net.KeeplivePack = PackFromBytes(data, ref index, net.KeepPackType, (int)net.KeepPackLen);
        }

        private void KeepliveToBytes(List<byte> data, NetWorkParameters net)
        {
            data.AddRange(DeviceDataParse.ObjectToBytes(net.KeepliveSwitch, FieldType.UShort));
            data.AddRange(DeviceDataParse.ObjectToBytes(net.KeepPackType, FieldType.UShort));
            data.AddRange(DeviceDataParse.ObjectToBytes(net.KeepliveTime, FieldType.UInt));
            PackToBytes(data, net.KeepPackType, net.KeeplivePack);
        }

        /// <summary>
        /// 40字节内容区，取前length字节(最多40)：类型0按空格分隔的十六进制显示，其它按ASCII
        /// </summary>
        private string PackFromBytes(byte[] data, ref int index, int packType, int length)
        {
            int readLength = PACK_LENGTH;
            if (length >= 0 && length < readLength)
            {
                readLength = length;
            }
            byte[] pack = DeviceDataParse.ReadBytes(data, ref index, readLength);
            index += PACK_LENGTH - readLength;
            if (packType == 0)
            {
                return BitConverter.ToString(pack).Replace("-", " ");
            }
            return System.Text.Encoding.ASCII.GetString(pack);
        }

        /// <summary>
        /// 长度(4字节，最多40)加40字节内容区，与PackFromBytes对应
        /// </summary>
        private void PackToBytes(List<byte> data, int packType, string pack)
        {
            byte[] content = new byte[PACK_LENGTH];
            byte[] packBytes = BaseDeviceObject.KeepliveToBytes(packType, pack) ?? new byte[0];
            int length = Math.Min(packBytes.Length, PACK_LENGTH);
            Array.Copy(packBytes, content, length);
            data.AddRange(DeviceDataParse.ObjectToBytes(length, FieldType.Int));
            data.AddRange(content);
        }
        #endregion

        #region MQTT
        /// <summary>
        /// 读取MQTT配置到obj.MqttConfig
        /// </summary>
        public bool GetMqttConfig(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            int length = System.Runtime.InteropServices.Marshal.SizeOf(typeof(MqttCfg));
            byte[] recvData = new byte[length];
            bool ret;
            lock (C2000API.s_C2000APILock)
            {
                ret = C2000API.SendDataToC2000(obj.MAC, (int)C2000SendCmd.RW_MQTT_PARAM, new byte[0], 0, recvData, ref length, 2000);
            }
            if (!ret || length < recvData.Length)
            {
                return false;
            }
            obj.MqttConfig = MqttConfigInfo.FromMqttCfg((MqttCfg)DeviceDataParse.BytesToStruct(recvData, typeof(MqttCfg)));
            return true;
        }

        /// <summary>
        /// 写入obj.MqttConfig，设备应答1表示成功
        /// </summary>
        public bool SetMqttConfig(BaseDeviceObject obj)
        {
            if (obj == null || obj.MqttConfig == null)
            {
                return false;
            }
            MqttCfg cfg = obj.MqttConfig.ToMqttCfg();
            cfg.Reserve = new byte[3];
            byte[] sendData = DeviceDataParse.StructToBytes(cfg);
            byte[] recvData = new byte[4];
            int recvLength = recvData.Length;
            bool ret;
            lock (C2000API.s_C2000APILock)
            {
                ret = C2000API.SendDataToC2000(obj.MAC, (int)C2000SendCmd.RW_MQTT_PARAM, sendData, sendData.Length, recvData, ref recvLength, 2000);
            }
            return ret && IsSettingSucceeded(recvData, false);
        }
        #endregion

        #region 与设备通讯
        /// <summary>
        /// 读取设置数据(C2000API.GetC2000SettingV2)。返回设备给出的实际长度的数据，失败返回null。
        /// </summary>
        /// <param name="mac">设备MAC</param>
        /// <param name="timeout">超时(毫秒)</param>
        /// <param name="param">读取参数，null表示读取全部</param>
        /// <param name="littleEndian">通讯字节序：-1不设置(失败时换另一种字节序重试一次)，0大端，1小端</param>
        public byte[] GetC2000SettingV2(string mac, int timeout = 2000, byte[] param = null, int littleEndian = -1)
        {
            return ReadSetting(mac, Math.Max(SettingDataLength, MAX_DATA_LENGTH), timeout, param, littleEndian);
        }

        /// <summary>
        /// 写入设置数据(C2000API.SetC2000SettingV2)，设备应答成功后使设置生效
        /// </summary>
        /// <param name="mac">设备MAC</param>
        /// <param name="data">设置数据</param>
        /// <param name="timeout">超时(毫秒)</param>
        /// <param name="littleEndian">通讯字节序：-1不设置(失败时换另一种字节序重试一次)，0大端，1小端</param>
        /// <param name="bigEndian">设备应答(错误信息)是否为大端</param>
        /// <param name="errInfoLength">设备应答(错误信息)的长度</param>
        public bool SetC2000SettingV2(string mac, byte[] data, int timeout = 2000, int littleEndian = -1, bool bigEndian = false, int errInfoLength = 4)
        {
            return WriteSetting(mac, data, timeout, littleEndian, bigEndian, errInfoLength, true);
        }

        /// <summary>
        /// 按序号读取一段设置数据：0为网络部分，n为第n个串口。请求为4字节大端序号。
        /// </summary>
        public byte[] GetC2000SettingByIndex(string mac, int length, int index = 0, int timeout = 2000, int littleEndian = -1)
        {
            return ReadSetting(mac, length, timeout, DeviceDataParse.ObjectToBytes(index, FieldType.Int, true), littleEndian);
        }

        /// <summary>
        /// 按序号读取一段长度由设备决定的设置数据
        /// </summary>
        public byte[] GetC2000SettingByIndexV2(string mac, int index, int timeout = 2000, int littleEndian = -1)
        {
            return ReadSetting(mac, MAX_DATA_LENGTH, timeout, DeviceDataParse.ObjectToBytes(index, FieldType.Int, true), littleEndian);
        }

        /// <summary>
        /// 按序号写入一段设置数据：数据前加4字节大端序号；apply为true时写入成功后使设置生效(一般在最后一段)
        /// </summary>
        public bool SetC2000SettingByIndex(string mac, byte[] data, int index, int timeout = 2000, int littleEndian = -1, bool apply = true)
        {
            List<byte> sendData = new List<byte>(DeviceDataParse.ObjectToBytes(index, FieldType.Int, true));
            sendData.AddRange(data);
            return WriteSetting(mac, sendData.ToArray(), timeout, littleEndian, false, 4, apply);
        }

        /// <summary>
        /// 读取状态数据(C2000API.SendDataToC2000)，request为请求内容(如按序号读取时的序号)。返回实际收到的数据，失败返回null。
        /// </summary>
        public byte[] GetC2000StatusData(string mac, int length, int timeout = 2000, byte[] request = null, int littleEndian = -1)
        {
            byte[] sendData = request ?? new byte[0];
            byte[] recvData = new byte[length > 0 ? length : MAX_DATA_LENGTH];
            int recvLength = recvData.Length;
            bool ret;
            lock (C2000API.s_C2000APILock)
            {
                if (littleEndian >= 0)
                {
                    C2000API.SetC2000LittleEndian(mac, littleEndian);
                }
                ret = C2000API.SendDataToC2000(mac, (int)C2000SendCmd.GET_STATUS, sendData, sendData.Length, recvData, ref recvLength, timeout);
            }
            if (!ret || recvLength < 0)
            {
                return null;
            }
            return recvData.Take(Math.Min(recvLength, recvData.Length)).ToArray();
        }

        /// <summary>
        /// 读取设置数据：缓冲区capacity字节，返回实际长度的数据
        /// </summary>
        private byte[] ReadSetting(string mac, int capacity, int timeout, byte[] param, int littleEndian)
        {
            byte[] paramData = param ?? new byte[1];
            int paramLength = param == null ? 0 : param.Length;
            byte[] data = new byte[capacity];
            int length = capacity;
            bool ret;
            lock (C2000API.s_C2000APILock)
            {
                if (littleEndian >= 0)
                {
                    C2000API.SetC2000LittleEndian(mac, littleEndian);
                }
                ret = C2000API.GetC2000SettingV2(mac, paramData, paramLength, data, ref length, timeout);
                if (!ret && littleEndian < 0)
                {
                    // 换另一种字节序重试一次
                    SwitchLittleEndian(mac);
                    length = capacity;
                    ret = C2000API.GetC2000SettingV2(mac, paramData, paramLength, data, ref length, timeout);
                }
            }
            if (!ret || length < 0)
            {
                return null;
            }
            byte[] result = data.Take(Math.Min(length, capacity)).ToArray();
            LanraBex.Helper.TestHelper.WriteLog("获取到设置数据：" + BitConverter.ToString(result).Replace("-", " "));
            return result;
        }

        /// <summary>
        /// 写入设置数据，设备应答成功且apply为true时调用ApplySetting
        /// </summary>
        private bool WriteSetting(string mac, byte[] data, int timeout, int littleEndian, bool bigEndian, int errInfoLength, bool apply)
        {
            if (data == null)
            {
                return false;
            }
            bool ret;
            lock (C2000API.s_C2000APILock)
            {
                byte[] errInfo = new byte[Math.Max(errInfoLength, 4)];
                if (littleEndian >= 0)
                {
                    C2000API.SetC2000LittleEndian(mac, littleEndian);
                }
                ret = C2000API.SetC2000SettingV2(mac, data, data.Length, errInfo, errInfo.Length, timeout);
                if (!ret && littleEndian < 0)
                {
                    SwitchLittleEndian(mac);
                    ret = C2000API.SetC2000SettingV2(mac, data, data.Length, errInfo, errInfo.Length, timeout);
                }
                if (ret)
                {
                    ret = IsSettingSucceeded(errInfo, bigEndian);
                }
                if (ret && apply)
                {
                    C2000API.ApplySetting(mac, (uint)timeout);
                }
            }
            return ret;
        }

        /// <summary>
        /// 设备应答的前4字节为1表示成功
        /// </summary>
        private static bool IsSettingSucceeded(byte[] errInfo, bool bigEndian)
        {
            int index = 0;
            return DeviceDataParse.ReadInt32(errInfo, ref index, bigEndian) == SETTING_SUCCESS;
        }

        /// <summary>
        /// 把该设备的通讯字节序换成另一种
        /// </summary>
        private static void SwitchLittleEndian(string mac)
        {
            int littleEndian = 0;
            C2000API.GetC2000LittleEndian(mac, ref littleEndian);
            C2000API.SetC2000LittleEndian(mac, littleEndian == 0 ? 1 : 0);
        }
        #endregion

        #region 选项列表
        /// <summary>
        /// 波特率
        /// </summary>
        public List<KeyValuePair<int, string>> GetBaudrateList()
        {
            return SerialPortCommonManager.Single.GetBaudrateList();
        }

        /// <summary>
        /// 波特率，5.0及以后的固件另支持230400、460800、921600
        /// </summary>
        public List<KeyValuePair<int, string>> GetBaudrateList(string version)
        {
            List<KeyValuePair<int, string>> list = GetBaudrateList();
            if (!string.IsNullOrWhiteSpace(version) && DeviceSettingManager.Singleton.VersionCompare("5.0", version))
            {
                list.AddRange(SerialPortCommonManager.Single.GetBaudrateList(new List<int>() { 230400, 460800, 921600 }));
            }
            return list;
        }

        /// <summary>
        /// 校验位
        /// </summary>
        public List<KeyValuePair<int, string>> GetParityList()
        {
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>((int)Setting.ComParityEnum.None, MultiLanguageHelper.GetMultiLanguage("Common.No")),
                new KeyValuePair<int, string>((int)Setting.ComParityEnum.Odd, MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                new KeyValuePair<int, string>((int)Setting.ComParityEnum.Even, MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck")),
            };
        }

        /// <summary>
        /// 停止位
        /// </summary>
        public List<KeyValuePair<int, string>> GetStopbitList()
        {
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>((int)Setting.ComStopBitEnum.N1, "1"),
                new KeyValuePair<int, string>((int)Setting.ComStopBitEnum.N1_5, "1.5"),
                new KeyValuePair<int, string>((int)Setting.ComStopBitEnum.N2, "2"),
            };
        }

        /// <summary>
        /// 数据位
        /// </summary>
        public List<KeyValuePair<int, string>> GetDatabitList()
        {
            return SerialPortCommonManager.Single.GetDatabitList();
        }

        /// <summary>
        /// 数据位，与固件版本无关
        /// </summary>
        public List<KeyValuePair<int, string>> GetDatabitList(string version)
        {
            return GetDatabitList();
        }

        /// <summary>
        /// 串口转发模式
        /// </summary>
        public List<KeyValuePair<int, string>> GetComForwardingModeList()
        {
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType1")),
                new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")),
                new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType7")),
            };
        }
        #endregion
    }
}
