using System;

namespace WelneTro.MessagePackaging
{
    /// <summary>
    /// 打包失败事件参数
    /// </summary>
    public class MessagePackageEventArgs : EventArgs
    {
        /// <summary>
        /// 打包日志(失败原因)
        /// </summary>
        public string PackageLog { get; private set; }

        /// <summary>
        /// 错误码
        /// </summary>
        public int ErrorCode { get; private set; }

        public MessagePackageEventArgs(string packageLog, int errorCode)
        {
            this.PackageLog = packageLog;
            this.ErrorCode = errorCode;
        }
    }
}
