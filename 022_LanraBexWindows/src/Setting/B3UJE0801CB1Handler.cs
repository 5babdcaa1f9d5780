/*
 * Reads and writes the settings of a networked serial device. The device has one network block and
 * one block per serial port, and each block has a fixed byte layout exchanged through the base
 * class's setting and status calls. GetParam asks for block 0 (network) and blocks 1..n (ports)
 * and parses them into the shared BaseDeviceObject. SetParam writes the same fields back in the
 * same order and layout. Each port owns six consecutive entries of obj.SocketList, starting at
 * port index times six. Optional tails of a layout are parsed only when the reply is long enough,
 * and the flags set then decide whether SetParam writes those tails, so the written layout follows
 * what the last read found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

using LanraBex.Entity;
using WelneTro.Utility.MultiLanguage;
using System.Threading;

namespace LanraBex.Windows.Setting
{
    public class B3UJE0801CB1Handler : BaseSettingHandler
    {
        public B3UJE0801CB1Handler()
        {
            // ModelId and SettingDataLength are base-class values. 1076 is the size of a full port
            // block as parsed below: the 4-byte index plus every field up to the three extended
            // integers at the end.
            ModelId = 4611;
            SettingDataLength = 1076;
        }

        /// <summary>
        /// 获取设备参数
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool GetParam(BaseDeviceObject obj)
        {
            // A null device object fails at once, before any request is sent.
            if (null == obj)
            {
                return false;
            }
            // Block index 0 is the network block; the port blocks use indices 1..n. A null reply
            // from the device ends the whole read with false, and no field has been changed yet.
            byte[] dataBuffer = GetC2000SettingByIndexV2(obj.MAC, 0, 2000, 0);
            if (null == dataBuffer)
            {
                return false;
            }
            // Parsing the network block replaces obj.NetWorkList[0] with a fresh object. Any
            // network values held in obj before this call are lost.
            NetParamFromBytes(dataBuffer, obj);
            Thread.Sleep(20);

            // Ports are read one at a time in order. The reply is first checked for its port
            // number, so a reply meant for another port is never parsed into this slot.
            for (int comIndex = 0; comIndex < obj.ComList.Length; comIndex++)
            {
                // Up to three attempts are made per port. If none returns the expected port
                // number, this port's entry is left as it was and the loop goes on to the next
                // port.
                for (int i = 0; i < 3; i++)
                {
                    dataBuffer = GetC2000SettingByIndexV2(obj.MAC, comIndex + 1, 2000, 0);
                    if (null == dataBuffer)
                    {
                        // A null reply on any attempt stops the whole read. Ports parsed earlier
                        // keep their new values, but the option lists below are not filled.
                        return false;
                    }
                    int pos = 0;
                    // The first 4 bytes of a port reply hold its 1-based port number. For example,
                    // comIndex 2 expects 3. The parse methods start at offset 4 to skip this
                    // field.
                    int deviceComIndex = DeviceDataParse.ReadInt32(dataBuffer, ref pos, true);	//获取串口号
                    if (deviceComIndex == comIndex + 1)
                    {
                        ComParamFromBytes(dataBuffer, obj, comIndex);
                        break;
                    }
                    // A mismatched reply is dropped, and the request is repeated after a 100 ms
                    // pause.
                    Thread.Sleep(100);
                }
            }

            obj.BaudrateList = GetBaudrateList();
            obj.StopBitList = GetStopbitList();
            obj.ParityList = GetParityList();
            obj.DataBitList = GetDatabitList();
            // The socket work type and forwarding mode lists are set only when the first port's
            // reply was at least 1000 bytes long. The check uses port 0 only, not each port.
            if (obj.ComList[0].CanSetHttpMQTTParam)
            {
                obj.SocketWorkTypeList = GetSocketWorkTypeList();
                obj.ComForwardingModeList = GetComForwardingModeList();
            }

            return true;
        }
        /// <summary>
        /// 解析网络参数
        /// </summary>
        /// <param name="data"></param>
        /// <param name="obj"></param>
        private void NetParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            // Offset 4 skips the interface index that NetParamToBytes writes as 0. The fixed part
            // of the block runs to offset 80: index 4, static-IP flag 4, four addresses 16, four
            // keep-alive integers 16, and a 40-byte pack.
            int pos = 4;
            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].UseStaticIP = DeviceDataParse.ReadInt32(data, ref pos, true);	//使用静态IP	
            // The address fields are read with the last argument false, while the counters and
            // flags are read with true. NetParamToBytes writes addresses through IPStringToBytes
            // to match.
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));		//IP地址
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));	//子网掩码
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));	//网关
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));	//DNS服务器

            obj.NetWorkList[0].CanSetKeeplive = true;
            obj.NetWorkList[0].KeepliveSwitch = (UInt16)DeviceDataParse.ReadInt32(data, ref pos, true);	//心跳功能switch
            obj.NetWorkList[0].KeepPackType = (UInt16)DeviceDataParse.ReadInt32(data, ref pos, true);	//心跳内容type
            obj.NetWorkList[0].KeepliveTime = DeviceDataParse.ReadUInt32(data, ref pos, true);	//心跳周期	
            obj.NetWorkList[0].KeepPackLen = DeviceDataParse.ReadUInt32(data, ref pos, true);	//心跳内容长度
            int maxKeeplivePackLen = 40;
            // The full 40-byte pack area is always consumed, whatever KeepPackLen says, so pos
            // lands at offset 80 for the MQTT fields.
            byte[] by = DeviceDataParse.ReadBytes(data, ref pos, maxKeeplivePackLen);
            if (0 < obj.NetWorkList[0].KeepPackLen)
            {
                // The declared length is capped at the 40 bytes read. A length of 60 keeps 40
                // bytes; a length of 6 keeps the first 6.
                byte[] bytes = new byte[Math.Min(obj.NetWorkList[0].KeepPackLen, (uint)by.Length)];
                Array.Copy(by, bytes, bytes.Length);
                if (0 == obj.NetWorkList[0].KeepPackType)
                {
                    // Type 0 shows the pack as spaced hex. For example, bytes 0x41 0x0A become "41
                    // 0A". Any other type decodes the bytes as ASCII text.
                    obj.NetWorkList[0].KeeplivePack = BitConverter.ToString(bytes).Replace("-", " ");
                }
                else
                {
                    obj.NetWorkList[0].KeeplivePack = ASCIIEncoding.ASCII.GetString(bytes);
                }
            }
            // 488 = 80 fixed bytes + 8 bytes of socket switch and MQTT type + four 100-byte
            // strings. Shorter replies leave CanSetMQTTParam unset, and NetParamToBytes then
            // writes no MQTT block.
            if (data.Length >= 488)
            {
                obj.NetWorkList[0].CanSetMQTTParam = true;
                obj.NetWorkList[0].SocketSwitch = DeviceDataParse.ReadInt32(data, ref pos, true);
                obj.NetWorkList[0].MQTTType = DeviceDataParse.ReadInt32(data, ref pos, true);
                obj.NetWorkList[0].MQTTURL = DeviceDataParse.ReadString(data, ref pos, 100);
                obj.NetWorkList[0].MQTTUserName = DeviceDataParse.ReadString(data, ref pos, 100);
                obj.NetWorkList[0].MQTTPassword = DeviceDataParse.ReadString(data, ref pos, 100);
                obj.NetWorkList[0].MQTTClientID = DeviceDataParse.ReadString(data, ref pos, 100);
            }
        }
        /// <summary>
        /// 解析串口参数
        /// </summary>
        /// <param name="data"></param>
        /// <param name="obj"></param>
        /// <param name="comIndex"></param>
        private void ComParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            // Offset 4 skips the port number that was already checked in GetParam.
            int pos = 4;
            obj.ComList[comIndex] = new ComParameters();
            ComParameters com = obj.ComList[comIndex];
            com.ComIndex = comIndex;
            com.Baudrate = DeviceDataParse.ReadInt32(data, ref pos, true);		//波特率
            com.Databit = DeviceDataParse.ReadInt32(data, ref pos, true);		//数据位
            com.Parity = DeviceDataParse.ReadInt32(data, ref pos, true);		//检验方式
            com.Stopbit = DeviceDataParse.ReadInt32(data, ref pos, true);		//停止位
            com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref pos, true);		//流控类型
            com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref pos, true);	// 组帧超时
            com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref pos, true);	// 组帧长度
            // These 16 bytes are the four reserved integers that ComParamToBytes writes as zeros.
            // Skipping them brings pos to offset 48, where WorkMode sits.
            pos += 16;	//略过硬RTS_CTS、软XON-XOFF、终端模型、终端号
            com.WorkMode = DeviceDataParse.ReadInt32(data, ref pos, true);		//串口工作模式

            #region 串口参数和Socket参数是共用端口
            int sktWkType = DeviceDataParse.ReadInt32(data, ref pos, true);   //Socket工作类型
            int sktLclPt = DeviceDataParse.ReadInt32(data, ref pos, true);    //Socket本地端口
            // The device flag is inverted when stored: 0 becomes UseSocket 1, and any nonzero
            // value becomes 0. ComParamToBytes inverts it back on write.
            int sktUseSocketIndex = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref pos, true)));   //是否启用socket username
            #endregion

            // The six socket entries of this port share the single work type, local port and
            // UseSocket value read above. Each entry then gets its own 64-byte peer name string
            // and peer port, 68 bytes per entry and 408 in all.
            for (int sktIndex = 0; sktIndex < 6; sktIndex++)   //根据设备功能定义网络参数
            {
                // With six sockets per port, port 1 fills SocketList[6] to SocketList[11].
                int index = comIndex * 6 + sktIndex;
                obj.SocketList[index] = new SocketParameters();
                SocketParameters skt = obj.SocketList[index];
                skt.ComIndex = comIndex;
                skt.WorkMode = sktWkType;
                skt.LocalPort = sktLclPt;
                skt.UseSocket = sktUseSocketIndex;  //使用socket索引
                #region 串口参数和Socket参数是共用端口
                skt.PeerName = DeviceDataParse.ReadString(data, ref pos, 64);
                skt.PeerPort = DeviceDataParse.ReadInt32(data, ref pos, true);
                #endregion
            }

            com.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref pos, true);  //转发模式
            // The data-cache flag sits at offset 476 in every layout, but it is parsed only from
            // full 1076-byte replies. Shorter replies still skip its 4 bytes, so the register
            // fields stay aligned at offset 480.
            if (data.Length >= 1076)
            {
                com.DataCache = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref pos, true));   //数据缓存启用开关
                // DataCacheVisibility is set only here, so the data-cache option appears only for
                // full-length replies.
                com.DataCacheVisibility = Visibility.Visible;
            }
            else
            {
                pos += 4;
            }
            com.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref pos, true));	//注册包功能开关
            com.RegisterType = DeviceDataParse.ReadInt32(data, ref pos, true);	//注册包内容类型1

            com.RegisterLength = DeviceDataParse.ReadInt32(data, ref pos, true);	//注册包内容长度1		
            int maxRegisterLength = 40;
            // The register pack always takes 40 bytes, bringing pos to offset 532 whatever the
            // declared length.
            byte[] by = DeviceDataParse.ReadBytes(data, ref pos, maxRegisterLength);
            // The length used is the declared length, capped at 40 and floored at 0. A length of
            // 12 keeps 12 bytes, 55 keeps 40, and -1 gives an empty string.
            if (com.RegisterLength < maxRegisterLength)
            {
                maxRegisterLength = Math.Max(com.RegisterLength, 0);
            }
            if (com.RegisterType == 0)
            {
                // Type 0 formats the bytes as space-separated hex. Any other type decodes them as
                // ASCII, matching the keep-alive pack handling.
                com.RegisterData = BitConverter.ToString(by, 0, maxRegisterLength).Replace("-", " ");  //注册包内容1
            }
            else
            {
                com.RegisterData = ASCIIEncoding.ASCII.GetString(by, 0, maxRegisterLength);  //注册包内容1
            }

            #region 解析HTTP\MQTT额外参数
            // Replies of at least 1000 bytes carry the HTTP/MQTT block that starts at offset 532.
            // Without it, CanSetHttpMQTTParam stays unset and ComParamToBytes stops after the
            // register pack.
            if (data.Length >= 1000)
            {
                com.CanSetHttpMQTTParam = true;
                by = DeviceDataParse.ReadBytes(data, ref pos, 4);
                // After the reversal, BitArray bit 0 is the lowest bit of the last byte received.
                // For example, received bytes 00 00 00 05 turn on the switches of sockets 0 and 2
                // of this port.
                Array.Reverse(by);
                BitArray switchBits = new BitArray(by);
                for (int i = 0; i < 6; i++)
                {
                    int index = comIndex * 6 + i;
                    SocketParameters s = obj.SocketList[index];
                    s.CanSetConnSwitch = true;
                    s.ConnSwitch = switchBits.Get(i);
                }
                com.IsRemoveHttpHead = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref pos, true));	//去掉头
                com.HttpMethod = DeviceDataParse.ReadInt32(data, ref pos, true);	//发送方式
                com.HttpURL = DeviceDataParse.ReadString(data, ref pos, 120);		//URL
                com.HttpHead = DeviceDataParse.ReadString(data, ref pos, 200);	//请求包
                com.MQTTUpTopic = DeviceDataParse.ReadString(data, ref pos, 100);	//主题（上行）
                com.MQTTDownTopic = DeviceDataParse.ReadString(data, ref pos, 100);	//主题（下行）
                // Only a full 1076-byte reply carries the last 12 bytes (offsets 1064 to 1075).
                // Setting ExtParamVisible here is what makes ComParamToBytes write them back.
                if (data.Length >= 1076)
                {
                    com.ExtParamVisible = Visibility.Visible;
                    //设备先根据设备协议版本决定是否更新 20200901
                    com.HeadTimeOut = DeviceDataParse.ReadInt32(data, ref pos, true);	//头超时
                    com.AliveTime = DeviceDataParse.ReadInt32(data, ref pos, true);	//连接保活时间
                    com.CacheValidTime = DeviceDataParse.ReadInt32(data, ref pos, true);	//缓存有效时间
                }
            }
            #endregion

        }
        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool SetParam(BaseDeviceObject obj)
        {
            // Writing starts with the network block. If the device rejects it, no port block is
            // sent.
            if (null == obj)
            {
                return false;
            }
            byte[] dataBuffer = NetParamToBytes(obj);
            if (!SetC2000SettingByIndex(obj.MAC, dataBuffer, 0, 2000, 0, false))
            {
                return false;
            }

            for (int comIndex = 0; comIndex < obj.ComList.Length; comIndex++)
            {
                dataBuffer = ComParamToBytes(obj, comIndex);
                // Ports are written in order, and only the last port's write passes true as the
                // final argument. A failure on any port stops the loop, and later ports are left
                // unwritten.
                if (!SetC2000SettingByIndex(obj.MAC, dataBuffer, comIndex + 1, 2000, 0, (comIndex == obj.ComList.Length - 1)))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 完成网络参数设置
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private byte[] NetParamToBytes(BaseDeviceObject obj)
        {
            List<byte> list = new List<byte>();
            // A leading 0 marks network interface 0. The reader skips it through its starting
            // offset of 4.
            list.AddRange(DeviceDataParse.ObjectToBytes(0, (FieldType)4, true));	//第1个网口
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, (FieldType)4, true));	// 使用静态IP
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));		//IP地址
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));	//子网掩码
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));	//网关
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));	//DNS服务器

            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, (FieldType)4, true));	//Keeplive Switch	
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, (FieldType)4, true));	//Keeplive Type	
            // KeepPackLen is not written from the object. The length field below is recomputed
            // from the encoded pack.
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, (FieldType)4, true));	//Keeplive Time	

            int maxKeeplivePackLen = 40;
            byte[] by = new byte[maxKeeplivePackLen];
            // The pack text is encoded according to KeepPackType, then copied into a zero-filled
            // 40-byte area. The area is truncated when the text is longer, so the block always has
            // the 80-byte fixed part.
            byte[] bytes = BaseDeviceObject.KeepliveToBytes((int)obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int size = bytes.Length;
            if (size > by.Length)
            {
                size = by.Length;
            }
            Array.Copy(bytes, by, size);
            // The written length is the copied size, at most 40. A pack that encodes to 50 bytes
            // is stored as 40 bytes with length 40.
            list.AddRange(DeviceDataParse.ObjectToBytes(size, (FieldType)4, true));	//Keeplive Data length
            list.AddRange(by);	//Keeplive Data

            // The MQTT tail is written only when the last read found a block of at least 488
            // bytes. A device that sent the short layout gets the short layout back.
            if (obj.NetWorkList[0].CanSetMQTTParam)
            {
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].SocketSwitch, (FieldType)4, true));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].MQTTType, (FieldType)4, true));
                list.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].MQTTURL, 100, true));
                list.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].MQTTUserName, 100, true));
                list.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].MQTTPassword, 100, true));
                list.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].MQTTClientID, 100, true));
            }
            return list.ToArray();
        }
        /// <summary>
        /// 完成串口参数设置
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="comIndex"></param>
        /// <returns></returns>
        private byte[] ComParamToBytes(BaseDeviceObject obj, int comIndex)
        {
            List<byte> list = new List<byte>();
            // The block opens with the 1-based port number, the same field GetParam checks on
            // replies.
            list.AddRange(DeviceDataParse.ObjectToBytes(comIndex + 1, (FieldType)4, true));

            ComParameters com = obj.ComList[comIndex];
            list.AddRange(DeviceDataParse.ObjectToBytes(com.Baudrate, (FieldType)4, true));		//Baudrate
            list.AddRange(DeviceDataParse.ObjectToBytes(com.Databit, (FieldType)4, true));		//Databit
            list.AddRange(DeviceDataParse.ObjectToBytes(com.Parity, (FieldType)4, true));		//Parity
            list.AddRange(DeviceDataParse.ObjectToBytes(com.Stopbit, (FieldType)4, true));		//Stopbit
            list.AddRange(DeviceDataParse.ObjectToBytes(com.FlowCtrl, (FieldType)4, true));		//FlowCtrl
            list.AddRange(DeviceDataParse.ObjectToBytes(com.IntervalTimeout, FieldType.UINT32, true));	//IntervalTimeout
            list.AddRange(DeviceDataParse.ObjectToBytes(com.MaxFrameLength, FieldType.UINT32, true));	//MaxFrameLength
            // These four zero integers fill the 16 bytes that ComParamFromBytes skips, keeping
            // WorkMode at offset 48.
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UINT32, true));                    //硬RTS_CTS
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UINT32, true));                    //软XON-XOFF
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UINT32, true));                    //终端模式
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UINT32, true));                    //终端号
            list.AddRange(DeviceDataParse.ObjectToBytes(com.WorkMode, (FieldType)4, true));		//WorkMode

            #region 串口参数和Socket参数是共用端口
            for (int sktIndex = 0; sktIndex < 6; sktIndex++)   //根据设备功能定义网络参数
            {
                int index = comIndex * 6 + sktIndex;
                SocketParameters skt = obj.SocketList[index];
                // The shared work type, local port and UseSocket values are written once, taken
                // from the port's first socket entry. The reader copies them to all six entries,
                // so edits made to entries 1 to 5 are not sent.
                if (0 == sktIndex)
                {
                    list.AddRange(DeviceDataParse.ObjectToBytes(skt.WorkMode, (FieldType)4, true));
                    list.AddRange(DeviceDataParse.ObjectToBytes(skt.LocalPort, (FieldType)4, true));
                    // UseSocket is inverted back to the device's form, so a stored 1 is sent as 0
                    // and a stored 0 as 1.
                    list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(skt.UseSocket)), (FieldType)4, true));
                }
                // Each socket's peer name goes out as a fixed 64-byte string field followed by its
                // port, 68 bytes per socket.
                list.AddRange(DeviceDataParse.StringToBytes(skt.PeerName, 64, true));
                list.AddRange(DeviceDataParse.ObjectToBytes(skt.PeerPort, (FieldType)4, true));
            }
            #endregion
            list.AddRange(DeviceDataParse.ObjectToBytes(com.ComForwardingMode, (FieldType)4, true));  //转发模式
            // The data-cache flag is always written, even for devices whose reply lacked it. This
            // keeps the register fields at the offset the reader expects.
            list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(com.DataCache), (FieldType)4, true));   //数据缓存启用开关
            list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(com.RegisterSwitch), (FieldType)4, true));  //注册包switch
            list.AddRange(DeviceDataParse.ObjectToBytes(com.RegisterType, (FieldType)4, true));		//注册包内容类型

            int maxRegisterLength = 40;
            byte[] by = new byte[maxRegisterLength];
            // As with the keep-alive pack, the register text is encoded by type, copied into a
            // zero-filled 40-byte area, and the copied size is sent as the length.
            byte[] bytes = BaseDeviceObject.RegisterToBytes(com.RegisterType, com.RegisterData);
            int size = bytes.Length;
            if (size > by.Length)
            {
                size = by.Length;
            }
            Array.Copy(bytes, by, size);
            list.AddRange(DeviceDataParse.ObjectToBytes(size, (FieldType)4, true));	//注册包内容长度
            list.AddRange(by);


            #region 串口参数和Socket参数是共用端口1
            // The HTTP/MQTT block is written only when the last read found a reply of at least
            // 1000 bytes for this port.
            if (com.CanSetHttpMQTTParam)
            {
                byte[] switchByte = new byte[4];
                // Only bits 0 to 5 are ever set, one per socket, and the rest of the 32 bits stay
                // 0.
                BitArray bits = new BitArray(32);
                for (int sktIndex = 0; sktIndex < 6; sktIndex++)   //根据设备功能定义网络参数
                {
                    int index = comIndex * 6 + sktIndex;
                    SocketParameters skt = obj.SocketList[index];
                    bits.Set(sktIndex, skt.ConnSwitch);
                }
                bits.CopyTo(switchByte, 0);
                // The byte order is reversed after CopyTo to mirror the reversal in
                // ComParamFromBytes. Socket 0's switch therefore lands in the lowest bit of the
                // last byte sent.
                Array.Reverse(switchByte);
                list.AddRange(switchByte);

                list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(com.IsRemoveHttpHead), (FieldType)4, true));    //去掉下头
                list.AddRange(DeviceDataParse.ObjectToBytes(com.HttpMethod, (FieldType)4, true));
                list.AddRange(DeviceDataParse.StringToBytes(com.HttpURL, 120, true));
                list.AddRange(DeviceDataParse.StringToBytes(com.HttpHead, 200, true));
                list.AddRange(DeviceDataParse.StringToBytes(com.MQTTUpTopic, 100, true));
                list.AddRange(DeviceDataParse.StringToBytes(com.MQTTDownTopic, 100, true));
                //设备先根据设备协议版本决定是否更新 20200901
                if (Visibility.Visible == com.ExtParamVisible)
                {
                    list.AddRange(DeviceDataParse.ObjectToBytes(com.HeadTimeOut, (FieldType)4, true));	//头超时
                    list.AddRange(DeviceDataParse.ObjectToBytes(com.AliveTime, (FieldType)4, true));	//连接保活时间
                    list.AddRange(DeviceDataParse.ObjectToBytes(com.CacheValidTime, (FieldType)4, true));//缓存有效时间
                }
            }
            #endregion

            return list.ToArray();
        }
        /// <summary>
        /// 生成获取数据的请求
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private byte[] GetRequestData(int index)
        {
            // The request body is the block index as a 4-byte integer: 0 for the network, n for
            // port n.
            byte[] buffer = DeviceDataParse.ObjectToBytes(index, (FieldType)4, true);	//请求com
            return buffer;
        }
        /// <summary>
        /// 获取状态参数
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (null == obj)
            {
                return false;
            }
            // The network status reply must be exactly 20 bytes: a 4-byte index and four 4-byte
            // addresses. Any other length fails the call.
            int dataSize = 20;
            byte[] dataBuffer = GetC2000StatusData(obj.MAC, dataSize, 2000, GetRequestData(0), 0);

            if (dataBuffer == null || dataBuffer.Length != dataSize)
            {
                return false;
            }
            // This replaces NetWorkList[0] with an object holding only the four addresses.
            // Settings read earlier, such as keep-alive or MQTT, are no longer on obj afterwards.
            NetStatusParamFromBytes(dataBuffer, obj);

            // 124 = 4 index + 6 serial integers 24 + 2 frame values 8 + WorkMode 4 + 3 shared
            // socket integers 12 + 6 sockets × 12. A reply of any other length stops the status
            // read.
            dataSize = 124;
            for (int comIndex = 0; comIndex < obj.ComList.Length; comIndex++)
            {
                dataBuffer = GetC2000StatusData(obj.MAC, dataSize, 2000, GetRequestData(comIndex + 1), 0);
                if (dataBuffer == null || dataBuffer.Length != dataSize)
                {
                    return false;
                }
                // Each port's ComParameters and its six socket entries are replaced, so
                // settings-only fields from GetParam are dropped for that port.
                ComStatusParamFromBytes(dataBuffer, obj, comIndex);
                Thread.Sleep(10);
            }
            // The socket work type and forwarding mode lists are not set here, unlike in GetParam.
            obj.BaudrateList = GetBaudrateList();
            obj.StopBitList = GetStopbitList();
            obj.ParityList = GetParityList();
            obj.DataBitList = GetDatabitList();
            return true;
        }
        /// <summary>
        /// 解析网络状态数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="obj"></param>
        private void NetStatusParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            // Offset 4 skips the index field echoed at the start of the 20-byte reply.
            int pos = 4;
            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));		//IP地址
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));	//子网掩码
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));	//网关
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));	//DNS服务器
        }
        /// <summary>
        /// 解析串口状态数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="obj"></param>
        /// <param name="comIndex"></param>
        private void ComStatusParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            // The status layout differs from the settings layout. It has a FlowCtrlStatus field
            // after FlowCtrl and no 16 reserved bytes, so WorkMode is read at offset 36.
            int pos = 4;
            obj.ComList[comIndex] = new ComParameters();
            ComParameters com = obj.ComList[comIndex];
            com.ComIndex = comIndex;
            com.Baudrate = DeviceDataParse.ReadInt32(data, ref pos, true);		//Baudrate
            com.Databit = DeviceDataParse.ReadInt32(data, ref pos, true);		//Databit
            com.Parity = DeviceDataParse.ReadInt32(data, ref pos, true);		//Parity
            com.Stopbit = DeviceDataParse.ReadInt32(data, ref pos, true);		//Stopbit
            com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref pos, true);		//FlowCtrl
            com.FlowCtrlStatus = DeviceDataParse.ReadInt32(data, ref pos, true);	//FlowCtrlStatus
            com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref pos, true);	//IntervalTimeout
            com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref pos, true);	//MaxFrameLength
            com.WorkMode = DeviceDataParse.ReadInt32(data, ref pos, true);		//WorkMode

            int sktWkType = DeviceDataParse.ReadInt32(data, ref pos, true);   //Socket工作类型
            int sktLclPt = DeviceDataParse.ReadInt32(data, ref pos, true);    //Socket本地端口
            // The same inversion as in the settings layout applies: a device value of 0 becomes
            // UseSocket 1.
            int sktIndex = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref pos, true)));        //是否启用socket username
            for (int i = 0; i < 6; i++)
            {
                int index = comIndex * 6 + i;
                obj.SocketList[index] = new SocketParameters();
                SocketParameters skt = obj.SocketList[index];
                skt.ComIndex = comIndex;
                skt.WorkMode = sktWkType;
                skt.LocalPort = sktLclPt;
                skt.UseSocket = sktIndex;   //使用字段Socket索引
                // Each of the six sockets has 12 bytes here: a status integer, an address, and a
                // port. Only a status value of 1 shows as connected; any other value shows as not
                // connected.
                int sktStat = DeviceDataParse.ReadInt32(data, ref pos, true);
                skt.ConnectionStatus = 1 == sktStat ? MultiLanguageHelper.GetMultiLanguage("Common.Connected") : MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");
                // In status data the peer is a 4-byte address converted to text, unlike the
                // 64-byte string in the settings block.
                skt.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
                skt.PeerPort = DeviceDataParse.ReadInt32(data, ref pos, true);
            }
        }

        /// <summary>
        /// 获取波特率列表
        /// </summary>
        /// <returns></returns>
        private List<KeyValuePair<int, string>> GetBaudrateList()
        {
            // Offers nine fixed baud rates from 1200 to 115200, each key being the value sent to
            // the device and the text its label.
            return new List<KeyValuePair<int, string>>()
			{
                new KeyValuePair<int, string>(1200, "1200"),
                new KeyValuePair<int, string>(2400, "2400"),
                new KeyValuePair<int, string>(4800, "4800"),
                new KeyValuePair<int, string>(9600, "9600"),
                new KeyValuePair<int, string>(19200, "19200"),
                new KeyValuePair<int, string>(28800, "28800"),
                new KeyValuePair<int, string>(38400, "38400"),
                new KeyValuePair<int, string>(57600, "57600"),
                new KeyValuePair<int, string>(115200, "115200")
			};
        }
        /// <summary>
        /// 获取检验方式列表
        /// </summary>
        /// <returns></returns>
        private List<KeyValuePair<int, string>> GetParityList()
        {
            // Parity keys 0, 1 and 2 are the values stored in ComParameters.Parity, shown with
            // localized labels.
            return new List<KeyValuePair<int, string>>()
			{
				new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.No")),
                new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck"))
			};
        }
        /// <summary>
        /// 获取停止位列表
        /// </summary>
        /// <returns></returns>
        private List<KeyValuePair<int, string>> GetStopbitList()
        {
            // Stop-bit keys are codes rather than counts: 1 shows as "1", 2 as "1.5" and 3 as "2".
            return new List<KeyValuePair<int, string>>()
			{
				new KeyValuePair<int, string>(1, "1"),
                new KeyValuePair<int, string>(2, "1.5"),
                new KeyValuePair<int, string>(3, "2")
			};
        }
        /// <summary>
        /// 获取数据位列表
        /// </summary>
        /// <returns></returns>
        private List<KeyValuePair<int, string>> GetDatabitList()
        {
            // Only 8 data bits is offered.
            return new List<KeyValuePair<int, string>>()
			{
				new KeyValuePair<int, string>(8, "8"),
			};
        }
        /// <summary>
        /// 获取Socket工作类型列表
        /// </summary>
        /// <returns></returns>
        private List<KeyValuePair<int, string>> GetSocketWorkTypeList()
        {
            // Keys 0 to 5 are the socket work type values, the same integer that is written once
            // per port from socket 0.
            return new List<KeyValuePair<int, string>>()
			{
                new KeyValuePair<int, string>(0, "TCP Client"),	//跟随Socket页面内容 20201009
                new KeyValuePair<int, string>(1, "TCP Server"),
                new KeyValuePair<int, string>(2, "UDP_Appointed"),
                new KeyValuePair<int, string>(3, "UDP_Normal"),
                new KeyValuePair<int, string>(4, "UDP组播"),	//跟随Socket页面内容 20201009
                new KeyValuePair<int, string>(5, "HTTP客户端"),	//跟随Socket页面内容 20201009
			};
        }
        /// <summary>
        /// 获取串口转发模式列表
        /// </summary>
        /// <returns></returns>
        private List<KeyValuePair<int, string>> GetComForwardingModeList()
        {
            // Keys 0 to 3 are the values stored in ComForwardingMode and written after the socket
            // entries.
            return new List<KeyValuePair<int, string>>()
			{
				new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType1")),
                new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")),
                new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType6")),
                new KeyValuePair<int, string>(3, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType7"))
			};
        }
    }
}
