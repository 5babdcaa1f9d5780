/*
 * Reads and writes a serial-to-network device's settings as fixed-layout binary blocks, exchanged
 * one at a time through the base handler's C2000 get and set calls keyed by the device MAC. Block
 * 0 holds the network settings, and block n (n ≥ 1) holds COM port n-1 together with its six peer
 * sockets, which live in the flat SocketList at comIndex*6 + i. GetParam parses blocks into fresh
 * parameter objects on the device object, and SetParam serialises those same objects back. The
 * capability flags set while parsing decide which optional sections each outgoing block contains,
 * so a block written back has the same sections the device sent. GetStatusParam reads shorter
 * runtime-status blocks that use a different layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

using WelneTro.Utility.MultiLanguage;
using LanraBex.Entity;
using LanraBex.Helper;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// 工業網聯通(三網通)(MQTT,HTTP)处理类
    /// </summary>
    public class B3UJE0401CB1Handler : BaseSettingHandler
    {
        /// <summary>
        /// SettingDataLength of 1076 equals the block length at which ComParamFromBytes reads its
        /// last optional fields.
        /// </summary>
        public B3UJE0401CB1Handler()
        {
            this.ModelId = 4377;
            this.SettingDataLength = 1076;
        }

        /// <summary>
        /// Returns false on a null device or as soon as any block read returns null. Block 0 is
        /// parsed first, followed by a fixed 20 ms pause before the COM blocks are requested.
        /// </summary>
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null) { return false; }

            int timeOut = 2000;
            byte[] bytes = GetC2000SettingByIndexV2(obj.MAC, 0, timeOut, 0);
            if (bytes == null)
            {
                return false;
            }

            NetParamFromBytes(bytes, obj);
            Thread.Sleep(20);

            // Each COM port's block i+1 is requested up to three times. The reply's first Int32
            // must equal i+1 before it is parsed; otherwise the handler waits 100 ms and asks
            // again. After three mismatched replies the loop moves on, ComList[i] keeps whatever
            // it held before, and GetParam still returns true. A null reply ends the whole call
            // with false, without retrying.
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                for (int loop = 0; loop < 3; loop++)
                {
                    bytes = GetC2000SettingByIndexV2(obj.MAC, i + 1, timeOut, 0);
                    if (bytes == null)
                    {
                        return false;
                    }

                    int position = 0;
                    int comIndex = DeviceDataParse.ReadInt32(bytes, ref position);
                    if (comIndex == (i + 1))
                    {
                        ComParamFromBytes(bytes, obj, i);
                        break;
                    }

                    Thread.Sleep(100);
                }
            }

            // The option lists are rebuilt on each successful read. The socket work type and
            // forwarding mode lists are assigned only when the first COM block carried the
            // HTTP/MQTT section; otherwise those properties keep their previous values.
            obj.BaudrateList = this.GetBaudrateList();
            obj.StopBitList = this.GetStopbitList();
            obj.ParityList = this.GetParityList();
            obj.DataBitList = this.GetDatabitList();
            if (obj.ComList[0].CanSetHttpMQTTParam)
            {
                obj.SocketWorkTypeList = this.GetSocketWorkTypeList();
                obj.ComForwardingModeList = this.GetComForwardingModeList();
            }

            return true;
        }

        /// <summary>
        /// Position starts at 4 to skip the leading block index. Offsets: UseStaticIP at 4, four
        /// 4-byte addresses at 8–23, KeepliveSwitch at 24, KeepPackType at 28, KeepliveTime at 32,
        /// KeepPackLen at 36, a 40-byte keepalive payload at 40–79, then the optional MQTT section
        /// at 80–487. NetWorkList[0] is replaced, so every field not read here takes the new
        /// object's defaults.
        /// </summary>
        private void NetParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            int position = 4;
            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].UseStaticIP = DeviceDataParse.ReadInt32(data, ref position);
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref position, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref position, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref position, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref position, false));
            obj.NetWorkList[0].CanSetKeeplive = true;
            // Casting the 32-bit values to ushort in the default unchecked context keeps only
            // their low 16 bits.
            obj.NetWorkList[0].KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref position);
            obj.NetWorkList[0].KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref position);
            obj.NetWorkList[0].KeepliveTime = DeviceDataParse.ReadUInt32(data, ref position);
            obj.NetWorkList[0].KeepPackLen = DeviceDataParse.ReadUInt32(data, ref position);

            // The whole 40-byte payload area is consumed regardless of KeepPackLen, so the MQTT
            // fields that follow stay at fixed offsets.
            int mqttParamLen = 40;
            byte[] keepliveTypeAndPackData = DeviceDataParse.ReadBytes(data, ref position, mqttParamLen);
            // Only the first min(KeepPackLen, 40) bytes are shown. Type 0 renders them as
            // space-separated hex, so bytes 0x0A 0xFF give "0A FF"; any other type decodes them as
            // ASCII. A KeepPackLen of 0 leaves KeeplivePack at the new object's default.
            if (obj.NetWorkList[0].KeepPackLen > 0)
            {
                byte[] packData = new byte[Math.Min(obj.NetWorkList[0].KeepPackLen, (uint)mqttParamLen)];
                Array.Copy(keepliveTypeAndPackData, packData, packData.Length);
                if (obj.NetWorkList[0].KeepPackType == 0)
                {
                    obj.NetWorkList[0].KeeplivePack = BitConverter.ToString(packData).Replace("-", " ");
                }
                else
                {
                    obj.NetWorkList[0].KeeplivePack = Encoding.ASCII.GetString(packData);
                }
            }

            // 488 is exactly where the MQTT section ends: 80 bytes come before it, two Int32
            // fields reach 88, and four 100-byte strings reach 488. Shorter blocks never set
            // CanSetMQTTParam here, which also keeps NetParamToBytes from appending the section on
            // write.
            int min_C2000_HTTP_MQTT_DataLen = 488;
            if (data.Length >= min_C2000_HTTP_MQTT_DataLen)
            {
                obj.NetWorkList[0].CanSetMQTTParam = true;

                int mqttStringLen = 100;
                obj.NetWorkList[0].SocketSwitch = DeviceDataParse.ReadInt32(data, ref position);
                obj.NetWorkList[0].MQTTType = DeviceDataParse.ReadInt32(data, ref position);
                obj.NetWorkList[0].MQTTURL = DeviceDataParse.ReadString(data, ref position, mqttStringLen);
                obj.NetWorkList[0].MQTTUserName = DeviceDataParse.ReadString(data, ref position, mqttStringLen);
                obj.NetWorkList[0].MQTTPassword = DeviceDataParse.ReadString(data, ref position, mqttStringLen);
                obj.NetWorkList[0].MQTTClientID = DeviceDataParse.ReadString(data, ref position, mqttStringLen);
            }
        }

        /// <summary>
        /// Mirrors ComParamToBytes. Offsets: index at 0–3 (skipped), seven serial fields at 4–31,
        /// 16 reserved bytes at 32–47, WorkMode at 48, shared socket fields at 52–63, six 68-byte
        /// peer records at 64–471, forwarding, cache and register fields at 472–491, and 40-byte
        /// register data at 492–531, followed by the optional sections.
        /// </summary>
        private void ComParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            int position = 4;
            obj.ComList[comIndex] = new ComParameters();
            ComParameters com = obj.ComList[comIndex];
            com.ComIndex = comIndex;
            com.Baudrate = DeviceDataParse.ReadInt32(data, ref position);
            com.Databit = DeviceDataParse.ReadInt32(data, ref position);
            com.Parity = DeviceDataParse.ReadInt32(data, ref position);
            com.Stopbit = DeviceDataParse.ReadInt32(data, ref position);
            com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref position);
            com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref position);
            com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref position);
            // The 16 bytes skipped here are where ComParamToBytes writes four zero UInt32 values.
            position += 16;
            com.WorkMode = DeviceDataParse.ReadInt32(data, ref position);

            int forwardMode = DeviceDataParse.ReadInt32(data, ref position);
            int localPort = DeviceDataParse.ReadInt32(data, ref position);
            // The device flag is inverted: a stored 0 becomes UseSocket 1, and any non-zero value
            // becomes 0. ComParamToBytes applies the same inversion on the way back. Forward mode,
            // local port and this flag occur once per block but are copied onto all six socket
            // entries.
            int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref position)));
            // Each COM port owns six consecutive SocketList slots; for example, comIndex 2 fills
            // slots 12–17. Each record is a 64-byte peer name followed by an Int32 port.
            for (int i = 0; i < 6; i++)
            {
                int index = comIndex * 6 + i;
                obj.SocketList[index] = new SocketParameters();
                SocketParameters socket = obj.SocketList[index];
                socket.ComIndex = comIndex;
                socket.WorkMode = forwardMode;
                socket.LocalPort = localPort;
                socket.UseSocket = useSocket;
                socket.PeerName = DeviceDataParse.ReadString(data, ref position, 64);
                socket.PeerPort = DeviceDataParse.ReadInt32(data, ref position);
            }

            com.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref position);
            com.DataCache = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref position));
            com.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref position));
            com.RegisterType = DeviceDataParse.ReadInt32(data, ref position);
            com.RegisterLength = DeviceDataParse.ReadInt32(data, ref position);

            // The whole 40-byte register area is consumed to keep later offsets fixed, but only
            // RegisterLength bytes of it are shown when that is under 40. With RegisterLength 3
            // and type 0, the bytes 01 02 03 become "01 02 03"; a non-zero type decodes them as
            // ASCII.
            int registerLen = 40;
            byte[] registerDataBytes = DeviceDataParse.ReadBytes(data, ref position, registerLen);
            if (com.RegisterLength < registerLen)
            {
                registerLen = com.RegisterLength;
            }

            if (com.RegisterType == 0)
            {
                com.RegisterData = BitConverter.ToString(registerDataBytes, 0, registerLen).Replace("-", " ");
            }
            else
            {
                com.RegisterData = Encoding.ASCII.GetString(registerDataBytes, 0, registerLen);
            }

            // The HTTP/MQTT section starts at offset 532, and its string fields end at 1064. A
            // block of at least 1000 bytes marks the port as having the section, which also makes
            // ComParamToBytes write the section back.
            int min_C2000_HTTP_MQTT_DataLen = 1000;
            if (data.Length >= min_C2000_HTTP_MQTT_DataLen)
            {
                com.CanSetHttpMQTTParam = true;

                // The four connection-switch bytes are reversed before BitArray reads them, so bit
                // i of the last received byte drives socket i. Received bytes 00 00 00 05 switch
                // on sockets 0 and 2 of this port.
                byte[] socketConn = DeviceDataParse.ReadBytes(data, ref position, 4);
                Array.Reverse(socketConn);
                BitArray bits = new BitArray(socketConn);
                for (int i = 0; i < 6; i++)
                {
                    int index = comIndex * 6 + i;
                    SocketParameters socket = obj.SocketList[index];
                    socket.CanSetConnSwitch = true;
                    socket.ConnSwitch = bits.Get(i);
                }

                com.IsRemoveHttpHead = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref position));
                com.HttpMethod = DeviceDataParse.ReadInt32(data, ref position);
                int stringMaxLen = 120;
                com.HttpURL = DeviceDataParse.ReadString(data, ref position, stringMaxLen);
                stringMaxLen = 200;
                com.HttpHead = DeviceDataParse.ReadString(data, ref position, stringMaxLen);
                stringMaxLen = 100;
                com.MQTTUpTopic = DeviceDataParse.ReadString(data, ref position, stringMaxLen);
                stringMaxLen = 100;
                com.MQTTDownTopic = DeviceDataParse.ReadString(data, ref position, stringMaxLen);

                // The three extended Int32 fields occupy 1064–1075, so 1076 is the first length
                // that contains them all. Setting ExtParamVisible here is what later makes
                // ComParamToBytes append these fields.
                int min_C2000_ExtParaLen = 1076;
                if (data.Length >= min_C2000_ExtParaLen)
                {
                    com.HeadTimeOut = DeviceDataParse.ReadInt32(data, ref position);
                    com.AliveTime = DeviceDataParse.ReadInt32(data, ref position);
                    com.CacheValidTime = DeviceDataParse.ReadInt32(data, ref position);
                    com.DataCacheVisibility = System.Windows.Visibility.Visible;
                    com.ExtParamVisible = System.Windows.Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Writes block 0 and then each COM block in index order, returning false at the first
        /// failed write. Blocks sent before a failure are not undone, and if block 0 fails nothing
        /// else is sent. The last argument is true only for the final COM block, so it is raised
        /// once per save.
        /// </summary>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null) { return false; }

            byte[] data = NetParamToBytes(obj);
            int timeOut = 2000;
            if (!this.SetC2000SettingByIndex(obj.MAC, data, 0, timeOut, 0, false))
            {
                return false;
            }

            for (int i = 0; i < obj.ComList.Length; i++)
            {
                data = ComParamToBytes(obj, i);
                if (!this.SetC2000SettingByIndex(obj.MAC, data, i + 1, timeOut, 0, i == obj.ComList.Length - 1))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds block 0 in the layout NetParamFromBytes reads, starting with index 0.
        /// </summary>
        private byte[] NetParamToBytes(BaseDeviceObject obj)
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.Byte4, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.Byte4, true));
            bytes.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            bytes.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            bytes.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            bytes.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.Byte4, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.Byte4, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.Byte4, true));

            // The length field is taken from the encoded payload rather than from KeepPackLen, and
            // it is capped at 40. A 50-byte payload is cut to its first 40 bytes and announced as
            // 40, while a 6-byte payload is announced as 6 and followed by 34 zero bytes that fill
            // the area.
            byte[] mqttParam = new byte[40];
            byte[] keepliveBytes = BaseDeviceObject.KeepliveToBytes(obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int length = keepliveBytes.Length;
            if (length > mqttParam.Length)
            {
                length = mqttParam.Length;
            }
            Array.Copy(keepliveBytes, mqttParam, length);
            bytes.AddRange(DeviceDataParse.ObjectToBytes(length, FieldType.Byte4, true));
            bytes.AddRange(mqttParam);

            // The MQTT section is appended only when parsing found it. Its four strings are
            // written with the same 100-byte width that NetParamFromBytes reads.
            if (obj.NetWorkList[0].CanSetMQTTParam)
            {
                bytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].SocketSwitch, FieldType.Byte4, true));
                bytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].MQTTType, FieldType.Byte4, true));
                bytes.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].MQTTURL, 100));
                bytes.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].MQTTUserName, 100));
                bytes.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].MQTTPassword, 100));
                bytes.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].MQTTClientID, 100));
            } 

            return bytes.ToArray();
        }

        /// <summary>
        /// The leading index comIndex+1 is the value GetParam's match check compares on read. The
        /// rest of the block follows the ComParamFromBytes offsets, with four zero UInt32 values
        /// filling the reserved 16 bytes.
        /// </summary>
        private byte[] ComParamToBytes(BaseDeviceObject obj, int comIndex)
        {
            List<byte> bytes = new List<byte>();
            bytes.AddRange(DeviceDataParse.ObjectToBytes(comIndex + 1, FieldType.Byte4, true));

            ComParameters com = obj.ComList[comIndex];
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.Baudrate, FieldType.Byte4, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.Databit, FieldType.Byte4, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.Parity, FieldType.Byte4, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.Stopbit, FieldType.Byte4, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.FlowCtrl, FieldType.Byte4, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.IntervalTimeout, FieldType.UInt, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.MaxFrameLength, FieldType.UInt, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.WorkMode, FieldType.Byte4, true));

            for (int i = 0; i < 6; i++)
            {
                int index = comIndex * 6 + i;
                SocketParameters socket = obj.SocketList[index];
                // Forward mode, local port and the inverted UseSocket flag exist once per block,
                // so they are taken from the port's first socket only. Values for these three
                // fields held on sockets 1–5 are not sent.
                if (i == 0)
                {
                    bytes.AddRange(DeviceDataParse.ObjectToBytes(socket.WorkMode, FieldType.Byte4, true));
                    bytes.AddRange(DeviceDataParse.ObjectToBytes(socket.LocalPort, FieldType.Byte4, true));
                    bytes.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(socket.UseSocket)), FieldType.Byte4, true));
                }
                bytes.AddRange(DeviceDataParse.StringToBytes(socket.PeerName, 64));
                bytes.AddRange(DeviceDataParse.ObjectToBytes(socket.PeerPort, FieldType.Byte4, true));
            }

            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.ComForwardingMode, FieldType.Byte4, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(com.DataCache), FieldType.Byte4, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(com.RegisterSwitch), FieldType.Byte4, true));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.RegisterType, FieldType.Byte4, true));

            // The same cap as the keepalive payload applies: the length written is min(encoded
            // length, 40), and the rest of the 40-byte area stays zero.
            byte[] registerParam = new byte[40];
            byte[] registerBytes = BaseDeviceObject.RegisterToBytes(com.RegisterType, com.RegisterData);
            int length = registerBytes.Length;
            if (length > registerParam.Length)
            {
                length = registerParam.Length;
            }
            Array.Copy(registerBytes, registerParam, length);
            bytes.AddRange(DeviceDataParse.ObjectToBytes(length, FieldType.Byte4, true));
            bytes.AddRange(registerParam);

            if (com.CanSetHttpMQTTParam)
            {
                // Bits 0–5 of a 32-bit BitArray hold the six connection switches. CopyTo places
                // bit 0 in the lowest bit of byte 0, and the reverse moves that byte to the end.
                // With sockets 0 and 2 on, the result is 00 00 00 05, the form ComParamFromBytes
                // decodes.
                byte[] connArray = new byte[4];
                BitArray bits = new BitArray(32);
                for (int i = 0; i < 6; i++)
                {
                    int index = comIndex * 6 + i;
                    SocketParameters socket = obj.SocketList[index];
                    bits.Set(i, socket.ConnSwitch);
                }
                bits.CopyTo(connArray, 0);
                Array.Reverse(connArray);
                bytes.AddRange(connArray);

                bytes.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(com.IsRemoveHttpHead), FieldType.Byte4, true));
                bytes.AddRange(DeviceDataParse.ObjectToBytes(com.HttpMethod, FieldType.Byte4, true));
                bytes.AddRange(DeviceDataParse.StringToBytes(com.HttpURL, 120)); //120
                bytes.AddRange(DeviceDataParse.StringToBytes(com.HttpHead, 200)); //200
                bytes.AddRange(DeviceDataParse.StringToBytes(com.MQTTUpTopic, 100)); //100
                bytes.AddRange(DeviceDataParse.StringToBytes(com.MQTTDownTopic, 100)); //100
            }
            // The extended fields are appended only when parsing set ExtParamVisible, so the block
            // keeps the length the device originally sent.
            if (com.ExtParamVisible == Visibility.Visible)  //= 0
            {
                bytes.AddRange(DeviceDataParse.ObjectToBytes(com.HeadTimeOut, FieldType.Byte4, true));
                bytes.AddRange(DeviceDataParse.ObjectToBytes(com.AliveTime, FieldType.Byte4, true));
                bytes.AddRange(DeviceDataParse.ObjectToBytes(com.CacheValidTime, FieldType.Byte4, true));
            } 

            return bytes.ToArray();
        }

        /// <summary>
        /// Encodes a block index as a single 4-byte field, which serves as the request payload for
        /// status reads.
        /// </summary>
        private byte[] GetRequestData(int index)
        {
            byte[] bytes = DeviceDataParse.ObjectToBytes(index, FieldType.Byte4, true);
            return bytes;
        }

        /// <summary>
        /// Block 0 must come back as exactly 20 bytes and each COM block as exactly 124. Any null
        /// or wrong-length reply returns false at once, leaving blocks parsed before it in place.
        /// NetWorkList[0], the ComList entries and the SocketList entries are replaced with new
        /// objects, so configuration fields loaded by GetParam do not survive a status read.
        /// </summary>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (obj == null) { return false; }

            //Net
            int bufferLen = 20;
            int timeOut = 2000;
            byte[] data = GetC2000StatusData(obj.MAC, bufferLen, timeOut, GetRequestData(0));
            if (data == null || data.Length != bufferLen)
            {
                return false;
            }

            NetStatusParamFromBytes(data, obj);

            //Com
            bufferLen = 124;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                data = GetC2000StatusData(obj.MAC, bufferLen, timeOut, GetRequestData(i + 1));
                if (data == null || data.Length != bufferLen)
                {
                    return false;
                }

                ComStatusParamFromBytes(data, obj, i);
                Thread.Sleep(10);
            }

            // Unlike GetParam, only the four serial option lists are set here.
            obj.BaudrateList = this.GetBaudrateList();
            obj.StopBitList = this.GetStopbitList();
            obj.ParityList = this.GetParityList();
            obj.DataBitList = this.GetDatabitList();

            return true;
        }

        /// <summary>
        /// The 4-byte index plus four 4-byte addresses fill exactly the 20 bytes that
        /// GetStatusParam requires.
        /// </summary>
        private void NetStatusParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            int position = 4;
            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref position, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref position, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref position, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref position, false));
        }

        /// <summary>
        /// The status layout has no reserved 16-byte gap and adds FlowCtrlStatus. Nine Int32 fields
        /// occupy 4–39 and the shared socket fields 40–51. Six 12-byte records (status, peer
        /// address as UInt32, port) occupy 52–123, which matches the 124-byte size check.
        /// </summary>
        private void ComStatusParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            int position = 4;
            obj.ComList[comIndex] = new ComParameters();
            ComParameters com = obj.ComList[comIndex];
            com.ComIndex = comIndex;
            com.Baudrate = DeviceDataParse.ReadInt32(data, ref position);
            com.Databit = DeviceDataParse.ReadInt32(data, ref position);
            com.Parity = DeviceDataParse.ReadInt32(data, ref position);
            com.Stopbit = DeviceDataParse.ReadInt32(data, ref position);
            com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref position);
            com.FlowCtrlStatus = DeviceDataParse.ReadInt32(data, ref position);
            com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref position);
            com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref position);
            com.WorkMode = DeviceDataParse.ReadInt32(data, ref position);

            int forwardMode = DeviceDataParse.ReadInt32(data, ref position);
            int localPort = DeviceDataParse.ReadInt32(data, ref position);
            int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref position)));
            for (int i = 0; i < 6; i++)
            {
                int index = comIndex * 6 + i;
                obj.SocketList[index] = new SocketParameters();
                SocketParameters socket = obj.SocketList[index];
                socket.ComIndex = comIndex;
                socket.WorkMode = forwardMode;
                socket.LocalPort = localPort;
                socket.UseSocket = useSocket;
                int status = DeviceDataParse.ReadInt32(data, ref position);
                // Status 1 shows as connected; any other value shows as not connected.
                socket.ConnectionStatus = status == 1 ? MultiLanguageHelper.GetMultiLanguage("Common.Connected") : MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");
                // Here the peer name is built from a 4-byte address rather than read as a 64-byte
                // string as in the configuration block.
                socket.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref position, false));
                socket.PeerPort = DeviceDataParse.ReadInt32(data, ref position);
            }
        }

        private List<KeyValuePair<int, string>> GetBaudrateList()
        {
            // Each key and its display text are the same baud rate.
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

        private List<KeyValuePair<int, string>> GetParityList()
        {
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.No")),
                new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck"))
            };
        }

        /// <summary>
        /// The keys are codes, not bit counts: code 2 means 1.5 stop bits and code 3 means 2.
        /// </summary>
        private List<KeyValuePair<int, string>> GetStopbitList()
        {
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(1, "1"),
                new KeyValuePair<int, string>(2, "1.5"),
                new KeyValuePair<int, string>(3, "2")
            };
        }

        private List<KeyValuePair<int, string>> GetDatabitList()
        {
            // Only 8 data bits are offered, whatever Databit value the device reported.
            return new List<KeyValuePair<int, string>>() 
            {
                new KeyValuePair<int, string>(8, "8")
            };
        }

        private List<KeyValuePair<int, string>> GetSocketWorkTypeList()
        {
            // The keys run 0–5 without gaps. Unlike the parity and forwarding-mode lists, the
            // labels are fixed text rather than language resources.
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(0, "TCP Client"),
                new KeyValuePair<int, string>(1, "TCP Server"),
                new KeyValuePair<int, string>(2, "UDP_Appointed"),
                new KeyValuePair<int, string>(3, "UDP_Normal"),
                new KeyValuePair<int, string>(4, "UDP组播"),
                new KeyValuePair<int, string>(5, "HTTP客户端")
            };
        }

        private List<KeyValuePair<int, string>> GetComForwardingModeList()
        {
            // The keys 0–3 are contiguous, while the resource keys they display jump from
            // ComWorkType1 to ComWorkType5, so a label cannot be derived from its key value.
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int,string>(0,MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType1")),
                new KeyValuePair<int,string>(1,MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")),
                new KeyValuePair<int,string>(2,MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType6")),
                new KeyValuePair<int,string>(3,MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType7"))
            };
        }
    }
}
