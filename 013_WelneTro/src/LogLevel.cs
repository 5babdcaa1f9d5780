/*
 * Log severities ranked ascending from Debug (0) to Fatal (4).
 */
namespace WelneTro
{
    /// <summary>
    /// 日志级别
    /// </summary>
    public enum LogLevel
    {
        Debug = 0x0,
        Info = 0x1,
        Warn = 0x2,
        Error = 0x3,
        Fatal = 0x4,
    }
}
