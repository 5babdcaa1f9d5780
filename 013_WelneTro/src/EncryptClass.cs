/*
 * Encrypts and decrypts strings and byte arrays with DES in the provider's default CBC mode with
 * PKCS7 padding, using the static key string and IV bytes that all methods share. String
 * encryption UTF-8-encodes the text and returns Base64, and string decryption reverses those
 * steps. Each method builds a new provider and a CryptoStream that writes into a MemoryStream, and
 * FlushFinalBlock must run before ToArray so the last padded block is present. Failures are
 * caught: the string methods fall back to the input or to an empty string, and the byte methods
 * return null. A private helper decrypts a whole file chunk by chunk.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace WelneTro
{
    /// <summary>
    /// 描述: 加密算法类
    /// 说明:
    /// 有两种加密方式：
    /// (1)自定义密钥方式加密算法
    /// (2)默认密钥方式加密算法
    /// </summary>
    public class EncryptClass
    {
        /// <summary>
        /// 自定义密钥密文, 8个字符,64bit
        /// </summary>
        private static byte[] s_Keys = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

        /// <summary>
        /// 自定义密钥明文, 8个字母或数字的组合
        /// </summary>
        private static string s_keyStr = "CHANGEME";//cryptoKey

        /// <summary>
        /// 默认密钥加密(密钥是8个字母或数字组合)
        /// </summary>
        /// <param name="pToEncrypt"></param>
        /// <returns></returns>
        public static string Encrypt(string pToEncrypt)
        {
            // Any failure ends in the catch and returns the input unchanged, so a null input comes
            // back as null; a key string shorter than 8 characters also lands there.
            try
            {
                // Only the first 8 characters are used; DES needs an 8-byte key, so these
                // characters must each encode to a single UTF-8 byte.
                byte[] rgbKey = Encoding.UTF8.GetBytes(s_keyStr.Substring(0, 8));
                byte[] rgbIV = s_Keys;
                byte[] inputByteArray = Encoding.UTF8.GetBytes(pToEncrypt);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Count());
                // FlushFinalBlock pads and writes the last block; without it ToArray would miss
                // the trailing ciphertext. Example: "abc" is 3 bytes, padded to one 8-byte block,
                // giving 12 Base64 characters; an 8-byte input gains a full pad block, giving 16
                // bytes and 24 characters.
                cStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch (Exception ex)
            {
                return pToEncrypt;
            }
        }

        /// <summary>
        /// 默认密钥解密(密钥是8个字母或数字组合)
        /// </summary>
        /// <param name="pToDecrypt"></param>
        /// <returns></returns>
        public static string Decrypt(string pToDecrypt, bool returnSourceStrIfFailed = true)
        {
            // Stays empty when decryption fails and returnSourceStrIfFailed is false, so the
            // caller gets "" rather than the ciphertext.
            string retString = "";
            try
            {
                // The whole key string is used, not a substring, so it must encode to exactly 8
                // bytes; otherwise creating the decryptor throws and the catch path runs.
                byte[] rgbKey = System.Text.Encoding.UTF8.GetBytes(s_keyStr);
                byte[] rgbIV = s_Keys;
                // Input that is not valid Base64, or whose decoded length is not a whole number of
                // 8-byte blocks or has bad padding, throws and goes to the catch.
                byte[] inputByteArray = Convert.FromBase64String(pToDecrypt);
                DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                retString = System.Text.Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch (Exception ex)
            {
                if (returnSourceStrIfFailed)
                {
                    retString = pToDecrypt;
                }
            }
            return retString;
        }
        /// <summary>
        /// The single-argument form falls back to the input string on failure.
        /// </summary>
        public static string Decrypt(string pToDecrypt)
        {
            return Decrypt(pToDecrypt, true);
        }

        #region byte[]数据加密处理
        /// <summary>
        /// 加密(非默认密钥)byte[]数据
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static byte[] Encrypt(byte[] buffer)
        {
            try
            {
                // Null and empty arrays are returned as given, without encryption.
                if (buffer == null || buffer.Length < 1)
                {
                    return buffer;
                }
                byte[] rgbKey = System.Text.Encoding.UTF8.GetBytes(s_keyStr.Substring(0, 8));//密钥密文
                byte[] rgbIV = s_Keys;//密钥明文
                DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(buffer, 0, buffer.Count());
                cStream.FlushFinalBlock();
                return mStream.ToArray();
            }
            catch (Exception ex)
            {
                // Any failure yields null, unlike the string form, which returns its input.
                return null;
            }
        }

        /// <summary>
        /// 解密(非默认密钥)byte[]数据
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static byte[] Decrypt(byte[] buffer)
        {
            // Remains null if decryption throws, so for non-empty input null signals failure.
            byte[] returnByteArray = null;
            try
            {
                if (buffer == null || buffer.Length < 1)
                {
                    return buffer;
                }
                byte[] rgbKey = System.Text.Encoding.UTF8.GetBytes(s_keyStr);//密钥密文
                byte[] rgbIV = s_Keys;//密钥明文
                DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(buffer, 0, buffer.Length);
                cStream.FlushFinalBlock();
                returnByteArray = mStream.ToArray();
            }
            catch (Exception ex)
            {
            }
            return returnByteArray;
        }
        #endregion

        #region 解密---独立使用操作
        /// <summary>
        /// 个性化处理用独立Form数据解密
        /// </summary>
        /// <param name="inName"></param>
        /// <param name="outName"></param>
        private static void DecryptData(string inName, string outName)
        {
            byte[] rgbKey = Encoding.UTF8.GetBytes(s_keyStr);
            byte[] rgbIV = s_Keys;
            FileStream fileIn = new FileStream(inName, FileMode.Open, FileAccess.Read);
            FileStream fileOut = new FileStream(outName, FileMode.OpenOrCreate, FileAccess.Write);
            // OpenOrCreate keeps an existing file's bytes, so truncating to zero stops old content
            // from trailing after the decrypted output.
            fileOut.SetLength(0);
            //
            byte[] inputByteArray = new byte[100];
            long rdlen = 0;
            long totlen = fileIn.Length;
            int len;
            DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider();
            CryptoStream cStream = new CryptoStream(fileOut, DCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
            //
            while (rdlen < totlen)
            {
                // Reads up to 100 bytes at a time; for example, a 250-byte file is fed through in
                // chunks of 100, 100 and 50 until rdlen reaches fileIn.Length.
                len = fileIn.Read(inputByteArray, 0, 100);
                cStream.Write(inputByteArray, 0, len);
                rdlen += len;
            }
            string hashStr = Convert.ToBase64String(inputByteArray);
            //
            fileOut.Close();
            fileIn.Close();
        }
        #endregion
    }
}
