/*
 * Fixed 20-byte message head made of five 4-byte fields: magic constant, float version, OrderID,
 * MsgID, BodyLength. ToBytes writes them in that order and ParseHead reads them back the same way.
 * ParseHead logs and returns null when the array is null, is not exactly 20 bytes, or starts with
 * a different constant. ResultCode is not part of these bytes; it defaults to OK and drives
 * IsSucceeded.
 */
using System;
using System.IO;
using System.Linq;
using WelneTro.Communication;
using WelneTro.DataSerialization;

namespace WelneTro.ProcessWatcher.Communication
{
	public class PWMessageHead : MessageBagHead
	{
		public const int FIX_HEAD = 0x0EFFF111;

		/// <summary>
		/// Five fields of 4 bytes each: the constant, version, OrderID, MsgID and BodyLength.
		/// </summary>
		public const int MSG_HEAD_LENGTH = 4 * 5;

		public const int CHECK_CODE_LENGTH = 0;

		public const float VERSION = 1f;

		private PWResultCode _ResultCode;
		public PWResultCode ResultCode
		{
			get { return _ResultCode; }
			set { _ResultCode = value; }
		}

		public PWMessageHead(int messageID)
			: base(messageID)
		{
			this.ResultCode = PWResultCode.OK;
		}

		public override int BodyLengthOffSet
		{
			// Four 4-byte fields precede BodyLength, so 4 × 4 = 16.
			get { return 16; }
		}

		public override bool IsSucceeded
		{
			get { return this.ResultCode.IsOK(); }
		}

		/// <summary>
		/// 组包头的字节流
		/// </summary>
		/// <returns></returns>
		public override byte[] ToBytes()
		{
			var stream = new MemoryStream();

			stream.WriteObject(PWMessageHead.FIX_HEAD);
			// Writes the class constant, not the instance's Version property.
			stream.WriteObject(PWMessageHead.VERSION);
			stream.WriteObject(this.OrderID);
			stream.WriteObject(this.MsgID);
			stream.WriteObject(this.BodyLength);

			return stream.ToArray();
		}

		/// <summary>
		/// 从字节流中解析出消息头
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns></returns>
		public static PWMessageHead ParseHead(byte[] bytes)
		{
			PWMessageHead msgHead = null;

			if (bytes != null)
			{
				if (bytes.Length == MSG_HEAD_LENGTH)
				{
					int offSet = 0;
					var fixHead = bytes.ReadInt32(ref offSet);

					if (fixHead == PWMessageHead.FIX_HEAD)
					{
						// The version is read and stored without being compared to VERSION.
						var version = bytes.ReadSingle(ref offSet);
						var orderID = bytes.ReadInt32(ref offSet);
						var msgID = bytes.ReadInt32(ref offSet);
						var bodyLength = bytes.ReadInt32(ref offSet);

						msgHead = new PWMessageHead(msgID)
						{
							Version = version,
							OrderID = orderID,
							BodyLength = bodyLength,
						};
					}
					else
					{
						TestHelper.OutputMsg(string.Format("消息协议头不正确, 收到的协议头: {0:X}", fixHead));
					}
				}
				else
				{
					TestHelper.OutputMsg(string.Format("消息头组包里数据字节长度不等于消息头固有长度, 数据长度: {0}; 消息头固有长度: {1}", bytes.Length, MSG_HEAD_LENGTH));
				}
			}
			else
			{
				TestHelper.OutputMsg("消息头组包里数据字节为空");
			}

			return msgHead;
		}
	}
}
