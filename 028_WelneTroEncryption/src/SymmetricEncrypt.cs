using System.Text;
using System.Security.Cryptography;

namespace WelneTro.Encryption
{
	/// <summary>
	/// 对称加密算法基类
	/// </summary>
	public abstract class SymmetricEncrypt : BaseEncrypt
	{
		/// <summary>
		/// 算法使用的向量
		/// </summary>
		protected static byte[] s_AlgorithmIV = Encoding.UTF8.GetBytes("C5DA0C66-2DB8-4BC4-BD43-94938A9659DF");

		/// <summary>
		/// 算法对象
		/// </summary>
        protected SymmetricAlgorithm m_symmetricAlgorithm;

		/// <summary>
		/// 构造函数 初始化对称算法对象及向量
		/// </summary>
		public SymmetricEncrypt()
		{
			// These virtual calls run the subclass overrides before the subclass constructor body
			// runs. Overrides must not rely on subclass instance fields.
			m_symmetricAlgorithm = InitAlgorithm();
			if (m_symmetricAlgorithm != null)
			{
                // The IV is set only here, and every later Encrypt and Decrypt call reuses it.
                m_symmetricAlgorithm.IV = InitIV();
			}		
		}
		
		/// <summary>
		/// 初始化该类算法对象
		/// </summary>
		/// <returns>算法对象</returns>
		protected virtual SymmetricAlgorithm InitAlgorithm()
		{
			return null;
		}
		
		/// <summary>
		/// 初始化该类算法的向量组
		/// </summary>
		/// <returns>向量组</returns>
		protected virtual byte[] InitIV()
		{
			return null;
		}
	}
}
