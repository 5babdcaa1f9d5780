/*
 * Defines the algorithm kinds and a registry that holds one shared instance per kind. The static
 * constructor scans this assembly by reflection. It creates each concrete BaseEncrypt subclass
 * that has a public parameterless constructor and files it under the kind its EncryptType reports.
 * Callers then fetch instances with TryGetEncrypt. The class also supplies the string-to-key
 * conversion that the symmetric subclasses use.
 */
using System;
using System.Text;
using System.Reflection;
using System.Collections.Generic;

namespace WelneTro.Encryption
{
	/// <summary>
	/// 加密类型
	/// </summary>
	public enum EncryptionType
	{
		None = 0,   			// 不加密
		DES = 1,    			// DES算法
		AES = 2,    			// AES算法
		TripleDES = 3,    		// TripleDES算法
	}
	
	/// <summary>
	/// 加密算法基类
	/// </summary>
	public abstract class BaseEncrypt
	{
		/// <summary>
		/// Maps each kind to one instance, which every caller of TryGetEncrypt shares.
		/// </summary>
		private static Dictionary<EncryptionType, BaseEncrypt> s_encryptionAlgorithm;
			
		/// <summary>
		/// 静态构造函数 获取所有支持的算法对象
		/// </summary>
		static BaseEncrypt()
		{
			s_encryptionAlgorithm = new Dictionary<EncryptionType, BaseEncrypt>();
			InitEncryptionAlgorithm();
		}
		
		/// <summary>
		/// 初始化加密算法对象
		/// </summary>
		private static void InitEncryptionAlgorithm()
		{
			Type baseType = typeof(BaseEncrypt);
			Type[] param = new Type[0];
			// Only types in the assembly that declares BaseEncrypt are considered.
			Type[] types = baseType.Assembly.GetTypes();
			
			try
			{
				foreach (var type in types)
				{
					// Skips the base itself, unrelated types and abstract ones such as
					// SymmetricEncrypt.
					if (baseType == type || !baseType.IsAssignableFrom(type) || type.IsAbstract)
					{
						continue;
					}
						
					// An empty type array selects the public parameterless instance constructor.
					// Types without one are skipped.
					ConstructorInfo constructor = type.GetConstructor(param);
					if (constructor == null)
					{
						continue;
					}
					
					BaseEncrypt encrypt = constructor.Invoke(null) as BaseEncrypt;
					if (encrypt == null)
					{
						continue;
					}
					
					// Add throws if two subclasses report the same kind. The catch below then ends
					// the whole scan, and types not yet visited stay unregistered.
					s_encryptionAlgorithm.Add(encrypt.EncryptType, encrypt);
				}
			}
			catch (Exception ex)
			{
				TestHelper.OutputMsg(string.Format("初始化加密算法失败, 原因: {0}", ex.Message), true);
			}
		}
		
		/// <summary>
		/// 尝试获取加密对象 
		/// </summary>
		/// <param name="encryptType">加密类型</param>
		/// <param name="encrypt">加密对象</param>
		/// <returns>是否找到指定的加密算法</returns>
		public static bool TryGetEncrypt(EncryptionType encryptType, out BaseEncrypt encrypt)
		{
			// Returns false with a null instance for None or any kind that has no registered
			// class.
			return s_encryptionAlgorithm.TryGetValue(encryptType, out encrypt);
		}
		
		/// <summary>
		/// 获取该算法的加密类型
		/// </summary>
		public virtual EncryptionType EncryptType
		{
			get
			{
				return EncryptionType.None;
			}
		}
		
		/// <summary>
		/// 根据约定的加密密钥生成用于算法的密钥
		/// </summary>
		/// <param name="key">加密密钥</param>
		/// <param name="length">生成算法密钥的长度</param>
		/// <returns>算法使用的密钥</returns>
		public byte[] GetAlgorithmKeyFromString(string key, int length)
		{
			// A null key throws here. Multi-byte UTF-8 characters count as several key bytes.
			byte[] byKey = Encoding.UTF8.GetBytes(key);
			byte[] bVal = new byte[length];
			
			// Copies min(key bytes, length). For example, "0123456789" with length 8 keeps
			// "01234567", and with length 16 it keeps all 10 bytes followed by 6 zero bytes.
			int count = byKey.Length >= bVal.Length ? bVal.Length : byKey.Length;
			
			Array.Copy(byKey, bVal, count);
			
			return bVal;
		}
		
		/// <summary>
		/// 加密方法
		/// </summary>
		/// <param name="buffer">明文</param>
		/// <param name="key">密钥</param>
		/// <returns>密文</returns>
		public virtual byte[] Encrypt(byte[] buffer, string key)
		{
			return null;
		}
		
		/// <summary>
		/// 解密方法
		/// </summary>
		/// <param name="buffer">密文</param>
		/// <param name="key">密钥</param>
		/// <returns>明文</returns>
		public virtual byte[] Decrypt(byte[] buffer, string key)
		{
			return null;
		}
	}
}
