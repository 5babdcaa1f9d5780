/*
 * Classifies result codes by bit 31: a code is an error when that bit is set, so every negative
 * value, such as Timeout (-1), is an error and OK (0) is not.
 */
namespace WelneTro.ProcessWatcher.Communication
{
	public static class PWResultCodeHelper
	{
		/// <summary>
		/// 错误编号掩码
		/// </summary>
		public const int ERROR_FIX = unchecked((int)0x80000000);

		/// <summary>
		/// 正确编号掩码
		/// </summary>
		public const int OK_FIX = 0;

		public static bool IsOK(this PWResultCode pwResultCode)
		{
			return !pwResultCode.IsError();
		}

		public static bool IsError(this PWResultCode pwResultCode)
		{
			return (pwResultCode & (PWResultCode)PWResultCodeHelper.ERROR_FIX) == (PWResultCode)PWResultCodeHelper.ERROR_FIX;
		}
	}
}
