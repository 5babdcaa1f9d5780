using System;

namespace WelneTro.Communication.SSLs.Events
{
    /// <summary>
    /// 在端口上开始监听完成的事件参数
    /// </summary>
    public class ListenOnPortEventArgs : EventArgs
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="port">监听的端口</param>
        /// <param name="result">是否监听成功</param>
        public ListenOnPortEventArgs(int port, bool result)
        {
            Port = port;
            Result = result;
        }

        /// <summary>
        /// 监听的端口
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// 是否监听成功
        /// </summary>
        public bool Result { get; private set; }
    }
}
