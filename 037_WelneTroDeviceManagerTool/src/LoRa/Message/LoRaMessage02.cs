/*
 * Body for command 0x02. A request writes MessageData[0] and [1], a start and a count, as two
 * UInt16 fields to form a 4-byte body, and with fewer than two items it writes none. A parsed body
 * is kept whole as one byte array.
 */
using System;
using System.Linq;
using WelneTro.DataSerialization;
using System.IO;

namespace WelneTro.DeviceManagerTool.LoRa.Message
{
	public class LoRaMessage02 : LoRaMessage
	{
		public override byte[] BodyToBytes()
		{
			if( MessageData.Count > 1 )
			{
				// Unboxing needs an exact int, so a start or count stored as another numeric type
				// throws InvalidCastException.
				int start = ( int )MessageData[ 0 ];
				int count = ( int )MessageData[ 1 ];
				MemoryStream ms = new MemoryStream();
				WelneTro.DataSerialization.BaseParseUtility.WriteObject( ms, DeviceDataParse.ObjectToBytes( ( UInt16 )start, FieldType.UInt16, true ) );
				WelneTro.DataSerialization.BaseParseUtility.WriteObject( ms, DeviceDataParse.ObjectToBytes( ( UInt16 )count, FieldType.UInt16, true ) );
				return ms.ToArray();
			}
			return null;
		}

		public override void BodyFromBytes( byte[] bytes )
		{
			MessageData.Add( bytes );
		}
	}
}
