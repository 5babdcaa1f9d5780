/*
 * Body for command 0x06. It writes the boxed int start and count from MessageData as two UInt16
 * fields, and writes no body when fewer than two items exist. On parse, FromBytes hands over a
 * fixed 4-byte body, which is stored raw as one byte array.
 */
using System;
using System.Linq;
using System.IO;
using WelneTro.DataSerialization;

namespace WelneTro.DeviceManagerTool.LoRa.Message
{
	public class LoRaMessage06 : LoRaMessage
    {
		public override byte[] BodyToBytes()
        {
			if( MessageData.Count > 1 )
			{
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
