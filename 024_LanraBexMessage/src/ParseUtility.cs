/*
 * Converts values to and from the byte layouts of the message protocol. Stream extensions append
 * fixed-width primitives, length-prefixed UTF-16 strings, 16-byte SYSTEMTIME dates and 16-byte
 * decimal records. The Read extensions on byte[] decode the same layouts while moving a shared ref
 * position cursor, so reads must follow the exact order in which the fields were written.
 * Fixed-width helpers build and read 40-byte ASCII fields and dotted MAC strings. The ToXxx and
 * GetBytes group converts at a given index with an optional byte swap, and CalcCheckCode sums
 * bytes into the packet check code.
 */
using System;
using System.Text;
using System.IO;
using System.Windows;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Net.Sockets;
using VARENUM = System.Runtime.InteropServices.VarEnum;

namespace LanraBex.Message
{
    /// <summary>
    /// 工具类
    /// </summary>
    public static class ParseUtility
    {
        #region  写入流扩展方法

        //写一个字节数组到流中
        public static void WriteObject(this Stream memoryStream, byte[] bytes)
        {
            // Every scalar overload below ends here, appending the bytes in the order BitConverter
            // produced them.
            memoryStream.Write(bytes);
        }

        //写一个字节到流中
        public static void WriteObject(this Stream memoryStream, byte aByte)
        {
            // A single byte with no padding; the decimal writer uses this for its scale and sign
            // bytes.
            memoryStream.Write(new byte[] { aByte });
        }


        //写一个浮点到流中
        public static void WriteObject(this Stream memoryStream, float num)
        {
            memoryStream.WriteObject(BitConverter.GetBytes(num));
        }

        //写一个整型到流中
        public static void WriteObject(this Stream memoryStream, int num)
        {
            // Four bytes in BitConverter order, the layout ReadInt32 consumes.
            memoryStream.WriteObject(BitConverter.GetBytes(num));
        }

        //写一个短整型到流中
        public static void WriteObject(this Stream memoryStream, short num)
        {
            memoryStream.WriteObject(BitConverter.GetBytes(num));
        }

        //写一个UInt32到流中
        public static void WriteObject(this Stream memoryStream, uint num)
        {
            memoryStream.WriteObject(BitConverter.GetBytes(num));
        }


        /// <summary>
        /// Each element goes out as four bytes with no count prefix, so the reader must already
        /// know how many to read; a null array throws.
        /// </summary>
        public static void WriteObject(this Stream memoryStream, int[] num)
        {
            foreach(int i in num)
            memoryStream.WriteObject(i);
        }


        //写一个长整型到流中
        public static void WriteObject(this Stream memoryStream, long num)
        {
            memoryStream.WriteObject(BitConverter.GetBytes(num));
        }

        //写一个ulong到流中
        public static void WriteObject(this Stream memoryStream, ulong num)
        {
            memoryStream.WriteObject(BitConverter.GetBytes(num));
        }

        //写一个双精度到流中
        public static void WriteObject(this Stream memoryStream, double num)
        {
            memoryStream.WriteObject(BitConverter.GetBytes(num));
        }

        //写一个布尔型到流中
        public static void WriteObject(this Stream memoryStream, bool boolValue)
        {
            // Booleans take four bytes: the first is 1 or 0 from BitConverter and the other three
            // stay zero, which is the width ReadBoolean skips.
            Byte[] bytes = new Byte[4];
            Buffer.BlockCopy(BitConverter.GetBytes(boolValue), 0, bytes, 0, 1);
            memoryStream.WriteObject(bytes);
        }

        //写一个日期到流中
        public static void WriteObject(this Stream memoryStream, DateTime dateTime)
        {
            // Dates go out as the 16-byte SYSTEMTIME that ReadDateTime expects.
            memoryStream.WriteObject(ParseDateTime(dateTime));
        }

