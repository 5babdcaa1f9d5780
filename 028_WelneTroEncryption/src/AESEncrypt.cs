/*
 * Encrypts and decrypts byte arrays with AES-128 in CBC mode with PKCS7 padding, using the
 * Rijndael object that the base constructor obtains from InitAlgorithm and whose IV it sets from
 * InitIV. On every call the method reconfigures that one shared algorithm object and derives a
 * 16-byte key from the string key with GetAlgorithmKeyFromString. It then runs a single
 * TransformFinalBlock over the whole input. Exceptions are reported and turned into a null result
 * instead of being thrown.
 */
using System;
using System.Security.Cryptography;

namespace WelneTro.Encryption
{
	/// <summary>
	/// AES加密算法
	/// </summary>
	public class AESEncrypt : SymmetricEncrypt
	{
		/// <summary>
		/// 构造函数
		/// </summary>
		public AESEncrypt() : base()
		{
		}

		/// <summary>
		/// 获取该算法的加密类型
		/// </summary>
		public override EncryptionType EncryptType
		{
			get
			{
				return EncryptionType.AES;
			}
		}

		/// <summary>
		/// 生成AES加密算法对象
		/// </summary>
		/// <returns>AES算法对象</returns>
		protected override SymmetricAlgorithm InitAlgorithm()
		{
			return new RijndaelManaged();
        }

        /// <summary>
        /// 生成该算法的初始向量组
        /// </summary>
        /// <returns>初始向量组</returns>
        protected override byte[] InitIV()
        {
            byte[] initIV = new byte[16];
            // Takes at most the first 16 bytes of the shared vector. If that vector were shorter,
            // the remaining IV bytes would stay zero.
            Array.Copy(s_AlgorithmIV, initIV, s_AlgorithmIV.Length >= initIV.Length ? initIV.Length : s_AlgorithmIV.Length);
            return initIV;
        }

		/// <summary>
		/// AES加密
		/// </summary>
		/// <param name="data">明文流</param>
		/// <param name="key">加密密钥</param>
		/// <returns>密文流</returns>
		public override byte[] Encrypt(byte[] data, string key)
		{
			try
			{
				// Null or empty input is returned as given, so encrypting an empty array yields an
				// empty array and not a 16-byte padding block.
				if (data == null || data.Length == 0)
				{
					return data;
				}

				// The object is null only when InitAlgorithm returned null in the base
				// constructor.
				if (m_symmetricAlgorithm == null)
				{
					TestHelper.OutputMsg("算法对象引用为空", true);
					return null;
				}

                m_symmetricAlgorithm.Mode = CipherMode.CBC;
                m_symmetricAlgorithm.Padding = PaddingMode.PKCS7;
                m_symmetricAlgorithm.KeySize = 128;
                m_symmetricAlgorithm.BlockSize = 128;

				// A string key becomes exactly 16 bytes. For example, "abc" gives 61 62 63
				// followed by 13 zero bytes, and a 20-byte key loses its last 4 bytes.
				m_symmetricAlgorithm.Key = GetAlgorithmKeyFromString(key, 16);

				ICryptoTransform cryptoTransform = m_symmetricAlgorithm.CreateEncryptor(m_symmetricAlgorithm.Key, m_symmetricAlgorithm.IV);

                // The whole buffer goes through one call, and PKCS7 always adds padding. A 20-byte
                // input gives 32 bytes, and a 16-byte input also gives 32 because a full padding
                // block is appended.
                byte[] encData = cryptoTransform.TransformFinalBlock(data, 0, data.Length);
                return encData;
			}
			catch (Exception ex)
			{
                // This catches, for example, a null key from the UTF-8 conversion.
                TestHelper.OutputMsg(string.Format("[{0}]算法加密失败, 原因: {1}", this.EncryptType, ex.Message), true);
				return null;
			}
		}

		/// <summary>
		/// AES解密
		/// </summary>
		/// <param name="data">密文流</param>
		/// <param name="key">解密密钥</param>
		/// <returns>明文流</returns>
		public override byte[] Decrypt(byte[] data, string key)
		{
			try
			{
				if (data == null || data.Length == 0)
				{
					return data;
				}

				if (m_symmetricAlgorithm == null)
				{
					TestHelper.OutputMsg("算法对象引用为空", true);
					return null;
				}

                m_symmetricAlgorithm.Mode = CipherMode.CBC;
                m_symmetricAlgorithm.Padding = PaddingMode.PKCS7;
                m_symmetricAlgorithm.KeySize = 128;
                m_symmetricAlgorithm.BlockSize = 128;

                m_symmetricAlgorithm.Key = GetAlgorithmKeyFromString(key, 16);
                    
                ICryptoTransform cryptoTransform = m_symmetricAlgorithm.CreateDecryptor(m_symmetricAlgorithm.Key, m_symmetricAlgorithm.IV);

                // Padding is stripped here, so 32 bytes of ciphertext give at most 31 bytes of
                // plaintext. A wrong key or a length that is not a multiple of 16 throws, and the
                // catch below turns that into null.
                byte[] decData = cryptoTransform.TransformFinalBlock(data, 0, data.Length);
                return decData;
            }
			catch (Exception ex)
			{
                TestHelper.OutputMsg(string.Format("[{0}]算法解密失败, 原因: {1}", this.EncryptType, ex.Message), true);
				return null;
			}
		}
	}
}
