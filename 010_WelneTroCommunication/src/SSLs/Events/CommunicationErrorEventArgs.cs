using System;

namespace WelneTro.Communication.SSLs.Events
{
    /// <summary>
    /// 底层套接字出错的事件参数
    /// </summary>
    public class CommunicationErrorEventArgs : EventArgs
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="errorSource">出错的操作(底层套接字报告的来源)</param>
        /// <param name="errorCode">错误码</param>
        public CommunicationErrorEventArgs(int errorSource, int errorCode)
        {
            ErrorSource = errorSource;
            ErrorCode = errorCode;
        }

        /// <summary>
        /// 出错的操作
        /// </summary>
        public int ErrorSource { get; private set; }

        /// <summary>
        /// 错误码
        /// </summary>
        public int ErrorCode { get; private set; }
    }
}
