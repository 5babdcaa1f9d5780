using System;
using System.Threading;

namespace WelneTro.Communication.Sockets.SAEA
{
    /// <summary>
    /// 高性能监听(SAEA)的异步结果, 由监听器设置完成状态, 可以重复使用
    /// </summary>
    public class HPAsyncResult : IAsyncResult
    {
        private bool m_isCompleted;
        private ManualResetEvent m_asyncWaitHandle;
        private object m_waitHandleLock = new object();

        /// <summary>
        /// 用户状态对象
        /// </summary>
        public object AsyncState { get; set; }

        /// <summary>
        /// 是否同步完成
        /// </summary>
        public bool CompletedSynchronously { get; set; }

        /// <summary>
        /// 是否已完成, 设置时同步等待句柄的状态
        /// </summary>
        public bool IsCompleted
        {
            get { return this.m_isCompleted; }
            set
            {
                lock (this.m_waitHandleLock)
                {
                    this.m_isCompleted = value;
                    if (this.m_asyncWaitHandle != null)
                    {
                        if (value) this.m_asyncWaitHandle.Set();
                        else this.m_asyncWaitHandle.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// 等待完成的句柄
        /// </summary>
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                lock (this.m_waitHandleLock)
                {
                    if (this.m_asyncWaitHandle == null)
                    {
                        this.m_asyncWaitHandle = new ManualResetEvent(this.m_isCompleted);
                    }
                    return this.m_asyncWaitHandle;
                }
            }
        }
    }
}
