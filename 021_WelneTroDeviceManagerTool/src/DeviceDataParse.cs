/*
 * Converts between raw device byte buffers and .NET values: fixed-width integers, floating-point
 * numbers, booleans, strings, IPv4 and MAC addresses, version numbers and whole marshaled
 * structures. The Read* helpers share a cursor pattern. Callers pass an offset by ref, each
 * successful read advances it by the field width, and a read that would run past the end returns a
 * default value and leaves the offset unchanged. BytesToObject picks a reader by FieldType and
 * multiplies numeric results by a ratio. ObjectToBytes goes the other way: it parses the value's
 * text, divides by the same ratio and emits bytes. isReverse flips a field's bytes around
 * BitConverter, which works in host byte order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using WelneTro.DeviceManagerTool;

namespace WelneTro.DeviceManagerTool
{
    /// <summary>
    /// Stateless helpers, so any method may be called from anywhere in any order. The only shared
    /// state is the caller's own offset variable, threaded through consecutive reads to walk a
    /// buffer field by field.
    /// </summary>
    public static class DeviceDataParse
    {
        /// <summary>
        /// MAC地址转为字符串
        /// </summary>
        public static string BytesToMACString(byte[] data)
        {
            // Always yields exactly six colon-separated uppercase hex pairs when data has at least
            // one byte. Missing bytes become "00" and bytes past the sixth are ignored, so
            // [0x00,0x1A,0x2B] gives "00:1A:2B:00:00:00". A null or empty array gives "".
            string mac = "";

            if (data != null && data.Length > 0)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (data.Length > i)
                    {
                        mac += data[i].ToString("X2");
                    }
                    else
                    {
                        mac += "00";
                    }

                    if (i < 5)
                    {
                        mac += ":";
                    }
                }
            }

            return mac;
        }

        /// <summary>
        /// 字符串转为mac数组
        /// </summary>
        public static byte[] MACStringToBytes(string mac)
        {
            // Splits on ':' and parses each non-blank part as hex, with no check on the count.
            // "0a:1B::ff" gives [0x0A,0x1B,0xFF], skipping the empty part. Convert.ToByte throws
            // FormatException on a non-hex part and OverflowException on a value above FF, and a
            // null string throws before any parsing.
            List<byte> byteList = new List<byte>();

            string[] temp = mac.Split(':');

            for (int i = 0; i < temp.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(temp[i]))
                {
                    byte data = Convert.ToByte(temp[i].Trim(), 16);
                    byteList.Add(data);
                }
            }


            return byteList.ToArray();
        }

        /// <summary>
        /// 解析IP地址
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static string BytesToIPString(byte[] data, ref int offset)
        {
            string ip = "";

            if (data != null)
            {
                int len = sizeof(Int32);
                if (data.Length >= offset + len)
                {
                    byte[] ipBytes = new byte[len];

                    Array.Copy(data, offset, ipBytes, 0, len);

                    for (int i = 0; i < len; i++)
                    {
                        ip += ipBytes[i].ToString();

                        if (i < 3)
                        {
                            ip += ".";
                        }
                    }
                }
                offset += sizeof(Int32);
            }

            return ip;

        }

        /// <summary>
        /// 解析IP地址为整数
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static int BytesToIntIP(byte[] data, ref int offset)
        {
            // Reverses the four bytes so that, on a little-endian host, the first stored byte
            // becomes the most significant. C0 A8 01 0A therefore yields 0xC0A8010A, which as a
            // signed int is -1062731510. The offset only advances when four bytes are available,
            // and null data throws on the Length check.
            int iip = 0;
            if (data.Length >= offset + sizeof(Int32))
            {
                byte[] ipBytes = new byte[sizeof(Int32)];

                Array.Copy(data, offset, ipBytes, 0, ipBytes.Length);

                offset += sizeof(Int32);

                Array.Reverse(ipBytes);

                iip = BitConverter.ToInt32(ipBytes, 0);
            }

            return iip;
        }

        /// <summary>
        /// 将IP字符串转为字节数组
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static byte[] IPStringToBytes(string ip)
        {
            // Needs at least four dot-separated parts; with fewer, the result stays all zeros, and
            // parts past the fourth are ignored. Each part goes through Convert.ToInt32 and is
            // cast to byte without a range check, so "300" stores 44 (300 - 256). A non-numeric
            // part throws FormatException.
            byte[] bip = new byte[4];

            if (!string.IsNullOrEmpty(ip))
            {
                string[] ipArr = ip.Split('.');

                if (ipArr.Length >= 4)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        bip[i] = (byte)Convert.ToInt32(ipArr[i]);
                    }
                }
            }

            return bip;
        }

        /// <summary>
        /// Copies the field into a scratch buffer, so the reversal never touches the caller's
        /// array. BitConverter then decodes it in host order. On a little-endian host,
        /// isReverse=false reads little-endian data and isReverse=true reads big-endian data. Every
        /// sibling reader below follows this shape with only the width and result type changed.
        /// </summary>
        public static UInt64 ReadUInt64(byte[] data, ref int offset, bool isReverse = false)
        {
            UInt64 val = 0;
            int len = sizeof(UInt64);
            // A short buffer returns 0 with the offset untouched. A caller can tell a true zero
            // from a truncated field only by checking whether the offset moved.
            if (data.Length >= offset + len)
            {
                byte[] buf = new byte[len];
                Array.Copy(data, offset, buf, 0, buf.Length);
                offset += len;

                if (isReverse)
                {
                    Array.Reverse(buf);
                }

                val = BitConverter.ToUInt64(buf, 0);
            }
            return val;
        }

        /// <summary>
        /// Signed 8-byte reader. Bytes FF FF FF FF FF FF FF FE read unreversed give
        /// 0xFEFFFFFFFFFFFFFF, a large negative number; reversed they give -2.
        /// </summary>
        public static Int64 ReadInt64(byte[] data, ref int offset, bool isReverse = false)
        {
            Int64 val = 0;
            int len = sizeof(Int64);
            if (data.Length >= offset + len)
            {
                byte[] buf = new byte[len];
                Array.Copy(data, offset, buf, 0, buf.Length);
                offset += len;

                if (isReverse)
                {
                    Array.Reverse(buf);
                }

                val = BitConverter.ToInt64(buf, 0);
            }
            return val;
        }

        /// <summary>
        /// Signed 4-byte reader. Bytes 00 00 01 00 give 65536 unreversed and 256 reversed on a
        /// little-endian host.
        /// </summary>
        public static Int32 ReadInt32(byte[] data, ref int offset, bool isReverse = false)
        {
            Int32 val = 0;
            int len = sizeof(Int32);
            if (data.Length >= offset + len)
            {
                byte[] buf = new byte[len];
                Array.Copy(data, offset, buf, 0, buf.Length);
                offset += len;

                if (isReverse)
                {
                    Array.Reverse(buf);
                }

                val = BitConverter.ToInt32(buf, 0);
            }
            return val;
        }

        /// <summary>
        /// Unsigned 4-byte reader. The same bytes as the signed reader decode identically until the
        /// top bit is set, where this one stays positive: FF FF FF FF gives 4294967295, not -1.
        /// </summary>
        public static UInt32 ReadUInt32(byte[] data, ref int offset, bool isReverse = false)
        {
            UInt32 val = 0;
            int len = sizeof(UInt32);
            if (data.Length >= offset + len)
            {
                byte[] buf = new byte[len];
                Array.Copy(data, offset, buf, 0, buf.Length);
                offset += len;

                if (isReverse)
                {
                    Array.Reverse(buf);
                }

                val = BitConverter.ToUInt32(buf, 0);
            }
            return val;
        }

        /// <summary>
        /// Signed 2-byte reader. FF FE gives 0xFEFF = -257 unreversed and 0xFFFE = -2 reversed on a
        /// little-endian host.
        /// </summary>
        public static Int16 ReadInt16(byte[] data, ref int offset, bool isReverse = false)
        {
            Int16 val = 0;
            int len = sizeof(Int16);
            if (data.Length >= offset + len)
            {
                byte[] buf = new byte[len];
                Array.Copy(data, offset, buf, 0, buf.Length);
                offset += len;

                if (isReverse)
                {
                    Array.Reverse(buf);
                }

                val = BitConverter.ToInt16(buf, 0);
            }
            return val;
        }

        /// <summary>
        /// Unsigned 2-byte reader, used directly and by the Model, ModelString, Version and
        /// Baudrate paths. Bytes 12 34 give 0x3412 unreversed and 0x1234 reversed on a
        /// little-endian host.
        /// </summary>
        public static UInt16 ReadUInt16(byte[] data, ref int offset, bool isReverse = false)
        {
            UInt16 val = 0;
            int len = sizeof(UInt16);
            if (data.Length >= offset + len)
            {
                byte[] buf = new byte[len];
                Array.Copy(data, offset, buf, 0, buf.Length);
                offset += len;

                if (isReverse)
                {
                    Array.Reverse(buf);
                }

                val = BitConverter.ToUInt16(buf, 0);
            }
            return val;
        }

        /// <summary>
        /// Decodes a fixed-width GB2312 text field. The offset always advances by the full len,
        /// wherever the terminator falls, so the next field is read from the right place. A field
        /// that does not fit returns "" and leaves the offset alone.
        /// </summary>
        public static string ReadString(byte[] data, ref int offset, int len)
        {
            string val = "";
            if (data.Length >= offset + len)
            {
                byte[] buf = new byte[len];
                Array.Copy(data, offset, buf, 0, len);
                offset += len;

                // Trim() strips whitespace, which does not include '\0', so the second Trim is
                // what removes surrounding nul padding.
                val = Encoding.GetEncoding("GB2312").GetString(buf).Trim().Trim('\0');

                // Cutting at the first interior nul drops leftover bytes after a terminator. For
                // example, "AB\0CD\0\0" ends as "AB".
                int i = val.IndexOf('\0');
                if (i >= 0)
                {
                    val = val.Remove(i);
                }

            }

            return val;
        }

        /// <summary>
        /// Same fixed-width field handling as ReadString, decoding the bytes as UTF-8 instead of
        /// GB2312.
        /// </summary>
        public static string ReadStringByUTF8(byte[] data, ref int offset, int len)
        {
            string val = "";
            if (data.Length >= offset + len)
            {
                byte[] buf = new byte[len];
                Array.Copy(data, offset, buf, 0, len);
                offset += len;

                val = Encoding.UTF8.GetString(buf).Trim().Trim('\0');

                int i = val.IndexOf('\0');
                if (i >= 0)
                {
                    val = val.Remove(i);
                }

            }

            return val;
        }

        /// <summary>
        /// At or past the end of data this returns 0 and leaves the offset unchanged, the same
        /// convention as the wider readers.
        /// </summary>
        public static byte ReadByte(byte[] data, ref int offset)
        {
            byte val = 0;
            if (data.Length > offset)
            {
                val = data[offset];
                offset += 1;
            }

            return val;
        }

        /// <summary>
        /// Always returns an array of len bytes. When the field does not fit it comes back all
        /// zeros and the offset does not move. A negative len throws when the array is allocated.
        /// </summary>
        public static byte[] ReadBytes(byte[] data, ref int offset, int len)
        {
            byte[] buf = new byte[len];
            if (data.Length >= offset + len)
            {
                Array.Copy(data, offset, buf, 0, len);
                offset += len;
            }

            return buf;
        }

        /// <summary>
        /// Takes len before offset, unlike the other readers. It consumes len bytes, but only the
        /// first two bytes of the possibly reversed buffer decide the result. With len 4, bytes 00
        /// 00 00 01 read as false unreversed and true reversed (01 00 00 00).
        /// </summary>
        public static bool ReadBoolean(byte[] data, int len, ref int offset, bool isReverse = false)
        {
            bool val = false;
            if (data.Length >= offset + len)
            {
                byte[] buf = new byte[len];
                Array.Copy(data, offset, buf, 0, buf.Length);
                offset += len;

                if (isReverse)
                {
                    Array.Reverse(buf);
                }

                val = buf.Take(2).Any(b => b != 0);
            }

            return val;
        }

        /// <summary>
        /// Decodes an 8-byte IEEE 754 double, reversing first when the device stores it big-endian.
        /// </summary>
        public static double ReadDouble(byte[] data, ref int offset, bool isReverse = false)
        {
            double val = 0;
            int len = sizeof(double);

            if (data.Length >= offset + len)
            {
                byte[] buf = new byte[len];
                Array.Copy(data, offset, buf, 0, buf.Length);
                offset += len;

                if (isReverse)
                {
                    Array.Reverse(buf);
                }

                val = BitConverter.ToDouble(buf, 0);
            }

            return val;
        }

        /// <summary>
        /// Decodes a 4-byte IEEE 754 single. BytesToObject may widen it to double when a ratio
        /// other than 1 is applied.
        /// </summary>
        public static float ReadFloat(byte[] data, ref int offset, bool isReverse = false)
        {
            float val = 0F;
            int len = sizeof(float);

            if (data.Length >= offset + len)
            {
                byte[] buf = new byte[len];
                Array.Copy(data, offset, buf, 0, buf.Length);
                offset += len;

                if (isReverse)
                {
                    Array.Reverse(buf);
                }

                val = BitConverter.ToSingle(buf, 0);
            }

            return val;
        }

        /// <summary>
        /// 将字符串转为固定长度的数值
        /// </summary>
        /// <param name="str"></param>
        /// <param name="len"></param>
        /// <param name="isZeroEnd"></param>
        /// <returns></returns>
        public static byte[] StringToBytes(string str, int len, bool isZeroEnd = false)
        {
            // Builds a zero-filled fixed-width GB2312 field, so null or whitespace text yields len
            // zero bytes. Longer text is cut to len bytes and shorter text is padded with zeros.
            // "AB" with len 4 gives 41 42 00 00.
            byte[] data = new byte[len];

            // Any encoding failure is swallowed and the buffer built so far is returned. A
            // negative len throws before this try, at allocation.
            try
            {
                if (!string.IsNullOrWhiteSpace(str))
                {
                    byte[] temp = Encoding.GetEncoding("GB2312").GetBytes(str);

                    bool isZero = false;

                    for (int n = 0; n < len; n++)
                    {
                        if (temp.Length > n)
                        {
                            // isZeroEnd only matters when the text reaches the last byte. "ABCD"
                            // with len 4 and isZeroEnd gives 41 42 43 00, guaranteeing a
                            // terminator, while shorter text already ends in padding zeros.
                            if (n == len - 1 && isZeroEnd)
                            {
                                data[n] = 0;
                            }
                            else
                            {
                                data[n] = temp[n];
                            }
                        }
                        else
                        {
                            if (!isZero)
                            {
                                data[n] = 0;
                                isZero = true;
                            }
                            else
                            {
                                data[n] = 0;
                            }
                        }
                    }
                }
            }
            catch { }


            return data;
        }

        /// <summary>
        /// UTF-8 counterpart of StringToBytes with the same padding, truncation and isZeroEnd
        /// rules. The cut is by byte, so "é" (C3 A9) with len 1 keeps only C3.
        /// </summary>
        public static byte[] StringToUTF8Bytes(string str, int len, bool isZeroEnd = false)
        {
            byte[] data = new byte[len];

            try
            {
                if (!string.IsNullOrWhiteSpace(str))
                {
                    byte[] temp = Encoding.UTF8.GetBytes(str);

                    bool isZero = false;

                    for (int n = 0; n < len; n++)
                    {
                        if (temp.Length > n)
                        {
                            if (n == len - 1 && isZeroEnd)
                            {
                                data[n] = 0;
                            }
                            else
                            {
                                data[n] = temp[n];
                            }
                        }
                        else
                        {
                            if (!isZero)
                            {
                                data[n] = 0;
                                isZero = true;
                            }
                            else
                            {
                                data[n] = 0;
                            }
                        }
                    }
                }
            }
            catch { }


            return data;
        }

        /// <summary>
        /// 将整数转为IP字符串
        /// </summary>
        public static string UIntToIPString(uint uIP)
        {
            byte[] bIP = System.BitConverter.GetBytes(uIP);
            string sIP = "";

            for (int n = 0; n < bIP.Length; n++)
            {
                sIP += bIP[n].ToString();

                if (n < bIP.Length - 1)
                {
                    sIP += ".";
                }
            }

            return sIP;
        }

        /// <summary>
        /// 将IP字符串转为整数
        /// </summary>
        public static int IPStringToInt(string ip, bool isReverse = true)
        {
            byte[] bIP = new byte[4];

            string[] ips = ip.Split('.');
            for (int n = 0; n < bIP.Length; n++)
            {
                if (ips.Length > n && ips[n].Trim() != "")
                {
                    bIP[n] = (byte)Convert.ToInt32(ips[n].Trim());
                }
            }
            if (isReverse)
            {
                Array.Reverse(bIP);
            }

            return System.BitConverter.ToInt32(bIP, 0);
        }

        /// <summary>
        /// 将ushort整数转为版本字符串
        /// </summary>
        /// <param name="uVersion"></param>
        /// <returns></returns>
        public static string UShortToVersionString(ushort uVersion)
        {
            // Prints the high byte first on a little-endian host, so 0x0102 becomes "1.2".
            byte[] bVersion = System.BitConverter.GetBytes(uVersion);
            Array.Reverse(bVersion);
            string sVersion = "";

            for (int n = 0; n < bVersion.Length; n++)
            {
                sVersion += bVersion[n].ToString();

                if (n < bVersion.Length - 1)
                {
                    sVersion += ".";
                }
            }

            return sVersion;
        }

        /// <summary>
        /// 将整数转为版本字符串
        /// </summary>
        public static string UIntToVersionString(uint uVersion)
        {
            byte[] bVersion = System.BitConverter.GetBytes(uVersion);
            Array.Reverse(bVersion);
            string sVersion = "";

            for (int n = 0; n < bVersion.Length; n++)
            {
                sVersion += bVersion[n].ToString();

                if (n < bVersion.Length - 1)
                {
                    sVersion += ".";
                }
            }

            return sVersion;
        }


        /// <summary>
        /// 将结构转为字节数组
        /// </summary>
        /// <param name="structObj"></param>
        /// <returns></returns>
        public static byte[] StructToBytes(object structObj)
        {
            // Marshals through a temporary unmanaged block sized by the type's marshaled layout,
            // which can differ from its managed size. The finally frees the block even if
            // StructureToPtr throws. fDeleteOld is false because the fresh block holds no earlier
            // structure to release.
            int size = Marshal.SizeOf(structObj);
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structObj, ptr, false);
                byte[] bytes = new byte[size];
                Marshal.Copy(ptr, bytes, 0, size);
                return bytes;
            }
            finally { Marshal.FreeHGlobal(ptr); }
        }

        /// <summary>
        /// 将字节数组转为结构
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="strcutType"></param>
        /// <returns></returns>
        public static object BytesToStruct(byte[] bytes, Type strcutType)
        {
            // bytes must hold at least Marshal.SizeOf(type) bytes, or Marshal.Copy throws; any
            // extra bytes are ignored. The result is boxed, so callers cast it back to the struct
            // type.
            int size = Marshal.SizeOf(strcutType);
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, ptr, size);
                return Marshal.PtrToStructure(ptr, strcutType);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        /// <summary>
        /// 将字节数组转为IO点数据
        /// </summary>
        /// <param name="data">数据</param>
        /// <param name="valueLength">数值长度</param>
        /// <param name="offset">偏移量</param>
        /// <param name="devicePointType">数据类型</param>
        /// <param name="isReverse">是否倒置</param>
        /// <param name="ratio">比率</param>
        /// <returns></returns>
        public static object BytesToObject(byte[] data, int valueLength, ref int offset, FieldType devicePointType, bool isReverse,double ratio=1)
        {
            // Returns null for null data and for a FieldType that has no case here. Otherwise it
            // returns a boxed value whose runtime type depends on both the field type and the
            // ratio, so callers must not assume, for example, that a UShort field always comes
            // back as ushort.
            object val = null;
            if (data != null)
            {
                switch (devicePointType)
                {
                    case FieldType.Byte:
                        val = ReadByte(data, ref offset);
                        break;

                    case FieldType.UShort:
                        // With ratio 1 the native integer type is kept. Any other ratio multiplies
                        // into a double, so a raw 250 with ratio 0.1 comes back as 25.0 (double).
                        // ObjectToBytes divides by the same ratio to reverse this.
                        if (ratio == 1)
                        {
                            val = ReadUInt16(data, ref offset, isReverse);
                        }
                        else
                        {
                            val = ReadUInt16(data, ref offset, isReverse) * ratio;
                        }


                        break;

                    case FieldType.Short:
                        if (ratio == 1)
                        {
                            val = ReadInt16(data, ref offset, isReverse);
                        }
                        else
                        {
                            val = ReadInt16(data, ref offset, isReverse) * ratio;
                        }
                        break;

                    case FieldType.UInt:
                        if (ratio == 1)
                        {
                            val = ReadUInt32(data, ref offset, isReverse);
                        }
                        else
                        {
                            val = ReadUInt32(data, ref offset, isReverse) * ratio;
                        }


                        break;

                    case FieldType.Int:

                        if (ratio == 1)
                        {
                            val = ReadInt32(data, ref offset, isReverse);
                        }
                        else
                        {
                            val = ReadInt32(data, ref offset, isReverse) * ratio;
                        }
                        break;

                    case FieldType.ULong:

                        if (ratio == 1)
                        {
                            val = ReadUInt64(data, ref offset, isReverse);
                        }
                        else
                        {
                            val = ReadUInt64(data, ref offset, isReverse) * ratio;
                        }

                        break;

                    case FieldType.Long:

                        if (ratio == 1)
                        {
                            val = ReadInt64(data, ref offset, isReverse);
                        }
                        else
                        {
                            val = ReadInt64(data, ref offset, isReverse) * ratio;
                        }
                        break;

                    case FieldType.Bool:
                        // Bool is the only numeric-like case that uses valueLength as the field
                        // width. Only the first two bytes of that width decide the result.
                        val = ReadBoolean(data, valueLength, ref offset, isReverse);
                        break;

                    case FieldType.Bytes:
                        // A field that does not fit still yields a zero-filled array of
                        // valueLength bytes, and the offset does not move.
                        val = ReadBytes(data, ref offset, valueLength);
                        break;

                    case FieldType.Double:
                        if (ratio == 1)
                        {
                            val = ReadDouble(data, ref offset, isReverse);
                        }
                        else
                        {
                            val = ReadDouble(data, ref offset, isReverse) * ratio;
                        }
                        break;

                    case FieldType.Float:
                        if (ratio == 1)
                        {
                            val = ReadFloat(data, ref offset, isReverse);
                        }
                        else
                        {
                            val = ReadFloat(data, ref offset, isReverse)*ratio;
                        }
                        break;

                    case FieldType.IP:
                        // Reverses a private four-byte copy so the caller's buffer is untouched,
                        // then formats it from index 0. The offset is advanced here by hand,
                        // because the helper only moved its local cursor.
                        if (isReverse && data.Length >= offset + 4)
                        {
                            byte[] ipBuf = new byte[4];
                            Array.Copy(data, offset, ipBuf, 0, ipBuf.Length);
                            Array.Reverse(ipBuf);
                            int ipOffset = 0;
                            val = BytesToIPString(ipBuf, ref ipOffset);
                            offset += 4;
                        }
                        else
                        {
                            // The unreversed path, and a reversed field with fewer than four bytes
                            // left, both go through BytesToIPString. That advances the offset by 4
                            // even when it returns "".
                            val = BytesToIPString(data, ref offset);
                        }

                        break;
                    case FieldType.MAC:
                        // A short MAC field leaves val null and does not move the offset.
                        // isReverse flips all six bytes, so 01 02 03 04 05 06 prints as
                        // "06:05:04:03:02:01".
                        if (data.Length >= offset + 6)
                        {
                            byte[] buf = new byte[6];
                            Array.Copy(data, offset, buf, 0, buf.Length);
                            if (isReverse)
                            {
                                Array.Reverse(buf);
                            }

                            val = BytesToMACString(buf);
                            offset += 6;
                        }

                        break;

                    case FieldType.Model:
                        // Model returns the raw 2-byte id, while ModelString resolves that id to a
                        // display name.
                        val = ReadUInt16(data, ref offset, isReverse);
                        break;
                    case FieldType.ModelString:
                        ushort iomodel = ReadUInt16(data, ref offset, isReverse);

                        // GetDeviceModelString falls back to the id as decimal text when the main
                        // list has no match. That is why the info lookup, not just the empty
                        // check, decides whether to try the sub-device list.
                        string ioModelString = DeviceModelManager.Single.GetDeviceModelString(iomodel);

                        if (string.IsNullOrEmpty(ioModelString) || DeviceModelManager.Single.GetDeviceModelInfo(iomodel) == null)
                        {
                            // When neither list knows the id, the result is the decimal id, so
                            // 0x1234 becomes "4660".
                            ioModelString = DeviceModelManager.Single.GetSubDeviceModelString(iomodel);
                        }
                        val = ioModelString;
                        break;

                    case FieldType.String:
                        val = ReadString(data, ref offset, valueLength);
                        break;

                    case FieldType.Version:
                        // Version ignores isReverse and reads the two bytes in host order. Stored
                        // bytes 01 02 become 0x0201 on a little-endian host and print as "2.1".
                        val = UShortToVersionString(ReadUInt16(data, ref offset));
                        break;

                    case FieldType.Baudrate:
                        // Only 2- and 4-byte widths are decoded. Any other valueLength leaves the
                        // rate at 0, which the code-table step below then looks up as code 0.
                        byte[] buf1 = ReadBytes(data, ref offset, valueLength);

                        if (isReverse)
                        {
                            Array.Reverse(buf1);
                        }

                        UInt32 brudrate = 0;
                        if (valueLength == 2)
                        {
                            brudrate = BitConverter.ToUInt16(buf1, 0);
                        }
                        else if (valueLength == 4)
                        {
                            brudrate = BitConverter.ToUInt32(buf1, 0);
                        }

                        // A value under 10 is treated as a code, not a rate. The first list entry
                        // whose Key equals it supplies a Value that is parsed into the rate. If
                        // that parse fails, TryParse sets the rate to 0.
                        if (brudrate < 10 && brudrate >= 0)
                        {
                            UInt32.TryParse(SerialPortCommonManager.Single.GetBaudrateCodeList()
                                .Find(tempItem =>
                                {
                                    if (tempItem.Key == brudrate)
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }

                                }).Value, out brudrate);
                        }
                        val = brudrate;
                        break;
                }
            }

            return val;
        }

        /// <summary>
        /// IO点数据转换字节数据
        /// </summary>
        /// <param name="objectValue"></param>
        /// <param name="devicePointType"></param>
        /// <param name="isReverse"></param>
        /// <param name="len"></param>
        /// <param name="ratio"></param>
        /// <returns></returns>
        public static byte[] ObjectToBytes(object objectValue, FieldType devicePointType, bool isReverse = false, int len=0, double ratio = 1)
        {
            // Each case parses objectValue.ToString(), so strings and boxed numbers are both
            // accepted. A null or unparseable value produces the zero encoding of the field width.
            // FieldTypes with no case here (MAC, Version, ModelString) produce an empty array.
            List<byte> bList = new List<byte>();
            try
            {
                switch (devicePointType)
                {
                    case FieldType.Byte:

                        byte b = 0;
                        if (objectValue != null)
                        {
                            if (!byte.TryParse(objectValue.ToString(), out b))
                            {
                                b = 0;
                            }
                        }
                        bList.Add(b);
                        break;

                    case FieldType.UShort:
                    // Baudrate is written as 4 bytes when len is 4, or when len is not 2 and the
                    // rate exceeds 65535, and as 2 bytes otherwise; no rate-to-code mapping is applied.
                    case FieldType.Baudrate:

                        // Parsing goes through double so decimal input can be scaled before
                        // narrowing. With ratio 0.1, an input of 25 becomes 250 and is written as
                        // FA 00.
                        double ushortVal = 0;
                        if (objectValue != null)
                        {
                            if (!double.TryParse(objectValue.ToString(), out ushortVal))
                            {
                                ushortVal = 0;
                            }
                            // Ratio 0 is skipped because dividing by it would give infinity. Ratio
                            // 1 is skipped because it would change nothing.
                            if (ratio != 0 && ratio != 1)
                            {
                                ushortVal /= ratio;
                            }
                        }

                        // Example of the width rule in the comment above: 115200 with len 0
                        // exceeds 65535 and is written as four bytes, 00 C2 01 00.
                        byte[] testVal = (devicePointType == FieldType.Baudrate && (len == 4 || (len != 2 && ushortVal > UInt16.MaxValue))) ? BitConverter.GetBytes((UInt32)Math.Round(ushortVal)) : BitConverter.GetBytes((UInt16)Math.Round(ushortVal));


                        if (isReverse)
                        {
                            Array.Reverse(testVal);
                        }
                        bList.AddRange(testVal);
                        break;

                    case FieldType.Short:

                        double shortVal = 0;
                        if (objectValue != null)
                        {
                            if (!double.TryParse(objectValue.ToString(), out shortVal))
                            {
                                shortVal = 0;
                            }
                            if (ratio != 0 && ratio != 1)
                            {
                                shortVal /= ratio;
                            }
                        }

                        // Math.Round defaults to banker's rounding, so 2.5 is written as 2 and 3.5
                        // as 4.
                        byte[] shorts = BitConverter.GetBytes((Int16)Math.Round(shortVal));

                        if (isReverse)
                        {
                            Array.Reverse(shorts);
                        }
                        bList.AddRange(shorts);
                        break;

                    case FieldType.UInt:

                        double intVal = 0;
                        if (objectValue != null)
                        {
                            if (!double.TryParse(objectValue.ToString(), out intVal))
                            {
                                intVal = 0;
                            }
                            if (ratio != 0 && ratio != 1)
                            {
                                intVal /= ratio;
                            }
                        }

                        // Same scaled-double path as Short, narrowed to a 4-byte unsigned value.
                        byte[] uints = BitConverter.GetBytes((UInt32)Math.Round(intVal));

                        if (isReverse)
                        {
                            Array.Reverse(uints);
                        }
                        bList.AddRange(uints);
                        break;

                    case FieldType.Int:

                        double iVal = 0;
                        if (objectValue != null)
                        {
                            if (!double.TryParse(objectValue.ToString(), out iVal))
                            {
                                iVal = 0;
                            }
                            if (ratio != 0 && ratio != 1)
                            {
                                iVal /= ratio;
                            }
                        }

                        // Signed 4-byte counterpart. -1 with ratio 1 is written as FF FF FF FF.
                        byte[] ints = BitConverter.GetBytes((Int32)Math.Round(iVal));

                        if (isReverse)
                        {
                            Array.Reverse(ints);
                        }
                        bList.AddRange(ints);
                        break;

                    case FieldType.ULong:

                        // ULong and Long skip the ratio and parse the text as an integer directly,
                        // so "1.5" or "-1" becomes 0 here.
                        UInt64 lVal = 0;
                        if (objectValue != null)
                        {
                            if (!UInt64.TryParse(objectValue.ToString(), out lVal))
                            {
                                lVal = 0;
                            }
                        }

                        byte[] longs1 = BitConverter.GetBytes((UInt64)lVal);

                        if (isReverse)
                        {
                            Array.Reverse(longs1);
                        }
                        bList.AddRange(longs1);
                        break;

                    case FieldType.Long:

                        // Signed 8-byte field with the same integer-only parsing and no ratio
                        // scaling.
                        Int64 il = 0;
                        if (objectValue != null)
                        {
                            if (!Int64.TryParse(objectValue.ToString(), out il))
                            {
                                il = 0;
                            }
                        }

                        byte[] longs2 = BitConverter.GetBytes((Int64)il);

                        if (isReverse)
                        {
                            Array.Reverse(longs2);
                        }
                        bList.AddRange(longs2);
                        break;

                    case FieldType.Bool:
                        // bool.TryParse accepts only "true" or "false", in any case, so "1" is
                        // written as false. The value is always two bytes, 01 00, or 00 01 when
                        // reversed, matching ReadBoolean with a width of 2.
                        bool isTrue = false;
                        if (objectValue != null)
                        {
                            if (!bool.TryParse(objectValue.ToString(), out isTrue))
                            {
                                isTrue = false;
                            }
                        }

                        byte[] bools = BitConverter.GetBytes(Convert.ToInt16(isTrue));

                        if (isReverse)
                        {
                            Array.Reverse(bools);
                        }
                        bList.AddRange(bools);
                        break;

                    case FieldType.Bytes:

                        // Accepts a byte array as is, or a hex string with spaces removed.
                        // Characters are paired high/low, and an odd final character gets a low
                        // nibble of 0, so "AB C" gives AB C0. Other object types give an empty
                        // array.
                        if (objectValue != null)
                        {
                            byte[] buffObj = objectValue as byte[];
                            if (buffObj != null)
                            {
                                bList.AddRange(buffObj);
                            }
                            else if (objectValue is string)
                            {
                                try
                                {
                                    string s = objectValue.ToString().Replace(" ", "");

                                    for (int n = 0; n < s.Length; n += 2)
                                    {
                                        string sHigh = s[n].ToString();
                                        string sLow = "0";

                                        if (s.Length > n + 1)
                                        {
                                            sLow = s[n + 1].ToString();
                                        }

                                        bList.Add(Convert.ToByte(sHigh + sLow, 16));
                                    }
                                }
                                catch
                                {
                                    // A bad hex pair discards every byte parsed so far, so the
                                    // caller gets an empty array instead of a partial one.
                                    bList.Clear();
                                }
                            }
                        }
                        break;

                    case FieldType.Double:

                        double dVal = 0;
                        if (objectValue != null)
                        {
                            if (!double.TryParse(objectValue.ToString(), out dVal))
                            {
                                dVal = 0;
                            }

                            if (ratio != 0 && ratio != 1)
                            {
                                dVal /= ratio;
                            }
                        }

                        byte[] doublev = BitConverter.GetBytes((double)dVal);

                        if (isReverse)
                        {
                            Array.Reverse(doublev);
                        }
                        bList.AddRange(doublev);
                        break;

                    case FieldType.Float:


                        double fVal = 0;
                        if (objectValue != null)
                        {
                            if (!double.TryParse(objectValue.ToString(), out fVal))
                            {
                                fVal = 0;
                            }
                            if (ratio != 0 && ratio != 1)
                            {
                                fVal /= ratio;
                            }
                        }

                        byte[] floatv = BitConverter.GetBytes((float)fVal);

                        if (isReverse)
                        {
                            Array.Reverse(floatv);
                        }
                        bList.AddRange(floatv);
                        break;

                    case FieldType.IP:

                        // Missing parts stay 0, so "10.1" gives 0A 01 00 00. A non-numeric part
                        // throws into the outer catch before anything is added, leaving the result
                        // empty.
                        byte[] bIP = new byte[4];

                        if (objectValue != null)
                        {
                            string[] ipv = objectValue.ToString().Split('.');

                            if (ipv.Length > 0)
                            {
                                for (int k = 0; k < bIP.Length; k++)
                                {
                                    if (ipv.Length > k)
                                    {
                                        bIP[k] = (byte)Convert.ToInt32(ipv[k]);
                                    }
                                }
                            }
                        }
                        if (isReverse)
                        {
                            Array.Reverse(bIP);
                        }
                        bList.AddRange(bIP);

                        break;


                    case FieldType.String:

                        // With len > 0 the GB2312 bytes are cut or zero-padded to exactly len, and
                        // no terminator is added when the text fills the field. With len 0 the
                        // text is written in full plus one nul byte, so "AB" gives 41 42 00.
                        if (objectValue != null)
                        {
                            byte[] cArr = Encoding.GetEncoding("GB2312").GetBytes(objectValue.ToString());

                            if (len > 0)
                            {
                                byte[] cArr2 = new byte[len];
                                if (cArr.Length > len)
                                {
                                    Array.Copy(cArr, 0, cArr2, 0, len);
                                }
                                else
                                {
                                    Array.Copy(cArr, 0, cArr2, 0, cArr.Length);
                                }

                                bList.AddRange(cArr2);
                            }
                            else
                            {
                                bList.AddRange(cArr);
                                bList.Add(0);
                            }
                        }

                        break;
                    case FieldType.Model:
                        // Defaults to two zero bytes when the value is missing or is not a valid
                        // 0-65535 integer.
                        byte[] iomodel = new byte[2];

                        if (objectValue != null)
                        {
                            UInt16 iom = 0;
                            if (UInt16.TryParse(objectValue.ToString(), out iom))
                            {
                                iomodel = BitConverter.GetBytes(iom);
                            }
                        }

                        if (isReverse)
                        {
                            Array.Reverse(iomodel);
                        }
                        bList.AddRange(iomodel);

                        break;
                }
            }
            catch (Exception)
            {

            }

            // After an exception this returns whatever was appended before it. In every case that
            // is nothing, because each case adds its bytes only at the end.
            return bList.ToArray();
        }

        /// <summary>
        /// 按值本身的类型转换字节数据（小端）：uint/int 写 4 字节，ushort/short 写 2 字节，byte 写 1 字节
        /// </summary>
        public static byte[] ObjectToBytes(object objectValue)
        {
            // Picks the field type from the value's runtime type with no ratio and no byte
            // reversal, so output is in host order. Types outside these five, and null, throw
            // ArgumentException.
            if (objectValue is uint) return ObjectToBytes(objectValue, FieldType.UInt);
            if (objectValue is int) return ObjectToBytes(objectValue, FieldType.Int);
            if (objectValue is ushort) return ObjectToBytes(objectValue, FieldType.UShort);
            if (objectValue is short) return ObjectToBytes(objectValue, FieldType.Short);
            if (objectValue is byte) return ObjectToBytes(objectValue, FieldType.Byte);
            throw new ArgumentException("ObjectToBytes: unsupported type " + (objectValue == null ? "null" : objectValue.GetType().FullName));
        }

        /// <summary>
        /// Returns an empty array both when the file is missing and when any error occurs while
        /// reading it, so callers can't tell the two apart.
        /// </summary>
        public static byte[] GetImageBytes(string imageFile)
        {
            byte[] buffer = new byte[0];

            try
            {
                FileInfo imageFileInfo = new FileInfo(imageFile);

                if (imageFileInfo.Exists)
                {
                    buffer = File.ReadAllBytes(imageFile);
                }

            }
            catch { }

            return buffer;
        }


    }
}
