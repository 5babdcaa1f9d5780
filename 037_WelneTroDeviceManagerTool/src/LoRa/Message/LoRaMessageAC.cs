/*
 * Builds and reads the body for command 0xAC. A request takes a LoRa address as boxed int and a
 * byte array, and writes a UInt16 length, a fixed UInt16 type, the address and then the array. A
 * reply is two UInt16 values, which matches the 4-byte body that FromBytes fixes for 0xAC.
 */
using System;
using System.Linq;
using System.IO;
using WelneTro.DataSerialization;

namespace WelneTro.DeviceManagerTool.LoRa.Message
{
	public class LoRaMessageAC : LoRaMessage
	{
		public override byte[] BodyToBytes()
		{
			if( MessageData.Count > 1 )
			{
				int loraAddr = ( int )MessageData[ 0 ];
				byte[] deviceServer = ( byte[] )MessageData[ 1 ];
                ushort type = 0x40;
				MemoryStream ms = new MemoryStream();
				// The length counts the type, the address and the array. Example: a 6-byte array
				// gives 10, for a 12-byte body including this field.
				WelneTro.DataSerialization.BaseParseUtility.WriteObject( ms, DeviceDataParse.ObjectToBytes( ( UInt16 ) ( 4 + deviceServer.Length ), FieldType.UInt16, true ) );
                WelneTro.DataSerialization.BaseParseUtility.WriteObject(ms, DeviceDataParse.ObjectToBytes(type, FieldType.UInt16, true));
				WelneTro.DataSerialization.BaseParseUtility.WriteObject( ms, DeviceDataParse.ObjectToBytes( ( UInt16 )loraAddr, FieldType.UInt16, true ) );
				WelneTro.DataSerialization.BaseParseUtility.WriteObject( ms, deviceServer );
				return ms.ToArray();
			}
			return null;
		}

		public override void BodyFromBytes( byte[] bytes )
		{
            // Reads the first four bytes, which FromBytes always supplies for 0xAC.
            int index = 0;
			ushort loraAddr = DeviceDataParse.ReadUInt16( bytes, ref index );
            ushort type = DeviceDataParse.ReadUInt16(bytes, ref index);
            // Stored as boxed ushort rather than int, so readers must unbox these items as ushort.
            MessageData.Add(loraAddr);
            MessageData.Add(type);
		}
	}
}
