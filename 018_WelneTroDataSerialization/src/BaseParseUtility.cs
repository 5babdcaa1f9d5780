using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Data;
using System.Linq;

namespace WelneTro.DataSerialization
{
    /// <summary>
    /// 解析帮助类
    /// </summary>
    public static class BaseParseUtility
    {
        /// <summary>
        /// 是否低位在前
        /// </summary>
        private static readonly bool LowOrder = true;

        /// <summary>
        /// 字符编码
        /// </summary>
        private static readonly Encoding s_encoding = Encoding.Unicode;

        #region IP操作

        /// <summary>
        /// 反转IP
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static byte[] ParseIP(string ip)
        {
            // The result starts as four zero bytes, so an input that does not split into exactly
            // four dot-separated parts comes back as all zeros rather than as an error.
            byte[] result = new byte[4];
            // Any conversion failure, including a null input or a part that is not a number, is
            // caught and reported through TestHelper.OutputMsg; the method then returns whatever
            // bytes were filled before the failure.
            try
            {
                string[] ips = ip.Split('.');
                if (ips.Length == 4)
                {
                    // Each part is parsed as an int and cast to byte, keeping the text's
                    // left-to-right order. Values above 255 are not range-checked: the cast either
                    // keeps the low 8 bits (unchecked arithmetic) or throws and lands in the catch
                    // (checked arithmetic).
                    result[0] = (byte)Convert.ToInt32(ips[0]);
                    result[1] = (byte)Convert.ToInt32(ips[1]);
                    result[2] = (byte)Convert.ToInt32(ips[2]);
                    result[3] = (byte)Convert.ToInt32(ips[3]);

                }

            }
            catch (Exception)
            {
                TestHelper.OutputMsg("IP字符串转换出错:" + ip, true);

            }
            return result;

        }

        #endregion IP操作

