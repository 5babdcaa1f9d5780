/*
 * Encrypts and decrypts byte arrays with DES in CBC mode with PKCS7 padding. The base constructor
 * creates the provider through InitAlgorithm and sets its 8-byte IV from InitIV. Each call then
 * sets the mode, the padding and an 8-byte key derived from the string key on that shared object.
 * It writes the whole buffer through a CryptoStream into a MemoryStream. Null or empty input is
 * returned unchanged, and any exception is reported and yields null.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace WelneTro.Encryption
{
	/// <summary>
	/// DES加密算法
	/// </summary>
	public class DESEncrypt : SymmetricEncrypt
	{
		/// <summary>
		/// 获取该DES算法类型 
		/// </summary> 
		public override EncryptionType EncryptType
		{
			get
			{
				return EncryptionType.DES;
			}
		}

		/// <summary>
		/// 生成DES算法对象
		/// </summary>
        /// <returns>DES算法对象</returns>
		protected override SymmetricAlgorithm InitAlgorithm()
		{
			return new DESCryptoServiceProvider();
		}
		
		/// <summary>
		/// 生成算法所需的向量组
		/// </summary>
		/// <returns>向量组</returns>
		protected override byte[] InitIV()
		{
			byte[] initIV = new byte[8];
			// Only the first 8 bytes of the shared vector are used, matching the DES block size.
			Array.Copy(s_AlgorithmIV, initIV, s_AlgorithmIV.Length >= initIV.Length ? initIV.Length : s_AlgorithmIV.Length);
			return initIV;
		}

		/// <summary>
		/// DES加密算法
		/// </summary>
		/// <param name="buffer">明文流</param>
		/// <param name="key">密钥</param>
		/// <returns>DES加密密文</returns>
		public override byte[] Encrypt(byte[] buffer, string key)
		{			
			try
			{
				if (buffer == null || buffer.Length == 0)
				{
					return buffer;
				}
				
				if (m_symmetricAlgorithm == null)
				{
					TestHelper.OutputMsg("算法对象引用为空", true);
					return null;
				}

				m_symmetricAlgorithm.Mode = CipherMode.CBC;
				m_symmetricAlgorithm.Padding = PaddingMode.PKCS7;

				// The key is cut or zero-filled to 8 bytes. For example, "password123" uses only
				// "password".
				m_symmetricAlgorithm.Key = GetAlgorithmKeyFromString(key, 8);
				MemoryStream ms = new MemoryStream();
				// In write mode, transformed bytes flow into ms as the buffer is written.
				CryptoStream cs = new CryptoStream(ms, m_symmetricAlgorithm.CreateEncryptor(m_symmetricAlgorithm.Key, m_symmetricAlgorithm.IV), CryptoStreamMode.Write);
				cs.Write(buffer, 0, buffer.Count());
				// The final, padded block is emitted only here. Without this call, a 10-byte input
				// would produce no complete output instead of 16 bytes.
				cs.FlushFinalBlock();
				return ms.ToArray();
			}
			catch (Exception ex)
			{
                TestHelper.OutputMsg(string.Format("[{0}]算法加密失败, 原因: {1}", this.EncryptType, ex.Message), true);
				return null;
			}
		}
				
		/// <summary>
		/// DES解密算法 
		/// </summary>
		/// <param name="buffer">密文流</param>
		/// <param name="key">密钥</param>
		/// <returns>DES解密明文</returns>
		public override byte[] Decrypt(byte[] buffer, string key)
		{
			try
			{
				if (buffer == null || buffer.Length == 0)
				{
					return buffer;
				}
				
				if (m_symmetricAlgorithm == null)
				{
					TestHelper.OutputMsg("算法对象引用为空", true);
					return null;
				}

				m_symmetricAlgorithm.Mode = CipherMode.CBC;
				m_symmetricAlgorithm.Padding = PaddingMode.PKCS7;

				m_symmetricAlgorithm.Key = GetAlgorithmKeyFromString(key, 8);
				MemoryStream ms = new MemoryStream();
				CryptoStream cs = new CryptoStream(ms, m_symmetricAlgorithm.CreateDecryptor(m_symmetricAlgorithm.Key, m_symmetricAlgorithm.IV), CryptoStreamMode.Write);
				cs.Write(buffer, 0, buffer.Length);
				// On decryption this step checks and removes the padding. A wrong key or corrupt
				// data throws and ends in a null result.
				cs.FlushFinalBlock();
				return ms.ToArray();
			}
			catch (Exception ex)
			{
                TestHelper.OutputMsg(string.Format("[{0}]算法解密失败, 原因: {1}", this.EncryptType, ex.Message), true);
				return null;
			}
		}
	}
}
