/*
 * Reassembles framed messages from a byte stream that arrives in arbitrary chunks, using a
 * two-phase state machine: bytes first fill a fixed-size header buffer, then a body whose length
 * comes from the parsed header. HeadChecker turns the header bytes into a head object and
 * BodyLengthParser gives the body length including any check code, so both must be set before data
 * arrives. When a body is complete, the check code is cut from its start or end and verified over
 * header plus payload with MessageChecker or the built-in byte sum, then PackageSucceeded is
 * raised. Any failure raises PackageFailed, drops the rest of the chunk and returns to header
 * reading. Progress is kept between calls, so one instance must be fed a single stream's bytes in
 * order.
 */
using System;
using System.Linq;

namespace LanraBex.Message.MessagePackaging
{
    /// <summary>
    /// 消息打包器
    /// </summary>
    /// <typeparam name="TMessageHead">消息头的类型，为一个类</typeparam>
    public class MessagePackager<TMessageHead> where TMessageHead : class
    {
        #region 私有变量

        /// <summary>
        /// 已读取字节数
        /// </summary>
        private int m_bytesCountRead = 0;

        /// <summary>
        /// 消息头
        /// </summary>
        private TMessageHead m_messageHead;

        #endregion

        #region 属性

        /// <summary>
        /// 消息头字节数组
        /// </summary>
        public byte[] HeadArray
        {
            get;
            private set;
        }

        /// <summary>
        /// 消息体字节数组（”消息体数据长度“为长度）
        /// </summary>
        public byte[] BodyArray
        {
            get;
            private set;
        }

        /// <summary>
        /// 消息头长度
        /// </summary>
        public int HeadLength
        {
            get;
            private set;
        }

        /// <summary>
        /// 消息体长度
        /// </summary>
        public int BodyLength
        {
            get;
            private set;
        }

        /// <summary>
        /// 校验码长度（不允许超过4个字节）
        /// </summary>
        public int CheckCodeLength
        {
            get;
            private set;
        }

        /// <summary>
        /// 用于记录是否在读取消息头
        /// </summary>
        public bool IsHeadReading
        {
            get;
            private set;
        }

        /// <summary>
        /// 用于记录是否读取消息体
        /// </summary>
        public bool IsBodyReading
        {
            get;
            private set;
        }

        /// <summary>
        /// 校验码在数据包中的位置：起始处或结尾处
        /// </summary>
        public CheckCodePosition CheckCodeOrigin
        {
            get;
            private set;
        }

        #region 通过自定义方法校验消息的属性

        /// <summary>
        /// 通过自定义方法校验消息包
        /// </summary>
        public Func<byte[], byte[], bool> MessageChecker { get; set; }

        /// <summary>
        /// 通过自定义方法校验消息头
        /// </summary>
        public Func<byte[], TMessageHead> HeadChecker { get; set; }

        /// <summary>
        /// 通过自定义方法得到消息体的长度
        /// </summary>
        public Func<TMessageHead, int> BodyLengthParser { get; set; }

        #endregion

        #endregion

        #region 事件

        #region 打包失败事件

        /// <summary>
        /// 消息打包失败事件
        /// </summary>
        public event EventHandler<MessagePackageEventArgs> PackageFailed;

        /// <summary>
        /// 引发打包失败事件
        /// </summary>
        /// <param name="e">打包失败事件参数</param>
        private void OnPackageFailed(MessagePackageEventArgs e)
        {
            if (PackageFailed != null)
            {
                PackageFailed(this, e);
            }
        }

        #endregion

        #region 打包成功事件

        /// <summary>
        /// 消息打包成功事件
        /// </summary>
        public event EventHandler<MessagePackagSuceededEventArgs<TMessageHead>> PackageSucceeded;

        /// <summary>
        /// 引发打包成功事件
        /// </summary>
        /// <param name="e">打包成功事件参数</param>
        private void OnPackageSucceeded(MessagePackagSuceededEventArgs<TMessageHead> e)
        {
            if (PackageSucceeded != null)
            {
                PackageSucceeded(this, e);
            }
        }

        #endregion

        #endregion

        #region 构造函数  MessagePackager(headLength, checkCodeLength = 0, checkCodePosition = CheckCodePosition.End)

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="headLength">消息头长度</param>
        /// <param name="checkCodeLength">可选参数，校验码长度，不允许超过4个字节</param>
        /// <param name="checkCodePosition">可选参数，校验码位置，枚举CheckCodePosition.Start开始处，CheckCodePosition.End结尾处</param>
        public MessagePackager(int headLength, int checkCodeLength = 0, CheckCodePosition checkCodePosition = CheckCodePosition.End)
        {
            // Starts in header phase. With the default check code length 0 no bytes are stripped
            // and no check is run.
            HeadLength = headLength;
            // Allocated once and overwritten by every header, so a HeadChecker must copy out what
            // it needs rather than keep the array.
            HeadArray = new byte[HeadLength];
            CheckCodeLength = checkCodeLength;
            CheckCodeOrigin = checkCodePosition;

            IsHeadReading = true;
            IsBodyReading = false;
        }

