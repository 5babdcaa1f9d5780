/*
 * Reads and writes a device's network and serial-port settings as separate indexed blocks: index 0
 * is the network block and index i+1 is serial port i. GetParam fills obj.NetWorkList[0],
 * obj.ComList and six SocketList entries per port. SetParam rebuilds the blocks in the same field
 * order and writes them in the same index order. GetStatusParam reads smaller status blocks the
 * same way, with the port block length chosen by a version check. Every parser starts at offset 4,
 * skipping the leading int32 that port blocks use for their 1-based port number.
 */
#region

using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;
using LanraBex.DataTest;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using WelneTro.Utility.MultiLanguage;

#endregion

namespace LanraBex.Windows.Setting
{
    public class B2UJE0801CB6Handler : BaseSettingHandler
    {
        #region Constructors and Destructors

        public B2UJE0801CB6Handler()
        {
            ModelId = 0x1110;
            SettingDataLength = 472;
            StatusDataLength = 132;
        }

        #endregion

        #region Public Methods and Operators

        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The 80-byte network block is laid out as 4 header bytes, the static-IP flag and 4
            // addresses (20), 4 keepalive ints (16) and a 40-byte keepalive packet.
            int dataLen = 80;
            byte[] data = GetC2000SettingByIndex(obj.MAC, dataLen, 0, 2000, 0);
            if (data == null
                || data.Length != dataLen)
            {
                return false;
            }
            NetParamFromBytes(data, obj);
            dataLen = 544;
            // Up to three attempts are made per port. A block of the wrong size returns false at
            // once. A block whose leading port number is not i+1 is retried after 200 ms. After
            // three mismatches the loop moves on, leaving that ComList entry unchanged, and
            // GetParam still returns true.
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    data = GetC2000SettingByIndex(obj.MAC, dataLen, i + 1, 2000, 0);
                    if (data == null
                        || data.Length != dataLen)
                    {
                        return false;
                    }
                    int index = 0;
					int comIndex = DeviceDataParse.ReadInt32(data, ref index, true);
					if (comIndex == i + 1)
                    {
						ComParamFromBytes(data, obj, i);
						break;
                    }
                    else
                    {
                        Thread.Sleep(200);
                        //获取串口参数失败时等200ms再读一次
                    }
                }
            }

            return true;
        }

		private void NetParamFromBytes(Byte[] data, BaseDeviceObject obj)
		{
			// Starts at 4 to skip the block's leading int32; the address fields are read with the
			// other byte-order flag than the surrounding ints.
			int dataIndex = 4;
            obj.NetWorkList[0] = new NetWorkParameters();
			obj.NetWorkList[0].UseStaticIP = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
			obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref dataIndex, false));
			obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref dataIndex, false));
			obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref dataIndex, false));
			obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref dataIndex, false));
            // Keepalive fields are parsed only from a full 80-byte block; GetParam always asks for
            // 80 bytes.
            if(data.Length== 80)
            {
			    obj.NetWorkList[0].CanSetKeeplive = true;
			    obj.NetWorkList[0].KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref dataIndex, true);
			    obj.NetWorkList[0].KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref dataIndex, true);
			    obj.NetWorkList[0].KeepliveTime = DeviceDataParse.ReadUInt32(data, ref dataIndex, true);
			    obj.NetWorkList[0].KeepPackLen = DeviceDataParse.ReadUInt32(data, ref dataIndex, true);
			    // Only min(40, KeepPackLen) bytes are read. For example, KeepPackLen 6 reads 6
			    // bytes, while 100 reads all 40. This is the last field, so the shorter read
			    // shifts nothing after it.
			    int len = 40;
			    if (obj.NetWorkList[0].KeepPackLen < len)
			    {
				    len = (int)obj.NetWorkList[0].KeepPackLen;
			    }
			    byte[] keeplivePack = DeviceDataParse.ReadBytes(data, ref dataIndex, len);
			    // Type 0 shows the bytes as spaced hex, so 0x41 0x42 becomes "41 42". Any other
			    // type decodes them as ASCII text.
			    if (obj.NetWorkList[0].KeepPackType == 0)
			    {
				    obj.NetWorkList[0].KeeplivePack = BitConverter.ToString(keeplivePack).Replace("-", " ");
			    }
			    else
			    {
				    obj.NetWorkList[0].KeeplivePack = Encoding.ASCII.GetString(keeplivePack);
			    }
            }
		}

		private void ComParamFromBytes(Byte[] data, BaseDeviceObject obj, int comIndex)
		{
			// Port block layout: 4-byte port number, 7 serial ints, 16 skipped bytes, 4
			// mode/port/socket ints, six sockets of 64-byte name plus port (408), then extension
			// fields. 32 + 16 + 16 + 408 = 472, and the extension adds 20 + 40 + 12 = 544.
			int dataIndex = 4;
			obj.ComList[comIndex] = new ComParameters();
			ComParameters com = obj.ComList[comIndex];
			com.ComIndex = comIndex;
			com.Baudrate = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
			com.Databit = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
			com.Parity = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
			com.Stopbit = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
			com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
			com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref dataIndex, true);
			com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref dataIndex, true);
			// Skipping keeps the following fields aligned; ComParamToBytes writes four zero
			// UINT32s into the same 16 bytes.
			dataIndex += 16; //WriteCache
			com.WorkMode = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
			int workMode = DeviceDataParse.ReadInt32(data, ref dataIndex, true); //Tcp/Udp
			int localPort = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
			// The stored flag is inverted on read: 0 on the device gives UseSocket 1, and any
			// nonzero value gives 0. ComParamToBytes inverts it back.
			int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref dataIndex, true))); //Reserved
			// Each port owns six consecutive SocketList slots, so SocketList needs 6 ×
			// ComList.Length entries. For example, port index 1, socket 3 lands at slot 9.
			// WorkMode, LocalPort and UseSocket are copied into all six slots.
			for (int socketIndex = 0; socketIndex < 6; socketIndex++)
			{
				int socketOffset = comIndex * 6 + socketIndex;
				obj.SocketList[socketOffset] = new SocketParameters();
				SocketParameters socket = obj.SocketList[socketOffset];
				socket.ComIndex = comIndex;
				socket.WorkMode = workMode;
				socket.LocalPort = localPort;
				socket.UseSocket = useSocket;
				socket.PeerName = DeviceDataParse.ReadString(data, ref dataIndex, 64);
				socket.PeerPort = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
			}
			// Extension fields exist only in blocks of at least 544 bytes. Parsing them also makes
			// the cache and extra-parameter fields visible, which later controls whether
			// ComParamToBytes writes the trailing three ints.
			if (data.Length >= 544)
			{
				com.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
				com.DataCache = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref dataIndex, true));
				com.DataCacheVisibility = Visibility.Visible;
				com.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref dataIndex, true));
				com.RegisterType = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
				com.RegisterLength = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
				int len = 40;
				// The full 40 bytes are always consumed, even when RegisterLength is shorter, so
				// HeadTimeOut and the later fields stay at fixed offsets. Only the first len bytes
				// are shown.
				byte[] register = DeviceDataParse.ReadBytes(data, ref dataIndex, len);
				if (com.RegisterLength < len)
				{
					len = com.RegisterLength;
				}
				if (com.RegisterType == 0)
				{
					com.RegisterData = BitConverter.ToString(register, 0, len).Replace("-", " ");
				}
				else
				{
					com.RegisterData = Encoding.ASCII.GetString(register, 0, len);
				}
				com.ExtParamVisible = Visibility.Visible;
				com.HeadTimeOut = DeviceDataParse.ReadInt32(data, ref dataIndex, true) ;
				com.AliveTime = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
				com.CacheValidTime = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
			}
		}
        
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The network block goes out first; if it fails, no port block is written.
            byte[] data = NetParamToBytes(obj);
            if (!SetC2000SettingByIndex(obj.MAC, data, 0, 2000, 0, false))
            {
                return false;
            }

            for (int i = 0; i < obj.ComList.Length; i++)
            {
                data = ComParamToBytes(obj, i);
                // The final flag is true only for the last port block. The network block always
                // passes false, and with an empty ComList no write passes true.
                if (!SetC2000SettingByIndex(obj.MAC, data, i + 1, 2000, 0, i == obj.ComList.Length - 1))
                {
                    return false;
                }
            }
            return true;
        }

		private Byte[] NetParamToBytes(BaseDeviceObject obj)
		{
			List<byte> dataList = new List<byte>();
            // Writes the leading int32 as 0, matching the 4 bytes the parser skips.
            dataList.AddRange(DeviceDataParse.ObjectToBytes(0,FieldType.INT32, true));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.INT32, true));
			dataList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
			dataList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
			dataList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
			dataList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.INT32, true));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.INT32, true));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.INT32, true));
			// The keepalive packet is padded or cut to 40 bytes, and the length field records the
			// clamped count. For example, a 50-byte packet is written as length 40.
			byte[] data = new byte[40];
			var keepPack = BaseDeviceObject.KeepliveToBytes(obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
			int len = keepPack.Length;
			if (len > data.Length)
			{
				len = data.Length;
			}
			Array.Copy(keepPack, data, len);
			dataList.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.INT32, true));
			dataList.AddRange(data);
			return dataList.ToArray();
		}

		private Byte[] ComParamToBytes(BaseDeviceObject obj, int comIndex)
		{
			List<byte> dataList = new List<byte>();
			// The leading int32 is the 1-based port number that GetParam checks when reading the
			// block back.
			dataList.AddRange(DeviceDataParse.ObjectToBytes(comIndex + 1, FieldType.INT32, true));
			ComParameters com = obj.ComList[comIndex];
			dataList.AddRange(DeviceDataParse.ObjectToBytes(com.Baudrate, FieldType.INT32, true));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(com.Databit, FieldType.INT32, true));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(com.Parity, FieldType.INT32, true));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(com.Stopbit, FieldType.INT32, true));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(com.FlowCtrl, FieldType.INT32, true));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(com.IntervalTimeout, FieldType.UINT32, true));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(com.MaxFrameLength, FieldType.UINT32, true));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UINT32, true));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UINT32, true));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UINT32, true));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UINT32, true));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(com.WorkMode, FieldType.INT32, true));
			for (int socketIndex = 0; socketIndex < 6; socketIndex++)
			{
				int socketOffset = comIndex * 6 + socketIndex;
				SocketParameters socket = obj.SocketList[socketOffset];
				// The block holds one copy of the port's mode, local port and socket flag, so they
				// are taken only from the port's first socket.
				if (socketIndex == 0)
				{
					dataList.AddRange(DeviceDataParse.ObjectToBytes(socket.WorkMode, FieldType.INT32, true));
					dataList.AddRange(DeviceDataParse.ObjectToBytes(socket.LocalPort, FieldType.INT32, true));
					dataList.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(socket.UseSocket)), FieldType.INT32, true));
				}
				dataList.AddRange(DeviceDataParse.StringToBytes(socket.PeerName, 64));
				dataList.AddRange(DeviceDataParse.ObjectToBytes(socket.PeerPort, FieldType.INT32, true));
			}
			dataList.AddRange(DeviceDataParse.ObjectToBytes(com.ComForwardingMode, FieldType.INT32, true));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(com.DataCache), FieldType.INT32, true));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(com.RegisterSwitch), FieldType.INT32, true));
			dataList.AddRange(DeviceDataParse.ObjectToBytes(com.RegisterType, FieldType.INT32, true));
			// The register data uses the same clamp-and-pad scheme as the keepalive packet: 40
			// bytes are always written, preceded by the clamped length.
			byte[] data = new byte[40];
			var register = BaseDeviceObject.RegisterToBytes(com.RegisterType, com.RegisterData);
			int len = register.Length;
			if (len > data.Length)
			{
				len = data.Length;
			}
			Array.Copy(register, data, len);
			dataList.AddRange(DeviceDataParse.ObjectToBytes(len, FieldType.INT32, true));
			dataList.AddRange(data);
		    // The trailing three ints are written only when the extension was parsed or otherwise
		    // made visible. Without them the block is 532 bytes instead of 544.
		    if (com.ExtParamVisible == Visibility.Visible)
		    {
				dataList.AddRange(DeviceDataParse.ObjectToBytes(com.HeadTimeOut, FieldType.INT32, true));
				dataList.AddRange(DeviceDataParse.ObjectToBytes(com.AliveTime, FieldType.INT32, true));
				dataList.AddRange(DeviceDataParse.ObjectToBytes(com.CacheValidTime, FieldType.INT32, true));
		    }

			return dataList.ToArray();
		}

        /// <summary>
        /// The status request payload is just the block index converted by ObjectToBytes: 0 for
        /// network, i+1 for port i.
        /// </summary>
        byte[] GetRequestData(int index)
        {
            byte[] data = DeviceDataParse.ObjectToBytes(index);
            return data;
        }

        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The 20-byte network status block is 4 header bytes followed by four addresses.
            int dataLen = 20;
            byte[] data = GetC2000StatusData(obj.MAC, dataLen, 2000, GetRequestData(0), 0);
            if (data == null
                || data.Length != dataLen)
            {
                return false;
            }
            NetStatusParamFromBytes(data, obj);

            dataLen = 120;
            if (DeviceSettingManager.Singleton.VersionCompare("4.0.75.0" , obj.Version))
            {
                dataLen += 4;
            }
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                data = GetC2000StatusData(obj.MAC, dataLen, 2000, GetRequestData(i + 1), 0);
                if (data == null || data.Length != dataLen)
                {
                    return false;
                }

                ComStatusParamFromBytes(data, obj, i);
                // Each port status read is followed by a 10 ms pause before the next request.
                Thread.Sleep(10);
                //读完一个串口后sleep 10ms
            }
            return true;
        }

        private void NetStatusParamFromBytes(Byte[] data, BaseDeviceObject obj)
        {
            int dataIndex = 4;
            // A new NetWorkParameters replaces the entry, so the static-IP and keepalive values
            // set by GetParam are dropped.
            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref dataIndex, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref dataIndex, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref dataIndex, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref dataIndex, false));
        }

        private void ComStatusParamFromBytes(Byte[] data, BaseDeviceObject obj, int comIndex)
        {
            // Status layout: 4 header bytes, 10 ints (40), optional local port (4), socket flag
            // (4), then six sockets of status, address and port (72). That totals 120, or 124 with
            // the local port.
            int dataIndex = 4;
            obj.ComList[comIndex] = new ComParameters();
            ComParameters com = obj.ComList[comIndex];
            com.ComIndex = comIndex;
            com.Baudrate = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
            com.Databit = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
            com.Parity = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
            com.Stopbit = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
            com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
            com.FlowCtrlStatus = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
            com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref dataIndex, true);
            com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref dataIndex, true);
            com.WorkMode = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
            int workMode = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
            int localPort = 0;
            // In the shorter 120-byte block the local port is absent and stays 0; reading it
            // anyway would shift every later field by 4 bytes.
            if (data.Length >= 124)
            {
                localPort = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
            }
            int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref dataIndex, true)));
            for (int socketIndex = 0; socketIndex < 6; socketIndex++)
            {
                int socketOffset = comIndex * 6 + socketIndex;
                obj.SocketList[socketOffset] = new SocketParameters();
                SocketParameters socket = obj.SocketList[socketOffset];
                socket.ComIndex = comIndex;
                socket.WorkMode = workMode;
                socket.LocalPort = localPort;
                socket.UseSocket = useSocket;
                // A status of 1 shows the localized "connected" text; any other value shows "not
                // connected".
                int tcpStatus = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
				socket.ConnectionStatus = tcpStatus == 1 ? MultiLanguageHelper.GetMultiLanguage("Common.Connected") : MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");
                // In status blocks the peer is a 4-byte address converted to a dotted string, not
                // the 64-byte name used in settings blocks.
                socket.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref dataIndex, false));
                socket.PeerPort = DeviceDataParse.ReadInt32(data, ref dataIndex, true);
            }
        }

        #endregion
    }
}
