/*
 * Message bag pairing a PWMessageHead with a list of loosely typed values. The body codec is
 * looked up from PWMessageBagParserManager by the head's MsgID. Both encoding and decoding throw
 * ArgumentException when no parser is registered for that ID. ToBytes writes the head, appends the
 * encoded body, then patches the real body length into the head.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelneTro.Communication;
using System.IO;
using WelneTro.DataSerialization;

namespace WelneTro.ProcessWatcher.Communication
{
	public class PWMessageBag : MessageBag<PWMessageHead>
	{
		public PWMessageBag(PWMessageHead pwMessageHead)
			: base(pwMessageHead)
		{
			// Starts empty because parsers append decoded values; calling ParseBody twice on one
			// bag would append a second set.
			this.MessageData = new List<object>();
		}

		public PWMessageBag(int messageID)
			: this(new PWMessageHead(messageID))
		{
		}

		private List<object> _MessageData;
		/// <summary>
		/// 消息数据，将消息体解析后得到的内容放置此处。也可以自己创建此对象并添加内容，转换为消息体的字节流。
		/// </summary>
		public List<object> MessageData
		{
			get { return _MessageData; }
			set { _MessageData = value; }
		}

		/// <summary>
		/// 消息体 To 字节流
		/// </summary>
		/// <returns></returns>
		public override byte[] BodyToBytes()
		{
			var pwMsgBodyParserManager = PWMessageBagParserManager.SingleInstance;
			IPWMessageBagParser iPWMsgBodyParser;
			var mStream = new MemoryStream();

			if(pwMsgBodyParserManager.TryGetMsgParser(base.MessageBagHead.MsgID, out iPWMsgBodyParser))
			{
				iPWMsgBodyParser.BodyToBytes(mStream, this.MessageData);
			}
			else
			{
				throw new ArgumentException(string.Format("没找到指定的消息解析器(0x{0:X})", base.MessageBagHead.MsgID));
			}

			return mStream.ToArray();
		}

		/// <summary>
		/// 解析消息体
		/// </summary>
		/// <param name="bodyByteArray"></param>
		public override void ParseBody(byte[] bodyByteArray)
		{
			var pwMsgBodyParserManager = PWMessageBagParserManager.SingleInstance;
			IPWMessageBagParser iPWMsgBodyParser;

			if (pwMsgBodyParserManager.TryGetMsgParser(base.MessageBagHead.MsgID, out iPWMsgBodyParser))
			{
				// The array holds only the body, so decoding starts at index 0.
				int offSet = 0;

				iPWMsgBodyParser.ParseBody(this.MessageData, bodyByteArray, ref offSet);
			}
			else
			{
				throw new ArgumentException(string.Format("没找到指定的消息解析器(0x{0:X})", base.MessageBagHead.MsgID));
			}
		}

		/// <summary>
		/// 最终把整个消息转换为字节流
		/// </summary>
		/// <returns></returns>
		public override byte[] ToBytes()
		{
			// The body is encoded first so its length is known before the head field is
			// overwritten.
			var bodyByteArray = BodyToBytes();
			var mStream = new MemoryStream();

			mStream.WriteObject(base.MessageBagHead.ToBytes());
			mStream.WriteObject(bodyByteArray);

			// For an empty body the head keeps the BodyLength it already carried.
			if (bodyByteArray.Length > 0)
			{
				// Offset 16 is the fifth 4-byte head field, the one ParseHead reads as bodyLength;
				// a 12-byte body puts 12 there.
				mStream.Seek(base.MessageBagHead.BodyLengthOffSet, SeekOrigin.Begin);
				mStream.WriteObject(bodyByteArray.Length);
			}

			return mStream.ToArray();
		}
	}
}
