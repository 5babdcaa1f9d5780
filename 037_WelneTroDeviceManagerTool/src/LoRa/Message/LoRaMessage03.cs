/*
 * Body for command 0x03, created by GetMessage for that byte. A request needs start and count as
 * boxed int in MessageData[0] and [1] and yields 4 bytes: two UInt16 fields. A reply body is
 * appended unparsed as a single byte array.
 */
using System;
using System.Linq;
using System.IO;
using WelneTro.DataSerialization;

namespace WelneTro.DeviceManagerTool.LoRa.Message
{
    public class LoRaMessage03 : LoRaMessage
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
