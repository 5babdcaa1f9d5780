using System;
using System.Collections.Generic;
using System.Text;
using WelneTro.WindowsAPI;
using LanraBex.Windows.Common;
using LanraBex.Entity;
using LanraBex.DeviceAPI;
using LanraBex.DataTest;
using System.Threading;
using WelneTro.Utility.MultiLanguage;


namespace LanraBex.Windows.Setting
{    
    public class B2UJE0801CB1Handler : MultipleSerialConnectHandler
    {
        public B2UJE0801CB1Handler()
        {
            this.ModelId = 4360;
            this.SettingDataLength = 1076;
        }

        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
                return false;
            // Newer firmware takes this branch and returns at once, so nothing below runs and the
            // option lists are not filled here.
            if (LanraBex.Windows.Common.DeviceSettingManager.Singleton.VersionCompare("4.1.0.0", obj.Version))
            {
                return GetDeviceParam(obj);
            }
            // SocketList is rebuilt with one slot per existing ComList entry; ComParamFromBytes
            // fills each slot and also replaces the ComList entry itself.
            obj.SocketList = new SocketParameters[obj.ComList.Length];
            //参数读写
            int len = 80;
            // Block 0 is 80 bytes: a 4-byte block number, the static-IP flag, four addresses, four
            // keep-alive fields and a 40-byte pack area. Any other reply length aborts the whole
            // read.
            byte[] paramBytes = GetC2000SettingByIndex(obj.MAC, len, 0, 2000,0);
            if (paramBytes == null || paramBytes.Length != len)
                return false;
            NetParamFromBytes(paramBytes, obj);
            Thread.Sleep(10);

            // Each port block is 188 bytes: block number (4), socket fields (80), serial fields
            // (28), skipped words (16), mode and register fields (20), then a 40-byte register
            // area, so 4+80+28+16+20+40 = 188.
            len = 188;
            for (int com = 0; com < obj.ComList.Length; com++)
            {

                int i = 0;
                // Port n lives in block n+1, so COM index 0 expects a leading 1. A reply carrying
                // another block number is retried up to three times with a 200 ms pause, but a
                // null or wrong-length reply fails at once with no retry.
                for (; i < 3; i++)
                {
                    paramBytes = GetC2000SettingByIndex(obj.MAC, len, com + 1, 2000,0);
                    if (paramBytes == null || paramBytes.Length != len)
                        return false;
                    int index = 0;
                    int comNumber = DeviceDataParse.ReadInt32(paramBytes, ref index, true);
                    if (comNumber == com + 1)
                    {
                        ComParamFromBytes(paramBytes, obj, com);
                        break;
                    }
                    else
                    {
                        Thread.Sleep(200);
                    }
                }
                // i reaches 3 only when all three replies had the wrong block number. This fails
                // the whole read, and any ports already parsed stay in obj.
                if (i == 3)
                    return false;
            }

            // The option lists are attached only when the "5.0" comparison reports true; otherwise
            // obj keeps whatever lists it already had.
            if (LanraBex.Windows.Common.DeviceSettingManager.Singleton.VersionCompare("5.0", obj.Version))
            {
                //波特率，校验位，停止位，数据位,可选
                obj.BaudrateList = GetBaudrateList();
                obj.ParityList = GetParityList();
                obj.StopBitList = GetStopbitList();
                obj.DataBitList = GetDatabitList();
            }
            return true;
        }