        //写一个decimal到流中
        public static void WriteObject(this Stream memoryStream, decimal decimalValue)
        {
            byte scale, sign;
            byte[] padding = new byte[2];
            byte[] buffer = new byte[16];   //分配16个字节   
            int[] iArr = decimal.GetBits(decimalValue);
            // GetBits returns lo, mid, hi and a flags word whose bits 16–23 hold the scale and bit
            // 31 the sign. Copying bytes 2–3 of the little-endian flags and keeping the low byte
            // of that short isolates the scale.
            Buffer.BlockCopy(BitConverter.GetBytes(iArr[3]), 2, buffer, 0, 2);
            scale = (byte)BitConverter.ToInt16(buffer, 0); //标度因子   
            sign = (long)(iArr[3] & 0x80000000) == 0 ? (byte)0 : (byte)1;  //符号      
            // Record layout, 16 bytes: two zero bytes, scale, sign, then hi, lo, mid as Int32s,
            // the order ReadDecimal expects. Example: 1.5m is lo 15 with scale 1, so it goes out
            // as 00 00 01 00, then 0, 15, 0.
            memoryStream.WriteObject(padding);  //为了扩展使用，2个字节，都是0      
            memoryStream.WriteObject(scale);
            memoryStream.WriteObject(sign);
            memoryStream.WriteObject(iArr[2]);  //HighInt32  
            memoryStream.WriteObject(iArr[0]);  //LowInt32   
            memoryStream.WriteObject(iArr[1]);  //MidInt32   
        }

        //写一个字符串到流中
        public static void WriteObject(this Stream memoryStream, string text)
        {
            // Writes the prefixed, zero-terminated form from GetBytesV3, which ReadString(ref
            // position) reads back.
            memoryStream.WriteObject(GetBytesV3(text));
        }
        #endregion

        #region 写入字节数据扩展方法

        public static byte[] ParseDateTime(DateTime dateTime)
        {
            TimeZone currentZone = TimeZone.CurrentTimeZone;
            TimeSpan localSpan = currentZone.GetUtcOffset(dateTime);
            // Subtracting the local UTC offset turns the value into UTC before packing, and
            // ReadDateTime adds the offset back. Example: at UTC+8, 10:00 local is written as
            // 02:00.
            dateTime -= localSpan;
            SYSTEMTIME st = new SYSTEMTIME();
            st.wYear = (short)dateTime.Year;
            st.wMonth = (short)dateTime.Month;
            st.wDayOfWeek = (short)dateTime.DayOfWeek;
            st.wDay = (short)dateTime.Day;
            st.wHour = (short)dateTime.Hour;
            st.wMinute = (short)dateTime.Minute;
            st.wSecond = (short)dateTime.Second;
            st.wMilliseconds = (short)dateTime.Millisecond;
            // StructureToPtr followed by Copy yields the marshalled bytes of the struct, and the
            // buffer is sized by Marshal.SizeOf so it matches the struct exactly.
            int size = System.Runtime.InteropServices.Marshal.SizeOf(st);
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            System.Runtime.InteropServices.Marshal.StructureToPtr(st, ptr, true);
            byte[] buffer = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(ptr, buffer, 0, buffer.Length);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            return buffer;
        }

        /// <summary>
        /// Inverse of ReadMAC: dot-separated hex parts fill a six-byte array in order, parts past
        /// the sixth are ignored and missing ones stay zero. Example: "00.1A.2B.3C.4D.5E" gives 00
        /// 1A 2B 3C 4D 5E. A part above FF makes Convert.ToByte throw.
        /// </summary>
        public static byte[] ParseMAC(string mac)
        {
            byte[] mac_bytes = new byte[6];
            var items = mac.Split('.');

            for (int i = 0; i < items.Length; i++)
            {
                if (i < mac_bytes.Length)
                {
                    mac_bytes[i] = Convert.ToByte(Convert.ToInt32(items[i], 16));
                }
            }
            return mac_bytes;
        }

        public static byte[] ParseIP(string ip)
        {
            byte[] ip_bytes = new byte[40];
            byte[] temp = System.Text.Encoding.ASCII.GetBytes(ip);
            if (temp.Length > ip_bytes.Length)
            {
                Array.Copy(temp, 0, ip_bytes, 0, ip_bytes.Length);
            }
            else
            {
                Array.Copy(temp, 0, ip_bytes, 0, temp.Length);
            }
            return ip_bytes;
        }

        public static byte[] ParseC2000Name(string name)
        {
            // Same 40-byte truncate-or-zero-pad layout as ParseIP.
            byte[] name_bytes = new byte[40];
            byte[] temp = System.Text.Encoding.ASCII.GetBytes(name);
            if (temp.Length > name_bytes.Length)
            {
                Array.Copy(temp, 0, name_bytes, 0, name_bytes.Length);
            }
            else
            {
                Array.Copy(temp, 0, name_bytes, 0, temp.Length);
            }
            return name_bytes;
        }
        #endregion


        #region  读取字节数据扩展方法

