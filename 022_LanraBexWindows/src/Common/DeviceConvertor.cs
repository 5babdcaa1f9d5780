/*
 * Converts between the structures used by the native device API and the application's parameter
 * objects, in both directions. Read methods copy the fixed fields, then decode the device's spare
 * byte block (pbUnused) into one of several packed layouts. The layout is chosen by model id or by
 * the model's Modbus type from DeviceModelManager. Write methods do the reverse and pad the
 * encoded layout into a spare block. StructToBytes and BytesToStruct do all of that marshalling
 * through temporary unmanaged memory, and each read/write pair picks its layout by the same tests,
 * so the two must be changed together.
 */
using System;
using System.Collections.Generic;
using LanraBex.Entity;
using LanraBex.DeviceAPI;
using LanraBex.Helper;
using System.Runtime.InteropServices;
using System.Linq;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Common
{
    /// <summary>
    /// 转换类,用于将dll返回的对象转成char等能用的对象
    /// </summary>
    public static class DeviceConvertor
    {
        /// <summary>
        /// 将查询到的设备的信息转化成DeviceObject对象
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static BaseDeviceObject DeviceInfoToDeviceObject(DEVICEINFO info)
        {
            // Builds the list entry for a discovered device; the MAC is used as both Key and MAC,
            // so it is the identity of the device object. StatusInfoToDeviceObject repeats this
            // same header code.
            var deivceInfo = new BaseDeviceObject();
            deivceInfo.Key = info.strMAC;
            deivceInfo.Name = info.strName;
            deivceInfo.ObjectClassID = ClassID.DeviceInfo;
            deivceInfo.MAC = info.strMAC;
            deivceInfo.IP = info.strIP;
            // The configured model name wins when present and non-empty; a model with no config
            // entry, or one whose DeviceModelName is "", falls through to the native
            // GetModelString.
            var modelConfig = DeviceModelManager.Singleton.GetModelConfig((int)info.dwModel);
            if (modelConfig != null && !string.IsNullOrEmpty(modelConfig.DeviceModelName))
            {
                deivceInfo.Model = modelConfig.DeviceModelName;
            }
            else
            {
                var sb = new System.Text.StringBuilder(256);
                // The native call is made while holding s_C2000APILock, so it does not overlap
                // other code that takes the same lock around C2000API calls; the 256 passed
                // matches the StringBuilder capacity.
                lock (C2000API.s_C2000APILock)              
                C2000API.GetModelString(info.dwModel, sb, 256);
                deivceInfo.Model = sb.ToString();
            }
            deivceInfo.ModelId = info.dwModel;
            // The version word becomes dotted text; whether its bytes are read as BCD depends on
            // the model id, see GetVersion.
            deivceInfo.Version = GetVersion(info.dwVersion, info.dwModel);
            return deivceInfo;
        }
        /// <summary>
        /// 将ModelInfo转成ModelObject
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public static ModelObject ModelInfoToModelObject(C2000MODEL model)
        {
            // Narrowing casts from the native unsigned counts to int; nothing is decoded from
            // spare bytes here.
            return new ModelObject()
            {
                ModelID = (int)model.dwModel,
                NetCount = (int)model.dwNetCount,
                ComCount = (int)model.dwComCount,
                SocketCount = (int)model.dwSocketCount,
                ModelName = model.strModel
            };
        }
        /// <summary>
        /// 将网络信息转化成网络参数对象
        /// </summary>
        /// <param name="netWorkInfo"></param>
        /// <returns></returns>
        public static NetWorkParameters NetWorkInfoToNetWorkParameters(C2000NETSETTING netWorkInfo, uint modelId)
        {
            //修改过，后续CJ08B06K23_Info预留了936个字节,固可以判断是否为空，如果为空则是老版本的结构体
            var obj = new NetWorkParameters();
            // Fixed fields are copied straight across; only the Modbus settings below depend on
            // the model.
            obj.NetIndex = netWorkInfo.nNetIndex;
            obj.UseStaticIP = netWorkInfo.bUseStaticIP;
            obj.IPAddr = netWorkInfo.ipAddr;
            obj.IPDnsServer = netWorkInfo.ipDnsServer;
            obj.IPGateway = netWorkInfo.ipGateway;
            obj.IPNetMask = netWorkInfo.ipNetMask;
            // When the native struct carries no spare block, the Modbus properties keep their
            // defaults and only the fixed fields above are filled.
            if (netWorkInfo.pbUnused != null)
            {
                // Model 0x1112 has its own layout and is tested before any config lookup;
                // NetWorkParametersToNetWorkInfo uses the same test order, so a block written
                // there decodes with the same struct here.
                if (modelId == 0x1112)//CJ08B06K23
                {
                    // BytesToStruct reads only the first Marshal.SizeOf bytes of the block and
                    // ignores the rest. The stored ints become bools below: zero is false, any
                    // other value true.
                    var modbusInfo = (CJ08B06K23_Modbus_Info)BytesToStruct(netWorkInfo.pbUnused, typeof(CJ08B06K23_Modbus_Info));
                    obj.ModbusID = modbusInfo.ModbusID;
                    obj.ModbusMode = modbusInfo.ModbusMode;
                    obj.ModbusPort = modbusInfo.ModbusPort;
                    obj.ServerIP = modbusInfo.ServerIP;
                    obj.ServerPort = modbusInfo.ServerPort;
                    obj.IsPeerIP = Convert.ToBoolean(modbusInfo.IsPeerIP);
                    obj.IsAutoUpload = Convert.ToBoolean(modbusInfo.IsAutoUpload);
                }
                else
                {
                    //M2-92630支持的Modbus协议都是新版结构
                    var modelConfig = DeviceModelManager.Singleton.GetModelConfig((int)modelId);
                    // A missing config entry is treated like any ModbusType other than 1 and falls
                    // to the generic ModbusInfo layout.
                    if (modelConfig != null && modelConfig.ModbusType == 1)//E232
                    {
                        var modbusInfo = (E232_Modbus_Info)BytesToStruct(netWorkInfo.pbUnused, typeof(E232_Modbus_Info));
                        obj.ModbusMode = modbusInfo.nModbusMode;
                        obj.ModbusPeerName = modbusInfo.szModbusPeerName;
                        obj.ModbusPort = modbusInfo.nModbusPort;
                        // A nonzero nAutosendPack becomes true; the writer stores true back as 1.
                        obj.AutosendPack = Convert.ToBoolean(modbusInfo.nAutosendPack);
                        obj.DeviceID = modbusInfo.nDeviceID;
                    }
                    else//非E232
                    {
                        // Generic layout: the only branch that carries a peer port and a
                        // lower-device COM value.
                        var modbusInfo = (ModbusInfo)BytesToStruct(netWorkInfo.pbUnused, typeof(ModbusInfo));
                        obj.ModbusMode = modbusInfo.nModbusMode;
                        obj.ModbusPeerName = modbusInfo.szModbusPeerName;
                        obj.ModbusPeerPort = modbusInfo.nModbusPeerPort;
                        obj.ModbusPort = modbusInfo.nModbusPort;
                        obj.LowerDeviceCom = modbusInfo.nLowerDeviceCom;
                    }
                }
            }
            return obj;
        }

        /// <summary>
        /// M208 devices use a separate structure with packed 32-bit addresses. The result is an
        /// M208NetWorkParameters typed as the base class, so callers must cast to reach its extra
        /// properties. m_bDhcp is copied unchanged into UseStaticIP.
        /// </summary>
        public static NetWorkParameters NetWorkInfoToNetWorkParameters(M208_V1_7 netWorkInfo)
        {
            return new M208NetWorkParameters()
            {
                StrName = netWorkInfo.m_cName,
                UseStaticIP = (int)netWorkInfo.m_bDhcp,
                BAutoSend = netWorkInfo.m_bAutoSend,
                CServerName = netWorkInfo.m_cServerName,
                IPDnsServer = IntToIPString((int)netWorkInfo.m_dwDns),
                IPGateway = IntToIPString((int)netWorkInfo.m_dwGateway),
                DwIP = IntToIPString((int)netWorkInfo.m_dwIP),
                IPNetMask = IntToIPString((int)netWorkInfo.m_dwNetMask),
                DwPassword = netWorkInfo.m_dwPassword,
                DwPort = netWorkInfo.m_dwPort,
                DwServerPort = netWorkInfo.m_dwServerPort,
                DwWorkMode = netWorkInfo.m_dwWorkMode
            };
        }

        /// <summary>
        /// 将Int的IP转成String
        /// </summary>
        /// <param name="intIP"></param>
        /// <returns></returns>
        private static string IntToIPString(int intIP)
        {
            string value = "";

            byte[] data = System.BitConverter.GetBytes(intIP).ToArray();
            for (int i = 0; i < data.Length; i++)
            {
                value += data[i].ToString();
                if (i < data.Length - 1)
                {
                    value += ".";
                }
            }
            return value;
        }
        /// <summary>
        /// 将String的IP转成int
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        private static int IPStringToInt(string ip)
        {
            var res = 0;
            // ip must not be null, because Split runs outside the try and its exception reaches
            // the caller.
            var ips = ip.Split('.');
            if (ips.Length >= 4)
            {
                try
                {
                    var data = new List<byte>();
                    for (var i = 0; i < 4; i++)
                    {
                        data.Add((byte)int.Parse(ips[i]));
                    }
                    res = BitConverter.ToInt32(data.ToArray(), 0);
                }
                catch { }
            }
            return res;
        }

        /// <summary>
        /// 将网络参数对象转化成网络信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static C2000NETSETTING NetWorkParametersToNetWorkInfo(NetWorkParameters obj, uint modelId)
        {
            // Fixed fields come first; pbUnused is then replaced in every branch by a 936-byte
            // block whose start holds the model's Modbus layout and whose remaining bytes are
            // zero.
            var data = new C2000NETSETTING();
            data.nNetIndex = obj.NetIndex;
            data.bUseStaticIP = obj.UseStaticIP;
            data.ipAddr = obj.IPAddr;
            data.ipDnsServer = obj.IPDnsServer;
            data.ipGateway = obj.IPGateway;
            data.ipNetMask = obj.IPNetMask;
            // The layout choice mirrors NetWorkInfoToNetWorkParameters: model 0x1112 first, then
            // ModbusType 1 from the model config, otherwise the generic layout.
            if (modelId == 0x1112)//CJ08B06K23 modbus协议结构体
            {
                var CJ08B06K23Info = new CJ08B06K23_Modbus_Info();
                CJ08B06K23Info.ModbusID = obj.ModbusID;
                CJ08B06K23Info.ModbusPort = obj.ModbusPort;
                CJ08B06K23Info.ModbusMode = obj.ModbusMode;
                CJ08B06K23Info.ServerIP = obj.ServerIP;
                CJ08B06K23Info.ServerPort = obj.ServerPort;
                // Booleans are stored as 1 or 0, the form the reader turns back into bools.
                CJ08B06K23Info.IsPeerIP = Convert.ToInt32(obj.IsPeerIP);
                CJ08B06K23Info.IsAutoUpload = Convert.ToInt32(obj.IsAutoUpload);
                var CJ08B06K23Bytes = StructToBytes(CJ08B06K23Info);
                // Array.Copy throws if the encoded struct is longer than 936 bytes, so that size
                // bounds every Modbus layout written here.
                var pbunsed = new byte[936];
                Array.Copy(CJ08B06K23Bytes, pbunsed, CJ08B06K23Bytes.Length);
                data.pbUnused = pbunsed;
            }
            else //M2-92630支持的Modbus协议都是新版结构
            {
                var modelConfig = DeviceModelManager.Singleton.GetModelConfig((int)modelId);
                if (modelConfig != null && modelConfig.ModbusType == 1)//E232
                {
                    var structInfo = new E232_Modbus_Info();
                    structInfo.nModbusMode = obj.ModbusMode;
                    structInfo.szModbusPeerName = obj.ModbusPeerName;
                    structInfo.nModbusPort = obj.ModbusPort;
                    structInfo.nAutosendPack = Convert.ToUInt32(obj.AutosendPack);
                    structInfo.nDeviceID = obj.DeviceID;
                    var structBytes = StructToBytes(structInfo);
                    var pbunsed = new byte[936];
                    Array.Copy(structBytes, pbunsed, structBytes.Length);
                    data.pbUnused = pbunsed;
                }
                else //非E232
                {
                    // This generic layout is also used when the model has no config entry.
                    var structInfo = new ModbusInfo();
                    structInfo.nModbusMode = obj.ModbusMode;
                    structInfo.szModbusPeerName = obj.ModbusPeerName;
                    structInfo.nModbusPeerPort = obj.ModbusPeerPort;
                    structInfo.nModbusPort = obj.ModbusPort;
                    structInfo.nLowerDeviceCom = obj.LowerDeviceCom;
                    var structBytes = StructToBytes(structInfo);
                    var pbunsed = new byte[936];
                    Array.Copy(structBytes, pbunsed, structBytes.Length);
                    data.pbUnused = pbunsed;
                }
            }
            return data;
        }

        /// <summary>
        /// IPStringToInt yields 0 for a malformed or short address, so such a field is written as 0
        /// rather than rejected, while a null string throws. m_bDhcp receives UseStaticIP
        /// unchanged, mirroring the M208 reader.
        /// </summary>
        public static M208_V1_7 NetWorkParametersToNetWorkInfo(M208NetWorkParameters obj)
        {
            return new M208_V1_7()
            {
                m_cName = obj.StrName,
                m_bDhcp = (uint)obj.UseStaticIP,
                m_bAutoSend = obj.BAutoSend,
                m_cServerName = obj.CServerName,
                m_dwDns = (uint)IPStringToInt(obj.IPDnsServer),
                m_dwGateway = (uint)IPStringToInt(obj.IPGateway),
                m_dwIP = (uint)IPStringToInt(obj.DwIP),
                m_dwNetMask = (uint)IPStringToInt(obj.IPNetMask),
                m_dwPassword = obj.DwPassword,
                m_dwPort = obj.DwPort,
                m_dwServerPort = obj.DwServerPort,
                m_dwWorkMode = obj.DwWorkMode
            };
        }

        /// <summary>
        /// 将网络信息转化成网络参数对象
        /// </summary>
        /// <param name="socketInfo"></param>
        /// <returns></returns>
        public static SocketParameters SocketInfoToSocketParameters(C2000SOCKETSETTING socketInfo)
        {
            // Copies the fixed fields, then decodes the same pbUnused block twice, once per E210
            // layout, and fills both sets of properties whatever the model. pbUnused must hold at
            // least as many bytes as the larger of the two structs, or BytesToStruct throws.
            var obj = new SocketParameters();
            obj.ComIndex = socketInfo.nComIndex;
            obj.SocketIndex = socketInfo.nSocketIndex;
            // The flag is inverted: a device value of 0 becomes UseSocket 1, and any nonzero value
            // becomes 0. SocketParametersToSocketInfo and StatusInfoToDeviceObject apply the same
            // inversion, so a round trip keeps the device value.
            obj.UseSocket = Convert.ToInt32(!Convert.ToBoolean(socketInfo.bUseSocket));
            obj.WorkMode = socketInfo.nWorkMode;
            obj.LocalPort = socketInfo.nLocalPort;
            obj.PeerName = socketInfo.szPeerName;
            obj.PeerPort = socketInfo.nPeerPort;
            var e210u = (C2000_E210U_SETTING)BytesToStruct(socketInfo.pbUnused, typeof(C2000_E210U_SETTING));
            // The multicast address is a packed int, converted with the byte order of
            // IntToIPString.
            obj.UDPMulticastIP = IntToIPString(e210u.nUDPMulticastIP);
            var e210tu = (C2000_E210TU_SETTING)BytesToStruct(socketInfo.pbUnused, typeof(C2000_E210TU_SETTING));
            obj.E210UDPIpAddr = e210tu.m_IpAddr;
            // The port words are byte-swapped. On a little-endian machine a stored 0x901F0000
            // becomes bytes 90 1F 00 00 after Reverse and reads back as 0x00001F90, which is 8080;
            // the writer applies the same swap.
            var dataStartPort = BitConverter.GetBytes(e210tu.m_nStartPort).Reverse().ToArray();
            obj.NE210UDPStartPort = BitConverter.ToInt32(dataStartPort, 0);
            var dataPortCount = BitConverter.GetBytes(e210tu.m_nPortCount).Reverse().ToArray();
            obj.NE210UDPPortCount = BitConverter.ToInt32(dataPortCount, 0);
            return obj;
        }
        /// <summary>
        /// 将网络参数对象转化成网络信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static C2000SOCKETSETTING SocketParametersToSocketInfo(SocketParameters obj, uint modelId)
        {
            // Unlike the net and COM writers, pbUnused here is exactly the encoded struct's size,
            // not a padded fixed block.
            var data = new C2000SOCKETSETTING();
            data.nComIndex = obj.ComIndex;
            data.nSocketIndex = obj.SocketIndex;
            data.bUseSocket = Convert.ToInt32(!Convert.ToBoolean(obj.UseSocket));
            data.nWorkMode = obj.WorkMode;
            data.nLocalPort = obj.LocalPort;
            data.szPeerName = obj.PeerName;
            data.nPeerPort = obj.PeerPort;
            // Only model id 606 gets the E210TU port-range layout; every other model gets the
            // E210U multicast layout, while the reader decodes both.
            if (modelId == 606)
            {
                var model = new C2000_E210TU_SETTING();
                model.m_IpAddr = obj.E210UDPIpAddr;
                model.m_IpAddr = obj.E210UDPIpAddr;
                // Same four-byte swap as the reader, so a port of 8080 is stored as 0x901F0000.
                model.m_nStartPort = BitConverter.ToInt32(BitConverter.GetBytes(obj.NE210UDPStartPort).Reverse().ToArray(), 0);
                model.m_nPortCount = BitConverter.ToInt32(BitConverter.GetBytes(obj.NE210UDPPortCount).Reverse().ToArray(), 0);
                data.pbUnused = StructToBytes(model);
            }
            else
            {
                var item = new C2000_E210U_SETTING();
                // A malformed multicast address becomes 0 through IPStringToInt.
                item.nUDPMulticastIP = IPStringToInt(obj.UDPMulticastIP);
                data.pbUnused = StructToBytes(item);
            }
            return data;
        }

        /// <summary>
        /// 将串口信息转成对象信息
        /// </summary>
        /// <param name="comInfo"></param>
        /// <returns></returns>
        public static ComParameters ComInfoToComParameters(C2000COMSETTING comInfo, uint modelId)
        {
            // Fixed serial fields are copied directly; the spare block is decoded per model below.
            var obj = new ComParameters();
            obj.Baudrate = comInfo.nBaudrate;
            obj.ComIndex = comInfo.nComIndex;
            obj.Databit = comInfo.nDatabit;
            obj.FlowCtrl = comInfo.nFlowCtrl;
            obj.InceptBytes = comInfo.pbInceptBytes;
            obj.InceptBytesLength = comInfo.nInceptBytesLength;
            obj.IntervalTimeout = comInfo.nIntervalTimeout;
            obj.MaxFrameLength = comInfo.nMaxFrameLength;
            obj.Parity = comInfo.nParity;
            obj.Stopbit = comInfo.nStopbit;
            obj.TermBytes = comInfo.pbTermBytes;
            obj.TermBytesLength = comInfo.nTermBytesLength;
            obj.WorkMode = comInfo.nWorkMode;
            // Model 0x25F stores access-point and station settings in the spare block; every other
            // model stores the two timing values of CommonComStruct. ComParametersToComInfo and
            // StatusInfoToDeviceObject use the same split.
            if (modelId == 0x25F)
            {
                var apInfo = (B2_SWH0101_EB1_SETTING)BytesToStruct(comInfo.pbUnused, typeof(B2_SWH0101_EB1_SETTING));
                obj.NNetworkMode = apInfo.m_nNetworkMode;
                obj.NApChannel = apInfo.m_nApChannel;
                obj.ApSsid = apInfo.m_ApSsid;
                obj.ApPwd = apInfo.m_ApPwd;
                obj.StaSsid = apInfo.m_StaSsid;
                obj.StaPwd = apInfo.m_StaPwd;
            }
            else
            {
                // pbUnused must be at least the size of CommonComStruct, or BytesToStruct throws.
                var pbunUsed = (CommonComStruct)BytesToStruct(comInfo.pbUnused, typeof(CommonComStruct));
                obj.TotalTimeout = pbunUsed.nTotalTimeout;
                obj.CollectCycle = pbunUsed.nCollectCycle;
            }
            return obj;
        }
        /// <summary>
        /// 串口信息转成 M208串口参数
        /// </summary>
        /// <param name="comInfo"></param>
        /// <returns></returns>
        public static ComParameters ComInfoToComParameters(M208_V1_7_SubDevice comInfo)
        {
            // M208 sub-device fields map onto the serial properties, and the result is an
            // M208SubDeviceParameters typed as ComParameters. The unsigned baud rate is cast to
            // int.
            return new M208SubDeviceParameters()
            {
                Baudrate = (int)comInfo.m_nBtl,
                Databit = comInfo.m_nSjw,
                Parity = comInfo.m_nJyfs,
                Stopbit = comInfo.m_nTzw,
                SubDeviceHeadTimeout = comInfo.m_nHeadTimeout,
                SubDeviceTimeout = comInfo.m_nTimeout,
                SubDeviceName = comInfo.m_cName,
                SubDeviceModel = comInfo.m_wModel,
                SubDeviceAddress = comInfo.m_nAddress
            };
        }
        /// <summary>
        /// 将串口对象信息转成结构体信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static C2000COMSETTING ComParametersToComInfo(ComParameters obj, uint modelId)
        {
            // Fixed fields come first; the spare block is rebuilt from scratch, so any bytes the
            // device held beyond the encoded struct are sent back as zero.
            var data = new C2000COMSETTING();
            data.nBaudrate = obj.Baudrate;
            data.nComIndex = obj.ComIndex;
            data.nDatabit = obj.Databit;
            data.nFlowCtrl = obj.FlowCtrl;
            data.pbInceptBytes = obj.InceptBytes;
            data.nInceptBytesLength = obj.InceptBytesLength;
            data.nIntervalTimeout = obj.IntervalTimeout;
            data.nMaxFrameLength = obj.MaxFrameLength;
            data.nParity = obj.Parity;
            data.nStopbit = obj.Stopbit;
            data.pbTermBytes = obj.TermBytes;
            data.nTermBytesLength = obj.TermBytesLength;
            data.nWorkMode = obj.WorkMode;
            // Fixed 972-byte spare block, zero-filled. The chosen layout is copied to its start,
            // and Array.Copy throws if the layout is larger.
            Byte[] unUsedTemp = new byte[972];
            if (modelId == 0x25F)
            {
                var info = new B2_SWH0101_EB1_SETTING();
                info.m_nNetworkMode = obj.NNetworkMode;
                info.m_nApChannel = obj.NApChannel;
                info.m_ApSsid = obj.ApSsid;
                info.m_ApPwd = obj.ApPwd;
                info.m_StaSsid = obj.StaSsid;
                info.m_StaPwd = obj.StaPwd;
                var structBytes = StructToBytes(info);
                Array.Copy(structBytes, unUsedTemp, structBytes.Length);
            }
            else
            {
                var unused = new CommonComStruct();
                unused.nTotalTimeout = obj.TotalTimeout;
                unused.nCollectCycle = obj.CollectCycle;
                var structBytes = StructToBytes(unused);
                Array.Copy(structBytes, unUsedTemp, structBytes.Length);
            }
            data.pbUnused = unUsedTemp;
            return data;
        }
        /// <summary>
        /// 将串口对象信息转成结构体信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static M208_V1_7_SubDevice ComParametersToComInfo(M208SubDeviceParameters obj)
        {
            // A null obj yields a default-initialised struct rather than an exception.
            var data = new M208_V1_7_SubDevice();
            if (obj != null)
            {
                // Narrowing casts: the baud rate goes to uint, and the data bit, parity and stop
                // bit codes go to single bytes, so each must fit in its target type.
                data.m_nBtl = (uint)obj.Baudrate;
                data.m_nSjw = (Byte)obj.Databit;
                data.m_nJyfs = (Byte)obj.Parity;
                data.m_nTzw = (Byte)obj.Stopbit;
                data.m_nHeadTimeout = obj.SubDeviceHeadTimeout;
                data.m_nTimeout = obj.SubDeviceTimeout;
                data.m_cName = obj.SubDeviceName;
                data.m_wModel = obj.SubDeviceModel;
                data.m_nAddress = obj.SubDeviceAddress;
            }
            return data;
        }

        /// <summary>
        /// 获取版本系列号
        /// </summary>
        /// <param name="modelId"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static string GetVersion(uint version, UInt32 modelId)
        {
            // The flag stays true for models outside the list below, and their bytes are passed
            // through ConvertToBCD; listed models keep their raw byte values.
            var isNoNeedConvertBCD = true;
            if ((modelId >= 0x310 && modelId <= 0x314)
                || modelId == 0x229 || modelId == 0x22A || modelId == 0x26D
                || modelId == 0x26E || modelId == 0x292 || modelId == 0x390
                || modelId == 0x258 || modelId == 0x1102 || modelId == 0x1103
                || (modelId >= 0x280 && modelId <= 0x284) || modelId == 0x294
                || modelId == 0x295 || modelId == 0x1002 || modelId == 0x1003
                || modelId == 0x1104
                )
            {
                isNoNeedConvertBCD = false;
            }
            // Reversing the BitConverter bytes puts the most significant byte first on a
            // little-endian machine, so 0x01020304 becomes [1,2,3,4].
            var value = BitConverter.GetBytes(version);
            Array.Reverse(value);
            // For version 0x00011012 on an unlisted model, bytes [00,01,10,12] become [0,1,10,12]
            // and the result is "1.10.12". On a listed model the raw bytes [0,1,16,18] give
            // "1.16.18".
            if (isNoNeedConvertBCD)
            {
                for (var i = 0; i < value.Length; i++)
                {
                    value[i] = ConvertToBCD(value[i]);
                }
            }

            int index = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] != 0)
                {
                    index = i;
                    break;
                }
            }
            string versionNo = "";
            for (int i = index; i < value.Length; i++)
            {
                var num = value[i].ToString();
                versionNo += num;
                if (i < value.Length - 1)
                {
                    versionNo += ".";
                }
            }
            return versionNo;
        }
        /// <summary>
        /// Reads a byte as two decimal digits packed in nibbles and returns their value: 0x12 gives
        /// 1*10+2 = 12. Nibbles above 9 are not rejected, so 0x1A gives 20.
        /// </summary>
        public static Byte ConvertToBCD(Byte data)
        {
            try
            {
                var high = (byte)((data >> 4) & 0x0f);
                var lo = (byte)(data & 0x0f);
                var result = (byte)(high * 10 + lo);
                return result;
            }
            catch
            {
                return data;
            }
        }

        /// <summary>
        /// Builds a device object from a status query. It returns null when the net array is empty
        /// or when any step throws, for instance on a null array or a spare block too short for its
        /// layout, so callers must test for null.
        /// </summary>
        public static BaseDeviceObject StatusInfoToDeviceObject(DEVICEINFO info, C2000NETSTATUS[] net, C2000SOCKETSTATUS[] sock, C2000COMSTATUS[] com)
        {
            BaseDeviceObject obj = null;
            try
            {
                if (net.Length > 0)
                {
                    obj = new BaseDeviceObject();
                    obj.Key = info.strMAC;
                    obj.Name = info.strName;
                    obj.ObjectClassID = ClassID.DeviceInfo;
                    obj.MAC = info.strMAC;
                    obj.IP = info.strIP;
                    // Same model-name rule as DeviceInfoToDeviceObject.
                    var modelConfig = DeviceModelManager.Singleton.GetModelConfig((int)info.dwModel);
                    if (modelConfig != null && !string.IsNullOrEmpty(modelConfig.DeviceModelName))
                    {
                        obj.Model = modelConfig.DeviceModelName;
                    }
                    else
                    {
                        var sb = new System.Text.StringBuilder(256);
                        lock (C2000API.s_C2000APILock)
                            C2000API.GetModelString(info.dwModel, sb, 256);
                        obj.Model = sb.ToString();
                    }
                    obj.ModelId = info.dwModel;
                    obj.Version = GetVersion(info.dwVersion, info.dwModel);
                    // Each list is sized to its input array, so entry i corresponds to input
                    // element i.
                    obj.NetWorkList = new NetWorkParameters[net.Length];
                    obj.SocketList = new SocketParameters[sock.Length];
                    obj.ComList = new ComParameters[com.Length];
                    for (int i = 0; i < net.Length; i++)
                    {
                        // Status entries carry only addresses; UseStaticIP and the Modbus settings
                        // stay default.
                        obj.NetWorkList[i] = new NetWorkParameters();
                        obj.NetWorkList[i].NetIndex = net[i].nNetIndex;
                        obj.NetWorkList[i].IPAddr = net[i].ipAddr;
                        obj.NetWorkList[i].IPDnsServer = net[i].ipDnsServer;
                        obj.NetWorkList[i].IPGateway = net[i].ipGateway;
                        obj.NetWorkList[i].IPNetMask = net[i].ipNetMask;
                    }
                    for (int i = 0; i < sock.Length; i++)
                    {
                        obj.SocketList[i] = new SocketParameters();
                        obj.SocketList[i].ComIndex = sock[i].nComIndex;
                        obj.SocketList[i].SocketIndex = sock[i].nSocketIndex;
                        obj.SocketList[i].UseSocket = Convert.ToInt32(!Convert.ToBoolean(sock[i].bUseSocket));
                        obj.SocketList[i].WorkMode = sock[i].nWorkMode;
                        obj.SocketList[i].ConversionMode = sock[i].m_nConversionMode;
                        obj.SocketList[i].EnableFrameIdToNet = sock[i].m_nEnableFrameIdToNet;
                        obj.SocketList[i].EnableFrameInfoToNet = sock[i].m_nEnableFrameInfoToNet;
                        obj.SocketList[i].FrameID = sock[i].m_nFrameID;
                        obj.SocketList[i].FrameType = sock[i].m_nFrameType;
                        obj.SocketList[i].LocalPort = sock[i].nLocalPort;
                        obj.SocketList[i].PeerName = "";
                        obj.SocketList[i].PeerPort = 0;
                        obj.SocketList[i].UDPMulticastIP = "";
                        // PeerName and PeerPort end up as the peer currently connected, as
                        // reported by the status struct; UDPMulticastIP stays empty.
                        obj.SocketList[i].PeerName = sock[i].ipCurPeerAddr;
                        obj.SocketList[i].PeerPort = sock[i].nCurPeerPort;
                        // Only a bConnected value of exactly 1 counts as connected; any other
                        // value shows the not-connected text, looked up through
                        // MultiLanguageHelper.
                        obj.SocketList[i].ConnectionStatus = sock[i].bConnected == 1 ? MultiLanguageHelper.GetMultiLanguage("Common.Connected") : MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");
                    }
                    for (int i = 0; i < com.Length; i++)
                    {
                        obj.ComList[i] = new ComParameters();
                        obj.ComList[i].Baudrate = com[i].nBaudrate;
                        obj.ComList[i].ComIndex = com[i].nComIndex;
                        obj.ComList[i].Databit = com[i].nDatabit;
                        obj.ComList[i].FlowCtrl = com[i].nFlowCtrlMode;
                        obj.ComList[i].FlowCtrlStatus = com[i].nFlowCtrlStatus;
                        // Signed status values are cast to the uint properties used by the
                        // settings path.
                        obj.ComList[i].IntervalTimeout = (uint)com[i].nIntervalTimeout;
                        obj.ComList[i].MaxFrameLength = (uint)com[i].nMaxFrameLength;
                        obj.ComList[i].Parity = com[i].nParity;
                        obj.ComList[i].Stopbit = com[i].nStopbit;
                        obj.ComList[i].WorkMode = com[i].nWorkMode;
                        // For models other than 0x25F the raw spare bytes are only logged, not
                        // decoded, so TotalTimeout and CollectCycle remain default in status
                        // results.
                        if (info.dwModel != 0x25F)
                        {
                            TestHelper.WriteLog("状态数据：" + BitConverter.ToString(com[i].pbUnused));
                        }
                        if (info.dwModel == 0x25F)
                        {
                            // Same 0x25F layout as ComInfoToComParameters; the passwords are
                            // decoded but left out of the log line.
                            var apInfo = (B2_SWH0101_EB1_SETTING)BytesToStruct(com[i].pbUnused, typeof(B2_SWH0101_EB1_SETTING));
                            obj.ComList[i].NNetworkMode = apInfo.m_nNetworkMode;
                            obj.ComList[i].NApChannel = apInfo.m_nApChannel;
                            obj.ComList[i].ApSsid = apInfo.m_ApSsid;
                            obj.ComList[i].ApPwd = apInfo.m_ApPwd;
                            obj.ComList[i].StaSsid = apInfo.m_StaSsid;
                            obj.ComList[i].StaPwd = apInfo.m_StaPwd;
                            TestHelper.WriteLog(string.Format("NNetworkMode：{0} NApChannel:{1} ApSsid:{2} StaSsid:{3}",
                                apInfo.m_nNetworkMode, apInfo.m_nApChannel, apInfo.m_ApSsid, apInfo.m_StaSsid));
                        }
                    }
                }
            }
            catch
            {
                obj = null;
            }
            return obj;
        }

        /// <summary>
        /// 将结构体转换为字节数组
        /// </summary> 
        public static byte[] StructToBytes(object structObj)
        { //得到结构体的大小 
            // Marshal.SizeOf gives the unmanaged size of the layout, which can differ from the
            // managed size, and that size fixes the returned array length.
            int size = Marshal.SizeOf(structObj); //分配结构体大小的内存空间 
            // Memory from AllocHGlobal is released in the finally block even when marshalling
            // throws.
            IntPtr structPtr = Marshal.AllocHGlobal(size); try
            { //将结构体拷到分配好的内存空间 
                // fDeleteOld is false because the block is freshly allocated and holds no earlier
                // structure to release.
                Marshal.StructureToPtr(structObj, structPtr, false); //创建byte数组 
                byte[] bytes = new byte[size]; //复制到byte数组 
                Marshal.Copy(structPtr, bytes, 0, size);
                return bytes;
            }
            finally //释放内存空间 
            { Marshal.FreeHGlobal(structPtr); }
        }

        /// <summary>
        /// 字节数组转结构体
        /// </summary> 
        public static Object BytesToStruct(Byte[] bytes, System.Type strcutType)
        { //得到结构体的大小 
            // Only the first size bytes of the array are used, so a longer array is accepted and
            // its tail ignored; a shorter or null array makes Marshal.Copy throw. The result is
            // boxed, and callers cast it to the requested type.
            int size = Marshal.SizeOf(strcutType);
            //分配结构体大小的内存空间 
            IntPtr structPtr = Marshal.AllocHGlobal(size); try
            { //将byte数组拷到分配好的内存空间 
                Marshal.Copy(bytes, 0, structPtr, size); //将内存空间转换为目标结构体 
                return Marshal.PtrToStructure(structPtr, strcutType);
            }
            finally
            { //释放内存空间 
                Marshal.FreeHGlobal(structPtr);
            }
        }

        /// <summary>
        /// IP转换为Uint,用来找设备
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static UInt32 IPStringToUInt(string ip, bool isReverse)
        {
            // Null or empty input returns 0. Missing parts are filled with 0, so "10.1" gives
            // bytes [10,1,0,0], and parts past the fourth are ignored. An empty or non-numeric
            // part, as in "10..1", makes Convert.ToInt32 throw.
            var result = 0;
            if (!string.IsNullOrEmpty(ip))
            {
                var ips = ip.Split('.');
                var data = new byte[4];
                for (var i = 0; i < 4; i++)
                {
                    if (ips.Length > i)
                    {
                        data[i] = (byte)Convert.ToInt32(ips[i]);
                    }
                    else
                    {
                        data[i] = 0;
                    }
                }
                if (isReverse)
                {
                    Array.Reverse(data);
                }
                // The signed result is reinterpreted by the cast on return, so a top byte above
                // 127 keeps its bits as a large unsigned value.
                result = BitConverter.ToInt32(data, 0);
            }
            return (UInt32)result;
        }

        public static String UIntToIPString(UInt32 nIP, bool isReverse)
        {
            string value = "";

            byte[] data = System.BitConverter.GetBytes(nIP);
            if (isReverse)
            {
                Array.Reverse(data);
            }
            for (int i = 0; i < data.Length; i++)
            {
                value += data[i].ToString();
                if (i < data.Length - 1)
                {
                    value += ".";
                }
            }
            return value;
        }
    }
}