        private void NetParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            // Starts at 4 to skip the block number. Address fields are read with the last argument
            // false, unlike the integer fields; keep that difference when adding fields.
            int index = 4;
            // Entry 0 is replaced outright, so NetWorkList must already have a slot and any field
            // not parsed here holds what a new NetWorkParameters holds.
            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].UseStaticIP = DeviceDataParse.ReadInt32(data, ref index, true);
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            obj.NetWorkList[0].CanSetKeeplive = true;
            obj.NetWorkList[0].KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref index, true);
            obj.NetWorkList[0].KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref index, true);
            obj.NetWorkList[0].KeepliveTime = DeviceDataParse.ReadUInt32(data, ref index, true);
            obj.NetWorkList[0].KeepPackLen = DeviceDataParse.ReadUInt32(data, ref index, true);
            // The block always reserves 40 pack bytes, but only KeepPackLen of them are read when
            // it is smaller. For example, KeepPackLen 6 reads six bytes; the unread padding is
            // harmless because nothing follows it.
            int len = 40;
            if (obj.NetWorkList[0].KeepPackLen < len)
                len = (int)obj.NetWorkList[0].KeepPackLen;
            byte[] bytes = DeviceDataParse.ReadBytes(data, ref index, len);
            // HEX packs become spaced hex pairs, so bytes 0x01 0xAB give "01 AB"; any other type
            // is decoded as ASCII.
            if (obj.NetWorkList[0].KeepPackType == (int)eKeeplivePackType.HEX)
                obj.NetWorkList[0].KeeplivePack = BitConverter.ToString(bytes).Replace("-", " ");
            else
                obj.NetWorkList[0].KeeplivePack = Encoding.ASCII.GetString(bytes);
        }

        private void ComParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            // Skips the block number that GetParam has already checked.
            int index = 4;
            obj.SocketList[comIndex] = new SocketParameters();
            SocketParameters socket = obj.SocketList[comIndex];
            socket.ComIndex = comIndex;
            socket.WorkMode = DeviceDataParse.ReadInt32(data, ref index, true);
            socket.LocalPort = DeviceDataParse.ReadInt32(data, ref index, true);
            socket.PeerName = DeviceDataParse.ReadString(data, ref index, 64);
            socket.PeerPort = DeviceDataParse.ReadInt32(data, ref index, true);
            // The device stores the inverse of UseSocket: a stored 0 becomes UseSocket 1, and any
            // nonzero value becomes 0. ComParamToBytes inverts it back.
            socket.UseSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index, true)));

            // The fresh ComParameters replaces the caller's entry, so every field comes only from
            // this block.
            obj.ComList[comIndex] = new ComParameters();
            ComParameters com = obj.ComList[comIndex];
            com.ComIndex = comIndex;
            com.Baudrate = DeviceDataParse.ReadInt32(data, ref index, true);
            com.Databit = DeviceDataParse.ReadInt32(data, ref index, true);
            com.Parity = DeviceDataParse.ReadInt32(data, ref index, true);
            com.Stopbit = DeviceDataParse.ReadInt32(data, ref index, true);
            com.FlowCtrl = DeviceDataParse.ReadInt32(data, ref index, true);
            com.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref index, true);
            com.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref index, true);
            // Skips four 4-byte words that are not parsed; ComParamToBytes writes zeros in their
            // place.
            index += 4 * 4;
            com.WorkMode = DeviceDataParse.ReadInt32(data, ref index, true);
            com.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref index, true);
            com.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index, true));
            com.RegisterType = DeviceDataParse.ReadInt32(data, ref index, true);
            com.RegisterLength = DeviceDataParse.ReadInt32(data, ref index, true);
            int maxLen = 40;
            // Unlike the keep-alive pack, all 40 register bytes are consumed and then trimmed to
            // RegisterLength when it is smaller. For example, length 5 keeps the first five bytes.
            byte[] registerBytes = DeviceDataParse.ReadBytes(data, ref index, maxLen);
            if (com.RegisterLength < maxLen)
                maxLen = com.RegisterLength;
            // Applies the same HEX-or-ASCII rule as the keep-alive pack, keyed on the register
            // type code.
            if (com.RegisterType == (int)LanraBex.Entity.eKeeplivePackType.HEX)
                com.RegisterData = BitConverter.ToString(registerBytes, 0, maxLen).Replace("-", " ");
            else
                com.RegisterData = Encoding.ASCII.GetString(registerBytes, 0, maxLen);
        }

        public override bool SetParam(BaseDeviceObject obj)
        {

            if (obj == null)
                return false;
            // Uses the same version split as GetParam.
            if (LanraBex.Windows.Common.DeviceSettingManager.Singleton.VersionCompare("4.1.0.0", obj.Version))
            {
                return SetDeviceParam(obj);
            }
            byte[] paramBytes = NetParamToBytes(obj);
            // Block 0 is written first, and a failure here returns before any port block is sent.
            if (SetC2000SettingByIndex(obj.MAC, paramBytes, 0, 2000, 0, false) == false)
                return false;
            for(int com=0;com<obj.ComList.Length;com++)
            {
                paramBytes = ComParamToBytes(obj, com);
                // Port n is written to block n+1, and the final boolean is true only for the last
                // port. A failure stops the loop, so blocks already written stay on the device.
                if (SetC2000SettingByIndex(obj.MAC, paramBytes, com+ 1, 2000, 0, com == obj.ComList.Length - 1) == false)
                    return false;
            }
            return true;
        }

        private byte[] NetParamToBytes(BaseDeviceObject obj)
        {
            List<byte> data = new List<byte>();
            // Writes a leading block number of 0, which NetParamFromBytes skips on read.
            data.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.Int32, true, 0));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.Int32, true, 0));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.Int32, true, 0));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.Int32, true, 0));
            // KeepliveTime is written as Int32 while the reader parses UInt32; both take 4 bytes,
            // so the layout still lines up.
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.Int32, true, 0));
            // The pack is copied into a zero-filled 40-byte buffer, so longer packs are cut and
            // shorter ones padded. For example, 50 raw bytes give length 40, and a 6-byte pack
            // gives length 6 plus 34 zero bytes.
            byte[] kpBytes = new byte[40];
            byte[] rawKpBytes = BaseDeviceObject.KeepliveToBytes(obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int rawkpLen = rawKpBytes.Length;
            if (rawkpLen > kpBytes.Length)
                rawkpLen = kpBytes.Length;
            Array.Copy(rawKpBytes, kpBytes, rawkpLen);
            // The length written is the clamped copy length, not the stored KeepPackLen, so the
            // value read back never exceeds 40.
            data.AddRange(DeviceDataParse.ObjectToBytes(rawkpLen, FieldType.Int32, true, 0));
            data.AddRange(kpBytes);
            return data.ToArray();
        }

        private byte[] ComParamToBytes(BaseDeviceObject obj, int comIndex)
        {
            List<byte> data = new List<byte>();
            // Writes the 1-based block number that GetParam checks each reply against.
            data.AddRange(DeviceDataParse.ObjectToBytes(comIndex + 1, FieldType.Int32, true, 0));
            SocketParameters socket = obj.SocketList[comIndex];
            data.AddRange(DeviceDataParse.ObjectToBytes(socket.WorkMode, FieldType.Int32, true, 0));
            data.AddRange(DeviceDataParse.ObjectToBytes(socket.LocalPort, FieldType.Int32, true, 0));
            data.AddRange(DeviceDataParse.StringToBytes(socket.PeerName, 64,true));
            data.AddRange(DeviceDataParse.ObjectToBytes(socket.PeerPort, FieldType.Int32, true, 0));
            // Inverts UseSocket back to the device's sense, mirroring ComParamFromBytes.
            data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(socket.UseSocket)), FieldType.Int32, true, 0));

            ComParameters com = obj.ComList[comIndex];
            data.AddRange(DeviceDataParse.ObjectToBytes(com.Baudrate, FieldType.Int32, true, 0));
            data.AddRange(DeviceDataParse.ObjectToBytes(com.Databit, FieldType.Int32, true, 0));
            data.AddRange(DeviceDataParse.ObjectToBytes(com.Parity, FieldType.Int32, true, 0));
            data.AddRange(DeviceDataParse.ObjectToBytes(com.Stopbit, FieldType.Int32, true, 0));
            data.AddRange(DeviceDataParse.ObjectToBytes(com.FlowCtrl, FieldType.Int32, true, 0));
            data.AddRange(DeviceDataParse.ObjectToBytes(com.IntervalTimeout, FieldType.UInt32, true, 0));
            data.AddRange(DeviceDataParse.ObjectToBytes(com.MaxFrameLength, FieldType.UInt32, true, 0));
            // These four zero words fill the 16 bytes that ComParamFromBytes skips.
            data.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt32, true, 0));
            data.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt32, true, 0));
            data.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt32, true, 0));
            data.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.UInt32, true, 0));
            data.AddRange(DeviceDataParse.ObjectToBytes(com.WorkMode, FieldType.Int32, true, 0));
            data.AddRange(DeviceDataParse.ObjectToBytes(com.ComForwardingMode, FieldType.Int32, true, 0));
            data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(com.RegisterSwitch), FieldType.Int32, true, 0));
            data.AddRange(DeviceDataParse.ObjectToBytes(com.RegisterType, FieldType.Int32, true, 0));
            // Uses the same 40-byte clamp and zero padding as the keep-alive pack, and again
            // writes the clamped length.
            byte[] registerBytes = new byte[40];
            byte[] rawRegisterBytes = BaseDeviceObject.RegisterToBytes(com.RegisterType, com.RegisterData);
            int rawRegisterLen = rawRegisterBytes.Length;
            if (rawRegisterLen > registerBytes.Length)
                rawRegisterLen = registerBytes.Length;
            Array.Copy(rawRegisterBytes, registerBytes, rawRegisterLen);
            data.AddRange(DeviceDataParse.ObjectToBytes(rawRegisterLen, FieldType.Int32, true, 0));
            data.AddRange(registerBytes);
            return data.ToArray();
        }

        //获取二级设备参数的请求数据
        private byte[] GetRequestData(int index)
        {
            // Encodes the block number as a 4-byte integer, using the same flag as the other
            // integer fields.
            byte[] data = DeviceDataParse.ObjectToBytes(index, FieldType.Int32, true, 0);
            return data;
        }

        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (obj == null)
                return false;
            
            if (LanraBex.Windows.Common.DeviceSettingManager.Singleton.VersionCompare("4.1.0.0", obj.Version))
            {
                return GetDeviceStatusParam(obj);
            }
            else
            {
                // The status path rebuilds SocketList and replaces every ComList entry, just as
                // the legacy GetParam does.
                obj.SocketList = new SocketParameters[obj.ComList.Length];
                // The block is 16 bytes of addresses followed by 128-byte port records (92 socket
                // bytes and 36 serial bytes). Since 16 + 8 × 128 = 1040, it holds eight records,
                // and ComList.Length decides how many are parsed.
                int len = 1040;
                byte[] dataBytes = GetC2000StatusData(obj.MAC, len, 2000, null, 0);
                if (dataBytes == null || dataBytes.Length != len)
                    return false;
                // Status data has no block-number prefix, so parsing starts at 0.
                int index = 0;
                // Entry 0 is replaced and only the four addresses are set; the static-IP and
                // keep-alive fields are not part of status.
                obj.NetWorkList[0]=new NetWorkParameters();
                obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(dataBytes, ref index, false));
                obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(dataBytes, ref index, false));
                obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(dataBytes, ref index, false));
                obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(dataBytes, ref index, false));
                for (int i = 0; i < obj.ComList.Length; i++)
                {
                    SocketParameters socket = new SocketParameters();
                    socket.ComIndex = i;
                    obj.SocketList[i] = socket;
                    socket.WorkMode = DeviceDataParse.ReadInt32(dataBytes, ref index, true);
                    socket.LocalPort = DeviceDataParse.ReadInt32(dataBytes, ref index, true);
                    socket.PeerName = DeviceDataParse.ReadString(dataBytes, ref index, 64);
                    socket.PeerPort = DeviceDataParse.ReadInt32(dataBytes, ref index, true);
                    socket.UseSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(dataBytes, ref index, true)));
                    // Only the value 1 counts as connected; any other value shows the localised
                    // not-connected text.
                    int connStatus = DeviceDataParse.ReadInt32(dataBytes, ref index, true);
                    socket.ConnectionStatus = connStatus == 1 ? MultiLanguageHelper.GetMultiLanguage("Common.Connected") :
                        MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");
                    // The live peer address and port overwrite the configured PeerName and
                    // PeerPort read above. The earlier fields must still be read so that index
                    // advances past them.
                    socket.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(dataBytes, ref index, false));
                    socket.PeerPort = DeviceDataParse.ReadInt32(dataBytes, ref index, true);

                    obj.ComList[i] = new ComParameters();
                    ComParameters com = obj.ComList[i];
                    com.ComIndex = i;
                    com.Baudrate = DeviceDataParse.ReadInt32(dataBytes, ref index, true);
                    com.Databit = DeviceDataParse.ReadInt32(dataBytes, ref index, true);
                    com.Parity = DeviceDataParse.ReadInt32(dataBytes, ref index, true);
                    com.Stopbit = DeviceDataParse.ReadInt32(dataBytes, ref index, true);
                    com.FlowCtrl = DeviceDataParse.ReadInt32(dataBytes, ref index, true);
                    // FlowCtrlStatus appears only in status records; the 188-byte setting block
                    // has no such field.
                    com.FlowCtrlStatus = DeviceDataParse.ReadInt32(dataBytes, ref index, true);
                    com.IntervalTimeout = DeviceDataParse.ReadUInt32(dataBytes, ref index, true);
                    com.MaxFrameLength = DeviceDataParse.ReadUInt32(dataBytes, ref index, true);
                    // Status records have no skipped words, forwarding mode or register fields,
                    // unlike setting blocks.
                    com.WorkMode = DeviceDataParse.ReadInt32(dataBytes, ref index, true);
                    
                }

            }

            return true;
        }


        #region 参数下拉列表相关内容
        /// <summary>
        /// These baud rates are offered when the "5.0" check passes; each key and label is the same
        /// number.
        /// </summary>
        private List<KeyValuePair<int, string>> GetBaudrateList()
        {
            //c2000 波特率支持2400到115200波特率。
            return new List<KeyValuePair<int, string>>
            {
               new KeyValuePair<int,string>(2400,"2400"),
               new KeyValuePair<int,string>(4800,"4800"),
               new KeyValuePair<int,string>(9600,"9600"),
               new KeyValuePair<int,string>(19200,"19200"),
               new KeyValuePair<int,string>(28800,"28800"),
               new KeyValuePair<int,string>(38400,"38400"),
               new KeyValuePair<int,string>(57600,"57600"),
               new KeyValuePair<int,string>(115200,"115200"),
            };
        }

        /// <summary>
        /// Keys 0, 1 and 2 are the parity codes held in ComParameters.Parity; labels come from the
        /// language resources.
        /// </summary>
        private List<KeyValuePair<int, string>> GetParityList()
        {
            return new List<KeyValuePair<int, string>>
            {
                new KeyValuePair<int,string>(0,MultiLanguageHelper.GetMultiLanguage("Common.No")),
                new KeyValuePair<int,string>(1,MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                new KeyValuePair<int,string>(2,MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck")),
            };
        }

        /// <summary>
        /// Keys are codes, not bit counts: code 2 is shown as "1.5" and code 3 as "2". Compare
        /// Stopbit against these codes, not against the labels.
        /// </summary>
        private List<KeyValuePair<int, string>> GetStopbitList()
        {
            return new List<KeyValuePair<int, string>>
            {
               new KeyValuePair<int,string>(1,"1"),
               new KeyValuePair<int,string>(2,"1.5"),
               new KeyValuePair<int,string>(3,"2"),              
            };
        }

        private List<KeyValuePair<int, string>> GetDatabitList()
        {
            // Offers a single choice, so only 8 data bits can be selected.
            return new List<KeyValuePair<int, string>>
            {
               new KeyValuePair<int,string>(8,"8"),
            };
        }
        #endregion 
    }
}
