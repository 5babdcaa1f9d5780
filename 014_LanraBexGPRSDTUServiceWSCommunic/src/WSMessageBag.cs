/*
 * Message bag for this protocol, holding a WSMessageHead and a list of body values. It hands body
 * encoding and decoding to the parser registered for the head's message ID. ToBytes lays out the
 * head, then the body, then a trailing check code. ParseBody fills MessageData from received
 * bytes. When no parser matches the ID, the head's result code becomes UnvalidMsg and the body
 * stays empty.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelneTro;
using WelneTro.Communication;

namespace LanraBex.GPRSDTUService.WSCommunication
{
    public class WSMessageBag : MessageBag<WSMessageHead>
    {
        public WSMessageBag(WSMessageHead pwMessageHead)
            : base(pwMessageHead)
        {
            // Starts empty so parsers can append to it. Both the int and uint constructors route
            // through here.
            this.MessageData = new List<object>();
        }

        public WSMessageBag(int messageID)
            : this(new WSMessageHead(messageID))
        {

        }

        /// <summary>
        /// Casting a uint above int.MaxValue wraps to a negative ID in the default unchecked
        /// context.
        /// </summary>
        public WSMessageBag(uint messageID)
            : this((int)messageID)
        {
        }

        public List<object> MessageData { get; set; }

        public override byte[] BodyToBytes()
        {
            WSMessageBagParserManager parserManager = WSMessageBagParserManager.SingleInstance;
            IWSMessageBagParser msgParser;
            MemoryStream msgBufferStream = new MemoryStream();
            // A head already carrying an error code skips the parser, so error replies go out with
            // an empty body.
            if (MessageBagHead.ResultCode.IsOK())
            {
                if (parserManager.TryGetMsgParser(MessageBagHead.MsgID, out msgParser))
                {
                    msgParser.BodyToBytes(msgBufferStream, MessageData);
                }
                else
                {
                    TestHelper.OutputMsg(string.Format("没找到指定的消息解析器(0x{0:X})", MessageBagHead.MsgID), true);
                    this.MessageBagHead.ResultCode = WSResultCode.UnvalidMsg;
                }
            }
            // Yields an empty array when the parser wrote nothing or was skipped.
            byte[] msgBuffer = msgBufferStream.ToArray();
            return msgBuffer;
        }

        public override void ParseBody(byte[] bodyByteArray)
        {
            if (MessageBagHead.ResultCode.IsOK())
            {
                WSMessageBagParserManager parserManager = WSMessageBagParserManager.SingleInstance;
                if (MessageBagHead.ResultCode.IsOK())
                {
                    IWSMessageBagParser msgParser;
                    if (parserManager.TryGetMsgParser(MessageBagHead.MsgID, out msgParser))
                    {
                        // Parsers read from offset 0 of the body. Bytes beyond what the parser
                        // consumes are ignored.
                        int offSet = 0;
                        msgParser.ParseBody(MessageData, bodyByteArray, ref offSet);
                    }
                    else
                    {
                        TestHelper.OutputMsg(string.Format("没找到指定的消息解析器(0x{0:X})", MessageBagHead.MsgID), true);
                        this.MessageBagHead.ResultCode = WSResultCode.UnvalidMsg;
                    }
                }
            }
        }

        public override byte[] ToBytes()
        {
            // The body is built first because it can switch ResultCode to UnvalidMsg. The head is
            // serialized afterwards so it carries that code and the final body length.
            byte[] bodyBytes = BodyToBytes();
            this.MessageBagHead.BodyLength = bodyBytes.Length;
            MemoryStream msgStream = new MemoryStream();
            //写入消息头
            WelneTro.DataSerialization.BaseParseUtility.WriteObject(msgStream, this.MessageBagHead.ToBytes());
            //写入消息体
            WelneTro.DataSerialization.BaseParseUtility.WriteObject(msgStream, bodyBytes);
            //写入真正的消息体长度
            if (bodyBytes.Length > 0)
            {
                // Seeks to BodyLengthOffSet (36 in WSMessageHead) and writes the body length
                // there. It then returns to the end so the check code lands after the body.
                msgStream.Seek(this.MessageBagHead.BodyLengthOffSet, SeekOrigin.Begin);
                WelneTro.DataSerialization.BaseParseUtility.WriteObject(msgStream, bodyBytes.Length);
                msgStream.Seek(0, SeekOrigin.End);
            }
            //计算校验码,写入校验码
            uint checkCode = WelneTro.Communication.CheckCodeAlgorithm.CheckCodeAlgorithmHelper.Sum(msgStream.ToArray());
            WelneTro.DataSerialization.BaseParseUtility.WriteObject(msgStream, checkCode);
            return msgStream.ToArray();
        }
    }
}
