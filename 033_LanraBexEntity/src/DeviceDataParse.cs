/*
 * Converts between raw device byte buffers and .NET values: MAC and IP strings, fixed-size
 * integers and floating values, GB2312 or UTF-8 text, marshalled structs and whole files. Most
 * Read methods share one cursor pattern. The caller passes an offset by ref, and each read copies
 * its bytes only when the buffer holds them all and then advances the offset by the field's size.
 * Otherwise it returns a default and leaves the offset where it was. BytesToObject dispatches on
 * FieldType to these readers and applies an optional ratio. ObjectToBytes goes the other way,
 * dividing by that ratio before encoding. isReverse flips each field's bytes before BitConverter,
 * which works in the machine's native order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace LanraBex.Entity
{
    public static class DeviceDataParse
    {
        /// <summary>
        /// With non-empty data the result always has six colon-separated two-digit uppercase hex
        /// pairs. Missing bytes are padded with 00, and bytes past the sixth are ignored, so {0x1A,
        /// 0x2B} becomes 1A:2B:00:00:00:00. Null or empty data gives an empty string.
        /// </summary>
        public static string BytesToMACString(byte[] data)
        {
            string returnValue = "";
            if (data != null && data.Length > 0)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (data.Length > i)
                    {
                        returnValue += data[i].ToString("X2");
                    }
                    else
                    {
                        returnValue += "00";
                    }

                    // A colon follows each of the first five pairs only, so none trails the last.
                    if (i < 5)
                    {
                        returnValue += ":";
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Each colon-separated field is parsed as hex and blank fields are skipped, so the result
        /// length is the count of non-blank fields rather than a fixed six: "aa::bb" gives {0xAA,
        /// 0xBB}. A field that is not hex or exceeds FF makes Convert.ToByte throw.
        /// </summary>
        public static byte[] MACStringToBytes(string mac)
        {
            List<byte> macBytes = new List<byte>();
            string[] macs = mac.Split(':');
            for (int i = 0; i < macs.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(macs[i]))
                {
                    byte macb = Convert.ToByte(macs[i].Trim(), 16);
                    macBytes.Add(macb);
                }
            }

            return macBytes.ToArray();
        }

        /// <summary>
        /// Formats the four bytes at offset as dotted decimal, so {192,168,1,10} gives
        /// 192.168.1.10. When data is non-null the offset advances by 4 whether or not four bytes
        /// were available. When they were not, the string comes back empty.
        /// </summary>
        public static string BytesToIPString(byte[] data, ref int offset)
        {
            string returnValue = "";
            if (data != null)
            {
                int len = 4;
                if (data.Length >= offset + len)
                {
                    byte[] ipBytes = new byte[len];
                    Array.Copy(data, offset, ipBytes, 0, len);

                    for (int i = 0; i < len; i++)
                    {
                        returnValue += ipBytes[i].ToString();
                        if (i < 3)
                        {
                            returnValue += ".";
                        }
                    }
                }

                offset += 4;
            }

            return returnValue;
        }

        /// <summary>
        /// The bytes are reversed before conversion, so on a little-endian host the first buffer
        /// byte becomes the most significant: {192,168,1,10} gives 0xC0A8010A. A buffer too short
        /// for four bytes returns 0 and leaves the offset unmoved.
        /// </summary>
        public static int BytesToIntIP(byte[] data, ref int offset)
        {
            int returnValue = 0;
            if (data.Length >= offset + 4)
            {
                byte[] ipBytes = new byte[4];
                Array.Copy(data, offset, ipBytes, 0, ipBytes.Length);
                offset += 4;

                Array.Reverse(ipBytes);
                returnValue = BitConverter.ToInt32(ipBytes, 0);
            }

            return returnValue;
        }

        /// <summary>
        /// Takes the first four dot-separated parts as the four bytes and ignores any further
        /// parts. A null or empty string, or fewer than four parts, leaves all four bytes 0. A
        /// non-numeric part makes Convert.ToInt32 throw.
        /// </summary>
        public static byte[] IPStringToBytes(string ip)
        {
            byte[] bIP = new byte[4];
            if (!string.IsNullOrEmpty(ip))
            {
                string[] sbits = ip.Split('.');
                if (sbits.Length >= 4)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        bIP[i] = (byte)Convert.ToInt32(sbits[i]);
                    }
                }
            }

            return bIP;
        }

        /// <summary>
        /// Copies the eight bytes into a scratch array, so the optional reversal never alters the
        /// caller's buffer. isReverse true lets a big-endian field be read on a little-endian host.
        /// A buffer shorter than offset + 8 yields 0 and leaves the offset where it was, so a 0
        /// result alone cannot tell real data from a short buffer.
        /// </summary>
        public static UInt64 ReadUInt64(byte[] data, ref int offset, bool isReverse = false)
        {
            UInt64 value = 0;
            Int32 len = 8;
            if (data.Length >= offset + len)
            {
                byte[] bValue = new byte[len];

                Array.Copy(data, offset, bValue, 0, bValue.Length);
                offset += len;
                if (isReverse)
                {
                    Array.Reverse(bValue);
                }

                value = BitConverter.ToUInt64(bValue, 0);
            }

            return value;

        }

        /// <summary>
        /// Same copy, reverse and convert steps as ReadUInt64 over eight bytes, but the high bit is
        /// read as the sign. For example, eight 0xFF bytes give -1 here but UInt64.MaxValue there.
        /// </summary>
        public static Int64 ReadInt64(byte[] data, ref int offset, bool isReverse = false)
        {
            Int64 value = 0;
            Int32 len = 8;
            if (data.Length >= offset + len)
            {
                byte[] bValue = new byte[len];

                Array.Copy(data, offset, bValue, 0, bValue.Length);
                offset += len;
                if (isReverse)
                {
                    Array.Reverse(bValue);
                }

                value = BitConverter.ToInt64(bValue, 0);
            }

            return value;

        }

        /// <summary>
        /// Reads a four-byte signed value with the same bounds rule: only when offset + 4 fits is
        /// anything consumed, otherwise 0 is returned with the offset unchanged.
        /// </summary>
        public static int ReadInt32(byte[] data, ref int offset, bool isReverse = false)
        {
            int value = 0;
            Int32 len = 4;
            if (data.Length >= offset + len)
            {
                byte[] bValue = new byte[len];

                Array.Copy(data, offset, bValue, 0, bValue.Length);
                offset += len;
                if (isReverse)
                {
                    Array.Reverse(bValue);
                }

                value = BitConverter.ToInt32(bValue, 0);
            }

            return value;

        }

        /// <summary>
        /// Four-byte unsigned read; with isReverse, wire bytes {0,0,1,0} on a little-endian host
        /// become 256.
        /// </summary>
        public static uint ReadUInt32(byte[] data, ref int offset, bool isReverse = false)
        {
            uint value = 0;
            Int32 len = 4;
            if (data.Length >= offset + len)
            {
                byte[] bValue = new byte[len];

                Array.Copy(data, offset, bValue, 0, bValue.Length);
                offset += len;
                if (isReverse)
                {
                    Array.Reverse(bValue);
                }

                value = BitConverter.ToUInt32(bValue, 0);
            }

            return value;

        }

        /// <summary>
        /// Two-byte signed read; bytes {0xFF,0xFF} give -1 in either byte order, while {0x00,0x80}
        /// gives -32768 unreversed.
        /// </summary>
        public static Int16 ReadInt16(byte[] data, ref int offset, bool isReverse = false)
        {
            Int16 value = 0;
            Int32 len = 2;
            if (data.Length >= offset + len)
            {
                byte[] bValue = new byte[len];

                Array.Copy(data, offset, bValue, 0, bValue.Length);
                offset += len;
                if (isReverse)
                {
                    Array.Reverse(bValue);
                }

                value = BitConverter.ToInt16(bValue, 0);
            }

            return value;

        }

        /// <summary>
        /// Two-byte unsigned read; with isReverse, wire bytes {0x01,0x02} on a little-endian host
        /// give 0x0102 (258), and without it 0x0201 (513).
        /// </summary>
        public static UInt16 ReadUInt16(byte[] data, ref int offset, bool isReverse = false)
        {
            UInt16 value = 0;
            Int32 len = 2;
            if (data.Length >= offset + len)
            {
                byte[] bValue = new byte[len];

                Array.Copy(data, offset, bValue, 0, bValue.Length);
                offset += len;
                if (isReverse)
                {
                    Array.Reverse(bValue);
                }

                value = BitConverter.ToUInt16(bValue, 0);
            }

            return value;

        }

        /// <summary>
        /// Decodes len bytes as GB2312, trims whitespace and then NUL characters from both ends,
        /// and finally cuts at the first NUL still inside. A fixed field "AB\0junk" therefore
        /// yields "AB". The offset always moves by the full len, not by the text length, keeping
        /// the cursor on the fixed field layout.
        /// </summary>
        public static string ReadString(byte[] data, ref int offset, int len)
        {
            string returnValue = string.Empty;
            if (data.Length >= offset + len)
            {
                byte[] bValue = new byte[len];
                Array.Copy(data, offset, bValue, 0, len);
                offset += len;

                returnValue = Encoding.GetEncoding("GB2312").GetString(bValue).Trim().Trim(new char[] { '\0' });
                // Anything after an embedded NUL is dropped, since the end trims only removed NULs
                // at the edges.
                int index = returnValue.IndexOf('\0');
                if (index >= 0)
                {
                    returnValue = returnValue.Remove(index);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Same steps as ReadString but decoding UTF-8. A multi-byte character cut off at the
        /// field's end decodes to a replacement character rather than failing.
        /// </summary>
        public static string ReadStringByUTF8(byte[] data, ref int offset, int len)
        {
            string returnValue = string.Empty;
            if (data.Length >= offset + len)
            {
                byte[] bValue = new byte[len];
                Array.Copy(data, offset, bValue, 0, len);
                offset += len;

                returnValue = Encoding.UTF8.GetString(bValue).Trim().Trim(new char[] { '\0' });
                int index = returnValue.IndexOf('\0');
                if (index >= 0)
                {
                    returnValue = returnValue.Remove(index);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns 0 without moving the offset when it is already at or past the end, so a 0 here
        /// can be either a real zero byte or no data.
        /// </summary>
        public static byte ReadByte(byte[] data, ref int offset)
        {
            byte value = 0;
            if (data.Length > offset)
            {
                value = data[offset];
                offset += 1;
            }

            return value;
        }

        /// <summary>
        /// The result is always len bytes long. When fewer than len bytes remain it is all zeros
        /// and the offset stays put. A negative len makes the allocation throw.
        /// </summary>
        public static byte[] ReadBytes(byte[] data, ref int offset, int len)
        {
            byte[] bValue = new byte[len];
            if (data.Length >= offset + len)
            {
                Array.Copy(data, offset, bValue, 0, len);
                offset += len;
            }

            return bValue;
        }

        /// <summary>
        /// The width comes from len, but only the first two bytes of the (possibly reversed) copy
        /// decide the result, which is true when either is non-zero. With len 4, bytes {0,0,0,1}
        /// read false as they are, yet read true with isReverse because they become {1,0,0,0}.
        /// </summary>
        public static bool ReadBoolean(byte[] data, int len, ref int offset, bool isReverse = false)
        {
            bool value = false;
            if (data.Length >= offset + len)
            {
                byte[] bValue = new byte[len];

                Array.Copy(data, offset, bValue, 0, bValue.Length);
                offset += len;
                if (isReverse)
                {
                    Array.Reverse(bValue);
                }

                value = bValue.Take(2).Any(b => b != 0);
            }

            return value;
        }

        /// <summary>
        /// Reinterprets eight bytes as an IEEE 754 double; a short buffer gives 0.0 and no offset
        /// change.
        /// </summary>
        public static double ReadDouble(byte[] data, ref int offset, bool isReverse = false)
        {
            double value = 0.0;
            Int32 len = 8;
            if (data.Length >= offset + len)
            {
                byte[] bValue = new byte[len];

                Array.Copy(data, offset, bValue, 0, bValue.Length);
                offset += len;
                if (isReverse)
                {
                    Array.Reverse(bValue);
                }

                value = BitConverter.ToDouble(bValue, 0);
            }

            return value;
        }

        /// <summary>
        /// Reinterprets four bytes as an IEEE 754 single with the same bounds and reversal rules as
        /// ReadDouble.
        /// </summary>
        public static float ReadFloat(byte[] data, ref int offset, bool isReverse = false)
        {
            float value = 0.0F;
            Int32 len = 4;
            if (data.Length >= offset + len)
            {
                byte[] bValue = new byte[len];

                Array.Copy(data, offset, bValue, 0, bValue.Length);
                offset += len;
                if (isReverse)
                {
                    Array.Reverse(bValue);
                }

                value = BitConverter.ToSingle(bValue, 0);
            }

            return value;
        }

        /// <summary>
        /// Encodes str as GB2312 into exactly len bytes. Longer text is cut at len and shorter text
        /// is padded with zeros. With isZeroEnd the last byte is always 0, so "ABCDE" with len 4
        /// gives A,B,C,0. A null or whitespace-only string gives len zeros. An exception inside the
        /// try is swallowed and the array comes back as filled so far.
        /// </summary>
        public static byte[] StringToBytes(string str, int len, bool isZeroEnd = true)
        {
            byte[] bValue = new byte[len];
            try
            {
                if (!string.IsNullOrWhiteSpace(str))
                {
                    byte[] temp = Encoding.GetEncoding("GB2312").GetBytes(str);
                    bool isEnd = false;
                    for (int i = 0; i < len; i++)
                    {
                        if (temp.Length > i)
                        {
                            if (i == (len - 1) && isZeroEnd)
                            {
                                bValue[i] = 0;
                            }
                            else
                            {
                                bValue[i] = temp[i];
                            }
                        }
                        else
                        {
                            // Every position past the encoded text receives 0 whichever branch
                            // runs.
                            if (!isEnd)
                            {
                                bValue[i] = 0;
                                isEnd = true;
                            }
                            else
                            {
                                bValue[i] = 0;
                            }
                        }
                    }
                }
            }
            catch { }

            return bValue;
        }

        /// <summary>
        /// Same layout rules as StringToBytes with UTF-8 encoding. Because the cut counts bytes, a
        /// multi-byte character straddling len is split, leaving a partial sequence or the forced
        /// terminating 0 at the end.
        /// </summary>
        public static byte[] StringToUTF8Bytes(string str, int len, bool isZeroEnd = true)
        {
            byte[] bValue = new byte[len];
            try
            {
                if (!string.IsNullOrWhiteSpace(str))
                {
                    byte[] temp = Encoding.UTF8.GetBytes(str);
                    bool isEnd = false;
                    for (int i = 0; i < len; i++)
                    {
                        if (temp.Length > i)
                        {
                            if (i == (len - 1) && isZeroEnd)
                            {
                                bValue[i] = 0;
                            }
                            else
                            {
                                bValue[i] = temp[i];
                            }
                        }
                        else
                        {
                            if (!isEnd)
                            {
                                bValue[i] = 0;
                                isEnd = true;
                            }
                            else
                            {
                                bValue[i] = 0;
                            }
                        }
                    }
                }
            }
            catch { }

            return bValue;
        }

        public static string UIntToIPString(uint uIP)
        {
            byte[] bIP = BitConverter.GetBytes(uIP);
            string returnValue = "";
            for (int i = 0; i < bIP.Length; i++)
            {
                returnValue += bIP[i].ToString();
                if (i < bIP.Length - 1)
                {
                    returnValue += ".";
                }
            }

            return returnValue;
        }

        public static Int32 IPStringToInt(string ip, bool isReverse = true)
        {
            Int32 value = 0;
            byte[] bIP = new byte[4];
            string[] sbits = ip.Split('.');
            for (int i = 0; i < bIP.Length; i++)
            {
                if (sbits.Length > i && sbits[i].Trim() != "")
                {
                    bIP[i] = (byte)Convert.ToInt32(sbits[i].Trim());
                }
            }

            if (isReverse)
            {
                Array.Reverse(bIP);
            }
            value = BitConverter.ToInt32(bIP, 0);

            return value;
        }

        /// <summary>
        /// Reverses the native bytes so the high byte prints first on a little-endian host; 0x0102
        /// gives 1.2.
        /// </summary>
        public static string UShortToVersionString(ushort uVersion)
        {
            byte[] bIP = BitConverter.GetBytes(uVersion);
            Array.Reverse(bIP);
            string returnValue = "";
            for (int i = 0; i < bIP.Length; i++)
            {
                returnValue += bIP[i].ToString();
                if (i < bIP.Length - 1)
                {
                    returnValue += ".";
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Marshals the struct into unmanaged memory sized by Marshal.SizeOf and copies it out, so
        /// the bytes follow the type's marshalling layout (packing, fixed-size arrays) rather than
        /// its managed layout. The finally block frees the buffer even when marshalling throws.
        /// </summary>
        public static byte[] StructToBytes(object structObj)
        {
            int size = Marshal.SizeOf(structObj);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                // false because the freshly allocated buffer holds no earlier structure whose
                // contents would need releasing.
                Marshal.StructureToPtr(structObj, buffer, false);
                byte[] bytes = new byte[size];
                Marshal.Copy(buffer, bytes, 0, size);
                return bytes;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Copies the first SizeOf(type) bytes into unmanaged memory and builds a boxed instance
        /// from them. An array shorter than that size makes Marshal.Copy throw, and extra trailing
        /// bytes are ignored.
        /// </summary>
        public static object BytesToStruct(byte[] bytes, Type strcutType)
        {
            int size = Marshal.SizeOf(strcutType);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, buffer, size);
                return Marshal.PtrToStructure(buffer, strcutType);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Reads one field of the given FieldType at offset, advancing offset through the chosen
        /// reader. It returns null for null data or a type with no case. valueLength is used only
        /// by Bool, Bytes, String and Baudrate, while the others have a fixed width. A ratio other
        /// than 1.0 multiplies numeric reads, and the multiplication by a double makes the boxed
        /// result a double even for Float and ULong, so callers see a type that depends on ratio.
        /// </summary>
        public static object BytesToObject(byte[] data, int valueLength, ref int offset, FieldType devicePointType, bool isReverse, double ratio = 1.0)
        {
            object objValue = null;

            if (data != null)
            {
                switch (devicePointType)
                {
                    // Byte ignores both ratio and isReverse.
                    case FieldType.Byte:
                        objValue = ReadByte(data, ref offset);
                        break;
                    case FieldType.UShort:
                        {
                            // The exact comparison keeps the native integer type when no scaling
                            // is wanted. Raw 250 with ratio 0.1 instead returns the double 250 *
                            // 0.1, about 25.
                            if (ratio == 1.0)
                            {
                                objValue = ReadUInt16(data, ref offset, isReverse);
                            }
                            else
                            {
                                objValue = ReadUInt16(data, ref offset, isReverse) * ratio;
                            }
                        }
                        break;
                    case FieldType.Short:
                        {
                            if (ratio == 1.0)
                            {
                                objValue = ReadInt16(data, ref offset, isReverse);
                            }
                            else
                            {
                                objValue = ReadInt16(data, ref offset, isReverse) * ratio;
                            }
                        }
                        break;
                    case FieldType.UInt:
                        {
                            if (ratio == 1.0)
                            {
                                objValue = ReadUInt32(data, ref offset, isReverse);
                            }
                            else
                            {
                                objValue = ReadUInt32(data, ref offset, isReverse) * ratio;
                            }
                        }
                        break;
                    case FieldType.Int:
                        {
                            if (ratio == 1.0)
                            {
                                objValue = ReadInt32(data, ref offset, isReverse);
                            }
                            else
                            {
                                objValue = ReadInt32(data, ref offset, isReverse) * ratio;
                            }
                        }
                        break;
                    case FieldType.ULong:
                        {
                            if (ratio == 1.0)
                            {
                                objValue = ReadUInt64(data, ref offset, isReverse);
                            }
                            else
                            {
                                objValue = ReadUInt64(data, ref offset, isReverse) * ratio;
                            }
                        }
                        break;
                    case FieldType.Long:
                        {
                            if (ratio == 1.0)
                            {
                                objValue = ReadInt64(data, ref offset, isReverse);
                            }
                            else
                            {
                                objValue = ReadInt64(data, ref offset, isReverse) * ratio;
                            }
                        }
                        break;
                    case FieldType.Bool:
                        objValue = ReadBoolean(data, valueLength, ref offset, isReverse);
                        break;
                    case FieldType.Bytes:
                        objValue = ReadBytes(data, ref offset, valueLength);
                        break;
                    case FieldType.Double:
                        {
                            if (ratio == 1.0)
                            {
                                objValue = ReadDouble(data, ref offset, isReverse);
                            }
                            else
                            {
                                objValue = ReadDouble(data, ref offset, isReverse) * ratio;
                            }
                        }
                        break;
                    case FieldType.Float:
                        {
                            if (ratio == 1.0)
                            {
                                objValue = ReadFloat(data, ref offset, isReverse);
                            }
                            else
                            {
                                objValue = ReadFloat(data, ref offset, isReverse) * ratio;
                            }
                        }
                        break;
                    case FieldType.IP:
                        // With isReverse the four bytes are copied and reversed before formatting,
                        // so wire bytes {10,1,168,192} print 192.168.1.10. The offset is moved
                        // here because BytesToIPString advanced only the local ipOffset. If fewer
                        // than four bytes remain, the else path runs and BytesToIPString returns
                        // an empty string but still adds 4 to offset.
                        if (isReverse && data.Length >= offset + 4)
                        {
                            byte[] bIp = new byte[4];
                            Array.Copy(data, offset, bIp, 0, bIp.Length);
                            Array.Reverse(bIp);
                            int ipOffset = 0;
                            objValue = BytesToIPString(bIp, ref ipOffset);
                            offset += 4;
                        }
                        else
                        {
                            objValue = BytesToIPString(data, ref offset);
                        }
                        break;
                    case FieldType.MAC:
                        {
                            // A MAC is a fixed six bytes. When fewer remain the result stays null
                            // and the offset does not move.
                            if (data.Length >= offset + 6)
                            {
                                byte[] bMac = new byte[6];
                                Array.Copy(data, offset, bMac, 0, bMac.Length);
                                if (isReverse)
                                    Array.Reverse(bMac);
                                objValue = BytesToMACString(bMac);
                                offset += 6;
                            }
                        }
                        break;
                    case FieldType.Model:
                        {
                            // Model and ModelString both return the raw UInt16 code read in the
                            // requested byte order.
                            UInt16 uModel = ReadUInt16(data, ref offset, isReverse);
                            objValue = uModel;
                        }
                        break;
                    case FieldType.ModelString:
                        {
                            UInt16 uModel = ReadUInt16(data, ref offset, isReverse);
                            objValue = uModel;
                        }
                        break;
                    // valueLength bytes are decoded as GB2312 text, with the offset moved by the
                    // full field width.
                    case FieldType.String:
                        objValue = ReadString(data, ref offset, valueLength);
                        break;
                    case FieldType.Version:
                        {
                            // The version is read in native order regardless of isReverse, and
                            // UShortToVersionString then swaps the bytes. On a little-endian host,
                            // wire bytes {1,2} read as 0x0201 and print as 2.1.
                            UInt16 uVersion = ReadUInt16(data, ref offset, false);
                            objValue = UShortToVersionString(uVersion);
                        }
                        break;
                    case FieldType.Baudrate:
                        {
                            // ReadBytes always returns valueLength bytes, zeros if the buffer is
                            // short. Only lengths 2 and 4 are decoded, so any other length returns
                            // 0 while still consuming valueLength bytes when they are present.
                            byte[] bTemp = ReadBytes(data, ref offset, valueLength);
                            if (isReverse)
                            {
                                Array.Reverse(bTemp);
                            }

                            UInt32 baud = 0;
                            if (valueLength == 2)
                            {
                                baud = BitConverter.ToUInt16(bTemp, 0);
                            }
                            else if (valueLength == 4)
                            {
                                baud = BitConverter.ToUInt32(bTemp, 0);
                            }

                            objValue = baud;
                        }
                        break;
                }
            }
            return objValue;
        }

        /// <summary>
        /// Encodes a value as the bytes of a FieldType. Numeric cases parse objectValue.ToString(),
        /// so strings and boxed numbers both work, and a null or unparsable value encodes as zero.
        /// Ratio-aware cases divide by the ratio before rounding, reversing BytesToObject's
        /// multiplication, and a ratio of 0 is treated as 1. Each case adds its bytes only as its
        /// last step, so a caught exception returns an empty array. Types with no case here, such
        /// as MAC, Version and ModelString, also return an empty array.
        /// </summary>
        public static byte[] ObjectToBytes(object objectValue, FieldType devicePointType = FieldType.Int, bool isReverse = false, Int32 len = 0, double ratio = 1.0)
        {
            List<byte> valueBytes = new List<byte>();
            try
            {
                switch (devicePointType)
                {
                    case FieldType.Byte:
                        {
                            byte value = 0;
                            if (objectValue != null)
                            {
                                // byte.TryParse accepts only whole numbers 0 to 255, so "3.5" or
                                // "300" writes 0.
                                if (!byte.TryParse(objectValue.ToString(), out value))
                                {
                                    value = 0;
                                }
                            }
                            valueBytes.Add(value);
                        }
                        break;
                    case FieldType.UShort:
                    case FieldType.Baudrate:
                        {
                            double value = 0;
                            if (objectValue != null)
                            {
                                if (!double.TryParse(objectValue.ToString(), out value))
                                {
                                    value = 0;
                                }
                                else
                                {
                                    // 25.0 with ratio 0.1 becomes 250 before rounding, the inverse
                                    // of BytesToObject reading 250 and returning 25.
                                    if (ratio != 0.0 && ratio != 1.0)
                                    {
                                        value = value / ratio;
                                    }
                                }
                            }
                            // The value is rounded to the nearest whole number, so 2.9 is
                            // written as 3.
                            UInt16 temp = (UInt16)Math.Round(value);
                            // Baudrate writes four bytes when len is 4, or when len is not 2 and
                            // the value exceeds UInt16.MaxValue; otherwise it writes two. With len
                            // 0, 115200 takes four bytes and 9600 takes two. UShort always takes
                            // two.
                            byte[] uTemp = (devicePointType == FieldType.Baudrate && (len == 4 || (len != 2 && value > UInt16.MaxValue)))
                                ? BitConverter.GetBytes((UInt32)Math.Round(value))
                                : BitConverter.GetBytes(temp);
                            // Reversal happens after choosing the width, so it flips the whole
                            // two- or four-byte value.
                            if (isReverse)
                            {
                                Array.Reverse(uTemp);
                            }
                            valueBytes.AddRange(uTemp);
                        }
                        break;
                    case FieldType.Short:
                        {
                            double value = 0;
                            if (objectValue != null)
                            {
                                if (!double.TryParse(objectValue.ToString(), out value))
                                {
                                    value = 0;
                                }
                                else
                                {
                                    if (ratio != 0.0 && ratio != 1.0)
                                    {
                                        value = value / ratio;
                                    }
                                }
                            }
                            // Same parse, ratio and rounding steps as UShort, stored as a signed
                            // 16-bit value; -12.4 writes -12.
                            Int16 temp = (Int16)Math.Round(value);
                            byte[] uTemp = BitConverter.GetBytes(temp);
                            if (isReverse)
                            {
                                Array.Reverse(uTemp);
                            }
                            valueBytes.AddRange(uTemp);
                        }
                        break;
                    case FieldType.UInt:
                        {
                            double value = 0;
                            if (objectValue != null)
                            {
                                if (!double.TryParse(objectValue.ToString(), out value))
                                {
                                    value = 0;
                                }
                                else
                                {
                                    if (ratio != 0.0 && ratio != 1.0)
                                    {
                                        value = value / ratio;
                                    }
                                }
                            }
                            // Four-byte unsigned form of the same parse, scale and round sequence.
                            UInt32 temp = (UInt32)Math.Round(value);
                            byte[] uTemp = BitConverter.GetBytes(temp);
                            if (isReverse)
                            {
                                Array.Reverse(uTemp);
                            }
                            valueBytes.AddRange(uTemp);
                        }
                        break;
                    case FieldType.Int:
                        {
                            double value = 0;
                            if (objectValue != null)
                            {
                                if (!double.TryParse(objectValue.ToString(), out value))
                                {
                                    value = 0;
                                }
                                else
                                {
                                    if (ratio != 0.0 && ratio != 1.0)
                                    {
                                        value = value / ratio;
                                    }
                                }
                            }
                            // Four-byte signed form; "-3.6" with ratio 1 rounds to -4 before
                            // encoding.
                            Int32 temp = (Int32)Math.Round(value);
                            byte[] uTemp = BitConverter.GetBytes(temp);
                            if (isReverse)
                            {
                                Array.Reverse(uTemp);
                            }
                            valueBytes.AddRange(uTemp);
                        }
                        break;
                    case FieldType.ULong:
                        {
                            UInt64 value = 0;
                            if (objectValue != null)
                            {
                                // ULong and Long parse the text directly as an integer and ignore
                                // ratio, so "1.5" fails to parse and writes eight zero bytes.
                                if (!UInt64.TryParse(objectValue.ToString(), out value))
                                {
                                    value = 0;
                                }
                            }
                            byte[] bValue = BitConverter.GetBytes(value);
                            if (isReverse)
                            {
                                Array.Reverse(bValue);
                            }

                            valueBytes.AddRange(bValue);
                        }
                        break;
                    case FieldType.Long:
                        {
                            Int64 value = 0;
                            if (objectValue != null)
                            {
                                if (!Int64.TryParse(objectValue.ToString(), out value))
                                {
                                    value = 0;
                                }
                            }
                            byte[] bValue = BitConverter.GetBytes(value);
                            if (isReverse)
                            {
                                Array.Reverse(bValue);
                            }

                            valueBytes.AddRange(bValue);
                        }
                        break;
                    case FieldType.Bool:
                        {
                            bool value = false;
                            if (objectValue != null)
                            {
                                if (!bool.TryParse(objectValue.ToString(), out value))
                                {
                                    value = false;
                                }
                            }
                            // bool.TryParse accepts "True" or "False" in any letter case. The
                            // value goes out as a 16-bit 0 or 1, two bytes, which matches
                            // ReadBoolean looking at its first two bytes.
                            byte[] bValue = BitConverter.GetBytes(Convert.ToInt16(value));
                            if (isReverse)
                            {
                                Array.Reverse(bValue);
                            }
                            valueBytes.AddRange(bValue);
                        }
                        break;
                    case FieldType.Bytes:
                        {
                            if (objectValue != null)
                            {
                                // Only an actual byte array is copied; any other object, or an
                                // empty array, adds no bytes.
                                byte[] bValue = objectValue as byte[];
                                if (bValue != null && bValue.Length > 0)
                                {
                                    valueBytes.AddRange(bValue);
                                }
                            }
                        }
                        break;
                    case FieldType.Double:
                        {
                            double value = 0;
                            if (objectValue != null)
                            {
                                if (!double.TryParse(objectValue.ToString(), out value))
                                {
                                    value = 0;
                                }
                                else
                                {
                                    if (ratio != 0.0 && ratio != 1.0)
                                    {
                                        value = value / ratio;
                                    }
                                }
                            }
                            double dValue = (double)value;
                            byte[] bValue = BitConverter.GetBytes(dValue);
                            if (isReverse)
                            {
                                Array.Reverse(bValue);
                            }

                            valueBytes.AddRange(bValue);
                        }
                        break;
                    case FieldType.Float:
                        {
                            double value = 0;
                            if (objectValue != null)
                            {
                                if (!double.TryParse(objectValue.ToString(), out value))
                                {
                                    value = 0;
                                }
                                else
                                {
                                    if (ratio != 0.0 && ratio != 1.0)
                                    {
                                        value = value / ratio;
                                    }
                                }
                            }
                            // The double is narrowed to float before writing four bytes, so
                            // precision beyond about seven significant digits is lost.
                            float fValue = (float)value;
                            byte[] bValue = BitConverter.GetBytes(fValue);
                            if (isReverse)
                            {
                                Array.Reverse(bValue);
                            }

                            valueBytes.AddRange(bValue);
                        }
                        break;
                    case FieldType.IP:
                        {
                            // Parts fill bytes in order and missing parts stay 0, so "10.1" writes
                            // 10,1,0,0. A non-numeric part makes Convert.ToInt32 throw, and the
                            // outer catch turns that into an empty result.
                            byte[] ip = new byte[4];
                            if (objectValue != null)
                            {
                                string[] sbits = objectValue.ToString().Split('.');
                                if (sbits.Length > 0)
                                {
                                    for (int i = 0; i < ip.Length; i++)
                                    {
                                        if (sbits.Length > i)
                                        {
                                            ip[i] = (byte)Convert.ToInt32(sbits[i]);
                                        }
                                    }
                                }
                            }

                            // Reversing here mirrors the isReverse path of BytesToObject's IP
                            // case, so bytes written reversed read back as the same string.
                            if (isReverse)
                            {
                                Array.Reverse(ip);
                            }
                            valueBytes.AddRange(ip);
                        }
                        break;
                    case FieldType.String:
                        {
                            if (objectValue != null)
                            {
                                byte[] bValue = Encoding.GetEncoding("GB2312").GetBytes(objectValue.ToString());
                                // With len above 0 the output is exactly len bytes and its last
                                // byte is always 0, so at most len - 1 text bytes survive: "ABCDE"
                                // with len 4 gives A,B,C,0, and "AB" gives A,B,0,0. With len 0 the
                                // whole encoded text is written followed by one 0. A null value
                                // writes nothing.
                                if (len > 0)
                                {
                                    byte[] str = new byte[len];
                                    if (bValue.Length >= len)
                                    {
                                        Array.Copy(bValue, 0, str, 0, len - 1);
                                    }
                                    else
                                    {
                                        Array.Copy(bValue, 0, str, 0, bValue.Length);
                                    }

                                    str[str.Length - 1] = 0;

                                    valueBytes.AddRange(str);
                                }
                                else
                                {
                                    valueBytes.AddRange(bValue);
                                    valueBytes.Add(0);
                                }
                            }
                        }
                        break;
                    case FieldType.Model:
                        {
                            // The two bytes default to zero and are replaced only when the text
                            // parses as a UInt16. isReverse applies in either case.
                            byte[] bValue = new byte[2];
                            if (objectValue != null)
                            {
                                UInt16 uValue = 0;
                                if (UInt16.TryParse(objectValue.ToString(), out uValue))
                                {
                                    bValue = BitConverter.GetBytes(uValue);
                                }
                            }

                            if (isReverse)
                            {
                                Array.Reverse(bValue);
                            }

                            valueBytes.AddRange(bValue);
                        }
                        break;
                }
            }
            catch (Exception)
            {

            }

            return valueBytes.ToArray();
        }

        /// <summary>
        /// Returns the file's entire contents. A path that does not exist, or any exception
        /// (invalid path, denied access, read failure), gives an empty array. Nothing here inspects
        /// the content.
        /// </summary>
        public static byte[] GetImageBytes(string imageFile)
        {
            byte[] bValue = new byte[0];
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(imageFile);
                if (fi.Exists)
                {
                    bValue = System.IO.File.ReadAllBytes(imageFile);
                }
            }
            catch { }

            return bValue;
        }
    }
}
