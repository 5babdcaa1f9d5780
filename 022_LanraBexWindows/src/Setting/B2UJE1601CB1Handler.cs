using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Entity;
using LanraBex.Helper;
using LanraBex.Windows.Common;
using LanraBex.Message;
using System.Collections.Generic;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// B2UJE1601CB1产品的型号ID为：4361
    /// B2UJE1601CB1handler
    /// </summary>
    public class B2UJE1601CB1Handler : MultipleSerialConnectHandler
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public B2UJE1601CB1Handler()
        {
            ModelId = 4361;
            SettingDataLength = 1076;
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool GetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            // When this comparison returns true, none of the index-based reads below run and the
            // result is whatever GetDeviceParam returns.
            if(DeviceSettingManager.Singleton.VersionCompare("4.1.0.0",obj.Version))
            {
                return GetDeviceParam(obj);
            }

            // SocketList is replaced with an empty array sized to ComList before any read. A
            // failed read therefore leaves the ports after the failure with null SocketList
            // entries.
            obj.SocketList = new SocketParameters[obj.ComList.Length];

            // 获取网络参数
            int length = 80;
            // Index 0 selects the network block. The 2000 and trailing 0 are passed unchanged to
            // every request in this class.
            byte[] data = GetC2000SettingByIndex(obj.MAC, length, 0, 2000, 0);
            if (data == null || data.Length != length)
            {
                return false;
            }

            NetParamFromBytes(data, obj);
            // Short pause after the network read, before the port reads start.
            Thread.Sleep(20);

            // 获取串口参数
            length = 188;
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                int times = 3;
                // A reply of the right length can still carry another port's index. Only that case
                // is retried, up to three times. A null or short reply ends the whole read at
                // once, and so do three replies that all carry the wrong index.
                int t = 0;
                for (; t < times; t++)
                {
                    // The port number sent is i+1 because index 0 is the network block. Port 0 of
                    // ComList is requested as index 1, port 1 as index 2, and so on.
                    data = GetC2000SettingByIndex(obj.MAC, length, i + 1, 2000, 0);
                    if (data == null || data.Length != length)
                    {
                        return false;
                    }

                    int pos = 0;
                    // The first dword of each port block echoes its index. ComParamToBytes writes
                    // comIndex+1 in the same place.
                    int index = DeviceDataParse.ReadInt32(data, ref pos, true);
                    if (index == i + 1)
                    {
                        ComParamFromBytes(data, obj, i);
                        break;
                    }
                    Thread.Sleep(100);
                }
                // The loop only reaches t == times when no reply carried the right index. A
                // successful parse breaks out with t below 3.
                if (t == times)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 从字节流中解析出网络参数（如IP、子网掩码）
        /// </summary>
        /// <param name="data"></param>
        /// <param name="obj"></param>
        private void NetParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            // Offsets 0–3 hold the block index, written as 0 by NetParamToBytes, so parsing starts
            // at 4. Layout: UseStaticIP at 4, four IPs at 8–23, keepalive switch, type, time and
            // length at 24–39, and a 40-byte keepalive payload at 40–79.
            int pos = 4;
            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].UseStaticIP = DeviceDataParse.ReadInt32(data, ref pos, true);
            // IP dwords are read with the byte-order flag false, unlike the other fields, which
            // use true.
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));

            obj.NetWorkList[0].CanSetKeeplive = true;
            obj.NetWorkList[0].KeepliveSwitch = (ushort)DeviceDataParse.ReadInt32(data, ref pos, true);
            obj.NetWorkList[0].KeepPackType = (ushort)DeviceDataParse.ReadInt32(data, ref pos, true);
            obj.NetWorkList[0].KeepliveTime = DeviceDataParse.ReadUInt32(data, ref pos, true);
            obj.NetWorkList[0].KeepPackLen = DeviceDataParse.ReadUInt32(data, ref pos, true);
            // Only min(40, KeepPackLen) payload bytes are read. With KeepPackLen 6, bytes 40–45
            // are taken and the rest of the 40-byte slot is ignored.
            int len = 40;
            if (obj.NetWorkList[0].KeepPackLen < len)
            {
                len = (int)obj.NetWorkList[0].KeepPackLen;
            }
            byte[] temp = DeviceDataParse.ReadBytes(data, ref pos, len);
            // Type 0 renders the payload as spaced hex, so bytes 0x41 0x42 become "41 42". Any
            // other type decodes it as ASCII, giving "AB".
            if (obj.NetWorkList[0].KeepPackType == 0)
            {
                obj.NetWorkList[0].KeeplivePack = BitConverter.ToString(temp).Replace("-", " ");
            }
            else
            {
                obj.NetWorkList[0].KeeplivePack = Encoding.ASCII.GetString(temp);
            }
        }

        /// <summary>
        /// 从字节流中解析出串口参数（如端口号、工作模式等）
        /// </summary>
        /// <param name="data"></param>
        /// <param name="obj"></param>
        /// <param name="comIndex"></param>
        private void ComParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            // Port block layout: index 0, socket fields 4–83 (PeerName is a 64-byte string at 12),
            // serial fields 84–111, 16 skipped bytes 112–127, work mode to register length
            // 128–147, register data 148–187.
            int pos = 4;
            obj.SocketList[comIndex] = new SocketParameters();
            SocketParameters socket = obj.SocketList[comIndex];
            socket.ComIndex = comIndex;
            socket.WorkMode = DeviceDataParse.ReadInt32(data, ref pos, true);
            socket.LocalPort = DeviceDataParse.ReadInt32(data, ref pos, true);
            socket.PeerName = DeviceDataParse.ReadString(data, ref pos, 64);
            socket.PeerPort = DeviceDataParse.ReadInt32(data, ref pos, true);
            // The device stores the opposite of UseSocket, so nonzero becomes 0 and zero becomes
            // 1. ComParamToBytes inverts it again before writing.
            socket.UseSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref pos, true)));

            obj.ComList[comIndex] = new ComParameters();
            ComParameters comParam = obj.ComList[comIndex];
            comParam.ComIndex = comIndex;
            comParam.Baudrate = DeviceDataParse.ReadInt32(data, ref pos, true);
            comParam.Databit = DeviceDataParse.ReadInt32(data, ref pos, true);
            comParam.Parity = DeviceDataParse.ReadInt32(data, ref pos, true);
            comParam.Stopbit = DeviceDataParse.ReadInt32(data, ref pos, true);
            comParam.FlowCtrl = DeviceDataParse.ReadInt32(data, ref pos, true);
            comParam.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref pos, true);
            comParam.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref pos, true);
            // Skips the four dwords that ComParamToBytes always writes as zero.
            pos += 16;
            comParam.WorkMode = DeviceDataParse.ReadInt32(data, ref pos, true);
            comParam.ComForwardingMode = DeviceDataParse.ReadInt32(data, ref pos, true);
            comParam.RegisterSwitch = Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref pos, true));
            comParam.RegisterType = DeviceDataParse.ReadInt32(data, ref pos, true);
            comParam.RegisterLength = DeviceDataParse.ReadInt32(data, ref pos, true);
            int len = 40;
            // Unlike the keepalive payload, all 40 register bytes are read first, and only
            // afterwards is the visible length trimmed to RegisterLength.
            byte[] temp = DeviceDataParse.ReadBytes(data, ref pos, len);
            if (comParam.RegisterLength < len)
            {
                len = comParam.RegisterLength;
            }
            // Same rendering rule as the keepalive payload: type 0 gives spaced hex, any other
            // type gives ASCII.
            if (comParam.RegisterType == 0)
            {
                comParam.RegisterData = BitConverter.ToString(temp, 0, len).Replace("-", " ");
            }
            else
            {
                comParam.RegisterData = Encoding.ASCII.GetString(temp, 0, len);
            }
        }

        /// <summary>
        /// 设置参数
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool SetParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }
            // Same version split as GetParam. Here, a true result routes everything to
            // SetDeviceParam.
            if(DeviceSettingManager.Singleton.VersionCompare("4.1.0.0",obj.Version))
            {
                return SetDeviceParam(obj);
            }

            byte[] data = NetParamToBytes(obj);
            // The final flag is false for the network block and for every port block except the
            // last. With an empty ComList, no write ever passes true.
            if (!SetC2000SettingByIndex(obj.MAC, data, 0, 2000, 0, false))
            {
                return false;
            }

            // Writes stop at the first failure. Blocks already sent, including the network block,
            // stay written.
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                byte[] temp = ComParamToBytes(obj, i);
                // The block index sent is i+1, matching the index GetParam expects back for the
                // same port.
                if (!SetC2000SettingByIndex(obj.MAC, temp, i + 1, 2000, 0, i == (obj.ComList.Length - 1)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 将网络参数转换为字节流
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private byte[] NetParamToBytes(BaseDeviceObject obj)
        {
            // Builds the same field order NetParamFromBytes reads. The leading 0 is the block
            // index.
            List<byte> list = new List<byte>();
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.DWORD, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].UseStaticIP, FieldType.DWORD, true));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPAddr));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPNetMask));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPGateway));
            list.AddRange(DeviceDataParse.IPStringToBytes(obj.NetWorkList[0].IPDnsServer));

            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveSwitch, FieldType.DWORD, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepPackType, FieldType.DWORD, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.NetWorkList[0].KeepliveTime, FieldType.DWORD, true));
            byte[] temp = new byte[40];
            // The encoded payload is cut to 40 bytes and zero-padded into a fixed 40-byte slot. A
            // 50-byte payload is written with length 40; a 6-byte one is written with length 6
            // followed by 34 zero bytes.
            byte[] bytes = BaseDeviceObject.KeepliveToBytes(obj.NetWorkList[0].KeepPackType, obj.NetWorkList[0].KeeplivePack);
            int length = bytes.Length;
            if (length > temp.Length)
            {
                length = temp.Length;
            }
            Array.Copy(bytes, temp, length);
            // The length field is the truncated length, so a read back never sees more than 40.
            list.AddRange(DeviceDataParse.ObjectToBytes(length, FieldType.DWORD, true));
            list.AddRange(temp);

            return list.ToArray();
        }

        /// <summary>
        /// 将串口参数转换为字节流
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="comIndex"></param>
        /// <returns></returns>
        private byte[] ComParamToBytes(BaseDeviceObject obj, int comIndex)
        {
            List<byte> list = new List<byte>();
            // The leading dword is the port's index, comIndex+1. SocketList[comIndex] and
            // ComList[comIndex] must both be filled, for example by an earlier GetParam.
            list.AddRange(DeviceDataParse.ObjectToBytes(comIndex + 1, FieldType.DWORD, true));
            SocketParameters socket = obj.SocketList[comIndex];
            list.AddRange(DeviceDataParse.ObjectToBytes(socket.WorkMode, FieldType.DWORD, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(socket.LocalPort, FieldType.DWORD, true));
            list.AddRange(DeviceDataParse.StringToBytes(socket.PeerName, 64, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(socket.PeerPort, FieldType.DWORD, true));
            // Re-inverts UseSocket to the device's stored sense, undoing the inversion done when
            // the block was parsed.
            list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(!Convert.ToBoolean(socket.UseSocket)), FieldType.DWORD, true));

            list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[comIndex].Baudrate, FieldType.DWORD, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[comIndex].Databit, FieldType.DWORD, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[comIndex].Parity, FieldType.DWORD, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[comIndex].Stopbit, FieldType.DWORD, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[comIndex].FlowCtrl, FieldType.DWORD, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[comIndex].IntervalTimeout, FieldType.DWORD, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[comIndex].MaxFrameLength, FieldType.DWORD, true));
            // These four zero dwords fill the 16 bytes ComParamFromBytes skips.
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.DWORD, true));// 保留0
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.DWORD, true));// 保留0
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.DWORD, true));// 保留0
            list.AddRange(DeviceDataParse.ObjectToBytes(0, FieldType.DWORD, true));// 保留0
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[comIndex].WorkMode, FieldType.DWORD, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[comIndex].ComForwardingMode, FieldType.DWORD, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(Convert.ToInt32(obj.ComList[comIndex].RegisterSwitch), FieldType.DWORD, true));
            list.AddRange(DeviceDataParse.ObjectToBytes(obj.ComList[comIndex].RegisterType, FieldType.DWORD, true));
            byte[] temp = new byte[40];
            // Register data gets the same 40-byte cap and zero padding as the keepalive payload.
            byte[] bytes = BaseDeviceObject.RegisterToBytes(obj.ComList[comIndex].RegisterType, obj.ComList[comIndex].RegisterData);
            int length = bytes.Length;
            if (length > temp.Length)
            {
                length = temp.Length;
            }
            Array.Copy(bytes, temp, length);
            list.AddRange(DeviceDataParse.ObjectToBytes(length, FieldType.DWORD, true));
            list.AddRange(temp);
            return list.ToArray();
        }

        /// <summary>
        /// 获取状态请求数据
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        private byte[] GetRequestData(int index)
        {
            // The request body is just the block index as one dword: 0 for network status, i+1 for
            // port i.
            byte[] data = DeviceDataParse.ObjectToBytes(index, FieldType.DWORD, true);
            return data;
        }

        /// <summary>
        /// 获取状态
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool GetStatusParam(BaseDeviceObject obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Same version split; a true result hands the status read to GetDeviceStatusParam.
            if(DeviceSettingManager.Singleton.VersionCompare("4.1.0.0",obj.Version))
            {
                return GetDeviceStatusParam(obj);
            }

            obj.SocketList = new SocketParameters[obj.ComList.Length];

            // 获取网络参数
            int length = 20;
            // Network status is a 20-byte block: the index dword followed by four IP dwords.
            byte[] data = GetC2000StatusData(obj.MAC, length, 2000, GetRequestData(0), 0);
            if (data == null || data.Length != length)
            {
                return false;
            }

            NetStatusParamFromBytes(data, obj);

            // 获取串口参数
            length = 132;
            // Unlike GetParam, port status replies are not checked for their index and are not
            // retried. Any null reply, or one that is not 132 bytes long, ends the read with
            // false.
            for (int i = 0; i < obj.ComList.Length; i++)
            {
                data = GetC2000StatusData(obj.MAC, length, 2000, GetRequestData(i + 1), 0);
                if (data == null || data.Length != length)
                {
                    return false;
                }

                ComStatusParamFromBytes(data, obj, i);
                Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// 状态网络参数解析
        /// </summary>
        /// <param name="data"></param>
        /// <param name="obj"></param>
        private void NetStatusParamFromBytes(byte[] data, BaseDeviceObject obj)
        {
            int pos = 4;
            // NetWorkList[0] is replaced outright, so UseStaticIP and the keepalive fields are
            // left at the defaults of a new NetWorkParameters.
            obj.NetWorkList[0] = new NetWorkParameters();
            obj.NetWorkList[0].IPAddr = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPNetMask = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPGateway = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            obj.NetWorkList[0].IPDnsServer = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
        }

        /// <summary>
        /// 状态串口参数解析
        /// </summary>
        /// <param name="data"></param>
        /// <param name="obj"></param>
        /// <param name="comIndex"></param>
        private void ComStatusParamFromBytes(byte[] data, BaseDeviceObject obj, int comIndex)
        {
            // Status layout: index 0, socket fields 4–83, connection status 84, peer IP 88, peer
            // port 92, serial fields 96–127, work mode 128–131, giving 132 bytes.
            int pos = 4;
            SocketParameters socket = new SocketParameters();
            socket.ComIndex = comIndex;
            obj.SocketList[comIndex] = socket;

            socket.WorkMode = DeviceDataParse.ReadInt32(data, ref pos, true);
            socket.LocalPort = DeviceDataParse.ReadInt32(data, ref pos, true);
            socket.PeerName = DeviceDataParse.ReadString(data, ref pos, 64);
            socket.PeerPort = DeviceDataParse.ReadInt32(data, ref pos, true);
            socket.UseSocket = Convert.ToInt32(!Convert.ToBoolean(DeviceDataParse.ReadInt32(data, ref pos, true)));
            int status = DeviceDataParse.ReadInt32(data, ref pos, true);
            // Only the value 1 shows as connected; any other value shows the not-connected text.
            socket.ConnectionStatus = status == 1 ? MultiLanguageHelper.GetMultiLanguage("Common.Connected") : MultiLanguageHelper.GetMultiLanguage("Common.NotConnected");
            // PeerName and PeerPort, read above from the configured fields, are overwritten here
            // by the peer address and port that follow the status dword.
            socket.PeerName = DeviceDataParse.UIntToIPString(DeviceDataParse.ReadUInt32(data, ref pos, false));
            socket.PeerPort = DeviceDataParse.ReadInt32(data, ref pos, true);

            ComParameters comParam = new ComParameters();
            comParam.ComIndex = comIndex;
            obj.ComList[comIndex] = comParam;

            comParam.Baudrate = DeviceDataParse.ReadInt32(data, ref pos, true);
            comParam.Databit = DeviceDataParse.ReadInt32(data, ref pos, true);
            comParam.Parity = DeviceDataParse.ReadInt32(data, ref pos, true);
            comParam.Stopbit = DeviceDataParse.ReadInt32(data, ref pos, true);
            comParam.FlowCtrl = DeviceDataParse.ReadInt32(data, ref pos, true);
            // FlowCtrlStatus sits between FlowCtrl and IntervalTimeout here; the settings block
            // has no such field.
            comParam.FlowCtrlStatus = DeviceDataParse.ReadInt32(data, ref pos, true);
            comParam.IntervalTimeout = DeviceDataParse.ReadUInt32(data, ref pos, true);
            comParam.MaxFrameLength = DeviceDataParse.ReadUInt32(data, ref pos, true);

            comParam.WorkMode = DeviceDataParse.ReadInt32(data, ref pos, true);
        }
    }
}