        //读取一个字节数组
        public static byte[] ReadByteArray(
               this byte[] buffer, ref int position, int arrayLength)
        {
            // Rejects a negative cursor or length and any run past the end, so a bad length fails
            // before copying; on success the cursor moves by exactly arrayLength.
            if (position < 0 || arrayLength < 0 || arrayLength > buffer.Length - position)
            {
                throw new ArgumentOutOfRangeException("arrayLength");
            }
            byte[] vecMemory = new byte[arrayLength];
            Buffer.BlockCopy(buffer, position, vecMemory, 0, arrayLength);
            position = position + arrayLength;
            return vecMemory;
        }

        public static byte ReadByte(this byte[] buffer, ref int position)
        {
            // There is no bounds check, so an index past the end throws IndexOutOfRangeException.
            return buffer[position++];
        }

        //读取一个字典
        public static Dictionary<T, T1> ReadDic<T, T1>(
            this byte[] buffer, ref int position)
        {
            //字典个数
            int count = buffer.ReadInt32(ref position);
            // The count is only compared with the bytes left, which rejects counts that cannot
            // fit. On a short buffer ReadInt32 yields -1, so the loop runs zero times.
            if (count > buffer.Length - position)
            {
                throw new ArgumentOutOfRangeException("buffer");
            }
            Dictionary<T, T1> dic = new Dictionary<T, T1>();
            for (int i = 0; i < count; i++)
            {
                T key = default(T);
                T1 value = default(T1);
                // Keys and values are decoded alternately by getValue. A type it does not handle
                // comes back as null, which fails the cast for value types, and a repeated key
                // makes Add throw.
                key = (T)getValue(buffer, typeof(T), ref position);
                value = (T1)getValue(buffer, typeof(T1), ref position);
                dic.Add(key, value);
            }
            return dic;
        }

        /// <summary>
        /// 得到类型的值。
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="type"></param>
        /// <param name="index"></param>
        private static object getValue(byte[] buffer, Type type, ref int index)
        {
            // Maps a CLR type to its reader: bool uses the four-byte ReadBoolean form and DateTime
            // the 16-byte SYSTEMTIME form. An unlisted type returns null without moving the
            // cursor.
            if (type == typeof(int))
            {
                return buffer.ReadInt32(ref index);
            }
            else if (type == typeof(short))
            {
                return buffer.ReadInt16(ref index);
            }
            else if (type == typeof(double))
            {
                return buffer.ReadDouble(ref index);
            }
            else if (type == typeof(string))
            {
                return buffer.ReadString(ref index);
            }
            else if (type == typeof(float))
            {
                return buffer.ReadSingle(ref index);
            }
            else if (type == typeof(long))
            {
                return buffer.ReadInt64(ref index);
            }
            else if (type == typeof(uint))
            {
                return buffer.ReadUInt32(ref index);
            }
            else if (type == typeof(ulong))
            {
                return buffer.ReadUInt64(ref index);
            }
            else if (type == typeof(byte))
            {
                return buffer.ReadByte(ref index);
            }
            else if (type == typeof(bool))
            {
                return buffer.ReadBoolean(ref index);
            }
            else if (type == typeof(DateTime))
            {
                return buffer.ReadDateTime(ref index);
            }
            return null;
        }

        //读取一个浮点数
        public static float ReadSingle(this byte[] buffer, ref int position)
        {
            // Like the other fixed-width readers here, this relies on BitConverter for bounds: too
            // few bytes throws and the cursor is left unchanged.
            float f = BitConverter.ToSingle(buffer, position);
            position = position + 4;
            return f;
        }

        //读取一个浮点数
        public static double ReadDouble(this byte[] buffer, ref int position)
        {
            double d = BitConverter.ToDouble(buffer, position);
            position = position + 8;
            return d;
        }

        //读取一个短整数
        public static short ReadInt16(this byte[] buffer, ref int position)
        {
            short size = BitConverter.ToInt16(buffer, position);
            position = position + 2;
            return size;
        }

