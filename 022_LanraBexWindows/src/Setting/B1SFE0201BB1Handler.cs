/*
 * Reads and writes one device model's settings block and status, picking a binary layout from the
 * firmware version. GetParam fetches raw bytes, parses them with SettingFromBytes (or the 1004
 * variant), and then attaches the option lists the UI offers. SetParam runs the same version test,
 * so a block is written in the layout it was read in. In the newer layout each COM port owns an
 * equal slice of SocketList, and reader and writer walk that slice as i*num+j. GetStatusParam also
 * sets the shared StatusDataLength field before handing off to the base handler.
 */
namespace LanraBex.Windows.Setting
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using LanraBex.Entity;
    using WelneTro.Utility.MultiLanguage;
    using LanraBex.Windows.Common;
    
    /// <summary>
    /// B1+SFE0201BB1.
    /// </summary>
    public class B1SFE0201BB1Handler : BaseSettingHandler
    {
        /// <summary>
        /// SettingDataLength is 0x1BC (444 bytes), and StatusDataLength starts at 0x110 (272
        /// bytes). GetStatusParam later overwrites StatusDataLength for each device.
        /// </summary>
        public B1SFE0201BB1Handler()
            : base()
        {
            ModelId = 4099;
            SettingDataLength = 0x1BC;
            StatusDataLength = 0x110;
        }

        /// <summary>
        /// 从设备中读取参数
        /// </summary>
        /// <returns></returns>
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
                return false;

            // A null result means the read failed, and the object is left unchanged.
            byte[] data = GetC2000SettingV2(obj.MAC, 2000, null, -1);
            if (data == null)
                return false;

            // When VersionCompare returns true, the grouped multi-socket layout is parsed.
            // Otherwise the older layout is used.
            if (DeviceSettingManager.Singleton.VersionCompare("4.3.0.0", obj.Version))
            {
                SettingFromBytes(data, obj);
            }
            else
            {
                // 以前版本设置的参数基本没什么变化
                obj.SocketList = new SocketParameters[obj.ComList.Length];
                // SocketList was just rebuilt with one entry per COM port, so the older parser
                // fills exactly one socket per port.
                SettingFromBytes1004(data, obj);
            }

            // The option lists are assigned after parsing on both paths, so the UI always gets
            // them once a read succeeds.
            obj.BaudrateList = GetBaudrateList();
            obj.StopBitList = GetStopbitList();
            obj.DataBitList = GetDatabitList();
            obj.ComForwardingModeList = GetComForwardingModeList();

            return true;
        }

        /// <summary>
        /// Fields are read strictly in order through the shared ptr cursor. Any change here must be
        /// made in the same place in SettingToBytes.
        /// </summary>
        private void SettingFromBytes(byte[] data, BaseDeviceObject obj)
        {
            int ptr = 0;            
            NetWorkParameters net = new NetWorkParameters();
            net.UseStaticIP = DeviceDataParse.ReadInt32(data, ref ptr);
            net.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref ptr));
            net.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref ptr));
            net.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref ptr));
            net.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref ptr));
            net.CanSetKeeplive = true;
            net.KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref ptr, true);
            net.KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref ptr, true);
            net.KeepliveTime = (uint)DeviceDataParse.ReadInt32(data, ref ptr, true);
            net.KeepPackLen = (ushort)DeviceDataParse.ReadInt32(data, ref ptr, true);
            // The keepalive pack always takes a fixed 40-byte field, so ptr moves by 40 whatever
            // its real length. KeepPackLen only limits how many bytes are decoded. For example, a
            // length of 6 uses bytes 0 to 5, and a length over 40 stays capped at 40.
            int len = 40;
            byte[] packData = DeviceDataParse.ReadBytes(data, ref ptr, len);
            if (net.KeepPackLen < len)
                len = (int)net.KeepPackLen;

            // Type 0 shows the bytes as space-separated hex such as "01 0A FF". Other types decode
            // them as ASCII and trim the trailing NUL padding.
            if (net.KeepPackType == 0)
                net.KeeplivePack = BitConverter.ToString(packData, 0, len).Replace("-", " ");
            else
                net.KeeplivePack = Encoding.ASCII.GetString(packData, 0, len).Trim('\0');
            obj.NetWorkList[0] = net;

            // Gives the number of sockets per COM port by integer division. For example, 4 sockets
            // over 2 ports gives num 2, and port 1 owns SocketList[2] and [3]. ComList must be
            // non-empty, and SocketList must already be sized.
            int num = obj.SocketList.Length / obj.ComList.Length;

            for (int i = 0; i < obj.ComList.Length; i++)
            {
                ComParameters com = new ComParameters();
                com.ComIndex = i;
                com.Baudrate = DeviceDataParse.ReadInt32(data, ref ptr, true);
                com.Databit = DeviceDataParse.ReadInt32(data, ref ptr, true);
                com.Parity = DeviceDataParse.ReadInt32(data, ref ptr, true);
                com.Stopbit = DeviceDataParse.ReadInt32(data, ref ptr, true);
                com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref ptr, true);
                com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref ptr, true);
                com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref ptr, true);
                // These 16 bytes map to no field. SettingToBytes writes 16 zero bytes at the same
                // place.
                ptr += 16;
                com.WorkMode = DeviceDataParse.ReadInt32(data, ref ptr, true);

                // Work mode, local port and the socket flag are stored once per COM port. They are
                // copied onto every socket in that port's group.
                int workmode = DeviceDataParse.ReadInt32(data, ref ptr, true);
                int localport = DeviceDataParse.ReadInt32(data, ref ptr, true);
                // The stored flag is inverted. A stored 0 becomes UseSocket 1, and any nonzero
                // value becomes 0.
                int usesocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref ptr, true)));
                for (int j = 0; j < num; j++)
                {
                    SocketParameters socket = new SocketParameters();
                    socket.ComIndex = i;
                    socket.WorkMode = workmode;
                    socket.LocalPort = localport;
                    socket.UseSocket = usesocket;
                    // PeerName takes a fixed 64-byte field, followed by its 4-byte port, for each
                    // socket.
                    socket.PeerName = DeviceDataParse.ReadString(data, ref ptr, 64);
                    socket.PeerPort = DeviceDataParse.ReadInt32(data, ref ptr, true);
                    obj.SocketList[i * num + j] = socket;
                }

                com.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref ptr, true);
                com.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref ptr, true));
                com.RegisterType = DeviceDataParse.ReadInt32(data, ref ptr, true);
                com.RegisterLength = DeviceDataParse.ReadInt32(data, ref ptr, true);

                // The register data uses the same 40-byte fixed field as the keepalive pack,
                // capped by RegisterLength. Here the ASCII text is not trimmed of NULs.
                len = 40;
                packData = DeviceDataParse.ReadBytes(data, ref ptr, len);
                if (com.RegisterLength < len)
                    len = com.RegisterLength;

                if (com.RegisterType == 0)
                    com.RegisterData = BitConverter.ToString(packData, 0, len).Replace("-", " ");
                else
                    com.RegisterData = Encoding.ASCII.GetString(packData, 0, len);
                
                obj.ComList[i] = com;
            }
        }

        /// <summary>
        /// 设置参数
        /// </summary>
        /// <returns></returns>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
                return false;

            byte[] data = null;
            // This is the same version test as in GetParam, so bytes are serialized in the layout
            // they were parsed from.
            if (DeviceSettingManager.Singleton.VersionCompare("4.3.0.0", obj.Version))
            {
                data = SettingToBytes(obj);
            }
            else
            {
                data = SettingToBytes1004(obj);
            }
            // The call's success is returned directly, and no state on obj is changed here.
            return SetC2000SettingV2(obj.MAC, data, 2000, -1, true, 4);
        }

        /// <summary>
        /// Builds the block in exactly the field order SettingFromBytes reads, so a block can be
        /// read and written back unchanged.
        /// </summary>
        private byte[] SettingToBytes(BaseDeviceObject obj)
        {
            List<byte> result = new List<byte>();
            result.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.Int32, true));
            result.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            result.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            result.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            result.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            result.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.Int32, true));
            result.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.Int32, true));
            result.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.Int32, true));

            // The keepalive bytes are copied into a zeroed 40-byte field, which truncates or pads
            // them. For example, a 50-byte pack is cut to its first 40 bytes, and a 6-byte pack
            // gets 34 zero bytes after it.
            byte[] keepPack = new byte[40];
            byte[] keepep = BaseDeviceObject.KeepliveToBytes((int)obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int len = keepep.Length;
            if (len > keepPack.Length)
                len = keepPack.Length;
            Array.Copy(keepep, keepPack, len);

            // The length written is the clipped byte count, not KeepPackLen. A 50-byte pack is
            // therefore recorded as 40.
            result.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.Int32, true));

            result.AddRange(keepPack);

            // This is the same per-port grouping as the reader, so socket j of port i is
            // SocketList[i * num + j].
            int num = obj.SocketList.Length / obj.ComList.Length;

            for (int i = 0; i < obj.ComList.Length; i++)
            {
                result.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Baudrate, FieldType.Int32, true));
                result.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Databit, FieldType.Int32, true));
                result.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Parity, FieldType.Int32, true));
                result.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Stopbit, FieldType.Int32, true));
                result.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].FlowCtrl, FieldType.Int32, true));
                result.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].IntervalTimeout, FieldType.UInt32, true));
                result.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].MaxFrameLength, FieldType.UInt32, true));
                result.AddRange(new byte[16]);
                result.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].WorkMode, FieldType.Int32, true));

                // The shared per-port header is taken from the first socket of the group, i * num.
                // Values on other sockets of that group are not written.
                result.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * num].WorkMode, FieldType.Int32, true));
                result.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * num].LocalPort, FieldType.Int32, true));
                // This inverts UseSocket back to the stored form, so UseSocket 1 is written as 0.
                result.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.SocketList[i * num].UseSocket)), FieldType.Int32, true));
                for (int j = 0; j < num; j++)
                {
                    result.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * num + j].PeerName, FieldType.String, false, 64));
                    result.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * num + j].PeerPort, FieldType.Int32, true));
                }
                
                result.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].ComForwardingMode, FieldType.Int32, true));
                result.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(obj.ComList[i].RegisterSwitch), FieldType.Int32, true));
                result.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].RegisterType, FieldType.Int32, true));
                // A fresh buffer is made for each port, so register bytes from the previous port
                // cannot stay in the padding.
                keepPack = new byte[40];
                keepep = BaseDeviceObject.RegisterToBytes(obj.ComList[i].RegisterType, obj.ComList[i].RegisterData);
                len = keepep.Length;
                if (len > keepPack.Length)
                    len = keepPack.Length;
                Array.Copy(keepep, keepPack, len);
                // As with the keepalive field, the written length is the clipped count, at most
                // 40.
                result.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.Int32, true));

                result.AddRange(keepPack);
            }

            return result.ToArray();
        }

        /// <summary>
        /// 从设备中读取状态参数
        /// </summary>
        /// <returns></returns>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (obj == null)
                return false;

            // Only the baud, stop-bit and data-bit lists are set here. The forwarding-mode list is
            // assigned only by GetParam.
            obj.BaudrateList = GetBaudrateList();
            obj.StopBitList = GetStopbitList();
            obj.DataBitList = GetDatabitList();

            // Versions are checked from the newest threshold down, and the first match sets the
            // status length. StatusDataLength is an instance field, so it keeps the value chosen
            // for the last device queried through this handler.
            if (DeviceSettingManager.Singleton.VersionCompare("4.3.5.0", obj.Version))
            {
                StatusDataLength = 256;
                return GetStatusParamV4(obj);
            }
            else if (DeviceSettingManager.Singleton.VersionCompare("4.3.0.0", obj.Version))
            {
                StatusDataLength = 248;
                return base.GetStatusParam(obj);
            }
            else
            {
                StatusDataLength = 0x110;
                // The legacy status layout gets one socket per COM port, the same as the legacy
                // settings path in GetParam.
                obj.SocketList = new SocketParameters[obj.ComList.Length];
                return base.GetStatusParam(obj);
            }
        }

        /// <summary>
        /// Each key equals its displayed rate, from 1200 to 115200 in nine entries.
        /// </summary>
        private List<KeyValuePair<int, string>> GetBaudrateList()
        {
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
                new KeyValuePair<int, string>(115200, "115200"),
            };
        }

        /// <summary>
        /// The keys are codes, not bit counts: code 2 is shown as 1.5 and code 3 as 2.
        /// </summary>
        private List<KeyValuePair<int, string>> GetStopbitList()
        {
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(1, "1"),
                new KeyValuePair<int, string>(2, "1.5"),
                new KeyValuePair<int, string>(3, "2"),
            };
        }

        /// <summary>
        /// Only 8 data bits are offered for this model.
        /// </summary>
        private List<KeyValuePair<int, string>> GetDatabitList()
        {
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(8, "8"),
            };
        }

        /// <summary>
        /// Forwarding modes 0 to 2 get their labels from multi-language keys at call time, so the
        /// text follows the current language.
        /// </summary>
        private List<KeyValuePair<int, string>> GetComForwardingModeList()
        {
            return new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType1")),
                new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")),
                new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType7")),
            };
        }
    }
}
