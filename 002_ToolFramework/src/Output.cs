using System;
using System.Collections.Generic;
using System.Text;
using WelneTro.Utility.MultiLanguage;

namespace Tool.Framework
{
    /// <summary>
    /// 收发数据的文本转换与校验码
    /// </summary>
    public static class Output
    {
        /// <summary>
        /// 枚举值的显示文字（多语言）
        /// </summary>
        public static string GetText(Enum value)
        {
            return Services.GetText(value);
        }

        /// <summary>
        /// 十六进制文本转字节。空白、'-'、','、':' 可作分隔；每两位一个字节，
        /// 分隔开的单个数字是一个字节（"1 2A" 为 01 2A）。含非十六进制字符时抛出FormatException。
        /// </summary>
        public static byte[] HexStringToBytes(string hex)
        {
            List<byte> bytes = new List<byte>();
            if (string.IsNullOrEmpty(hex))
            {
                return bytes.ToArray();
            }
            string[] parts = hex.Split(new char[] { ' ', '\t', '\r', '\n', '-', ',', ':' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                string text = part;
                if (text.Length % 2 == 1)
                {
                    text = "0" + text;
                }
                for (int i = 0; i < text.Length; i += 2)
                {
                    bytes.Add(Convert.ToByte(ParseHexDigit(text[i]) << 4 | ParseHexDigit(text[i + 1])));
                }
            }
            return bytes.ToArray();
        }

        private static int ParseHexDigit(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            if (c >= 'a' && c <= 'f')
            {
                return c - 'a' + 10;
            }
            if (c >= 'A' && c <= 'F')
            {
                return c - 'A' + 10;
            }
            throw new FormatException(string.Format("'{0}' is not a hexadecimal digit", c));
        }

        /// <summary>
        /// ASCII文本转字节（非ASCII字符为'?'）
        /// </summary>
        public static byte[] ASCIIStringToBytes(string text)
        {
            return Encoding.ASCII.GetBytes(text ?? "");
        }

        /// <summary>
        /// 字节转十六进制文本，大写两位，默认以空格分隔：{0x01,0xAB} 为 "01 AB"
        /// </summary>
        public static string ToHexString(byte[] data, string separator = " ")
        {
            if (data == null)
            {
                return "";
            }
            StringBuilder sb = new StringBuilder(data.Length * (2 + separator.Length));
            for (int i = 0; i < data.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append(separator);
                }
                sb.Append(data[i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 字节按ASCII转文本
        /// </summary>
        public static string ToASCIIString(byte[] data)
        {
            if (data == null)
            {
                return "";
            }
            return Encoding.ASCII.GetString(data);
        }

        /// <summary>
        /// CRC-16/MODBUS：多项式0x8005（反射0xA001），初值0xFFFF，输入输出反射，无结果异或。
        /// 小端机器上BitConverter.GetBytes得到低字节在前，即Modbus帧的顺序。"123456789" 为 0x4B37。
        /// </summary>
        public static ushort CRC16(byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x0001) != 0)
                    {
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
            }
            return crc;
        }

        /// <summary>
        /// CRC-32（IEEE 802.3，zip/以太网所用）：多项式0x04C11DB7（反射0xEDB88320），初值0xFFFFFFFF，
        /// 输入输出反射，结果异或0xFFFFFFFF。"123456789" 为 0xCBF43926。
        /// </summary>
        public static uint CRC32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 1) != 0)
                    {
                        crc = (crc >> 1) ^ 0xEDB88320;
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
            }
            return crc ^ 0xFFFFFFFF;
        }
    }
}