        //按类型读取一个值
        public static object ReadVar(this byte[] bodyBytes, VARENUM varenum, ref int position)
        {
            object value = null;
            // Unlisted VARENUM values, including any combined with VT_ARRAY, leave value null and
            // the cursor unmoved.
            switch (varenum)
            {
                case VARENUM.VT_I2:
                    value = ParseUtility.ReadInt16(bodyBytes, ref position);
                    break;
                case VARENUM.VT_I4:
                    value = ParseUtility.ReadInt32(bodyBytes, ref position);
                    break;
                case VARENUM.VT_R4:
                    value = ParseUtility.ReadSingle(bodyBytes, ref position);
                    break;
                case VARENUM.VT_R8:
                    value = ParseUtility.ReadDouble(bodyBytes, ref position);
                    break;
                case VARENUM.VT_DATE:
                    value = ParseUtility.ReadDateTime(bodyBytes, ref position);
                    break;
                case VARENUM.VT_BSTR:
                    value = ParseUtility.ReadString(bodyBytes, ref position);
                    break;
                case VARENUM.VT_BOOL:
                    // VT_BOOL is a two-byte value in which any nonzero reads as true, unlike the
                    // four-byte ReadBoolean layout.
                    short s = ParseUtility.ReadInt16(bodyBytes, ref position);
                    value = s == 0 ? false : true;
                    break;
                case VARENUM.VT_DECIMAL:
                    value = ParseUtility.ReadDecimal(bodyBytes, ref position);
                    break;
                case VARENUM.VT_I8:
                    value = ParseUtility.ReadInt64(bodyBytes, ref position);
                    break;
                case VARENUM.VT_UI8:
                    value = ParseUtility.ReadUInt64(bodyBytes, ref position);
                    break;
                case VARENUM.VT_INT:
                    value = ParseUtility.ReadInt32(bodyBytes, ref position);
                    break;
                case VARENUM.VT_UINT:
                    value = ParseUtility.ReadInt32(bodyBytes, ref position);
                    break;
                default:
                    break;
            }
            return value;
        }

        /// <summary>
        /// 读取数组为byte[]
        /// </summary>
        /// <param name="bodyBytes"></param>
        /// <param name="varenum"></param>
        /// <param name="dataLength"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static object ReadVar(this byte[] bodyBytes, VARENUM varenum, int dataLength, ref int position)
        {
            // For an array type this first call matches no case, so nothing is consumed before the
            // raw bytes are read.
            object value = ReadVar(bodyBytes, varenum, ref position);
            // Only when the VT_ARRAY flag is set and the remaining element type is a defined
            // VARENUM member is the value replaced by dataLength raw bytes.
            if (Enum.IsDefined(typeof(VARENUM), varenum & ~VARENUM.VT_ARRAY) && ((varenum & VARENUM.VT_ARRAY) != 0))
            {
                byte[] writebuffer = ReadByteArray(bodyBytes, ref position, dataLength);
                value = writebuffer;
            }
            return value;
        }

        //读取一个32位整数
        public static int ReadInt32(this byte[] buffer, ref int position)
        {
            // -1 is the result for a buffer with fewer than 4 bytes left, and the cursor stays
            // put, so callers cannot tell it from a stored -1; ReadString and ReadDic treat it as
            // empty.
            int ret = -1;
            if (buffer.Length - position >= 4)
            {
                ret = BitConverter.ToInt32(buffer, position);
                position = position + 4;
            }
            return ret;
        }

        //读取一个uint32
        public static uint ReadUInt32(this byte[] buffer, ref int position)
        {
            uint size = BitConverter.ToUInt32(buffer, position);
            position = position + 4;
            return size;
        }

        //读取一个uint64
        public static ulong ReadUInt64(this byte[] buffer, ref int position)
        {
            ulong size = BitConverter.ToUInt64(buffer, position);
            position = position + 8;
            return size;
        }

        //读取一个64位整数
        public static long ReadInt64(this byte[] buffer, ref int position)
        {
            long size = BitConverter.ToInt64(buffer, position);
            position = position + 8;
            return size;
        }

        //读取一个Decimal
        public static decimal ReadDecimal(this byte[] buffer, ref int position)
        {
            // Mirrors WriteObject(decimal): skip the two padding bytes, take scale and sign, then
            // read hi, lo and mid, which the decimal constructor wants as lo, mid, hi; 16 bytes in
            // all.
            position = position + 2;
            byte scale = buffer[position];
            position = position + 1;
            byte sign = buffer[position];
            position = position + 1;
            bool sign2 = sign == 0 ? false : true;
            int int1 = buffer.ReadInt32(ref position);
            int int2 = buffer.ReadInt32(ref position);
            int int3 = buffer.ReadInt32(ref position);
            decimal num = new decimal(int2, int3, int1, sign2, scale);
            return num;
        }

