/*
 * Checks and decodes firmware upgrade images. DecryptFile DES-decrypts a file from disk and
 * returns null on any failure. IsEffective takes such bytes, checks two CRC16 values and returns
 * the decoded payload that the device checks. The two methods share no state other than the static
 * key fields.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using WelneTro.Communication.CheckCodeAlgorithm;

namespace LanraBex.GPRSDTUService.Processing
{
    /// <summary>
    /// 升级文件操作
    /// </summary>
    public class UpDataBinHelper
    {
        /// <summary>
        /// 秘钥
        /// </summary>
        private static byte[] s_Keys = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// 秘钥
        /// </summary>
        private static string s_keyStr = "CHANGEME";

        /// <summary>
        /// 判断目标文件是否有效
        /// </summary>
        /// <param name="filebytes"></param>
        /// <param name="updatabytes"></param>
        /// <returns></returns>
        public static bool IsEffective(byte[] filebytes, out byte[] updatabytes)
        {
            // ToArray gives a copy, so the caller's array stays as it is. A null argument throws.
            byte[] wholebinbytes = filebytes.ToArray();

            // The last 64 bytes are dropped. Input shorter than 66 bytes throws here or when the
            // checksum is read below.
            byte[] appleStr = new byte[wholebinbytes.Length - 64];
            Array.Copy(wholebinbytes, appleStr, appleStr.Length);

            byte[] thandetailbinbytes = appleStr;

            //解压密
            byte jieyaKey = 0x69;

            // The XOR runs in place on the copy, so wholebinbytes keeps the raw bytes for the
            // overall check.
            for (int i = 0; i < thandetailbinbytes.Length; i++)
            {
                thandetailbinbytes[i] = (byte)(thandetailbinbytes[i] ^ jieyaKey);
            }

            //给片机升级校验
            ushort thandbaleng = BitConverter.ToUInt16(thandetailbinbytes, thandetailbinbytes.Length - 2);
            // The last two decoded bytes hold a CRC16 over the bytes before them, read in the
            // platform's byte order. For a 1000-byte file, bytes 934–935 must match the CRC of
            // bytes 0–933.
            byte[] chakedata = new byte[thandetailbinbytes.Length - 2];
            Array.Copy(thandetailbinbytes, chakedata, chakedata.Length);
            ushort jisuanthandbaleng = CheckCodeAlgorithmHelper.CalCRC16(chakedata);
            if (thandbaleng != jisuanthandbaleng)
            {
                updatabytes = null;
                return false;
            }

            //总体校验
            ushort leng = BitConverter.ToUInt16(wholebinbytes, wholebinbytes.Length - 2);
            // The second check runs on the raw file. In the same 1000-byte file, bytes 998–999
            // must match the CRC of bytes 0–997.
            byte[] appleStr2 = new byte[wholebinbytes.Length - 2];
            Array.Copy(wholebinbytes, appleStr2, appleStr2.Length);
            ushort jisuanleng = CheckCodeAlgorithmHelper.CalCRC16(appleStr2);
            if (leng != jisuanleng)
            {
                updatabytes = null;
                return false;
            }
            // The payload returned still ends with its two CRC bytes.
            updatabytes = thandetailbinbytes;

            return true;
        }


        /// <summary>
        /// 解压升级文件
        /// </summary>
        /// <param name="encryptFile"></param>
        /// <returns></returns>
        public static byte[] DecryptFile(string encryptFile)
        {
            byte[] decryptBytes = null;
            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes(s_keyStr);
                byte[] rgbIV = s_Keys;
                byte[] inputByteArray = File.ReadAllBytes(encryptFile);
                // DESCryptoServiceProvider defaults to CBC mode with PKCS7 padding, so a wrong key
                // or a damaged file makes FlushFinalBlock throw.
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                decryptBytes = mStream.ToArray();

                cStream.Close();
                cStream.Dispose();
                mStream.Close();
                mStream.Dispose();
            }
            catch (Exception)
            {

            }
            // The result is null when reading or decrypting fails, because the exception is
            // swallowed.
            return decryptBytes;
        }
    }
}
