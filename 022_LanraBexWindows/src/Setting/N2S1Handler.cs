/*
 * Converts one device model's settings block between the raw bytes returned by GetC2000SettingV2
 * and the network, serial-port and socket entries of a BaseDeviceObject. GetParam picks one of
 * three byte layouts by the block's length and records that length in DataLength. SetParam later
 * reads DataLength to pick the writer for the same layout, so GetParam has to run on an object
 * before SetParam. Each reader and its writer walk the same fields in the same order, one with a
 * running index and one with a growing byte list, so a field added to one side must be added to
 * the other at the same position. The option lists for baud rate, parity, stop bits and data bits
 * are attached both when settings are read and when status is read.
 */
using System;
using System.Collections.Generic;
using LanraBex.Entity;
using LanraBex.Windows.Common;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// StatusDataLength is a field on the handler instance and GetStatusParam rewrites it on every
    /// call, so its value reflects the last device whose status was read.
    /// </summary>
    public class N2S1Handler : BaseSettingHandler
    {
        public N2S1Handler()
        {
            ModelId = 554;

            SettingDataLength = 524;
            // StatusDataLength starts at 132, the same value GetStatusParam sets when the 5.1
            // version check fails.
            StatusDataLength = 132;
        }

        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            // A null block makes GetParam return false before anything on obj has been changed,
            // including DataLength.
            byte[] setting = GetC2000SettingV2(obj.MAC);
            if (setting == null)
            {
                return false;
            }
            // DataLength is kept on the object because SetParam has no other record of which
            // layout the device sent.
            obj.DataLength = setting.Length;
            if (setting.Length == 552)
            {
                // Only this branch allocates SocketList, with one entry per COM port, so the
                // socketSize that SettingFromBytes computes comes out as 1. Any list already on
                // the object is replaced.
                obj.SocketList = new SocketParameters[obj.ComList.Length];
                SettingFromBytes(setting, obj);
            }
            else if (setting.Length >= 600)
            {
                // This path keeps the SocketList already on the object, so its length sets how
                // many peer entries are read for each COM port.
                SettingFromBytesV2(setting, obj);
                // The forwarding-mode choices are attached only for this layout.
                obj.ComForwardingModeList = this.GetComForwardingModeList();
            }
            else
            {
                // Every other length below 600 that is not exactly 552 ends up here, for example
                // 540 or 580.
                SettingFromBytes1001(setting, obj);
            }

            //波特率准备数据
            obj.BaudrateList = GetBaudrateList(obj.Version);

            //校验位准备数据
            obj.ParityList = GetParityList();

            //停止位准备数据
            obj.StopBitList = GetStopbitList();

            //数据位准备数据
            obj.DataBitList = GetDatabitList(obj.Version);

            return true;
        }

        /// <summary>
        /// Reads the 552-byte layout in order: the network block, the device name, one block per
        /// COM port, then the wireless, register and keepalive fields. ComList and NetWorkList must
        /// already be allocated, and SocketList must be sized before the call.
        /// </summary>
        private void SettingFromBytes(byte[] data, BaseDeviceObject obj)
        {
            // Reading starts at 4 because SettingToBytes puts the 4-byte VerifyPassword at the
            // front of this layout, so the first 4 bytes hold no readable setting.
            int index = 4;
            NetWorkParameters nwp = new NetWorkParameters();
            nwp.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            nwp.LocalPort = DeviceDataParse.ReadInt32(data, ref index, false);
            nwp.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            nwp.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            // The stored flag is the inverse of UseStaticIP: a stored 0 gives UseStaticIP 1, and
            // any nonzero value gives 0.
            nwp.UseStaticIP = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index, false)));
            nwp.ServerIP = DeviceDataParse.ReadString(data, ref index, 64);
            nwp.ServerPort = DeviceDataParse.ReadInt32(data, ref index, false);
            nwp.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            nwp.WorkMode = DeviceDataParse.ReadUInt32(data, ref index, false);
            // AutoUpload is true only when the stored short is exactly 1; a value of 2 reads as
            // false.
            nwp.AutoUpload = DeviceDataParse.ReadInt16(data, ref index, false) == 1;
            nwp.DeviceID = DeviceDataParse.ReadUInt16(data, ref index, false);

            obj.Name = DeviceDataParse.ReadString(data, ref index, 20);

            obj.NetWorkList[0] = nwp;

            // Integer division gives the number of peer entries for each COM port. With the list
            // allocated in GetParam this is 1. An empty ComList makes the division throw
            // DivideByZeroException.
            int socketSize = obj.SocketList.Length / obj.ComList.Length;
            NetWorkParameters netParam = obj.NetWorkList[0];

            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // Work mode and local port are stored once per COM port and copied into every
                // socket entry of that port.
                int socketWorkMode = DeviceDataParse.ReadInt32(data, ref index, false);
                int socketLocalPort = DeviceDataParse.ReadInt32(data, ref index, false);
                for (int j = 0; j < socketSize; j++)
                {
                    SocketParameters socketParam = new SocketParameters();
                    socketParam.ComIndex = i;
                    socketParam.WorkMode = socketWorkMode;
                    socketParam.LocalPort = socketLocalPort;
                    socketParam.PeerName = DeviceDataParse.ReadString(data, ref index, 64);
                    socketParam.PeerPort = DeviceDataParse.ReadInt32(data, ref index, false);
                    obj.SocketList[i * socketSize + j] = socketParam;
                }
                // In this layout the use-socket flag comes after the peer entries. It is stored
                // inverted, like UseStaticIP, and applied to every socket of the port.
                int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index, false)));
                for (int j = 0; j < socketSize; j++)
                {
                    obj.SocketList[i * socketSize + j].UseSocket = useSocket;
                }

                ComParameters comParam = new ComParameters();
                comParam.ComIndex = i;
                comParam.Baudrate = DeviceDataParse.ReadInt32(data, ref index, false);
                comParam.Databit = DeviceDataParse.ReadInt32(data, ref index, false);
                comParam.Parity = DeviceDataParse.ReadInt32(data, ref index, false);
                comParam.Stopbit = DeviceDataParse.ReadInt32(data, ref index, false);
                comParam.FlowCtrl = DeviceDataParse.ReadInt32(data, ref index, false);
                comParam.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref index, false);
                comParam.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref index, false);
                // Skips 16 bytes that are not mapped to any property. SettingToBytes writes zeros
                // there.
                index += 16;
                // In this layout WorkMode and ComForwardingMode take 2 bytes each, unlike the
                // 4-byte fields in the V2 layout.
                comParam.WorkMode = DeviceDataParse.ReadInt16(data, ref index, false);
                comParam.ComForwardingMode = DeviceDataParse.ReadInt16(data, ref index, false);

                obj.ComList[i] = comParam;
            }

            // The wireless fields come after all COM blocks, so their offset depends on the number
            // of COM ports and sockets.
            netParam.NetWorkType = DeviceDataParse.ReadInt32(data, ref index, false);
            netParam.APChannel = DeviceDataParse.ReadInt32(data, ref index, false);
            netParam.APSSID = DeviceDataParse.ReadString(data, ref index, 32);
            netParam.APPwd = DeviceDataParse.ReadString(data, ref index, 64);
            netParam.STASSID = DeviceDataParse.ReadString(data, ref index, 32);
            netParam.STAPwd = DeviceDataParse.ReadString(data, ref index, 64);

            netParam.CanSetRegisterType = true;
            // RegisterType chooses how RegisterData is shown: 0 gives spaced hex text, and any
            // other value gives ASCII text.
            netParam.RegisterType = (int)DeviceDataParse.ReadUInt32(data, ref index, false);
            netParam.RegisterLength = (int)DeviceDataParse.ReadUInt32(data, ref index, false);
            // At most 40 bytes are decoded. A RegisterLength of 12 reads 12 bytes, while a
            // RegisterLength of 60 reads all 40.
            int registerMaxLen = 40;
            if (netParam.RegisterLength < registerMaxLen)
            {
                registerMaxLen = netParam.RegisterLength;
            }
            byte[] registerData = DeviceDataParse.ReadBytes(data, ref index, registerMaxLen);
            if (netParam.RegisterType == 0)
            {
                // For example, the bytes 0x12 0xAB 0x05 become "12 AB 05".
                netParam.RegisterData = BitConverter.ToString(registerData).Replace("-", " ");
            }
            else
            {
                netParam.RegisterData = System.Text.Encoding.ASCII.GetString(registerData);
            }
            // Moves the index past the unused rest of the fixed 40-byte field so the keepalive
            // fields start at the same offset whatever the length. With a RegisterLength of 12,
            // this skips 28 bytes.
            index += 40 - registerMaxLen;

            netParam.CanSetKeeplive = true;
            netParam.KeepliveSwitch = DeviceDataParse.ReadUInt16(data, ref index, false);
            netParam.KeepPackType = DeviceDataParse.ReadUInt16(data, ref index, false);
            netParam.KeepliveTime = DeviceDataParse.ReadUInt32(data, ref index, false);
            netParam.KeepPackLen = DeviceDataParse.ReadUInt32(data, ref index, false);

            // The keepalive packet uses the same clamp to 40 bytes. No skip follows it because it
            // is the last field read.
            registerMaxLen = 40;
            if (netParam.KeepPackLen < registerMaxLen)
            {
                registerMaxLen = (int)netParam.KeepPackLen;
            }
            registerData = DeviceDataParse.ReadBytes(data, ref index, registerMaxLen);
            if (netParam.KeepPackType == 0)
            {
                netParam.KeeplivePack = BitConverter.ToString(registerData).Replace("-", " ");
            }
            else
            {
                netParam.KeeplivePack = System.Text.Encoding.ASCII.GetString(registerData);
            }
        }

        /// <summary>
        /// Reads the layout of 600 bytes or more. It starts at offset 0 with no password prefix,
        /// reads the network and keepalive fields, then reads one block per COM port holding
        /// serial, socket, forwarding and register settings.
        /// </summary>
        private void SettingFromBytesV2(byte[] data, BaseDeviceObject obj)
        {
            int index = 0;

            NetWorkParameters nwp = new NetWorkParameters();
            // Unlike the 552-byte layout, UseStaticIP is stored here as is, with no inversion.
            nwp.UseStaticIP = DeviceDataParse.ReadInt32(data, ref index, false);
            nwp.IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            nwp.IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            nwp.IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));
            nwp.IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref index, false));

            nwp.CanSetKeeplive = true;
            // Each keepalive field takes 4 bytes and is narrowed to the property type. KeepPackLen
            // keeps only its low 16 bits, so a stored 0x00010005 reads as 5.
            nwp.KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref index, false);
            nwp.KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref index, false);
            nwp.KeepliveTime = (uint)DeviceDataParse.ReadInt32(data, ref index, false);
            nwp.KeepPackLen = (uint)(ushort)DeviceDataParse.ReadInt32(data, ref index, false);
            int size = 40;
            // The whole 40-byte field is read before the length is clamped, so the index always
            // moves 40 bytes and only the decoding is shortened.
            byte[] datetemp = DeviceDataParse.ReadBytes(data, ref index, size);
            if (nwp.KeepPackLen < size)
            {
                size = (int)nwp.KeepPackLen;
            }
            if (nwp.KeepPackType == 0)
            {
                nwp.KeeplivePack = BitConverter.ToString(datetemp, 0, size).Replace("-", " ");
            }
            else
            {
                nwp.KeeplivePack = System.Text.Encoding.ASCII.GetString(datetemp, 0, size);
            }

            obj.NetWorkList[0] = nwp;

            // An empty ComList throws DivideByZeroException. A SocketList shorter than ComList
            // gives 0 peer entries for each port.
            int socketSize = obj.SocketList.Length / obj.ComList.Length;

            for (int i = 0; i < obj.ComList.Length; i++)
            {
                ComParameters comParam = new ComParameters();
                comParam.ComIndex = i;

                comParam.Baudrate = DeviceDataParse.ReadInt32(data, ref index, false);
                comParam.Databit = DeviceDataParse.ReadInt32(data, ref index, false);
                comParam.Parity = DeviceDataParse.ReadInt32(data, ref index, false);
                comParam.Stopbit = DeviceDataParse.ReadInt32(data, ref index, false);
                comParam.FlowCtrl = DeviceDataParse.ReadInt32(data, ref index, false);
                comParam.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref index, false);
                comParam.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref index, false);
                // Skips 16 bytes with no property, matching the zeros that SettingToBytesV2
                // writes.
                index += 16;

                // WorkMode is 4 bytes in this layout.
                comParam.WorkMode = DeviceDataParse.ReadInt32(data, ref index, false);

                int socketWorkMode = DeviceDataParse.ReadInt32(data, ref index, false);
                int socketLocalPort = DeviceDataParse.ReadInt32(data, ref index, false);
                // Here the inverted use-socket flag comes before the peer entries, not after them
                // as in the 552-byte layout.
                int useSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index, false)));

                for (int j = 0; j < socketSize; j++)
                {
                    SocketParameters socketParam = new SocketParameters();
                    socketParam.ComIndex = i;
                    socketParam.WorkMode = socketWorkMode;
                    socketParam.LocalPort = socketLocalPort;
                    socketParam.PeerName = DeviceDataParse.ReadString(data, ref index, 64);
                    socketParam.PeerPort = DeviceDataParse.ReadInt32(data, ref index, false);
                    obj.SocketList[i * socketSize + j] = socketParam;
                }

                for (int j = 0; j < socketSize; j++)
                {
                    obj.SocketList[i * socketSize + j].UseSocket = useSocket;
                }

                // Each COM port has its own forwarding mode, stored after that port's peer
                // entries.
                comParam.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref index, false);

                comParam.CanSetRegister = true;
                // Any nonzero stored value turns RegisterSwitch on.
                comParam.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref index, false));
                comParam.RegisterType = DeviceDataParse.ReadInt32(data, ref index, false);
                comParam.RegisterLength = DeviceDataParse.ReadInt32(data, ref index, false);
                size = 40;
                // The per-port register data uses the same fixed 40-byte field: all 40 bytes are
                // consumed, and at most RegisterLength of them are decoded.
                datetemp = DeviceDataParse.ReadBytes(data, ref index, size);
                if (comParam.RegisterLength < size)
                {
                    size = comParam.RegisterLength;
                }
                if (comParam.RegisterType == 0)
                {
                    comParam.RegisterData = BitConverter.ToString(datetemp, 0, size).Replace("-", " ");
                }
                else
                {
                    comParam.RegisterData = System.Text.Encoding.ASCII.GetString(datetemp, 0, size);
                }
                obj.ComList[i] = comParam;
            }
        }

        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            byte[] setting = null;
            // The writer must match the layout that GetParam read, so the choice uses the stored
            // DataLength. Below 600 bytes, exactly 552 bytes selects the older flat layout and any
            // other length the 1001 layout.
            if (obj.DataLength >= 600)
            {
                setting = SettingToBytesV2(obj);
            }
            else if (obj.DataLength == 552)
            {
                setting = SettingToBytes(obj);
            }
            else
            {
                setting = SettingToBytes1001(obj);
            }
            return SetC2000SettingV2(obj.MAC, setting);
        }

        /// <summary>
        /// Builds the 552-byte layout that SettingFromBytes reads, adding the 4-byte VerifyPassword
        /// first. passwordBigEndian changes the byte order of the password only; every other field
        /// is written with that flag set to false.
        /// </summary>
        private byte[] SettingToBytes(BaseDeviceObject obj, bool passwordBigEndian = false)
        {
            List<byte> arry = new List<byte>();
            if (passwordBigEndian)
            {
                arry.AddRange(DeviceDataParse.ObjectToBytes(obj.VerifyPassword, FieldType.UInt, true));
            }
            else
            {
                arry.AddRange(DeviceDataParse.ObjectToBytes(obj.VerifyPassword, FieldType.UInt, false));
            }
            // From here on, the field order matches SettingFromBytes starting at offset 4.
            arry.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            arry.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].LocalPort, FieldType.UInt, false));
            arry.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            arry.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            // Inverts UseStaticIP back to the stored form, so a UseStaticIP of 1 is written as 0.
            arry.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.NetWorkList[0].UseStaticIP)), FieldType.Int, false));
            arry.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].ServerIP, 64));
            arry.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].ServerPort, FieldType.Int, false));
            arry.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            arry.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].WorkMode, FieldType.UInt, false));
            arry.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].AutoUpload ? 1 : 0, FieldType.Short, false));
            arry.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].DeviceID, FieldType.Short, false));
            arry.AddRange(DeviceDataParse.StringToBytes(obj.Name, 20));

            int socketSize = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                // Only the first socket of each COM port supplies the work mode and local port.
                // Different values on that port's other sockets are not written.
                arry.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketSize].WorkMode, FieldType.Int, false));
                arry.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketSize].LocalPort, FieldType.Int, false));

                for (int j = 0; j < socketSize; j++)
                {
                    arry.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketSize + j].PeerName, FieldType.String, false, 64));
                    arry.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketSize + j].PeerPort, FieldType.Int, false));
                }
                // The use-socket flag also comes from the first socket of the port and is inverted
                // before it is written.
                arry.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.SocketList[i * socketSize].UseSocket)), FieldType.Int, false));

                arry.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Baudrate, FieldType.Int, false));
                arry.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Databit, FieldType.Int, false));
                arry.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Parity, FieldType.Int, false));
                arry.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Stopbit, FieldType.Int, false));
                arry.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].FlowCtrl, FieldType.Int, false));
                arry.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].IntervalTimeout, FieldType.UInt, false));
                arry.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].MaxFrameLength, FieldType.UInt, false));
                // Fills the 16 reserved bytes that the reader skips.
                arry.AddRange(new byte[16]);
                arry.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].WorkMode, FieldType.Short, false));
                arry.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].ComForwardingMode, FieldType.Short, false));
            }

            arry.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].NetWorkType, FieldType.Int, false));
            arry.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].APChannel, FieldType.Int, false));
            arry.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].APSSID, 32));
            arry.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].APPwd, 64));
            arry.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].STASSID, 32));
            arry.AddRange(DeviceDataParse.StringToBytes(obj.NetWorkList[0].STAPwd, 64));
            // RegisterType and RegisterData are written with RegisterToBytes, the encoder the
            // network page checks the register text with.
            arry.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].RegisterType, FieldType.UInt, false));
            // A zeroed 40-byte buffer keeps the field a fixed size. Encoded bytes beyond 40 are
            // dropped, and shorter data is padded with zeros. For example, 3 bytes are written
            // with a length of 3 followed by 37 zeros.
            byte[] netParamRegisterData = new byte[40];
            byte[] temp1 = BaseDeviceObject.RegisterToBytes(obj.NetWorkList[0].RegisterType, obj.NetWorkList[0].RegisterData);
            int dataLen1 = temp1.Length;
            if (dataLen1 > netParamRegisterData.Length)
            {
                dataLen1 = netParamRegisterData.Length;
            }
            Array.Copy(temp1, netParamRegisterData, dataLen1);
            // The length written is the number of bytes copied, not the RegisterLength property,
            // so it always matches the data in the buffer.
            arry.AddRange(DeviceDataParse.ObjectToBytes(dataLen1, FieldType.UInt, false));
            arry.AddRange(netParamRegisterData);

            arry.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.Short, false));
            arry.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.Short, false));
            arry.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.UInt, false));
            netParamRegisterData = new byte[40];
            // The keepalive packet is encoded by its type and then clamped and padded to 40 bytes
            // in the same way as the register data.
            temp1 = BaseDeviceObject.KeepliveToBytes(obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            dataLen1 = temp1.Length;
            if (dataLen1 > netParamRegisterData.Length)
            {
                dataLen1 = netParamRegisterData.Length;
            }
            Array.Copy(temp1, netParamRegisterData, dataLen1);
            // As with the register data, the written length is the clamped byte count, not the
            // KeepPackLen property.
            arry.AddRange(DeviceDataParse.ObjectToBytes(dataLen1, FieldType.Int, false));
            arry.AddRange(netParamRegisterData);

            return arry.ToArray();
        }

        /// <summary>
        /// Builds the layout of 600 bytes or more that SettingFromBytesV2 reads. It has no password
        /// prefix and writes the same fields in the same order, with the keepalive fields widened
        /// to 4 bytes each.
        /// </summary>
        private byte[] SettingToBytesV2(BaseDeviceObject obj)
        {
            List<byte> data = new List<byte>();

            // UseStaticIP is written without inversion, matching the V2 reader.
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.Int, false));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            data.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.Int, false));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.Int, false));
            data.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.Int, false));
            byte[] netParamRegisterData = new byte[40];
            byte[] temp1 = BaseDeviceObject.KeepliveToBytes((int)obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int dataLen1 = temp1.Length;
            if (dataLen1 > netParamRegisterData.Length)
            {
                dataLen1 = netParamRegisterData.Length;
            }
            Array.Copy(temp1, netParamRegisterData, dataLen1);
            // The written length is the clamped byte count, so a packet longer than 40 bytes is
            // stored with a length of 40.
            data.AddRange(DeviceDataParse.ObjectToBytes(dataLen1, FieldType.Int, false));
            data.AddRange(netParamRegisterData);

            // This is the same per-port socket count the reader used, so the number of peer
            // entries written matches the number read when SocketList has not been resized in
            // between.
            int socketSize = obj.SocketList.Length / obj.ComList.Length;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Baudrate, FieldType.Int, false));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Databit, FieldType.Int, false));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Parity, FieldType.Int, false));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].Stopbit, FieldType.Int, false));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].FlowCtrl, FieldType.Int, false));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].IntervalTimeout, FieldType.UInt, false));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].MaxFrameLength, FieldType.UInt, false));
                data.AddRange(new byte[16]);
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].WorkMode, FieldType.Int, false));

                data.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketSize].WorkMode, FieldType.Int, false));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketSize].LocalPort, FieldType.Int, false));
                // The inverted use-socket flag goes before the peer entries, which is the V2
                // order.
                data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(obj.SocketList[i * socketSize].UseSocket)), FieldType.Int, false));
                for (int j = 0; j < socketSize; j++)
                {
                    data.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketSize + j].PeerName, FieldType.String, false, 64));
                    data.AddRange(DeviceDataParse.ObjectToBytes(obj.SocketList[i * socketSize + j].PeerPort, FieldType.Int, false));
                }

                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].ComForwardingMode, FieldType.Int, false));
                // RegisterSwitch is written as 1 or 0.
                data.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(obj.ComList[i].RegisterSwitch), FieldType.Int, false));
                data.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[i].RegisterType, FieldType.Int, false));
                byte[] registerData = new byte[40];
                // The register data is encoded by RegisterType and stored in a fixed 40-byte field
                // with the clamped length placed before it.
                byte[] temp = BaseDeviceObject.RegisterToBytes(obj.ComList[i].RegisterType, obj.ComList[i].RegisterData);
                int dataLen = temp.Length;
                if (dataLen > registerData.Length)
                {
                    dataLen = registerData.Length;
                }
                Array.Copy(temp, registerData, dataLen);
                data.AddRange(DeviceDataParse.ObjectToBytes(dataLen, FieldType.Int, false));
                data.AddRange(registerData);
            }

            return data.ToArray();
        }

        /// <summary>
        /// Returns the same nine rates on every call. Each entry's value and display text are the
        /// same number.
        /// </summary>
        private List<KeyValuePair<int, string>> GetBaudrateList(string version)
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int,string>(1200,"1200"),
                new KeyValuePair<int,string>(2400,"2400"),
                new KeyValuePair<int,string>(4800,"4800"),
                new KeyValuePair<int,string>(9600,"9600"),
                new KeyValuePair<int,string>(19200,"19200"),
                new KeyValuePair<int,string>(28800,"28800"),
                new KeyValuePair<int,string>(38400,"38400"),
                new KeyValuePair<int,string>(57600,"57600"),
                new KeyValuePair<int,string>(115200,"115200")
            };
            return list;
        }

        private List<KeyValuePair<int, string>> GetParityList()
        {
            // The parity codes are 0 for none, 1 for odd and 2 for even. The labels come from
            // MultiLanguageHelper, so their text follows the current language.
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int,string>(0,WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.No")),
                new KeyValuePair<int,string>(1,WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.OddCheck")),
                new KeyValuePair<int,string>(2,WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.EvenCheck"))
            };
            return list;
        }

        private List<KeyValuePair<int, string>> GetStopbitList()
        {
            // The stop-bit codes do not equal the bit counts: code 2 is shown as "1.5" and code 3
            // as "2".
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int,string>(1,"1"),
                new KeyValuePair<int,string>(2,"1.5"),
                new KeyValuePair<int,string>(3,"2")
            };
            return list;
        }

        private List<KeyValuePair<int, string>> GetDatabitList(string version)
        {
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>();
            // When VersionCompare("5.0", version) returns false, 6 and 7 are offered before 8.
            // Otherwise the list holds only 8, which is always the last entry.
            if (!DeviceSettingManager.Singleton.VersionCompare("5.0", version))
            {
                list.Add(new KeyValuePair<int, string>(6, "6"));
                list.Add(new KeyValuePair<int, string>(7, "7"));
            }
            list.Add(new KeyValuePair<int, string>(8, "8"));
            return list;
        }

        private List<KeyValuePair<int, string>> GetComForwardingModeList()
        {
            // The forwarding-mode codes are 0, 1 and 2, but their label keys end in 1, 5 and 7, so
            // a key suffix is not the code.
            List<KeyValuePair<int, string>> list = new List<KeyValuePair<int, string>>()
            {
                new KeyValuePair<int,string>(0,WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType1")),
                new KeyValuePair<int,string>(1,WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType5")),
                new KeyValuePair<int,string>(2,WelneTro.Utility.MultiLanguage.MultiLanguageHelper.GetMultiLanguage("Common.ComWorkType7"))
            };
            return list;
        }

        /// <summary>
        /// 获取设备状态参数
        /// </summary>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            //波特率准备数据
            obj.BaudrateList = GetBaudrateList(obj.Version);

            //校验位准备数据
            obj.ParityList = GetParityList();

            //停止位准备数据
            obj.StopBitList = GetStopbitList();

            //数据位准备数据
            obj.DataBitList = GetDatabitList(obj.Version);

            // A passing check sets StatusDataLength to 136 and reads status through
            // GetStatusParamV4 instead of the base reader.
            if (DeviceSettingManager.Singleton.VersionCompare("5.1", obj.Version))
            {
                StatusDataLength = 136;
                return GetStatusParamV4(obj);
            }

            // The reset is needed because StatusDataLength stays on the handler between calls.
            // Without it, a 136 left from a newer device would be used for the next device read.
            StatusDataLength = 132;
            return base.GetStatusParam(obj);
        }
    }
}
