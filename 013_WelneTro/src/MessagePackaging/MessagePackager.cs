/*
 * Rebuilds framed messages from a stream of byte chunks, where each frame is a fixed-length head
 * followed by a body whose length is read from the head. PackageMessage cuts large input into
 * slices of at most 8192 bytes and feeds them to PackageMessageCore. PackageMessageCore is a
 * two-phase state machine: it fills HeadArray, has HeadChecker accept it, sizes BodyArray through
 * BodyLengthParser, then fills the body. A finished body is verified against its optional check
 * code with MessageChecker or the built-in SumCheck before PackageSucceeded fires with the whole
 * frame. The read counter, phase flag, head object and buffers persist between calls, so one
 * instance follows one stream and chunks must arrive in stream order. A failure raises
 * PackageFailed, resets to head reading and drops the unread rest of the current chunk.
 */
using System;
using System.Linq;

namespace WelneTro.MessagePackaging
{
    /// <summary>
    /// TMessageHead is whatever HeadChecker builds from the raw head bytes; because it is a class,
    /// a null result from the checker marks a rejected head.
    /// </summary>
    public class MessagePackager<TMessageHead>
        where TMessageHead : class
    {
        /// <summary>
        /// Used by both phases and reset to 0 when a head completes, when a frame completes and on
        /// failure, so it always counts into the buffer of the current phase.
        /// </summary>
        private int m_bytesCountRead;       // 在读取的消息头或消息体中已读的字节数
        /// <summary>
        /// Head object from HeadChecker for the frame in progress; it supplies the body length and
        /// is handed to the success event, and it is cleared before each new head check.
        /// </summary>
        private TMessageHead m_messageHead;

        #region Properties
        /// <summary>
        /// Allocated once in the constructor and overwritten by every frame; the success event
        /// carries its own copy inside the full message array.
        /// </summary>
        public byte[] HeadArray { get; private set; }
        /// <summary>
        /// Allocated anew for each frame once its length is known.
        /// </summary>
        public byte[] BodyArray { get; private set; }

        public int HeadLength { get; private set; }
        /// <summary>
        /// Set after each accepted head and includes the check code bytes when CheckCodeLength is
        /// above 0.
        /// </summary>
        public int BodyLength { get; private set; }
        public int CheckCodeLength { get; private set; }
        /// <summary>
        /// True while the head is being filled, false once a head is accepted and sized, and true
        /// again after each frame or failure.
        /// </summary>
        public bool IsHeadReading { get; private set; }
        public bool IsBodyReading { get; private set; }
        /// <summary>
        /// 校验码在消息体中的开始(Begin)/结尾(End)位置
        /// </summary>
        public CheckCodePosition CheckCodeOrigin { get; private set; }
        /// <summary>
        /// Used only as a label inside log and failure texts.
        /// </summary>
        public string ProtocolPackaging { get; set; }

        /// <summary>
        /// 消息头校验的方法, 给定消息头数组, 返回对象则表示校验成功; 否则校验失败
        /// </summary>
        public Func<byte[], TMessageHead> HeadChecker { get; set; }
        
        /// <summary>
        /// 通过消息头解析消息体长度的方法
        /// </summary>
        public Func<TMessageHead, int> BodyLengthParser { get; set; }
        
        /// <summary>
        /// 当具备CheckCode时, 消息校验的方法, 给定不含校验码的消息数组和校验码数组, 返回true则表示校验成功; 否则校验失败
        /// </summary>
        public Func<byte[], byte[], bool> MessageChecker { get; set; }
        #endregion

        #region Events
        public event EventHandler<MessagePackageEventArgs> PackageFailed;
        private void OnPackageFailed(MessagePackageEventArgs e)
        {
            if(PackageFailed != null)
            {
                this.PackageFailed(this, e);
            }
        }

        public event EventHandler<MessagePackagSuceededEventArgs<TMessageHead>> PackageSucceeded;
        private void OnPackageSucceeded(MessagePackagSuceededEventArgs<TMessageHead> e)
        {
            if(this.PackageSucceeded != null)
            {
                this.PackageSucceeded(this, e);
            }
        }
        #endregion

        /// <summary>
        /// 构造消息打包器
        /// </summary>
        /// <param name="headLength">消息头长度</param>
        /// <param name="checkCodeLength">校验码长度, 缺省为0(无校验码)</param>
        /// <param name="checkCodePosition">校验码在消息体中的位置, 缺省为消息体末尾</param>
        public MessagePackager(int headLength, int checkCodeLength = 0, CheckCodePosition checkCodePosition = CheckCodePosition.End)
        {
            this.HeadLength = headLength;
            // The head buffer has the fixed head length and is reused for every frame.
            this.HeadArray = new byte[this.HeadLength];
            this.CheckCodeLength = checkCodeLength;
            this.CheckCodeOrigin = checkCodePosition;

            // Parsing starts by expecting a head.
            this.IsHeadReading = true;
            this.IsBodyReading = false;
        }

        /// <summary>
        /// Null or empty input is ignored. Input over 8192 bytes is fed in consecutive slices, e.g.
        /// 20000 bytes become 8192, 8192 and 3616. Because state persists between core calls,
        /// well-formed data yields the same frames as one call would, except that a zero-length
        /// head takes each slice as one body.
        /// </summary>
        public void PackageMessage(byte[] messageByteArray)
        {
            // 修复连包组包速度过慢问题
            if (messageByteArray != null && messageByteArray.Length > 0)
            {
                int MaxBufferCount = 8192;      // 8K
                if (messageByteArray.Length > MaxBufferCount)
                {
                    TestHelper.OutputMsg(string.Format("拆分消息字节数组为每组最多{0}K字节", MaxBufferCount / 1024), true);
                    int readCount = 0;
                    byte[] tempByteAry = null;
                    while (readCount < messageByteArray.Length)
                    {
                        int tempLength;
                        if (messageByteArray.Length - readCount >= MaxBufferCount)
                        {
                            tempLength = MaxBufferCount;
                        }
                        else
                        {
                            tempLength = messageByteArray.Length - readCount;
                        }

                        // The slice buffer is reused and reallocated only when the size changes,
                        // as for the shorter last slice; the core copies everything it keeps out
                        // of its input.
                        if (tempByteAry == null || tempByteAry.Length != tempLength)
                        {
                            tempByteAry = new byte[tempLength];
                        }

                        Buffer.BlockCopy(messageByteArray, readCount, tempByteAry, 0, tempByteAry.Length);
                        readCount += tempByteAry.Length;

                        PackageMessageCore(tempByteAry);
                    }
                }
                else
                {
                    PackageMessageCore(messageByteArray);
                }
            }
        }

        /// <summary>
        /// Resumes the state machine on one chunk: it tops up the head, then, if the head is
        /// complete and accepted, tops up the body. A finished frame is checked and published, and
        /// any bytes left in the chunk go through a recursive call. Each failure returns early and
        /// discards the unread bytes.
        /// </summary>
        private void PackageMessageCore(byte[] messageByteArray)
        {
            try
            {
                if (messageByteArray != null && messageByteArray.Length > 0)
                {
                    int readIndex;
                    int tempLength;
                    readIndex = 0;
                    int messageByteArrayLength = messageByteArray.Length;
                    if (this.IsHeadReading) // 消息头打包中
                    {
                        // 未取消息头长度 或 消息头长度为0
                        tempLength = Math.Min(this.HeadLength - this.m_bytesCountRead, messageByteArrayLength - readIndex);
                        // tempLength is the smaller of the bytes still missing from the head and
                        // the bytes left in the chunk; e.g. head 8 with 5 already read and a
                        // 10-byte chunk copies 3 bytes and leaves readIndex at 3 for the body.
                        if (tempLength > 0) // 读取字节
                        {
                            Buffer.BlockCopy(messageByteArray, readIndex, this.HeadArray, this.m_bytesCountRead, tempLength);
                            readIndex += tempLength;
                            this.m_bytesCountRead += tempLength;
                        }
                        else if (tempLength < 0)
                        {
                            RaisePackageFailed(string.Format("读取字节数为负(发生在打包消息头时), 协议{0}", this.ProtocolPackaging));
                            return;
                        }

                        // The head is checked only once it is full; otherwise IsHeadReading stays
                        // true, the body branch is skipped and the next chunk continues the head.
                        if (this.m_bytesCountRead == this.HeadLength)   // 取消息头中, 且读完了
                        {
                            // Cleared before the body phase so the counter counts body bytes from
                            // 0.
                            this.m_bytesCountRead = 0;
                            this.m_messageHead = null;
                            if (this.HeadChecker != null)
                            {
                                this.m_messageHead = this.HeadChecker.Invoke(this.HeadArray);
                            }

                            // A missing HeadChecker also ends here, so every frame fails until a
                            // checker is set.
                            if (this.m_messageHead == null)
                            {
                                RaisePackageFailed(string.Format("校验消息头失败, 协议{0} 消息头数据：{1} 消息数据：{2}", this.ProtocolPackaging, BitConverter.ToString(this.HeadArray), BitConverter.ToString(messageByteArray)));
                                try
                                {
                                    // Errors from the dump are swallowed so the failure still
                                    // returns normally.
                                    CommonUtility.PrintByteArray(messageByteArray, 8);
                                }
                                catch (Exception) { }

                                return;
                            }
                            
                            if (this.BodyLengthParser != null)
                            {
                                // With HeadLength 0 the head completes at once on an empty array
                                // and the body length becomes the length of the whole current
                                // chunk, so that chunk is taken as one message.
                                if (this.HeadLength == 0)   //同步限速下载表
                                {
                                    this.BodyLength = messageByteArray.Length;
                                }
                                else
                                {
                                    this.BodyLength = this.BodyLengthParser(this.m_messageHead);
                                }
                                
                                this.BodyArray = new byte[this.BodyLength];
                                // The body phase below runs in this same call on the rest of the
                                // chunk.
                                this.IsHeadReading = false;
                            }
                            else
                            {
                                RaisePackageFailed(string.Format("未设置消息体长度解析器, 协议{0}", this.ProtocolPackaging));
                                return;
                            }
                        }
                        else if (this.m_bytesCountRead > this.HeadLength)  // 读数据过多
                        {
                            RaisePackageFailed(string.Format("消息头读取了太多数据, 协议{0}", this.ProtocolPackaging));
                            return;
                        }
                    }

                    if (!this.IsHeadReading)
                    {
                        // A zero-length body needs no bytes, and copying happens only while the
                        // chunk still has unread data.
                        if (this.BodyLength > 0 && messageByteArrayLength > readIndex)
                        {
                            // Same top-up rule as for the head, now measured against the body
                            // length.
                            tempLength = Math.Min(this.BodyLength - this.m_bytesCountRead, messageByteArrayLength - readIndex);
                            if (tempLength > 0)
                            {
                                Buffer.BlockCopy(messageByteArray, readIndex, this.BodyArray, this.m_bytesCountRead, tempLength);
                                readIndex += tempLength;
                                this.m_bytesCountRead += tempLength;
                            }
                            else if (tempLength < 0)
                            {
                                RaisePackageFailed(string.Format("读取字节数为负(发生在打包消息体时), 协议{0}", this.ProtocolPackaging));
                                return;
                            }
                        }

                        // The frame is complete once the counter reaches BodyLength; with
                        // BodyLength 0 this holds right after the head.
                        if (this.BodyLength >= 0 && this.BodyLength == this.m_bytesCountRead)
                        {
                            bool checkSuceeded = true;
                            byte[] messageWithoutCheckCodeArray, checkCodeArray;

                            // Without a check code the event receives an empty check code array.
                            checkCodeArray = new byte[0];

                            // The check code lies inside the body, at its start for Begin and at
                            // its end otherwise; e.g. a 10-byte body with a 2-byte code at End
                            // gives bytes 0 to 7 as payload and 8 to 9 as code. A code longer than
                            // the body makes the array length negative, the allocation throws and
                            // the outer catch reports the failure.
                            if (this.CheckCodeLength > 0)
                            {
                                tempLength = this.BodyLength - this.CheckCodeLength;
                                messageWithoutCheckCodeArray = new byte[tempLength];

                                if (this.CheckCodeOrigin == CheckCodePosition.Begin)
                                {
                                    Buffer.BlockCopy(this.BodyArray, this.CheckCodeLength, messageWithoutCheckCodeArray, 0, tempLength);
                                }
                                else
                                {
                                    Buffer.BlockCopy(this.BodyArray, 0, messageWithoutCheckCodeArray, 0, tempLength);
                                }
                            }
                            else
                            {
                                // With no check code the payload is BodyArray itself, not a copy.
                                messageWithoutCheckCodeArray = this.BodyArray;
                            }

                            if (this.CheckCodeLength > 0 && this.BodyLength >= this.CheckCodeLength)
                            {
                                int messageBodyWithoutHeadLen = this.BodyLength - this.CheckCodeLength;
                                checkCodeArray = new byte[this.CheckCodeLength];
                                // The checker receives the head followed by the payload, so the
                                // head bytes take part in the check.
                                byte[] messageWithoutCheckCodeArrayWithHead = new byte[this.HeadLength + messageBodyWithoutHeadLen];

                                if (this.CheckCodeOrigin == CheckCodePosition.Begin)
                                {
                                    Buffer.BlockCopy(this.BodyArray, 0, checkCodeArray, 0, this.CheckCodeLength);
                                }
                                else
                                {
                                    Buffer.BlockCopy(this.BodyArray, messageBodyWithoutHeadLen, checkCodeArray, 0, this.CheckCodeLength);
                                }

                                Buffer.BlockCopy(this.HeadArray, 0, messageWithoutCheckCodeArrayWithHead, 0, this.HeadArray.Length);
                                if (messageWithoutCheckCodeArray.Length > 0)
                                {
                                    Buffer.BlockCopy(messageWithoutCheckCodeArray, 0, messageWithoutCheckCodeArrayWithHead, this.HeadArray.Length, messageBodyWithoutHeadLen);
                                }

                                // A custom MessageChecker replaces the default byte-sum check.
                                if (this.MessageChecker != null)
                                {
                                    checkSuceeded = this.MessageChecker(messageWithoutCheckCodeArrayWithHead, checkCodeArray);
                                }
                                else
                                {
                                    checkSuceeded = this.SumCheck(messageWithoutCheckCodeArrayWithHead, checkCodeArray);
                                }
                            }

                            if (checkSuceeded)
                            {
                                // The published message is a fresh copy of the head plus the full
                                // body, check code included.
                                byte[] messageArray = new byte[this.HeadArray.Length + this.BodyArray.Length];
                                int copyCount = 0;
                                Buffer.BlockCopy(this.HeadArray, 0, messageArray, copyCount, this.HeadArray.Length);
                                copyCount += this.HeadArray.Length;
                                Buffer.BlockCopy(this.BodyArray, 0, messageArray, copyCount, this.BodyArray.Length);
                                copyCount += this.BodyArray.Length;

                                MessagePackagSuceededEventArgs<TMessageHead> e = new MessagePackagSuceededEventArgs<TMessageHead>(this.m_messageHead, messageWithoutCheckCodeArray, checkCodeArray, messageArray);
                                // Handler exceptions are logged and swallowed so the state reset
                                // and the handling of the remaining bytes below still run.
                                try
                                {
                                    this.OnPackageSucceeded(e);
                                }
                                catch (Exception exc)
                                {
                                    TestHelper.OutputMsg(string.Format("处理打包成功操作(消息头: {1})失败, 原因: {0}", exc.Message, this.m_messageHead), true);
                                }

                                // Resets for the next frame. If the chunk holds more bytes, e.g.
                                // two whole frames in one chunk, the remainder is copied and
                                // parsed recursively, one call deeper per extra frame.
                                this.IsHeadReading = true;
                                this.m_bytesCountRead = 0;
                                if (messageByteArrayLength > readIndex)
                                {
                                    tempLength = messageByteArrayLength - readIndex;
                                    byte[] tempArray = new byte[tempLength];
                                    Buffer.BlockCopy(messageByteArray, readIndex, tempArray, 0, tempLength);
                                    this.PackageMessageCore(tempArray);
                                }
                            }
                            else
                            {
                                RaisePackageFailed(string.Format("消息校验失败, 协议{0}", this.ProtocolPackaging));
                                return;
                            }
                        }
                        else    // 定向限速下载表时body长度为0
                        {
                            // Reached while the body is still incomplete, which is normal and
                            // waits for the next chunk, or for the two error cases below.
                            if (this.BodyLength < 0)
                            {
                                RaisePackageFailed(string.Format("指示的消息体数据长度小于0, 协议{0}", this.ProtocolPackaging));
                                return;
                            }
                            else if (this.m_bytesCountRead > this.BodyLength) // 读数据过多
                            {
                                RaisePackageFailed(string.Format("消息体读取了太多数据, 协议{0}", this.ProtocolPackaging));
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Unexpected exceptions are logged with the current phase and then turned into a
                // normal failure, which also resets the state.
                TestHelper.OutputMsg(string.Format("打包失败, 正在打包头({0}), 正在打包体({1}), 协议({2})", 
                    this.IsHeadReading, this.IsBodyReading, this.ProtocolPackaging), true);

                if (!this.IsHeadReading)
                {
                    if (this.m_messageHead != null)
                    {
                        TestHelper.OutputMsg(string.Format("打消息包({0})失败, 协议({1})", this.m_messageHead, this.ProtocolPackaging), true);
                    }
                }

                RaisePackageFailed(string.Format("打包发生了未预料异常:{0}, 协议{1}", exc.Message, this.ProtocolPackaging));
            }   
        }

        /// <summary>
        /// Failure paths in this class go through here. Counter and phase are reset before handlers
        /// run, so the next chunk is read as the start of a new head; the code passed in the event
        /// args is always 0.
        /// </summary>
        private void RaisePackageFailed(string packageLog)
        {
            this.m_bytesCountRead = 0;
            this.IsHeadReading = true;
            this.OnPackageFailed(new MessagePackageEventArgs(packageLog, 0));
        }

        /// <summary>
        /// Adds every byte of the head plus payload, as unsigned values, into an int and compares
        /// it with the check code read as an int in the platform byte order, which is little-endian
        /// on common hardware. Codes of 4 bytes or more compare the full sum with their first 4
        /// bytes.
        /// </summary>
        private bool SumCheck(byte[] messageArrayWithoutCheckCode, byte[] checkCodeArray)
        {
            bool result = false;
            if (messageArrayWithoutCheckCode != null && checkCodeArray != null)
            {
                int sum = 0;
                foreach (var item in messageArrayWithoutCheckCode)
                {
                    sum += item;
                }

                byte[] temp;
                if (checkCodeArray.Length < 4)
                {
                    temp = new byte[4];
                    Buffer.BlockCopy(checkCodeArray, 0, temp, 0, checkCodeArray.Length);
                    // Shorter codes are zero-padded and the sum is cut to the same byte count;
                    // e.g. bytes 0x80 and 0x90 sum to 0x110, and a 1-byte code keeps 0x10 and
                    // matches a code byte of 0x10.
                    sum = sum & ((1 << (8 * checkCodeArray.Length)) - 1);
                }
                else
                {
                    temp = checkCodeArray;
                }

                result = sum == BitConverter.ToInt32(temp, 0);
            }
            return result;
        }
    }
}
