/*
 * Defines result codes for setting requests, from an illegal-response value through success to
 * password and write-protect failures. Extension methods then classify a code and look up its text
 * through the multi-language service.
 */
using LanraBex.Message;

namespace LanraBex.Windows.Common
{
    public enum SettingErrorCode
    {
        ILLEGAL_RESPONSE = -1,
        FAILED = 0,
        SUCCESSED = 1,
        PWD_INCORRECT_OR_WRITE_PROTECTED = 1001,
        WRITE_PROTECTED = 1002,
        PWD_INCORRECT = 1003,
        NORMAL_FAILED = 10000
    }
}

namespace LanraBex.Windows
{
    public static class SettingErrorCodeExtensions
    {
        /// <summary>
        /// 是否为具体的失败原因(除成功以外已定义的错误码)，此时可用Services.GetText取得说明
        /// </summary>
        public static bool IsFailed(this LanraBex.Windows.Common.SettingErrorCode code)
        {
            // Undefined numeric values such as (SettingErrorCode)5 fail IsDefined and return
            // false, as does SUCCESSED; WRITE_PROTECTED returns true.
            return code != LanraBex.Windows.Common.SettingErrorCode.SUCCESSED && System.Enum.IsDefined(typeof(LanraBex.Windows.Common.SettingErrorCode), code);
        }

        /// <summary>
        /// 错误码的说明文本
        /// </summary>
        public static string GetText(this LanraBex.Windows.Common.SettingErrorCode code)
        {
            return WelneTro.Utility.MultiLanguage.Services.GetText(code);
        }
    }
}
