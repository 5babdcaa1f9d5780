using System;
using WelneTro.DataSerialization;
using WelneTro.MessagePackaging;
using WelneTro.Communication.CheckCodeAlgorithm;

namespace WelneTro.Communication.WrapMessage
{
    /// <summary>
    /// 包装协议处理器: 把TMessageBag包装在包装协议消息(0x00010001)里发送, 并解包收到的包装协议消息;
    /// 保活消息(0x00010002)只包含发送时间, 不包含内部消息
    /// </summary>
    internal class WrapMessageHandler<TMessageBagHead, TMessageBag>
        where TMessageBagHead : MessageBagHead
        where TMessageBag : MessageBag<TMessageBagHead>
    {
        /// <summary>
        /// 包装内部消息包的消息ID
        /// </summary>
        public const int WRAP_MSG_ID = 0x00010001;
        /// <summary>
        /// 保活消息的消息ID
        /// </summary>
        public const int ALIVE_MSG_ID = 0x00010002;

        //包装协议的打包器
        private MessagePackager<WrapMessageHead> m_messagePackager;

        /// <summary>
        /// 收到一个包装协议消息包
        /// </summary>
        public event EventHandler<MessageBagEventArgs<WrapMessageHead, WrapMessageBag>> MessageBagReceived;

        /// <summary>
        /// 解析包装协议消息包失败
        /// </summary>
        public event EventHandler<EventArgs> MessageBagParsedFailed;

        public WrapMessageHandler()
        {
            this.m_messagePackager = new MessagePackager<WrapMessageHead>(WrapMessageHead.MSG_HEAD_LENGTH, WrapMessageHead.CHECK_CODE_LENGTH, CheckCodePosition.End);
            this.m_messagePackager.ProtocolPackaging = "包装协议";
            this.m_messagePackager.HeadChecker = WrapMessageHead.ParseHead;
            this.m_messagePackager.BodyLengthParser = (msgHead) =>
            {
                int length = 0;
                // 包体长度包括尾部的校验码
                if (msgHead != null) length = msgHead.BodyLength + WrapMessageHead.CHECK_CODE_LENGTH;
                return length;
            };
            this.m_messagePackager.MessageChecker = (messageBytes, checkCodeBytes) =>
            {
                bool checkOK = false;
                if (messageBytes != null && messageBytes.Length >= WrapMessageHead.MSG_HEAD_LENGTH
                    && checkCodeBytes != null && checkCodeBytes.Length == WrapMessageHead.CHECK_CODE_LENGTH)
                {
                    int offSet = 0;
                    checkOK = CheckCodeAlgorithmHelper.Sum(messageBytes) == BaseParseUtility.ReadUInt32(checkCodeBytes, ref offSet);
                }
                return checkOK;
            };
            this.m_messagePackager.PackageSucceeded += new EventHandler<MessagePackagSuceededEventArgs<WrapMessageHead>>(m_messagePackager_PackageSucceeded);
            this.m_messagePackager.PackageFailed += new EventHandler<MessagePackageEventArgs>(m_messagePackager_PackageFailed);
        }

        private void m_messagePackager_PackageSucceeded(object sender, MessagePackagSuceededEventArgs<WrapMessageHead> e)
        {
            WrapMessageBag wrapMessageBag = null;
            try
            {
                wrapMessageBag = new WrapMessageBag(e.MessageHead);
                wrapMessageBag.ParseBody(e.BodyByteArray);
            }
            catch (Exception ex)
            {
                wrapMessageBag = null;
                TestHelper.OutputMsg(string.Format("解析包装协议消息包失败, 原因: {0}", ex.Message), true);
            }

            if (wrapMessageBag != null)
            {
                var handler = this.MessageBagReceived;
                if (handler != null)
                {
                    handler(this, new MessageBagEventArgs<WrapMessageHead, WrapMessageBag>(wrapMessageBag));
                }
            }
            else
            {
                this.OnMessageBagParsedFailed();
            }
        }

        private void m_messagePackager_PackageFailed(object sender, MessagePackageEventArgs e)
        {
            TestHelper.OutputMsg(e.PackageLog, true);
            this.OnMessageBagParsedFailed();
        }

        private void OnMessageBagParsedFailed()
        {
            var handler = this.MessageBagParsedFailed;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// 接收对端的数据, 组包后引发MessageBagReceived事件
        /// </summary>
        /// <param name="data">数据</param>
        public void ReceiveDataFromRemote(byte[] data)
        {
            this.m_messagePackager.PackageMessage(data);
        }

        /// <summary>
        /// 把消息包包装成包装协议消息包
        /// </summary>
        /// <param name="messageBag">消息包</param>
        /// <param name="wrapMessageBag">包装协议消息包</param>
        /// <returns>是否成功</returns>
        public bool TryWrapTMessageBag(TMessageBag messageBag, out WrapMessageBag wrapMessageBag)
        {
            wrapMessageBag = null;
            try
            {
                if (messageBag != null)
                {
                    byte[] data = messageBag.ToBytes();
                    if (data != null && data.Length > 0)
                    {
                        wrapMessageBag = new WrapMessageBag(WRAP_MSG_ID);
                        wrapMessageBag.MessageData.Add(data);
                    }
                }
            }
            catch (Exception ex)
            {
                wrapMessageBag = null;
                TestHelper.OutputMsg(string.Format("包装消息包({0})失败, 原因: {1}", messageBag, ex.Message), true);
            }
            return wrapMessageBag != null;
        }

        /// <summary>
        /// 从包装协议消息包中取出内部消息包的数据, 保活等不包含内部消息包的消息返回false
        /// </summary>
        /// <param name="wrapMessageBag">包装协议消息包</param>
        /// <param name="data">内部消息包的数据</param>
        /// <returns>是否包含内部消息包</returns>
        public bool TryUnwrapTMessageBag(WrapMessageBag wrapMessageBag, out byte[] data)
        {
            data = null;
            if (wrapMessageBag != null
                && wrapMessageBag.MessageBagHead.MsgID == WRAP_MSG_ID
                && wrapMessageBag.MessageData.Count > 0)
            {
                data = wrapMessageBag.MessageData[0] as byte[];
            }
            return data != null;
        }

        /// <summary>
        /// 新建一个保活消息包
        /// </summary>
        /// <returns>保活消息包</returns>
        public WrapMessageBag NewAlvieWrapMessageBag()
        {
            WrapMessageBag wrapMessageBag = new WrapMessageBag(ALIVE_MSG_ID);
            wrapMessageBag.MessageData.Add(DateTime.Now);
            return wrapMessageBag;
        }
    }
}