        #endregion

        #region 打包 PackageMessage(messageByteArray)

        /// <summary>
        /// 打包消息
        /// </summary>
        /// <param name="messageByteArray">消息包字节流</param>
        public void PackageMessage(byte[] messageByteArray)
        {
            try
            {
                if (messageByteArray != null && messageByteArray.Length > 0)
                {
                    // m_bytesCountRead carries progress across calls, while startReadPos tracks
                    // how much of this chunk is consumed; both phases can run in one call.
                    int mBytesCount = messageByteArray.Length;
                    int startReadPos = 0;

                    int mBytesCountWillRead;    //仅用于在消息头和消息体读取时使用

                    #region **如果是读取消息头的状态：
                    if (IsHeadReading)
                    {
                        // Copies only what the header still needs. Example: HeadLength 24 with 20
                        // bytes already read and a 10-byte chunk copies 4 bytes, leaving
                        // startReadPos at 4 and 6 bytes for the body phase.
                        mBytesCountWillRead = Math.Min(HeadLength - m_bytesCountRead, mBytesCount - startReadPos);

                        #region 读取字节操作
                        if (mBytesCountWillRead > 0)
                        {
                            Buffer.BlockCopy(messageByteArray, startReadPos, HeadArray, m_bytesCountRead, mBytesCountWillRead);
                            startReadPos = startReadPos + mBytesCountWillRead;
                            m_bytesCountRead = m_bytesCountRead + mBytesCountWillRead;
                        }
                        else if (mBytesCountWillRead < 0)
                        {
                            #region 读取字节数为负的情况

                            RaisePackageFailed("读取字节数为负(发生在打包消息头时)");

                            return;

                            #endregion
                        }
                        #endregion

                        #region 读取消息头已经完成的情况
                        if (m_bytesCountRead == HeadLength)
                        {
                            // The same counter is reused for the body, so it restarts at zero
                            // here.
                            m_bytesCountRead = 0;
                            // Clearing the previous head means that with no HeadChecker set every
                            // header ends in failure.
                            m_messageHead = null;
                            {
                                #region 用于校验消息头，转化为消息头结构体的必要匿名方法
                                if (HeadChecker != null)
                                {
                                    m_messageHead = HeadChecker(HeadArray);
                                }

                                #endregion

                                if(m_messageHead==null)
                                {
                                    RaisePackageFailed("校验消息头失败");
                                    return;
                                }

                                #region 得到消息体长度，并初始化消息体相关属性
                                if (BodyLengthParser != null)
                                {
                                    BodyLength = BodyLengthParser(m_messageHead);
                                    // Rejects lengths that cannot hold the check code; with
                                    // CheckCodeLength 4, a parsed length of 3 fails here.
                                    if (BodyLength < 0 || BodyLength < CheckCodeLength)
                                    {
                                        RaisePackageFailed("消息体长度无效");
                                        return;
                                    }
                                    // A fresh empty buffer per message means an array handed to an
                                    // earlier PackageSucceeded handler is never written again; it
                                    // grows as body bytes arrive.
                                    BodyArray = new byte[0];
                                    IsHeadReading = false;
                                }
                                else
                                {
                                    RaisePackageFailed("未设置消息体长度解析器");

                                    return;
                                }
                                #endregion
                            }
                        }
                        #endregion
                        else if (m_bytesCountRead > HeadLength)
                        {
                            #region 消息头读取数据过多

                            RaisePackageFailed("消息头读取了太多数据");

                            return;

                            #endregion
                        }
                    }
                    #endregion

                    #region **如果不是读取消息头的状态（意味着消息头已经成功读取）：
                    // Runs when bytes remain in the chunk, or when the body is empty so a
                    // header-only message completes even if the header used up the whole chunk.
                    if (!IsHeadReading && (mBytesCount > startReadPos || BodyLength == 0))
                    {
                        // Same clamp as for the header: the smaller of the body bytes still
                        // missing and the bytes left in the chunk.
                        mBytesCountWillRead = Math.Min(BodyLength - m_bytesCountRead, mBytesCount - startReadPos);

                        #region 读取消息体未读数据大于0时
                        // For BodyLength 0 the copy is zero bytes and the completion test below
                        // passes at once.
                        if (mBytesCountWillRead > 0 || BodyLength == 0)
                        {
                            #region 读取字节操作
                            // Grows BodyArray before the copy so the write at offset
                            // m_bytesCountRead fits.
                            EnsureBodyCapacity(m_bytesCountRead + mBytesCountWillRead);
                            Buffer.BlockCopy(messageByteArray, startReadPos, BodyArray, m_bytesCountRead, mBytesCountWillRead);
                            startReadPos = startReadPos + mBytesCountWillRead;
                            m_bytesCountRead = m_bytesCountRead + mBytesCountWillRead;
                            #endregion

                            // Because growth never exceeds BodyLength, BodyArray is exactly
                            // BodyLength long once this holds.
                            if (BodyLength == m_bytesCountRead)
                            {
                                #region 消息包要读取的字节数已经完成后的操作

                                bool checkResult = true;
                                byte[] messageArrayWillSend;
                                byte[] checkCodeArray = new byte[0];
                                byte[] archiveBody;

                                #region 拷贝和去掉校验码的操作


                                // Splits the check code off the body. Example: BodyLength 14,
                                // CheckCodeLength 4: with End the payload is bytes 0–9 and the
                                // code bytes 10–13; with Start the code is bytes 0–3 and the
                                // payload bytes 4–13.
                                if (CheckCodeLength > 0)
                                {
                                    int archiveBodyLength = (BodyLength - CheckCodeLength);

                                    archiveBody = new byte[archiveBodyLength];

                                    if (CheckCodeOrigin == CheckCodePosition.Start)
                                    {
                                        Buffer.BlockCopy(BodyArray, CheckCodeLength, archiveBody, 0, archiveBodyLength);
                                    }
                                    else
                                    {
                                        Buffer.BlockCopy(BodyArray, 0, archiveBody, 0, archiveBodyLength);
                                    }
                                }
                                else
                                {
                                    // Without a check code the whole buffer is the payload and
                                    // checkResult stays true, so no verification happens.
                                    archiveBody = BodyArray;
                                }

                                #endregion

                                #region 进行校验的代码
                                if (CheckCodeLength > 0 && BodyLength >= CheckCodeLength)
                                {
                                    int archiveBodyLength = (BodyLength - CheckCodeLength);

                                    checkCodeArray = new byte[CheckCodeLength];
                                    // The checked data is the header followed by the payload, e.g.
                                    // 24 + 10 = 34 bytes; the check code itself is excluded.
                                    messageArrayWillSend = new byte[HeadLength + archiveBodyLength];

                                    #region 提取出校验码
                                    if (CheckCodeOrigin == CheckCodePosition.Start)
                                    {
                                        Buffer.BlockCopy(BodyArray, 0, checkCodeArray, 0, CheckCodeLength);
                                    }
                                    else
                                    {
                                        Buffer.BlockCopy(BodyArray, archiveBodyLength, checkCodeArray, 0, CheckCodeLength);
                                    }
                                    #endregion

                                    #region 合并消息头和消息体，进行消息校验
                                    Buffer.BlockCopy(HeadArray, 0, messageArrayWillSend, 0, HeadArray.Length);
                                    if (archiveBody.Length > 0)
                                    {
                                        Buffer.BlockCopy(archiveBody, 0, messageArrayWillSend, HeadArray.Length, archiveBodyLength);
                                    }
                                    // A custom MessageChecker replaces the byte sum entirely and
                                    // receives the same two arrays.
                                    if (MessageChecker != null)
                                    {
                                        checkResult = MessageChecker(messageArrayWillSend, checkCodeArray);
                                    }
                                    else
                                    {
                                        checkResult = SumCheck(messageArrayWillSend, checkCodeArray);
                                    }
                                    #endregion

                                }

                                #endregion

                                #region 验证成功后的操作
                                if (checkResult)
                                {
                                    // The event gets the parsed head, the payload without check
                                    // code, and the check code bytes, which are empty when
                                    // CheckCodeLength is 0.
                                    MessagePackagSuceededEventArgs<TMessageHead> suceededEventArgs
                                        = new MessagePackagSuceededEventArgs<TMessageHead>(m_messageHead, archiveBody, checkCodeArray);

                                    // Handlers run before the state below is reset; an exception
                                    // from a handler is caught at the end of this method and
                                    // reported as a package failure, dropping the rest of the
                                    // chunk.
                                    OnPackageSucceeded(suceededEventArgs);

                                    // Resetting before the leftover is processed makes the
                                    // recursive call start on a new header.
                                    IsHeadReading = true;
                                    m_bytesCountRead = 0;

                                    if (mBytesCount > startReadPos)
                                    {
                                        #region 如果有多余的数据，重新开始打包
                                        //如果有多余的数据，重新开始打包
                                        var lastIndex = mBytesCount - startReadPos;
                                        byte[] lastByteArray = new byte[lastIndex];
                                        Buffer.BlockCopy(messageByteArray, startReadPos, lastByteArray, 0, lastIndex);

                                        // Bytes after the finished message are fed back in; each
                                        // further complete message in the same chunk adds one
                                        // level of recursion.
                                        PackageMessage(lastByteArray);
                                        #endregion
                                    }
                                }
                                #endregion
                                else
                                {
                                    #region 验证失败后触发打包失败的操作
                                    // A failed check discards the message and any bytes left in
                                    // this chunk; the next chunk's first byte is taken as the
                                    // start of a new header.
                                    RaisePackageFailed("消息校验失败");
                                    return;
                                    #endregion
                                }
                                #endregion
                            }
                            #region 读取的数据大于消息体声明的时候
                            else if (m_bytesCountRead > BodyLength)
                            {
                                RaisePackageFailed("消息体读取了太多数据");
                                return;
                            }
                            #endregion
                        }
                        #endregion
                        else if (mBytesCountWillRead < 0)
                        {
                            #region 读取字节数为负的情况

                            RaisePackageFailed("读取字节数为负(发生在打包消息体时)");

                            return;

                            #endregion
                        }
                    }
                    #endregion

                }
            }
            catch (Exception ex)
            {
                // Exceptions from the delegates, the handlers or the copies end up here and reset
                // the state like any other failure.
                RaisePackageFailed(string.Format("打包发生了未预料异常:{0}", ex.Message));
                return;
            }
        }

