using System;

namespace WelneTro.Common
{
    /// <summary>
    /// 事件触发辅助方法
    /// </summary>
    public static class EventHandlerExtension
    {
        /// <summary>
        /// 有订阅者时才触发事件
        /// </summary>
        public static void InvokeSafty<T>(this EventHandler<T> handler, object sender, T e) where T : EventArgs
        {
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
