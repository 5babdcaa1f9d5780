/*
 * Converts between dotted IPv4 strings and packed 32-bit integers, and turns a byte array into a
 * hex string. The four parts of an address fill the integer from the most significant byte down.
 * The parse and format methods are inverses for well-formed addresses.
 */
using System;

namespace LanraBex.Windows.Helper
{
    public class IP2IntConverter
    {
        /// <summary>
        /// IP地址字符串转换成Int型
        /// </summary>
        /// <param name="ipAddress">Ip字符串【注意使用小数点"."做分割】</param>
        /// <returns>转成Int值</returns>
        public static int IPStringToInt32(string ipAddress)
        {
            int intRet;
            int intHolder = 0;
            if (!string.IsNullOrEmpty(ipAddress))
            {
                string[] ipArry = ipAddress.Split('.');
                if (ipArry != null && ipArry.Length == 4)
                {
                    if (int.TryParse(ipArry[0], out intRet))
                        intHolder = intHolder | (intRet << 24);
                    if (int.TryParse(ipArry[1], out intRet))
                        intHolder = intHolder | (intRet << 16);
                    if (int.TryParse(ipArry[2], out intRet))
                        intHolder = intHolder | (intRet << 8);
                    if (int.TryParse(ipArry[3], out intRet))
                        intHolder = intHolder | intRet;
                }
            }
            return intHolder;
        }

        public static string Int32ToIPString(int intHolder)
        {
            // Masking each shift with 0xFF also handles negative values, which arise for first
            // bytes of 128 or more.
            return string.Format("{0}.{1}.{2}.{3}",
                (intHolder >> 24) & 0xFF,
                (intHolder >> 16) & 0xFF,
                (intHolder >> 8) & 0xFF,
                intHolder & 0xFF);
        }

        /// <summary>
        /// 求取机器码值
        /// </summary>
        /// <param name="machineCode">Byte数组</param>
        /// <returns>机器码值</returns>
        public static string MachineCodeToString(Byte[] machineCode)
        {
            string strRet = "";
            foreach (Byte byteInfo in machineCode)
            {
                string strHex = System.Convert.ToString(byteInfo, 16);
                // Convert.ToString gives lowercase hex without padding, so a byte of 0x0A becomes
                // "a" and is padded to "0a". This keeps every byte at exactly two characters.
                if (strHex.Length == 1)
                    strHex = "0" + strHex;
                strRet += strHex;
            }
            return strRet;
        }


    }
}