        #endregion

        /// <summary>
        /// 按已到达的数据扩充消息体缓冲区，最大不超过消息体长度
        /// </summary>
        /// <param name="required">需要的字节数</param>
        private void EnsureBodyCapacity(int required)
        {
            if (BodyArray.Length < required)
            {
                // Doubles the buffer, capped at BodyLength but never below what is needed; the
                // long cast keeps the doubling from overflowing int. Example with BodyLength 1000:
                // empty, then 100 bytes arrive → 100; 50 more → min(200, 1000) = 200.
                int newLength = Math.Max(required, (int)Math.Min((long)BodyArray.Length * 2, BodyLength));
                byte[] newArray = new byte[newLength];
                // Only the bytes already received are carried over into the new array.
                Buffer.BlockCopy(BodyArray, 0, newArray, 0, m_bytesCountRead);
                BodyArray = newArray;
            }
        }

        #region 打包失败时调用  RaisePackageFailed(packageLog)

        /// <summary>
        /// 打包失败
        /// </summary>
        /// <param name="packageLog">失败原因</param>
        private void RaisePackageFailed(string packageLog)
        {
            // Every failure returns the packager to the start of a header with nothing read.
            m_bytesCountRead = 0;
            IsHeadReading = true;
            OnPackageFailed(new MessagePackageEventArgs(packageLog, 0));
        }

