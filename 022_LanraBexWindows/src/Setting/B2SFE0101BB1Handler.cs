/*
 * Reads and writes one device model's settings as flat byte blocks: network and keepalive
 * settings, the sockets of each serial port, and the serial port settings. It also reads the
 * device's runtime status. GetParam fetches the settings block by MAC, records its length on the
 * device object and picks one of two byte layouts by that length. SetParam later uses the recorded
 * length to pick the matching encoder, so GetParam must run first on the same object. Each decoder
 * walks a single cursor through the buffer, and each encoder appends the same fields in the same
 * order. GetStatusParam picks a status path by firmware version comparison and parses the oldest
 * status block itself.
 */
using System;
using System.Collections.Generic;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Entity;
using LanraBex.Windows.Common;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// B2SFE01-01-BB1
    /// </summary>
    public class B2SFE0101BB1Handler : BaseSettingHandler
    {
        /// <summary>
        /// Sets the model id and default block sizes. StatusDataLength is only a starting value,
        /// because GetStatusParam overwrites it on every call according to the device version.
        /// </summary>
        public B2SFE0101BB1Handler()
        {
            ModelId = 4355;
            SettingDataLength = 256;
            StatusDataLength = 132;
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <returns></returns>
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
                return false;
            // The returned buffer's length alone decides which layout is decoded below. Nothing
            // else in the reply identifies the layout.
            var data = GetC2000SettingV2(obj.MAC, 2000);
            if (data == null)
                return false;
            // Recorded so SetParam can encode with the same layout the device sent. Calling
            // SetParam on an object that was never filled here leaves that choice to whatever
            // DataLength already holds.
            obj.DataLength = data.Length;
            // Buffers of 600 bytes or more use the V2 layout. That path keeps the SocketList
            // already on obj, so its size and the ComList size must be set before this call.
            if (data.Length >= 600)
            {
                SettingFromBytesV2(data, obj);
                // The forwarding-mode choices are attached only for the V2 layout; the older path
                // leaves ComForwardingModeList as it was.
                obj.ComForwardingModeList = GetComForwardingModeList();
            }
            else
            {
                // The older layout carries one socket per port. Sizing SocketList to
                // ComList.Length makes perlen equal 1 in SettingFromBytes, so two ports give
                // sockets at indexes 0 and 1.
                obj.SocketList = new SocketParameters[obj.ComList.Length];
                SettingFromBytes(data, obj);
            }
            return true;
        }

        /// <summary>
        /// 将数据段转为设置类更新
        /// </summary>
        /// <param name="data"></param>
        /// <param name="obj"></param>
        void SettingFromBytes(byte[] data, BaseDeviceObject obj)
        {
            // Cursor into data that every Read call advances. The order of reads below is the wire
            // layout, and SettingToBytes must append fields in exactly this order.
            int index = 0;
            //网络
            NetWorkParameters net = new NetWorkParameters();
            net.UseStaticIP = DeviceDataParse.ReadInt32(data, ref index, false);
            // Each address is read as an unsigned 32-bit value and turned into a string.
            // SettingToBytes writes the address back with IPStringToBytes at the same position.
            net.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            net.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            net.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            net.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            //KEEPLIVE
            net.CanSetKeeplive = true;
            net.KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref index, false);
            net.KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref index, false);
            net.KeepliveTime = (uint)DeviceDataParse.ReadInt32(data, ref index, false);
            // The double cast keeps only the low 16 bits, so a stored 0x00010006 becomes a pack
            // length of 6.
            net.KeepPackLen = (uint)(ushort)DeviceDataParse.ReadInt32(data, ref index, false);
            int maxLen = 40;
            // The whole 40-byte pack area is always consumed, even for a shorter pack, so the
            // cursor lands on the first port's fields. Only the first maxLen bytes are shown.
            var bytes = DeviceDataParse.ReadBytes(data, ref index, maxLen);
            // This clips the shown length to the stored one. A KeepPackLen of 6 shows 6 bytes,
            // while 200 stays at 40.
            if (net.KeepPackLen < maxLen)
                maxLen = (int)net.KeepPackLen;
            if (net.KeepPackType == 0)
            {
                // Type 0 is shown as hex. BitConverter yields "0A-1B", and replacing the dashes
                // gives "0A 1B". Any other type is decoded as ASCII.
                net.KeeplivePack = BitConverter.ToString(bytes, 0, maxLen).Replace("-", " ");
            }
            else
            {
                net.KeeplivePack = System.Text.Encoding.ASCII.GetString(bytes, 0, maxLen);
            }

            // Only the first network entry is filled, so NetWorkList must already have at least
            // one slot.
            obj.NetWorkList[0] = net;
            // Sockets are stored flat, grouped by port at index i * perlen + j. With 2 ports and 4
            // sockets, perlen is 2 and port 1 owns indexes 2 and 3.
            int perlen = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // Work mode and local port are stored once per port and copied into every socket
                // of that port.
                int workmode = DeviceDataParse.ReadInt32(data, ref index, false);
                int localport = DeviceDataParse.ReadInt32(data, ref index, false);
                //socket
                for (int j = 0; j < perlen; j++)
                {
                    SocketParameters socket = new SocketParameters();
                    socket.ComIndex = i;
                    socket.WorkMode = workmode;
                    socket.LocalPort = localport;
                    // Each peer name occupies a fixed 64-byte field, matching the 64 passed to
                    // ObjectToBytes when encoding.
                    socket.PeerName = DeviceDataParse.ReadString(data, ref index, 64);
                    socket.PeerPort = DeviceDataParse.ReadInt32(data, ref index, false);
                    obj.SocketList[i * perlen + j] = socket;
                }
                // The stored flag is inverted: a nonzero value gives UseSocket 0 and zero gives 1.
                // SettingToBytes applies the same inversion, so a read-then-write round trip keeps
                // the device value.
                int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index, false)));
                for (int j = 0; j < perlen; j++)
                {
                    // The flag comes after the peer entries in this layout, so it can only be
                    // applied once all sockets of the port exist.
                    obj.SocketList[i * perlen + j].UseSocket = useSocket;
                }
                //串口
                ComParameters com = new ComParameters();
                com.ComIndex = i;
                com.Baudrate = DeviceDataParse.ReadInt32(data, ref index, false);
                com.Databit = DeviceDataParse.ReadInt32(data, ref index, false);
                com.Parity = DeviceDataParse.ReadInt32(data, ref index, false);
                com.Stopbit = DeviceDataParse.ReadInt32(data, ref index, false);
                com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref index, false);
                com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref index, false);
                com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref index, false);
                // Skips 16 bytes. SettingToBytes writes 16 zero bytes at the same spot, so the two
                // stay aligned.
                index += 16;
                com.WorkMode = DeviceDataParse.ReadInt32(data, ref index, false);
                com.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index, false));

                com.RegisterType = DeviceDataParse.ReadInt32(data, ref index, false);
                com.RegisterLength = DeviceDataParse.ReadInt32(data, ref index, false);
                // Reset to 40 because the keepalive step may have lowered maxLen. Without the
                // reset, the register area would be read short and the cursor would drift.
                maxLen = 40;
                bytes = DeviceDataParse.ReadBytes(data, ref index, maxLen);
                // Same clipping rule as the keepalive pack: a RegisterLength of 4 shows 4 bytes,
                // and anything from 40 upward shows 40.
                if (com.RegisterLength < maxLen)
                    maxLen = (int)com.RegisterLength;
                if (com.RegisterType == 0)
                {
                    com.RegisterData = BitConverter.ToString(bytes, 0, maxLen).Replace("-", " ");
                }
                else
                {
                    com.RegisterData = System.Text.Encoding.ASCII.GetString(bytes, 0, maxLen);
                }
                // The forwarding mode is present only when the buffer is at least 260 bytes. The
                // encoder instead decides whether to write it by version comparison, not by
                // length.
                if (data.Length >= 260)
                {
                    com.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref index, false);
                }
                obj.ComList[i] = com;
            }
        }

        /// <summary>
        /// 将数据段转为设置类更新，适用于4路485
        /// </summary>
        /// <param name="data"></param>
        /// <param name="obj"></param>
        void SettingFromBytesV2(byte[] data, BaseDeviceObject obj)
        {
            // V2 shares the network and keepalive header with SettingFromBytes. Only the per-port
            // order differs: serial fields come first, then socket fields, then forwarding and
            // register data.
            int index = 0;
            //网络
            NetWorkParameters net = new NetWorkParameters();
            net.UseStaticIP = DeviceDataParse.ReadInt32(data, ref index, false);
            net.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            net.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            net.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            net.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            //KEEPLIVE
            net.CanSetKeeplive = true;
            net.KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref index, false);
            net.KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref index, false);
            net.KeepliveTime = (uint)DeviceDataParse.ReadInt32(data, ref index, false);
            net.KeepPackLen = (uint)(ushort)DeviceDataParse.ReadInt32(data, ref index, false);
            int maxLen = 40;
            var bytes = DeviceDataParse.ReadBytes(data, ref index, maxLen);
            if (net.KeepPackLen < maxLen)
                maxLen = (int)net.KeepPackLen;
            if (net.KeepPackType == 0)
            {
                net.KeeplivePack = BitConverter.ToString(bytes, 0, maxLen).Replace("-", " ");
            }
            else
            {
                net.KeeplivePack = System.Text.Encoding.ASCII.GetString(bytes, 0, maxLen);
            }

            obj.NetWorkList[0] = net;
            // SocketList is not reallocated here, so perlen comes from the sizes the caller set.
            // The encoder must use the same sizes to write the same number of peer entries.
            int perlen = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                ComParameters com = new ComParameters();
                com.ComIndex = i;
                com.Baudrate = DeviceDataParse.ReadInt32(data, ref index, false);
                com.Databit = DeviceDataParse.ReadInt32(data, ref index, false);
                com.Parity = DeviceDataParse.ReadInt32(data, ref index, false);
                com.Stopbit = DeviceDataParse.ReadInt32(data, ref index, false);
                com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref index, false);
                com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref index, false);
                com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref index, false);
                // 16 skipped bytes, matching the 16 zero bytes SettingToBytesV2 writes after
                // MaxFrameLength.
                index += 16;
                com.WorkMode = DeviceDataParse.ReadInt32(data, ref index, false);

                int workmode = DeviceDataParse.ReadInt32(data, ref index, false);
                int localport = DeviceDataParse.ReadInt32(data, ref index, false);
                // Unlike the older layout, the inverted use-socket flag sits before the peer
                // entries, right after the local port.
                int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index, false)));
                //socket
                for (int j = 0; j < perlen; j++)
                {
                    SocketParameters socket = new SocketParameters();
                    socket.ComIndex = i;
                    socket.WorkMode = workmode;
                    socket.LocalPort = localport;
                    socket.PeerName = DeviceDataParse.ReadString(data, ref index, 64);
                    socket.PeerPort = DeviceDataParse.ReadInt32(data, ref index, false);
                    obj.SocketList[i * perlen + j] = socket;
                }

                // Every socket of the port gets the port's single flag, as in the older layout.
                for (int j = 0; j < perlen; j++)
                {
                    obj.SocketList[i * perlen + j].UseSocket = useSocket;
                }
                //串口

                com.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref index, false);
                // The forwarding mode read just above is always present in V2, unlike the
                // length-gated read in SettingFromBytes. The register switch that follows treats
                // any nonzero value as on.
                com.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index, false));

                com.RegisterType = DeviceDataParse.ReadInt32(data, ref index, false);
                com.RegisterLength = DeviceDataParse.ReadInt32(data, ref index, false);
                // maxLen is reset here for the same reason as in SettingFromBytes: the keepalive
                // step or the previous port may have lowered it.
                maxLen = 40;
                bytes = DeviceDataParse.ReadBytes(data, ref index, maxLen);
                if (com.RegisterLength < maxLen)
                    maxLen = com.RegisterLength;
                if (com.RegisterType == 0)
                {
                    com.RegisterData = BitConverter.ToString(bytes, 0, maxLen).Replace("-", " ");
                }
                else
                {
                    com.RegisterData = System.Text.Encoding.ASCII.GetString(bytes, 0, maxLen);
                }
                // Each port's settings replace the entry at its own index in ComList.
                obj.ComList[i] = com;
            }
        }

        /// <summary>
        /// 将参数转换为字节，设置
        /// </summary>
        /// <returns></returns>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
                return false;
            byte[] bytes = null;
            // Picks the encoder by the length recorded in GetParam, so the written block has the
            // layout that was read.
            if (obj.DataLength >= 600)
            {
                bytes = SettingToBytesV2(obj);
            }
            else
            {
                bytes = SettingToBytes(obj);
            }
            // The method's result is whatever SetC2000SettingV2 reports for the write.
            return SetC2000SettingV2(obj.MAC, bytes, 2000);
        }

        /// <summary>
        /// 通用
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        byte[] SettingToBytes(BaseDeviceObject obj)
        {
            // Builds the older layout, field for field in the order SettingFromBytes reads it.
            List<byte> list = new List<byte>();
            //网络
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.INT));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            //KEEPLIVE
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.INT));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.INT));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.INT));
            // A zero-filled 40-byte area. Packs shorter than 40 bytes are padded with zeros, and
            // longer ones are cut.
            var packBytes = new byte[40];
            var temp = BaseDeviceObject.KeepliveToBytes(obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            // If KeepliveToBytes returns 50 bytes, len becomes 40 and only the first 40 bytes are
            // copied. With 3 bytes, len is 3 and 37 zeros follow.
            int len = temp.Length;
            if (len > packBytes.Length)
                len = packBytes.Length;
            Array.Copy(temp, packBytes, len);
            // The clipped byte count goes into the slot that SettingFromBytes reads back as
            // KeepPackLen; the KeepPackLen field itself is not written.
            list.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.INT));
            list.AddRange(packBytes);
            int perlen = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // Work mode, local port and the use flag are taken only from the first socket of
                // each port. The other sockets' values for these fields are not sent.
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * perlen].WorkMode, FieldType.INT));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * perlen].LocalPort, FieldType.INT));
                for (int j = 0; j < perlen; j++)
                {
                    list.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * perlen + j].PeerName, FieldType.String, false, 64));
                    list.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * perlen + j].PeerPort, FieldType.INT));
                }
                // Inverts UseSocket back to the device's form, undoing the inversion in
                // SettingFromBytes.
                list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.SocketList[i * perlen].UseSocket)), FieldType.INT));

                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Baudrate, FieldType.INT));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Databit, FieldType.INT));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Parity, FieldType.INT));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Stopbit, FieldType.INT));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].FlowCtrl, FieldType.INT));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].IntervalTimeout, FieldType.UINT));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].MaxFrameLength, FieldType.UINT));
                // Fills the 16 bytes that SettingFromBytes skips.
                list.AddRange(new byte[16]);
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].WorkMode, FieldType.INT));
                list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(obj.ComList[i].RegisterSwitch), FieldType.INT));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].RegisterType, FieldType.INT));
                // A fresh zeroed buffer per port, so bytes from the keepalive pack or an earlier
                // port cannot remain past len.
                packBytes = new byte[40];
                temp = BaseDeviceObject.RegisterToBytes(obj.ComList[i].RegisterType, obj.ComList[i].RegisterData);
                len = temp.Length;
                if (len > packBytes.Length)
                    len = packBytes.Length;
                Array.Copy(temp, packBytes, len);
                list.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.INT));
                list.AddRange(packBytes);
                // The forwarding mode is appended only when VersionCompare returns true for the
                // device's version. This makes the block 4 bytes longer per port.
                if (DeviceSettingManager.Singleton.VersionCompare("5.0.0.0", obj.Version))
                {
                    list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].ComForwardingMode, FieldType.INT));
                }
            }
            // The block's total size follows from the port count, perlen and the version check; no
            // fixed length is enforced here.
            return list.ToArray();
        }

        /// <summary>
        /// 4路485
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        byte[] SettingToBytesV2(BaseDeviceObject obj)
        {
            // Builds the V2 layout in the order SettingFromBytesV2 reads it.
            List<byte> list = new List<byte>();
            //网络
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.INT));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            //KEEPLIVE
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.INT));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.INT));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.INT));
            var packBytes = new byte[40];
            var temp = BaseDeviceObject.KeepliveToBytes(obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int len = temp.Length;
            if (len > packBytes.Length)
                len = packBytes.Length;
            Array.Copy(temp, packBytes, len);
            list.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.INT));
            list.AddRange(packBytes);
            int perlen = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Baudrate, FieldType.INT));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Databit, FieldType.INT));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Parity, FieldType.INT));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Stopbit, FieldType.INT));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].FlowCtrl, FieldType.INT));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].IntervalTimeout, FieldType.UINT));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].MaxFrameLength, FieldType.UINT));
                list.AddRange(new byte[16]);
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].WorkMode, FieldType.INT));

                // The socket's work mode, local port and inverted use flag all come from the
                // port's first socket and are written before its peer entries.
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * perlen].WorkMode, FieldType.INT));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * perlen].LocalPort, FieldType.INT));
                list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.SocketList[i * perlen].UseSocket)), FieldType.INT));
                for (int j = 0; j < perlen; j++)
                {
                    list.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * perlen + j].PeerName, FieldType.String, false, 64));
                    list.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * perlen + j].PeerPort, FieldType.INT));
                }

                // In V2 the forwarding mode is always written, with no version check.
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].ComForwardingMode, FieldType.INT));
                list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(obj.ComList[i].RegisterSwitch), FieldType.INT));
                list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].RegisterType, FieldType.INT));
                // A fresh buffer, so nothing from the previous port's register data stays past
                // len.
                packBytes = new byte[40];
                temp = BaseDeviceObject.RegisterToBytes(obj.ComList[i].RegisterType, obj.ComList[i].RegisterData);
                len = temp.Length;
                if (len > packBytes.Length)
                    len = packBytes.Length;
                Array.Copy(temp, packBytes, len);
                list.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.INT));
                list.AddRange(packBytes);
            }
            return list.ToArray();
        }

        /// <summary>
        /// 获取运行状态
        /// </summary>
        /// <returns></returns>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            // A null device fails at once, before any version check touches obj.Version.
            if (obj == null)
                return false;
            // Checked before the 5.0 branch so firmware that passes both comparisons takes the V4
            // status path with 136 bytes; the other paths use the constructor's 132.
            if (DeviceSettingManager.Singleton.VersionCompare("5.7", obj.Version))
            {
                StatusDataLength = 136;
                return GetStatusParamV4(obj);
            }
            // StatusDataLength is a field of the handler, so a previous call for a newer device
            // would leave 136 here. Resetting it keeps the length check below at 132.
            StatusDataLength = 132;
            if (DeviceSettingManager.Singleton.VersionCompare("5.0", obj.Version))
            {
                // Devices that pass the 5.0 comparison use the base class status parser.
                return base.GetStatusParam(obj);
            }
            try
            {
                // Only a reply of exactly StatusDataLength bytes is parsed; any other length
                // returns false.
                var data = GetC2000StatusData(obj.MAC, StatusDataLength, 1000);
                if (data == null || data.Length != StatusDataLength)
                    return false;
                int index = 0;
                //网络
                NetWorkParameters net = new NetWorkParameters();
                net.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
                net.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
                net.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
                net.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
                obj.NetWorkList[0] = net;
                int perlen = obj.SocketList.Length / obj.ComList.Length;
                for (int i = 0; i < obj.ComList.Length; i++)
                {
                    SocketParameters socket = new SocketParameters();
                    socket.ComIndex = i;
                    // This status layout fills one socket per port at index i, not at i * perlen.
                    obj.SocketList[i] = socket;
                    socket.WorkMode = DeviceDataParse.ReadInt32(data, ref index, false);
                    socket.LocalPort = DeviceDataParse.ReadInt32(data, ref index, false);
                    socket.PeerName = DeviceDataParse.ReadString(data, ref index, 64);
                    socket.PeerPort = DeviceDataParse.ReadInt32(data, ref index, false);
                    socket.UseSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index, false)));
                    // A code of 1 is shown as connected; any other value is shown as not
                    // connected.
                    int ccode = DeviceDataParse.ReadInt32(data, ref index, false);
                    socket.ConnectionStatus = ccode == 1 ? MultiLanguageHelper.GetMultiLanguage("Common.Connected") : MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");
                    // PeerName and PeerPort are read a second time. The 32-bit address converted
                    // to a string and the port that follow replace the 64-byte name and port read
                    // above.
                    socket.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
                    socket.PeerPort = DeviceDataParse.ReadInt32(data, ref index, false);
                    //串口
                    ComParameters com = new ComParameters();
                    com.ComIndex = i;
                    obj.ComList[i] = com;
                    com.Baudrate = DeviceDataParse.ReadInt32(data, ref index, false);
                    com.Databit = DeviceDataParse.ReadInt32(data, ref index, false);
                    com.Parity = DeviceDataParse.ReadInt32(data, ref index, false);
                    com.Stopbit = DeviceDataParse.ReadInt32(data, ref index, false);
                    com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref index, false);
                    // The status block carries a flow-control status after FlowCtrl and has no
                    // 16-byte gap before WorkMode, unlike the settings layouts.
                    com.FlowCtrlStatus = DeviceDataParse.ReadInt32(data, ref index, false);
                    com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref index, false);
                    com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref index, false);
                    com.WorkMode = DeviceDataParse.ReadInt32(data, ref index, false);
                }
            }
            catch (Exception)
            {
            }

            // Any exception inside the parse is caught and true is still returned. Fields filled
            // before the failure stay on obj.
            return true;
        }

        /// <summary>
        /// Gives the three ComForwardingMode values, 0, 1 and 2, each paired with a localized
        /// label. The keys are the values stored on ComParameters.ComForwardingMode.
        /// </summary>
        List<KeyValuePair<int, string>> GetComForwardingModeList()
        {
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int, string>(0, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType1")),
                new KeyValuePair<int, string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")),
                new KeyValuePair<int, string>(2, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType7"))
            };
        }
    }
}
