/*
 * Runs a caller-supplied action on queued items one at a time, in the order they were added.
 * AddItem appends under a shared lock and then starts processing only if nothing is already in
 * progress. The busy flag and the list are both guarded by that lock. Each item stays at the head
 * of the list until its action finishes; it is then removed and the next one is started, and the
 * chain continues until the list is empty and the flag clears. In asynchronous mode each action is
 * posted to a synchronization context; otherwise it runs inline on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace WelneTro
{
    public class QueueExecuter<TItem>
    {
        /// <summary>
        /// 当前队列执行器是否启动异步方式执行项的操作
        /// </summary>
        public bool IsAsynDoAction { get; private set; }
        /// <summary>
        /// Pending items, where index 0 is the item currently being processed.
        /// </summary>
        private List<TItem> m_tItemList;
        public Action<TItem> ItemAction { get; private set; }
        /// <summary>
        /// 当前队列执行器是否正在执行项的操作
        /// </summary>
        private bool m_isDoingItemAction;
        /// <summary>
        /// Guards both the list and the busy flag; Monitor locks are re-entrant, so the nested
        /// locks taken along the chain on the same thread do not deadlock.
        /// </summary>
        private object m_tItemLock;

        public QueueExecuter(Action<TItem> itemAction, bool isAsynDoAction = true)
        {
            m_tItemList = new List<TItem>();
            this.ItemAction = itemAction;
            this.IsAsynDoAction = isAsynDoAction;
            m_isDoingItemAction = false;
            m_tItemLock = new object();
        }

        public void AddItem(TItem item)
        {
            lock (m_tItemLock)
            {
                TestHelper.OutputMsg("AddItem", true);
                this.m_tItemList.Add(item);
            }
            
            // Called after the add lock is released; it re-acquires the lock and rechecks the
            // flag, so concurrent adds start at most one chain.
            DoNextItemAction();
        }
        
        private void DoNextItemAction()
        {
            lock(m_tItemLock)
            {
                // 未处于做项的操作状态 且 有项(另一线程可能已在本次检查前加入了项), 则开始执行第一项操作
                if (!m_isDoingItemAction && this.m_tItemList.Count > 0)  // 此处解决由于PackageSuceeded加速打包回调中加消息时过快问题
                {
                    DoNextItemActionCore();
                }
            }
        }
        
        private void DoNextItemActionCore()
        {
            lock (m_tItemLock)
            {
                if (m_tItemList.Count > 0)
                {
                    // Set before dispatch so AddItem calls made while this item runs only enqueue
                    // and do not start a second chain.
                    m_isDoingItemAction = true;
                    var item = m_tItemList[0];
                    if (IsAsynDoAction)
                    {
                        DoItemActionAsyn(item, () =>
                            {
                                lock(m_tItemLock)  
                                {
                                    this.m_tItemList.RemoveAt(0);
                                }
                                DoNextItemActionCore();
                            });
                    }
                    else // 如目前设置了同步操作项
                    {
                        // The action runs while the lock is held, so another thread's AddItem
                        // waits until the whole queue is drained.
                        DoItemActionSyn(item);
                        this.m_tItemList.RemoveAt(0);
                        DoNextItemActionCore();
                    }
                }
                else
                {
                    m_isDoingItemAction = false;
                }
            }
        }
        
        /// <summary>
        /// 通过线程池方式异步执行项操作
        /// 1. 完成操作专用线程会释放资源到线程池中, 可供其他用途使用
        /// 2. 每次都使用不同的线程执行操作
        /// </summary>
        /// <param name="item">要执行操作的项</param>
        /// <param name="doneAction">执行完项操作之后做的操作</param>
        private void DoItemActionAsyn(TItem item, Action doneAction)
        {
            // If the calling thread has no context, a base SynchronizationContext is installed on
            // that thread, and its Post queues the callback to the thread pool.
            SynchronizationContext context = SynchronizationContext.Current;

            if (context == null)
            {
                /* Ensure there is a default synchronization context for this thread.  */
                context = new SynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(context);
            }
            context.Post(new SendOrPostCallback((object obj) =>
            {
                try
                {
                    if (this.ItemAction != null)
                    {
                        ItemAction(item);
                    }
                }
                catch (Exception exc)
                {
                    TestHelper.OutputMsg(string.Format("异步方式执行队列执行器中的项异常, 原因: {0}", exc.Message), true);
                }
                finally
                {
                    // Runs in finally so that a failing action still dequeues its item and starts
                    // the next one.
                    if (doneAction != null)
                    {
                        doneAction();
                    }
                }
            }), null);
        }

        private void DoItemActionSyn(TItem item)
        {
            try
            {
                if (this.ItemAction != null)
                {
                    ItemAction(item);
                }
            }
            catch (Exception exc)
            {
                TestHelper.OutputMsg(string.Format("同步方式执行队列执行器中的项异常, 原因: {0}", exc.Message), true);
            }
        }
    }
}
