namespace LanraBex.GPRSDTUService.DTUCommunication
{
    /// <summary>
    /// 代码code帮助类
    /// </summary>
    public static class DTUResultCodeHelper
    {
        /// <summary>
        /// 错误码的修正
        /// </summary>
        public const int ERROR_FIX = unchecked((int)0x80000000);

        /// <summary>
        /// 成功码的修正
        /// </summary>
        public const int OK_FIX = (int)0x00000000;

        /// <summary>
        /// 判断当前操作是不是成功了
        /// </summary>
        /// <param name="pwResultCode">被判断的code</param>
        /// <returns>bool值</returns>
        public static bool IsOK(this DTUResultCode pwResultCode)
        {
            // Any code without the top bit set counts as success, including codes not defined in
            // the enum.
            return !pwResultCode.IsError();
        }

        /// <summary>
        /// 判断当前操作是不是不成功的
        /// </summary>
        /// <param name="pwResultCode">被判断的code</param>
        /// <returns>bool值</returns>
        public static bool IsError(this DTUResultCode pwResultCode)
        {
            // Only the top bit decides failure; the lower 31 bits can hold any detail.
            return (pwResultCode & ((DTUResultCode)ERROR_FIX)) == ((DTUResultCode)ERROR_FIX);
        }
    }
}
