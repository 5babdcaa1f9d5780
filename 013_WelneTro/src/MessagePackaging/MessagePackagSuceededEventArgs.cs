using System;

namespace WelneTro.MessagePackaging
{
    /// <summary>
    /// 打包成功事件参数
    /// </summary>
    public class MessagePackagSuceededEventArgs<TMessageHead> : EventArgs
    {
        /// <summary>
        /// 校验通过的消息头
        /// </summary>
        public TMessageHead MessageHead { get; private set; }

        /// <summary>
        /// 不含校验码的消息体
        /// </summary>
        public byte[] BodyByteArray { get; private set; }

        /// <summary>
        /// 校验码
        /// </summary>
        public byte[] CheckCodeArray { get; private set; }

        /// <summary>
        /// 整个消息(消息头 + 消息体 + 校验码)
        /// </summary>
        public byte[] MessageDataArray { get; private set; }

        public MessagePackagSuceededEventArgs(TMessageHead messageHead, byte[] bodyByteArray, byte[] checkCodeArray, byte[] messageDataArray)
        {
            this.MessageHead = messageHead;
            this.BodyByteArray = bodyByteArray;
            this.CheckCodeArray = checkCodeArray;
            this.MessageDataArray = messageDataArray;
        }
    }
}
