/*
 * Handles command 0xAB. A request body is start and count written as two UInt16 fields. A reply is
 * split into three MessageData items: the sensor address and interval as int, then the rest of the
 * bytes kept raw.
 */
using System;
using System.Linq;
using System.IO;
using WelneTro.DataSerialization;

namespace WelneTro.DeviceManagerTool.LoRa.Message
{
	public class LoRaMessageAB : LoRaMessage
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
            // The reply needs at least the two 2-byte fields. A null or shorter body adds nothing.
            if( bytes == null || bytes.Length < 4 )
            {
                return;
            }
            int index = 0;
			ushort sensorAddr = DeviceDataParse.ReadUInt16( bytes, ref index );
			ushort sensorInterval = DeviceDataParse.ReadUInt16( bytes, ref index );
            // Everything after the first four bytes becomes the third item; with exactly 4 bytes
            // it is an empty array.
            byte[] sensorData = new byte[bytes.Length - 4];
            Array.Copy(bytes, 4, sensorData, 0, sensorData.Length);
            MessageData.Add((int)sensorAddr);
			MessageData.Add( ( int )sensorInterval );
            MessageData.Add(sensorData);
		}
	}
}
