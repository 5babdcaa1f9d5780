using System.Collections.Generic;

namespace WelneTro.Communication.Sockets.SAEA
{
    /// <summary>
    /// Socket的IO令牌池
    /// </summary>
    public class SocketIOTokenPool
    {
        /// <summary>
        /// 空闲的令牌
        /// </summary>
        private Stack<SocketIOToken> m_pool = new Stack<SocketIOToken>();
        /// <summary>
        /// 己创建的令牌数量
        /// </summary>
        private int m_createdCount;
        /// <summary>
        /// 最多创建的令牌数量
        /// </summary>
        private int m_maxCount;

        /// <summary>
        /// 空闲的令牌数量
        /// </summary>
        public int TokenCount
        {
            get
            {
                lock (this.m_pool)
                {
                    return this.m_pool.Count;
                }
            }
        }

        /// <summary>
        /// 己创建的令牌是否达到最大数量
        /// </summary>
        public bool IsFullCapacity
        {
            get
            {
                lock (this.m_pool)
                {
                    return this.m_createdCount >= this.m_maxCount;
                }
            }
        }

        /// <summary>
        /// 初始化令牌池
        /// </summary>
        /// <param name="initCount">初始的令牌数量</param>
        /// <param name="maxCount">最多创建的令牌数量</param>
        public void InitPool(int initCount, int maxCount)
        {
            lock (this.m_pool)
            {
                this.m_pool.Clear();
                this.m_createdCount = 0;
                this.m_maxCount = maxCount;
            }
            this.ExpandPool(initCount);
        }

        /// <summary>
        /// 扩充令牌池, 总数不超过最大数量
        /// </summary>
        /// <param name="increment">增加的数量</param>
        public void ExpandPool(int increment)
        {
            lock (this.m_pool)
            {
                for (int i = 0; i < increment && this.m_createdCount < this.m_maxCount; i++)
                {
                    this.m_pool.Push(new SocketIOToken());
                    this.m_createdCount++;
                }
            }
        }

        /// <summary>
        /// 取出一个令牌, 没有空闲令牌时返回null
        /// </summary>
        public SocketIOToken Pop()
        {
            lock (this.m_pool)
            {
                return this.m_pool.Count > 0 ? this.m_pool.Pop() : null;
            }
        }

        /// <summary>
        /// 归还令牌, 归还前清空令牌的缓冲区
        /// </summary>
        /// <param name="token">令牌</param>
        public void Push(SocketIOToken token)
        {
            if (token != null)
            {
                token.Reset();
                lock (this.m_pool)
                {
                    this.m_pool.Push(token);
                }
            }
        }

        /// <summary>
        /// 清空令牌池
        /// </summary>
        public void ClearPool()
        {
            lock (this.m_pool)
            {
                foreach (var token in this.m_pool)
                {
                    token.SendAsyncEventArgs.Dispose();
                    token.ReceiveAsyncEventArgs.Dispose();
                }
                this.m_pool.Clear();
                this.m_createdCount = 0;
            }
        }
    }
}
