namespace WelneTro.Communication.CheckCodeAlgorithm
{
    /// <summary>
    /// 校验码算法
    /// </summary>
    public static class CheckCodeAlgorithmHelper
    {
        /// <summary>
        /// 累加和: 所有字节按无符号数相加, 溢出时按32位截断
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns>累加和</returns>
        public static uint Sum(byte[] data)
        {
            uint sum = 0;
            if (data != null)
            {
                foreach (byte b in data)
                {
                    sum += b;
                }
            }
            return sum;
        }

        /// <summary>
        /// 多段数据的累加和
        /// </summary>
        /// <param name="datas">数据段</param>
        /// <returns>累加和</returns>
        public static uint Sum(byte[][] datas)
        {
            uint sum = 0;
            if (datas != null)
            {
                foreach (byte[] data in datas)
                {
                    sum += Sum(data);
                }
            }
            return sum;
        }

        /// <summary>
        /// CRC16校验(调用者称之为CCITT校验)
        /// 采用标准的 CRC-16/CCITT-FALSE: 多项式 0x1021, 初值 0xFFFF, 不反转, 结果不异或
        /// ("123456789" 的校验值为 0x29B1)
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns>校验码</returns>
        public static ushort CalCRC16(byte[] data)
        {
            ushort crc = 0xFFFF;
            if (data != null)
            {
                foreach (byte b in data)
                {
                    crc ^= (ushort)(b << 8);
                    for (int i = 0; i < 8; i++)
                    {
                        if ((crc & 0x8000) != 0)
                        {
                            crc = (ushort)((crc << 1) ^ 0x1021);
                        }
                        else
                        {
                            crc = (ushort)(crc << 1);
                        }
                    }
                }
            }
            return crc;
        }

        /// <summary>
        /// CRC16校验
        /// 采用标准的 CRC-16/ARC (即通常所说的 CRC-16): 多项式 0x8005 (反转后 0xA001), 初值 0x0000,
        /// 输入输出反转, 结果不异或 ("123456789" 的校验值为 0xBB3D)
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns>校验码</returns>
        public static ushort CRC16AC(byte[] data)
        {
            ushort crc = 0x0000;
            if (data != null)
            {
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
                            crc = (ushort)(crc >> 1);
                        }
                    }
                }
            }
            return crc;
        }
    }
}
