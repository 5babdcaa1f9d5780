/*
 * Converts between dotted IPv4 text and a packed 32-bit integer with the first octet in the
 * highest byte, and renders a byte array as hex text.
 */
using System;
using System.Linq;

namespace LanraBex.Windows.Helper
{
    public class IP2IntConverter
    {
        public static int IPStringToInt32(string ipAddress)
        {
            int part;
            int intHolder = 0;
            if (!string.IsNullOrEmpty(ipAddress))
            {
                string[] array = ipAddress.Split('.');
                if (array != null && array.Length == 4)
                {
                    if (int.TryParse(array[0], out part))
                    {
                        // "&":clear the bit; "|": set the bit
                        intHolder |= (part << 24);
                    }
                    if (int.TryParse(array[1], out part))
                    {
                        intHolder |= (part << 16);
                    }
                    if (int.TryParse(array[2], out part))
                    {
                        intHolder |= (part << 8);
                    }
                    if (int.TryParse(array[3], out part))
                    {
                        intHolder |= (part);
                    }
                }
            }
            
            return intHolder;
        }

        public static string Int32ToIPString(int intHolder)
        {
            string ipAddress = string.Format("{0}.{1}.{2}.{3}",
                                                ((intHolder >> 24) & 0xFF),
                                                ((intHolder >> 16) & 0xFF),
                                                ((intHolder >> 8) & 0xFF),
                                                ((intHolder) & 0xFF));

            return ipAddress;
        }

        /// <summary>
        /// Each byte becomes two lowercase hex digits, a single digit padded with a leading zero,
        /// so bytes 0x0A and 0xFF give "0aff"; an empty array gives an empty string.
        /// </summary>
        public static string MachineCodeToString(byte[] machineCode)
        {
            string strMachineCode = "";

            foreach (byte b in machineCode)
            {
                string strHex = Convert.ToString(b, 16);
                if (strHex.Length == 1)
                {
                    strHex =string.Concat(0 , strHex);
                }
               
                strMachineCode += strHex;
            }

            return strMachineCode;
        }
    }
}
