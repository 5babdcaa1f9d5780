using LanraBex.Entity;

namespace LanraBex.Windows.Setting
{
    /// <summary>
    /// DeviceDataParse的扩展写法：value.ObjectToBytes(...)、str.StringToBytes(...)
    /// </summary>
    public static class DeviceDataParseExtensions
    {
        /// <summary>
        /// 同DeviceDataParse.ObjectToBytes；fixedByteCount为字符串等的固定长度，bigEndian为true时按大端
        /// </summary>
        public static byte[] ObjectToBytes(this object value, FieldType fieldType, int fixedByteCount = 0, bool bigEndian = false)
        {
            return DeviceDataParse.ObjectToBytes(value, fieldType, bigEndian, fixedByteCount);
        }

        /// <summary>
        /// 同DeviceDataParse.StringToBytes
        /// </summary>
        public static byte[] StringToBytes(this string str, int len, bool isZeroEnd = true)
        {
            return DeviceDataParse.StringToBytes(str, len, isZeroEnd);
        }
    }
}
