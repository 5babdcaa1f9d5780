using System;

namespace WelneTro.Communication
{
    /// <summary>
    /// 发送带回调的请求消息包后, 等待应答时缓存的交互数据
    /// </summary>
    public class MessageBagInteractiveData<TMessageBagHead, TMessageBag>
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
    {
        /// <summary>
        /// 是否进行超时检查
        /// </summary>
        public bool ApplyTimeOut { get; set; }

        /// <summary>
        /// 超时时间间隔, 单位: 毫秒
        /// </summary>
        public int TimeOutInterval { get; set; }

        /// <summary>
        /// 发送请求的通讯控制器
        /// </summary>
        public Communicator<TMessageBagHead, TMessageBag> MessageBagRequester { get; set; }

        /// <summary>
        /// 请求时间(收到后续消息时会被刷新)
        /// </summary>
        public DateTime RequestTime { get; set; }

        /// <summary>
        /// 请求消息包
        /// </summary>
        public TMessageBag RequestMessageBag { get; set; }

        /// <summary>
        /// 应答回调
        /// </summary>
        public MessageBagResponseCallback<TMessageBagHead, TMessageBag> ResponseCallback { get; set; }

        /// <summary>
        /// 用户数据
        /// </summary>
        public object UserData { get; set; }
    }
}
