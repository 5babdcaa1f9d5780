/*
 * Reads and writes the configuration and status of a networked serial device that has one network
 * block and one block per serial port, each port carrying six socket entries. GetParam and
 * GetStatusParam fetch one block per index, 0 for the network and i + 1 for port i, and parse
 * fixed byte offsets into obj.NetWorkList[0], obj.ComList and obj.SocketList. SetParam serializes
 * the same layouts back in the same index order. The sockets of port i occupy SocketList slots i *
 * 6 to i * 6 + 5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanraBex.Entity;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// D2CJ08B06K23datacollector
    /// </summary>
    public class D2CJ08B06K23Handler : BaseSettingHandler
    {
        public D2CJ08B06K23Handler()
        {
            ModelId = 4370;

            // 472 matches the per-port setting block that ComParamFromBytes parses and
            // ComParamToBytes builds.
            SettingDataLength = 472;
            StatusDataLength = 132;
        }
        #region 配置

        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
                return false;

            // The network block is 112 bytes: a 4-byte leading index, UseStaticIP, four IPv4
            // words, ModbusID, ModbusPort, ServerPort, a 64-byte ServerIP, then ModbusMode, a
            // reserved word and the auto-upload flag, so 4 + 4 + 16 + 12 + 64 + 12 = 112.
            int length = 112;
            byte[] buffer = GetC2000SettingByIndex(obj.MAC, length);//网络参数
            if (buffer == null || buffer.Length != length)
                return false;
            NetParamFromBytes(buffer, obj);

            length = 472;
            // Each port block starts with its 1-based port number, and a reply is accepted only
            // when that number equals i + 1, with up to three attempts 200 ms apart. If all three
            // carry another number, ComList[i] keeps its previous value and the next port is read,
            // still ending in true. A null or wrong-size reply returns false at once.
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    buffer = GetC2000SettingByIndex(obj.MAC, length, i + 1);//端口参数
                    if (buffer == null || buffer.Length != length)
                        return false;
                    int pos = 0;
                    int port = DeviceDataParse.ReadInt32(buffer, ref pos);
                    if (port == i + 1)
                    {
                        ComParamFromBytes(buffer, obj, i);
                        break;
                    }
                    System.Threading.Thread.Sleep(200);
                }
            }
            return true;
        }
        private void NetParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            // Offset 4 skips the leading index word, which NetParamToBytes writes as 0.
            int pos = 4;
            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].UseStaticIP = DeviceDataParse.ReadInt32(data, ref pos);
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].ModbusID = DeviceDataParse.ReadInt32(data, ref pos);
            obj.NetWorkList[0].ModbusPort = DeviceDataParse.ReadInt32(data, ref pos);
            obj.NetWorkList[0].ServerPort = DeviceDataParse.ReadInt32(data, ref pos);
            obj.NetWorkList[0].ServerIP = DeviceDataParse.ReadString(data, ref pos, 64);
            obj.NetWorkList[0].ModbusMode = DeviceDataParse.ReadInt32(data, ref pos);
            // Reserved word, read only to move pos on to the auto-upload flag.
            uint reserver = DeviceDataParse.ReadUInt32(data, ref pos);
            // Only the value 1 counts as enabled; both AutoUpload and IsAutoUpload get it, and
            // NetParamToBytes writes back IsAutoUpload.
            obj.NetWorkList[0].AutoUpload = DeviceDataParse.ReadUInt32(data, ref pos) == 1;
            obj.NetWorkList[0].IsAutoUpload = obj.NetWorkList[0].AutoUpload;
        }
        private void ComParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            // After the 4-byte port number come seven serial words (offset 32), 16 skipped bytes
            // (48), WorkMode (52), then a second work mode, the local port and a socket flag
            // shared by all six sockets (64), then six 68-byte peer entries, ending at 64 + 408 =
            // 472.
            int pos = 4;
            obj.ComList[comIndex] = new ComParameters();
            ComParameters com = obj.ComList[comIndex];
            com.ComIndex = comIndex;
            com.Baudrate = DeviceDataParse.ReadInt32(data, ref pos);
            com.Databit = DeviceDataParse.ReadInt32(data, ref pos);
            com.Parity = DeviceDataParse.ReadInt32(data, ref pos);
            com.Stopbit = DeviceDataParse.ReadInt32(data, ref pos);
            com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref pos);
            com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref pos);
            com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref pos);
            // Skips the four words that ComParamToBytes writes as zero.
            pos += 4 * 4;
            com.WorkMode = DeviceDataParse.ReadInt32(data, ref pos);

            int workMode = DeviceDataParse.ReadInt32(data, ref pos);
            int localPort = DeviceDataParse.ReadInt32(data, ref pos);
            // The device stores this flag inverted: a nonzero value gives UseSocket 0 and zero
            // gives 1. ComParamToBytes inverts it again when writing.
            int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref pos)));

            //socket
            for (int i = 0; i < 6; i++)
            {
                // Port 0 fills slots 0 to 5, port 1 slots 6 to 11, and so on, so SocketList needs
                // at least ComList.Length * 6 entries.
                int socketIndex = comIndex * 6 + i;
                obj.SocketList[socketIndex] = new SocketParameters();
                SocketParameters socket = obj.SocketList[socketIndex];
                socket.ComIndex = comIndex;
                socket.WorkMode = workMode;
                socket.LocalPort = localPort;
                socket.UseSocket = useSocket;
                socket.PeerName = DeviceDataParse.ReadString(data, ref pos, 64);
                socket.PeerPort = DeviceDataParse.ReadInt32(data, ref pos);
            }
        }

        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
                return false;

            //网络参数
            byte[] buffer = NetParamToBytes(obj);
            // Index 0 carries the network block; the last argument is true only for the final port
            // write below.
            if (!SetC2000SettingByIndex(obj.MAC, buffer, 0, 2000, 0, false))
                return false;
            //端口参数
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                buffer = ComParamToBytes(obj, i);
                if (!SetC2000SettingByIndex(obj.MAC, buffer, i + 1, 2000, 0, i == obj.ComList.Length - 1))
                    return false;
            }
            return true;
        }
        private byte[] NetParamToBytes(BaseDeviceObject obj)
        {
            List<byte> list = new List<byte>();
            // Leading index word 0, which NetParamFromBytes skips at offset 4; the other fields
            // follow the order NetParamFromBytes reads them in.
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.INT32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.INT32, true));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].ModbusID, FieldType.UINT32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].ModbusPort, FieldType.INT32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].ServerPort, FieldType.INT32, true));
            list.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].ServerIP, 64, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].ModbusMode, FieldType.UINT32, true));
            // Reserved word, always written as 0.
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UINT32, true));

            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].IsAutoUpload ? 1 : 0, FieldType.UINT32, true));//自动上送参数
            return list.ToArray();
        }
        private byte[] ComParamToBytes(BaseDeviceObject obj, int comIndex)
        {
            List<byte> list = new List<byte>();
            list.AddRange(DeviceDataParse.ObjectToBytes(comIndex + 1, FieldType.INT32, true));//端口序号 从1开始
            ComParameters com = obj.ComList[comIndex];
            list.AddRange(DeviceDataParse.ObjectToBytes(com.Baudrate, FieldType.INT32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(com.Databit, FieldType.INT32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(com.Parity, FieldType.INT32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(com.Stopbit, FieldType.INT32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(com.FlowCtrl, FieldType.INT32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(com.IntervalTimeout, FieldType.UINT32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(com.MaxFrameLength, FieldType.UINT32, true));
            // These four zero words fill the 16 bytes that ComParamFromBytes skips.
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UINT32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UINT32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UINT32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UINT32, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(com.WorkMode, FieldType.INT32, true));

            for (int i = 0; i < 6; i++)
            {
                int socketIndex = comIndex * 6 + i;
                SocketParameters socket = obj.SocketList[socketIndex];
                // The shared work mode, local port and inverted socket flag are taken from the
                // port's first socket only, so changes to those fields on sockets 1 to 5 are not
                // sent.
                if (i == 0)
                {
                    list.AddRange(DeviceDataParse.ObjectToBytes(socket.WorkMode, FieldType.INT32, true));
                    list.AddRange(DeviceDataParse.ObjectToBytes(socket.LocalPort, FieldType.INT32, true));
                    list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(socket.UseSocket)), FieldType.INT32, true));
                }
                // Each socket adds 68 bytes, a 64-byte peer name plus its port; with the 64-byte
                // header this gives 64 + 6 * 68 = 472 bytes per port.
                list.AddRange(DeviceDataParse.StringToBytes(socket.PeerName, 64, true));
                list.AddRange(DeviceDataParse.ObjectToBytes(socket.PeerPort, FieldType.INT32, true));
            }
            return list.ToArray();
        }

        /// <summary>
        /// 请求数据
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private byte[] GetRequestData(int index)
        {
            // The index selects the block: 0 asks for network status and i + 1 for the status of
            // port i, matching the setting indexes.
            byte[] result = DeviceDataParse.ObjectToBytes(index, FieldType.INT32, true);
            return result;
        }
        /// <summary>
        /// 获取状态数据
        /// </summary>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (obj == null)
                return false;

            // 20 bytes: a 4-byte leading word and then four IPv4 words, which
            // NetStatusParamFromBytes parses.
            int length = 20;
            byte[] buffer = GetC2000StatusData(obj.MAC, length, 2000, GetRequestData(0), 0);//网络参数
            if (buffer == null || buffer.Length != length)
                return false;
            NetStatusParamFromBytes(buffer, obj);

            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // 120 bytes: a 4-byte leading word, nine port words (offset 40), the shared work
                // mode and socket flag (48), then six 12-byte socket entries of connection status,
                // peer address and peer port, so 48 + 72 = 120.
                length = 120;
                buffer = GetC2000StatusData(obj.MAC, length, 2000, GetRequestData(i + 1), 0);//请求端口状态参数
                if (buffer == null || buffer.Length != length)
                    return false;
                ComStatusParamFromBytes(buffer, obj, i);
                // A 10 ms pause separates port requests; any null or wrong-size reply stops the
                // loop with false.
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }
        private void NetStatusParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            int pos = 4;
            // NetWorkList[0] is replaced, so fields outside this status block, such as ServerIP or
            // ModbusID, fall back to the defaults of a new NetWorkParameters.
            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
        }
        private void ComStatusParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            int pos = 4;
            // ComList[comIndex] is replaced too, so only the fields read below carry device values
            // afterwards.
            obj.ComList[comIndex] = new ComParameters();
            ComParameters com = obj.ComList[comIndex];
            com.ComIndex = comIndex;
            com.Baudrate = DeviceDataParse.ReadInt32(data, ref pos);
            com.Databit = DeviceDataParse.ReadInt32(data, ref pos);
            com.Parity = DeviceDataParse.ReadInt32(data, ref pos);
            com.Stopbit = DeviceDataParse.ReadInt32(data, ref pos);
            com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref pos);
            com.FlowCtrlStatus = DeviceDataParse.ReadInt32(data, ref pos);
            com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref pos);
            com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref pos);
            com.WorkMode = DeviceDataParse.ReadInt32(data, ref pos);

            int workMode = DeviceDataParse.ReadInt32(data, ref pos);
            // Unlike the setting block, the status socket flag is stored as is, without inversion.
            int useSocket = DeviceDataParse.ReadInt32(data, ref pos);

            for (int i = 0; i < 6; i++)
            {
                int socketIndex = comIndex * 6 + i;
                obj.SocketList[socketIndex] = new SocketParameters();
                SocketParameters socket = obj.SocketList[socketIndex];
                socket.ComIndex = comIndex;
                socket.WorkMode = workMode;
                socket.UseSocket = useSocket;
                int connect_status = DeviceDataParse.ReadInt32(data, ref pos);
                // Only 1 maps to the localized connected text; any other value gives the
                // not-connected text.
                socket.ConnectionStatus = connect_status == 1 ? MultiLanguageHelper.GetMultiLanguage("Common.Connected") : MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");
                // Here the peer is a 4-byte address turned into an IP string, not the 64-byte name
                // of the setting block.
                socket.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, true));
                socket.PeerPort = DeviceDataParse.ReadInt32(data, ref pos);
            }
        }
        #endregion
    }

}
