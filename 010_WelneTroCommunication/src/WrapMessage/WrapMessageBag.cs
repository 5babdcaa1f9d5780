/*
 * Represents one wrapped message whose body is a list of objects, encoded and decoded by a parser
 * looked up by message ID in the shared parser manager. ToBytes writes the head and then the body.
 * When the body is non-empty it patches the body length into the head, and it appends a check code
 * summed over all bytes written. FromBytes takes a fixed 16-byte head, checks the declared body
 * length against the remaining bytes, copies the body and lets ParseBody fill MessageData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelneTro.Encryption;
using WelneTro.Communication;
using System.IO;
using WelneTro.DataSerialization;

namespace WelneTro.Communication.WrapMessage
{
    /// <summary>
    /// LCIS包装通讯消息
    /// </summary>
    class WrapMessageBag : MessageBag<WrapMessageHead>
    {
        /// <summary>
        /// 通过消息头初始化
        /// </summary>
        public WrapMessageBag(WrapMessageHead pwMessageHead)
            : base(pwMessageHead)
        {
            // Starts as an empty list, so ParseBody has a list to fill and BodyToBytes gets a
            // non-null list from these constructors.
            MessageData = new List<Object>();
        }
        /// <summary>
        /// 通过消息ID初始化
        /// </summary>
        /// <param name="messageID">消息ID</param>
        public WrapMessageBag(int messageID)
            : this(new WrapMessageHead(messageID))
        {
        }
        #region 属性
        /// <summary>
        /// 消息数据列表
        /// </summary>
        public List<Object> MessageData { get; set; }
        #endregion
        #region 方法
        /// <summary>
        /// 将消息包体转换为字节数组
        /// </summary>
        /// <returns></returns>
        public override byte[] BodyToBytes()
        {
            WrapMessageBagParserManager parserManager = WrapMessageBagParserManager.SingleInstance;
            IWrapMessageBagParser parser = null;

            // The stream stays empty unless IsSucceeded is true, so an unsuccessful message
            // encodes a zero-length body.
            MemoryStream dataMemoryStream = new MemoryStream();
            if (IsSucceeded)
            {
                if (parserManager.TryGetMsgParser(MessageBagHead.MsgID, out parser))
                {
                    parser.BodyToBytes(dataMemoryStream, MessageData);
                }
                else
                {
                    // A message ID with no registered parser throws; for ID 0x1A2B the message
                    // shows (0x1A2B).
                    throw new ArgumentException(string.Format("没找到指定的消息解析器(0x{0:X})", MessageBagHead.MsgID));
                }
            }
            return dataMemoryStream.ToArray();
        }
        /// <summary>
        /// 解析字节数组并填充包体数据
        /// </summary>
        /// <param name="bodyByteArray">字节数组</param>
        public override void ParseBody(byte[] bodyByteArray)
        {
            // Unsuccessful messages leave MessageData untouched and ignore the bytes.
            if (IsSucceeded)
            {
                WrapMessageBagParserManager parserManager = WrapMessageBagParserManager.SingleInstance;
                IWrapMessageBagParser parser = null;
                if (parserManager.TryGetMsgParser(MessageBagHead.MsgID, out parser))
                {
                    int parsedLength = 0;
                    // The parser reads the body starting from offset zero and appends the decoded
                    // values to MessageData.
                    parser.ParseBody(MessageData, bodyByteArray, ref parsedLength);
                }
                else
                {
                    throw new ArgumentException(string.Format("没找到指定的消息解析器(0x{0:X})", MessageBagHead.MsgID));
                }
            }
        }
        /// <summary>
        /// 转换为字节数组
        /// </summary>
        /// <returns></returns>
        public override byte[] ToBytes()
        {
            // The body is built first because its length must be patched into the head bytes that
            // are already written.
            byte[] bodyByteArray = BodyToBytes();
            MemoryStream packageMemoryStream = new MemoryStream();
            packageMemoryStream.WriteObject(MessageBagHead.ToBytes());
            packageMemoryStream.WriteObject(bodyByteArray);
            // 设置消息包体长度
            if (bodyByteArray.Length > 0)
            {
                // Seeks back to BodyLengthOffSet, overwrites the length field, then returns to the
                // end so the check code is appended. Example: a 12-byte body rewrites the length
                // field with 12. An empty body leaves whatever length the head already held.
                packageMemoryStream.Seek(MessageBagHead.BodyLengthOffSet, SeekOrigin.Begin);
                packageMemoryStream.WriteObject(bodyByteArray.Length);
                packageMemoryStream.Seek(0, SeekOrigin.End);
            }
            // 设置校验码
            uint checkCode = Communication.CheckCodeAlgorithm.CheckCodeAlgorithmHelper.Sum(packageMemoryStream.ToArray());
            packageMemoryStream.WriteObject(checkCode);
            return packageMemoryStream.ToArray();
        }
        /// <summary>
        /// 从字节数据解析出一个消息包
        /// </summary>
        /// <param name="lcisMsgBagData">字节数据</param>
        /// <returns>消息包</returns>
        public static WrapMessageBag FromBytes(byte[] lcisMsgBagData)
        {
            WrapMessageBag msgBag = null;
            try
            {
                // Null input or input shorter than 20 bytes returns null without logging.
                if (lcisMsgBagData != null && lcisMsgBagData.Length >= 20)
                {
                    WrapMessageHead msgHead;
                    int index = 0;
                    // The head is always the first 16 bytes; if WrapMessageHead.ParseHead returns
                    // null, the result is null too.
                    byte[] headBuf = new byte[16];
                    byte[] bodyBuf;
                    Buffer.BlockCopy(lcisMsgBagData, index, headBuf, 0, headBuf.Length);
                    index += headBuf.Length;
                    msgHead = WrapMessageHead.ParseHead(headBuf);
                    if (msgHead != null)
                    {
                        long bodyLength = msgHead.BodyLength;
                        // Rejects a negative length or one larger than the bytes after the head.
                        // Example: 40 input bytes leave 24 after the head, so a declared length of
                        // 30 is rejected and 20 is accepted. Bytes after the body are not
                        // inspected here.
                        if (bodyLength < 0 || bodyLength > lcisMsgBagData.Length - index)
                        {
                            TestHelper.OutputMsg(string.Format("从字节数组中转换出消息失败, 原因: 包体长度({0})与数据长度({1})不符", bodyLength, lcisMsgBagData.Length), true);
                            return null;
                        }
                        // The cast to int cannot overflow, because bodyLength is already bounded
                        // by the array length.
                        bodyBuf = new byte[(int)bodyLength];
                        Buffer.BlockCopy(lcisMsgBagData, index, bodyBuf, 0, bodyBuf.Length);
                        index += bodyBuf.Length;
                        msgBag = new WrapMessageBag(msgHead);
                        // If ParseBody throws, the catch below logs it, and the bag created on the
                        // previous line is still returned with whatever MessageData holds.
                        msgBag.ParseBody(bodyBuf);
                    }
                }
            }
            catch (Exception e)
            {
                TestHelper.OutputMsg(string.Format("从字节数组中转换出消息失败, 原因: {0}", e.Message), true);
            }
            return msgBag;
        }
        #endregion
    }
}