        #region 发送消息

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="bytes"></param>
        public static void WriteObject(this Stream memoryStream, byte[] bytes)
        {
            // Writes every byte of the array as is, with no length prefix, so the reader must
            // already know how many bytes follow; WriteByteArray adds the prefix for variable-size
            // data.
            memoryStream.Write(bytes);
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="aByte"></param>
        public static void WriteObject(this Stream memoryStream, byte aByte)
        {
            // A single byte is wrapped in a one-element array so it goes through the same write
            // path as the other overloads.
            memoryStream.Write(new byte[] { aByte });
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, float num)
        {
            // BitConverter emits the float's 4 bytes in the machine's byte order. These
            // WriteObject overloads do not use the LowOrder-aware GetBytes helpers, and ReadSingle
            // decodes with BitConverter in the same order.
            WriteObject(memoryStream, BitConverter.GetBytes(num));
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, int num)
        {
            // 4 bytes in machine order, read back by ReadInt32; counts and length prefixes
            // throughout this class are written through this overload.
            WriteObject(memoryStream, BitConverter.GetBytes(num));
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, uint num)
        {
            // 4 bytes, read back by ReadUInt32.
            WriteObject(memoryStream, BitConverter.GetBytes(num));
        }


        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, short num)
        {
            // 2 bytes, read back by ReadInt16.
            WriteObject(memoryStream, BitConverter.GetBytes(num));
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, ushort num)
        {
            // 2 bytes, read back by ReadUInt16.
            WriteObject(memoryStream, BitConverter.GetBytes(num));
        }
        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, int[] num)
        {
            // Elements are written back to back, 4 bytes each, with no count in front, unlike the
            // collection overloads below; a reader has to learn the element count some other way.
            // A null array fails in the foreach.
            foreach (var item in num)
            {
                WriteObject(memoryStream, item);
            }
        }



        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, long num)
        {
            // 8 bytes, read back by ReadInt64.
            WriteObject(memoryStream, BitConverter.GetBytes(num));
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, ulong num)
        {
            // 8 bytes, read back by ReadUInt64.
            WriteObject(memoryStream, BitConverter.GetBytes(num));
        }



        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="num"></param>
        public static void WriteObject(this Stream memoryStream, double num)
        {
            // 8 bytes, read back by ReadDouble; the DateTime overloads also end here after
            // converting to an OLE Automation date.
            WriteObject(memoryStream, BitConverter.GetBytes(num));
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="boolValue"></param>
        public static void WriteObject(this Stream memoryStream, bool boolValue)
        {
            // A bool occupies a 4-byte slot, the same size Marshal gives bool and the same step
            // ReadBoolean advances by.
            byte[] byteValue = new byte[4];
            // BitConverter.GetBytes(bool) yields one byte, 1 for true and 0 for false. It lands in
            // the first position and the other three stay zero, so true is written as 01 00 00 00.
            Buffer.BlockCopy(BitConverter.GetBytes(boolValue), 0, byteValue, 0, 1);

            WriteObject(memoryStream, byteValue);
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="dateTime"></param>
        public static void WriteObject(this Stream memoryStream, DateTime dateTime)
        {
            // Stored as an OLE Automation date double (whole days plus a fraction of a day), which
            // ReadDateTime turns back with FromOADate. DateTime.Kind is not stored, and precision
            // is limited to milliseconds.
            WriteObject(memoryStream, dateTime.ToOADate());
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="dataTable"></param>
        public static void WriteObject(this Stream memoryStream, DataTable dataTable)
        {
            // A null table leaves bytes empty, so only a zero length prefix is written.
            byte[] bytes = new byte[0];
            if (dataTable != null)
            {
                MemoryStream memory = new MemoryStream();
                // WriteSchema puts the table's schema in the XML ahead of the rows, so
                // ReadDataTable can fill a freshly created DataTable with the right columns.
                dataTable.WriteXml(memory, XmlWriteMode.WriteSchema);
                bytes = memory.ToArray();
            }



            // The XML goes out behind a 4-byte length so the reader can cut exactly this block
            // from the buffer.
            WriteByteArray(memoryStream, bytes);
        }

        /// <summary>
        /// 发送消息UTC时间写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="dateTime"></param>
        public static void WriteUtcDateTime(this Stream memoryStream, DateTime dateTime)
        {

            // Non-UTC values are converted first, and ToUniversalTime treats Unspecified as local
            // time. The result is written as an OLE Automation date; ReadUtcDateTime converts back
            // to local time when reading.
            DateTime dateTimeTemp = dateTime;
            if (dateTime.Kind != DateTimeKind.Utc)
            {
                dateTimeTemp = dateTime.ToUniversalTime();
            }
            WriteObject(memoryStream, dateTimeTemp);
        }

        /// <summary>
        /// 发送消息日期写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="dateTime"></param>
        public static void WriteStrDateTime(this Stream memoryStream, DateTime dateTime)
        {
            // Going through ToOADate and FromOADate trims the value to OLE Automation date
            // precision before formatting; the format then drops everything below whole seconds
            // anyway.
            double dtRet = dateTime.ToOADate();
            // For four-digit years the text is 19 characters: year-month-day, a space, then
            // hours:minutes:seconds on a 24-hour clock. ReadStrDataTime parses it back with
            // DateTime.TryParse.
            string strDtRet = DateTime.FromOADate(dtRet).ToString("yyyy-MM-dd HH:mm:ss");
            // Written through the string overload, so it carries the character-count prefix and
            // zero terminator that GetBytesV3 adds.
            WriteObject(memoryStream, strDtRet);
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="decimalValue"></param>
        public static void WriteObject(this Stream memoryStream, decimal decimalValue)
        {
            // Writes the 16-byte layout of the OLE Automation DECIMAL structure: 2 reserved bytes,
            // a scale byte, a sign byte, the high 32 bits of the 96-bit integer, then its low 64
            // bits as two 4-byte parts. ReadDecimal reads the same fields in the same order.
            byte decVarType;
            byte sign;
            byte[] data = new byte[16];
            // GetBits returns lo, mid, hi and a flags word whose bits 16 to 23 hold the scale and
            // whose bit 31 holds the sign. For 1.5m that is lo 15, mid 0, hi 0 and flags
            // 0x00010000.
            int[] bits = decimal.GetBits(decimalValue);
            // Bytes 2 and 3 of the flags word are copied out and read as a short. On little-endian
            // hardware its low byte is flags byte 2, so the cast leaves decVarType holding the
            // scale (1 for 1.5m).
            Buffer.BlockCopy(BitConverter.GetBytes(bits[3]), 2, data, 0, 2);
            decVarType = (byte)BitConverter.ToInt16(data, 0);
            // Only bit 31 of the flags is tested; for -1.5m the flags are 0x80010000 and sign
            // becomes 1.
            sign = (byte)((bits[3] & 0x80000000L) == 0 ? 0 : 1);

            WriteObject(memoryStream, new byte[] { 0, 0 });// 2个字节没有信息
            WriteObject(memoryStream, decVarType);
            WriteObject(memoryStream, sign);
            // hi comes before lo and mid, so 1.5m is written as 00 00 01 00, then 00 00 00 00 for
            // hi, 0F 00 00 00 for lo and 00 00 00 00 for mid.
            WriteObject(memoryStream, bits[2]);
            WriteObject(memoryStream, bits[0]);
            WriteObject(memoryStream, bits[1]);
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="text"></param>
        public static void WriteObject(this Stream memoryStream, string text)
        {
            // GetBytesV3 already builds the whole encoded string (count, UTF-16 units and
            // terminator), so the result is written as raw bytes with no further prefix.
            WriteObject(memoryStream, GetBytesV3(text));

        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="bytes"></param>
        public static void WriteByteArray(this Stream memoryStream, byte[] bytes)
        {
            // A null array is written the same way as an empty one, as a lone 4-byte zero. The
            // reader cannot tell the two apart and gets an empty array back.
            int length = 0;
            if (bytes != null)
            {
                length = bytes.Length;
            }
            WriteObject(memoryStream, length);
            if (length > 0)
            {
                WriteObject(memoryStream, bytes);
            }

        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="iCollection"></param>
        public static void WriteObject<TCollection, T>(this Stream memoryStream, TCollection iCollection) where TCollection : ICollection<T> where T : struct
        {
            // Writes a 4-byte element count and then each element through the marshalling
            // WriteObject<T> overload, so every element takes Marshal.SizeOf bytes. A null
            // collection becomes count 0. ReadObject<TCollection, T> reads this shape back.
            if (iCollection != null)
            {
                WriteObject(memoryStream, iCollection.Count);
                foreach (T item in iCollection)
                {
                    // Overload resolution picks the generic struct overload here, because T is
                    // only known to be a struct.
                    WriteObject(memoryStream, item);
                }
            }
            else
            {
                WriteObject(memoryStream, 0);
            }

        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="iDictionary"></param>
        public static void WriteObject<TDictionary, TKey, TValue>(this Stream memoryStream, TDictionary iDictionary) where TDictionary : IDictionary<TKey, TValue> where TKey : struct where TValue : struct
        {
            // Same shape as the collection writer, with each entry written as key then value, both
            // marshalled; ReadObject<TDictionary, TKey, TValue> expects exactly this order.
            if (iDictionary != null)
            {
                WriteObject(memoryStream, iDictionary.Count);
                foreach (KeyValuePair<TKey, TValue> item in iDictionary)
                {
                    WriteObject(memoryStream, item.Key);
                    WriteObject(memoryStream, item.Value);

                }
            }
            else
            {
                WriteObject(memoryStream, 0);
            }
        }


        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="memoryStream"></param>
        /// <param name="data"></param>
        public static unsafe void WriteObject<T>(this Stream memoryStream, T data) where T : struct
        {
            // Encodes any struct by copying its unmanaged representation into a byte array.
            // Generic struct types are rejected with an exception before anything is written.
            Type t = data.GetType();
            if (t.IsGenericType)
            {
                throw new Exception("不支持泛型结构");
            }
            //枚举转换为基础类型
            object value;
            // An enum is converted to its underlying integer type before marshalling, so an
            // int-based enum writes 4 bytes and a byte-based one writes 1, matching how
            // ReadObject<T> sizes enums.
            if (t.IsEnum)
            {
                Type underType = t.GetEnumUnderlyingType();
                value = Convert.ChangeType(data, underType);
            }
            else
            {
                value = data;
            }
            //获取要转换的数据大小
            int size = Marshal.SizeOf(value.GetType());
            //字节数组
            byte[] newBuffer = new byte[size];
            // The array is pinned during the copy so StructureToPtr can write into it through a
            // raw pointer. Marshal.SizeOf is the unmanaged size, which is 4 for bool rather than
            // 1.
            fixed (byte* pBuffer = newBuffer)
            {
                IntPtr ptr = (IntPtr)pBuffer;
                Marshal.StructureToPtr(value, ptr, true);
                // Bytes leave in the unmanaged layout, including any padding between fields, so
                // the reader must use the same struct type and layout.
                Write(memoryStream, newBuffer);
            }

        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="iCollection"></param>
        public static void WriteIMsgSerializableCollection<TCollection, T>(this Stream memoryStream, TCollection iCollection) where TCollection : ICollection<T>, new() where T : IMsgSerializable, new()
        {
            // Each element writes its own ToBytes output with no per-element length, so the reader
            // relies on InitFromBytes consuming exactly the bytes each element produced. The count
            // in front is the collection's Count.
            if (iCollection != null)
            {
                WriteObject(memoryStream, iCollection.Count);
                foreach (T item in iCollection)
                {
                    memoryStream.WriteIMsgSerializable<T>(item);
                }
            }
            else
            {
                WriteObject(memoryStream, 0);
            }

        }


        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="iDictionary"></param>
        public static void WriteIMsgSerializableDic<TDictionary, TKey, TValue>(this Stream memoryStream, TDictionary iDictionary) where TDictionary : IDictionary<TKey, TValue>, new() where TKey : struct where TValue : IMsgSerializable, new()
        {
            // Count, then for each entry the marshalled key followed by the value's raw ToBytes
            // output; ReadIMsgSerializableDic reads the same pairing.
            if (iDictionary != null)
            {
                WriteObject(memoryStream, iDictionary.Count);

                foreach (KeyValuePair<TKey, TValue> item in iDictionary)
                {
                    WriteObject(memoryStream, item.Key);
                    memoryStream.WriteIMsgSerializable<TValue>(item.Value);
                }
            }
            else
            {
                WriteObject(memoryStream, 0);
            }
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="memoryStream"></param>
        /// <param name="data"></param>
        public static void WriteIMsgSerializable<T>(this Stream memoryStream, T data) where T : IMsgSerializable
        {
            // Nothing at all is written for a null object or a null ToBytes result; otherwise the
            // bytes go out with no prefix.
            if (data != null)
            {
                byte[] Bytes = data.ToBytes();
                if (Bytes != null)
                {
                    Write(memoryStream, Bytes);

                }
            }
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="iCollection"></param>
        public static void WriteIMsgSerializableExCollection<TCollection, T>(this Stream memoryStream, TCollection iCollection) where TCollection : ICollection<T>, new() where T : IMsgSerializableEx, new()
        {
            // Like the IMsgSerializable collection writer, but each element goes through
            // WriteIMsgSerializableEx, which puts its type id ahead of its bytes.
            if (iCollection != null)
            {
                WriteObject(memoryStream, iCollection.Count);
                foreach (T item in iCollection)
                {
                    memoryStream.WriteIMsgSerializableEx<T>(item);
                }
            }
            else
            {
                WriteObject(memoryStream, 0);
            }

        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="iDictionary"></param>
        public static void WriteIMsgSerializableExDic<TDictionary, TKey, TValue>(this Stream memoryStream, TDictionary iDictionary) where TDictionary : IDictionary<TKey, TValue>, new() where TKey : struct where TValue : IMsgSerializableEx, new()
        {
            // Count, then key and type-id-tagged value for each entry; ReadIMsgSerializableExDic
            // needs a factory that maps each id back to an instance.
            if (iDictionary != null)
            {
                WriteObject(memoryStream, iDictionary.Count);

                foreach (KeyValuePair<TKey, TValue> item in iDictionary)
                {
                    WriteObject(memoryStream, item.Key);
                    memoryStream.WriteIMsgSerializableEx<TValue>(item.Value);
                }
            }
            else
            {
                WriteObject(memoryStream, 0);
            }
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="memoryStream"></param>
        /// <param name="data"></param>
        public static void WriteIMsgSerializableEx<T>(this Stream memoryStream, T data) where T : IMsgSerializableEx
        {
            // Emits nothing for a null object or a null ToBytes result.
            if (data != null)
            {
                byte[] Bytes = data.ToBytes();
                if (Bytes != null)
                {
                    // The type id comes first so the reader can call its factory with it before
                    // parsing the body; ReadIMsgSerializableEx reads this id as a 4-byte int.
                    WriteObject(memoryStream, data.ObjectTypeID);
                    memoryStream.Write(Bytes);

                }
            }
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="iCollection"></param>
        public static void WriteUpdatableCollection<TCollection, T>(this Stream memoryStream, TCollection iCollection) where TCollection : ICollection<T>, new() where T : IMsgSerializable, new()
        {
            // Same count-then-elements shape as the IMsgSerializable collection writer, except
            // that WriteUpdatable length-prefixes every element.
            if (iCollection != null)
            {
                WriteObject(memoryStream, iCollection.Count);
                foreach (T item in iCollection)
                {
                    memoryStream.WriteUpdatable<T>(item);
                }
            }
            else
            {
                WriteObject(memoryStream, 0);
            }

        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="iDictionary"></param>
        public static void WriteUpdatableDic<TDictionary, TKey, TValue>(this Stream memoryStream, TDictionary iDictionary) where TDictionary : IDictionary<TKey, TValue>, new() where TKey : struct where TValue : IMsgSerializable, new()
        {
            // Count, then marshalled key and length-prefixed value for each entry, as
            // ReadUpdatableDic expects.
            if (iDictionary != null)
            {
                WriteObject(memoryStream, iDictionary.Count);

                foreach (KeyValuePair<TKey, TValue> item in iDictionary)
                {
                    WriteObject(memoryStream, item.Key);
                    memoryStream.WriteUpdatable<TValue>(item.Value);
                }
            }
            else
            {
                WriteObject(memoryStream, 0);
            }
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="memoryStream"></param>
        /// <param name="data"></param>
        public static void WriteUpdatable<T>(this Stream memoryStream, T data) where T : IMsgSerializable
        {
            // Skips null objects and null ToBytes results without writing anything.
            if (data != null)
            {
                byte[] Bytes = data.ToBytes();
                if (Bytes != null)
                {
                    // The 4-byte length in front lets ReadUpdatable cut out this element's bytes
                    // and step past them by that length, however many of them InitFromBytes
                    // actually consumes.
                    WriteByteArray(memoryStream, Bytes);

                }
            }
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="iCollection"></param>
        public static void WriteUpdatableExCollection<TCollection, T>(this Stream memoryStream, TCollection iCollection) where TCollection : ICollection<T>, new() where T : IMsgSerializableEx, new()
        {
            // Count, then each element as type id plus length-prefixed body.
            if (iCollection != null)
            {
                WriteObject(memoryStream, iCollection.Count);
                foreach (T item in iCollection)
                {
                    memoryStream.WriteUpdatableEx<T>(item);
                }
            }
            else
            {
                WriteObject(memoryStream, 0);
            }

        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="iDictionary"></param>
        public static void WriteUpdatableExDic<TDictionary, TKey, TValue>(this Stream memoryStream, TDictionary iDictionary) where TDictionary : IDictionary<TKey, TValue>, new() where TKey : struct where TValue : IMsgSerializableEx, new()
        {
            // Count, then marshalled key followed by type id and length-prefixed body for each
            // entry; ReadUpdatableExDic reads them in this order.
            if (iDictionary != null)
            {
                WriteObject(memoryStream, iDictionary.Count);

                foreach (KeyValuePair<TKey, TValue> item in iDictionary)
                {
                    WriteObject(memoryStream, item.Key);
                    memoryStream.WriteUpdatableEx<TValue>(item.Value);
                }
            }
            else
            {
                WriteObject(memoryStream, 0);
            }
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="memoryStream"></param>
        /// <param name="data"></param>
        public static void WriteUpdatableEx<T>(this Stream memoryStream, T data) where T : IMsgSerializableEx
        {
            // Writes nothing for null input or a null ToBytes result.
            if (data != null)
            {
                byte[] Bytes = data.ToBytes();
                if (Bytes != null)
                {
                    // The order is id, then length, then body. ReadUpdatableEx reads the id before
                    // the length-prefixed bytes, so swapping these two calls would break decoding.
                    WriteObject(memoryStream, data.ObjectTypeID);
                    WriteByteArray(memoryStream, Bytes);

                }
            }
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="iCollection"></param>
        public static void WriteIDataSerializableCollection<TCollection, T>(this Stream memoryStream, TCollection iCollection) where TCollection : ICollection<T>, new() where T : IDataSerializable, new()
        {
            // Count, then each element as a length-prefixed ToBytes block written by
            // WriteIDataSerializable.
            if (iCollection != null)
            {
                WriteObject(memoryStream, iCollection.Count);
                foreach (T item in iCollection)
                {
                    memoryStream.WriteIDataSerializable<T>(item);
                }
            }
            else
            {
                WriteObject(memoryStream, 0);
            }

        }

        /// <summary>
        /// Writes a 4-byte count followed by every string in GetBytesV3 form. A null collection
        /// writes count 0, and a null element is encoded like an empty string. ReadStringCollection
        /// decodes this.
        /// </summary>
        public static void WriteStringCollection<TCollection>(this Stream memoryStream, TCollection iCollection) where TCollection : ICollection<string>, new()
        {
            if (iCollection != null)
            {
                WriteObject(memoryStream, iCollection.Count);
                foreach (string item in iCollection)
                {
                    memoryStream.WriteObject(item);
                }
            }
            else
            {
                WriteObject(memoryStream, 0);
            }

        }


        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="iDictionary"></param>
        public static void WriteIDataSerializableDic<TDictionary, TKey, TValue>(this Stream memoryStream, TDictionary iDictionary) where TDictionary : IDictionary<TKey, TValue>, new() where TKey : struct where TValue : IDataSerializable, new()
        {
            // Count, then marshalled key and length-prefixed value block per entry.
            if (iDictionary != null)
            {
                WriteObject(memoryStream, iDictionary.Count);

                foreach (KeyValuePair<TKey, TValue> item in iDictionary)
                {
                    WriteObject(memoryStream, item.Key);
                    memoryStream.WriteIDataSerializable(item.Value);
                }
            }
            else
            {
                WriteObject(memoryStream, 0);
            }
        }

        /// <summary>
        /// 发送消息写入
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="memoryStream"></param>
        /// <param name="data"></param>
        public static void WriteIDataSerializable<T>(this Stream memoryStream, T data) where T : IDataSerializable
        {
            // A null object or null ToBytes result writes nothing, not even a length prefix.
            if (data != null)
            {
                byte[] Bytes = data.ToBytes();
                if (Bytes != null)
                {
                    // The payload goes out behind a 4-byte length, and ReadIDataSerializable hands
                    // the whole cut-out block to InitFromBytes.
                    WriteByteArray(memoryStream, Bytes);

                }
            }
        }



        #endregion

        #region 接受消息
        #region IP类型

        /// <summary>
        /// 接受消息IP读取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static string ReadIP(this byte[] buffer, ref int position)
        {
            // Takes exactly four bytes and prints them as decimal numbers joined by dots, first
            // byte first, the inverse of ParseIP. Fewer than four remaining bytes make
            // ReadByteArray throw.
            string ip = "";
            byte[] bytes = ReadByteArray(buffer, ref position, 4);
            ip = string.Format("{0}.{1}.{2}.{3}", bytes[0], bytes[1], bytes[2], bytes[3]);

            return ip;
        }

        #endregion


        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <param name="arrayLength"></param>
        /// <returns></returns>
        public static byte[] ReadByteArray(this byte[] buffer, ref int position, int arrayLength)
        {
            // Rejects a positive length that runs past the end of the buffer before anything is
            // copied, leaving position untouched on failure. A length of 0 returns an empty array
            // without moving position; a negative length passes this check and then fails when the
            // array is allocated.
            if (arrayLength > 0 && arrayLength > buffer.Length - position)
            {
                throw new ArgumentOutOfRangeException("arrayLength");
            }
            var result = new byte[arrayLength];
            if (arrayLength > 0)
            {
                Buffer.BlockCopy(buffer, position, result, 0, arrayLength);
                // The caller's position moves by the bytes taken, which is how every Read method
                // here gives the next field its starting point.
                position += arrayLength;
            }
            return result;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static byte[] ReadByteArray(this byte[] buffer, ref int position)
        {
            // Reads a 4-byte length and then that many bytes, the counterpart of WriteByteArray.
            // If fewer than 4 bytes remain, ReadInt32 returns -1 and the negative length fails at
            // allocation.
            int length = ReadInt32(buffer, ref position);
            return ReadByteArray(buffer, ref position, length);
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static byte ReadByte(this byte[] buffer, ref int position)
        {
            // Takes one byte and advances position by one; reading at the end of the buffer throws
            // IndexOutOfRangeException.
            return buffer[position++];
        }

        #region 字典
        /// <summary>
        /// 解析字典
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static Dictionary<T, T1> ReadDic<T, T1>(this byte[] buffer, ref int position)
        {

            // ReadInt32 gives the entry count, or -1 when fewer than 4 bytes remain, in which case
            // the loop never runs and an empty dictionary is returned.
            var length = ReadInt32(buffer, ref position);

            var dic = new Dictionary<T, T1>();

            for (int i = 0; i < length; i++)
            {
                T temp = default(T);
                T1 temp1 = default(T1);
                // Keys and values are decoded by getValue according to their types, key before
                // value for each entry; a type getValue does not handle throws.
                temp = (T)getValue(buffer, typeof(T), ref position);
                temp1 = (T1)getValue(buffer, typeof(T1), ref position);

                // Dictionary.Add throws on a repeated key, unlike the ReadObject and Read...Dic
                // methods below, which keep the first value and drop later ones.
                dic.Add(temp, temp1);
            }
            return dic;
        }

        #region  获取泛型

        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="type"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private static object getValue(byte[] buffer, Type type, ref int index)
        {
            // Maps an exact Type to the matching reader, and each branch advances index by that
            // reader's width. Types outside this list, such as UInt16 or decimal, reach the
            // exception at the end.
            if (type == typeof(Int32))
            {
                return ReadInt32(buffer, ref index);
            }
            else if (type == typeof(Int16))
            {
                return ReadInt16(buffer, ref index);
            }
            else if (type == typeof(Double))
            {
                return ReadDouble(buffer, ref index);
            }
            else if (type == typeof(string))
            {
                // Strings use the counted, zero-terminated GetBytesV3 layout.
                return ReadString(buffer, ref index);
            }
            else if (type == typeof(Single))
            {
                return ReadSingle(buffer, ref index);
            }
            else if (type == typeof(Int64))
            {
                return ReadInt64(buffer, ref index);
            }
            else if (type == typeof(UInt32))
            {
                return ReadUInt32(buffer, ref index);
            }
            else if (type == typeof(UInt64))
            {
                return ReadUInt64(buffer, ref index);
            }
            else if (type == typeof(byte))
            {
                return ReadByte(buffer, ref index);
            }
            else if (type == typeof(bool))
            {
                // bool takes 4 bytes here, and DateTime takes 8 bytes as an OLE Automation date.
                return ReadBoolean(buffer, ref index);
            }
            else if (type == typeof(DateTime))
            {
                return ReadDateTime(buffer, ref index);
            }
            throw new Exception("暂时不支持此类型转换:" + type.ToString());
        }

        #endregion

        #endregion

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static float ReadSingle(this byte[] buffer, ref int position)
        {
            // BitConverter throws when fewer than 4 bytes remain, and position is only advanced
            // after a successful read.
            float result = BitConverter.ToSingle(buffer, position);
            position += 4;
            return result;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static double ReadDouble(this byte[] buffer, ref int position)
        {
            // 8 bytes, with the same failure behavior as ReadSingle.
            double result = BitConverter.ToDouble(buffer, position);
            position += 8;
            return result;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static short ReadInt16(this byte[] buffer, ref int position)
        {
            // 2 bytes; throws before advancing if they are not there.
            short result = BitConverter.ToInt16(buffer, position);
            position += 2;
            return result;

        }

        /// <summary>
        /// 按照类型读取数据
        /// </summary>
        /// <param name="bodyBytes"></param>
        /// <param name="varenum"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static object ReadVar(this byte[] bodyBytes, VARENUM varenum, ref int position)
        {
            // Decodes one value whose type is given by a variant type code. Codes without a case
            // fall out of the switch, return null and consume nothing.
            object obj = null;
            switch (varenum)
            {
                case VARENUM.VT_I2:
                    obj = bodyBytes.ReadInt16(ref position);
                    break;
                case VARENUM.VT_I4:
                    obj = bodyBytes.ReadInt32(ref position);
                    break;
                case VARENUM.VT_R4:
                    obj = bodyBytes.ReadSingle(ref position);
                    break;
                case VARENUM.VT_R8:
                    obj = bodyBytes.ReadDouble(ref position);
                    break;
                case VARENUM.VT_DATE:
                    obj = bodyBytes.ReadDateTime(ref position);
                    break;
                case VARENUM.VT_BSTR:
                    obj = bodyBytes.ReadString(ref position);
                    break;
                case VARENUM.VT_BOOL:
                    {
                        // VT_BOOL is read as a 2-byte short where any non-zero value is true,
                        // unlike ReadBoolean's 4-byte slot.
                        var shortTemp = bodyBytes.ReadInt16(ref position);
                        obj = (shortTemp != 0);
                    }
                    break;
                case VARENUM.VT_DECIMAL:
                    // 16 bytes in the DECIMAL layout that ReadDecimal expects.
                    obj = bodyBytes.ReadDecimal(ref position);
                    break;
                case VARENUM.VT_I8:
                    obj = bodyBytes.ReadInt64(ref position);
                    break;
                case VARENUM.VT_UI8:
                    obj = bodyBytes.ReadUInt64(ref position);
                    break;
                case VARENUM.VT_INT:
                    obj = bodyBytes.ReadInt32(ref position);
                    break;
                case VARENUM.VT_UINT:
                    // VT_UINT also goes through ReadInt32, so the boxed result is an int, not a
                    // uint.
                    obj = bodyBytes.ReadInt32(ref position);
                    break;
            }
            return obj;
        }

        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="bodyBytes"></param>
        /// <param name="varenum"></param>
        /// <param name="dataLength"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static object ReadVar(this byte[] bodyBytes, VARENUM varenum, int dataLength, ref int position)
        {
            // First tries a plain scalar read with the full code. Then, when the VT_ARRAY bit is
            // set and the remaining bits name a defined VARENUM member, the result is replaced by
            // dataLength raw bytes read from the current position; otherwise dataLength is
            // ignored.
            object obj = ReadVar(bodyBytes, varenum, ref position);
            // Clearing the VT_ARRAY bit leaves the element type; for VT_ARRAY combined with VT_I4
            // that is VT_I4, which is defined, so the array branch is taken.
            if (Enum.IsDefined(typeof(VARENUM), varenum & ~VARENUM.VT_ARRAY))
            {
                //带数组标记
                if ((varenum & VARENUM.VT_ARRAY) != 0)
                {
                    // The array comes back as undecoded bytes, and position moves by dataLength.
                    byte[] data = bodyBytes.ReadByteArray(ref position, dataLength);
                    obj = data;
                }
            }
            return obj;
        }
        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static int ReadInt32(this byte[] buffer, ref int position)
        {
            // Returns -1 without moving position when fewer than 4 bytes remain, instead of
            // throwing. Count readers depend on this: a -1 count makes their loops run zero times,
            // and a -1 length makes ReadString return an empty string. A genuine -1 in the data
            // looks the same.
            int result = -1;
            if (buffer.Length - position >= 4)
            {
                result = BitConverter.ToInt32(buffer, position);
                position += 4;

            }
            return result;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static ushort ReadUInt16(this byte[] buffer, ref int position)
        {
            // 2 bytes; throws before advancing when they are missing.
            ushort result = BitConverter.ToUInt16(buffer, position);
            position += 2;
            return result;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static uint ReadUInt32(this byte[] buffer, ref int position)
        {
            // 4 bytes; unlike ReadInt32 this throws rather than returning a sentinel.
            uint result = BitConverter.ToUInt32(buffer, position);
            position += 4;
            return result;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static ulong ReadUInt64(this byte[] buffer, ref int position)
        {
            // 8 bytes; throws before advancing when they are missing.
            ulong result = BitConverter.ToUInt64(buffer, position);
            position += 8;
            return result;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static long ReadInt64(this byte[] buffer, ref int position)
        {
            // 8 bytes; throws before advancing when they are missing.
            long result = BitConverter.ToInt64(buffer, position);
            position += 8;
            return result;
        }


        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static decimal ReadDecimal(this byte[] buffer, ref int position)
        {
            // Reads the 16-byte DECIMAL layout written by WriteObject(decimal). For 00 00 01 00,
            // 00 00 00 00, 0F 00 00 00, 00 00 00 00 it gets scale 1, sign 0, hi 0, lo 15 and mid
            // 0, and returns 1.5.
            position += 2;  // 前2个字节没有信息
            decimal value;
            int lo, mi, hi;
            bool isNegative;

            byte scale = buffer[position];
            position++;
            byte sign = buffer[position];
            position++;
            // Any non-zero sign byte marks the value negative.
            isNegative = (sign != 0);


            // hi is stored before lo and mid, so the reads follow that order rather than the
            // constructor's parameter order.
            hi = ReadInt32(buffer, ref position);
            lo = ReadInt32(buffer, ref position);
            mi = ReadInt32(buffer, ref position);

            // The decimal constructor throws when scale is above 28.
            value = new decimal(lo, mi, hi, isNegative, scale);
            return value;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static DateTime ReadDateTime(this byte[] buffer, ref int position)
        {
            // MinValue is returned without advancing when fewer than 8 bytes remain. Otherwise
            // FromOADate converts the double, throwing for values outside the OLE Automation date
            // range; the result has Kind Unspecified.
            DateTime result = DateTime.MinValue;
            if (buffer.Length - position >= 8)
            {
                result = DateTime.FromOADate(ReadDouble(buffer, ref position));

            }

            return result;
        }

        /// <summary>
        /// 字符串转为Datetime
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static DateTime ReadStrDataTime(this byte[] buffer, ref int position)
        {

            // Reads a GetBytesV3 string such as the one WriteStrDateTime writes and parses it with
            // DateTime.TryParse under the current culture.
            string strTime = ReadString(buffer, ref position);

            DateTime resDataTime;

            if (!string.IsNullOrEmpty(strTime))
            {
                if (DateTime.TryParse(strTime, out resDataTime))
                {
                    // The parsed value goes through ToOADate and FromOADate so it has the same
                    // precision as a value read through ReadDateTime.
                    var temp = resDataTime.ToOADate();

                    resDataTime = DateTime.FromOADate(temp);
                }
                else
                {
                    // Unparsable or empty text yields the OLE Automation base date (OA value 0)
                    // rather than an exception or MinValue.
                    resDataTime = DateTime.FromOADate(0);
                }
            }
            else
            {
                resDataTime = DateTime.FromOADate(0);

            }


            return resDataTime;
        }


        /// <summary>
        /// 读取DataTable
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static DataTable ReadDataTable(this byte[] buffer, ref int position)
        {

            // The XML, schema included, is read as a length-prefixed block written by
            // WriteObject(DataTable), and DataTable.ReadXml loads it into a new table.
            byte[] datatables = ReadByteArray(buffer, ref position);
            MemoryStream memoryStream = new MemoryStream(datatables);
            DataTable dataTable = new DataTable();
            dataTable.ReadXml(memoryStream);

            return dataTable;
        }

        /// <summary>
        /// UTC时间转换为本地时间
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static DateTime ReadUtcDateTime(this byte[] buffer, ref int position)
        {
            // ReadDateTime returns Kind Unspecified, and ToLocalTime treats Unspecified as UTC, so
            // a value written by WriteUtcDateTime is shifted from UTC to this machine's local
            // time.
            DateTime result = ReadDateTime(buffer, ref position);
            
            result = result.ToLocalTime();
            return result;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static bool ReadBoolean(this byte[] buffer, ref int position)
        {
            // Only the first byte decides the value (non-zero is true), but position moves 4 bytes
            // to skip the whole slot written by WriteObject(bool).
            bool result = BitConverter.ToBoolean(buffer, position);
            position += 4;
            return result;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static string ReadString(this byte[] buffer, ref int position)
        {
            // The prefix counts characters including the terminator, so the text is length*2-2
            // bytes and the terminator adds 2. For 03 00 00 00 41 00 42 00 00 00 the length is 3,
            // GetString decodes 4 bytes to AB, and position moves 4 + 6 = 10 bytes in total.
            int length = ReadInt32(buffer, ref position);
            string result = "";

            // A zero or negative count returns an empty string; position has then moved only past
            // the prefix, or not at all if ReadInt32 found fewer than 4 bytes.
            if (length > 0)
            {
                result = s_encoding.GetString(buffer, position, length * 2 - 2);
                position = position + length * 2;
            }
            return result;

        }

        /// <summary>
        /// 字节数组转string
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static string ReadStringV2(this byte[] buffer, ref int position)
        {
            string result = "";
            // Reads a string with no length prefix by scanning 2-byte units from position for the
            // first 00 00 pair. For 41 00 42 00 00 00, i stops at 4, AB is decoded and position
            // moves 6 bytes, past the terminator. Without a terminator the result is empty and
            // position stays put.
            for (int i = 0; i < buffer.Length - position; i += 2)
            {
                // Only pairs on a 2-byte boundary from position count, so a zero high byte
                // followed by the zero low byte of the next character is not taken for a
                // terminator.
                if (buffer[i + position] == 0 && buffer[i + position + 1] == 0)
                {
                    result = s_encoding.GetString(buffer, position, i);
                    position = i + position + 2;
                    break;
                }
            }
            return result;

        }
        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="TCollection"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static TCollection ReadObject<TCollection, T>(this byte[] buffer, ref int position) where TCollection : ICollection<T>, new() where T : struct
        {
            // A reference-type collection is created with Activator.CreateInstance; for a
            // value-type TCollection, default(TCollection) is used as is.
            TCollection iCollection = (default(TCollection) == null) ? Activator.CreateInstance<TCollection>() : default(TCollection);
            // The count is read through the marshalling ReadObject<int>, so unlike ReadInt32 a
            // truncated buffer throws here instead of yielding -1.
            int length = ReadObject<int>(buffer, ref position);
            // A count of 0 or less gives an empty collection.
            if (length > 0)
            {
                for (int i = 0; i < length; i++)
                {
                    // Each element takes Marshal.SizeOf(T) bytes, matching the marshalling writer.
                    iCollection.Add(ReadObject<T>(buffer, ref position));
                }
            }
            return iCollection;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="TDictionary"></typeparam>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static TDictionary ReadObject<TDictionary, TKey, TValue>(this byte[] buffer, ref int position) where TDictionary : IDictionary<TKey, TValue>, new() where TKey : struct where TValue : struct
        {
            // Reads the count-then-pairs layout written by the marshalling dictionary writer; the
            // count comes through ReadObject<int>, which throws on a truncated buffer.
            TDictionary iDictionary = (default(TDictionary) == null) ? Activator.CreateInstance<TDictionary>() : default(TDictionary);
            int length = ReadObject<int>(buffer, ref position);
            if (length > 0)
            {
                for (int i = 0; i < length; i++)
                {
                    TKey key = ReadObject<TKey>(buffer, ref position);
                    TValue value = ReadObject<TValue>(buffer, ref position);
                    // For a repeated key the first value is kept and later ones are dropped, but
                    // their bytes are still consumed, so the reads after this stay aligned. With
                    // keys 7, 7 and 8 the result has two entries.
                    if (!iDictionary.ContainsKey(key))
                    {
                        iDictionary.Add(key, value);
                    }
                }
            }
            return iDictionary;
        }


        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static unsafe T ReadObject<T>(this byte[] buffer, ref int position) where T : struct
        {
            // Reads exactly Marshal.SizeOf bytes of the type and rebuilds the value from them;
            // ReadByteArray throws if fewer bytes remain, leaving position unchanged.
            T data = default(T);

            Type tpye = typeof(T);
            if (tpye.IsEnum)
            {
                // An enum is sized and rebuilt as its underlying type, matching WriteObject<T>, so
                // an int-based enum takes 4 bytes.
                tpye = tpye.GetEnumUnderlyingType();
            }
            int size = Marshal.SizeOf(tpye);
            byte[] newBuffer = ReadByteArray(buffer, ref position, size);
            if (newBuffer != null)
            {
                // The copied bytes are pinned so PtrToStructure can read them through a pointer.
                fixed (byte* pBuffer = newBuffer)
                {
                    IntPtr iptr = (IntPtr)pBuffer;
                    data = (T)Marshal.PtrToStructure(iptr, tpye);

                }
            }

            return data;
        }

        #region IMsgSerializable
        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static T ReadIMsgSerializable<T>(this byte[] buffer, ref int position) where T : IMsgSerializable, new()
        {
            // The new instance parses itself from the shared buffer and advances position by
            // however many bytes it reads; there is no length prefix to fall back on.
            T t = (default(T) == null) ? Activator.CreateInstance<T>() : default(T);

            t.InitFromBytes(buffer, ref position);

            return t;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="TCollection"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static TCollection ReadIMsgSerializableCollection<TCollection, T>(this byte[] buffer, ref int position) where TCollection : ICollection<T>, new() where T : IMsgSerializable, new()
        {
            // The count comes through ReadInt32, so a truncated count of -1 gives an empty
            // collection.
            TCollection iCollection = (default(TCollection) == null) ? Activator.CreateInstance<TCollection>() : default(TCollection);
            int length = ReadInt32(buffer, ref position);
            for (int i = 0; i < length; i++)
            {
                // Each element gets a fresh instance and continues from where the previous one
                // stopped.
                T t = (default(T) == null) ? Activator.CreateInstance<T>() : default(T);
                t.InitFromBytes(buffer, ref position);
                iCollection.Add(t);
            }
            return iCollection;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="TDictionary"></typeparam>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static TDictionary ReadIMsgSerializableDic<TDictionary, TKey, TValue>(this byte[] buffer, ref int position) where TDictionary : IDictionary<TKey, TValue>, new() where TKey : struct where TValue : IMsgSerializable, new()
        {
            // Count, then for each entry a marshalled key and an inline value that parses itself.
            TDictionary iDictionary = (default(TDictionary) == null) ? Activator.CreateInstance<TDictionary>() : default(TDictionary);
            int length = ReadInt32(buffer, ref position);
            for (int i = 0; i < length; i++)
            {
                TKey key = ReadObject<TKey>(buffer, ref position);
                TValue value = (default(TValue) == null) ? Activator.CreateInstance<TValue>() : default(TValue);
                value.InitFromBytes(buffer, ref position);
                // A repeated key keeps its first value, and the later value's bytes are still
                // consumed.
                if (!iDictionary.ContainsKey(key))
                {
                    iDictionary.Add(key, value);
                }
            }
            return iDictionary;
        }


        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <param name="createTFunc"></param>
        /// <returns></returns>
        public static T ReadIMsgSerializableEx<T>(this byte[] buffer, ref int position, Func<int, T> createTFunc) where T : IMsgSerializableEx, new()
        {

            // The factory is required because the concrete type is only known from the id in the
            // data.
            if (createTFunc == null)
            {
                throw new ArgumentNullException("createTFunc 不能为空");
            }

            T t;

            // The id is read as a 4-byte int; if fewer than 4 bytes remain it is -1, position does
            // not move, and the factory receives that -1.
            int objectTypeID = ReadInt32(buffer, ref position);

            t = createTFunc(objectTypeID);
            // A factory that returns null for an id stops decoding with an ArgumentNullException
            // that names the id and T.
            if (t == null)
            {
                throw new ArgumentNullException(string.Format("通过对象ID({0})无法创建出类型为{1}的子对象", objectTypeID, typeof(T)));
            }
            // The body is parsed inline from the shared buffer, so the object must consume exactly
            // its own bytes.
            t.InitFromBytes(buffer, ref position);

            return t;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="TCollection"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <param name="createTFunc"></param>
        /// <returns></returns>
        public static TCollection ReadIMsgSerializableExCollection<TCollection, T>(this byte[] buffer, ref int position, Func<int, T> createTFunc) where TCollection : ICollection<T>, new() where T : IMsgSerializableEx, new()
        {
            // Count, then elements that each start with their type id. The null check on
            // createTFunc happens per element, so a count of 0 returns an empty collection even
            // without a factory.
            TCollection iCollection = (default(TCollection) == null) ? Activator.CreateInstance<TCollection>() : default(TCollection);
            int length = ReadInt32(buffer, ref position);
            for (int i = 0; i < length; i++)
            {
                T t = ReadIMsgSerializableEx<T>(buffer, ref position, createTFunc);
                iCollection.Add(t);
            }
            return iCollection;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="TDictionary"></typeparam>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <param name="createTFunc"></param>
        /// <returns></returns>
        public static TDictionary ReadIMsgSerializableExDic<TDictionary, TKey, TValue>(this byte[] buffer, ref int position, Func<int, TValue> createTFunc) where TDictionary : IDictionary<TKey, TValue>, new() where TKey : struct where TValue : IMsgSerializableEx, new()
        {
            // Count, then each key followed by a type-id-tagged value; a repeated key keeps its
            // first value while later values are still read and discarded.
            TDictionary iDictionary = (default(TDictionary) == null) ? Activator.CreateInstance<TDictionary>() : default(TDictionary);
            int length = ReadInt32(buffer, ref position);
            for (int i = 0; i < length; i++)
            {
                TKey key = ReadObject<TKey>(buffer, ref position);

                TValue value = ReadIMsgSerializableEx<TValue>(buffer, ref position, createTFunc);
                if (!iDictionary.ContainsKey(key))
                {
                    iDictionary.Add(key, value);
                }
            }
            return iDictionary;
        }
        #endregion

        #region  IMsgSerializableUpdatable

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static T ReadUpdatable<T>(this byte[] buffer, ref int position) where T : IMsgSerializable, new()
        {

            // Cuts the element's length-prefixed block out first, which moves the outer position
            // past it, and then parses that copy from index 0. The object sees only its own bytes,
            // and the outer position does not depend on how many of them it reads.
            byte[] bytes = ReadByteArray(buffer, ref position);
            int NewPosition = 0;

            T t = (default(T) == null) ? Activator.CreateInstance<T>() : default(T);
            t.InitFromBytes(bytes, ref NewPosition);

            return t;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="TCollection"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static TCollection ReadUpdatableCollection<TCollection, T>(this byte[] buffer, ref int position) where TCollection : ICollection<T>, new() where T : IMsgSerializable, new()
        {
            // Count, then one length-prefixed block per element.
            TCollection iCollection = (default(TCollection) == null) ? Activator.CreateInstance<TCollection>() : default(TCollection);
            int length = ReadInt32(buffer, ref position);
            for (int i = 0; i < length; i++)
            {
                T t = ReadUpdatable<T>(buffer, ref position);
                iCollection.Add(t);
            }
            return iCollection;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="TDictionary"></typeparam>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static TDictionary ReadUpdatableDic<TDictionary, TKey, TValue>(this byte[] buffer, ref int position) where TDictionary : IDictionary<TKey, TValue>, new() where TKey : struct where TValue : IMsgSerializable, new()
        {
            // Count, then marshalled key and length-prefixed value per entry; a repeated key keeps
            // its first value.
            TDictionary iDictionary = (default(TDictionary) == null) ? Activator.CreateInstance<TDictionary>() : default(TDictionary);
            int length = ReadInt32(buffer, ref position);
            for (int i = 0; i < length; i++)
            {
                TKey key = ReadObject<TKey>(buffer, ref position);
                TValue value = ReadUpdatable<TValue>(buffer, ref position);

                if (!iDictionary.ContainsKey(key))
                {
                    iDictionary.Add(key, value);
                }
            }
            return iDictionary;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <param name="createTFunc"></param>
        /// <returns></returns>
        public static T ReadUpdatableEx<T>(this byte[] buffer, ref int position, Func<int, T> createTFunc) where T : IMsgSerializableEx, new()
        {

            // The factory is needed to turn the id into an instance before the body is parsed.
            if (createTFunc == null)
            {
                throw new ArgumentNullException("createTFunc 不能为空");
            }

            T t;

            // The id precedes the length prefix, matching WriteUpdatableEx.
            int objectTypeID = ReadInt32(buffer, ref position);
            t = createTFunc(objectTypeID);
            if (t == null)
            {
                throw new ArgumentNullException(string.Format("通过对象ID({0})无法创建出类型为{1}的子对象", objectTypeID, typeof(T)));
            }

            // The body is a separate length-prefixed block parsed from its own start, so the outer
            // position moves by exactly prefix plus length.
            byte[] bytes = ReadByteArray(buffer, ref position);
            int NewPosition = 0;

            t.InitFromBytes(bytes, ref NewPosition);

            return t;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="TCollection"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <param name="createTFunc"></param>
        /// <returns></returns>
        public static TCollection ReadUpdatableExCollection<TCollection, T>(this byte[] buffer, ref int position, Func<int, T> createTFunc) where TCollection : ICollection<T>, new() where T : IMsgSerializableEx, new()
        {
            // Count, then one id-tagged, length-prefixed element per iteration.
            TCollection iCollection = (default(TCollection) == null) ? Activator.CreateInstance<TCollection>() : default(TCollection);
            int length = ReadInt32(buffer, ref position);
            for (int i = 0; i < length; i++)
            {
                T t = ReadUpdatableEx<T>(buffer, ref position, createTFunc);
                iCollection.Add(t);
            }
            return iCollection;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="TDictionary"></typeparam>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <param name="createTFunc"></param>
        /// <returns></returns>
        public static TDictionary ReadUpdatableExDic<TDictionary, TKey, TValue>(this byte[] buffer, ref int position, Func<int, TValue> createTFunc) where TDictionary : IDictionary<TKey, TValue>, new() where TKey : struct where TValue : IMsgSerializableEx, new()
        {
            // Count, then key, id and length-prefixed body per entry; the first value wins for
            // repeated keys.
            TDictionary iDictionary = (default(TDictionary) == null) ? Activator.CreateInstance<TDictionary>() : default(TDictionary);
            int length = ReadInt32(buffer, ref position);
            for (int i = 0; i < length; i++)
            {
                TKey key = ReadObject<TKey>(buffer, ref position);

                TValue value = ReadUpdatableEx<TValue>(buffer, ref position, createTFunc);

                if (!iDictionary.ContainsKey(key))
                {
                    iDictionary.Add(key, value);
                }
            }
            return iDictionary;
        }

        #endregion IMsgSerializableUpdatable

        #region IDataSerializable
        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static T ReadIDataSerializable<T>(this byte[] buffer, ref int position) where T : IDataSerializable, new()
        {
            // Reads a length-prefixed block and lets a new instance parse the whole block through
            // InitFromBytes(byte[]); the object shares no position with the outer buffer.
            T t = default(T);

            // A zero length still produces an instance, initialized from an empty array.
            byte[] bytes = ReadByteArray(buffer, ref position);

            if (bytes != null)
            {
                t = (default(T) == null) ? Activator.CreateInstance<T>() : default(T);
                t.InitFromBytes(bytes);
            }

            return t;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="TCollection"></typeparam>
        /// <typeparam name="T"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static TCollection ReadIDataSerializableCollection<TCollection, T>(this byte[] buffer, ref int position) where TCollection : ICollection<T>, new() where T : IDataSerializable, new()
        {
            // Count, then one length-prefixed block per element, each parsed by a new instance.
            TCollection iCollection = (default(TCollection) == null) ? Activator.CreateInstance<TCollection>() : default(TCollection);
            int length = ReadInt32(buffer, ref position);
            for (int i = 0; i < length; i++)
            {
                byte[] bytes = ReadByteArray(buffer, ref position);
                if (bytes != null)
                {
                    T t = (default(T) == null) ? Activator.CreateInstance<T>() : default(T);
                    t.InitFromBytes(bytes);
                    iCollection.Add(t);
                }
            }
            return iCollection;
        }

        /// <summary>
        /// 接受消息读取
        /// </summary>
        /// <typeparam name="TDictionary"></typeparam>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static TDictionary ReadIDataSerializableDic<TDictionary, TKey, TValue>(this byte[] buffer, ref int position) where TDictionary : IDictionary<TKey, TValue>, new() where TKey : struct where TValue : IDataSerializable, new()
        {
            // Count, then marshalled key and length-prefixed value block per entry; a repeated key
            // keeps the first value.
            TDictionary iDictionary = (default(TDictionary) == null) ? Activator.CreateInstance<TDictionary>() : default(TDictionary);
            int length = ReadInt32(buffer, ref position);
            for (int i = 0; i < length; i++)
            {
                TKey key = ReadObject<TKey>(buffer, ref position);
                byte[] bytes = ReadByteArray(buffer, ref position);
                if (bytes != null)
                {
                    TValue value = (default(TValue) == null) ? Activator.CreateInstance<TValue>() : default(TValue);
                    value.InitFromBytes(bytes);
                    if (!iDictionary.ContainsKey(key))
                    {
                        iDictionary.Add(key, value);
                    }
                }
            }
            return iDictionary;
        }

        /// <summary>
        /// Reads the layout written by WriteStringCollection: a 4-byte count followed by that many
        /// GetBytesV3 strings.
        /// </summary>
        public static TCollection ReadStringCollection<TCollection>(this byte[] buffer, ref int position) where TCollection : ICollection<string>, new()
        {
            TCollection iCollection = (default(TCollection) == null) ? Activator.CreateInstance<TCollection>() : default(TCollection);
            int length = buffer.ReadInt32(ref position);
            //每个字符串至少包含4个字节的长度
            if (length > 0 && length > (buffer.Length - position) / 4)
            {
                // With 10 bytes left after the count, 10/4 is 2, so a count of 3 is rejected
                // before any string is read; this bounds the loop when the count is corrupted.
                throw new ArgumentOutOfRangeException("length");
            }
            // A count of -1 from a truncated prefix fails the positive test above and the loop
            // does not run, so the result is empty.
            for (int i = 0; i < length; i++)
            {
                string str = buffer.ReadString(ref position);
                iCollection.Add(str);
            }
            return iCollection;
        }



        #endregion

        #endregion

        #region 转换方式为Unicode字符编码，每个字符长度为2个字节，结尾为0

        /// <summary>
        /// 转换方式为Unicode字符编码，每个字符长度为2个字节，结尾为0
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] GetBytesV3(string str)
        {
            // Null and empty strings are both encoded as an empty string: count 1 and a bare
            // terminator, six bytes in all.
            if (string.IsNullOrEmpty(str))
                str = "";

            const int zero = 0;

            // Encoding.Unicode is UTF-16 little-endian, and GetBytes adds no byte-order mark,
            // giving two bytes per code unit.
            byte[] result = s_encoding.GetBytes(str);
            // The count is in UTF-16 code units and includes the terminator: AB gives 3, and the
            // full output is 03 00 00 00 41 00 42 00 00 00. The count is produced by BitConverter,
            // not by the LowOrder-aware GetBytes.
            byte[] bLength = BitConverter.GetBytes(str.Length + 1);
            // The capacity is exactly prefix plus text plus terminator, so the stream does not
            // have to grow.
            MemoryStream memory = new MemoryStream(result.Length + 4 + 2);
            Write(memory, bLength);
            Write(memory, result);
            // Two zero bytes form the UTF-16 terminator that ReadString skips and ReadStringV2
            // searches for.
            memory.WriteByte(zero);
            memory.WriteByte(zero);

            return memory.ToArray();
        }

        /// <summary>
        /// Int转换
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static byte[] GetBytes(int n)
        {
            byte[] result = BitConverter.GetBytes(n);
            // With LowOrder set to true this branch does not run and the result keeps
            // BitConverter's order; only a false LowOrder would reverse the bytes. The same rule
            // governs the other GetBytes and To* helpers below.
            if (!LowOrder)
            {

                Array.Reverse(result);
            }
            return result;
        }

        /// <summary>
        /// Uint转换
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static byte[] GetBytes(uint n)
        {
            byte[] result = BitConverter.GetBytes(n);
            // Same LowOrder rule as GetBytes(int), over 4 bytes.
            if (!LowOrder)
            {

                Array.Reverse(result);
            }
            return result;
        }

        /// <summary>
        /// Int16转换
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static byte[] GetBytes(short n)
        {
            byte[] result = BitConverter.GetBytes(n);
            // Same LowOrder rule, over 2 bytes.
            if (!LowOrder)
            {

                Array.Reverse(result);
            }
            return result;
        }

        /// <summary>
        /// UInt16转换
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static byte[] GetBytes(ushort n)
        {
            byte[] result = BitConverter.GetBytes(n);
            // Same LowOrder rule, over 2 bytes.
            if (!LowOrder)
            {

                Array.Reverse(result);
            }
            return result;
        }

        /// <summary>
        /// 字符串转换为BYte
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] GetBytes(string str)
        {
            // Plain UTF-16 bytes with neither count nor terminator, unlike GetBytesV3; a null
            // string makes Encoding.GetBytes throw.
            return s_encoding.GetBytes(str);
        }

        /// <summary>
        /// 转换方式为ASCII字符编码，每个字符长度为1个字节，最后一个字节为0
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] GetStringDevicePointBytes(string str)
        {

            // Produces single-byte text followed by one zero byte, the layout
            // GetLengthForStringEnd measures.
            const int zero = 0;

            MemoryStream memory = new MemoryStream();
            // The ASCII encoding replaces characters above 127 with a question mark; AB becomes 41
            // 42, and the output is 41 42 00.
            Write(memory, Encoding.GetEncoding("ASCII").GetBytes(str));
            memory.WriteByte(zero);

            return memory.ToArray();
        }

        /// <summary>
        /// 字节数组转换为字符串函数，包括空格
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string ToString(byte[] buffer, int index, int length)
        {
            // Decodes exactly length bytes, so any 00 00 pairs inside the range become NUL
            // characters in the result.
            return ToString(buffer, index, length, false);
        }

        /// <summary>
        /// 转为字符串
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <param name="length"></param>
        /// <param name="checkZero"></param>
        /// <returns></returns>
        public static string ToString(byte[] buffer, int index, int length, bool checkZero)
        {
            // With checkZero, the range is cut at the first aligned 00 00 pair: for 41 00 00 00 42
            // 00 with length 6, the pair at offset 2 shortens length to 2 and the result is A.
            if (checkZero)
            {
                // The i + 1 bound keeps each tested pair inside the requested range; an odd
                // trailing byte is never tested.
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
        /// 转换为字符串，包结束但不返回空格
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static string ToString(byte[] buffer, int index)
        {
            // index is a copy, so the advance made by the ref overload is dropped and the caller's
            // value stays as it was.
            return ToString(buffer, ref index);
        }

        /// <summary>
        /// 转换为字符串，下个位置就是包的结尾位置。
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        public static string ToString(byte[] buffer, ref int position)
        {
            // Decodes up to the first aligned 00 00 pair, or to the end of the buffer when there
            // is none.
            int length = GetLengthForUnicodeStringEnd(buffer, position);
            try
            {
                return s_encoding.GetString(buffer, position, length);
            }
            finally
            {
                // The finally block moves position past the text and its 2-byte terminator even if
                // decoding throws; when no terminator was found, position ends 2 bytes beyond the
                // buffer's end.
                position = position + length + 2;
            }
        }

        /// <summary>
        /// 获取Unicode字符串长度(以两个0字节结束，不包含结束位置)
        /// </summary>
        /// <param name="buffer">字节数组</param>
        /// <param name="position">索引位置</param>
        /// <returns>长度</returns>
        private static int GetLengthForUnicodeStringEnd(byte[] buffer, int position)
        {
            // Defaults to all remaining bytes, so a missing terminator means the rest of the
            // buffer.
            int length = buffer.Length - position;
            // Steps two bytes at a time from position, so only pairs on a character boundary
            // count; for 41 00 00 00 starting at 0 the result is 2.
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
        /// 获取字节数组从指定位置开始提取出字符串的长度(不包含结束位置)
        /// </summary>
        /// <param name="buffer">字节数组</param>
        /// <param name="position">索引位置</param>
        /// <returns>长度</returns>
        public static int GetLengthForStringEnd(byte[] buffer, int position)
        {
            // Single-byte version of the Unicode search: stops at the first zero byte, so for 41
            // 42 00 it returns 2, and without a zero it returns the remaining length.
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
        /// int转换函数
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static int ToInt32(byte[] buffer, int index)
        {
            // While LowOrder is true the value is read in BitConverter order straight from the
            // buffer; the copy-and-reverse branch would apply only to a false LowOrder. Fewer than
            // 4 bytes from index throw.
            if (!LowOrder)
            {
                byte[] byteArray = new byte[4];

                Array.Copy(buffer, index, byteArray, 0, byteArray.Length);

                Array.Reverse(byteArray);

                return BitConverter.ToInt32(byteArray, 0);

            }
            return BitConverter.ToInt32(buffer, index);

        }

        /// <summary>
        /// uint转换函数
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static uint ToUInt32(byte[] buffer, int index)
        {
            // Same LowOrder rule as ToInt32, over 4 bytes.
            if (!LowOrder)
            {
                byte[] byteArray = new byte[4];
                Array.Copy(buffer, index, byteArray, 0, byteArray.Length);
                Array.Reverse(byteArray);
                return BitConverter.ToUInt32(byteArray, 0);

            }
            return BitConverter.ToUInt32(buffer, index);
        }

        /// <summary>
        /// short转换函数
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static short ToInt16(byte[] buffer, int index)
        {
            // Same LowOrder rule as ToInt32, over 2 bytes; ToDateTime reads the packed year
            // through here.
            if (!LowOrder)
            {
                byte[] byteArray = new byte[2];

                Array.Copy(buffer, index, byteArray, 0, byteArray.Length);

                Array.Reverse(byteArray);

                return BitConverter.ToInt16(byteArray, 0);

            }
            return BitConverter.ToInt16(buffer, index);

        }

        /// <summary>
        /// UInt16转换函数
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static ushort ToUInt16(byte[] buffer, int index)
        {
            // Same LowOrder rule, over 2 bytes.
            if (!LowOrder)
            {
                byte[] byteArray = new byte[2];
                Array.Copy(buffer, index, byteArray, 0, byteArray.Length);
                Array.Reverse(byteArray);
                return BitConverter.ToUInt16(byteArray, 0);
            }
            return BitConverter.ToUInt16(buffer, index);
        }

        /// <summary>
        /// Int64转换函数
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static long ToInt64(byte[] buffer, int index)
        {
            // Same LowOrder rule, over 8 bytes.
            if (!LowOrder)
            {
                byte[] byteArray = new byte[8];
                Array.Copy(buffer, index, byteArray, 0, byteArray.Length);
                Array.Reverse(byteArray);
                return BitConverter.ToInt64(byteArray, 0);

            }
            return BitConverter.ToInt64(buffer, index);
        }


        /// <summary>
        /// UInt64转换函数
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static ulong ToUInt64(byte[] buffer, int index)
        {
            // Same LowOrder rule, over 8 bytes.
            if (!LowOrder)
            {
                byte[] byteArray = new byte[8];

                Array.Copy(buffer, index, byteArray, 0, byteArray.Length);

                Array.Reverse(byteArray);

                return BitConverter.ToUInt64(byteArray, 0);

            }
            return BitConverter.ToUInt64(buffer, index);
        }

        /// <summary>
        /// Datetime转为btye[]
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="useDouble"></param>
        /// <returns></returns>
        public static byte[] GetBytesFromDateTime(DateTime dt, bool useDouble)
        {

            // Two encodings: an 8-byte OLE Automation double, or 8 packed bytes holding the year
            // as a 2-byte short, then month, day, hour, minute and second as single bytes, with
            // the last byte left zero. The packed form drops milliseconds.
            if (useDouble)
            {
                double d = dt.ToOADate();
                return BitConverter.GetBytes(d);
            }
            else
            {
                var dataBytes = new byte[8];
                // The year goes through BitConverter rather than the LowOrder helper, while
                // ToDateTime reads it back with ToInt16; both follow machine order while LowOrder
                // is true.
                byte[] year = BitConverter.GetBytes((short)dt.Year);
                year.CopyTo(dataBytes, 0);
                dataBytes[2] = (byte)dt.Month;
                dataBytes[3] = (byte)dt.Day;
                dataBytes[4] = (byte)dt.Hour;
                dataBytes[5] = (byte)dt.Minute;
                dataBytes[6] = (byte)dt.Second;

                return dataBytes;
            }
        }

        /// <summary>
        /// byte[]转为Datetime
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static DateTime ToDateTime(byte[] buffer, int index)
        {
            // Defaults to the packed 8-byte layout, not the OLE Automation double.
            return ToDateTime(buffer, index, false);
        }

        /// <summary>
        /// byte[]转为Datetime
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="index"></param>
        /// <param name="useDouble"></param>
        /// <returns></returns>
        public static DateTime ToDateTime(byte[] buffer, int index, bool useDouble)
        {
            // Any exception, such as a month byte of 0 or an index past the end of the buffer, is
            // caught and default(DateTime) returned, the same value as DateTime.MinValue.
            try
            {
                if (!useDouble)
                {

                    // Bytes 0 and 1 are the year and bytes 2 to 6 are month through second; byte 7
                    // is not read.
                    short int16 = ToInt16(buffer, index);
                    int month = buffer[index + 2];
                    int day = buffer[index + 2 + 1];
                    int hour = buffer[index + 2 + 1 + 1];
                    int minute = buffer[index + 2 + 1 + 1 + 1];
                    int second = buffer[index + 2 + 1 + 1 + 1 + 1];
                    return new DateTime(int16, month, day, hour, minute, second);
                }
                else
                {
                    // The OLE Automation form reads 8 bytes at index with BitConverter directly.
                    double dt = BitConverter.ToDouble(buffer, index);
                    return DateTime.FromOADate(dt);
                }
            }
            catch
            {
                return default(DateTime);
            }
        }

        /// <summary>
        /// 获取byte[]
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string GetBytesNew(byte[] bytes)
        {
            // Builds C# source text for the array; the doubled braces are format escapes, so 1, 2,
            // 255 gives new byte[]{1,2,255}. A null array throws.
            return string.Format("new byte[]{{{0}}}", string.Join(",", bytes.Select(m => m.ToString()).ToArray()));
        }

        /// <summary>
        /// 写入数据(用于发送)
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="buffer"></param>
        public static void Write(this Stream stream, byte[] buffer)
        {
            // Writes the whole array; several WriteObject overloads and GetBytesV3 call it by
            // name. A null array throws on buffer.Length.
            stream.Write(buffer, 0, buffer.Length);
        }

        #region IP属性获取对应Int

        /// <summary>
        /// Turns an int into four decimal numbers joined by dots, taken in BitConverter order, so
        /// on little-endian hardware the lowest byte comes first.
        /// </summary>
        public static string GetOverturnAddress(int value)
        {
            byte[] v = BitConverter.GetBytes(value);
            string result = "";
            for (int i = 0; i < v.Length; i++)
            {
                result += (int)v[i] + ".";
            }
            // Removes the dot appended after the fourth number.
            return result.Remove(result.Length - 1);
        }

        #endregion IP属性获取对应Int

        /// <summary>
        /// 倒序反转
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int GetOverturnValue(int value)
        {
            // The bytes from BitConverter go straight back through ToInt32; while LowOrder is true
            // no reversal happens and the input value is returned unchanged.
            byte[] v = BitConverter.GetBytes(value);
            return ToInt32(v, 0);
        }

        /// <summary>
        ///  校验码计算
        /// </summary>
        /// <param name="buffers"></param>
        /// <returns></returns>
        public static uint CalcCheckCode(params byte[][] buffers)
        {
            // Sums every byte of every array into a uint; 01 02 and FF give 258. The sum wraps on
            // overflow when arithmetic is unchecked, and a null array among the arguments throws.
            uint result = 0;
            foreach (byte[] buffer in buffers)
            {
                foreach (byte b in buffer)
                {
                    result += b;
                }
            }
            return result;
        }

        /// <summary>
        /// 校验码计算
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="offset"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static uint CalcCheckCode(Stream stream, int offset, int size)
        {
            // Sums size bytes starting at the absolute offset and puts the stream's position back
            // afterwards, so the stream must support seeking.
            int result = 0;
            long position = stream.Position;
            stream.Position = offset;
            for (int i = 0; i < size; i++)
            {
                // Stream.ReadByte returns -1 past the end, so each byte requested beyond the end
                // lowers the sum by one.
                result += stream.ReadByte();
            }
            stream.Position = position;
            // The int sum is cast to uint on return.
            return (uint)result;
        }
        #endregion

        /// <summary>
        /// 字节数组转换为字符串（十六进制）
        /// </summary>
        /// <param name="machineCode">MAC数组</param>
        public static string ConvertMachineCodeToString(this byte[] machineCode)
        {
            // Null gives an empty string.
            string code = "";
            if (machineCode != null)
            {
                // BitConverter.ToString gives uppercase hex pairs separated by dashes; removing
                // the dashes turns 0A FF into 0AFF.
                code = BitConverter.ToString(machineCode).Replace("-", "");
            }

            return code;

        }

        /// <summary>
        /// 打印字节数组在屏幕上
        /// </summary>
        /// <param name="byteArray">字节数组</param>
        /// <param name="bytesInEachRow">每行打印字节数，建议设为8、16、32等2的倍数</param>
        public static void PrintByteArray(this byte[] byteArray, int bytesInEachRow = 8)
        {
            // Null input does nothing.
            if (byteArray != null)
            {
                // The capacity fits one row: two hex digits per byte plus a colon between
                // neighbours.
                StringBuilder sb = new StringBuilder(2 * bytesInEachRow + bytesInEachRow - 1);
                for (int i = 0; i < byteArray.Length; )
                {
                    // bytesInEachRow is reused as the exclusive end index of the current row,
                    // eight bytes past i.
                    bytesInEachRow = i + 8;

                    // The builder is emptied at the start of every row.
                    sb.Clear();
                    for (int j = i; j < bytesInEachRow && j < byteArray.Length; j++)
                    {
                        //9以下数补0操作 0x9 -> 09
                        sb.Append(String.Format("{0:X}", byteArray[j]).PadLeft(2, '0'));
                        // A colon separates bytes within a row but is left off after the row's
                        // last byte and after the array's final byte.
                        if ((j < (bytesInEachRow - 1)) && (j < (byteArray.Length - 1)))
                        {
                            sb.Append(":");
                        }
                        // i advances inside the inner loop, which is why the outer for has no
                        // increment; each pass of the outer loop covers one row.
                        i++;
                    }
                }
            }
        }
    }
}
