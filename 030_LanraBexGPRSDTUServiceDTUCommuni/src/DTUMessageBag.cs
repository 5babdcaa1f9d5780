/*
 * Frames DTU messages as a 16-byte head, a body and a two-byte check code. The body layout comes
 * from the IDTUMessageBagParser that DTUMessageBagParserManager registered for the head's MsgID.
 * To send, ToBytes calls BodyToBytes, writes the body length into the head, then serializes head
 * and body and appends a CRC16AC code over both. To receive, ParseFromBytes reads the head, copies
 * out the body it declares and lets the parser append decoded values to MessageData. If ResultCode
 * has bit 0x80000000 set, body handling is skipped both ways; a missing parser sets ResultCode to
 * UnvalidMsg.
 */
using System.Collections.Generic;
using WelneTro;
using WelneTro.Communication;
using WelneTro.Communication.CheckCodeAlgorithm;
using System.IO;
using System;
using WelneTro.DataSerialization;

namespace LanraBex.GPRSDTUService.DTUCommunication
{
    /// <summary>
    /// DTU的消息体
    /// </summary>
    public class DTUMessageBag : MessageBag<DTUMessageHead>
    {
        /// <summary>
        /// DTU的消息体
        /// </summary>
        /// <param name="pwMessageHead">消息头部</param>
        public DTUMessageBag(DTUMessageHead pwMessageHead)
            : base(pwMessageHead)
        {
            // MessageData starts empty. Parsers append values in read order, and their BodyToBytes
            // methods read values back by index, so element order is the body layout.
            MessageData = new List<object>();
        }

        /// <summary>
        /// DTU的消息体
        /// </summary>
        /// <param name="messageID">消息ID</param>
        public DTUMessageBag(int messageID)
            : this(new DTUMessageHead(messageID))
        { 
        }

        /// <summary>
        /// 消息信息
        /// </summary>
        public List<object> MessageData { get; set; }

        /// <summary>
        /// 把消息封包体转成字节数组
        /// </summary>
        /// <returns></returns>
        public override byte[] BodyToBytes()
        {
            var lbMsgParserBaseMng = DTUMessageBagParserManager.SingleInstance;
            IDTUMessageBagParser iBaseMessageBagParser;

            var ms = new MemoryStream();

            // IsOK is false only when ResultCode has bit 0x80000000 set, so an error head goes out
            // with an empty body.
            if (MessageBagHead.ResultCode.IsOK())
            {
                if (lbMsgParserBaseMng.TryGetMsgParser(MessageBagHead.MsgID, out iBaseMessageBagParser))
                {
                    iBaseMessageBagParser.BodyToBytes(ms, this.MessageData);
                }
                else
                {
                    // 没找到消息解析器
                    TestHelper.OutputMsg(string.Format("没找到指定的消息解析器(0x{0:X})", MessageBagHead.MsgID), true);
                    // The body stays empty here. ToBytes calls this method before it serializes
                    // the head, so the head sent on the wire carries this UnvalidMsg code.
                    MessageBagHead.ResultCode = DTUResultCode.UnvalidMsg;
                }
            }

            byte[] msgBodyByteArray = ms.ToArray();

            return msgBodyByteArray;
        }

        /// <summary>
        /// 消息包体的解析
        /// </summary>
        /// <param name="bodyByteArray"></param>
        public override void ParseBody(byte[] bodyByteArray)
        {
            if (MessageBagHead.ResultCode.IsOK())
            {
                var lbMsgParserBaseMng = DTUMessageBagParserManager.SingleInstance;

                if (MessageBagHead.ResultCode.IsOK())
                {
                    IDTUMessageBagParser iBaseMessageBagParser;
                    if (lbMsgParserBaseMng.TryGetMsgParser(MessageBagHead.MsgID, out iBaseMessageBagParser))
                    {
                        // Offsets count from the start of the body array, because both callers
                        // pass only the body bytes, without head or check code.
                        var offSet = 0;
                        iBaseMessageBagParser.ParseBody(MessageData, bodyByteArray, ref offSet);
                    }
                    else
                    {
                        // 没找到消息解析器
                        TestHelper.OutputMsg(string.Format("没找到指定的消息解析器(0x{0:X})", MessageBagHead.MsgID), true);
                        MessageBagHead.ResultCode = DTUResultCode.UnvalidMsg;
                    }
                }
            }
        }

        /// <summary>
        /// 把消息封包转成字节数组
        /// </summary>
        /// <returns></returns>
        public override byte[] ToBytes()
        {
            // BodyToBytes has to run first: it can change ResultCode, and its length must be known
            // before the head is serialized.
            var msgBodyBytes = BodyToBytes();

            var ms = new MemoryStream();
            // BodyLength is set before MessageBagHead.ToBytes, so the receiver learns from the
            // head how many body bytes follow.
            MessageBagHead.BodyLength = msgBodyBytes.Length;
            BaseParseUtility.WriteObject(ms, MessageBagHead.ToBytes());
            BaseParseUtility.WriteObject(ms, msgBodyBytes);

            // The code covers only the head and body bytes written so far, and is then appended
            // after them.
            ushort checkCode = CheckCodeAlgorithmHelper.CRC16AC(ms.ToArray());

            BaseParseUtility.WriteObject(ms, checkCode);

            return ms.ToArray();
        }

        /// <summary>
        /// 解析 DTU 自定义的字节数组
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static DTUMessageBag ParseFromBytes(byte[] data)
        {
            DTUMessageBag bag = null;

            // The frame must hold more than the 16 head bytes before the head is parsed; the full
            // declared length is checked after parsing.
            if (data != null && data.Length > 16)
            {
                var head = DTUMessageHead.ParseHead(data);
                // The + 2 reserves the trailing check-code bytes, so BodyLength 0 needs at least
                // 18 bytes. The check bytes are only counted here, never read.
                if (head != null && data.Length >= 16 + head.BodyLength + 2)
                {
                    // The body length comes from head.BodyLength, so bytes beyond one frame are
                    // not read into the body. With 16 + 5 + 2 = 23 bytes, the body is 5 bytes.
                    byte[] body = new byte[head.BodyLength];
                    if (body.Length > 0)
                    {
                        Array.Copy(data, 16, body, 0, body.Length);

                        bag = new DTUMessageBag(head);
                        bag.ParseBody(body);
                    }
                    else
                    {
                        // A zero-length body skips ParseBody, so MessageData stays empty even when
                        // the parser for this ID would read fields.
                        bag = new DTUMessageBag(head);
                    }
                }
            }

            // Null means the data has no valid head or is too short for the length the head declared.
            return bag;
        }
    }
}
