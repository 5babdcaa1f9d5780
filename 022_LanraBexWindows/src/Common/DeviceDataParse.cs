/*
 * Reads and writes the fields of device messages held in byte arrays. The Read helpers take an
 * offset by ref, copy a fixed number of bytes starting there, optionally reverse them, convert
 * them with BitConverter and advance the offset. A caller passes the same offset variable through
 * a sequence of reads to walk a message. When too few bytes remain, the Read helpers return zeros,
 * false or an empty string and leave the offset where it was. BytesToObject picks a reader from a
 * FieldType and scales the result by a ratio, while ObjectToBytes turns values back into bytes by
 * dividing by that ratio. The remaining helpers convert IP, MAC, version, struct and image data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LanraBex.DeviceAPI;

namespace LanraBex.Windows.Common
{
    /// <summary>
    /// 设备报文数据解析
    /// </summary>
    public static class DeviceDataParse
    {
        #region 基础数据转换

        /// <summary>
        /// 转换MAC地址
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string BytesToMACString(byte[] data)
        {
            // Null or empty input returns an empty string; any other input always produces six
            // colon-separated upper-case hex pairs.
            string str = "";
            if (data != null && data.Length > 0)
            {
                // Only the first six bytes are used and missing ones become 00, so { 0x0A, 0x1B }
                // gives 0A:1B:00:00:00:00.
                for (int i = 0; i < 6; i++)
                {
                    if (data.Length > i)
                        str += data[i].ToString("X2");
                    else
                        str += "00";
                    // A colon follows every pair except the sixth.
                    if (i < 5)
                        str += ":";
                }
            }
            return str;
        }

        /// <summary>
        /// 转换IP地址
        /// </summary>
        /// <param name="data">数据源</param>
        /// <param name="offset">偏移位</param>
        /// <returns></returns>
        public static string BytesToIPString(byte[] data, ref int offset)
        {
            string str = "";
            if (data != null)
            {
                int len = 4;
                // The four bytes at offset are written in stored order as dotted decimal, so 192,
                // 168, 0, 1 gives 192.168.0.1. If fewer than four bytes remain, the string stays
                // empty.
                if (data.Length >= offset + len)
                {
                    byte[] bytes = new byte[len];
                    Array.Copy(data, offset, bytes, 0, len);

                    for (int i = 0; i < len; i++)
                    {
                        str += bytes[i].ToString();
                        if (i < 3)
                            str += ".";
                    }
                }
                offset += 4;
            }
            return str;
        }

        /// <summary>
        /// 转换IP地址
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static int BytesToIntIP(byte[] data, ref int offset)
        {
            int intIP = 0;
            byte[] bytes = new byte[4];
            if (data.Length >= offset + 4)
            {
                Array.Copy(data, offset, bytes, 0, bytes.Length);
                offset += 4;
                Array.Reverse(bytes);
                intIP = BitConverter.ToInt32(bytes, 0);
            }
            return intIP;
        }

        /// <summary>
        /// IP字符串转换成字节
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static byte[] IPStringToBytes(string ip)
        {
            byte[] ipByte = new byte[4];
            // A null or empty string, or one with fewer than four parts, gives four zero bytes;
            // parts after the fourth are ignored.
            if (!string.IsNullOrEmpty(ip))
            {
                string[] sArr = ip.Split('.');
                if (sArr.Length >= 4)
                {
                    for (int i = 0; i < 4; i++) ipByte[i] = (byte)System.Convert.ToInt32(sArr[i]);
                }
            }
            return ipByte;
        }

        /// <summary>
        /// 转换ulong
        /// </summary>
        /// <param name="data">源数组</param>
        /// <param name="offset">偏移量</param>
        /// <returns></returns>
        public static ulong ReadUInt64(byte[] data, ref int offset, bool isReverse = false)
        {
            ulong v = 0;
            int len = 8;
            // BitConverter uses the machine's byte order, so isReverse flips the copied bytes
            // first to read a field stored the other way. With isReverse on a little-endian
            // machine, 00 00 00 00 00 00 01 00 reads as 256.
            if (data.Length >= offset + len)
            {
                // Reversing a private copy leaves the caller's array untouched, so the same
                // message can be parsed again.
                byte[] bytes = new byte[len];
                Array.Copy(data, offset, bytes, 0, bytes.Length);
                offset += len;
                if (isReverse) Array.Reverse(bytes);
                v = BitConverter.ToUInt64(bytes, 0);
            }
            return v;
        }

        /// <summary>
        /// 转换long
        /// </summary>
        /// <param name="data">源数组</param>
        /// <param name="offset">偏移量</param>
        /// <returns></returns>
        public static Int64 ReadInt64(byte[] data, ref int offset, bool isReverse = false)
        {
            Int64 v = 0;
            int len = 8;
            // The signed 64-bit form follows the same pattern as ReadUInt64. A short buffer yields
            // 0 and the offset does not move.
            if (data.Length >= offset + len)
            {
                byte[] bytes = new byte[len];
                Array.Copy(data, offset, bytes, 0, bytes.Length);
                offset += len;
                if (isReverse) Array.Reverse(bytes);
                v = BitConverter.ToInt64(bytes, 0);
            }
            return v;
        }

        /// <summary>
        /// 转换int
        /// </summary>
        /// <param name="data">源数组</param>
        /// <param name="offset">偏移量</param>
        /// <returns></returns>
        public static int ReadInt32(byte[] data, ref int offset, bool isReverse = false)
        {
            int v = 0;
            int len = 4;
            // With isReverse on a little-endian machine, FF FF FF FE reads as -2; without it, the
            // same bytes read as -16777217.
            if (data.Length >= offset + len)
            {
                byte[] bytes = new byte[len];
                Array.Copy(data, offset, bytes, 0, bytes.Length);
                offset += len;
                if (isReverse) Array.Reverse(bytes);
                v = BitConverter.ToInt32(bytes, 0);
            }

            return v;
        }

        /// <summary>
        /// 转换uint
        /// </summary>
        /// <param name="data">源数组</param>
        /// <param name="offset">偏移量</param>
        /// <returns></returns>
        public static uint ReadUInt32(byte[] data, ref int offset, bool isReverse = false)
        {
            uint v = 0;
            int len = 4;
            // Example: stored bytes 00 00 01 2C read as 300 with isReverse on a little-endian
            // machine.
            if (data.Length >= offset + len)
            {
                byte[] bytes = new byte[len];
                Array.Copy(data, offset, bytes, 0, bytes.Length);
                offset += len;
                if (isReverse) Array.Reverse(bytes);
                v = BitConverter.ToUInt32(bytes, 0);
            }

            return v;
        }

        /// <summary>
        /// 转换short
        /// </summary>
        /// <param name="data">源数组</param>
        /// <param name="offset">偏移量</param>
        /// <returns></returns>
        public static short ReadInt16(byte[] data, ref int offset, bool isReverse = false)
        {
            short v = 0;
            int len = 2;
            // Needs two bytes. With isReverse on a little-endian machine, FF 38 reads as -200.
            if (data.Length >= offset + len)
            {
                byte[] bytes = new byte[len];
                Array.Copy(data, offset, bytes, 0, bytes.Length);
                offset += len;
                if (isReverse) Array.Reverse(bytes);
                v = BitConverter.ToInt16(bytes, 0);
            }

            return v;
        }

        /// <summary>
        /// 转换ushort
        /// </summary>
        /// <param name="data">源数组</param>
        /// <param name="offset">偏移量</param>
        /// <returns></returns>
        public static ushort ReadUInt16(byte[] data, ref int offset, bool isReverse = false)
        {
            ushort v = 0;
            int len = 2;
            // With isReverse on a little-endian machine, 01 F4 reads as 500; without it, 62465.
            // BytesToObject also uses this reader for its Model, ModelString and Version cases.
            if (data.Length >= offset + len)
            {
                byte[] bytes = new byte[len];
                Array.Copy(data, offset, bytes, 0, bytes.Length);
                offset += len;
                if (isReverse) Array.Reverse(bytes);
                v = BitConverter.ToUInt16(bytes, 0);
            }

            return v;
        }

        /// <summary>
        /// 转换string
        /// </summary>
        /// <param name="data">源数组</param>
        /// <param name="offset">偏移量</param>
        /// <param name="len">长度</param>
        /// <returns></returns>
        public static string ReadString(byte[] data, ref int offset, int len)
        {
            string str = "";
            // Exactly len bytes are consumed even when the text inside is shorter, so the next
            // read starts after the whole fixed-width field.
            if (data.Length >= offset + len)
            {
                byte[] bytes = new byte[len];
                Array.Copy(data, offset, bytes, 0, len);
                offset += len;
                // The GB2312 bytes are decoded, then surrounding white space and NULs are trimmed,
                // and everything from the first remaining NUL on is dropped. For example, 41 42 00
                // 43 00 00 yields AB.
                string s = Encoding.GetEncoding("GB2312").GetString(bytes).Trim();
                str = s.Trim('\0');
                int index = str.IndexOf('\0');
                if (index >= 0)
                    str = str.Remove(index);
            }
            return str;
        }

        /// <summary>
        /// 转换byte类型
        /// </summary>
        /// <param name="data">源数组</param>
        /// <param name="offset">偏移量</param>
        /// <returns></returns>
        public static byte ReadByte(byte[] data, ref int offset)
        {
            byte v = 0;
            // At or past the end of the data, 0 is returned and offset stays put.
            if (data.Length > offset)
            {
                v = data[offset];
                offset++;
            }
            return v;
        }

        public static byte[] ReadBytes(byte[] data, ref int offset, int len)
        {
            // The result always has len elements: a copy of the field when it fits, otherwise all
            // zeros with offset unchanged.
            byte[] bytes = new byte[len];
            if (data.Length >= offset + len)
            {
                Array.Copy(data, offset, bytes, 0, len);
                offset += len;
            }
            return bytes;
        }

        /// <summary>
        /// The field width comes from len, the width given by the caller, not from a fixed size;
        /// all len bytes are consumed.
        /// </summary>
        public static bool ReadBoolean(byte[] data, int len, ref int offset, bool isReverse = false)
        {
            bool b = false;
            if (data.Length >= offset + len)
            {
                byte[] bytes = new byte[len];
                Array.Copy(data, offset, bytes, 0, bytes.Length);
                offset += len;
                // Reversal happens before the test, so with isReverse a four-byte field is judged
                // by its last two stored bytes.
                if (isReverse) Array.Reverse(bytes);
                // Only the first two bytes are interpreted, and any non-zero value is true.
                b = bytes.Take(2).Any(x => x != 0);
            }
            return b;
        }

        public static double ReadDouble(byte[] data, ref int offset, bool isReverse = false)
        {
            double v = 0;
            int len = 8;
            // Eight bytes are interpreted as an IEEE 754 double after the optional reversal.
            if (data.Length >= offset + len)
            {
                byte[] bytes = new byte[len];
                Array.Copy(data, offset, bytes, 0, bytes.Length);
                offset += len;
                if (isReverse) Array.Reverse(bytes);
                v = BitConverter.ToDouble(bytes, 0);
            }
            return v;
        }

        public static float ReadFloat(byte[] data, ref int offset, bool isReverse = false)
        {
            float v = 0;
            int len = 4;
            // Four bytes are interpreted as an IEEE 754 single after the optional reversal.
            if (data.Length >= offset + len)
            {
                byte[] bytes = new byte[len];
                Array.Copy(data, offset, bytes, 0, bytes.Length);
                offset += len;
                if (isReverse) Array.Reverse(bytes);
                v = BitConverter.ToSingle(bytes, 0);
            }
            return v;
        }

        /// <summary>
        /// 字符串转换为数组
        /// </summary>
        /// <param name="str"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static byte[] StringToBytes(string str, int len)
        {
            // The buffer has exactly len bytes and starts zeroed, so positions past the text stay
            // 0.
            byte[] bytes = new byte[len];

            byte[] textBytes = Encoding.GetEncoding("GB2312").GetBytes(str);
            bool isadd = false;
            for (int i = 0; i < len; i++)
            {
                if (textBytes.Length > i)
                {
                    // Position len - 1 is forced to 0, so the result always ends in a NUL and
                    // longer text is cut to len - 1 bytes. For example, ABCDE with len 4 gives 41
                    // 42 43 00, and AB gives 41 42 00 00.
                    if (i == len - 1)
                        bytes[i] = 0;
                    else
                        bytes[i] = textBytes[i];
                }
                else
                {
                    if (!isadd)
                    {
                        bytes[i] = 0;
                        isadd = true;
                    }
                    else
                    {
                        bytes[i] = 0;
                    }
                }
            }
            return bytes;
        }

        #endregion

        /// <summary>
        /// 把UInt转换成IP
        /// </summary>
        /// <param name="uIP"></param>
        /// <returns></returns>
        public static string UIntToIPString(uint uIP)
        {
            // The bytes come out in machine order with no reversal. On a little-endian machine the
            // least significant byte is written first, so 0x0100A8C0 gives 192.168.0.1.
            byte[] b = BitConverter.GetBytes(uIP);
            string ip = "";
            for (int i = 0; i < b.Length; i++)
            {
                ip += b[i].ToString();
                if (i < b.Length - 1)
                    ip += ".";
            }
            return ip;
        }

        /// <summary>
        /// 把IP转换成int
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static int IPStringToInt(string ip, bool isReverse = true)
        {
            int retIP = 0;
            byte[] bytes = new byte[4];
            // Missing or blank parts stay 0, so 10.1 is treated as 10.1.0.0.
            string[] strBytes = ip.Split('.');
            for (int i = 0; i < bytes.Length; i++)
            {
                if (strBytes.Length > i && strBytes[i].Trim() != "")
                    bytes[i] = (byte)Convert.ToInt32(strBytes[i].Trim());
            }
            if (isReverse)
                Array.Reverse(bytes);
            retIP = BitConverter.ToInt32(bytes, 0);
            return retIP;
        }

        /// <summary>
        /// 把UShort转换成版本字符串
        /// </summary>
        /// <param name="uVersion"></param>
        /// <returns></returns>
        public static string UShortToVersionString(ushort uVersion)
        {
            // Reversing the machine-order bytes puts the high byte first on a little-endian
            // machine, so 0x0102 becomes 1.2 and 0x0A03 becomes 10.3.
            byte[] b = BitConverter.GetBytes(uVersion);
            Array.Reverse(b);
            string ver = "";
            for (int i = 0; i < b.Length; i++)
            {
                ver += b[i].ToString();
                if (i < b.Length - 1)
                    ver += ".";
            }
            return ver;
        }

        /// <summary>
        /// 将结构体转换成字节数据
        /// </summary>
        /// <param name="structObj"></param>
        /// <returns></returns>
        public static byte[] StructToBytes(object structObj)
        {
            // The object is marshaled into unmanaged memory of its marshaled size and that block
            // is copied out. The byte layout therefore follows the type's marshaling rules.
            int size = System.Runtime.InteropServices.Marshal.SizeOf(structObj);
            IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            try
            {
                // false tells StructureToPtr not to free earlier contents, since the block was
                // just allocated and holds nothing to free.
                System.Runtime.InteropServices.Marshal.StructureToPtr(structObj, buffer, false);
                byte[] bytes = new byte[size];
                System.Runtime.InteropServices.Marshal.Copy(buffer, bytes, 0, size);
                return bytes;
            }
            finally
            {
                // The block is freed in finally, so it is released even when marshaling throws.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// 将字节数据转换成结构体
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="strcutType"></param>
        /// <returns></returns>
        public static object BytesToStruct(byte[] bytes, Type strcutType)
        {
            // bytes must hold at least the marshaled size of the type. Only that many bytes are
            // copied, so trailing data is ignored.
            int size = System.Runtime.InteropServices.Marshal.SizeOf(strcutType);
            IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            try
            {
                System.Runtime.InteropServices.Marshal.Copy(bytes, 0, buffer, size);
                // PtrToStructure builds a new boxed instance from the block before finally frees
                // the memory.
                return System.Runtime.InteropServices.Marshal.PtrToStructure(buffer, strcutType);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// 将字节数据转换成对象
        /// </summary>
        /// <param name="devicePointType"></param>
        /// <returns></returns>
        public static object BytesToObject(byte[] data, int valueLength, ref int offset, LanraBex.Helper.FieldType devicePointType, bool isReverse, double ratio = 1, bool isRound = true)
        {
            // Null data, or a FieldType without a case below, returns null. The boxed type of the
            // result depends on the case and on ratio.
            object obj = null;
            if (data != null)
            {
                switch (devicePointType)
                {
                    case LanraBex.Helper.FieldType.Byte:
                        obj = DeviceDataParse.ReadByte(data, ref offset);
                        break;
                    case LanraBex.Helper.FieldType.UShort:
                        // When ratio is not 1, the raw value is multiplied by it. With isRound the
                        // product is cast back to the field's type, which truncates toward zero:
                        // 1234 with ratio 0.1 gives the ushort 123. Without isRound the product
                        // stays a double, 123.4.
                        if (ratio != 1)
                        {
                            if (isRound)
                                obj = (ushort)(DeviceDataParse.ReadUInt16(data, ref offset, isReverse) * ratio);
                            else
                                obj = DeviceDataParse.ReadUInt16(data, ref offset, isReverse) * ratio;
                        }
                        else
                            obj = DeviceDataParse.ReadUInt16(data, ref offset, isReverse);
                        break;
                    case LanraBex.Helper.FieldType.Short:
                        // Scaling works as for UShort, and the cast truncates toward zero for
                        // negatives too, so -1234 with ratio 0.1 gives -123.
                        if (ratio != 1)
                        {
                            if (isRound)
                                obj = (short)(DeviceDataParse.ReadInt16(data, ref offset, isReverse) * ratio);
                            else
                                obj = DeviceDataParse.ReadInt16(data, ref offset, isReverse) * ratio;
                        }
                        else
                            obj = DeviceDataParse.ReadInt16(data, ref offset, isReverse);
                        break;
                    case LanraBex.Helper.FieldType.UInt:
                        if (ratio != 1)
                        {
                            if (isRound)
                                obj = (uint)(DeviceDataParse.ReadUInt32(data, ref offset, isReverse) * ratio);
                            else
                                obj = DeviceDataParse.ReadUInt32(data, ref offset, isReverse) * ratio;
                        }
                        else
                            obj = DeviceDataParse.ReadUInt32(data, ref offset, isReverse);
                        break;
                    case LanraBex.Helper.FieldType.Int:
                        if (ratio != 1)
                        {
                            if (isRound)
                                obj = (int)(DeviceDataParse.ReadInt32(data, ref offset, isReverse) * ratio);
                            else
                                obj = DeviceDataParse.ReadInt32(data, ref offset, isReverse) * ratio;
                        }
                        else
                            obj = DeviceDataParse.ReadInt32(data, ref offset, isReverse);
                        break;
                    // The 64-bit types are scaled the same way; the multiplication is done in
                    // double before the cast back.
                    case LanraBex.Helper.FieldType.ULong:
                        if (ratio != 1)
                        {
                            if (isRound)
                                obj = (ulong)(DeviceDataParse.ReadUInt64(data, ref offset, isReverse) * ratio);
                            else
                                obj = DeviceDataParse.ReadUInt64(data, ref offset, isReverse) * ratio;
                        }
                        else
                            obj = DeviceDataParse.ReadUInt64(data, ref offset, isReverse);
                        break;
                    case LanraBex.Helper.FieldType.Long:
                        if (ratio != 1)
                        {
                            if (isRound)
                                obj = (Int64)(DeviceDataParse.ReadInt64(data, ref offset, isReverse) * ratio);
                            else
                                obj = DeviceDataParse.ReadInt64(data, ref offset, isReverse) * ratio;
                        }
                        else
                            obj = DeviceDataParse.ReadInt64(data, ref offset, isReverse);
                        break;
                    // The Bool width comes from valueLength, so the caller decides how many bytes
                    // the flag occupies.
                    case LanraBex.Helper.FieldType.Bool:
                        obj = DeviceDataParse.ReadBoolean(data, valueLength, ref offset, isReverse);
                        break;
                    // The array has valueLength bytes and is zero-filled when the data is too
                    // short.
                    case LanraBex.Helper.FieldType.Bytes:
                        obj = DeviceDataParse.ReadBytes(data, ref offset, valueLength);
                        break;
                    case LanraBex.Helper.FieldType.Double:
                        // A scaled Double is returned as a double.
                        if (ratio != 1)
                            obj = DeviceDataParse.ReadDouble(data, ref offset, isReverse) * ratio;
                        else
                            obj = DeviceDataParse.ReadDouble(data, ref offset, isReverse);
                        break;
                    // A scaled Float is returned as a double because the product is float times
                    // double; an unscaled one stays a float.
                    case LanraBex.Helper.FieldType.Float:
                        if (ratio != 1)
                            obj = DeviceDataParse.ReadFloat(data, ref offset, isReverse) * ratio;
                        else
                            obj = DeviceDataParse.ReadFloat(data, ref offset, isReverse);
                        break;
                    case LanraBex.Helper.FieldType.IP:
                        if (isReverse && data.Length >= offset + 4)
                        {
                            byte[] ipBuf = new byte[4];
                            Array.Copy(data, offset, ipBuf, 0, ipBuf.Length);
                            Array.Reverse(ipBuf);
                            int ipOffset = 0;
                            obj = DeviceDataParse.BytesToIPString(ipBuf, ref ipOffset);
                            offset += 4;
                        }
                        else
                            obj = DeviceDataParse.BytesToIPString(data, ref offset);
                        break;
                    case LanraBex.Helper.FieldType.MAC:
                        // A MAC needs six bytes; when fewer remain the result is null and the
                        // offset does not move. isReverse flips all six bytes.
                        if (data.Length >= offset + 6)
                        {
                            byte[] macBytes = new byte[6];
                            Array.Copy(data, offset, macBytes, 0, macBytes.Length);
                            if (isReverse)
                                Array.Reverse(macBytes);
                            obj = DeviceDataParse.BytesToMACString(macBytes);
                            offset += 6;
                        }
                        break;
                    case LanraBex.Helper.FieldType.Model:
                        // Model returns the raw ushort code without any lookup.
                        obj = DeviceDataParse.ReadUInt16(data, ref offset, isReverse);
                        break;
                    case LanraBex.Helper.FieldType.ModelString:
                        // The code is looked up in the device model table first, and in the
                        // sub-device table when that gives null or empty.
                        ushort modelCode = DeviceDataParse.ReadUInt16(data, ref offset, isReverse);
                        string model = DeviceModelManager.Single.GetDeviceModelString(modelCode);
                        if (string.IsNullOrEmpty(model))
                            model = DeviceModelManager.Single.GetSubDeviceModelString(modelCode);
                        obj = model;
                        break;
                    case LanraBex.Helper.FieldType.String:
                        obj = DeviceDataParse.ReadString(data, ref offset, valueLength);
                        break;
                    case LanraBex.Helper.FieldType.Version:
                        // Version ignores isReverse and reads machine order before formatting
                        // high.low. On a little-endian machine this shows the two stored bytes in
                        // reverse order, so stored 03 0A gives 10.3.
                        ushort uversion = DeviceDataParse.ReadUInt16(data, ref offset, false);
                        obj = DeviceDataParse.UShortToVersionString(uversion);
                        break;
                    case LanraBex.Helper.FieldType.Baudrate:
                        // valueLength bytes are consumed. Only widths 2 and 4 are converted; any
                        // other width leaves the value at 0, which then goes through the code
                        // lookup below.
                        byte[] bytes = DeviceDataParse.ReadBytes(data, ref offset, valueLength);
                        if (isReverse)
                            Array.Reverse(bytes);
                        uint brudrate = 0;
                        if (valueLength == 2)
                        {
                            brudrate = BitConverter.ToUInt16(bytes, 0);
                        }
                        else if (valueLength == 4)
                        {
                            brudrate = BitConverter.ToUInt32(bytes, 0);
                        }
                        //波特率编码
                        if (brudrate < 10 && brudrate >= 0)
                        {
                            // Values below 10 are taken as codes and replaced by the parsed rate
                            // text of the matching entry. With no matching key, Find returns a
                            // default pair whose null Value fails to parse, giving 0. Values of 10
                            // and above are kept as literal rates.
                            List<KeyValuePair<int, string>> codeList = SerialPortCommonManager.Single.GetBaudrateCodeList();
                            KeyValuePair<int, string> baudrateCode = codeList.Find(tempItem =>
                            {
                                if (tempItem.Key == brudrate)
                                    return true;
                                return false;
                            });
                            uint.TryParse(baudrateCode.Value, out brudrate);
                        }
                        obj = brudrate;
                        break;
                    case LanraBex.Helper.FieldType.Half_Float:
                        // The 16-bit value is passed to KonNaDAPI.KND_MakeHalfFloat, which fills
                        // valueFloat. A non-zero return code is logged, and valueFloat is returned
                        // either way; it stays 0 unless the call set it.
                        short valueHalfFloat = DeviceDataParse.ReadInt16(data, ref offset, isReverse);
                        float valueFloat = 0;
                        int code = KonNaDAPI.KND_MakeHalfFloat(valueHalfFloat, ref valueFloat);
                        if (code != 0)
                        {
                            WelneTro.TestHelper.OutputMsg(string.Format("转换半精度浮点数失败，错误码：{0}", code), true);
                        }
                        obj = valueFloat;
                        break;
                }
            }
            return obj;
        }

        /// <summary>
        /// 将对象转换成字节数据
        /// </summary>
        /// <param name="objectValue"></param>
        /// <param name="devicePointType"></param>
        /// <param name="isReverse"></param>
        /// <param name="len"></param>
        /// <param name="ratio"></param>
        /// <returns></returns>
        public static byte[] ObjectToBytes(object objectValue, LanraBex.Helper.FieldType devicePointType, bool isReverse, int len = 0, double ratio = 1)
        {
            // Each case adds its bytes in one final step, so when parsing throws (for example on a
            // non-numeric IP part) the exception is logged and an empty array is returned.
            // FieldTypes without a case, such as MAC, ModelString, Version and Half_Float, also
            // give an empty array.
            List<byte> bytesList = new List<byte>();
            try
            {
                switch (devicePointType)
                {
                    case LanraBex.Helper.FieldType.Byte:
                        byte bv = 0;
                        if (objectValue != null)
                        {
                            // Null or unparseable input is written as 0. byte.TryParse rejects
                            // values outside 0 to 255, so 300 also becomes 0.
                            if (!byte.TryParse(objectValue.ToString(), out bv))
                                bv = 0;
                        }
                        bytesList.Add(bv);
                        break;
                    case LanraBex.Helper.FieldType.UShort:
                    // Baudrate is written as 4 bytes when len is 4, or when len is not 2 and the
                    // rate exceeds 65535, and as 2 bytes otherwise. The code lookup done on read
                    // is not reversed here.
                    case LanraBex.Helper.FieldType.Baudrate:
                        double uShortValue = 0;
                        if (objectValue != null)
                        {
                            // Numeric text is divided by ratio, undoing the multiplication in
                            // BytesToObject, so 123.4 with ratio 0.1 is written as 1234. A ratio
                            // of 0 or 1 leaves the value unscaled.
                            if (!double.TryParse(objectValue.ToString(), out uShortValue))
                                uShortValue = 0;
                            else
                            {
                                if (ratio != 0 && ratio != 1)
                                    uShortValue = uShortValue / ratio;
                            }
                        }
                        // The value is rounded to the nearest whole number, so 123.9 is written as 124.
                        ushort ushortv = (ushort)Math.Round(uShortValue);
                        byte[] ushortbytes = (devicePointType == LanraBex.Helper.FieldType.Baudrate && (len == 4 || (len != 2 && uShortValue > ushort.MaxValue)))
                            ? BitConverter.GetBytes((uint)Math.Round(uShortValue))
                            : BitConverter.GetBytes(ushortv);
                        // isReverse flips BitConverter's machine-order output, mirroring the
                        // readers, so a value written and read with the same flag and ratio comes
                        // back the same.
                        if (isReverse)
                            Array.Reverse(ushortbytes);
                        bytesList.AddRange(ushortbytes);
                        break;
                    case LanraBex.Helper.FieldType.Short:
                        double shortValue = 0;
                        if (objectValue != null)
                        {
                            if (!double.TryParse(objectValue.ToString(), out shortValue))
                                shortValue = 0;
                            else
                            {
                                if (ratio != 0 && ratio != 1)
                                    shortValue = shortValue / ratio;
                            }
                        }
                        // Math.Round sends midpoints to the even neighbour, so 2.5 is written as 2
                        // and 3.5 as 4.
                        short shortv = (short)Math.Round(shortValue);
                        byte[] shortbytes = BitConverter.GetBytes(shortv);
                        if (isReverse)
                            Array.Reverse(shortbytes);
                        bytesList.AddRange(shortbytes);
                        break;
                    case LanraBex.Helper.FieldType.UInt:
                        double uIntValue = 0;
                        if (objectValue != null)
                        {
                            if (!double.TryParse(objectValue.ToString(), out uIntValue))
                                uIntValue = 0;
                            else
                            {
                                if (ratio != 0 && ratio != 1)
                                    uIntValue = uIntValue / ratio;
                            }
                        }
                        // Unsigned 32-bit values are parsed, scaled and rounded the same way and
                        // written as four bytes.
                        uint uintv = (uint)Math.Round(uIntValue);
                        byte[] uintbytes = BitConverter.GetBytes(uintv);
                        if (isReverse)
                            Array.Reverse(uintbytes);
                        bytesList.AddRange(uintbytes);
                        break;
                    case LanraBex.Helper.FieldType.Int:
                        double intValue = 0;
                        if (objectValue != null)
                        {
                            if (!double.TryParse(objectValue.ToString(), out intValue))
                                intValue = 0;
                            else
                            {
                                if (ratio != 0 && ratio != 1)
                                    intValue = intValue / ratio;
                            }
                        }
                        int intv = (int)Math.Round(intValue);
                        byte[] intbytes = BitConverter.GetBytes(intv);
                        if (isReverse)
                            Array.Reverse(intbytes);
                        bytesList.AddRange(intbytes);
                        break;
                    case LanraBex.Helper.FieldType.ULong:
                        // ULong and Long parse whole numbers only and ignore ratio, so 12.5 is
                        // written as 0.
                        ulong ulongv = 0;
                        if (objectValue != null)
                        {
                            if (!ulong.TryParse(objectValue.ToString(), out ulongv))
                                ulongv = 0;
                        }
                        byte[] ulongbytes = BitConverter.GetBytes(ulongv);
                        if (isReverse)
                            Array.Reverse(ulongbytes);
                        bytesList.AddRange(ulongbytes);
                        break;
                    case LanraBex.Helper.FieldType.Long:
                        Int64 longv = 0;
                        if (objectValue != null)
                        {
                            if (!Int64.TryParse(objectValue.ToString(), out longv))
                                longv = 0;
                        }
                        byte[] longbytes = BitConverter.GetBytes(longv);
                        if (isReverse)
                            Array.Reverse(longbytes);
                        bytesList.AddRange(longbytes);
                        break;
                    case LanraBex.Helper.FieldType.Bool:
                        bool boolv = false;
                        if (objectValue != null)
                        {
                            // bool.TryParse accepts only true or false text, in any letter case,
                            // so 1 is written as false. The value goes out as a two-byte 1 or 0,
                            // matching the two bytes ReadBoolean examines.
                            if (!bool.TryParse(objectValue.ToString(), out boolv))
                                boolv = false;
                        }
                        byte[] boolbytes = BitConverter.GetBytes(Convert.ToInt16(boolv));
                        if (isReverse)
                            Array.Reverse(boolbytes);
                        bytesList.AddRange(boolbytes);
                        break;
                    case LanraBex.Helper.FieldType.Bytes:
                        // A byte[] is copied as is, without reversal or padding to len; any other
                        // object type adds nothing.
                        if (objectValue != null)
                        {
                            byte[] bytevs = objectValue as byte[];
                            if (bytevs != null && bytevs.Length > 0)
                            {
                                bytesList.AddRange(bytevs);
                            }
                        }
                        break;
                    case LanraBex.Helper.FieldType.Double:
                        double doublev = 0;
                        if (objectValue != null)
                        {
                            if (!double.TryParse(objectValue.ToString(), out doublev))
                                doublev = 0;
                            else
                            {
                                if (ratio != 0 && ratio != 1)
                                    doublev = doublev / ratio;
                            }
                        }
                        byte[] doublebytes = BitConverter.GetBytes(doublev);
                        if (isReverse)
                            Array.Reverse(doublebytes);
                        bytesList.AddRange(doublebytes);
                        break;
                    case LanraBex.Helper.FieldType.Float:
                        double floatv0 = 0;
                        // The text is parsed and scaled as a double, then narrowed to float, so
                        // precision beyond single is lost before writing.
                        if (objectValue != null)
                        {
                            if (!double.TryParse(objectValue.ToString(), out floatv0))
                                floatv0 = 0;
                            else
                            {
                                if (ratio != 0 && ratio != 1)
                                    floatv0 = floatv0 / ratio;
                            }
                        }
                        float floatv = (float)floatv0;
                        byte[] floatbytes = BitConverter.GetBytes(floatv);
                        if (isReverse)
                            Array.Reverse(floatbytes);
                        bytesList.AddRange(floatbytes);
                        break;
                    case LanraBex.Helper.FieldType.IP:
                        byte[] ipBytes = new byte[4];
                        if (objectValue != null)
                        {
                            // Up to four dot-separated parts fill the bytes in order and missing
                            // parts stay 0. A non-numeric part throws, and the catch then returns
                            // an empty array.
                            string[] sArr = objectValue.ToString().Split('.');
                            if (sArr.Length > 0)
                            {
                                for (int i = 0; i < ipBytes.Length; i++)
                                {
                                    if (sArr.Length > i)
                                    {
                                        ipBytes[i] = (byte)System.Convert.ToInt32(sArr[i]);
                                    }
                                }
                            }
                        }
                        if (isReverse)
                            Array.Reverse(ipBytes);
                        bytesList.AddRange(ipBytes);

                        break;
                    case LanraBex.Helper.FieldType.String:
                        if (objectValue != null)
                        {
                            byte[] stringByte = Encoding.GetEncoding("GB2312").GetBytes(objectValue.ToString());

                            // A positive len gives a fixed-width field of exactly len bytes ending
                            // in 0, with the text cut to len - 1 bytes: ABCDE with len 4 gives 41
                            // 42 43 00. With len 0 the whole text is followed by a single 0, and
                            // null writes nothing.
                            if (len > 0)
                            {
                                byte[] newbyte = new byte[len];
                                if (stringByte.Length >= len)
                                    Array.Copy(stringByte, 0, newbyte, 0, len - 1);
                                else
                                    Array.Copy(stringByte, 0, newbyte, 0, stringByte.Length);
                                newbyte[newbyte.Length - 1] = 0x00;
                                bytesList.AddRange(newbyte);
                            }
                            else
                            {
                                bytesList.AddRange(stringByte);
                                bytesList.Add(0x00);
                            }
                        }
                        break;
                    case LanraBex.Helper.FieldType.Model:
                        byte[] modelByte = new byte[2];
                        // Model text that does not parse as a ushort is written as two zero bytes.
                        if (objectValue != null)
                        {
                            ushort modelV = 0;
                            if (ushort.TryParse(objectValue.ToString(), out modelV))
                            {
                                modelByte = BitConverter.GetBytes(modelV);
                            }
                        }
                        if (isReverse)
                            Array.Reverse(modelByte);
                        bytesList.AddRange(modelByte);
                        break;
                }

            }
            catch (Exception ex)
            {
                WelneTro.TestHelper.OutputMsg("ObjectToBytes出错，原因：" + ex.Message, true);
            }
            return bytesList.ToArray();
        }

        /// <summary>
        /// 获取图片的Bytes
        /// </summary>
        /// <param name="imageFile"></param>
        /// <returns></returns>
        public static byte[] GetImageBytes(string imageFile)
        {
            // An empty array is returned when the file does not exist or reading throws, because
            // any exception is swallowed.
            byte[] imageByte = new byte[] { };
            try
            {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(imageFile);
                if (fileInfo.Exists)
                {
                    imageByte = System.IO.File.ReadAllBytes(imageFile);
                }
            }
            catch
            {
            }
            return imageByte;
        }
    }
}
