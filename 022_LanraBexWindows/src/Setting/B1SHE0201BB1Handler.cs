using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LanraBex.Entity;
using LanraBex.Windows.Common;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Setting
{
	/// <summary>
	/// 设备设置处理器
	/// </summary>
    public class B1SHE0201BB1Handler : BaseSettingHandler
    {
		#region 构造函数
		public B1SHE0201BB1Handler()
            : base()
        {

            #region 基础属性
            ModelId = 4098;
            SettingDataLength = 444;
            // GetStatusParam overwrites this value on every call, so 272 is only the value in
            // effect before the first status query.
            StatusDataLength = 272;
            #endregion

        }
        #endregion

        #region GetParam

        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

			// A null result means the read failed, and GetParam then reports false without
			// changing obj.
			byte[] param = GetC2000SettingV2(obj.MAC, 2000, null, -1);

			if (param == null)
			{
				return false;
			}
            if (DeviceSettingManager.Singleton.VersionCompare("4.3.0.0", obj.Version))
            {
                SettingFromBytes(param, obj);
            }
            else
            {
                // The older layouts get one socket slot per COM port. The 4.3 parser instead keeps
                // the SocketList that obj already has and derives the number of sockets per COM
                // port from its length.
                obj.SocketList = new SocketParameters[obj.ComList.Length];

                if (DeviceSettingManager.Singleton.VersionCompare("4.2.0.0", obj.Version))
                {
                    SettingFromBytes1004(param, obj);
                }
                else
                {
                    SettingFromBytes1000(param, obj);
                }
            }
            // The option lists are filled after parsing, whichever layout was used, so the UI has
            // choices even for older firmware.
            obj.ComForwardingModeList = GetComForwardingModeList();
            obj.BaudrateList = GetBaudrateList();
            obj.StopBitList = GetStopbitList();
            obj.DataBitList = GetDatabitList();

            return true;
        }

        /// <summary>
        /// Consumes data sequentially through offset. The reads are, in order: the network block,
        /// the keepalive block with its fixed 40-byte payload, then one record per COM port holding
        /// that port's sockets. Each read must stay in step with the writes in SettingToBytes.
        /// </summary>
        private void SettingFromBytes(byte[] data, BaseDeviceObject obj)
        {
            int offset = 0;
            //4.3版本参数
            NetWorkParameters netWork = new NetWorkParameters();
            // The first five network fields are read with the last flag false, while every later
            // integer is read with it true. The two groups must keep these flags to match the
            // device's encoding.
            netWork.UseStaticIP = DeviceDataParse.ReadInt32(data, ref offset, false);
            netWork.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            netWork.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            netWork.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            netWork.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref offset, false));
            netWork.CanSetKeeplive = true;
            netWork.KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref offset, true);
            netWork.KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref offset, true);
            netWork.KeepliveTime = (uint)DeviceDataParse.ReadInt32(data, ref offset, true);
            // The cast to ushort keeps only the low 16 bits of the stored integer, so 0x00010028
            // becomes 40.
            netWork.KeepPackLen = (uint)(ushort)DeviceDataParse.ReadInt32(data, ref offset, true);
            int forLen = 40;
            // Exactly 40 bytes are always consumed here, so the offset of the COM records does not
            // depend on KeepPackLen. Only the shown length is clamped: a KeepPackLen of 12 shows
            // the first 12 bytes, and 60 shows all 40.
            byte[] keepPackData = DeviceDataParse.ReadBytes(data, ref offset, forLen);
            if (netWork.KeepPackLen < forLen)
            {
                forLen = (int)netWork.KeepPackLen;
            }
            // Type 0 turns the payload into spaced hex text, such as bytes 0A 1B giving "0A 1B".
            // Any other type turns it into ASCII text with NUL padding trimmed.
            if (netWork.KeepPackType == 0)
            {
                netWork.KeeplivePack = BitConverter.ToString(keepPackData, 0, forLen).Replace("-", " ");
            }
            else
            {
                netWork.KeeplivePack = Encoding.ASCII.GetString(keepPackData, 0, forLen).Trim('\0');
            }

            obj.NetWorkList[0] = netWork;
            // Integer division. With 2 COM ports and 8 sockets, each COM record carries 4 peer
            // entries.
            int socketCountPerCom = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                ComParameters com = new ComParameters();
                com.ComIndex = i;
                com.Baudrate = DeviceDataParse.ReadInt32(data, ref offset, true);
                com.Databit = DeviceDataParse.ReadInt32(data, ref offset, true);
                com.Parity = DeviceDataParse.ReadInt32(data, ref offset, true);
                com.Stopbit = DeviceDataParse.ReadInt32(data, ref offset, true);
                com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref offset, true);
                com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref offset, true);
                com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref offset, true);
                // Skips 16 bytes that SettingToBytes writes as zeros.
                offset += 16;
                com.WorkMode = DeviceDataParse.ReadInt32(data, ref offset, true);

                // Work mode, local port and the socket flag are stored once per COM port and
                // copied into every socket of that port. The stored flag is inverted, so a stored
                // 0 gives UseSocket 1.
                int workMode = DeviceDataParse.ReadInt32(data, ref offset, true);
                int localPort = DeviceDataParse.ReadInt32(data, ref offset, true);
                int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref offset, true)));
                for (int j = 0; j < socketCountPerCom; j++)
                {
                    SocketParameters socket = new SocketParameters();
                    socket.ComIndex = i;
                    socket.WorkMode = workMode;
                    socket.LocalPort = localPort;
                    socket.UseSocket = useSocket;
                    socket.PeerName = DeviceDataParse.ReadString(data, ref offset, 64);
                    socket.PeerPort = DeviceDataParse.ReadInt32(data, ref offset, true);
                    // Sockets are laid out port by port. With 4 per port, port 1 and peer 2 go to
                    // slot 6.
                    obj.SocketList[i * socketCountPerCom + j] = socket;
                }

                com.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref offset, true);
                com.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref offset, true));
                com.RegisterType = DeviceDataParse.ReadInt32(data, ref offset, true);
                com.RegisterLength = DeviceDataParse.ReadInt32(data, ref offset, true);
                // The registration payload also takes a fixed 40 bytes, clamped to RegisterLength
                // in the same way as the keepalive payload.
                forLen = 40;
                keepPackData = DeviceDataParse.ReadBytes(data, ref offset, forLen);
                if (com.RegisterLength < forLen)
                {
                    forLen = com.RegisterLength;
                }
                if (com.RegisterType == 0)
                {
                    com.RegisterData = BitConverter.ToString(keepPackData, 0, forLen).Replace("-", " ");
                }
                else
                {
                    com.RegisterData = Encoding.ASCII.GetString(keepPackData, 0, forLen);
                }
                obj.ComList[i] = com;
            }

        }

        #endregion

        #region SetParam

        /// <summary>
        /// 设置此设备的参数
        /// </summary>
        /// <param name="obj">要设置参数的模块对象</param>
        /// <returns>成功返回true,失败返回false</returns>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            byte[] param = null;
            // The version checks match those in GetParam, so a device is written in the same
            // layout it was read in.
            if (DeviceSettingManager.Singleton.VersionCompare("4.3.0.0", obj.Version))
            {
                param = SettingToBytes(obj);
            }
            else if(DeviceSettingManager.Singleton.VersionCompare("4.2.0.0",obj.Version))
            {
                param = SettingToBytes1004(obj);
            }
            else
            {
                param = SettingToBytes1000(obj);
            }

			// The send result is SetParam's return value.
			return SetC2000SettingV2(obj.MAC, param, 2000, -1, true, 4);
        }

        private byte[] SettingToBytes(BaseDeviceObject obj)
        {
            List<byte> byteList = new List<byte>();

            byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.Int));          
            byteList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            byteList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            byteList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            byteList.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.Int, true));
            byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.Int, true));
            byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.Int, true));
            // A zero-filled 40-byte buffer keeps the payload at a fixed size. Longer data is cut
            // to 40 bytes, and shorter data is zero-padded.
            byte[] AttachData = new byte[40];
            byte[] attachData = BaseDeviceObject.KeepliveToBytes((int)obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int copyLength = attachData.Length;
            if (copyLength > AttachData.Length)
            {
                copyLength = AttachData.Length;
            }
            Array.Copy(attachData, AttachData, copyLength);
            // The length written is the copied length, so a 50-byte keepalive pack is stored with
            // length 40. This matches the KeepPackLen read before the 40-byte payload in
            // SettingFromBytes.
            byteList.AddRange(DeviceDataParse.ObjectToBytes(copyLength, FieldType.Int, true));
            byteList.AddRange(AttachData);

            // Uses the same socket count per COM port as SettingFromBytes, so the number of peer
            // entries per record matches what was read.
            int socketCountPerCom = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Baudrate, FieldType.Int, true));
                byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Databit, FieldType.Int, true));
                byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Parity, FieldType.Int, true));
                byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Stopbit, FieldType.Int, true));
                byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].FlowCtrl, FieldType.Int, true));
                byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].IntervalTimeout, FieldType.UInt, true));
                byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].MaxFrameLength, FieldType.UInt, true));
                byteList.AddRange(new byte[16]);
                byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].WorkMode, FieldType.Int, true));


                // Only the first socket of each COM port supplies the shared work mode, local port
                // and flag. Values on its other sockets are not written.
                byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketCountPerCom].WorkMode, FieldType.Int, true));
                byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketCountPerCom].LocalPort, FieldType.Int, true));
                // Inverts UseSocket back into the stored form that SettingFromBytes reads.
                byteList.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.SocketList[i * socketCountPerCom].UseSocket)), FieldType.Int, true));
                for (int j = 0; j < socketCountPerCom; j++)
                {
                    // Each peer name takes a fixed 64-byte string field, which matches the 64-byte
                    // ReadString.
                    byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketCountPerCom + j].PeerName, FieldType.String, false, 64));
                    byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketCountPerCom + j].PeerPort, FieldType.Int, true));
                }

                byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].ComForwardingMode, FieldType.Int, true));
                byteList.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(obj.ComList[i].RegisterSwitch), FieldType.Int, true));
                byteList.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].RegisterType, FieldType.Int, true));
                AttachData = new byte[40];
                attachData = BaseDeviceObject.RegisterToBytes(obj.ComList[i].RegisterType, obj.ComList[i].RegisterData);
                copyLength = attachData.Length;
                if (copyLength > AttachData.Length)
                {
                    copyLength = AttachData.Length;
                }
                Array.Copy(attachData, AttachData, copyLength);

                // The register length is the copied length, at most 40, and is followed by the
                // full 40-byte buffer.
                byteList.AddRange(DeviceDataParse.ObjectToBytes(copyLength, FieldType.Int, true));
                byteList.AddRange(AttachData);

            }

            return byteList.ToArray();
        }

        #endregion

        #region Other

        /// <summary>
        /// The keys are the values stored in ComForwardingMode, and the texts are localized labels
        /// for display.
        /// </summary>
        private List<KeyValuePair<int, string>> GetComForwardingModeList()
        {
            return new List<KeyValuePair<int, string>>() 
            { 
                new KeyValuePair<int,string>(0, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType1")),
                new KeyValuePair<int,string>(1, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")),
                new KeyValuePair<int,string>(2, MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType7")),
            };
        }

        private List<KeyValuePair<int, string>> GetBaudrateList()
        {
            return new List<KeyValuePair<int, string>>() 
            { 
                new KeyValuePair<int,string>(1200, "1200"),
                new KeyValuePair<int,string>(2400, "2400"),
                new KeyValuePair<int,string>(4800, "4800"),
                new KeyValuePair<int,string>(9600, "9600"),
                new KeyValuePair<int,string>(19200, "19200"),
                new KeyValuePair<int,string>(28800, "28800"),
                new KeyValuePair<int,string>(38400, "38400"),
                new KeyValuePair<int,string>(57600, "57600"),
                new KeyValuePair<int,string>(115200, "115200"),
            };
        }

        /// <summary>
        /// The keys are the stored stop-bit codes, which differ from their labels: code 2 is shown
        /// as "1.5" and code 3 as "2".
        /// </summary>
        private List<KeyValuePair<int, string>> GetStopbitList()
        {
            return new List<KeyValuePair<int, string>>() 
            { 
                new KeyValuePair<int,string>(1, "1"),
                new KeyValuePair<int,string>(2, "1.5"),
                new KeyValuePair<int,string>(3, "2"),
            };
        }

        /// <summary>
        /// Only 8 data bits are offered.
        /// </summary>
        private List<KeyValuePair<int, string>> GetDatabitList()
        {
            return new List<KeyValuePair<int, string>>() 
            { 
                new KeyValuePair<int,string>(8, "8"),
            };
        }

        #endregion

        #region GetStatusParam
        /// <summary>
        /// 获得此设备的需要显示的状态信息
        /// </summary>
        /// <param name="obj">要获取状态的模块对象</param>
        /// <returns>成功返回true,失败返回false</returns>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            #region 处理特定于本设备的参数
            // These lists are set before the version branches, so every status path has them.
            obj.BaudrateList = GetBaudrateList();
            obj.StopBitList = GetStopbitList();
            obj.DataBitList = GetDatabitList();
            #endregion

            // StatusDataLength is a handler field, so the value chosen here stays in effect until
            // the next GetStatusParam call: 256, 248 or 272 depending on the version checks.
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
                // As in GetParam, the oldest branch resizes SocketList to one slot per COM port.
                obj.SocketList=new SocketParameters[obj.ComList.Length];
                StatusDataLength = 272;
                return base.GetStatusParam(obj);
            }
        }

        #endregion

    }
}
