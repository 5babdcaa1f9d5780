/*
 * Reads and writes the network and serial-port settings of one device model, and reads its live
 * status, by exchanging fixed-layout byte blocks through the base class's C2000 request helpers.
 * GetParam fetches block 0 (network) and then one block per serial port, decoding them into
 * obj.NetWorkList[0], obj.ComList[i] and six obj.SocketList entries per port. SetParam encodes the
 * same objects back into blocks in the same order. GetStatusParam follows the same
 * network-then-ports order, using shorter status blocks. Every block starts with a 4-byte index,
 * so the decoders begin at offset 4, and the sockets of port i sit at SocketList[i*6] through
 * SocketList[i*6+5].
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Collections.Generic;

using LanraBex.Entity;
using LanraBex.Message;
using LanraBex.DeviceAPI;
using LanraBex.DataTest;
using LanraBex.Helper;
using LanraBex.Windows.Common;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Setting
{
    public class B2UJE1601CB6Handler : BaseSettingHandler
    {
        public B2UJE1601CB6Handler()
            : base()
        {
            ModelId = (uint)ModelTypeEnum.B2UJE1601CB6;

            // These lengths go to the base class; the read paths below check their own reply sizes
            // (80, 544, 20, 120 or 124 bytes) rather than these values.
            SettingDataLength = 472;
            StatusDataLength = 132;

        }

        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Network block layout: index, static-IP flag, four IPv4 words, four keep-alive ints
            // and a 40-byte keep-alive buffer, so 4+4+16+16+40 = 80 bytes.
            int recvlen = 80;
            // Block 0 is the network block; a null or wrongly sized reply returns false before obj
            // is touched.
            byte[] data = GetC2000SettingByIndex(obj.MAC, recvlen, 0, 2000, 0);
            if (data == null || data.Length != recvlen)
            {
                return false;
            }
            NetParamFromBytes(data, obj);

            // Port block layout: index, seven line ints (28), 16 reserved bytes, work mode, three
            // shared socket ints (12), six sockets of 64-byte name plus port (408), five
            // pass-through/register ints (20), 40 register bytes and three timing ints (12), so
            // 4+28+16+4+12+408+20+40+12 = 544.
            recvlen = 544;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // Each port gets up to three attempts. A reply whose leading index is not i+1 is
                // dropped and retried after 200 ms. After three mismatches the port keeps its
                // previous entries and the loop moves on, still ending with true. A null or
                // wrongly sized reply fails the whole read at once, with no retry.
                for (int j = 0; j < 3; j++)
                {
                    data = GetC2000SettingByIndex(obj.MAC, recvlen, i + 1, 2000, 0);
                    if (data == null || data.Length != recvlen)
                    {
                        return false;
                    }
                    int offset = 0;
                    int comIndex = DeviceDataParse.ReadInt32(data, ref offset, true);
                    if (comIndex == i + 1)
                    {
                        ComParamFromBytes(data, obj, i);
                        break;
                    }
                    else
                    {
                        Thread.Sleep(200);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Replaces NetWorkList[0] with a new object, so any field this block does not carry is
        /// reset to a new NetWorkParameters' value.
        /// </summary>
        private void NetParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            int offset = 4;
            obj.NetWorkList[0] = new NetWorkParameters();

            obj.NetWorkList[0].UseStaticIP = DeviceDataParse.ReadInt32(data, ref offset, true);
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            // This is true for every reply GetParam accepts. The keep-alive fields start at offset
            // 24.
            if (data.Length == 80)
            {
                obj.NetWorkList[0].CanSetKeeplive = true;
                obj.NetWorkList[0].KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref offset, true);
                obj.NetWorkList[0].KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref offset, true);

                obj.NetWorkList[0].KeepliveTime = DeviceDataParse.ReadUInt32(data, ref offset, true);
                obj.NetWorkList[0].KeepPackLen = DeviceDataParse.ReadUInt32(data, ref offset, true);

                int packLen = 40;//承载数据长度为40字节
                // KeepPackLen caps how many of the 40 buffer bytes are decoded: 6 reads six bytes,
                // while 100 still reads only 40. Nothing follows the buffer, so a short read
                // shifts no later field.
                if (obj.NetWorkList[0].KeepPackLen < packLen)
                {
                    packLen = (int)obj.NetWorkList[0].KeepPackLen;
                }
                byte[] keepbytes = DeviceDataParse.ReadBytes(data, ref offset, packLen);
                // HEX renders the bytes as space-separated pairs, so {0x0A, 0xFF} becomes "0A FF";
                // any other type decodes them as ASCII.
                if (obj.NetWorkList[0].KeepPackType == (int)eKeeplivePackType.HEX)
                {
                    obj.NetWorkList[0].KeeplivePack = BitConverter.ToString(keepbytes).Replace("-", " ");
                }
                else
                {
                    obj.NetWorkList[0].KeeplivePack = Encoding.ASCII.GetString(keepbytes);
                }
            }
        }

        /// <summary>
        /// Decodes one 544-byte port block into a new ComParameters at comIndex and six new
        /// SocketParameters, so SocketList must hold at least six entries per port.
        /// </summary>
        private void ComParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            int offset = 4;
            obj.ComList[comIndex] = new ComParameters();
            ComParameters com = obj.ComList[comIndex];

            //com index
            com.ComIndex = comIndex;
            //baudrate
            com.Baudrate = DeviceDataParse.ReadInt32(data, ref offset, true);
            //databit
            com.Databit = DeviceDataParse.ReadInt32(data, ref offset, true);
            //parity
            com.Parity = DeviceDataParse.ReadInt32(data, ref offset, true);
            //stopbit
            com.Stopbit = DeviceDataParse.ReadInt32(data, ref offset, true);
            //flowctrl
            com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref offset, true);
            //intervaltimeout
            com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref offset, true);
            //maxFramelen
            com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref offset, true);
            //reserve
            offset += 4 * 4;

            //work mode
            com.WorkMode = DeviceDataParse.ReadInt32(data, ref offset, true);

            // These three ints are read once and copied into all six sockets: the first goes into
            // WorkMode and the second into LocalPort.
            int localPort = DeviceDataParse.ReadInt32(data, ref offset, true);
            int basePort = DeviceDataParse.ReadInt32(data, ref offset, true);
            // The device value is inverted: 0 becomes UseSocket 1 and any nonzero value becomes 0.
            // ComParamToBytes inverts it back.
            int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref offset, true)));
            for (int j = 0; j < 6; j++)
            {
                // For example, comIndex 1 fills SocketList[6] to SocketList[11].
                int index = comIndex * 6 + j;
                obj.SocketList[index] = new  SocketParameters();
                SocketParameters socket = obj.SocketList[index];
                socket.ComIndex = comIndex;
                socket.WorkMode = localPort;
                socket.LocalPort = basePort;
                socket.UseSocket = useSocket;
                // Each socket takes 68 bytes, so after the sixth one the offset is 472.
                socket.PeerName = DeviceDataParse.ReadString(data, ref offset, 64);
                socket.PeerPort = DeviceDataParse.ReadInt32(data, ref offset, true);

            }
            if (data.Length >= 544)
            {
                //专用透传
                com.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref offset, true);
                com.DataCache = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref offset, true));
                com.DataCacheVisibility = Visibility.Visible;

                com.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref offset, true));
                com.RegisterType = DeviceDataParse.ReadInt32(data, ref offset, true);
                com.RegisterLength = DeviceDataParse.ReadInt32(data, ref offset, true);
                int regLen = 40;
                // All 40 register bytes are consumed before RegisterLength trims regLen.
                // HeadTimeOut and the ints after it therefore always start at offset 532, whatever
                // the length field says.
                byte[] bytes = DeviceDataParse.ReadBytes(data, ref offset, regLen);
                if (com.RegisterLength < regLen)
                {
                    regLen = com.RegisterLength;
                }

                // A negative RegisterLength is clamped to 0, which gives an empty string. If
                // decoding still throws, the exception is swallowed and RegisterData keeps a new
                // ComParameters' value.
                try
                {
                    if (regLen < 0)
                    {
                        regLen = 0;
                    }
                    if (com.RegisterType == (int)eKeeplivePackType.HEX)
                    {
                        com.RegisterData = BitConverter.ToString(bytes, 0, regLen).Replace("-", " ");
                    }
                    else
                    {
                        com.RegisterData = Encoding.ASCII.GetString(bytes, 0, regLen);
                    }
                }
                catch
                {
                }
                // ComParamToBytes appends the three timing ints only while this is Visible, so a
                // port decoded here is written back as a full 544-byte block.
                com.ExtParamVisible = Visibility.Visible;

                com.HeadTimeOut = DeviceDataParse.ReadInt32(data, ref offset, true);
                com.AliveTime = DeviceDataParse.ReadInt32(data, ref offset, true);
                com.CacheValidTime = DeviceDataParse.ReadInt32(data, ref offset, true);
            }
        }

        /// <summary>
        /// Sends the network block first, then each port block in order, and stops at the first
        /// failed send; blocks already sent are not resent. The final boolean is true only for the
        /// last port's block.
        /// </summary>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            byte[] sendata = NetParamToBytes(obj);
            if (!SetC2000SettingByIndex(obj.MAC, sendata, 0, 2000, 0, false))
            {
                return false;
            }
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                sendata = ComParamToBytes(obj, i);
                if (!SetC2000SettingByIndex(obj.MAC, sendata, i + 1, 2000, 0, i == obj.ComList.Length - 1))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the network block in the layout NetParamFromBytes reads, starting with index 0.
        /// </summary>
        private byte[] NetParamToBytes(BaseDeviceObject obj)
        {
            List<byte> bytes = new List<byte>();
            //index 
            bytes.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.Int32_T, true, 0, 1));

            bytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.Int32_T, true, 0, 1));
            bytes.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            bytes.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            bytes.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            bytes.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));


            bytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.Int32_T, true, 0, 1));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.Int32_T, true, 0, 1));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.Int32_T, true, 0, 1));

            // KeepliveToBytes converts the pack text according to its type; the result is
            // truncated to 40 bytes and zero-padded. The copied length is written ahead of the
            // buffer, so a 50-byte pack is sent as length 40 and reads back as 40 bytes.
            byte[] packData = new byte[40];//承载数据数组为40字节
            byte[] data = BaseDeviceObject.KeepliveToBytes((int)obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int len = data.Length;
            if (len > packData.Length)
            {
                len = packData.Length;
            }
            Array.Copy(data, packData, len);
            //心跳包长度
            bytes.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.Int32_T, true, 0, 1));
            bytes.AddRange(packData);

            return bytes.ToArray();
        }

        /// <summary>
        /// Builds one port block with index comIndex+1, matching ComParamFromBytes field for field,
        /// including the four zero reserve words.
        /// </summary>
        private byte[] ComParamToBytes(BaseDeviceObject obj, int comIndex)
        {
            List<byte> bytes = new List<byte>();

            //index 
            bytes.AddRange(DeviceDataParse.ObjectToBytes(comIndex + 1, FieldType.Int32_T, true, 0, 1));

            ComParameters com = obj.ComList[comIndex];
            //Baudrate
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.Baudrate, FieldType.Int32_T, true, 0, 1));
            //Databit
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.Databit, FieldType.Int32_T, true, 0, 1));
            //Parity
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.Parity, FieldType.Int32_T, true, 0, 1));
            //Stopbit
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.Stopbit, FieldType.Int32_T, true, 0, 1));
            //flowctrl
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.FlowCtrl, FieldType.Int32_T, true, 0, 1));
            //IntervalTimeout
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.IntervalTimeout, FieldType.UInt32_T, true, 0, 1));
            //MaxFrameLength
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.MaxFrameLength, FieldType.UInt32_T, true, 0, 1));
            //reserve
            bytes.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt32_T, true, 0, 1));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt32_T, true, 0, 1));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt32_T, true, 0, 1));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt32_T, true, 0, 1));

            //work mode
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.WorkMode, FieldType.Int32_T, true, 0, 1));

            for (int i = 0; i < 6; i++)
            {
                int index = comIndex * 6 + i;
                SocketParameters socket = obj.SocketList[index];
                // The three shared socket ints appear once per block, ahead of socket 0's peer
                // data, and are taken from socket 0 only; changes made on sockets 1 to 5 are not
                // sent.
                if (i == 0)
                {
                    //LocalPort
                    bytes.AddRange(DeviceDataParse.ObjectToBytes(socket.WorkMode, FieldType.Int32_T, true, 0, 1));
                    //BasePort
                    bytes.AddRange(DeviceDataParse.ObjectToBytes(socket.LocalPort, FieldType.Int32_T, true, 0, 1));
                    //UseSocket
                    bytes.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(socket.UseSocket)), FieldType.Int32_T, true, 0, 1));

                }
                // The width of 64 matches the peer-name field that ComParamFromBytes reads.
                bytes.AddRange(DeviceDataParse.StringToBytes(socket.PeerName, 64, true));
                bytes.AddRange(DeviceDataParse.ObjectToBytes(socket.PeerPort, FieldType.Int32_T, true, 0, 1));
            }

            //专用透传
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.ComForwardingMode, FieldType.Int32_T, true, 0, 1));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(com.DataCache), FieldType.Int32_T, true, 0, 1));

            bytes.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(com.RegisterSwitch), FieldType.Int32_T, true, 0, 1));
            bytes.AddRange(DeviceDataParse.ObjectToBytes(com.RegisterType, FieldType.Int32_T, true, 0, 1));

            // Register data follows the keep-alive rule: up to 40 bytes, zero-padded, preceded by
            // the copied length.
            byte[] regData = new byte[40];
            byte[] data = BaseDeviceObject.RegisterToBytes(com.RegisterType, com.RegisterData);
            int len = data.Length;
            if (len > regData.Length)
            {
                len = regData.Length;
            }
            Array.Copy(data, regData, len);
            bytes.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.Int32_T, true, 0, 1));
            bytes.AddRange(regData);

            // Without the extended flag the block ends at 532 bytes instead of 544.
            if (com.ExtParamVisible == Visibility.Visible)
            {
                bytes.AddRange(DeviceDataParse.ObjectToBytes(com.HeadTimeOut, FieldType.Int32_T, true, 0, 1));
                bytes.AddRange(DeviceDataParse.ObjectToBytes(com.AliveTime, FieldType.Int32_T, true, 0, 1));
                bytes.AddRange(DeviceDataParse.ObjectToBytes(com.CacheValidTime, FieldType.Int32_T, true, 0, 1));
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// A status request carries only a 4-byte index: 0 for the network block, n for port n.
        /// </summary>
        private byte[] GetRequestData(int index)
        {
            byte[] sendata = DeviceDataParse.ObjectToBytes(index, FieldType.Int32_T, true, 0, 1);
            return sendata;
        }

        /// <summary>
        /// Status reads replace NetWorkList[0] and every ComList and SocketList entry with new
        /// objects. Settings such as keep-alive and register data are therefore reset on obj after
        /// this call.
        /// </summary>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            //net
            int recvlen = 20;
            // Network status is the index plus four IPv4 words, 20 bytes in all.
            byte[] data = GetC2000StatusData(obj.MAC, recvlen, 2000, GetRequestData(0), 0);
            if (data == null || data.Length != recvlen)
            {
                return false;
            }
            NetStatusParamFromBytes(data, obj);

            recvlen = 120;
            if (DeviceSettingManager.Singleton.VersionCompare("4.0.75.0", obj.Version))
            {
                recvlen = 124;
            }

            //com
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // Unlike GetParam, there is no index check and no retry. A bad reply fails the
                // call and leaves earlier ports already overwritten.
                data = GetC2000StatusData(obj.MAC, recvlen, 2000, GetRequestData(i + 1), 0);
                if (data == null || data.Length != recvlen)
                {
                    return false;
                }
                ComStatusParamFromBytes(data, obj, i);
                Thread.Sleep(10);
            }

            return true;
        }

        private void NetStatusParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            int offset = 4;
            obj.NetWorkList[0] = new NetWorkParameters();

            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
        }

        /// <summary>
        /// Status layout: index, eight line ints (32), work mode, one or two shared socket ints,
        /// the inverted use-socket flag, then six sockets of status, IPv4 peer and port at 12 bytes
        /// each, so 4+32+4+4+4+72 = 120, or 124 with the extra int.
        /// </summary>
        private void ComStatusParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            int offset = 4;
            obj.ComList[comIndex] = new ComParameters();

            //Com index
            obj.ComList[comIndex].ComIndex = comIndex;
            //Baudrate
            obj.ComList[comIndex].Baudrate = DeviceDataParse.ReadInt32(data, ref offset, true);
            //Databit
            obj.ComList[comIndex].Databit = DeviceDataParse.ReadInt32(data, ref offset, true);
            //Parity
            obj.ComList[comIndex].Parity = DeviceDataParse.ReadInt32(data, ref offset, true);
            //Stopbit
            obj.ComList[comIndex].Stopbit = DeviceDataParse.ReadInt32(data, ref offset, true);
            //FlowCtrl
            obj.ComList[comIndex].FlowCtrl = DeviceDataParse.ReadInt32(data, ref offset, true);
            //FlowCtrlStatus
            obj.ComList[comIndex].FlowCtrlStatus = DeviceDataParse.ReadInt32(data, ref offset, true);
            //IntervalTimeout
            obj.ComList[comIndex].IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref offset, true);
            //MaxFrameLength
            obj.ComList[comIndex].MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref offset, true);

            //work mode
            obj.ComList[comIndex].WorkMode = DeviceDataParse.ReadInt32(data, ref offset, true);

            int tempLocalPort = DeviceDataParse.ReadInt32(data, ref offset, true);
            int localPort = 0;
            // Only 124-byte replies carry the second int. For 120-byte replies LocalPort stays 0
            // and the use-socket flag is read from offset 44 instead of 48.
            if (data.Length >= 124)
            {
                localPort = DeviceDataParse.ReadInt32(data, ref offset, true);
            }
            int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref offset, true)));
            for (int j = 0; j < 6; j++)
            {
                int index = comIndex * 6 + j;
                obj.SocketList[index] = new SocketParameters();
                SocketParameters socket = obj.SocketList[index];
                socket.ComIndex = comIndex;
                socket.WorkMode = tempLocalPort;
                socket.LocalPort = localPort;
                socket.UseSocket = useSocket;

                int status = DeviceDataParse.ReadInt32(data, ref offset, true);
                // Only a status of exactly 1 shows as connected; any other value shows as not
                // connected. Both are localized text.
                if (status == 1)
                {
                    socket.ConnectionStatus = MultiLanguageHelper.GetMultiLanguage("Common.Connected");
                }
                else
                {
                    socket.ConnectionStatus = MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");
                }
                // Here the peer is a 4-byte IPv4 word, not the 64-byte name used in the settings
                // block.
                socket.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
                socket.PeerPort = DeviceDataParse.ReadInt32(data, ref offset, true);

            }
        }
    }
}
