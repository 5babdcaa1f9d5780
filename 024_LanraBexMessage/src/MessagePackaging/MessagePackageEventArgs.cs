using System;

namespace LanraBex.Message.MessagePackaging
{
    /// <summary>
    /// 消息打包失败事件参数
    /// </summary>
    public class MessagePackageEventArgs : EventArgs
    {
        /// <summary>
        /// 失败原因
        /// </summary>
        public string PackageLog { get; private set; }

        /// <summary>
        /// 错误代码
        /// </summary>
        public int ErrorCode { get; private set; }

        public MessagePackageEventArgs(string packageLog, int errorCode)
        {
            PackageLog = packageLog;
            ErrorCode = errorCode;
        }
    }
}
