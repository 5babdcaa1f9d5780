using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;

namespace WelneTro.Communication
{
    /// <summary>
    /// Almost every method is a static extension, so calls read as stream.WriteObject(x) or
    /// buffer.ReadInt32(ref pos). The only shared state is the two readonly fields below.
    /// </summary>
    public static class BaseParseUtility
    {
        //默认是低位在前
        private static readonly bool LowOrder = true;
        /// <summary>
        /// UTF-16 little-endian, two bytes per char unit. Every string method here uses it except
        /// GetStringDevicePointBytes, so a string terminator is a pair of zero bytes rather than a
        /// single zero.
        /// </summary>
        private static readonly Encoding s_encoding = Encoding.Unicode;

        /// <summary>
        /// 往內存流寫入字节序列
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="bytes"></param>
        public static void WriteObject(this Stream memoryStream, byte[] bytes)
        {
            // Writes the bytes exactly as given, with no length in front. Use WriteByteArray when
            // the reader has to learn the count from the data.
            Write(memoryStream, bytes);
        }

        /// <summary>
        /// 往內存流寫入字节序列
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="aByte"></param>
        public static void WriteObject(this Stream memoryStream, byte aByte)
        {
            // Emits one raw byte with no padding. ReadByte is its counterpart and advances by one.
            Write(memoryStream, new byte[] { aByte });
        }

        /// <summary>
        /// 往內存流寫入对象
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, float num)
        {
            // Four bytes from BitConverter. This overload and its numeric siblings ignore
            // LowOrder, unlike the GetBytes helpers further down.
            WriteObject(memoryStream, BitConverter.GetBytes(num));
        }