        //读取一个日期
        public static DateTime ReadDateTime(this byte[] buffer, ref int position)
        {
            DateTime local = DateTime.MinValue;
            // A buffer with fewer than 16 bytes left returns DateTime.MinValue without moving the
            // cursor.
            if (buffer.Length - position >= 16)
            {
                try
                {
                    SYSTEMTIME st = new SYSTEMTIME();
                    int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(SYSTEMTIME));
                    IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
                    System.Runtime.InteropServices.Marshal.Copy(buffer, position, ptr, size);
                    st = (SYSTEMTIME)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(SYSTEMTIME));
                    local = new DateTime((int)st.wYear, (int)st.wMonth, (int)st.wDay, (int)st.wHour, (int)st.wMinute, (int)st.wSecond, st.wMilliseconds);
                    TimeZone currentZone = TimeZone.CurrentTimeZone;
                    TimeSpan localSpan = currentZone.GetUtcOffset(local);
                    // Adds the local UTC offset, undoing the subtraction in ParseDateTime.
                    local = local + localSpan;
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);

                }
                catch
                {

                }
                // The cursor moves 16 bytes even when decoding threw and was swallowed, so later
                // fields stay aligned. In that case the result is whatever local held at the point
                // of failure.
                position = position + 16;
            }
            return local;
        }

        //读取一个布尔
        public static bool ReadBoolean(this byte[] buffer, ref int position)
        {
            // Only the first byte decides the value (nonzero is true), but the four bytes
            // WriteObject(bool) writes are consumed.
            bool ret = BitConverter.ToBoolean(buffer, position);
            position = position + 4;
            return ret;
        }

        //读取一个字符串
        public static string ReadString(this byte[] buffer, ref int position)
        {
            // The prefix counts UTF-16 characters including one terminator, and the text is that
            // many characters minus the terminator. Example: prefix 3 followed by 61 00 62 00 00
            // 00 reads "ab" and advances 4 + 6 bytes. A prefix of zero or less gives an empty
            // string.
            int count = buffer.ReadInt32(ref position);
            string s = "";
            if (count > 0)
            {
                // Halving the remaining bytes compares in characters, so an oversized prefix
                // throws before GetString can read past the end.
                if (count > (buffer.Length - position) / 2)
                {
                    throw new ArgumentOutOfRangeException("buffer");
                }
                s = s_encoding.GetString(buffer, position, count * 2 - 2);
                position = position + count * 2;
            }
            return s;
        }

        //读取指定长度的字符串
        public static string ReadString(this byte[] buffer,int length, ref int position)
        {
            // This is the same layout as the prefixed ReadString, but the caller supplies the
            // character count, terminator included, instead of a prefix.
            string s = "";
            if (length > 0)
            {
                if (length > (buffer.Length - position) / 2)
                {
                    throw new ArgumentOutOfRangeException("length");
                }
                s = s_encoding.GetString(buffer, position, length * 2 - 2);
                position = position + length * 2;
            }
            return s;
        }


        //读取Mac
        public static string ReadMAC(this byte[] buffer, ref int position)
        {
            string str = "";
            // Needs six bytes, otherwise returns an empty string without moving the cursor. The
            // output is uppercase two-digit hex joined with dots, such as 00.1A.2B.3C.4D.5E, which
            // is the form ParseMAC accepts.
            if (buffer.Length >= position + 6)
            {
                str = str + buffer.ReadByte(ref position).ToString("X2") + ".";
                str = str + buffer.ReadByte(ref position).ToString("X2") + ".";
                str = str + buffer.ReadByte(ref position).ToString("X2") + ".";
                str = str + buffer.ReadByte(ref position).ToString("X2") + ".";
                str = str + buffer.ReadByte(ref position).ToString("X2") + ".";
                str = str + buffer.ReadByte(ref position).ToString("X2");
            }
            return str;
        }

        //读取IP
        public static string ReadIP(this byte[] buffer, ref int position)
        {
            string str = "";
            // This always consumes 40 bytes and throws if fewer remain. It then drops the trailing
            // zeros and cuts at the first inner zero, so only the text before the padding is kept.
            byte[] temp = buffer.ReadByteArray(ref position, 40);
            string str1 = System.Text.Encoding.ASCII.GetString(temp);
            str = str1.TrimEnd(new char[] { '\0' });
            int index = str.IndexOf('\0');
            if (index >= 0)
            {
                str = str.Remove(str.IndexOf('\0'));
            }
            return str;
        }
        #endregion

        #region  私有成员

        /// <summary>
        /// Always true, so every !LowOrder branch below is skipped and the GetBytes and ToXxx
        /// helpers return exactly what BitConverter gives.
        /// </summary>
        private static readonly bool LowOrder = true;   //默认小端
        /// <summary>
        /// UTF-16 little-endian, which is why every string helper counts two bytes per character.
        /// </summary>
        private static readonly Encoding s_encoding = System.Text.Encoding.Unicode;
        #endregion

        #region  基础类型及字符串转换为字节

        //添加长度前缀的时候字符串的字节长度加1，并且以\0结尾
        public static byte[] GetBytesV3(string str)
        {
            byte[] bytes = s_encoding.GetBytes(str);
            // Example: "ab" gives 03 00 00 00 61 00 62 00 00 00, ten bytes. The prefix counts
            // characters, not bytes, and a null string throws.
            byte[] bt2 = BitConverter.GetBytes(str.Length + 1);
            MemoryStream src = new MemoryStream(bytes.Length + 4 + 2);
            src.Write(bt2); //加长度前缀
            src.Write(bytes);
            src.WriteByte(0); //加\0
            src.WriteByte(0); //安装可能历史原因，数据库中把最后一个字符给截取掉的，\0算一个字符。所以这里增加1位，最后的\0
            return src.ToArray();
        }
        
        //只有请求数据时，需要使用这个方法
        public static byte[] GetBytes(int n)
        {
            byte[] bytes = BitConverter.GetBytes(n);
            if (!LowOrder)
                Array.Reverse(bytes);

            return bytes;
        }

        public static byte[] GetBytes(uint n)
        {
            byte[] bytes = BitConverter.GetBytes(n);
            if (!LowOrder)
                Array.Reverse(bytes);

            return bytes;
        }

        public static byte[] GetBytes(short n)
        {
            byte[] bytes = BitConverter.GetBytes(n);
            if (!LowOrder)
                Array.Reverse(bytes);

            return bytes;
        }

        public static byte[] GetBytes(ushort n)
        {
            byte[] bytes = BitConverter.GetBytes(n);
            if (!LowOrder)
                Array.Reverse(bytes);

            return bytes;
        }

        /// <summary>
        /// No length prefix or terminator, unlike GetBytesV3.
        /// </summary>
        public static byte[] GetBytes(string str)
        {
            return s_encoding.GetBytes(str);
        }
        #endregion

        #region  字节转换成各种类型
        
        //转换为字符串
        public static string ToString(byte[] buffer, int index, int length)
        {
            // Decodes exactly length bytes, zero characters included.
            return ToString(buffer, index, length, false);
        }

        //转换为字符串
        public static string ToString(byte[] buffer, int index, int length, bool checkZero)
        {
            //是否检查0?防止字符串有0的字节在后面
            if (checkZero)
            {
                // Stops at the first UTF-16 zero character, checked two bytes at a time.
                for (int i = index; i + 1 < (index + length); i += 2)
                {
                    // Scans aligned pairs from index. Example: 41 00 00 00 with length 4 stops at
                    // offset 2 and returns "A". With no zero pair the full length is decoded.
                    if (buffer[i] == 0 && buffer[i + 1] == 0)
                    {
                        length = i - index;
                        break;
                    }
                }
            }
            return s_encoding.GetString(buffer, index, length);
        }

        //转换为字符串
        public static string ToString(byte[] buffer, int index)
        {
            return ToString(buffer, ref index);
        }

        //转换为字符串
        public static string ToString(byte[] buffer, ref int position)
        {
            // Example: at position 0 over 41 00 42 00 00 00, the length is 4, the result is "AB"
            // and the cursor ends at 6.
            int length = GetLengthForStringEnd(buffer, position);
            try
            {
                return s_encoding.GetString(buffer, position, length);
            }
            finally
            {
                // Position skips the text and the two-byte terminating zero character, even when
                // the read throws.
                position += (length + 2);
            }
        }

        /// <summary>
        /// 获取字符串结尾的长度，即获取字节中0的位置，与目标字符串位置的差值。
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static int GetLengthForStringEnd(byte[] buffer, int position)
        {
            // With no zero character found, the rest of the buffer is taken as the string.
            int length = buffer.Length - position;
            // i steps by two from position, so only whole characters count as the terminator, not
            // a zero byte that spans two characters.
            for (int i = position; i + 1 < buffer.Length; i += 2)
            {
                if (buffer[i] == 0 && buffer[i + 1] == 0)
                {
                    length = i - position;
                    break;
                }
            }
            return length;
        }

        //转换为int32
        public static int ToInt32(byte[] buffer, int index)
        {
            if (!LowOrder)
            {
                byte[] temp = new byte[4];
                // The reversal works on a copy, so the caller's buffer is never changed.
                Array.Copy(buffer, index, temp, 0, temp.Length);
                Array.Reverse(temp);
                return BitConverter.ToInt32(temp, 0);
            }
            return BitConverter.ToInt32(buffer, index);
        }
        //转换为uint32
        public static uint ToUInt32(byte[] buffer, int index)
        {
            if (!LowOrder)
            {
                byte[] temp = new byte[4];
                Array.Copy(buffer, index, temp, 0, temp.Length);
                Array.Reverse(temp);
                return BitConverter.ToUInt32(temp, 0);
            }
            return BitConverter.ToUInt32(buffer, index);
        }
        //转换为int16
        public static short ToInt16(byte[] buffer, int index)
        {
            if (!LowOrder)
            {
                byte[] temp = new byte[2];
                Array.Copy(buffer, index, temp, 0, temp.Length);
                Array.Reverse(temp);
                return BitConverter.ToInt16(temp, 0);
            }
            return BitConverter.ToInt16(buffer, index);
        }

        //转换为uint16
        public static ushort ToUInt16(byte[] buffer, int index)
        {
            if (!LowOrder)
            {
                byte[] temp = new byte[2];
                Array.Copy(buffer, index, temp, 0, temp.Length);
                Array.Reverse(temp);
                return BitConverter.ToUInt16(temp, 0);
            }
            return BitConverter.ToUInt16(buffer, index);
        }
        //转换为long
        public static long ToInt64(byte[] buffer, int index)
        {
            if (!LowOrder)
            {
                byte[] temp = new byte[8];
                Array.Copy(buffer, index, temp, 0, temp.Length);
                Array.Reverse(temp);
                return BitConverter.ToInt64(temp, 0);
            }
            return BitConverter.ToInt64(buffer, index);
        }

        //转换为ulong
        public static ulong ToUInt64(byte[] buffer, int index)
        {
            if (!LowOrder)
            {
                byte[] temp = new byte[8];
                Array.Copy(buffer, index, temp, 0, temp.Length);
                Array.Reverse(temp);
                return BitConverter.ToUInt64(temp, 0);
            }
            return BitConverter.ToUInt64(buffer, index);
        }

        /// <summary>
        /// 将 DateTime 对象转换为 byte[]
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="useDouble">是否使用DateTime.ToOADate()方法将时间转换为双精度浮点值</param>
        /// <returns></returns>
        public static byte[] GetBytesFromDateTime(DateTime dt, bool useDouble)
        {
            if (useDouble)
            {
                // An OLE Automation date stored as an 8-byte double, the form ToDateTime reads
                // back when useDouble is true.
                double value = dt.ToOADate();
                return BitConverter.GetBytes(value);
            }
            else
            {
                // Layout: bytes 0–1 hold the year in BitConverter order, then month, day, hour,
                // minute and second. Byte 7 stays zero and milliseconds are dropped.
                byte[] buffer = new byte[8];//年月日时分秒 应该6个字节就可以，预留 2个字节
                byte[] temp = BitConverter.GetBytes((short)dt.Year);
                temp.CopyTo(buffer, 0);
                buffer[2] = (byte)dt.Month;
                buffer[3] = (byte)dt.Day;
                buffer[4] = (byte)dt.Hour;
                buffer[5] = (byte)dt.Minute;
                buffer[6] = (byte)dt.Second;
                return buffer;
            }
        }

        /// <summary>
        /// 转换byte[]为DateTime
        /// </summary>
        public static DateTime ToDateTime(byte[] buffer, int index)
        {
            return ToDateTime(buffer, index, false);
        }

        /// <summary>
        /// 转换byte[]为DateTime
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="useDouble"></param>
        /// <returns></returns>
        public static DateTime ToDateTime(byte[] buffer, int index, bool useDouble)
        {
            try
            {
                if (!useDouble)
                {
                    // Reads the 8-byte layout GetBytesFromDateTime writes; any out-of-range field
                    // or short buffer falls into the catch.
                    short year = ToInt16(buffer, index);
                    int month = buffer[index + 2];
                    int day = buffer[index + 2 + 1];
                    int hour = buffer[index + 2 + 1 + 1];
                    int minute = buffer[index + 2 + 1 + 1 + 1];
                    int second = buffer[index + 2 + 1 + 1 + 1 + 1];
                    return new DateTime(year, month, day, hour, minute, second);
                }
                else
                {
                    double value = BitConverter.ToDouble(buffer, index);
                    return DateTime.FromOADate(value);
                }
            }
            catch
            {
                // Failure yields the default DateTime, 0001-01-01 00:00:00, instead of an
                // exception.
                return new DateTime();
            }
        }
        #endregion

        #region  调试工具
        public static string GetBytesNew(byte[] bytes)
        {
            // Formats bytes as a C# array initializer, so {1,2} becomes new byte[]{1,2}; the
            // braces are doubled to escape them in the format string.
            return string.Format("new byte[]{{{0}}}", string.Join(",", bytes.Select(m => m.ToString()).ToArray()));
        }

        public static void Write(this Stream stream, byte[] buffer)
        {
            // Writes the whole array from offset 0.
            stream.Write(buffer, 0, buffer.Length);
        }


        //将整数格式化成按0.0.0.0打印
        public static string GetOverturnAddress(int value)
        {
            // The bytes appear in BitConverter order, so on a little-endian host 0x0100A8C0 prints
            // as 192.168.0.1. The final dot is removed below.
            byte[] buffer = BitConverter.GetBytes(value);
            string str = "";
            for (int i = 0; i < buffer.Length; i++)
            {
                str += (int)buffer[i] + ".";
            }
            return str.Remove(str.Length - 1);
        }

        //转换整数或者小数成非小端模式
        public static int GetOverturnValue(int value)
        {
            byte[] buffer = BitConverter.GetBytes(value);
            return ParseUtility.ToInt32(buffer, 0);
        }
        #endregion
        #region 校验码(消息的各个字段相加)

        public static uint CalcCheckCode(params byte[][] buffers)
        {
            // A plain byte sum in a uint. Example: {1,2} and {255} give 258.
            uint tmp = 0;
            foreach (byte[] buffer in buffers)
            {
                foreach (byte b in buffer)
                {
                    tmp = tmp + b;
                }
            }
            return tmp;
        }
        /// <summary>
        /// 对流里面的数据进行字节相加
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static uint CalcCheckCode(Stream stream,int offset,int size)
        {
            int val = 0;
            // Saves and restores the caller's position so the sum does not disturb later reads or
            // writes; offset is an absolute stream position.
            long temp = stream.Position;
            stream.Position = offset;
            for (int i = 0; i < size; i++)
            {
                val += stream.ReadByte();
            }

            stream.Position = temp;
            return (uint)val;
        }

        #endregion 


        /// <summary>
        /// 把机器码（字节数组）转换字符串
        /// </summary>
        /// <param name="machineCode"></param>
        /// <returns></returns>
        public static string ConvertMachineCodeToString(this byte[] machineCode)
        {
            string machineCodeString = "";
            if (machineCode != null)
            {
                // Uppercase hex with the dashes removed, so {0x0A,0xFF} gives "0AFF"; null gives
                // an empty string.
                machineCodeString = BitConverter.ToString(machineCode).Replace("-", "");
            }
            return machineCodeString;
        }

        /// <summary>
        /// 给定字节数组，打印字节数组内容。<para>打印时一行包含指定数量的字节。
        /// </summary>
        /// <param name="byteArray"></param>
        /// <param name="bytesInEachRow"></param>
        public static void PrintByteArray(this byte[] byteArray, int bytesInEachRow = 8)
        {
            if (byteArray != null)
            {
                int totalLength = 2 * bytesInEachRow + bytesInEachRow - 1;
                StringBuilder stringBuilder = new StringBuilder(totalLength);
                for (int i = 0; i < byteArray.Length; )
                {
                    bytesInEachRow = i + 8;
                    stringBuilder.Clear();
                    for (int j = i; j < bytesInEachRow && j < byteArray.Length; j++)
                    {
                        stringBuilder.Append(string.Format("{0:X}", byteArray[j]).PadLeft(2, '0'));
                        if (j < bytesInEachRow - 1 && j < byteArray.Length - 1)
                        {
                            stringBuilder.Append(":");
                        }
                        i++;
                    }
                }
            }
        }
    }
}
