/*
 * Encrypts and decrypts byte arrays with TripleDES in CBC mode with PKCS7 padding. It uses the
 * provider and 8-byte IV that the base constructor sets up through InitAlgorithm and InitIV. Each
 * call derives a 24-byte key from the string key and applies it, with the mode and padding, to the
 * shared algorithm object. The whole buffer is then written through a CryptoStream into a
 * MemoryStream. Null or empty input comes back unchanged, and exceptions are reported and produce
 * null.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace WelneTro.Encryption
{
	/// <summary>
	/// TripleDES三重加密算法
	/// </summary>
	public class TripleDESEncrypt : SymmetricEncrypt
	{
		/// <summary>
		/// 获取该TripleDES算法类型 
		/// </summary> 
		public override EncryptionType EncryptType
		{
			get
			{
				return EncryptionType.TripleDES;
			}
		}

		/// <summary>
		/// 生成TripleDES算法对象
		/// </summary>
        /// <returns>TripleDES算法对象</returns>
		protected override SymmetricAlgorithm InitAlgorithm()
		{
			return new TripleDESCryptoServiceProvider();
		}
		
		/// <summary>
		/// 生成算法所需的向量组
		/// </summary>
		/// <returns>向量组</returns>
		protected override byte[] InitIV()
		{
			byte[] initIV = new byte[8];
			// Uses the first 8 bytes of the shared vector, which is the TripleDES block size.
			Array.Copy(s_AlgorithmIV, initIV, s_AlgorithmIV.Length >= initIV.Length ? initIV.Length : s_AlgorithmIV.Length);
			return initIV;
		}

		/// <summary>
		/// TripleDES加密算法
		/// </summary>
		/// <param name="buffer">明文流</param>
		/// <param name="key">密钥</param>
		/// <returns>TripleDES加密密文</returns>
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

                // TripleDES takes a 24-byte key. A 10-character ASCII key gives 10 key bytes
                // followed by 14 zero bytes, and anything past byte 24 is ignored.
                m_symmetricAlgorithm.Key = GetAlgorithmKeyFromString(key, 24);
                m_symmetricAlgorithm.Mode = CipherMode.CBC;
				m_symmetricAlgorithm.Padding = PaddingMode.PKCS7;
				
                // The transform is built from the key just set and the IV fixed in the
                // constructor.
                ICryptoTransform ct = m_symmetricAlgorithm.CreateEncryptor(m_symmetricAlgorithm.Key, m_symmetricAlgorithm.IV);
				MemoryStream ms = new MemoryStream();
				CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Write);
				cs.Write(buffer, 0, buffer.Length);
				// This writes the padded last block. An 8-byte input becomes 16 bytes because
				// PKCS7 adds a full block.
				cs.FlushFinalBlock();
				// Closing also closes ms, but ToArray still returns the written bytes from a
				// closed MemoryStream.
				cs.Close();
				return ms.ToArray();
			}
			catch (Exception ex)
			{
				TestHelper.OutputMsg(string.Format("[{0}]算法加密失败, 原因: {1}", this.EncryptType, ex.Message), true);
				return null;
			}
		}
				
		/// <summary>
		/// TripleDES解密算法 
		/// </summary>
		/// <param name="buffer">密文流</param>
		/// <param name="key">密钥</param>
		/// <returns>TripleDES解密明文</returns>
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

                m_symmetricAlgorithm.Key = GetAlgorithmKeyFromString(key, 24);
                m_symmetricAlgorithm.Mode = CipherMode.CBC;
				m_symmetricAlgorithm.Padding = PaddingMode.PKCS7;
				
                ICryptoTransform ct = m_symmetricAlgorithm.CreateDecryptor(m_symmetricAlgorithm.Key, m_symmetricAlgorithm.IV);
				MemoryStream ms = new MemoryStream();
				CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Write);
				cs.Write(buffer, 0, buffer.Length);
				// Padding is verified and removed here. A mismatched key or damaged ciphertext
				// throws, which is caught below.
				cs.FlushFinalBlock();
				cs.Close();
				return ms.ToArray();
			}
			catch (Exception ex)
			{
				// Decryption failures are reported and the caller receives null.
				TestHelper.OutputMsg(string.Format("[{0}]算法解密失败, 原因: {1}", this.EncryptType, ex.Message), true);
				return null;
			}
		}
	}
}