        /// <summary>
        /// 往內存流寫入对象
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, int num)
        {
            WriteObject(memoryStream, BitConverter.GetBytes(num));
        }

        /// <summary>
        /// 往內存流寫入对象
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, uint num)
        {
            WriteObject(memoryStream, BitConverter.GetBytes(num));
        }

        /// <summary>
        /// 往內存流寫入对象
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, short num)
        {
            WriteObject(memoryStream, BitConverter.GetBytes(num));
        }

        /// <summary>
        /// 往內存流寫入对象
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, ushort num)
        {
            WriteObject(memoryStream, BitConverter.GetBytes(num));
        }

        /// <summary>
        /// 往內存流寫入对象
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, int[] num)
        {
            // Each element is written as 4 bytes with no count in front, so the reader must
            // already know how many there are. A null array throws NullReferenceException when the
            // foreach starts.
            foreach (var item in num)
            {
                WriteObject(memoryStream, item);
            }
        }

        /// <summary>
        /// 往內存流寫入对象
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, long num)
        {
            WriteObject(memoryStream, BitConverter.GetBytes(num));
        }

        /// <summary>
        /// 往內存流寫入对象
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, ulong num)
        {
            WriteObject(memoryStream, BitConverter.GetBytes(num));
        }

        /// <summary>
        /// 往內存流寫入对象
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, double num)
        {
            WriteObject(memoryStream, BitConverter.GetBytes(num));
        }

        /// <summary>
        /// 寫入布尔对象
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="boolValue"></param>
        public static void WriteObject(this Stream memoryStream, bool boolValue)
        {
            // A bool takes 4 bytes on the wire: BitConverter gives a single 0 or 1 byte, which is
            // copied into the first slot of a zeroed 4-byte array, so true becomes 01 00 00 00.
            // ReadBoolean looks only at that first byte and then skips all 4.
            byte[] bytes = new byte[4];
            Buffer.BlockCopy(BitConverter.GetBytes(boolValue), 0, bytes, 0, 1);
            WriteObject(memoryStream, bytes);
        }

        /// <summary>
        /// 寫入時间对象
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="dateTime"></param>
        public static void WriteObject(this Stream memoryStream, DateTime dateTime)
        {
            // Stored as an 8-byte OLE Automation date (whole days plus a fraction of a day). The
            // DateTime Kind is not stored, so ReadDateTime returns a value with Kind Unspecified.
            WriteObject(memoryStream, dateTime.ToOADate());
        }

        /// <summary>
        /// 寫入对象
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="dateTime"></param>
        public static void WriteUtcDateTime(this Stream memoryStream, DateTime dateTime)
        {
            DateTime dt = dateTime;
            // Local and Unspecified values are shifted to UTC first; ToUniversalTime treats
            // Unspecified as local time. ReadUtcDateTime applies the reverse shift with
            // ToLocalTime.
            if (dateTime.Kind != DateTimeKind.Utc)
            {
                dt = dateTime.ToUniversalTime();
            }
            WriteObject(memoryStream, dt);
        }

        /// <summary>
        /// 往內存流寫入对象
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="decimalValue"></param>
        public static void WriteObject(this Stream memoryStream, decimal decimalValue)
        {
            // GetBits returns lo, mid, hi and a flags word, with the scale in bits 16–23 of flags
            // and the sign in bit 31. The record written is 16 bytes: two zero bytes, scale, sign,
            // then hi, lo, mid. ReadDecimal expects exactly this order. Example: 1.5m is lo=15,
            // scale=1, so the bytes are 00 00 01 00, then hi 0, lo 15, mid 0.
            int[] bits = Decimal.GetBits(decimalValue);
            //(int)enScale
            byte enScale = (byte)((bits[3] >> 16) & 0xFF);
            //decimal.IsNegative
            byte bNegative = (byte)((bits[3] & 0x80000000) == 0 ? (byte)0 : (byte)1);
            WriteObject(memoryStream, new byte[2]);
            WriteObject(memoryStream, enScale);
            WriteObject(memoryStream, bNegative);
            WriteObject(memoryStream, bits[2]);
            WriteObject(memoryStream, bits[0]);
            WriteObject(memoryStream, bits[1]);
        }

        /// <summary>
        /// 往內存流寫入对象
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="text"></param>
        public static void WriteObject(this Stream memoryStream, string text)
        {
            // Produces the same bytes as GetBytesV3: a 4-byte count of chars plus one, the UTF-16
            // bytes, then two zero bytes. ReadString reverses it.
            WriteObject(memoryStream, GetBytesV3(text));
        }

        /// <summary>
        /// 往內存流寫入byte[]
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="bytes"></param>
        public static void WriteByteArray(this Stream memoryStream, byte[] bytes)
        {
            // Null and empty both produce a lone 0 count with no payload. The reader therefore
            // gets back an empty array, never null.
            int bytesLength = 0;
            if (bytes != null)
            {
                bytesLength = bytes.Length;
            }
            WriteObject(memoryStream, bytesLength);
            if (bytesLength > 0)
            {
                WriteObject(memoryStream, bytes);
            }
        }

        /// <summary>
        /// 从一个字节序列中读取一个长度为arrayLength的byte[]数组
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <param name="arrayLength"></param>
        /// <returns></returns>
        public static byte[] ReadByteArray(this byte[] buffer, ref int position, int arrayLength)
        {
            // A negative length is always rejected. A zero length passes whatever the position is.
            // Otherwise the position must lie within the buffer and enough bytes must remain; the
            // subtraction form cannot overflow the way position + arrayLength could. Example: a
            // 10-byte buffer with position 8 and length 3 has only 2 bytes left, so it throws.
            if (arrayLength < 0 || (arrayLength > 0 && (position < 0 || position > buffer.Length || arrayLength > buffer.Length - position)))
            {
                throw new ArgumentOutOfRangeException("arrayLength");
            }
            byte[] byteArray = new byte[arrayLength];
            if (arrayLength > 0)
            {
                Buffer.BlockCopy(buffer, position, byteArray, 0, arrayLength);
                // Position moves only after a successful copy. A zero-length read leaves it
                // unchanged.
                position += arrayLength;
            }
            return byteArray;
        }
        public static byte[] ReadByteArray(this byte[] buffer, ref int position)
        {
            // If fewer than 4 bytes remain, ReadInt32 returns -1 without moving. The -1 then fails
            // the length check in the overload above with ArgumentOutOfRangeException.
            var arrayLength = ReadInt32(buffer, ref position);
            var v = ReadByteArray(buffer, ref position, arrayLength);
            return v;
        }

        public static byte ReadByte(this byte[] buffer, ref int position)
        {
            // No bounds check. Reading past the end throws IndexOutOfRangeException.
            return buffer[position++];
        }

        /// <summary>
        /// The layout is an Int32 entry count followed by alternating key and value, each decoded
        /// according to its generic type. A -1 count from a short buffer gives an empty dictionary.
        /// A duplicate key makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public static Dictionary<T, T1> ReadDic<T, T1>(this byte[] buffer, ref int position)
        {
            var length = ReadInt32(buffer, ref position);
            var dic = new Dictionary<T, T1>();
            for (int i = 0; i < length; i++)
            {
                T key = default(T);
                T1 value = default(T1);
                // The key is read before the value; this order must match the writer because the
                // two reads share the position.
                key = (T)getValue(buffer, typeof(T), ref position);
                value = (T1)getValue(buffer, typeof(T1), ref position);
                dic.Add(key, value);
            }
            return dic;
        }

        /// <summary>
        /// Maps a CLR type to the reader for its width. int is 4 bytes, short 2, double 8, float 4,
        /// long and ulong 8, uint 4, byte 1, bool 4 (padded), DateTime 8 (OLE double), and string
        /// is length-prefixed. Any other type, decimal and ushort included, throws.
        /// </summary>
        private static object getValue(byte[] buffer, Type type, ref int index)
        {
            if (type == typeof(int))
            {
                return ReadInt32(buffer, ref index);

            }
            else if (type == typeof(short))
            {

                return ReadInt16(buffer, ref index);
            }
            else if (type == typeof(double))
            {


                return ReadDouble(buffer, ref index);
            }
            else if (type == typeof(string))
            {

                return ReadString(buffer, ref index);
            }
            else if (type == typeof(float))
            {
                return ReadSingle(buffer, ref index);

            }
            else if (type == typeof(long))
            {
                return ReadInt64(buffer, ref index);

            }
            else if (type == typeof(uint))
            {
                return ReadUInt32(buffer, ref index);

            }
            else if (type == typeof(ulong))
            {
                return ReadUInt64(buffer, ref index);

            }
            else if (type == typeof(byte))
            {
                return ReadByte(buffer, ref index);

            }
            else if (type == typeof(bool))
            {
                return ReadBoolean(buffer, ref index);

            }
            else if (type == typeof(DateTime))
            {
                return ReadDateTime(buffer, ref index);

            }
            else
            {
                // A plain Exception that names the type. The position keeps whatever earlier
                // entries already advanced it to.
                throw new Exception("暂时不支持此类型转换:" + type.ToString());
            }
        }

        /// <summary>
        /// BitConverter throws when fewer than 4 bytes remain. Position is advanced only after the
        /// read succeeds, and the same holds for ReadDouble and ReadInt16 below.
        /// </summary>
        public static float ReadSingle(this byte[] buffer, ref int position)
        {
            var number = BitConverter.ToSingle(buffer, position);
            position = position + 4;
            return number;
        }

        public static double ReadDouble(this byte[] buffer, ref int position)
        {
            var number = BitConverter.ToDouble(buffer, position);
            position = position + 8;
            return number;
        }

        public static Int16 ReadInt16(this byte[] buffer, ref int position)
        {
            var number = BitConverter.ToInt16(buffer, position);

            position = position + 2;
            return number;
        }

        /// <summary>
        /// http://www.codeproject.com/Articles/5261/VARIANT-Memory-Layout-and-How-to-Write-a-Variant-C-Class
        /// </summary>
        /// <param name="bodyBytes"> </param>
        /// <param name="varenum"></param>
        /// <param name="position"> </param>
        /// <returns></returns>
        public static object ReadVar(this byte[] bodyBytes, VARENUM varenum, ref int position)
        {
            // Tags whose case only breaks, and any tag matching no case, return null and leave
            // position unchanged. The caller must skip any payload such tags carry.
            object varValue = null;
            switch (varenum)
            {
                case VARENUM.VT_EMPTY:
                    break;
                case VARENUM.VT_NULL:
                    break;
                //专给vba用的，其实就是short
                case VARENUM.VT_I2:

                    // VT_I2 occupies 2 bytes.
                    varValue = ReadInt16(bodyBytes, ref position);
                    break;
                case VARENUM.VT_I4:
                    varValue = ReadInt32(bodyBytes, ref position);
                    break;
                case VARENUM.VT_R4:
                    varValue = ReadSingle(bodyBytes, ref position);
                    break;
                case VARENUM.VT_R8:
                    varValue = ReadDouble(bodyBytes, ref position);
                    break;
                case VARENUM.VT_CY:
                    break;
                case VARENUM.VT_DATE:
                    varValue = ReadDateTime(bodyBytes, ref position);
                    break;
                case VARENUM.VT_BSTR:
                    varValue = ReadString(bodyBytes, ref position);
                    break;
                case VARENUM.VT_DISPATCH:
                    break;
                case VARENUM.VT_ERROR:
                    break;
                // VT_BOOL occupies 2 bytes, not the 4 used by WriteObject(bool).
                case VARENUM.VT_BOOL:
                    {
                        //vb6或c#将bool当非0为真        
                        var byOne = ReadInt16(bodyBytes, ref position);
                        // Any non-zero short counts as true, which covers the -1 that VARIANT_TRUE
                        // uses.
                        varValue = byOne == 0 ? false : true;
                    }
                    break;
                case VARENUM.VT_VARIANT:
                    break;
                case VARENUM.VT_UNKNOWN:
                    break;
                case VARENUM.VT_DECIMAL:
                    // Uses the 16-byte record that WriteObject(decimal) writes.
                    varValue = ReadDecimal(bodyBytes, ref position);
                    break;
                case VARENUM.VT_I1:
                    break;
                case VARENUM.VT_UI1:
                    break;
                case VARENUM.VT_UI2:
                    break;
                case VARENUM.VT_UI4:
                    break;
                case VARENUM.VT_I8:
                    varValue = ReadInt64(bodyBytes, ref position);
                    break;
                case VARENUM.VT_UI8:
                    varValue = ReadUInt64(bodyBytes, ref position);
                    break;
                case VARENUM.VT_INT:
                    varValue = ReadInt32(bodyBytes, ref position);
                    break;
                case VARENUM.VT_UINT:
                    varValue = ReadInt32(bodyBytes, ref position);
                    break;
                case VARENUM.VT_VOID:
                    break;
                case VARENUM.VT_HRESULT:
                    break;
                case VARENUM.VT_PTR:
                    break;
                case VARENUM.VT_SAFEARRAY:
                    break;
                case VARENUM.VT_CARRAY:
                    break;
                case VARENUM.VT_USERDEFINED:
                    break;
                case VARENUM.VT_LPSTR:
                    break;
                case VARENUM.VT_LPWSTR:
                    break;
                case VARENUM.VT_RECORD:
                    break;
                case VARENUM.VT_INT_PTR:
                    break;
                case VARENUM.VT_UINT_PTR:
                    break;
                case VARENUM.VT_FILETIME:
                    break;
                case VARENUM.VT_BLOB:
                    break;
                case VARENUM.VT_STREAM:
                    break;
                case VARENUM.VT_STORAGE:
                    break;
                case VARENUM.VT_STREAMED_OBJECT:
                    break;
                case VARENUM.VT_STORED_OBJECT:
                    break;
                case VARENUM.VT_BLOB_OBJECT:
                    break;
                case VARENUM.VT_CF:
                    break;
                case VARENUM.VT_CLSID:
                    break;
                case VARENUM.VT_VERSIONED_STREAM:
                    break;
                case VARENUM.VT_BSTR_BLOB:
                    break;
                case VARENUM.VT_VECTOR:
                    break;
                case VARENUM.VT_ARRAY:
                    break;
                case VARENUM.VT_BYREF:
                    break;
                case VARENUM.VT_RESERVED:
                    break;
                case VARENUM.VT_ILLEGAL:
                    break;
                default:
                    //未知类型
                    break;
            }
            return varValue;
        }

        /// <summary>
        /// dataLength is used only when the VT_ARRAY bit is set. For a bare VT_ARRAY tag the scalar
        /// read consumes nothing, so position advances by exactly dataLength and a byte[] is
        /// returned.
        /// </summary>
        public static object ReadVar(this byte[] bodyBytes, VARENUM varenum, int dataLength, ref int position)
        {
            var varValue = ReadVar(bodyBytes, varenum, ref position);
            // When the VT_ARRAY bit is set, alone or combined with an element type, the scalar
            // result is replaced by dataLength raw bytes.
            if ((varenum & VARENUM.VT_ARRAY) != 0)
            {
                if ((varenum & VARENUM.VT_ARRAY) != 0)
                {
                    var v = ReadByteArray(bodyBytes, ref position, dataLength);
                    varValue = v;
                }
            }

            return varValue;
        }

        public static int ReadInt32(this byte[] buffer, ref int position)
        {
            // -1 is the sentinel for fewer than 4 bytes remaining, and position is left unchanged
            // in that case. A real stored -1 looks the same, so callers that need to tell them
            // apart must check the remaining length themselves.
            int int32 = -1;
            if ((buffer.Length - position) >= 4)
            {
                int32 = BitConverter.ToInt32(buffer, position);
                position += 4;
            }
            return int32;
        }

        /// <summary>
        /// 将BitConverter.ToUInt16方法兼容
        /// </summary>
        public static ushort ReadUInt16(this byte[] buffer, ref int position)
        {
            // Unlike ReadInt32, this and the other unsigned and 64-bit readers below have no
            // sentinel, so BitConverter throws on a short buffer. None of them consult LowOrder.
            ushort number = BitConverter.ToUInt16(buffer, position);
            position += 2;
            return number;
        }

        /// <summary>
        /// 将BitConverter.ToUInt32方法兼容
        /// </summary>
        public static uint ReadUInt32(this byte[] buffer, ref int position)
        {
            uint number = BitConverter.ToUInt32(buffer, position);
            position += 4;
            return number;
        }

        /// <summary>
        /// 将BitConverter.ToUInt64方法兼容
        /// </summary>
        public static ulong ReadUInt64(this byte[] buffer, ref int position)
        {
            ulong number = BitConverter.ToUInt64(buffer, position);
            position += 8;
            return number;
        }

        public static long ReadInt64(this byte[] buffer, ref int position)
        {
            long number = BitConverter.ToInt64(buffer, position);
            position += 8;
            return number;
        }

        /// <summary>
        /// 從一個byte[]中解析出decimal
        /// </summary>
        public static decimal ReadDecimal(this byte[] buffer, ref int position)
        {
            // Reverses WriteObject(decimal). It skips the two leading bytes, then reads scale,
            // then a sign byte where any non-zero value means negative, then hi, lo, mid. Example:
            // scale 1 with lo 15 gives 15 / 10^1 = 1.5. A scale above 28 makes the decimal
            // constructor throw.
            position += 2;
            byte B4 = buffer[position++];
            byte B5 = buffer[position++];
            bool B6 = (B5 == 0 ? false : true);
            int Hi = ReadInt32(buffer, ref position);
            int Lo = ReadInt32(buffer, ref position);
            int Mid = ReadInt32(buffer, ref position);
            decimal decimalValue = new decimal(Lo, Mid, Hi, B6, B4);
            return decimalValue;
        }

        /// <summary>
        /// 从一个字节序列中读取一个时间
        /// </summary>
        public static DateTime ReadDateTime(this byte[] buffer, ref int position)
        {
            // With fewer than 8 bytes left this returns DateTime.MinValue without moving. A double
            // outside the OLE range makes FromOADate throw ArgumentException.
            DateTime time = DateTime.MinValue;
            if ((buffer.Length - position) >= 8)
            {
                time = DateTime.FromOADate(ReadDouble(buffer, ref position));
            }
            return time;
        }

        /// <summary>
        /// 根据此时间获取相应的UTC时间
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static DateTime ReadUtcDateTime(this byte[] buffer, ref int position)
        {
            // FromOADate yields Kind Unspecified, which ToLocalTime treats as UTC. A value written
            // by WriteUtcDateTime therefore comes back as local time with Kind Local.
            DateTime time = ReadDateTime(buffer, ref position);
            time = time.ToLocalTime();
            return time;
        }

        /// <summary>
        /// 从一个字节序列中读取一个true或false
        /// </summary>
        public static bool ReadBoolean(this byte[] buffer, ref int position)
        {
            // ToBoolean looks only at the byte at position, and any non-zero value is true. The
            // skip of 4 matches the padded write.
            bool result = BitConverter.ToBoolean(buffer, position);
            position += 4;

            return result;
        }

        /// <summary>
        /// 从一个字节序列中读取一个字符串
        /// </summary>
        public static string ReadString(this byte[] buffer, ref int position)
        {
            // The prefix counts UTF-16 chars including the terminator, as GetBytesV3 writes it. A
            // prefix of 0 or the -1 sentinel yields "" and moves only past the prefix.
            string text = "";
            int byteLength = ReadInt32(buffer, ref position);
            if (byteLength > 0)
            {
                // Dividing the remaining bytes by 2 compares char counts without the overflow that
                // byteLength * 2 could cause.
                if (position < 0 || position > buffer.Length || byteLength > (buffer.Length - position) / 2)
                {
                    throw new ArgumentOutOfRangeException("buffer");
                }
                // The last char is the terminator, so 2 bytes are left out of decoding but still
                // skipped. Example: "AB" has prefix 3 and payload 41 00 42 00 00 00; 4 bytes are
                // decoded and position advances by 6.
                text = s_encoding.GetString(buffer, position, (byteLength * 2) - 2);
                position += byteLength * 2;
            }
            return text;
        }

        /// <summary>
        /// Finds the first zero pair at an even offset from position and decodes the bytes before
        /// it. Position is left on the terminator, not past it, so the caller must skip the 2
        /// terminator bytes. With no terminator the result is "" and position does not move.
        /// </summary>
        public static string ReadStringV2(this byte[] buffer, ref int position)
        {
            string text = "";
            for (int i = 0; i < buffer.Length - position; i += 2)
            {
                if (buffer[i + position] == 0 && buffer[i + position + 1] == 0)
                {
                    text = s_encoding.GetString(buffer, position, i);
                    position = i + position;
                    break;
                }
            }
            return text;
        }

        /// <summary>
        /// //使用encodingNew=Encoding.Unicode方式，封包的长度有问题
        /// BitConverter.GetBytes(str.Length + 1);这是关键点
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] GetBytesV3(string str)
        {
            // Null is written as an empty string, which becomes prefix 1 followed by a single zero
            // pair.
            if (string.IsNullOrEmpty(str))
                str = "";
            var bytes = s_encoding.GetBytes(str);
            //+2表示編碼為0       
            byte[] byteLength = BitConverter.GetBytes(str.Length + 1);
            MemoryStream memoryStream = new MemoryStream(bytes.Length + 4 + 2);
            Write(memoryStream, byteLength);
            Write(memoryStream, bytes);
            //補兩個以0結尾  
            memoryStream.WriteByte(0);
            memoryStream.WriteByte(0);
            return memoryStream.ToArray();
        }

        /// <summary>
        /// 根据int值获取byte[]
        /// </summary>
        public static byte[] GetBytes(int n)
        {
            // The bytes are reversed only when LowOrder is false. With it true they stay in
            // BitConverter's machine order. The three overloads below follow the same rule.
            byte[] szSrc = BitConverter.GetBytes(n);
            if (!BaseParseUtility.LowOrder)
            {
                Array.Reverse(szSrc); //转换高低位
            }
            return szSrc;
        }

        /// <summary>
        /// 根据uint值获取byte[]
        /// </summary>
        public static byte[] GetBytes(uint n)
        {
            byte[] szSrc = BitConverter.GetBytes(n);
            if (!BaseParseUtility.LowOrder)
            {
                Array.Reverse(szSrc); //转换高低位
            }
            return szSrc;
        }

        //
        // 摘要:
        //     Returns the specified Int16 subarray as an array of bytes.
        //
        // 参数:
        //   value:
        //     An Int16 value.
        //
        // 返回结果:
        //     An array of bytes with length 2.
        public static byte[] GetBytes(short n)
        {
            byte[] szSrc = BitConverter.GetBytes(n);
            if (!BaseParseUtility.LowOrder)
            {
                Array.Reverse(szSrc); //转换高低位
            }
            return szSrc;
        }

        //
        // 摘要:
        //     Returns the specified UInt16, a 16-bit unsigned integer, as an array of bytes.
        //
        // 参数:
        //   value:
        //     The number to convert.
        //
        // 返回结果:
        //     An array of bytes with length 2.
        public static byte[] GetBytes(ushort n)
        {
            byte[] szSrc = BitConverter.GetBytes(n);
            if (!BaseParseUtility.LowOrder)
            {
                Array.Reverse(szSrc); //转换高低位
            }
            return szSrc;
        }

        /// <summary>
        /// Raw UTF-16 with no length and no terminator. Encoding.GetBytes throws
        /// ArgumentNullException for null.
        /// </summary>
        public static byte[] GetBytes(string str)
        {
            return s_encoding.GetBytes(str);
        }

        /// <summary>
        /// One byte per char, and the ASCII encoding turns chars outside that range into '?'. A
        /// single zero byte ends the text; GetLengthForStringEnd finds that kind of terminator.
        /// </summary>
        public static byte[] GetStringDevicePointBytes(string str)
        {
            MemoryStream memory = new MemoryStream();
            memory.Write(Encoding.GetEncoding("ASCII").GetBytes(str));
            memory.WriteByte(0);
            return memory.ToArray();
        }

        public static string ToString(byte[] buffer, int index, int length)
        {
            // Decodes exactly length bytes, so any zero chars inside the range stay in the string.
            return ToString(buffer, index, length, false);
        }

        /// <summary>
        /// The zero scan steps by 2 from index and stops before a pair that would cross the range
        /// end. Example: index 4, length 8, with a zero pair at offset 8 gives length 4.
        /// </summary>
        public static string ToString(byte[] buffer, int index, int length, bool checkZero)
        {
            if (checkZero)
            {
                // With checkZero, the length is cut at the first zero character (two zero bytes)
                // found inside the range.
                for (int i = index; i + 1 < index + length; i += 2)
                {
                    if (buffer[i] == 0 && buffer[i + 1] == 0)
                    {
                        length = i - index;
                        break;
                    }
                }
            }
            return s_encoding.GetString(buffer, index, length);
        }

        /// <summary>
        /// 读取到'\0'为止，int类型index没有改变
        /// </summary>
        /// <param name="index">index可能发生改变，推荐使用ToString(byte[] buffer, ref int position)方法</param>
        public static string ToString(byte[] buffer, int index)
        {
            // index is passed by value, so the advance done by the ref overload is dropped.
            return ToString(buffer, ref index);
        }

        /// <summary>
        /// 字符串至'\0'
        /// </summary>
        public static string ToString(byte[] buffer, ref int position)
        {
            // The span runs up to the first zero character (two zero bytes), or to the end of
            // the buffer if there is none.
            int length = GetLengthForUnicodeStringEnd(buffer, position);

            try
            {
                return s_encoding.GetString(buffer, position, length);
            }
            finally
            {
                // Skips the text plus the two terminator bytes. This runs in finally, so position
                // advances even if GetString throws. It also adds the two bytes when no terminator
                // was found.
                position += (length + 2);
            }
        }

        /// <summary>
        /// Pairs are checked at even offsets from position. The result is the byte count before the
        /// first zero pair, or all remaining bytes if there is none. Example: 41 00 42 00 00 00
        /// from position 0 gives 4.
        /// </summary>
        private static int GetLengthForUnicodeStringEnd(byte[] buffer, int position)
        {
            int length = buffer.Length - position;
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

        /// <summary>
        /// Single-byte counterpart of the scan above. It stops at the first zero byte, or returns
        /// the remaining length if there is none.
        /// </summary>
        public static int GetLengthForStringEnd(byte[] buffer, int position)
        {
            int length = buffer.Length - position;
            for (int i = position; i < buffer.Length; i++)
            {
                if (buffer[i] == 0)
                {
                    length = i - position;
                    break;
                }
            }
            return length;
        }

        /// <summary>
        /// 往Stream中寫bytes[]
        /// </summary>
        public static void Write(this Stream stream, byte[] buffer)
        {
            // Writes the whole array. A null buffer throws NullReferenceException at
            // buffer.Length.
            stream.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// 将BitConverter.ToInt32方法兼容
        /// </summary>
        public static int ToInt32(byte[] buffer, int index)
        {
            // When LowOrder is false, the bytes are copied into a scratch array and reversed
            // there, so the caller's buffer is never changed. The other To* helpers below do the
            // same with their own widths.
            if (!BaseParseUtility.LowOrder)
            {
                byte[] newBuff = new byte[4];
                Array.Copy(buffer, index, newBuff, 0, newBuff.Length);
                Array.Reverse(newBuff);
                return BitConverter.ToInt32(newBuff, 0);
            }
            return BitConverter.ToInt32(buffer, index);
        }

        /// <summary>
        /// 将BitConverter.ToUInt32方法兼容
        /// </summary>
        public static uint ToUInt32(byte[] buffer, int index)
        {
            if (!BaseParseUtility.LowOrder)
            {
                byte[] newBuff = new byte[4];
                Array.Copy(buffer, index, newBuff, 0, newBuff.Length);
                Array.Reverse(newBuff);
                return BitConverter.ToUInt32(newBuff, 0);
            }
            return BitConverter.ToUInt32(buffer, index);
        }

        /// <summary>
        /// 将BitConverter.ToInt16方法兼容
        /// </summary>
        public static short ToInt16(byte[] buffer, int index)
        {
            if (!BaseParseUtility.LowOrder)
            {
                byte[] newBuff = new byte[2];
                Array.Copy(buffer, index, newBuff, 0, newBuff.Length);
                Array.Reverse(newBuff);
                return BitConverter.ToInt16(newBuff, 0);
            }
            return BitConverter.ToInt16(buffer, index);
        }

        /// <summary>
        /// 将BitConverter.ToUInt16方法兼容
        /// </summary>
        public static ushort ToUInt16(byte[] buffer, int index)
        {
            if (!BaseParseUtility.LowOrder)
            {
                byte[] newBuff = new byte[2];
                Array.Copy(buffer, index, newBuff, 0, newBuff.Length);
                Array.Reverse(newBuff);
                return BitConverter.ToUInt16(newBuff, 0);
            }
            return BitConverter.ToUInt16(buffer, index);
        }

        /// <summary>
        /// 将BitConverter.ToInt64方法兼容
        /// </summary>
        public static long ToInt64(byte[] buffer, int index)
        {
            if (!BaseParseUtility.LowOrder)
            {
                byte[] newBuff = new byte[8];
                Array.Copy(buffer, index, newBuff, 0, newBuff.Length);
                Array.Reverse(newBuff);
                return BitConverter.ToInt64(newBuff, 0);
            }
            return BitConverter.ToInt64(buffer, index);
        }

        public static ulong ToUInt64(byte[] buffer, int index)
        {
            if (!BaseParseUtility.LowOrder)
            {
                byte[] newBuff = new byte[8];
                Array.Copy(buffer, index, newBuff, 0, newBuff.Length);
                Array.Reverse(newBuff);
                return BitConverter.ToUInt64(newBuff, 0);
            }
            return BitConverter.ToUInt64(buffer, index);
        }

        /// <summary>
        /// The double form is the same 8 bytes WriteObject(DateTime) produces. The packed form puts
        /// a 2-byte year first, then one byte each for month, day, hour, minute and second, with
        /// byte 7 left zero; milliseconds are dropped.
        /// </summary>
        public static byte[] GetBytesFromDateTime(DateTime dt, bool useDouble)
        {
            if (useDouble)
            {
                double d = dt.ToOADate();
                return BitConverter.GetBytes(d);
            }
            else
            {
                byte[] bytes = new byte[8];
                byte[] yearByte = BitConverter.GetBytes((short)dt.Year);
                yearByte.CopyTo(bytes, 0);
                bytes[2] = (byte)dt.Month;
                bytes[3] = (byte)dt.Day;
                bytes[4] = (byte)dt.Hour;
                bytes[5] = (byte)dt.Minute;
                bytes[6] = (byte)dt.Second;
                return bytes;
            }
        }

        public static DateTime ToDateTime(byte[] buffer, int index)
        {
            return ToDateTime(buffer, index, false);
        }

        /// <summary>
        /// index is taken by value, so the caller must step over the 8 bytes itself.
        /// </summary>
        public static DateTime ToDateTime(byte[] buffer, int index, bool useDouble)
        {
            try
            {
                if (!useDouble)
                {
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
                    double d = BitConverter.ToDouble(buffer, index);
                    return DateTime.FromOADate(d);
                }
            }
            catch
            {
                // Any failure, such as a month of 0, a short buffer or an out-of-range OLE value,
                // gives default(DateTime) instead of throwing.
                return new DateTime();
            }
        }

        public static string GetBytesNew(byte[] bytes)
        {
            // Renders the bytes as C# array-literal text; the doubled braces are format escapes.
            // Example: {1, 2} becomes "new byte[]{1,2}".
            return string.Format("new byte[]{{{0}}}", string.Join(",", bytes.Select(m => m.ToString()).ToArray()));
        }

        /// <summary>
        /// 获取转换为倒装非机器码的IP
        /// </summary>
        public static string GetOverturnAddress(int value)
        {
            byte[] bs = BitConverter.GetBytes(value);
            string re = "";
            for (int i = 0; i < bs.Length; i++)
            {
                re += (int)bs[i] + ".";
            }
            return re.Remove(re.Length - 1);
        }

        public static int GetOverturnValue(int value)
        {
            byte[] bs = BitConverter.GetBytes(value);
            // Converting to bytes and back through ToInt32 returns the input unchanged unless
            // LowOrder is false. In that case the bytes are reversed, so 0x01020304 becomes
            // 0x04030201.
            return ToInt32(bs, 0);
        }

        /// <summary>
        /// 计算校验码，按字节相加数据包和
        /// </summary>
        /// <param name="buffers"></param>
        /// <returns></returns>
        public static uint CalcCheckCode(params byte[][] buffers)
        {
            // Adds every byte of every array as an unsigned value. Unless checked arithmetic is
            // on, the sum wraps modulo 2^32. Example: {1, 2} and {255} sum to 258. A null array
            // inside buffers throws.
            uint hr = 0;
            foreach (byte[] buffer in buffers)
            {
                foreach (byte b in buffer)
                {
                    hr = hr + b;
                }
            }
            return hr;
        }

        public static uint CalcCheckCode(Stream stream, int offset, int size)
        {
            int hr = 0;
            // The stream must support seeking. Its position is saved here and restored after
            // summing size bytes taken from offset.
            long position = stream.Position;
            stream.Position = offset;
            for (int i = 0; i < size; i++)
            {
                hr = hr + stream.ReadByte();
            }
            stream.Position = position;
            return (uint)hr;
        }

        /// <summary>
        /// 将机器码转为16进制字符串
        /// </summary>
        /// <param name="machineCode"></param>
        /// <returns></returns>
        public static string ConvertMachineCodeToString(this byte[] machineCode)
        {
            string machineCodeString = "";
            if (machineCode != null)
            {
                // BitConverter.ToString gives text like "0A-1B", and removing the dashes leaves
                // "0A1B". Null input yields "".
                machineCodeString = BitConverter.ToString(machineCode).Replace("-", "");
            }
            return machineCodeString;
        }


        /// <summary>
        /// 将字节数组转换为16进制输出
        /// </summary>
        public static void PrintByteArray(this byte[] byteArray, int bytesInEachRow = 8)
        {
            if (byteArray != null)
            {
                int i = 0;
                // The argument sizes only this builder's capacity. Inside the loop bytesInEachRow
                // is reassigned to i + 8, where it marks the end index of each row, so rows always
                // hold up to 8 bytes.
                StringBuilder strBytestring = new StringBuilder(2 * bytesInEachRow + (bytesInEachRow - 1));//2字节+1空格！
                while (i < byteArray.Length)
                {
                    bytesInEachRow = i + 8;
                    strBytestring.Clear();
                    // i moves forward together with j, so the while loop picks up where the row
                    // stopped. Example: 10 bytes produce a row of eight, "00:01:...:07", and then
                    // "08:09".
                    for (int j = i; j < bytesInEachRow && j < byteArray.Length; j++, i++)
                    {
                        // {0:X} gives one or two hex digits, and padding makes 0x0A print as "0A".
                        strBytestring.Append(string.Format(@"{0:X}", byteArray[j]).PadLeft(2, '0'));
                        // A colon goes between bytes but not after the last byte of a row or of
                        // the array.
                        if (j < (bytesInEachRow - 1) && j < (byteArray.Length - 1))
                        {
                            strBytestring.Append(":");
                        }
                    }
                }
            }
        }
    }


}