        #endregion

        #region 数据校验方式 SumCheck(messageArrayWithoutCheckCode, checkCodeArray)

        /// <summary>
        /// 数据校验方式
        /// </summary>
        /// <param name="messageArrayWithoutCheckCode">消息包字节流，不包括校验码</param>
        /// <param name="checkCodeArray">校验码字节数组</param>
        /// <returns>校验成功则返回ture，失败则返回false</returns>
        private bool SumCheck(byte[] messageArrayWithoutCheckCode, byte[] checkCodeArray)
        {
            bool result = false;

            #region 校验操作
            // A null message or check code array gives false.
            if (messageArrayWithoutCheckCode != null && checkCodeArray != null)
            {
                int sumValue = 0;
                // Adds every byte of header and payload, as an unsigned value, into an int.
                foreach (var item in messageArrayWithoutCheckCode)
                {
                    sumValue = sumValue + item;
                }

                byte[] checkBytes = null;

                // A code shorter than 4 bytes is zero-padded to 4 and the sum is masked to its
                // width. Example: with a 2-byte code the mask is 0xFFFF, so a sum of 70000
                // (0x11170) is compared as 0x1170 = 4464.
                if (checkCodeArray.Length < 4)
                {
                    checkBytes = new byte[4];
                    Buffer.BlockCopy(checkCodeArray, 0, checkBytes, 0, checkCodeArray.Length);
                    sumValue = sumValue & ((1 << (8 * checkCodeArray.Length)) - 1);
                }
                else
                {
                    checkBytes = checkCodeArray;
                }

                // BitConverter reads the code in the machine's byte order; on a little-endian
                // machine a 4-byte code for sum 1234 is D2 04 00 00.
                result = sumValue == BitConverter.ToInt32(checkBytes, 0);
            }
            #endregion

            return result;

        }

        #endregion
    }
}
