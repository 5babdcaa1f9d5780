/*
 * Result codes in which bit 31 marks an error. OK is 0, and each error is ERROR_FIX OR a small
 * number. Timeout is -1, which has every bit set, so IsError also counts it as an error. Success,
 * NotFoundDTUOnline and WriteDTUMessageError are aliases sharing their targets' values.
 */
namespace LanraBex.GPRSDTUService.WSCommunication
{
    public enum WSResultCode
    {
        OK = 0,
        Timeout = -1,
        UnvalidMsg = WSResultCodeHelper.ERROR_FIX | 1,
        EncryptMsgFailed = WSResultCodeHelper.ERROR_FIX | 2,
        DecryptMsgFailed = WSResultCodeHelper.ERROR_FIX | 3,
        DeviceNotFound = WSResultCodeHelper.ERROR_FIX | 4,
        SendFailed = WSResultCodeHelper.ERROR_FIX | 5,
        ParseFailed = WSResultCodeHelper.ERROR_FIX | 6,
        Success = OK,
        NotFoundDTUOnline = DeviceNotFound,
        WriteDTUMessageError = SendFailed,
        WriteDTUMappingError = WSResultCodeHelper.ERROR_FIX | 7,
    }

    public static class WSResultCodeHelper
    {
        /// <summary>
        /// 1 &lt;&lt; 31 shifts into the sign bit, giving -2147483648.
        /// </summary>
        public const int ERROR_FIX = 1 << 31;
        public const int OK_FIX = 0;

        public static bool IsOK(this WSResultCode pwResultCode)
        {
            return !pwResultCode.IsError();
        }

        public static bool IsError(this WSResultCode pwResultCode)
        {
            // True whenever bit 31 is set, so any negative code counts as an error.
            return (pwResultCode & (WSResultCode)WSResultCodeHelper.ERROR_FIX) == (WSResultCode)WSResultCodeHelper.ERROR_FIX;
        }
    }
}
