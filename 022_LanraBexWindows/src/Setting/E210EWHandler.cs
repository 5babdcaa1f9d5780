/*
 * Converts one device model's settings block between raw bytes and the network, socket and COM
 * parameter objects of a BaseDeviceObject. GetParam fetches the block with GetC2000SettingV2 and
 * decodes it with SettingFromBytes. SetParam encodes with SettingToBytes and sends with
 * SetC2000SettingV2 in big-endian mode. Both routines walk the same field order and widths, so a
 * field added, removed or resized in one must change at the same place in the other, or every
 * later field shifts. Both GetParam and a successful GetStatusParam attach the fixed baud-rate
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LanraBex.Entity;
using LanraBex.DeviceAPI;

namespace LanraBex.Windows.Setting
{
    public class E210EWHandler : BaseSettingHandler
    {
        /// <summary>
        /// The 524 given as SettingDataLength is also the threshold SettingFromBytes uses to decide
        /// whether the Wi-Fi extension fields are present.
        /// </summary>
        public E210EWHandler()
        {
            this.ModelId = 787;
            this.SettingDataLength = 524;
            this.StatusDataLength = 144;
        }

        /// <summary>
        /// Returns false without touching obj when obj is null or the fetch yields no data;
        /// otherwise it fills obj in place and returns true.
        /// </summary>
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
                return false;
            byte[] data = this.GetC2000SettingV2(obj.MAC, 2000);
            if (data == null)
                return false;
            SettingFromBytes(data, obj);
            obj.BaudrateList = GetBaudrateList();
            return true;
        }

        /// <summary>
        /// Every DeviceDataParse read advances startPos by the bytes it consumed, so the order of
        /// these statements defines the layout. Reading starts at offset 4, skipping the slot where
        /// SettingToBytes puts the verify password.
        /// </summary>
        private void SettingFromBytes(byte[] data, BaseDeviceObject obj)
        {
            int startPos = 4;

            NetWorkParameters netPara = new NetWorkParameters();
            netPara.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startPos));
            netPara.LocalPort = DeviceDataParse.ReadInt32(data, ref startPos);
            netPara.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startPos));
            netPara.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startPos));
            // The device flag is inverted relative to UseStaticIP: a stored 1 gives UseStaticIP 0,
            // and a stored 0 gives 1. SettingToBytes applies the same inversion on the way back.
            netPara.UseStaticIP = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref startPos)));
            netPara.ServerIP = DeviceDataParse.ReadString(data, ref startPos, 64);
            netPara.ServerPort = DeviceDataParse.ReadInt32(data, ref startPos);
            netPara.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startPos));
            netPara.WorkMode = DeviceDataParse.ReadUInt32(data, ref startPos);
            // Only an exact 1 counts as enabled; SettingToBytes writes back 1 or 0.
            netPara.AutoUpload = (DeviceDataParse.ReadInt16(data, ref startPos) == 1);
            netPara.DeviceID = DeviceDataParse.ReadUInt16(data, ref startPos);
            obj.Name = DeviceDataParse.ReadString(data, ref startPos, 20);
            obj.NetWorkList[0] = netPara;

            // Sockets are split evenly across COM ports. For example, 4 sockets and 2 ports give
            // perLength 2, and port 1 owns sockets 2 and 3. Each port's record holds a shared work
            // mode and local port, then perLength pairs of 64-byte peer name and port, then an
            // inverted use flag, then the serial settings.
            int perLength = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                int workMode = DeviceDataParse.ReadInt32(data, ref startPos);
                int localPort = DeviceDataParse.ReadInt32(data, ref startPos);
                for (int j = 0; j < perLength; j++)
                {
                    SocketParameters socketPara = new SocketParameters();
                    socketPara.ComIndex = i;
                    socketPara.WorkMode = workMode;
                    socketPara.LocalPort = localPort;
                    socketPara.PeerName = DeviceDataParse.ReadString(data, ref startPos, 64);
                    socketPara.PeerPort = DeviceDataParse.ReadInt32(data, ref startPos);

                    obj.SocketList[i * perLength + j] = socketPara;
                }
                // One inverted use flag per port is copied onto every socket of that port, so the
                // sockets of a port cannot differ here.
                int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref startPos)));
                for (int j = 0; j < perLength; j++)
                {
                    obj.SocketList[i * perLength + j].UseSocket = useSocket;
                }

                ComParameters comPara = new ComParameters();
                comPara.ComIndex = i;
                comPara.Baudrate = DeviceDataParse.ReadInt32(data, ref startPos);
                comPara.Databit = DeviceDataParse.ReadInt32(data, ref startPos);
                comPara.Parity = DeviceDataParse.ReadInt32(data, ref startPos);
                comPara.Stopbit = DeviceDataParse.ReadInt32(data, ref startPos);
                comPara.FlowCtrl = DeviceDataParse.ReadInt32(data, ref startPos);
                comPara.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref startPos);
                comPara.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref startPos);
                // These 16 bytes are skipped unread; SettingToBytes writes 16 zero bytes at the
                // same position.
                startPos+=16;
                comPara.WorkMode = DeviceDataParse.ReadInt16(data, ref startPos);
                comPara.ComForwardingMode = DeviceDataParse.ReadInt16(data, ref startPos);

                obj.ComList[i] = comPara;
            }

            netPara.NetWorkType = DeviceDataParse.ReadInt32(data, ref startPos);
            netPara.APChannel = DeviceDataParse.ReadInt32(data, ref startPos);
            netPara.APSSID = DeviceDataParse.ReadString(data, ref startPos, 32);
            netPara.APPwd = DeviceDataParse.ReadString(data, ref startPos, 64);
            netPara.STASSID = DeviceDataParse.ReadString(data, ref startPos, 32);
            netPara.STAPwd = DeviceDataParse.ReadString(data, ref startPos, 64);
            // A block longer than 524 bytes carries Wi-Fi DHCP, IP, mask and gateway.
            // CanSetSTAExtParam records that, so SettingToBytes writes these four fields back only
            // for devices that sent them.
            if (data.Length > 524)
            {
                netPara.CanSetSTAExtParam = true;
                netPara.WIFIDHCP = DeviceDataParse.ReadUInt32(data, ref startPos);
                netPara.WIFIIP = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startPos));
                netPara.WIFIMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startPos));
                netPara.WIFIGate = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref startPos));
            }
            netPara.RegisterData = DeviceDataParse.ReadString(data, ref startPos, 20);
            netPara.CanSetKeeplive = true;
            netPara.KeepliveSwitch = DeviceDataParse.ReadUInt16(data, ref startPos);
            netPara.KeepPackType = DeviceDataParse.ReadUInt16(data, ref startPos);
            netPara.KeepliveTime = DeviceDataParse.ReadUInt32(data, ref startPos);
            netPara.KeepPackLen = DeviceDataParse.ReadUInt32(data, ref startPos);
            // At most 40 keepalive bytes are taken, fewer when the stored length is smaller. For
            // example, KeepPackLen 6 reads 6 bytes, and KeepPackLen 100 reads 40.
            int maxKeeplivePackLen = 40;
            if (netPara.KeepPackLen < maxKeeplivePackLen)
                maxKeeplivePackLen = (int)netPara.KeepPackLen;
            byte[] keeplivePack = DeviceDataParse.ReadBytes(data, ref startPos, maxKeeplivePackLen);
            // Type 0 shows the bytes as spaced hex text, such as "01 0A FF"; any other type
            // decodes them as ASCII.
            if (netPara.KeepPackType == 0)
            {
                netPara.KeeplivePack = System.BitConverter.ToString(keeplivePack).Replace("-", " ");
            }
            else
            {
                netPara.KeeplivePack = System.Text.Encoding.ASCII.GetString(keeplivePack);
            }
        }

        /// <summary>
        /// Only the verify password is forced to big-endian in the encoded block; the send itself
        /// is also made with bigEndian set.
        /// </summary>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
                return false;
            byte[] setParamValue = this.SettingToBytes(obj, true);
            return this.SetC2000SettingV2(obj.MAC, setParamValue, bigEndian: true);
        }

        /// <summary>
        /// Produces the same field sequence SettingFromBytes reads, starting with the 4-byte
        /// password slot that the reader skips. passwordBigEndian affects only that first field.
        /// </summary>
        private byte[] SettingToBytes(BaseDeviceObject obj, bool passwordBigEndian = false)
        {
            List<byte> dataList = new List<byte>();

            if (passwordBigEndian)
                dataList.AddRange(obj.VerifyPassword.ObjectToBytes(FieldType.UInt, bigEndian: true));
            else
                dataList.AddRange(obj.VerifyPassword.ObjectToBytes(FieldType.UInt));
            dataList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            dataList.AddRange(obj.NetWorkList[0].LocalPort.ObjectToBytes(FieldType.UInt));
            dataList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            dataList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            dataList.AddRange(Convert.ToInt32(!Convert.ToBoolean(obj.NetWorkList[0].UseStaticIP)).ObjectToBytes(FieldType.Int));
            dataList.AddRange(obj.NetWorkList[0].ServerIP.StringToBytes(64, true));
            dataList.AddRange(obj.NetWorkList[0].ServerPort.ObjectToBytes(FieldType.Int));
            dataList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            dataList.AddRange(obj.NetWorkList[0].WorkMode.ObjectToBytes(FieldType.UInt));
            dataList.AddRange((obj.NetWorkList[0].AutoUpload ? 1 : 0).ObjectToBytes(FieldType.UShort));
            dataList.AddRange(obj.NetWorkList[0].DeviceID.ObjectToBytes(FieldType.UShort));
            dataList.AddRange(obj.Name.StringToBytes(20, true));

            // Per-port work mode, local port and use flag are taken from the first socket of each
            // group, matching the parser, which gives every socket in a group the same values.
            int perLength = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                dataList.AddRange(obj.SocketList[i * perLength].WorkMode.ObjectToBytes(FieldType.Int));
                dataList.AddRange(obj.SocketList[i * perLength].LocalPort.ObjectToBytes(FieldType.Int));
                for (int j = 0; j < perLength; j++)
                {
                    // Each peer name occupies a fixed 64 bytes so the per-socket stride stays
                    // constant.
                    dataList.AddRange(obj.SocketList[i * perLength + j].PeerName.ObjectToBytes(FieldType.String, fixedByteCount: 64));
                    dataList.AddRange(obj.SocketList[i * perLength + j].PeerPort.ObjectToBytes(FieldType.Int));
                }
                dataList.AddRange(Convert.ToInt32(!Convert.ToBoolean(obj.SocketList[i * perLength].UseSocket)).ObjectToBytes(FieldType.Int));
                dataList.AddRange(obj.ComList[i].Baudrate.ObjectToBytes(FieldType.Int));
                dataList.AddRange(obj.ComList[i].Databit.ObjectToBytes(FieldType.Int));
                dataList.AddRange(obj.ComList[i].Parity.ObjectToBytes(FieldType.Int));
                dataList.AddRange(obj.ComList[i].Stopbit.ObjectToBytes(FieldType.Int));
                dataList.AddRange(obj.ComList[i].FlowCtrl.ObjectToBytes(FieldType.Int));
                dataList.AddRange(obj.ComList[i].IntervalTimeout.ObjectToBytes(FieldType.UInt));
                dataList.AddRange(obj.ComList[i].MaxFrameLength.ObjectToBytes(FieldType.UInt));
                dataList.AddRange(new byte[16]);
                dataList.AddRange(obj.ComList[i].WorkMode.ObjectToBytes(FieldType.UShort));
                dataList.AddRange(obj.ComList[i].ComForwardingMode.ObjectToBytes(FieldType.UShort));
            }

            dataList.AddRange(obj.NetWorkList[0].NetWorkType.ObjectToBytes(FieldType.Int));
            dataList.AddRange(obj.NetWorkList[0].APChannel.ObjectToBytes(FieldType.Int));
            dataList.AddRange(obj.NetWorkList[0].APSSID.StringToBytes(32, true));
            dataList.AddRange(obj.NetWorkList[0].APPwd.StringToBytes(64, true));
            dataList.AddRange(obj.NetWorkList[0].STASSID.StringToBytes(32, true));
            dataList.AddRange(obj.NetWorkList[0].STAPwd.StringToBytes(64, true));
            // Emitted only when the parsed block had the extension, keeping the written length
            // consistent with what the device sent.
            if (obj.NetWorkList[0].CanSetSTAExtParam)
            {
                dataList.AddRange(obj.NetWorkList[0].WIFIDHCP.ObjectToBytes(FieldType.Int));
                dataList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].WIFIIP));
                dataList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].WIFIMask));
                dataList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].WIFIGate));
            }
            // RegisterData is GB2312-encoded into a fixed 20-byte field: longer text is cut to its
            // first 20 bytes, and shorter text is zero-padded.
            byte[] sourceRegisterPack = System.Text.Encoding.GetEncoding("GB2312").GetBytes(obj.NetWorkList[0].RegisterData);
            byte[] registerPack = new byte[20];
            if (sourceRegisterPack.Length > registerPack.Length)
                Array.Copy(sourceRegisterPack, 0, registerPack, 0, registerPack.Length);
            else
                Array.Copy(sourceRegisterPack, 0, registerPack, 0, sourceRegisterPack.Length);
            dataList.AddRange(registerPack);
            dataList.AddRange(obj.NetWorkList[0].KeepliveSwitch.ObjectToBytes(FieldType.UShort));
            dataList.AddRange(obj.NetWorkList[0].KeepPackType.ObjectToBytes(FieldType.UShort));
            dataList.AddRange(obj.NetWorkList[0].KeepliveTime.ObjectToBytes(FieldType.UInt));
            // The keepalive payload is converted according to its type, clipped to 40 bytes and
            // zero-padded to 40. It is preceded by its clipped length, which SettingFromBytes
            // later reads back as KeepPackLen. For example, a 6-byte payload writes 6, then those
            // 6 bytes, then 34 zeros.
            byte[] keeplivePack = new byte[40];
            byte[] keeplivePackByte = BaseDeviceObject.KeepliveToBytes(obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int keeplivePackByteLength = keeplivePackByte.Length;
            if (keeplivePackByteLength > keeplivePack.Length)
                keeplivePackByteLength = keeplivePack.Length;
            Array.Copy(keeplivePackByte, keeplivePack, keeplivePackByteLength);
            dataList.AddRange(keeplivePackByteLength.ObjectToBytes(FieldType.Int));
            dataList.AddRange(keeplivePack);

            return dataList.ToArray();
        }

        /// <summary>
        /// The baud-rate list is attached only when the base status read succeeds; on failure obj's
        /// list is left as it was.
        /// </summary>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            bool result = base.GetStatusParam(obj);
            if (result)
                obj.BaudrateList = GetBaudrateList();
            return result;
        }

        /// <summary>
        /// Builds a new list on each call with 21 entries from 1200 to 1500000. Each key is the
        /// numeric rate and each value its display text.
        /// </summary>
        private List<KeyValuePair<int, string>> GetBaudrateList()
        {
            return new List<KeyValuePair<int, string>>() { new KeyValuePair<int, string>(1200,"1200"),
                                                new KeyValuePair<int, string>(2400,"2400"),
                                                new KeyValuePair<int, string>(4800,"4800"),
                                                new KeyValuePair<int, string>(9600,"9600"),
                                                new KeyValuePair<int, string>(14400,"14400"),
                                                new KeyValuePair<int, string>(19200,"19200"),
                                                new KeyValuePair<int, string>(38400,"38400"),
                                                new KeyValuePair<int, string>(56000,"56000"),
                                                new KeyValuePair<int, string>(57600,"57600"),
                                                new KeyValuePair<int, string>(115200,"115200"),
                                                new KeyValuePair<int, string>(128000,"128000"),
                                                new KeyValuePair<int, string>(230400,"230400"),
                                                new KeyValuePair<int, string>(256000,"256000"),
                                                new KeyValuePair<int, string>(460800,"460800"),
                                                new KeyValuePair<int, string>(500000,"500000"),
                                                new KeyValuePair<int, string>(512000,"512000"),
                                                new KeyValuePair<int, string>(600000,"600000"),
                                                new KeyValuePair<int, string>(750000,"750000"),
                                                new KeyValuePair<int, string>(921600,"921600"),
                                                new KeyValuePair<int, string>(1000000,"1000000"),
                                                new KeyValuePair<int, string>(1500000,"1500000")};
        }

    }
}
