/*
 * Frames and parses LoRa messages made of a 2-byte head, a 4-byte id, a 1-byte command, a
 * command-specific body and a 2-byte CRC. GetMessage maps a command byte to the subclass that
 * knows its body, and the subclasses fill or read MessageData through BodyToBytes and
 * BodyFromBytes. ToBytes builds a frame from Id, Command and MessageData. FromBytes checks the
 * head, works out the body length from the command, creates the matching subclass and hands it the
 * body bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelneTro.DataSerialization;
using WelneTro.Communication.CheckCodeAlgorithm;
using System.IO;

namespace WelneTro.DeviceManagerTool.LoRa.Message
{
	public class LoRaMessage
	{
		/// <summary>
		/// Marker at the start of every frame; FromBytes rejects data whose first two bytes do not
		/// read as this value.
		/// </summary>
		public const ushort Head = 0x6C48;

		private uint m_Id;

		private int m_Command;

		private int m_Length;

		/// <summary>
		/// An unknown command gives null, which FromBytes turns into a false result.
		/// </summary>
		public static LoRaMessage GetMessage( byte command )
		{
			LoRaMessage msg = null;
			switch( command )
			{
				case 0x02:
					msg = new LoRaMessage02();
					break;
				case 0x03:
					msg = new LoRaMessage03();
					break;
				case 0x06:
					msg = new LoRaMessage06();
					break;
				case 0x10:
					msg = new LoRaMessage10();
					break;
				case 0xAA:
					msg = new LoRaMessageAA();
					break;
				case 0xAB:
					msg = new LoRaMessageAB();
					break;
				case 0xAC:
					msg = new LoRaMessageAC();
					break;
			}
			if( msg != null )
			{
				msg.Command = command;
			}
			return msg;
		}

		public uint Id
		{
			get { return m_Id; }
			set { m_Id = value; }
		}

		public int Command
		{
			get { return m_Command; }
			set { m_Command = value; }
		}

		public int Length
		{
			get { return m_Length; }
			set { m_Length = value; }
		}

		/// <summary>
		/// Frame bytes outside the body. FromBytes sets it from the command; until then it is 10.
		/// </summary>
		public int FixedLength
		{
			get { return m_FixedLength; }
			set { m_FixedLength = value; }
		}

		/// <summary>
		/// Body values, with order and types defined by each subclass. Requests put their
		/// parameters here before ToBytes, and BodyFromBytes appends parsed values here.
		/// </summary>
		public List<object> MessageData
		{
			get { return m_MessageData; }
			set { m_MessageData = value; }
		}
		private int m_FixedLength = 10;

		private List<object> m_MessageData = new List<object>();

		public virtual byte[] BodyToBytes()
		{
			return null;
		}

		public virtual void BodyFromBytes( byte[] bytes )
		{

		}

		/// <summary>
		/// The CRC covers everything after the head: id, command and body. Example: with a 4-byte
		/// body the stream holds 2+4+1+4 = 11 bytes, CRC16AC runs over the last 9, and the CRC adds
		/// 2 bytes for a 13-byte frame.
		/// </summary>
		public byte[] ToBytes()
		{
			MemoryStream ms = new MemoryStream();
			WelneTro.DataSerialization.BaseParseUtility.WriteObject( ms, DeviceDataParse.ObjectToBytes( Head, FieldType.UInt16, true ) );
			WelneTro.DataSerialization.BaseParseUtility.WriteObject( ms, DeviceDataParse.ObjectToBytes( Id, FieldType.UInt32, true ) );
			WelneTro.DataSerialization.BaseParseUtility.WriteObject( ms, ( byte )Command );

			byte[] bodyBytes = BodyToBytes();
			if( bodyBytes != null )
			{
				WelneTro.DataSerialization.BaseParseUtility.WriteObject( ms, bodyBytes );
			}
			byte[] crcData = new byte[ ms.Length - 2 ];
			Array.Copy( ms.ToArray(), 2, crcData, 0, crcData.Length );
			ushort crcValue = CheckCodeAlgorithmHelper.CRC16AC( crcData );
			WelneTro.DataSerialization.BaseParseUtility.WriteObject( ms, DeviceDataParse.ObjectToBytes( crcValue,FieldType.UInt16, false ) );
			return ms.ToArray();
		}
		/// <summary>
		/// Returns false only for a wrong head or an unknown command. Data shorter than 10 bytes,
		/// or shorter than its command's frame, returns true with msg unchanged, so callers must
		/// check msg as well as the result.
		/// </summary>
		public static bool FromBytes( byte[] data, ref LoRaMessage msg )
		{
			if( data.Length >= 10 )
			{
				int index = 0;
				ushort head = DeviceDataParse.ReadUInt16( data, ref index );
				if( head != LoRaMessage.Head )
				{
					return false;
				}
				uint id = DeviceDataParse.ReadUInt32( data, ref index );
				byte cmd = DeviceDataParse.ReadByte( data,ref index);
                ushort bodyLength = 0;
                // The fixed length is head 2 + id 4 + command 1 + CRC 2, plus any length field.
                // Commands above 0x10 other than 0xAC carry a 2-byte length, giving 11. Commands
                // up to 0x05 carry a 1-byte length, giving 10. 0xAC and commands 0x06 to 0x10 have
                // no length field and a 4-byte body, giving 9.
                int messageFixedLength = 11;
                if (cmd > 0x10)
                {
                    if (cmd == 0xAC)
                    {
                        bodyLength = 4;
                        messageFixedLength = 9;
                    }
                    else
                    {
                        bodyLength = DeviceDataParse.ReadUInt16(data, ref index);
                    }
                }
                else if (cmd <= 0x05)
                {
                    bodyLength = DeviceDataParse.ReadByte(data, ref index);
                    messageFixedLength = 10;
                }
                else
                {
                    bodyLength = 4;
                    messageFixedLength = 9;
                }

                // Example: command 0x03 with a length byte of 8 needs at least 8 + 10 = 18 bytes.
                if (data.Length < bodyLength + messageFixedLength)
                {
                    return true;
                }
                msg = LoRaMessage.GetMessage(cmd);
				if( msg == null )
				{
					return false;
				}
				msg.Id = id;
				msg.Command = cmd;
				msg.Length = bodyLength;
                msg.FixedLength = messageFixedLength;

                // The body starts right after the command or length field. The CRC bytes are not
                // read or checked here.
                byte[] bodyData = new byte[ bodyLength ];
				Array.Copy( data, index, bodyData, 0, bodyData.Length );
				msg.BodyFromBytes( bodyData );
            }
			return true;
		}
	}
}
